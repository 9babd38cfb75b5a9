/*
 * Encrypts and decrypts byte blocks with Windows DPAPI in the current-user scope and no extra
 * entropy, returning each result as a single-value observable.
 */
using Akavache;
using System;
using System.Reactive.Linq;
using System.Security.Cryptography;

namespace Prirarel.RalriVex.Core.Services
{
    public class EncryptionProvider : IEncryptionProvider
    {
        public IObservable<byte[]> EncryptBlock(byte[] block)
        {
            return Observable.Return(ProtectedData.Protect(block, null, DataProtectionScope.CurrentUser));
        }

        public IObservable<byte[]> DecryptBlock(byte[] block)
        {
            return Observable.Return(ProtectedData.Unprotect(block, null, DataProtectionScope.CurrentUser));
        }
    }
}
