/*
 * Gives one integer count for each array in MergeReportDTO, under the same property names, so each
 * count lines up with the array of the same name. A count that is never set stays at zero, which
 * cannot be told apart from an empty category.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3.MergeReport;

public class MergeSummaryReportDTO
{
    public int MatchedAthletes { get; set; }

    public int MatchedGroups { get; set; }

    public int MatchedCategories { get; set; }

    public int UnmatchedHubAthletes { get; set; }

    public int UnmatchedHubGroups { get; set; }

    public int UnmatchedHubCategories { get; set; }

    public int UnmatchedExternalAthletes { get; set; }

    public int UnmatchedExternalGroups { get; set; }

    public int UnmatchedExternalCategories { get; set; }

    public int DeletedExternalAthletes { get; set; }

    public int DeletedExternalGroups { get; set; }

    public int DeletedExternalCategories { get; set; }
}
