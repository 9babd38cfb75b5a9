// Stands in for Akavache: the object extensions of IBlobCache (InsertObject, GetObject, GetOrFetchObject,
// GetOrCreateObject, InvalidateObject), written from this code's callers: objects are stored as Newtonsoft JSON.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    public static class JsonSerializationMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value)
        {
            return blobCache.Insert(key, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, Settings())));
        }

        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Get(key).Select(data => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data), Settings()));
        }

        /// <summary>The stored object, else the fetched one, stored then.</summary>
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc)
        {
            return blobCache.GetObject<T>(key).Catch<T, KeyNotFoundException>(_ =>
                Observable.FromAsync(fetchFunc).SelectMany(value => blobCache.InsertObject(key, value).Select(__ => value)));
        }

        public static IObservable<T> GetOrCreateObject<T>(this IBlobCache blobCache, string key, Func<T> fetchFunc)
        {
            return blobCache.GetOrFetchObject(key, () => Task.FromResult(fetchFunc()));
        }

        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Invalidate(key);
        }

        private static JsonSerializerSettings Settings()
        {
            return new JsonSerializerSettings
            {
                DateTimeZoneHandling = BlobCache.ForcedDateTimeKind switch
                {
                    DateTimeKind.Utc => DateTimeZoneHandling.Utc,
                    DateTimeKind.Local => DateTimeZoneHandling.Local,
                    _ => DateTimeZoneHandling.RoundtripKind,
                },
            };
        }
    }
}
