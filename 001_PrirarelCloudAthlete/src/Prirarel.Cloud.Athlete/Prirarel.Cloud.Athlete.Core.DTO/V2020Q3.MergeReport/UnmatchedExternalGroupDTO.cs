/*
 * Describes an external group with no Hub match, keyed by its external ID and carrying both names.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3.MergeReport;

using System;

public class UnmatchedExternalGroupDTO
{
    public Guid ExternalId { get; set; }

    public string ExternalName { get; set; }

    public string InternalName { get; set; }
}
