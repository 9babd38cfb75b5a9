/*
 * Describes a kind of test: its id, name, language, positions, whether it uses bar and frame, and
 * which inner and outer sides are active, with a description for each. The public constructor sets
 * English as the language. Both internal constructors chain to it, and the three-argument one
 * passes true for WithBarAndFrame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    [Serializable]
    public class TestTypeDTO
    {
        public TestTypeDTO()
        {
            Language = Language.English;
        }

        internal TestTypeDTO(Guid id, string name, IEnumerable<TestPositionDTO> positions)
            : this(id, name, positions, true)
        {
        }

        internal TestTypeDTO(Guid id, string name, IEnumerable<TestPositionDTO> positions, bool withBarAndFrame)
        :this()
        {
            Id = id;
            Name = name;
            Positions = positions;
            WithBarAndFrame = withBarAndFrame;
        }

        [RequiredNonDefault]
        public Guid Id { get; set; }
        [Required]
        public string Name { get; set; }

        public Language Language { get; set; }

        public IEnumerable<TestPositionDTO> Positions { get; set; }

        public bool WithBarAndFrame { get; set; }

        public bool InnerPaddlesAreActive { get; set; }
        
        /// <summary>
        /// RequiredIf ties each description to its side's flag. When InnerPaddlesAreActive is true,
        /// both inner descriptions must be given, and when it is false they may be left null.
        /// </summary>
        [RequiredIf("InnerPaddlesAreActive", true)]
        public string InnerLeftDescription { get; set; }

        [RequiredIf("InnerPaddlesAreActive", true)]
        public string InnerRightDescription { get; set; }

        public bool OuterPaddlesAreActive { get; set; }

        [RequiredIf("OuterPaddlesAreActive", true)]
        public string OuterLeftDescription { get; set; }

        [RequiredIf("OuterPaddlesAreActive", true)]
        public string OuterRightDescription { get; set; }
    }
}
