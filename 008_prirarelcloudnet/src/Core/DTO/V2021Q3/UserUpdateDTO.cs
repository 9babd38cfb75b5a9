/*
 * Adds a user's names and email to the inherited permissions; FamilyName alone has no validation
 * attribute, and Email must also form an address.
 */
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2021Q3
{
    public class UserUpdateDTO : UserPermissionsDTO
    {
        public string FamilyName { get; set; }
        
        [RequiredNonDefault]
        public string GivenName { get; set; }
        
        [Required]
        [EmailAddress]
        public string Email { get; set; }
    }
}
