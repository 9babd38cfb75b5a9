/*
 * Holds one user's permissions within a team, and derives whether they are usable, group-scoped or
 * global, plus a readable summary for logs.
 */
using System;
using System.Collections.Generic;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Models
{
    public class Permissions
    {
        public string UserId { get; set; }
        public Guid TeamId { get; set; }
        public string RegionCode { get; set; }
        public PermissionLevel TeamPermissionLevel { get; set; }

        public HashSet<Guid> GroupIds { get; set; }

        public PermissionAccess UserManagementPermission { get; set; }
        public PermissionAccess AthleteManagementPermission { get; set; }
        public PermissionAccess GroupManagementPermission { get; set; }
        public PermissionAccess TrainingProgramPermission { get; set; }
        public PermissionAccess TestPermission { get; set; }

        /// <summary>
        /// The permissions are usable only with a non-blank user id that is not the empty GUID's
        /// text, a non-empty team id and a team level other than None.
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(UserId) && UserId != Guid.Empty.ToString() && TeamId != Guid.Empty && TeamPermissionLevel != PermissionLevel.None;
        public bool IsGroup => TeamPermissionLevel == PermissionLevel.Group && GroupIds.Count > 0;
        public bool IsGlobal => TeamPermissionLevel == PermissionLevel.Global;

        public override string ToString()
        {
            string access = IsValid ? string.Empty : "Invalid - ";
            // Example: a valid Group-level entry with two group ids starts "2 Groups - " and one
            // with a single id starts "1 Group - ". An invalid entry is prefixed "Invalid - ", and
            // each access equal to None reads as "No" plus its label.
            access += IsGlobal ? "Global - " : IsGroup ? $"{GroupIds.Count} Group{(GroupIds.Count == 1 ? string.Empty : "s")} - " : string.Empty;
            access += $"{AccessInfo("User Management", UserManagementPermission)} - {AccessInfo("Profile Management", AthleteManagementPermission)} - {AccessInfo("Group Management", GroupManagementPermission)} - {AccessInfo("Training Program Management", TrainingProgramPermission)}";
            return access;
        }

        private string AccessInfo(string name, PermissionAccess access) => access == PermissionAccess.None ? $"No {name}" : $"{name}=[{access}]";
    }
}
