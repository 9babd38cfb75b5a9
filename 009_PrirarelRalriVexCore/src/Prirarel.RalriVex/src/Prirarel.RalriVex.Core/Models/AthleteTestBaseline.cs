/*
 * Holds one athlete's baseline force readings for a test type and test position, with the time
 * added in UTC and inner and outer forces for the left and right sides.
 */
using System;
using Prism.Mvvm;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
    /// <summary>
    /// Baseline values
    /// </summary>
    public class AthleteTestBaseline
    {
        public Guid AthleteId { get; set; }

        public Guid TestTypeId { get; set; }

        public Guid TestPositionId { get; set; }

        public DateTime AddedDateUTC { get; set; }

        public double InnerLeftForce { get; set; }

        public double InnerRightForce { get; set; }

        public double OuterLeftForce { get; set; }

        public double OuterRightForce { get; set; }
    }
}
