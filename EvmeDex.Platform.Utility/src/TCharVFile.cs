using System;
using System.IO;
using System.Text;

namespace EvmeDex.Platform.Utility
{
	//--------------------------------------------------------------------------------
	/// <summary>
	/// Text held as UTF-16 characters in an underlying byte-based VFile.
	/// Character positions and lengths are converted to the VFile's byte coordinates.
	/// Supports positioning, reading characters and lines, assigning, inserting,
	/// deleting, replacing and appending text, forward and backward searching,
	/// global replacement, and loading and saving with encoding detection.
	/// </summary>
	public class TCharVFile : TextDef, IEquatable<TCharVFile>
	{
		public const string MN = "TCharVFile";
		public const char CR = '\x0d';
		public const char LF = '\x0a';
		public const char NUL = '\x00';
		public static readonly Encoding ANSI = Encoding.Default;
		public static readonly Encoding UTF16 = Encoding.Unicode;
		public static readonly Encoding UTF16BE = Encoding.BigEndianUnicode;
		public static readonly Encoding UTF8 = Encoding.UTF8;
		public static readonly Encoding DefaultEncoding = UTF16;
		//-------------------------------------------------------------------------
		// Fields
		int _radix;
		VFile _f;
		byte[] _bytes = new byte[8];
		//-------------------------------------------------------------------------

		public TCharVFile()
		{
			_f = new VFile();
			LastResult = _f.res;
			EndOfFile = _f.eof;
			_radix = 10;
		}

		private TCharVFile(Stream source)
		{
			_f = new VFile(source, TX_MAXLEN);
			LastResult = _f.res;
			EndOfFile = _f.eof;
			_radix = 10;
		}

		public TCharVFile(TCharVFile other, long pos = 0L, long len = MAXLEN)
		{
			// pos and len are character counts converted to bytes; the default len is capped to
			// TX_MAXLEN.
			_f = new VFile(other._f, TX_TMUL(pos), TX_TMUL(len));
			LastResult = _f.res;
			EndOfFile = _f.eof;
			_radix = 10;
		}

		//-------------------------------------------------------------------------
		// Multiplications of the text specified positions and lengths to 
		// internal VFile byte-based coordinates.
		private static long TX_TMUL(long l)
		{
			// The lengths are used as limits, so values that would overflow
			// are capped at TX_MAXLEN.
			if (l > (MAXLEN / 2))
			{
				return TX_MAXLEN;
			}

			// Character 5 is byte 10.
			return l * 2;
		}

		// Byte-based coordinates back to text positions and lengths.
		private static long TX_TDIV(long l)
		{
			// An odd byte count rounds down: 7 bytes report 3 characters.
			return l / 2;
		}

		//-------------------------------------------------------------------------
		// Takes a width from the specified HChar storage size in bytes to the 
		// wide character string storage size in bytes.
		public void	Pack(out byte[] bytes, out int len, string s, int cnt)
		{
			bytes = new byte[cnt*2];
			// UTF-16 turns every char into two bytes, so len equals cnt * 2. A cnt larger than the
			// string or array makes GetBytes throw.
			len = Encoding.Unicode.GetBytes(s, 0, cnt, bytes, 0);
		}

		public void	Pack(out byte[] bytes, out int len, char[] s, int cnt)
		{
			bytes = new byte[cnt*2];
			len = Encoding.Unicode.GetBytes(s, 0, cnt, bytes, 0);
		}

		//-------------------------------------------------------------------------
		// Text length assured positioning based on wchar_t* lengths.
		public void SetTCharPos(long pos = MAXLEN)
		{
			_f.SetPos(TX_TMUL(pos));
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public void SetTCharPos(long pos, int seekdir)
		{
			_f.SetPos(TX_TMUL(pos), seekdir);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public long GetTCharPos()
		{
			return TX_TDIV(_f.GetPos());
		}

		public long Position
		{
			get { return GetTCharPos(); }
			set { SetTCharPos(value); }
		}

		public void	Reset()
		{
			_f.Reset();
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public bool EndOfFile { get; private set; }

		public int LastResult { get; set; }

		public bool	Eof()
		{
			// Queries the VFile now, while EndOfFile holds the state recorded by the last
			// operation.
			return _f.Eof();
		}

		public bool	Bof()
		{
			return _f.Bof();
		}

		public void InclFlag(int flag)
		{
			_f.InclFlag(flag);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public long	TCharLength()
		{
			return TX_TDIV(_f.Length());
		}

		public long Length { get { return TCharLength(); } }

		public void	ReadTChar(out char ch)
		{
			ushort i;
			_f.ReadWord(out i);
			LastResult = _f.res;
			EndOfFile = _f.eof;
			ch = (char)i;
		}

		public void	ReadPrevTChar(out char ch)
		{
			byte b1, b2;
			// Reading backward returns the later byte first, so the second byte read is passed
			// first to HSys.Build2.
			_f.ReadPrevByte(out b1);
			_f.ReadPrevByte(out b2);
			LastResult = _f.res;
			EndOfFile = _f.eof;
			ch = (char)HSys.Build2(b2, b1);
		}

		public int  ReadTChars(char[] s, int cnt)
		{
			int i = 0;

			for (; cnt > 0; cnt--)
			{
				ushort uw;
				_f.ReadWord(out uw);
				// Stops at end of file; the return value is the number of characters actually
				// stored, which may be less than cnt.
				if (_f.eof) break;
				s[i++] = (char)uw;
			}

			LastResult = _f.res;
			EndOfFile = _f.eof;

			return i;
		}

		// s is filled.  Max 'maxsize' chars read.  Returns length read.
		// s becomes a null terminated string.
		public int ReadLine(char[] s, int maxsize)
		{
			int i = 0;

			if (s == null || maxsize <= 0)
			{
				LastResult = TXE_CALLERROR;
				return 0;
			}

			while (true)
			{
				long p;
				char ch;
				ReadTChar(out ch);
				if (EndOfFile) break;
				if (ch == CR)
				{
					p = _f.GetPos();
					ReadTChar(out ch);
					// CR LF ends the line as one terminator. A lone CR ends it too, and the
					// position is put back so the character after it is read next.
					if (!EndOfFile && ch == LF) { break; }
					_f.SetPos(p);
					LastResult = _f.res;
					EndOfFile = _f.eof;
					break;
				}
				else if (ch == LF)
				{
					break;
				}
				else if (i < (maxsize - 1))
				{
					// Characters past maxsize - 1 are dropped while the rest of the line is still
					// consumed, leaving room for the terminating NUL.
					s[i++] = ch;
				}
			}
			// s must hold at least maxsize characters; i is at most maxsize - 1 here.
			s[i] = '\0';
			return i;
		}

		// Note the string s is allocated to exactly the length of the returned read string.
		public int ReadLine(out string s)
		{
			long p;
			StringBuilder sb = new StringBuilder();

			while (true)
			{
				char ch;
				ReadTChar(out ch);
				// At end of file an empty string is returned, the same as for an empty line; only
				// EndOfFile tells them apart.
				if (EndOfFile) break;
				if (ch == CR)
				{
					p = _f.GetPos();
					ReadTChar(out ch);
					if (!EndOfFile && ch == LF) { break; }
					_f.SetPos(p);
					LastResult = _f.res;
					EndOfFile = _f.eof;
					break;
				}
				else if (ch == LF)
				{
					break;
				}
				else
				{
					sb.Append(ch);
				}
			}

			s = sb.ToString();
			return s.Length;
		}

		#region Assign
		//-------------------------------------------------------------------------
		/// <summary>
		/// overwrite everything into the container then set container position to 0
		/// </summary>
		public void Assign(char ch)
		{
			HSys.Pack(_bytes, ch);
			_f.ReplaceBuf(
				0L,
				_f.Length(),
				_bytes,
				2
				);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		/// <summary>
		/// overwrite everything into the container then set container position to 0
		/// </summary>
		public void Assign(char[] s, int len)
		{
			// 0x3fffffff is the largest count whose byte size, 0x7ffffffe, still fits in an int.
			// Larger counts set LastResult to 16 and leave the content unchanged.
			if (len > 0x3fffffff)
			{
				LastResult = TXE_TOOLONG;
				return;
			}
			byte[] bytes;
			int blen;
			Pack(out bytes, out blen, s, len);
			_f.ReplaceBuf(
				0L,
				_f.Length(),
				bytes,
				blen
				);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		/// <summary>
		/// overwrite everything into the container then set container position to 0
		/// </summary>
		public void Assign(char[] s)
		{
			int s_len = s.Length;

			if (s_len > 0x3fffffff)
			{
				LastResult = TXE_TOOLONG;
				return;
			}
			byte[] bytes;
			int blen;
			Pack(out bytes, out blen, s, s_len);
			_f.ReplaceBuf(
				0L,
				_f.Length(),
				bytes,
				blen
				);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		/// <summary>
		/// overwrite everything into the container then set container position to 0
		/// </summary>
		public void Assign(string s, int len)
		{
			if (len > 0x3fffffff)
			{
				LastResult = TXE_TOOLONG;
				return;
			}

			byte[] bytes;
			int blen;
			Pack(out bytes, out blen, s, len);
			_f.ReplaceBuf(
				0L,
				_f.Length(),
				bytes,
				blen
				);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		/// <summary>
		/// overwrite everything into the container then set container position to 0
		/// </summary>
		public void Assign(string s)
		{
			int s_len = s.Length;

			if (s_len > 0x3fffffff)
			{
				LastResult = TXE_TOOLONG;
				return;
			}

			byte[] bytes;
			int blen;
			Pack(out bytes, out blen, s, s_len);
			_f.ReplaceBuf(
				0L,
				_f.Length(),
				bytes,
				blen
				);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		/// <summary>
		/// overwrite everything into the container then set container position to 0
		/// </summary>
		public void Assign(TCharVFile f, long pos = 0L, long len = MAXLEN)
		{
			_f.ReplaceTxt(
				0L,
				_f.Length(),
				f._f,
				TX_TMUL(pos),
				TX_TMUL(len)
				);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}
		#endregion

		public override bool Equals(object obj)
		{
			return Equals(obj as TCharVFile);
		}

		public bool Equals(TCharVFile other)
		{
			if ((object)other == null)
			{
				return false;
			}

			if ((object)this == (object)other)
			{
				return true;
			}

			// Distinct wrappers are equal when their VFile objects compare equal with ==.
			return _f == other._f;
		}

		public override int GetHashCode()
		{
			// A constant hash keeps equal instances hashing alike whatever VFile equality
			// compares, at the cost of putting every instance in the same bucket.
			return 0;
		}

		#region Equals
		public static bool Equals(TCharVFile a, TCharVFile b)
		{
			if ((object)a != null)
			{
				return a.Equals(b);
			}
			return ((object)b == null);
		}

		public static bool operator ==(TCharVFile a, TCharVFile b)
		{
			return Equals(a, b);
		}

		public static bool operator !=(TCharVFile a, TCharVFile b)
		{
			return !Equals(a, b);
		}
		#endregion

		#region Insert
		//-------------------------------------------------------------------------
		public void	InsertTChar(char ch)
		{
			_f.InsertWord((ushort)ch);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public void InsertTChar(char ch, int n)
		{
			for (int i = 0; i < n; i++)
			{
				// Only the state after the last insert is recorded. An n of zero or less inserts
				// nothing and just refreshes LastResult and EndOfFile.
				_f.InsertWord((ushort)ch);
			}
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public void	InsertTChars(string s, int cnt)
		{
			byte[] bytes;
			int blen;

			if (cnt > 0x3fffffff)
			{
				LastResult = TXE_TOOLONG;
				return;
			}

			Pack(out bytes, out blen, s, cnt);
			_f.InsertBytes(bytes, blen);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public void	InsertTStr(string s)
		{
			byte[] bytes;
			int blen;

			if (s.Length > 0x3fffffff)
			{
				LastResult = TXE_TOOLONG;
				return;
			}

			Pack(out bytes, out blen, s, s.Length);
			_f.InsertBytes(bytes, blen);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public void InsertTChars(TCharVFile f, long pos = 0L, long len = MAXLEN)
		{
			_f.Insert(f._f, TX_TMUL(pos), TX_TMUL(len));
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}
		#endregion

		//-------------------------------------------------------------------------
		public void DeleteTChars(long pos = 0L, long len = MAXLEN)
		{
			_f.Delete(TX_TMUL(pos), TX_TMUL(len));
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public void TruncateTChars()
		{
			// Removes everything from the current position on, with TX_MAXLEN as the length limit.
			_f.Delete(_f.GetPos(), TX_MAXLEN);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public void ReplaceTChar(long at, char ch)
		{
			HSys.Pack(_bytes, ch);
			// Only the first two bytes of the shared _bytes buffer are used, replacing exactly one
			// character.
			_f.ReplaceBuf(TX_TMUL(at), 2, _bytes, 2);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		#region Append
		//-------------------------------------------------------------------------
		public void AppendTChar(char ch)
		{
			_f.AppendWord((ushort)ch);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public void AppendTChar(char ch, int n)
		{
			for (int i = 0; i < n; i++)
			{
				_f.AppendWord((ushort)ch);
			}
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public void	AppendTChars(string s, int cnt)
		{
			byte[] bytes;
			int blen;

			if (cnt > 0x3fffffff)
			{
				LastResult = TXE_TOOLONG;
				return;
			}

			Pack(out bytes, out blen, s, cnt);
			_f.AppendBytes(bytes, blen);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public void AppendTStr(string s)
		{
			byte[] bytes;
			int blen;

			if (s.Length > 0x3fffffff)
			{
				LastResult = TXE_TOOLONG;
				return;
			}

			Pack(out bytes, out blen, s, s.Length);
			_f.AppendBytes(bytes, blen);
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}

		public void AppendTChars(TCharVFile f, long pos = 0L, long len = MAXLEN)
		{
			_f.Append(f._f, TX_TMUL(pos), TX_TMUL(len));
			LastResult = _f.res;
			EndOfFile = _f.eof;
		}
		#endregion

		//-------------------------------------------------------------------------
		// True or false equal HChar's
		private static bool EqualTChar(char ch1, char ch2, bool ignoreCase)
		{
			if (!ignoreCase) return ch1 == ch2;
			// Char.ToUpper uses the current culture, so case-insensitive matches can vary with it.
			return Char.ToUpper(ch1) == Char.ToUpper(ch2);
		}

		//-------------------------------------------------------------------------
		public bool FindTChars(ref long at, string s, bool ignoreCase = false, bool matchWord = false)
		{
			int phase, i, match;

			if (at < 0)
			{
				LastResult = TXE_CALLERROR;
				return false;
			}

			int slen = s.Length;
			// An empty pattern reports a match without moving at. Callers that loop on the result
			// must reject empty patterns themselves.
			if (slen == 0) return true;

			char ch;
			if (matchWord)
			{
				// A candidate must have a non-word character after it (at) and before its start
				// (at - slen). A rejected candidate resumes the search from its end, so a
				// candidate overlapping it is not tried.
				while (FindTChars(ref at, s, ignoreCase, false))
				{
					SetTCharPos(at);
					ReadTChar(out ch);
					if (!Char.IsLetterOrDigit(ch))
					{
						SetTCharPos(at-slen);
						ReadPrevTChar(out ch);
						if (!Char.IsLetterOrDigit(ch))
						{
							return true;
						}
					}
				}
				return false;
			}

			match = 0;
			var sch = s[0];

			SetTCharPos(at);
			ReadTChar(out ch);
			// at always points one character past the last character read. On success it is
			// stepped back to mark the end of the match, exclusive. For "abcd" searching "bc" from
			// 0, at returns as 3, and the match starts at at - s.Length = 1.
			at++;

			while (!EndOfFile)
			{
				if (EqualTChar(ch, sch, ignoreCase))
				{
					match++;
					ReadTChar(out ch);
					at++;
					while (true)
					{
						if (match < slen && EqualTChar(ch, s[match], ignoreCase))
						{
							match++;
							ReadTChar(out ch);
							at++;
							continue;
						}
						if (match == slen)
						{
							at--;
							return true;
						}
						// shift the partial match down to the longest prefix that still matches
						phase = 1;
						while (true)
						{
							i = 0;
							while ((phase + i < match) && EqualTChar(s[i], s[phase + i], ignoreCase)) i++;
							if (phase + i == match)
							{
								match -= phase;
								break;
							}
							phase++;
						}
						// When nothing of the partial match survives, the outer loop tests the
						// current ch against s[0] without reading again, so the character that
						// broke the match is not skipped.
						if (match == 0) break;
					}
				}
				else
				{
					ReadTChar(out ch);
					at++;
				}
			}
			return false;
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// at is set to the position preceding the first FROM the end of the file.
		/// Offset by one (-1) from the position of the first HChar of the match in
		/// a forward oriented manner.
		/// </summary>
		public bool FindBackTChars(ref long at, string s, bool ignoreCase = false, bool matchWord = false)
		{
			int phase, i, match, lastpos;

			if (at < 0)
			{
				LastResult = TXE_CALLERROR;
				return false;
			}

			int slen = s.Length;
			if (slen == 0) return true;
			var slast = slen - 1;

			char ch;
			if (matchWord)
			{
				// A rejected candidate resumes the search from its start, so candidates
				// overlapping it are not tried.
				while (FindBackTChars(ref at, s, ignoreCase, false))
				{
					SetTCharPos(at); ReadPrevTChar(out ch);
					if (!Char.IsLetterOrDigit(ch))
					{
						SetTCharPos(at+slen); ReadTChar(out ch);
						if (!Char.IsLetterOrDigit(ch))
						{
							return true;
						}
					}
				}
				return false;
			}

			match = 0;
			lastpos = slast;
			var sch = s[lastpos];

			// On success at is the index of the match's first character. For "abcd" searching "bc"
			// from 4, at returns as 1.
			SetTCharPos(at); ReadPrevTChar(out ch);
			at--;

			while (!EndOfFile)
			{
				if (EqualTChar(ch, sch, ignoreCase))
				{
					match++;
					ReadPrevTChar(out ch); at--;
					while (true)
					{
						if (match < slen && EqualTChar(ch, s[lastpos - match], ignoreCase))
						{
							match++;
							ReadPrevTChar(out ch); at--;
							continue;
						}
						if (match == slen)
						{
							at++;
							return true;
						}
						// shift the partial match down to the longest suffix that still matches
						phase = 1;
						while (true)
						{
							i = 0;
							while ((phase + i < match) && EqualTChar(s[lastpos - i], s[lastpos - (phase + i)], ignoreCase)) i++;
							if (phase + i == match)
							{
								match -= phase;
								break;
							}
							phase++;
						}
						// As in the forward search, the character that broke the match is retested
						// against the last character of s without another read.
						if (match == 0) break;
					}
				}
				else // not ch = sch
				{
					ReadPrevTChar(out ch);
					at--;
				}
			}        // while not eof do
			return false;
		}

		public bool FindTCharsUl(ref long at, string s, bool ignoreCase = false, bool matchWord = false)
		{
			char ch;

			if (at < 0)
			{
				LastResult = TXE_CALLERROR;
				return false;
			}

			int slen = s.Length;
			if (slen == 0)
				return true;

			if (matchWord)
			{
				while (FindTChars(ref at, s, ignoreCase, false))
				{
					SetTCharPos(at);
					ReadTChar(out ch);
					// Unlike FindTChars, the underscore counts as part of a word here, so "a_b"
					// does not contain the whole word "a".
					if (!(Char.IsLetterOrDigit(ch) || (ch == '_')))
					{
						SetTCharPos(at-slen);
						ReadPrevTChar(out ch);
						if (!(Char.IsLetterOrDigit(ch) || (ch == '_')))
						{
							return true;
						}
					}
				}
				return false;
			}
			return FindTChars(ref at, s, ignoreCase, false);
		}

		public bool FindBackTCharsUl(ref long at, string s, bool ignoreCase = false, bool matchWord = false)
		{
			char ch;

			if (at < 0)
			{
				LastResult = TXE_CALLERROR;
				return false;
			}

			int slen = s.Length;
			if (slen == 0) return true;

			if (matchWord)
			{
				while (FindBackTChars(ref at, s, ignoreCase, false))
				{
					SetTCharPos(at); ReadPrevTChar(out ch);
					if (!(Char.IsLetterOrDigit(ch) || (ch == '_')))
					{
						SetTCharPos(at + slen); ReadTChar(out ch);
						if (!(Char.IsLetterOrDigit(ch) || (ch == '_')))
						{
							return true;
						}
					}
				}
				return false;
			}
			return FindBackTChars(ref at, s, ignoreCase, false);
		}

		//-------------------------------------------------------------------------
		public long ReplaceGlobalTChars(string olds, string news, bool ignoreCase = false, bool matchWord = false)
		{
			long at, rc;
			int oldsLen, newsLen;
			byte[] newBytes;

			rc = 0;
			at = 0;
			oldsLen = olds.Length;
			// FindTChars returns true for an empty pattern without moving at, so without this
			// check the loop would never end.
			if (oldsLen == 0) return rc;
			newsLen = news.Length;
			// The replacement is UTF-16 little endian like the stored text. An empty news deletes
			// each match.
			newBytes = Encoding.Unicode.GetBytes(news);
			while (FindTChars(ref at, olds, ignoreCase, matchWord))
			{
				// TX_TMUL gives the BYTE positions in the underlying VFile.
				_f.ReplaceBuf(
					TX_TMUL(at - oldsLen), TX_TMUL(oldsLen),
					newBytes,
					(int)TX_TMUL(newsLen)
					);
				LastResult = _f.res;
				EndOfFile = _f.eof;
				// A failed replace ends the loop and is not counted; LastResult keeps the VFile's
				// code.
				if (LastResult != 0) break;
				at = GetTCharPos();
				rc++;
			}
			return rc;
		}

		//-------------------------------------------------------------------------
		public long ReplaceGlobalTCharsUl(string olds, string news, bool ignoreCase = false, bool matchWord = false)
		{
			long at, rc;
			int oldsLen, newsLen;
			byte[] newBytes;

			rc = 0;
			at = 0;
			oldsLen = olds.Length;
			if (oldsLen == 0) return rc;
			newsLen = news.Length;
			newBytes = Encoding.Unicode.GetBytes(news);
			while (FindTCharsUl(ref at, olds, ignoreCase, matchWord))
			{
				// TX_TMUL gives the BYTE positions in the underlying VFile.
				_f.ReplaceBuf(
					TX_TMUL(at - oldsLen), TX_TMUL(oldsLen),
					newBytes,
					(int)TX_TMUL(newsLen)
					);
				LastResult = _f.res;
				EndOfFile = _f.eof;
				if (LastResult != 0) break;
				at = GetTCharPos();
				rc++;
			}
			return rc;
		}

		//-------------------------------------------------------------------------
		public override string ToString()
		{
			// Check Len was not too big before this called.
			if (TCharLength() >= int.MaxValue) return null;

			// Convert the text as a whole to a .NET string.
			byte[] bytes = _f.ToArray();
			if (bytes == null) return null;
			return Encoding.Unicode.GetString(bytes);
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// Load from a stream; return detected encoding and new instance
		/// </summary>
		public static Tuple<TCharVFile, Encoding> LoadFromStream(Stream source)
		{
			// this will copy the text as a whole
			var file = new TCharVFile(source);
			Encoding detectedEncoding;
			// Normalizes the stream's content to UTF-16 and reports the encoding it found.
			file.Load(out detectedEncoding);
			return new Tuple<TCharVFile, Encoding>(file, detectedEncoding);
		}

		/// <summary>
		/// Load from a file
		/// </summary>
		public void LoadText(string fname, FileShare shareMode = FileShare.Read)
		{
			Encoding detectedEncoding;
			LoadText(fname, out detectedEncoding, shareMode);
		}

		/// <summary>
		/// Load from a file; return detected encoding
		/// </summary>
		public void LoadText(string fname, out Encoding detectedEncoding, FileShare shareMode = FileShare.Read)
		{
			_f.Load(fname, shareMode);
			Load(out detectedEncoding);
		}

		// Try to find a byte-order-mark at the start of the file.  Normalize to UTF16 encoding.
		// If the file does not contain a BOM, fall back to ANSI.
		/// <summary>
		/// Private Load from the VFile, including detecting and normalizing to UTF16/Unicode
		/// encoding
		/// </summary>
		void Load(out Encoding detectedEncoding)
		{
			detectedEncoding = DefaultEncoding;
			LastResult = _f.res;
			EndOfFile = _f.eof;
			// A failed load is passed on unchanged, with the default encoding reported.
			if (LastResult != 0) return;
			_f.Reset();
			byte b;
			long n;
			String tempString;
			byte[] bytes;
			byte b1, b2;
			_f.ReadByte(out b1);
			_f.ReadByte(out b2);
			LastResult = _f.res;
			EndOfFile = _f.eof;
			//-------------------------------------------------------------------------
			// UNICODE/UTF-16 little endian
			if (b1 == 0xff && b2 == 0xfe)
			{
				detectedEncoding = UTF16;
				// The content is already little-endian UTF-16 like the stored text, so only the
				// BOM has to be removed.
				_f.Delete(0, 2);
				LastResult = _f.res;
				EndOfFile = _f.eof;
			}
			//-------------------------------------------------------------------------
			// UNICODE/UTF-16 big endian
			else if (b1 == 0xfe && b2 == 0xff)
			{
				detectedEncoding = UTF16BE;
				n = _f.Length() - 2;
				// The length after the two-byte BOM is rounded down to whole characters, so a
				// trailing odd byte is dropped: 7 bytes in the file give n = 4.
				n = (n / 2) * 2;

				// just give up, too big
				if (n >= int.MaxValue)
				{
					DeleteTChars(0L, TX_MAXLEN);
					LastResult = TXE_TOOLONG;
					return;
				}

				bytes = new byte[n];
				if (bytes == null)
				{
					DeleteTChars(0L, TX_MAXLEN);
					LastResult = TXE_HEAPOVERFLOW; // mem
					return;
				}
				// Reading resumes at byte 2, just past the BOM already consumed by the two
				// ReadByte calls.
				_f.ReadBytes(bytes, (int)n);
				// After this loop n equals bytes.Length, because bytes.Length is even. The
				// ReplaceBuf below uses n as the byte count, so reusing n here would change what
				// gets written.
				for (n = 0; n < bytes.Length; n += 2)
				{
					b = bytes[n];
					bytes[n] = bytes[n + 1];
					bytes[n + 1] = b;
				}
				_f.ReplaceBuf(
					0L, _f.Length(), 
					bytes, 
					(int)n
					);
				LastResult = _f.res;
				EndOfFile = _f.eof;
			}
			//-------------------------------------------------------------------------
			// UTF-8 with BOM, or ANSI
			else
			{
				// UTF8 if BOM, strip it
				if (b1 == 0xef && b2 == 0xbb)
				{
					_f.ReadByte(out b);
					LastResult = _f.res;
					EndOfFile = _f.eof;
					if (b == 0xbf)
					{
						detectedEncoding = UTF8;
						n = _f.Length() - 3;
						// just give up, too big
						if (n >= int.MaxValue)
						{
							DeleteTChars(0L, TX_MAXLEN);
							LastResult = TXE_TOOLONG;
							return;
						}
						bytes = new byte[n];
						if (bytes == null)
						{
							DeleteTChars(0L, TX_MAXLEN);
							LastResult = TXE_HEAPOVERFLOW; // mem
							return;
						}
						// Reading starts at byte 3, right after the three-byte BOM, so the BOM
						// never reaches the converted text.
						_f.ReadBytes(bytes, (int)n);
						tempString = Encoding.UTF8.GetString(bytes);
						bytes = Encoding.Unicode.GetBytes(tempString);
						_f.ReplaceBuf(
							0L, _f.Length(),
							bytes,
							bytes.Length
							);
						LastResult = _f.res;
						EndOfFile = _f.eof;
						// This branch returns early, so it resets here instead of at the end.
						Reset();
						return;
					}
				}

				// ANSI otherwise
				{
					detectedEncoding = ANSI;

					// just give up, too big
					n = _f.Length();
					// Arrays are indexed by int, so content of int.MaxValue bytes or more is
					// cleared rather than half loaded, and LastResult is 16.
					if (n >= int.MaxValue)
					{
						DeleteTChars(0L, TX_MAXLEN);
						LastResult = TXE_TOOLONG;
						return;
					}

					bytes = new byte[n];
					if (bytes == null)
					{
						DeleteTChars(0L, TX_MAXLEN);
						LastResult = TXE_HEAPOVERFLOW; // mem
						return;
					}
					// Detection may have consumed two or three bytes, since an EF BB prefix
					// without BF falls through to here. The read must restart at byte 0 or those
					// first bytes are lost.
					_f.Reset();
					_f.ReadBytes(bytes, (int)n);
					tempString = Encoding.Default.GetString(bytes);
					bytes = Encoding.Unicode.GetBytes(tempString);
					_f.ReplaceBuf(
						0L, _f.Length(),
						bytes,
						bytes.Length
						);
					LastResult = _f.res;
					EndOfFile = _f.eof;
				}
			}
			Reset();
		}

		/// <summary>
		/// Save to a new memory stream
		/// </summary>
		public Stream Save(Encoding encoding)
		{
			Reset();
			string s = ToString();

			if (s == null)
			{
				// Unlike SaveText, which sets LastResult to 16, this method reports oversized
				// content by throwing.
				throw new InternalBufferOverflowException("The file could not be saved due to its size exceeding memory constraints");
			}

			// Write the data with the specified encoding.
			var ms = new MemoryStream(encoding.GetByteCount(s));
			// leaveOpen is true so disposing the writer flushes it without closing ms, which is
			// returned. The writer emits the encoding's preamble first, so ms may grow past its
			// initial capacity.
			using (var sw = new StreamWriter(ms, encoding, TXF_NOTIFYIMM, true))
			{
				sw.Write(s);
			}
			// Rewound so the caller reads from the start; the caller owns the stream.
			ms.Position = 0;

			return ms;
		}

		/// <summary>
		/// Save to a file
		/// </summary>
		public void SaveText(string fname, bool replacefile = true, Encoding encoding = null, bool useBOM = true)
		{
			Reset();
			if (String.IsNullOrEmpty(fname))
			{
				LastResult = TXE_ILLEGALNAME;
				return;
			}
			if (encoding == null)
			{
				encoding = DefaultEncoding;
			}
			if (!useBOM)
			{
				// Encoding has no == overload, so only the shared static instances are swapped for
				// BOM-less ones. An equivalent encoding created elsewhere keeps its preamble.
				if (encoding == Encoding.Unicode)
				{
					encoding = new UnicodeEncoding(false, false);
				}
				else if (encoding == Encoding.BigEndianUnicode)
				{
					encoding = new UnicodeEncoding(true, false);
				}
				else if (encoding == Encoding.UTF8)
				{
					encoding = new UTF8Encoding(false);
				}
			}
			if (!replacefile)
			{
				if (File.Exists(fname))
				{
					LastResult = TXE_ALREADYEXISTS; // dup
					return;
				}
			}

			string s;
			try
			{
				// Convert the VFile's content to a string
				s = ToString();

				if (s == null)
				{
					LastResult = TXE_TOOLONG; // Too big.
				}
				else
				{
					File.WriteAllText(fname, s, encoding);
				}
			}
			catch (Exception e)
			{
				s = e.Message;
				// Any exception from writing, such as access or path errors, ends up as this
				// single code.
				LastResult = TXE_NOTDONE; // open - reused for IO errors
			}
		}

		public string Status()
		{
			return $"res={LastResult}, eof={EndOfFile}, radix={_radix}, curpos={GetTCharPos()}, length={TCharLength()}  Vfile status: {_f.Status()}";
		}
	}
}
