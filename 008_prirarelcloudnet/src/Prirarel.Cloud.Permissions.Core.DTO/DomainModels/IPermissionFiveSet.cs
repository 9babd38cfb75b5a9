/*
 * Declares a permission contract of five UserAccessType properties, the IPermissionSet areas
 * without TeleHab practitioner and integrations.
 */
using Prirarel.Cloud.Core.Models;

namespace Prirarel.Cloud.Permissions.Core.DTO.DomainModels
{
    public interface IPermissionFiveSet
    {
        UserAccessType ProfilePermission { get; set; }
        UserAccessType TestPermission { get; set; }
        UserAccessType TrainingProgramPermission { get; set; }
        UserAccessType CategoryGroupManagementPermission { get; set; }
        UserAccessType UserManagementPermission { get; set; }
    }
}
