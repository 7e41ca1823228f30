using System;
using System.Security.Cryptography;

	namespace EvmeDex.Licensing.Auth
    {
        /// <summary>
        /// Implements a 16-bit CRC hash.
        /// </summary>
        public class Crc16
        {
		/// <summary>
		/// Entry j is the CRC register after feeding byte j through eight single-bit rounds, so
		/// ComputeChecksum can process a whole byte per step.
		/// </summary>
		private int[] _table = new int[256];
		/// <summary>
		/// Bit-reversed form of polynomial 0x8005, so input bits are processed least significant
		/// first.
		/// </summary>
		private const int _polynomial = 0xA001;

		public Crc16()
		{
			int crc;
			int c;
			byte i;

			for (int j = 0; j < _table.Length; j++)
			{
				crc = 0;
				c = j;
				for (i = 0; i < 8; i++)
				{
					// Since crc starts at zero, testing (crc ^ c) bit by bit gives the same table
					// as starting from crc = j. Any change to the table changes every stored
					// checksum.
					if (((crc ^ c) & 0x0001) > 0)
						crc = (crc >> 1) ^ _polynomial;
					else
						crc = crc >> 1;
					c = c >> 1;
				}
				_table[j] = crc;
			}
		}

		public int ComputeChecksum(Byte[] bytes)
		{
			int crc;
			Byte index = 0;

			// Starts at 0 with no final XOR: empty input returns 0, and results always lie in 0 to
			// 0xFFFF.
			crc = 0;

			for (int i = 0; i < bytes.Length; i++)
			{
				// The low register byte XOR the input byte selects the entry, then the register
				// shifts right one byte.
				index = (Byte)((int)crc ^ (int)bytes[i]);
				crc = (int)(crc >> 8) ^ _table[index];
			}
			return crc;
		}

            public byte[] ComputeChecksumBytes(byte[] bytes)
            {
                int crc = ComputeChecksum(bytes);
                // Four bytes of an int in the platform's byte order; the upper two are always
                // zero.
                return BitConverter.GetBytes(crc);
            }
        }

    // The BigInteger class is found in the System.Numerics.dll assembly
    public struct BitVector : IEquatable<BitVector>
    {
        /// <summary>
        /// After every constructor 0 &lt;= Bits &lt; 2^Size holds. Concatenation and Divide rely on
        /// no chunk spilling past its Size.
        /// </summary>
        public int Size; 
        public System.Numerics.BigInteger Bits;

        /// <summary>
        /// Creates a BitVector based upon an array of bytes representing values in a specified radix.
        /// </summary>
        /// <param name="size">The BitVector size</param>
        /// <param name="array">An array of byte based upon the specified radix (e.g. an 8-bit chunk will have radix = 256)</param>
        /// <param name="radix">The radix used to generate the array of bytes.</param>
        public BitVector(Int32 size, Byte[] array, Int32 radix)
        {
            System.Numerics.BigInteger power;

            this.Size = size;

            // The first element is the least significant digit: {3, 1} in radix 26 gives 3 + 1*26
            // = 29. A null or empty array, or a radix of zero or less, yields 0.
            if (array != null && array.Length > 0 && radix > 0)
            {
                this.Bits = 0;
                power = 1;

                foreach (Byte b in array)
                {
                    this.Bits += b * power;
                    power *= radix;
                }
            }
            else
                this.Bits = 0;

            this.TruncateToSize();
        }

        /// <summary>
        /// Creates a BitVector based upon an array of bytes.
        /// </summary>
        /// <param name="size">The BitVector size</param>
        /// <param name="array">An array of bytes</param>
        public BitVector(Int32 size, Byte[] array)
        {
            this.Size = size;
            if (array != null && array.Length > 0)
            {
                // BigInteger treats these 8-bit chunks with their most significant bit (MSB) as the sign bit,
                // so if we want to store negative numbers in a byte[], we have to chop off the MSB and 
                // store it in the first bit of the first(?) element of the array.
                // Though this is desirable in this project to save space, it may not accurately represent negative
                // numbers in 8-bit chunks. 
                // To resolve this, we just add 8 more bits to the array and use BigInteger constructor to deal with 
                // sign conversions
                if ((array[array.Length - 1] & (1 << 7)) != 0)
                {
                    // For example, {0xFF} alone would read as -1; with the added zero byte it
                    // reads as 255.
                    Byte[] targetArray = new Byte[array.Length + 1];
                    array.CopyTo(targetArray, 0);
                    this.Bits = new System.Numerics.BigInteger(targetArray);
                }
                else
                {
                    this.Bits = new System.Numerics.BigInteger(array);
                }
            }
            else
                this.Bits = 0;

            this.TruncateToSize();
        }

        /// <summary>
        /// The first chunk takes the lowest bits: a 3-bit 5 followed by a 2-bit 1 gives Bits 5 | 1
        /// &lt;&lt; 3 = 13 and Size 5.
        /// </summary>
        public BitVector(params BitVector[] chunks)
        {
            this.Bits = 0;
            this.Size = 0;

            foreach (BitVector chunk in chunks)
            {
                this.Bits |= chunk.Bits << this.Size;
                this.Size += chunk.Size;
            }

            this.TruncateToSize();
        }

        public BitVector(int size, System.Numerics.BigInteger bits)
        {
            this.Size = size;
            this.Bits = bits;
            this.TruncateToSize();
        }

        /// <summary>
        /// Given an index and a bit length, a bit chunk is extracted
        /// our of a BitVector and populated into a new BitVector.
        /// </summary>
        /// <param name="start">the starting index of this chunk</param>
        /// <param name="size">the size of this chunk in bits</param>
        /// <returns>a bit chunk as a new BitVector</returns>
        public BitVector GetChunk(int start, int size)
        {
            // Bits past the end of the vector read as zero.
            return new BitVector(size, (this.Bits >> start) & (System.Numerics.BigInteger.One << size) - 1);
        }

        public BitVector GetChunk(int size)
        {
            return new BitVector(size, this.Bits & (System.Numerics.BigInteger.One << size) - 1);
        }

        /// <summary>
        /// Divides a bit vector into two or more bit chunk based upon the specified 
        /// chunk sizes.
        /// </summary>
        /// <param name="sizes">an array of chunk sizes</param>
        /// <returns>an array of bit vectors</returns>
        public BitVector[] Divide(params int[] sizes)
        {
            BitVector[] chunks;
            System.Numerics.BigInteger bits;

            chunks = new BitVector[sizes.Length];
            bits = this.Bits;
            for (int i = 0; i < sizes.Length; ++i)
            {
                // Chunks come from the low bits upward, the inverse of the params constructor.
                // Bits beyond the summed sizes are ignored, and chunks past Size come out zero.
                chunks[i] = new BitVector(sizes[i], bits & (System.Numerics.BigInteger.One << sizes[i]) - 1);
                bits >>= sizes[i];
            }

            return chunks;
        }

        /// <summary>
        /// Converts a BitVector into an array of bytes (only for 8-bit, 6-bit radix values.
        /// </summary>
        /// <param name="radix">the expected radix that the BitVector can be converted to</param>
        /// <returns>an array of bytes representing the BitVector</returns>
        public byte[] ToArray(Int32 radix)
        {
            Byte[] array;
            Int32 length;
            System.Numerics.BigInteger remainder;
            System.Numerics.BigInteger bits;

            // The digit count follows Size, not the value, so leading zero digits are kept: 117
            // bits in radix 26 is ceil(117 / 4.70) = 25. Digits come out least significant first
            // and must fit a byte, so radix can be at most 256.
            length = (int)Math.Ceiling(this.Size / (Math.Log(radix) / Math.Log(2)));
            array = new Byte[length];

            bits = this.Bits;

            for (int i = 0; i < length; i++)
            {
                bits = System.Numerics.BigInteger.DivRem(bits, radix, out remainder);

                array[i] = (Byte)remainder;
            }

            return array;
        }

        public byte[] ToArray()
        {
            // the bit's ToByteArray does not normalize the negative numbers and
            // can add an extra empty octet, so force the octet count
            byte[] bytes = this.Bits.ToByteArray();
            // Size 8 with Bits 0x80 has octetCount 1, but ToByteArray gives {0x80, 0x00}, and that
            // longer array is returned as is. A zero-size vector gives {0x00}. HMAC input depends
            // on these exact bytes.
            int octetCount = this.Size / 8 + (this.Size % 8 == 0 ? 0 : 1);
            if (bytes.Length < octetCount)
            {
                // add additional octets
                byte[] newBytes = new byte[octetCount];
                bytes.CopyTo(newBytes, 0);
                return newBytes;
            }
            else
                return bytes;
        }

        public BitVector GetHash(Int32 size, Byte[] hashKey)
        {
            System.Security.Cryptography.HMACSHA1 hmacsha1;
            Byte[] result;


            using (hmacsha1 = new HMACSHA1(hashKey))
            {
                result = hmacsha1.ComputeHash(this.ToArray());

                // The leading bytes of the 20-byte SHA-1 digest become the low bits, cut to size;
                // any size beyond 160 adds only zero bits.
                return new BitVector(size, result);
            }
        }

        public BitVector GetHash(Int32 size, BitVector hashKey)
        {
            return this.GetHash(size, hashKey.ToArray());
        }

		private void TruncateToSize()
		{
			// Masking with a positive value keeps the low Size bits of a negative BigInteger in
			// two's complement, so Bits is never negative.
			this.Bits = this.Bits & ((System.Numerics.BigInteger.One << this.Size) - 1);
		}

        public bool Equals(BitVector other)
        {
            // Width is part of equality: the same value at different sizes is not equal.
            bool areEqual = (this.Size == other.Size);
            if (areEqual)
                areEqual = this.Bits.Equals(other.Bits);
            return areEqual;
        }

        public override bool Equals(object obj)
        {
            return (obj is BitVector) && Equals((BitVector)obj);
        }

        public override int GetHashCode()
        {
            return Bits.GetHashCode() ^ Size.GetHashCode();
        }

        public static bool operator ==(BitVector v1, BitVector v2)
        {
            return v1.Equals(v2);
        }

        public static bool operator !=(BitVector v1, BitVector v2)
        {
            return !v1.Equals(v2);
        }
    }
}
