// Stand-in for the Actipro text framework's documents, text changes, undo history and change events
// (ActiproSoftware.Text). A document holds its current snapshot; each applied change makes a new one.
using System;
using System.Collections.Generic;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text
{
	public interface ITextDocument
	{
		ITextSnapshot CurrentSnapshot { get; }
		PropertyDictionary Properties { get; }
		ITextUndoHistory UndoHistory { get; }
		int TabSize { get; set; }
		bool IsReadOnly { get; set; }
		ITextChange CreateTextChange(TextChangeTypes type);
		bool InsertText(TextChangeTypes type, int offset, string text);
		bool ReplaceText(TextChangeTypes type, TextRange textRange, string text);
		bool ReplaceText(TextChangeTypes type, TextSnapshotRange snapshotRange, string text);
		bool DeleteText(TextChangeTypes type, TextRange textRange);
		void SetText(string text);
		void SetText(TextChangeTypes type, string text);
		event EventHandler<TextSnapshotChangingEventArgs> TextChanging;
		event EventHandler<TextSnapshotChangedEventArgs> TextChanged;
	}

	public interface ICodeDocument : ITextDocument
	{
		ISyntaxLanguage Language { get; set; }
		object LanguageData { get; set; }
	}

	/// <summary>One change of text, made of operations applied in order.</summary>
	public interface ITextChange
	{
		TextChangeTypes Type { get; }
		ITextDocument Document { get; }
		IList<TextChangeOperation> Operations { get; }
		TextPositionRange SelectionPositionRange { get; }
		bool InsertText(int offset, string text);
		bool ReplaceText(TextRange textRange, string text);
		bool DeleteText(TextRange textRange);
		bool Apply();
	}

	public class TextChangeOperation
	{
		public TextChangeOperation(TextRange deletedRange, string insertedText) { DeletedTextRange = deletedRange; InsertedText = insertedText ?? string.Empty; }
		public TextRange DeletedTextRange { get; }
		public string InsertedText { get; }
		public int StartOffset => DeletedTextRange.FirstOffset;
		public int InsertionEndOffset => StartOffset + InsertedText.Length;
	}

	public class TextChange : ITextChange
	{
		private readonly TextDocument _document;
		private readonly List<TextChangeOperation> _operations = new List<TextChangeOperation>();

		internal TextChange(TextDocument document, TextChangeTypes type) { _document = document; Type = type; }

		public TextChangeTypes Type { get; }
		public ITextDocument Document => _document;
		public IList<TextChangeOperation> Operations => _operations;
		/// <summary>The caret range after the change: the end of the last operation, in the new snapshot.</summary>
		public TextPositionRange SelectionPositionRange { get; internal set; }

		public bool InsertText(int offset, string text) => ReplaceText(new TextRange(offset), text);
		public bool DeleteText(TextRange textRange) => ReplaceText(textRange, string.Empty);

		public bool ReplaceText(TextRange textRange, string text)
		{
			_operations.Add(new TextChangeOperation(textRange, TextSnapshot.Normalize(text)));
			return true;
		}

		public bool Apply() => _document.ApplyChange(this);
	}

	public interface ITextUndoHistory
	{
		bool CanUndo { get; }
		bool CanRedo { get; }
		bool Undo();
		bool Redo();
		void Clear();
	}

	/// <summary>Undo and redo by whole snapshots' text.</summary>
	public class TextUndoHistory : ITextUndoHistory
	{
		private readonly TextDocument _document;
		private readonly Stack<string> _undo = new Stack<string>();
		private readonly Stack<string> _redo = new Stack<string>();

		internal TextUndoHistory(TextDocument document) { _document = document; }

		public bool CanUndo => _undo.Count > 0;
		public bool CanRedo => _redo.Count > 0;

		internal void Record(string oldText)
		{
			_undo.Push(oldText);
			_redo.Clear();
		}

		public bool Undo()
		{
			if (!CanUndo) return false;
			_redo.Push(_document.CurrentSnapshot.GetText(LineTerminator.Newline));
			// Undo puts the whole earlier text back as one change that replaces the entire
			// document, unlike Actipro, whose undo reverses the operations of the recorded change;
			// a TextChanged handler therefore sees a single operation spanning the whole document.
			_document.ReplaceAll(TextChangeTypes.Undo, _undo.Pop());
			return true;
		}

		public bool Redo()
		{
			if (!CanRedo) return false;
			_undo.Push(_document.CurrentSnapshot.GetText(LineTerminator.Newline));
			_document.ReplaceAll(TextChangeTypes.Redo, _redo.Pop());
			return true;
		}

		public void Clear() { _undo.Clear(); _redo.Clear(); }
	}

	public class TextSnapshotChangingEventArgs : EventArgs
	{
		public TextSnapshotChangingEventArgs(ITextSnapshot snapshot, ITextChange textChange) { Snapshot = snapshot; TextChange = textChange; }
		public ITextSnapshot Snapshot { get; }
		public ITextChange TextChange { get; }
		public bool Cancel { get; set; }
	}

	public class TextSnapshotChangedEventArgs : EventArgs
	{
		public TextSnapshotChangedEventArgs(ITextSnapshot oldSnapshot, ITextSnapshot newSnapshot, ITextChange textChange)
		{
			OldSnapshot = oldSnapshot;
			NewSnapshot = newSnapshot;
			TextChange = textChange;
		}

		public ITextSnapshot OldSnapshot { get; }
		public ITextSnapshot NewSnapshot { get; }
		public ITextChange TextChange { get; }
		public bool Handled { get; set; }

		/// <summary>The text typed, when the change is a single typed insertion; otherwise null.</summary>
		public string TypedText =>
			TextChange != null && TextChange.Type == TextChangeTypes.Typing && TextChange.Operations.Count == 1 ? TextChange.Operations[0].InsertedText : null;
	}

	/// <summary>A plain text document.</summary>
	public class TextDocument : ITextDocument
	{
		private ITextSnapshot _snapshot;

		public TextDocument()
		{
			_snapshot = new TextSnapshot(this, string.Empty);
			UndoHistory = new TextUndoHistory(this);
		}

		public ITextSnapshot CurrentSnapshot => _snapshot;
		public PropertyDictionary Properties { get; } = new PropertyDictionary();
		public ITextUndoHistory UndoHistory { get; }
		public int TabSize { get; set; } = 4;
		public bool IsReadOnly { get; set; }

		public event EventHandler<TextSnapshotChangingEventArgs> TextChanging;
		public event EventHandler<TextSnapshotChangedEventArgs> TextChanged;

		public ITextChange CreateTextChange(TextChangeTypes type) => new TextChange(this, type);

		public bool InsertText(TextChangeTypes type, int offset, string text) => ReplaceText(type, new TextRange(offset), text);
		public bool ReplaceText(TextChangeTypes type, TextSnapshotRange snapshotRange, string text) => ReplaceText(type, snapshotRange.TextRange, text);
		public bool DeleteText(TextChangeTypes type, TextRange textRange) => ReplaceText(type, textRange, string.Empty);

		public bool ReplaceText(TextChangeTypes type, TextRange textRange, string text)
		{
			var change = CreateTextChange(type);
			change.ReplaceText(textRange, text);
			return change.Apply();
		}

		public void SetText(string text) => SetText(TextChangeTypes.SetText, text);
		public void SetText(TextChangeTypes type, string text) => ReplaceText(type, _snapshot.TextRange, text);

		internal void ReplaceAll(TextChangeTypes type, string text)
		{
			var change = new TextChange(this, type);
			change.ReplaceText(_snapshot.TextRange, text);
			ApplyChange(change, false);
		}

		internal bool ApplyChange(TextChange change) => ApplyChange(change, true);

		private bool ApplyChange(TextChange change, bool recordUndo)
		{
			if (IsReadOnly || change.Operations.Count == 0)
				return false;
			var oldSnapshot = _snapshot;
			var changing = new TextSnapshotChangingEventArgs(oldSnapshot, change);
			OnTextChanging(changing);
			if (changing.Cancel)
				return false;

			string text = oldSnapshot.GetText(LineTerminator.Newline);
			int caret = 0;
			foreach (var op in change.Operations)
			{
				int start = Math.Max(0, Math.Min(op.DeletedTextRange.FirstOffset, text.Length));
				int end = Math.Max(start, Math.Min(op.DeletedTextRange.LastOffset, text.Length));
				text = text.Substring(0, start) + op.InsertedText + text.Substring(end);
				caret = start + op.InsertedText.Length;
			}
			if (recordUndo)
				((TextUndoHistory)UndoHistory).Record(oldSnapshot.GetText(LineTerminator.Newline));
			_snapshot = new TextSnapshot(this, text);
			change.SelectionPositionRange = new TextPositionRange(_snapshot.OffsetToPosition(caret));
			OnTextChanged(new TextSnapshotChangedEventArgs(oldSnapshot, _snapshot, change));
			return true;
		}

		protected virtual void OnTextChanging(TextSnapshotChangingEventArgs e) => TextChanging?.Invoke(this, e);
		protected virtual void OnTextChanged(TextSnapshotChangedEventArgs e) => TextChanged?.Invoke(this, e);
	}

	/// <summary>A text document that carries a language.</summary>
	public class CodeDocument : TextDocument, ICodeDocument
	{
		private ISyntaxLanguage _language;

		public object LanguageData { get; set; }

		public ISyntaxLanguage Language
		{
			get { return _language; }
			set
			{
				if (_language == value) return;
				var old = _language;
				_language = value;
				OnLanguageChanged(old, value);
			}
		}

		public event EventHandler LanguageChanged;

		/// <summary>Lets the language's document tagger providers attach their taggers to this document.</summary>
		protected virtual void OnLanguageChanged(ISyntaxLanguage oldLanguage, ISyntaxLanguage newLanguage)
		{
			if (newLanguage != null)
			{
				foreach (var provider in newLanguage.GetServices<Tagging.ICodeDocumentTaggerProvider>())
					provider.AttachTo(this);
			}
			LanguageChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}

namespace ActiproSoftware.Text.Utility
{
	/// <summary>Per-document bag of objects, keyed by any object (often a type).</summary>
	public class PropertyDictionary : Dictionary<object, object>
	{
		public bool TryGetValue<T>(object key, out T value)
		{
			if (base.TryGetValue(key, out object o) && o is T t)
			{
				value = t;
				return true;
			}
			value = default(T);
			return false;
		}

		public T GetOrCreateSingleton<T>(object key, Func<T> create)
		{
			if (!TryGetValue(key, out T value))
				this[key] = value = create();
			return value;
		}
	}

}
