/*
 * Pairs a numeric sport ID with an optional text value.
 */
namespace Prirarel.Cloud.Athlete.Core.DTO.V2021Q3;

public class SportDTO
{
    public int Id { get; set; }
    public string? Value { get; set; }
}
