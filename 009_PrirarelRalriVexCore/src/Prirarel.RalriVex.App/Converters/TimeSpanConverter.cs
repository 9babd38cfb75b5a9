using Prirarel.RalriVex.Core.Extensions;

using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Prirarel.RalriVex.Core.Converters
{
    [ValueConversion(typeof(TimeSpan), typeof(string))]
    public class TimeSpanConverter : IValueConverter
    {
        /// <summary>
        /// データをフォーマット表示形式に変換します
        /// </summary>
        /// <param name="value">
        /// <br />変換対象データ
        /// <br />　TimeSpan：カルチャに応じた期間の文字列に変換
        /// <br />　それ以外：null
        /// </param>
        /// <param name="targetType">対象となる型</param>
        /// <param name="parameter">追加情報</param>
        /// <param name="culture">カルチャ</param>
        /// <returns>
        /// 変換済の情報
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = null;

            if (value != null && value is TimeSpan)
                result = ((TimeSpan)value).ToString(culture, false, true, true);
            else
                return result;

            return result;
        }

        /// <summary>
        /// 文字列を、期間データに変換します
        /// <br />変換に失敗した場合はTimeSpan.Zero
        /// </summary>
        /// <param name="value">
        /// <br />変換対象データ
        /// <br />日本語の場合は次の形式指定の文字列を指定
        /// <br />XXX日XXX時間XXX分XXX秒
        /// <br />　※数字は必要な桁数以下で任意で指定
        /// <br />英語の場合は次の形式指定の文字列を指定
        /// <br />XXX day XX hour XX minute XX second
        /// <br />　※数字は必要な桁数以下で任意で指定
        /// <br />　※単位は単数形と複数形どちらでも可能
        /// <br />整数値（秒数）の場合はそのまま利用
        /// </param>
        /// <param name="targetType">変換後の型</param>
        /// <param name="parameter">追加情報</param>
        /// <param name="culture">カルチャ</param>
        /// <returns>
        /// データバインド先にある期間のデータのプロパティにセットします
        /// <br />　対象データ形式：TimeSpan
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This runs before TimeSpan.TryParse, which would read a bare "90" as 90 days; here it
            // means 90 seconds (00:01:30). Input that is not a string fails both parses.
            if (int.TryParse(value as string, out var seconds))
                return TimeSpan.FromSeconds(seconds);

            if (TimeSpan.TryParse(value as string, out var result))
                return result;

            // Only en* and ja* cultures have a pattern. Any other culture returns the
            // TimeSpan.Zero left by the failed TryParse.
            var lowerCulture = culture.Name.ToLower();

            // Every part is optional, so the pattern matches at the start of any text. Units must
            // open the text and follow day-hour-minute-second order: "3 hours 2 days" yields
            // 03:00:00, and leading text yields zero. The Japanese pattern allows no space between
            // units.
            var formatRegex = lowerCulture.StartsWith("en") ? new Regex(@"((?<days>\d+)\s?day(s)?)?\W*\s*((?<hours>\d+)\s?hour(s)?)?\W*\s*((?<minutes>\d+)\s?minute(s)?)?\W*\s*((?<seconds>\d+)\s?second(s)?)?", RegexOptions.IgnoreCase) :
                              lowerCulture.StartsWith("ja") ? new Regex(@"((?<days>\d+)\s?日)?((?<hours>\d+)\s?時間)?((?<minutes>\d+)\s?分)?((?<seconds>\d+)\s?秒)?", RegexOptions.IgnoreCase) :
                              (Regex)null;

            if (formatRegex == null)
            {
                // フォーマット指定できない場合は変換失敗
                return result;
            }

            var match = formatRegex.Match((value as string));
            if (!match.Success)
            {
                // マッチしない場合は変換失敗
                return result;
            }

            var strDays = match.Groups["days"]?.Value;
            var strHours = match.Groups["hours"]?.Value;
            var strMinutes = match.Groups["minutes"]?.Value;
            var strSeconds = match.Groups["seconds"]?.Value;

            // Absent units capture an empty string, and digit runs beyond int range fail to parse;
            // both count as 0. Parts need not be normalised: "90 minutes" gives 01:30:00.
            int.TryParse(strDays, out var days);
            int.TryParse(strHours, out var hours);
            int.TryParse(strMinutes, out var minutes);
            int.TryParse(strSeconds, out var seconds2);

            // 日数、時、分、秒からTimeSpanを生成する
            result = new TimeSpan(days, hours, minutes, seconds2);

            return result;
        }
    }
}
