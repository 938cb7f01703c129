// Stand-in for the maker's CALLAREL.Cryptography library, which is not available here: salted
// PBKDF2 hashes in the form "iterations:salt:hash" (Base64).
using System;
using System.Security.Cryptography;

namespace CALLAREL.Cryptography
{
    public static class PasswordHash
    {
        const int SaltBytes = 24, HashBytes = 24, Iterations = 1000;

        public static string CreateHash(string password)
        {
            var salt = new byte[SaltBytes];
            using (var rng = new RNGCryptoServiceProvider())
                rng.GetBytes(salt);
            return Iterations + ":" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Derive(password, salt, Iterations));
        }

        public static bool ValidatePassword(string password, string correctHash)
        {
            var parts = (correctHash ?? "").Split(':');
            int iterations;
            if (password == null || parts.Length != 3 || !int.TryParse(parts[0], out iterations))
                return false;
            byte[] salt, hash;
            try
            {
                salt = Convert.FromBase64String(parts[1]);
                hash = Convert.FromBase64String(parts[2]);
            }
            catch (FormatException)
            {
                return false;
            }
            var test = Derive(password, salt, iterations, hash.Length);
            // Compared in constant time, so the time taken does not tell how many bytes matched.
            int diff = hash.Length ^ test.Length;
            for (int i = 0; i < hash.Length && i < test.Length; i++)
                diff |= hash[i] ^ test[i];
            return diff == 0;
        }

        static byte[] Derive(string password, byte[] salt, int iterations, int length = HashBytes)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
                return pbkdf2.GetBytes(length);
        }
    }
}
