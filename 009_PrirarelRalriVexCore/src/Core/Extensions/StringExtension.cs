/*
 * String helpers: a Contains that takes a chosen comparison and returns false when either string
 * is null, plus splitting of camel-case text into words.
 */
using System;
using System.Linq;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class StringExtension
    {
        public static bool Contains(this string source, string toCheck, StringComparison comparison)
        {
            return source != null && toCheck != null && source.IndexOf(toCheck, comparison) >= 0;
        }

        public static string SplitCapitals(this string source, string splitter = " ")
        {
            // Inserts the splitter before each uppercase letter except the first character, so
            // "SaveData" becomes "Save Data" and "ABC" becomes "A B C".
            return source == null ? null : string.Concat(source.Select((x, p) => p > 0 && char.IsUpper(x) ? splitter + x : x.ToString()));
        }

        /// <summary>
        /// Formats an "async" function name to more readable name
        /// </summary>
        /// <param name="source"></param>
        /// <param name="splitter"></param>
        /// <returns></returns>
        public static string SplitFunctionName(this string source, string splitter = " ")
        {
            if (source == null)
            {
                return null;
            }

            // The replacements apply to every occurrence anywhere in the string. For example,
            // "GetAthleteTaskAsync" becomes "GetProfile" and then "Get Profile".
            return source.Replace("Async", string.Empty)
                         .Replace("Task", string.Empty)
                         .Replace("Athlete", "Profile")
                         .SplitCapitals(splitter);
        }
    }
}
