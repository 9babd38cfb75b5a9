/*
 * Describes one group's membership change as athlete IDs to add and athlete IDs to remove. All
 * three fields are required.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q1;

public class AthleteGroupDelta
{
    [Required]
    public Guid GroupId { get; set; }

    [Required]
    public Guid[] AthletesToAdd { get; set; }

    [Required]
    public Guid[] AthletesToRemove { get; set; }
}
