/*
 * Encrypts and decrypts whole streams with AES by wrapping one stream in a CryptoStream and
 * copying the other through it, so each call handles the whole payload. The CBC pair takes key and
 * IV from the caller and builds the algorithm through CreateAes, while the ECB method takes only a
 * key.
 */
using AldeLin.Utils;
using System.IO;
using System.Security.Cryptography;

namespace AldeLin.Platform.Utils
{
    /// <summary>
    /// AES in CBC mode (256-bit key, 128-bit block) for stored settings and login files, and AES in
    /// ECB mode for the user data sent to the server.
    /// </summary>
    public class EncryptionHelper : IEncryptionHelper
    {
        /// <summary>
        /// No IV is set because ECB does not use one. Assigning the key sets the AES key size from
        /// its length, and the default PKCS7 padding grows the output to the next 16-byte multiple.
        /// </summary>
        public void EncryptAWSWithECB(Stream inputStream, Stream outputStream, byte[] key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Key = key;
                // leaveOpen true keeps outputStream usable afterwards. Disposing the CryptoStream
                // writes the final padded block, so the output is complete only once the using
                // block ends.
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                using (var cryptoStream = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write, true))
                {
                    inputStream.CopyTo(cryptoStream);
                }
            }
        }

        public void EncryptAES(Stream inputStream, Stream outputStream, byte[] iv, byte[] key)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
            using (var cryptoStream = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write, true))
            {
                inputStream.CopyTo(cryptoStream);
            }
        }

        public void DecryptAES(Stream inputStream, Stream outputStream, byte[] iv, byte[] key)
        {
            // Without leaveOpen the CryptoStream disposes inputStream at the end of the block. A
            // wrong key or IV usually surfaces as a padding CryptographicException during CopyTo.
            using (Aes aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            using (var cryptoStream = new CryptoStream(inputStream, decryptor, CryptoStreamMode.Read))
            {
                cryptoStream.CopyTo(outputStream);
                outputStream.Flush();
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.KeySize = 256;
            aes.BlockSize = 128;
            return aes;
        }
    }
}
