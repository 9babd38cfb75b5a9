/*
 * Names one test in a team's history by its id, athlete, team, test type, position and UTC date.
 */
using System;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    public class TeamTestHistoryDTO
    {
        public DateTime TestDateUTC { get; set; }
        public Guid AthleteId { get; set; }
        public Guid Id { get; set; }
        public Guid TeamId { get; set; }
        public Guid TestPositionId { get; set; }
        public Guid TestTypeId { get; set; }
    }
}
