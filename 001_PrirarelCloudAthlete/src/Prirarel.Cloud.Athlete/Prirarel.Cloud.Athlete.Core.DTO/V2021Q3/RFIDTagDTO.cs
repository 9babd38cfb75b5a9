/*
 * Ties an optional RFID tag value to one athlete within a team and group.
 */
using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q3;

public class RFIDTagDTO
{
    public Guid TeamId { get; set; }

    public Guid GroupId { get; set; }

    public Guid AthleteId { get; set; }

    public string? RFIDTagValue { get; set; }
}
