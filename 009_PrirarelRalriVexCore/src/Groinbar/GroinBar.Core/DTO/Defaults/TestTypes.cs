/*
 * Builds the built-in catalogue of test types as new TestTypeDTO objects. Each has a fixed Guid, a
 * display name, a position set taken from TestPositions, and labels and on/off flags for an outer
 * and an inner paddle pair. The catalogue is split into one dyno entry and twenty bar-and-frame
 * entries, and AllTestTypes joins the two with the bar-and-frame ones first.
 * DefaultTestTypeLookups maps a few integer keys to Guids from those entries, so a key leads to a
 * test type only by matching its Guid against the Guids passed to the TestTypeDTO constructors. No
 * state is shared, because every getter builds its objects again on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prirarel.Groinbar.Core.DTO.V2019Q2;

namespace Prirarel.Groinbar.Core.DTO.Defaults
{
    /// <summary>
    /// Static holder with no fields; all data is produced inside property getters, so nothing is
    /// cached between reads.
    /// </summary>
    public static class TestTypes
    {
        /// <summary>
        /// Returns 21 test types: the twenty from WithBarAndFrame in their listed order, then the
        /// single dyno entry. Both inner getters run as soon as this getter is called, so both
        /// arrays exist before the caller enumerates. Each new read of AllTestTypes builds fresh
        /// objects, so the same Guid gives distinct instances across reads.
        /// </summary>
        public static IEnumerable<TestTypeDTO> AllTestTypes
        {
            get
            {
                // Order matters to anything that takes the first entry or picks by position: Ankle
                // Plantar Flexion comes first and Dyno last. Enumerating one returned sequence
                // again reuses the same two arrays, while reading the property again does not.
                return WithBarAndFrame.Concat(WithoutBarAndFrame);
            }
        }

        /// <summary>
        /// Holds one entry only, the dyno test type. It is the only entry built with four
        /// constructor arguments; it passes false where the bar-and-frame entries leave that
        /// argument out.
        /// </summary>
        public static IEnumerable<TestTypeDTO> WithoutBarAndFrame
        {
            get
            {
                // A new one-element array is built per call, so callers may change the returned
                // object without affecting later reads. It is exposed only as IEnumerable.
                return new TestTypeDTO[]
                {
                    new TestTypeDTO(Guid.Parse("e5ae04e8-78bd-45fe-9599-7579b9a50ceb"), "Dyno",
                        TestPositions.DynoPositions, false
                        )
                    {                        
                        // Paddle settings come in two pairs, outer and inner. Each pair has a left
                        // label, a right label and one active flag covering both sides. Here only
                        // the inner pair is active, and the idle outer pair is labelled "n/a". The
                        // bar-and-frame list mostly writes "N/A" for an idle pair, so both
                        // spellings occur in the catalogue.
                        OuterLeftDescription = "n/a",
                        OuterRightDescription = "n/a",
                        OuterPaddlesAreActive = false,
                        InnerLeftDescription = "Inner Left",
                        InnerRightDescription = "Inner Right",
                        InnerPaddlesAreActive = true
                    }
                };
            }
        }

        /// <summary>
        /// Twenty test types, each built with three constructor arguments and the matching
        /// TestPositions member. DefaultTestTypeLookups refers to several of these Guids by value.
        /// Changing an entry's Guid here therefore leaves any key that pointed at it resolving to
        /// nothing, and each key's target must exist here or in WithoutBarAndFrame.
        /// </summary>
        public static IEnumerable<TestTypeDTO> WithBarAndFrame
        {
            get
            {
                // A new array and new DTOs are built per call. Guid.Parse also runs for every
                // entry each time, so a malformed literal would throw FormatException on the first
                // read of this property rather than earlier.
                return new TestTypeDTO[]
                {
                    new TestTypeDTO(Guid.Parse("14c1760f-d3ff-4ccd-b05b-913deb062a67"), "Ankle Plantar Flexion",
                        TestPositions.AnklePlantarFlexionPositions
                        )
                    {
                        // The active flag belongs to a pair, not to one side. Single-pair tests
                        // such as this one switch the inner pair off and label it n/a or N/A. Hip
                        // AD/AB, Hip IR/ER, Shoulder IR/ER, Ankle IN/EV and Custom switch both
                        // pairs on with distinct labels. Neck Flexion and Neck Extension keep the
                        // outer pair active but label only its left side and put "N/A" on the
                        // right, so an "N/A" label does not by itself mean an inactive pair. Neck
                        // Lateral Flexion is the one entry in this list that uses only the inner
                        // pair.
                        OuterLeftDescription = "Plantar Flexion Left",
                        OuterRightDescription = "Plantar Flexion Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "n/a",
                        InnerRightDescription = "n/a",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("0f07aed2-773f-4070-a02f-bd3854da02c0"), "Knee Extension", 
                        TestPositions.KneeExtensionPositions
                        )
                    {
                        OuterLeftDescription = "Extension Left",
                        OuterRightDescription = "Extension Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "n/a",
                        InnerRightDescription = "n/a",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("ba1e83a5-b500-414e-bd6b-1173958618c2"), "Custom", 
                        TestPositions.CustomPositions
                        ) 
                    {  
                        OuterLeftDescription = "Outer Left",
                        OuterRightDescription = "Outer Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "Inner Left",
                        InnerRightDescription = "Inner Right",
                        InnerPaddlesAreActive = true
                    },
                    new TestTypeDTO(Guid.Parse("fa9eef53-f8a3-4257-9d59-6533443513be"), "Hip AD/AB", 
                        TestPositions.HipADABPositions
                        )
                    {
                        OuterLeftDescription = "AB Left",
                        OuterRightDescription = "AB Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "AD Left",
                        InnerRightDescription = "AD Right",
                        InnerPaddlesAreActive = true
                    },
                    new TestTypeDTO(Guid.Parse("d1fb9cc4-cf1d-438c-9f13-950703cb785c"), "Hip IR/ER", 
                        TestPositions.HipIRERPositions
                        )
                    {
                        OuterLeftDescription = "IR Left",
                        OuterRightDescription = "IR Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "ER Left",
                        InnerRightDescription = "ER Right",
                        InnerPaddlesAreActive = true
                    },
                    new TestTypeDTO(Guid.Parse("da4b822b-1073-4233-97d8-c1257c992be5"), "Hip Flexion", 
                        TestPositions.HipFlexionPositions
                        )
                    {
                        OuterLeftDescription = "Left",
                        OuterRightDescription = "Right",
                        OuterPaddlesAreActive = true,                          
                        InnerLeftDescription = "N/A",
                        InnerRightDescription = "N/A",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("4799324e-4801-40dd-bcbf-4b132134d4cc"), "Hip Extension", 
                        TestPositions.HipExtensionPositions
                        )
                    {
                        OuterLeftDescription = "Left",
                        OuterRightDescription = "Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "N/A",
                        InnerRightDescription = "N/A",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("ec521c9a-2695-4df2-9a8c-dbcf6aaf1557"), "Knee Flexion", 
                        TestPositions.KneeFlexionPositions
                        )
                    {
                        OuterLeftDescription = "Left",
                        OuterRightDescription = "Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "N/A",
                        InnerRightDescription = "N/A",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("9d6a2d9b-08f1-41d4-a5ff-253afc68b1a9"), "Shoulder IR/ER", 
                        TestPositions.ShoulderIRERPositions
                        )
                    {
                        OuterLeftDescription = "ER Left",
                        OuterRightDescription = "ER Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "IR Left",
                        InnerRightDescription = "IR Right",
                        InnerPaddlesAreActive = true
                    },
                    new TestTypeDTO(Guid.Parse("47ece935-9a61-4411-a4f7-2dba0eedeb51"), "Ankle IN/EV", 
                        TestPositions.AnkleINEVPositions
                        )
                    {                       
                        OuterLeftDescription = "EV Left",
                        OuterRightDescription = "EV Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "IN Left",
                        InnerRightDescription = "IN Right",
                        InnerPaddlesAreActive = true
                    },
                    new TestTypeDTO(Guid.Parse("f1a074e2-1d57-4840-bc6a-1932275c6f7e"), "Ankle Dorsiflexion", 
                        TestPositions.AnkleDorsiflexionPositions
                        )
                    {
                        OuterLeftDescription = "Dorsiflexion Left",
                        OuterRightDescription = "Dorsiflexion Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "N/A",
                        InnerRightDescription = "N/A",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("0ca48841-2ddc-40b9-935a-bc7097870d4c"), "Neck Lateral Flexion", 
                        TestPositions.NeckLateralFlexionPositions
                        )
                    {
                        OuterLeftDescription = "N/A",
                        OuterRightDescription = "N/A",
                        OuterPaddlesAreActive = false,
                        InnerLeftDescription = "Lateral Flexion Left",
                        InnerRightDescription = "Lateral Flexion Right",
                        InnerPaddlesAreActive = true
                    },
                    new TestTypeDTO(Guid.Parse("c8f08d3a-fe24-42d8-9dd1-add1249a02e9"), "Shoulder Adduction", 
                        TestPositions.ShoulderAdductionPositions
                        )
                    {
                        OuterLeftDescription = "Adduction Left",
                        OuterRightDescription = "Adduction Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "N/A",
                        InnerRightDescription = "N/A",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("13a653eb-7922-4bbb-ac30-8b3ab6d665f6"), "Shoulder Abduction",
                        TestPositions.ShoulderAbductionPositions
                        )
                    {
                        OuterLeftDescription = "Abduction Left",
                        OuterRightDescription = "Abduction Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "N/A",
                        InnerRightDescription = "N/A",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("4ff387ce-e4c2-4af6-a119-d8fb7b130f84"), "Shoulder Extension",
                        TestPositions.ShoulderExtensionPositions
                        )
                    {
                        OuterLeftDescription = "Outer Left",
                        OuterRightDescription = "Outer Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "N/A",
                        InnerRightDescription = "N/A",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("293af31c-55c3-450f-94e7-11f130766da9"), "Shoulder Flexion",
                        TestPositions.ShoulderFlexionPositions
                        )
                    {
                        OuterLeftDescription = "Outer Left",
                        OuterRightDescription = "Outer Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "N/A",
                        InnerRightDescription = "N/A",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("55d567f3-2e36-45f5-881e-2eb03ec5194f"), "Elbow Flexion", 
                        TestPositions.ElbowFlexionPositions
                        )
                    {
                        OuterLeftDescription = "Flexion Left",
                        OuterRightDescription = "Flexion Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "N/A",
                        InnerRightDescription = "N/A",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("3ba718ba-abaf-44e2-8186-3ac4c16c7149"), "Elbow Extension", 
                        TestPositions.ElbowExtensionPositions
                        )
                    {
                        OuterLeftDescription = "Extension Left",
                        OuterRightDescription = "Extension Right",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "N/A",
                        InnerRightDescription = "N/A",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("6c95fa4e-1774-4974-aaf4-5706a0bb3fa6"), "Neck Flexion", 
                        TestPositions.NeckFlexionPositions
                        )
                    {
                        OuterLeftDescription = "Flexion",
                        OuterRightDescription = "N/A",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "N/A",
                        InnerRightDescription = "N/A",
                        InnerPaddlesAreActive = false
                    },
                    new TestTypeDTO(Guid.Parse("d05ba8e1-a7bb-4437-9559-be9b1c9b0a80"), "Neck Extension", 
                        TestPositions.NeckExtensionPositions
                        )
                    {
                        OuterLeftDescription = "Extension",
                        OuterRightDescription = "N/A",
                        OuterPaddlesAreActive = true,
                        InnerLeftDescription = "N/A",
                        InnerRightDescription = "N/A",
                        InnerPaddlesAreActive = false
                    }
                };
            }
        }

        /// <summary>
        /// Nine integer keys mapped to test type Guids. The keys are sparse (0 and 14 through 21
        /// only), so indexing with any other key throws KeyNotFoundException, and TryGetValue is
        /// the way to probe. Keys 0 and 16 both lead to the Custom test type, so the map cannot be
        /// inverted into one key per Guid. Many test types, such as Knee Extension and the elbow
        /// and ankle types, have no key at all. Example: key 17 gives the Dyno Guid, which appears
        /// only in WithoutBarAndFrame, so resolving keys needs AllTestTypes rather than
        /// WithBarAndFrame alone.
        /// </summary>
        public static Dictionary<int, Guid> DefaultTestTypeLookups
        {
            get
            {
                // A fresh dictionary is built per call, so a caller may add or remove keys without
                // affecting other readers. The collection initializer calls Add for each pair, so
                // listing one key twice would throw ArgumentException when the getter runs.
                // Repeating a Guid value, as done for Custom, is allowed.
                return new Dictionary<int, Guid>
                {                   
                    { 0, Guid.Parse("ba1e83a5-b500-414e-bd6b-1173958618c2") }, //custom                                         
                    { 14, Guid.Parse("fa9eef53-f8a3-4257-9d59-6533443513be") }, //hip add/abd                    
                    { 15, Guid.Parse("d1fb9cc4-cf1d-438c-9f13-950703cb785c") }, //hip ir/er
                    { 16, Guid.Parse("ba1e83a5-b500-414e-bd6b-1173958618c2") }, //custom
                    { 17, Guid.Parse("e5ae04e8-78bd-45fe-9599-7579b9a50ceb") }, //dyno                   
                    { 18, Guid.Parse("da4b822b-1073-4233-97d8-c1257c992be5") }, //hip flexion
                    { 19, Guid.Parse("4799324e-4801-40dd-bcbf-4b132134d4cc") }, //hip extension
                    { 20, Guid.Parse("ec521c9a-2695-4df2-9a8c-dbcf6aaf1557") }, //knee flexion
                    { 21, Guid.Parse("9d6a2d9b-08f1-41d4-a5ff-253afc68b1a9") }, //shoulder ir/er
                };
            }
        }
    }
}
