/*
 * Converts lengths, masses and forces between metric and imperial units by multiplying by a fixed
 * coefficient and then rounding. Decimal conversions round through the shared Round helper, while
 * force conversions round their double result directly. The feet-and-inch methods turn feet into
 * inches first, so both directions meet at a total inch count.
 */
namespace Prirarel.RalriVex.Core.Extensions
{
    public static class ImperialExtensions
    {
        private static readonly decimal InchToCmCoefficient = 2.54m;

        private static readonly decimal CmToInchCoefficient = 0.3937007874015748031496062992m;

        private static readonly decimal FeetToInchCoefficient = 12m;

        private static readonly decimal KgToLbsCoefficient = 2.2046226218488m;

        private static readonly decimal LbsToKgCoefficient = 0.4535923699999950224333673953m;

        private const double LbsToNCoefficient = 4.4482216282509;
        private const double NToLbsCoefficient = 0.22480894244318786;


        public static double NewtonToLbs(this double newtonValue, int digits = 4)
        {
            return System.Math.Round(newtonValue * NToLbsCoefficient, digits);
        }

        public static double LbsToNewton(this double lbsValue, int digits = 4)
        {
            return System.Math.Round(lbsValue * LbsToNCoefficient, digits);
        }

        /// <summary>
        /// Example: 5 feet and 10 inches become 70 inches, then 70 × 2.54 = 177.8 cm.
        /// </summary>
        public static decimal FeetInchToCm(this int feetValue, decimal inchesValue, int digits = 4)
        {
            return InchToCm((feetValue * FeetToInchCoefficient) + inchesValue, digits);
        }

        public static decimal InchToCm(this decimal inchValue, int digits = 4)
        {
            return (inchValue * InchToCmCoefficient).Round(digits);
        }

        /// <summary>
        /// The total is rounded before it is split, so 177.8 cm gives 70.0000 inches and therefore
        /// 5 feet and 10 inches; for negative input the cast truncates toward zero and the
        /// remainder keeps its sign, so -30 inches gives -2 feet and -6 inches.
        /// </summary>
        public static void CmToFeetInch(this decimal cmValue, out int feet, out decimal inches, int digits = 4)
        {
            var totalInches = (cmValue * CmToInchCoefficient).Round(digits);

            feet = (int)(totalInches / FeetToInchCoefficient);
            inches = totalInches % FeetToInchCoefficient;
        }

        public static decimal FeetToInches(this int feet)
        {
            return feet * FeetToInchCoefficient;
        }

        public static decimal KgToLbs(this decimal kgValue, int digits = 4)
        {
            return (kgValue * KgToLbsCoefficient).Round(digits);
        }

        public static decimal LbsToKg(this decimal lbsValue, int digits = 4)
        {
            return (lbsValue * LbsToKgCoefficient).Round(digits);
        }

        /// <summary>
        /// Rounding passes through double, so Math.Round's default midpoint-to-even rule applies
        /// and digits must lie between 0 and 15.
        /// </summary>
        public static decimal Round(this decimal value, int digits)
        {
            return (decimal)System.Math.Round((double)value, digits);
        }
    }
}
