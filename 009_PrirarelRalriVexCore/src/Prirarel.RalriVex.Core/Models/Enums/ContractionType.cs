/*
 * Kinds of muscle contraction and test goal. Each carries the display text that GetEnumDescription
 * returns. NA is pinned to 0, so default(ContractionType) is NA. The other members take 1, 2, 3
 * and so on in order, so inserting or reordering members changes the numbers of those after them.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum ContractionType
    {
        [Description("N/A")]
        NA = 0,
        [Description("None")]
        None,
        [Description("Isometric")]
        Isometric,
        [Description("Eccentric")]
        Eccentric,
        [Description("Concentric")]
        Concentric,
        [Description("Eccentric Concentric")]
        EccentricConcentric,
        [Description("Static")]
        Static,
        [Description("IMTP")]
        IMTP,
        [Description("Velocity")]
        Velocity,
        [Description("Force")]
        Force,
        [Description("Force Time Integral")]
        ForceTimeIntegral,
        [Description("Time")]
        Time,
        [Description("Target Area")]
        TargetArea,
    }
}
