/*
 * Adds a required given name and email and an optional family name to the V2020Q4 permission
 * record; it is itself marked obsolete.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2020Q4;

[Obsolete]
public class UserDetailsPermissionsDTO : UserPermissionsDTO
{
    [Required]
    public string GivenName { get; set; } = default!;

    public string? FamilyName { get; set; }

    [Required]
    public string Email { get; set; } = default!;

    public UserDetailsPermissionsDTO() { }
}
