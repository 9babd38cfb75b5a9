/*
 * Base category record with ID, name and audit fields, which CategoryWithGroupsDTO and the
 * group-ID variant extend.
 */
using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class CategoryDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public DateTime? AddedDate { get; set; }

    public DateTime? UpdateDate { get; set; }

    public string AddedBy { get; set; }

    public string UpdatedBy { get; set; }
}
