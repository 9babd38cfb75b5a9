/*
 * Carries one platform's version check: the current and latest version strings, whether an update
 * is needed or forced, and any notes.
 */
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
    public class AppVersion
    {
        public Platform Platform { get; set; }
        public string Version { get; set; }
        public string LatestVersion { get; set; }
        public bool RequiresUpdate { get; set; }
        public string Notes { get; set; }
        public bool ForceUpdate { get; set; }
    }
}
