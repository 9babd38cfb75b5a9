/*
 * Describes one exercise within a training program. It holds the timing, force goal and tolerance,
 * target zone, side, movement, joint, repetitions and place in the sequence, plus the test type
 * and position it refers to.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;
using Prirarel.Groinbar.Core.DTO.V2019Q2;


namespace Prirarel.Groinbar.Core.DTO.V2020Q3
{
    public class TrainingProgramExerciseDTO
    {
        public TrainingProgramExerciseDTO() { }

        /// <summary>
        /// Arguments are assigned by position with no checks. Several parameters share a type
        /// (three TimeSpans, two doubles, two ints, four Guids), so two swapped arguments of the
        /// same type still compile.
        /// </summary>
        public TrainingProgramExerciseDTO(Guid id, Guid newTrainingProgramExerciseId, TimeSpan contractionTime, double forceGoal, ForceTarget trainingZone, Laterality laterality, Movement movement, Joint joint, int repetitions, TimeSpan restTime, TimeSpan restTimeAfterSet, double tolerance, int order, Guid testTypeId, Guid testPositionId)
        {
            Id = id;
            NewTrainingProgramExerciseId = newTrainingProgramExerciseId;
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
        /// This property has no attribute, so Guid.Empty passes validation.
        /// </summary>
        public Guid NewTrainingProgramExerciseId { get; set; }      
        
        /// <summary>
        /// Required only rejects null, and these value-typed fields can never be null, so
        /// TimeSpan.Zero, 0 and enum zero values all pass.
        /// </summary>
        [Required]
        public TimeSpan ContractionTime { get; set; }

        [Required]
        public double ForceGoal { get; set; }

        [Required]
        public ForceTarget TrainingZone { get; set; }

        [Required]
        public Laterality Laterality { get; set; }
        
        [Required]
        public Movement Movement { get; set; }
        
        [Required]
        public Joint Joint { get; set; }
        
        [Required]
        public int Repetitions { get; set; }

        [Required]
        public TimeSpan RestTime { get; set; }

        [Required]
        public TimeSpan RestTimeAfterSet { get; set; }

        [Required]
        public double Tolerance { get; set; }

        /// <summary>
        /// Range rejects 0 and negative values, so 1 is the lowest Order that is accepted.
        /// </summary>
        [RequiredNonDefault]
        [Range(1, int.MaxValue)]
        public int Order { get; set; }
        
        [RequiredNonDefault]
        public Guid TestTypeId { get; set; }

        [RequiredNonDefault]
        public Guid TestPositionId { get; set; }
    }
}
