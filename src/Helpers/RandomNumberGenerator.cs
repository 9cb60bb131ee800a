using System.Linq;

namespace GarroVia.Core.Helpers
{
    public static class RandomNumberGenerator
    {
        private const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";

        /// <summary>
        /// Random text of the given length from the 64 URL-safe characters PKCE allows.
        /// </summary>
        public static string CreateUniqueId(int length)
        {
            var bytes = new byte[length];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return new string(bytes.Select(b => Chars[b % Chars.Length]).ToArray());
        }
    }
}
