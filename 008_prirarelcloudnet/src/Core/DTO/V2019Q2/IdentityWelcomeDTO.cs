/*
 * Pairs a user Guid with an Application; Required cannot reject either, as neither can be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2019Q2
{
    public class IdentityWelcomeDTO
    {
        [Required]
        public Application Application { get; set; }

        [Required]
        public Guid UserId { get; set; }
    }
}
