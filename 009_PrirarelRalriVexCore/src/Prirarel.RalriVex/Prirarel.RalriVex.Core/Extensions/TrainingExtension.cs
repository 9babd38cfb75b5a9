/*
 * Computes spread statistics over sequences of doubles and converts training enums, position ids
 * and exercise configuration between the core models and the Groinbar DTO types. Enum pairs are
 * mapped by member name first and by underlying number otherwise, while paddle and foot positions
 * travel as long ids. ToExerciseConfig builds on those helpers to turn one configuration DTO into
 * a core ExerciseConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class TrainingExtension
    {
        /// <summary>
        /// Returns the sample standard deviation, dividing by n-1, or with getStability the
        /// deviation divided by the mean; a null or empty sequence yields 0. The sequence is
        /// materialised once so it is enumerated only for the average, the sum and the count.
        /// </summary>
        public static double StandardDeviation(this IEnumerable<double> values, bool getStability = false)
        {
            var toReturn = 0d;
            var valuesList = values?.ToList();
            if (valuesList != null && valuesList.Any())
            {
                var avg = valuesList.Average();
                // Example: values 2, 4, 6 give mean 4, squared deviations 4, 0, 4 summing to 8, 8
                // / 2 = 4, so the result is 2. A single value gives 0 / 0, which makes the result
                // NaN.
                toReturn = Math.Sqrt(valuesList.Sum((d) => Math.Pow(d - avg, 2)) / (valuesList.Count() - 1));
                if (getStability)
                {
                    // The 2, 4, 6 example becomes 2 / 4 = 0.5; a mean of zero produces an infinite
                    // or NaN result.
                    toReturn /= avg;
                }
            }

            return toReturn;
        }

        public static double Stability(this IEnumerable<double> values)
        {
            return values.StandardDeviation(true);
        }

        /// <summary>
        /// Maps by member name, so the two enums may number their members differently; when the
        /// name is missing from the target, the same underlying number is cast across instead.
        /// </summary>
        public static Groinbar.Core.DTO.V2019Q2.Movement ToMovementDTO(this Movement movement)
        {
            var result = Enum.TryParse<Groinbar.Core.DTO.V2019Q2.Movement>(movement.ToString(), out var movementDTO);
            return result ? movementDTO : (Groinbar.Core.DTO.V2019Q2.Movement)movement;
        }

        public static Movement ToMovementModel(this Groinbar.Core.DTO.V2019Q2.Movement movement)
        {
            var result = Enum.TryParse<Movement>(movement.ToString(), out var movementModel);
            return result ? movementModel : (Movement)movement;
        }

        public static Groinbar.Core.DTO.V2019Q2.Joint ToJointDTO(this Joint joint)
        {
            var result = Enum.TryParse<Groinbar.Core.DTO.V2019Q2.Joint>(joint.ToString(), out var jointDTO);
            return result ? jointDTO : (Groinbar.Core.DTO.V2019Q2.Joint)joint;
        }

        public static Joint ToJointModel(this Groinbar.Core.DTO.V2019Q2.Joint joint)
        {
            var result = Enum.TryParse<Joint>(joint.ToString(), out var jointModel);
            return result ? jointModel : (Joint)joint;
        }

        /// <summary>
        /// The enum value is cast to int and then widened to long for storage as an id.
        /// </summary>
        public static long ToPaddlePositionId(this Groinbar.Core.DTO.V2020Q2.PaddlePosition value)
        {
            return (int)value;
        }

        /// <summary>
        /// Reverses ToPaddlePositionId by narrowing the id back to int before casting to the enum.
        /// </summary>
        public static Groinbar.Core.DTO.V2020Q2.PaddlePosition ToPaddlePositionDTO(this long paddlePositionId)
        {
            return (Groinbar.Core.DTO.V2020Q2.PaddlePosition)((int) paddlePositionId);
        }

        public static long ToFootPositionId(this Groinbar.Core.DTO.V2020Q2.FootPosition value)
        {
            return (int)value;
        }

        public static Groinbar.Core.DTO.V2020Q2.FootPosition ToFootPositionDTO(this long footPositionId)
        {
            return (Groinbar.Core.DTO.V2020Q2.FootPosition)((int)footPositionId);
        }

        /// <summary>
        /// Joint and Movement go through the name-based mappings, Position and Laterality are cast
        /// by underlying number, and the paddle and foot defaults become long ids. A null DTO
        /// throws when its first property is read.
        /// </summary>
        public static ExerciseConfig ToExerciseConfig(this Groinbar.Core.DTO.V2020Q2.ExerciseConfigDTO exerciseConfigDTO)
        {
            var exerciseConfig = new ExerciseConfig
            {
                Joint                    = exerciseConfigDTO.Joint.ToJointModel(),
                Movement                 = exerciseConfigDTO.Movement.ToMovementModel(),
                Position                 = (ExercisePosition)exerciseConfigDTO.Position,
                Laterality               = (Laterality)exerciseConfigDTO.Laterality,
                TestTypeId               = exerciseConfigDTO.TestTypeId,
                TestPositionId           = exerciseConfigDTO.TestPositionId,
                BarHeightVisible         = exerciseConfigDTO.BarHeightVisible,
                BarHeightRequired        = exerciseConfigDTO.BarHeightRequired,
                BarHeightDefaultId       = exerciseConfigDTO.BarHeightDefaultValue,
                BarRotationVisible       = exerciseConfigDTO.BarRotationVisible,
                BarRotationRequired      = exerciseConfigDTO.BarRotationRequired,
                BarRotationDefaultId     = exerciseConfigDTO.BarRotationDefaultValue,
                PaddlePositionVisible    = exerciseConfigDTO.PaddlePositionVisible,
                PaddlePositionRequired   = exerciseConfigDTO.PaddlePositionRequired,
                PaddlePositionDefaultId  = exerciseConfigDTO.PaddlePositionDefaultValue.ToPaddlePositionId(),
                FootPositionVisible      = exerciseConfigDTO.FootPositionVisible,
                FootPositionRequired     = exerciseConfigDTO.FootPositionRequired,
                FootPositionDefaultId    = exerciseConfigDTO.FootPositionDefaultValue.ToFootPositionId(),
                Name                     = exerciseConfigDTO.Name,
                Instructions             = exerciseConfigDTO.Instructions,
                VideoThumbnail           = exerciseConfigDTO.VideoThumbnail,
                StreamingLocator         = exerciseConfigDTO.StreamingLocator,
            };

            return exerciseConfig;
        }
    }
}
