using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.RalriVex.Core.Models
{
    public class TrainingSessionRepetitionSummary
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
        /// Gets or sets the repetition date UTC.
        /// </summary>
        /// <value>
        /// The repetition date UTC.
        /// </value>
        [Required]
        public DateTime RepetitionDateUTC { get; set; }

        /// <summary>
        /// Gets or sets the repetition.
        /// </summary>
        /// <value>
        /// The repetition.
        /// </value>
        public int Repetition { get; set; }

        /// <summary>
        /// Gets or sets the time in zone left.
        /// </summary>
        /// <value>
        /// The time in zone left.
        /// </value>
        public double TimeInZoneLeft { get; set; }

        /// <summary>
        /// Gets or sets the time in zone right.
        /// </summary>
        /// <value>
        /// The time in zone right.
        /// </value>
        public double TimeInZoneRight { get; set; }

        /// <summary>
        /// Gets or sets the stability left.
        /// </summary>
        /// <value>
        /// The stability left.
        /// </value>
        public double StabilityLeft { get; set; }

        /// <summary>
        /// Gets or sets the stability right.
        /// </summary>
        /// <value>
        /// The stability right.
        /// </value>
        public double StabilityRight { get; set; }

        /// <summary>
        /// Gets or sets the impulse left.
        /// </summary>
        /// <value>
        /// The impulse left.
        /// </value>
        public double ImpulseLeft { get; set; }

        /// <summary>
        /// Gets or sets the impulse right.
        /// </summary>
        /// <value>
        /// The impulse right.
        /// </value>
        public double ImpulseRight { get; set; }
    }
}
