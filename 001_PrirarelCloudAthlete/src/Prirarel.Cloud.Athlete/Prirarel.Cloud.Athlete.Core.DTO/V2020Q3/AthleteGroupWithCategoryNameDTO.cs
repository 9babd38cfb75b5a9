/*
 * Presents a group without its member list but with the name of its category, for use where only
 * group metadata is needed.
 */
using System;
using Prirarel.Cloud.Athlete.Core.DTO.V2019Q2;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class AthleteGroupWithCategoryNameDTO : IAthleteGroupWithoutAthleteIdsDTO
{
    public AthleteGroupWithCategoryNameDTO()
    {

    }

    /// <summary>
    /// Copies every property of the source group, for example an AthleteGroupDTO, and adds the
    /// category name. Member IDs are not carried over because this type has no such property. Any
    /// property later added to the interface must also be copied here, or it stays at its default.
    /// </summary>
    public AthleteGroupWithCategoryNameDTO(IAthleteGroupWithoutAthleteIdsDTO groupDto, string categoryName)
    {
        CategoryId = groupDto.CategoryId;
        Id = groupDto.Id;
        Name = groupDto.Name;
        UpdateDate = groupDto.UpdateDate;
        UpdatedBy = groupDto.UpdatedBy;
        AddedBy = groupDto.AddedBy;
        AddedDate = groupDto.AddedDate;
        CategoryName = categoryName;
    }
    public string CategoryName { get; set; }

    public Guid Id { get; set; }

    public string Name { get; set; }

    public Guid? CategoryId { get; set; }

    public DateTime? AddedDate { get; set; }

    public DateTime? UpdateDate { get; set; }

    public string AddedBy { get; set; }

    public string UpdatedBy { get; set; }
}
