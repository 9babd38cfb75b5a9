/*
 * Two themes; Performance maps to DarkTheme and Health to LightTheme through their descriptions.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum ThemeColor
    {
        [Description("DarkTheme")]
        Performance = 0,
        [Description("LightTheme")]
        Health = 1
    }
}
