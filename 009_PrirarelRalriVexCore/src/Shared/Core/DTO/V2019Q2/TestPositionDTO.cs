/*
 * Names a test position and links it to its test type by Guid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Prirarel.Cloud.Core.DataAnnotations;


namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    [Serializable]
    public class TestPositionDTO
    {
        public TestPositionDTO() { }

        /// <summary>
        /// The parameters come as type then position, but the second argument, not the first,
        /// becomes Id.
        /// </summary>
        public TestPositionDTO(Guid testTypeId, Guid testPositionId, string name)
        {
            Id = testPositionId;
            TestTypeId = testTypeId;
            Name = name;
        }

        [RequiredNonDefault]
        public Guid Id { get; set; }

        [RequiredNonDefault]
        public Guid TestTypeId { get; set; }   

        [Required]
        public string Name { get; set; }     
    }
}
