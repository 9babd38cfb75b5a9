/*
 * Rounds time spans up to whole seconds and turns them into readable text. The culture-aware
 * ToString sends English cultures to the English formatter, Japanese cultures to the Japanese
 * formatter, and all others to TimeSpan's own format. Both formatters list only the non-zero days,
 * hours, minutes and seconds. They show milliseconds only when all of those are zero, and
 * otherwise fall back to zero seconds.
 */
using System;
using System.Globalization;
using System.Text;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class TimeSpanExtension
    {
        public static TimeSpan Ceil(this TimeSpan timeSpan)
        {
            // Any positive millisecond part rounds up, so 1.250 s becomes 2 s. Negative spans have
            // non-positive Milliseconds and come back unchanged, and ticks below one millisecond
            // alone are kept. If Seconds + 1 reaches 60, the constructor carries it into minutes.
            if (timeSpan.Milliseconds > 0)
            {
                return new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds + 1, 0);
            }

            return timeSpan;
        }

        public static string ToString(this TimeSpan span, CultureInfo culture, bool isShort = false, bool withComma = true, bool withSpace = true)
        {
            // Matched by culture-name prefix ignoring case, so en-AU and en-US both take the
            // English path. A null culture throws when Name is read.
            if (culture.Name.StartsWith("en", StringComparison.OrdinalIgnoreCase))
            {
                return span.ToReadableEnglish(isShort, withComma, withSpace);
            }
            if (culture.Name.StartsWith("ja", StringComparison.OrdinalIgnoreCase))
            {
                return span.ToReadableJapanese();
            }

            return span.ToString();
        }

        public static string ToReadableEnglish(this TimeSpan span, bool isShort = false, bool withComma = true, bool withSpace = true)
        {
            // Duration is used only for the zero tests and the plural tests, while the printed
            // numbers come from the signed span. For example, minus 90 seconds gives "-1 minute,
            // -30 seconds".
            var absSpan = span.Duration();

            var sb = new StringBuilder();

            // Each unit adds its number, an optional space, its label, a comma and a space. For
            // example, 1 day 2 hours 5 seconds gives "1 day, 2 hours, 5 seconds" by default, and
            // "1d2h5s" when short with no comma or space.
            if (absSpan.Days > 0)
            {
                sb.Append(span.Days);
                if (withSpace)
                {
                    sb.Append(" ");
                }

                if (isShort)
                {
                    sb.Append("d");
                }
                else
                {
                    sb.Append("day");
                    if (absSpan.Days > 1)
                    {
                        sb.Append("s");
                    }
                }

                if (withComma)
                {
                    sb.Append(",");
                }

                if (withSpace)
                {
                    sb.Append(" ");
                }
            }

            if (absSpan.Hours > 0)
            {
                sb.Append(span.Hours);
                if (withSpace)
                {
                    sb.Append(" ");
                }

                if (isShort)
                {
                    sb.Append("h");
                }
                else
                {
                    sb.Append("hour");
                    if (absSpan.Hours > 1)
                    {
                        sb.Append("s");
                    }
                }

                if (withComma)
                {
                    sb.Append(",");
                }

                if (withSpace)
                {
                    sb.Append(" ");
                }
            }

            if (absSpan.Minutes > 0)
            {
                sb.Append(span.Minutes);
                if (withSpace)
                {
                    sb.Append(" ");
                }

                if (isShort)
                {
                    sb.Append("m");
                }
                else
                {
                    sb.Append("minute");
                    if (absSpan.Minutes > 1)
                    {
                        sb.Append("s");
                    }
                }

                if (withComma)
                {
                    sb.Append(",");
                }

                if (withSpace)
                {
                    sb.Append(" ");
                }
            }

            // Seconds is the last unit, so no comma or space is added after it.
            if (absSpan.Seconds > 0)
            {
                sb.Append(span.Seconds);
                if (withSpace)
                {
                    sb.Append(" ");
                }

                if (isShort)
                {
                    sb.Append("s");
                }
                else
                {
                    sb.Append("second");
                    if (absSpan.Seconds > 1)
                    {
                        sb.Append("s");
                    }
                }
            }

            // Reached only when days through seconds are all zero; for example, 250 ms gives "250
            // milliseconds".
            if (sb.Length == 0)
            {
                if (absSpan.Milliseconds > 0)
                {
                    sb.Append(absSpan.Milliseconds);
                    if (withSpace)
                    {
                        sb.Append(" ");
                    }

                    if (isShort)
                    {
                        sb.Append("ms");
                    }
                    else
                    {
                        sb.Append("millisecond");
                        if (absSpan.Milliseconds > 1)
                        {
                            sb.Append("s");
                        }
                    }

                    return sb.ToString();
                }

                // An exact zero gives "0 seconds", or "0s" when short and without a space.
                return "0" + (withSpace ? " " : string.Empty) + "s" + (isShort ? string.Empty : "econds");
            }

            // Removes the separator left after the last unit when seconds were zero. The space is
            // removed before the comma so that "2 hours, " ends as "2 hours".
            if (withSpace && sb[sb.Length - 1] == ' ')
            {
                sb.Remove(sb.Length - 1, 1);
            }

            if (withComma && sb[sb.Length - 1] == ',')
            {
                sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();
        }

        public static string ToReadableJapanese(this TimeSpan span)
        {
            var absSpan = span.Duration();
            // Units are joined without separators; for example, 1 hour 30 seconds gives "1時間30秒".
            var result = string.Format(
                "{0}{1}{2}{3}",
                absSpan.Days > 0 ? string.Format("{0:0}日", span.Days) : string.Empty,
                absSpan.Hours > 0 ? string.Format("{0:0}時間", span.Hours) : string.Empty,
                absSpan.Minutes > 0 ? string.Format("{0:0}分", span.Minutes) : string.Empty,
                absSpan.Seconds > 0 ? string.Format("{0:0}秒", span.Seconds) : string.Empty);

            if (string.IsNullOrEmpty(result))
            {
                if (absSpan.Milliseconds > 0)
                {
                    // The millisecond test uses the absolute value, but the printed number comes
                    // from the signed span.
                    return string.Format("{0}ミリ秒", span.Milliseconds);
                }

                result = "0秒";
            }

            return result;
        }
    }
}
