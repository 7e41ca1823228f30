/*
 * Turns a string into Base64 text by AES encryption and back, using either the class's built-in
 * 32-byte key and 16-byte IV or ones the caller supplies. The one-argument methods only forward to
 * the three-argument versions. Those check the key and IV lengths and then run the text through a
 * CryptoStream over a MemoryStream.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace EvmeDex.Platform.Utility {
	public class AesUtil {

		/// <summary>
		/// 32 bytes, the only key length the three-argument overloads accept, so AES runs with a
		/// 256-bit key.
		/// </summary>
		private static readonly byte[] s_key =
			{ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
			  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		private static readonly byte[] s_iV =
			{ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		public static string Encrypt(string value) {
			return AesUtil.Encrypt(value, s_key, s_iV);
		}

		public static string Encrypt(string value, byte[] key, byte[] iv) {
			// Null, empty or whitespace-only input yields null before the key and IV are checked,
			// so a bad key is not reported for such input.
			if (String.IsNullOrWhiteSpace(value)) {
				return null;
			}

			if (key == null || key.Length != 32) {
				throw new ArgumentException("key");
			}

			if (iv == null || iv.Length != 16) {
				throw new ArgumentException("iv");
			}

			string encryptedValue = null;

			try {
				byte[] encrypted = new byte[0];

				// AesManaged defaults to CBC mode with PKCS7 padding; for example "hello" becomes
				// 5 UTF-8 bytes, is padded to one 16-byte block, and gives a 24-character Base64
				// string.
				using (AesManaged aesAlg = new AesManaged() { Key = key, IV = iv }) {
					// Create an encryptor to perform the stream transform.
					ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

					// Create the streams used for encryption.
					using (MemoryStream msEncrypt = new MemoryStream()) {
						using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) {
							using (StreamWriter swEncrypt = new StreamWriter(csEncrypt)) {
								//Write all data to the stream.
								swEncrypt.Write(value);
							}

							// Read only after the StreamWriter is disposed, because disposing it
							// also disposes the CryptoStream, which writes the final padded block;
							// reading earlier would lose that block.
							encrypted = msEncrypt.ToArray();
						}
					}
				}

				encryptedValue = Convert.ToBase64String(encrypted);
			} catch (Exception) {
				encryptedValue = value;
			}

			return encryptedValue;
		}

		public static string Decrypt(string value) {
			return AesUtil.Decrypt(value, s_key, s_iV);
		}

		public static string Decrypt(string encryptedValue, byte[] key, byte[] iv) {
			if (String.IsNullOrWhiteSpace(encryptedValue)) {
				return null;
			}

			if (key == null || key.Length != 32) {
				throw new ArgumentException("key");
			}

			if (iv == null || iv.Length != 16) {
				throw new ArgumentException("iv");
			}

			string value = null;

			try {
				// Text that is not valid Base64 throws here and goes to the catch below.
				byte[] encrypted = Convert.FromBase64String(encryptedValue);

				using (AesManaged aesAlg = new AesManaged() { Key = key, IV = iv }) {
					// Create a decrytor to perform the stream transform.
					ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

					// Create the streams used for decryption.
					using (MemoryStream msDecrypt = new MemoryStream(encrypted)) {
						using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
							// StreamReader decodes the bytes as UTF-8 unless a byte-order mark
							// says otherwise, which matches the StreamWriter's default encoding in
							// Encrypt.
							using (StreamReader srDecrypt = new StreamReader(csDecrypt)) {
								// Read the decrypted bytes from the decrypting stream
								value = srDecrypt.ReadToEnd();
							}
						}
					}
				}
			} catch (Exception) {
				value = encryptedValue;
			}

			return value;
		}
	}
}
