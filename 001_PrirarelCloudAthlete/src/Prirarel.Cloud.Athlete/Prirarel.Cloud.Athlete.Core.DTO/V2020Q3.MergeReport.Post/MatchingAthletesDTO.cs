/*
 * Pairs the Hub-side and ForceDecks-side records of one athlete in a posted merge report.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3.MergeReport.Post;

public class MatchingAthletesDTO
{
    public PostMatchedAthleteDTO Hub { get; set; }

    public PostMatchedAthleteDTO ForceDecks { get; set; }
}
