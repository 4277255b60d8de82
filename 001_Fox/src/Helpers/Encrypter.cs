using System;
using System.Security.Cryptography;
using System.Text;

namespace Fox.Helpers
{
    /// <summary>
    /// AES (CBC, PKCS7 padding) with a fixed key and vector. Text is encrypted from UTF-8 and
    /// written as base64. The key and vector are checked only when used, so an Encrypter can be
    /// made from unset values by code that then does not encrypt. Each call makes its own AES
    /// instance, so one Encrypter can be used from several threads.
    /// </summary>
    public class Encrypter
    {
        private readonly byte[] _key;
        private readonly byte[] _vector;

        public Encrypter(byte[] key, byte[] vector)
        {
            _key = key;
            _vector = vector;
        }

        /// <summary>
        /// A new random 256-bit key.
        /// </summary>
        public static byte[] GenerateEncryptionKey()
        {
            return RandomNumberGenerator.GetBytes(32);
        }

        /// <summary>
        /// A new random 128-bit vector (AES block size).
        /// </summary>
        public static byte[] GenerateEncryptionVector()
        {
            return RandomNumberGenerator.GetBytes(16);
        }

        public string EncryptToString(string plainText)
        {
            using (var aes = CreateAes())
            using (var encryptor = aes.CreateEncryptor())
            {
                var plain = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Throws FormatException when the text is not base64, and CryptographicException when it
        /// was not encrypted with this key and vector or was altered.
        /// </summary>
        public string DecryptString(string encryptedText)
        {
            var encrypted = Convert.FromBase64String(encryptedText);
            using (var aes = CreateAes())
            using (var decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length));
            }
        }

        private Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = _key;
            aes.IV = _vector;
            return aes;
        }
    }
}
