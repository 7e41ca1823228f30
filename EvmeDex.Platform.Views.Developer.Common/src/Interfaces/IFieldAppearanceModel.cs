/*
 * Holds how fields are displayed: which parts show, abbreviation switches, and the left and right
 * delimiters. IEquatable lets a Clone result be compared with its source to see whether anything
 * changed.
 */
using System;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	public interface IFieldAppearanceModel : IEquatable<IFieldAppearanceModel>
	{
		bool HasVariableType { get; set; }
		bool HasFormats { get; set; }
		bool HasAbbreviatedPlaceholderFields { get; set; }
		bool HasComments { get; set; }
		bool HasAbbreviatedInstructionFields { get; set; }
		bool HasRepeatFormat { get; set; }
		string LeftDelimiter { get; set; }
		string RightDelimiter { get; set; }

		IFieldAppearanceModel Clone();
	}
}
