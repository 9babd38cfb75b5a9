/*
 * Turns a NameValueCollection into key/value pairs, a lookup or tuples. Each method throws
 * ArgumentNullException on a null collection. Enumerating the collection yields its keys, and each
 * key is then used to read its values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Prirarel.RalriVex.Core.Extensions
{
    public static class NameValueCollectionExtension
    {
        public static IEnumerable<KeyValuePair<string, string>> ToPairs(this NameValueCollection collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            // The indexer joins all values of a key with commas, so a key with values a and b
            // gives one pair, (key, "a,b"). The result is lazy.
            return collection.Cast<string>()
                             .Select(key => new KeyValuePair<string, string>(key, collection[key]));
        }

        public static ILookup<string, string> ToLookup(this NameValueCollection collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            // GetValues keeps multiple values apart, so a key with values a and b gives two lookup
            // entries under that key. ToLookup evaluates at once, while ToTuples stays lazy.
            return collection.Cast<string>()
                             .SelectMany(key => collection.GetValues(key), (key, value) => new { key, value })
                             .ToLookup(pair => pair.key, pair => pair.value);
        }

        public static IEnumerable<(string Key, string Value)> ToTuples(this NameValueCollection collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            return collection.Cast<string>()
                             .SelectMany(key => collection.GetValues(key), (key, value) => (key, value));
        }
    }
}
