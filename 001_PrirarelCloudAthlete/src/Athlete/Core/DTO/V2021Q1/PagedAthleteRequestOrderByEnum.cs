/*
 * Sort keys for paged athlete lists; Id is the zero default.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q1
{
    public enum PagedAthleteRequestOrderByEnum
    {
        Id,
        FamilyName,
        GivenName,
        Email
    }
}
