using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FileSystemContent
{
	/// <summary>
	/// Represents simple difference between two strings. It finds a common prefix and suffix and build the difference
	/// as a substitution of the middle.
	/// </summary>
	public class SimpleStringDiff
	{
		/// <summary>
		/// Represents an empty string difference. Applying it does not change the string.
		/// </summary>
		public static readonly SimpleStringDiff Empty = new SimpleStringDiff(0, 0, string.Empty);

		/// <summary>
		/// Initializes a new instance of <see cref="SimpleStringDiff"/>.
		/// </summary>
		/// <param name="pos">The start position in string 1 for which <paramref name="del"/> characters is to be deleted.</param>
		/// <param name="del">The number of characters to delete.</param>
		/// <param name="ins">The insert characters.</param>
		/// <exception cref="ArgumentOutOfRangeException">
		///	<paramref name="pos"/> or <paramref name="del"/> violates the requirement that it must be greater than or equal to zero.
		///	</exception>
		/// <exception cref="ArgumentNullException"><paramref name="ins" /> is null.</exception>
		public SimpleStringDiff(int pos, int del, string ins)
		{
			if (pos < 0)
				throw new ArgumentOutOfRangeException("pos");
			if (del < 0)
				throw new ArgumentOutOfRangeException("del");

			this.Pos = pos;
			this.Del = del;
			this.Ins = ins ?? throw new ArgumentNullException("ins");
		}

		/// <summary>
		/// Gets what position in the first string the difference starts at.
		/// </summary>
		public int Pos { get; }

		/// <summary>
		/// Gets the number of characters to be deleted starting in <see cref="Pos"/>.
		/// </summary>
		public int Del { get; }

		/// <summary>
		/// Gets the characters to be inserted at <see cref="Pos"/>.
		/// </summary>
		public string Ins { get; }

		/// <summary>
		/// Returns true if this difference does not make any change to the string to which it is applied.
		/// </summary>
		/// <returns>true if this difference is empty</returns>
		public bool IsEmpty
		{
			get { return Del == 0 && Ins.Length == 0; }
		}

		/// <summary>
		/// Computes the difference between two strings.
		/// </summary>
		/// <param name="s1">the first string</param>
		/// <param name="s2">the second string</param>
		/// <exception cref="ArgumentNullException"><paramref name="s1" /> or <paramref name="s2" /> is null.</exception>
		/// <returns>the computed string diff</returns>
		public static SimpleStringDiff Create(string s1, string s2)
		{
			if (s1 == null)
				throw new ArgumentNullException("s1");
			if (s2 == null)
				throw new ArgumentNullException("s2");

			int len1 = s1.Length;
			int len2 = s2.Length;
			int minLen	= Math.Min(len1, len2);
			int npref	= 0;				// num. chars. of common prefix (from the start)
			int nsuff	= 0;				// num. chars. of common suffix (from the end)
			int s1Pos	= len1 - 1;			// position in s1, used when looking for common suffix
			int s2Pos	= len2 - 1;			// position in s2, used when looking for common suffix
			
			while (npref < minLen && s1[npref] == s2[npref])// count matching prefix characters
				npref++;
			
			// Capping the suffix at what the prefix left unmatched keeps prefix and suffix from
			// overlapping. For "aaa" to "aa": prefix 2, limit 0, giving Pos=2, Del=1, Ins="".
			// Without the cap the suffix would also count 2 and Del would be negative.
			int suffLimit = minLen - npref;	// at this point we can assume any matching prefix characters matched so now we reduce the size of the string we check by the prefix size.
			while (nsuff < suffLimit && s1[s1Pos] == s2[s2Pos])
			{
				nsuff++;
				s1Pos--;
				s2Pos--;
			}
			// at this point npref + nsuff contain the size of the common strings, so we just take the middle bits of the original strings, which is the difference.

			return new SimpleStringDiff(npref, len1 - npref - nsuff, s2.Substring(npref, len2 - npref - nsuff));
		}

		/// <summary>
		/// Creates a string difference asynchronously.
		/// </summary>
		/// <param name="s1">the original string</param>
		/// <param name="s2">the string to match</param>
		/// <param name="ct">token that may be used to cancel create.</param>
		/// <exception cref="ArgumentNullException"><paramref name="s1"/> or <paramref name="s2"/> is null.</exception>
		/// <exception cref="OperationCanceledException"><paramref name="ct"/> was cancelled.</exception>
		/// <returns></returns>
		public static async Task<SimpleStringDiff> CreateAsync(string s1, string s2, CancellationToken ct = default(CancellationToken))
		{
			// An uncancellable token takes the synchronous path. The loops below repeat Create,
			// only adding per-character cancellation checks.
			if (!ct.CanBeCanceled)
			{
				return await Task.FromResult(Create(s1, s2));
			}

			if (s1 == null)
				throw new ArgumentNullException("s1");
			if (s2 == null)
				throw new ArgumentNullException("s2");

			int len1 = s1.Length;
			int len2 = s2.Length;
			int minLen = Math.Min(len1, len2);
			int npref = 0;				// num. chars. of common prefix (from the start)
			int nsuff = 0;				// num. chars. of common suffix (from the end)
			int s1Pos = len1 - 1;		// position in s1, used when looking for common suffix
			int s2Pos = len2 - 1;		// position in s2, used when looking for common suffix

			while (npref < minLen && s1[npref] == s2[npref])// count matching prefix characters
			{
				npref++;
				ct.ThrowIfCancellationRequested();
			}

			int suffLimit = minLen - npref;	// at this point we can assume any matching prefix characters matched so now we reduce the size of the string we check by the prefix size.
			while (nsuff < suffLimit && s1[s1Pos] == s2[s2Pos])
			{
				nsuff++;
				s1Pos--;
				s2Pos--;
				ct.ThrowIfCancellationRequested();
			}
			// at this point npref + nsuff contain the size of the common strings, so we just take the middle bits of the original strings, which is the difference.

			return await Task.FromResult(new SimpleStringDiff(npref, len1 - npref - nsuff, s2.Substring(npref, len2 - npref - nsuff)));
		}

		/// <summary>
		/// Applies this difference to a string.
		/// </summary>
		/// <param name="s">string to apply this to</param>
		/// <exception cref="ArgumentNullException"><paramref name="s" /> is null.</exception>
		/// <returns></returns>
		public string Apply(string s)
		{
			if (s == null)
				throw new ArgumentNullException("s");

			// Build a new string that contains the unchanged prefix, the inserted characters and the unchanged suffix
			StringBuilder sb = new StringBuilder(s.Length - Del + Ins.Length);
			int rm_end = Pos + Del;
			sb.Append(s, 0, Pos);
			sb.Append(Ins);
			sb.Append(s, rm_end, s.Length - rm_end);
			return sb.ToString();
		}

		/// <summary>
		/// Returns a debug representation of this difference.
		/// </summary>
		/// <returns>debug diff</returns>
		public override string ToString()
		{
			// Only the first 50 characters are shown, but the full length is still reported.
			string insert = Ins.Length > 50
				? Util.InQuotes(Json.Escape(Ins.Substring(0, 50), false)) + "..."
				: Util.InQuotes(Json.Escape(Ins, false));
			return $"Pos={Pos}, Del={Del}, Ins={insert}, Ins.Length={Ins.Length}";
		}
	}

	public static class SimpleStringDiffExtensions
	{
		/// <summary>
		/// Inserts of at most 70 UTF-8 bytes are always written uncompressed.
		/// </summary>
		const int zippingThreshold = 70;

		public static void Write(this Stream stream, SimpleStringDiff diff)
		{
			// leaveOpen keeps the caller's stream open, so several records can be written one
			// after another.
			using (var writer = new SimpleStringDiffWriter(stream, Encoding.UTF8, leaveOpen: true))
				writer.Write(diff);
		}

		public static SimpleStringDiff ReadSimpleStringDiff(this Stream stream)
		{
			using (var reader = new SimpleStringDiffReader(stream, Encoding.UTF8, leaveOpen: true))
				return reader.ReadSimpleStringDiff();
		}

		/// <summary>
		/// These subclasses exist because Write7BitEncodedInt and Read7BitEncodedInt are protected
		/// in BinaryWriter and BinaryReader.
		/// </summary>
		class SimpleStringDiffWriter : BinaryWriter
		{
			public SimpleStringDiffWriter(Stream stream, Encoding encoding, bool leaveOpen) : base(stream, encoding, leaveOpen)
			{
			}

			public virtual void Write(SimpleStringDiff diff)
			{
				// Record layout: Pos, Del, then a length. A length of 0 means no insert. A
				// positive length gives that many raw UTF-8 bytes. A negative length gives that
				// many GZip bytes, and it takes five bytes once encoded.
				Write7BitEncodedInt(diff.Pos);
				Write7BitEncodedInt(diff.Del);

				if (diff.Ins.Length <= 0)
				{
					Write7BitEncodedInt(0);
					return;
				}

				var insertBytes = Encoding.UTF8.GetBytes(diff.Ins);
				if (insertBytes.Length > zippingThreshold)
				{
					var ms = new MemoryStream();
					// The GZip stream must be disposed before ms.Length is read, so that the
					// compressed trailer is flushed into ms.
					using (var gz = new GZipStream(ms, CompressionMode.Compress, leaveOpen: true))
					{
						gz.Write(insertBytes, 0, insertBytes.Length);
					}

					// Compression is kept only if it saves more than 4 bytes. For example, 100
					// bytes that compress to 96 are written raw.
					if (ms.Length < insertBytes.Length - 4)
					{
						Write7BitEncodedInt(-(int)ms.Length);
						ms.Position = 0;
						ms.CopyTo(OutStream);
						return;
					}
				}

				Write7BitEncodedInt(insertBytes.Length);
				Write(insertBytes, 0, insertBytes.Length);
			}
		}

		class SimpleStringDiffReader : BinaryReader
		{
			public SimpleStringDiffReader(Stream stream, Encoding encoding, bool leaveOpen) : base(stream, encoding, leaveOpen)
			{
			}

			public virtual SimpleStringDiff ReadSimpleStringDiff()
			{
				int pos = Read7BitEncodedInt();
				int del = Read7BitEncodedInt();

				int length = Read7BitEncodedInt();
				if (length == 0)
					return new SimpleStringDiff(pos, del, string.Empty);

				if (length < 0)
				{
					if(length == int.MinValue) // -int.MinValue is still negative
						throw new InvalidDataException("zipped bytes length too long");
					length = -length;

					// a negative length marks zipped insert characters
					var bytes = new byte[length];
					// A short read is treated as a truncated record. Change-log recovery relies on
					// that exception to find where to cut.
					if (Read(bytes, 0, length) != length)
						throw new EndOfStreamException();
					var stream = new MemoryStream(bytes);

					var output = new MemoryStream();
					stream.Position = 0;

					using (var gz = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true))
					{
						gz.CopyTo(output);
					}

					var outputBytes = output.ToArray();
					var ins = Encoding.UTF8.GetString(outputBytes, 0, outputBytes.Length);

					return new SimpleStringDiff(pos, del, ins);
				}
				else
				{
					var bytes = new byte[length];
					if (Read(bytes, 0, length) != length)
						throw new EndOfStreamException();

					var ins = Encoding.UTF8.GetString(bytes, 0, length);
					return new SimpleStringDiff(pos, del, ins);
				}
			}
		}
	}
}
