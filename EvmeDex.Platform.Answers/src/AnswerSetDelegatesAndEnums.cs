using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Answers {
	#region Delegates.

	/// <summary>
	/// This delegate is used by <see cref="IAnswerSetStorage.IterateAnswerSet"/>
	/// </summary>
	public delegate void AnswerSetApplyDel(Answer answer);

	/// <summary>
	/// This delegate is used by <see cref="IAnswerSetStorage.IterateAnswerSet" /> where T is the type of the customValue.
	/// </summary>
	public delegate void AnswerSetApplyDel<T>(Answer answer, T cv);
	#endregion

	#region Enums.

	/// <summary>
	/// Access mode used when the answer set is loaded.
	/// </summary>
	public enum AnswerSetAccessMode {
		READ_ONLY_ACCESS = 0,
		READ_WRITE_ACCESS = 1
	}

	/// <summary>
	/// This enum defines errors returned by several functions.
	/// </summary>
	public enum AnswerSetError {
		/// <summary>
		/// Only ANS_IO_OK is zero, so callers can treat any nonzero value as a failure.
		/// </summary>
		ANS_IO_OK = 0,
		ANS_IO_FAILED = 1,
		ANS_IO_READONLY = 2,
		ANS_IO_FILE_DOESNT_EXIST_ERROR = 3
	}

	/// <summary>
	/// This enum defines types of answer set locations.
	/// </summary>
	public enum AnswerSetLocationType {
		/// <summary>
		/// An XML file.
		/// </summary>
		ANSWERSETLOCATION_FILE = 0,

		/// <summary>
		/// The choice by the developer that answers are not to be retained.
		/// </summary>
		ANSWERSETLOCATION_NONE = 1
	}

	/// <summary>
	/// The answer set type.
	/// </summary>
	public enum AnswerSetType {
		ANSWERSET_FILE_XML = 0,
		ANSWERSET_NEW = 1,
	}

	/// <summary>
	/// The format used for unanswered values.
	/// </summary>
	public enum UnansweredFormat {
		None = 0,
		Blank = 1,
		Stars = 2,
		VarnStars = 3,
		Underscores = 4,
		VarnBrackets = 5
	}

	/// <summary>
	/// Answer, choice or input value type
	/// WARNING: Do not change the order of this enumeration. <see cref="ValueMask"/> is derived from it.
	/// </summary>
	public enum ValType {
		/// <summary>
		/// Each member's number is the bit position of its ValueMask flag, so renumbering or
		/// reordering these silently changes which mask bit stands for which type. For example,
		/// Date = 3 gives ValueMask.Date = 1 &lt;&lt; 3 = 8.
		/// </summary>
		Unanswered = 0,
		Text = 1,
		Number = 2,
		Date = 3,
		DMY = 4,
		TrueFalse = 5,
		MultipleChoice = 6,
		List = 7,
		DataBase = 8,
		Undefined = 9,
		FileHeader = 10,
		Formattable = 11,
		Repeat = 12,
		ClauseLibrary = 13,
		DocText = 14,
		None = 15,
		Record = 16,
		TextList = 17,
		NumberList = 18,
		DateList = 19,
		TrueFalseList = 20,
		RecordList = 21,
		UntypedList = 22,
		/// <summary>
		/// Image = 23 is the highest position in use. ValueMask is a 32-bit uint, so a new type
		/// must stay at or below 31 or its bit no longer fits.
		/// </summary>
		Image = 23
	};

	/// <summary>
	/// Flags lets several value types be tested in one mask. For example, Text | Number = 2 | 4 =
	/// 6, and (mask &amp; ValueMask.Text) != 0 tests for text.
	/// </summary>
	[Flags]
	public enum ValueMask : uint {
		/// <summary>
		/// Unanswered sits at bit 0, so its flag is 1, not 0. That means "no bits set" stays
		/// distinct from "unanswered".
		/// </summary>
		Unanswered = 1 << (int)ValType.Unanswered,
		Text = 1 << (int)ValType.Text,
		Number = 1 << (int)ValType.Number,
		Date = 1 << (int)ValType.Date,
		DMY = 1 << (int)ValType.DMY,
		TrueFalse = 1 << (int)ValType.TrueFalse,
		MultipleChoice = 1 << (int)ValType.MultipleChoice,
		List = 1 << (int)ValType.List,
		DataBase = 1 << (int)ValType.DataBase,
		Undefined = 1 << (int)ValType.Undefined,
		FileHeader = 1 << (int)ValType.FileHeader,
		Formattable = 1 << (int)ValType.Formattable,
		Repeat = 1 << (int)ValType.Repeat,
		ClauseLibrary = 1 << (int)ValType.ClauseLibrary,
		DocText = 1 << (int)ValType.DocText,
		/// <summary>
		/// This is the flag for ValType.None (1 &lt;&lt; 15), not an empty mask. A mask with no
		/// types selected is simply 0.
		/// </summary>
		None = 1 << (int)ValType.None,
		Record = 1 << (int)ValType.Record,
		TextList = 1 << (int)ValType.TextList,
		NumberList = 1 << (int)ValType.NumberList,
		DateList = 1 << (int)ValType.DateList,
		TrueFalseList = 1 << (int)ValType.TrueFalseList,
		RecordList = 1 << (int)ValType.RecordList,
		UntypedList = 1 << (int)ValType.UntypedList,
		Image = 1 << (int)ValType.Image
	}

	/// <summary>
	/// This enum indicates how a user has answered a question
	/// </summary>
	public enum AnsweredStatus {
		/// <summary>
		/// These members have no explicit values, so they take 0, 1 and 2 in declaration order.
		/// Inserting a member shifts every value after it.
		/// </summary>
		noneAnswered,
		allAnswered,
		someAnswered
	}

	/// <summary>
	/// This enum defines when to backfill text from a clause library.
	/// </summary>
	public enum BackfillType {
		BackfillNever = 0,
		BackfillAlways = 1,
		BackfillPrompt = 2,
		BackfillDoNotAllow = 3
	}

	/// <summary>
	/// This enum defines units of a date span.
	/// </summary>
	public enum DateUnit {
		dateDays = 0,
		dateMonths = 1,
		dateYears = 2
	}
	#endregion
}
