using Prirarel.Cloud.Core.Models;
using Prirarel.Cloud.Core.Models.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q1;

using System;

public class HubAthleteTileSettingDTO
{
    public Guid TileId { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public TechnologyType Technology { get; set; }

    public int OrderIndex { get; set; }

    public string? TestTypeId { get; set; }

    public int ResultId { get; set; }

    public string? SelectedAggregate { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public Limb Limb { get; set; }

    public Guid TestPositionId { get; set; }

    /// <summary>
    /// Used with Force Frame tiles
    /// Not required on all tiles, would only use with SelectedAggregate = left / right
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public ForceFramePadPosition ForceFramePadPosition { get; set; }
}
