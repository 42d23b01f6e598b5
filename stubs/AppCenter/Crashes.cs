// Stand-in for Microsoft.AppCenter.Crashes, written for this project: a reported error is written
// with its properties to standard error, so failures show during a run.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var text = "Error report: " + exception;
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    text += Environment.NewLine + "  " + property.Key + ": " + property.Value;
                }
            }
            Console.Error.WriteLine(text);
        }
    }
}
