/*
 * Holds exercise option search input: a Joint array and a free-text term, neither of them
 * validated.
 */
using Prirarel.Groinbar.Core.DTO.V2019Q2;


namespace Prirarel.Groinbar.Core.DTO.V2020Q1
{
    public class TrainingExerciseOptionSearchDTO
    {
        public Joint[] Joints { get; set; }

        public string SearchTerm { get; set; }
    }
}
