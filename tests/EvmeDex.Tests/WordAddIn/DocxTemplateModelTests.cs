using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using DocumentFormat.OpenXml.Packaging;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.WordAddIn;
using EvmeDex.Platform.WordInterface;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Tests.WordAddIn
{
	/// <summary>
	/// A DOCX template opened in Word (the stand-in) gets its template model as the add-in's template view builds it:
	/// the fields are the template's content controls, read back from their placeholder text.
	/// </summary>
	public class DocxTemplateModelTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "evmedex-word-" + Guid.NewGuid().ToString("N"));

		public DocxTemplateModelTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void OpeningADocxTemplate_CreatesItsModelWithTheTemplatesFields()
		{
			string templatePath = Path.Combine(_folder, "Letter.docx");
			string cmpPath = Path.Combine(_folder, "Letter.cmp");
			WriteTemplate(templatePath, "Dear ", "Client Name", ", thank you.");

			using (var content = new FileSystemContentRepository())
			{
				content.CreateComponentRepository(cmpPath);
				IComponentRepository repository = content.GetComponentRepository(cmpPath, AccessMode.ReadWrite, ComponentCollectionMode.Primary);
				repository.Add(new TextVariable("Client Name"));
				repository.SaveChanges();
				content.ReleaseComponentRepository(repository);
				content.SaveTemplateProperties(templatePath, new TemplateProperties { PointedToCmp = "Letter" });

				var word = new Microsoft.Office.Interop.Word.Application();
				var document = new WordDocument(new Microsoft.Office.Tools.Word.ApplicationFactory().GetVstoObject(word.Documents.Open(templatePath)));
				var dispatcher = Dispatcher.CurrentDispatcher;
				using (var translation = new TemplateTranslationService(content))
				using (ITemplateRepositoryContext template = content.GetTemplateRepositoryContext(templatePath, AccessMode.ReadWrite))
				using (var model = new DocxTemplateModel(document, template, translation, new SchedulerProvider(),
					new TemplateModelIncomingEventProxy(document, dispatcher), new DocxFieldRepository(document),
					new TableCountMonitor(document, new ProxyDispatcherTimer(dispatcher))))
				{
					Assert.Equal(templatePath, model.TemplateFilePath);
					Assert.Equal(1, model.GetFieldCount());
					var field = Assert.IsAssignableFrom<IVariableField>(model.GetField(0));
					Assert.Equal("Client Name", field.VariableName);
					Assert.Single(model.GetTemplateFieldSnapshot());
				}
			}
		}

		/// <summary>A DOCX with one paragraph whose middle run is a field: a content control tagged as a field whose placeholder holds the field's text.</summary>
		private static void WriteTemplate(string path, string before, string fieldText, string after)
		{
			using (var package = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
			{
				var main = package.AddMainDocumentPart();
				var control = new W.SdtRun(
					new W.SdtProperties(new W.Tag { Val = FieldTag.MakeCurrentFieldTagText("f1") },
						new W.SdtPlaceholder(new W.DocPartReference { Val = "field-f1" })),
					new W.SdtContentRun(new W.Run(new W.Text("[" + fieldText + "]"))));
				main.Document = new W.Document(new W.Body(new W.Paragraph(
					new W.Run(new W.Text(before) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }),
					control,
					new W.Run(new W.Text(after)))));
				main.AddNewPart<GlossaryDocumentPart>().GlossaryDocument = new W.GlossaryDocument(new W.DocParts(new W.DocPart(
					new W.DocPartProperties(new W.DocPartName { Val = "field-f1" }),
					new W.DocPartBody(new W.Paragraph(new W.Run(new W.Text(fieldText)))))));
			}
		}
	}
}
