/*
 * Sorts matched athlete pairs by outcome: merged, imported into Hub, or imported into ForceDecks.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3.MergeReport.Post;

public class PostMergeReportDTO
{
    public MatchingAthletesDTO[] MergedAthletes { get; set; }

    public MatchingAthletesDTO[] ImportedToHubAthletes { get; set; }

    public MatchingAthletesDTO[] ImportedToForceDecksAthletes { get; set; }
}
