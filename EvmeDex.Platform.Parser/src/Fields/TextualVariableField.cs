/*
 * A textual field bound by name to a variable component. It serves as the plain variable field
 * and, through its protected constructor, as a base for subtypes such as the multiple choice
 * field. ValidateField runs the base checks first and only then resolves the variable, the reverse
 * of most sibling fields.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using static EvmeDex.Platform.Parser.Properties.Resources;

namespace EvmeDex.Platform.Parser.Fields
{
	public class TextualVariableField : TextualField, IVariableField
	{
		// Instance fields
		private string _variableName = string.Empty;

		// constructor follows
		public TextualVariableField(string fieldId) : base(fieldId, FieldType.Variable)
		{
		}

		protected TextualVariableField(string fieldID, FieldType fieldType) : base(fieldID, fieldType)
		{
		}

		// public properties follow
		public string VariableName
		{
			get
			{
				return _variableName;
			}
			set
			{
				if (_variableName != value)
				{
					_variableName = value;
					MakeDirty();
				}
			}
		}

		protected override void Duplicate(Field src)
		{
			base.Duplicate(src);

			// The source is read through the interface rather than cast, so a source without it
			// sets VariableName to null instead of throwing.
			IVariableField tvf = src as IVariableField;
			VariableName = tvf?.VariableName;
		}

		public override bool ValidateField(IFieldComponentCollection collection) => base.ValidateField(collection) && Validate(collection);

		private bool Validate(IFieldComponentCollection collection)
		{
			Component comp = collection.FindComponent(VariableName, CompMask.M_ALL_COMPONENTS);
			if (comp == null)
			{
				SetLastError(string.Format(Properties.Resources.COMPONENT_NOT_FOUND, VariableName));
				return false;
			}

			// Any of the eight listed variable types is accepted. Anything else, such as a Dialog
			// or span component, fails with a message naming the component found.
			switch (comp.CompType)
			{
				case CompType.textVarType:
				case CompType.numberVarType:
				case CompType.dateVarType:
				case CompType.trueFalseVarType:
				case CompType.multChoiceVarType:
				case CompType.singleSelectVarType:
				case CompType.multiSelectVarType:
				case CompType.clauseVarType:
					break;

				default:
					SetLastError(string.Format("Found the component {0} when expecting a Text, Number, Date, True/False, Multiple Choice, Single Select, Multi Select, or Clause component.", comp.Name));
					return false;
			}

			return true;
		}
	}
}
