/*
 * Contract for an athlete group's identity, optional category, and added/updated audit dates and
 * users, with no athlete ids.
 */
using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2019Q2
{
    public interface IAthleteGroupWithoutAthleteIdsDTO
    {
        Guid Id { get; set; }
        string Name { get; set; }

        Guid? CategoryId { get; set; }

        DateTime? AddedDate { get; set; }
        DateTime? UpdateDate { get; set; }

        string AddedBy { get; set; }
        string UpdatedBy { get; set; }
    }


}
