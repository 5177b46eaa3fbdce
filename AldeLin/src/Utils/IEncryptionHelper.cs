/*
 * Encrypts or decrypts between streams with caller-supplied keys; the AES pair also takes an
 * initialization vector, while the ECB method takes none.
 */
using System.IO;

namespace AldeLin.Utils
{
    public interface IEncryptionHelper
    {
        void EncryptAWSWithECB(Stream inputStream, Stream outputStream, byte[] key);
        void EncryptAES(Stream inputStream, Stream outputStream, byte[] iv, byte[] key);
        void DecryptAES(Stream inputStream, Stream outputStream, byte[] iv, byte[] key);
    }
}
