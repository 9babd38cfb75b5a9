/*
 * Full group view with optional member summaries, a category link and name, audit fields, and a
 * nullable athlete count that stays absent unless it is set.
 */
using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class GroupDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public AthleteSummaryDTO[] Athletes { get; set; }

    public Guid? CategoryId { get; set; }

    public DateTime? AddedDate { get; set; }

    public DateTime? UpdateDate { get; set; }

    public string AddedBy { get; set; }

    public string UpdatedBy { get; set; }

    public int? AthleteCount { get; set; }

    public string CategoryName { get; set; }
}
