using System;
using System.Linq;
using System.Security.Cryptography;

namespace EvmeDex.Licensing.Auth
{
	/// <summary>
	/// Packs request, machine, product, license type and expiry data plus a truncated HMAC-SHA1
	/// into a 35-character key string. When the license key is not a free trial, a dash and its
	/// 29-character string follow.
	/// </summary>
	public sealed class AuthToken : Key
	{
		
		// !!! NOTE !!! - any changes to the constant base and data values will CHANGE *ALL* the user's authentication tokens as
		// the entire string will CHANGE.
		private static readonly DateTime _baseDate = new DateTime(2013, 11, 1);


		// authTokenVersion values:
		//  0 - Original version - support number of clients
		//  1 - Added support for network servers using AllowServer boolean flag

		// [CoupledHeuristic]
		public int AuthTokenVersion { get; set; }
		// [CoupledHeuristic]
		public int RequestId { get; set; }
		// [CoupledHeuristic]
		public LicenseKey LicenseKey { get; set; }
		// [CoupledHeuristic]
		public MachineKey MachineKey { get; set; }
		// [CoupledHeuristic]
		public int ProductId { get; set; }
		// [CoupledHeuristic]
		public LicenseTypeEnum LicenseType { get; set; }
		// [CoupledHeuristic]
		public DateTime ExpirationDate { get; set; }
		// [CoupledHeuristic]
		public bool IsServerAllowed { get; set; }
		/// <summary>
		/// The HMAC-SHA1 hash of the other fields.
		/// </summary>
		public BitVector Hash { get; set; }

		/// <summary>
		/// 163 is only the bit width used when parsing a string. Output width comes from the chunk
		/// sizes in ToBitVector, which total 140 bits for both versions.
		/// </summary>
		public AuthToken()
			: base(163)
		{
		}

		/// <summary>
		/// Creates a basic auth_token based upon the specified key string.
		/// </summary>
		/// <param name="str">a auth_token string</param>
		public AuthToken(String str)
			: this()
		{
			this.FromString(str);
		}

		public AuthToken(BitVector bitVector)
			: this()
		{
			this.FromBitVector(bitVector);
		}

		/// <summary>
		/// Creates a bit vector representing this auth_token.
		/// </summary>
		/// <returns>a bit vector representing this auth token</returns>
		public override BitVector ToBitVector()
		{
			// Any nonzero version uses the layout with the server flag; the 3-bit field holds 0 to
			// 7. The flag bit is taken from the hash (31 instead of 32 bits), so both layouts stay
			// 140 bits, or 30 base-26 digits.
			if (0 != this.AuthTokenVersion)
			{
				return new BitVector(new BitVector(3, this.AuthTokenVersion),
									 new BitVector(30, this.RequestId),
									 this.MachineKey.ToBitVector(),
									 new BitVector(14, this.ProductId),
									 new BitVector(3, (int)this.LicenseType),
									 new BitVector(16, (this.ExpirationDate - _baseDate).Days),
									 new BitVector(1, this.IsServerAllowed ? 1 : 0),
									 this.Hash);
			}

			// Expiry is whole days since _baseDate. The time of day is dropped, and counts outside
			// 16 bits (0 to 65535) are masked off.
			return new BitVector(new BitVector(3, this.AuthTokenVersion),
								 new BitVector(30, this.RequestId),
								 this.MachineKey.ToBitVector(),
								 new BitVector(14, this.ProductId),
								 new BitVector(3, (int)this.LicenseType),
								 new BitVector(16, (this.ExpirationDate - _baseDate).Days),
								 this.Hash);
		}


		/// <summary>
		/// Populates the bit chunks with those from the specified bit vector
		/// </summary>
		/// <param name="bitVector">a bit vector to use when populating the fields.</param>
		public override void FromBitVector(BitVector bitVector)
		{
			BitVector[] vectors;

			int version;

			// The first chunk given to the BitVector constructor lands in the lowest bits, so the
			// version is read from the low 3 bits before choosing a layout.
			version = (int)bitVector.GetChunk(3).Bits;

			if (0 == version)
			{
				// Divide consumes low bits first in the order given, so these sizes must mirror
				// ToBitVector exactly.
				vectors = bitVector.Divide(3/*version*/, 30/*requestId*/, 42/*machineKey*/,  14/*productId*/, 3/*licenseType*/, 16/*expirationDate*/, 32/*hash*/);
				this.AuthTokenVersion = version;
				this.RequestId = (int)vectors[1].Bits;
				this.MachineKey = new MachineKey(vectors[2]);
				this.ProductId = (int)vectors[3].Bits;
				this.LicenseType = (LicenseTypeEnum)((int)vectors[4].Bits);
				this.ExpirationDate = _baseDate + TimeSpan.FromDays((int)vectors[5].Bits);
				this.Hash = vectors[6];
			}
			else
			{
				// now includes (for TQ39990):
				//    1 bit - IsServerAllowed boolean
				//   down from 32 bits to 31 bits in Hash

				vectors = bitVector.Divide(3/*version*/, 30/*requestId*/, 42/*machineKey*/, 14/*productId*/, 3/*licenseType*/, 16/*expirationDate*/, 1/*IsServerAllowed*/, 31/*hash*/);
				this.AuthTokenVersion = version;
				this.RequestId = (int)vectors[1].Bits;
				this.MachineKey = new MachineKey(vectors[2]);
				this.ProductId = (int)vectors[3].Bits;
				this.LicenseType = (LicenseTypeEnum)((int)vectors[4].Bits);
				this.ExpirationDate = _baseDate + TimeSpan.FromDays((int)vectors[5].Bits);
				this.IsServerAllowed = (((int)vectors[6].Bits) == 1);
				this.Hash = vectors[7];
			}
		}

		public override String ToString()
		{
			// auth tokens may end with a license_key
			String str = base.ToString();
			if (!this.LicenseKey.IsFreeTrial)
				str += "-" + this.LicenseKey.ToString();
			return str;
		}

		/// <summary>
		/// Populate the auth_token using the specified auth_token string.
		/// </summary>
		/// <param name="str">An auth_token string</param>
		public override void FromString(String str)
		{
			String tokenAuthStr;
			String licenseKeyStr;

			// Characters 0-34 are the token (30 digits and 5 dashes), character 35 is the
			// separating dash and 36-64 the license key. Input shorter than 35 throws, and lengths
			// 37 to 64 throw in the second Substring.
			tokenAuthStr = str.Substring(0, 35);
			base.FromString(tokenAuthStr);

			// A 35- or 36-character string leaves this null, which LicenseKey treats as a free
			// trial.
			licenseKeyStr = null;
			if (str.Length > 36)
				licenseKeyStr = str.Substring(36, 29);

			this.LicenseKey = new LicenseKey(licenseKeyStr);
		}

		/// <summary>
		/// Calculates what the hash of this token should be.
		/// </summary>
		/// <returns>the hash of this token</returns>
		public BitVector CalcHash()
		{
				BitVector dataBitVector;
				BitVector hmac;
				Byte[] key = new Byte[4] { 0x00, 0x00, 0x00, 0x00 };

				// Same fields as ToBitVector up to the expiry, followed by the license key bits; a
				// free-trial key contributes no bits.
				dataBitVector = new BitVector(new BitVector(3, this.AuthTokenVersion),
											  new BitVector(30, this.RequestId),
											  this.MachineKey.ToBitVector(),
											  new BitVector(14, this.ProductId),
											  new BitVector(3, (int)this.LicenseType),
											  new BitVector(16, (this.ExpirationDate - _baseDate).Days),
											  this.LicenseKey.ToBitVector());
				// Cut to the Hash width of this version so the comparison in Validate lines up.
				hmac = dataBitVector.GetHash((0 == this.AuthTokenVersion) ? 32 : 31, key);
				return(hmac);
		}

		/// <summary>
		/// Calculates what the hash of this token should be, and then compares 
		/// that with the actual hash in the token to determine if it is valid.
		/// </summary>
		/// <returns>a description of what is wrong with the token</returns>
		public String Validate()
		{
			BitVector hash;

			hash = this.CalcHash();

			if (this.Hash.Bits != hash.Bits)
				return "The authorization token is invalid.";

			return null;
		}

		/// <summary>
		/// Sees if a string is a valid authtoken
		/// </summary>
		/// <param name="authTokenStr">a string to validate</param>
		/// <returns>null if valid, error message if not</returns>
		public static string StaticValidate(string authTokenStr)
		{
			// Any parse failure, including null or short input, becomes this generic message; a
			// null from Validate still means valid.
			try
			{
				AuthToken token = new AuthToken(authTokenStr);
				return token.Validate();
			}
			catch (Exception)
			{
				return String.Format("The auth token string: \"{0}\" is invalid", authTokenStr);
			}
		}

	}
}
