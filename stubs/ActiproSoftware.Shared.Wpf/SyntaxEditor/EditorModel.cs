// Stand-in for the Actipro SyntaxEditor's document, view, selection, caret, searcher and event args
// (ActiproSoftware.Windows.Controls.SyntaxEditor and .Implementation).
using System;
using System.Collections.Generic;
using System.Windows;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Searching;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
	public interface IEditorDocument : ICodeDocument { }

	/// <summary>The document a SyntaxEditor edits.</summary>
	public class EditorDocument : CodeDocument, IEditorDocument { }

	public enum EditorViewPlacement
	{
		Primary,
		Secondary,
	}

	public enum LocationToPositionAlgorithm
	{
		BestFit,
		Block,
	}

	public enum PasteDragDropAction
	{
		PasteFromClipboard,
		DragEnter,
		DragOver,
		DragSourceEvaluate,
		Drop,
	}

	public interface IEditorViewSelection
	{
		int StartOffset { get; }
		int EndOffset { get; }
		int FirstOffset { get; }
		int LastOffset { get; }
		TextPosition StartPosition { get; }
		TextPosition EndPosition { get; }
		TextPosition CaretPosition { get; }
		int CaretOffset { get; }
		bool IsZeroLength { get; }
		TextRange TextRange { get; }
		TextSnapshotRange SnapshotRange { get; }
		void SelectRange(int startOffset, int length);
		void SelectAll();
	}

	public interface IEditorViewScroller
	{
		void ScrollToCaret();
		void ScrollLineToVisibleMiddle();
	}

	public interface IEditorSearchOptions : ISearchOptions { }

	public interface IEditorSearcher
	{
		ISearchResultSet FindNext(IEditorSearchOptions options);
		ISearchResultSet FindCurrentOrNext(IEditorSearchOptions options);
		ISearchResultSet ReplaceNext(IEditorSearchOptions options);
		ISearchResultSet ReplaceAll(IEditorSearchOptions options);
	}

	public interface IEditorView
	{
		SyntaxEditor SyntaxEditor { get; }
		IEditorViewSelection Selection { get; }
		ITextSnapshot CurrentSnapshot { get; }
		ITextSnapshotLine CurrentSnapshotLine { get; }
		IEditorViewScroller Scroller { get; }
		IEditorSearcher Searcher { get; }
		IEditorSearchOptions HighlightedResultSearchOptions { get; set; }
		string SelectedText { get; }
		int PositionToOffset(TextPosition position);
		TextPosition OffsetToPosition(int offset);
		Point TransformToTextArea(Point location);
		TextPosition LocationToPosition(Point location, LocationToPositionAlgorithm algorithm);
	}

	public interface ICaret
	{
		TextPosition Position { get; set; }
		int Offset { get; set; }
	}

	public interface IHitTestResult
	{
		int Offset { get; }
		TextPosition Position { get; }
	}

	/// <summary>Language services told of each text change made in an editor.</summary>
	public interface IEditorDocumentTextChangeEventSink
	{
		void NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e);
		void NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e);
	}

	/// <summary>Language services told of each selection change in an editor view.</summary>
	public interface IEditorViewSelectionChangeEventSink
	{
		void NotifySelectionChanged(IEditorView view, EditorViewSelectionEventArgs e);
	}

	public class EditorDocumentChangedEventArgs : EventArgs
	{
		public EditorDocumentChangedEventArgs(IEditorDocument oldValue, IEditorDocument newValue) { OldValue = oldValue; NewValue = newValue; }
		public IEditorDocument OldValue { get; }
		public IEditorDocument NewValue { get; }
	}

	public class EditorSnapshotChangedEventArgs : TextSnapshotChangedEventArgs
	{
		public EditorSnapshotChangedEventArgs(IEditorView view, TextSnapshotChangedEventArgs e) : base(e.OldSnapshot, e.NewSnapshot, e.TextChange) { View = view; }
		public IEditorView View { get; }
	}

	public class EditorSnapshotChangingEventArgs : TextSnapshotChangingEventArgs
	{
		public EditorSnapshotChangingEventArgs(IEditorView view, TextSnapshotChangingEventArgs e) : base(e.Snapshot, e.TextChange) { View = view; }
		public IEditorView View { get; }
	}

	public class EditorViewSelectionEventArgs : EventArgs
	{
		public EditorViewSelectionEventArgs(IEditorView view, TextPosition caretPosition, TextPosition lastCaretPosition)
		{
			View = view;
			CaretPosition = caretPosition;
			LastCaretPosition = lastCaretPosition;
		}

		public IEditorView View { get; }
		public TextPosition CaretPosition { get; }
		public TextPosition LastCaretPosition { get; }
	}

	/// <summary>A paste or a drag-and-drop step; a handler may change Text or carry out a drop itself and set Handled.</summary>
	public class PasteDragDropEventArgs : RoutedEventArgs
	{
		public PasteDragDropEventArgs(IEditorView view, PasteDragDropAction action, IDataObject dataObject, DragEventArgs dragEventArgs)
		{
			View = view;
			Action = action;
			DataObject = dataObject;
			DragEventArgs = dragEventArgs;
			if (dataObject != null && dataObject.GetDataPresent(DataFormats.UnicodeText))
				Text = dataObject.GetData(DataFormats.UnicodeText) as string;
		}

		public IEditorView View { get; }
		public PasteDragDropAction Action { get; }
		public IDataObject DataObject { get; }
		public DragEventArgs DragEventArgs { get; }
		public string Text { get; set; }
	}
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation
{
	/// <summary>
	/// These options hold only plain find and replace settings, so every search in this stub is a
	/// literal text match; Actipro's EditorSearchOptions also offers pattern providers for
	/// regular-expression and wildcard searches.
	/// </summary>
	public class EditorSearchOptions : IEditorSearchOptions
	{
		public string FindText { get; set; }
		public string ReplaceText { get; set; }
		public bool MatchCase { get; set; }
		public bool MatchWholeWord { get; set; }
		public bool SearchUp { get; set; }
	}
}
