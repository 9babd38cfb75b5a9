/*
 * Limb laterality with fixed values; Bilateral is 0, so it is the default, and Invalid is -1.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum Laterality
    {
        [Description("Invalid")]
        Invalid = -1,
        [Description("Bilateral (Simultaneous)")]
        Bilateral = 0,
        [Description("Unilateral (Alternating)")]
        UnilateralAlternating = 1,
        [Description("Left")]
        Left = 2,
        [Description("Right")]
        Right = 3,
        [Description("N/A")]
        NA = 4,
    }
}
