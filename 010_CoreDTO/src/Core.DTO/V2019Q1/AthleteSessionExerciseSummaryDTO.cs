/*
 * Describes one exercise done in a session: its own id, the program exercise it belongs to, its
 * repetition summaries and the UTC date, each marked required.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.V2020Q1
{
    public class AthleteSessionExerciseSummaryDTO
    {
        [RequiredNonDefault]
        public Guid Id { get; set; }

        [RequiredNonDefault]
        public Guid ProgramExerciseId { get; set; }

        [Required]
        public IEnumerable<AthleteSessionRepetitionSummaryDTO> Repetitions { get; set; }

        [RequiredNonDefault]
        public DateTime ExerciseDateUTC { get; set; }
    }
}
