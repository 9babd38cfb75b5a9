/*
 * Carries a training program's updated id, name, exercises, UTC schedule dates and modification
 * date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.V2020Q3
{
    public class TrainingProgramUpdateDTO
    {
        /// <summary>
        /// Assigns each argument to its property without checks. The exercise and date sequences
        /// are stored as the references passed in, so later changes to them show through.
        /// </summary>
        public TrainingProgramUpdateDTO(Guid id, string name, IEnumerable<TrainingProgramExerciseDTO> exercises, IEnumerable<DateTime> scheduledDatesUTC, DateTime modifiedDate)
        {
            Id = id;
            Name = name;
            Exercises = exercises;
            ScheduledDatesUTC = scheduledDatesUTC;
            ModifiedDate = modifiedDate;
        }

        /// <summary>
        /// Leaves every property at its default, for deserializers that set the properties
        /// afterwards.
        /// </summary>
        public TrainingProgramUpdateDTO()
        {
        }

        [RequiredNonDefault]
        public Guid Id { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public IEnumerable<TrainingProgramExerciseDTO> Exercises { get; set; }

        public IEnumerable<DateTime> ScheduledDatesUTC { get; set; }

        [RequiredNonDefault]
        public DateTime ModifiedDate { get; set; }
    }
}
