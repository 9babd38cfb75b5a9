/*
 * Carries one identity claim as a type and value pair tied to a user by Guid.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2019Q2
{
    public class IdentityClaimDTO
    {
        public IdentityClaimDTO()
        {
        }

        public IdentityClaimDTO(string type, string value)
        {
            Type = type;
            Value = value;
        }

        [Required]
        public string Type { get; set; }

        [Required]
        public string Value { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Required never fails on a Guid, which cannot be null, so Guid.Empty still passes.
        /// </summary>
        [Required]
        public Guid UserId { get; set; }
    }
}
