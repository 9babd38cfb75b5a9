/*
 * Records when a test was logged, in UTC, and for which team.
 */
using System;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    public class TestLogDTO
    {
        [RequiredNonDefault]
        public DateTime AddedUTC { get; set; }

        [RequiredNonDefault]
        public Guid TeamId { get; set; }
    }
}
