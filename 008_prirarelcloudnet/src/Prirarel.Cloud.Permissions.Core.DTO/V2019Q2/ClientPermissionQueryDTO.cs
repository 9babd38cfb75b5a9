using System;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2019Q2
{
    /// <summary>
    /// Required rejects null, empty and whitespace-only strings by default, so ClientId must carry
    /// text.
    /// </summary>
    public class ClientPermissionQueryDTO
    {

        /// <summary>
        /// ClientId of the client, typically from an Identity Model JCW token.
        /// </summary>
        [Required]
        public string ClientId { get; set; }
    }

    /// <summary>
    /// Required can never fail on a Guid, which is a value type and never null, so Guid ids carry
    /// RequiredNonDefault.
    /// </summary>
    public class ClientTeamPermissionDTO
    {

        /// <summary>
        /// ClientId of the client, typically from an Identity Model JCW token.
        /// </summary>
        [Required]
        public string ClientId { get; set; }

        /// <summary>
        /// Guid representation of the teamid, typically from the identity service.
        /// </summary>
        [RequiredNonDefault]
        public Guid TeamId { get; set; }
    }

    public class UserPermissionsQuery
    {
        /// <summary>
        /// Guid representation of the userid, typically from the identity service.
        /// </summary>
        [RequiredNonDefault]
        public Guid UserId { get; set; }
    }

    public class UserTeamAdminDTO
    {

        /// <summary>
        /// Guid representation of userid that we want permissions for
        /// </summary>
        [RequiredNonDefault]
        public Guid UserId { get; set; }

        /// <summary>
        /// Guid representation of the teamid that we want permissions for
        /// </summary>
        [RequiredNonDefault]
        public Guid TeamId { get; set; }

    }

    /// <summary>
    /// Has the same UserId and TeamId as UserTeamAdminDTO, plus the user's name and email.
    /// </summary>
    public class UserTeamAdminPermissionsDTO
    {
        /// <summary>
        /// Guid representation of userid that we want permissions for
        /// </summary>
        [RequiredNonDefault]
        public Guid UserId { get; set; }

        [RequiredNonDefault]
        public Guid TeamId { get; set; }

        [Required]
        public string GivenName { get; set; }

        /// <summary>
        /// FamilyName alone is optional. GivenName and Email are required.
        /// </summary>
        public string FamilyName { get; set; }

        [Required]
        public string Email { get; set; }

    }

    public class UserTeamGroupPermissionsDTO
    {
        /// <summary>
        /// Guid representation of userid that we want permissions for
        /// </summary>
        [RequiredNonDefault]
        public Guid UserId { get; set; }

        [RequiredNonDefault]
        public Guid TeamId { get; set; }

        [Required]
        public string GivenName { get; set; }

        public string FamilyName { get; set; }
        [Required]
        public string Email { get; set; }

        /// <summary>
        /// Required only checks for null here, so an empty GroupIds array passes validation.
        /// </summary>
        [Required]
        public Guid[] GroupIds { get; set; }
    }

    /// <summary>
    /// Has the same fields and rules as UserTeamAdminDTO.
    /// </summary>
    public class UserTeamPermissionDTO
    {

        /// <summary>
        /// Guid representation of userid that we want permissions for
        /// </summary>
        [RequiredNonDefault]
        public Guid UserId { get; set; }


        [RequiredNonDefault]
        public Guid TeamId { get; set; }

    }
}
