/*
 * Builds the built-in bar-and-frame training types as nine TrainingTypeDTO objects. Each is filled
 * through an object initializer with a fixed Guid, a name, the movements it uses, the positions it
 * offers and the lateralities it allows. Each position is a TrainingPositionDTO whose first Guid
 * repeats its parent type's Id and whose second Guid identifies the position. A position is
 * therefore pinned down by that pair rather than by its own Guid alone. Nothing is cached or
 * shared, because the single getter builds every array and object again on each read.
 */
using System;
using System.Collections.Generic;
using Prirarel.Groinbar.Core.DTO.V2019Q2;

namespace Prirarel.Groinbar.Core.DTO.Defaults
{
    /// <summary>
    /// Static holder with no fields; its one property is the only way in.
    /// </summary>
    public static class TrainingTypes
    {
        /// <summary>
        /// The nine entries come in a fixed order: Custom first, then six hip types, then the two
        /// shoulder rotation types. Every type offers UnilateralAlternating, Left and Right, and
        /// Bilateral is added only for Hip Adduction and Hip Abduction. Movement alone does not
        /// single out a type, because InternalRotation belongs to both Hip and Shoulder Internal
        /// Rotation, and ExternalRotation likewise. Lookups by Id are the ones that give a single
        /// entry.
        /// </summary>
        public static IEnumerable<TrainingTypeDTO> WithBarAndFrame
        {
            // Every position repeats its parent's Id as its first constructor argument, and
            // nothing ties the two together. Changing a training type's Id means editing each
            // position line beneath it by hand, or those positions keep pointing at the old Guid.
            get
            {
                // An implicitly typed array, inferred as TrainingTypeDTO[] from its elements. It
                // is rebuilt on every call, so callers may change the returned DTOs and their
                // arrays without affecting later reads. Guid.Parse runs again for every literal
                // each time, and a malformed literal would throw FormatException on that read.
                // Position names such as "45", "60" and "90" are plain strings with no numeric
                // type.
                return new[]
                {
                    new TrainingTypeDTO
                    {
                        // Custom is the only entry with two movements and with Positions set to
                        // null rather than an empty array, so code walking Positions must check
                        // for null first. Position Guids repeat across types: Hip Adduction and
                        // Hip Abduction share the same eight position Guids and names, Hip
                        // Internal and External Rotation share their Prone and Custom Guids, and
                        // both shoulder types share one Supine Guid. Hip Extension and Hip Flexion
                        // have Guids of their own, and Hip Flexion's "Seated" differs from the
                        // adduction one. A flattened list of positions therefore repeats Guids,
                        // and the parent Guid is needed to tell entries apart.
                        Id = Guid.Parse("91a05822-2dc9-4361-81bf-116a6dee2d71"),
                        Name = "Custom", 
                        Movements = new[]
                        {
                            Movement.InnerPaddles, Movement.OuterPaddles
                        },
                        Positions = null,
                        Lateralities = new []
                        { 
                            Laterality.UnilateralAlternating,
                            Laterality.Left,
                            Laterality.Right   
                        }
                    },
                    new TrainingTypeDTO
                    {
                        Id = Guid.Parse("fd1e16b0-c1ca-4818-a89b-aa0b68da874d"),
                        Name = "Hip Adduction", 
                        Movements = new[]
                        {
                            Movement.Adduction
                        },
                        Positions = new[]
                        {
                            new TrainingPositionDTO(Guid.Parse("fd1e16b0-c1ca-4818-a89b-aa0b68da874d"),
                                Guid.Parse("4549b184-165d-45c7-916e-10a7d429469d"), "Supine (Knee)"),
                            new TrainingPositionDTO(Guid.Parse("fd1e16b0-c1ca-4818-a89b-aa0b68da874d"),
                                Guid.Parse("30b44260-666b-4a7b-b31b-cbb9e0abf055"), "Supine (Ankle)"),
                            new TrainingPositionDTO(Guid.Parse("fd1e16b0-c1ca-4818-a89b-aa0b68da874d"),
                                Guid.Parse("0193ca1d-89fb-480e-b2bc-b5e5d8cb52dd"), "45"),
                            new TrainingPositionDTO(Guid.Parse("fd1e16b0-c1ca-4818-a89b-aa0b68da874d"),
                                Guid.Parse("7ad90698-e0e9-4a45-877e-e751b5b6b724"), "60"),
                            new TrainingPositionDTO(Guid.Parse("fd1e16b0-c1ca-4818-a89b-aa0b68da874d"),
                                Guid.Parse("9ac9fcc1-d579-4f6e-9507-0b8ed4dfe235"), "90"),
                            new TrainingPositionDTO(Guid.Parse("fd1e16b0-c1ca-4818-a89b-aa0b68da874d"),
                                Guid.Parse("d3a13478-a0d8-4d89-b347-c28e310f25f7"), "Seated"),
                            new TrainingPositionDTO(Guid.Parse("fd1e16b0-c1ca-4818-a89b-aa0b68da874d"),
                                Guid.Parse("c5706026-9a5b-4768-983b-2d1892bbec0c"), "Standing (Knee)"),
                            new TrainingPositionDTO(Guid.Parse("fd1e16b0-c1ca-4818-a89b-aa0b68da874d"),
                                Guid.Parse("f2f7ce4e-a59c-4351-ad49-cb22760ef03c"), "Standing (Ankle)"),
                        },
                        Lateralities = new[]
                        {
                            Laterality.Bilateral,
                            Laterality.UnilateralAlternating,
                            Laterality.Left,
                            Laterality.Right
                        }
                    },
                    new TrainingTypeDTO
                    {
                        Id = Guid.Parse("0d59cb07-83aa-4882-a246-220b4275c41f"),
                        Name = "Hip Abduction", 
                        Movements = new[]
                        {
                            Movement.Abduction
                        },
                        Positions = new[]
                        {
                            new TrainingPositionDTO(Guid.Parse("0d59cb07-83aa-4882-a246-220b4275c41f"),
                                Guid.Parse("4549b184-165d-45c7-916e-10a7d429469d"), "Supine (Knee)"),
                            new TrainingPositionDTO(Guid.Parse("0d59cb07-83aa-4882-a246-220b4275c41f"),
                                Guid.Parse("30b44260-666b-4a7b-b31b-cbb9e0abf055"), "Supine (Ankle)"),
                            new TrainingPositionDTO(Guid.Parse("0d59cb07-83aa-4882-a246-220b4275c41f"),
                                Guid.Parse("0193ca1d-89fb-480e-b2bc-b5e5d8cb52dd"), "45"),
                            new TrainingPositionDTO(Guid.Parse("0d59cb07-83aa-4882-a246-220b4275c41f"),
                                Guid.Parse("7ad90698-e0e9-4a45-877e-e751b5b6b724"), "60"),
                            new TrainingPositionDTO(Guid.Parse("0d59cb07-83aa-4882-a246-220b4275c41f"),
                                Guid.Parse("9ac9fcc1-d579-4f6e-9507-0b8ed4dfe235"), "90"),
                            new TrainingPositionDTO(Guid.Parse("0d59cb07-83aa-4882-a246-220b4275c41f"),
                                Guid.Parse("d3a13478-a0d8-4d89-b347-c28e310f25f7"), "Seated"),
                            new TrainingPositionDTO(Guid.Parse("0d59cb07-83aa-4882-a246-220b4275c41f"),
                                Guid.Parse("c5706026-9a5b-4768-983b-2d1892bbec0c"), "Standing (Knee)"),
                            new TrainingPositionDTO(Guid.Parse("0d59cb07-83aa-4882-a246-220b4275c41f"),
                                Guid.Parse("f2f7ce4e-a59c-4351-ad49-cb22760ef03c"), "Standing (Ankle)"),
                        },
                        Lateralities = new[]
                        {
                            Laterality.Bilateral,
                            Laterality.UnilateralAlternating,
                            Laterality.Left,
                            Laterality.Right
                        }
                    },
                    new TrainingTypeDTO
                    {
                        Id = Guid.Parse("913d39f7-a25a-446e-954a-7b797f5d6563"),
                        Name = "Hip Extension",
                        Movements = new[]
                        {
                            Movement.Extension
                        },
                        Positions = new[]
                        {
                            new TrainingPositionDTO(Guid.Parse("913d39f7-a25a-446e-954a-7b797f5d6563"),
                                Guid.Parse("b517cc91-83f0-4eba-8114-001a14ad241a"), "Prone"),
                            new TrainingPositionDTO(Guid.Parse("913d39f7-a25a-446e-954a-7b797f5d6563"),
                                Guid.Parse("a33d1370-9eea-4238-9526-29b5f3a07226"), "Custom")
                        },
                        Lateralities = new[]
                        {
                            Laterality.UnilateralAlternating,
                            Laterality.Left,
                            Laterality.Right
                        }
                    },
                    new TrainingTypeDTO
                    {
                        Id = Guid.Parse("1235b136-0f0e-4c21-b478-82d81c2ccea2"),
                        Name = "Hip Flexion",
                        Movements = new[]
                        {
                            Movement.Flexion
                        },
                        Positions = new[]
                        {
                            new TrainingPositionDTO(Guid.Parse("1235b136-0f0e-4c21-b478-82d81c2ccea2"),
                                Guid.Parse("10d797d0-a17a-4eaf-a6c3-78cac0197050"), "Seated"),
                            new TrainingPositionDTO(Guid.Parse("1235b136-0f0e-4c21-b478-82d81c2ccea2"),
                                Guid.Parse("78373cb6-207a-4496-b889-f80913ae003f"), "Kicker"),
                            new TrainingPositionDTO(Guid.Parse("1235b136-0f0e-4c21-b478-82d81c2ccea2"),
                                Guid.Parse("60059317-038a-4dca-b35a-21377691a85a"), "Custom")
                        },
                        Lateralities = new[]
                        {
                            Laterality.UnilateralAlternating,
                            Laterality.Left,
                            Laterality.Right
                        }
                    },
                    new TrainingTypeDTO
                    {
                        Id = Guid.Parse("bd66699e-deed-4e81-895e-80616111036a"),
                        Name = "Hip Internal Rotation",
                        Movements = new[]
                        {
                            Movement.InternalRotation
                        },
                        Positions = new[]
                        {
                            new TrainingPositionDTO(Guid.Parse("bd66699e-deed-4e81-895e-80616111036a"),
                                Guid.Parse("b762c381-71a7-45f8-83f9-fbfa50f7e7a2"), "Prone"),
                            new TrainingPositionDTO(Guid.Parse("bd66699e-deed-4e81-895e-80616111036a"),
                                Guid.Parse("dececda9-1c8a-4893-8097-5e81923a47cb"), "Custom")
                        },
                        Lateralities = new[]
                        {
                            Laterality.UnilateralAlternating,
                            Laterality.Left,
                            Laterality.Right
                        }
                    },
                    new TrainingTypeDTO
                    {
                        Id = Guid.Parse("662fcf30-b449-43d2-bc58-5bffea12e18e"),
                        Name = "Hip External Rotation",
                        Movements = new[]
                        {
                            Movement.ExternalRotation
                        },
                        Positions = new[]
                        {
                            new TrainingPositionDTO(Guid.Parse("662fcf30-b449-43d2-bc58-5bffea12e18e"),
                                Guid.Parse("b762c381-71a7-45f8-83f9-fbfa50f7e7a2"), "Prone"),
                            new TrainingPositionDTO(Guid.Parse("662fcf30-b449-43d2-bc58-5bffea12e18e"),
                                Guid.Parse("dececda9-1c8a-4893-8097-5e81923a47cb"), "Custom")
                        },
                        Lateralities = new[]
                        {
                            Laterality.UnilateralAlternating,
                            Laterality.Left,
                            Laterality.Right
                        }
                    },
                    new TrainingTypeDTO
                    {
                        Id = Guid.Parse("7b7910d7-d89b-4b3f-9e1b-105ed5af83f5"),
                        Name = "Shoulder Internal Rotation",
                        Movements = new[]
                        {
                            Movement.InternalRotation
                        },
                        Positions = new[]
                        {
                            new TrainingPositionDTO(Guid.Parse("7b7910d7-d89b-4b3f-9e1b-105ed5af83f5"),
                                Guid.Parse("7b460eef-47d2-4fd9-b1e9-348a93e49912"), "Supine"),
                        },
                        Lateralities = new[]
                        {
                            Laterality.UnilateralAlternating,
                            Laterality.Left,
                            Laterality.Right
                        }
                    },
                    new TrainingTypeDTO
                    {
                        Id = Guid.Parse("511eb540-e64e-4a72-bc1e-ae5f0125f833"),
                        Name = "Shoulder External Rotation",
                        Movements = new[]
                        {
                            Movement.ExternalRotation
                        },
                        Positions = new[]
                        {
                            new TrainingPositionDTO(Guid.Parse("511eb540-e64e-4a72-bc1e-ae5f0125f833"),
                                Guid.Parse("7b460eef-47d2-4fd9-b1e9-348a93e49912"), "Supine"),
                        },
                        Lateralities = new[]
                        {
                            Laterality.UnilateralAlternating,
                            Laterality.Left,
                            Laterality.Right
                        }
                    }
                };
            }
        }
    }
}
