/*
 * Tests the Word add-in started as Word would start it. Each test replaces IpcProcess's private
 * static s_thisIpcProcess with a Word process that carries this process's ID, makes a workspace
 * folder with a minimal config, removes any author token, and connects a new ThisAddIn. Dispose
 * disconnects it, restores the saved static value and deletes the folder. The tests check the
 * services and ribbon state, ribbon clicks that end at a WPF type load, template opening and COM
 * calls while unlicensed, and creating a template from a draft.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using EvmeDex.Platform;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Views.Developer.Services;
using EvmeDex.Platform.WordAddIn;
using Microsoft.Office.Tools.Ribbon;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Tests.WordAddIn
{
	/// <summary>
	/// Parallel runs are disabled because every test swaps the same static field and starts the
	/// add-in's IPC listener.
	/// </summary>
	[CollectionDefinition(nameof(WordAddInCollection), DisableParallelization = true)]
	public class WordAddInCollection { }

	/// <summary>
	/// The add-in as Word loads it (README's example): the test takes Word's part, its process being Word's for IPC
	/// (WINWORD), and the stand-ins of Word and VSTO. WPF is not in Mono: the ribbon's Load and the template view stop
	/// at WordTemplateView, whose fields hold WPF windows.
	/// </summary>
	[Collection(nameof(WordAddInCollection))]
	public class WordAddInTests : IDisposable
	{
		/// <summary>
		/// Reached by reflection because the field is private and static.
		/// </summary>
		static readonly FieldInfo s_thisIpcProcess = typeof(IpcProcess).GetField("s_thisIpcProcess", BindingFlags.NonPublic | BindingFlags.Static);
		/// <summary>
		/// The value in place before the test, which Dispose puts back.
		/// </summary>
		readonly object _ipcProcess = s_thisIpcProcess.GetValue(null);
		readonly string _workspace = Path.Combine(Path.GetTempPath(), "evmedex-wordaddin-" + Guid.NewGuid().ToString("N"));
		readonly Microsoft.Office.Interop.Word.Application _word = new Microsoft.Office.Interop.Word.Application();
		readonly Microsoft.Office.Tools.Word.ApplicationFactory _factory = new Microsoft.Office.Tools.Word.ApplicationFactory();
		readonly ThisAddIn _addIn;

		public WordAddInTests()
		{
			// A Lazy that yields a WordProcess with the current process ID, so IPC treats this
			// process as Word.
			s_thisIpcProcess.SetValue(null, new Lazy<IpcProcess>(() => new WordProcess { Id = Process.GetCurrentProcess().Id }));
			Directory.CreateDirectory(_workspace);
			// A minimal workspace configuration file under the name AuthorWorkspaceUtilities
			// expects.
			File.WriteAllText(Path.Combine(_workspace, AuthorWorkspaceUtilities.WorkspaceConfigFileName), "<AuthorWorkspace />");
			// Unlicensed: no Author token, as one left by a run that ended early would be read with a machine key WMI can't give here.
			File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\EvmeDex\EvmeDexAuthor.auth");

			_addIn = new ThisAddIn(_factory, _word);
			// OnConnection starts the add-in's services and the ribbon load. OnDisconnection in
			// Dispose undoes it.
			_addIn.OnConnection();
		}

		public void Dispose()
		{
			_addIn.OnDisconnection();
			// Restored before the folder is deleted, so later tests see the original process
			// object.
			s_thisIpcProcess.SetValue(null, _ipcProcess);
			Directory.Delete(_workspace, true);
		}

		[Fact]
		public void Starting_MakesTheServicesAndComObject_ThenTheRibbonsLoadStopsAtWpf()
		{
			Assert.IsType<AddInComAPI>(_addIn.ComAddInObject);
			Assert.IsType<MergeTextService>(_addIn.MergeTextService);
			Assert.NotNull(_addIn.CreateTemplateService);
			Assert.NotNull(_addIn.EditTemplateService);
			Assert.True(IpcListener.IsRunning);
			// The ribbon's load records exactly one exception, and it must be a WPF load failure.
			StopsAtWpf(Assert.Single(_addIn.RibbonLoadExceptions));
		}

		[Fact]
		public void Starting_TheTemplateCommandsWaitForATemplateView()
		{
			var controls = _factory.GetRibbonFactory().LoadedRibbons.Single().Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).ToList();
			// Every control except Create Template, Update License and Author Help is disabled,
			// and the label names a failing control.
			Assert.All(controls.Where(c => c.Label != "Create Template" && c.Label != "Update License" && c.Label != "Author Help"), c => Assert.False(c.Enabled, c.Label));
			Assert.True(controls.Single(c => c.Label == "Create Template").Enabled);
		}

		[Fact]
		public void ReadmeExample_OpensADocxAndPressesTwoRibbonButtons_UpToTheirWpfViews()
		{
			// The file sits in the workspace's parent folder and is named after the unique
			// workspace folder, so it is unique too and outside the workspace.
			var path = Path.Combine(_workspace, "..", Path.GetFileName(_workspace) + ".docx");
			using (var d = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
				d.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text("Dear client,")))));
			try
			{
				_word.Documents.Open(path);
				// Opening raises Word's events. Any exception their handlers record must be a WPF
				// load failure.
				Assert.All(_word.EventHandlerExceptions, StopsAtWpf);

				// Flattens menus recursively so buttons inside a RibbonMenu are found too.
				IEnumerable<RibbonControl> Controls(IEnumerable<RibbonControl> items) => items.SelectMany(c => new[] { c }.Concat(c is RibbonMenu m ? Controls(m.Items) : Enumerable.Empty<RibbonControl>()));
				var buttons = _factory.GetRibbonFactory().LoadedRibbons.SelectMany(r => r.Tabs).SelectMany(t => t.Groups)
					.SelectMany(g => Controls(g.Items)).OfType<RibbonButton>().ToList();
				// Record.Exception catches the click's failure so its message and stack can be
				// checked.
				var updateLicense = Record.Exception(() => buttons.First(b => b.Label == "Update License").PerformClick());
				Assert.Contains("PresentationFramework", updateLicense.Message);
				Assert.Contains("ShowUpdateLicenseDialog", updateLicense.StackTrace); // its licensing notice is RequiredLicensingUpdateView (WPF)
				// Create Template's click also ends at a WPF type.
				StopsAtWpf(Record.Exception(() => buttons.First(b => b.Label == "Create Template").PerformClick()));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public async Task OpeningATemplateAsIpcRequestsDo_Unlicensed_OpensItInWordWithNoTemplateView()
		{
			string templatePath = Path.Combine(_workspace, "Letter.docx");
			using (var package = WordprocessingDocument.Create(templatePath, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
				package.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph()));

			// No author token exists, so the add-in is unlicensed.
			Assert.False(_addIn.IsLicenseValid);
			await _addIn.EditTemplate(templatePath); // as EditTemplateRequest, EditComponentRequest, GoToParserErrorRequest do

			Assert.Equal(templatePath, _addIn.ActiveDocument.FullName);
			// The document opens, but with no license no task pane for a template view is added.
			Assert.Empty(_addIn.CustomTaskPanes);
		}

		[Fact]
		public void ComApiCalls_Unlicensed_ReachNoTemplateView()
		{
			var api = Assert.IsAssignableFrom<IAddInComAPI>(_addIn.ComAddInObject);
			string templatePath = Path.Combine(_workspace, "Letter.docx");
			using (var package = WordprocessingDocument.Create(templatePath, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
				package.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph()));
			_word.Documents.Open(templatePath);

			// Each COM call is made with no template view present, and none of them adds a task
			// pane.
			api.GoToFieldEditor();
			api.ShowMergeFieldAssistant("Client");
			api.DeleteCurrentField();
			Assert.Empty(_addIn.CustomTaskPanes);
		}

		[Fact]
		public void CreatingATemplate_WritesTheNewDocxWithItsTitleAndDescription()
		{
			string basedOn = Path.Combine(_workspace, "Draft.docx");
			using (var package = WordprocessingDocument.Create(basedOn, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
				package.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text("Dear client,")))));
			string templatePath = Path.Combine(_workspace, "Letter.docx");

			// Creates Letter.docx from Draft.docx with a title and a description. The final
			// argument is true.
			var document = _addIn.CreateTemplate(templatePath, "Letter", "A letter to a client", basedOn, true);

			Assert.Same(document, _addIn.ActiveDocument);
			Assert.Equal(templatePath, document.FullName);
			using (var package = WordprocessingDocument.Open(templatePath, false))
			{
				// The body text is copied from the draft.
				Assert.Equal("Dear client,", package.MainDocumentPart.Document.Body.InnerText);
				// Title and description are stored in the package's core properties.
				Assert.Equal("Letter", package.PackageProperties.Title);
				Assert.Equal("A letter to a client", package.PackageProperties.Description);
			}
			// The new document is recognised as an EvmeDex 12 template.
			Assert.True(ThisAddIn.IsEvmeDex12Template(document));
		}

		/// <summary>
		/// Under Mono the path stops where it loads a WPF type: WordTemplateView (its shortcut popup is a WPF window),
		/// the template view model of EvmeDex.Platform.Views.Developer, a WPF view, or WindowsBase's DispatcherOperation&lt;T&gt; (missing in Mono).
		/// </summary>
		static void StopsAtWpf(Exception e)
		{
			// Accepts the three exception types a missing or unloadable assembly or type can
			// raise. The message falls back to "no exception" when e is null.
			Assert.True(e is TypeLoadException || e is BadImageFormatException || e is FileNotFoundException, e?.ToString() ?? "no exception");
			// The message must name one of the WPF assemblies or WordTemplateView.
			Assert.Matches("PresentationFramework|WindowsBase|WordTemplateView", e.Message);
		}
	}
}
