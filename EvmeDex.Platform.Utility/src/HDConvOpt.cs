/*
 * Holds conversion options (flags, a permissions number, two passwords, an encoding name and
 * free-form metadata pairs) and round-trips them through JSON with ToJSON and FromJSON. The static
 * helpers apply these options to HTML. ApplyHTMLOptions rewrites an existing UTF-8 page's fixed
 * charset tag, inserts one meta tag per metadata pair before </head>, and saves the page in the
 * requested encoding. SaveTextAsHtml instead wraps plain text in a new page carrying the same meta
 * tags.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EvmeDex.Platform.Utility
{
	public class HDConvOpt
	{
		/// <summary>
		/// JSON property names shared by ToJSON and FromJSON; renaming one stops old JSON from
		/// being read back.
		/// </summary>
		private const string EmbedFontsN = "embedFonts";
		private const string PdfAN = "pdfA";
		private const string TaggedPdfN = "taggedPdf";
		private const string KeepFillableN = "keepFillable";
		private const string TruncateFieldsN = "truncateFields";
		private const string PermissionsN = "permissions";
		private const string UserPasswordN = "userPassword";
		private const string OwnerPasswordN = "ownerPassword";
		private const string EncodingN = "encoding";
		private const string MetadataN = "metadata";
		
		public const string PDF_META_TITLE = "Title";
		public const string PDF_META_AUTHOR = "Author";
		public const string PDF_META_SUBJECT = "Subject";
		public const string PDF_META_KEYWORDS = "Keywords";
		public const string PDF_META_CREATIONDATE = "Creation Date";
		public const string PDF_META_MODIFIEDDATE = "Modified Date";
		public const string PDF_META_APPLICATION = "Application";
		public const string PDF_META_PDFPRODUCER = "PDF Producer";
		public const string PDF_META_PDFVERSION = "PDF Version";
		public const string PDF_META_COMPANY = "Company";
		public const string PDF_META_COMMENTS = "Comments";
		public const string PDF_META_PRODUCER = "Producer";

		/// <summary>
		/// Public fields read and written directly by the JSON helpers. The strings start as null
		/// because the constructor sets only the flags and _permissions.
		/// </summary>
		public bool _embedFonts;
		public bool _pdfA;
		public bool _taggedPdf;
		public bool _keepFillable;
		public bool _truncateFields;
		public int _permissions;
		public string _userPassword;
		public string _ownerPassword;
		public string _encoding;
		/// <summary>
		/// Uses the default comparer, so "Title" and "title" are separate entries.
		/// </summary>
		private Dictionary<string, string> _values = new Dictionary<string, string>();

		public HDConvOpt()
		{
			_embedFonts = _pdfA = _taggedPdf = _keepFillable = _truncateFields = false;
			_permissions = 0;
		}

		public void SetMetadataValue(string name, string value)
		{
			// Assignment adds or overwrites, so setting the same name twice keeps only the last
			// value.
			_values[name] = value;
		}

		public string GetMetadataValue(string name)
		{
			string value;

			// A missing name and a stored empty value both give an empty string; use
			// HasMetadataValue to tell them apart.
			if (!_values.TryGetValue(name, out value))
				return string.Empty;

			return value;
		}

		public bool HasMetadataValue(string name)
		{
			return _values.ContainsKey(name);
		}

		public int MetadataValueCount()
		{
			return _values.Count;
		}

		public Dictionary<string,string> MetadataValues()
		{
			// Returns the live dictionary, not a copy, so changes made through it alter this
			// object.
			return _values;
		}

		public static bool IsDefault(string optionsJSON)
		{
			// Only null, empty or the exact text "{}" count as default; "{ }" with a space does
			// not.
			return string.IsNullOrEmpty(optionsJSON) || optionsJSON == "{}";
		}

		public string ToJSON()
		{
			JsonValue temp = Json.NewObject();
			temp.SetBool(EmbedFontsN, _embedFonts);
			temp.SetBool(PdfAN, _pdfA);
			temp.SetBool(TaggedPdfN, _taggedPdf);
			temp.SetBool(KeepFillableN, _keepFillable);
			temp.SetBool(TruncateFieldsN, _truncateFields);
			temp.SetInt(PermissionsN, _permissions);
			temp.SetString(UserPasswordN, _userPassword);
			temp.SetString(OwnerPasswordN, _ownerPassword);
			temp.SetString(EncodingN, _encoding);

			// The metadata key is written only when there is at least one pair.
			if (_values.Count > 0)
			{
				JsonValue metadata = Json.NewObject();

				foreach (var v in _values)
				{
					metadata.Set(v.Key, v.Value);
				}

				temp.Set(MetadataN, metadata);
			}

			return temp.ToString(false, false);
		}

		public static HDConvOpt FromJSON(string s)
		{
			var opt = new HDConvOpt();

			// When parsing fails, the object keeps its constructor defaults and is returned as is.
			var root = Json.TryParse(s);

			if (root != null)
			{
				opt._embedFonts = root.GetBool(EmbedFontsN);
				opt._pdfA = root.GetBool(PdfAN);
				opt._taggedPdf = root.GetBool(TaggedPdfN);
				opt._keepFillable = root.GetBool(KeepFillableN);
				opt._truncateFields = root.GetBool(TruncateFieldsN);
				opt._permissions = root.GetInt(PermissionsN);
				opt._userPassword = root.GetString(UserPasswordN);
				opt._ownerPassword = root.GetString(OwnerPasswordN);
				opt._encoding = root.GetString(EncodingN);

				var metadata = root.Get(MetadataN);

				if (metadata != null)
				{
					JsonValue pair;
					string name, value;

					// GetFirst and GetNext give each member's value and, through name, its key;
					// the walk stops when they return null.
					pair = metadata.GetFirst(out name);

					while (pair != null)
					{
						value = pair.GetString();

						opt.SetMetadataValue(name, value);

						pair = metadata.GetNext(out name);
					}
				}
			}

			return opt;
		}

		private static bool IsDigit(char ch)
		{
			return '0' <= ch && ch <= '9';
		}

		private static bool IsLetter(char ch)
		{
			return ('A' <= ch && ch <= 'Z') || ('a' <= ch && ch <= 'z');
		}

		/// <summary>
		/// Escapes text for a double-quoted attribute. For example, with ansiOnly set, "a-b é"
		/// keeps a, b, the space and é (233) but turns '-' into "&amp;#x2d;", and U+2014 becomes
		/// "&amp;#8212;".
		/// </summary>
		private static string Escape(string s, bool ansiOnly)
		{
			var sb = new StringBuilder();
			int n = s.Length;

			for (var i = 0; i < n; i++)
			{
				char ch = s[i];

				// ASCII characters other than letters, digits and spaces become hex references.
				// For example '"' becomes "&#x22;", so quotes cannot close the attribute.
				if (ch < 128 && !(IsLetter(ch) || IsDigit(ch) || ch == ' '))
					sb.AppendFormat("&#x{0:x2};", (int)ch);
				else if (ch >= 255 && ansiOnly)
					sb.AppendFormat("&#{0};", (int)ch);
				else
					sb.Append(ch);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Escapes text for element content, where only &lt;, &gt; and &amp; are changed and quotes
		/// are kept. For example, "a&lt;b &amp; c" becomes "a&amp;lt;b &amp;amp; c".
		/// </summary>
		private static string EscapeText(string s, bool ansiOnly)
		{
			var sb = new StringBuilder();
			int n = s.Length;

			for (int i = 0; i < n; i++)
			{
				char ch = s[i];

				if (ch == '<')
					sb.Append("&lt;");
				else if (ch == '>')
					sb.Append("&gt;");
				else if (ch == '&')
					sb.Append("&amp;");
				else if (ch >= 255 && ansiOnly)
					sb.AppendFormat("&#{0};", (int)ch);
				else
					sb.Append(ch);
			}

			return sb.ToString();
		}

		private static string GetMetaTag(string name, string value, bool ansiOnly)
		{
			return "<meta name=\"" + Escape(name, ansiOnly) + "\" content=\"" + Escape(value, ansiOnly) + "\">";
		}

		public static string GetDefaultProducer() => @"EvmeDex 12";

		public static void ApplyHTMLOptions(string filename, HDConvOpt opt)
		{
			// Must match the page byte for byte; a charset tag that differs in spacing or quoting
			// makes the method return without saving.
			var charSet = "<meta http-equiv=\"content-type\" content=\"text/html;charset=utf-8\"/>";
			string html; // encoded as UTF-8
			string encoding; //the name of the charset (ex. ansi = windows-1252)
			int endHeadOffset;
			int charSetOffset;
			string tag;
			// The defined values describe the page as read, UTF-8 without a BOM. The encoding
			// counts as changed only when the option names a different encoding or BOM.
			var definedEncoding = TextFileEncoding.TFE_UTF8; // default
			var definedBOM = false;
			var specifiedEncoding = TextFileEncoding.TFE_UTF8; // default
			var specifiedBOM = false;
			var changedEncoding = Util.StrToTextFileEncoding(ref specifiedEncoding, ref specifiedBOM, opt._encoding) &&
				(definedEncoding != specifiedEncoding || definedBOM != specifiedBOM);

			if (!changedEncoding && opt.MetadataValueCount() == 0)
				return;

			if (Util.ReadAllBytes(filename, out var data))
			{
				html = Encoding.UTF8.GetString(data);

				// find the first <body> tag
				endHeadOffset = html.IndexOf("<body>", 0);
				// endHeadOffset marks the first <body>. Both the charset tag and </head> must lie
				// before it, or the file is left as is.
				if (endHeadOffset == -1) //weird, no body tag
					return;

				// find the given charSet before the first <body> tag
				charSetOffset = html.IndexOf(charSet, 0);

				// checking charSetOffset > endHeadOffset is a paranoid safety measure
				if (charSetOffset == -1 || charSetOffset >= endHeadOffset) // weird, no char set
					return;

				if (changedEncoding)
				{
					charSetOffset += charSet.Length - 8; // 8 is the length of the trailing utf-8"/>
					encoding = (specifiedEncoding == TextFileEncoding.TFE_ANSI) ? @"windows-1252" : Util.TextFileEncodingToStr(specifiedEncoding);
					if (specifiedEncoding == TextFileEncoding.TFE_UTF16 && !specifiedBOM)
						encoding += "LE";
					// Replaces the five characters "utf-8" with the new name. For example,
					// "windows-1252" has 12 characters, so the text grows by 7 and endHeadOffset
					// moves 7 to the right, still pointing at <body>.
					html = html.Substring(0, charSetOffset) + encoding + html.Substring(charSetOffset + 5, html.Length - charSetOffset - 5); // 5 is the length of the string "utf-8"
					endHeadOffset -= 5; // 5 is the length of the string "utf-8"
					endHeadOffset += encoding.Length;
				}

				if (opt.MetadataValueCount() > 0)
				{
					//Insert metadata before </head> tag
					int endOfHead = html.IndexOf(@"</head>", 0);
					if (endOfHead != -1 && endOfHead < endHeadOffset)
					{
						// Meta text turns characters of 255 and above into numeric references only
						// when the file will be saved as ANSI.
						var ansiOnly = (changedEncoding && specifiedEncoding == TextFileEncoding.TFE_ANSI);

						foreach (var pair in opt.MetadataValues())
						{
							string name = pair.Key;
							string value = pair.Value;

							tag = GetMetaTag(name, value, ansiOnly) + "\r\n";
							// Each tag goes in at the advancing endOfHead, so the tags keep the
							// dictionary's enumeration order and all of them come before </head>.
							html = html.Insert(endOfHead, tag);
							endOfHead += tag.Length;
						}
					}
				}

				// The file is written with the specified encoding and BOM even when only metadata
				// changed.
				Util.SaveTextFile(filename, html, specifiedEncoding, specifiedBOM);
			}
		}

		public static void ApplyHTMLOptions(string filename, string optionsFileName)
		{
			// A missing option file name or an unreadable file leaves the HTML untouched.
			if (!string.IsNullOrEmpty(optionsFileName) &&
				Util.LoadTextFile(optionsFileName, out var text))
			{
				var opt = FromJSON(text);
				ApplyHTMLOptions(filename, opt);
			}
		}

		public static bool SaveTextAsHtml(string filename, string text, TextFileEncoding originalEncoding, HDConvOpt opt, out string errMsg)
		{
			var html = new StringBuilder();
			string name, value;
			TextFileEncoding specifiedEncoding = originalEncoding;
			var specifiedBOM = true; // default

			// NOTE: An explicit encoding from the JSON takes precedence over the original text encoding.
			if (!Util.StrToTextFileEncoding(ref specifiedEncoding, ref specifiedBOM, opt._encoding))
			{
				// When the option names no usable encoding, the original encoding is used with a
				// BOM.
				specifiedEncoding = originalEncoding;
				specifiedBOM = true;
			}

			var ansiOnly = (specifiedEncoding == TextFileEncoding.TFE_ANSI);

			html.Append("<!doctype html>\r\n");
			html.Append("<html>\r\n");
			html.Append("<head>\r\n");
			html.Append(@"<style type=""text/css"">@import url('https://fonts.googleapis.com/css?family=Lato|Source+Sans+Pro');</style>");
			html.Append(@"<meta charset=""");
			html.Append((specifiedEncoding == TextFileEncoding.TFE_ANSI) ? @"windows-1252" : Util.TextFileEncodingToStr(specifiedEncoding));
			html.Append("\"/>\r\n");
			if (opt.MetadataValueCount() > 0)
			{
				foreach (var pair in opt.MetadataValues())
				{
					name = pair.Key;
					value = pair.Value;
					html.Append(GetMetaTag(name, value, ansiOnly) + "\r\n");
				}
			}
			html.Append(@"</head>" + "\r\n");
			html.Append(@"<body>" + "\r\n");
			// pre-wrap keeps the text's spaces and line breaks while letting long lines wrap.
			html.Append(@"<pre style=""white-space: pre-wrap; font-family:Lato, Source Sans Pro, sans-serif;"">" + "\r\n");
			html.Append(EscapeText(text, ansiOnly));
			html.Append(@"</pre>" + "\r\n");
			html.Append(@"</body>" + "\r\n");
			html.Append(@"</html>" + "\r\n");

			// Only a failed write makes this return false; on success errMsg is empty.
			if (!Util.SaveTextFile(filename, html.ToString(), specifiedEncoding, specifiedBOM))
			{
				errMsg = @"Writing file failed";
				return false;
			}

			errMsg = string.Empty;
			return true;
		}
	}
}
