/*
 * Holds access rights as seven UserAccessType values, one per area, built by bitwise OR from Read,
 * Write and Delete. The constructor fills any omitted area with a fixed default, while All and
 * DefaultsV2019Q2 give uniform sets. The extension methods copy rights between IPermissionSet and
 * IPermissionFiveSet objects by plain assignment. PermissionString renders the seven areas as
 * fixed-width columns, and ToString reuses it.
 */
using System;
using System.Linq;
using Prirarel.Cloud.Core.Models;

namespace Prirarel.Cloud.Permissions.Core.DTO.DomainModels
{
    public class PermissionSet : IPermissionSet
    {
        public const UserAccessType N = UserAccessType.None; // none   none

        public const UserAccessType R = UserAccessType.Read;  // Read   read
        public const UserAccessType W = UserAccessType.Write;  //        upd
        public const UserAccessType Rw = R | W; // Read   read upd
        public const UserAccessType Rwd = Rw | UserAccessType.Delete;// Read   read upd del

        public UserAccessType ProfilePermission { get; set; }
        public UserAccessType TestPermission { get; set; }
        public UserAccessType TrainingProgramPermission { get; set; }
        public UserAccessType TeleHabPractitionerPermission { get; set; }
        public UserAccessType CategoryGroupManagementPermission { get; set; }
        public UserAccessType UserManagementPermission { get; set; }
        public UserAccessType IntegrationsPermission { get; set; }

        /// <summary>
        /// Each argument left null takes its default: profile Rw, user management N, every other
        /// area Rwd. For example, new PermissionSet(user: R) yields profile Rw, user R and Rwd
        /// elsewhere; passing null explicitly cannot be told apart from omitting it.
        /// </summary>
        public PermissionSet(
            UserAccessType? profile = null,
            UserAccessType? test = null,
            UserAccessType? trainingProg = null,
            UserAccessType? teleHabPrac = null,
            UserAccessType? categoryGroup = null,
            UserAccessType? user = null,
            UserAccessType? integrations = null
            )
        {
            ProfilePermission = profile ?? Rw;
            TestPermission = test ?? Rwd;
            TrainingProgramPermission = trainingProg ?? Rwd;
            TeleHabPractitionerPermission = teleHabPrac ?? Rwd;
            CategoryGroupManagementPermission = categoryGroup ?? Rwd;
            UserManagementPermission = user ?? N;
            IntegrationsPermission = integrations ?? Rwd;
        }

        public static PermissionSet All(UserAccessType a)
        {
            return new PermissionSet(
                profile: a,
                test: a,
                trainingProg: a,
                teleHabPrac: a,
                categoryGroup: a,
                user: a,
                integrations: a);
        }

        /// <summary>
        /// Gives the same values as All(Rwd); unlike the parameterless constructor, profile and
        /// user management also get Delete.
        /// </summary>
        public static PermissionSet DefaultsV2019Q2()
        {
            return new PermissionSet(
                profile: Rwd,
                test: Rwd,
                trainingProg: Rwd,
                teleHabPrac: Rwd,
                categoryGroup: Rwd,
                user: Rwd,
                integrations: Rwd);
        }

        public override string ToString()
        {
            return this.PermissionString();
        }
    }

    public static class PermissionSetExtensions
    {
        /// <summary>
        /// Overwrites all seven areas of dest in place and returns that same dest, typed as T, so
        /// calls can be chained.
        /// </summary>
        public static T SetPermissionsFrom<T>(this T dest, IPermissionSet src) where T : IPermissionSet
        {
            dest.ProfilePermission = src.ProfilePermission;
            dest.TestPermission = src.TestPermission;
            dest.TrainingProgramPermission = src.TrainingProgramPermission;
            dest.TeleHabPractitionerPermission = src.TeleHabPractitionerPermission;
            dest.CategoryGroupManagementPermission = src.CategoryGroupManagementPermission;
            dest.UserManagementPermission = src.UserManagementPermission;
            dest.IntegrationsPermission = src.IntegrationsPermission;

            return dest;
        }

        public static T SetPermissionsFrom<T>(this T dest, IPermissionFiveSet src) where T : IPermissionFiveSet
        {
            dest.ProfilePermission = src.ProfilePermission;
            dest.TestPermission = src.TestPermission;
            dest.TrainingProgramPermission = src.TrainingProgramPermission;
            dest.CategoryGroupManagementPermission = src.CategoryGroupManagementPermission;
            dest.UserManagementPermission = src.UserManagementPermission;

            return dest;
        }

        /// <summary>
        /// Copies only the five areas both interfaces share from a seven-area source, leaving the
        /// TeleHab and integrations values of src unused.
        /// </summary>
        public static T SetPermissionsFromSuperset<T>(this T dest, IPermissionSet src) where T : IPermissionFiveSet
        {
            dest.ProfilePermission = src.ProfilePermission;
            dest.TestPermission = src.TestPermission;
            dest.TrainingProgramPermission = src.TrainingProgramPermission;
            dest.CategoryGroupManagementPermission = src.CategoryGroupManagementPermission;
            dest.UserManagementPermission = src.UserManagementPermission;

            return dest;
        }

        public static string PermissionString(this IPermissionSet p)
        {
            // The array order fixes the column order of the output.
            var permissions = new[] {
                p.ProfilePermission,
                p.TestPermission,
                p.TrainingProgramPermission,
                p.TeleHabPractitionerPermission,
                p.CategoryGroupManagementPermission,
                p.UserManagementPermission,
                p.IntegrationsPermission,
            };
            // Each value's name list is split on commas and reduced to first letters, N is
            // removed, and the result is padded to three with dashes, then to four with a space.
            // For example, "Read, Write" gives "RW- " and "None" gives "--- ", so seven areas make
            // a 28-character string.
            return string.Join("", permissions.Select(al => string.Join("", al.ToString().Split(',').Select(l => l.Trim().Substring(0, 1))).Replace("N", "").PadRight(3, '-').PadRight(4, ' ')));

        }
    }
}
