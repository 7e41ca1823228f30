using System;

namespace EvmeDex.Platform.Views.Developer.Common
{
	/// <summary>
	/// Each member is one bit, so field types can be combined and tested with bitwise operations.
	/// </summary>
	[Flags]
	public enum TopFieldType
	{
		None = 0,
		Merge = 1,
		Punctuation = 2,
		ConditionalRegion = 4,
		MergeOther = 8,
		Repeat = 16, // 0x00000010
		SharedContent = 32, // 0x00000020
		Font = 64, // 0x00000040
		Effects = 128, // 0x00000080
		Capitalization = 256, // 0x00000100
		Ask = 512, // 0x00000200
		WebLink = 1024, // 0x00000400
		Language = 2048, // 0x00000800
		Span = 4096, // 0x00001000
		Expression = 8192, // 0x00002000
		/// <summary>
		/// Bit 32768 is left unassigned between ModifyConditionalRegion and Assemble.
		/// </summary>
		ModifyConditionalRegion = 16384, // 0x00004000
		Assemble = 65536, // 0x00010000
		EndRepeat = 131072, // 0x00020000
		OtherInstruction = 262144, // 0x00040000
		FormattingMarker = 524288, // 0x00080000
		BeginListMarker = 1048576, // 0x00100000
		ListSeparatorMarker = 2097152, // 0x00200000
		EndMarker = 4194304, // 0x00400000
		/// <summary>
		/// Last marks the highest defined bit; new members must go above it and update All.
		/// </summary>
		Last = EndMarker, // 0x00400000
		/// <summary>
		/// All sets every bit up to and including EndMarker, including the unassigned one.
		/// </summary>
		All = 8388607, // 0x007FFFFF
		/// <summary>
		/// Standard is every type except OtherInstruction and EndRepeat.
		/// </summary>
		Standard = All & ~(OtherInstruction | EndRepeat)
	}
}
