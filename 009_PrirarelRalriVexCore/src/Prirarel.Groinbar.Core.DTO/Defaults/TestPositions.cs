/*
 * Supplies a fixed catalogue of test positions as TestPositionDTO records, each built from two
 * Guids and a display label, plus two Guid maps that point into that catalogue. Each group
 * property returns an array for one movement, and DefaultTestPositions chains the group properties
 * named in it into one sequence with Concat. DefaultTestPositionLookups turns the integer codes 0
 * to 19 into the second Guid of particular entries. TestPositionReplacements turns two Guids that
 * appear nowhere else here into second Guids of Shoulder IR/ER entries. Every member is an
 * expression-bodied getter, so each read parses the Guid strings again and builds new arrays and
 * dictionaries; no state is shared between reads, and a caller that changes what it got affects no
 * other caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prirarel.Groinbar.Core.DTO.V2019Q2;

namespace Prirarel.Groinbar.Core.DTO.Defaults
{
    /// <summary>
    /// Within every group, all entries share the first Guid and each entry has its own second Guid.
    /// No two entries in the class share a second Guid. Dyno is the only entry whose two Guids are
    /// equal.
    /// </summary>
    public static class TestPositions
    {
        /// <summary>
        /// The group getters run when this getter runs, and only the Concat is deferred. So one
        /// returned sequence holds fixed arrays and yields the same DTO instances each time it is
        /// enumerated, while reading the property again builds new ones. Order follows the chain,
        /// not the alphabet; for example, ShoulderIRER comes before ShoulderExtension. The count is
        /// 1+1+1+1+1+1+8+3+6+2+4+1+1+1+3+1+1 = 37 entries. A malformed Guid literal in any chained
        /// group throws FormatException when this property is read.
        /// </summary>
        public static IEnumerable<TestPositionDTO> DefaultTestPositions =>
            
            DynoPositions
                .Concat(AnkleDorsiflexionPositions)
                .Concat(AnkleINEVPositions)                
                .Concat(CustomPositions)
                .Concat(ElbowExtensionPositions)
                .Concat(ElbowFlexionPositions)                
                .Concat(HipADABPositions)
                .Concat(HipExtensionPositions)
                .Concat(HipFlexionPositions)                
                .Concat(HipIRERPositions)
                .Concat(KneeFlexionPositions)
                .Concat(NeckLateralFlexionPositions)
                .Concat(ShoulderAbductionPositions)
                .Concat(ShoulderAdductionPositions)                
                .Concat(ShoulderIRERPositions)
                .Concat(ShoulderExtensionPositions)                
                .Concat(ShoulderFlexionPositions);

        /// <summary>
        /// Both arguments parse the same string, so this entry forms a group of one whichever of
        /// its two Guids a caller uses.
        /// </summary>
        public static IEnumerable<TestPositionDTO> DynoPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("e5ae04e8-78bd-45fe-9599-7579b9a50ceb"),
                    Guid.Parse("e5ae04e8-78bd-45fe-9599-7579b9a50ceb"),
                    "Dyno")
            };

        /// <summary>
        /// Its second Guid is the value for key 0 in DefaultTestPositionLookups. Its first Guid is
        /// shared with no other entry here.
        /// </summary>
        public static IEnumerable<TestPositionDTO> CustomPositions =>
            new TestPositionDTO[]  {
                new TestPositionDTO(
                    Guid.Parse("ba1e83a5-b500-414e-bd6b-1173958618c2"),
                    Guid.Parse("3c9bd1b9-7fd5-4c2b-9d78-58ad0477543d"),
                    "Custom")
            };

        /// <summary>
        /// Two entries under one first Guid, differing only in the posture after the dash. Neither
        /// second Guid appears in the lookup or replacement maps.
        /// </summary>
        public static IEnumerable<TestPositionDTO> AnklePlantarFlexionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("14c1760f-d3ff-4ccd-b05b-913deb062a67"),
                    Guid.Parse("527aa096-5831-429b-96ac-4103f6e5be47"),
                    "Ankle Plantar Flexion - Seated"),
                new TestPositionDTO(
                    Guid.Parse("14c1760f-d3ff-4ccd-b05b-913deb062a67"),
                    Guid.Parse("ade4bb72-f740-4f75-8dbe-f506a6dd4ddc"),
                    "Ankle Plantar Flexion - Supine")
            };

        /// <summary>
        /// Seven entries under one first Guid. The number in parentheses is only part of the label;
        /// nothing here parses it.
        /// </summary>
        public static IEnumerable<TestPositionDTO> KneeExtensionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("0f07aed2-773f-4070-a02f-bd3854da02c0"),
                    Guid.Parse("86fad362-8254-4c1b-8495-fad6cff8f5df"),
                    "Knee Extension - Standing"),
                new TestPositionDTO(
                    Guid.Parse("0f07aed2-773f-4070-a02f-bd3854da02c0"),
                    Guid.Parse("2b77206d-53f3-4a19-9907-d25d977196bd"),
                    "Knee Extension - Seated (10)"),
                new TestPositionDTO(
                    Guid.Parse("0f07aed2-773f-4070-a02f-bd3854da02c0"),
                    Guid.Parse("3c853aba-2b86-4d97-89d5-3b18a5dffcd2"),
                    "Knee Extension - Seated (45)"),
                new TestPositionDTO(
                    Guid.Parse("0f07aed2-773f-4070-a02f-bd3854da02c0"),
                    Guid.Parse("0998e5b4-bda4-47a0-8058-c3c6d6a41e21"),
                    "Knee Extension - Seated (90)"),
                new TestPositionDTO(
                    Guid.Parse("0f07aed2-773f-4070-a02f-bd3854da02c0"),
                    Guid.Parse("1014134c-0326-4af8-b5f9-d78bd4e195a5"),
                    "Knee Extension - Supine (10)"),
                new TestPositionDTO(
                    Guid.Parse("0f07aed2-773f-4070-a02f-bd3854da02c0"),
                    Guid.Parse("fde7b092-1eca-4c44-a37a-c11c21e5eaed"),
                    "Knee Extension - Supine (45)"),
                new TestPositionDTO(
                    Guid.Parse("0f07aed2-773f-4070-a02f-bd3854da02c0"),
                    Guid.Parse("8a5d28a2-7a7b-4c4b-9441-fbf07c96bc6c"),
                    "Knee Extension - Supine (90)")
            };

        /// <summary>
        /// The eight second Guids, in this order, are the values for lookup keys 1 to 8. The map
        /// holds its own copies of the Guid strings, so editing a Guid here without editing it
        /// there leaves that key pointing at a Guid no entry carries.
        /// </summary>
        public static IEnumerable<TestPositionDTO> HipADABPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("fa9eef53-f8a3-4257-9d59-6533443513be"),
                    Guid.Parse("4549b184-165d-45c7-916e-10a7d429469d"),
                    "Hip AD/AB - Supine (Knee)"),
                new TestPositionDTO(
                    Guid.Parse("fa9eef53-f8a3-4257-9d59-6533443513be"),
                    Guid.Parse("30b44260-666b-4a7b-b31b-cbb9e0abf055"),
                    "Hip AD/AB - Supine (Ankle)"),
                new TestPositionDTO(
                    Guid.Parse("fa9eef53-f8a3-4257-9d59-6533443513be"),
                    Guid.Parse("0193ca1d-89fb-480e-b2bc-b5e5d8cb52dd"),
                    "Hip AD/AB - 45"),
                new TestPositionDTO(
                    Guid.Parse("fa9eef53-f8a3-4257-9d59-6533443513be"),
                    Guid.Parse("7ad90698-e0e9-4a45-877e-e751b5b6b724"),
                    "Hip AD/AB - 60"),
                new TestPositionDTO(
                    Guid.Parse("fa9eef53-f8a3-4257-9d59-6533443513be"),
                    Guid.Parse("9ac9fcc1-d579-4f6e-9507-0b8ed4dfe235"),
                    "Hip AD/AB - 90"),
                new TestPositionDTO(
                    Guid.Parse("fa9eef53-f8a3-4257-9d59-6533443513be"),
                    Guid.Parse("d3a13478-a0d8-4d89-b347-c28e310f25f7"),
                    "Hip AD/AB - Seated"),
                new TestPositionDTO(
                    Guid.Parse("fa9eef53-f8a3-4257-9d59-6533443513be"),
                    Guid.Parse("c5706026-9a5b-4768-983b-2d1892bbec0c"),
                    "Hip AD/AB - Standing (Knee)"),
                new TestPositionDTO(
                    Guid.Parse("fa9eef53-f8a3-4257-9d59-6533443513be"),
                    Guid.Parse("f2f7ce4e-a59c-4351-ad49-cb22760ef03c"),
                    "Hip AD/AB - Standing (Ankle)")
            };

        /// <summary>
        /// Prone and Custom carry the values for lookup keys 9 and 10.
        /// </summary>
        public static IEnumerable<TestPositionDTO> HipIRERPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("d1fb9cc4-cf1d-438c-9f13-950703cb785c"),
                    Guid.Parse("b762c381-71a7-45f8-83f9-fbfa50f7e7a2"),
                    "Hip IR/ER - Prone"),
                new TestPositionDTO(
                    Guid.Parse("d1fb9cc4-cf1d-438c-9f13-950703cb785c"),
                    Guid.Parse("dececda9-1c8a-4893-8097-5e81923a47cb"),
                    "Hip IR/ER - Custom")
            };

        /// <summary>
        /// Only the first three entries (Seated, Kicker, Custom) have integer codes, 11 to 13.
        /// Supine, Standing and Prone have none, so no key in DefaultTestPositionLookups resolves
        /// to them.
        /// </summary>
        public static IEnumerable<TestPositionDTO> HipFlexionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("da4b822b-1073-4233-97d8-c1257c992be5"),
                    Guid.Parse("10d797d0-a17a-4eaf-a6c3-78cac0197050"),
                    "Hip Flexion - Seated"),
                new TestPositionDTO(
                    Guid.Parse("da4b822b-1073-4233-97d8-c1257c992be5"),
                    Guid.Parse("78373cb6-207a-4496-b889-f80913ae003f"),
                    "Hip Flexion - Kicker"),
                new TestPositionDTO(
                    Guid.Parse("da4b822b-1073-4233-97d8-c1257c992be5"),
                    Guid.Parse("60059317-038a-4dca-b35a-21377691a85a"),
                    "Hip Flexion - Custom"),
                new TestPositionDTO(
                    Guid.Parse("da4b822b-1073-4233-97d8-c1257c992be5"),
                    Guid.Parse("84267c1a-187a-40eb-b2fd-4c14ec3e6750"),
                    "Hip Flexion - Supine"),
                new TestPositionDTO(
                    Guid.Parse("da4b822b-1073-4233-97d8-c1257c992be5"),
                    Guid.Parse("d815a972-3b26-4e12-938e-4e144e242a4a"),
                    "Hip Flexion - Standing"),
                new TestPositionDTO(
                    Guid.Parse("da4b822b-1073-4233-97d8-c1257c992be5"),
                    Guid.Parse("dfc9e54d-1e76-49a5-b603-851f7eed2e44"),
                    "Hip Flexion - Prone")
            };

        /// <summary>
        /// Prone and Custom are reached by keys 14 and 15. Standing has no integer code.
        /// </summary>
        public static IEnumerable<TestPositionDTO> HipExtensionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("4799324e-4801-40dd-bcbf-4b132134d4cc"),
                    Guid.Parse("b517cc91-83f0-4eba-8114-001a14ad241a"),
                    "Hip Extension - Prone"),
                new TestPositionDTO(
                    Guid.Parse("4799324e-4801-40dd-bcbf-4b132134d4cc"),
                    Guid.Parse("a33d1370-9eea-4238-9526-29b5f3a07226"),
                    "Hip Extension - Custom"),
                new TestPositionDTO(
                    Guid.Parse("4799324e-4801-40dd-bcbf-4b132134d4cc"),
                    Guid.Parse("5280f2eb-597f-4a8a-8053-0b84c553077b"),
                    "Hip Extension - Standing")
            };

        /// <summary>
        /// Prone and Custom are reached by keys 16 and 17. Standing and Supine have no integer
        /// code.
        /// </summary>
        public static IEnumerable<TestPositionDTO> KneeFlexionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("ec521c9a-2695-4df2-9a8c-dbcf6aaf1557"),
                    Guid.Parse("eb15974b-53ac-4419-9be1-42a3865e954c"),
                    "Knee Flexion - Prone"),
                new TestPositionDTO(
                    Guid.Parse("ec521c9a-2695-4df2-9a8c-dbcf6aaf1557"),
                    Guid.Parse("470e46b1-93b4-4c03-b4d8-b16a9373bbaa"),
                    "Knee Flexion - Custom"),
                new TestPositionDTO(
                    Guid.Parse("ec521c9a-2695-4df2-9a8c-dbcf6aaf1557"),
                    Guid.Parse("3b9a7d8d-3824-4545-b051-12e40f153532"),
                    "Knee Flexion - Standing"),
                new TestPositionDTO(
                    Guid.Parse("ec521c9a-2695-4df2-9a8c-dbcf6aaf1557"),
                    Guid.Parse("b67f289f-9d97-463c-a17c-196cd8250b4a"),
                    "Knee Flexion - Supine")
            };

        /// <summary>
        /// Supine (90 Degrees AB) is lookup key 18 and the target of the first replacement. Supine
        /// (Neutral) has no integer code but is the target of the second replacement. Custom is key
        /// 19.
        /// </summary>
        public static IEnumerable<TestPositionDTO> ShoulderIRERPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("9d6a2d9b-08f1-41d4-a5ff-253afc68b1a9"),
                    Guid.Parse("7b460eef-47d2-4fd9-b1e9-348a93e49912"),
                    "Shoulder IR/ER - Supine (90 Degrees AB)"),
                new TestPositionDTO(
                    Guid.Parse("9d6a2d9b-08f1-41d4-a5ff-253afc68b1a9"),
                    Guid.Parse("50ddc804-7d0a-4bb8-b030-264358708736"),
                    "Shoulder IR/ER - Supine (Neutral)"),
                new TestPositionDTO(
                    Guid.Parse("9d6a2d9b-08f1-41d4-a5ff-253afc68b1a9"),
                    Guid.Parse("87a6a01a-3b0e-4c46-9747-ac403e4285a0"),
                    "Shoulder IR/ER - Custom")
            };
        /// <summary>
        /// A single-entry group, so its first Guid and its one position map one to one.
        /// </summary>
        public static IEnumerable<TestPositionDTO> AnkleINEVPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("47ece935-9a61-4411-a4f7-2dba0eedeb51"),
                    Guid.Parse("c4830bb3-bc56-41e9-92aa-f7dd7a60a3cf"),
                    "Ankle Inversion/Eversion - Supine")
            };

        /// <summary>
        /// Dorsiflexion has its own first Guid, not the one used by AnklePlantarFlexionPositions,
        /// so the two ankle movements are separate groups.
        /// </summary>
        public static IEnumerable<TestPositionDTO> AnkleDorsiflexionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("f1a074e2-1d57-4840-bc6a-1932275c6f7e"),
                    Guid.Parse("84d2c888-6e51-4aea-8226-8361c972d7de"),
                    "Ankle Dorsiflexion - Seated")
            };

        /// <summary>
        /// None of this entry's Guids appear in the lookup or replacement maps, so it is reached
        /// only through the position list.
        /// </summary>
        public static IEnumerable<TestPositionDTO> NeckLateralFlexionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("0ca48841-2ddc-40b9-935a-bc7097870d4c"),
                    Guid.Parse("fb5672f3-da6a-4e17-b515-e2458d81c1f0"),
                    "Neck Lateral Flexion - Quadruped")
            };

        /// <summary>
        /// Adduction and Abduction each use their own first Guid, unlike ShoulderIRERPositions,
        /// which keeps both rotation directions under one.
        /// </summary>
        public static IEnumerable<TestPositionDTO> ShoulderAdductionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("c8f08d3a-fe24-42d8-9dd1-add1249a02e9"),
                    Guid.Parse("dd36888d-89b9-48ba-a066-aa291d542f59"),
                    "Shoulder Adduction - Side lying")
            };

        /// <summary>
        /// In DefaultTestPositions this group is chained before ShoulderAdductionPositions, even
        /// though it is declared after it.
        /// </summary>
        public static IEnumerable<TestPositionDTO> ShoulderAbductionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("13a653eb-7922-4bbb-ac30-8b3ab6d665f6"),
                    Guid.Parse("6ba90e50-8558-4d3a-9cae-d96cec3bb15d"),
                    "Shoulder Abduction - Side lying")
            };

        /// <summary>
        /// Extension and Flexion of the shoulder are separate single-entry groups, both labelled
        /// Prone but sharing no Guid.
        /// </summary>
        public static IEnumerable<TestPositionDTO> ShoulderExtensionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("4ff387ce-e4c2-4af6-a119-d8fb7b130f84"),
                    Guid.Parse("2ff24e9c-f4d1-43b6-a6d4-ff03d4bf9184"),
                    "Shoulder Extension - Prone")
            };

        public static IEnumerable<TestPositionDTO> ShoulderFlexionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("293af31c-55c3-450f-94e7-11f130766da9"),
                    Guid.Parse("3aa9b8fb-f789-4b20-bc11-89e8809ed003"),
                    "Shoulder Flexion - Prone")
            };

        /// <summary>
        /// Elbow Flexion and Elbow Extension have different first Guids. In the
        /// DefaultTestPositions chain, Extension comes first.
        /// </summary>
        public static IEnumerable<TestPositionDTO> ElbowFlexionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("55d567f3-2e36-45f5-881e-2eb03ec5194f"),
                    Guid.Parse("64c37625-ce50-4620-a9f8-473c25ef9b08"),
                    "Elbow Flexion - Seated")
            };

        public static IEnumerable<TestPositionDTO> ElbowExtensionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("3ba718ba-abaf-44e2-8186-3ac4c16c7149"),
                    Guid.Parse("6d0049c8-019e-463c-a6e1-dd92eeb379d9"),
                    "Elbow Extension - Seated")
            };

        /// <summary>
        /// The three neck groups all use the Quadruped label but share no Guid, so a first Guid
        /// alone tells them apart.
        /// </summary>
        public static IEnumerable<TestPositionDTO> NeckFlexionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("6c95fa4e-1774-4974-aaf4-5706a0bb3fa6"),
                    Guid.Parse("09f8d1f5-7085-441c-88f2-038db3a6f013"),
                    "Neck Flexion - Quadruped")
            };

        /// <summary>
        /// Like the other single-entry groups, this one carries two different Guids.
        /// </summary>
        public static IEnumerable<TestPositionDTO> NeckExtensionPositions =>
            new TestPositionDTO[]
            {
                new TestPositionDTO(
                    Guid.Parse("d05ba8e1-a7bb-4437-9559-be9b1c9b0a80"),
                    Guid.Parse("11b40e38-b0bc-4b8b-a2c7-235c709fb893"),
                    "Neck Extension - Quadruped")
            };

        /// <summary>
        /// Keys run from 0 to 19 with no gaps. Key 0 maps to Custom, 1 to 8 to HipADAB, 9 and 10 to
        /// HipIRER, 11 to 13 to HipFlexion, 14 and 15 to HipExtension, 16 and 17 to KneeFlexion,
        /// and 18 and 19 to ShoulderIRER. For example, key 12 yields 78373cb6-..., which is the
        /// second Guid of "Hip Flexion - Kicker". Each value matches the second Guid of exactly one
        /// entry in DefaultTestPositions. For any other integer, the indexer throws
        /// KeyNotFoundException and TryGetValue returns false. The dictionary is new on every read,
        /// so adding keys to it does not persist.
        /// </summary>
        public static Dictionary<int, Guid> DefaultTestPositionLookups =>
            new Dictionary<int, Guid>()
            {
                {0, Guid.Parse("3c9bd1b9-7fd5-4c2b-9d78-58ad0477543d")},
                {1, Guid.Parse("4549b184-165d-45c7-916e-10a7d429469d")},
                {2, Guid.Parse("30b44260-666b-4a7b-b31b-cbb9e0abf055")},
                {3, Guid.Parse("0193ca1d-89fb-480e-b2bc-b5e5d8cb52dd")},
                {4, Guid.Parse("7ad90698-e0e9-4a45-877e-e751b5b6b724")},
                {5, Guid.Parse("9ac9fcc1-d579-4f6e-9507-0b8ed4dfe235")},
                {6, Guid.Parse("d3a13478-a0d8-4d89-b347-c28e310f25f7")},
                {7, Guid.Parse("c5706026-9a5b-4768-983b-2d1892bbec0c")},
                {8, Guid.Parse("f2f7ce4e-a59c-4351-ad49-cb22760ef03c")},
                {9, Guid.Parse("b762c381-71a7-45f8-83f9-fbfa50f7e7a2")},
                {10, Guid.Parse("dececda9-1c8a-4893-8097-5e81923a47cb")},
                {11, Guid.Parse("10d797d0-a17a-4eaf-a6c3-78cac0197050")},
                {12, Guid.Parse("78373cb6-207a-4496-b889-f80913ae003f")},
                {13, Guid.Parse("60059317-038a-4dca-b35a-21377691a85a")},
                {14, Guid.Parse("b517cc91-83f0-4eba-8114-001a14ad241a")},
                {15, Guid.Parse("a33d1370-9eea-4238-9526-29b5f3a07226")},
                {16, Guid.Parse("eb15974b-53ac-4419-9be1-42a3865e954c")},
                {17, Guid.Parse("470e46b1-93b4-4c03-b4d8-b16a9373bbaa")},
                {18, Guid.Parse("7b460eef-47d2-4fd9-b1e9-348a93e49912")},
                {19, Guid.Parse("87a6a01a-3b0e-4c46-9747-ac403e4285a0")},
            };

        /// <summary>
        /// Neither key appears anywhere else in this class. The values are the second Guids of
        /// Shoulder IR/ER Supine (90 Degrees AB) and Supine (Neutral). No value is also a key, so
        /// one lookup gives the final Guid and there are no chains to follow. Guid keys compare by
        /// value, so a Guid parsed elsewhere from the same text matches. A Guid that is not a key
        /// makes TryGetValue return false.
        /// </summary>
        public static Dictionary<Guid,Guid> TestPositionReplacements =>
            new Dictionary<Guid, Guid>()
            {
                {Guid.Parse("c3b5d642-0047-4c33-99f4-6f2b6639d38f"),Guid.Parse("7b460eef-47d2-4fd9-b1e9-348a93e49912") },
                {Guid.Parse("9e031aa6-af55-418c-b249-75159669e340"),Guid.Parse("50ddc804-7d0a-4bb8-b030-264358708736") }
            };
    }
}
