using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.RalriVex.Core.Models
{
    /// <summary>
    /// Required only takes effect when DataAnnotations validation runs. On the Guid and DateTime
    /// members it always passes, because value types are never null. Repetitions fails only when
    /// null, not when empty.
    /// </summary>
    public class TrainingSessionExerciseSummary
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [Required]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the exercise identifier.
        /// </summary>
        /// <value>
        /// The exercise identifier.
        /// </value>
        [Required]
        public Guid ExerciseId { get; set; }

        /// <summary>
        /// Gets or sets the exercise date UTC.
        /// </summary>
        /// <value>
        /// The exercise date UTC.
        /// </value>
        [Required]
        public DateTime ExerciseDateUTC { get; set; }

        /// <summary>
        /// Gets or sets the repetitions.
        /// </summary>
        /// <value>
        /// The repetitions.
        /// </value>
        [Required]
        public IList<TrainingSessionRepetitionSummary> Repetitions { get; set; }
    }
}
