/*
 * Exercise positions with display labels; Invalid is -1, None is 0 (the default, shown as a dash),
 * and the rest count up from 1.
 */
using System.ComponentModel;

namespace Prirarel.RalriVex.Core.Models.Enums
{
    public enum ExercisePosition
    {
        [Description("Invalid")]
        Invalid = -1,
        [Description("-")] 
        None = 0,
        /// <summary>
        /// Values follow declaration order from here: Degree45 is 1, Seated is 4, Prone is 9 and
        /// Custom is 10, so inserting a member renumbers those after it.
        /// </summary>
        [Description("45 degree")]
        Degree45,
        [Description("60 degree")]
        Degree60,
        [Description("90 degree")]
        Degree90,
        [Description("Seated")]
        Seated,
        [Description("Standing (Ankle)")]
        StandingAnkle,
        [Description("Standing (Knee)")]
        StandingKnee,
        [Description("Supine (Ankle)")]
        SupineAnkle,
        [Description("Supine (Knee)")]
        SupineKnee,
        [Description("Prone")]
        Prone,
        [Description("Custom")]
        Custom,
        [Description("Kicker")]
        Kicker,
        [Description("Supine")]
        Supine,
        [Description("Supine 90° Ab")]
        Supine90Ab,
        [Description("Standing")]
        Standing,
        [Description("Side Lying")]
        SideLying,
        [Description("Quadruped")]
        Quadruped,
        /// <summary>
        /// The angle variants are separate members from the plain ones: Prone is 9 but Prone0 is
        /// 17, and Supine90 is 25 while Supine90Ab is 13.
        /// </summary>
        [Description("Prone (0°)")]
        Prone0,
        [Description("Prone (30°)")]
        Prone30,
        [Description("Prone (60°)")]
        Prone60,
        [Description("Seated (10°)")]
        Seated10,
        [Description("Seated (45°)")]
        Seated45,
        [Description("Seated (90°)")]
        Seated90,
        [Description("Supine (10°)")]
        Supine10,
        [Description("Supine (45°)")]
        Supine45,
        [Description("Supine (90°)")]
        Supine90
    }
}
