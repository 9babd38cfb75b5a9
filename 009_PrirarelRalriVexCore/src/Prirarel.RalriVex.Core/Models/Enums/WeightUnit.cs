/*
 * Weight units; NA is 0, the default, and the descriptions give short labels.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum WeightUnit
    {
        [Description("N/A")]
        NA = 0,
        [Description("kg")]
        Kg = 1,
        [Description("lbs")]
        Lbs = 2,
    }
}
