/*
 * Gives shared code, through the DependencyService, the full path of the app's SQLite database
 * file.
 */
using System;
using System.IO;
using TouchPoint.Droid.Services;
using TouchPoint.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(SQLite_Android))]
namespace TouchPoint.Droid.Services
{
    public class SQLite_Android : ISQLite
    {
        public string GetDBPath()
        {
            // The name is fixed, so every call returns the same path.
            var sqliteFilename = "TouchPointDB.db3";
            var docsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
            return Path.Combine(docsPath, sqliteFilename);
        }
    }
}
