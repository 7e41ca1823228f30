using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;

namespace EvmeDex.Platform.Controls {
	/// <summary>
	/// Text editor with EvmeDex Field manipulation features.
	/// </summary>
	[TemplatePart(Name = "RichTextBoxContent", Type = typeof(RichTextBox))]
	public class PlainTextEditor : Control, IDisposable {
		private ClipboardListener _clipboardListener;
		private Window _componentStudioWindow;
		private bool _disposed;

		static PlainTextEditor() {
			DocumentProperty = DependencyProperty.Register("Document", typeof(PlainTextDocument), typeof(PlainTextEditor), new PropertyMetadata(OnDocumentPropertyChanged));
			IsEmptyPropertyKey = DependencyProperty.RegisterReadOnly("IsEmpty", typeof(bool), typeof(PlainTextEditor), new PropertyMetadata(true, null, new CoerceValueCallback(OnCoerceIsEmptyProperty)));
			IsEmptyProperty = IsEmptyPropertyKey.DependencyProperty;
			
			VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(PlainTextEditor), new PropertyMetadata(ScrollBarVisibility.Auto));
			HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(PlainTextEditor), new PropertyMetadata(ScrollBarVisibility.Auto));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(PlainTextEditor), new FrameworkPropertyMetadata(typeof(PlainTextEditor)));
		}

		private IClipboardManager _clipboardManager = new ClipboardManager();

		public PlainTextEditor() {
			this.Loaded += new RoutedEventHandler(PlainTextEditor_Loaded);
		}

		private void PlainTextEditor_Loaded(object sender, RoutedEventArgs e) {
			SetupClipboardListener();
			SetupCloseEventHandler();
		}

		private void SetupCloseEventHandler() {
			// Get the parent window
			if (_componentStudioWindow == null)
				_componentStudioWindow = Window.GetWindow(this);

			if (_componentStudioWindow != null) {
				_componentStudioWindow.Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);
			}
		}

		private void Window_Closing(object sender, EventArgs e) {
			// detach event handler
			if(_componentStudioWindow != null)
				_componentStudioWindow.Closing -= new System.ComponentModel.CancelEventHandler(Window_Closing);

			// The clipboard listener is released when the window closes, even if Dispose is never
			// called.
			CleanupClipboardListener();
		}

		private void SetupClipboardListener() {
			// find top-level window handle
			if (_componentStudioWindow == null)
				_componentStudioWindow = Window.GetWindow(this);
			if (_componentStudioWindow != null) {
				var hwnd = new WindowInteropHelper(_componentStudioWindow).Handle;
				// The handle stays zero until the window is shown. In that case no listener is
				// created and CanPaste keeps its last value.
				if (hwnd != IntPtr.Zero) {
					_clipboardListener = new ClipboardListener(hwnd);
					_clipboardListener.ClipboardContentChanged += ClipboardListener_ClipboardContentChanged;
                    // The initial state is computed because the listener reports only later
                    // changes.
                    UpdateCanPaste();
				}
			}
		}

        private void ClipboardListener_ClipboardContentChanged(object sender, EventArgs e) {
            UpdateCanPaste();
        }

		private void CleanupClipboardListener() {
			if (_clipboardListener != null) {
				_clipboardListener.ClipboardContentChanged -= ClipboardListener_ClipboardContentChanged;
				_clipboardListener.Dispose();
				_clipboardListener = null;
			}
		}

		#region Public properties

		/// <summary>
		/// Dependency property for Document.
		/// </summary>
		public static readonly DependencyProperty DocumentProperty;

		/// <summary>
		/// Gets or sets the document being formatted.
		/// </summary>
		public PlainTextDocument Document {
			get { return (PlainTextDocument)GetValue(DocumentProperty); }
			set { SetValue(DocumentProperty, value); }
		}

		/// <summary>
		/// The key needed set a read-only property.
		/// </summary>
		protected static readonly DependencyPropertyKey IsEmptyPropertyKey;

		/// <summary>
		/// Dependency property for IsEmpty.
		/// </summary>
		public static readonly DependencyProperty IsEmptyProperty;

		/// <summary>
		/// Gets a value whether the edior contents are empty.
		/// </summary>
		public bool IsEmpty {
			get { return (bool)GetValue(IsEmptyProperty); }
			protected set { SetValue(IsEmptyPropertyKey, value); }
		}

		private static object OnCoerceIsEmptyProperty(DependencyObject d, object baseValue) {
			var editor = d as PlainTextEditor;
			// IsEmpty is always recomputed from the document, whatever value was set. No document
			// or null or empty text counts as empty.
			return editor.Document == null || string.IsNullOrEmpty(editor.Document.TextContents);
		}

		private void UpdateIsEmptyProperty() {
			IsEmpty = Document == null || string.IsNullOrEmpty(Document.TextContents);
		}

		/// <summary>
		/// Dependency property for VerticalScrollBarVisibility.
		/// </summary>
		public static readonly DependencyProperty VerticalScrollBarVisibilityProperty;

		/// <summary>
		/// Gets or sets the visibility of the vertical scrollbar on the editor.
		/// </summary>
		public ScrollBarVisibility VerticalScrollBarVisibility {
			get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
			set { SetValue(VerticalScrollBarVisibilityProperty, value); }
		}

		/// <summary>
		/// Dependency property for HorizontalScrollBarVisibility.
		/// </summary>
		public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty;

		/// <summary>
		/// Gets or sets the visibility of the horizontal scrollbar on the editor.
		/// </summary>
		public ScrollBarVisibility HorizontalScrollBarVisibility {
			get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
			set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
		}

		private RichTextBox _richTextContentElement;

		/// <summary>
		/// Gets the RichTextEditor control for the editor.
		/// </summary>
		protected RichTextBox RichTextBoxContentElement {
			get { return _richTextContentElement; }
		}

		private void SetRichTextBoxContentElement(RichTextBox value) {
			if (_richTextContentElement == value)
				return;

			// The old box's handlers are removed first, so replacing the box never leaves them
			// attached twice.
			if (_richTextContentElement != null) {
				_richTextContentElement.TextChanged -= new TextChangedEventHandler(OnRichTextContentChanged);
				_richTextContentElement.SelectionChanged -= new RoutedEventHandler(OnRichTextContentElementSelectionChanged);
				_richTextContentElement.PreviewKeyDown -= new KeyEventHandler(OnTextContentPreviewKeyDown);
				DataObject.RemoveCopyingHandler(_richTextContentElement, new DataObjectCopyingEventHandler(OnRichTextCopy));
				DataObject.RemovePastingHandler(_richTextContentElement, new DataObjectPastingEventHandler(OnRichTextPaste));
				DataObject.RemoveSettingDataHandler(_richTextContentElement, new DataObjectSettingDataEventHandler(OnRichTextSettingData));
			}

			_richTextContentElement = value;

			// Initialize rich-text editor control
			UpdateRichTextContentFromTextContents();
			if (Document != null)
				Document.Selection = _richTextContentElement.Selection;

			// Add any specific event handlers
			if (_richTextContentElement != null) {
				// The caret stays visible when read-only, so field selection and arrow moves
				// remain visible.
				_richTextContentElement.IsReadOnlyCaretVisible = true;
				_richTextContentElement.TextChanged += new TextChangedEventHandler(OnRichTextContentChanged);
				_richTextContentElement.SelectionChanged += new RoutedEventHandler(OnRichTextContentElementSelectionChanged);
				_richTextContentElement.PreviewKeyDown += new KeyEventHandler(OnTextContentPreviewKeyDown);
				DataObject.AddCopyingHandler(_richTextContentElement, new DataObjectCopyingEventHandler(OnRichTextCopy));
				DataObject.AddPastingHandler(_richTextContentElement, new DataObjectPastingEventHandler(OnRichTextPaste));
				DataObject.AddSettingDataHandler(_richTextContentElement, new DataObjectSettingDataEventHandler(OnRichTextSettingData));
			}
		}

		/// <summary>
		/// Gets a value indicating if the Undo method can be called.
		/// </summary>
		public bool CanUndo {
			get { return RichTextBoxContentElement?.CanUndo ?? false; }
		}

		/// <summary>
		/// Gets a value indicating if the Redo method can be called.
		/// </summary>
		public bool CanRedo {
			get { return RichTextBoxContentElement?.CanRedo ?? false; }
		}

		#endregion

		#region Template

		/// <summary>
		/// Called once the default template for the control has been applied.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			var richTextBox = GetTemplateChild("RichTextBoxContent") as RichTextBox;
			if (richTextBox != null) {
				SetRichTextBoxContentElement(richTextBox);
			}
		}
		#endregion

		#region Commands

		/// <summary>
		/// Sets keyboard focus to the editor.
		/// </summary>
		public void SetFocus() {
			RichTextBoxContentElement.Focus();
		}

		/// <summary>
		/// Called when the element gains keyboard focus.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnGotFocus(RoutedEventArgs e) {
			// Focus landing on the control itself is forwarded to the box. Focus arriving from
			// inside the control takes the normal path.
			if(e.OriginalSource != this) {
				base.OnGotFocus(e);
				return;
			}

			SetFocus();
			e.Handled = true;
		}

		/// <summary>
		/// Undoes the last change made to the editor.
		/// </summary>
		public void Undo() {
			RichTextBoxContentElement?.Undo();
		}

		/// <summary>
		/// Redoes the last change made to the editor.
		/// </summary>
		public void Redo() {
			RichTextBoxContentElement?.Redo();
		}

		private bool _canCut;

		/// <summary>
		/// Gets whether the Cut command can be executed.
		/// </summary>
		public bool CanCut {
			get { return _canCut; }
			set {
				// The change event is raised only on a real change, so repeated updates with the
				// same value stay silent.
				if(value != _canCut) {
					_canCut = value;

					var evt = CanCutChanged;
					if(evt != null)
						evt(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Notifies listeners that the CanCut property has changed.
		/// </summary>
		public event EventHandler<EventArgs> CanCutChanged;

		/// <summary>
		/// Cuts the current selection to the clipboard.
		/// </summary>
		public void Cut() {
			// Clipboard access can throw while another process holds the clipboard. A failed cut
			// or copy is ignored.
			try {
				RichTextBoxContentElement?.Cut();
			} catch {
			}
		}

		private void UpdateCanCut() {
			CanCut = CalcCanCut();
		}

		private bool CalcCanCut() {
			if(!CalcCanCopy())
				return false;

			var editor = RichTextBoxContentElement;
			return (editor != null) && !editor.IsReadOnly;
		}

		/// <summary>
		/// Copies the current selection to the clipboard.
		/// </summary>
		public void Copy() {
			try {
				RichTextBoxContentElement?.Copy();
			} catch {
			}
		}

		private bool _canCopy;

		/// <summary>
		/// Gets whether the Copy command can be executed.
		/// </summary>
		public bool CanCopy {
			get { return _canCopy; }
			set {
				if(value != _canCopy) {
					_canCopy = value;

					var evt = CanCopyChanged;
					if(evt != null)
						evt(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Notifies that the CanCopy property has changed.
		/// </summary>
		public event EventHandler<EventArgs> CanCopyChanged;

		private void UpdateCanCopy() {
			CanCopy = CalcCanCopy();
		}
		
		private bool CalcCanCopy() {
			var editor = RichTextBoxContentElement;
			return editor != null && !editor.Selection.IsEmpty;
		}

		/// <summary>
		/// Pastes text from the clipboard.
		/// </summary>
		public void Paste() {
			try {
				// The clipboard may have changed since CanPaste was last set, so it is checked
				// again here.
				if(CalcCanPaste())
					RichTextBoxContentElement?.Paste();
			} catch {
			}
		}

		private bool _canPaste;

		/// <summary>
		/// Gets whether the Paste command can be executed.
		/// </summary>
		public bool CanPaste {
			get { return _canPaste; }
			set {
				if(value != _canPaste) {
					_canPaste = value;

					var evt = CanPasteChanged;
					if(evt != null)
						evt(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Notifies that the CanPaste property has changed.
		/// </summary>
		public event EventHandler<EventArgs> CanPasteChanged;

		private void UpdateCanPaste() {
			CanPaste = CalcCanPaste();
		}

		private bool CalcCanPaste() {
			var editor = RichTextBoxContentElement;

			// if no editor or not to be editable than paste not allowed
			if(editor == null || editor.IsReadOnly)
				return false;

			try {
				// Only allow pasting when the clipboard holds Unicode text, so that
				// content such as HTML without its metadata isn't pasted with tags
				// mixed in with the text.
				var data = _clipboardManager.GetDataObject();
				if (data != null) {
					var formats = data.GetFormats();
					foreach (var format in formats)
					{
						// Only plain Unicode text enables paste, and Paste and OnRichTextPaste
						// check this again at use time.
						if (format == "UnicodeText")
						{
							return true;
						}
					}
				}
				return false;
			} catch {
				// clipboard not accessible, disallow paste
				return false;
			}
		}

		/// <summary>
		/// Begins a change sequence of changes that Undo / Redo will apply as a single change.
		/// </summary>
		public void BeginChange() {
			RichTextBoxContentElement?.BeginChange();
		}

		/// <summary>
		/// Ends a change sequence of changes that Undo / Redo will apply as a single change.
		/// </summary>
		public void EndChange() {
			RichTextBoxContentElement?.EndChange();
		}


		#endregion

		/// <summary>
		/// Provides the behavior for the Measure pass of layout.
		/// </summary>
		/// <param name="constraint">The available size that this element can give to child elements.</param>
		/// <returns>The size that the element determines it needs during layout, based on its calculation of child element sizes.</returns>
		protected override Size MeasureOverride(Size constraint) {
			return base.MeasureOverride(constraint);
		}

		#region Event handlers

		// Called when the rich-text editor changes.
		private void OnRichTextContentChanged(object sender, TextChangedEventArgs e) {
			if(_preventTextContentsChange)
				return;

			// Changed nay have been caused by an undo, redo, or field deletion.
			// Check for the field connection cases and if one is
			// found, update the Document accordingly.
			if(e.UndoAction == UndoAction.Undo || e.UndoAction == UndoAction.Redo || e.UndoAction == UndoAction.Create)
				foreach(var change in e.Changes)
					AddDeleteUndoRedoField(change);

			// Change entire text content rather than doing it by incremental changes.
			// It is simpler and less error prone.
			UpdateTextContentsFromRichTextContents();
		}

		// Called when the Document property has changed.
		private static void OnDocumentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var editor = d as PlainTextEditor;

			var oldDoc = e.OldValue as PlainTextDocument;
			if(oldDoc != null) {
				oldDoc.SelectedFieldChanged -= new EventHandler<SelectedFieldChangedEventArgs>(editor.OnSelectedFieldChanged);
				oldDoc.TextChanged -= new EventHandler(editor.OnTextContentsChanged);
				oldDoc.UndoAction -= editor.Undo;
				oldDoc.RedoAction -= editor.Redo;
				oldDoc.BeginChangeAction -= editor.BeginChange;
				oldDoc.EndChangeAction -= editor.EndChange;
				oldDoc.SetFocusAction -= editor.SetFocus;
				oldDoc.IsReadOnlyChanged -= editor.OnIsReadOnlyChanged;
			}
			var newDoc = e.NewValue as PlainTextDocument;
			if(newDoc != null) {
				newDoc.SelectedFieldChanged += new EventHandler<SelectedFieldChangedEventArgs>(editor.OnSelectedFieldChanged);
				newDoc.TextChanged += new EventHandler(editor.OnTextContentsChanged);
				newDoc.UndoAction += editor.Undo;
				newDoc.RedoAction += editor.Redo;
				newDoc.BeginChangeAction += editor.BeginChange;
				newDoc.EndChangeAction += editor.EndChange;
				newDoc.SetFocusAction += editor.SetFocus;
				newDoc.IsReadOnlyChanged += new EventHandler(editor.OnIsReadOnlyChanged);
			}

			// Reset all properties and editor
			if(editor.Document != null) {
				// A new document starts with no selected field, and its Selection points at the
				// box's own selection object.
				editor.Document.SelectedField = null;
				editor.UpdateRichTextContentFromTextContents();
				if(editor.RichTextBoxContentElement != null)
					editor.Document.Selection = editor.RichTextBoxContentElement.Selection;
			}

			editor.UpdateIsEmptyProperty();
		}

		// Called when the text contents of the editor changes.
		private void OnTextContentsChanged(object sender, EventArgs e) {
			// Update the content of the editor from the DOM
			UpdateRichTextContentFromTextContents();

			// Update the CanUndo / CanRedo properties
			if(Document != null) {
				// Undo availability is pushed into the document after each sync, because the
				// document cannot read it from the box.
				Document.CanUndo = CanUndo;
				Document.CanRedo = CanRedo;
			}
		}

		// Called when the IsReadOnly property of the document changes.
		private void OnIsReadOnlyChanged(object sender, EventArgs e) {
			RichTextBoxContentElement.IsReadOnly = Document.IsReadOnly;
		}

		// Called to update the contents of the rich-text editor from the DOM.
		private void UpdateRichTextContentFromTextContents() {
			if(Document == null || RichTextBoxContentElement == null)
				return;

			if(_preventRichTextContentChange)
				return;

			// Raising this flag stops OnRichTextContentChanged from copying the box back into
			// TextContents while the box is being rewritten from it. It is cleared at the end, so
			// any exception before then leaves syncing from the box switched off.
			_preventTextContentsChange = true;
			if(Document.TextFormatter != null)
				Document.TextFormatter.SetContent(RichTextBoxContentElement.Document, Document.Fields, Document.TextContents ?? string.Empty);
			else {
				var range = new TextRange(RichTextBoxContentElement.Document.ContentStart, RichTextBoxContentElement.Document.ContentEnd);
				range.Text = Document.TextContents ?? string.Empty;
			}

			// update the IsEmpty property
			UpdateIsEmptyProperty();

			// Update the IsReadOnly property of the rich-text box
			RichTextBoxContentElement.IsReadOnly = Document.IsReadOnly;

			_preventTextContentsChange = false;
		}

		// Called to update the DOM (TextContent property of the document) from the rich-text editor.
		private void UpdateTextContentsFromRichTextContents() {
			if(_preventTextContentsChange)
				return;

			// Raising this flag makes UpdateRichTextContentFromTextContents return early, so if
			// setting TextContents leads back here, the box is not rewritten while it is the
			// source.
			_preventRichTextContentChange = true;
			if(Document.TextFormatter != null)
				Document.TextContents = Document.TextFormatter.GetText(RichTextBoxContentElement.Document);
			else {
				var range = new TextRange(RichTextBoxContentElement.Document.ContentStart, RichTextBoxContentElement.Document.ContentEnd);
				Document.TextContents = range.Text;
			}

			// update the IsEmpty property
			UpdateIsEmptyProperty();

			_preventRichTextContentChange = false;
		}

		// Called when editor content is pasted in.
		private void OnRichTextPaste(object sender, DataObjectPastingEventArgs e) {
			if(CalcCanPaste()) {
				// always paste as text.
				e.FormatToApply = DataFormats.UnicodeText;

				// Get the content from the clipboard
				var text = e.DataObject.GetData(DataFormats.UnicodeText) as string;

				// A selected field is removed first, so the pasted text replaces the whole field
				// rather than landing inside it.
				if(Document.SelectedField != null)
					DeleteField(Document.SelectedField);

				if(!string.IsNullOrEmpty(text)) {
					if(Document.TextFormatter != null) {
						// AddFieldTextContent is passed so that fields in the pasted fragment are
						// registered. The caret is then collapsed to the fragment's end.
						var end = Document.TextFormatter.InsertTextFragment(RichTextBoxContentElement.Selection, AddFieldTextContent, text);
						RichTextBoxContentElement.Selection.Select(end, end);
					}
					else
						RichTextBoxContentElement.Selection.Text = text;
				} else
					RichTextBoxContentElement.Selection.Text = string.Empty;
			}

			// The box's own paste is always cancelled, because this handler has already inserted
			// the text. When pasting is not allowed, nothing is inserted at all.
			e.Handled = true;
			e.CancelCommand();
		}

		// Called when the editor document data is being copied.
		private void OnRichTextCopy(object sender, DataObjectCopyingEventArgs e) {
			// With a field selected, the selection is only its inner range. It is widened to the
			// full range so the copied text includes the whole field.
			if(Document.SelectedField != null)
				RichTextBoxContentElement.Selection.Select(Document.SelectedField.Range.Start, Document.SelectedField.Range.End);

			string text;
			if(Document.TextFormatter != null)
				text = Document.TextFormatter.GetTextFragment(RichTextBoxContentElement.Selection);
			else
				text = RichTextBoxContentElement.Selection.Text;
			// The same text goes into both text formats, so targets reading either one get the
			// field text.
			e.DataObject.SetData(DataFormats.UnicodeText, text);
			e.DataObject.SetData(DataFormats.Text, text);

			e.Handled = true;
		}

		// Called when the editor document data is being set.
		private void OnRichTextSettingData(object sender, DataObjectSettingDataEventArgs e) {
			RichTextBoxContentElement.IsReadOnly = Document.IsReadOnly;
		}

		private bool _preventRichTextContentChange;
		private bool _preventTextContentsChange;

		// Called to start initialization.
		public override void BeginInit() {
			// The flags are raised before base.BeginInit so that property values set during
			// initialisation do not trigger partial syncs in either direction.
			_preventRichTextContentChange = true;
			_preventTextContentsChange = true;
			base.BeginInit();

			// Ensure that the rich-text editor control has been initialized
			if (RichTextBoxContentElement == null)
				SetRichTextBoxContentElement(new RichTextBox());
		}


		// Called to end initialization.
		public override void EndInit() {
			base.EndInit();
			// Both flags are cleared before the single full sync below. With either one still set,
			// that sync would do nothing.
			_preventTextContentsChange = false;
			_preventRichTextContentChange = false;

			UpdateRichTextContentFromTextContents();
			if (Document != null)
				Document.Selection = RichTextBoxContentElement.Selection;
		}

		private bool _selectionChanging;

		// Called when the selection in the rich-text editor changes.
		private void OnRichTextContentElementSelectionChanged(object sender, RoutedEventArgs e) {
			var editor = sender as RichTextBox;
			// Select calls below raise SelectionChanged again, and _selectionChanging stops that
			// nested call from adjusting the selection a second time.
			if(editor != null && Document != null && !_selectionChanging) {
				_selectionChanging = true;

				// A selection lying wholly inside a field selects that field and snaps to its
				// inner range.
				Document.SelectedField = Document.Fields?.FirstOrDefault(f => f.FullyContainsRange(RichTextBoxContentElement.Selection));

				if(Document.SelectedField != null) {
					var range = Document.SelectedField.InnerRange;
					// Select is called only when the bounds differ, which avoids raising
					// SelectionChanged needlessly.
					if(editor.Selection.Start.CompareTo(range.Start) != 0 || editor.Selection.End.CompareTo(range.End) != 0)
						editor.Selection.Select(range.Start, range.End);
				} else if(!RichTextBoxContentElement.Selection.IsEmpty) {
					// Make sure selectins don't necessarily end inside a field
					var field = Document.Fields?.FirstOrDefault(f => f.ContainsTextPosition(RichTextBoxContentElement.Selection.End));
					// A selection edge inside a field is pushed out to cover the whole field,
					// keeping the anchor on the same side. The end is adjusted first, then the
					// start is checked against the updated selection.
					if(field != null) {
						// Change edit area
						if(editor.Selection.IsAnchoredLeft())
							editor.Selection.Select(editor.Selection.Start, field.Range.End);
						else
							editor.Selection.Select(field.Range.End, editor.Selection.Start);
					}
					field = Document.Fields?.FirstOrDefault(f => f.ContainsTextPosition(RichTextBoxContentElement.Selection.Start));
					if(field != null) {
						// Change edit area
						if(editor.Selection.IsAnchoredLeft())
							editor.Selection.Select(field.Range.Start, editor.Selection.End);
						else
							editor.Selection.Select(editor.Selection.End, field.Range.Start);
					}
				}

				// CanCut is recalculated here because it depends on CanCopy.
				UpdateCanCut();
				UpdateCanCopy();

				_selectionChanging = false;
			}
		}

		// Called when the SelectedField property changes.
		private void OnSelectedFieldChanged(object sender, SelectedFieldChangedEventArgs e) {
			if(e.OldField != null)
				e.OldField.FieldContentChanged -= new EventHandler(OnSelectedFieldContentChanged);
			if(e.NewField != null)
				e.NewField.FieldContentChanged += new EventHandler(OnSelectedFieldContentChanged);
		}

		// Called when the selected field changes contents.
		private void OnSelectedFieldContentChanged(object sender, EventArgs e) {
			if(Document.SelectedField != null) {
				var range = Document.SelectedField.InnerRange;
				if(RichTextBoxContentElement.Selection.Start.CompareTo(range.Start) != 0 || RichTextBoxContentElement.Selection.End.CompareTo(range.End) != 0) {
					RichTextBoxContentElement.Selection.Select(range.Start, range.End);
					RichTextBoxContentElement.InvalidateVisual();
				}
			}
		}

		// Called when a key in the editor is pressed.
		private void OnTextContentPreviewKeyDown(object sender, KeyEventArgs e) {
			// A key not sent back by a return reaches the final e.Handled = true and is swallowed.
			// While a field is selected, most keys therefore cannot edit inside it.
			switch(e.Key) {
				case Key.D1:
				case Key.D2:
				case Key.D5:
					// Handle shortcut keys but avoid shifted numeric keys
					if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
						e.Handled = true;
						// Let anyone above us handle the shortcuts
						var evt = Keyboard.KeyDownEvent;
						// Re-raising KeyDown on this control lets ancestors see Ctrl+1, Ctrl+2 and
						// Ctrl+5, even though the preview event is already handled and the box
						// never gets the key.
						RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromDependencyObject(this), 0, e.Key) { RoutedEvent = evt });
					}
					if(Document.SelectedField == null)
						return;
					break;
				// Navigation keys always go to the box, even with a field selected, so the caret
				// can always leave a field.
				case Key.Prior:
				case Key.Next:
				case Key.End:
				case Key.Home:
				case Key.Up:
				case Key.Down:
				case Key.F6:
					// special key handled by control, ignore
					return;
				case Key.C:
				case Key.S:
				case Key.V:
				case Key.X:
				case Key.Y:
				case Key.Z:
				case Key.Oem2:
					// Leave these keys to the control if control modifier detected
					if((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
						return;
					if(Document.SelectedField == null)
						return;
					break;
				case Key.OemComma:
					// Leave these keys to the control if control modifier detected
					if((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
						return;
					if(Document.SelectedField == null)
						return;
					break;
				case Key.Back:
				case Key.Delete:
					// A field next to the caret is deleted as a whole unit. With a non-empty
					// selection the box deletes normally. When read-only, the key is swallowed.
					if(!Document.IsReadOnly) {
						if(Document.SelectedField == null) {
							// Detect removal of field that is adjoining cursor position
							if(!RichTextBoxContentElement.Selection.IsEmpty)
								return;
							var selectionStart = RichTextBoxContentElement.Selection.Start;
							var field = e.Key == Key.Back ? Document.Fields?.FirstOrDefault(f => f.IsAdjoiningBackward(selectionStart)) : Document.Fields?.FirstOrDefault(f => f.IsAdjoiningForward(selectionStart));
							if(field == null)
								return;
							DeleteField(field);
						} else
							DeleteField(Document.SelectedField);
					}
					break;
				case Key.Left:
				case Key.Right:
					if(Document.SelectedField == null) {
						// Detect cursor region on left side of field
						if(RichTextBoxContentElement.Selection.IsEmpty ||
							(Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
							return;
						// Shift+Left with the selection's active end just after a field moves that
						// end to the field's start, skipping the whole field in one step.
						if(e.Key == Key.Left) {
							if(!RichTextBoxContentElement.Selection.IsAnchoredLeft())
								return;
							var field = Document.Fields?.FirstOrDefault(f => f.IsAdjoiningBackward(RichTextBoxContentElement.Selection.End));
							if(field == null)
								return;
							RichTextBoxContentElement.Selection.Select(RichTextBoxContentElement.Selection.Start, field.Range.Start);
						} else if(e.Key == Key.Right) {
							if(!RichTextBoxContentElement.Selection.IsAnchoredRight())
								return;
							var field = Document.Fields?.FirstOrDefault(f => f.IsAdjoiningForward(RichTextBoxContentElement.Selection.Start));
							if(field == null)
								return;
							RichTextBoxContentElement.Selection.Select(RichTextBoxContentElement.Selection.End, field.Range.End);
						}
					} else {
						TextPointer start;
						TextPointer end;
						// Example: with a field selected, Left puts the caret at the field's
						// start. Shift+Left selects the whole field, anchored at its end with the
						// active end at its start.
						if(e.Key == Key.Left) {
							end = Document.SelectedField.Range.Start;
							start = (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift ? end : Document.SelectedField.Range.End;
						} else {
							end = Document.SelectedField.Range.End;
							start = (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift ? end : Document.SelectedField.Range.Start;
						}
						RichTextBoxContentElement.Selection.Select(start, end);
					}
					break;
				default:
					if(Document.SelectedField == null)
						return;
					break;
			}

			e.Handled = true;
		}

		// Deletes the specified field.
		private void DeleteField(FieldTextContent field) {
			// The text is removed before the field leaves Fields. The TextChanged that this raises
			// syncs TextContents while the field is still listed.
			field.Range.Text = string.Empty;
			Document.Fields.Remove(field);
			if(Document.SelectedField == field)
				Document.SelectedField = null;
		}

		private void AddDeleteUndoRedoField(TextChange change) {
			// Delete any orphaned fields
			if(change.RemovedLength > 0) {
				// Change offsets count symbols from ContentStart, so positions are rebuilt from
				// the start of the document.
				var deletePosition = RichTextBoxContentElement.Document.ContentStart.GetPositionAtOffset(change.Offset);
				// The list is copied before removal because removing from Fields while the query
				// is still enumerating it would throw.
				var deletedFields = (Document.Fields ?? Enumerable.Empty<FieldTextContent>()).Where(f => f.IsOrphaned(deletePosition)).ToList();
				var deletedSelected = false;
				foreach(var deleted in deletedFields) {
					Document.Fields.Remove(deleted);
					if(Document.SelectedField == deleted)
						deletedSelected = true;
				}
				// SelectedField is cleared once, after the loop, so its change handlers run only
				// once.
				if(deletedSelected)
					Document.SelectedField = null;
			}

			// Add any newly added fields
			if(change.AddedLength > 0) {
				var startInsert = RichTextBoxContentElement.Document.ContentStart.GetPositionAtOffset(change.Offset);
				var endInsert = RichTextBoxContentElement.Document.ContentStart.GetPositionAtOffset(change.Offset + change.AddedLength);
				// Fields lying wholly inside the inserted span get their text-changed notice.
				foreach(var field in Document.Fields.Where(f => !f.PrecedesTextPosition(startInsert) && !f.PostcedesTextPosition(endInsert)))
					field.RaiseFieldTextChanged();
				// The predicate skips ranges already covered by a known field, so rescanning
				// restored text never adds a duplicate.
				Document.TextFormatter?.ScanForNewFields(startInsert, endInsert, range => !Document.Fields.Any(f => f.ContainsRange(range)), (c, r) => AddFieldTextContent(c, r.End));
			}
		}

		// Adds a FieldTextContent to the document.
		private void AddFieldTextContent(FieldTextContent fieldContent, TextPointer rangeEnd) {
			// This keeps Fields ordered by range end. Example: with fields ending at offsets 5, 20
			// and 40, a new field ending at 25 follows the one at 20 (index 1) and is inserted at
			// index 2. With none before it, index is -1 and it goes first. With an empty list, -1
			// < -1 is false, so Add is used.
			var insertAfter = Document.Fields.OrderBy(f => f, FieldTextContent.TextRangeEndComparer).LastOrDefault(f => f.AtOrBeforeTextPosition(rangeEnd));
			var index = insertAfter == null ? -1 : Document.Fields.IndexOf(insertAfter);
			if(index < Document.Fields.Count - 1)
				Document.Fields.Insert(index + 1, fieldContent);
			else
				Document.Fields.Add(fieldContent);
		}

		#endregion
		#region IDisposable implementation
		/// <summary>
		/// Disposes of this instance.
		/// </summary>
		public void Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// Implements the standard .NET Dispose pattern.  Releases unmanaged resources
		/// and optionally managed resources.
		/// </summary>
		/// <param name="disposing">Indicates if this is method is being was called to dispose of managed resources (as well as unmanaged).</param>
		protected virtual void Dispose(bool disposing) {
			// A second Dispose does nothing. The window's Closing handler and the clipboard
			// listener are released only when managed disposal was requested.
			if (_disposed)
				return;

			if (disposing) {
				if (_richTextContentElement != null) {
					_richTextContentElement.TextChanged -= new TextChangedEventHandler(OnRichTextContentChanged);
					_richTextContentElement.SelectionChanged -= new RoutedEventHandler(OnRichTextContentElementSelectionChanged);
					_richTextContentElement.PreviewKeyDown -= new KeyEventHandler(OnTextContentPreviewKeyDown);
					DataObject.RemoveCopyingHandler(_richTextContentElement, new DataObjectCopyingEventHandler(OnRichTextCopy));
					DataObject.RemovePastingHandler(_richTextContentElement, new DataObjectPastingEventHandler(OnRichTextPaste));
					DataObject.RemoveSettingDataHandler(_richTextContentElement, new DataObjectSettingDataEventHandler(OnRichTextSettingData));
				}
				this.Loaded -= new RoutedEventHandler(PlainTextEditor_Loaded);
				BindingOperations.ClearAllBindings(this);
				if(_componentStudioWindow != null)
					_componentStudioWindow.Closing -= new System.ComponentModel.CancelEventHandler(Window_Closing);

				CleanupClipboardListener();
			}

			_disposed = true;
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="PlainTextEditor"/> class.
		/// </summary>
		~PlainTextEditor() {
			Dispose(false);
		}

		#endregion
	}

}
