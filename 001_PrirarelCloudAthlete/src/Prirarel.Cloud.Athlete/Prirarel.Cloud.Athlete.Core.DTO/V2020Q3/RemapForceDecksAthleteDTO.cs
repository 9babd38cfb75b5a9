using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class RemapForceDecksAthleteDTO
{
    /// <summary>
    /// The previously mapped forcedecks ID
    /// </summary>
    public Guid MappedAtleteId { get; set; }

    /// <summary>
    /// The new forcedecks ID that you want to map to
    /// </summary>
    public Guid ToMapAthleteId { get; set; }
}
