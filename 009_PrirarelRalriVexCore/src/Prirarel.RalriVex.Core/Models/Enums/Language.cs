/*
 * Supported languages numbered from English as 1 to Hindi as 8; descriptions hold display names,
 * several written in their own script.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum Language
    {
        [Description("English")]
        English = 1,
        [Description("日本語")]
        Japanese,
        [Description("Español")]
        Spanish,
        [Description("Français")]
        French,
        [Description("中文")]
        Chinese,
        [Description("한국")]
        Korean,
        [Description("Deutsche")]
        Deutsche,
        [Description("Hindi")]
        Hindi
    }
}
