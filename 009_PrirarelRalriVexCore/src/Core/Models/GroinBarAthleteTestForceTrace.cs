/*
 * Extends the NordBord force trace with per-sample inner and outer forces and a required test
 * position identifier.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.RalriVex.Core.Models
{
    public class GroinBarAthleteTestForceTrace : NordBordAthleteTestForceTrace, IAthleteTestForceTrace
    {
        [Required]
        public RawForceDataExtended[] Forces { get; set; }

        [Required]
        public Guid TestPositionId { get; set; }
    }
}
