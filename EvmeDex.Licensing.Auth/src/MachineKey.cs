using System;
using System.Linq;
using System.Text;
using System.Management;
using System.Security.Principal;
using System.DirectoryServices;

namespace EvmeDex.Licensing.Auth
{
	/// <summary>
	/// 42 bits: three 14-bit CRCs of BIOS, motherboard and machine SID data, in that order. As a
	/// string, 9 digits are padded to 11 characters.
	/// </summary>
	public sealed class MachineKey : Key
	{
		// [CoupledHeuristic]
		public BitVector BiosCrcCheckSum { get; set; }
		// [CoupledHeuristic]
		public BitVector MotherBoardCrcCheckSum { get; set; }
		// [CoupledHeuristic]
		public BitVector MachineSidCrcCheckSum { get; set; }

		/// <summary>
		/// Queries the running machine through WMI and the directory service, which is slow. The
		/// string and BitVector constructors only parse.
		/// </summary>
		public MachineKey()
			: base(42)
		{
			this.CalculateFields();
		}

		/// <summary>
		/// Creates a key object based upon the specified key string.
		/// </summary>
		/// <param name="str">a key string</param>
		public MachineKey(String str)
			: base(42)
		{
			try
			{
			this.FromString(str);
		}
			catch (Exception e)
		{
				// The original exception type is replaced; only its message is kept.
				throw new Exception("Invalid machine key: " + e.Message);
		}
		}

		private static Crc16 _crc = new Crc16();
		public MachineKey(BitVector bitVector)
			: base(42)
		{
			this.FromBitVector(bitVector);
		}

		/// <summary>
		/// Determines if the machine key matches another key.
		/// </summary>
		/// <param name="otherKey">another machine key to test against</param>
		/// <returns>True, if the keys match, false otherwise</returns>
		public bool IsMatch(MachineKey otherKey)
		{
			// All three checksums must match, each compared by size and value.
			return (this.MachineSidCrcCheckSum == otherKey.MachineSidCrcCheckSum &&
				   this.BiosCrcCheckSum == otherKey.BiosCrcCheckSum &&
				   this.MotherBoardCrcCheckSum == otherKey.MotherBoardCrcCheckSum);
		}

		/// <summary>
		/// Populates the bit chunks with those from the specified bit vector
		/// </summary>
		/// <param name="bitVector">a bit vector to use when populating the fields.</param>
		public override void FromBitVector(BitVector bitVector)
		{
			BitVector[] vectors;

			vectors = bitVector.Divide(14, 14, 14);

			this.BiosCrcCheckSum = vectors[0];
			this.MotherBoardCrcCheckSum = vectors[1];
			this.MachineSidCrcCheckSum = vectors[2];
		}

		/// <summary>
		/// Concatenates the bit chunks together into a bit vector.
		/// </summary>
		/// <returns>a bit vector consisting of the bit chunks concatenated together</returns>
		public override BitVector ToBitVector()
		{
			return new BitVector(this.BiosCrcCheckSum,
								 this.MotherBoardCrcCheckSum,
								 this.MachineSidCrcCheckSum);
		}

		/// <summary>
		/// Calculates a 14-bit checksum based upon the data we want to use.
		/// </summary>
		/// <param name="dataToCalculate">some data for which a checkum should be calculated</param>
		/// <param name="numberOfBits">the number of bits the checksum should consist of</param>
		/// <returns>a 14-bit checksum</returns>
		private static BitVector CalculateCrcChecksum(String dataToCalculate, int numberOfBits)
		{
			Byte[] bytes;
			int crc16;
			int[] truncationValues;
			int truncationValue;
			BitVector bitVector;

			// Non-ASCII characters become '?' before the CRC.
			bytes = ASCIIEncoding.ASCII.GetBytes(dataToCalculate);
			
			// We'll use the crc16 algorithm to calculate our checksum
			crc16 = _crc.ComputeChecksum(bytes);

			// Truncate our 16-bit checksum to the specified number of bits
			truncationValues = new int[] { 0x0, 0x1, 0x3, 0x7, 0xF, 0x1F, 0x3F, 0x7F, 0xFF, 0x1FF, 0x3FF, 0x7FF, 0xFFF, 0x1FFF, 0x3FFF, 0x7FFF, 0xFFFF };
			// truncationValues[n] is 2^n - 1, so numberOfBits must lie in 0 to 16.
			truncationValue = truncationValues[numberOfBits];
			crc16 &= truncationValue;

			// The byte constructor reads little-endian, so the high byte lands low. A masked CRC
			// of 0x2ABC gives {0x2A, 0xBC}, read as 0xBC2A and masked to 14 bits as 0x3C2A.
			// Changing this changes every machine key.
			bitVector = new BitVector(numberOfBits, new Byte[] { (Byte)(crc16 >> 8), (Byte)(crc16 & 0xFF) });

			return bitVector;
		}

		/// <summary>
		/// Returns the value of a WMI property from the first instance of a WMI class
		/// whose specified flag property is true.
		/// </summary>
		private static String identifier(String wmiClass, String wmiProperty, String wmiMustBeTrue)
		{
			String result = "";
			ManagementClass mc = new ManagementClass(wmiClass);
			ManagementObjectCollection moc = mc.GetInstances();
			foreach (ManagementObject mo in moc)
			{
				// The first instance whose flag reads "True" and whose property can be read wins;
				// read failures move on to the next instance.
				if (mo[wmiMustBeTrue].ToString() == "True")
				{
					//Only get the first one
					if (result == "")
					{
						try
						{
							result = mo[wmiProperty].ToString();
							break;
						}
						catch
						{
						}
					}
				}
			}
			// Empty when no instance qualifies, adding nothing to the concatenated identifier.
			return result;
		}

		private static String identifier(String wmiClass, String wmiProperty)
		{
			String result = "";
			ManagementClass mc = new ManagementClass(wmiClass);
			ManagementObjectCollection moc = mc.GetInstances();
			foreach (ManagementObject mo in moc)
			{
				//Only get the first one
				if (result == "")
				{
					try
					{
						result = mo[wmiProperty].ToString();
						break;
					}
					catch
					{
					}
				}
			}
			return result;
		}

		private static String MachineSid()
		{
			// AccountDomainSid drops the relative ID, leaving the part shared by the machine's
			// local accounts, so any child entry gives the same value.
			String machineSid;

			// This is the very heavy part.
			machineSid =
				new SecurityIdentifier(
					(byte[]) new DirectoryEntry(String.Format("WinNT://{0},Computer",
							 Environment.MachineName)).Children.Cast<DirectoryEntry>().First()
				.InvokeGet("objectSID"), 0)
						.AccountDomainSid.ToString();

			return machineSid;
		}

		private static String BiosId()
		{
			String bios;

			// Joined without separators in this fixed order, so reordering changes the checksum.
			// Each call enumerates Win32_BIOS again.
			bios = identifier("Win32_BIOS", "Manufacturer")
				 + identifier("Win32_BIOS", "SMBIOSBIOSVersion")
				 + identifier("Win32_BIOS", "IdentificationCode")
				 + identifier("Win32_BIOS", "SerialNumber")
				 + identifier("Win32_BIOS", "ReleaseDate")
				 + identifier("Win32_BIOS", "Version");

			return bios;
		}

		private static String MotherBoardId()
		{
			String motherBoard;

			// Same rule as BiosId: order and concatenation feed the checksum directly.
			motherBoard = identifier("Win32_BaseBoard", "Model")
						+ identifier("Win32_BaseBoard", "Manufacturer")
						+ identifier("Win32_BaseBoard", "Name")
						+ identifier("Win32_BaseBoard", "SerialNumber");

			return motherBoard;
		}

		/// <summary>
		/// Calculates and assigns values to the bit chunk fields using our 
		///	algorithm for gathering the unique system identifiers.
		/// </summary>
		private void CalculateFields()
		{
			String bios;
			String motherboard;
			String sid;

			// Calling order here doesn't matter; the bit order is fixed by ToBitVector.
			bios = BiosId();
			this.BiosCrcCheckSum = CalculateCrcChecksum(bios, 14);

			motherboard = MotherBoardId();
			this.MotherBoardCrcCheckSum = CalculateCrcChecksum(motherboard, 14);

			sid = MachineSid();
			this.MachineSidCrcCheckSum = CalculateCrcChecksum(sid, 14);
		}
	}
}
