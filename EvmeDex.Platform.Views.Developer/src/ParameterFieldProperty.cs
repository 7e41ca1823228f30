using System;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Edits one entry of a ComputationField's Parameters list by index; any other field type is
	/// ignored.
	/// </summary>
	public class ParameterFieldProperty : FieldProperty<string>
	{
		private int _parameterIndex;

		/// <summary>
		/// Constructor for a ParameterFieldProperty that represents a parameter in the Parameters
		/// collection of a field.
		/// </summary>
		/// <param name="owner">The IDecisionNode object owning this property.</param>
		/// <param name="fieldPropertyGovernor">The IFieldPropertyGovernor object governing
		/// unrestricted access to Field Properties' writeable members.</param>
		/// <param name="parameterIndex">Index into the Parameters collection of the field this property represents.</param>
		public ParameterFieldProperty(IDecisionNode owner, IFieldPropertyGovernor fieldPropertyGovernor,
			int parameterIndex)
			: base("", owner, fieldPropertyGovernor, string.Format("Parameter[{0}]", parameterIndex))
		{
			this._parameterIndex = parameterIndex;
		}

		/// <summary>
		/// ensures Choice is updated from corresponding field.
		/// </summary>
		public override void LoadFromField(Field field)
		{
			if (!(field is ComputationField)) return;
			ComputationField compField = (ComputationField)field;
			// If the field has fewer parameters than _parameterIndex + 1, the missing slot is
			// treated as the empty value; loading does not pad the list.
			Choice = compField.Parameters.Count > _parameterIndex
				? compField.Parameters[_parameterIndex]
				: _emptyValue;
		}

		public override void SaveToField(Field field)
		{
			if (!(field is ComputationField)) return;

			ComputationField compField = (ComputationField)field;
			// Missing slots are padded with the empty value, so index 3 in a list of 1 adds three
			// entries before assigning. Saving never shrinks the list.
			if (compField.Parameters.Count <= _parameterIndex)
			{
				for (int i = compField.Parameters.Count; i <= _parameterIndex; ++i)
				{
					compField.Parameters.Add(_emptyValue);
				}
			}
			compField.Parameters[_parameterIndex] = this.ResolvedChoice;
		}

		public override void SaveChoiceToField(Field field)
		{
			if (!(field is ComputationField)) return;

			ComputationField compField = (ComputationField)field;
			if (compField.Parameters.Count <= _parameterIndex)
			{
				for (int i = compField.Parameters.Count; i <= _parameterIndex; ++i)
				{
					compField.Parameters.Add(_emptyValue);
				}
			}
			// Unlike SaveToField, this writes the raw Choice and not ResolvedChoice.
			compField.Parameters[_parameterIndex] = this.Choice;
		}
	}
}
