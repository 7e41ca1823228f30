using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer.Common.Interfaces
{
	/// <summary>
	/// Inserts fields into the document: single fields, merge-template fields, paired start and end
	/// fields, and paired or unpaired markers. It can also modify an existing end and else pair.
	/// </summary>
	public interface IInstructionInserter
	{
		void InsertField(Field field);
		void InsertMergeTemplateField(Field field);
		void InsertPairedFields(Field startingField, Field endingField);
		void ModifyPairedFields(Field endField, Field elseField);
		void InsertPairedMarkerFields(Field startingField, Field endingField);
		void InsertUnpairedMarkerField(Field field);
	}
}
