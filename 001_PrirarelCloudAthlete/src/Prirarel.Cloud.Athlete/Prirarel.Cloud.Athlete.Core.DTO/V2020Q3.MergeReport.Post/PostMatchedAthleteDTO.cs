/*
 * Holds one side's athlete details for a posted merge report: identity, birth date, sex, names,
 * external ID, notes, and groups given as names rather than IDs.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3.MergeReport.Post;

using System;
using Prirarel.Cloud.Core.Models;

public class PostMatchedAthleteDTO
{
    public Guid AthleteId { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public Sex Sex { get; set; }
    public string FamilyName { get; set; }
    public string GivenName { get; set; }
    public string ExternalId { get; set; }
    public string Notes { get; set; }
    public string[] Groups { get; set; }
}
