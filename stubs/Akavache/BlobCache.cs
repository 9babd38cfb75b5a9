// Stands in for Akavache: IBlobCache, ISecureBlobCache, IEncryptionProvider and BlobCache, written from this code's
// callers. BlobCache.Secure is, unless a program or test sets it, an SQLiteEncryptedBlobCache in
// <LocalApplicationData>/<BlobCache.ApplicationName>/SecretCache/secret.db.
using System;
using System.IO;
using System.Reactive;
using System.Reflection;
using Akavache.Sqlite3;

namespace Akavache
{
    /// <summary>
    /// This has fewer members than Akavache's IBlobCache, which also lists keys, flushes, vacuums
    /// and takes an expiry on Insert.
    /// </summary>
    public interface IBlobCache : IDisposable
    {
        IObservable<Unit> Insert(string key, byte[] data);

        /// <summary>The data stored under the key; a missing key ends the observable with KeyNotFoundException.</summary>
        IObservable<byte[]> Get(string key);

        IObservable<Unit> Invalidate(string key);

        IObservable<Unit> InvalidateAll();
    }

    public interface ISecureBlobCache : IBlobCache
    {
    }

    public interface IEncryptionProvider
    {
        IObservable<byte[]> EncryptBlock(byte[] block);

        IObservable<byte[]> DecryptBlock(byte[] block);
    }

    public static class BlobCache
    {
        private static readonly object Lock = new object();
        private static ISecureBlobCache secure;

        public static string ApplicationName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name ?? "Akavache";

        /// <summary>The kind given to the dates read back from the caches (null: as stored).</summary>
        public static DateTimeKind? ForcedDateTimeKind { get; set; }

        /// <summary>Nothing to prepare here: the caches open on first use.</summary>
        public static void EnsureInitialized()
        {
        }

        public static ISecureBlobCache Secure
        {
            get
            {
                lock (Lock)
                {
                    return secure ??= new SQLiteEncryptedBlobCache(Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        ApplicationName,
                        "SecretCache",
                        "secret.db"));
                }
            }

            set
            {
                lock (Lock)
                {
                    secure = value;
                }
            }
        }
    }
}
