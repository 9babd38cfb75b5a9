/*
 * Supplies the built-in set of six test types, and a table that maps the integer keys 1 to 6 to
 * those same type Guids in array order.
 */
using System;
using System.Collections.Generic;
using Prirarel.Nordbord.Core.DTO.V2019Q2;


namespace Prirarel.Nordbord.Core.DTO.Defaults
{
    public static class TestTypes
    {
        /// <summary>
        /// Each read builds a new array, so a caller can change the result without affecting later
        /// reads. All six entries use English, and the final boolean is false for the first two and
        /// true for the other four.
        /// </summary>
        public static IEnumerable<TestTypeDTO> DefaultTestTypes =>
        new TestTypeDTO[] { 
            new TestTypeDTO(Guid.Parse("596a6004-553f-4afa-aef0-1474903b462e"), "Nordic", Language.English, false),
            new TestTypeDTO(Guid.Parse("10b32f53-25f2-4958-8836-ac4e23f82c9c"), "Razor", Language.English, false),
            new TestTypeDTO(Guid.Parse("f9755ba4-17cf-4c47-9c3d-a8995905073d"), "ISO Prone", Language.English, true),
            new TestTypeDTO(Guid.Parse("1ccf7d5f-307d-4d1f-9fb3-1d8a9878d94a"), "ISO 30", Language.English, true),
            new TestTypeDTO(Guid.Parse("f4c7fec5-b7f8-4817-ac1e-e3850f790ec6"), "ISO 60", Language.English, true),
            new TestTypeDTO(Guid.Parse("a4317383-bcff-4f79-94c9-6953783f13d4"), "NB Custom", Language.English, true)
        };

        /// <summary>
        /// The keys follow the order of DefaultTestTypes, so 3 gives the "ISO Prone" Guid. A Guid
        /// changed in one list must be changed in the other as well.
        /// </summary>
        public static Dictionary<int, Guid> DefaultTestTypeLookups =>
        new Dictionary<int, Guid>() { 
            { 1, Guid.Parse("596a6004-553f-4afa-aef0-1474903b462e") }, 
            { 2, Guid.Parse("10b32f53-25f2-4958-8836-ac4e23f82c9c") },
            { 3, Guid.Parse("f9755ba4-17cf-4c47-9c3d-a8995905073d") },
            { 4, Guid.Parse("1ccf7d5f-307d-4d1f-9fb3-1d8a9878d94a") },
            { 5, Guid.Parse("f4c7fec5-b7f8-4817-ac1e-e3850f790ec6") },
            { 6, Guid.Parse("a4317383-bcff-4f79-94c9-6953783f13d4") }
        };
    }
}
