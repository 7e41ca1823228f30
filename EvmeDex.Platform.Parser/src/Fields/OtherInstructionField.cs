/*
 * Carries the instruction text of an instruction field and copies it during duplication. Unlike
 * its sibling field classes, assigning Instruction does not call MakeDirty.
 */
using static EvmeDex.Platform.Parser.Properties.Resources;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser.Fields
{
	public class OtherInstructionField : Field
	{
		public string Instruction { get; set; } = string.Empty;

		public OtherInstructionField(string fieldID) : base(fieldID, FieldType.Instruction)
		{
		}

		protected override void Duplicate(Field src)
		{
			base.Duplicate(src);

			OtherInstructionField inf = (OtherInstructionField)src;
			Instruction = inf.Instruction;
		}
	}
}
