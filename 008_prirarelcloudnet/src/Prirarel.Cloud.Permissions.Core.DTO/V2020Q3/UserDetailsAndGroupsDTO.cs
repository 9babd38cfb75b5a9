/*
 * Holds a user's profile, team and team access level together with the groups they belong to, plus
 * optional audit timestamps. The data-annotation attributes let validation reject data that is
 * missing required fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2020Q3;

public class UserDetailsAndGroupsDTO
{
    /// <summary>
    /// This is the only constructor, so the class has no parameterless one. It sets identity, team
    /// and access level and clears both dates, but leaves GroupIds null until a caller assigns it.
    /// </summary>
    public UserDetailsAndGroupsDTO(
        string userId,
        string givenName,
        string familyName,
        string email,
        Guid teamId,
        TeamAccessLevel teamAccessLevel)
    {
        UserId = userId;
        GivenName = givenName;
        FamilyName = familyName;
        Email = email;
        TeamId = teamId;
        TeamAccessLevel = teamAccessLevel;
        CreationDateUtc = null;
        UpdatedDateUtc = null;
    }

    [RequiredNonDefault]
    public string UserId { get; set; } = default!;

    [Required]
    public string GivenName { get; set; }

    public string? FamilyName { get; set; } = default!;

    [Required]
    public string Email { get; set; } = default!;

    [RequiredNonDefault]
    public Guid TeamId { get; set; } = default!;

    [RequiredNonDefault]
    public TeamAccessLevel TeamAccessLevel { get; set; }

    [Required]
    public Guid[] GroupIds { get; set; } = default!;

    public DateTime? CreationDateUtc { get; set; } = default!;

    public string? CreatedBy { get; set; } = default!;

    public DateTime? UpdatedDateUtc { get; set; } = default!;

    public string? UpdatedBy { get; set; } = default!;
}
