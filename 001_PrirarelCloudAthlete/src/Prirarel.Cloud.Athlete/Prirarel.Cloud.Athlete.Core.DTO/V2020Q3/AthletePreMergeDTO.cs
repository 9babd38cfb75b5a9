/*
 * Holds one athlete's details before merging, including group names and group IDs side by side and
 * an API location value.
 */
using System;
using Prirarel.Cloud.Core.Models;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class AthletePreMergeDTO
{
    public Guid AthleteId { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public Sex Sex { get; set; }
    public string FamilyName { get; set; }
    public string GivenName { get; set; }
    public string ExternalId { get; set; }
    public string Notes { get; set; }
    public string[] Groups { get; set; }
    public Guid[] GroupIds { get; set; }
    public AthleteApiLocation Location { get; set; }
}
