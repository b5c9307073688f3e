/*
 * Returns the FileVersion resource of the file that the executing assembly was loaded from.
 */
using System.Diagnostics;
using System.Reflection;

namespace DorsaTia.Helpers
{
    public class AppVersionHelper
    {
        public static string GetAssemblyVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

        }
    }
}
