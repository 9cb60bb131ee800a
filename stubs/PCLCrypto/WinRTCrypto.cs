// Stand-in for PCLCrypto, which no registry here serves: the hashing and buffer members that
// IdentityService calls, handed on to System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum HashAlgorithm
    {
        Sha256
    }

    public interface IHashAlgorithmProvider
    {
        byte[] HashData(byte[] data);
    }

    public interface IHashAlgorithmProviderFactory
    {
        IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm);
    }

    public interface ICryptographicBuffer
    {
        byte[] CreateFromByteArray(byte[] value);
        void CopyToByteArray(byte[] buffer, out byte[] value);
    }

    public static class WinRTCrypto
    {
        private sealed class Provider : IHashAlgorithmProvider
        {
            public byte[] HashData(byte[] data)
            {
                using (var sha256 = SHA256.Create())
                    return sha256.ComputeHash(data);
            }
        }

        private sealed class Factory : IHashAlgorithmProviderFactory
        {
            /// <summary>
            /// The algorithm argument is ignored and every provider hashes with SHA-256, whereas
            /// PCLCrypto opens the algorithm it is given.
            /// </summary>
            public IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm) => new Provider();
        }

        private sealed class Buffer : ICryptographicBuffer
        {
            public byte[] CreateFromByteArray(byte[] value) => (byte[])value.Clone();

            public void CopyToByteArray(byte[] buffer, out byte[] value) => value = (byte[])buffer.Clone();
        }

        public static IHashAlgorithmProviderFactory HashAlgorithmProvider { get; } = new Factory();

        public static ICryptographicBuffer CryptographicBuffer { get; } = new Buffer();
    }
}
