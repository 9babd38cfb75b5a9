/*
 * Each member has a fixed integer that must equal the matching member of the core's enum, because
 * values are converted by cast and not by name. The values skip 13 and 14, then jump from 20 to
 * 120 and on to 998.
 */
namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    // Mirrors Prirarel.RalriVex.Core.Models.Enums.Movement: the core casts between the two.
    public enum Movement
    {
        /// <summary>
        /// default(Movement) is 0, which names no member.
        /// </summary>
        Invalid = -1,
        Abduction = 1,
        Adduction = 2,
        InternalRotation = 3,
        ExternalRotation = 4,
        Flexion = 5,
        Extension = 6,
        Eccentric = 7,
        Concentric = 8,
        AbductionAdduction = 9,
        InternalExternalRotation = 10,
        FlexionExtension = 11,
        EccentricConcentric = 12,
        LateralFlexion = 15,
        KneeFlexion = 16,
        Dorsiflexion = 17,
        Inversion = 18,
        Eversion = 19,
        PlantarFlexion = 20,
        Nordic = 120,
        Razor = 121,
        InnerPaddles = 998,
        OuterPaddles = 999,
    }
}
