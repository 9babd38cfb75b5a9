/*
 * Request body naming the athletes to delete. Validation requires at least one ID.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Prirarel.Cloud.Athlete.Core.DTO.V2019Q2;

public class DeleteAthletesDTO
{
    [Required]
    [MinLength(1)]
    public Guid[] AthleteIds { get; set; }
}
