/*
 * Encrypts and decrypts streams with Rijndael, copying data through a 128-byte buffer.
 * EncryptAWSWithECB uses ECB mode with the caller's key. EncryptAES and DecryptAES get their
 * transform from GetTransformer, which sets a 256-bit key size and a 128-bit block and uses the
 * caller's key and IV with the default mode and padding.
 */
using System.IO;
using System.Security.Cryptography;

namespace AldeLin.Utils
{
    public class EncryptionHelper : IEncryptionHelper
    {
        #region IEncryptionHelper Members

        public void EncryptAWSWithECB(Stream inputStream, Stream outputStream, byte[] key)
        {
            // ECB mode does not use an IV, so the IV that RijndaelManaged generates and passes to
            // CreateEncryptor has no effect on the output.
            var rijndael = new RijndaelManaged();
            rijndael.Mode = CipherMode.ECB;
            rijndael.Key = key;
            ICryptoTransform sseEncryptor = rijndael.CreateEncryptor(rijndael.Key, rijndael.IV);

            // Disposing the CryptoStream writes the padded final block and also closes
            // outputStream, so the caller's stream is closed when this method returns.
            using (var cryptSource = new CryptoStream(outputStream, sseEncryptor, CryptoStreamMode.Write))
            {
                var buffer = new byte[128];
                int read;
                while ((read = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    cryptSource.Write(buffer, 0, read);
                    cryptSource.Flush();
                }
            }
        }

        public void EncryptAES(Stream inputStream, Stream outputStream, byte[] iv, byte[] key)
        {
            ICryptoTransform cryptoTransform = GetTransformer(iv, key, true);
            // Encrypting into a MemoryStream first means that closing the CryptoStream closes only
            // the buffer. outputStream stays open for the caller.
            using (var msEncrypt = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(msEncrypt, cryptoTransform, CryptoStreamMode.Write))
                {
                    var buffer = new byte[128];
                    int read;
                    while ((read = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        cryptoStream.Write(buffer, 0, read);
                        cryptoStream.Flush();
                    }
                    // Pads the data and writes the last block before the buffer is read. With the
                    // default PKCS7 padding, 20 bytes of input become 32 bytes of ciphertext.
                    cryptoStream.FlushFinalBlock();
                }

                byte[] encrypted = msEncrypt.ToArray();
                outputStream.Write(encrypted, 0, encrypted.Length);
            }
        }

        public void DecryptAES(Stream inputStream, Stream outputStream, byte[] iv, byte[] key)
        {
            ICryptoTransform cryptoTransform = GetTransformer(iv, key, false);

            // Each read through the CryptoStream decrypts the data, and the padding is removed at
            // the end. Disposing the CryptoStream also closes inputStream.
            using (var cryptoStream = new CryptoStream(inputStream, cryptoTransform, CryptoStreamMode.Read))
            {
                var buffer = new byte[128];
                int read;
                while ((read = cryptoStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    outputStream.Write(buffer, 0, read);
                    outputStream.Flush();
                }
            }
        }

        private static ICryptoTransform GetTransformer(byte[] iv, byte[] key, bool encryptor)
        {
#pragma warning disable 612,618
            var rijndaelManaged = new RijndaelManaged();
#pragma warning restore 612,618

            rijndaelManaged.KeySize = 256;
            // A 128-bit block is the AES block size, so the iv must be 16 bytes.
            rijndaelManaged.BlockSize = 128;

            if (encryptor)
                return rijndaelManaged.CreateEncryptor(key, iv);

            return rijndaelManaged.CreateDecryptor(key, iv);
        }

        #endregion
    }
}
