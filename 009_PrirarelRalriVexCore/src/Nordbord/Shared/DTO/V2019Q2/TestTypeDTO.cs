/*
 * Serializable test type: id, name, language and whether it is isometric; ToString gives Name (Id)
 * Language.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Nordbord.Core.DTO.V2019Q2
{
    [Serializable]
    public class TestTypeDTO
    {
        /// <summary>
        /// Defaults Language to English, since the enum has no member with value 0.
        /// </summary>
        public TestTypeDTO()
        {
            Language = Language.English;
        }

        internal TestTypeDTO(Guid id, string name, Language language, bool isIsometric)
        {
            Id = id;
            Name = name;
            Language = language;
            IsIsometric = isIsometric;
        }

        [Required]
        public Guid Id { get; set; }

        [Required]
        public string Name { get; set; }

        public Language Language { get; set; }

        public bool IsIsometric { get; set; }

        public override string ToString()
        {
            return $"{Name} ({Id}) {Language}";
        }
    }
}
