using System.Collections.Generic;
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// Models a span of document text by start and end positions, with its text and Fields, and
	/// makes new ranges, selects or deletes itself.
	/// </summary>
	public interface ITextRange
	{
		int Start { get; }
		int End { get; }
		string Text { get; }
		ITextRange CreateNewEmptyRange(int start);
		ITextRange CreateNewRange(int start, int end);
		bool StartsWithField();
		void Select();
		void Delete();
		List<Field> Fields { get; }
	}
}
