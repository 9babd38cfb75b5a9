/*
 * Defines which knee exercise options go together and turns an exercise item into a test type.
 * Static read-only tables chain the choices: AvailableJoints gives the joint, AvailableMovements
 * gives that joint's movements, and the movement or contraction type then selects the allowed
 * contraction types, lateralities, positions and external-load units. NewExerciseItem builds an
 * editable starting item. ToTestType maps an item's movement and position through a fixed table to
 * a predefined test, then swaps in the same-Id entry from an optional source list, or searches
 * that list by name when no key matches. Two private helpers write the item and the chosen test to
 * Serilog's static Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Extensions
{
    /// <summary>
    /// Holds only static tables and helpers. C# runs the static field initialisers once, in the
    /// order they are written, before the class is first used, so a table that reads another field
    /// must come after it.
    /// </summary>
    public static class NordBordExerciseItemExtension
    {
        /// <summary>
        /// Fixed exercise name strings, kept exactly as spelled and cased here; being private, only
        /// this class can refer to them.
        /// </summary>
        private const string AnkleDorsiflexionSeatedLeft = "Ankle dorsiflexion (seated) left";
        private const string AnkleDorsiflexionSeatedRight = "Ankle dorsiflexion (seated) right";
        private const string AnkleEversionBilateral = "Ankle Eversion - Bilateral";
        private const string AnkleEversionSupineLeft = "ANKLE EVERSION (SUPINE) LEFT";
        private const string AnkleEversionSupineRight = "ANKLE EVERSION (SUPINE) RIGHT";
        private const string AnkleInversionBilateral = "Ankle Inversion - Bilateral";
        private const string AnkleInversionSupineLeft = "ANKLE INVERSION (SUPINE) LEFT";
        private const string AnkleInversionSupineRight = "ANKLE INVERSION (SUPINE) RIGHT";
        private const string ElbowExtensionLeft = "Elbow Extension LEFT";
        private const string ElbowExtensionRight = "Elbow Extension RIGHT";
        private const string ElbowFlexionLeft = "Elbow KneeFlexion LEFT";
        private const string ElbowFlexionRight = "Elbow KneeFlexion RIGHT";
        private const string HipAbductionSupineAnkleBilateral = "HIP ABDUCTION SUPINE (ANKLE) BILATERAL";
        private const string HipAbductionSupineAnkleLeft = "HIP ABDUCTION SUPINE (ANKLE) LEFT";
        private const string HipAbductionSupineAnkleRight = "HIP ABDUCTION SUPINE (ANKLE) RIGHT";
        private const string HipAbductionSupineKneeBilateral = "HIP ABDUCTION SUPINE (ANKLE) BILATERAL";
        private const string HipAbductionSupineKneeLeft = "HIP ABDUCTION SUPINE (ANKLE) LEFT";
        private const string HipAbductionSupineKneeRight = "HIP ABDUCTION SUPINE (ANKLE) RIGHT";
        private const string HipAdductionSupineAnkleBilateral = "HIP ADDUCTION SUPINE (ANKLE) BILATERAL";
        private const string HipAdductionSupineAnkleLeft = "HIP ADDUCTION SUPINE (ANKLE) LEFT";
        private const string HipAdductionSupineAnkleRight = "HIP ADDUCTION SUPINE (ANKLE) RIGHT";
        private const string HipAdductionSupineKneeBilateral = "HIP ADDUCTION SUPINE (ANKLE) BILATERAL";
        private const string HipAdductionSupineKneeLeft = "HIP ADDUCTION SUPINE (ANKLE) LEFT";
        private const string HipAdductionSupineKneeRight = "HIP ADDUCTION SUPINE (ANKLE) RIGHT";
        private const string HipExtRotationSeatedBilateral = "HIP EXT ROTATION (SEATED) BILATERAL";
        private const string HipExtRotationSeatedLeft = "HIP EXT ROTATION (SEATED) LEFT";
        private const string HipExtRotationSeatedRight = "HIP EXT ROTATION (SEATED) RIGHT";
        private const string HipExtRotationSupineBilateral = "HIP EXT ROTATION (SUPINE) BILATERAL";
        private const string HipExtRotationSupineLeft = "HIP EXT ROTATION (SUPINE) LEFT";
        private const string HipExtRotationSupineRight = "HIP EXT ROTATION (SUPINE) RIGHT";
        private const string HipExtensionProneLeft = "HIP EXTENSION (PRONE) LEFT";
        private const string HipExtensionProneRight = "HIP EXTENSION (PRONE) RIGHT";
        private const string HipExtensionStandingLeft = "HIP EXTENSION (STANDING) LEFT";
        private const string HipExtensionStandingRight = "HIP EXTENSION (STANDING) RIGHT";
        private const string HipFlexionProneLeft = "HIP FLEXION (PRONE) LEFT";
        private const string HipFlexionProneRight = "HIP FLEXION (PRONE) RIGHT";
        private const string HipFlexionSeatedLeft = "HIP FLEXION (SEATED) LEFT";
        private const string HipFlexionSeatedRight = "HIP FLEXION (SEATED) RIGHT";
        private const string HipFlexionStandingLeft = "HIP FLEXION (STANDING) LEFT";
        private const string HipFlexionStandingRight = "HIP FLEXION (STANDING) RIGHT";
        private const string HipFlexionSupineLeft = "HIP FLEXION (SUPINE) LEFT";
        private const string HipFlexionSupineRight = "HIP FLEXION (SUPINE) RIGHT";
        private const string HipIntRotationSeatedBilateral = "HIP INT ROTATION (SEATED) BILATERAL";
        private const string HipIntRotationSeatedLeft = "HIP INT ROTATION (SEATED) LEFT";
        private const string HipIntRotationSeatedRight = "HIP INT ROTATION (SEATED) RIGHT";
        private const string HipIntRotationSupineBilateral = "HIP INT ROTATION (SUPINE) BILATERAL";
        private const string HipIntRotationSupineLeft = "HIP INT ROTATION (SUPINE) LEFT";
        private const string HipIntRotationSupineRight = "HIP INT ROTATION (SUPINE) RIGHT";
        private const string KneeFlexionStandingLeft = "KNEE FLEXION (STANDING) LEFT";
        private const string KneeFlexionStandingRight = "KNEE FLEXION (STANDING) RIGHT";
        private const string KneeFlexionSupineLeft = "KNEE FLEXION (SUPINE) LEFT";
        private const string KneeFlexionSupineRight = "KNEE FLEXION (SUPINE) RIGHT";
        private const string LeftSideKicker = "Left side kicker";
        private const string NeckExtensionQuadruped = "NECK EXTENSION (QUADRUPED)";
        private const string NeckFlexionQuadruped = "NECK FLEXION (QUADRUPED)";
        private const string NeckLateralFlexionQuadrupedLeft = "NECK LATERAL FLEXION (QUADRUPED) LEFT";
        private const string NeckLateralFlexionQuadrupedRight = "NECK LATERAL FLEXION (QUADRUPED) RIGHT";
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
        private const string ShoulderExternalSupine90AbdLeft = "SHOULDER EXTERNAL (SUPINE) 90 ABD LEFT";
        private const string ShoulderExternalSupine90AbdRight = "SHOULDER EXTERNAL (SUPINE) 90 ABD RIGHT";
        private const string ShoulderExternalRotationSupineLeft = "Shoulder External Rotation (supine - neutral) Left";
        private const string ShoulderExternalRotationSupineRight = "Shoulder External Rotation (supine - neutral) RIGHT";
        private const string ShoulderFlexionProneLeft = "SHOULDER FLEXION (PRONE) LEFT";
        private const string ShoulderFlexionProneRight = "SHOULDER FLEXION (PRONE) RIGHT";
        private const string ShoulderInternalSupine90AbdLeft = "SHOULDER INTERNAL (SUPINE) 90 ABD LEFT";
        private const string ShoulderInternalSupine90AbdRight = "SHOULDER INTERNAL (SUPINE) 90 ABD RIGHT";
        private const string ShoulderInternalRotationSupineLeft = "Shoulder internal Rotation (supine - neutral) Left";
        private const string ShoulderInternalRotationSupineRight = "Shoulder internal Rotation (supine - neutral) RIGHT";
        private const string StandingHipAbductionLeftAnkle = "STANDING HIP ABDUCTION LEFT (ANKLE)";
        private const string StandingHipAbductionLeftKnee = "STANDING HIP ABDUCTION LEFT (KNEE)";
        private const string StandingHipAbductionRightAnkle = "STANDING HIP ABDUCTION RIGHT (ANKLE)";
        private const string StandingHipAbductionRightKnee = "STANDING HIP ABDUCTION RIGHT (KNEE)";
        private const string StandingHipAdductionLeftAnkle = "STANDING HIP ADDUCTION LEFT (ANKLE)";
        private const string StandingHipAdductionLeftKnee = "STANDING HIP ADDUCTION LEFT (KNEE)";
        private const string StandingHipAdductionRightAnkle = "STANDING HIP ADDUCTION RIGHT (ANKLE)";
        private const string StandingHipAdductionRightKnee = "STANDING HIP ADDUCTION RIGHT (KNEE)";

        /// <summary>
        /// One shared read-only instance that AvailableLateralities and
        /// AvailableLateralitiesByContractionType both point to. It must stay above them, because a
        /// static field declared later would still be null when their initialisers run.
        /// </summary>
        public static readonly IReadOnlyCollection<Laterality> AllLateralities = new List<Laterality>
        {
            Laterality.Bilateral,
            Laterality.UnilateralAlternating,
            Laterality.Left,
            Laterality.Right
        }
            .AsReadOnly();

        // Note: update AvailableMovements based on AvailableJoints
        public static readonly IReadOnlyCollection<Joint> AvailableJoints = new List<Joint>
        {
            Joint.Knee
        }
            .AsReadOnly();

        /// <summary>
        /// Keyed by joint, with Knee as the only key, matching AvailableJoints. Reading it by
        /// indexer for any other joint throws KeyNotFoundException, so a new joint needs an entry
        /// here as well.
        /// </summary>
        public static readonly IReadOnlyDictionary<Joint, IReadOnlyCollection<Movement>> AvailableMovements = new Dictionary<Joint, IReadOnlyCollection<Movement>>
        {
            {
                Joint.Knee,
                new List<Movement>
                {
                    Movement.Nordic,
                    Movement.KneeFlexion,
                    Movement.Razor,
                }.AsReadOnly()
            },
        }.AsReadOnly();

        /// <summary>
        /// Gives, per movement, the contraction types the movement allows. KneeFlexion allows only
        /// Isometric, while Nordic and Razor each allow Eccentric and EccentricConcentric. A caller
        /// picks the movement first and then offers the list found here.
        /// </summary>
        public static readonly IReadOnlyDictionary<Movement, IReadOnlyCollection<ContractionType>> AvailableContractionTypes = new Dictionary<Movement, IReadOnlyCollection<ContractionType>>
        {
            {
                Movement.KneeFlexion, new List<ContractionType>
                {
                    ContractionType.Isometric
                }.AsReadOnly()
            },

            {
                Movement.Nordic, new List<ContractionType>
                {
                    ContractionType.Eccentric,
                    ContractionType.EccentricConcentric
                }.AsReadOnly()
            },

            {
                Movement.Razor, new List<ContractionType>
                {
                    ContractionType.Eccentric,
                    ContractionType.EccentricConcentric
                }.AsReadOnly()
            },
        }.AsReadOnly();

        /// <summary>
        /// The key is the (joint, movement) pair, so the same movement under another joint would
        /// need its own entry. All three knee movements currently map to the full AllLateralities
        /// list.
        /// </summary>
        public static readonly IReadOnlyDictionary<(Joint Joint, Movement Movement), IReadOnlyCollection<Laterality>> AvailableLateralities = new Dictionary<(Joint Joint, Movement Movement), IReadOnlyCollection<Laterality>>
        {
            { (Joint.Knee, Movement.KneeFlexion), AllLateralities }
            , { (Joint.Knee, Movement.Nordic), AllLateralities }
            , { (Joint.Knee, Movement.Razor), AllLateralities }
        }.AsReadOnly();

        /// <summary>
        /// The same lateralities looked up by contraction type instead of by joint and movement;
        /// each of the three contraction types offers all four lateralities.
        /// </summary>
        public static readonly IReadOnlyDictionary<ContractionType, IReadOnlyCollection<Laterality>> AvailableLateralitiesByContractionType = new Dictionary<ContractionType, IReadOnlyCollection<Laterality>>
        {
            {
                ContractionType.Isometric, AllLateralities
            },
            {
                ContractionType.Eccentric, AllLateralities
            },
            {
                ContractionType.EccentricConcentric, AllLateralities
            }
        };

        /// <summary>
        /// Each (movement, position) pair listed here is also a key of
        /// ExerciseToTestTypeDictionary. For example, (KneeFlexion, Prone30) maps to Iso30Test and
        /// (Nordic, None) to NordicTest, so any choice taken from this table resolves in ToTestType
        /// without the name-search fallback.
        /// </summary>
        public static readonly IReadOnlyDictionary<(Joint Joint, Movement Movement), IReadOnlyCollection<ExercisePosition>> AvailablePositions = new Dictionary<(Joint Joint, Movement Movement), IReadOnlyCollection<ExercisePosition>>
        {
            {
                (Joint.Knee, Movement.KneeFlexion),
                new List<ExercisePosition>
                {
                    ExercisePosition.Prone0,
                    ExercisePosition.Prone30,
                    ExercisePosition.Prone60
                }.AsReadOnly()
            }
            , {
                (Joint.Knee, Movement.Nordic),
                new List<ExercisePosition> {ExercisePosition.None}.AsReadOnly()
            }
            , {
                (Joint.Knee, Movement.Razor),
                new List<ExercisePosition> {ExercisePosition.None}.AsReadOnly()
            }
        }.AsReadOnly();

        /// <summary>
        /// Gives the same positions keyed by contraction type. Since Isometric belongs only to
        /// KneeFlexion, it gets the three prone positions, and both eccentric types get None, as
        /// Nordic and Razor do above.
        /// </summary>
        public static readonly IReadOnlyDictionary<ContractionType, IReadOnlyCollection<ExercisePosition>> AvailablePositionsByContractionType = new Dictionary<ContractionType, IReadOnlyCollection<ExercisePosition>>
        {
            {
                ContractionType.Isometric,
                new List<ExercisePosition>
                {
                    ExercisePosition.Prone0,
                    ExercisePosition.Prone30,
                    ExercisePosition.Prone60
                }.AsReadOnly()
            },
            {
                ContractionType.Eccentric,
                new List<ExercisePosition>
                {
                    ExercisePosition.None
                }.AsReadOnly()
            },
            {
                ContractionType.EccentricConcentric,
                new List<ExercisePosition>
                {
                    ExercisePosition.None
                }.AsReadOnly()
            }
        };

        /// <summary>
        /// The selectable load units, Kg and Lbs. Like AllLateralities, it is declared before
        /// AvailableExternalLoadUnits so that table does not capture null.
        /// </summary>
        public static readonly IReadOnlyCollection<WeightUnit> AllWeightUnits = new List<WeightUnit>
        {
            WeightUnit.Kg,
            WeightUnit.Lbs
        }
            .AsReadOnly();

        /// <summary>
        /// A one-entry list holding NA, so a contraction type without an external load still offers
        /// exactly one unit instead of an empty list.
        /// </summary>
        public static readonly IReadOnlyCollection<WeightUnit> EmptyWeightUnit = new List<WeightUnit>
        {
            WeightUnit.NA
        }
            .AsReadOnly();

        /// <summary>
        /// Isometric maps to the NA-only list, while Eccentric and EccentricConcentric map to Kg
        /// and Lbs.
        /// </summary>
        public static readonly IReadOnlyDictionary<ContractionType, IReadOnlyCollection<WeightUnit>> AvailableExternalLoadUnits = new Dictionary<ContractionType, IReadOnlyCollection<WeightUnit>>
        {
            {
                ContractionType.Isometric, EmptyWeightUnit
            },
            {
                ContractionType.Eccentric, AllWeightUnits
            },
            {
                ContractionType.EccentricConcentric, AllWeightUnits
            }
        };

        /// <summary>
        /// Keyed by movement and position only; the joint is not part of the key. Its five entries
        /// are the local defaults that ToTestType starts from.
        /// </summary>
        private static readonly IReadOnlyDictionary<(Movement Movement, ExercisePosition Position), TestTypeItem> ExerciseToTestTypeDictionary =
            new Dictionary<(Movement Movement, ExercisePosition Position), TestTypeItem>
            {
                {(Movement.Nordic, ExercisePosition.None), TestConstants.NordicTest},
                {(Movement.Razor, ExercisePosition.None), TestConstants.RazorTest},
                {(Movement.KneeFlexion, ExercisePosition.Prone0), TestConstants.IsoProneTest},
                {(Movement.KneeFlexion, ExercisePosition.Prone30), TestConstants.Iso30Test},
                {(Movement.KneeFlexion, ExercisePosition.Prone60), TestConstants.Iso60Test}
            };

        /// <summary>
        /// Inverse of the table above, grouped by test type with the default equality of
        /// TestTypeItem, so one test could list several (movement, position) pairs. ToLookup throws
        /// on a null source, so this field must stay below ExerciseToTestTypeDictionary.
        /// </summary>
        private static readonly ILookup<TestTypeItem, (Movement Movement, ExercisePosition Position)> TestTypeToExerciseDictionary =
            ExerciseToTestTypeDictionary.ToLookup(kv => kv.Value, kv => kv.Key);

        /// <summary>
        /// Builds a fresh item with Joint.Knee, the only entry of AvailableJoints, and
        /// Movement.Invalid with ExercisePosition.None. That pair is not a key of
        /// ExerciseToTestTypeDictionary, so ToTestType on an untouched item goes straight to the
        /// name-search fallback.
        /// </summary>
        public static ExerciseItem NewExerciseItem()
        {
            var item = new ExerciseItem(Joint.Knee, Movement.Invalid, ContractionType.NA, ExercisePosition.None,
                Laterality.Bilateral, 0, WeightUnit.NA, 1, ForceTarget.Manual, 100, Constants.Constants.NewtonUnit, 0.75,
                10, Constants.Constants.PercentageUnit, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.FromSeconds(5));
            // Set after construction so that the new item starts out editable.
            item.IsEditable = true;
            return item;
        }

        /// <summary>
        /// Convert an exercise item to test type
        /// </summary>
        public static TestTypeItem ToTestType(this ExerciseItem exerciseItem, IEnumerable<TestTypeItem> source = null)
        {
            // debugging only
            try
            { 
                // The try block only lists the supplied tests in the log. Any exception it raises
                // is caught and ignored, so logging cannot stop the conversion.
                Log.Debug("ToTestType");
                if (source != null)
                {

                    // An array is used as it is. Any other sequence is copied once into an array
                    // before it is looped over.
                    IEnumerable<TestTypeItem> enumerable = source as TestTypeItem[] ?? source.ToArray();
                    foreach (var elem in enumerable)
                    {
                        // The null-conditional reads let null elements be logged as blanks instead
                        // of throwing.
                        Log.Debug($"Test {elem?.Name}({elem?.Id})");
                    }
                }
            }
            catch (Exception)
            {
                
            }

            // Stays null when there is no exercise, when the key lookup fails with no source
            // given, or when the fallback search finds nothing.
            TestTypeItem result = null;
            if (exerciseItem == null)
            {
                return result;
            }
            // Logged only after the null check above, so LogExercise's own null branch is not
            // reached from here.
            LogExercise(exerciseItem); // debugging

            // On a miss, TryGetValue sets result to null. For example, (KneeFlexion, Prone60) hits
            // and yields Iso60Test, while (Nordic, Prone0) misses and falls through to the source
            // search.
            if (!ExerciseToTestTypeDictionary.TryGetValue((exerciseItem.Movement, exerciseItem.Position), out result))
            {
                Log.Warning($"Unable to find test type match of [{exerciseItem.Joint}] [{exerciseItem.Movement}] [{exerciseItem.Position}].");
                if (source != null)
                {
                    // Takes the first source test whose name contains, ignoring case, either the
                    // movement's or the position's GetEnumDescription text. The order of the
                    // source therefore decides which test is picked when several names match, and
                    // null tests or names are skipped instead of throwing.
                    result = source.FirstOrDefault(t => (t?.Name?.Contains(exerciseItem.Movement.GetEnumDescription(), StringComparison.OrdinalIgnoreCase) == true
                                                         || (t?.Name != null && t.Name.Contains(exerciseItem.Position.GetEnumDescription(), StringComparison.OrdinalIgnoreCase))));
                    LogTestType(result); // debugging
                }
            }
            else
            {
                Log.Debug("Found the local predefined test type.");
                LogTestType(result);
                if (source != null)
                {
                    // Matches on Id only, so the source's instance, with its own name and paddle
                    // descriptions, replaces the local constant. When no Id matches, the local
                    // constant is returned.
                    var predefined = source.FirstOrDefault(t => t.Id == result.Id);
                    if (predefined != null)
                    {
                        Log.Debug("Changed test type to the one from API");
                        LogTestType(predefined);
                        result = predefined;
                    }
                }
            }

            // Returns either the local constant, its same-Id replacement from source, the
            // name-matched source test, or null.
            return result;
        }

        /// <summary>
        /// Writes one information line with the exercise's id, joint, movement, position and
        /// laterality, or a warning when the item is null.
        /// </summary>
        private static void LogExercise(ExerciseItem exerciseItem)
        {
            if (exerciseItem == null)
            {
                Log.Warning($"Exercise is null");
                return;
            }

            Log.Information($"Exercise item is [{exerciseItem.Id}] [{exerciseItem.Joint}] [{exerciseItem.Movement}] [{exerciseItem.Position}] [{exerciseItem.Laterality}]");
        }

        /// <summary>
        /// Logs a null test as a warning. Otherwise it writes two information lines: name, id and
        /// the inner and outer paddle flags, then the inner left, inner right, outer left and outer
        /// right descriptions.
        /// </summary>
        private static void LogTestType(TestTypeItem testType)
        {
            if (testType == null)
            {
                Log.Warning($"Test Type is null");
                return;
            }
            Log.Information($"Test Type: [{testType.Name}] [{testType.Id}], [{testType.InnerPaddlesAreActive}|{testType.OuterPaddlesAreActive}]");
            Log.Information($"IL[{testType.InnerLeftDescription}] IR[{testType.InnerRightDescription}] OL[{testType.OuterLeftDescription}] OR[{testType.OuterRightDescription}]");
        }
    }
}
