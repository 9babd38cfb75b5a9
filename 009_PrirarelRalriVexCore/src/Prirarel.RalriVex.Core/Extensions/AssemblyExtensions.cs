/*
 * Reads the product version and product name from the version resource of the file an assembly was
 * loaded from, through FileVersionInfo on the assembly's Location.
 */
using System.Diagnostics;
using System.Reflection;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class AssemblyExtensions
    {
        public static string ProductRevision(this Assembly assembly)
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            return versionInfo.ProductVersion;
        }

        public static string ProductName(this Assembly assembly)
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            return versionInfo.ProductName;
        }
    }
}
