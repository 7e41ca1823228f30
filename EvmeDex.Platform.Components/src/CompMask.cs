using System;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Bitmasks for filtering component lists.
	/// </summary>
	[Flags]
	public enum CompMask : uint
	{
		// Individual masks:
		M_TEXT_VAR = 1u,
		/// <summary>
		/// Each member is one bit, so masks combine with |; the next free bit is 1073741824u.
		/// </summary>
		M_NUMBER_VAR = 2u,
		M_DATE_VAR = 4u,
		M_TRUE_FALSE_VAR = 8u,
		M_MULT_CHOICE_VAR = 16u,
		M_COMPUTED_VAR = 32u,
		M_LIST_VAR = 64u,
		M_STATIC_TEXT_VAR = 128u,
		M_CLAUSE_VAR = 256u,
		M_RECORD_VAR = 512u,
		M_TABLE_VAR = 1024u,
		M_SINGLE_SELECT_VAR = 2048u,
		M_MULTI_SELECT_VAR = 4096u,
		M_TEXT_FORMAT = 8192u,
		M_NUMBER_FORMAT = 16384u,
		M_DATE_FORMAT = 32768u,
		M_TRUE_FALSE_FORMAT = 65536u,
		M_MULT_CHOICE_FORMAT = 131072u,
		M_GROUP_FORMAT = 262144u,
		M_ROW_FORMAT = 524288u,
		M_TABLE_FORMAT = 1048576u,
		M_TEXT_VALIDATION = 2097152u,
		M_VARIABLE_LIST = 4194304u,
		M_PERSONAL_INFO = 8388608u,
		M_EXPRESSION = 16777216u,
		M_PREFERENCE = 33554432u,
		M_DATABASE = 67108864u,
		M_SPAN = 134217728u,
		M_FIXEDTABLE = 268435456u,
		M_IMAGE_VAR = 536870912u,

		// Combination masks:
		M_NULL_MASK = 0u,
		/// <summary>
		/// Sets all 32 bits, including bits that no member names.
		/// </summary>
		M_ALL_COMPONENTS = 0xffffffffu,

		/// <summary>
		/// M_RECORD_VAR is left out of this mask although it is a variable bit.
		/// </summary>
		M_ALL_VARIABLES = M_TEXT_VAR | M_NUMBER_VAR | M_DATE_VAR | M_TRUE_FALSE_VAR | M_MULT_CHOICE_VAR
									| M_COMPUTED_VAR | M_LIST_VAR | M_STATIC_TEXT_VAR | M_CLAUSE_VAR
									| M_TABLE_VAR | M_SINGLE_SELECT_VAR | M_MULTI_SELECT_VAR | M_IMAGE_VAR,

		/// <summary>
		/// All dialog items in dialog design UI.
		/// </summary>
		M_ALL_DLGITEMS = M_TEXT_VAR | M_NUMBER_VAR | M_DATE_VAR | M_TRUE_FALSE_VAR | M_MULT_CHOICE_VAR
									| M_COMPUTED_VAR | M_STATIC_TEXT_VAR | M_TABLE_VAR
									| M_SINGLE_SELECT_VAR | M_MULTI_SELECT_VAR
									| M_VARIABLE_LIST | M_IMAGE_VAR,

		/// <summary>
		/// All possible entries in a table cell/column.
		/// </summary>
		M_ALL_DLGITEM_COLUMNS = M_TEXT_VAR | M_NUMBER_VAR | M_DATE_VAR | M_TRUE_FALSE_VAR
									| M_SINGLE_SELECT_VAR,

		/// <summary>
		/// All variable formats.
		/// </summary>
		M_ALL_FORMATS = M_TEXT_FORMAT | M_NUMBER_FORMAT | M_DATE_FORMAT | M_TRUE_FALSE_FORMAT |
						M_MULT_CHOICE_FORMAT | M_GROUP_FORMAT | M_ROW_FORMAT | M_TABLE_FORMAT,	// Note: Fixed Table has no format!

		/// <summary>
		/// Same as M_ALL_FORMATS without M_MULT_CHOICE_FORMAT.
		/// </summary>
		M_LEGACY_FORMATS = M_TEXT_FORMAT | M_NUMBER_FORMAT | M_DATE_FORMAT | M_TRUE_FALSE_FORMAT
						| M_GROUP_FORMAT | M_ROW_FORMAT | M_TABLE_FORMAT,
		/// <summary>
		/// Components that can supply option lists; M_FIXEDTABLE is in this mask but not in
		/// M_ALL_FORMATS.
		/// </summary>
		M_ALL_OPTION_SOURCES = M_TABLE_VAR | M_VARIABLE_LIST | M_FIXEDTABLE,
		M_ALL_REPEAT_CONTEXTS = M_VARIABLE_LIST,

		/// <summary>
		/// Commonly used masks in HD10 and later.
		/// </summary>
		M_ALL_COMMON_COMPONENTS = M_ALL_DLGITEMS | M_LIST_VAR | M_CLAUSE_VAR | M_VARIABLE_LIST
									| M_DATABASE | M_SPAN | M_IMAGE_VAR
	}
}
