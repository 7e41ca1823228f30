// Stand-in for the Actipro text framework's offsets, positions and ranges (ActiproSoftware.Text).
using System;

namespace ActiproSoftware.Text
{
	/// <summary>A zero-based line and character.</summary>
	public struct TextPosition : IComparable<TextPosition>, IEquatable<TextPosition>
	{
		public TextPosition(int line, int character) { Line = line; Character = character; }
		public int Line { get; }
		public int Character { get; }
		public int CompareTo(TextPosition other) => Line != other.Line ? Line.CompareTo(other.Line) : Character.CompareTo(other.Character);
		public bool Equals(TextPosition other) => Line == other.Line && Character == other.Character;
		public override bool Equals(object obj) => obj is TextPosition p && Equals(p);
		public override int GetHashCode() => (Line * 397) ^ Character;
		public static bool operator ==(TextPosition a, TextPosition b) => a.Equals(b);
		public static bool operator !=(TextPosition a, TextPosition b) => !a.Equals(b);
		public static bool operator <(TextPosition a, TextPosition b) => a.CompareTo(b) < 0;
		public static bool operator >(TextPosition a, TextPosition b) => a.CompareTo(b) > 0;
		public static bool operator <=(TextPosition a, TextPosition b) => a.CompareTo(b) <= 0;
		public static bool operator >=(TextPosition a, TextPosition b) => a.CompareTo(b) >= 0;
		public override string ToString() => "(" + Line + "," + Character + ")";
	}

	/// <summary>A range of offsets; the start may lie after the end (a backward selection).</summary>
	public struct TextRange : IEquatable<TextRange>
	{
		public TextRange(int offset) : this(offset, offset) { }
		public TextRange(int startOffset, int endOffset) { StartOffset = startOffset; EndOffset = endOffset; }
		public int StartOffset { get; }
		public int EndOffset { get; }
		public int FirstOffset => Math.Min(StartOffset, EndOffset);
		public int LastOffset => Math.Max(StartOffset, EndOffset);
		public int Length => LastOffset - FirstOffset;
		public bool IsZeroLength => StartOffset == EndOffset;
		public bool Contains(int offset) => offset >= FirstOffset && offset <= LastOffset;
		public bool Contains(TextRange range) => range.FirstOffset >= FirstOffset && range.LastOffset <= LastOffset;
		public bool IntersectsWith(TextRange range) => range.FirstOffset <= LastOffset && range.LastOffset >= FirstOffset;
		public bool Equals(TextRange other) => StartOffset == other.StartOffset && EndOffset == other.EndOffset;
		public override bool Equals(object obj) => obj is TextRange r && Equals(r);
		public override int GetHashCode() => (StartOffset * 397) ^ EndOffset;
		public static bool operator ==(TextRange a, TextRange b) => a.Equals(b);
		public static bool operator !=(TextRange a, TextRange b) => !a.Equals(b);
		public override string ToString() => "[" + StartOffset + "-" + EndOffset + ")";
	}

	/// <summary>A range of positions.</summary>
	public struct TextPositionRange
	{
		public TextPositionRange(TextPosition position) : this(position, position) { }
		public TextPositionRange(TextPosition startPosition, TextPosition endPosition) { StartPosition = startPosition; EndPosition = endPosition; }
		public TextPosition StartPosition { get; }
		public TextPosition EndPosition { get; }
		public TextPosition FirstPosition => StartPosition <= EndPosition ? StartPosition : EndPosition;
		public TextPosition LastPosition => StartPosition <= EndPosition ? EndPosition : StartPosition;
		public bool IsZeroLength => StartPosition == EndPosition;
		public bool IntersectsWith(TextPositionRange range) => range.FirstPosition <= LastPosition && range.LastPosition >= FirstPosition;
	}

	/// <summary>The line terminator used when text is read out of a snapshot.</summary>
	public enum LineTerminator
	{
		CarriageReturnNewline,
		Newline,
		CarriageReturn,
	}

	/// <summary>Kinds of text change.</summary>
	public enum TextChangeTypes
	{
		Custom,
		Typing,
		Backspace,
		Delete,
		Paste,
		Cut,
		DragAndDrop,
		Undo,
		Redo,
		ReplaceAll,
		SetText,
		Indent,
		AutoFormat,
	}
}
