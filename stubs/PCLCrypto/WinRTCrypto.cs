// Stand-in for PCLCrypto, which no registry here serves: the hashing and buffer members that
// IdentityService calls, handed on to System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum HashAlgorithm
    {
        Sha1,
        Sha256,
        Sha384,
        Sha512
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
            private readonly HashAlgorithm _algorithm;

            public Provider(HashAlgorithm algorithm) => _algorithm = algorithm;

            public byte[] HashData(byte[] data)
            {
                switch (_algorithm)
                {
                    case HashAlgorithm.Sha1: using (var h = SHA1.Create()) return h.ComputeHash(data);
                    case HashAlgorithm.Sha384: using (var h = SHA384.Create()) return h.ComputeHash(data);
                    case HashAlgorithm.Sha512: using (var h = SHA512.Create()) return h.ComputeHash(data);
                    default: using (var h = SHA256.Create()) return h.ComputeHash(data);
                }
            }
        }

        private sealed class Factory : IHashAlgorithmProviderFactory
        {
            public IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm) => new Provider(algorithm);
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
