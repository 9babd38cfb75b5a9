/*
 * Returns the group records of a membership repair, split into existing and additional lists. The
 * constructor starts both lists empty, so callers can add to them at once, unless a setter later
 * replaces a list with null.
 */
using System.Collections.Generic;
using Prirarel.Cloud.Athlete.Core.DTO.V2019Q2;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q4;

public class FixAthleteGroupsMembershipResultDTO
{
    public FixAthleteGroupsMembershipResultDTO()
    {
        this.ExistingRecords = new List<AthleteGroupDTO>();
        this.AdditionalRecords = new List<AthleteGroupDTO>();
    }

    public List<AthleteGroupDTO> ExistingRecords { get; set; }

    public List<AthleteGroupDTO> AdditionalRecords { get; set; }
}
