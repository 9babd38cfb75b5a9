/*
 * Stores secure items and settings in the same Akavache secure cache. Secure items are keyed by
 * their type's name, and settings by the caller's key. Writes go through Write, which subscribes
 * to the cache call and only logs a failure, so callers get no result. Reads go through ReadAsync,
 * which returns the caller's default when the key is missing or the read fails, and logs the
 * failure only when errors are not ignored.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Serilog;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// Keeps the secure items (one of each type) and the settings (by key) in Akavache's secure cache.
    /// </summary>
    public class StorageService : IStorageService
    {
        public void ClearSecure()
        {
            // InvalidateAll empties the whole secure cache, and with it the settings stored there.
            Write(nameof(ClearSecure), BlobCache.Secure.InvalidateAll());
        }

        public void InsertSecure<T>(T item)
        {
            // The key is typeof(T).ToString(); for example, List<string> gives
            // "System.Collections.Generic.List`1[System.String]".
            Write(nameof(InsertSecure), BlobCache.Secure.InsertObject(SecureKey<T>(), item));
        }

        public void RemoveSecure<T>()
        {
            Write(nameof(RemoveSecure), BlobCache.Secure.InvalidateObject<T>(SecureKey<T>()));
        }

        public async Task<T> RetrieveSecureAsync<T>(bool ignoreError = false)
        {
            // Secure reads log failures unless ignoreError is set; a missing item gives
            // default(T).
            return await ReadAsync(SecureKey<T>(), default(T), ignoreError);
        }

        public async Task<string> RetrieveSettingAsync(string settingKey)
        {
            return await RetrieveSettingAsync<string>(settingKey);
        }

        public async Task<T> RetrieveSettingAsync<T>(string settingKey)
        {
            return await RetrieveSettingAsync(settingKey, default(T));
        }

        public async Task<T> RetrieveSettingAsync<T>(string settingKey, T defaultValue)
        {
            // Setting reads always pass true, so their failures are never logged.
            return await ReadAsync(settingKey, defaultValue, true);
        }

        public void SetSettings(string setting, string value)
        {
            SetSettings<string>(setting, value);
        }

        public void SetSettings<T>(string setting, T value)
        {
            // Settings share the key space of the secure items, so a setting named like a type's
            // full name uses the same entry.
            Write(nameof(SetSettings), BlobCache.Secure.InsertObject(setting, value));
        }

        // One secure item per type: the type's name (with its type arguments) is its key.
        private static string SecureKey<T>() => typeof(T).ToString();

        private static async Task<T> ReadAsync<T>(string key, T defaultValue, bool ignoreError)
        {
            try
            {
                return await BlobCache.Secure.GetObject<T>(key);
            }
            catch (KeyNotFoundException)
            {
                return defaultValue;
            }
            catch (Exception ex)
            {
                if (!ignoreError)
                {
                    Log.Error(ex, "{StorageService}: reading {key} failed", nameof(StorageService), key);
                }

                return defaultValue;
            }
        }

        private static void Write<T>(string operation, IObservable<T> write)
        {
            // Write does not wait for the write and reports no failure to the caller; errors only
            // reach the log.
            write.Subscribe(_ => { }, ex => Log.Error(ex, "{StorageService}.{operation} failed", nameof(StorageService), operation));
        }
    }
}
