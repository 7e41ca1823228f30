namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// The RC4 stream cipher used for the encoded data section of component files. Encrypting and decrypting are the same operation.
	/// </summary>
	public static class RC4
	{
		public static byte[] Encrypt(byte[] key, byte[] data)
		{
			byte[] s = new byte[256];
			for (int i = 0; i < 256; i++)
				s[i] = (byte)i;
			for (int i = 0, j = 0; i < 256; i++) {
				j = (j + s[i] + key[i % key.Length]) & 0xFF;
				byte t = s[i]; s[i] = s[j]; s[j] = t;
			}
			byte[] result = new byte[data.Length];
			for (int n = 0, i = 0, j = 0; n < data.Length; n++) {
				i = (i + 1) & 0xFF;
				j = (j + s[i]) & 0xFF;
				byte t = s[i]; s[i] = s[j]; s[j] = t;
				result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 0xFF]);
			}
			return result;
		}

		public static byte[] Decrypt(byte[] key, byte[] data)
		{
			return Encrypt(key, data);
		}
	}
}
