/*
 * Represents a training program as set up for use: a string id, the program it comes from, its
 * name, its exercises, optional UTC schedule dates, and added and modified dates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.V2020Q3
{
    public class TrainingProgramInstanceDTO
    {
        [RequiredNonDefault]
        public string Id { get; set; }

        [RequiredNonDefault]
        public Guid ProgramId { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public IEnumerable<TrainingProgramExerciseDTO> Exercises { get; set; }

        /// <summary>
        /// ScheduledDatesUTC has no annotation, so it may be null or empty.
        /// </summary>
        public IEnumerable<DateTime> ScheduledDatesUTC { get; set; }

        [RequiredNonDefault]
        public DateTime AddedDate { get; set; }

        [RequiredNonDefault]
        public DateTime ModifiedDate { get; set; }
    }
}
