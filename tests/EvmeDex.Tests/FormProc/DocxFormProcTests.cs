/*
 * Exercises the DOCX form processors on small Word packages built here with the Open XML SDK, in a
 * temp folder of their own. MakeDocx writes each package, and Para gives every string its own run,
 * so a field can span runs. ReadFields and ReadText each Reset the processor, then walk it with
 * GetNextField or StripFile, collecting field texts or plain text. The tests cover reading fields,
 * writing results back, the converter, the dot-code processor, inserting one document into
 * another, a file that is not a package, and streams a caller owns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FormProc.OpenXml;
using EvmeDex.Platform.Utility;
using Xunit;

namespace EvmeDex.Tests.FormProc
{
	/// <summary>
	/// The DOCX form processors as assembly and the converters use them, on documents made here.
	/// </summary>
	public class DocxFormProcTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own GUID-named folder.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "fp-tests-" + Guid.NewGuid().ToString("N"));

		public DocxFormProcTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			// An IOException during cleanup is swallowed, so a file still held open does not fail
			// the test from Dispose.
			try { Directory.Delete(_dir, true); } catch (IOException) { }
		}

		private string MakeDocx(string name, params Paragraph[] paragraphs)
		{
			string path = Path.Combine(_dir, name);
			using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
			{
				var main = doc.AddMainDocumentPart();
				main.Document = new Document(new Body(paragraphs));
				// Besides the main part, each package gets settings, a font table naming Calibri,
				// and empty styles. One test deletes the settings part afterwards to read a
				// package without it.
				main.AddNewPart<DocumentSettingsPart>().Settings = new Settings();
				main.AddNewPart<FontTablePart>().Fonts = new Fonts(new Font { Name = "Calibri" });
				main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles();
			}
			return path;
		}

		private static Paragraph Para(params string[] runs)
		{
			var p = new Paragraph();
			foreach (string r in runs)
				p.AppendChild(new Run(new Text(r) { Space = SpaceProcessingModeValues.Preserve }));
			return p;
		}

		private static List<string> ReadFields(ITextFormProc fp)
		{
			var fields = new List<string>();
			((IFormProc)fp).Reset();
			while (((IFormProc)fp).GetNextField())
			{
				string text;
				fp.GetFieldText(out text);
				fields.Add(text);
			}
			return fields;
		}

		private static string ReadText(ITextFormProc fp)
		{
			var sb = new StringBuilder();
			((IFormProc)fp).Reset();
			string piece;
			// StripFile returns a count. Text is gathered until the count drops to zero or below.
			while (fp.StripFile(out piece) > 0)
				sb.Append(piece);
			return sb.ToString();
		}

		[Fact]
		public void ReadsTheFieldsOfADocx()
		{
			// The second field is split over two runs, "«Am" and "ount»", yet it is read as the
			// one field Amount.
			string path = MakeDocx("read.docx", Para("Dear \u00ABClient Name\u00BB,"), Para("Total: ", "\u00ABAm", "ount\u00BB due"));
			var fp = DocxFormProcFactory.CreateDocxFormProc(path, FormProcMode.TEMPLATE_READ_WRITE, false);
			try
			{
				// Empty error text right after creation means the package opened without a
				// problem.
				Assert.Equal("", ((IFormProc)fp).GetErrorText());
				Assert.Equal(new[] { "Client Name", "Amount" }, ReadFields(fp));
			}
			finally { ((IDisposable)fp).Dispose(); }
		}

		[Fact]
		public void ReadsTheFieldsOfADocxWithoutASettingsPart()
		{
			string path = MakeDocx("nosettings.docx", Para("Dear \u00ABClient Name\u00BB,"));
			// The package is reopened writable so its settings part can be removed before the
			// processor opens it.
			using (var doc = WordprocessingDocument.Open(path, true))
				doc.MainDocumentPart.DeletePart(doc.MainDocumentPart.DocumentSettingsPart);
			var fp = DocxFormProcFactory.CreateDocxFormProc(path, FormProcMode.TEMPLATE_READ_WRITE, false);
			try
			{
				Assert.Equal("", ((IFormProc)fp).GetErrorText());
				Assert.Equal(new[] { "Client Name" }, ReadFields(fp));
			}
			finally { ((IDisposable)fp).Dispose(); }
		}

		[Fact]
		public void WritesAFieldResultBackAndReadsItAgain()
		{
			string path = MakeDocx("write.docx", Para("Dear \u00ABClient Name\u00BB, you owe \u00ABAmount\u00BB."));
			string outPath = Path.Combine(_dir, "written.docx");
			var fp = DocxFormProcFactory.CreateDocxFormProc(path, FormProcMode.TEMPLATE_READ_WRITE, false);
			try
			{
				// The results are queued in field order, so Acme Ltd replaces Client Name and 42
				// replaces Amount.
				var results = new Queue<string>(new[] { "Acme Ltd", "42" });
				((IFormProc)fp).Reset();
				while (((IFormProc)fp).GetNextField())
				{
					// Each field is deleted and its result inserted at the same place. The saved
					// copy then has no fields left.
					Assert.True(fp.DeleteField());
					Assert.True(fp.Insert(results.Dequeue()));
				}
				Assert.True(((IFormProc)fp).SaveAs(outPath), ((IFormProc)fp).GetErrorText());
			}
			finally { ((IDisposable)fp).Dispose(); }

			using (var doc = WordprocessingDocument.Open(outPath, false))
				Assert.Equal("Dear Acme Ltd, you owe 42.", doc.MainDocumentPart.Document.Body.InnerText);
			var again = DocxFormProcFactory.CreateDocxFormProc(outPath, FormProcMode.TEMPLATE_READ_WRITE, false);
			try
			{
				Assert.Empty(ReadFields(again));
				// ReadText ends the single paragraph with "\n", while the body's InnerText has no
				// line end.
				Assert.Equal("Dear Acme Ltd, you owe 42.\n", ReadText(again));
			}
			finally { ((IDisposable)again).Dispose(); }
		}

		[Fact]
		public void ConverterTurnsChevronFieldsIntoFieldsTheAssemblerReads()
		{
			string path = MakeDocx("convert.docx", Para("\u00ABIF Married\u00BB"), Para("Spouse: \u00ABSpouse Name\u00BB"), Para("\u00ABEND IF\u00BB"));
			var starts = new List<bool>();
			using (var cv = new DocxConverterFormProc(null, new IdGenerator()))
			{
				Assert.True(cv.Open(path), cv.GetError());
				// Each field found is deleted and inserted again with its trimmed text. Whether it
				// begins its paragraph is recorded: true for IF Married, false for Spouse Name
				// after "Spouse: ", and true for END IF.
				while (cv.GetNextField11())
				{
					string text;
					Assert.True(cv.GetFieldText11(out text));
					starts.Add(cv.IsFieldAtParagraphStart());
					Assert.True(cv.DeleteField11());
					IConverterField field;
					cv.InsertField(text.Trim(), out field);
					Assert.Equal(text.Trim(), field.FieldText);
				}
				// The converted document is saved over its source, then read by the assembly
				// processor, which finds the same three field texts.
				Assert.True(cv.SaveAs(path), cv.GetError());
			}
			Assert.Equal(new[] { true, false, true }, starts);

			var fp = DocxFormProcFactory.CreateDocxFormProc(path, FormProcMode.TEMPLATE_READ_WRITE, false);
			try
			{
				Assert.Equal(new[] { "IF Married", "Spouse Name", "END IF" }, ReadFields(fp));
			}
			finally { ((IDisposable)fp).Dispose(); }
		}

		[Fact]
		public void DotCodeProcessorReplacesFields()
		{
			string path = MakeDocx("dot.docx", Para("Hello \u00ABName\u00BB world"));
			// The assembly processor opens the file and saves it in place before the dot-code
			// processor reads it.
			var asm = DocxFormProcFactory.CreateDocxFormProc(path, FormProcMode.TEMPLATE_READ_WRITE, false);
			Assert.True(((IFormProc)asm).SaveAs(path));
			((IDisposable)asm).Dispose();

			IDotCmdFormProc dp = DocxFormProcFactory.CreateDocxDotCodeFormProc(path);
			Assert.True(dp.Initialize());
			var found = new List<string>();
			string text;
			BoundaryType boundary;
			// Each field is reported with a FieldBoundary and at once replaced by "Pat". Name is
			// the only one.
			while (dp.GetNextField(out text, true, DestDepthOption.AllDest, out boundary))
			{
				found.Add(text);
				Assert.Equal(BoundaryType.FieldBoundary, boundary);
				Assert.True(dp.Insert("Pat"));
			}
			Assert.Equal(new[] { "Name" }, found);
			Assert.True(dp.SaveAs(path), dp.GetErrorTxt());
			using (var doc = WordprocessingDocument.Open(path, false))
				Assert.Equal("Hello Pat world", doc.MainDocumentPart.Document.Body.InnerText);
		}

		/// <summary>
		/// The cases are a field inside a paragraph, a field at the start of one, and an inner
		/// document with a second paragraph. InnerText joins paragraphs with no separator, which
		/// gives "Inner textMore".
		/// </summary>
		[Theory]
		[InlineData("Before \u00ABINSERT Inner\u00BB after", null, "Before Inner text after")]
		[InlineData("\u00ABINSERT Inner\u00BB after", null, "Inner text after")]
		[InlineData("Before \u00ABINSERT Inner\u00BB after", "More", "Before Inner textMore after")]
		public void AnInsertInsideAParagraphLandsWhereTheFieldWas(string outerText, string innerMore, string expected)
		{
			string inner = innerMore == null ? MakeDocx("inner.docx", Para("Inner text"))
				: MakeDocx("inner.docx", Para("Inner text"), Para(innerMore));
			string outer = MakeDocx("outer.docx", Para(outerText));
			string outPath = Path.Combine(_dir, "assembled.docx");
			var fp = DocxFormProcFactory.CreateDocxFormProc(outer, FormProcMode.TEMPLATE_READ_WRITE, false);
			try
			{
				var ifp = (IFormProc)fp;
				ifp.Reset();
				Assert.True(ifp.GetNextField());
				Assert.True(fp.DeleteField());
				// A marker taken where the deleted field stood tells InsertFile where the inner
				// document goes.
				IFormMarker mkr = ifp.AllocMarker();
				ifp.GetPos(mkr);
				Assert.True(ifp.InsertFile(inner, inner, mkr));
				fp.SetInsertTrailerField("END INSERT");
				IFormMarker emb = ifp.AllocMarker();
				// If the processor gives no start position for the embedded content, the marker
				// where the field was is used instead.
				if (!fp.GetStartOfEmbeddedFormProcPos(emb))
					emb.Duplicate(mkr);
				fp.SetPos(emb);
				ifp.GetPos(emb);
				bool inserted;
				// EndInsertFile finishes the insert before saving. Its inserted flag is not
				// checked here.
				Assert.True(ifp.EndInsertFile(false, out inserted), ifp.GetErrorText());
				Assert.True(ifp.SaveAs(outPath), ifp.GetErrorText());
			}
			finally { ((IDisposable)fp).Dispose(); }

			using (var doc = WordprocessingDocument.Open(outPath, false))
				Assert.Equal(expected, doc.MainDocumentPart.Document.Body.InnerText);
		}

		[Fact]
		public void AFieldWithoutItsClosingChevronIsReportedAndSkipped()
		{
			string path = MakeDocx("broken.docx", Para("Start \u00ABOpen field that never closes"));
			using (var cv = new DocxConverterFormProc(null, new IdGenerator()))
			{
				Assert.True(cv.Open(path), cv.GetError());
				// The opening chevron is never closed, so the first GetNextField11 call returns
				// false and no field is given out.
				Assert.False(cv.GetNextField11());
			}
		}

		[Fact]
		public void AFileThatIsNoDocxIsReportedThroughTheErrorText()
		{
			string path = Path.Combine(_dir, "not.docx");
			File.WriteAllText(path, "plain text, not a package");
			// Creation still returns a processor for a text file named .docx. The failure shows up
			// through HasError and non-empty error text.
			var fp = DocxFormProcFactory.CreateDocxFormProc(path, FormProcMode.TEMPLATE_READ_WRITE, false);
			Assert.True(((IFormProc)fp).HasError());
			Assert.NotEqual("", ((IFormProc)fp).GetErrorText());
		}

		[Fact]
		public void DocxFileLeavesACallersStreamOpen()
		{
			// The same bytes go into three streams: one is released with Close, one through
			// Dispose, and one after WriteTo. Each stream must still be readable at the end.
			byte[] bytes = File.ReadAllBytes(MakeDocx("own.docx", Para("Mine")));
			var closed = new MemoryStream(bytes);
			var file = new DocxFile();
			Assert.True(file.Open(closed), file.Error);
			file.Close();
			var disposed = new MemoryStream(bytes);
			using (var other = new DocxFile())
				Assert.True(other.Open(disposed), other.Error);
			var written = new MemoryStream(bytes);
			var third = new DocxFile();
			Assert.True(third.Open(written), third.Error);
			Assert.True(third.WriteTo(Path.Combine(_dir, "copy.docx")), third.Error);
			Assert.True(closed.CanRead && disposed.CanRead && written.CanRead);
		}
	}
}
