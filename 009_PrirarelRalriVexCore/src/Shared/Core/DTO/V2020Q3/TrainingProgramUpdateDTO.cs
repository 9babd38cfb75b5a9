/*
 * Carries a training program's name, exercises, scheduled UTC dates and modified date for an
 * update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Prirarel.Cloud.Core.DataAnnotations;


namespace Prirarel.Groinbar.Core.DTO.V2020Q3
{
    public class TrainingProgramUpdateDTO
    {
        public TrainingProgramUpdateDTO(Guid id, Guid newTrainingProgramId, string name, IEnumerable<TrainingProgramExerciseDTO> exercises, IEnumerable<DateTime> scheduledDatesUTC, DateTime modifiedDate)
        {
            NewTrainingProgramId = newTrainingProgramId;
            Id = id;
            Name = name;
            // This constructor turns null collections into empty sequences, so an instance built
            // here never has null Exercises or ScheduledDatesUTC. The parameterless constructor
            // leaves both null, and Required then rejects a null Exercises.
            Exercises = exercises ?? Enumerable.Empty<TrainingProgramExerciseDTO>();
            ScheduledDatesUTC = scheduledDatesUTC ?? Enumerable.Empty<DateTime>();
            ModifiedDate = modifiedDate;
        }

        public TrainingProgramUpdateDTO() { }

        [RequiredNonDefault]
        public Guid Id { get; set; }
        
        /// <summary>
        /// This property has no attribute, so Guid.Empty is accepted.
        /// </summary>
        public Guid NewTrainingProgramId { get; set; }
        
        [Required]
        public string Name { get; set; }
        
        [Required]
        public IEnumerable<TrainingProgramExerciseDTO> Exercises { get; set; }

        public IEnumerable<DateTime> ScheduledDatesUTC { get; set; }

        [RequiredNonDefault]
        public DateTime ModifiedDate { get; set; }
    }
}
