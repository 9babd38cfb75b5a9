/*
 * Maps an exercise item's joint, movement, position and laterality to a display string, builds a
 * starting exercise item, and fills in missing exercise configurations on demand. GetImage first
 * looks up the full four-part key in the laterality-aware table and, only if that misses, the
 * three-part table; it returns null when neither matches. NewExerciseItem returns a new editable
 * item built from fixed values. The two Ensure methods fill a null configuration through a finder:
 * one stores the finder's result on the flattened test item, the other walks a training program's
 * exercises and passes each exercise that lacks a config to a per-exercise overload. Both tables
 * are static, are built once and are never changed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.Extensions
{
    /// <summary>
    /// Static extension holder with no instance state. Its only shared data are the two read-only
    /// lookup tables, so every method is a pure lookup or acts only on the object passed in.
    /// </summary>
    public static class GroinBarExerciseItemExtension
    {
        /// <summary>
        /// Each value GetImage can return comes from one of these constants. Casing and punctuation
        /// differ from one constant to the next ("Ankle Eversion Supine - Bilateral" next to "ANKLE
        /// EVERSION (SUPINE) LEFT"), and nothing here normalizes them. Any code that compares a
        /// returned string must therefore match this exact text. Changing a constant's text changes
        /// what every key mapped to it returns.
        /// </summary>
        private const string AnkleDorsiflexionSeatedLeft = "Ankle dorsiflexion (seated) left";
        private const string AnkleDorsiflexionSeatedRight = "Ankle dorsiflexion (seated) right";
        private const string AnkleEversionBilateral = "Ankle Eversion Supine - Bilateral";
        private const string AnkleEversionSupineLeft = "ANKLE EVERSION (SUPINE) LEFT";
        private const string AnkleEversionSupineRight = "ANKLE EVERSION (SUPINE) RIGHT";
        private const string AnkleInversionBilateral = "Ankle Inversion Supine - Bilateral";
        private const string AnkleInversionSupineLeft = "ANKLE INVERSION (SUPINE) LEFT";
        private const string AnkleInversionSupineRight = "ANKLE INVERSION (SUPINE) RIGHT";
        private const string ElbowExtensionLeft = "Elbow Extension LEFT";
        private const string ElbowExtensionRight = "Elbow Extension RIGHT";
        private const string ElbowFlexionLeft = "Elbow Flexion LEFT";
        private const string ElbowFlexionRight = "Elbow Flexion RIGHT";
        /// <summary>
        /// Some constants in this group hold the same text as their neighbours. Two different keys
        /// can therefore return an identical string. Callers cannot tell which key matched from the
        /// returned value alone.
        /// </summary>
        private const string HipAbductionSupineAnkleBilateral = "HIP ABDUCTION SUPINE (ANKLE) BILATERAL";
        private const string HipAbductionSupineAnkleLeft = "HIP ABDUCTION SUPINE (ANKLE) LEFT";
        private const string HipAbductionSupineAnkleRight = "HIP ABDUCTION SUPINE (ANKLE) RIGHT";
        private const string HipAbductionSupineKneeBilateral = "HIP ABDUCTION SUPINE (ANKLE) BILATERAL";
        private const string HipAbductionSupineKneeLeft = "HIP ABDUCTION SUPINE (ANKLE) LEFT";
        private const string HipAbductionSupineKneeRight = "HIP ABDUCTION SUPINE (ANKLE) RIGHT";
        private const string HipAbductionSupine90Bilateral = "Hip Abduction Supine 90 - Bilateral";
        private const string HipAbductionSupine90Left = "Hip Abduction Supine 90 - Left";
        private const string HipAbductionSupine90Right = "Hip Abduction Supine 90 - Right";
        private const string HipAbductionSupine90Unilateral = "Hip Abduction Supine 90 - Unilateral (Alternating)";
        private const string HipAdductionSupineAnkleBilateral = "HIP ADDUCTION SUPINE (ANKLE) BILATERAL";
        private const string HipAdductionSupineAnkleLeft = "HIP ADDUCTION SUPINE (ANKLE) LEFT";
        private const string HipAdductionSupineAnkleRight = "HIP ADDUCTION SUPINE (ANKLE) RIGHT";
        private const string HipAdductionSupineKneeBilateral = "HIP ADDUCTION SUPINE (ANKLE) BILATERAL";
        private const string HipAdductionSupineKneeLeft = "HIP ADDUCTION SUPINE (ANKLE) LEFT";
        private const string HipAdductionSupineKneeRight = "HIP ADDUCTION SUPINE (ANKLE) RIGHT";
        private const string HipAdductionSupine90Bilateral = "Hip Adduction Supine 90 - Bilateral";
        private const string HipAdductionSupine90Left = "Hip Adduction Supine 90 - Left";
        private const string HipAdductionSupine90Right = "Hip Adduction Supine 90 - Right";
        private const string HipAdductionSupine90Unilateral = "Hip Adduction Supine 90 - Unilateral (Alternating)";
        private const string HipExtRotationProneBilateral = "Hip External Rotation Prone - Bilateral";
        private const string HipExtRotationProneLeft = "Hip External Rotation Prone - Left";
        private const string HipExtRotationProneRight = "Hip External Rotation Prone - Right";
        private const string HipExtRotationProneUnilateral = "Hip External Rotation Prone - Unilateral (Alternating)";
        private const string HipExtRotationSeatedBilateral = "HIP EXT ROTATION (SEATED) BILATERAL";
        private const string HipExtRotationSeatedLeft = "HIP EXT ROTATION (SEATED) LEFT";
        private const string HipExtRotationSeatedRight = "HIP EXT ROTATION (SEATED) RIGHT";
        private const string HipExtRotationSupineBilateral = "HIP EXT ROTATION (SUPINE) BILATERAL";
        private const string HipExtRotationSupineLeft = "HIP EXT ROTATION (SUPINE) LEFT";
        private const string HipExtRotationSupineRight = "HIP EXT ROTATION (SUPINE) RIGHT";
        private const string HipExtensionProneLeft = "HIP EXTENSION (PRONE) LEFT";
        private const string HipExtensionProneRight = "HIP EXTENSION (PRONE) RIGHT";
        private const string HipExtensionProneUnilateral = "Hip Extension Prone - Unilateral (Alternating)";
        private const string HipExtensionStandingLeft = "HIP EXTENSION (STANDING) LEFT";
        private const string HipExtensionStandingRight = "HIP EXTENSION (STANDING) RIGHT";
        private const string HipExtensionStandingUnilateral = "Hip Extension Standing - Unilateral (Alternating)";
        private const string HipFlexionKickerLeft = "Hip Flexion Kicker - Left";
        private const string HipFlexionKickerRight = "Hip Flexion Kicker - Right";
        private const string HipFlexionKickerUnilateral = "Hip Flexion Kicker - Unilateral (Alternating)";
        private const string HipFlexionProneLeft = "Hip Flexion Prone - Left";
        private const string HipFlexionProneRight = "Hip Flexion Prone - Right";
        private const string HipFlexionProneUnilateral = "Hip Flexion Prone - Unilateral (Alternating)";
        private const string HipFlexionSeatedLeft = "Hip Flexion Seated - Left";
        private const string HipFlexionSeatedRight = "Hip Flexion Seated - Right";
        private const string HipFlexionSeatedUnilateral = "Hip Flexion Seated - Unilateral (Alternating)";
        private const string HipFlexionStandingLeft = "Hip Flexion Standing - Left";
        private const string HipFlexionStandingRight = "Hip Flexion Standing - Right";
        private const string HipFlexionStandingUnilateral = "Hip Flexion Standing - Unilateral (Alternating)";
        private const string HipFlexionSupineLeft = "Hip Flexion Supine - Left";
        private const string HipFlexionSupineRight = "Hip Flexion Supine - Right";
        private const string HipFlexionSupineUnilateral = "Hip Flexion Supine - Unilateral (Alternating)";
        private const string HipIntRotationProneBilateral = "Hip Internal Rotation Prone - Bilateral";
        private const string HipIntRotationProneLeft = "Hip Internal Rotation Prone - Left";
        private const string HipIntRotationProneRight = "Hip Internal Rotation Prone - Right";
        private const string HipIntRotationProneUnilateral = "Hip Internal Rotation Prone - Unilateral (Alternating)";
        private const string HipIntRotationSeatedBilateral = "HIP INT ROTATION (SEATED) BILATERAL";
        private const string HipIntRotationSeatedLeft = "HIP INT ROTATION (SEATED) LEFT";
        private const string HipIntRotationSeatedRight = "HIP INT ROTATION (SEATED) RIGHT";
        private const string HipIntRotationSupineBilateral = "HIP INT ROTATION (SUPINE) BILATERAL";
        private const string HipIntRotationSupineLeft = "HIP INT ROTATION (SUPINE) LEFT";
        private const string HipIntRotationSupineRight = "HIP INT ROTATION (SUPINE) RIGHT";
        private const string KneeFlexionProneLeft = "Knee Flexion Prone - Left";
        private const string KneeFlexionProneRight = "Knee Flexion Prone - Right";
        private const string KneeFlexionStandingLeft = "Knee Flexion Standing - Left";
        private const string KneeFlexionStandingRight = "Knee Flexion Standing - Right";
        private const string KneeFlexionSupineLeft = "Knee Flexion Supine - Left";
        private const string KneeFlexionSupineRight = "Knee Flexion Supine - Right";
        /// <summary>
        /// Only the knee-flexion kicker entries of the laterality-aware table use these two
        /// side-named constants. No other key returns them.
        /// </summary>
        private const string LeftSideKicker = "Left side kicker";
        private const string NeckExtensionQuadruped = "Neck Extension Quadruped";
        private const string NeckFlexionQuadruped = "Neck Flexion Quadruped";
        private const string NeckLateralFlexionQuadrupedLeft = "Neck Lateral Flexion Quadruped - Left";
        private const string NeckLateralFlexionQuadrupedRight = "Neck Lateral Flexion Quadruped - Right";
        /// <summary>
        /// The push constants are used only by the three-part fallback table. They are therefore
        /// returned only for keys the laterality-aware table does not cover.
        /// </summary>
        private const string PushInwardGround = "PUSH INWARD GROUND";
        private const string PushInwardHigh = "PUSH INWARD HIGH";
        private const string PushInwardLow = "PUSH INWARD LOW";
        private const string PushOutwardGround = "push outward ground";
        private const string PushOutwardHigh = "PUSH OUTWARD HIGH";
        private const string PushOutwardLow = "PUSH OUTWARD LOW";
        private const string PushUpwardGround = "PUSH UPWARD GROUND";
        private const string PushUpwardHigh = "PUSH UPWARD HIGH";
        private const string RightSideKicker = "Right side kicker";
        private const string ShoulderAbductionLeft = "Shoulder Abduction LEFT";
        private const string ShoulderAbductionRight = "Shoulder Abduction RIGHT";
        private const string ShoulderAdductionLeft = "Shoulder Adduction LEFT";
        private const string ShoulderAdductionRight = "Shoulder Adduction RIGHT";
        private const string ShoulderExtensionProneLeft = "SHOULDER EXTENSION (PRONE) LEFT";
        private const string ShoulderExtensionProneRight = "SHOULDER EXTENSION (PRONE) RIGHT";
        private const string ShoulderExternalRotationSupine90AbdLeft = "Shoulder External Rotation Supine 90 Abd - Left";
        private const string ShoulderExternalRotationSupine90AbdRight = "Shoulder External Rotation Supine 90 Abd - Right";
        private const string ShoulderExternalRotationSupineLeft = "Shoulder External Rotation Supine Neutral - Left";
        private const string ShoulderExternalRotationSupineRight = "Shoulder External Rotation Supine Neutral - Right";
        private const string ShoulderFlexionProneLeft = "SHOULDER FLEXION (PRONE) LEFT";
        private const string ShoulderFlexionProneRight = "SHOULDER FLEXION (PRONE) RIGHT";
        private const string ShoulderInternalRotationSupine90AbdLeft = "Shoulder Internal Rotation Supine 90 Abd - Left";
        private const string ShoulderInternalRotationSupine90AbdRight = "Shoulder Internal Rotation Supine 90 Abd - Right";
        private const string ShoulderInternalRotationSupineLeft = "Shoulder Internal Rotation Supine Neutral - Left";
        private const string ShoulderInternalRotationSupineRight = "Shoulder Internal Rotation Supine Neutral - Right";
        private const string StandingHipAbductionLeftAnkle = "STANDING HIP ABDUCTION LEFT (ANKLE)";
        private const string StandingHipAbductionLeftKnee = "STANDING HIP ABDUCTION LEFT (KNEE)";
        private const string StandingHipAbductionRightAnkle = "STANDING HIP ABDUCTION RIGHT (ANKLE)";
        private const string StandingHipAbductionRightKnee = "STANDING HIP ABDUCTION RIGHT (KNEE)";
        private const string StandingHipAdductionLeftAnkle = "STANDING HIP ADDUCTION LEFT (ANKLE)";
        private const string StandingHipAdductionLeftKnee = "STANDING HIP ADDUCTION LEFT (KNEE)";
        private const string StandingHipAdductionRightAnkle = "STANDING HIP ADDUCTION RIGHT (ANKLE)";
        private const string StandingHipAdductionRightKnee = "STANDING HIP ADDUCTION RIGHT (KNEE)";
        private const string HipAbductionStandingKneeBilateral = "Hip Abduction Standing (Knee) - Bilateral";
        private const string HipAdductionStandingKneeBilateral = "Hip Adduction Standing (Knee) - Bilateral";

        /// <summary>
        /// Fallback table keyed by joint, movement and position, without laterality. GetImage reads
        /// it only after the four-part table misses. Example: (Hip, Flexion, Kicker, Bilateral) has
        /// no four-part entry, because the table lists Kicker only for Left, Right and
        /// UnilateralAlternating. The lookup therefore falls through here and yields
        /// PushUpwardGround. The collection initializer calls Add, so adding a repeated key throws
        /// when the class is first used, not when the lookup runs. The property is get-only and
        /// typed as IReadOnlyDictionary, so callers in this class cannot add to it.
        /// </summary>
        private static IReadOnlyDictionary<(Joint Joint, Movement Movement, ExercisePosition Position), string>
            ExerciseToImageDictionary { get; } = new Dictionary<(Joint, Movement, ExercisePosition), string>
            {
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree45), PushOutwardHigh},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree60), PushOutwardHigh},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree90), PushOutwardHigh},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Seated), PushOutwardHigh},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.StandingAnkle), PushOutwardGround},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.StandingKnee), PushOutwardLow},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.SupineAnkle), PushOutwardGround},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.SupineKnee), PushOutwardLow},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree45), PushInwardHigh},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree60), PushInwardHigh},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree90), PushInwardHigh},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Seated), PushInwardHigh},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.StandingAnkle), PushInwardGround},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.StandingKnee), PushInwardLow},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.SupineAnkle), PushInwardGround},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.SupineKnee), PushInwardLow},
                {(Joint.Hip, Movement.Extension, ExercisePosition.Custom), PushUpwardGround},
                {(Joint.Hip, Movement.Extension, ExercisePosition.Prone), PushUpwardGround},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Custom), PushUpwardHigh},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Kicker), PushUpwardGround},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Seated), PushUpwardHigh},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Custom), PushOutwardHigh},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Prone), PushOutwardHigh},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Custom), PushInwardHigh},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Prone), PushInwardHigh},
                {(Joint.Shoulder, Movement.InternalRotation, ExercisePosition.Supine), PushInwardLow},
                {(Joint.Shoulder, Movement.ExternalRotation, ExercisePosition.Supine), PushOutwardLow},
                {(Joint.Custom, Movement.InnerPaddles, ExercisePosition.None), PushInwardHigh},
                {(Joint.Custom, Movement.OuterPaddles, ExercisePosition.None), PushOutwardHigh},
                {(Joint.Neck, Movement.Extension, ExercisePosition.Quadruped), NeckExtensionQuadruped},
                {(Joint.Neck, Movement.Flexion, ExercisePosition.Quadruped), NeckFlexionQuadruped}
            };

        /// <summary>
        /// Primary table keyed by joint, movement, position and laterality. It always takes
        /// precedence over the three-part table. Several UnilateralAlternating keys return the same
        /// string as the matching Bilateral key, so those two lateralities produce identical output
        /// for those exercises. Neck extension and flexion are listed here only for Left. A Right
        /// or Bilateral neck extension in Quadruped therefore misses here, falls to the fallback
        /// table, and still yields NeckExtensionQuadruped. As with the fallback table, a repeated
        /// key in this initializer throws when the class is first touched.
        /// </summary>
        private static IReadOnlyDictionary<(Joint Joint, Movement Movement, ExercisePosition Position, Laterality Laterality), string>
            ExerciseToImageDictionary2 { get; } = new Dictionary<(Joint Joint, Movement Movement, ExercisePosition Position, Laterality Laterality), string>
            {
                {(Joint.Ankle, Movement.Dorsiflexion, ExercisePosition.Seated, Laterality.Left), AnkleDorsiflexionSeatedLeft},
                {(Joint.Ankle, Movement.Dorsiflexion, ExercisePosition.Seated, Laterality.Right), AnkleDorsiflexionSeatedRight},
                {(Joint.Ankle, Movement.Eversion, ExercisePosition.Supine, Laterality.Bilateral), AnkleEversionBilateral},
                {(Joint.Ankle, Movement.Eversion, ExercisePosition.Supine, Laterality.Left), AnkleEversionSupineLeft},
                {(Joint.Ankle, Movement.Eversion, ExercisePosition.Supine, Laterality.Right), AnkleEversionSupineRight},
                {(Joint.Ankle, Movement.Eversion, ExercisePosition.Supine, Laterality.UnilateralAlternating), AnkleEversionBilateral},
                {(Joint.Ankle, Movement.Inversion, ExercisePosition.Supine, Laterality.Bilateral), AnkleInversionBilateral},
                {(Joint.Ankle, Movement.Inversion, ExercisePosition.Supine, Laterality.Left), AnkleInversionSupineLeft},
                {(Joint.Ankle, Movement.Inversion, ExercisePosition.Supine, Laterality.Right), AnkleInversionSupineRight},
                {(Joint.Ankle, Movement.Inversion, ExercisePosition.Supine, Laterality.UnilateralAlternating), AnkleInversionBilateral},
                {(Joint.Elbow, Movement.Extension, ExercisePosition.Seated, Laterality.Left), ElbowExtensionLeft},
                {(Joint.Elbow, Movement.Extension, ExercisePosition.Seated, Laterality.Right), ElbowExtensionRight},
                {(Joint.Elbow, Movement.Flexion, ExercisePosition.Seated, Laterality.Left), ElbowFlexionLeft},
                {(Joint.Elbow, Movement.Flexion, ExercisePosition.Seated, Laterality.Right), ElbowFlexionRight},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Prone, Laterality.Bilateral), HipExtRotationProneBilateral},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Prone, Laterality.Left), HipExtRotationProneLeft},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Prone, Laterality.Right), HipExtRotationProneRight},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Prone, Laterality.UnilateralAlternating), HipExtRotationProneUnilateral},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Seated, Laterality.Bilateral), HipExtRotationSeatedBilateral},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Seated, Laterality.Left), HipExtRotationSeatedLeft},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Seated, Laterality.Right), HipExtRotationSeatedRight},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Seated, Laterality.UnilateralAlternating), HipExtRotationSeatedBilateral},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Supine, Laterality.Bilateral), HipExtRotationSupineBilateral},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Supine, Laterality.Left), HipExtRotationSupineLeft},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Supine, Laterality.Right), HipExtRotationSupineRight},
                {(Joint.Hip, Movement.ExternalRotation, ExercisePosition.Supine, Laterality.UnilateralAlternating), HipExtRotationSupineBilateral},
                {(Joint.Hip, Movement.Extension, ExercisePosition.Prone, Laterality.Left), HipExtensionProneLeft},
                {(Joint.Hip, Movement.Extension, ExercisePosition.Prone, Laterality.Right), HipExtensionProneRight},
                {(Joint.Hip, Movement.Extension, ExercisePosition.Prone, Laterality.UnilateralAlternating), HipExtensionProneUnilateral},
                {(Joint.Hip, Movement.Extension, ExercisePosition.Standing, Laterality.Left), HipExtensionStandingLeft},
                {(Joint.Hip, Movement.Extension, ExercisePosition.Standing, Laterality.Right), HipExtensionStandingRight},
                {(Joint.Hip, Movement.Extension, ExercisePosition.Standing, Laterality.UnilateralAlternating), HipExtensionStandingUnilateral},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Kicker, Laterality.Left), HipFlexionKickerLeft},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Kicker, Laterality.Right), HipFlexionKickerRight},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Kicker, Laterality.UnilateralAlternating), HipFlexionKickerUnilateral},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Prone, Laterality.Left), HipFlexionProneLeft},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Prone, Laterality.Right), HipFlexionProneRight},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Prone, Laterality.UnilateralAlternating), HipFlexionProneUnilateral},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Seated, Laterality.Left), HipFlexionSeatedLeft},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Seated, Laterality.Right), HipFlexionSeatedRight},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Seated, Laterality.UnilateralAlternating), HipFlexionSeatedUnilateral},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Standing, Laterality.Left), HipFlexionStandingLeft},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Standing, Laterality.Right), HipFlexionStandingRight},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Standing, Laterality.UnilateralAlternating), HipFlexionStandingUnilateral},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Supine, Laterality.Left), HipFlexionSupineLeft},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Supine, Laterality.Right), HipFlexionSupineRight},
                {(Joint.Hip, Movement.Flexion, ExercisePosition.Supine, Laterality.UnilateralAlternating), HipFlexionSupineUnilateral},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Prone, Laterality.Bilateral), HipIntRotationProneBilateral},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Prone, Laterality.Left), HipIntRotationProneLeft},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Prone, Laterality.Right), HipIntRotationProneRight},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Prone, Laterality.UnilateralAlternating), HipIntRotationProneUnilateral},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Seated, Laterality.Bilateral), HipIntRotationSeatedBilateral},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Seated, Laterality.Left), HipIntRotationSeatedLeft},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Seated, Laterality.Right), HipIntRotationSeatedRight},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Seated, Laterality.UnilateralAlternating), HipIntRotationSeatedBilateral},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Supine, Laterality.Bilateral), HipIntRotationSupineBilateral},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Supine, Laterality.Left), HipIntRotationSupineLeft},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Supine, Laterality.Right), HipIntRotationSupineRight},
                {(Joint.Hip, Movement.InternalRotation, ExercisePosition.Supine, Laterality.UnilateralAlternating), HipIntRotationSupineBilateral},
                {(Joint.Knee, Movement.Flexion, ExercisePosition.Kicker, Laterality.Left), LeftSideKicker},
                {(Joint.Knee, Movement.Flexion, ExercisePosition.Kicker, Laterality.Right), RightSideKicker},
                {(Joint.Knee, Movement.Flexion, ExercisePosition.Prone, Laterality.Left), KneeFlexionProneLeft},
                {(Joint.Knee, Movement.Flexion, ExercisePosition.Prone, Laterality.Right), KneeFlexionProneRight},
                {(Joint.Knee, Movement.Flexion, ExercisePosition.Standing, Laterality.Left), KneeFlexionStandingLeft},
                {(Joint.Knee, Movement.Flexion, ExercisePosition.Standing, Laterality.Right), KneeFlexionStandingRight},
                {(Joint.Knee, Movement.Flexion, ExercisePosition.Supine, Laterality.Left), KneeFlexionSupineLeft},
                {(Joint.Knee, Movement.Flexion, ExercisePosition.Supine, Laterality.Right), KneeFlexionSupineRight},
                {(Joint.Neck, Movement.Extension, ExercisePosition.Quadruped, Laterality.Left), NeckExtensionQuadruped},
                {(Joint.Neck, Movement.Flexion, ExercisePosition.Quadruped, Laterality.Left), NeckFlexionQuadruped},
                {(Joint.Neck, Movement.LateralFlexion, ExercisePosition.Quadruped, Laterality.Left), NeckLateralFlexionQuadrupedLeft},
                {(Joint.Neck, Movement.LateralFlexion, ExercisePosition.Quadruped, Laterality.Right), NeckLateralFlexionQuadrupedRight},
                {(Joint.Shoulder, Movement.Abduction, ExercisePosition.SideLying, Laterality.Left), ShoulderAbductionLeft},
                {(Joint.Shoulder, Movement.Abduction, ExercisePosition.SideLying, Laterality.Right), ShoulderAbductionRight},
                {(Joint.Shoulder, Movement.Adduction, ExercisePosition.SideLying, Laterality.Left), ShoulderAdductionLeft},
                {(Joint.Shoulder, Movement.Adduction, ExercisePosition.SideLying, Laterality.Right), ShoulderAdductionRight},
                {(Joint.Shoulder, Movement.Extension, ExercisePosition.Prone, Laterality.Left), ShoulderExtensionProneLeft},
                {(Joint.Shoulder, Movement.Extension, ExercisePosition.Prone, Laterality.Right), ShoulderExtensionProneRight},
                {(Joint.Shoulder, Movement.ExternalRotation, ExercisePosition.Supine90Ab, Laterality.Left), ShoulderExternalRotationSupine90AbdLeft},
                {(Joint.Shoulder, Movement.ExternalRotation, ExercisePosition.Supine90Ab, Laterality.Right), ShoulderExternalRotationSupine90AbdRight},
                {(Joint.Shoulder, Movement.ExternalRotation, ExercisePosition.Supine, Laterality.Left), ShoulderExternalRotationSupineLeft},
                {(Joint.Shoulder, Movement.ExternalRotation, ExercisePosition.Supine, Laterality.Right), ShoulderExternalRotationSupineRight},
                {(Joint.Shoulder, Movement.Flexion, ExercisePosition.Prone, Laterality.Left), ShoulderFlexionProneLeft},
                {(Joint.Shoulder, Movement.Flexion, ExercisePosition.Prone, Laterality.Right), ShoulderFlexionProneRight},
                {(Joint.Shoulder, Movement.InternalRotation, ExercisePosition.Supine90Ab, Laterality.Left), ShoulderInternalRotationSupine90AbdLeft},
                {(Joint.Shoulder, Movement.InternalRotation, ExercisePosition.Supine90Ab, Laterality.Right), ShoulderInternalRotationSupine90AbdRight},
                {(Joint.Shoulder, Movement.InternalRotation, ExercisePosition.Supine, Laterality.Left), ShoulderInternalRotationSupineLeft},
                {(Joint.Shoulder, Movement.InternalRotation, ExercisePosition.Supine, Laterality.Right), ShoulderInternalRotationSupineRight},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.StandingAnkle, Laterality.Left), StandingHipAbductionLeftAnkle},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.StandingAnkle, Laterality.Right), StandingHipAbductionRightAnkle},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.StandingKnee, Laterality.Bilateral), HipAbductionStandingKneeBilateral},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.StandingKnee, Laterality.Left), StandingHipAbductionLeftKnee},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.StandingKnee, Laterality.Right), StandingHipAbductionRightKnee},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.StandingAnkle, Laterality.Left), StandingHipAdductionLeftAnkle},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.StandingAnkle, Laterality.Right), StandingHipAdductionRightAnkle},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.StandingKnee, Laterality.Bilateral), HipAdductionStandingKneeBilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.StandingKnee, Laterality.Left), StandingHipAdductionLeftKnee},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.StandingKnee, Laterality.Right), StandingHipAdductionRightKnee},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree45, Laterality.Bilateral), HipIntRotationSupineBilateral},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree45, Laterality.Left), HipIntRotationSupineLeft},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree45, Laterality.Right), HipIntRotationSupineRight},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree45, Laterality.UnilateralAlternating), HipIntRotationSupineBilateral},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree60, Laterality.Bilateral), HipIntRotationSupineBilateral},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree60, Laterality.Left), HipIntRotationSupineLeft},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree60, Laterality.Right), HipIntRotationSupineRight},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree60, Laterality.UnilateralAlternating), HipIntRotationSupineBilateral},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree90, Laterality.Bilateral), HipAbductionSupine90Bilateral},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree90, Laterality.Left), HipAbductionSupine90Left},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree90, Laterality.Right), HipAbductionSupine90Right},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Degree90, Laterality.UnilateralAlternating), HipAbductionSupine90Unilateral},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Seated, Laterality.Bilateral), HipIntRotationSupineBilateral},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Seated, Laterality.Left), HipIntRotationSupineLeft},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Seated, Laterality.Right), HipIntRotationSupineRight},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.Seated, Laterality.UnilateralAlternating), HipIntRotationSupineBilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree45, Laterality.Bilateral), HipExtRotationSupineBilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree45, Laterality.Left), HipExtRotationSupineLeft},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree45, Laterality.Right), HipExtRotationSupineRight},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree45, Laterality.UnilateralAlternating), HipExtRotationSupineBilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree60, Laterality.Bilateral), HipExtRotationSupineBilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree60, Laterality.Left), HipExtRotationSupineLeft},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree60, Laterality.Right), HipExtRotationSupineRight},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree60, Laterality.UnilateralAlternating), HipExtRotationSupineBilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree90, Laterality.Bilateral), HipAdductionSupine90Bilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree90, Laterality.Left), HipAdductionSupine90Left},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree90, Laterality.Right), HipAdductionSupine90Right},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Degree90, Laterality.UnilateralAlternating), HipAdductionSupine90Unilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Seated, Laterality.Bilateral), HipExtRotationSupineBilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Seated, Laterality.Left), HipExtRotationSupineLeft},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Seated, Laterality.Right), HipExtRotationSupineRight},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.Seated, Laterality.UnilateralAlternating), HipExtRotationSupineBilateral},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.SupineAnkle, Laterality.Bilateral), HipAbductionSupineAnkleBilateral},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.SupineAnkle, Laterality.Left), HipAbductionSupineAnkleLeft},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.SupineAnkle, Laterality.Right), HipAbductionSupineAnkleRight},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.SupineAnkle, Laterality.UnilateralAlternating), HipAbductionSupineAnkleBilateral},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.SupineKnee, Laterality.Bilateral), HipAbductionSupineAnkleBilateral},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.SupineKnee, Laterality.Left), HipAbductionSupineKneeLeft},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.SupineKnee, Laterality.Right), HipAbductionSupineKneeRight},
                {(Joint.Hip, Movement.Abduction, ExercisePosition.SupineKnee, Laterality.UnilateralAlternating), HipAbductionSupineAnkleBilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.SupineAnkle, Laterality.Bilateral), HipAdductionSupineAnkleBilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.SupineAnkle, Laterality.Left), HipAdductionSupineAnkleLeft},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.SupineAnkle, Laterality.Right), HipAdductionSupineAnkleRight},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.SupineAnkle, Laterality.UnilateralAlternating), HipAdductionSupineAnkleBilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.SupineKnee, Laterality.Bilateral), HipAdductionSupineAnkleBilateral},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.SupineKnee, Laterality.Left), HipAdductionSupineKneeLeft},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.SupineKnee, Laterality.Right), HipAdductionSupineKneeRight},
                {(Joint.Hip, Movement.Adduction, ExercisePosition.SupineKnee, Laterality.UnilateralAlternating), HipAdductionSupineAnkleBilateral}
            };

        /// <summary>
        /// Each call returns a new ExerciseItem, so callers never share one instance. Joint and
        /// Movement get their enum default, meaning the member whose underlying value is zero.
        /// Position is None and laterality is Bilateral, followed by the fixed numeric and string
        /// values, three five-second durations, a null and two false flags. IsEditable is set to
        /// true by the object initializer after the constructor runs. Because no four-part key uses
        /// position None, GetImage on a fresh item can only hit a Joint.Custom paddle entry in the
        /// fallback table, and only when default(Joint) is Joint.Custom; otherwise it returns null.
        /// </summary>
        public static ExerciseItem NewExerciseItem() =>
            new ExerciseItem(
                default(Joint),
                default(Movement),
                ExercisePosition.None,
                Laterality.Bilateral,
                1,
                ForceTarget.Manual,
                100.0,
                "N",
                0.75,
                10.0,
                "%",
                TimeSpan.FromSeconds(5),
                TimeSpan.FromSeconds(5),
                TimeSpan.FromSeconds(5),
                null,
                false,
                false)
            {
                IsEditable = true
            };

        /// <summary>
        /// Returns the string for this item's combination, or null when neither table has it; it
        /// never throws on a missing key. The item itself must not be null, because its members are
        /// read directly. Example: (Hip, Abduction, Degree90, Left) hits the four-part table and
        /// returns "Hip Abduction Supine 90 - Left". (Hip, Extension, Custom, Right) misses it and
        /// returns PushUpwardGround from the three-part table.
        /// </summary>
        public static string GetImage(this ExerciseItem exerciseItem)
        {
            // The same image variable receives the out value of both TryGetValue calls. This works
            // because the second lookup runs only when the first returned false, so no earlier
            // result can be overwritten. Putting the four-part lookup first is what lets a
            // laterality-specific string win over the generic one.
            return ExerciseToImageDictionary2.TryGetValue((exerciseItem.Joint, exerciseItem.Movement, exerciseItem.Position, exerciseItem.Laterality), out var image) ?
                image : ExerciseToImageDictionary.TryGetValue((exerciseItem.Joint, exerciseItem.Movement, exerciseItem.Position), out image) ?
                    image : null;
        }

        /// <summary>
        /// Lazily fills the source's ExerciseConfigs and returns whatever the property then holds.
        /// The finder is queried only while the property is null. A non-null result, even an empty
        /// collection, is stored on the source, so later calls return it without calling the finder
        /// again. If the finder returns null, the property stays null and the next call queries the
        /// finder again.
        /// </summary>
        public static IReadOnlyCollection<ExerciseConfig> EnsureExerciseConfigs(this FlattenedTestTypeWithPositionItem source, IGroinBarExerciseConfigFinder finder)
        {
            // Only a null collection counts as missing here. An empty collection is kept as it is
            // and never refreshed.
            if (source.ExerciseConfigs == null)
            {
                // With a null finder the null-conditional call yields null. The assignment then
                // leaves ExerciseConfigs null and the method returns null instead of throwing. The
                // lookup is keyed by the source's Id together with its TestPositionId, so both
                // must already be set before this runs.
                source.ExerciseConfigs = finder?.FindExerciseConfigs(source.Id, source.TestPositionId);
            }

            return source.ExerciseConfigs;
        }

        /// <summary>
        /// Does nothing when the program is null, when its Exercises are null, or when every
        /// exercise already has a config. Otherwise every exercise whose ExerciseConfig is null is
        /// passed to a per-exercise EnsureExerciseConfig overload, and exercises that already have
        /// a config are left alone. The finder is forwarded as given, including null.
        /// </summary>
        public static void EnsureExerciseConfig(this TrainingProgram trainingProgram, IGroinBarExerciseConfigFinder exerciseConfigFinder)
        {
            // The null-conditional chain yields a bool?, so comparing it with true turns both a
            // null program and a null Exercises list into false, which skips the loop.
            if (trainingProgram?.Exercises?.Any(e => e.ExerciseConfig == null) == true)
            {
                // Where is lazy: each exercise's config is tested when the loop reaches it. The
                // filter is applied again here, so the Any pass above only decides whether the
                // loop runs at all.
                foreach (var exercise in trainingProgram.Exercises.Where(e => e.ExerciseConfig == null))
                {
                    // The false argument is passed on to the per-exercise overload unchanged. Each
                    // exercise is handled on its own, one after another, in the order the
                    // Exercises collection lists them.
                    exercise.EnsureExerciseConfig(exerciseConfigFinder, false);
                }
            }
        }
    }
}
