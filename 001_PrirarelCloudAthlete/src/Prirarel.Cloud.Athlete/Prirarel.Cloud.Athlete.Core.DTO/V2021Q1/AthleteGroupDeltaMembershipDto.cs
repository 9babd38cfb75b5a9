/*
 * Wraps a required array of per-group membership deltas for a batch update.
 */
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q1;

public class AthleteGroupDeltaMembershipDto
{
    [Required]
    public AthleteGroupDelta[] Membership { get; set; }
}
