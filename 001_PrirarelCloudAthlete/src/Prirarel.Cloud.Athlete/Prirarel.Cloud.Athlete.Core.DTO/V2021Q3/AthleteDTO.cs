using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q3;

using Prirarel.Cloud.Core.Models;

public class AthleteDTO
{
    [Required]
    public Guid Id { get; set; }

    public Guid? TeleHabPatientId { get; set; }

    [Required]
    public string GivenName { get; set; }

    public string? FamilyName { get; set; }

    public DateTime? DateOfBirth { get; set; }

    /// <summary>
    /// Weight in KG
    /// </summary>
    public double WeightInKG { get; set; }

    /// <summary>
    /// Height in CM
    /// </summary>
    public double HeightInCM { get; set; }

    public string? SportSpecificPosition { get; set; }

    public int LegacyId { get; set; }

    [Required]
    public Sex Sex { get; set; }

    /// <summary>
    /// The athlete's sport.
    /// Hub Web displays this as the "Sport Type" column.
    /// 
    /// 2021Q3 change: removed [Required]
    /// </summary>
    public string? Sport { get; set; }

    public Guid[] AthleteGroups { get; set; }

    /// <summary>
    /// The athlete's full name.
    /// Concatenation of <see cref="GivenName"/> and <see cref="FamilyName"/>.
    /// Trims any remaining whitespace.
    /// </summary>
    public string FullName => string.Join(" ", new[] { GivenName, FamilyName }).Trim();

    public string? ExternalId { get; set; }

    public string? Notes { get; set; }

    public bool? PhotoAndVideoRecordingAllowed { get; set; }

    [MaxLength(256)]
    public string? Email { get; set; }

    public bool HasPasswordSet { get; set; }

    public string? AdditionalNames { get; set; }

    public string? SyncId { get; set; }

    /// <summary>
    /// Hub will not allow the download of training data between 14-18 who are marked as 'true'
    /// </summary>
    public bool IsUnderAgeFilmingConsented { get; set; } = false;

    /// <summary>
    /// Only set when a athlete is under 18, and a "Over 18" user has created them
    /// </summary>
    public bool MinorSignedUpByOver18 { get; set; } = false;

    public DateTime? AddedDate { get; set; }
    public DateTime? UpdateDate { get; set; }
    public string? AddedBy { get; set; }
    public string? UpdatedBy { get; set; }
    public string? AddedById { get; set; }
    public string? UpdatedById { get; set; }

    public AthleteDTO Clone()
    {
        return (AthleteDTO)this.MemberwiseClone();
    }
}
