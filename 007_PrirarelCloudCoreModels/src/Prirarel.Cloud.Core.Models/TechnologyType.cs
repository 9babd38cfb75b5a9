/*
 * Lists eight technologies numbered 0 to 7 in listed order, with NordBord as 0 and the default;
 * each description repeats its member name.
 */
using System.ComponentModel;

namespace Prirarel.Cloud.Core.Models
{
    public enum TechnologyType
    {
        [Description("NordBord")] NordBord,

        [Description("ForceFrame")] ForceFrame,

        [Description("ForceDecks")] ForceDecks,

        [Description("HumanTrak")] HumanTrak,

        [Description("TeleHab")] TeleHab,

        [Description("AirBands")] AirBands,

        [Description("SmartSpeed")] SmartSpeed,

        [Description("DynaMo")] DynaMo
    }
}
