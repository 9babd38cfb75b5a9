/*
 * Links one tenant to an athlete identifier and a patient identifier.
 */
using System;

namespace Prirarel.Cloud.Core.Models.Models
{
    public class ProfileInTenantDto
    {
        public Guid TenantId { get; set; }
        public Guid AthleteId { get; set; }
        public Guid PatientId { get; set; }

    }
}
