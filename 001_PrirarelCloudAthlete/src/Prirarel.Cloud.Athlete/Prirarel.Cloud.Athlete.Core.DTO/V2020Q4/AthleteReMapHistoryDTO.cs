using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q4;

public class AthleteReMapHistoryDTO
{
    public Guid AthleteId { get; set; }

    /// <summary>
    /// Current username of the specific user
    /// </summary>
    public string UserName { get; set; } = default!;

    /// <summary>
    /// Remapping type
    /// </summary>
    public RemapType RemapType { get; set; }

    /// <summary>
    /// Description of the specific remapping
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Timestamp of the date when the remapping was completed
    /// </summary>
    public DateTime RemapUTC { get; set; }
}
