/*
 * Adds an extension that converts a decimal to the nearest double value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Prirarel.Cloud.Core
{
    public static class DecimalExtensions
    {
        public static double ToDouble(this decimal value)
        {
            return decimal.ToDouble(value);
        }
    }
}
