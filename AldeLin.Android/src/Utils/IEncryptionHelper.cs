/*
 * Encryption contract working stream to stream with byte-array keys.
 */
using System.Security.Cryptography;
using System.IO;
using AldeLin.Util;
using AldeLin.Utils;

namespace AldeLin.Utils
{
	public interface IEncryptionHelper
	{
		/// <summary>
		/// Takes only a key, with no iv, unlike the two AES methods below.
		/// </summary>
		void EncryptAWSWithECB(Stream inputStream, Stream outputStream, byte[] key);
		void EncryptAES(Stream inputStream, Stream outputStream, byte[] iv, byte[] key);
		/// <summary>
		/// Decrypting needs the same iv and key given to EncryptAES.
		/// </summary>
		void DecryptAES(Stream inputStream, Stream outputStream, byte[] iv, byte[] key);
	}
}
