/*
 * Links an internal group to an external group ID, with both names, an optional category and a
 * processed flag.
 */
using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class MappingGroupDTO
{
    public Guid InternalId { get; set; }

    public Guid ExternalId { get; set; }

    public string InternalName { get; set; }

    public string ExternalName { get; set; }

    public Guid? CategoryId { get; set; }

    public bool Processed { get; set; }
}
