/*
 * Movement types with explicit integer values: single movements are 1 to 8, paired movements 9 to
 * 12, then 15 to 20, with 13 and 14 unused, plus special entries at 120, 121, 998 and 999. Zero
 * matches no member.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum Movement
    {
        [Description("Invalid")]
        Invalid = -1,
        [Description("Abduction")]
        Abduction = 1,
        [Description("Adduction")]
        Adduction = 2,
        [Description("Internal Rotation")]
        InternalRotation = 3,
        [Description("External Rotation")]
        ExternalRotation = 4,
        [Description("Flexion")]
        Flexion = 5,
        [Description("Extension")]
        Extension = 6,
        [Description("Eccentric")]
        Eccentric = 7,
        [Description("Concentric")]
        Concentric = 8,
        /// <summary>
        /// This is a plain enum, not flags: Abduction | Adduction gives 3, which is
        /// InternalRotation, so a paired movement must use its own member, such as
        /// AbductionAdduction (9).
        /// </summary>
        [Description("Abduction Adduction")]
        AbductionAdduction = 9,
        [Description("Internal External Rotation")]
        InternalExternalRotation = 10,
        [Description("Flexion Extension")]
        FlexionExtension = 11,
        [Description("Eccentric Concentric")]
        EccentricConcentric = 12,
        [Description("Lateral Flexion")]
        LateralFlexion = 15,
        [Description("Knee Flexion")]
        KneeFlexion = 16,
        [Description("Dorsiflexion")]
        Dorsiflexion = 17,
        [Description("Inversion")]
        Inversion = 18,
        [Description("Eversion")]
        Eversion = 19,
        [Description("Plantar Flexion")]
        PlantarFlexion = 20,
        [Description("Nordic")]
        Nordic = 120,
        [Description("Razor")]
        Razor = 121,
        [Description("Inner Paddles")]
        InnerPaddles = 998,
        [Description("Outer Paddles")]
        OuterPaddles = 999,
    }
}
