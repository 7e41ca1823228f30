using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Diagnostics;

namespace EvmeDex.Licensing
{
	/// <summary>
	/// Keeps the trial marker as one encrypted file in the machine-wide common application data
	/// folder, so every user of the machine sees the same marker.
	/// </summary>
	public class TrialLicenseTokenPersistence : ITrialLicenseTokenPersistence
	{
		/// <summary>
		/// Every product uses this same file name, so two products writing into one subfolder
		/// replace each other's marker.
		/// </summary>
		private string _evalFile = "E692.tkn";

		/// <summary>
		/// Never throws; any failure is traced and returns false, even if the file was already
		/// written before the access-rule step failed.
		/// </summary>
		public bool WriteEvalToken(string strProduct, int productId, string subFolderName)
		{
			bool bResult = false;
			try
			{
				string exeDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), subFolderName);
				if (!Directory.Exists(exeDataFolder))
					Directory.CreateDirectory(exeDataFolder);
				// Write our special eval file into the common app data folder 
				string strEvalTokenFile = Path.Combine(exeDataFolder, _evalFile);
				// CreateText truncates an existing file, so writing again replaces the previous
				// marker.
				StreamWriter sw = File.CreateText(strEvalTokenFile);
				// Plain text is path&product&id and AlreadyHasEvalToken reads the id as the third
				// field, so neither the path nor strProduct may contain '&'.
				sw.WriteLine(Crypto.Encrypt(Path.Combine(exeDataFolder, _evalFile) + "&" + strProduct + "&" + productId.ToString()));
				sw.Close();
				// set the access for the file so anyone can clean it up
				FileSecurity fsEval = File.GetAccessControl(strEvalTokenFile);
				// Grants Everyone full control so a process running as another user can later
				// delete or rewrite the file.
				fsEval.SetAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, AccessControlType.Allow));
				File.SetAccessControl(strEvalTokenFile, fsEval);
				// done
				bResult = true;
			}
			catch (Exception e)
			{
				string msg = string.Format("WriteEvalToken: exception occurred: {0}", e.Message);
				Trace.WriteLine(msg);
				bResult = false;
			}
			return bResult;
		}

		/// <summary>
		/// Unlike the other two methods this one does not catch, so a corrupt or undecryptable file
		/// throws to the caller. Only the product id is compared; strProduct is ignored.
		/// </summary>
		public bool AlreadyHasEvalToken(string strProduct, int productId, string subFolderName)
		{
			bool bResult = false;
			string exeDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), subFolderName);
			if (Directory.Exists(exeDataFolder))
			{
				if (File.Exists(Path.Combine(exeDataFolder, _evalFile)))
				{
					string strEncrypted = File.ReadAllText(Path.Combine(exeDataFolder, _evalFile));
					string strDecrypted = Crypto.Decrypt(strEncrypted);
					string[] tokens = strDecrypted.Split('&');
					int id;
					// A decrypted string with fewer than three '&' fields throws
					// IndexOutOfRangeException here.
					bool parseResult = int.TryParse(tokens[2], out id);
					bResult = (parseResult == true) && (id == productId);
				}
			}
			return bResult;
		}

		/// <summary>
		/// Removes eval token from scratch area
		/// </summary>
		/// <param name="strProduct"></param>
		/// <returns></returns>
		public bool RemoveEvalToken(string strProduct, string subFolderName)
		{
			// True only when a file was actually deleted; a missing folder or file also returns
			// false.
			bool bResult = false;
			try
			{
				string exeDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), subFolderName);
				if (Directory.Exists(exeDataFolder))
				{
					if (File.Exists(Path.Combine(exeDataFolder, _evalFile)))
					{
						File.Delete(Path.Combine(exeDataFolder, _evalFile));
						bResult = true;
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("RemoveEvalToken: exception occurred: " + e.Message);
			}
			return bResult;
		}

		/// <summary>
		/// Stored form is base64(IV)|base64(ciphertext); a fresh random 16-byte IV per call makes
		/// the same text encrypt differently each time.
		/// </summary>
		private class Crypto
		{
			private static RandomNumberGenerator _rng = RandomNumberGenerator.Create();
			private static AesCryptoServiceProvider _aes = new AesCryptoServiceProvider();
			private static byte[] _encryptionKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

			/// <summary>
			/// Encrypts a string and returns a base 64 string representation of its bytes
			/// </summary>
			/// <param name="plainText"></param>
			/// <returns></returns>
			public static string Encrypt(string plainText)
			{
				string result = string.Empty;
				byte[] IV = new byte[16];
				byte[] Key = EncryptionKey;
				_rng.GetBytes(IV);
				Trace.WriteLine("Crypto.Encrypt, attempting to encrypt string: " + plainText);
				byte[] encryptedBytes = EncryptStringToBytes(plainText, Key, IV);
				result = String.Format("{0}|{1}", System.Convert.ToBase64String(IV), System.Convert.ToBase64String(encryptedBytes, 0, encryptedBytes.Length));
					Trace.WriteLine("Crypto.Encrypt, resulting string: " + result);
				return result;
			}

			/// <summary>
			/// Decrypts encrypted string
			/// </summary>
			/// <param name="encrypted"></param>
			/// <returns></returns>
			public static string Decrypt(string encrypted)
			{
				string result = string.Empty;
				// Expects exactly Encrypt's IV|cipher shape; a missing '|' throws on the second
				// index and bad base64 throws FormatException.
				string[] rgStrings = encrypted.Split('|');
				byte[] IV = System.Convert.FromBase64String(rgStrings[0]);
				byte[] encryptedBytes = System.Convert.FromBase64String(rgStrings[1]);
				byte[] Key = EncryptionKey;
				Trace.WriteLine("Crypto.Decrypt, attempting to decrypt string, encrypted is: " + encrypted);
				result = DecryptStringFromBytes(encryptedBytes, Key, IV);
				Trace.WriteLine("Crypto.Decrypt, resulting string: " + result);
				return result;
			}

			/// <summary>
			/// Empty plaintext throws, so Encrypt cannot be given an empty string.
			/// </summary>
			static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
			{
				// Check arguments.
				if (plainText == null || plainText.Length <= 0)
					throw new ArgumentNullException("plainText");
				if (Key == null || Key.Length <= 0)
					throw new ArgumentNullException("Key");
				if (IV == null || IV.Length <= 0)
					throw new ArgumentNullException("IV");
				byte[] encrypted;
				// Create an Rijndael object
				// with the specified key and IV.
				using (Rijndael rijAlg = Rijndael.Create())
				{
					try
					{
						rijAlg.Key = Key;
						rijAlg.IV = IV;
					}
					catch (Exception ex)
					{
						Trace.WriteLine("Crypto.EncryptStringToBytes, exception occurred: " + ex);
					}
					// Create an encryptor to perform the stream transform.
					ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);
					// Create the streams used for encryption.
					using (MemoryStream msEncrypt = new MemoryStream())
					{
						using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
						{
							using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
							{
								//Write all data to the stream.
								swEncrypt.Write(plainText);
							}
							// Disposing the writer closes the CryptoStream and flushes the final
							// padded block; reading the bytes any earlier would lose that block.
							encrypted = msEncrypt.ToArray();
						}
					}
				}
				// Return the encrypted bytes from the memory stream.
				return encrypted;
			}

			/// <summary>
			/// A mismatched key or IV normally fails the padding check and throws from ReadToEnd.
			/// </summary>
			static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
			{
				// Check arguments.
				if (cipherText == null || cipherText.Length <= 0)
					throw new ArgumentNullException("cipherText");
				if (Key == null || Key.Length <= 0)
					throw new ArgumentNullException("Key");
				if (IV == null || IV.Length <= 0)
					throw new ArgumentNullException("IV");

				// Declare the string used to hold
				// the decrypted text.
				string plaintext = null;

				// Create an Rijndael object
				// with the specified key and IV.
				using (Rijndael rijAlg = Rijndael.Create())
				{
					rijAlg.Key = Key;
					rijAlg.IV = IV;
					// Create a decrytor to perform the stream transform.
					ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
					// Create the streams used for decryption.
					using (MemoryStream msDecrypt = new MemoryStream(cipherText))
					{
						using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
						{
							using (StreamReader srDecrypt = new StreamReader(csDecrypt))
							{
								// Read the decrypted bytes from the decrypting stream
								// and place them in a string.
								plaintext = srDecrypt.ReadToEnd();
							}
						}
					}
				}

				return plaintext;
			}

			private static byte[] EncryptionKey
			{
				get { return _encryptionKey; }
			}
		}
	}
}
