// Stand-in for Microsoft.AppCenter (a crash-report service), written for this project: the
// install id is kept in ~/.touchpoint/install_id, one per install.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly object sync = new object();

        // Nothing to start here: error reports go to standard error (Crashes.TrackError).
        public static void Start(string appSecret, params Type[] services)
        {
        }

        public static Task<Guid?> GetInstallIdAsync()
        {
            lock (sync)
            {
                // The home folder is looked up on each call, so a test can point HOME elsewhere.
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".touchpoint", "install_id");
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, Guid.NewGuid().ToString());
                }
                return Task.FromResult<Guid?>(Guid.Parse(File.ReadAllText(path)));
            }
        }
    }
}
