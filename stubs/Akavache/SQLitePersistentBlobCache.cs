// Stands in for Akavache.Sqlite3: SQLitePersistentBlobCache and SQLiteEncryptedBlobCache, written from this code's
// callers: the blobs live in the table CacheElement (the one AkavacheManager creates) of an SQLite file, written
// and read at once (the observables are already completed when returned); the encrypted cache passes each blob
// through its IEncryptionProvider (none given: stored as it is).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using Akavache.Sqlite3.Internal;

namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : IBlobCache
    {
        private readonly SQLiteConnection connection;

        public SQLitePersistentBlobCache(string databaseFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databaseFile)));
            this.connection = new SQLiteConnection(databaseFile);
            this.connection.CreateTable<CacheElement>();
        }

        public IObservable<Unit> Insert(string key, byte[] data)
        {
            return Run(() =>
            {
                var stored = this.BeforeWriteToDisk(data);
                lock (this.connection)
                {
                    this.connection.Execute(
                        "insert or replace into CacheElement (Key, Value, Expiration, CreatedAt) values (?, ?, ?, ?)",
                        key, stored, DateTime.MaxValue.Ticks, DateTime.UtcNow.Ticks);
                }

                return Unit.Default;
            });
        }

        public IObservable<byte[]> Get(string key)
        {
            return Run(() =>
            {
                byte[] stored;
                lock (this.connection)
                {
                    // Expiration is not checked here, whereas Akavache treats an entry past its
                    // Expiration as missing.
                    stored = this.connection.ExecuteScalar<byte[]>("select Value from CacheElement where Key = ?", key);
                }

                return stored == null ? throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.") : this.AfterReadFromDisk(stored);
            });
        }

        public IObservable<Unit> Invalidate(string key)
        {
            return Run(() =>
            {
                lock (this.connection)
                {
                    this.connection.Execute("delete from CacheElement where Key = ?", key);
                }

                return Unit.Default;
            });
        }

        public IObservable<Unit> InvalidateAll()
        {
            return Run(() =>
            {
                lock (this.connection)
                {
                    this.connection.Execute("delete from CacheElement");
                }

                return Unit.Default;
            });
        }

        public void Dispose() => this.connection.Dispose();

        protected virtual byte[] BeforeWriteToDisk(byte[] data) => data;

        protected virtual byte[] AfterReadFromDisk(byte[] data) => data;

        private static IObservable<T> Run<T>(Func<T> operation)
        {
            try
            {
                return Observable.Return(operation());
            }
            catch (Exception e)
            {
                return Observable.Throw<T>(e);
            }
        }

        private class CacheElement
        {
            [PrimaryKey]
            public string Key { get; set; }
            [Indexed]
            public string TypeName { get; set; }
            public byte[] Value { get; set; }
            [Indexed]
            public DateTime Expiration { get; set; }
            public DateTime CreatedAt { get; set; }
        }
    }

    public class SQLiteEncryptedBlobCache : SQLitePersistentBlobCache, ISecureBlobCache
    {
        private readonly IEncryptionProvider encryptionProvider;

        public SQLiteEncryptedBlobCache(string databaseFile, IEncryptionProvider encryptionProvider = null)
            : base(databaseFile)
        {
            // Given no provider, Akavache's class takes one registered with its Splat service
            // locator rather than leaving blobs unencrypted.
            this.encryptionProvider = encryptionProvider;
        }

        protected override byte[] BeforeWriteToDisk(byte[] data) => this.encryptionProvider?.EncryptBlock(data).Wait() ?? data;

        protected override byte[] AfterReadFromDisk(byte[] data) => this.encryptionProvider?.DecryptBlock(data).Wait() ?? data;
    }
}
