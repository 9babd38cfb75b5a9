using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

/// <summary>
/// Used by AthleteGroup / category creation webservices
/// where the IDs of the group(s) that should be members of the category are passed.
/// </summary>
public class CategoryWithGroupIdsDTO : CategoryDto
{
    public CategoryWithGroupIdsDTO()
    {

    }

    public Guid[] GroupIds { get; set; }
}
