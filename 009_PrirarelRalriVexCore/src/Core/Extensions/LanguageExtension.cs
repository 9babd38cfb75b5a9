/*
 * Converts between the Language enum and .NET CultureInfo in both directions, and exposes two
 * shared language lists. Converting a language to a culture picks one specific regional culture
 * per language. Converting a culture to a language compares only the first two letters of the
 * culture name, so every regional variant of a language maps to the same value. Anything unmatched
 * falls back to en-au in one direction and to English in the other.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class LanguageExtension
    {
        /// <summary>
        /// Each call builds a new CultureInfo. English and any enum value without its own case both
        /// produce en-au.
        /// </summary>
        public static CultureInfo ToCultureInfo(this Language language)
        {
            CultureInfo cultureInfo;

            switch (language)
            {
                case Language.Japanese:
                    cultureInfo = new CultureInfo("ja-jp");
                    break;
                case Language.Spanish:
                    cultureInfo = new CultureInfo("es-es");
                    break;
                case Language.French:
                    cultureInfo = new CultureInfo("fr-fr");
                    break;
                case Language.Korean:
                    cultureInfo = new CultureInfo("ko-kr");
                    break;
                case Language.Chinese:
                    cultureInfo = new CultureInfo("zh-cn");
                    break;
                case Language.English:
                default:
                    cultureInfo = new CultureInfo("en-au");
                    break;
            }

            return cultureInfo;
        }

        public static Language ConvertToLanguage(this CultureInfo culture)
        {
            var language = Language.English;

            // Only the two-letter prefix is compared, so fr-CA and fr-FR both give French. A
            // culture name shorter than two characters, such as the invariant culture's empty
            // name, makes Substring throw ArgumentOutOfRangeException.
            switch (culture.Name.Substring(0, 2).ToLower())
            {
                case "ja":
                    language = Language.Japanese;
                    break;
                case "es":
                    language = Language.Spanish;
                    break;
                case "fr":
                    language = Language.French;
                    break;
                case "ko":
                    language = Language.Korean;
                    break;
                case "zh":
                    language = Language.Chinese;
                    break;
                case "en":
                default:
                    break;
            }

            return language;
        }

        /// <summary>
        /// These are static collections shared by all callers, so adding or removing items changes
        /// them everywhere.
        /// </summary>
        public static ObservableCollection<Language> EnglishLanguageOnlyList { get; } = new ObservableCollection<Language> { Language.English };

        /// <summary>
        /// Built once from every value that Language defines, in ascending order of the underlying
        /// numbers.
        /// </summary>
        public static ObservableCollection<Language> AvailableLanguages { get; } = new ObservableCollection<Language>(System.Enum.GetValues(typeof(Language)).Cast<Language>());
    }
}
