/*
 * Request payload pairing a team Guid with an athlete Guid.
 */
using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.Athletes
{
    public class TouchAthleteRequestDto
    {
        public Guid TeamId { get; set; }
        public Guid AthleteId { get; set; }
    }
}
