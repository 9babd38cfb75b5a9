/*
 * Holds the user Guids for a batch query; Required rejects a null array, not an empty one.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2019Q2
{
    public class UserBatchQueryDTO
    {
        [Required]
        public Guid[] UserIds { get; set; }
    }
}
