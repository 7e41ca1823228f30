/*
 * Code-behind for a script editor view. It builds a toolbar view model around the syntax editor
 * and wires each marker button to one routine, which either inserts a start and end marker at the
 * caret or wraps the current selection in them, then rewrites the editor text and moves the caret.
 * It also answers focus requests for the script text or the local variables list. When the view is
 * not loaded yet, it stores the request in _focusArgs and replays it from a one-shot Loaded
 * handler.
 */
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Controls;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using Prism.Ioc;
using Prism.Services.Dialogs;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio {
	public partial class ComponentScriptEditorView : ISetFocusable {
		/// <summary>
		/// Pending focus request waiting for the Loaded event. A later deferred request overwrites
		/// an earlier one, and the field is set back to null once the request is applied.
		/// </summary>
		private RequestSetFocusArgs _focusArgs;

		public ComponentScriptEditorView() {
			InitializeComponent();

			// Uses the Prism container's dialog service when a container exists, and otherwise
			// falls back to a singleton service.
			var dialogService = ContainerLocator.Current != null ? ContainerLocator.Current.Resolve<IDialogService>() : WordAddInDialogServiceSingleton.Instance;

			scriptToolbar.DataContext = new ScriptToolbarViewModel(syntaxEditor, dialogService, new ClipboardManager());

			InsertBoldMarkerButton.Click += (s, e) => InsertMarker("«.b»", "«.be»");
			InsertItalicMarkerButton.Click += (s, e) => InsertMarker("«.i»", "«.ie»");
			InsertUnderlineMarkerButton.Click += (s, e) => InsertMarker("«.u»", "«.ue»");
			InsertStrikethroughMarkerButton.Click += (s, e) => InsertMarker("«.x»", "«.xe»");
			InsertHiddenMarkerButton.Click += (s, e) => InsertMarker("«.h»", "«.he»");
			// A caretOffset of 1 puts the caret just inside the start marker. For example, with a
			// start column of 4, the 7-character "«.z +0»" puts the caret at column 4+7-1=10,
			// right before the closing "»".
			InsertFontSizeMarkerButton.Click += (s, e) => InsertMarker("«.z +0»", "«.ze»", 1);
			// The end marker is empty, so only the start marker is inserted.
			InsertCapNextMarkerButton.Click += (s, e) => InsertMarker("«.c»", "");
			InsertAllCapsMarkerButton.Click += (s, e) => InsertMarker("«.a»", "«.ae»");
			InsertLeadingCapsMarkerButton.Click += (s, e) => InsertMarker("«.l»", "«.le»");
			InsertSmallCapsMarkerButton.Click += (s, e) => InsertMarker("«.s»", "«.se»");
		}

		/// <summary>
		/// Returns true for the two property names this view handles, even when focus is only
		/// deferred until load. Returns false for any other name.
		/// </summary>
		public bool RequestSetFocus(RequestSetFocusArgs args) { 
			if (args.FocusProperty.PropertyName == "ExpressionText") {
				if (IsLoaded) {
					FocusUtilities.GotoScriptOffset(syntaxEditor, args.FocusProperty.Offset, args.FocusProperty.FieldNumber, args.FocusProperty.FieldOffset);
					FocusUtilities.SetKeyboardFocus(syntaxEditor);
				}
				else {
					_focusArgs = args;
					Loaded += SetFocusOnLoaded;
				}
				return true;
			}
			if (args.FocusProperty.PropertyName == "LocalVars") {
				if (IsLoaded) {
					FocusUtilities.SetKeyboardFocus(LocalVars);
					LocalVars.SelectedIndex = args.FocusProperty.PropertyIndex;
				}
				else {
					_focusArgs = args;
					Loaded += SetFocusOnLoaded;
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Applies the stored request once the view has loaded, then clears it and detaches itself
		/// so later Loaded events do nothing.
		/// </summary>
		private void SetFocusOnLoaded(object sender, RoutedEventArgs e) {
			if (_focusArgs != null) {
				if (_focusArgs.FocusProperty.PropertyName == "ExpressionText") {
					FocusUtilities.GotoScriptOffset(syntaxEditor, _focusArgs.FocusProperty.Offset, _focusArgs.FocusProperty.FieldNumber, _focusArgs.FocusProperty.FieldOffset);
					FocusUtilities.SetKeyboardFocus(syntaxEditor);
				}
				else if (_focusArgs.FocusProperty.PropertyName == "LocalVars") {
					FocusUtilities.SetKeyboardFocus(LocalVars);
					LocalVars.SelectedIndex = _focusArgs.FocusProperty.PropertyIndex;
				}
				_focusArgs = null;
				Loaded -= SetFocusOnLoaded;
			}
		}

		// Add the supplied startMarker and endMarker around the selection.  
		private void InsertMarker(string startMarker, string endMarker, int caretOffset = 0) {
			var activeView = syntaxEditor.ActiveView;
			var selectedText = activeView.SelectedText;
			var fullText = syntaxEditor.Document.CurrentSnapshot.GetText();
			// This character offset into the full text is where the markers are spliced when
			// nothing is selected.
			var offset = syntaxEditor.ActiveView.PositionToOffset(syntaxEditor.Caret.Position);
			// The caret line and column are taken before the text is replaced, because assigning Text resets
			// the selection.
			var startPosition = activeView.Selection.StartPosition.Character;
			// Taking the smaller line keeps the caret on the top line of the selection, whichever
			// way the selection was dragged.
			var startLine = System.Math.Min(activeView.Selection.StartPosition.Line, activeView.Selection.EndPosition.Line);
			if (selectedText == string.Empty) {
				// For example, text "abc" with the caret at offset 1 and markers "«.b»"/"«.be»"
				// becomes "a«.b»«.be»bc".
				var postCaretText = fullText.Substring(offset);

				var preCaretText = fullText.Substring(0, offset);

				// insert the marker at the caret location.
				syntaxEditor.Text = (preCaretText + startMarker + endMarker + postCaretText).EnforceCRLF();
			}
			else {
				// The selection is anchored to the end of selected text if the up or down arrow keys
				// were used to make the selection. 
				if (startPosition > activeView.Selection.EndPosition.Character) {
					startPosition = activeView.Selection.EndPosition.Character;
				}

				// FirstOffset and LastOffset bound the selection in document order, so the text
				// between them is replaced by the wrapped copy.
				var preSelectionText = fullText.Substring(0, activeView.Selection.FirstOffset);

				var postSelectedText = fullText.Substring(activeView.Selection.LastOffset);

				// Insert the start and end markers around the selection.
				syntaxEditor.Text = (preSelectionText + startMarker + selectedText + endMarker + postSelectedText).EnforceCRLF();
			}

			// Returns keyboard focus to the editor after the button click.
			syntaxEditor.Focus();

			// Puts the caret immediately in front of the selected text.
			syntaxEditor.Caret.Position = new ActiproSoftware.Text.TextPosition(startLine, startPosition + startMarker.Length - caretOffset);
		}
	}
}
