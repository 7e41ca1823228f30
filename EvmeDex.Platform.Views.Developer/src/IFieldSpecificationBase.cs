/*
 * Decision node keyed by ValueT, with the same AddChild and DecisionProperty members as
 * IDecisionFork but declared separately.
 */
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;

namespace EvmeDex.Platform.Views.Developer
{
    public interface IFieldSpecificationBase<ValueT> : IDecisionNode
    {
        void AddChild(ValueT option, IDecisionNode decisionNode);
        FieldProperty<ValueT> DecisionProperty { get; }
    }
}
