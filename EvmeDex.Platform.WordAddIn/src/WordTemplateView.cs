/*
 * Creates, registers and tears down the editor view that ties one Word document to its template
 * view model, its task panes and its popups. CreateTemplateView refuses a template path that
 * already has a view, adds hidden task panes with a splash view in the fields pane, builds the
 * view model through CreateWordTemplateViewModel and constructs the view. The view's ViewModel
 * setter then registers the view in the static path-keyed dictionary and swaps the splash for the
 * real views. Save and close events go to view model commands, activation refreshes it, and
 * shutdown removes the panes before CloseView clears the view model, which unregisters the view.
 * Message boxes, the shortcut popup and the direct field editor are placed against WindowHandle,
 * which the setter fills in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Services;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views;
using Microsoft.Office.Tools;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Word;
using EvmeDex.Platform.Views.Triggers;
using EvmeDex.Platform.WordInterface;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Components;
using Microsoft.Win32;
using EvmeDex.Platform.WordAddIn.Properties;
using Microsoft.Office.Interop.Word;
using Prism.Services.Dialogs;
using Prism.Events;
using System.Windows.Forms;

namespace EvmeDex.Platform.WordAddIn
{
	internal partial class WordTemplateView
	{
		/// <summary>
		/// Set by AddTemplateView once any view has been registered.
		/// CreateTemplateFromActiveDocument reads it to decide whether it must build a throwaway
		/// host control first.
		/// </summary>
		private static bool s_templateOpened;
		// The aggregator of the view's view model, the one it publishes on and listens to (a Save As that moves the view
		// gives it a new view model with its own aggregator).
		private IEventAggregator _eventAggregator;
		private WordTemplateViewModel _viewModel;
		/// <summary>
		/// Set when the initial field appearance update had to rewrite fields.
		/// NotifyUserIfFieldAppearanceUpdated reads it once and clears it.
		/// </summary>
		private bool _fieldAppearanceUpdated;
		/// <summary>
		/// Set when the update notice could not be shown because another window was active.
		/// ViewSetToForeground shows the notice and clears the flag.
		/// </summary>
		private bool _displayFieldAppearanceWhenSetToForeground;
		/// <summary>
		/// Created lazily by ShowShortcutPopup and reused across shows. It is hidden rather than
		/// closed on deactivation, and ShortcutPopup_Closed sets it back to null.
		/// </summary>
		private MergeFieldShortcutPopup _shortcutPopup;

		/// <summary>
		/// Builds the template model stack for a VSTO-wrapped document and wraps it in a view
		/// model. All pieces share the single WordDocument wrapper and the add-in's UI dispatcher.
		/// The method returns only after the fields view model has finished initializing.
		/// </summary>
		internal static async Task<WordTemplateViewModel> CreateWordTemplateViewModel(Microsoft.Office.Interop.Word.Document document, IContentRepository contentRepository, IDialogService dialogService, IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService, IComponentManagementService componentManagementService, IEventAggregator eventAggregator, ITemplateTranslationService templateTranslationService, ITestBrowserService testBrowserService, string localTemplateFilePath = null)
		{
			var vstoDocument = Globals.Factory.GetVstoObject(document);

			InitializeSynchronizationContext();

			SplashScreenUpdateMessage(eventAggregator, "InitializingFieldEditor");

			// For a web document with a local copy, the local path is used, e.g. an https document
			// with localTemplateFilePath "C:\w\a.dotx" yields "C:\w\a.dotx". Otherwise the
			// document's own FullName is used. CreateTemplateView applies the same rule, so both
			// agree on the key.
			var templateFilePath = (Util.IsWebFilePath(vstoDocument.FullName) && !string.IsNullOrEmpty(localTemplateFilePath)) ? localTemplateFilePath : vstoDocument.FullName;

			ITemplateRepositoryContext templateContext = await contentRepository.GetTemplateRepositoryContextAsync(templateFilePath, AccessMode.ReadWrite);

			// The check runs after the repository context has already been requested. The
			// exception therefore surfaces only after that await completes.
			if (Util.GetTemplateType(templateFilePath) != FileType.MSWordTemplateX)
				throw new Exception("The file '" + templateFilePath + "' cannot be edited as a template.");

			WordDocument wordDocument = new WordDocument(vstoDocument);
			SchedulerProvider schedulerProvider = new SchedulerProvider();
			Dispatcher dispatcher = Globals.ThisAddIn.UIDispatcher;
			TemplateModelIncomingEventProxy eventProxy = new TemplateModelIncomingEventProxy(wordDocument, dispatcher);
			DocxFieldRepository fieldRepository = new DocxFieldRepository(wordDocument);
			ProxyDispatcherTimer timer = new ProxyDispatcherTimer(dispatcher);
			TableCountMonitor tableCountMonitor = new TableCountMonitor(wordDocument, timer);

			IDocxTemplateModel templateModel = new DocxTemplateModel(wordDocument, templateContext, templateTranslationService, schedulerProvider, eventProxy, fieldRepository, tableCountMonitor);

			// The workspace manager is opened for the folder of the model's template path, not the
			// document's, before any view model exists.
			await Globals.ThisAddIn.EnsureWorkspaceManagerOpen(Path.GetDirectoryName(templateModel.TemplateFilePath));

			var viewModel = new WordTemplateViewModel(contentRepository, templateModel, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, Globals.ThisAddIn.CreateTemplateService, Globals.ThisAddIn.EditTemplateService, templateTranslationService, testBrowserService, Globals.ThisAddIn.BaseWebServiceUrl);

			// The fields must be ready before the caller attaches the view model to the view and
			// builds the FieldsView from it.
			await viewModel.FieldsViewModel.Initialize();

			return viewModel;
		}

		/// <exception cref="ArgumentNullException">
		///     <paramref name="document" /> is <see langword="null" />.
		///     <para>-or-</para>
		///     <paramref name="contentRepository" /> is <see langword="null" />.
		/// </exception>
		/// <exception cref="ArgumentException">A Word template view has already been created for the template from the <paramref name="document" />.</exception>
		internal static async Task<WordTemplateView> CreateTemplateView(Microsoft.Office.Interop.Word.Document document, IContentRepository contentRepository, IDialogService dialogService, IMergeTextService mergeTextService, IAdvancedMergeFieldService advancedMergeFieldService, IComponentManagementService componentManagementService, ITemplateTranslationService templateTranslationService, ITestBrowserService testBrowserService, string localTemplateFilePath = null)
		{
			EventAggregator eventAggregator = null;

			if (document == null)
				throw new ArgumentNullException(nameof(document));

			if (contentRepository == null)
				throw new ArgumentNullException(nameof(contentRepository));

			// Picks the same path that CreateWordTemplateViewModel uses as the registry key.
			var templateFilePath = (Util.IsWebFilePath(document.FullName) && !string.IsNullOrEmpty(localTemplateFilePath)) ? localTemplateFilePath : document.FullName;

			// Only an early check: registration itself happens later in the ViewModel setter,
			// whose Dictionary.Add would also throw on a duplicate key.
			if (GetTemplateView(templateFilePath) != null)
				throw new ArgumentException("A Word template view has already been created for the template '" + templateFilePath + "'", nameof(document));

			Logger.Log.CreatingWordEditorWindow();

			eventAggregator = new EventAggregator();

			// Screen updates stay off while the task panes are added, then are turned back on just
			// before the long view model creation.
			Globals.ThisAddIn.Application.ScreenUpdating = false;

			// Each pane is added hidden, restricted to left or right docking and given its saved
			// placement before it is ever shown.
			OutlineHostControl outlineHost = new OutlineHostControl();
			CustomTaskPane outlineTaskPane = Globals.ThisAddIn.CustomTaskPanes.Add(outlineHost, s_outlineTaskPaneTitle, document.ActiveWindow);
			outlineTaskPane.Visible = false;
			outlineTaskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;
			outlineTaskPane.RestorePlacement("Word Outliner", MsoCTPDockPosition.msoCTPDockPositionLeft);

			// The splash view listens on the new aggregator, so SplashScreenUpdateMessage calls
			// made during creation show progress in the fields pane.
			WordAddInSplashView wordUserInterface = new WordAddInSplashView(new WordAddInSplashViewModel(eventAggregator));
			FieldsHostControl fieldsHost = new FieldsHostControl { View = wordUserInterface };

			try
			{
				SplashScreenUpdateMessage(eventAggregator, nameof(Resources.InitializingTemplateEditor));

				CustomTaskPane fieldEditorTaskPane = Globals.ThisAddIn.CustomTaskPanes.Add(fieldsHost, s_fieldsTaskPaneTitle, document.ActiveWindow);
				fieldEditorTaskPane.Visible = false;
				fieldEditorTaskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;
				fieldEditorTaskPane.RestorePlacement("Word Field Editor", MsoCTPDockPosition.msoCTPDockPositionRight);

				// Stays null unless the template belongs to a tutorial workspace, whether cached
				// locally (web path plus local copy) or not. Later code treats a null tutorials
				// pane as absent.
				CustomTaskPane tutorialsTaskPane = null;

				// Workspaces cached to disk
				if (Util.IsWebFilePath(document.Path) && !string.IsNullOrEmpty(localTemplateFilePath) && AuthorWorkspaceUtilities.IsTutorialWorkspace(localTemplateFilePath))
				{
					TutorialsHostControl tutorialsHost = new TutorialsHostControl();
					tutorialsTaskPane = Globals.ThisAddIn.CustomTaskPanes.Add(tutorialsHost, s_tutorialsTaskPaneTitle, document.ActiveWindow);
					tutorialsTaskPane.Visible = false;
					tutorialsTaskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;
					tutorialsTaskPane.RestorePlacement("Word Tutorials Pane", MsoCTPDockPosition.msoCTPDockPositionLeft);
					tutorialsTaskPane.Visible = true;
				}
				// It is a tutorial that has not be cached to disk yet
				else if (AuthorWorkspaceUtilities.IsTutorialWorkspace(document.Path))
				{
					TutorialsHostControl tutorialsHost = new TutorialsHostControl();
					tutorialsTaskPane = Globals.ThisAddIn.CustomTaskPanes.Add(tutorialsHost, s_tutorialsTaskPaneTitle, document.ActiveWindow);
					tutorialsTaskPane.Visible = false;
					tutorialsTaskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;
					tutorialsTaskPane.RestorePlacement("Word Tutorials Pane", MsoCTPDockPosition.msoCTPDockPositionLeft);
					tutorialsTaskPane.Visible = true;
				}

				// The field editor pane is shown only after any tutorials pane, so both appear
				// before the view model exists and the splash is visible meanwhile.
				fieldEditorTaskPane.Visible = true;

				Globals.ThisAddIn.Application.ScreenUpdating = true;

				var viewModel = await CreateWordTemplateViewModel(document, contentRepository, dialogService, mergeTextService, advancedMergeFieldService, componentManagementService, eventAggregator, templateTranslationService, testBrowserService, localTemplateFilePath);
				// The constructor assigns ViewModel, whose setter replaces the splash with the
				// real views and registers the view under the template path.
				WordTemplateView view = new WordTemplateView(Globals.Factory.GetVstoObject(document), viewModel, eventAggregator, fieldEditorTaskPane, outlineTaskPane, tutorialsTaskPane, localTemplateFilePath);

				// Queued rather than awaited, so the view is returned first. The appearance
				// update, the notice and the initial interview update run afterwards on the UI
				// dispatcher.
				Globals.ThisAddIn.UIDispatcher.InvokeAsync(async () =>
				{
					await view.InitialUpdateFieldAppearance();
					view.NotifyUserIfFieldAppearanceUpdated(Globals.ThisAddIn.GetActiveWindowHandle());
					viewModel.DoInitialInterviewUpdate();
				});

				return view;
			}
			catch
			{
				// Detaches the splash view from the host. The exception is then rethrown to the
				// caller unchanged.
				fieldsHost.View = null;

				throw;
			}
		}

		/// <summary>
		/// Looks up a localized message by resource key and publishes it to the splash on the UI
		/// dispatcher. Screen updating is turned on around the call and is always left off
		/// afterwards, whatever it was before. For example, CreateTemplateView turns updating on
		/// before building the view model, this call turns it off again, and the ViewModel setter
		/// turns it back on.
		/// </summary>
		internal static void SplashScreenUpdateMessage(IEventAggregator eventAggregator, string resourceKey)
		{
			Globals.ThisAddIn.Application.ScreenUpdating = true;

			var message = s_resourceAccessor.GetLocalizedString(resourceKey);
			Globals.ThisAddIn.UIDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { eventAggregator.GetEvent<SplashStatusUpdateMessageEvent>().Publish(message); }));

			Globals.ThisAddIn.Application.ScreenUpdating = false;
		}

		/// <exception cref="ArgumentNullException">
		///     <paramref name="templateFilePath" /> is <see langword="null" />.
		///     <para>-or-</para>
		///     <paramref name="view" /> is <see langword="null" />.
		///     <para>-or-</para>
		///     <paramref name="viewModel" /> is <see langword="null" />.
		/// </exception>
		/// <exception cref="ArgumentException">
		///     <paramref name="templateFilePath" /> is empty.
		///     <para>-or-</para>
		///     A Word template view has already been created for the specified template.
		/// </exception>
		internal static void AddTemplateView(string templateFilePath, WordTemplateView view)
		{
			if (templateFilePath == null)
				throw new ArgumentNullException(nameof(templateFilePath));
			if (String.IsNullOrEmpty(templateFilePath))
				throw new ArgumentException("Template file path cannot be empty", nameof(templateFilePath));
			if (view == null)
				throw new ArgumentNullException(nameof(view));

			// Dictionary.Add throws ArgumentException when the key exists. The comparer ignores
			// case, so "A.dotx" and "a.dotx" collide.
			s_wordTemplateViews.Add(templateFilePath, view);

			s_templateOpened = true;
		}

		/// <exception cref="ArgumentNullException">
		///     <paramref name="templateFilePath" /> is <see langword="null" />.
		/// </exception>
		/// <exception cref="ArgumentException">
		///     <paramref name="templateFilePath" /> is empty.
		/// </exception>
		internal static void RemoveTemplateView(string templateFilePath)
		{
			if (templateFilePath == null)
				throw new ArgumentNullException(nameof(templateFilePath));
			if (String.IsNullOrEmpty(templateFilePath))
				throw new ArgumentException("Template file path cannot be empty", nameof(templateFilePath));

			// Removing a path that is not registered is a no-op.
			s_wordTemplateViews.Remove(templateFilePath);
		}

		/// <exception cref="ArgumentNullException">
		///     <paramref name="templateFilePath" /> is <see langword="null" />.
		/// </exception>
		/// <exception cref="ArgumentException">
		///     <paramref name="templateFilePath" /> is empty.
		/// </exception>
		internal static WordTemplateView GetTemplateView(string templateFilePath)
		{
			if (templateFilePath == null)
				throw new ArgumentNullException(nameof(templateFilePath));
			if (String.IsNullOrEmpty(templateFilePath))
				throw new ArgumentException("Template file path cannot be empty", nameof(templateFilePath));

			WordTemplateView view;
			// Returns null when no view is registered for the path.
			return s_wordTemplateViews.TryGetValue(templateFilePath, out view) ? view : null;
		}

		/// <summary>
		/// Exposes the live dictionary values, so enumerating while a view is added or removed
		/// throws.
		/// </summary>
		internal static IEnumerable<WordTemplateView> AllTemplateViews => s_wordTemplateViews.Values;

		/// <summary>
		/// Installs a Windows Forms context only when the thread has none. Awaits that follow can
		/// then resume on this thread.
		/// </summary>
		internal static void InitializeSynchronizationContext()
		{
			if (System.Threading.SynchronizationContext.Current == null)
			{
				// Reinitialize the SynchronizationContext
				System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
			}
		}

		/// <summary>
		/// Turns the active document into a new template via a dialog and the create-template
		/// service, then opens the result for editing. The method does nothing when no document is
		/// open.
		/// </summary>
		internal static void CreateTemplateFromActiveDocument()
		{
			if (Globals.ThisAddIn.Application.Documents.Count == 0)
				return;

			Microsoft.Office.Interop.Word.Document doc = Globals.ThisAddIn.Application.ActiveDocument;

			// A document that is already a template cannot be the source of another.
			if (ThisAddIn.IsEvmeDex12Template(doc))
				throw new InvalidOperationException("Cannot create a new Author template from a document that is already an Author template.");

			// instantiating a control will load the EvmeDex.dll.config.
			// default the custom config path if the do wasn't already open
			if (!s_templateOpened)
			{
				var hostControl = new System.Windows.Forms.Integration.ElementHost();
			}

			TemplateProperties templateProperties = new TemplateProperties();
			templateProperties.SetInitialTemplateProps(FileType.MSWordTemplateX);

			// An unsaved document has an empty Path. It gets no suggested title or file name,
			// while a saved one suggests its name without extension.
			templateProperties.TemplateTitle = (String.IsNullOrEmpty(doc.Path) ? string.Empty : Path.GetFileNameWithoutExtension(doc.Name));

			NewTemplateRequestContext context = new NewTemplateRequestContext(Resources.NewEvmeDexTemplate, Globals.ThisAddIn.ContentRepository, templateProperties) { TemplateFileName = String.IsNullOrEmpty(doc.Path) ? String.Empty : doc.Name };

			// Everything after the dialog runs in its callback, so this method returns before any
			// template is created.
			Globals.ThisAddIn.DialogService.ShowDialog("NewTemplateView", new DialogParametersDictionary(context), async r =>
			{
				if (context.Confirmed)
				{
					// With no pointed-to name given, the chosen file name without extension is
					// used, e.g. "Lease.dotx" gives "Lease".
					if (String.IsNullOrWhiteSpace(templateProperties.PointedToCmp))
						templateProperties.PointedToCmp = Path.GetFileNameWithoutExtension(context.TemplateFileName);

					// Tracks whether blocking succeeded, so the finally block unblocks only what
					// was blocked.
					var backgroundTranslationBlocked = false;

					try
					{
						InitializeSynchronizationContext();

						await Globals.ThisAddIn.EnsureWorkspaceManagerOpen(context.WorkspaceFolderPath);

						await Globals.ThisAddIn.CreateTemplateService.BlockBackgroundTranslationAsync(context.WorkspaceFolderPath, context.TemplateFileName);
						backgroundTranslationBlocked = true;

						// An unsaved document is copied from its content range. A saved one is
						// created from its file on disk.
						if (String.IsNullOrEmpty(doc.Path))
							await Globals.ThisAddIn.CreateTemplateService.CreateTemplateFromRangeAsync(context.WorkspaceFolderPath, context.TemplateFileName, templateProperties, doc.Content, true);
						else
							await Globals.ThisAddIn.CreateTemplateService.CreateTemplateFromFileAsync(context.WorkspaceFolderPath, context.TemplateFileName, templateProperties, doc.FullName);

						// Opens the newly created template by its full path inside the workspace
						// folder.
						await Globals.ThisAddIn.EditTemplateService.EditTemplateAsync(Path.Combine(context.WorkspaceFolderPath, context.TemplateFileName));
					}
					catch (IpcProcessTerminatedException)
					{ }
					catch (Exception ex)
					{
						// An IPC process termination is swallowed silently above. Any other
						// failure is logged and reported in a message box naming the target path.
						Logger.Log.Exception(ex);

						MessageBox(Globals.ThisAddIn.GetActiveWindowHandle(), String.Format(s_resourceAccessor.GetLocalizedString(nameof(Resources.CreateTemplateError)), Path.Combine(context.WorkspaceFolderPath, context.TemplateFileName), ex.Message), Resources.ApplicationName, 0x10);
					}
					finally
					{
						// Background translation is restored for that workspace file whether
						// creation succeeded or failed.
						if (backgroundTranslationBlocked)
							await Globals.ThisAddIn.CreateTemplateService.AllowBackgroundTranslationAsync(context.WorkspaceFolderPath, context.TemplateFileName);
					}
				}
			});
		}

		#region Machinery

		/// <summary>
		/// Wires a view to its document, panes and view model. ViewModel must be assigned last
		/// because its setter reads the task panes and the aggregator set before it.
		/// </summary>
		private WordTemplateView(Microsoft.Office.Tools.Word.Document document, WordTemplateViewModel viewModel, IEventAggregator eventAggregator, CustomTaskPane fieldEditorTaskPane, CustomTaskPane outlineTaskPane, CustomTaskPane tutorialsTaskPane, string localTemplateFilePath = null)
		{
			if (document == null)
				throw new ArgumentNullException(nameof(document));

			// The major version is taken from the application version string, e.g. "16.0" gives
			// 16. A value that is not defined in WordVersion throws.
			Int32 docVersion = Convert.ToInt32(document.Application.Version.Split('.')[0]);
			if (!Enum.IsDefined(typeof(WordVersion), docVersion))
				throw new Exception($"Microsoft Word version '{docVersion}' is not supported.");
			WordVersion = (WordVersion)(Enum.ToObject(typeof(WordVersion), docVersion));

			Document = document;
			Document.BeforeSave += Document_BeforeSave;
			Document.BeforeClose += Document_BeforeClose;
			Document.Shutdown += Document_Shutdown;
			// Subscription to ActivateEvent is deferred to the UI dispatcher, unlike the other
			// document events, which are hooked immediately.
			Globals.ThisAddIn.UIDispatcher.InvokeAsync(() => { Document.ActivateEvent += Document_ActivateEvent; });

			// The outline and fields panes are required. The tutorials pane is optional and is
			// handled only when present.
			OutlineTaskPane = outlineTaskPane ?? throw new ArgumentNullException(nameof(outlineTaskPane));
			OutlineTaskPane.DockPositionChanged += OutlineTaskPane_DockPositionChanged;

			FieldsTaskPane = fieldEditorTaskPane ?? throw new ArgumentNullException(nameof(fieldEditorTaskPane));
			FieldsTaskPane.DockPositionChanged += FieldsTaskPane_DockPositionChanged;

			if (tutorialsTaskPane != null)
			{
				TutorialsTaskPane = tutorialsTaskPane;
				TutorialsTaskPane.DockPositionChanged += TutorialsTaskPane_DockPositionChanged;
			}

			Globals.Ribbons.Ribbon.InitializeRibbon(Document.InnerObject, localTemplateFilePath);

			_eventAggregator = eventAggregator;
			// Assigned after _eventAggregator, though the setter replaces that aggregator with the
			// view model's own Events.
			ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
		}

		private WordVersion WordVersion { get; }

		/// <summary>
		/// Placement is saved only for docked positions, so a floating position is never persisted
		/// and the last docked placement is restored next time.
		/// </summary>
		private void OutlineTaskPane_DockPositionChanged(object sender, EventArgs e)
		{
			if (OutlineTaskPane.DockPosition != MsoCTPDockPosition.msoCTPDockPositionFloating)
				OutlineTaskPane.SavePlacement("Word Outliner");
		}

		private void FieldsTaskPane_DockPositionChanged(object sender, EventArgs e)
		{
			if (FieldsTaskPane.DockPosition != MsoCTPDockPosition.msoCTPDockPositionFloating)
				FieldsTaskPane.SavePlacement("Word Field Editor");
		}

		private void TutorialsTaskPane_DockPositionChanged(object sender, System.EventArgs e)
		{
			if (TutorialsTaskPane.DockPosition != MsoCTPDockPosition.msoCTPDockPositionFloating)
				TutorialsTaskPane.SavePlacement("Word Tutorials Pane");
		}

		/// <summary>
		/// Runs once after creation. When the cached field appearance is stale, it forces an update
		/// and records that the user should be told.
		/// </summary>
		private async System.Threading.Tasks.Task InitialUpdateFieldAppearance()
		{
			// Check the document cache to see if cache was out of sync before starting the doc interop
			if (ViewModel.IsFieldAppearanceUpToDate == false)
			{
				await ViewModel.UpdateFieldAppearanceAsync(force: true);

				// Clears undo so the automatic appearance update cannot be undone by the user.
				ViewModel.UndoClear();

				_fieldAppearanceUpdated = true; // Flag to let the user know (just in case)
			}
		}

		internal event EventHandler Closed;

		/// <summary>
		/// Swapping view models tears down every hook on the old one before hooking the new one.
		/// Setting null only tears down, which is how CloseView detaches. Assigning the same
		/// instance does nothing.
		/// </summary>
		internal WordTemplateViewModel ViewModel
		{
			get { return _viewModel; }
			set
			{
				if (value != _viewModel)
				{
					if (_viewModel != null)
					{
						// Unregisters using the old view model's path. This lets a Save As that
						// moves the template re-register under the new path below.
						RemoveTemplateView(_viewModel.TemplateFilePath);

						_viewModel.SaveTemplateDialogRequest.SaveDialogOpened -= SaveTemplateDialogRequest_SaveDialogOpened;
						_viewModel.MessageBoxRequest.DisplayMessageBox -= MessageBoxRequest_MessageBoxOpened;

						// Unsubscribes from the old aggregator before _eventAggregator is replaced
						// by the new view model's Events.
						_eventAggregator.GetEvent<DirectFieldEditorSizeEvent>().Unsubscribe(ProcessDirectFieldEditorSizeEvent);

						// The merge field assistant shows the old view model's shortcut model: closed, it is built anew for the next.
						_shortcutPopup?.Close();
						_viewModel.CloseCommand.Execute();
					}

					_viewModel = value;

					if (_viewModel != null)
					{
						// From here on, the view publishes and listens only on the new view
						// model's aggregator.
						_eventAggregator = _viewModel.Events;
						_viewModel.SaveTemplateDialogRequest.SaveDialogOpened += SaveTemplateDialogRequest_SaveDialogOpened;
						_viewModel.MessageBoxRequest.DisplayMessageBox += MessageBoxRequest_MessageBoxOpened;

						_eventAggregator.GetEvent<DirectFieldEditorSizeEvent>().Subscribe(ProcessDirectFieldEditorSizeEvent);

						((OutlineHostControl)OutlineTaskPane.Control).OutlineView = new OutlineView { ViewModel = _viewModel.OutlineViewModel };
						FieldsHostControl.View = new FieldsView { ViewModel = _viewModel.FieldsViewModel };
						if (TutorialsTaskPane != null)
							((TutorialsHostControl)TutorialsTaskPane.Control).OutlineView = new TutorialView { DataContext = _viewModel.TutorialViewModel };

						// The handle is taken from the new FieldsView and then serves as owner for
						// message boxes, the shortcut popup and backstage lookup. It keeps its
						// value when ViewModel is set to null.
						WindowHandle = EvmeDex.Platform.Views.Common.VisualTreeUtil.GetTopLevelWindowHandle(FieldsHostControl.FieldsView);

						// Turns screen updating back on after creation-time splash messages left
						// it off.
						Globals.ThisAddIn.Application.ScreenUpdating = true;

						// Registration happens last, after the views are attached. Add throws if
						// another view already holds this path.
						AddTemplateView(_viewModel.TemplateFilePath, this);
					}
				}
			}
		}

		/// <summary>
		/// Casts the fields pane's control, so it holds only while that pane hosts a
		/// FieldsHostControl.
		/// </summary>
		internal FieldsHostControl FieldsHostControl => (FieldsHostControl)FieldsTaskPane.Control;

		internal IntPtr WindowHandle { get; private set; }

		/// <summary>
		/// When the view model returns a zero handle, the view's own window handle is returned so
		/// the caller always gets a window.
		/// </summary>
		internal IntPtr GoToErrorLocation(ParserStackEntry parserStackEntry)
		{
			IntPtr hwnd = ViewModel.GoToErrorLocation(parserStackEntry);

			return (hwnd != IntPtr.Zero) ? hwnd : WindowHandle;
		}

		/// <summary>
		/// Uses the same fallback to WindowHandle when the view model returns zero.
		/// </summary>
		internal IntPtr EditComponent(string componentName)
		{
			IntPtr hwnd = ViewModel.EditComponent(componentName);

			return (hwnd != IntPtr.Zero) ? hwnd : WindowHandle;
		}

		internal void ShowMergeFieldAssistant(string initialSearchText)
		{
			// Multi-line or blank text gives no hint, e.g. "Name\rCity" gives "", while "Name" is
			// passed as is.
			string hintText = String.IsNullOrWhiteSpace(initialSearchText) || initialSearchText.Contains("\r") // Available search text must contain only single-line for use as hint
				? String.Empty
				: initialSearchText;
			ShowShortcutPopup(hintText);
		}

		internal void DeleteCurrentField()
		{
			ViewModel.DeleteCurrentField();
		}

		/// <summary>
		/// A pending notice fires at most once. It is shown now only if this view's window is the
		/// active one, otherwise it is deferred until ViewSetToForeground.
		/// </summary>
		internal void NotifyUserIfFieldAppearanceUpdated(IntPtr activeHWnd)
		{
			if (_fieldAppearanceUpdated == true)
			{
				_fieldAppearanceUpdated = false;

				if (WindowHandle == activeHWnd)
					DisplayMessageBoxCheck(Resources.AutoUpdateFieldAppearenceMessage, "EvmedexAuthor_WordAddIn_FieldAppearenceUpdated_Dialog");
				else
					_displayFieldAppearanceWhenSetToForeground = true;
			}
		}

		/// <summary>
		/// Only the two lists are validated. The remaining arguments pass straight to the view
		/// model.
		/// </summary>
		internal FindReplaceRefsResult FindReplaceRefs(FindReplaceNameList findReplaceNameList, FindReplaceTmplList findReplaceTmplList, String parentComponentName, Boolean convertMultipleChoice, Boolean createTextVar, Boolean readOnly)
		{
			if (findReplaceNameList == null)
				throw new ArgumentNullException(nameof(findReplaceNameList));
			if (findReplaceTmplList == null)
				throw new ArgumentNullException(nameof(findReplaceTmplList));

			return ViewModel.FindReplaceRefs(findReplaceNameList, findReplaceTmplList, parentComponentName, convertMultipleChoice, createTextVar, readOnly);
		}

		/// <summary>
		/// Shows the deferred field appearance notice, if any, after the current dispatcher work,
		/// and clears the flag so it appears once.
		/// </summary>
		internal void ViewSetToForeground()
		{
			if (_displayFieldAppearanceWhenSetToForeground == true)
			{
				_displayFieldAppearanceWhenSetToForeground = false;

				Globals.ThisAddIn.UIDispatcher.InvokeAsync(() => DisplayMessageBoxCheck(Resources.AutoUpdateFieldAppearenceMessage, "EvmedexAuthor_WordAddIn_FieldAppearenceUpdated_Dialog"));
			}
		}

		/// <summary>
		/// For each pane: saves its placement if docked, removes it from the add-in's collection
		/// and disposes it. CloseView then unhooks the view model and the document.
		/// </summary>
		internal void DetachFromDocument()
		{
			if (OutlineTaskPane.DockPosition != MsoCTPDockPosition.msoCTPDockPositionFloating)
				OutlineTaskPane.SavePlacement("Word Outliner");
			Globals.ThisAddIn.CustomTaskPanes.Remove(OutlineTaskPane);
			OutlineTaskPane.Dispose();

			if (FieldsTaskPane.DockPosition != MsoCTPDockPosition.msoCTPDockPositionFloating)
				FieldsTaskPane.SavePlacement("Word Field Editor");
			Globals.ThisAddIn.CustomTaskPanes.Remove(FieldsTaskPane);
			FieldsTaskPane.Dispose();

			if (TutorialsTaskPane != null)
			{
				if (TutorialsTaskPane.DockPosition != MsoCTPDockPosition.msoCTPDockPositionFloating)
					TutorialsTaskPane.SavePlacement("Word Tutorials Pane");
				Globals.ThisAddIn.CustomTaskPanes.Remove(TutorialsTaskPane);
				TutorialsTaskPane.Dispose();
			}

			CloseView();
		}

		/// <summary>
		/// Gives the view model a chance to prompt for saving related files before closing. Unlike
		/// DetachFromDocument, this leaves the task panes in place.
		/// </summary>
		internal void ShutdownDocument()
		{
			ViewModel.PromptToSaveTemplateRelatedFiles();
			CloseView();
		}

		private void CloseView()
		{
			Logger.Log.ClosingWordEditorWindow();

			// Closed is raised while ViewModel is still set, so handlers can still read it.
			// Clearing it afterwards unregisters the view and closes the view model.
			Closed?.Invoke(this, EventArgs.Empty);
			ViewModel = null;

			Document.ActivateEvent -= Document_ActivateEvent;
			Document.BeforeSave -= Document_BeforeSave;
			Document.BeforeClose -= Document_BeforeClose;
			Document.Shutdown -= Document_Shutdown;

			// Setting ViewModel to null has already closed the popup (its Closed handler unhooked
			// the old view model), so this finds nothing left to close.
			_shortcutPopup?.Close();
		}

		/// <summary>
		/// Shows a save dialog built from the request context and writes the result back into that
		/// context. On OK it also copies the chosen names back and leaves Word's backstage.
		/// </summary>
		private void SaveTemplateDialogRequest_SaveDialogOpened(object sender, SaveFileDialogEventArgs e)
		{
			SaveFileDialogRequestContext context = e.Context;

			var dialog = new Microsoft.Win32.SaveFileDialog
			{
				Title = context.Title,

				AddExtension = context.AddExtension,
				CheckFileExists = context.CheckFileExists,
				CheckPathExists = context.CheckPathExists,
				DefaultExt = context.DefaultExt,
				DereferenceLinks = context.DereferenceLinks,
				FileName = context.FileName,
				Filter = context.Filter,
				FilterIndex = context.FilterIndex,
				InitialDirectory = context.InitialDirectory,
				OverwritePrompt = context.OverwritePrompt,
				ValidateNames = context.ValidateNames,
			};

			// A null dialog result counts as false, so the file names are left untouched.
			context.DialogResult = dialog.ShowDialog().GetValueOrDefault();

			if (context.DialogResult)
			{
				context.FileName = dialog.FileName;
				context.FileNames = dialog.FileNames;

				// Sends Escape to the backstage so that Word returns to the document after the
				// file is chosen.
				ExitBackstage();
			}
		}

		private static readonly ResourceAccessor s_resourceAccessor = new ResourceAccessor("Resources");
		private static readonly string s_outlineTaskPaneTitle = s_resourceAccessor.GetLocalizedString("OutlineTaskPaneTitle");
		private static readonly string s_fieldsTaskPaneTitle = s_resourceAccessor.GetLocalizedString("FieldsTaskPaneTitle");
		private static readonly string s_splashTaskPaneTitle = s_resourceAccessor.GetLocalizedString("SplashTaskPaneTitle");
		private static readonly string s_tutorialsTaskPaneTitle = s_resourceAccessor.GetLocalizedString("TutorialsTaskPaneTitle");
		/// <summary>
		/// Paths are matched case-insensitively, so differently cased spellings of one template map
		/// to the same view.
		/// </summary>
		private static readonly Dictionary<string, WordTemplateView> s_wordTemplateViews = new Dictionary<string, WordTemplateView>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Shows a message box through SHMessageBoxCheck, keyed by registryValue so the user can
		/// choose not to see it again. Any exception is swallowed, so the notice is best effort.
		/// </summary>
		private void DisplayMessageBoxCheck(string message, string registryValue, System.Windows.MessageBoxButton button = System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage image = System.Windows.MessageBoxImage.None)
		{
			try
			{
				// Button and image flags are combined, e.g. OK with None gives 0.
				MessageBoxCheck.SHMessageBoxCheck(WindowHandle, message, Resources.ApplicationName, (uint)button | (uint)image, 0, registryValue);
			}
			catch
			{ }
		}

		/// <summary>
		/// The native result is stored back into the specification, which is how the view model
		/// reads the user's answer.
		/// </summary>
		private void MessageBoxRequest_MessageBoxOpened(object sender, MessageBoxEventArgs e)
		{
			e.MessageBoxSpecification.Result = MessageBox(WindowHandle, e.MessageBoxSpecification.Text, Resources.ApplicationName, (int)e.MessageBoxSpecification.Button | (int)e.MessageBoxSpecification.Image);
		}

		/// <summary>
		/// The refresh is queued, and the null check covers activation events arriving after the
		/// view model was cleared.
		/// </summary>
		private void Document_ActivateEvent(object sender, WindowEventArgs e)
		{
			Globals.ThisAddIn.UIDispatcher.InvokeAsync(() => { ViewModel?.Refresh(); });
		}

		/// <summary>
		/// Skips saves already cancelled by another handler. On 2010 every save goes to the view
		/// model, on 2013 and 2016 only non-autosave saves do, and other versions skip it.
		/// </summary>
		private void Document_BeforeSave(object sender, SaveEventArgs e)
		{
			if (e.Cancel == false)
			{
				if ((this.WordVersion == WordVersion.v2010) || ((this.WordVersion == WordVersion.v2013 || this.WordVersion == WordVersion.v2016) && (Document.InnerObject.IsInAutosave == false)))
				{
					WordBeforeSaveArgs eventArgs = new WordBeforeSaveArgs(e);
					ViewModel.BeforeSaveCommand.Execute(eventArgs);
				}
			}
		}

		/// <summary>
		/// Only a close that is not yet cancelled is passed to the view model, wrapped with the
		/// original arguments.
		/// </summary>
		private void Document_BeforeClose(object sender, CancelEventArgs e)
		{
			if (e.Cancel == false)
			{
				WordBeforeCloseArgs eventArgs = new WordBeforeCloseArgs(e);

				ViewModel.BeforeCloseCommand.Execute(eventArgs);
			}
		}

		/// <summary>
		/// Shutdown removes the panes and closes the view, unlike ShutdownDocument, which prompts
		/// to save instead.
		/// </summary>
		private void Document_Shutdown(object sender, EventArgs e)
		{
			DetachFromDocument();
		}

		/// <summary>
		/// Word's GetPoint reports the range's on-screen position and size in pixels. Callers use
		/// the top-left corner to place popups.
		/// </summary>
		private Rect GetRangePosition(Microsoft.Office.Interop.Word.Range range)
		{
			int left, top, width, height;
			Document.ActiveWindow.GetPoint(out left, out top, out width, out height, range);

			return new Rect(left, top, width, height);
		}

		/// <summary>
		/// Imports the shell function by ordinal rather than by name.
		/// </summary>
		private static class MessageBoxCheck
		{
			[DllImport("shlwapi.dll", EntryPoint = "#185", ExactSpelling = true)]
			public static extern int SHMessageBoxCheck(
				[In] IntPtr hwnd,
				[In] string pszText,
				[In] string pszTitle,
				[In] uint uType,
				[In] int iDefault,
				[In] string pszRegVal);
		}

		#endregion Machinery

		#region TS2-7480

		/// <summary>
		/// Collapses any selection to its start, then places the popup at the caret. It returns
		/// early when the view model says the popup cannot open. The selection is collapsed and
		/// measured even when the popup then fails to open.
		/// </summary>
		private void ShowShortcutPopup(string hintText)
		{
			// If there's selected text, change the selection to an insertion point
			Microsoft.Office.Interop.Word.Range selection = Document.ActiveWindow.Selection.Range;
			if (selection.End > selection.Start)
			{
				object start = Type.Missing;
				selection.Collapse(ref start);
			}

			// Get the popup's left/top position (below the line of text in the document)
			Rect selectionRect = GetRangePosition(selection);

			// The can-open state can change over time.
			if (ViewModel?.MergeFieldShortcutViewModel?.CanOpenWindow != true)
				return;

			// Hooks are attached only when the popup is first built, so reusing a hidden popup
			// never doubles them.
			if (_shortcutPopup == null)
			{
				_shortcutPopup = new MergeFieldShortcutPopup { ViewModel = ViewModel.MergeFieldShortcutViewModel };

				// All interaction requests are assumed to be threaded from the shortcut popup's View, as otherwise
				// updates and Closes would be happening on a non-UI thread. No-thread method would require a sync context
				// or Dispatcher.

				ViewModel.MergeFieldShortcutViewModel.RequestClose += HideShortcutPopup;

				// Assign it to the document's window for HWND ownership
				new WindowInteropHelper(_shortcutPopup) { Owner = WindowHandle };

				// Deactivation hides the popup, while Closed drops all hooks and the reference.
				// Topmost keeps it above the document window.
				_shortcutPopup.Closed += ShortcutPopup_Closed;
				_shortcutPopup.Deactivated += ShortcutPopup_Deactivated;
				_shortcutPopup.Topmost = true;
			}

			// The position and initial values are reset on every show, including when a hidden
			// popup is reused.
			_shortcutPopup.SetTopLeftPosition(new Point(selectionRect.Left, selectionRect.Top));
			ViewModel.MergeFieldShortcutViewModel.SetInitialValues(hintText);

			_shortcutPopup.Show();
		}

		/// <summary>
		/// Losing focus returns focus to the document and hides the popup for reuse.
		/// </summary>
		private void ShortcutPopup_Deactivated(object sender, EventArgs e)
		{
			ViewModel.SetFocusToDoc();
			HideShortcutPopup();
		}

		/// <summary>
		/// Unhooks everything and clears the field, so the next show builds a fresh popup.
		/// ViewModel may already be null when the view is closing.
		/// </summary>
		private void ShortcutPopup_Closed(object sender, EventArgs e)
		{
			if (ViewModel != null)
				ViewModel.MergeFieldShortcutViewModel.RequestClose -= HideShortcutPopup;
			_shortcutPopup.Deactivated -= ShortcutPopup_Deactivated;
			_shortcutPopup.Closed -= ShortcutPopup_Closed;
			_shortcutPopup = null;
		}

		/// <summary>
		/// Clearing the selected component means a reused popup starts without the previous choice.
		/// </summary>
		private void HideShortcutPopup()
		{
			_shortcutPopup.Hide();
			ViewModel.MergeFieldShortcutViewModel.SelectedComponent = null;
		}

		/// <summary>
		/// Sizes the direct field editor before asking for it to be shown. The selected field's
		/// bounds are used when there is one, otherwise the caret position with a fixed width of
		/// 150. A null selection leaves ManualSize unset.
		/// </summary>
		private void ProcessDirectFieldEditorSizeEvent(DirectFieldEditorRequestContext context)
		{
			Rect bounds = ViewModel.GetSelectedFieldRect();

			if (bounds.IsEmpty == false)
				context.ManualSize = ScreenInfo.GetScaledRect(WindowHandle, bounds);
			else
			{
				Microsoft.Office.Interop.Word.Range selection = Document.ActiveWindow.Selection.Range;
				if (selection != null)
				{
					// If there's selected text, change the selection to an insertion point
					if (selection.End > selection.Start)
					{
						object start = Type.Missing;
						selection.Collapse(ref start);
					}

					Rect selectionRect = GetRangePosition(selection);
					// Only the width is forced. Height comes from the caret line as GetPoint
					// reports it.
					selectionRect.Width = 150;
					context.ManualSize = ScreenInfo.GetScaledRect(WindowHandle, selectionRect);
				}
			}

			// Publishes in every case, on the current view model's aggregator, whether or not a
			// size was set.
			_eventAggregator.GetEvent<DirectFieldEditorShowEvent>().Publish(context);
		}

		#endregion TS2-7480

		/// <summary>
		/// Forwards to the view model, so it requires a view model to be attached.
		/// </summary>
		internal void NotifyFileStatusChanged()
		{
			ViewModel.NotifyFileStatusChanged();
		}

		#region TS2-8502 - close the ribbon menu

		[DllImport("User32.Dll", SetLastError = true)]
		public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		//Messages
		public const uint WM_KEYDOWN = 0x0100;
		public const uint WM_KEYUP = 0x0101;
		public const uint VK_ESCAPE = 0x1B;

		/// <summary>
		/// Looks for the full-page UI host under the view's window, then its NetUIHWND child, and
		/// sends a key down and up for Escape. If either window is not found, nothing happens.
		/// </summary>
		private void ExitBackstage()
		{
			IntPtr ui = FindWindowEx(WindowHandle, IntPtr.Zero, "FullpageUIHost", string.Empty);
			if (ui != IntPtr.Zero)
			{
				IntPtr uihwnd = FindWindowEx(ui, IntPtr.Zero, "NetUIHWND", string.Empty);
				if (uihwnd != IntPtr.Zero)
				{
					SendMessage(uihwnd, WM_KEYDOWN, new(VK_ESCAPE), IntPtr.Zero);
					SendMessage(uihwnd, WM_KEYUP, new(VK_ESCAPE), IntPtr.Zero);
				}
			}
		}

		#endregion TS2-8502 - close the ribbon menu

		#region TS2-8688 - Missing top of ribbon, no undo button

		/// https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-messageboxexw?redirectedfrom=MSDN
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		static extern MessageBoxResult MessageBox(IntPtr hWnd, String text, String caption, Int32 options);

		#endregion TS2-8688 - Missing top of ribbon, no undo button
	}
}
