/*
 * Holds the force samples of one athlete test, together with the Guids of the athlete, test, test
 * type and position. A subclass adds display names for the type and the position.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;


namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    [Serializable]
    public class AthleteTestForceTraceDTO
    {
        [RequiredNonDefault]
        public Guid AthleteId { get; set; }

        [RequiredNonDefault]
        public Guid TestId { get; set; }

        [RequiredNonDefault]
        public Guid TestTypeId { get; set; }

        [RequiredNonDefault]
        public Guid TestPositionId { get; set; }

        [Required]
        public ForceDTO[] Forces { get; set; }

        public string Device { get; set; }

        [RequiredNonDefault]
        public DateTime TestDateUTC { get; set; }

        public string Notes { get; set; }
    }

    [Serializable]
    public class AthleteTestForceTraceWithTestTypeNameDTO : AthleteTestForceTraceDTO
    {
        /// <summary>
        /// Copies all eight base properties from parent, and a null parent throws. Forces shares
        /// the same array instance as parent. A property added to the base class must also be
        /// copied here, and the two name properties stay null until they are set.
        /// </summary>
        public AthleteTestForceTraceWithTestTypeNameDTO(AthleteTestForceTraceDTO parent)
        {
            AthleteId = parent.AthleteId;
            Device = parent.Device;
            Forces = parent.Forces;
            Notes = parent.Notes;
            TestId = parent.TestId;
            TestPositionId = parent.TestPositionId;
            TestTypeId = parent.TestTypeId;
            TestDateUTC = parent.TestDateUTC;
        }

        public string TestTypeName { get; set; }

        public string TestPositionName { get; set; }
    }
}
