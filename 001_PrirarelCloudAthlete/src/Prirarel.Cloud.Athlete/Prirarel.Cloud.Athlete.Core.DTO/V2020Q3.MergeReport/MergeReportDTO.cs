/*
 * Lists everything a merge comparison found: matched athletes, groups and categories, items found
 * only on the Hub side, items found only on the external side, and the IDs of deleted external
 * items. MergeSummaryReportDTO has a count for each of these arrays, under the same property
 * names.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3.MergeReport;

using System;

public class MergeReportDTO
{
    public MatchedAthleteDTO[] MatchedAthletes { get; set; }

    public MatchedGroupDTO[] MatchedGroups { get; set; }

    public MatchedCategoryDTO[] MatchedCategories { get; set; }

    public UnmatchedHubAthleteDTO[] UnmatchedHubAthletes { get; set; }

    public UnmatchedHubGroupDTO[] UnmatchedHubGroups { get; set; }

    public UnmatchedHubCategoryDTO[] UnmatchedHubCategories { get; set; }

    public UnmatchedExternalAthleteDTO[] UnmatchedExternalAthletes { get; set; }

    public UnmatchedExternalGroupDTO[] UnmatchedExternalGroups { get; set; }

    public UnmatchedExternalCategoryDTO[] UnmatchedExternalCategories { get; set; }

    public Guid[] DeletedExternalAthletes { get; set; }

    public Guid[] DeletedExternalGroups { get; set; }

    public Guid[] DeletedExternalCategories { get; set; }
}
