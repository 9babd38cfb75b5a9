/*
 * Force target sources numbered 1 to 3; Manual is 1 and 0 matches none.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum ForceTarget
    {
        [Description("Manual")]
        Manual = 1,
        [Description("Profile Max")]
        Max,
        [Description("Profile Rolling Average (5)")]
        Average
    }
}
