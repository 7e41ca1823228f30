using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EvmeDex.Platform.Utility {
    public static partial class Util {
		/// <summary>
		/// All of these colours are opaque, because FromArgb with three components sets alpha to
		/// 255.
		/// </summary>
		public static readonly Color HDIE_DOCPREV_ANSWER_COLOR_DEFAULT                  = Color.FromArgb  (  0,   0, 255);
		public static readonly Color HDIE_DOCPREV_MODIFIABLE_COLOR_DEFAULT              = Color.FromArgb  (  0, 128,   0);
		public static readonly Color HDIE_DOCPREV_MODIFIED_COLOR_DEFAULT                = Color.FromArgb(128,   0, 128);
		public static readonly Color HDIE_DOCPREV_UNANSWERED_COLOR_DEFAULT              = Color.FromArgb(255,   0,   0);
		public static readonly Color HDIE_COMPARISON_INSERTED_COLOR_DEFAULT             = Color.FromArgb(  0, 128,   0);
		public static readonly Color HDIE_COMPARISON_DELETED_COLOR_DEFAULT              = Color.FromArgb(255,   0,   0);
		/// <summary>
		/// Twenty "R,G,B" strings, five per level, at the offsets shown in the margin comments. All
		/// four levels hold the same text colours by default.
		/// </summary>
		public static readonly string[] HDIE_TEXT_TEMPLATE_COLOR_TIERED_DEFREGSTR       = new string[] {
//        0=Closing bracket text, 128=Prompt text, 192=Opening bracket text, 1/64=Selected field bracket text
/* 0*/    "0,128,0",    "128,0,128",  "192,0,0",    "128,128,0",  "255,128,128", // Level 1
/* 5*/    "0,128,0",    "128,0,128",  "192,0,0",    "128,128,0",  "255,128,128", // Level 2
/*10*/    "0,128,0",    "128,0,128",  "192,0,0",    "128,128,0",  "255,128,128", // Level 3
/*15*/    "0,128,0",    "128,0,128",  "192,0,0",    "128,128,0",  "255,128,128", // Level 4
            };
		/// <summary>
		/// Background counterparts of the tiered text colours, with the same 20-slot layout. They
		/// are all white by default.
		/// </summary>
		public static readonly string[] HDIE_TEXT_TEMPLATE_COLOR_TIERED_B_DEFREGSTR     = new string[] {
//        0=Closing bracket highlght, 128=Prompt highlght, 192=Opening bracket highlght, 1/64=Selected field highlght
/* 0*/  "255,255,255",  "255,255,255", "255,255,255",  "255,255,255", "255,255,255", // Level 1
/* 5*/  "255,255,255",  "255,255,255", "255,255,255",  "255,255,255", "255,255,255", // Level 2
/*10*/  "255,255,255",  "255,255,255", "255,255,255",  "255,255,255", "255,255,255", // Level 3
/*15*/  "255,255,255",  "255,255,255", "255,255,255",  "255,255,255", "255,255,255", // Level 4
            };
		/// <summary>
		/// Same 20-slot layout and values as the tiered text table, but the rows carry no level
		/// labels.
		/// </summary>
		public static readonly string[] HDIE_TEXT_TEMPLATE_COLOR_SEQUENTIAL_DEFREGSTR  = new string[] {
//        0=Closing bracket text, 128=Prompt text, 192=Opening bracket text, 1/64=Selected field bracket text
/* 0*/    "0,128,0",    "128,0,128",  "192,0,0",    "128,128,0",  "255,128,128",
/* 5*/    "0,128,0",    "128,0,128",  "192,0,0",    "128,128,0",  "255,128,128",
/*10*/    "0,128,0",    "128,0,128",  "192,0,0",    "128,128,0",  "255,128,128",
/*15*/    "0,128,0",    "128,0,128",  "192,0,0",    "128,128,0",  "255,128,128",
            };
		/// <summary>
		/// Unlike the other three tables, the shades change from slot to slot here, so reordering
		/// entries changes which slot gets which background.
		/// </summary>
		public static readonly string[] HDIE_TEXT_TEMPLATE_COLOR_SEQUENTIAL_B_DEFREGSTR = new string[] {
//        0=Closing bracket highlght, 128=Prompt highlght, 192=Opening bracket highlght, 1/64=Selected field highlght
/* 0*/  "255,255,255",  "255,255,255", "255,255,255",  "255,255,255", "255,255,192",
/* 5*/  "255,255,192",  "255,255,192", "255,255,192",  "255,255,192", "192,255,255",
/*10*/  "192,255,255",  "192,255,255", "192,255,255",  "192,255,255", "255,192,255",
/*15*/  "255,192,255",  "255,192,255", "255,192,255",  "255,192,255", "255,192,255",
            };
		/// <summary>
		/// DEF_FIELD_COLORS, DEF_FIELD_B_COLORS, DEF_PROCESS_FIELD, DEF_FIELD_BEGIN_TEXT and
		/// DEF_FIELD_END_TEXT each hold six entries. Growing one without the others leaves them
		/// with different lengths.
		/// </summary>
		public static readonly Color[] DEF_FIELD_COLORS   = new Color[(int)HDPrettyTplFieldType.FieldTypeCnt] {
			Color.FromArgb(0, 0, 255), Color.FromArgb(152, 0, 200), Color.FromArgb(0, 128, 0), Color.FromArgb(0, 128, 0), Color.FromArgb(180, 0, 0), Color.FromArgb(0, 0, 255),
        };
		public static readonly Color[] DEF_FIELD_B_COLORS = new Color[(int)HDPrettyTplFieldType.FieldTypeCnt] {
			Color.FromArgb(255, 255, 255), Color.FromArgb(255, 255, 255), Color.FromArgb(255, 255, 255), Color.FromArgb(255, 255, 255), Color.FromArgb(255, 255, 255), Color.FromArgb(255, 255, 255),
        };
        public static readonly string[]	CLR_SCHEME_NAMES   = new string[(int)HDClrScheme.ClrSchemeCnt] { "regular", "nested", "sequential" };
		public static readonly bool[]	DEF_PROCESS_FIELD  = new bool[(int)HDPrettyTplFieldType.FieldTypeCnt] { true, true, true, true, true, false };
        public static readonly string[]	DEF_FIELD_BEGIN_TEXT = new string[(int)HDPrettyTplFieldType.FieldTypeCnt] { "[", "[", "[", "][", "[", "[" };
        public static readonly string[]	DEF_FIELD_END_TEXT = new string[(int)HDPrettyTplFieldType.FieldTypeCnt] { "]", "]", "]", "][", "]", "]" };
        public static readonly string[] ANNOT_TYPE_NAMES   = {"Footnote", "Endnote"};
		public static readonly string[] ANNOT_STYLE_NAMES  = {"Numbers",  "Letters"};

        public static DATE_REDISPLAY_OPT DateRedisplayOpt = DATE_REDISPLAY_OPT.REDISPLAY_DATE_ROLLOVER;

        /// <summary>
        /// Nine tolerances, from 1e-05 at index 0 down to 1e-13 at index 8.
        /// </summary>
        public static readonly double[] HdFloatFudgeFactors = new double[9] {
			1e-05, 1e-06, 1e-07, 1e-08, 1e-09, 1e-10, 1e-11, 1e-12, 1e-13
        };

        /// <summary>
        /// Holds 10^n for n = 0..8. An index above 8 throws IndexOutOfRangeException.
        /// </summary>
        public static readonly int[] PowTenTable = new int[9] {
			1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000
        };
        /// <summary>
        /// Read once, when the class is first initialised. Later changes to the setting are not
        /// seen by this process.
        /// </summary>
        public static readonly bool UseHptForms = GetHDRegBool("Internal", "Use HPT forms", false);

        /// <summary>
        /// True only when the entry assembly's file name, without extension, is TestEngine,
        /// ignoring case. GetEntryAssembly can return null (for example under an unmanaged host),
        /// and the empty fallback then makes this false.
        /// </summary>
        public static readonly bool UsingTestApp = Path.GetFileNameWithoutExtension(
			Assembly.GetEntryAssembly()?.Location ?? string.Empty
		).Equals("TestEngine", StringComparison.OrdinalIgnoreCase);

        #region ANSI/UTF-16 switchable text handling

		/// <summary>
		/// On .NET Framework, Encoding.Default is the machine's active ANSI code page. ANSI text
		/// saved on one machine may therefore decode differently on another.
		/// </summary>
		public static readonly Encoding ANSI =
			Encoding.Default;
		/// <summary>
		/// Encoding.Unicode is little-endian UTF-16 with a BOM preamble. The UTF16BE and UTF8
		/// instances below also carry a BOM preamble.
		/// </summary>
		public static readonly Encoding UTF16 =
			Encoding.Unicode;
		public static readonly Encoding UTF16BE =
			Encoding.BigEndianUnicode;
		public static readonly Encoding UTF8 =
			Encoding.UTF8;

		public static readonly Encoding DefaultEncoding =
			UTF16; // this setting is for future compatibility. We want to make UTF8 our default after we get some testing under our belt

		/// <summary>
		/// Maps an encoding name, compared with EqualStrI, to a TextFileEncoding and a BOM flag.
		/// Names without a NOBOM suffix mean a BOM, and ANSI never has one. On null, empty or
		/// unknown input, both ref values are left as they were and false is returned.
		/// </summary>
		public static bool StrToTextFileEncoding(ref TextFileEncoding encoding, ref bool useBOM, string s) {
			if (string.IsNullOrEmpty(s))
				return false;

			if (EqualStrI(s, "ANSI") || EqualStrI(s, "windows-1252")) {
				encoding = TextFileEncoding.TFE_ANSI;
				useBOM = false;
			}
			else if (EqualStrI(s, "UTF-16") || EqualStrI(s, "UTF16") ||
				EqualStrI(s, "UTF-16-BOM") || EqualStrI(s, "UTF16BOM") ||
				EqualStrI(s, "UTF-16LE") || EqualStrI(s, "UTF16LE") ||
				EqualStrI(s, "UTF-16LE-BOM") || EqualStrI(s, "UTF16LEBOM")) {
				encoding = TextFileEncoding.TFE_UTF16;
				useBOM = true;
			}
			else if (EqualStrI(s, "UTF-16-NOBOM") || EqualStrI(s, "UTF16NOBOM") ||
				EqualStrI(s, "UTF-16LE-NOBOM") || EqualStrI(s, "UTF16LENOBOM")) {
				encoding = TextFileEncoding.TFE_UTF16;
				useBOM = false;
			}
			else if (EqualStrI(s, "UTF-16BE") || EqualStrI(s, "UTF16BE") ||
				EqualStrI(s, "UTF-16BE-BOM") || EqualStrI(s, "UTF16BEBOM")) {
				encoding = TextFileEncoding.TFE_UTF16BE;
				useBOM = true;
			}
			else if (EqualStrI(s, "UTF-16BE-NOBOM") || EqualStrI(s, "UTF16BENOBOM")) {
				encoding = TextFileEncoding.TFE_UTF16BE;
				useBOM = false;
			}
			else if (EqualStrI(s, "UTF-8") || EqualStrI(s, "UTF8") ||
				EqualStrI(s, "UTF-8-BOM") || EqualStrI(s, "UTF8BOM")) {
				encoding = TextFileEncoding.TFE_UTF8;
				useBOM = true;
			}
			else if (EqualStrI(s, "UTF-8-NOBOM") || EqualStrI(s, "UTF8NOBOM") ||
				EqualStrI(s, "UTF-8N") || EqualStrI(s, "UTF8N")) {
				encoding = TextFileEncoding.TFE_UTF8;
				useBOM = false;
			}
			else
				return false;

			return true;
		}

		/// <summary>
		/// Returns text from a text file byte array.
		/// </summary>
		/// <param name="text">The text file byte array.</param>
		/// <param name="len">The number of bytes in the text file.</param>
		/// <param name="detectedEncoding">Outputs the detected encoding, as described by <see cref="TextFileEncoding"/>.</param>
		/// <returns>A string containg the text from the byte array.</returns>
		public static string TextFileBytesToTStr(byte[] text, int len, out TextFileEncoding detectedEncoding)
		{
			// len must not exceed text.Length, or the GetString calls below throw. A negative len
			// falls through every check and gives an empty string with ANSI reported.
			if (text == null || len == 0)
			{
				detectedEncoding = TextFileEncoding.TFE_UTF16; // just a default
				return string.Empty;
			}

			// Check for UTF-8 BOM (normally 0xEF 0xBB 0xBF), skip it when converting if we find it
			if (len >= 3 && text[0] == 0xEF && text[1] == 0xBB && text[2] == 0xBF)
			{
				detectedEncoding = TextFileEncoding.TFE_UTF8;
				return len == 3 ? string.Empty : UTF8.GetString(text, 3, len - 3);
			}

			// Check for UTF-16LE BOM (normally 0xFF 0xFE), skip it when converting if we find it
			if (len >= 2 && text[0] == 0xFF && text[1] == 0xFE)
			{
				detectedEncoding = TextFileEncoding.TFE_UTF16;
				// Example: 7 bytes after a BOM check give (7 - 2) / 2 * 2 = 4 bytes decoded, and
				// the odd trailing byte is dropped.
				len = (len - 2) / 2 * 2; // make sure the source is evenly divisible by the size of a Unicode (2-byte) character
				return len == 0 ? string.Empty : UTF16.GetString(text, 2, len);
			}

			// Check for UTF-16BE BOM (normally 0xFE 0xFF), skip it when converting if we find it
			if (len >= 2 && text[0] == 0xFE && text[1] == 0xFF)
			{
				detectedEncoding = TextFileEncoding.TFE_UTF16BE;
				len = (len - 2) / 2 * 2; // make sure the source is evenly divisible by the size of a Unicode (2-byte) character
				return len == 0 ? string.Empty : UTF16BE.GetString(text, 2, len);
			}

			// No BOM detected, assume ANSI
			detectedEncoding = TextFileEncoding.TFE_ANSI;
			// Anything without one of these BOMs is decoded with the system ANSI code page. This
			// includes BOM-less UTF-8 and UTF-16.
			return len > 0 ? ANSI.GetString(text, 0, len) : string.Empty;
		}

		/// <summary>
		/// Returns text from a text file byte array.
		/// </summary>
		/// <param name="text">The text file byte array.</param>
		/// <param name="len">The number of bytes in the text file.</param>
		/// <returns>A string containing the text from the byte array.</returns>
		public static string TextFileBytesToTStr(byte[] text, int len)
		{
			TextFileEncoding dummy;
			return TextFileBytesToTStr(text, len, out dummy);
		}

		/// <summary>
		/// Returns an Encoding whose preamble matches useBOM. The shared UTF16, UTF16BE and UTF8
		/// instances carry a BOM preamble, so the no-BOM cases build fresh instances. ANSI ignores
		/// useBOM, and unknown values fall back to ANSI.
		/// </summary>
		public static Encoding GetEncoding(TextFileEncoding encoding, bool useBOM = true)
		{
			switch (encoding)
			{
				case TextFileEncoding.TFE_ANSI:
					return ANSI;
				case TextFileEncoding.TFE_UTF16:
					// UnicodeEncoding(bigEndian, byteOrderMark): (false, false) is little-endian
					// with no preamble.
					return useBOM ? UTF16 : new UnicodeEncoding(false, false);
				case TextFileEncoding.TFE_UTF16BE:
					return useBOM ? UTF16BE : new UnicodeEncoding(true, false);
				case TextFileEncoding.TFE_UTF8:
					return useBOM ? UTF8 : new UTF8Encoding(false);
				default:
					return ANSI;
			}
		}

		/// <summary>
		/// Returns a byte array built from a string.
		/// To prevent storing the BOM, set useBOM to false.
		/// </summary>
		/// <param name="text">The text to be converted to a byte array.</param>
		/// <param name="encoding">The text encoding of the resulting byte array.</param>
		/// <param name="useBOM">When encoding is set to TFE_UTF16, TFE_UTF16BE, or TFE_UTF8, useBOM will determine whether to begin the array with a BOM.</param>
		/// <returns>A byte array containing the text.</returns>
		public static byte[] TStrToTextFileBytes(string text, TextFileEncoding encoding, bool useBOM = true)
		{
			if (string.IsNullOrEmpty(text))
			{
				return new byte[0];
			}
			return GetEncoding(encoding, useBOM).GetBytes(text);
		}

		/// <summary>
		/// Returns text from a text file.
		/// </summary>
		/// <param name="filePath">The full file path.</param>
		/// <param name="text">If LoadTextFile returns true, text contains the text file's contents. If LoadTextFile returns false, text is set to string.Empty.</param>
		/// <param name="detectedEncoding">Outputs the detected encoding, as described by <see cref="TextFileEncoding"/>.</param>
		/// <returns>True if the text file was loaded, otherwise false.</returns>
		public static bool LoadTextFile(string filePath, out string text, out TextFileEncoding detectedEncoding)
		{
			byte[] b = null;
			text = string.Empty;
			// The out values are set before any early return. On failure the caller always gets
			// empty text and the UTF-16 default.
			detectedEncoding = TextFileEncoding.TFE_UTF16; // just a default

			if (string.IsNullOrEmpty(filePath))
			{
				return false;
			}

			try
			{
				// Every exception (missing file, denied access, bad path) is swallowed and
				// reported only as false.
				b = File.ReadAllBytes(filePath);
				text = TextFileBytesToTStr(b, b.Length, out detectedEncoding);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns text from a text file.
		/// </summary>
		/// <param name="filePath">The full file path.</param>
		/// <param name="text">If LoadTextFile returns true, text contains the text file's contents. If LoadTextFile returns false, text is set to string.Empty.</param>
		/// <returns>True if the text file was loaded, otherwise false.</returns>
		public static bool LoadTextFile(string filePath, out string text)
		{
			TextFileEncoding dummy;
			return LoadTextFile(filePath, out text, out dummy);
		}

		/// <summary>
		/// Saves a string to a file, using whatever text encoding is most suited to the string
		/// </summary>
		/// <param name="filePath">The full file path where the string will be written.</param>
		/// <param name="text">The string to be written to disk.</param>
		/// <returns>True if the string was written, otherwise false.</returns>
		public static bool SaveTextFileAuto(string filePath, string text) {
			if (string.IsNullOrEmpty(filePath))
			{
				return false;
			}

			try
			{
				// Uses ANSI when IsAnsiOnly(text) is true, otherwise UTF-16 LE. File.WriteAllText
				// writes the given encoding's preamble, so the UTF-16 file gets a BOM.
				File.WriteAllText(filePath, text ?? string.Empty, IsAnsiOnly(text) ? ANSI : UTF16);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Saves a string to a file, with the format of your choice
		/// </summary>
		/// <param name="filePath">The full file path where the string will be written.</param>
		/// <param name="text">The string to be written to disk.</param>
		/// <param name="encoding">The format of the file on disk.</param>
		/// <param name="useBOM">When encoding is set to TFE_UTF16, TFE_UTF16BE, or TFE_UTF8, useBOM will determine whether to write a BOM to disk.</param>
		/// <returns>True if the string was written, otherwise false.</returns>
		public static bool SaveTextFile(string filePath, string text, TextFileEncoding encoding = TextFileEncoding.TFE_UTF16, bool useBOM = true)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				return false;
			}

			try
			{
				// File.WriteAllText writes the encoding's preamble. This is where useBOM, through
				// GetEncoding, takes effect.
				File.WriteAllText(filePath, text ?? string.Empty, GetEncoding(encoding, useBOM));
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Walks through a string, real line by real line, returning true if it found a
		/// line to read.
		/// </summary>
		/// <param name="text">The string to search.</param>
		/// <param name="pos">A pointer to the position in the string where we want to look for a line. pos will be updated to the next position to read from.</param>
		/// <param name="line">The line at position (pos).</param>
		/// <returns>True if we found a line, otherwise, false.</returns>
		public static bool GetNextTextLine(string text, ref int pos, out string line) {
            // text must be non-null and pos within 0..text.Length. An empty line between
            // terminators returns true with an empty line. A last line without a terminator is
            // still returned. Nothing after the final terminator returns false. Example: "a\r\nb"
            // gives "a" (pos 3), then "b" (pos 4), then false.
            int endIdx = text.Length;
            StringBuilder sb = new StringBuilder();

			// terminators are CR, LF, or CRLF
            while (pos < endIdx && 
				text[pos] != '\r' && text[pos] != '\n') {
				sb.Append(text[pos++]);
            }

			line = sb.ToString();

			if (pos >= endIdx)
				return line.Length > 0;

			// LF followed by CR is two terminators, so "\n\r" yields two empty lines.
			if (text[pos++] == '\r' && pos < endIdx && text[pos] == '\n')
				pos++;

			return true;
        }

		public static bool ReadAllBytes(string filePath, out byte[] bytes) {
			// On failure bytes is an empty array, never null.
			if (string.IsNullOrEmpty(filePath)) { bytes = new byte[0]; return false; }
			try { bytes = System.IO.File.ReadAllBytes(filePath); return true; }
			catch (Exception) { bytes = new byte[0]; return false; }
		}

		public static bool WriteAllBytes(string filePath, byte[] bytes) {
			if (string.IsNullOrEmpty(filePath)) return false;
			try { System.IO.File.WriteAllBytes(filePath, bytes ?? new byte[0]); return true; }
			catch (Exception) { return false; }
		}

		public static string GetWinErrorMessage(uint errCode, bool includeErrCode = false) {
			NotImplemented();
			return null;
		}
		public static string GetWinLastErrorMessage(bool includeErrCode = false) {
			NotImplemented();
			return null;
		}
		#endregion

		/// <summary>
		/// Converts a <see cref="DateTime"/> to an XML date format (YYYY-MM-DD).
		/// </summary>
		/// <param name="date">The date time.</param>
		/// <returns>The XML date format or an empty string if date is null.</returns>
		public static string DateToXmlDateString(DateTime? date) {
			// Fields are zero-padded: year 987 becomes 0987, and month 3, day 5 become 03-05.
			return date.HasValue ? string.Format("{0:d4}-{1:d2}-{2:d2}", date.Value.Year, date.Value.Month, date.Value.Day) : string.Empty;
		}

		/// <summary>
		/// Converts an XML date format (YYYY-MM-DD) to a <see cref="DateTime"/>.
		/// </summary>
		/// <param name="s">The XML date string.</param>
		/// <returns>The <see cref="DateTime"/> or null if the date completely fails conversion.</returns>
		public static DateTime? DateFromXmlDateString(string s) {
			if (!string.IsNullOrWhiteSpace(s)) {
				// Needs exactly three '-'-separated integer parts. A negative year or a trailing
				// offset adds parts and fails.
				string[] dateparts = s.Split('-');
				int y, m, d;
				if (dateparts != null && dateparts.Length == 3 &&
					int.TryParse(dateparts[0], out y) &&
					int.TryParse(dateparts[1], out m) &&
					int.TryParse(dateparts[2], out d) &&
                    IsValidDate(d, m, y)) {
					return new DateTime(y, m, d);
				}
            }
			return null;
		}

		/// <summary>
		/// Finds an XML element content.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="pos">Input: The position in the text to start looking for elements. Output: The starting position of the element content.</param>
		/// <param name="len">The length of the element content.</param>
		/// <param name="elementPrefix">The element prefix.</param>
		/// <param name="elementName">Name of the element.</param>
		/// <returns>True if the element content was found; otherwise false.</returns>
		static bool FindXmlElementContent(string text, ref int pos, ref int len, string elementPrefix, string elementName) {
			// Finds the next <element...> at or after pos whose name is followed by '>' or
			// whitespace. This skips longer names and self-closing "<name/>". On success pos is
			// just past that tag's '>', and len runs to the next "</element". Same-named nested
			// elements are not tracked.
			string element = !string.IsNullOrEmpty(elementPrefix) ? elementPrefix + ':' + elementName : elementName;
			while (true) {
				if (pos >= text.Length) // eg. if element exists in the last 9 bytes of text
					return false;

				int i = text.IndexOf("<" + element, pos);

				if (i < 0)
					return false;

				i += element.Length + 1;

				if (i == text.Length) // eg. if element exists in the last 9 bytes of text
					return false;

				// A tag whose name only starts with element is scanned to its '>', and the search
				// resumes after it.
				bool done = text[i] == '>' || char.IsWhiteSpace(text[i]);

				for (; i < text.Length && text[i] != '>'; i++) ;

				if (i == text.Length) // this happens if the element exists in the last 9 bytes of text
					return false;

				pos = i + 1;

				if (done)
					break;
			}

			int j = text.IndexOf("</" + element, pos);

			if (j < 0)
				return false;

			len = j - pos;
			return true;
		}

		/// <summary>
		/// Replaces quotes in xml element content.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="elementPrefix">The element prefix.</param>
		/// <param name="elementName">Name of the element.</param>
		/// <returns>The modifed string.</returns>
		static string ReplaceQuotesInXmlElements(string text, string elementPrefix, string elementName) {
			// Turns " and ' in each matching element's content into &quot; and &apos;. Content
			// holding '<' or '>' is left as is.
			int pos = 0, len = 0;

			while (FindXmlElementContent(text, ref pos, ref len, elementPrefix, elementName)) {
				string content = text.Substring(pos, len);

				if (!content.Contains("<") && !content.Contains(">")) {
					content = content.Replace("\"", "&quot;");
					content = content.Replace("'", "&apos;");
				}

				text = text.Substring(0, pos) + content + text.Substring(pos + len, text.Length - (pos + len));
				// Example: with prefix "hd", name "v" and content "x", pos advances 1 + 1 + 3 + 1
				// = 6. This lands inside "</hd:v>", so the next search starts after this element.
				pos += (content.Length + 1 + (!string.IsNullOrEmpty(elementPrefix) ? elementPrefix.Length + 1 : 0) + elementName.Length);
			}

			return text;
		}

		/// <summary>
		/// Trim xml to minimize its size.
		/// </summary>
		/// <returns>Trimmed version of the given string</returns>
		public static string TrimXml(string text, string nsPrefix = "hd", string[] elementNames = null) {
			// text must be non-null. Passes run in order: add a trailing CRLF, rewrite " />" line
			// ends, escape quotes in the listed elements, then turn each ' inside double quotes
			// into &apos; unless it follows a backslash.
			StringBuilder sb = new StringBuilder(text.Length);

			// Appended so the " />\r\n" rewrite also catches a tag at the very end. The result
			// keeps this CRLF.
			if (!text.EndsWith("\r\n"))
				text += "\r\n";

			// stop <line ... />\r\n from becoming <line ... /\r\n>
			text = text.Replace(" />\r\n", "/>\r\n");

			if (elementNames != null) {
				foreach (string elementName in elementNames) {
					if (!string.IsNullOrEmpty(elementName)) {
						// Runs before the quote scan, so quotes in element content are already
						// entities and do not toggle insideQuotes.
						text = ReplaceQuotesInXmlElements(text, nsPrefix, elementName);
					}
				}
			}

			bool insideQuotes = false;

			char prevC = ' ';

			for (int i = 0; i < text.Length; i++) {
				char c = text[i];

				if (c == '"') {
					// Every double quote toggles the state. An unbalanced quote leaves the rest of
					// the text treated as quoted.
					insideQuotes = !insideQuotes;
					sb.Append(c);
				}
				else if (c == '\'' & insideQuotes && prevC != '\\')
					sb.Append("&apos;");
				else
					sb.Append(c);

				prevC = c;
			}

			return sb.ToString();
		}

		private static Action<string> s_notImplementedAction = null;
    }
}
