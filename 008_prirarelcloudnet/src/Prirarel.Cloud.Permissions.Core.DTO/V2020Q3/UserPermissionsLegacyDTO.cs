/*
 * Carries one user's legacy team permissions: three UserAccessType values, a team access level and
 * group ids, each with a validation attribute. Group ids are kept only for group-level access, and
 * HasAthleteAccessLevel tests the user access value against a bit mask.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;
using Prirarel.Cloud.Core.Models;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2020Q3
{
    public class UserPermissionsLegacyDTO
    {
        public UserPermissionsLegacyDTO(string userId, Guid teamId, UserAccessType userAccessType, UserAccessType testAccessType,
            UserAccessType trainingProgramAccessType, TeamAccessLevel teamAccessLevel, Guid[] groupIds)
        {
            UserId = userId;
            TeamId = teamId;
            UserAccessType = userAccessType;
            TestAccessType = testAccessType;
            TrainingProgramAccessType = trainingProgramAccessType;
            TeamAccessLevel = teamAccessLevel;
            // For any level other than Group the passed ids are dropped and an empty array is
            // stored instead.
            GroupIds = teamAccessLevel == TeamAccessLevel.Group ? groupIds : new Guid[0];
        }

        public UserPermissionsLegacyDTO()
        {
        }

        [RequiredNonDefault] public string UserId { get; set; }
        [RequiredNonDefault] public Guid TeamId { get; set; }
        [RequiredNonDefault] public UserAccessType UserAccessType { get; set; }
        [RequiredNonDefault] public UserAccessType TestAccessType { get; set; }
        [RequiredNonDefault] public UserAccessType TrainingProgramAccessType { get; set; }
        [RequiredNonDefault] public TeamAccessLevel TeamAccessLevel { get; set; }
        [Required] public Guid[] GroupIds { get; set; }

        /// <summary>
        /// Grants Read, Write and Delete on all three access types at Global level, so the group
        /// list is empty.
        /// </summary>
        public static UserPermissionsLegacyDTO MakeTeamAll3Permissions(string userId, Guid teamId)
        {
            return new UserPermissionsLegacyDTO(userId, teamId,
                UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
                UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
                UserAccessType.Read | UserAccessType.Write | UserAccessType.Delete,
                TeamAccessLevel.Global,
                new Guid[0]);
        }

        /// <summary>
        /// True only when every bit of the argument is set: with Read|Write stored, Read gives true
        /// but Read|Delete gives false.
        /// </summary>
        public bool HasAthleteAccessLevel(UserAccessType athleteAccessType) => (UserAccessType & athleteAccessType) == athleteAccessType;
    }
}
