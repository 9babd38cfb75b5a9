/*
 * Data-transfer object carrying a required collection of GUIDs, with no behavior.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace Prirarel.Cloud.Team.Core.DTO.V2019Q2.Administration
{
    public class BroadcastDTO
    {
        /// <summary>
        /// Required rejects only a null collection; an empty one still passes validation.
        /// </summary>
        [Required]
        public IEnumerable<Guid> Ids
        {
            get;
            set;
        }
    }
}
