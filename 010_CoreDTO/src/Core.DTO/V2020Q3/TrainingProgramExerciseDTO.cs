/*
 * Defines one exercise in a training program: contraction and rest times, a force goal with
 * tolerance, the training zone, side, movement and joint, the repetition count, its position in
 * the program, and the test type and position it relates to.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Prirarel.Cloud.Core.DataAnnotations;

using V2019Q2Dto = Prirarel.Groinbar.Core.DTO.V2019Q2;

namespace Prirarel.Groinbar.Core.DTO.V2020Q3
{
    public class TrainingProgramExerciseDTO
    {
        /// <summary>
        /// Leaves every property at its default, for deserializers or callers that set the
        /// properties afterwards.
        /// </summary>
        public TrainingProgramExerciseDTO()
        {
        }

        /// <summary>
        /// Copies each argument into the property of the same name without checks.
        /// </summary>
        public TrainingProgramExerciseDTO(Guid id, TimeSpan contractionTime, double forceGoal, V2019Q2Dto.ForceTarget trainingZone, V2019Q2Dto.Laterality laterality, V2019Q2Dto.Movement movement, V2019Q2Dto.Joint joint, int repetitions, TimeSpan restTime, TimeSpan restTimeAfterSet, double tolerance, int order, Guid testTypeId, Guid testPositionId)
        {
            Id = id;
            ContractionTime = contractionTime;
            ForceGoal = forceGoal;
            TrainingZone = trainingZone;
            Laterality = laterality;
            Movement = movement;
            Joint = joint;
            Repetitions = repetitions;
            RestTime = restTime;
            RestTimeAfterSet = restTimeAfterSet;
            Tolerance = tolerance;
            Order = order;
            TestTypeId = testTypeId;
            TestPositionId = testPositionId;
        }

        [RequiredNonDefault]
        public Guid Id { get; set; }

        /// <summary>
        /// Required checks only for null, so on non-nullable TimeSpan, double, int and enum
        /// properties it always passes. For example, a ForceGoal of 0 is accepted.
        /// </summary>
        [Required]
        public TimeSpan ContractionTime { get; set; }

        [Required]
        public double ForceGoal { get; set; }

        [Required]
        public V2019Q2Dto.ForceTarget TrainingZone { get; set; }

        [Required]
        public V2019Q2Dto.Laterality Laterality { get; set; }

        [Required]
        public V2019Q2Dto.Movement Movement { get; set; }

        [Required]
        public V2019Q2Dto.Joint Joint { get; set; }

        [Required]
        public int Repetitions { get; set; }

        [Required]
        public TimeSpan RestTime { get; set; }

        [Required]
        public TimeSpan RestTimeAfterSet { get; set; }

        [Required]
        public double Tolerance { get; set; }

        /// <summary>
        /// Range starts at 1, so an Order of 0 or a negative Order fails validation; the first
        /// exercise has Order 1.
        /// </summary>
        [RequiredNonDefault]
        [Range(1, int.MaxValue)]
        public int Order { get; set; }

        /// <summary>
        /// Both test ids must not be empty Guids.
        /// </summary>
        [RequiredNonDefault]
        public Guid TestTypeId { get; set; }

        [RequiredNonDefault]
        public Guid TestPositionId { get; set; }
    }
}
