/*
 * Holds changes for an athlete test: nullable new athlete, position and type ids, and notes.
 */
using System;

namespace Prirarel.Groinbar.Core.DTO.V2020Q3
{
    public class AthleteTestUpdateDto
    {
      public Guid? NewAthleteId { get; set; }
      public Guid? NewTestPositionId { get; set; }
      public Guid? NewTestTypeId { get; set; }
      public string Notes { get; set; }
    }
}
