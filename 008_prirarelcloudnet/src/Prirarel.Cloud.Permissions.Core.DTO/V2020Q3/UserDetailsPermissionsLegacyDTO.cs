/*
 * Adds a user's required given name and email and an optional family name to the legacy permission
 * record it inherits.
 */
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2020Q3;

public class UserDetailsPermissionsLegacyDTO : UserPermissionsLegacyDTO
{
    [Required]
    public string GivenName { get; set; } = default!;

    public string? FamilyName { get; set; }

    [Required]
    public string Email { get; set; } = default!;

    public UserDetailsPermissionsLegacyDTO() { }
}
