/*
 * Summarizes one user's access on one team as a team Guid plus three UserAccessType values for
 * general, test and training program access. The parameterless constructor leaves every property
 * at its default, so each must be set before the RequiredNonDefault attributes are checked.
 */
using System;
using Prirarel.Cloud.Core.DataAnnotations;
using Prirarel.Cloud.Core.Models;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2020Q3
{
    public class UserTeamSummaryLegacyDTO
    {
        /// <remarks>Used for deserialization.</remarks>
        public UserTeamSummaryLegacyDTO(
            Guid teamId,
            UserAccessType accessType,
            UserAccessType testAccessType,
            UserAccessType trainingProgramAccessType)
        {
            TeamId = teamId;
            // The constructor parameter is named accessType but fills the UserAccessType property;
            // the other three map by matching names.
            UserAccessType = accessType;
            TestAccessType = testAccessType;
            TrainingProgramAccessType = trainingProgramAccessType;
        }

        /// <remarks>Used for testing.</remarks>
        public UserTeamSummaryLegacyDTO()
        {
        }

        [RequiredNonDefault]
        public Guid TeamId { get; set; }

        [RequiredNonDefault]
        public UserAccessType UserAccessType { get; set; }

        [RequiredNonDefault]
        public UserAccessType TestAccessType { get; set; }

        [RequiredNonDefault]
        public UserAccessType TrainingProgramAccessType { get; set; }
    }
}
