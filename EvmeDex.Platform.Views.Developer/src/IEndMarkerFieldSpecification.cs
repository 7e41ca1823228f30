/*
 * Decision node choosing among FieldType values. It exposes that choice as EndMarkerFieldType and
 * applies upper properties from a Field to the tree.
 */
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;

namespace EvmeDex.Platform.Views.Developer
{
    public interface IEndMarkerFieldSpecification : IFieldSpecificationBase<FieldType>
    {
        FieldProperty<FieldType> EndMarkerFieldType { get; }

        void ApplyUpperPropertiesToDecisionTree(Field field);
    }
}
