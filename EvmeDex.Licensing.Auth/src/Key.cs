using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace EvmeDex.Licensing.Auth
{
	/// <summary>
	/// Base for keys written as base-26 digits in groups of five separated by dashes.
	/// </summary>
	public abstract class Key
	{
		/// <summary>
		/// Bit width used only when parsing a string; ToString uses the Size of the vector that
		/// ToBitVector returns.
		/// </summary>
		protected int _size;
		public abstract void FromBitVector(BitVector bitVector);
		public abstract BitVector ToBitVector();
		public Key(int size)
		{
			_size = size;
		}

		/// <summary>
		/// Populate the key object using the specified key string.
		/// </summary>
		/// <param name="str">A key string</param>
		public virtual void FromString(String str)
		{
			BitVector bv;

			bv = this.KeyStringToBitVector(str);

			this.FromBitVector(bv);
		}

		/// <summary>
		/// Returns a string representation of this key
		/// </summary>
		/// <returns>A key string</returns>
		public override String ToString()
		{
			BitVector bv;
			String str;

			bv = this.ToBitVector();
			str = this.BitVectorToKeyString(bv);

			return str;
		}

		// Converts each ASCII character in the Key's
		// string representation to its integer equivalent (0 to 25).
		// Valid characters include 2, 3, 4, 6, 7, 8, 9, B, C, D, F, G, H, J, K, L,
		// M, N, P, Q, R, T, V, W, X, Y.
		private static readonly Byte[] _charToByte = {
			255,255,  0,  1,  2,255,  3,  4,  5,  6,255,255,255,255,255,255,
			255,255,  7,  8,  9,255, 10, 11, 12,255, 13, 14, 15, 16, 17,255,
			 18, 19, 20,255, 21,255, 22, 23, 24, 25,255
		};
		/// <summary>
		/// The index is the digit value 0 to 25. '2' is digit 0, which makes the padding in
		/// BitVectorToKeyString harmless.
		/// </summary>
		private static readonly Char[] _byteToChar = { 
							'2','3','4','6','7','8','9','B','C','D',
							'F','G','H','J','K','L','M','N','P','Q',
							'R','T','V','W','X','Y'
						 };

		protected static bool ValidChar(Char c)
		{
			return (c == '-' || _byteToChar.Contains(c));
		}

		// Convert our string representation of the key to a BitVector
		protected BitVector KeyStringToBitVector(String str)
		{
			Byte[] array;
			BitVector bv;

			// c - 48 makes '0' index 0. Characters below '0' or past the end of the table throw
			// IndexOutOfRangeException.
			array = (from c in str
					 where c != '-'
					 select _charToByte[((int)c - 48)]).ToArray();

			// Digits are least significant first, the order in which BitVectorToKeyString writes
			// them.
			bv = new BitVector(_size, array, 26);

			return bv;
		}

		/// <summary>
		/// Converts a bit vector of this key type to a string
		/// </summary>
		/// <param name="bitVector">the bit vector of this key type</param>
		/// <returns>key string representation of the key</returns>
		protected String BitVectorToKeyString(BitVector bitVector)
		{
			Byte[] array;
			StringBuilder key;
			int keyLength;

			array = bitVector.ToArray(26);
			key = new StringBuilder();

			// build a string representation of the key using convertion array above
			for (int i = 0; i < array.Length; ++i)
			{
				// A dash follows every fifth digit except the last, so 25 digits make 29
				// characters.
				key.Append(_byteToChar[array[i]]);
				// Every 5th character (except the last character) inserts a dash
				if ((i % 5) == (5 - 1) && i < (array.Length - 1))
					key.Append('-');
			}

			// pad the key to contain a complete group of 5
			if ((keyLength = key.Length) > 0)
			{
				// Pads with '2' until the length is 5 mod 6. Digits run least significant first,
				// so this only adds high zero digits. A 42-bit key's 9 digits, "XXXXX-XXXX",
				// become 11 characters. An empty key stays empty.
				while ((keyLength++ % 6) != 5)
					key.Append('2');
			}

			return key.ToString();
		}

		/// <summary>
		/// Ensures that a string is correctly formatted (i.e. a key string) and that the character are valid.
		/// Throws a MalformedKeyException if it is not.
		/// </summary>
		/// <param name="str">the key string which should be validated</param>
		public static void ValidateForm(String str)
		{

			// Check that the string is well formed
			if ((str.Length % 6) != 5)
				throw new MalformedKeyException("Keys must consist of groups of five characters, separated by hyphens.");

			// Check that each character is Valid
			for (int i = 0; i < str.Length; ++i)
			{
				Char c;
				int ii;

				c = str[i];
				// Accepts lengths 5, 11, 17, 23, 29, 35 and so on, with a dash at every sixth
				// position.
				if ((i % 6) == (6 - 1))
				{
					if (c != '-')
						throw new MalformedKeyException("Keys must consist of groups of five characters, separated by hyphens.");
				}
				else
				{
					ii = c - 48;

					if (ii < 0 || 
						ii >= _charToByte.Length ||
						_charToByte[ii] == 255)
						throw new MalformedKeyException("'" + c + "' is not a valid key character.");
				}
			}
		}
	}
}
