/*
 * Records which user took a mapping lock, when it was created, and an optional unlock time.
 */
using System;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2020Q3;

public class MappingLockDTO
{
    public string UserName { get; set; }
    public DateTime CreatedUTC { get; set; }
    public DateTime? UnlockedUTC { get; set; }
}
