using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.RalriVex.Core.Models
{
    public class TrainingSessionRepetitionForceTrace
    {
        /// <summary>
        /// Gets or sets the team identifier.
        /// </summary>
        /// <value>
        /// The team identifier.
        /// </value>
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
        public Guid SessionId { get; set; }

        /// <summary>
        /// Gets or sets the exercise identifier.
        /// </summary>
        /// <value>
        /// The exercise identifier.
        /// </value>
        [Required]
        public Guid ExerciseId { get; set; }

        /// <summary>
        /// Gets or sets the repetition identifier.
        /// </summary>
        /// <value>
        /// The repetition identifier.
        /// </value>
        [Required]
        public Guid RepetitionId { get; set; }

        /// <summary>
        /// Gets or sets the forces.
        /// </summary>
        /// <value>
        /// The forces.
        /// </value>
        [Required]
        public IList<RawForceDataExtended> Forces { get; set; }

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public string Device { get; set; }

        /// <summary>
        /// Gets or sets the repetition date UTC.
        /// </summary>
        /// <value>
        /// The repetition date UTC.
        /// </value>
        [Required]
        public DateTime RepetitionDateUTC { get; set; }
    }
}
