/*
 * Only Invalid and None have explicit values, and each later member is one more than the one
 * above. So Degree45 is 1 and Supine90 is 25, and inserting a member renumbers every member after
 * it.
 */
namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    // Mirrors Prirarel.RalriVex.Core.Models.Enums.ExercisePosition: the core casts between the two.
    public enum Position
    {
        Invalid = -1,
        None = 0,
        Degree45,
        Degree60,
        Degree90,
        Seated,
        StandingAnkle,
        StandingKnee,
        SupineAnkle,
        SupineKnee,
        Prone,
        Custom,
        Kicker,
        Supine,
        Supine90Ab,
        Standing,
        SideLying,
        Quadruped,
        Prone0,
        Prone30,
        Prone60,
        Seated10,
        Seated45,
        Seated90,
        Supine10,
        Supine45,
        Supine90,
    }
}
