/*
 * Request to rename one item, identified by its type, location and ID, with an array of names.
 */
using System;
using Prirarel.Cloud.Core.Models;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class MappingRenameItemsDTO
{
    public AthleteApiItemType ItemType { get; set; }
    public AthleteApiLocation Location { get; set; }
    public Guid ItemId { get; set; }
    public string[] Names { get; set; }
}
