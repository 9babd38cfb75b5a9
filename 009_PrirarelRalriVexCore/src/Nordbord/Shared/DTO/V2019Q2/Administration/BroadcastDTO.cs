/*
 * Carries a required list of Guids; Required rejects a null list but accepts an empty one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace Prirarel.Nordbord.Core.DTO.V2019Q2.Administration
{
    public class BroadcastDTO
    {
        [Required]
        public IEnumerable<Guid> Ids { get; set; }
    }
}
