using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace EvmeDex.Licensing.Auth
{
	/// <summary>
	/// 117 bits: a 3-bit version, 57 random padding bits and a 57-bit HMAC of the padding, written
	/// as 25 digits in 29 characters.
	/// </summary>
	public sealed class LicenseKey : Key
	{
		public BitVector LicenseKeyVersion { get; set; }
		public BitVector Padding { get; set; }
		public BitVector Hash { get; set; }

		// A free trial license is a user with no license key
		// default license key
		public static readonly LicenseKey FreeTrialLicenseKey = new LicenseKey((String)null);

		public LicenseKey()
			: base(3 + 57 + 57)
		{
		}

		/// <summary>
		/// Creates a basic key based upon the specified key string.
		/// </summary>
		/// <param name="str">a key string</param>
		public LicenseKey(String str)
			: this()
		{
			// Null, empty or whitespace becomes a free trial with _size 0, which IsFreeTrial
			// tests. Its properties stay default with Size 0, so ToBitVector yields no bits.
			if (str != null)
				str = str.Trim();
			// if the string is empty or null, this is a free trial
			if (String.IsNullOrEmpty(str))
			{
				// this is a free trial
				_size = 0;
			}
			else
			{
				//regular key; parse it
				if (str.Length != 29)
					throw new MalformedKeyException("The license key you entered is not valid.");

				// The form check runs before FromString so that bad characters raise
				// MalformedKeyException instead of an index error.
				try
				{
					Key.ValidateForm(str);
				}
				catch (MalformedKeyException)
				{
					throw new MalformedKeyException("The license key you entered is not valid.");
				}

				this.FromString(str);
			}
		}

		/// <summary>
		/// _size stays 117 here, so a key built from bits is never a free trial, whatever its bits.
		/// </summary>
		public LicenseKey(BitVector bitVector)
			: this()
		{
			this.FromBitVector(bitVector);
		}

		public bool IsFreeTrial
		{
			get
			{
				return _size == 0;
			}
		}


		/// <summary>
		/// Concatenates the bit chunks together into a bit vector.
		/// </summary>
		/// <returns>a bit vector consisting of the bit chunks concatenated together</returns>
		public override BitVector ToBitVector()
		{
			return new BitVector(this.LicenseKeyVersion,
								 this.Padding,
								 this.Hash);
		}

		/// <summary>
		/// Populates the bit chunks with those from the specified bit vector
		/// </summary>
		/// <param name="bitVector">a bit vector to use when populating the fields.</param>
		public override void FromBitVector(BitVector bitVector)
		{
			BitVector[] vectors;

			// Version from the low 3 bits, then padding, then hash, matching ToBitVector.
			vectors = bitVector.Divide(3, 57, 57);

			this.LicenseKeyVersion = vectors[0];
			this.Padding = vectors[1];
			this.Hash = vectors[2];
		}

		/// <summary>
		/// Calculates what the hash of this key should be, we we can determine
		/// whether or not it is authentic.
		/// </summary>
		/// <returns>the hash of this key</returns>
		public BitVector CalcHash()
		{
			BitVector dataBitVector;
			BitVector hmac;
			Byte[] key = new Byte[8] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

			// Only Padding is hashed; the HMAC is cut to 57 bits to fill the Hash field.
			dataBitVector = Padding;
			hmac = dataBitVector.GetHash(57, key);
			return (hmac);
		}


		/// <summary>
		/// Calculates a new random license key.
		/// </summary>
		/// <returns>a random license key</returns>
		public static LicenseKey Generate()
		{
			LicenseKey key;
			RandomNumberGenerator rand;
			Byte[] paddingBytes;

			key = new LicenseKey();

			// 64 random bits, cut to the 57-bit Padding field by the BitVector constructor.
			paddingBytes = new Byte[8];

			using (rand = RandomNumberGenerator.Create())
			{
				rand.GetBytes(paddingBytes);
			}

			key.LicenseKeyVersion = new BitVector(3, 0);

			key.Padding = new BitVector(57, paddingBytes);

			key.Hash = key.CalcHash();

			return key;
		}

		/// <summary>
		/// Calculates what the hash of this key should be, and then compares 
		/// that with the actual hash in the key to determine if it is valid.
		/// </summary>
		/// <returns>a description of what is wrong with the key</returns>
		public String Validate()
		{
			BitVector hash;

			// A free trial always validates.
			if (!this.IsFreeTrial)
			{
				hash = this.CalcHash();
				if (this.Hash.Bits != hash.Bits)
					return "The license key you entered is not valid.";
			}

			return null;
		}

		/// <summary>
		/// Sees if a string is a valid license key (29 characters)
		/// </summary>
		/// <param name="licenseKeyStr">a license key string to validate</param>
		/// <param name="errorMessage">an error message validation fails</param>
		/// <returns>a boolean indicating whether or not this key is valid</returns>
		public static Boolean StaticValidate(String licenseKeyStr, out String errorMessage)
		{
			bool isValid = true;

			errorMessage = String.Empty;

			try
			{
				LicenseKey licenseKeyObj = new LicenseKey(licenseKeyStr);
				errorMessage = licenseKeyObj.Validate();
			}
			catch(Exception exc)
			{
				errorMessage = exc.Message;
			}

			// A null or blank string is a free trial and so counts as valid.
			isValid = String.IsNullOrEmpty(errorMessage);

			return isValid;
		}

	}

	[Serializable]
	public class MalformedKeyException : Exception
	{
		public MalformedKeyException(string msg)
			: base(msg)
		{
		}
	}

}
