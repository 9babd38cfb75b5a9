/*
 * Summarises a user's five access values within one team, with no user id, group list or team
 * access level. Explicit IPermissionFiveSet members expose the same values under the interface's
 * names, and the class is marked obsolete.
 */
using System;
using Prirarel.Cloud.Core.DataAnnotations;
using Prirarel.Cloud.Core.Models;
using Prirarel.Cloud.Permissions.Core.DTO.DomainModels;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2020Q4;

[Obsolete]
public class UserTeamSummaryDTO : IPermissionFiveSet
{
    /// <summary>
    /// Parameter order differs from property order: the fifth argument goes to
    /// UserManagementAccessType and the sixth to CategoryGroupManagementAccessType. Because all
    /// share one type, swapping them still compiles.
    /// </summary>
    public UserTeamSummaryDTO(
        Guid teamId,
        UserAccessType accessType,
        UserAccessType testAccessType,
        UserAccessType trainingProgramAccessType,
        UserAccessType userManagementAccessType,
        UserAccessType categoryGroupAccessType)
    {
        TeamId = teamId;
        UserAccessType = accessType;
        TestAccessType = testAccessType;
        TrainingProgramAccessType = trainingProgramAccessType;
        CategoryGroupManagementAccessType = categoryGroupAccessType;
        UserManagementAccessType = userManagementAccessType;
    }

    public UserTeamSummaryDTO() { }

    /// <summary>
    /// Sets only the team, leaving all five access values at their enum defaults for later
    /// assignment.
    /// </summary>
    public UserTeamSummaryDTO(Guid teamId) => TeamId = teamId;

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

    UserAccessType IPermissionFiveSet.ProfilePermission { get => UserAccessType; set => UserAccessType = value; }

    UserAccessType IPermissionFiveSet.TestPermission { get => TestAccessType; set => TestAccessType = value; }

    UserAccessType IPermissionFiveSet.TrainingProgramPermission { get => TrainingProgramAccessType; set => TrainingProgramAccessType = value; }

    UserAccessType IPermissionFiveSet.CategoryGroupManagementPermission { get => CategoryGroupManagementAccessType; set => CategoryGroupManagementAccessType = value; }

    UserAccessType IPermissionFiveSet.UserManagementPermission { get => UserManagementAccessType; set => UserManagementAccessType = value; }
}
