// STAND-IN for Aspose.Words.Saving (a paid library that may not be used): the save options the callers set. Each
// only names its target format; the stand-in Document converts nothing.
using System;
using System.Text;

namespace Aspose.Words.Saving
{
	[Flags]
	public enum PdfPermissions
	{
		DisallowAll = 0,
		Printing = 4,
		ModifyContents = 8,
		ContentCopy = 16,
		ModifyAnnotations = 32,
		AllowAll = 0xFFFF
	}

	public enum PdfFontEmbeddingMode { EmbedAll, EmbedNonstandard, EmbedNone }

	public enum PdfCompliance { Pdf17, PdfA1a, PdfA1b }

	public enum PdfTextCompression { None, Flate }

	public abstract class SaveOptions
	{
		internal abstract LoadFormat Format { get; }

		public bool UpdateFields { get; set; } = true;
	}

	public class PdfEncryptionDetails
	{
		public PdfEncryptionDetails(string userPassword, string ownerPassword)
		{
			UserPassword = userPassword;
			OwnerPassword = ownerPassword;
		}

		public string UserPassword { get; }
		public string OwnerPassword { get; }
		public PdfPermissions Permissions { get; set; }
	}

	public class OutlineOptions
	{
		public int HeadingsOutlineLevels { get; set; }
		public int ExpandedOutlineLevels { get; set; }
	}

	public class PdfSaveOptions : SaveOptions
	{
		/// <summary>
		/// PDF saving, which Aspose.Words renders from the document, always throws here.
		/// </summary>
		internal override LoadFormat Format => LoadFormat.Unknown;

		public PdfFontEmbeddingMode FontEmbeddingMode { get; set; }
		public PdfCompliance Compliance { get; set; }
		public PdfTextCompression TextCompression { get; set; }
		public PdfEncryptionDetails EncryptionDetails { get; set; }
		public OutlineOptions OutlineOptions { get; } = new OutlineOptions();
	}

	public class TxtSaveOptions : SaveOptions
	{
		internal override LoadFormat Format => LoadFormat.Text;

		/// <summary>
		/// Ignored here, because a text save writes the loaded bytes unchanged; Aspose.Words
		/// encodes its output with it.
		/// </summary>
		public Encoding Encoding { get; set; }
	}

	public class HtmlFixedSaveOptions : SaveOptions
	{
		// Fixed-layout HTML is a rendering, never the loaded file itself.
		internal override LoadFormat Format => LoadFormat.Unknown;

		public Encoding Encoding { get; set; }
		public bool ExportEmbeddedCss { get; set; }
		public bool ExportEmbeddedFonts { get; set; }
		public bool ExportEmbeddedImages { get; set; }
		public bool ExportEmbeddedSvg { get; set; }
	}

	public class OoxmlSaveOptions : SaveOptions
	{
		internal override LoadFormat Format => LoadFormat.Docx;
	}

	public class RtfSaveOptions : SaveOptions
	{
		internal override LoadFormat Format => LoadFormat.Rtf;
	}
}
