/*
 * Decision node whose choice is a string, giving access to the parent field specification and the
 * writable ComponentName property of an AskField.
 */
using EvmeDex.Platform.Parser.Fields;

namespace EvmeDex.Platform.Views.Developer
{
    public interface IAskFieldSpecification : IFieldSpecificationBase<string>
    {
        void ApplyUpperPropertiesToDecisionTree(Field field);

        IFieldSpecification FieldSpec { get; }

        WritableFieldProperty<AskField, string> ComponentName { get; }
    }
}
