// Stands in for Prism (Prism.Core): Prism.Common.ParametersBase, the key/value list under NavigationParameters,
// written from this code's callers (collection initializer, TryGetValue<T>, ContainsKey, indexer).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Prism.Common
{
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public object this[string key] => this.entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => this.entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => this.entries.Any(e => e.Key == key);

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in this.entries.Where(e => e.Key == key))
            {
                value = Convert(entry.Value, typeof(T)) is T converted ? converted : default;
                return true;
            }

            value = default;
            return false;
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum
                ? Enum.Parse(type, value.ToString())
                : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => this.entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
