/*
 * Exposes the default test types of NordBord and ForceFrame, taken from the two device DTO
 * libraries. The id lists collect every default's id. The named properties are ready-made
 * TestTypeItems, each found by its exact name. All values are built once, by static initializers
 * on first use of the class. NordBord items come from DefaultTestTypes and ForceFrame items from
 * AllTestTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using GroinBarDefaults = Prirarel.Groinbar.Core.DTO.Defaults.TestTypes;
using NordBordDefaults = Prirarel.Nordbord.Core.DTO.Defaults.TestTypes;

namespace Prirarel.RalriVex.Core.Constants
{
    /// <summary>
    /// The default test types of NordBord and ForceFrame (the cloud's defaults, from the DTO libraries).
    /// </summary>
    public static class TestConstants
    {
        /// <summary>
        /// ToList().AsReadOnly() materialises the ids once, so reading the property never re-runs
        /// the query over the DTO list.
        /// </summary>
        public static IReadOnlyCollection<Guid> NordBordDefaultTestTypeIds { get; } =
            NordBordDefaults.DefaultTestTypes.Select(t => t.Id).ToList().AsReadOnly();

        public static IReadOnlyCollection<Guid> GroinBarDefaultTestTypeIds { get; } =
            GroinBarDefaults.AllTestTypes.Select(t => t.Id).ToList().AsReadOnly();

        /// <summary>
        /// If no default has a given name, First throws. Inside a static initializer, that surfaces
        /// as a TypeInitializationException on any access to this class.
        /// </summary>
        public static TestTypeItem NordicTest { get; } = NordBordTestType("Nordic");

        public static TestTypeItem RazorTest { get; } = NordBordTestType("Razor");

        public static TestTypeItem IsoProneTest { get; } = NordBordTestType("ISO Prone");

        public static TestTypeItem Iso30Test { get; } = NordBordTestType("ISO 30");

        public static TestTypeItem Iso60Test { get; } = NordBordTestType("ISO 60");

        public static TestTypeItem CustomNordBordTest { get; } = NordBordTestType("NB Custom");

        public static TestTypeItem DynoTest { get; } = GroinBarTestType("Dyno");

        public static TestTypeItem CustomGroinBarTest { get; } = GroinBarTestType("Custom");

        public static TestTypeItem NeckExtensionTest { get; } = GroinBarTestType("Neck Extension");

        public static TestTypeItem NeckFlexionTest { get; } = GroinBarTestType("Neck Flexion");

        private static TestTypeItem NordBordTestType(string name)
        {
            // The name comparison is exact and case-sensitive. The DTO's language is converted to
            // the app's Language enum by its numeric value.
            var dto = NordBordDefaults.DefaultTestTypes.First(t => t.Name == name);
            return new TestTypeItem { Id = dto.Id, Name = dto.Name, Language = (Language)dto.Language };
        }

        private static TestTypeItem GroinBarTestType(string name)
        {
            // ForceFrame items also copy the bar-and-frame flag, which paddles are active, and the
            // four paddle descriptions. These fields stay at their defaults on NordBord items.
            var dto = GroinBarDefaults.AllTestTypes.First(t => t.Name == name);
            return new TestTypeItem
            {
                Id = dto.Id,
                Name = dto.Name,
                Language = (Language)dto.Language,
                WithBarAndFrame = dto.WithBarAndFrame,
                InnerPaddlesAreActive = dto.InnerPaddlesAreActive,
                OuterPaddlesAreActive = dto.OuterPaddlesAreActive,
                InnerLeftDescription = dto.InnerLeftDescription,
                InnerRightDescription = dto.InnerRightDescription,
                OuterLeftDescription = dto.OuterLeftDescription,
                OuterRightDescription = dto.OuterRightDescription
            };
        }
    }
}
