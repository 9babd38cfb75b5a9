using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2019Q2.Identity
{
    /// <summary>
    /// Required rejects only a null array, so an empty UserIds array passes.
    /// </summary>
    public class UserBatchQueryDTO
    {
        /// <summary>
        /// List of userIds that we should give back details for
        /// </summary>
        [Required]
        public Guid[] UserIds { get; set; }
    }
}
