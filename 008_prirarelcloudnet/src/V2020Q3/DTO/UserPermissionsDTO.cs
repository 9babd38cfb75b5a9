/*
 * Defines three team access levels, numbered zero to two.
 */
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.Models;

namespace Prirarel.Cloud.Permissions.Core.DTO.V2020Q3
{
    public enum TeamAccessLevel
    {
        /// <summary>
        /// Zero, so unassigned fields of this type default to None.
        /// </summary>
        None = 0,
        Group = 1,
        Global = 2,
    }
}
