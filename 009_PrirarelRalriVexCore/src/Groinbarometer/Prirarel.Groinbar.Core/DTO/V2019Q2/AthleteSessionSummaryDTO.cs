/*
 * Summarizes one athlete session of a program: athlete, session and program identifiers, the UTC
 * session date and the exercises performed.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System;
using Prirarel.Cloud.Core.DataAnnotations;

namespace Prirarel.Groinbar.Core.DTO.V2019Q2
{
    public class AthleteSessionSummaryDTO
    {
        [RequiredNonDefault]
        public Guid AthleteId { get; set; }

        [RequiredNonDefault]
        public Guid Id { get; set; }

        [RequiredNonDefault]
        public Guid ProgramId { get; set; }

        [RequiredNonDefault]
        public DateTime SessionDateUTC { get; set; }

        /// <summary>
        /// Required rejects a null sequence but lets an empty one through.
        /// </summary>
        [Required]
        public IEnumerable<AthleteSessionExerciseSummaryDTO> Exercises { get; set; }
    }
}
