/*
 * Describes one user's permissions in one team across seven access areas, extending the five-area
 * shape with TeleHabPractitioner and integrations values, plus a team access level and its group
 * ids. The full constructor stores every value and keeps group ids only at Group level. Static
 * factories wrap it for full, global, group-scoped and all-None records. One Has method per area
 * tests stored flags by mask, and explicit IPermissionSet members map the interface's names onto
 * these properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Prirarel.Cloud.Core.DataAnnotations;
using Prirarel.Cloud.Core.Models;
using Prirarel.Cloud.Permissions.Core.DTO.DomainModels;
using TeamAccessLevel = Prirarel.Cloud.Permissions.Core.DTO.V2020Q3.TeamAccessLevel;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2021Q3;

public class UserPermissionsDTO : IPermissionSet
{
    /// <summary>
    /// Argument order matters because all seven access values share one type, so the compiler
    /// cannot catch a swap. The factories below pass them positionally: UserAccessType, test,
    /// training program, category group management, user management, TeleHabPractitioner,
    /// integrations.
    /// </summary>
    public UserPermissionsDTO(
        string userId,
        Guid teamId,
        UserAccessType userAccessType,
        UserAccessType testAccessType,
        UserAccessType trainingProgramAccessType,
        UserAccessType categoryGroupManagementAccessType,
        UserAccessType userManagementAccessType,
        UserAccessType teleHabPractitionerAccessLevel,
        UserAccessType integrationsAccessLevel,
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
        TeleHabPractitionerAccessType = teleHabPractitionerAccessLevel;
        IntegrationsAccessType = integrationsAccessLevel;
        TeamAccessLevel = teamAccessLevel;
        // Only Group keeps the passed array, by reference; Global or None gives a fresh empty
        // array, so MakeDeleteUserPermission's null never reaches GroupIds.
        GroupIds = teamAccessLevel == TeamAccessLevel.Group ? groupIds : new Guid[0];
    }

    /// <summary>
    /// The parameterless form leaves UserId and GroupIds null and every access value at its enum
    /// default until properties are set.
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
    public UserAccessType TeleHabPractitionerAccessType { get; set; }

    [RequiredNonDefault]
    public UserAccessType IntegrationsAccessType { get; set; }

    [RequiredNonDefault]
    public TeamAccessLevel TeamAccessLevel { get; set; }

    [Required]
    public Guid[] GroupIds { get; set; } = default!;

    /// <summary>
    /// Combines Read, Write and Delete in all seven areas at Global level; GroupIds ends empty.
    /// </summary>
    public static UserPermissionsDTO MakeV2021Q3TeamAll7Permissions(string userId, Guid teamId) => new UserPermissionsDTO(
        userId, teamId,
        UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
        UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
        UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
        UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
        UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
        UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
        UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
        TeamAccessLevel.Global,
        new Guid[0]);

    /// <summary>
    /// Builds a Global-level record with caller-chosen values for all seven areas and no groups.
    /// </summary>
    public static UserPermissionsDTO MakeV2021Q3TeamGlobalPermission(
        string userId,
        Guid teamId,
        UserAccessType userAccessType,
        UserAccessType testAccessType,
        UserAccessType trainingProgramAccessType,
        UserAccessType categoryGroupManagementAccessType,
        UserAccessType userManagementAccessType,
        UserAccessType teleHabPractitionerAccessLevel,
        UserAccessType integrationsAccessLevel) => new UserPermissionsDTO(
        userId, teamId,
        userAccessType, testAccessType, trainingProgramAccessType, categoryGroupManagementAccessType,
        userManagementAccessType, teleHabPractitionerAccessLevel, integrationsAccessLevel, TeamAccessLevel.Global, new Guid[0]);

    /// <summary>
    /// Builds a Group-level record. groupIds is materialised with ToArray, so a lazy sequence is
    /// evaluated once here and a null sequence throws before the constructor runs.
    /// </summary>
    public static UserPermissionsDTO MakeV2021Q3TeamGroupPermission(
        string userId,
        Guid teamId,
        IEnumerable<Guid> groupIds,
        UserAccessType userAccessType,
        UserAccessType testAccessType,
        UserAccessType trainingProgramAccessType,
        UserAccessType categoryGroupManagementAccessType,
        UserAccessType userManagementAccessType,
        UserAccessType teleHabPractitionerAccessLevel,
        UserAccessType integrationsAccessLevel) => new UserPermissionsDTO(
        userId, teamId, userAccessType, testAccessType, trainingProgramAccessType, categoryGroupManagementAccessType,
        userManagementAccessType, teleHabPractitionerAccessLevel, integrationsAccessLevel, TeamAccessLevel.Group, groupIds.ToArray());

    /// <summary>
    /// Sets all seven areas and the team level to None. Passing null for groups is harmless because
    /// the constructor substitutes an empty array when the level is not Group.
    /// </summary>
    public static UserPermissionsDTO MakeDeleteUserPermission(
        string userId,
        Guid teamId) => new UserPermissionsDTO(
        userId,
        teamId,
        UserAccessType.None,
        UserAccessType.None,
        UserAccessType.None,
        UserAccessType.None,
        UserAccessType.None,
        UserAccessType.None,
        UserAccessType.None,
        TeamAccessLevel.None,
        null);

    /// <summary>
    /// Each Has method returns true only when all requested flags are present: stored Read|Write
    /// passes a Read check but fails Write|Delete. A request made of no flags passes trivially,
    /// because masking with it gives it back.
    /// </summary>
    public bool HasAthleteAccessLevel(UserAccessType athleteAccessType) => (UserAccessType & athleteAccessType) == athleteAccessType;

    public bool HasTestAccessLevel(UserAccessType testAccessType) => (TestAccessType & testAccessType) == testAccessType;

    public bool HasProgramAccessLevel(UserAccessType programAccessType) => (TrainingProgramAccessType & programAccessType) == programAccessType;

    public bool HasCategoryGroupManagementAccessLevel(UserAccessType categoryGroupAccessType) => (CategoryGroupManagementAccessType & categoryGroupAccessType) == categoryGroupAccessType;

    public bool HasUserManagementAccessLevel(UserAccessType userManagementAccessType) => (UserManagementAccessType & userManagementAccessType) == userManagementAccessType;

    public bool HasTeleHabPractitionerAccessLevel(UserAccessType teleHabPractitionerAccessType) => (TeleHabPractitionerAccessType & teleHabPractitionerAccessType) == teleHabPractitionerAccessType;

    public bool HasIntegrationAccessLevel(UserAccessType integrationAccessType) => (IntegrationsAccessType & integrationAccessType) == integrationAccessType;

    /// <summary>
    /// Explicit members are visible only through IPermissionSet and alias the public properties, so
    /// ProfilePermission reads and writes UserAccessType; none adds storage of its own.
    /// </summary>
    UserAccessType IPermissionSet.ProfilePermission { get => UserAccessType; set => UserAccessType = value; }

    UserAccessType IPermissionSet.TestPermission { get => TestAccessType; set => TestAccessType = value; }

    UserAccessType IPermissionSet.TrainingProgramPermission { get => TrainingProgramAccessType; set => TrainingProgramAccessType = value; }

    UserAccessType IPermissionSet.TeleHabPractitionerPermission { get => TeleHabPractitionerAccessType; set => TeleHabPractitionerAccessType = value; }

    UserAccessType IPermissionSet.CategoryGroupManagementPermission { get => CategoryGroupManagementAccessType; set => CategoryGroupManagementAccessType = value; }

    UserAccessType IPermissionSet.UserManagementPermission { get => UserManagementAccessType; set => UserManagementAccessType = value; }

    UserAccessType IPermissionSet.IntegrationsPermission { get => IntegrationsAccessType; set => IntegrationsAccessType = value; }

}
