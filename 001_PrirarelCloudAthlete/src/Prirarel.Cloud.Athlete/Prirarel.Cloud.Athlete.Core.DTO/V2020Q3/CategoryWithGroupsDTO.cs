/*
 * A category that also carries its full group records, not just their IDs.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class CategoryWithGroupsDTO : CategoryDto
{
    public CategoryWithGroupsDTO()
    {

    }
    public GroupDto[] Groups { get; set; }
}
