using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.RalriVex.Core.Models
{
    /// <summary>
    /// Required on the Guid and DateTime members always passes because value types are never null,
    /// so an empty guid still validates. Exercises fails only when null, not when empty.
    /// ProgramInstanceId and TrainingProgram are optional.
    /// </summary>
    public class TrainingSessionSummary
    {
        /// <summary>
        /// Gets or sets the team identifier.
        /// </summary>
        /// <value>
        /// The team identifier.
        /// </value>
        [Required]
        public Guid TeamId { get; set; }

        /// <summary>
        /// Gets or sets the athlete identifier.
        /// </summary>
        /// <value>
        /// The athlete identifier.
        /// </value>
        [Required]
        public Guid AthleteId { get; set; }

        /// <summary>
        /// Gets or sets the session identifier.
        /// </summary>
        /// <value>
        /// The session identifier.
        /// </value>
        [Required]
        public Guid SessionId { get; set; }

        /// <summary>
        /// Gets or sets the program identifier.
        /// </summary>
        /// <value>
        /// The program identifier.
        /// </value>
        [Required]
        public Guid ProgramId { get; set; }

        /// <summary>
        /// Gets or sets the program instance identifier.
        /// </summary>
        /// <value>
        /// The program instance identifier.
        /// </value>
        public string ProgramInstanceId { get; set; }

        /// <summary>
        /// Gets or sets the session date UTC.
        /// </summary>
        /// <value>
        /// The session date UTC.
        /// </value>
        [Required]
        public DateTime SessionDateUTC { get; set; }

        /// <summary>
        /// Gets or sets the exercises.
        /// </summary>
        /// <value>
        /// The exercises.
        /// </value>
        [Required]
        public IList<TrainingSessionExerciseSummary> Exercises { get; set; }

        /// <summary>
        /// Gets or sets the training program.
        /// </summary>
        /// <value>
        /// The training program.
        /// </value>
        public TrainingProgram TrainingProgram { get; set; }
    }
}
