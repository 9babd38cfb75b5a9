/*
 * Base for session summary list items, holding the athlete, session identifier, UTC session date
 * and exercise summaries shared by each derived item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.Responses
{
    public abstract class TrainingSessionSummaryItemDtoBase
    {
        [RequiredNonDefault]
        public Guid AthleteId { get; set; }

        [RequiredNonDefault]
        public Guid Id { get; set; }

        [RequiredNonDefault]
        public DateTime SessionDateUTC { get; set; }

        /// <summary>
        /// Required rejects only a null list; an empty one passes.
        /// </summary>
        [Required]
        public IReadOnlyList<AthleteSessionExerciseSummaryDto> Exercises { get; set; }
    }
}
