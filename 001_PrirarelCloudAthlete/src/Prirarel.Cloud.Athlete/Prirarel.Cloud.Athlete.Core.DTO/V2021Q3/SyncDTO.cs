using System;
using Prirarel.Cloud.Athlete.Core.DTO.V2019Q2;
using Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q3;
public class SyncDTO
{
    public EntityChangeSet<AthleteDTO> Athletes { get; set; }

    public EntityChangeSet<AthleteGroupDTO> Groups { get; set; }

    public EntityChangeSet<CategoryDto> Categories { get; set; }

    /// <summary>
    /// THe most recent timestamp of the items in this syncDto
    /// </summary>
    public DateTime ChangesUpTo { get; set; }
}
