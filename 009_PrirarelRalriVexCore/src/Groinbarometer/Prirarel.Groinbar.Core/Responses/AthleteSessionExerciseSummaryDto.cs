/*
 * Response item for one exercise within a session, listing its repetition summaries with its own
 * and its program-exercise identifiers and UTC date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.Responses
{
    public class AthleteSessionExerciseSummaryDto
    {
        /// <summary>
        /// A null list fails Required; an empty list passes.
        /// </summary>
        [Required]
        public IReadOnlyList<AthleteSessionRepetitionSummaryDto> Repetitions { get; set; }

        [RequiredNonDefault]
        public Guid Id { get; set; }

        [RequiredNonDefault]
        public Guid ProgramExerciseId { get; set; }

        [RequiredNonDefault]
        public DateTime ExerciseDateUTC { get; set; }
    }
}
