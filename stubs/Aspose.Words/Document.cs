// STAND-IN for Aspose.Words (a paid library that may not be used): License, Document, BuiltInDocumentProperties
// and Fonts.FontSettings. It converts nothing: a Document holds its file's bytes and saves them unchanged when the
// target format is the one loaded; any conversion throws NotSupportedException.
using System;
using System.IO;
using System.Text;
using Aspose.Words.Fonts;
using Aspose.Words.Saving;

namespace Aspose.Words
{
	public enum LoadFormat { Unknown, Docx, Rtf, Html, Text }

	public class License
	{
		/// <summary>The stand-in accepts no licence.</summary>
		public void SetLicense(string licenseName)
			=> throw new InvalidOperationException("The Aspose.Words stand-in accepts no licence: " + licenseName);
	}

	public class BuiltInDocumentProperties
	{
		public string Title { get; set; }
		public string Author { get; set; }
		public string Subject { get; set; }
		public string Keywords { get; set; }
		public string Company { get; set; }
		public string Comments { get; set; }
		public string NameOfApplication { get; set; }
	}

	public class Document
	{
		readonly byte[] _bytes;

		public Document(string fileName) : this(File.ReadAllBytes(fileName)) { }

		public Document(Stream stream) : this(ReadAll(stream)) { }

		Document(byte[] bytes)
		{
			_bytes = bytes;
			OriginalLoadFormat = Detect(bytes);
		}

		public LoadFormat OriginalLoadFormat { get; }

		public FontSettings FontSettings { get; set; }

		/// <summary>
		/// Starts empty instead of holding the file's own properties, and Save writes the loaded
		/// bytes, so values set here never reach the output; Aspose.Words reads and saves them.
		/// </summary>
		public BuiltInDocumentProperties BuiltInDocumentProperties { get; } = new BuiltInDocumentProperties();

		/// <summary>Fields and layout need a rendering engine that the stand-in doesn't have.</summary>
		public void UpdateFields() => throw new NotSupportedException("The Aspose.Words stand-in cannot update fields.");

		public void UpdatePageLayout() => throw new NotSupportedException("The Aspose.Words stand-in cannot lay out pages.");

		public void Save(string fileName) => Save(fileName, FormatOfExtension(Path.GetExtension(fileName)));

		public void Save(string fileName, SaveOptions saveOptions) => Save(fileName, saveOptions.Format);

		public void Save(Stream stream, SaveOptions saveOptions)
		{
			ThrowUnlessSameFormat(saveOptions.Format);
			stream.Write(_bytes, 0, _bytes.Length);
		}

		void Save(string fileName, LoadFormat format)
		{
			ThrowUnlessSameFormat(format);
			File.WriteAllBytes(fileName, _bytes);
		}

		void ThrowUnlessSameFormat(LoadFormat format)
		{
			if (format == LoadFormat.Unknown || format != OriginalLoadFormat)
				throw new NotSupportedException($"The Aspose.Words stand-in cannot convert {OriginalLoadFormat} to {format}.");
		}

		static LoadFormat FormatOfExtension(string extension)
		{
			switch ((extension ?? string.Empty).ToLowerInvariant())
			{
				case ".docx": return LoadFormat.Docx;
				case ".rtf": return LoadFormat.Rtf;
				case ".htm":
				case ".html": return LoadFormat.Html;
				case ".txt": return LoadFormat.Text;
				default: return LoadFormat.Unknown;
			}
		}

		/// <summary>
		/// A zip header counts as Docx and anything unrecognized, a binary .doc included, as Text;
		/// Aspose.Words tells these formats apart.
		/// </summary>
		static LoadFormat Detect(byte[] bytes)
		{
			if (bytes.Length >= 2 && bytes[0] == (byte)'P' && bytes[1] == (byte)'K')
				return LoadFormat.Docx;
			var head = Encoding.UTF8.GetString(bytes, 0, Math.Min(bytes.Length, 512)).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
			if (head.StartsWith("{\\rtf", StringComparison.Ordinal))
				return LoadFormat.Rtf;
			if (head.StartsWith("<", StringComparison.Ordinal) && head.IndexOf("<html", StringComparison.OrdinalIgnoreCase) >= 0)
				return LoadFormat.Html;
			return LoadFormat.Text;
		}

		static byte[] ReadAll(Stream stream)
		{
			using (var buffer = new MemoryStream())
			{
				stream.CopyTo(buffer);
				return buffer.ToArray();
			}
		}
	}
}

namespace Aspose.Words.Fonts
{
	public class FontSettings
	{
		public string[] FontsFolders { get; private set; } = new string[0];

		public void SetFontsFolders(string[] fontFolders, bool recursive) => FontsFolders = fontFolders;
	}
}
