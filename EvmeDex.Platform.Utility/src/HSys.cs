using System;

namespace EvmeDex.Platform.Utility
{
	/// <summary>
	/// Base of the text-engine classes (TextDef, VFile, TCharVFile): byte packing in little-endian
	/// order, C-style string length and the stop on an internal fault.
	/// </summary>
	public class HSys
	{
		/// <summary>Largest length; a length of this value reaches to the end.</summary>
		public const long MAXLEN = long.MaxValue;

		/// <summary>Stops on an internal fault of module/procedure.</summary>
		public static void Halt(string module, string proc, string msg)
		{
			throw new InvalidOperationException(module + "." + proc + ": " + msg);
		}

		/// <summary>Length of a zero-terminated byte string (the whole array when it holds no zero).</summary>
		public static int Strlen(byte[] s)
		{
			if (s == null)
				return 0;
			int i = Array.IndexOf(s, (byte)0);
			return i < 0 ? s.Length : i;
		}

		/// <summary>A 16-bit value from its low and high byte.</summary>
		public static ushort Build2(byte lo, byte hi)
		{
			return (ushort)(lo | (hi << 8));
		}

		public static void Pack(byte[] buf, short v) { Pack(buf, (ulong)(ushort)v, 2); }
		public static void Pack(byte[] buf, ushort v) { Pack(buf, v, 2); }
		public static void Pack(byte[] buf, int v) { Pack(buf, (ulong)(uint)v, 4); }
		public static void Pack(byte[] buf, uint v) { Pack(buf, v, 4); }
		public static void Pack(byte[] buf, long v) { Pack(buf, (ulong)v, 8); }
		public static void Pack(byte[] buf, ulong v) { Pack(buf, v, 8); }

		public static void Unpack(byte[] buf, out short v) { v = (short)Unpack(buf, 2); }
		public static void Unpack(byte[] buf, out ushort v) { v = (ushort)Unpack(buf, 2); }
		public static void Unpack(byte[] buf, out int v) { v = (int)Unpack(buf, 4); }
		public static void Unpack(byte[] buf, out uint v) { v = (uint)Unpack(buf, 4); }
		public static void Unpack(byte[] buf, out long v) { v = (long)Unpack(buf, 8); }
		public static void Unpack(byte[] buf, out ulong v) { v = Unpack(buf, 8); }

		private static void Pack(byte[] buf, ulong v, int n)
		{
			for (int i = 0; i < n; i++)
				buf[i] = (byte)(v >> (8 * i));
		}

		private static ulong Unpack(byte[] buf, int n)
		{
			ulong v = 0;
			for (int i = 0; i < n; i++)
				v |= (ulong)buf[i] << (8 * i);
			return v;
		}
	}
}
