using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.FileSystemContent;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common.Interfaces;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using Xunit;

namespace EvmeDex.Tests.Automator
{
	/// <summary>
	/// A form template opened in Automator: FormDocument.LoadComponents opens the template's context and builds its
	/// FormTemplateModel; the viewer's callbacks save the template's settings; Component Studio's "edit template" opens a
	/// form template in Automator's own window. The native viewer (EvmeDex.Platform.Native.FormView.dll) is not here.
	/// </summary>
	public class FormTemplateModelTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets a fresh folder with a
		/// unique name, and Dispose removes it together with its contents.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "evmedex-automator-" + Guid.NewGuid().ToString("N"));

		public FormTemplateModelTests() => Directory.CreateDirectory(_folder);

		public void Dispose() => Directory.Delete(_folder, true);

		[Fact]
		public void OpeningAFormTemplate_LoadsItsComponentsAndProperties()
		{
			using (var content = new FileSystemContentRepository())
			{
				string templatePath = CreateWorkspace(content);
				// The translation service shares the repository and is disposed before the
				// repository's using block ends.
				var translation = new TemplateTranslationService(content);
				// What FormDocument.LoadComponents does when the viewer has opened a template.
				ITemplateRepositoryContext context = content.GetTemplateRepositoryContext(templatePath, AccessMode.ReadOnly);
				using (var model = New<TemplateModelBase>("FormTemplateModel", new NativeFormDocument(templatePath, new[] { "Tenant Name" }),
					context, translation, new SchedulerProvider()))
				{
					// Starts the interview translation in the background; its result is awaited
					// further down through BackgroundWork.
					model.DoInitialInterviewUpdate();

					Assert.Equal("Residential lease", model.TemplateRepositoryContext.TemplateProperties.TemplateTitle);
					// The component file is found from the properties' PointedToCmp value "Lease",
					// resolved as Lease.cmp in the template's folder.
					Assert.Equal(Path.Combine(_folder, "Lease.cmp"), model.ComponentRepositoryContext.FilePath);
					var field = Assert.Single(model.GetTemplateFieldSnapshot());
					Assert.Equal("Tenant Name", field.FieldText);
					Assert.Equal(INSERT_FILE_ALLOWED.NONE, field.InsertFileAllowed);
					// The interview translated from the form's field and the template's component file.
					var interview = model.TemplateTracker.BackgroundWork.GetAwaiter().GetResult();
					// The failure message joins the translation errors, so a failing run shows
					// why.
					Assert.False(interview.HasErrors, string.Join("; ", interview.Errors.Select(e => e.Message)));
					// The field's text matches the variable stored in Lease.cmp, so the interview
					// emits that component.
					Assert.Contains("Tenant Name", interview.EmittedComponentsList);
				}
				// Closing the document (FormDocument.CloseComponents) closes the template's context with its model.
				Assert.True(context.IsDisposed);
				((IDisposable)translation).Dispose();
			}
		}

		[Fact]
		public void TheViewersInterviewOptions_AreSavedInTheTemplatesSettings()
		{
			using (var content = new FileSystemContentRepository())
			{
				string templatePath = CreateWorkspace(content);
				// FormDocument.SetIntvwName, SetDfltIntvw and SaveTemplate on the context LoadComponents opened.
				using (var context = content.GetTemplateRepositoryContext(templatePath, AccessMode.ReadOnly))
				{
					// These are written on one context and read back through a newly opened one,
					// so the asserts only pass if SaveChanges wrote them to the template's
					// settings.
					context.TemplateProperties.CustomInterview = "Lease Interview";
					context.TemplateProperties.GenerateDefaultInterview = false;
					context.SaveChanges();
				}

				using (var context = content.GetTemplateRepositoryContext(templatePath, AccessMode.ReadOnly))
				{
					Assert.Equal("Lease Interview", context.TemplateProperties.CustomInterview);
					Assert.False(context.TemplateProperties.GenerateDefaultInterview);
					// The title was set by CreateWorkspace, not here; it survives, so saving keeps
					// properties the save did not touch.
					Assert.Equal("Residential lease", context.TemplateProperties.TemplateTitle);
				}
			}
		}

		[Fact]
		public async Task EditingAFormTemplateFromComponentStudio_OpensItInAutomatorsWindow()
		{
			// An empty file is enough, because the service only receives the path and hands it on.
			string templatePath = Path.Combine(_folder, "Lease.hpt");
			File.WriteAllBytes(templatePath, new byte[0]);
			// The App: its OpenFileAsync shows the form template in its window (FormWindow.ProcessAutomatorCommandLine).
			var app = new OpenFileRecorder();
			using (var content = new FileSystemContentRepository())
			{
				// The service gets the repository and the recorder in the places where Automator
				// passes its content repository and its App.
				var service = New<IEditTemplateService>("AutomatorEditTemplateService", content, app);

				// Awaited inside the using block so the repository stays open for the whole call.
				await service.EditTemplateAsync(templatePath);
			}

			// The recorder holds the parsed command line, and its target must be the template path
			// unchanged.
			Assert.Equal(templatePath, app.Opened.CommandTarget);
		}

		[Fact]
		public void WithoutTheNativeViewer_NoFormSessionIsCreated()
		{
			// HotFormsWindow.CondCreateSession shows the message and leaves the session null; ProcessAutomatorCommandLine
			// then returns without opening the template.
			IHotFormsSession session = HotForms.CreateSession(HF_STYPE.AUTOMATOR, out string error);

			// Without the native viewer, the session comes back null and the error text explains
			// why.
			Assert.Null(session);
			Assert.False(string.IsNullOrEmpty(error));
		}

		/// <summary>
		/// Makes one of Automator's internal classes as its App and FormDocument do (by reflection: under Mono, code that
		/// sees Automator's internals loads its WPF content attributes, which fails).
		/// </summary>
		private static T New<T>(string typeName, params object[] args) =>
			(T)Activator.CreateInstance(Assembly.Load("Automator").GetType("EvmeDex.Platform.Automator." + typeName, true),
				BindingFlags.Instance | BindingFlags.NonPublic, null, args, null);

		/// <summary>
		/// Lease.hpt (the form itself is read by the native viewer only) with its settings (title, ID, Lease.cmp) and Lease.cmp
		/// holding the text variable of the form's field.
		/// </summary>
		private string CreateWorkspace(FileSystemContentRepository content)
		{
			string templatePath = Path.Combine(_folder, "Lease.hpt");
			string cmpPath = Path.Combine(_folder, "Lease.cmp");
			// The .hpt is left empty because only the native viewer reads the form itself.
			File.WriteAllBytes(templatePath, new byte[0]);
			content.CreateComponentRepository(cmpPath);
			// The repository is created and then opened read-write as the primary collection, so
			// the variable can be added and saved.
			IComponentRepository repository = content.GetComponentRepository(cmpPath, AccessMode.ReadWrite, ComponentCollectionMode.Primary);
			repository.Add(new TextVariable("Tenant Name"));
			// Saved before the repository is released, so Lease.cmp on disk holds the variable
			// when the model opens it.
			repository.SaveChanges();
			content.ReleaseComponentRepository(repository);
			// PointedToCmp names the component file without its extension. A new ID is generated
			// for each workspace.
			content.SaveTemplateProperties(templatePath, new TemplateProperties { PointedToCmp = "Lease", TemplateTitle = "Residential lease", TemplateId = Guid.NewGuid().ToString("D") });
			return templatePath;
		}

		/// <summary>
		/// Stands in for the native viewer's template document and its session: the calls the form model makes are
		/// answered (file name, the fields' texts as plain text, the assembly callbacks); the others are not made.
		/// </summary>
		private sealed class NativeFormDocument : IHotFormsDocument, IHotFormsSession
		{
			private readonly string _filePath;
			/// <summary>
			/// Each entry becomes one field, in order, when ExtractTranslationFields fills its
			/// lists.
			/// </summary>
			private readonly string[] _fieldTexts;

			public NativeFormDocument(string filePath, string[] fieldTexts) { _filePath = filePath; _fieldTexts = fieldTexts; }

			/// <summary>
			/// The class implements both interfaces, so the session of the document is the same
			/// object.
			/// </summary>
			public IHotFormsSession Session => this;
			/// <summary>
			/// Reports the template path and success.
			/// </summary>
			public bool GetFileName(out string filename) { filename = _filePath; return true; }
			public bool IsTemplate() => true;
			public bool IsModified() => false;
			/// <summary>
			/// Reports success without keeping the callbacks, so nothing calls back into the model
			/// through them.
			/// </summary>
			public bool SetEvmeDexAsmCallbacks(IAssembly pasmdoc) => true;
			public void EndCommand() { }
			/// <summary>
			/// The three lists stay parallel, with one entry per field in each: the text, an insert
			/// flag of false and a null location.
			/// </summary>
			public void ExtractTranslationFields(List<string> fieldTexts, List<bool> insertAllowed, List<string> fieldLocations)
			{
				foreach (string text in _fieldTexts)
				{
					fieldTexts.Add(text);
					insertAllowed.Add(false);
					fieldLocations.Add(null);
				}
			}
			/// <summary>
			/// Equality is by reference, so only this same object equals it.
			/// </summary>
			public bool Equals(IHotFormsDocument other) => ReferenceEquals(this, other);

			/// <summary>
			/// From here on each member throws NotSupportedException, so an unexpected call from
			/// the model fails the test loudly instead of returning an invented value.
			/// </summary>
			public bool GetTitle(out string title) => throw new NotSupportedException();
			public bool IsFilled() => throw new NotSupportedException();
			public bool IsDocument() => throw new NotSupportedException();
			public bool MakeFilled(out IHotFormsDocument newpdoc, out string errmsg) => throw new NotSupportedException();
			public bool HasInterview() => throw new NotSupportedException();
			public bool HasOldFormWizard() => throw new NotSupportedException();
			public bool SetModified(bool modified) => throw new NotSupportedException();
			public bool MayNeedUpdate() => throw new NotSupportedException();
			public bool CanSaveAsFillablePDF() => throw new NotSupportedException();
			public string GetAddendumText(bool forceAdm, bool fillable) => throw new NotSupportedException();
			public bool GetSaveAsInfo(out string filter, out string dfltext, out int fillableFilterIndex) => throw new NotSupportedException();
			public bool Save(out string errmsg) => throw new NotSupportedException();
			public bool SaveAs(string filename, out string errmsg) => throw new NotSupportedException();
			public bool SaveAsEx(string filename, out string errmsg, HF_CONVERT convOpt, bool forceAdm, nint hwndOwner) => throw new NotSupportedException();
			public bool SaveCopyAs(string filename, out string errmsg) => throw new NotSupportedException();
			public bool SaveCopyAsEx(string filename, out string errmsg, HF_CONVERT convOpt, bool forceAdm, nint hwndOwner, HDPDFSecurityData psec) => throw new NotSupportedException();
			public bool Close() => throw new NotSupportedException();
			public bool SetMetadata(string name, string value) => throw new NotSupportedException();
			public bool GetMetadata(string name, out string value) => throw new NotSupportedException();
			public int PageCount() => throw new NotSupportedException();
			public bool InsertPages(int pagenum, IHotFormsDocument pdocFrom, int frompagenum, int nrpages, out string errmsg) => throw new NotSupportedException();
			public IHotFormsField GetFirstField() => throw new NotSupportedException();
			public IHotFormsField GetNextField(IHotFormsField pfield) => throw new NotSupportedException();
			public bool SetEvmeDexEditCallbacks(IEditDoc peditdoc) => throw new NotSupportedException();
			/// <summary>
			/// Only the list-filling overload above is answered; this one, which returns a single
			/// string, throws.
			/// </summary>
			public string ExtractTranslationFields() => throw new NotSupportedException();
			public bool IsValid(IHotFormsDocument doc) => throw new NotSupportedException();
			public bool IsOpen(string filename, out IHotFormsDocument doc) => throw new NotSupportedException();
			public bool GetOpenInfo(out string initialDir) => throw new NotSupportedException();
			public bool New(out IHotFormsDocument doc, bool isPDF, out string errmsg) => throw new NotSupportedException();
			public bool Open(out IHotFormsDocument doc, string filename, out string errmsg) => throw new NotSupportedException();
			public bool OpenEx(out IHotFormsDocument doc, string tmplfilename, string tempfilename, out string errmsg) => throw new NotSupportedException();
			public bool Open2(out IHotFormsDocument doc, string filename) => throw new NotSupportedException();
			public IHotFormsViewer CreateViewer(uint style, int x, int y, int w, int h, nint hwndParent) => throw new NotSupportedException();
			public bool DestroyViewer(IHotFormsViewer viewer) => throw new NotSupportedException();
			public bool IsViewer(nint hwnd) => throw new NotSupportedException();
			public bool IsViewer(nint hwnd, out IHotFormsViewer viewer) => throw new NotSupportedException();
			public bool RemoveTempFiles() => throw new NotSupportedException();
			public bool SetCurrentPrinter(string pname) => throw new NotSupportedException();
			public bool GetCurrentPrinter(out string pname) => throw new NotSupportedException();
			public bool GetDefaultAppViewerRect(out int x, out int y, out int w, out int h) => throw new NotSupportedException();
			public bool IsViewerMessage(nint hwndCtrl, nint hwnd, int message, nint wParam, nint lParam, int pt_x, int pt_y, int time) => throw new NotSupportedException();
			public bool GetPrevTitle(int i, bool abbrev, out string title) => throw new NotSupportedException();
			public bool OnWinIniChange(string lpszSectionName) => throw new NotSupportedException();
			public bool NotifyOptionsChange() => throw new NotSupportedException();
			public bool FillCtrlFinish() => throw new NotSupportedException();
			public bool FillCtrlFinishWithoutChecks() => throw new NotSupportedException();
			public void FillCtrlClose() => throw new NotSupportedException();
			public void FillCtrlDestroy() => throw new NotSupportedException();
			public bool BeginModalDialogBox(nint hwndOwner) => throw new NotSupportedException();
			public bool EndModalDialogBox(nint hwndOwner) => throw new NotSupportedException();
			public bool CloseOvflOptDlg() => throw new NotSupportedException();
			public bool InitPrinting(nint hwndOwner) => throw new NotSupportedException();
			public bool Recovery(nint hwndOwner) => throw new NotSupportedException();
			public bool OnCommand(int id) => throw new NotSupportedException();
			public bool EditColorsDlg(nint hwndOwner) => throw new NotSupportedException();
			public bool SetPrintMode(bool form, bool data) => throw new NotSupportedException();
			public bool SetPrintCopies(int copies) => throw new NotSupportedException();
			public bool SetPrintDuplex() => throw new NotSupportedException();
			public bool SetPrintPaperSize(Int16 psize) => throw new NotSupportedException();
			public bool SetPrintPaperSizeText(string psize) => throw new NotSupportedException();
			public bool SetPrintPaperSource(Int16 psrc) => throw new NotSupportedException();
			public bool SetPrintPaperSourceText(string psrc) => throw new NotSupportedException();
			public bool PrintCurrentDoc(bool showDlg) => throw new NotSupportedException();
			public bool SetAppCallbacks(IHotFormsApp papp) => throw new NotSupportedException();
			public IHotFormsDocument GetDoc(nint nativeDoc) => throw new NotSupportedException();
			public void NotifyDocClosed(nint nativeDoc) => throw new NotSupportedException();
		}

		/// <summary>Automator's App as its edit-template service sees it: records the command line it is asked to open.</summary>
		private sealed class OpenFileRecorder : IOpenFileService
		{
			/// <summary>
			/// Stays null until OpenFileAsync is called, and then holds the command line from the
			/// most recent call.
			/// </summary>
			public CommandSwitchParser Opened { get; private set; }

			public Task<ITopLevelWindow> OpenFileAsync(CommandSwitchParser commandLine, bool openInNewWindow)
			{
				Opened = commandLine;
				// Returns an already completed task with no window, so an awaiting caller
				// continues at once and receives null.
				return Task.FromResult<ITopLevelWindow>(null);
			}
		}
	}
}
