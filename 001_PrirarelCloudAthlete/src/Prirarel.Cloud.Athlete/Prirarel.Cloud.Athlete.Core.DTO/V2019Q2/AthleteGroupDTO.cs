/*
 * Describes an athlete group with its member athlete IDs, optional category and audit fields. Id
 * and Name are marked required for data-annotation validation, and the class also satisfies the
 * interface for groups without athlete IDs.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2019Q2;

public class AthleteGroupDTO : IAthleteGroupWithoutAthleteIdsDTO
{
    [Required]
    public Guid Id { get; set; }

    [Required]
    public string Name { get; set; }

    /// <summary>
    /// Members of the group
    /// </summary>
    public Guid[] AthleteIds { get; set; }

    public Guid? CategoryId { get; set; }

    public DateTime? AddedDate { get; set; }
    public DateTime? UpdateDate { get; set; }
    public string? AddedBy { get; set; }
    public string? UpdatedBy { get; set; }
}
