/*
 * Data holder for a training type: its name, one joint, and the movements, positions and
 * lateralities listed under it, with no validation attributes.
 */
using System;
using System.Collections.Generic;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    public class TrainingTypeDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Joint Joint { get; set; }
        public IEnumerable<Movement> Movements { get; set; }
        public IEnumerable<TrainingPositionDTO> Positions { get; set; }
        public IEnumerable<Laterality> Lateralities { get; set; }
    }
}
