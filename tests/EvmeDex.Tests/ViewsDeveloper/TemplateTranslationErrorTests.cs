/*
 * Tests template translation with a field that does not parse. It builds a DOCX whose «IF» field
 * has no condition, next to an empty Letter.cmp. It then runs IncrementalTemplateTranslator with
 * the WriteInterview option. The returned metadata must carry a parser error whose last stack
 * entry gives the template's path and a location text. No interview file may be written for the
 * failed template.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Parser;
using Xunit;

namespace EvmeDex.Tests.ViewsDeveloper
{
	public class TemplateTranslationErrorTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "EvmeDexTranslation" + Guid.NewGuid().ToString("N"));

		public TemplateTranslationErrorTests() => Directory.CreateDirectory(_folder);

		public void Dispose() => Directory.Delete(_folder, true);

		/// <summary>
		/// Builds a paragraph with a single run of plain text.
		/// </summary>
		private static Paragraph Para(string text) => new Paragraph(new Run(new Text(text)));

		[Fact]
		public async Task Translation_OfAFieldThatDoesNotParse_ReportsTheErrorWithTheTemplateAndItsLocation()
		{
			var templateFilePath = Path.Combine(_folder, "Letter.docx");
			using (var content = new FileSystemContentRepository())
				content.CreateComponentRepository(Path.Combine(_folder, "Letter.cmp"));
			using (var doc = WordprocessingDocument.Create(templateFilePath, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
			{
				var main = doc.AddMainDocumentPart();
				// «IF» has no condition, so it cannot parse. The matching «END IF» follows two
				// paragraphs later.
				main.Document = new Document(new Body(Para("Dear client,"), Para("\u00ABIF\u00BB"), Para("Thank you."), Para("\u00ABEND IF\u00BB")));
				// The document is given a settings part as well as its main part.
				main.AddNewPart<DocumentSettingsPart>().Settings = new Settings();
			}
			// Output goes to a "Generated" subfolder of the test folder.
			var translator = new IncrementalTemplateTranslator(IncrementalTranslationOptions.WriteInterview, Path.Combine(_folder, "Generated"));

			var metadata = await translator.TranslateTemplateAsync(templateFilePath);

			Assert.True(metadata.HasErrors);
			var error = metadata.ParserErrors.First();
			Assert.False(string.IsNullOrEmpty(error.Message));
			// The last entry of ErrorStack is the template itself. The path compare ignores case
			// because the translator may return it in another case.
			var location = error.ErrorStack.Last();
			Assert.Equal(templateFilePath, location.FilePath, StringComparer.OrdinalIgnoreCase);
			Assert.False(string.IsNullOrEmpty(location.LocationText));
			// An interview is written only for a template without errors.
			Assert.False(File.Exists(IncrementalTemplateTranslator.GetInterviewFilePath(templateFilePath, Path.Combine(_folder, "Generated"))));
		}
	}
}
