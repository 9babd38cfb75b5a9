/*
 * Outcomes of deleting an athlete: deleted, or why not.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2019Q2
{
    public enum AthleteDeleteResultType
    {
        Deleted,
        AthleteNotFound,
        AthleteHasTests,
        AthleteAlreadyHardDeleted
    }
}
