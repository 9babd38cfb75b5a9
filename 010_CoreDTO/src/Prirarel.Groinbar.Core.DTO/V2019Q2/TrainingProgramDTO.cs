/*
 * Data holder for a training program; its validation attributes make the id, name and exercise
 * list mandatory, while the schedule and timestamps are optional.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    public class TrainingProgramDTO
    {
        [RequiredNonDefault]
        public Guid Id { get; set; }

        /// <summary>
        /// By default, [Required] also rejects an empty or whitespace-only name.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// [Required] rejects only a null list, so an empty exercise list still passes validation.
        /// </summary>
        [Required]
        public IEnumerable<TrainingExerciseDTO> Exercises { get; set; }

        public IEnumerable<DateTime> ScheduledDatesUTC { get; set; }

        public DateTime AddedDate { get; set; }

        public DateTime ModifiedDate { get; set; }
    }
}
