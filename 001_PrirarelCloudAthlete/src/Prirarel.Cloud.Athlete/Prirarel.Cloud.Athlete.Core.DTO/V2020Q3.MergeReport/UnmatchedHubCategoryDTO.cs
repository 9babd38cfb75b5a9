/*
 * Describes a Hub category with no external match, keyed by its internal ID and carrying both
 * names.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3.MergeReport;

using System;

public class UnmatchedHubCategoryDTO
{
    public Guid InternalId { get; set; }

    public string ExternalName { get; set; }

    public string InternalName { get; set; }
}
