using System;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.Models;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q1;

public class PagedAthleteRequestDto
{
    /// <summary>
    /// The team for which we want athlete data. Must be specified.
    /// </summary>
    public Guid TeamId { get; set; }

    /// <summary>
    /// Page number to return - defaults to 1.
    /// </summary>
    public int Page { get; set; } = 1;

    /// <summary>
    /// Size of the page returned - defaults to 32.
    /// </summary>
    public int PageSize { get; set; } = 32;

    /// <summary>
    /// Name of athlete to search for.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Email of athlete to search for.
    /// </summary>
    public string? Email { get; set; }

    /// <summary>
    /// Earliest date of birth to search for. Athletes born before this date will not be returned.
    /// </summary>
    public DateTime? MinDob { get; set; }

    /// <summary>
    /// Latest date of birth to search for. Athletes born after this date will not be returned.
    /// </summary>
    public DateTime? MaxDob { get; set; }

    public double? MinHeight { get; set; }

    public double? MaxHeight { get; set; }

    public double? MinWeight { get; set; }

    public double? MaxWeight { get; set; }

    public PagedAthleteRequestOrderByEnum OrderBy { get; set; }
}
