using Prirarel.Cloud.Core.Models;

namespace Prirarel.Cloud.Team.Core.DTO.V2021Q3
{
    using System;

    /// <summary>
    /// The user team settings dto.
    /// </summary>
    public class UserTeamSettingsDto
    {
        /// <summary>
        /// Gets or sets the team id.
        /// </summary>
        public Guid TeamId { get; set; }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Gets or sets the interface mode.
        /// </summary>
        public InterfaceMode? InterfaceMode { get; set; }
    }
}
