/*
 * Wraps Rijndael encryption in CBC mode with PKCS7 padding, turning UTF-8 text into Base64
 * ciphertext and back. Keys are derived from a password and salt through Rfc2898DeriveBytes, and
 * the IV is taken directly from a string's ASCII bytes. The parameterless overloads use a key and
 * IV built once from Cryptography_Credentials.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SYDENOR
{
    /// <summary>
    /// Helper methods for symetric encryption/decryption.
    /// Credentials are stored in a "Cryptography_Credentials" asset
    /// </summary>
    public class Cryptography
    {
        /// <summary>
        /// Computed once when the type initializes, which reads the Cryptography_Credentials
        /// instance; later changes to those credentials do not reach the default Encrypt and
        /// Decrypt.
        /// </summary>
        private static byte[] _keyBytes = CreateKeyBytes(Cryptography_Credentials.Password, Cryptography_Credentials.Salt);
        private static byte[] _ivBytes = CreateIvBytes(Cryptography_Credentials.IV);

        /// <summary>
        /// Encrypt with default settings
        /// </summary>
        public static string Encrypt(string plainText)
        {
            return Encrypt(plainText, _keyBytes, _ivBytes);
        }

        /// <summary>
        /// Encrypts provided plain text using the Rijndael encryption algorithm with the provided values.
        /// </summary>
        public static string Encrypt(string plainText, string password, string salt, string iv)
        {
            byte[] keyBytes = CreateKeyBytes(password, salt);

            //Required to ensure value conforms to block size
            byte[] ivBytes = CreateIvBytes(iv);

            return Encrypt(plainText, keyBytes, ivBytes);
        }

        /// <summary>
        /// Output is Base64 text; Decrypt expects exactly this form together with the same key and
        /// IV bytes.
        /// </summary>
        public static string Encrypt(string plainText, byte[] keyBytes, byte[] ivBytes)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            RijndaelManaged rijndaelManaged = new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform transform = rijndaelManaged.CreateEncryptor(keyBytes, ivBytes);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    // FlushFinalBlock writes the padded last block, so the buffer must be read
                    // only after it or the final block would be missing.
                    cryptoStream.FlushFinalBlock();
                    return Convert.ToBase64String(memoryStream.ToArray());
                }
            }
        }

        /// <summary>
        /// Decrypt with default settings
        /// </summary>
        public static string Decrypt(string encryptedText)
        {
            return Decrypt(encryptedText, _keyBytes, _ivBytes);
        }

        /// <summary>
        /// Decrypts provided ciphertext using the Rijndael encryption algorithm with the provided values.
        /// </summary>
        public static string Decrypt(string encryptedText, string password, string salt, string iv)
        {
            byte[] keyBytes = CreateKeyBytes(password, salt);
            byte[] ivBytes = CreateIvBytes(iv);

            return Decrypt(encryptedText, keyBytes, ivBytes);
        }

        public static string Decrypt(string encryptedText, byte[] keyBytes, byte[] ivBytes)
        {
            byte[] encryptedBytes = Convert.FromBase64String(encryptedText);

            RijndaelManaged rijndaelManaged = new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform transform = rijndaelManaged.CreateDecryptor(keyBytes, ivBytes);

            using (MemoryStream memoryStream = new MemoryStream(encryptedBytes))
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
                {
                    // With PKCS7 the plaintext is never longer than the ciphertext, so a buffer of
                    // the ciphertext length is enough; ReadAtLeast with throwOnEndOfStream false
                    // returns how many bytes were actually decrypted.
                    byte[] plainTextBytes = new byte[encryptedBytes.Length];
                    int decryptedByteCount = cryptoStream.ReadAtLeast(plainTextBytes, plainTextBytes.Length, false);
                    // Trailing NUL characters are removed from the decoded text.
                    return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
                }
            }
        }

        public static string EncryptBase64Encode(string plainText)
        {
            // Applies the ToBase64 extension to ciphertext that is already Base64;
            // EncryptBase64Decode undoes the same two layers in reverse.
            return Encrypt(plainText).ToBase64();
        }

        public static string EncryptBase64Decode(string plainText)
        {
            return Decrypt(plainText.FromBase64());
        }



        private static byte[] CreateKeyBytes(string password, string salt)
        {
            // Uses the constructor's default iteration count, and 32 bytes gives a 256-bit key.
            // The salt goes through ASCII, so non-ASCII characters are replaced.
            Rfc2898DeriveBytes keyGenerator = new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes(salt));
            return keyGenerator.GetBytes(32);
        }

        private static byte[] CreateIvBytes(string iv)
        {
            // The IV is used as raw ASCII bytes, so the string must be 16 characters long to match
            // Rijndael's default 128-bit block.
            return Encoding.ASCII.GetBytes(iv);
        }
    }
}
