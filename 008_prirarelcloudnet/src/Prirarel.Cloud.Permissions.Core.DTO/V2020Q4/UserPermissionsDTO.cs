/*
 * Describes one user's permissions in one team as five flag-style access values, a team access
 * level and, for group-level access, the group ids it covers. The constructor empties GroupIds
 * unless the level is Group. The static factories build common shapes on top of it: full access,
 * global, group-scoped and an all-None record. The Has methods test stored flags by mask, and
 * explicit interface members expose the five values under IPermissionFiveSet's names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Prirarel.Cloud.Core.DataAnnotations;
using Prirarel.Cloud.Core.Models;
using Prirarel.Cloud.Permissions.Core.DTO.DomainModels;
using Prirarel.Cloud.Permissions.Core.DTO.V2020Q3;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2020Q4;

[Obsolete]
public class UserPermissionsDTO : IPermissionFiveSet
{
    /// <summary>
    /// Every access value is stored as given. groupIds is kept, by reference and not copied, only
    /// when teamAccessLevel is Group. Any other level replaces it with a new empty array, so a
    /// caller's ids are dropped for Global or None.
    /// </summary>
    public UserPermissionsDTO(
        string userId,
        Guid teamId,
        UserAccessType userAccessType,
        UserAccessType testAccessType,
        UserAccessType trainingProgramAccessType,
        UserAccessType categoryGroupManagementAccessType,
        UserAccessType userManagementAccessType, 
        TeamAccessLevel teamAccessLevel,
        Guid[] groupIds)
    {
        UserId = userId;
        TeamId = teamId;
        UserAccessType = userAccessType;
        TestAccessType = testAccessType;
        TrainingProgramAccessType = trainingProgramAccessType;
        CategoryGroupManagementAccessType = categoryGroupManagementAccessType;
        UserManagementAccessType = userManagementAccessType;
        TeamAccessLevel = teamAccessLevel;
        // For example, Global with ids [a, b] ends with GroupIds empty. A null argument at level
        // None also yields an empty array rather than null.
        GroupIds = teamAccessLevel == TeamAccessLevel.Group ? groupIds : new Guid[0];
    }

    /// <summary>
    /// Leaves all properties at their defaults, so UserId and GroupIds stay null until assigned;
    /// the GroupIds rule in the other constructor does not apply here.
    /// </summary>
    public UserPermissionsDTO() { }

    [RequiredNonDefault]
    public string UserId { get; set; } = default!;

    [RequiredNonDefault]
    public Guid TeamId { get; set; } = default!;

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
    public TeamAccessLevel TeamAccessLevel { get; set; }

    [Required]
    public Guid[] GroupIds { get; set; } = default!;

    /// <summary>
    /// Grants Read, Write and Delete together in all five areas at Global level, so GroupIds ends
    /// empty.
    /// </summary>
    public static UserPermissionsDTO MakeV2020Q4TeamAll5Permissions(string userId, Guid teamId) => new UserPermissionsDTO(
        userId, teamId,
        UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
        UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
        UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
        UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
        UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
        TeamAccessLevel.Global,
        new Guid[0]);

    /// <summary>
    /// Builds a Global-level record with caller-chosen access values; the empty array passed for
    /// groups matches what the constructor would produce anyway.
    /// </summary>
    public static UserPermissionsDTO MakeV2020Q4TeamGlobalPermission(
        string userId,
        Guid teamId,
        UserAccessType userAccessType,
        UserAccessType testAccessType,
        UserAccessType trainingProgramAccessType,
        UserAccessType categoryGroupManagementAccessType,
        UserAccessType userManagementAccessType) => new UserPermissionsDTO(
        userId, teamId,
        userAccessType, testAccessType, trainingProgramAccessType, categoryGroupManagementAccessType,
        userManagementAccessType, TeamAccessLevel.Global, new Guid[0]);

    /// <summary>
    /// Builds a Group-level record. groupIds is enumerated once into a new array, so later changes
    /// to the source sequence do not affect the DTO, and a null sequence throws at ToArray.
    /// </summary>
    public static UserPermissionsDTO MakeV2020Q4TeamGroupPermission(
        string userId,
        Guid teamId,
        IEnumerable<Guid> groupIds,
        UserAccessType userAccessType,
        UserAccessType testAccessType,
        UserAccessType trainingProgramAccessType,
        UserAccessType categoryGroupManagementAccessType,
        UserAccessType userManagementAccessType) => new UserPermissionsDTO(
        userId, teamId, userAccessType, testAccessType, trainingProgramAccessType, categoryGroupManagementAccessType,
        userManagementAccessType, TeamAccessLevel.Group, groupIds.ToArray());

    /// <summary>
    /// Sets every area to None and the level to None; the null group list becomes an empty array in
    /// the constructor because the level is not Group.
    /// </summary>
    public static UserPermissionsDTO MakeV2020Q4DeleteUserPermission(
        string userId,
        Guid teamId) => new UserPermissionsDTO(
        userId,
        teamId,
        UserAccessType.None,
        UserAccessType.None,
        UserAccessType.None,
        UserAccessType.None,
        UserAccessType.None,
        TeamAccessLevel.None,
        null);

    /// <summary>
    /// Returns true only when every flag in the argument is set in the stored value. With
    /// Read|Write stored, asking for Read passes but Read|Delete fails because Delete is missing.
    /// The same mask test backs HasUserManagementAccessLevel.
    /// </summary>
    public bool HasCategoryGroupManagementAccessLevel(UserAccessType categoryGroupAccessType) => (CategoryGroupManagementAccessType & categoryGroupAccessType) == categoryGroupAccessType;

    public bool HasUserManagementAccessLevel(UserAccessType userManagementAccessType) => (UserManagementAccessType & userManagementAccessType) == userManagementAccessType;

    /// <summary>
    /// Explicit implementations are reachable only through an IPermissionFiveSet reference and read
    /// and write the same public properties, so either name sees one value; ProfilePermission maps
    /// to UserAccessType.
    /// </summary>
    UserAccessType IPermissionFiveSet.ProfilePermission { get => UserAccessType; set => UserAccessType = value; }

    UserAccessType IPermissionFiveSet.TestPermission { get => TestAccessType; set => TestAccessType = value; }

    UserAccessType IPermissionFiveSet.TrainingProgramPermission { get => TrainingProgramAccessType; set => TrainingProgramAccessType = value; }

    UserAccessType IPermissionFiveSet.CategoryGroupManagementPermission { get => CategoryGroupManagementAccessType; set => CategoryGroupManagementAccessType = value; }

    UserAccessType IPermissionFiveSet.UserManagementPermission { get => UserManagementAccessType; set => UserManagementAccessType = value; }
}
