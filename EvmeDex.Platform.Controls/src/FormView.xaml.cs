/*
 * Hosts a form viewer inside a WPF UserControl and exposes the viewer's menu operations as WPF
 * routed commands. A static table of RoutedUICommands with localized text and optional key
 * gestures is shared by every instance. Each instance binds those commands in InitCommands to a
 * pair of wrapper methods: a CanX method asks the viewer whether a command id is enabled (and for
 * some, checked), and an X method sends that id to the viewer. All viewer access goes through a
 * FormViewHost created in the constructor, and every wrapper returns false or does nothing when
 * that host or its viewer is absent, as in the designer or a 64-bit process. Checked states of
 * toggle and tool commands are copied into notifying properties whenever WPF re-queries
 * CanExecute, so InvalidateCommands refreshes both enablement and those properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using EvmeDex.Platform.Utility;
using System.Diagnostics;
using System.ComponentModel;
using EvmeDex.Platform.Controls.Properties;

namespace EvmeDex.Platform.Controls
{
	/// <summary>
	/// Logic for FormView.xaml
	/// </summary>
	public partial class FormView : UserControl, INotifyPropertyChanged
	{
		#region ICommands
		/// <summary>
		/// Each command carries a localized menu text from the resources, a name and FormView as
		/// owner type; the optional fourth argument, built by FKey, attaches one keyboard gesture.
		/// These fields are static and shared, so a command is handled only when it routes to a
		/// FormView instance whose InitCommands has added a binding for it.
		/// </summary>
		public static RoutedUICommand NewCommand = new RoutedUICommand(Properties.Resources.FV_New, "New", typeof(FormView), FKey(Key.N, ModifierKeys.Control));
		public static RoutedUICommand OpenCommand = new RoutedUICommand(Properties.Resources.FV_Open, "Open", typeof(FormView), FKey(Key.O, ModifierKeys.Control));
		/// <summary>
		/// Commands created without an FKey argument, like this one, have no keyboard shortcut and
		/// can be raised only from menus, buttons or code.
		/// </summary>
		public static RoutedUICommand CloseCommand = new RoutedUICommand(Properties.Resources.FV_Close, "Close", typeof(FormView));
		public static RoutedUICommand CloseAllCommand = new RoutedUICommand(Properties.Resources.FV_CloseAll, "CloseAll", typeof(FormView));
		public static RoutedUICommand SaveCommand = new RoutedUICommand(Properties.Resources.FV_Save, "Save", typeof(FormView), FKey(Key.S, ModifierKeys.Control));
		/// <summary>
		/// F12 is registered with no modifier, so the plain key press fires Save As.
		/// </summary>
		public static RoutedUICommand SaveAsCommand = new RoutedUICommand(Properties.Resources.FV_SaveAs, "SaveAs", typeof(FormView), FKey(Key.F12, ModifierKeys.None));
		public static RoutedUICommand SendDocToMailCommand = new RoutedUICommand(Properties.Resources.FV_SendDocToMail, "SendDocToMail", typeof(FormView));
		public static RoutedUICommand SendAddmToClipboardCommand = new RoutedUICommand(Properties.Resources.FV_SendAddmToClipboard, "SendAddmToClipboard", typeof(FormView));
		public static RoutedUICommand SendAddmToWordProcessorCommand = new RoutedUICommand(Properties.Resources.FV_SendAddmToWordProcessor, "SendAddmToWordProcessor", typeof(FormView));
		public static RoutedUICommand PrintCommand = new RoutedUICommand(Properties.Resources.FV_Print, "Print", typeof(FormView), FKey(Key.P, ModifierKeys.Control));
		public static RoutedUICommand PrintSetupCommand = new RoutedUICommand(Properties.Resources.FV_PrintSetup, "PrintSetup", typeof(FormView));
		public static RoutedUICommand FormInterviewCommand = new RoutedUICommand(Properties.Resources.FV_TplProps_Interview, "FormInterview", typeof(FormView));
		public static RoutedUICommand FormPrintingCommand = new RoutedUICommand(Properties.Resources.FV_TplProps_Printing, "FormPrinting", typeof(FormView));
		public static RoutedUICommand FormAddendumCommand = new RoutedUICommand(Properties.Resources.FV_TplProps_Addendum, "FormAddendum", typeof(FormView));
		public static RoutedUICommand ExitCommand = new RoutedUICommand(Properties.Resources.FV_Exit, "Exit", typeof(FormView));
		public static RoutedUICommand UndoCommand = new RoutedUICommand(Properties.Resources.FV_Undo, "Undo", typeof(FormView), FKey(Key.Z, ModifierKeys.Control));
		public static RoutedUICommand RedoCommand = new RoutedUICommand(Properties.Resources.FV_Redo, "Redo", typeof(FormView), FKey(Key.Y, ModifierKeys.Control));
		public static RoutedUICommand CutCommand = new RoutedUICommand(Properties.Resources.FV_Cut, "Cut", typeof(FormView), FKey(Key.X, ModifierKeys.Control));
		public static RoutedUICommand CopyCommand = new RoutedUICommand(Properties.Resources.FV_Copy, "Copy", typeof(FormView), FKey(Key.C, ModifierKeys.Control));
		public static RoutedUICommand PasteCommand = new RoutedUICommand(Properties.Resources.FV_Paste, "Paste", typeof(FormView), FKey(Key.V, ModifierKeys.Control));
		/// <summary>
		/// The third FKey argument sets the text WPF shows for the gesture in menus; here the
		/// Delete key is shown as "Del".
		/// </summary>
		public static RoutedUICommand DeleteCommand = new RoutedUICommand(Properties.Resources.FV_Delete, "Delete", typeof(FormView), FKey(Key.Delete, ModifierKeys.None, "Del"));
		public static RoutedUICommand SelectAllCommand = new RoutedUICommand(Properties.Resources.FV_SelectAll, "SelectAll", typeof(FormView), FKey(Key.A, ModifierKeys.Control));
		public static RoutedUICommand CopyAddendumCommand = new RoutedUICommand(Properties.Resources.FV_CopyAddendum, "CopyAddendum", typeof(FormView));
		public static RoutedUICommand InsertPagesCommand = new RoutedUICommand(Properties.Resources.FV_InsertPages, "InsertPages", typeof(FormView));
		public static RoutedUICommand DeletePagesCommand = new RoutedUICommand(Properties.Resources.FV_DeletePages, "DeletePages", typeof(FormView));
		public static RoutedUICommand ReplaceStaticContentCommand = new RoutedUICommand(Properties.Resources.FV_ReplaceStaticContent, "ReplaceStaticContent", typeof(FormView));
		public static RoutedUICommand FindCommand = new RoutedUICommand(Properties.Resources.FV_Find, "Find", typeof(FormView), FKey(Key.F, ModifierKeys.Control));
		public static RoutedUICommand FindNextCommand = new RoutedUICommand(Properties.Resources.FV_FindNext, "FindNext", typeof(FormView), FKey(Key.F3, ModifierKeys.None));
		/// <summary>
		/// F3 alone maps to FindNext and Ctrl+F3 to FindPrevious, so the same key is split between
		/// the two commands only by the modifier.
		/// </summary>
		public static RoutedUICommand FindPreviousCommand = new RoutedUICommand(Properties.Resources.FV_FindPrevious, "FindPrevious", typeof(FormView), FKey(Key.F3, ModifierKeys.Control));
		public static RoutedUICommand GoToCommand = new RoutedUICommand(Properties.Resources.FV_GoTo, "GoTo", typeof(FormView), FKey(Key.G, ModifierKeys.Control));
		public static RoutedUICommand ToggleToolbarCommand = new RoutedUICommand(Properties.Resources.FV_Toolbar, "ToggleToolbar", typeof(FormView));
		public static RoutedUICommand ToggleStatusBarCommand = new RoutedUICommand(Properties.Resources.FV_StatusBar, "ToggleStatusBar", typeof(FormView));
		public static RoutedUICommand ToggleHighlightFieldsCommand = new RoutedUICommand(Properties.Resources.FV_HighlightFields, "ToggleHighlightFields", typeof(FormView));
		public static RoutedUICommand ToggleShowVariablesCommand = new RoutedUICommand(Properties.Resources.FV_ShowVariables, "ToggleShowVariables", typeof(FormView));
		public static RoutedUICommand ToggleShowThumbnailsCommand = new RoutedUICommand(Properties.Resources.FV_ShowThumbnails, "ToggleShowThumbnails", typeof(FormView));
		public static RoutedUICommand ToggleShowFillableFieldsCommand = new RoutedUICommand(Properties.Resources.FV_ShowFillableFields, "ToggleShowFillableFields", typeof(FormView));
		/// <summary>
		/// Key.Next and Key.Prior are the Page Down and Page Up keys, so Alt+Page Down and Alt+Page
		/// Up move between pages.
		/// </summary>
		public static RoutedUICommand NextPageCommand = new RoutedUICommand(Properties.Resources.FV_NextPage, "NextPage", typeof(FormView), FKey(Key.Next, ModifierKeys.Alt));
		public static RoutedUICommand PreviousPageCommand = new RoutedUICommand(Properties.Resources.FV_PrevPage, "Previous", typeof(FormView), FKey(Key.Prior, ModifierKeys.Alt));
		/// <summary>
		/// F9 alone fits the page width, while Shift+F9 on the next command fits the whole page.
		/// </summary>
		public static RoutedUICommand ZoomPageWidthCommand = new RoutedUICommand(Properties.Resources.FV_ZoomPageWidth, "ZoomPageWidth", typeof(FormView), FKey(Key.F9, ModifierKeys.None));
		public static RoutedUICommand ZoomFullPageCommand = new RoutedUICommand(Properties.Resources.FV_ZoomFullPage, "ZoomFullPage", typeof(FormView), FKey(Key.F9, ModifierKeys.Shift));
		public static RoutedUICommand ZoomInCommand = new RoutedUICommand(Properties.Resources.FV_ZoomIn, "ZoomIn", typeof(FormView), FKey(Key.OemPlus, ModifierKeys.None, "Ctrl+ ="));
		public static RoutedUICommand ZoomOutCommand = new RoutedUICommand(Properties.Resources.FV_ZoomOut, "ZoomOut", typeof(FormView), FKey(Key.OemMinus, ModifierKeys.None, "Ctrl+ -"));
		/// <summary>
		/// The fixed zoom levels have no gesture; each binds to its own viewer command id in
		/// InitCommands.
		/// </summary>
		public static RoutedUICommand Zoom25Command = new RoutedUICommand(Properties.Resources.FV_Zoom25, "Zoom25", typeof(FormView));
		public static RoutedUICommand Zoom50Command = new RoutedUICommand(Properties.Resources.FV_Zoom50, "Zoom50", typeof(FormView));
		public static RoutedUICommand Zoom75Command = new RoutedUICommand(Properties.Resources.FV_Zoom75, "Zoom75", typeof(FormView));
		public static RoutedUICommand Zoom100Command = new RoutedUICommand(Properties.Resources.FV_Zoom100, "Zoom100", typeof(FormView));
		public static RoutedUICommand Zoom200Command = new RoutedUICommand(Properties.Resources.FV_Zoom200, "Zoom200", typeof(FormView));
		public static RoutedUICommand Zoom400Command = new RoutedUICommand(Properties.Resources.FV_Zoom400, "Zoom400", typeof(FormView));
		public static RoutedUICommand ZoomSpecifyCommand = new RoutedUICommand(Properties.Resources.FV_ZoomSpecify, "ZoomSpecify", typeof(FormView));
		public static RoutedUICommand FieldResizeMoveCommand = new RoutedUICommand(Properties.Resources.FV_ResizeMove, "FieldResizeMove", typeof(FormView));
		public static RoutedUICommand FieldFillCommand = new RoutedUICommand(Properties.Resources.FV_FillInAnswers, "FieldFill", typeof(FormView));
		public static RoutedUICommand FieldPropertiesCommand = new RoutedUICommand(Properties.Resources.FV_Properties, "FieldProperties", typeof(FormView), FKey(Key.Return, ModifierKeys.Alt, "Alt+Enter"));
		public static RoutedUICommand FieldFontCommand = new RoutedUICommand(Properties.Resources.FV_Font, "FieldFont", typeof(FormView), FKey(Key.D, ModifierKeys.Control));
		public static RoutedUICommand FieldOverflowStatusCommand = new RoutedUICommand(Properties.Resources.FV_OverflowStatus, "FieldOverflowStatus", typeof(FormView));
		public static RoutedUICommand FieldGroupCommand = new RoutedUICommand(Properties.Resources.FV_Group, "FieldGroup", typeof(FormView));
		public static RoutedUICommand FieldGroupAsTableCommand = new RoutedUICommand(Properties.Resources.FV_GroupAsTable, "FieldGroupAsTable", typeof(FormView));
		public static RoutedUICommand FieldUngroupCommand = new RoutedUICommand(Properties.Resources.FV_Ungroup, "FieldUngroup", typeof(FormView));
		public static RoutedUICommand FieldDetectCommand = new RoutedUICommand(Properties.Resources.FV_Detect, "FieldDetect", typeof(FormView), FKey(Key.F8, ModifierKeys.None));
		public static RoutedUICommand FieldAlignCommand = new RoutedUICommand(Properties.Resources.FV_Align, "FieldAlign", typeof(FormView));
		public static RoutedUICommand FieldVariableCommand = new RoutedUICommand(Properties.Resources.FV_Variable, "FieldVariable", typeof(FormView));
		public static RoutedUICommand FieldAskCommand = new RoutedUICommand(Properties.Resources.FV_Ask, "FieldAsk", typeof(FormView));
		public static RoutedUICommand FieldInsertCommand = new RoutedUICommand(Properties.Resources.FV_Insert, "FieldInsert", typeof(FormView));
		public static RoutedUICommand FieldRepeatCommand = new RoutedUICommand(Properties.Resources.FV_Repeat, "FieldRepeat", typeof(FormView));
		public static RoutedUICommand FieldEditComponentCommand = new RoutedUICommand(Properties.Resources.FV_EditComponent, "FieldEditComponent", typeof(FormView), FKey(Key.E, ModifierKeys.Control));
		public static RoutedUICommand FieldClearVariableCommand = new RoutedUICommand(Properties.Resources.FV_ClearVariable, "FieldClearVariable", typeof(FormView));
		public static RoutedUICommand ComponentStudioCommand = new RoutedUICommand(Properties.Resources.FV_ComponentStudio, "ComponentStudio", typeof(FormView));
		public static RoutedUICommand TemplatePropertiesCommand = new RoutedUICommand(Properties.Resources.FV_TemplateProperties, "TemplateProperties", typeof(FormView));
		public static RoutedUICommand PropertyReplicatorCommand = new RoutedUICommand(Properties.Resources.FV_PropertyReplicator, "PropertyReplicator", typeof(FormView));
		public static RoutedUICommand CheckSpellingCommand = new RoutedUICommand(Properties.Resources.FV_CheckSpelling, "CheckSpelling", typeof(FormView), FKey(Key.F7, ModifierKeys.None));
		public static RoutedUICommand FormCheckOverflowCommand = new RoutedUICommand(Properties.Resources.FV_CheckOverflow, "FormCheckOverflow", typeof(FormView));
		public static RoutedUICommand CheckFillableFieldsCommand = new RoutedUICommand(Properties.Resources.FV_CheckFillableFields, "CheckFillableFields", typeof(FormView));
		public static RoutedUICommand CreateVariablesCommand = new RoutedUICommand(Properties.Resources.FV_CreateVariable, "CreateVariables", typeof(FormView));
		public static RoutedUICommand SetFillToolCommand = new RoutedUICommand(Properties.Resources.FV_SetFillTool, "SetFillTool", typeof(FormView));
		public static RoutedUICommand SetSelectToolCommand = new RoutedUICommand(Properties.Resources.FV_SetSelectTool, "SetSelectTool", typeof(FormView));
		public static RoutedUICommand SetTextToolCommand = new RoutedUICommand(Properties.Resources.FV_SetTextTool, "SetTextTool", typeof(FormView));
		public static RoutedUICommand SetHandToolCommand = new RoutedUICommand(Properties.Resources.FV_SetHandTool, "SetHandTool", typeof(FormView));
		public static RoutedUICommand SetZoomInToolCommand = new RoutedUICommand(Properties.Resources.FV_SetZoomInTool, "SetZoomInTool", typeof(FormView));
		public static RoutedUICommand SetZoomOutToolCommand = new RoutedUICommand(Properties.Resources.FV_SetZoomOutTool, "SetZoomOutTool", typeof(FormView));
		public static RoutedUICommand NewWindowCommand = new RoutedUICommand(Properties.Resources.FV_NewWindow, "NewWindow", typeof(FormView));
		public static RoutedUICommand HelpContentsCommand = new RoutedUICommand(Properties.Resources.FV_HelpContents, "HelpContents", typeof(FormView));
		#endregion

		/// <summary>
		/// Backing store for the session shared by every FormView; because it is static, one
		/// assignment applies to all instances in the process.
		/// </summary>
		static IHotFormsSession s_hotFormsSession;
		public static IHotFormsSession HotFormsSession {
			get => s_hotFormsSession;
			// The setter also passes the same session to FormViewHost's static property, so the
			// two classes stay in step only when the session is set through this property; writing
			// s_hotFormsSession directly would leave the host with the old session.
			set {
				s_hotFormsSession = value;
				FormViewHost.HotFormsSession = value;
			}
		}

		/// <summary>
		/// The viewer host; it stays null in design mode and in 64-bit processes because the
		/// constructor returns early or skips creating it, which is why every member below
		/// null-checks it.
		/// </summary>
		FormViewHost _formViewHost;
		/// <summary>
		/// Window handle of the hosted control, or IntPtr.Zero when no host exists, so callers test
		/// against zero rather than null.
		/// </summary>
		public IntPtr HwndCtrl => _formViewHost?.HwndCtrl ?? IntPtr.Zero;
		/// <summary>
		/// Private shortcut through which all command queries and sends travel; it is null whenever
		/// the host is null or the host has no viewer.
		/// </summary>
		IHotFormsViewer Viewer => _formViewHost?.Viewer;
		/// <summary>
		/// Document currently open in the host; null when there is no host.
		/// </summary>
		public IHotFormsDocument CurrentDoc => _formViewHost?.CurrentDoc;
		/// <summary>
		/// Read through the viewer on each access, so it is null whenever Viewer is null.
		/// </summary>
		public IHotFormsFieldInfo FieldInfo => Viewer?.FieldInfo;

		/// <summary>
		/// Asks the viewer to refresh its field information; does nothing when there is no viewer.
		/// </summary>
		public void UpdateFieldInfo()
		{
			Viewer?.UpdateFieldInfo();
		}

		protected static void Trace(string funcName)
		{
		}

		/// <summary>
		/// Builds the control along one of three paths: in the designer it stops right after
		/// loading the XAML, in a 64-bit process it shows a message instead of the viewer, and
		/// otherwise it creates the host, places it in the panel and binds the commands.
		/// </summary>
		public FormView()
		{
			// Must run first because textBox and dockPanel are fields created from the XAML; using
			// them before this call would hit null references.
			InitializeComponent();

			Trace("FormView.FormView()");

			// Returning here keeps the designer from creating the host, so _formViewHost stays
			// null and all wrappers report disabled.
			if (DesignerProperties.GetIsInDesignMode(this))
				return;
			
			// In a 64-bit process no host is created and no command bindings are added, so this
			// instance never handles the routed commands and every Can/Send wrapper falls back to
			// false or does nothing.
			if (Environment.Is64BitProcess)
				textBox.Text = "Form viewer is not supported in 64bit processes.";
			else
			{
				Trace("FormView.FormView() : create FormViewHost");
				_formViewHost = new FormViewHost();
				// Removes whatever the XAML placed in the panel, so the host becomes the panel's
				// only child.
				dockPanel.Children.Clear();
				dockPanel.Children.Add(_formViewHost);
				// Bindings are added only once the host exists; their CanExecute handlers query
				// Viewer for each command id.
				InitCommands();
			}
		}

		/// <summary>
		/// Closes the viewer only when a document is open, so calling it with nothing open does
		/// nothing.
		/// </summary>
		public void CloseView()
		{
			if (CurrentDoc != null)
				Viewer.Close();
		}

		/// <summary>
		/// Returns false when there is no viewer; otherwise returns the viewer's own result for
		/// opening the file at filePath.
		/// </summary>
		public bool OpenDoc(string filePath)
		{
			return Viewer?.OpenDoc(filePath) ?? false;
		}

		/// <summary>
		/// Opens an existing document object in the viewer rather than a file path; false when
		/// there is no viewer.
		/// </summary>
		public bool OpenView(IHotFormsDocument doc)
		{
			return Viewer?.Open(doc) ?? false;
		}

		/// <summary>
		/// Central query used by every CanX wrapper: the return value says whether the viewer
		/// answered for id, and the two out values give its enabled and checked state.
		/// </summary>
		public bool GetCmdStatus(int id, out bool isEnabled, out bool isChecked)
		{
			if (Viewer != null)
				return Viewer.GetCmdStatus(id, out isEnabled, out isChecked);
			// Out parameters must be assigned on every path, so without a viewer both are reported
			// false and the query reports failure.
			isEnabled = isChecked = false;
			return false;
		}

		/// <summary>
		/// A command counts as enabled only when the query succeeds and the viewer says enabled;
		/// because of the &amp;&amp;, a failed query yields false whatever isEnabled holds.
		/// </summary>
		public bool IsCmdEnabled(int id)
		{
			return GetCmdStatus(id, out bool isEnabled, out bool _) && isEnabled;
		}

		/// <summary>
		/// Variant used by toggle and tool commands: besides returning enablement it pushes a
		/// checked state into a property through updateChecked, and it calls that callback on every
		/// query, including when the command is disabled.
		/// </summary>
		bool IsCmdEnabled(int id, Action<bool> updateChecked)
		{
			// If the viewer query fails, isEnabled is false regardless of what enabled holds.
			bool isEnabled = GetCmdStatus(id, out bool enabled, out bool isChecked) && enabled;
			// Checked is passed on only for enabled commands: enabled true and checked true gives
			// true, while enabled false with checked true gives false, so a disabled toggle always
			// shows unchecked.
			bool res = isEnabled && isChecked;
			// The callback runs on each CanExecute query, which is how the Is...Checked properties
			// follow the viewer without polling of their own.
			updateChecked(res);
			return isEnabled;
		}

		/// <summary>
		/// Reports the checked state alone, independent of enablement, unlike the value passed to
		/// updateChecked; false when the query fails.
		/// </summary>
		public bool IsCmdChecked(int id)
		{
			return GetCmdStatus(id, out bool _, out bool isChecked) && isChecked;
		}

		/// <summary>
		/// Forwards a command id to the viewer and is ignored when there is no viewer. No CanX
		/// check happens here, so calling an X method directly bypasses the enablement test that
		/// routed commands apply.
		/// </summary>
		public void SendCmd(int id)
		{
			Viewer?.SendCmd(id);
		}

		/// <summary>
		/// Same forwarding as SendCmd but through the viewer's PostCmd; also does nothing without a
		/// viewer.
		/// </summary>
		public void PostCmd(int id)
		{
			Viewer?.PostCmd(id);
		}

		/// <summary>
		/// Gives an empty string and false when no viewer exists, otherwise the viewer's status
		/// text and result.
		/// </summary>
		public bool GetStatusText(out string text)
		{
			if (Viewer != null)
				return Viewer.GetStatusText(out text);
			text = string.Empty;
			return false;
		}

		/// <summary>
		/// Same pattern as GetStatusText, for the window title.
		/// </summary>
		public bool GetTitle(out string title)
		{
			if (Viewer != null)
				return Viewer.GetTitle(out title);
			title = string.Empty;
			return false;
		}

		/// <summary>
		/// Hands a document window object to the viewer; false when there is no viewer.
		/// </summary>
		public bool SetDocWin(IHotFormsDocWin pdocwin)
		{
			return Viewer?.SetDocWin(pdocwin) ?? false;
		}

		#region Property Changed framework
		/// <summary>
		/// Raised only by the Is...Checked properties below, so bindings to those properties are
		/// what this event notifies.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Setters pass nameof of the property, so the name in the event always matches a property
		/// of this class after renames.
		/// </summary>
		protected void OnPropertyChanged(string propName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
		}
		#endregion

		#region Command Property Wrappers
		/// <summary>
		/// Each CanX/X pair below maps one routed command onto one viewer command id from HotForms:
		/// CanX asks whether that id is enabled and X sends it.
		/// </summary>
		public bool CanNew() => IsCmdEnabled(HotForms.HF_IDM_FILE_NEW);
		public void New() => SendCmd(HotForms.HF_IDM_FILE_NEW);

		public bool CanOpen() => IsCmdEnabled(HotForms.HF_IDM_FILE_OPEN);
		/// <summary>
		/// Open has a block body but behaves the same as the one-line wrappers.
		/// </summary>
		public void Open()
		{
			SendCmd(HotForms.HF_IDM_FILE_OPEN);
		}

		public bool CanClose() => IsCmdEnabled(HotForms.HF_IDM_FILE_CLOSE);
		/// <summary>
		/// Sends the viewer's close command directly; unlike CloseView it does not first check for
		/// an open document, and it is gated by CanClose only when reached through CloseCommand.
		/// </summary>
		public void Close() => SendCmd(HotForms.HF_IDM_FILE_CLOSE);

		public bool CanCloseAll() => IsCmdEnabled(HotForms.HF_IDM_FILE_CLOSEALL);
		public void CloseAll() => SendCmd(HotForms.HF_IDM_FILE_CLOSEALL);

		public bool CanSave() => IsCmdEnabled(HotForms.HF_IDM_FILE_SAVE);
		public void Save() => SendCmd(HotForms.HF_IDM_FILE_SAVE);

		public bool CanSaveAs() => IsCmdEnabled(HotForms.HF_IDM_FILE_SAVEAS);
		public void SaveAs() => SendCmd(HotForms.HF_IDM_FILE_SAVEAS);

		/// <summary>
		/// The send-to-mail command is backed by the viewer's file SENDTO id.
		/// </summary>
		public bool CanSendDocToMailRecipient() => IsCmdEnabled(HotForms.HF_IDM_FILE_SENDTO);
		public void SendDocToMailRecipient() => SendCmd(HotForms.HF_IDM_FILE_SENDTO);

		/// <summary>
		/// Both SendAddmToClipboardCommand and CopyAddendumCommand are bound to this pair, so the
		/// two commands always share enablement and action.
		/// </summary>
		public bool CanCopyAddendum() => IsCmdEnabled(HotForms.HF_IDM_EDIT_COPY_ADDENDUM);
		public void CopyAddendum() => SendCmd(HotForms.HF_IDM_EDIT_COPY_ADDENDUM);

		public bool CanSendAddendumToWordProcessor() => false;
		public void SendAddendumToWordProcessor() { }

		public bool CanPrint() => IsCmdEnabled(HotForms.HF_IDM_FILE_PRINT);
		public void Print() => SendCmd(HotForms.HF_IDM_FILE_PRINT);

		public bool CanPrintSetup() => IsCmdEnabled(HotForms.HF_IDM_FILE_PRINT_SETUP);
		public void PrintSetup() => SendCmd(HotForms.HF_IDM_FILE_PRINT_SETUP);

		public bool CanFormInterview() => IsCmdEnabled(HotForms.HF_IDM_FORM_INTERVIEW);
		public void FormInterview() => SendCmd(HotForms.HF_IDM_FORM_INTERVIEW);

		public bool CanFormPrinting() => IsCmdEnabled(605);
		public void FormPrinting() => SendCmd(605);

		public bool CanFormAddendum() => IsCmdEnabled(HotForms.HF_IDM_FORM_ADDENDUM);
		public void FormAddendum() => SendCmd(HotForms.HF_IDM_FORM_ADDENDUM);

		/// <summary>
		/// Exit is forwarded to the viewer like any other command; this control closes nothing
		/// itself.
		/// </summary>
		public bool CanExit() => IsCmdEnabled(HotForms.HF_IDM_FILE_EXIT);
		public void Exit() => SendCmd(HotForms.HF_IDM_FILE_EXIT);

		public bool CanUndo() => IsCmdEnabled(HotForms.HF_IDM_EDIT_UNDO);
		public void Undo() => SendCmd(HotForms.HF_IDM_EDIT_UNDO);

		public bool CanRedo() => IsCmdEnabled(HotForms.HF_IDM_EDIT_REDO);
		public void Redo() => SendCmd(HotForms.HF_IDM_EDIT_REDO);

		public bool CanCut() => IsCmdEnabled(HotForms.HF_IDM_EDIT_CUT);
		public void Cut() => SendCmd(HotForms.HF_IDM_EDIT_CUT);

		public bool CanCopy() => IsCmdEnabled(HotForms.HF_IDM_EDIT_COPY);
		public void Copy() => SendCmd(HotForms.HF_IDM_EDIT_COPY);

		public bool CanPaste() => IsCmdEnabled(HotForms.HF_IDM_EDIT_PASTE);
		public void Paste() => SendCmd(HotForms.HF_IDM_EDIT_PASTE);

		public bool CanDelete() => IsCmdEnabled(HotForms.HF_IDM_EDIT_DELETE);
		public void Delete() => SendCmd(HotForms.HF_IDM_EDIT_DELETE);

		public bool CanSelectAll() => IsCmdEnabled(HotForms.HF_IDM_EDIT_SELECT_ALL);
		public void SelectAll() => SendCmd(HotForms.HF_IDM_EDIT_SELECT_ALL);

		public bool CanInsertPages() => IsCmdEnabled(HotForms.HF_IDM_EDIT_INSERTPAGES);
		public void InsertPages() => SendCmd(HotForms.HF_IDM_EDIT_INSERTPAGES);

		public bool CanDeletePages() => IsCmdEnabled(HotForms.HF_IDM_EDIT_DELETEPAGES);
		public void DeletePages() => SendCmd(HotForms.HF_IDM_EDIT_DELETEPAGES);

		public bool CanReplaceStaticContent() => IsCmdEnabled(HotForms.HF_IDM_EDIT_REPLACECONTENT);
		public void ReplaceStaticContent() => SendCmd(HotForms.HF_IDM_EDIT_REPLACECONTENT);

		public bool CanFind() => IsCmdEnabled(HotForms.HF_IDM_EDIT_FIND);
		public void Find() => SendCmd(HotForms.HF_IDM_EDIT_FIND);

		public bool CanFindNext() => IsCmdEnabled(HotForms.HF_IDM_EDIT_FIND_NEXT);
		public void FindNext() => SendCmd(HotForms.HF_IDM_EDIT_FIND_NEXT);

		public bool CanFindPrevious() => IsCmdEnabled(HotForms.HF_IDM_EDIT_FIND_PREVIOUS);
		public void FindPrevious() => SendCmd(HotForms.HF_IDM_EDIT_FIND_PREVIOUS);

		/// <summary>
		/// GoTo targets the viewer's go-to-page command.
		/// </summary>
		public bool CanGoTo() => IsCmdEnabled(HotForms.HF_IDM_VIEW_GOTO_PAGE);
		public void GoTo() => SendCmd(HotForms.HF_IDM_VIEW_GOTO_PAGE);

		public bool CanToggleToolbar() => IsCmdEnabled(HotForms.HF_IDM_VIEW_TOOLBAR);
		public void ToggleToolbar() => SendCmd(HotForms.HF_IDM_VIEW_TOOLBAR);

		public bool CanToggleStatusBar() => IsCmdEnabled(HotForms.HF_IDM_VIEW_STATUSBAR);
		public void ToggleStatusBar() => SendCmd(HotForms.HF_IDM_VIEW_STATUSBAR);

		/// <summary>
		/// Copy of the viewer's checked state for the field-highlight command, written through
		/// CanToggleHighlightFields; it is not read when deciding what to send.
		/// </summary>
		bool _isHighlightFieldsChecked;
		/// <summary>
		/// Suited to binding to a menu item's IsChecked; setting it from outside changes only the
		/// display, not the viewer, and the next CanExecute query overwrites it.
		/// </summary>
		public bool IsHighlightFieldsChecked {
			get => _isHighlightFieldsChecked;
			set {
				// Raising PropertyChanged only on a real change matters because CanExecute is
				// re-queried often and each query writes this property.
				if (_isHighlightFieldsChecked != value)
				{
					_isHighlightFieldsChecked = value;
					OnPropertyChanged(nameof(IsHighlightFieldsChecked));
				}
			}
		}
		/// <summary>
		/// WPF calls this through the ToggleHighlightFieldsCommand binding; besides returning
		/// enablement it updates IsHighlightFieldsChecked.
		/// </summary>
		public bool CanToggleHighlightFields() => IsCmdEnabled(HotForms.HF_IDM_VIEW_FIELD_BACKGROUNDS, (bool c) => IsHighlightFieldsChecked = c);
		/// <summary>
		/// Sends the toggle id; the new checked state shows up only at the next CanExecute query,
		/// for example after InvalidateCommands.
		/// </summary>
		public void ToggleHighlightFields() => SendCmd(HotForms.HF_IDM_VIEW_FIELD_BACKGROUNDS);

		bool _isVariablesChecked;
		public bool IsVariablesChecked {
			get => _isVariablesChecked;
			set {
				if (_isVariablesChecked != value)
				{
					_isVariablesChecked = value;
					OnPropertyChanged(nameof(IsVariablesChecked));
				}
			}
		}
		/// <summary>
		/// Same pattern for the field-variables view; it is bound from ToggleShowVariablesCommand,
		/// whose name differs from this method's.
		/// </summary>
		public bool CanToggleVariables() => IsCmdEnabled(HotForms.HF_IDM_VIEW_FIELD_VARIABLES, (bool c) => IsVariablesChecked = c);
		public void ToggleVariables() => SendCmd(HotForms.HF_IDM_VIEW_FIELD_VARIABLES);
		
		bool _isThumbnailsChecked;
		public bool IsThumbnailsChecked {
			get => _isThumbnailsChecked;
			set {
				if (_isThumbnailsChecked != value)
				{
					_isThumbnailsChecked = value;
					OnPropertyChanged(nameof(IsThumbnailsChecked));
				}
			}
		}
		/// <summary>
		/// Same pattern for the thumbnails view.
		/// </summary>
		public bool CanToggleThumbnails() => IsCmdEnabled(HotForms.HF_IDM_VIEW_THUMBNAILS, (bool c) => IsThumbnailsChecked = c);
		public void ToggleThumbnails() => SendCmd(HotForms.HF_IDM_VIEW_THUMBNAILS);

		bool _isFillableFieldsChecked;
		public bool IsFillableFieldsChecked {
			get => _isFillableFieldsChecked;
			set {
				if (_isFillableFieldsChecked != value)
				{
					_isFillableFieldsChecked = value;
					OnPropertyChanged(nameof(IsFillableFieldsChecked));
				}
			}
		}
		/// <summary>
		/// Same pattern for showing fillable fields, backed by the viewer's SHOW_PDF_FIELDS id.
		/// </summary>
		public bool CanToggleFillableFields() => IsCmdEnabled(HotForms.HF_IDM_VIEW_SHOW_PDF_FIELDS, (bool c) => IsFillableFieldsChecked = c);
		public void ToggleFillableFields() => SendCmd(HotForms.HF_IDM_VIEW_SHOW_PDF_FIELDS);

		public bool CanNextPage() => IsCmdEnabled(HotForms.HF_IDM_VIEW_NEXT_PAGE);
		public void NextPage() => SendCmd(HotForms.HF_IDM_VIEW_NEXT_PAGE);

		public bool CanPreviousPage() => IsCmdEnabled(HotForms.HF_IDM_VIEW_PREVIOUS_PAGE);
		public void PreviousPage() => SendCmd(HotForms.HF_IDM_VIEW_PREVIOUS_PAGE);

		/// <summary>
		/// ZoomPageWidth uses the fit-width id, and ZoomFullPage below uses the fit-window id.
		/// </summary>
		public bool CanZoomPageWidth() => IsCmdEnabled(HotForms.HF_IDM_ZOOM_FIT_WIDTH);
		public void ZoomPageWidth() => SendCmd(HotForms.HF_IDM_ZOOM_FIT_WIDTH);

		public bool CanZoomFullPage() => IsCmdEnabled(HotForms.HF_IDM_ZOOM_FIT_WINDOW);
		public void ZoomFullPage() => SendCmd(HotForms.HF_IDM_ZOOM_FIT_WINDOW);

		public bool CanZoomIn() => IsCmdEnabled(HotForms.HF_IDM_ZOOM_IN);
		public void ZoomIn() => SendCmd(HotForms.HF_IDM_ZOOM_IN);

		public bool CanZoomOut() => IsCmdEnabled(HotForms.HF_IDM_ZOOM_OUT);
		public void ZoomOut() => SendCmd(HotForms.HF_IDM_ZOOM_OUT);

		public bool CanZoom25() => IsCmdEnabled(HotForms.HF_IDM_ZOOM_25);
		public void Zoom25() => SendCmd(HotForms.HF_IDM_ZOOM_25);

		public bool CanZoom50() => IsCmdEnabled(HotForms.HF_IDM_ZOOM_50);
		public void Zoom50() => SendCmd(HotForms.HF_IDM_ZOOM_50);

		public bool CanZoom75() => IsCmdEnabled(HotForms.HF_IDM_ZOOM_75);
		public void Zoom75() => SendCmd(HotForms.HF_IDM_ZOOM_75);

		public bool CanZoom100() => IsCmdEnabled(HotForms.HF_IDM_ZOOM_100);
		public void Zoom100() => SendCmd(HotForms.HF_IDM_ZOOM_100);

		public bool CanZoom200() => IsCmdEnabled(HotForms.HF_IDM_ZOOM_200);
		public void Zoom200() => SendCmd(HotForms.HF_IDM_ZOOM_200);

		public bool CanZoom400() => IsCmdEnabled(HotForms.HF_IDM_ZOOM_400);
		public void Zoom400() => SendCmd(HotForms.HF_IDM_ZOOM_400);

		public bool CanZoomSpecify() => IsCmdEnabled(HotForms.HF_IDM_ZOOM_SPECIFY);
		public void ZoomSpecify() => SendCmd(HotForms.HF_IDM_ZOOM_SPECIFY);

		public bool CanFieldResizeMove() => IsCmdEnabled(HotForms.HF_IDM_FIELD_RESIZEMOVE);
		public void FieldResizeMove() => SendCmd(HotForms.HF_IDM_FIELD_RESIZEMOVE);

		public bool CanFieldFill() => IsCmdEnabled(HotForms.HF_IDM_FIELD_FILL);
		public void FieldFill() => SendCmd(HotForms.HF_IDM_FIELD_FILL);

		public bool CanFieldProperties() => IsCmdEnabled(HotForms.HF_IDM_FIELD_PROPERTIES);
		public void FieldProperties() => SendCmd(HotForms.HF_IDM_FIELD_PROPERTIES);

		public bool CanFieldFont() => IsCmdEnabled(HotForms.HF_IDM_FIELD_FONT);
		public void FieldFont() => SendCmd(HotForms.HF_IDM_FIELD_FONT);

		public bool CanFieldOverflowStatus() => IsCmdEnabled(HotForms.HF_IDM_FIELD_CHECKOVERFLOW);
		public void FieldOverflowStatus() => SendCmd(HotForms.HF_IDM_FIELD_CHECKOVERFLOW);

		public bool CanFieldGroup() => IsCmdEnabled(HotForms.HF_IDM_FIELD_GROUP);
		public void FieldGroup() => SendCmd(HotForms.HF_IDM_FIELD_GROUP);

		public bool CanFieldGroupAsTable() => IsCmdEnabled(HotForms.HF_IDM_FIELD_GROUP_AS_TABLE);
		public void FieldGroupAsTable() => SendCmd(HotForms.HF_IDM_FIELD_GROUP_AS_TABLE);

		public bool CanFieldUngroup() => IsCmdEnabled(HotForms.HF_IDM_FIELD_UNGROUP);
		public void FieldUngroup() => SendCmd(HotForms.HF_IDM_FIELD_UNGROUP);

		public bool CanFieldDetect() => IsCmdEnabled(HotForms.HF_IDM_FIELD_DETECT);
		public void FieldDetect() => SendCmd(HotForms.HF_IDM_FIELD_DETECT);

		public bool CanFieldAlign() => IsCmdEnabled(HotForms.HF_IDM_FIELD_ALIGN);
		public void FieldAlign() => SendCmd(HotForms.HF_IDM_FIELD_ALIGN);

		public bool CanFieldVariable() => IsCmdEnabled(HotForms.HF_IDM_FIELD_VARIABLE);
		public void FieldVariable() => SendCmd(HotForms.HF_IDM_FIELD_VARIABLE);

		public bool CanFieldAsk() => IsCmdEnabled(HotForms.HF_IDM_FIELD_ASK);
		public void FieldAsk() => SendCmd(HotForms.HF_IDM_FIELD_ASK);

		public bool CanFieldInsert() => IsCmdEnabled(HotForms.HF_IDM_FIELD_INSERT);
		public void FieldInsert() => SendCmd(HotForms.HF_IDM_FIELD_INSERT);

		public bool CanFieldRepeat() => IsCmdEnabled(HotForms.HF_IDM_FIELD_REPEAT);
		public void FieldRepeat() => SendCmd(HotForms.HF_IDM_FIELD_REPEAT);

		public bool CanFieldEditComponent() => IsCmdEnabled(HotForms.HF_IDM_FIELD_EDITCOMPONENT);
		public void FieldEditComponent() => SendCmd(HotForms.HF_IDM_FIELD_EDITCOMPONENT);

		public bool CanFieldClearVariable() => IsCmdEnabled(HotForms.HF_IDM_FIELD_CLEAR_VARIABLE);
		public void FieldClearVariable() => SendCmd(HotForms.HF_IDM_FIELD_CLEAR_VARIABLE);

		/// <summary>
		/// ComponentStudioCommand and TemplatePropertiesCommand are bound to these Form-prefixed
		/// methods, so search by id or binding rather than by command name.
		/// </summary>
		public bool CanFormComponentStudio() => IsCmdEnabled(HotForms.HF_IDM_FORM_COMPONENT_STUDIO);
		public void FormComponentStudio() => SendCmd(HotForms.HF_IDM_FORM_COMPONENT_STUDIO);

		public bool CanFormTemplateProperties() => IsCmdEnabled(HotForms.HF_IDM_FORM_TEMPLATE_PROPERTIES);
		public void FormTemplateProperties() => SendCmd(HotForms.HF_IDM_FORM_TEMPLATE_PROPERTIES);

		/// <summary>
		/// PropertyReplicatorCommand maps onto the viewer's EDIT_GLOBALCHANGE id.
		/// </summary>
		public bool CanPropertyReplicator() => IsCmdEnabled(HotForms.HF_IDM_EDIT_GLOBALCHANGE);
		public void PropertyReplicator() => SendCmd(HotForms.HF_IDM_EDIT_GLOBALCHANGE);

		public bool CanCheckSpelling() => IsCmdEnabled(HotForms.HF_IDM_FORM_SPELLCHECK);
		public void CheckSpelling() => SendCmd(HotForms.HF_IDM_FORM_SPELLCHECK);

		public bool CanFormCheckOverflow() => IsCmdEnabled(HotForms.HF_IDM_FORM_CHECKOVERFLOW);
		public void FormCheckOverflow() => SendCmd(HotForms.HF_IDM_FORM_CHECKOVERFLOW);

		public bool CanCheckFillableFields() => IsCmdEnabled(HotForms.HF_IDM_FORM_CHECKFILLABLEFIELDS);
		public void CheckFillableFields() => SendCmd(HotForms.HF_IDM_FORM_CHECKFILLABLEFIELDS);

		public bool CanCreateVariables() => IsCmdEnabled(HotForms.HF_IDM_FORM_CREATEVARIABLES);
		public void CreateVariables() => SendCmd(HotForms.HF_IDM_FORM_CREATEVARIABLES);

		/// <summary>
		/// Tool states follow the same pattern as the view toggles, with one flag per tool; nothing
		/// here keeps only one flag true, so whether they exclude each other depends on what the
		/// viewer reports.
		/// </summary>
		bool _isFillToolChecked;
		public bool IsFillToolChecked {
			get => _isFillToolChecked;
			set {
				if (_isFillToolChecked != value)
				{
					_isFillToolChecked = value;
					OnPropertyChanged(nameof(IsFillToolChecked));
				}
			}
		}
		/// <summary>
		/// Each query of SetFillToolCommand refreshes IsFillToolChecked from the viewer.
		/// </summary>
		public bool CanSetFillTool() => IsCmdEnabled(HotForms.HF_IDM_TOOLS_FILL, (bool c) => IsFillToolChecked = c);
		public void SetFillTool() => SendCmd(HotForms.HF_IDM_TOOLS_FILL);

		bool _isSelectToolChecked;
		public bool IsSelectToolChecked {
			get => _isSelectToolChecked;
			set {
				if (_isSelectToolChecked != value)
				{
					_isSelectToolChecked = value;
					OnPropertyChanged(nameof(IsSelectToolChecked));
				}
			}
		}
		/// <summary>
		/// Same for the select tool; the text, hand and zoom tools below repeat it with their own
		/// flags and ids.
		/// </summary>
		public bool CanSetSelectTool() => IsCmdEnabled(HotForms.HF_IDM_TOOLS_SELECT, (bool c) => IsSelectToolChecked = c);
		public void SetSelectTool() => SendCmd(HotForms.HF_IDM_TOOLS_SELECT);

		bool _isTextToolChecked;
		public bool IsTextToolChecked {
			get => _isTextToolChecked;
			set {
				if (_isTextToolChecked != value)
				{
					_isTextToolChecked = value;
					OnPropertyChanged(nameof(IsTextToolChecked));
				}
			}
		}
		public bool CanSetTextTool() => IsCmdEnabled(HotForms.HF_IDM_TOOLS_TEXT, (bool c) => IsTextToolChecked = c);
		public void SetTextTool() => SendCmd(HotForms.HF_IDM_TOOLS_TEXT);

		bool _isHandToolChecked;
		public bool IsHandToolChecked {
			get => _isHandToolChecked;
			set {
				if (_isHandToolChecked != value)
				{
					_isHandToolChecked = value;
					OnPropertyChanged(nameof(IsHandToolChecked));
				}
			}
		}
		public bool CanSetHandTool() => IsCmdEnabled(HotForms.HF_IDM_TOOLS_HAND, (bool c) => IsHandToolChecked = c);
		public void SetHandTool() => SendCmd(HotForms.HF_IDM_TOOLS_HAND);

		bool _isZoomInToolChecked;
		public bool IsZoomInToolChecked {
			get => _isZoomInToolChecked;
			set {
				if (_isZoomInToolChecked != value)
				{
					_isZoomInToolChecked = value;
					OnPropertyChanged(nameof(IsZoomInToolChecked));
				}
			}
		}
		public bool CanSetZoomInTool() => IsCmdEnabled(HotForms.HF_IDM_TOOLS_ZOOM_IN, (bool c) => IsZoomInToolChecked = c);
		public void SetZoomInTool() => SendCmd(HotForms.HF_IDM_TOOLS_ZOOM_IN);

		bool _isZoomOutToolChecked;
		public bool IsZoomOutToolChecked {
			get => _isZoomOutToolChecked;
			set {
				if (_isZoomOutToolChecked != value)
				{
					_isZoomOutToolChecked = value;
					OnPropertyChanged(nameof(IsZoomOutToolChecked));
				}
			}
		}
		public bool CanSetZoomOutTool() => IsCmdEnabled(HotForms.HF_IDM_TOOLS_ZOOM_OUT, (bool c) => IsZoomOutToolChecked = c);
		public void SetZoomOutTool() => SendCmd(HotForms.HF_IDM_TOOLS_ZOOM_OUT);

		/// <summary>
		/// NewWindow and HelpContents are forwarded to the viewer like the rest.
		/// </summary>
		public bool CanNewWindow() => IsCmdEnabled(HotForms.HF_IDM_WINDOW_NEW_WINDOW);
		public void NewWindow() => SendCmd(HotForms.HF_IDM_WINDOW_NEW_WINDOW);
		
		public bool CanHelpContents() => IsCmdEnabled(HotForms.HF_IDM_HELP_CONTENTS);
		public void HelpContents() => SendCmd(HotForms.HF_IDM_HELP_CONTENTS);

		#endregion

		/// <summary>
		/// RoutedUICommand takes a collection of gestures, so this wraps a single KeyGesture in a
		/// new collection; each command gets its own collection instance.
		/// </summary>
		static InputGestureCollection FKey(Key key, ModifierKeys modifiers, string displayString = "")
		{
			// With the default empty displayString, WPF builds the shown gesture text itself.
			return new InputGestureCollection() {
				new KeyGesture(key, modifiers, displayString)
			};
		}

		/// <summary>
		/// Adds one CommandBinding per command in the table, each pairing an Executed handler that
		/// calls the X method with a CanExecute handler that stores the CanX result in
		/// e.CanExecute. It runs once per instance from the constructor; calling it again would
		/// append a second set of bindings.
		/// </summary>
		private void InitCommands()
		{
			// The handlers use neither the sender nor the command parameter; the CanExecute
			// handler only sets e.CanExecute.
			CommandBindings.Add(new CommandBinding(NewCommand, (object o, ExecutedRoutedEventArgs e) => New(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanNew()));
			CommandBindings.Add(new CommandBinding(OpenCommand, (object o, ExecutedRoutedEventArgs e) => Open(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanOpen()));
			CommandBindings.Add(new CommandBinding(CloseCommand, (object o, ExecutedRoutedEventArgs e) => Close(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanClose()));
			CommandBindings.Add(new CommandBinding(CloseAllCommand, (object o, ExecutedRoutedEventArgs e) => CloseAll(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanCloseAll()));
			CommandBindings.Add(new CommandBinding(SaveCommand, (object o, ExecutedRoutedEventArgs e) => Save(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanSave()));
			CommandBindings.Add(new CommandBinding(SaveAsCommand, (object o, ExecutedRoutedEventArgs e) => SaveAs(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanSaveAs()));
			CommandBindings.Add(new CommandBinding(SendDocToMailCommand, (object o, ExecutedRoutedEventArgs e) => SendDocToMailRecipient(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanSendDocToMailRecipient()));
			// This binding and the CopyAddendumCommand binding below both invoke CopyAddendum.
			CommandBindings.Add(new CommandBinding(SendAddmToClipboardCommand, (object o, ExecutedRoutedEventArgs e) => CopyAddendum(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanCopyAddendum()));
			CommandBindings.Add(new CommandBinding(SendAddmToWordProcessorCommand, (object o, ExecutedRoutedEventArgs e) => SendAddendumToWordProcessor(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanSendAddendumToWordProcessor()));
			CommandBindings.Add(new CommandBinding(PrintCommand, (object o, ExecutedRoutedEventArgs e) => Print(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanPrint()));
			CommandBindings.Add(new CommandBinding(PrintSetupCommand, (object o, ExecutedRoutedEventArgs e) => PrintSetup(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanPrintSetup()));
			CommandBindings.Add(new CommandBinding(FormInterviewCommand, (object o, ExecutedRoutedEventArgs e) => FormInterview(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFormInterview()));
			CommandBindings.Add(new CommandBinding(FormPrintingCommand, (object o, ExecutedRoutedEventArgs e) => FormPrinting(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFormPrinting()));
			CommandBindings.Add(new CommandBinding(FormAddendumCommand, (object o, ExecutedRoutedEventArgs e) => FormAddendum(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFormAddendum()));
			CommandBindings.Add(new CommandBinding(ExitCommand, (object o, ExecutedRoutedEventArgs e) => Exit(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanExit()));
			CommandBindings.Add(new CommandBinding(UndoCommand, (object o, ExecutedRoutedEventArgs e) => Undo(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanUndo()));
			CommandBindings.Add(new CommandBinding(RedoCommand, (object o, ExecutedRoutedEventArgs e) => Redo(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanRedo()));
			CommandBindings.Add(new CommandBinding(CutCommand, (object o, ExecutedRoutedEventArgs e) => Cut(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanCut()));
			CommandBindings.Add(new CommandBinding(CopyCommand, (object o, ExecutedRoutedEventArgs e) => Copy(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanCopy()));
			CommandBindings.Add(new CommandBinding(PasteCommand, (object o, ExecutedRoutedEventArgs e) => Paste(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanPaste()));
			CommandBindings.Add(new CommandBinding(DeleteCommand, (object o, ExecutedRoutedEventArgs e) => Delete(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanDelete()));
			CommandBindings.Add(new CommandBinding(SelectAllCommand, (object o, ExecutedRoutedEventArgs e) => SelectAll(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanSelectAll()));
			CommandBindings.Add(new CommandBinding(CopyAddendumCommand, (object o, ExecutedRoutedEventArgs e) => CopyAddendum(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanCopyAddendum()));
			CommandBindings.Add(new CommandBinding(InsertPagesCommand, (object o, ExecutedRoutedEventArgs e) => InsertPages(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanInsertPages()));
			CommandBindings.Add(new CommandBinding(DeletePagesCommand, (object o, ExecutedRoutedEventArgs e) => DeletePages(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanDeletePages()));
			CommandBindings.Add(new CommandBinding(ReplaceStaticContentCommand, (object o, ExecutedRoutedEventArgs e) => ReplaceStaticContent(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanReplaceStaticContent()));
			CommandBindings.Add(new CommandBinding(FindCommand, (object o, ExecutedRoutedEventArgs e) => Find(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFind()));
			CommandBindings.Add(new CommandBinding(FindNextCommand, (object o, ExecutedRoutedEventArgs e) => FindNext(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFindNext()));
			CommandBindings.Add(new CommandBinding(FindPreviousCommand, (object o, ExecutedRoutedEventArgs e) => FindPrevious(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFindPrevious()));
			CommandBindings.Add(new CommandBinding(GoToCommand, (object o, ExecutedRoutedEventArgs e) => GoTo(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanGoTo()));
			CommandBindings.Add(new CommandBinding(ToggleToolbarCommand, (object o, ExecutedRoutedEventArgs e) => ToggleToolbar(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanToggleToolbar()));
			CommandBindings.Add(new CommandBinding(ToggleStatusBarCommand, (object o, ExecutedRoutedEventArgs e) => ToggleStatusBar(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanToggleStatusBar()));
			// For toggle and tool commands the CanExecute handler also updates an Is...Checked
			// property, so these bindings are what keep those properties in step with the viewer.
			CommandBindings.Add(new CommandBinding(ToggleHighlightFieldsCommand, (object o, ExecutedRoutedEventArgs e) => ToggleHighlightFields(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanToggleHighlightFields()));
			CommandBindings.Add(new CommandBinding(ToggleShowVariablesCommand, (object o, ExecutedRoutedEventArgs e) => ToggleVariables(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanToggleVariables()));
			CommandBindings.Add(new CommandBinding(ToggleShowThumbnailsCommand, (object o, ExecutedRoutedEventArgs e) => ToggleThumbnails(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanToggleThumbnails()));
			CommandBindings.Add(new CommandBinding(ToggleShowFillableFieldsCommand, (object o, ExecutedRoutedEventArgs e) => ToggleFillableFields(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanToggleFillableFields()));
			CommandBindings.Add(new CommandBinding(NextPageCommand, (object o, ExecutedRoutedEventArgs e) => NextPage(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanNextPage()));
			CommandBindings.Add(new CommandBinding(PreviousPageCommand, (object o, ExecutedRoutedEventArgs e) => PreviousPage(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanPreviousPage()));
			CommandBindings.Add(new CommandBinding(ZoomPageWidthCommand, (object o, ExecutedRoutedEventArgs e) => ZoomPageWidth(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanZoomPageWidth()));
			CommandBindings.Add(new CommandBinding(ZoomFullPageCommand, (object o, ExecutedRoutedEventArgs e) => ZoomFullPage(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanZoomFullPage()));
			CommandBindings.Add(new CommandBinding(ZoomInCommand, (object o, ExecutedRoutedEventArgs e) => ZoomIn(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanZoomIn()));
			CommandBindings.Add(new CommandBinding(ZoomOutCommand, (object o, ExecutedRoutedEventArgs e) => ZoomOut(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanZoomOut()));
			CommandBindings.Add(new CommandBinding(Zoom25Command, (object o, ExecutedRoutedEventArgs e) => Zoom25(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanZoom25()));
			CommandBindings.Add(new CommandBinding(Zoom50Command, (object o, ExecutedRoutedEventArgs e) => Zoom50(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanZoom50()));
			CommandBindings.Add(new CommandBinding(Zoom75Command, (object o, ExecutedRoutedEventArgs e) => Zoom75(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanZoom75()));
			CommandBindings.Add(new CommandBinding(Zoom100Command, (object o, ExecutedRoutedEventArgs e) => Zoom100(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanZoom100()));
			CommandBindings.Add(new CommandBinding(Zoom200Command, (object o, ExecutedRoutedEventArgs e) => Zoom200(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanZoom200()));
			CommandBindings.Add(new CommandBinding(Zoom400Command, (object o, ExecutedRoutedEventArgs e) => Zoom400(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanZoom400()));
			CommandBindings.Add(new CommandBinding(ZoomSpecifyCommand, (object o, ExecutedRoutedEventArgs e) => ZoomSpecify(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanZoomSpecify()));
			CommandBindings.Add(new CommandBinding(FieldResizeMoveCommand, (object o, ExecutedRoutedEventArgs e) => FieldResizeMove(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldResizeMove()));
			CommandBindings.Add(new CommandBinding(FieldFillCommand, (object o, ExecutedRoutedEventArgs e) => FieldFill(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldFill()));
			CommandBindings.Add(new CommandBinding(FieldPropertiesCommand, (object o, ExecutedRoutedEventArgs e) => FieldProperties(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldProperties()));
			CommandBindings.Add(new CommandBinding(FieldFontCommand, (object o, ExecutedRoutedEventArgs e) => FieldFont(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldFont()));
			CommandBindings.Add(new CommandBinding(FieldOverflowStatusCommand, (object o, ExecutedRoutedEventArgs e) => FieldOverflowStatus(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldOverflowStatus()));
			CommandBindings.Add(new CommandBinding(FieldGroupCommand, (object o, ExecutedRoutedEventArgs e) => FieldGroup(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldGroup()));
			CommandBindings.Add(new CommandBinding(FieldGroupAsTableCommand, (object o, ExecutedRoutedEventArgs e) => FieldGroupAsTable(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldGroupAsTable()));
			CommandBindings.Add(new CommandBinding(FieldUngroupCommand, (object o, ExecutedRoutedEventArgs e) => FieldUngroup(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldUngroup()));
			CommandBindings.Add(new CommandBinding(FieldDetectCommand, (object o, ExecutedRoutedEventArgs e) => FieldDetect(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldDetect()));
			CommandBindings.Add(new CommandBinding(FieldAlignCommand, (object o, ExecutedRoutedEventArgs e) => FieldAlign(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldAlign()));
			CommandBindings.Add(new CommandBinding(FieldVariableCommand, (object o, ExecutedRoutedEventArgs e) => FieldVariable(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldVariable()));
			CommandBindings.Add(new CommandBinding(FieldAskCommand, (object o, ExecutedRoutedEventArgs e) => FieldAsk(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldAsk()));
			CommandBindings.Add(new CommandBinding(FieldInsertCommand, (object o, ExecutedRoutedEventArgs e) => FieldInsert(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldInsert()));
			CommandBindings.Add(new CommandBinding(FieldRepeatCommand, (object o, ExecutedRoutedEventArgs e) => FieldRepeat(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldRepeat()));
			CommandBindings.Add(new CommandBinding(FieldEditComponentCommand, (object o, ExecutedRoutedEventArgs e) => FieldEditComponent(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldEditComponent()));
			CommandBindings.Add(new CommandBinding(FieldClearVariableCommand, (object o, ExecutedRoutedEventArgs e) => FieldClearVariable(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFieldClearVariable()));
			CommandBindings.Add(new CommandBinding(ComponentStudioCommand, (object o, ExecutedRoutedEventArgs e) => FormComponentStudio(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFormComponentStudio()));
			CommandBindings.Add(new CommandBinding(TemplatePropertiesCommand, (object o, ExecutedRoutedEventArgs e) => FormTemplateProperties(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFormTemplateProperties()));
			CommandBindings.Add(new CommandBinding(PropertyReplicatorCommand, (object o, ExecutedRoutedEventArgs e) => PropertyReplicator(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanPropertyReplicator()));
			CommandBindings.Add(new CommandBinding(CheckSpellingCommand, (object o, ExecutedRoutedEventArgs e) => CheckSpelling(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanCheckSpelling()));
			CommandBindings.Add(new CommandBinding(FormCheckOverflowCommand, (object o, ExecutedRoutedEventArgs e) => FormCheckOverflow(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanFormCheckOverflow()));
			CommandBindings.Add(new CommandBinding(CheckFillableFieldsCommand, (object o, ExecutedRoutedEventArgs e) => CheckFillableFields(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanCheckFillableFields()));
			CommandBindings.Add(new CommandBinding(CreateVariablesCommand, (object o, ExecutedRoutedEventArgs e) => CreateVariables(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanCreateVariables()));
			CommandBindings.Add(new CommandBinding(SetFillToolCommand, (object o, ExecutedRoutedEventArgs e) => SetFillTool(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanSetFillTool()));
			CommandBindings.Add(new CommandBinding(SetSelectToolCommand, (object o, ExecutedRoutedEventArgs e) => SetSelectTool(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanSetSelectTool()));
			CommandBindings.Add(new CommandBinding(SetTextToolCommand, (object o, ExecutedRoutedEventArgs e) => SetTextTool(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanSetTextTool()));
			CommandBindings.Add(new CommandBinding(SetHandToolCommand, (object o, ExecutedRoutedEventArgs e) => SetHandTool(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanSetHandTool()));
			CommandBindings.Add(new CommandBinding(SetZoomInToolCommand, (object o, ExecutedRoutedEventArgs e) => SetZoomInTool(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanSetZoomInTool()));
			CommandBindings.Add(new CommandBinding(SetZoomOutToolCommand, (object o, ExecutedRoutedEventArgs e) => SetZoomOutTool(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanSetZoomOutTool()));
			CommandBindings.Add(new CommandBinding(NewWindowCommand, (object o, ExecutedRoutedEventArgs e) => NewWindow(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanNewWindow()));
			// Every command declared in the table has a binding here; a command added to the table
			// needs a matching line, or it stays disabled in this control.
			CommandBindings.Add(new CommandBinding(HelpContentsCommand, (object o, ExecutedRoutedEventArgs e) => HelpContents(), (object o, CanExecuteRoutedEventArgs e) => e.CanExecute = CanHelpContents()));
		}

		/// <summary>
		/// Asks WPF to re-run CanExecute for all commands, which refreshes enablement and, through
		/// the toggle and tool wrappers, the Is...Checked properties; call it after the viewer's
		/// state changes outside WPF's own input handling.
		/// </summary>
		public void InvalidateCommands()
		{
			// The requery is queued on the dispatcher, so enablement and checked properties update
			// after this call returns, not during it.
			CommandManager.InvalidateRequerySuggested();
		}
	}
}
