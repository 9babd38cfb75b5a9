/*
 * Data object carrying one optional interface mode setting.
 */
using Prirarel.Cloud.Core.Models;

namespace Prirarel.Cloud.Team.Core.DTO.V2021Q3
{
    public class SettingsDto
    {
        /// <summary>
        /// Nullable, so the mode may be absent.
        /// </summary>
        public InterfaceMode? InterfaceMode { get; set; }
    }
}
