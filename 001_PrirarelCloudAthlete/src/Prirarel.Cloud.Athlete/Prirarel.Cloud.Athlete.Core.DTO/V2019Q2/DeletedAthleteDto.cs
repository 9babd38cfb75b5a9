/*
 * Records one athlete deletion with its ID, timestamp, optional initiator name and a flag for
 * user-initiated deletions.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2019Q2;

public class DeletedAthleteDto
{
    [Required]
    public Guid Id { get; set; }

    [Required]
    public DateTimeOffset TimeStamp { get; set; }

    public string? InitiatedBy { get; set; }

    public bool UserInitiated { get; set; }
}
