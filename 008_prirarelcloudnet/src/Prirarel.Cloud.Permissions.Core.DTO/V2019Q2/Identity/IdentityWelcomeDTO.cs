/*
 * Pairs a user id with a target application; Application members start at 1, so its default 0
 * matches none.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2019Q2.Identity
{
    public enum Application
    {
        PRIRARELCloud = 1, TeleHab = 2, TeleHabClient = 3
    }

    public class IdentityWelcomeDTO
    {
        [Required]
        public Application Application { get; set; }

        [Required]
        public Guid UserId { get; set; }
    }
}
