/*
 * Turns the stored password into Base64 text and back with AES. Both directions use the same Key
 * and IV fields, so DecryptString reverses EncryptToString. A null or empty stored value reads
 * back as an empty string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace mmCrypt
{
    /// <summary>
    /// Encrypts the stored password with AES; the text is kept as Base64.
    /// </summary>
    public class AesCrypt
    {
        static readonly byte[] Key =
        {
            0x38, 0x83, 0x61, 0x24, 0xfa, 0x78, 0x00, 0x83, 0x42, 0x90, 0x26, 0x99, 0xb9, 0x4E, 0xe9, 0x05,
            0x1D, 0x70, 0xb0, 0x46, 0xc7, 0x01, 0x76, 0xa5, 0x10, 0xf9, 0x91, 0x05, 0xFA, 0x3A, 0x74, 0xd4
        };

        static readonly byte[] IV =
        {
            0x5f, 0x12, 0xa7, 0x3c, 0x88, 0xd1, 0x04, 0x6e, 0xb9, 0x27, 0xf3, 0x4a, 0x90, 0x1d, 0xc5, 0x62
        };

        public string EncryptToString(string text)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Key, IV))
            {
                // A null text is encrypted as if it were empty, so it decrypts to an empty string
                // rather than null.
                var data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// An empty value (the setting's default) gives an empty string.
        /// </summary>
        public string DecryptString(string encrypted)
        {
            if (string.IsNullOrEmpty(encrypted))
                return string.Empty;
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(Key, IV))
            {
                // Convert.FromBase64String throws FormatException on text that is not Base64, so
                // such a stored value surfaces as an exception, not as empty text.
                var data = Convert.FromBase64String(encrypted);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
