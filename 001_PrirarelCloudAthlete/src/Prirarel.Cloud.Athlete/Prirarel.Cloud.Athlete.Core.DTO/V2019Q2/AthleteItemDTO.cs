/*
 * Summarises an athlete with its group IDs, audit fields and a derived display name.
 */
using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2019Q2;

public class AthleteItemDTO
{
    public Guid Id { get; set; }

    public string Name
    {
        get
        {
            // Null parts join as empty text, so "Ann" with a null family name gives "Ann " with a
            // trailing space. This value is not trimmed.
            return string.Join(" ", new[] { GivenName, FamilyName });
        }
    }

    public string? GivenName { get; set; }

    public string? FamilyName { get; set; }

    public Guid[] AthleteGroups { get; set; }
    public DateTime? AddedDate { get; set; }
    public DateTime? UpdateDate { get; set; }
    public string? AddedBy { get; set; }
    public string? UpdatedBy { get; set; }
}
