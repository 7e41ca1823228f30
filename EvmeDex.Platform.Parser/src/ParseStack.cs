/*
 * Defines the entries of the parser's nesting stack, along with the script-range and origin types
 * that locate script text. Each entry records how deeply conditional, repeat, while, insert and
 * span constructs were nested when it was created. Each subclass passes 0 to the base for its own
 * kind and overrides that kind's getter to return -1. Conditional, repeat and while entries also
 * carry a ParseOrigin, which pairs a ScriptRange with a copy of the parser stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser.Properties; // Resources
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser {
	#region -- ParseStackEntry ----------------------------------------------

	/// <summary>
	/// The five depths are fixed at construction. The getters are virtual so that a subclass can
	/// report -1 for the construct it itself stands for.
	/// </summary>
	public abstract class ParseStackEntry {
		int _condDepth;
		int _repeatDepth;
		int _whileDepth;
		int _insertDepth;
		int _spanDepth;

		public ParseStackEntry(int condDepth, int repeatDepth, int whileDepth, int insertDepth, int spanDepth) {
			_condDepth = condDepth;
			_repeatDepth = repeatDepth;
			_whileDepth = whileDepth;
			_insertDepth = insertDepth;
			_spanDepth = spanDepth;
		}

		public virtual int GetCondDepth() {
			return _condDepth;
		}

		public virtual int GetRepeatDepth() {
			return _repeatDepth;
		}

		public virtual int GetWhileDepth() {
			return _whileDepth;
		}

		public virtual int GetInsertDepth() {
			return _insertDepth;
		}

		public virtual int GetSpanDepth() {
			return _spanDepth;
		}
	}

	public class ScriptRange {
		public const int NO_POS = -1;

		/// <summary>
		/// A single position gives an empty range: Create(7) yields StartPos 7, EndPos 7 and Length
		/// 0.
		/// </summary>
		public ScriptRange(int startPos)
			: this(startPos, startPos) {
		}

		public ScriptRange(int startPos, int endPos) {
			StartPos = startPos;
			EndPos = endPos;
		}

		public static ScriptRange Create(int startPos) {
			return new ScriptRange(startPos);
		}

		public static ScriptRange Create(int startPos, int endPos) {
			return new ScriptRange(startPos, endPos);
		}

		public int StartPos { get; }
		public int EndPos { get; }
		/// <summary>
		/// The length is worked out on each read from the two positions, so a range from 3 to 10
		/// has length 7.
		/// </summary>
		public int Length {
			get {
				return EndPos - StartPos;
			}
		}

		public static readonly ScriptRange Empty = new ScriptRange(0, 0);
	}

	public class ParseOrigin {
		public ParseOrigin(ScriptRange range, IEnumerable<ParseContext> parserStack) {
			Range = range;
			// ToList copies the sequence into a new list now, so later changes to the caller's
			// stack do not alter the origin recorded here.
			ParserStack = parserStack.ToList();
		}

		public ScriptRange Range { get; }
		public IEnumerable<ParseContext> ParserStack { get; }
	}

	public class ParseCondStackEntry : ParseStackEntry {
		byte _condFlags;

		public ParseCondStackEntry(int repeatDepth, int whileDepth, int insertDepth, int spanDepth, ParseOrigin origin)
			: base(0, repeatDepth, whileDepth, insertDepth, spanDepth) {
			_condFlags = 0;
			this.Origin = origin;
		}

		public override int GetCondDepth() {
			return -1;
		}

		public void SetCondFlags(byte flags) {
			// Flags are ORed in and never cleared. SetCondFlags(1) followed by SetCondFlags(4)
			// leaves 5.
			_condFlags |= flags;
		}

		public byte GetCondFlags() {
			return _condFlags;
		}

		public ParseOrigin Origin { get; }
	}

	public class ParseRepeatStackEntry : ParseStackEntry {
		byte _repeatFlags;

		public ParseRepeatStackEntry(int condDepth, int whileDepth, int insertDepth, int spanDepth, ParseOrigin origin)
			: base(condDepth, 0, whileDepth, insertDepth, spanDepth) {
			_repeatFlags = 0;
			this.Origin = origin;
		}

		public override int GetRepeatDepth() {
			return -1;
		}

		public void SetRepeatFlags(byte flags) {
			// Flags accumulate the same way as the conditional flags, by OR with no way to reset
			// them.
			_repeatFlags |= flags;
		}

		public byte GetRepeatFlags() {
			return _repeatFlags;
		}

		/// <summary>
		/// Unlike Origin, this property can be set after the entry is constructed.
		/// </summary>
		public Component RepeatedComponent { get; set; }

		public ParseOrigin Origin { get; }
	}

	public class ParseWhileStackEntry : ParseStackEntry {
		public ParseWhileStackEntry(int condDepth, int repeatDepth, int insertDepth, int spanDepth, ParseOrigin origin)
			: base(condDepth, repeatDepth, 0, insertDepth, spanDepth) {
			this.Origin = origin;
		}

		public override int GetWhileDepth() {
			return -1;
		}

		public ParseOrigin Origin { get; }
	}

	public class ParseInsertStackEntry : ParseStackEntry {
		/// <summary>
		/// An insert entry keeps a parse item where the other kinds keep an origin.
		/// </summary>
		CParseItem _parseItem;

		public ParseInsertStackEntry(int condDepth, int repeatDepth, int whileDepth, int spanDepth, CParseItem parseItem)
			: base(condDepth, repeatDepth, whileDepth, 0, spanDepth) {
			_parseItem = parseItem;
		}

		public override int GetInsertDepth() {
			return -1;
		}

		public CParseItem GetParseItem() {
			return _parseItem;
		}
	}

	public class ParseSpanStackEntry : ParseStackEntry {
		/// <summary>
		/// A span entry holds only the four other depths, with no origin and no flags.
		/// </summary>
		public ParseSpanStackEntry(int condDepth, int repeatDepth, int whileDepth, int insertDepth)
			: base(condDepth, repeatDepth, whileDepth, insertDepth, 0) {
		}

		public override int GetSpanDepth() {
			return -1;
		}
	}

	#endregion
}
