/*
 * Requests a group-membership repair for one team from a given date, with flags to apply
 * additional changes and existing changes.
 */
using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q4;

public class FixAthleteGroupsMembershipDTO
{
    public Guid TeamId { get; set; }

    public DateTimeOffset UpdatedDate { get; set; }

    public bool ApplyAdditionalChanges { get; set; }

    public bool ApplyExistingChanges { get; set; }
}
