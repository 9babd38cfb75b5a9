/*
 * Obsolete update request that adds name and email to the V2020Q4 permission record; unlike the
 * sibling detail classes, Email must also pass EmailAddress format validation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;
using Prirarel.Cloud.Core.Models;
using Prirarel.Cloud.Permissions.Core.DTO.V2020Q3;
using Prirarel.Cloud.Permissions.Core.DTO.V2020Q4;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2021Q1;

[Obsolete]
public class UserUpdateDTO : UserPermissionsDTO
{
    public string? FamilyName { get; set; }

    [RequiredNonDefault]
    public string GivenName { get; set; } = default!;

    [Required]
    [EmailAddress]
    public string Email { get; set; } = default!;

    public UserUpdateDTO() { }
}
