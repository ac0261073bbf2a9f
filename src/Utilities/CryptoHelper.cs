using System.Security.Cryptography;

namespace Utilities
{
    /// <summary>
    /// Random challenges and AES-128 encryption for the reader authentication.
    /// </summary>
    internal static class CryptoHelper
    {
        /// <summary>
        /// Returns the number of bytes asked for from a cryptographic random number generator.
        /// </summary>
        public static byte[] GetRandomBytes(int numberOfBytes)
        {
            byte[] randomBytes = new byte[numberOfBytes];

            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(randomBytes);
            }

            return randomBytes;
        }

        /// <summary>
        /// Encrypts whole 16-byte blocks with AES-128 in ECB mode without padding.
        /// </summary>
        public static byte[] AESEncrypt(byte[] data, byte[] key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = key;

                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    return encryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
