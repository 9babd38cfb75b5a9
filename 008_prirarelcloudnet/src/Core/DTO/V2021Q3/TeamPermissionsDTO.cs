using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Prirarel.Cloud.Core.DataAnnotations;
using Prirarel.Cloud.Core.Models;
using Prirarel.Cloud.Permissions.Core.DTO.V2020Q3;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2021Q3
{
    /// <summary>
    ///     The team permissions DTO.
    /// </summary>
    public class TeamPermissionsDTO
    {
        public TeamPermissionsDTO(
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
            GroupIds = teamAccessLevel == TeamAccessLevel.Group ? groupIds : Array.Empty<Guid>();
        }

        public TeamPermissionsDTO()
        {
        }

        [RequiredNonDefault]
        public string UserId { get; set; }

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
        
        [RequiredNonDefault]
        public TeamAccessLevel TeamAccessLevel { get; set; }

        [Required]
        public Guid[] GroupIds { get; set; }

        public static UserPermissionsDTO MakeTeamAllPermissions(string userId, Guid teamId) =>
            new UserPermissionsDTO(
                userId,
                teamId,
                UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
                UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
                UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
                UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
                UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
                UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
                UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
                TeamAccessLevel.Global,
                Array.Empty<Guid>());

        /// <summary>
        ///     Creates a <see cref="UserPermissionsDTO"/> with global team access for the given
        ///     <paramref name="userId"/> and <paramref name="teamId"/>.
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
            UserAccessType integrationsAccessLevel) =>
            new UserPermissionsDTO(
                userId,
                teamId,
                userAccessType,
                testAccessType,
                trainingProgramAccessType,
                categoryGroupManagementAccessType,
                userManagementAccessType,
                teleHabPractitionerAccessLevel,
                integrationsAccessLevel,
                TeamAccessLevel.Global,
                Array.Empty<Guid>());

        /// <summary>
        ///     Creates a <see cref="UserPermissionsDTO"/> with specific user permissions.
        /// </summary>
        public static UserPermissionsDTO MakeTeamGroupPermission(
            string userId,
            Guid teamId,
            IEnumerable<Guid> groupIds,
            UserAccessType userAccessType,
            UserAccessType testAccessType,
            UserAccessType trainingProgramAccessType,
            UserAccessType categoryGroupManagementAccessType,
            UserAccessType userManagementAccessType,
            UserAccessType teleHabPractitionerAccessLevel,
            UserAccessType integrationsAccessLevel) =>
            new UserPermissionsDTO(
                userId,
                teamId,
                userAccessType,
                testAccessType,
                trainingProgramAccessType,
                categoryGroupManagementAccessType,
                userManagementAccessType,
                teleHabPractitionerAccessLevel,
                integrationsAccessLevel,
                TeamAccessLevel.Group,
                groupIds.ToArray());

        /// <summary>
        ///     Creates a <see cref="UserPermissionsDTO"/> with an empty team access level for when you
        ///     need to delete user permissions from a team.
        /// </summary>
        public static UserPermissionsDTO MakeDeleteUserPermission(
            string userId,
            Guid teamId) =>
            new UserPermissionsDTO(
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
        /// Evaluates whether the supplied access level is a subset of the current athlete management
        /// access level. ACCESS CONTROL CODE - use when authorizing an action.
        /// Example:
        /// NONE evaluates TRUE only for NONE
        /// Jump10 | Jump5 evaluates TRUE for Jump10, Jump5 and Jump10 | Jump5
        /// </summary>
        public bool HasAthleteAccessLevel(UserAccessType athleteAccessType) =>
            (UserAccessType & athleteAccessType) == athleteAccessType;

        /// <summary>
        /// Evaluates whether the supplied access level is a subset of the current test management
        /// access level. ACCESS CONTROL CODE - use when authorizing an action.
        /// Example:
        /// NONE evaluates TRUE only for NONE
        /// Jump10 | Jump5 evaluates TRUE for Jump10, Jump5 and Jump10 | Jump5
        /// </summary>
        public bool HasTestAccessLevel(UserAccessType testAccessType) =>
            (TestAccessType & testAccessType) == testAccessType;

        /// <summary>
        /// Evaluates whether the supplied access level is a subset of the current training program
        /// management access level. ACCESS CONTROL CODE - use when authorizing an action.
        /// Example:
        /// NONE evaluates TRUE only for NONE
        /// Jump10 | Jump5 evaluates TRUE for Jump10, Jump5 and Jump10 | Jump5
        /// </summary>
        public bool HasProgramAccessLevel(UserAccessType programAccessType) =>
            (TrainingProgramAccessType & programAccessType) == programAccessType;

        /// <summary>
        /// Evaluates whether the supplied access level is a subset of the current category group management
        /// access level. ACCESS CONTROL CODE - use when authorizing an action.
        /// Example:
        /// NONE evaluates TRUE only for NONE
        /// Jump10 | Jump5 evaluates TRUE for Jump10, Jump5 and Jump10 | Jump5
        /// </summary>
        public bool HasCategoryGroupManagementAccessLevel(UserAccessType categoryGroupAccessType) =>
            (CategoryGroupManagementAccessType & categoryGroupAccessType) == categoryGroupAccessType;

        /// <summary>
        /// Evaluates whether the supplied access level is a subset of the current user management
        /// access level. ACCESS CONTROL CODE - use when authorizing an action.
        /// Example:
        /// NONE evaluates TRUE only for NONE
        /// Jump10 | Jump5 evaluates TRUE for Jump10, Jump5 and Jump10 | Jump5
        /// </summary>
        public bool HasUserManagementAccessLevel(UserAccessType userManagementAccessType) =>
            (UserManagementAccessType & userManagementAccessType) == userManagementAccessType;
        
        /// <summary>
        /// Evaluates whether the supplied access level is a subset of the current TeleHab practitioner
        /// access level. ACCESS CONTROL CODE - use when authorizing an action.
        /// Example:
        /// NONE evaluates TRUE only for NONE
        /// Jump10 | Jump5 evaluates TRUE for Jump10, Jump5 and Jump10 | Jump5
        /// </summary>
        public bool HasTeleHabPractitionerAccessLevel(UserAccessType teleHabPractitionerAccessType) =>
            (TeleHabPractitionerAccessType & teleHabPractitionerAccessType) == teleHabPractitionerAccessType;
        
        /// <summary>
        /// Evaluates whether the supplied access level is a subset of the current integrations access
        /// level. ACCESS CONTROL CODE - use when authorizing an action.
        /// Example:
        /// NONE evaluates TRUE only for NONE
        /// Jump10 | Jump5 evaluates TRUE for Jump10, Jump5 and Jump10 | Jump5
        /// </summary>
        public bool HasIntegrationsAccessLevel(UserAccessType integrationsAccessType) =>
            (IntegrationsAccessType & integrationsAccessType) == integrationsAccessType;
    }
}
