/*
 * Decision node keyed by string values. It exposes the parent field specification and the writable
 * file name, suppress-interview and keep-repeat-context properties of an AssembleField.
 */
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer
{
	public interface IAssembleFieldSpecification : IFieldSpecificationBase<string>
	{
		void ApplyUpperPropertiesToDecisionTree(Field field);

		IFieldSpecification FieldSpec { get; }

		WritableFieldProperty<AssembleField, string> FileName { get; }

		WritableFieldProperty<AssembleField, bool> SuppressInterview { get; }

		WritableFieldProperty<AssembleField, bool> KeepRepeatContext { get; }
	}
}
