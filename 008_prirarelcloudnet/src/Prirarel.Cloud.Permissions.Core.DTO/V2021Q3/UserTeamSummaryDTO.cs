/*
 * Summarises a user's seven access values in one team, without user id, team access level or
 * groups. Values are plain settable properties, and explicit IPermissionSet members expose them
 * under the interface names, writing through to the same properties.
 */
using System;
using Prirarel.Cloud.Core.DataAnnotations;
using Prirarel.Cloud.Core.Models;
using Prirarel.Cloud.Permissions.Core.DTO.DomainModels;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2021Q3;

public class UserTeamSummaryDTO : IPermissionSet
{
    /// <summary>
    /// Parameter order is not property order: userManagementAccessType comes fifth and
    /// categoryGroupAccessType sixth, and they land in UserManagementAccessType and
    /// CategoryGroupManagementAccessType respectively. Since all share one type, a swap still
    /// compiles.
    /// </summary>
    public UserTeamSummaryDTO(
        Guid teamId,
        UserAccessType accessType,
        UserAccessType testAccessType,
        UserAccessType trainingProgramAccessType,
        UserAccessType userManagementAccessType,
        UserAccessType categoryGroupAccessType,
        UserAccessType teleHabPractitionerAccessType,
        UserAccessType integrationsAccessType)
    {
        TeamId = teamId;
        UserAccessType = accessType;
        TestAccessType = testAccessType;
        TrainingProgramAccessType = trainingProgramAccessType;
        CategoryGroupManagementAccessType = categoryGroupAccessType;
        UserManagementAccessType = userManagementAccessType;
        TeleHabPractitionerAccessType = teleHabPractitionerAccessType;
        IntegrationsAccessType = integrationsAccessType;
    }

    /// <summary>
    /// Leaves TeamId as Guid.Empty and each access value at its enum default until set.
    /// </summary>
    public UserTeamSummaryDTO() { }

    [RequiredNonDefault]
    public Guid TeamId { get; set; }

    [RequiredNonDefault]
    public UserAccessType UserAccessType { get; set; }

    [RequiredNonDefault]
    public UserAccessType TestAccessType { get; set; }

    [RequiredNonDefault]
    public UserAccessType TrainingProgramAccessType { get; set; }

    [RequiredNonDefault]
    public UserAccessType CategoryGroupManagementAccessType { get; set; }

    [RequiredNonDefault]
    public UserAccessType UserManagementAccessType { get; set; }

    [RequiredNonDefault]
    public UserAccessType TeleHabPractitionerAccessType { get; set; }

    [RequiredNonDefault]
    public UserAccessType IntegrationsAccessType { get; set; }

    /// <summary>
    /// ProfilePermission maps to UserAccessType, and the remaining explicit members map by matching
    /// names. Each is a pass-through with no storage of its own.
    /// </summary>
    UserAccessType IPermissionSet.ProfilePermission { get => UserAccessType; set => UserAccessType = value; }

    UserAccessType IPermissionSet.TestPermission { get => TestAccessType; set => TestAccessType = value; }

    UserAccessType IPermissionSet.TrainingProgramPermission { get => TrainingProgramAccessType; set => TrainingProgramAccessType = value; }

    UserAccessType IPermissionSet.TeleHabPractitionerPermission { get => TeleHabPractitionerAccessType; set => TeleHabPractitionerAccessType = value; }

    UserAccessType IPermissionSet.CategoryGroupManagementPermission { get => CategoryGroupManagementAccessType; set => CategoryGroupManagementAccessType = value; }

    UserAccessType IPermissionSet.UserManagementPermission { get => UserManagementAccessType; set => UserManagementAccessType = value; }

    UserAccessType IPermissionSet.IntegrationsPermission { get => IntegrationsAccessType; set => IntegrationsAccessType = value; }
}
