/*
 * Describes one exercise of a training program: timing, force goal and zone, side, movement and
 * joint, repetitions, rests, tolerance and place in the sequence.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    public class TrainingExerciseDTO
    {
        [RequiredNonDefault]
        public Guid Id { get; set; }

        /// <summary>
        /// Required never fails on a non-nullable value type such as TimeSpan, double, int or an
        /// enum, so these members pass validation even at their defaults.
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

        [Required]
        public string ToleranceUnit { get; set; }

        /// <summary>
        /// Range rejects any Order below 1, so 0 fails and numbering starts at 1.
        /// </summary>
        [RequiredNonDefault]
        [Range(1, int.MaxValue)]
        public int Order { get; set; }

        [RequiredNonDefault]
        public Guid TrainingPositionId { get; set; }

        /// <summary>
        /// TestTypeId and TestPositionId have no attribute, so an empty Guid is accepted here.
        /// </summary>
        public Guid TestTypeId { get; set; }

        public Guid TestPositionId { get; set; }
    }
}
