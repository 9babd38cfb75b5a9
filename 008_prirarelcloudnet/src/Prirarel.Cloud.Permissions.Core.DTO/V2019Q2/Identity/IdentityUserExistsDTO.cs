/*
 * Carries an identity user's id and email; Email must be present and pass email-address
 * validation, while Id has no validation attribute.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2019Q2.Identity
{
    public class IdentityUserExistsDTO
    {
        public IdentityUserExistsDTO()
        {
        } // For serializer

        public IdentityUserExistsDTO(Guid id, string email)
        {
            Id = id;
            Email = email;
        }

        public Guid Id { get; set; }

        [Required]
        [EmailAddress]
        public string Email { get; set; }
    }
}
