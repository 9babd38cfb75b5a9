/*
 * Request naming a batch of external items to delete, all of one item type.
 */
using System;
using Prirarel.Cloud.Core.Models;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class DeleteExternalItemsDTO
{
    public AthleteApiItemType ItemType { get; set; }

    public Guid[] ItemIds { get; set; }
}
