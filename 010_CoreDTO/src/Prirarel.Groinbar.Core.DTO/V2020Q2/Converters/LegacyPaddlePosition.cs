/*
 * Maps legacy short codes for the paddle position onto the PaddlePosition enum, in the manner of a
 * TryParse.
 */
namespace Prirarel.Groinbar.Core.DTO.V2020Q2.Converters
{
    public static class LegacyPaddlePosition
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so a null or unknown input falls to the default
        /// branch, sets NA and returns false. "N/A" also yields NA but returns true, so callers
        /// must check the result to tell the two apart.
        /// </summary>
        public static bool TryParse(string input, out PaddlePosition paddlePosition)
        {
            switch (input)
            {
                case "N/A":
                    paddlePosition = PaddlePosition.NA;
                    break;
                case "F":
                    paddlePosition = PaddlePosition.Flat;
                    break;
                case "N":
                    paddlePosition = PaddlePosition.Narrow;
                    break;
                case "S":
                    paddlePosition = PaddlePosition.Small;
                    break;
                case "M":
                    paddlePosition = PaddlePosition.Medium;
                    break;
                case "L":
                    paddlePosition = PaddlePosition.Large;
                    break;
                // Both the short and the spelled-out form are accepted here and for XXL. "X-Large"
                // gives XLarge and true, while "xl" gives NA and false.
                case "XL":
                case "X-Large":
                    paddlePosition = PaddlePosition.XLarge;
                    break;
                case "XXL":
                case "XX-Large":
                    paddlePosition = PaddlePosition.XXLarge;
                    break;
                default:
                    paddlePosition = PaddlePosition.NA;
                    return false;
            }
            return true;
        }
    }
}
