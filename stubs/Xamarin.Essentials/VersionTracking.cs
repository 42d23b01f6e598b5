// Stand-in for Xamarin.Essentials.VersionTracking, written for this project: the version is the
// running program's own.
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static string CurrentVersion
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                if (assembly == null)
                {
                    return "1.0";
                }
                // The build adds "+<source revision>" to the informational version; that part is not shown.
                var informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (!string.IsNullOrEmpty(informational))
                {
                    return informational.Split('+')[0];
                }
                return assembly.GetName().Version?.ToString() ?? "1.0";
            }
        }
    }
}
