using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using Prism.Events;
using Xunit;

namespace EvmeDex.Tests.Composer
{
	/// <summary>
	/// Composer's template windows as its App opens them (CreateIntakeTemplateWindow, CreatePlainTextTemplateWindow): the App's
	/// content repository and template translation service, checkout, a read-write template context, the model. The view models
	/// and views are WPF and do not load here; the closing prompt's "Yes" saves with SaveTemplateAndRelatedFiles.
	/// </summary>
	public class ComposerTemplateModelTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "evmedex-composer-" + Guid.NewGuid().ToString("N"));
		private readonly FileSystemContentRepository _content = new FileSystemContentRepository();
		private readonly TemplateTranslationService _translation;

		public ComposerTemplateModelTests()
		{
			// A workspace folder, with the generated-files folder workspace services keep in it.
			Directory.CreateDirectory(EvmeDex.Platform.AuthorWorkspaceUtilities.GetGeneratedFilesPath(_folder));
			_translation = new TemplateTranslationService(_content);
		}

		public void Dispose()
		{
			_translation.Dispose();
			_content.Dispose();
			Directory.Delete(_folder, true);
		}

		private void WriteComponents(string cmpPath, params Component[] components)
		{
			_content.CreateComponentRepository(cmpPath);
			IComponentRepository repository = _content.GetComponentRepository(cmpPath, AccessMode.ReadWrite, ComponentCollectionMode.Primary);
			foreach (var component in components)
				repository.Add(component);
			repository.SaveChanges();
			_content.ReleaseComponentRepository(repository);
		}

		/// <summary>The App's steps before it builds a model: the file type it dispatches on, checkout, a read-write context.</summary>
		private ITemplateRepositoryContext Open(string template, FileType expected)
		{
			Assert.Equal(expected, Util.GetFileType(template));
			Assert.True(_content.CheckoutForEdit(template));
			return _content.GetTemplateRepositoryContext(template, AccessMode.ReadWrite);
		}

		/// <summary>An answer intake made in the workspace, opened as App.CreateIntakeTemplateWindow opens it.</summary>
		private TemplateModelBase OpenIntake(string template)
		{
			var properties = new TemplateProperties { UseInterviewComputation = true, TemplateTitle = "Intake" };
			properties.GenerateNewTemplateId();
			_content.SaveTemplateProperties(template, properties);
			WriteComponents(Path.ChangeExtension(template, ".cmp"), new TextVariable("Client Name"), new ComputedVariable("INTERVIEW", ValType.Text) { Script = "ASK Client Name\r\nClient Name" });
			File.WriteAllText(template, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<hd:intakeTemplate xmlns:hd=\"http://www.evmedex.com/schemas/intake_template/2015\">\r\n</hd:intakeTemplate>\r\n");

			// new AnswerIntakeModel(context, _templateTranslationService, new SchedulerProvider()) (the class is internal to Composer).
			ITemplateRepositoryContext context = Open(template, FileType.IntakeTemplate);
			return (TemplateModelBase)Activator.CreateInstance(Type.GetType("EvmeDex.Platform.Composer.AnswerIntakeModel, Composer", true),
				BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { context, _translation, new SchedulerProvider() }, null);
		}

		[Fact]
		public void AnAnswerIntake_OpensOnItsInterviewComponent_AndSavesItsPropertiesAndInterview()
		{
			string template = Path.Combine(_folder, "Intake.hdint");
			using (TemplateModelBase model = OpenIntake(template))
			{
				ITemplateRepositoryContext context = model.TemplateRepositoryContext;
				Assert.Same(context, _translation.FindTemplateRepositoryContext(template));
				Assert.Equal(Path.Combine(_folder, "Intake.cmp"), model.ComponentRepositoryContext.FilePath);
				Assert.IsType<ComputedVariable>(model.ComponentRepositoryContext.FindComponent(context.TemplateProperties.CustomInterviewOrINTERVIEW));
				Assert.Empty(model.GetTemplateFieldSnapshot());
				Assert.False(model.IsTemplateFileModified);

				// What the template properties dialog applies, then the save.
				context.TemplateProperties.TemplateTitle = "Client intake";
				Assert.True(model.IsTemplateFileModified);
				Assert.True(model.SaveTemplateAndRelatedFiles());
				Assert.False(model.IsTemplateFileModified);
			}

			Assert.Contains("<hd:property name=\"(TEMPLATE TITLE)\">Client intake</hd:property>", File.ReadAllText(template + ".config"));
			// Its interview, translated from the INTERVIEW computation, asks what the script asks.
			string interview = File.ReadAllText(Path.Combine(EvmeDex.Platform.AuthorWorkspaceUtilities.GetGeneratedFilesPath(_folder), "Intake.hdint.js"));
			Assert.Contains("$.Ask(\"Client Name\",false);", interview);
			Assert.Contains("s:\"Client intake\"", interview);
			Assert.Null(_translation.FindTemplateRepositoryContext(template));
		}

		[Fact]
		public void RenamingAnAnswerIntakesInterview_RenamesTheInterviewItsPropertiesName()
		{
			// What Composer's FindReplaceRefs request runs on an open answer intake (AnswerIntakeViewModel.FindReplaceRefs).
			using (TemplateModelBase model = OpenIntake(Path.Combine(_folder, "Intake.hdint")))
			{
				FindReplaceRefsResult result = model.FindReplaceReferences(new FindReplaceNameList(new[] { ("INTERVIEW", "Client Interview") }),
					new FindReplaceTmplList(), null, false, false, false);

				Assert.False(result.HasError);
				Assert.Equal("Client Interview", model.TemplateRepositoryContext.TemplateProperties.CustomInterview);
			}
		}

		[Fact]
		public void APlainTextTemplate_FieldEditedAndSaved_WritesTheTemplateAndItsComponents()
		{
			string template = Path.Combine(_folder, "Letter.ttx");
			File.WriteAllText(template, "Dear \u00ABClient Name\u00BB, your fee is \u00ABFee\u00BB.");
			WriteComponents(Path.Combine(_folder, "Letter.cmp"), new TextVariable("Client Name"), new NumberVariable("Fee"));
			var properties = new TemplateProperties { PointedToCmp = "Letter" };
			properties.GenerateNewTemplateId();
			_content.SaveTemplateProperties(template, properties);

			ITemplateRepositoryContext context = Open(template, FileType.PlainTextTemplate);
			using (var model = new TextTemplateModel(context, _translation))
			{
				Assert.Equal(new[] { "Client Name", "Fee" }, model.GetTemplateFieldSnapshot().Select(f => f.FieldText));

				// The direct field editor's result, read as PlainTextTemplateViewModel reads it, replaces the first field.
				var reader = new FieldReader(new FieldComponentCollection(model.ComponentRepositoryContext));
				Assert.True(reader.TryParseField("Customer Name", "1", out Field field));
				model.ReplaceField("Client Name", field.ToString());
				model.ComponentRepositoryContext.Repository.Add(new TextVariable("Customer Name"));

				Assert.True(model.SaveTemplateAndRelatedFiles());
			}

			// The interview the translation service writes asks for the field's new variable.
			string interview = File.ReadAllText(Path.Combine(EvmeDex.Platform.AuthorWorkspaceUtilities.GetGeneratedFilesPath(_folder), "Letter.ttx.js"));
			Assert.Contains("$.Mrg(\"Customer Name\");$.Mrg(\"Fee\");", interview);
			Assert.DoesNotContain("Client Name", interview);
			Assert.Equal("Dear \u00ABCustomer Name\u00BB, your fee is \u00ABFee\u00BB.", File.ReadAllText(template));
			IComponentRepository saved = _content.GetComponentRepository(Path.Combine(_folder, "Letter.cmp"), AccessMode.ReadOnly, ComponentCollectionMode.Primary);
			Assert.True(saved.Contains("Customer Name"));
			_content.ReleaseComponentRepository(saved);
		}

		[Fact]
		public void APlainTextTemplatesParseError_IsListedInItsFieldsPane_AndGoesToItsLocation()
		{
			string template = Path.Combine(_folder, "Letter.ttx");
			File.WriteAllText(template, "Dear client,\r\n\u00ABIF\u00BB\r\nThank you.");
			WriteComponents(Path.Combine(_folder, "Letter.cmp"));
			var properties = new TemplateProperties { PointedToCmp = "Letter" };
			properties.GenerateNewTemplateId();
			_content.SaveTemplateProperties(template, properties);
			var events = new EventAggregator();
			ParserStackEntry wentTo = null;
			events.GetEvent<GoToErrorLocationEvent>().Subscribe(entry => wentTo = entry);

			using (var model = new TextTemplateModel(Open(template, FileType.PlainTextTemplate), _translation))
			{
				// The fields pane's template information (FieldsViewModel makes it on the window's aggregator), given the
				// template's metadata as the translation service makes it from the model's fields and hands it to the model.
				var pane = new TemplateInformationViewModel(model, events);
				var translated = model.TemplateTracker.GetUpToDateInterview(model.GetTemplateFieldSnapshot());
				model.TranslationMetadata = new[] { new TranslationMetadata(Util.GetFileTimeStamp(template), translated, Enumerable.Empty<FileDependency>()) };

				Assert.True(pane.HasErrors);
				// What TemplateInformationView shows of the error and runs when it is clicked.
				var error = pane.Errors.First();
				Assert.False(string.IsNullOrEmpty(error.DisplayText));
				Assert.Equal(template, error.FilePath, StringComparer.OrdinalIgnoreCase);
				error.GoToErrorLocationCommand.Execute();
			}

			Assert.Equal(template, wentTo?.FilePath, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// PlainTextTemplateModel keeps its text in a TextDocument (EvmeDex.Platform.Controls PlainTextDocument: WPF selection and ranges), which does not
		/// load under Mono. This stands for it one level down: the text of the file and its guillemet fields, saved as the document
		/// saves; TemplateModelBase, the translation service and the repository context are the product's.
		/// </summary>
		private sealed class TextTemplateModel : TemplateModelBase
		{
			private string _text;

			public TextTemplateModel(ITemplateRepositoryContext context, ITemplateTranslationService translation)
				: base(context, translation, new SchedulerProvider()) => _text = File.ReadAllText(context.FilePath);

			public void ReplaceField(string oldText, string newText)
			{
				_text = _text.Replace("\u00AB" + oldText + "\u00BB", "\u00AB" + newText + "\u00BB");
				FieldChanged();
			}

			public override bool SupportsImages => false;
			public override bool SupportsRichFormats => false;
			public override bool IsReadOnly => false;
			public override bool IsTemplateFileModified => _text != File.ReadAllText(TemplateFilePath);
			protected override void WriteTemplateFile() => File.WriteAllText(TemplateFilePath, _text);
			protected override IImmutableList<TemplateField> GetFieldSnapshot() =>
				_text.Split('\u00AB').Skip(1).Select(s => new TemplateField(s.Substring(0, s.IndexOf('\u00BB')))).ToImmutableList();
			protected override CParseItem CreateParseItem() => throw new NotSupportedException();
			public override void BeginUndoGroup(string undoGroupName) { }
			public override void EndUndoGroup() { }
		}
	}
}
