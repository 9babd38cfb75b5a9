using Prirarel.Cloud.Core;

namespace Prirarel.Cloud.Core
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// Updates double to a sane number by replacing undefined values with zero
        /// </summary>
        public static double SanityCheck(this double d)
        {
            if (double.IsNaN(d))
            {
                return 0D;
            }

            if (double.IsNegativeInfinity(d))
            {
                return 0;
            }

            if (double.IsPositiveInfinity(d))
            {
                return 0;
            }

            return d;
        }
    }
}
