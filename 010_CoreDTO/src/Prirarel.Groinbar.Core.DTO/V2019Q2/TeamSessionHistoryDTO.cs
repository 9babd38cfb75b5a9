/*
 * Plain record linking a UTC session date to athlete, session and program ids.
 */
using System;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    public class TeamSessionHistoryDTO
    {
        public DateTime SessionDateUTC { get; set; }
        public Guid AthleteId { get; set; }
        public Guid SessionId { get; set; }
        public Guid ProgramId { get; set; }
    }
}
