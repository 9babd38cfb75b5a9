/*
 * Links one internal athlete to one external athlete ID, with the names from both sides and a
 * processed flag.
 */
using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class MappingAthleteDTO
{
    public Guid InternalId { get; set; }
    public Guid ExternalId { get; set; }
    public string ExternalName { get; set; }
    public string InternalGivenName { get; set; }
    public string InternalFamilyName { get; set; }
    public bool Processed { get; set; }
}
