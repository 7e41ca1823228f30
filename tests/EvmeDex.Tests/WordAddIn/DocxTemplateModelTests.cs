/*
 * Tests DocxTemplateModel as the add-in builds it for an open DOCX template. OpenTemplate writes
 * Letter.docx with content-control fields and Letter.cmp holding the variable, opens the document,
 * and wires the model to its repository context, translation service, event proxy, field
 * repository and table monitor. The tests read fields back from the content controls and give a
 * duplicated field ID a new one. They also replace a field's text, insert a field over a range,
 * and run the field editor's replace-with-field pass that moves on from match to match.
 */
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
		/// <summary>
		/// A unique folder for each test instance, created in the constructor and deleted in
		/// Dispose.
		/// </summary>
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
			using (var content = new FileSystemContentRepository())
			using (var model = OpenTemplate(content, "Dear ", ("f1", "Client Name")))
			{
				// The model keeps the full path of the opened template.
				Assert.Equal(Path.Combine(_folder, "Letter.docx"), model.TemplateFilePath);
				Assert.Equal(1, model.GetFieldCount());
				// The field is parsed from its placeholder text into a variable field named
				// "Client Name".
				var field = Assert.IsAssignableFrom<IVariableField>(model.GetField(0));
				Assert.Equal("Client Name", field.VariableName);
				// The snapshot holds exactly the one field.
				Assert.Single(model.GetTemplateFieldSnapshot());
			}
		}

		[Fact]
		public void OpeningADocxTemplate_GivesACopiedFieldItsOwnID()
		{
			using (var content = new FileSystemContentRepository())
			using (var model = OpenTemplate(content, "Dear ", ("f1", "Client Name"), ("f1", "Client Name")))
			{
				Assert.Equal(2, model.GetFieldCount());
				// The first keeps "f1" and the second is given a new ID.
				Assert.Equal("f1", model.GetField(0).ID);
				Assert.NotEqual("f1", model.GetField(1).ID);
			}
		}

		[Fact]
		public void ReplacingAFieldsText_KeepsItsID()
		{
			using (var content = new FileSystemContentRepository())
			using (var model = OpenTemplate(content, "Dear ", ("f1", "Client Name")))
			{
				// The field's text becomes "END IF", a different kind of field.
				model.ReplaceField(model.GetField(0), "END IF");

				Assert.Equal("END IF", model.GetField(0).ToString());
				// The ID stays "f1" even though the text changed.
				Assert.Equal("f1", model.GetField(0).ID);
			}
		}

		[Fact]
		public void InsertingAField_GivesItAContentRangeOverItsText()
		{
			using (var content = new FileSystemContentRepository())
			using (var model = OpenTemplate(content, "Dear Smith, "))
			{
				var field = new TextualVariableField(model.NewFieldId()) { VariableName = "Client Name" };
				// In "Dear Smith, " the range from 5 to 10 covers "Smith" (D=0 ... space=4, S=5,
				// end after h=10).
				model.InsertField(field, model.Selection.CreateNewRange(5, 10));

				var range = model.GetFieldContentRange(field);
				// The content range starts where the replaced text started. Its text is the
				// field's display text, not "Smith".
				Assert.Equal(5, range.Start);
				Assert.Equal(field.FieldDisplayText, range.Text);
			}
		}

		[Fact]
		public void ReplacingEachMatchWithAField_MovesToTheNextMatchAfterTheNewFieldThenWrapsToTheStart()
		{
			// The matches are at 0, 7 and 16, and the f1 field follows the third one.
			using (var content = new FileSystemContentRepository())
			using (var model = OpenTemplate(content, "Smith, Smith or Smith, ", ("f1", "Client Name")))
			{
				// The field editor's replace pass (Replace on the selected middle "Smith", then on each match it moves to).
				model.Selection.CreateNewRange(7, 12).Select();
				// FindReplaceModel works through the field editor's view of the template. The
				// other two arguments are null here.
				var findReplace = new FindReplaceModel(new FieldEditorTemplateModel(model), null, null);
				findReplace.EnterReplaceModeImplementation();
				findReplace.ReplaceSelectionWithField(new TextualVariableField(model.NewFieldId()) { VariableName = "Client Name" }, true);

				// The search resumes after the newly inserted field, so it finds the third
				// "Smith".
				Assert.True(findReplace.FindNextReplacementLocation());
				Assert.Equal("Smith", model.Selection.Text);
				findReplace.ReplaceSelectionWithField(new TextualVariableField(model.NewFieldId()) { VariableName = "Client Name" }, false);
				Assert.True(findReplace.FindNextReplacementLocation());
				// With nothing left after the third match, the search wraps to the first "Smith"
				// at 0.
				Assert.Equal(0, model.Selection.Start);
				findReplace.ReplaceSelectionWithField(new TextualVariableField(model.NewFieldId()) { VariableName = "Client Name" }, false);
				// Every "Smith" is now a field, so no match remains.
				Assert.False(findReplace.FindNextReplacementLocation());
				// The original f1 field plus the three inserted fields make 4.
				Assert.Equal(4, model.GetFieldCount());
			}
		}

		[Fact]
		public void EnumeratingTheDocumentsCustomProperties_ReadsEachNameAndValue()
		{
			var word = new Microsoft.Office.Interop.Word.Application();
			// The Word document is wrapped through the VSTO factory, as the add-in does.
			var document = new WordDocument(new Microsoft.Office.Tools.Word.ApplicationFactory().GetVstoObject(word.Documents.Add()));
			document.CustomDocumentProperties.Add("Client", "Smith");

			// Each property enumerates as a name and value pair.
			Assert.Equal(new[] { "Client=Smith" }, document.CustomDocumentProperties.Select(p => p.Name + "=" + p.Value));
		}

		/// <summary>
		/// Writes Letter.docx with one paragraph holding the opening text and the fields (content controls tagged as fields whose placeholder holds
		/// the field's text) and Letter.cmp with the variable; opens the template in Word and builds its model as the
		/// add-in's template view does.
		/// </summary>
		private DocxTemplateModel OpenTemplate(FileSystemContentRepository content, string opening, params (string ID, string Text)[] fields)
		{
			// The names are fixed, so each test writes one template into its own folder.
			string templatePath = Path.Combine(_folder, "Letter.docx");
			string cmpPath = Path.Combine(_folder, "Letter.cmp");
			using (var package = WordprocessingDocument.Create(templatePath, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
			{
				var main = package.AddMainDocumentPart();
				// Preserve keeps the trailing space of the opening text such as "Dear ".
				var paragraph = new W.Paragraph(new W.Run(new W.Text(opening) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }));
				var docParts = new W.DocParts();
				for (int i = 0; i < fields.Length; i++)
				{
					// Each field is an inline content control. Its tag is built from the field ID,
					// and its placeholder refers to the glossary part "field" + i. Its visible
					// content is the field text in brackets.
					paragraph.Append(new W.SdtRun(
						new W.SdtProperties(new W.Tag { Val = FieldTag.MakeCurrentFieldTagText(fields[i].ID) },
							new W.SdtPlaceholder(new W.DocPartReference { Val = "field" + i })),
						new W.SdtContentRun(new W.Run(new W.Text("[" + fields[i].Text + "]")))));
					// Fields are separated by ", " in the same paragraph.
					paragraph.Append(new W.Run(new W.Text(", ")));
					// The glossary part "field" + i holds the bare field text. This is the
					// placeholder the model reads the field from.
					docParts.Append(new W.DocPart(new W.DocPartProperties(new W.DocPartName { Val = "field" + i }),
						new W.DocPartBody(new W.Paragraph(new W.Run(new W.Text(fields[i].Text))))));
				}
				main.Document = new W.Document(new W.Body(paragraph));
				// The doc parts live in the glossary document part, where the placeholder
				// references resolve.
				main.AddNewPart<GlossaryDocumentPart>().GlossaryDocument = new W.GlossaryDocument(docParts);
			}

			content.CreateComponentRepository(cmpPath);
			IComponentRepository repository = content.GetComponentRepository(cmpPath, AccessMode.ReadWrite, ComponentCollectionMode.Primary);
			// The variable the fields name, saved into Letter.cmp.
			repository.Add(new TextVariable("Client Name"));
			repository.SaveChanges();
			content.ReleaseComponentRepository(repository);
			// PointedToCmp "Letter" links the template to Letter.cmp by base name.
			content.SaveTemplateProperties(templatePath, new TemplateProperties { PointedToCmp = "Letter" });

			var word = new Microsoft.Office.Interop.Word.Application();
			var document = new WordDocument(new Microsoft.Office.Tools.Word.ApplicationFactory().GetVstoObject(word.Documents.Open(templatePath)));
			// The dispatcher of the test's thread, shared by the event proxy and the table
			// monitor's timer.
			var dispatcher = Dispatcher.CurrentDispatcher;
			// Selection and enter/exit notices are paused: they go through Dispatcher.InvokeAsync, which Mono lacks.
			return new DocxTemplateModel(document, content.GetTemplateRepositoryContext(templatePath, AccessMode.ReadWrite),
				new TemplateTranslationService(content), new SchedulerProvider(), new TemplateModelIncomingEventProxy(document, dispatcher) { PauseSelectionChangeEvents = true, PauseControlEnterExitEvents = true },
				new DocxFieldRepository(document), new TableCountMonitor(document, new ProxyDispatcherTimer(dispatcher)));
		}
	}
}
