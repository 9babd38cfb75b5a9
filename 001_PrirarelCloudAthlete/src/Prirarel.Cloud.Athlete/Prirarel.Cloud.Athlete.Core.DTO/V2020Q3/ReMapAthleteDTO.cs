/*
 * Pairs a ForceDecks athlete ID with a Hub athlete ID for remapping.
 */
using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class ReMapAthleteDTO
{
    public Guid ForceDecksId { get; set; }

    public Guid HubId { get; set; }
}
