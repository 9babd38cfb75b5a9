using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reactive.Concurrency;

using Akavache;
using Akavache.Sqlite3;
using Akavache.Sqlite3.Internal;

namespace Prirarel.RalriVex.Core.Services
{
  public class AkavacheManager
  {
    /// <summary>
    /// Created eagerly; the private constructor means every caller shares this instance and its
    /// path set.
    /// </summary>
    private static readonly AkavacheManager Instance = new AkavacheManager();
    private object Lock { get; }
    private bool IsInitialised { get; set; }
    private HashSet<string> FilePaths { get; }
    private IEncryptionProvider EncryptionProvider { get; set; }

    public static AkavacheManager Initialise(string appName, IEncryptionProvider encryptionProvider)
    {
      return Instance.CheckInitialise(appName, encryptionProvider);
    }

    private AkavacheManager()
    {
      this.Lock = new object();
      this.IsInitialised = false;
      this.FilePaths = new HashSet<string>();
    }

    private AkavacheManager CheckInitialise(string appName, IEncryptionProvider encryptionProvider)
    {
      // The lock guards only the flag and provider; the BlobCache settings below run outside it.
      lock (this.Lock)
      {
        if (this.IsInitialised)
          return this;

        this.EncryptionProvider = encryptionProvider;
        this.IsInitialised = true;
      }

      BlobCache.EnsureInitialized();
      BlobCache.ApplicationName = appName;
      BlobCache.ForcedDateTimeKind = DateTimeKind.Utc;

      return this;
    }

    public ISecureBlobCache Open(string filePath)
    {
      lock (this.Lock)
      {
        if (!this.IsInitialised)
          throw new InvalidOperationException("Akavache not initialised");
        // Paths are never removed from the set, so a second Open of the same exact string throws
        // for the rest of the process.
        if (this.FilePaths.Contains(filePath))
          throw new InvalidOperationException(filePath + " already open");

        this.FilePaths.Add(filePath);
      }

      this.CheckCreateDatabase(filePath);
      return new SQLiteEncryptedBlobCache(filePath, this.EncryptionProvider);
    }

    private bool CheckCreateDatabase(string filePath)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(filePath));
      if (File.Exists(filePath))
        return false;

      this.CreateDatabase(filePath);
      return true;
    }

    private void CreateDatabase(string filePath)
    {
      using (var connection = new SQLiteConnection(filePath))
      {
        try
        {
          // enable more efficient journal mode
          connection.ExecuteScalar<int>("PRAGMA journal_mode=WAL");

          // optimise temporary data operations 
          connection.Execute("PRAGMA temp_store=MEMORY");

          // decouple data writes for performance
          connection.Execute("PRAGMA synchronous=OFF");
        }
        catch (SQLiteException)
        {
          // ignore pragma errors
        }

        try
        {
          // Stores schema version 2 and then the cache table, whose columns follow CacheElement's
          // properties.
          connection.CreateTable<SchemaInfo>();
          connection.Insert(new SchemaInfo { Version = 2 });

          connection.CreateTable<CacheElement>();
        }
        catch (Exception)
        {
          // ignore
        }
      }
    }

    private class SchemaInfo
    {
      public int Version { get; set; }
    }

    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Local")]
    private class CacheElement
    {
      [PrimaryKey]
      public string Key { get; set; } = string.Empty;
      [Indexed]
      public string? TypeName { get; set; }
      public byte[] Value { get; set; } = Array.Empty<byte>();
      [Indexed]
      public DateTime Expiration { get; set; }
      public DateTime CreatedAt { get; set; }
    }
  }
}
