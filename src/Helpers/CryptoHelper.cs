using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace cyrovo.Helpers
{
    /// <summary>
    /// Hex decoding for signatures, and the password-based encryption of the certificate backup.
    /// </summary>
    internal static class CryptoHelper
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static byte[] FromHexString(string hex)
        {
            if (hex == null) throw new ArgumentNullException(nameof(hex));
            if (hex.Length % 2 != 0) throw new FormatException("Chuỗi hex không hợp lệ.");
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        /// <summary>
        /// AES-256 with a key derived from the password (PBKDF2); the output holds the salt, the
        /// IV, the ciphertext and an HMAC-SHA256 over them, so a wrong password is refused.
        /// </summary>
        public static byte[] Encrypt(byte[] data, string password)
        {
            byte[] salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);

            using (var aes = Aes.Create())
            {
                DeriveKeys(password, salt, out byte[] key, out byte[] macKey);
                aes.Key = key;
                aes.GenerateIV();
                byte[] cipher;
                using (var encryptor = aes.CreateEncryptor())
                    cipher = encryptor.TransformFinalBlock(data, 0, data.Length);

                byte[] body = salt.Concat(aes.IV).Concat(cipher).ToArray();
                using (var hmac = new HMACSHA256(macKey))
                    return body.Concat(hmac.ComputeHash(body)).ToArray();
            }
        }

        public static byte[] Decrypt(byte[] data, string password)
        {
            const int macSize = 32, ivSize = 16;
            if (data == null || data.Length < SaltSize + ivSize + macSize)
                throw new CryptographicException("Dữ liệu mã hóa không hợp lệ.");

            byte[] salt = data.Take(SaltSize).ToArray();
            byte[] body = data.Take(data.Length - macSize).ToArray();
            DeriveKeys(password, salt, out byte[] key, out byte[] macKey);
            using (var hmac = new HMACSHA256(macKey))
            {
                if (!hmac.ComputeHash(body).SequenceEqual(data.Skip(body.Length)))
                    throw new CryptographicException("Sai mật khẩu hoặc dữ liệu đã bị thay đổi.");
            }

            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = body.Skip(SaltSize).Take(ivSize).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(body, SaltSize + ivSize, body.Length - SaltSize - ivSize);
            }
        }

        private static void DeriveKeys(string password, byte[] salt, out byte[] key, out byte[] macKey)
        {
            using (var kdf = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                key = kdf.GetBytes(32);
                macKey = kdf.GetBytes(32);
            }
        }

        /// <summary>
        /// The password of the certificate's PFX and of its backup. No secret is kept in the
        /// code: it is derived at run time from the user's and the machine's names.
        /// </summary>
        public static string GetObfuscatedPassword()
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.UserName + "@" + Environment.MachineName + "|cyrovo"));
                return Convert.ToBase64String(hash);
            }
        }
    }
}
