using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Utility {
	public class SourceCodeStream {
		public SourceCodeStream() {
			SetPrettyFormatting(true);
		}

		public const int TX_MAXLEN = Int32.MaxValue; // 2^31-1 = 2147483647
													// TQuickText return codes, and one local return code:
		public const int TXE_DONE = 0; // Operation successful.
		public const int TXE_NOTDONE = 1; // Operation not successful.
		public const int TXE_CALLERROR = 2; // Invalid call to function, such as invalid parameter.
		public const int TXE_CONTEXTERROR = 3; // Function not valid in current context, such as TXSuccess() when stream not open.
		public const int TXE_READONLY = 4; // A write operation was attempted on a read-only stream.
		public const int TXE_HEAPOVERFLOW = 5; // Operation would cause stream to exceed maximum length / heap.
		public const int TXE_ALREADYEXISTS = 6; // Operation failed because a file with that name already exists.
		public const int TXE_ALREADYOPEN = 7; // Specified file is already open, possibly by another programmer.
		public const int TXE_ILLEGALDRIVE = 8; // Device specified when -none- should have been specified.
		public const int TXE_ILLEGALPATH = 9; // Operation not valid for specified directory.
		public const int TXE_ILLEGALNAME = 10; // Invalid filename.
		public const int TXE_ILLEGALFILE = 11; // Operation not valid for specified file, such as creating a directory with name of an existing file.
		public const int TXE_UNKNOWNDRIVE = 12; // Specified device is not valid.
		public const int TXE_UNKNOWNPATH = 13; // Specified path is not valid.
		public const int TXE_NOTFOUND = 14; // Specified item not found.
		public const int TXE_DISKFULL = 15; // No more disk space to create/expand file/directory.
		public const int TXE_TOOLONG = 16; // Full path name is longer than MAXPATH, usually 257 characters.
		public const int TXE_NOPERMISSION = 17; // Operation not permitted. Additional permissions might be necessary.
		public const int TXE_NOTSUPPORTED = 18; // Operation not supported.
		public const int TXE_NOTIMPLEMENTED = 19; // Function not implemented.
		public const int TXE_TOOMANYFILES = 20; // Too many files found matching specified file spec.
		public const int TXE_DEVICEOFF = 21; // Device off or door open.
		public const int TXE_DISKPARITYERROR = 22; // Disk-related hardware error.
		public const int TXE_HARDWAREERROR = 23; // Some other hardware-related error.
		public const int TXE_NETWORKERROR = 24; // Network error.
												// These constants are derived from DOS errors and might not apply to non-Windows platforms
		public static readonly Encoding DefaultEncoding = Encoding.Unicode;

		private readonly StringBuilder _sb = new StringBuilder();
		private bool _prettyFormatting = true;
		private int _blockIndent = 0;
		private string _eol;
		private int _curpos = 0;
		private int _res = 0;
		private bool _eof = false;

		private static void ClipPos(ref int pos, int length) {
			if (pos > length) {
				pos = length;
			}
		}

		/// <summary>
		/// pos is clipped first so that length - pos can never be negative. For example, with
		/// length 10, pos 12 and len 5, the result is pos 10 and len 0.
		/// </summary>
		private static void ClipPosLen(ref int pos, ref int len, int length) {
			if (pos > length) {
				pos = length;
			}
			if (len > length - pos) {
				len = length - pos;
			}
		}

		public int Result() {
			return _res; 
		}

		/// <summary>
		/// The cursor is reset before the buffer is emptied. Position 0 is valid for any length, so
		/// this order never clamps.
		/// </summary>
		public void Clear() {
			SetPos(0);
			_sb.Clear();
			_blockIndent = 0;
		}

		/// <summary>
		/// Copies from another stream and adds the text at the end of this one, not at the cursor.
		/// Negative pos or len only sets TXE_CALLERROR.
		/// </summary>
		public void Append(SourceCodeStream strm, int pos = 0, int len = Int32.MaxValue) {
			if (pos < 0 || len < 0) {
				_res = TXE_CALLERROR;
				return;
			}
			ClipPosLen(ref pos, ref len, strm._sb.Length);
			if (len == 0) {
				return;
			}
			Append(strm._sb.ToString(pos, len));
		}

		public void Insert(int pos, string s) {
			SetPos(pos);
			Insert(s);
		}

		/// <summary>
		/// Inserts at the cursor and moves the cursor past the inserted text, whereas every Append
		/// moves the cursor to the end.
		/// </summary>
		public void Insert(string s) {
			_sb.Insert(_curpos, s);
			_curpos = _curpos + s.Length;
			_res = TXE_DONE;
			_eof = false;
		}

		public int GetPos() {
			return _curpos;
		}

		public void SetPos(int pos) {
			if (pos < 0) {
				_res = TXE_CALLERROR;
				return;
			}
			// A position beyond the end is clamped to the length, so the cursor always stays
			// within 0..Length.
			ClipPos(ref pos, _sb.Length);
			_curpos = pos;
			_res = TXE_DONE;
			_eof = false;
		}

		private bool Eof() {
			return (_curpos >= _sb.Length);
		}

		private bool Bof() {
			return (_curpos <= 0);
		}

		public int Length() {
			return _sb.Length;
		}

		// assumes we don't need to worry about case insensitivity in other languages
		private static bool EqualTChar(char ch1, char ch2, bool ignoreCase) {
			// Uses Char.ToUpper with the current culture, so folding follows that culture's rules.
			return ignoreCase ? Char.ToUpper(ch1) == Char.ToUpper(ch2) : ch1 == ch2;
		}

		private void ReadChar(out char ch) {
			if (_curpos >= _sb.Length) {
				ch = '\0';
				_eof = true;
				return;
			}
			ch = _sb[_curpos++];
			_eof = false;
		}

		private void ReadPrevChar(out char ch) {
			if (_curpos <= 0) {
				ch = '\0';
				_eof = true;
				return;
			}
			ch = _sb[--_curpos];
			_eof = false;
		}

		/*
		Boyer-Moore style search without lookup table
		*/
		/// <summary>
		/// gets the stream position where the found text begins.
		/// </summary>
		/// <param name="at">starting stream position.
		/// searches backward from here and off the beginning of the stream.
		/// will be the found text stream position if found.</param>
		/// <param name="s">text to be found</param>
		/// <param name="ignoreCase">true if case folding is to be performed on s and the streamtext.</param>
		/// <param name="matchWord">true if the found text must be a word,
		/// i.e. have non-word chars before and after.</param>
		/// <returns>true if the text was found, false otherwise</returns>
		public bool FindBack(ref int at, string s, bool ignoreCase = false, bool matchWord = false) {
			// Searches backward for s so that the match ends before position at, and leaves the
			// cursor moved as a side effect. On success at becomes the index of the first matched
			// character. The pattern is compared from its last character toward its first, since
			// the stream is read in reverse.
			int i, q, C, p;

			if (at < 0) {
				_res = TXE_CALLERROR;
				return false;
			}

			char ch;
			int P = s.Length; // Patternlength
			if (P == 0) {
				// An empty pattern counts as found at the unchanged position, and _res is left as
				// it was.
				return true;
			}
			if (matchWord) {
				// Each non-word hit restarts the plain search from that hit's start, so later
				// candidates lie further toward the beginning.
				while (FindBack(ref at, s, ignoreCase, false)) {
					// the string was found, now check for wordness
					SetPos(at);
					// At the start of the stream ReadPrevChar yields '\0', which is not a letter
					// or digit, so a match at position 0 passes the left boundary test. ReadChar
					// does the same at the end of the stream.
					ReadPrevChar(out ch);
					if (!Char.IsLetterOrDigit(ch)) {
						SetPos(at + P);
						ReadChar(out ch);
						if (!Char.IsLetterOrDigit(ch)) {
							return true;
						}
					}
				}
				return false;
			}
			// Boyer-Moore algorithm
			C = 0; // Number of characters matched in pattern
			// shift= number of chars to move forward on mismatch
			// if mismatch after matching i>0 chars in s, shift = len(s)-i
			p = P - 1; // index into s
			char ptr = s[p];
			SetPos(at);
			ReadPrevChar(out ch);
			// at is kept one past the index of the character just read, so each backward read is
			// paired with a decrement.
			at--;
			while (!_eof) {
				if (EqualTChar(ch, ptr, ignoreCase)) {
					// First char has matched
					C++;
					ReadPrevChar(out ch);
					at--;
					do {
						// While dataChar is in s, read
						while (C < P && EqualTChar(ch, s[p - C], ignoreCase)) {
							C++;
							ReadPrevChar(out ch);
							at--;
						}
						if (C == P) {
							// The last read went one character before the match, so stepping
							// forward by one lands on its first character.
							at++;
							return true; // pattern found
						}
						// Find shift depending on length of match
						// Check for longest directly overlying suffix and prefix 
						i = 1;
						while (true) {
							// check for match on substring of len i
							for (q = 0; i + q < C && EqualTChar(s[p - q], s[p - (i + q)], ignoreCase); q++) {
								;
							}
							if (i + q == C) {
								/* we got a match on a substring of what we already matched */
								C = C - i;
								break;
							}
							/* try for match on a smaller substring */
							i++;
						}
					} while (C != 0);
				} else {
					ReadPrevChar(out ch);
					at--;
				}
			}

			// 'no match, Wrap up routine
			return false;
		}

		/// <summary>
		/// Deletes from the current stream position to the end of the stream.
		/// </summary>
		public void Truncate() {
			// Relies on the cursor staying within 0..Length, which SetPos, Insert and the Append
			// methods keep.
			_sb.Remove(_curpos, _sb.Length - _curpos);
			_res = TXE_DONE;
		}

		public override string ToString() {
			return _sb.ToString();
		}

		public void Append(char ch) {
			_sb.Append(ch);
			_curpos = _sb.Length;
			_res = TXE_DONE;
			_eof = false;
		}

		public void Append(string s) {
			_sb.Append(s);
			_curpos = _sb.Length;
			_res = TXE_DONE;
			_eof = false;
		}

		public void Append(string s1, params string[] s2) {
			_sb.Append(s1);
			foreach (string s in s2) {
				_sb.Append(s);
			}
			_curpos = _sb.Length;
			_res = TXE_DONE;
			_eof = false;
		}

		public void Append(int i) {
			_sb.Append(i);
			_curpos = _sb.Length;
			_res = TXE_DONE;
			_eof = false;
		}

		public void Append(double d) {
			// Writes seven decimals with '.' as the separator regardless of the current culture.
			_sb.AppendFormat(CultureInfo.InvariantCulture, "{0:f07}", d);
			_curpos = _sb.Length;
			_res = TXE_DONE;
			_eof = false;
		}

		public void Append(double d, int prec) {
			// prec is appended to "f0", so prec 3 gives "f03" and prec 12 gives "f012". Both mean
			// that many decimals.
			_sb.AppendFormat(CultureInfo.InvariantCulture, "{0:f0" + prec + "}", d);
			_curpos = _sb.Length;
			_res = TXE_DONE;
			_eof = false;
		}

		public void Append(bool b) {
			Append(b ? "true" : "false");
		}

		/// <summary>
		/// Saves the stream contents to a file using the specified encoding (or the default encoding if one is not specified).
		/// This method assumes the stream does not already contain the appropriate byte order mark, if one is called for by the
		/// specified encoding, and so does not save a byte order mark. If the stream already contains a byte order mark,
		/// the write operation will likely fail.
		/// </summary>
		/// <param name="fname">file name to save to</param>
		/// <param name="replacefile">whether or not to replace the file if it already exists</param>
		/// <param name="encoding">optional encoding to save in</param>
		public void WriteFile(string fname, bool replacefile = true, Encoding encoding = null) {
			// A missing name throws instead of setting _res. All write failures are reported only
			// as TXE_NOTDONE.
			if (String.IsNullOrEmpty(fname)) {
				throw new ArgumentNullException(nameof(fname));
			}
			if (encoding == null) {
				encoding = DefaultEncoding;
			}
			if (!replacefile) {
				if (File.Exists(fname)) {
					_res = TXE_ALREADYEXISTS;
					return;
				}
			}
			try {
				File.WriteAllText(fname, _sb.ToString(), encoding);
				_res = TXE_DONE;
			} catch (Exception) {
				_res = TXE_NOTDONE;
			}
		}

		/// <summary>
		/// Asynchronously saves the stream contents to a file using the specified encoding (or the default encoding if one is not specified).
		/// This method assumes the stream does not already contain the appropriate byte order mark, if one is called for by the
		/// specified encoding, and so does not save a byte order mark. If the stream already contains a byte order mark,
		/// the write operation will likely fail.
		/// </summary>
		/// <param name="fname">file name to save to</param>
		/// <param name="replacefile">whether or not to replace the file if it already exists</param>
		/// <param name="encoding">optional encoding to save in</param>
		public async Task WriteFileAsync(string fname, bool replacefile = true, Encoding encoding = null) {
			if (String.IsNullOrEmpty(fname)) {
				throw new ArgumentNullException(nameof(fname));
			}
			if (encoding == null) {
				encoding = DefaultEncoding;
			}
			if (!replacefile) {
				if (File.Exists(fname)) {
					_res = TXE_ALREADYEXISTS;
					return;
				}
			}
			try {
				// FileMode.Create truncates any existing file. useAsync lets WriteAsync run
				// without blocking a thread.
				using (var fs = new FileStream(fname, FileMode.Create, FileAccess.Write, FileShare.None,
					bufferSize: 4096, useAsync: true)) // necessary in order to get async behavior, and higher buffer size probably gives better performance for larger files
				using (var stream = new StreamWriter(fs, encoding)) {
					await stream.WriteAsync(_sb.ToString());
					_res = TXE_DONE;
				}
			} catch (Exception) {
				_res = TXE_NOTDONE;
			}
		}

		public bool GetPrettyFormatting() {
			return _prettyFormatting;
		}

		public void SetPrettyFormatting(bool prettyFormatting) {
			_prettyFormatting = prettyFormatting;
			// With pretty formatting off, EOL, NEWL and Indent all produce empty strings, so
			// output runs on one line.
			_eol = _prettyFormatting ? "\r\n" : String.Empty;
		}

		public int GetBlockIndent() {
			return _blockIndent;
		}

		public void SetBlockIndent(int blockIndent) {
			_blockIndent = blockIndent;
		}

		/// <summary>
		/// The depth is raised before Indent is called, so the line after the token is indented one
		/// level deeper. At depth 1 this returns "{\r\n\t\t".
		/// </summary>
		public string BeginBlock(string beginToken = "{") {
			string s = beginToken;
			_blockIndent++;
			if (_prettyFormatting) {
				s += EOL();
				s += Indent();
			}
			return s;
		}

		/// <summary>
		/// Removes a trailing tab only when formatting is on and the character just before the
		/// cursor is a tab. The cursor moves back with it.
		/// </summary>
		public void CondRemovePrevTab() {
			if (_prettyFormatting && _curpos > 0 && _sb[_curpos - 1] == '\t') {
				_sb.Remove(--_curpos, 1);
			}
		}

		public string EndBlock(string endToken = "}") {
			// The depth is lowered before NEWL, so the following line uses the outer indentation.
			// An EndBlock without a matching BeginBlock makes the depth negative, and Indent then
			// throws when it builds the tab string.
			_blockIndent--;
			if (_prettyFormatting) {
				if (!Bof()) {
					// remove a tab, if there is one
					if (_sb[_curpos - 1] == '\t') {
						_sb.Remove(--_curpos, 1);
					}
				}
				return endToken + NEWL();
			}
			return endToken;
		}

		public string Indent() {
			if (!_prettyFormatting) {
				return String.Empty;
			}
			return new String('\t', _blockIndent);
		}

		public string EOL() {
			return _eol;
		}

		public string NEWL() {
			if (!_prettyFormatting) {
				return String.Empty;
			}
			return EOL() + Indent();
		}
	}
}
