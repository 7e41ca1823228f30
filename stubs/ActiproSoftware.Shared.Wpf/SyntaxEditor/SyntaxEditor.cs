// Stand-in for the Actipro SyntaxEditor control (ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor):
// a control that holds an EditorDocument, one view with its selection and caret, and raises the document,
// text and selection events (also to the language's event-sink services). Typing, Backspace/Delete,
// clipboard paste and text drops go through the document.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Searching;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
	public class SyntaxEditor : Control
	{
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SyntaxEditor),
			new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));

		public static readonly DependencyProperty IsMultiLineProperty = DependencyProperty.Register("IsMultiLine", typeof(bool), typeof(SyntaxEditor), new PropertyMetadata(true));
		public static readonly DependencyProperty AcceptsTabProperty = DependencyProperty.Register("AcceptsTab", typeof(bool), typeof(SyntaxEditor), new PropertyMetadata(true));
		public static readonly DependencyProperty IsTextDataBindingEnabledProperty = DependencyProperty.Register("IsTextDataBindingEnabled", typeof(bool), typeof(SyntaxEditor), new PropertyMetadata(true));

		// Appearance settings, held for a template to use.
		public static readonly DependencyProperty IsLineNumberMarginVisibleProperty = DependencyProperty.Register("IsLineNumberMarginVisible", typeof(bool), typeof(SyntaxEditor), new PropertyMetadata(false));
		public static readonly DependencyProperty IsSelectionMarginVisibleProperty = DependencyProperty.Register("IsSelectionMarginVisible", typeof(bool), typeof(SyntaxEditor), new PropertyMetadata(true));
		public static readonly DependencyProperty SelectionBorderActiveBrushProperty = DependencyProperty.Register("SelectionBorderActiveBrush", typeof(Brush), typeof(SyntaxEditor));
		public static readonly DependencyProperty SelectionBackgroundActiveProperty = DependencyProperty.Register("SelectionBackgroundActive", typeof(Brush), typeof(SyntaxEditor));
		public static readonly DependencyProperty SelectionBorderInactiveBrushProperty = DependencyProperty.Register("SelectionBorderInactiveBrush", typeof(Brush), typeof(SyntaxEditor));
		public static readonly DependencyProperty SelectionBackgroundInactiveProperty = DependencyProperty.Register("SelectionBackgroundInactive", typeof(Brush), typeof(SyntaxEditor));
		public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(SyntaxEditor), new PropertyMetadata(ScrollBarVisibility.Auto));
		public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(SyntaxEditor), new PropertyMetadata(ScrollBarVisibility.Auto));

		private IEditorDocument _document;
		private readonly EditorView _view;
		private bool _syncingText;

		public SyntaxEditor()
		{
			_view = new EditorView(this);
			Caret = new EditorCaret(_view);
			Focusable = true;
			AllowDrop = true;
			// Only Paste, Copy, Undo and Redo get command bindings here, so Cut and Select All do
			// nothing in this stub, while the library's editor handles both.
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, (s, e) => Paste()));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, (s, e) => Clipboard.SetText(_view.SelectedText), (s, e) => e.CanExecute = !_view.Selection.IsZeroLength));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, (s, e) => Document.UndoHistory.Undo(), (s, e) => e.CanExecute = Document.UndoHistory.CanUndo));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, (s, e) => Document.UndoHistory.Redo(), (s, e) => e.CanExecute = Document.UndoHistory.CanRedo));
			Document = new EditorDocument();
			ContextMenu = new ContextMenu();
		}

		public event EventHandler<EditorDocumentChangedEventArgs> DocumentChanged;
		public event EventHandler<EditorSnapshotChangingEventArgs> DocumentTextChanging;
		public event EventHandler<EditorSnapshotChangedEventArgs> DocumentTextChanged;
		public event EventHandler<EditorViewSelectionEventArgs> ViewSelectionChanged;
		public event EventHandler<PasteDragDropEventArgs> PasteDragDrop;

		public IEditorDocument Document
		{
			get { return _document; }
			set
			{
				if (value == null) value = new EditorDocument();
				if (_document == value) return;
				var old = _document;
				if (old != null)
				{
					old.TextChanging -= Document_TextChanging;
					old.TextChanged -= Document_TextChanged;
				}
				_document = value;
				_document.TextChanging += Document_TextChanging;
				_document.TextChanged += Document_TextChanged;
				SyncText();
				_view.Select(0, 0);
				OnDocumentChanged(new EditorDocumentChangedEventArgs(old, value));
			}
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public bool IsMultiLine
		{
			get { return (bool)GetValue(IsMultiLineProperty); }
			set { SetValue(IsMultiLineProperty, value); }
		}

		public bool AcceptsTab
		{
			get { return (bool)GetValue(AcceptsTabProperty); }
			set { SetValue(AcceptsTabProperty, value); }
		}

		/// <summary>When false, Text is not updated on each change of the document.</summary>
		public bool IsTextDataBindingEnabled
		{
			get { return (bool)GetValue(IsTextDataBindingEnabledProperty); }
			set { SetValue(IsTextDataBindingEnabledProperty, value); }
		}

		public bool IsLineNumberMarginVisible { get { return (bool)GetValue(IsLineNumberMarginVisibleProperty); } set { SetValue(IsLineNumberMarginVisibleProperty, value); } }
		public bool IsSelectionMarginVisible { get { return (bool)GetValue(IsSelectionMarginVisibleProperty); } set { SetValue(IsSelectionMarginVisibleProperty, value); } }
		public Brush SelectionBorderActiveBrush { get { return (Brush)GetValue(SelectionBorderActiveBrushProperty); } set { SetValue(SelectionBorderActiveBrushProperty, value); } }
		public Brush SelectionBackgroundActive { get { return (Brush)GetValue(SelectionBackgroundActiveProperty); } set { SetValue(SelectionBackgroundActiveProperty, value); } }
		public Brush SelectionBorderInactiveBrush { get { return (Brush)GetValue(SelectionBorderInactiveBrushProperty); } set { SetValue(SelectionBorderInactiveBrushProperty, value); } }
		public Brush SelectionBackgroundInactive { get { return (Brush)GetValue(SelectionBackgroundInactiveProperty); } set { SetValue(SelectionBackgroundInactiveProperty, value); } }
		public ScrollBarVisibility HorizontalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); } set { SetValue(HorizontalScrollBarVisibilityProperty, value); } }
		public ScrollBarVisibility VerticalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); } set { SetValue(VerticalScrollBarVisibilityProperty, value); } }

		public IEditorView ActiveView => _view;
		public ICaret Caret { get; }
		public IHighlightingStyleRegistry HighlightingStyleRegistry { get; set; }

		/// <summary>
		/// The placement is ignored and the single view is always returned; the library's editor
		/// can be split into several views and gives the one at the asked placement.
		/// </summary>
		public IEditorView GetView(EditorViewPlacement placement) => _view;

		public void InvalidateViews() => InvalidateVisual();

		/// <summary>The text position under a point of the control, by a fixed character grid from the font size.</summary>
		public IHitTestResult HitTest(Point location)
		{
			var position = _view.LocationToPosition(_view.TransformToTextArea(location), LocationToPositionAlgorithm.BestFit);
			return new HitTestResult(_view.PositionToOffset(position), position);
		}

		private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var editor = (SyntaxEditor)d;
			if (!editor._syncingText && editor._document != null)
				editor._document.SetText((string)e.NewValue ?? string.Empty);
		}

		private void SyncText()
		{
			if (!IsTextDataBindingEnabled) return;
			_syncingText = true;
			try { Text = _document.CurrentSnapshot.GetText(LineTerminator.CarriageReturnNewline); }
			finally { _syncingText = false; }
		}

		private void Document_TextChanging(object sender, TextSnapshotChangingEventArgs e)
		{
			var args = new EditorSnapshotChangingEventArgs(_view, e);
			OnDocumentTextChanging(args);
			e.Cancel = args.Cancel;
		}

		private void Document_TextChanged(object sender, TextSnapshotChangedEventArgs e)
		{
			SyncText();
			InvalidateMeasure();
			// Setting the whole text puts the caret at the start; other changes leave it after the changed text.
			var caret = e.TextChange.Type == TextChangeTypes.SetText ? 0 : e.NewSnapshot.PositionToOffset(e.TextChange.SelectionPositionRange.EndPosition);
			_view.Select(caret, caret);
			OnDocumentTextChanged(new EditorSnapshotChangedEventArgs(_view, e));
		}

		protected virtual void OnDocumentChanged(EditorDocumentChangedEventArgs e) => DocumentChanged?.Invoke(this, e);

		protected virtual void OnDocumentTextChanging(EditorSnapshotChangingEventArgs e)
		{
			DocumentTextChanging?.Invoke(this, e);
			foreach (var sink in Sinks<IEditorDocumentTextChangeEventSink>())
				sink.NotifyDocumentTextChanging(this, e);
		}

		protected virtual void OnDocumentTextChanged(EditorSnapshotChangedEventArgs e)
		{
			DocumentTextChanged?.Invoke(this, e);
			foreach (var sink in Sinks<IEditorDocumentTextChangeEventSink>())
				sink.NotifyDocumentTextChanged(this, e);
		}

		protected virtual void OnViewSelectionChanged(EditorViewSelectionEventArgs e)
		{
			ViewSelectionChanged?.Invoke(this, e);
			foreach (var sink in Sinks<IEditorViewSelectionChangeEventSink>())
				sink.NotifySelectionChanged(e.View, e);
		}

		internal void RaiseViewSelectionChanged(EditorViewSelectionEventArgs e)
		{
			InvalidateVisual();
			OnViewSelectionChanged(e);
		}

		protected virtual void OnPasteDragDrop(PasteDragDropEventArgs e) => PasteDragDrop?.Invoke(this, e);

		protected virtual ContextMenu CreateDefaultContextMenu()
		{
			var menu = new ContextMenu();
			menu.Items.Add(new MenuItem { Command = ApplicationCommands.Copy, CommandTarget = this });
			menu.Items.Add(new MenuItem { Command = ApplicationCommands.Paste, CommandTarget = this });
			return menu;
		}

		/// <summary>
		/// Each opening replaces the menu with an empty one, and CreateDefaultContextMenu is never
		/// called, so no Copy or Paste items appear; the library's editor shows its default editing
		/// menu.
		/// </summary>
		protected override void OnContextMenuOpening(ContextMenuEventArgs e)
		{
			ContextMenu = new ContextMenu();
			base.OnContextMenuOpening(e);
		}

		private IEnumerable<T> Sinks<T>() where T : class => _document?.Language?.GetServices<T>() ?? Enumerable.Empty<T>();

		private void ReplaceSelection(TextChangeTypes type, string text)
		{
			var change = _document.CreateTextChange(type);
			change.ReplaceText(_view.Selection.TextRange, text);
			change.Apply();
		}

		private void Paste()
		{
			var args = new PasteDragDropEventArgs(_view, PasteDragDropAction.PasteFromClipboard, Clipboard.GetDataObject(), null);
			OnPasteDragDrop(args);
			if (!string.IsNullOrEmpty(args.Text))
				ReplaceSelection(TextChangeTypes.Paste, args.Text);
		}

		protected override void OnTextInput(TextCompositionEventArgs e)
		{
			base.OnTextInput(e);
			if (e.Handled || string.IsNullOrEmpty(e.Text) || e.Text == "\b" || e.Text == "\u001b") return;
			var text = e.Text == "\r" ? "\n" : e.Text;
			// A line break goes in as a bare "\n" with no indentation, and the language's indent
			// provider is never asked, unlike the library's editor, which indents the new line
			// through that provider.
			if (text == "\n" && !IsMultiLine) return;
			if (text == "\t" && !AcceptsTab) return;
			ReplaceSelection(TextChangeTypes.Typing, text);
			e.Handled = true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled) return;
			var sel = _view.Selection;
			switch (e.Key)
			{
				case Key.Back:
					if (!sel.IsZeroLength) ReplaceSelection(TextChangeTypes.Backspace, string.Empty);
					else if (sel.CaretOffset > 0) _document.DeleteText(TextChangeTypes.Backspace, new TextRange(sel.CaretOffset - 1, sel.CaretOffset));
					e.Handled = true;
					break;
				case Key.Delete:
					if (!sel.IsZeroLength) ReplaceSelection(TextChangeTypes.Delete, string.Empty);
					else if (sel.CaretOffset < _document.CurrentSnapshot.Length) _document.DeleteText(TextChangeTypes.Delete, new TextRange(sel.CaretOffset, sel.CaretOffset + 1));
					e.Handled = true;
					break;
				// Arrow keys, Home and End always collapse the selection to the new caret, even
				// with Shift held, where the library's editor extends the selection when Shift is
				// down.
				case Key.Left:
					Caret.Offset = Math.Max(0, sel.CaretOffset - 1);
					e.Handled = true;
					break;
				case Key.Right:
					Caret.Offset = Math.Min(_document.CurrentSnapshot.Length, sel.CaretOffset + 1);
					e.Handled = true;
					break;
				case Key.Up:
				case Key.Down:
					Caret.Position = new TextPosition(sel.CaretPosition.Line + (e.Key == Key.Up ? -1 : 1), sel.CaretPosition.Character);
					e.Handled = true;
					break;
				case Key.Home:
				case Key.End:
					var line = _view.CurrentSnapshotLine;
					Caret.Offset = e.Key == Key.Home ? line.StartOffset : line.EndOffset;
					e.Handled = true;
					break;
			}
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			Caret.Offset = HitTest(e.GetPosition(this)).Offset;
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			var args = new PasteDragDropEventArgs(_view, PasteDragDropAction.DragOver, e.Data, e);
			OnPasteDragDrop(args);
			if (!args.Handled)
				e.Effects = string.IsNullOrEmpty(args.Text) ? DragDropEffects.None : DragDropEffects.Copy;
			e.Handled = true;
		}

		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			var args = new PasteDragDropEventArgs(_view, PasteDragDropAction.Drop, e.Data, e);
			OnPasteDragDrop(args);
			// A handler that carried out the drop itself sets Handled.
			if (!args.Handled && !string.IsNullOrEmpty(args.Text))
			{
				Caret.Offset = HitTest(e.GetPosition(this)).Offset;
				ReplaceSelection(TextChangeTypes.DragAndDrop, args.Text);
			}
			e.Handled = true;
		}

		#region Rendering
		internal double LineHeight => (FontSize > 0 ? FontSize : 12) * 1.3;

		internal FormattedText FormatLine(string text) =>
			new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
				FontSize > 0 ? FontSize : 12, Foreground ?? Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);

		/// <summary>The distance from the start of a line to a character of it.</summary>
		internal double CharacterX(FormattedText line, int character) =>
			character <= 0 ? 0 : line.BuildHighlightGeometry(new Point(0, 0), 0, character)?.Bounds.Right ?? 0;

		protected override Size MeasureOverride(Size constraint)
		{
			var snapshot = _document.CurrentSnapshot;
			double width = snapshot.Lines.Max(l => FormatLine(l.Text).WidthIncludingTrailingWhitespace);
			return new Size(width + Padding.Left + Padding.Right + 2, snapshot.Lines.Count * LineHeight + Padding.Top + Padding.Bottom);
		}

		/// <summary>Draws the lines, coloured by the language's token taggers and the highlighting styles, with squiggles, the selection and the caret.</summary>
		protected override void OnRender(DrawingContext dc)
		{
			dc.DrawRectangle(Background ?? Brushes.White, null, new Rect(RenderSize));
			var snapshot = _document.CurrentSnapshot;
			var selection = _view.Selection.TextRange;
			// Squiggles are drawn as a straight red underline, not the wavy line the library's
			// editor draws.
			var squiggle = new TextDecorationCollection { new TextDecoration(TextDecorationLocation.Underline, new Pen(Brushes.Red, 1), 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended) };
			// Lines are drawn from the top with no scroll offset, so text below the control's
			// height is never shown and the scroll bar settings have no effect, unlike the
			// library's scrolling editor.
			for (int i = 0; i < snapshot.Lines.Count && i * LineHeight < ActualHeight; i++)
			{
				var line = snapshot.Lines[i];
				var ft = FormatLine(line.Text);
				var ranges = new NormalizedTextSnapshotRangeCollection(line.SnapshotRange);
				foreach (var tagger in _document.Properties.Values.OfType<Text.Tagging.ITagger<Text.Tagging.ITokenTag>>()
					.Concat(Sinks<Text.Tagging.Implementation.ITokenTaggerSource>().Select(p => p.GetTokenTagger(_document))).Distinct())
				{
					foreach (var tag in tagger.GetTags(ranges, null))
					{
						var style = (tag.Tag as Text.Tagging.IClassificationTag)?.ClassificationType is IClassificationType type
							? HighlightingStyleRegistry?[type] ?? AmbientHighlightingStyleRegistry.Instance[type] : null;
						if (style != null && Clip(line, tag.SnapshotRange.TextRange, out int start, out int length))
						{
							if (style.Foreground != null) ft.SetForegroundBrush(style.Foreground, start, length);
							if (style.Bold == true) ft.SetFontWeight(FontWeights.Bold, start, length);
							if (style.Italic == true) ft.SetFontStyle(FontStyles.Italic, start, length);
						}
					}
				}
				foreach (var tagger in _document.Properties.Values.OfType<Text.Tagging.ITagger<Text.Tagging.ISquiggleTag>>())
					foreach (var tag in tagger.GetTags(ranges, null))
						if (Clip(line, tag.SnapshotRange.TextRange, out int start, out int length))
							ft.SetTextDecorations(squiggle, start, length);
				var origin = new Point(Padding.Left, Padding.Top + i * LineHeight);
				if (Clip(line, selection, out int selStart, out int selLength))
				{
					var geometry = ft.BuildHighlightGeometry(origin, selStart, selLength);
					// The selection is filled with the system highlight brush whatever
					// SelectionBackgroundActive or SelectionBackgroundInactive hold, while the
					// library's editor paints it with those brushes.
					if (geometry != null) dc.DrawGeometry(SystemColors.HighlightBrush.Clone(), null, geometry);
				}
				dc.DrawText(ft, origin);
				if (IsKeyboardFocused && _view.Selection.CaretPosition.Line == i)
				{
					double x = origin.X + CharacterX(ft, _view.Selection.CaretPosition.Character);
					dc.DrawLine(new Pen(Foreground ?? Brushes.Black, 1), new Point(x, origin.Y), new Point(x, origin.Y + LineHeight));
				}
			}
		}

		private static bool Clip(ITextSnapshotLine line, TextRange range, out int start, out int length)
		{
			start = Math.Max(range.FirstOffset, line.StartOffset) - line.StartOffset;
			int end = Math.Min(range.LastOffset, line.EndOffset) - line.StartOffset;
			length = end - start;
			return length > 0;
		}

		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			InvalidateVisual();
		}

		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);
			InvalidateVisual();
		}
		#endregion

		private class HitTestResult : IHitTestResult
		{
			public HitTestResult(int offset, TextPosition position) { Offset = offset; Position = position; }
			public int Offset { get; }
			public TextPosition Position { get; }
		}

		private class EditorCaret : ICaret
		{
			private readonly EditorView _view;
			public EditorCaret(EditorView view) { _view = view; }

			public TextPosition Position
			{
				get { return _view.Selection.CaretPosition; }
				set { Offset = _view.PositionToOffset(value); }
			}

			public int Offset
			{
				get { return _view.Selection.CaretOffset; }
				set { _view.Select(value, value); }
			}
		}
	}
}
