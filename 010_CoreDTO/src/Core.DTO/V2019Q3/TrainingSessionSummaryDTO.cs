/*
 * Reports one athlete's training session: ids, the session date, the program instance id as a
 * string, an optional program update, and the exercises done, each given as a V2020Q1 exercise
 * summary with its repetitions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Prirarel.Cloud.Core.DataAnnotations;

using V2020Q1Dtos = Prirarel.Groinbar.Core.DTO.V2020Q1;

namespace Prirarel.Groinbar.Core.DTO.V2020Q3
{
    public class TrainingSessionSummaryDTO
    {
        [RequiredNonDefault]
        public Guid AthleteId { get; set; }

        [RequiredNonDefault]
        public Guid Id { get; set; }
        public string ProgramInstanceId { get; set; }
        public TrainingProgramUpdateDTO ProgramUpdate { get; set; }
        [RequiredNonDefault]
        public DateTime SessionDateUTC { get; set; }

        [Required]
        public IEnumerable<V2020Q1Dtos.AthleteSessionExerciseSummaryDTO> Exercises { get; set; }
    }
}
