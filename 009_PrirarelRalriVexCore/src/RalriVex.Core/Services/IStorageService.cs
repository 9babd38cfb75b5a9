/*
 * Contract for two stores. Secure items are handled by type T and can be inserted, removed,
 * cleared or read, while settings are keyed by string and can be set or read, with or without a
 * default value.
 */
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IStorageService
    {
        void ClearSecure();

        /// <summary>
        /// The item's type is its only identifier, since RemoveSecure&lt;T&gt; and
        /// RetrieveSecureAsync&lt;T&gt; take no key.
        /// </summary>
        void InsertSecure<T>(T item);

        void RemoveSecure<T>();

        Task<T> RetrieveSecureAsync<T>(bool ignoreError = false);

        Task<string> RetrieveSettingAsync(string settingKey);

        Task<T> RetrieveSettingAsync<T>(string settingKey);

        Task<T> RetrieveSettingAsync<T>(string settingKey, T defaultValue);

        void SetSettings(string setting, string value);

        void SetSettings<T>(string setting, T value);
    }
}
