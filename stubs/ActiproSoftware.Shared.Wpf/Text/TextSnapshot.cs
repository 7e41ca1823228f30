// Stand-in for the Actipro text framework's snapshots, lines and snapshot ranges (ActiproSoftware.Text).
// A snapshot is an unchanging copy of a document's text; line ends are held as "\n".
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ActiproSoftware.Text
{
	public interface ITextSnapshotLine
	{
		ITextSnapshot Snapshot { get; }
		int Index { get; }
		int StartOffset { get; }
		int EndOffset { get; }
		int Length { get; }
		string Text { get; }
		TextSnapshotRange SnapshotRange { get; }
	}

	public interface ITextSnapshot
	{
		ITextDocument Document { get; }
		int Length { get; }
		bool HasContent { get; }
		ReadOnlyCollection<ITextSnapshotLine> Lines { get; }
		TextRange TextRange { get; }
		TextSnapshotRange SnapshotRange { get; }
		string GetText(LineTerminator lineTerminator);
		string GetText();
		string GetSubstring(int offset, int length);
		string GetSubstring(TextRange textRange);
		string GetWordText(int offset);
		int PositionToOffset(TextPosition position);
		TextPosition OffsetToPosition(int offset);
		TextPositionRange TextRangeToPositionRange(TextRange textRange);
		TextRange PositionRangeToTextRange(TextPositionRange positionRange);
	}

	/// <summary>One snapshot of a document's text.</summary>
	public class TextSnapshot : ITextSnapshot
	{
		private readonly string _text;
		private readonly ReadOnlyCollection<ITextSnapshotLine> _lines;

		public TextSnapshot(ITextDocument document, string text)
		{
			Document = document;
			_text = Normalize(text);
			var lines = new List<ITextSnapshotLine>();
			int start = 0;
			for (int i = 0; i <= _text.Length; i++)
			{
				if (i == _text.Length || _text[i] == '\n')
				{
					lines.Add(new Line(this, lines.Count, start, i));
					start = i + 1;
				}
			}
			_lines = lines.AsReadOnly();
		}

		internal static string Normalize(string text) => (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');

		public ITextDocument Document { get; }
		public int Length => _text.Length;
		public bool HasContent => _text.Length > 0;
		public ReadOnlyCollection<ITextSnapshotLine> Lines => _lines;
		public TextRange TextRange => new TextRange(0, _text.Length);
		public TextSnapshotRange SnapshotRange => new TextSnapshotRange(this, TextRange);

		/// <summary>The text with "\n" line ends, so offsets into it are snapshot offsets.</summary>
		public string GetText() => GetText(LineTerminator.Newline);

		public string GetText(LineTerminator lineTerminator)
		{
			switch (lineTerminator)
			{
				case LineTerminator.CarriageReturnNewline: return _text.Replace("\n", "\r\n");
				case LineTerminator.CarriageReturn: return _text.Replace('\n', '\r');
				default: return _text;
			}
		}

		public string GetSubstring(int offset, int length) => _text.Substring(offset, length);
		public string GetSubstring(TextRange textRange) => _text.Substring(textRange.FirstOffset, textRange.Length);

		/// <summary>The run of letters, digits and underscores around the offset, else the character before it.</summary>
		public string GetWordText(int offset)
		{
			offset = Math.Max(0, Math.Min(offset, _text.Length));
			int start = offset, end = offset;
			while (start > 0 && IsWordChar(_text[start - 1])) start--;
			while (end < _text.Length && IsWordChar(_text[end])) end++;
			if (start == end)
				return offset > 0 ? _text.Substring(offset - 1, 1) : string.Empty;
			return _text.Substring(start, end - start);
		}

		private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';

		public int PositionToOffset(TextPosition position)
		{
			int line = Math.Max(0, Math.Min(position.Line, _lines.Count - 1));
			var l = _lines[line];
			return l.StartOffset + Math.Max(0, Math.Min(position.Character, l.Length));
		}

		public TextPosition OffsetToPosition(int offset)
		{
			offset = Math.Max(0, Math.Min(offset, _text.Length));
			var line = _lines.Last(l => l.StartOffset <= offset);
			return new TextPosition(line.Index, offset - line.StartOffset);
		}

		public TextPositionRange TextRangeToPositionRange(TextRange textRange) =>
			new TextPositionRange(OffsetToPosition(textRange.StartOffset), OffsetToPosition(textRange.EndOffset));

		public TextRange PositionRangeToTextRange(TextPositionRange positionRange) =>
			new TextRange(PositionToOffset(positionRange.StartPosition), PositionToOffset(positionRange.EndPosition));

		private class Line : ITextSnapshotLine
		{
			private readonly TextSnapshot _snapshot;
			public Line(TextSnapshot snapshot, int index, int start, int end) { _snapshot = snapshot; Index = index; StartOffset = start; EndOffset = end; }
			public ITextSnapshot Snapshot => _snapshot;
			public int Index { get; }
			public int StartOffset { get; }
			public int EndOffset { get; }
			public int Length => EndOffset - StartOffset;
			public string Text => _snapshot._text.Substring(StartOffset, Length);
			public TextSnapshotRange SnapshotRange => new TextSnapshotRange(_snapshot, new TextRange(StartOffset, EndOffset));
		}
	}

	/// <summary>A range of offsets within one snapshot.</summary>
	public struct TextSnapshotRange
	{
		public TextSnapshotRange(ITextSnapshot snapshot, int offset) : this(snapshot, new TextRange(offset)) { }
		public TextSnapshotRange(ITextSnapshot snapshot, int startOffset, int endOffset) : this(snapshot, new TextRange(startOffset, endOffset)) { }
		public TextSnapshotRange(ITextSnapshot snapshot, TextRange textRange) { Snapshot = snapshot; TextRange = textRange; }

		public static TextSnapshotRange FromSpan(ITextSnapshot snapshot, int offset, int length) => new TextSnapshotRange(snapshot, new TextRange(offset, offset + length));

		public ITextSnapshot Snapshot { get; }
		public TextRange TextRange { get; }
		public int StartOffset => TextRange.StartOffset;
		public int EndOffset => TextRange.EndOffset;
		public int Length => TextRange.Length;
		public bool IsZeroLength => TextRange.IsZeroLength;
		public string Text => Snapshot?.GetSubstring(TextRange) ?? string.Empty;
		public string GetText(LineTerminator lineTerminator) => lineTerminator == LineTerminator.CarriageReturnNewline ? Text.Replace("\n", "\r\n") : lineTerminator == LineTerminator.CarriageReturn ? Text.Replace('\n', '\r') : Text;
		public TextPosition StartPosition => Snapshot.OffsetToPosition(StartOffset);
		public TextPosition EndPosition => Snapshot.OffsetToPosition(EndOffset);
		public TextPositionRange PositionRange => new TextPositionRange(StartPosition, EndPosition);
		public bool Contains(int offset) => TextRange.Contains(offset);
		public bool Contains(TextSnapshotRange range) => TextRange.Contains(range.TextRange);
		public bool IntersectsWith(TextSnapshotRange range) => TextRange.IntersectsWith(range.TextRange);
	}

	/// <summary>An offset within one snapshot.</summary>
	public struct TextSnapshotOffset
	{
		public TextSnapshotOffset(ITextSnapshot snapshot, int offset) { Snapshot = snapshot; Offset = offset; }
		public ITextSnapshot Snapshot { get; }
		public int Offset { get; }
		public TextPosition Position => Snapshot.OffsetToPosition(Offset);
		public ITextSnapshotLine Line => Snapshot.Lines[Position.Line];
		public char Character => Offset < Snapshot.Length ? Snapshot.GetSubstring(Offset, 1)[0] : '\0';
	}

	/// <summary>A set of snapshot ranges, merged where they touch and kept in order.</summary>
	public class NormalizedTextSnapshotRangeCollection : ReadOnlyCollection<TextSnapshotRange>
	{
		public NormalizedTextSnapshotRangeCollection(TextSnapshotRange snapshotRange) : base(new List<TextSnapshotRange> { snapshotRange }) { }
		public NormalizedTextSnapshotRangeCollection(IEnumerable<TextSnapshotRange> snapshotRanges) : base(Merge(snapshotRanges)) { }

		private static IList<TextSnapshotRange> Merge(IEnumerable<TextSnapshotRange> ranges)
		{
			var result = new List<TextSnapshotRange>();
			foreach (var r in ranges.OrderBy(r => r.TextRange.FirstOffset))
			{
				if (result.Count > 0 && result[result.Count - 1].TextRange.LastOffset >= r.TextRange.FirstOffset)
				{
					var last = result[result.Count - 1];
					result[result.Count - 1] = new TextSnapshotRange(last.Snapshot, last.TextRange.FirstOffset, Math.Max(last.TextRange.LastOffset, r.TextRange.LastOffset));
				}
				else
					result.Add(new TextSnapshotRange(r.Snapshot, r.TextRange.FirstOffset, r.TextRange.LastOffset));
			}
			return result;
		}
	}
}
