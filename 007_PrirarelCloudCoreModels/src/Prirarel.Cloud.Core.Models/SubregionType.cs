/*
 * Lists seven subregions numbered 0 to 6 in listed order; Description attributes hold display
 * text, such as "UK & Ireland" for UKAndIreland.
 */
using System.ComponentModel;

namespace Prirarel.Cloud.Core.Models
{
    public enum SubregionType
    {
        [Description("North America")]
        NorthAmerica,

        [Description("South America")]
        SouthAmerica,

        [Description("Oceania")]
        Oceania,

        [Description("Asia")]
        Asia,

        [Description("Africa")]
        Africa,

        [Description("UK & Ireland")]
        UKAndIreland,

        [Description("Europe")]
        Europe
    }
}
