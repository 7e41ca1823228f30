/*
 * Contract for one node in a tree of field property decisions. A node holds value properties and
 * can walk them together with its children's, or walk up through its ancestors. It can also copy
 * from another node, clear its properties and track whether choices changed since a snapshot. Two
 * handlers receive change notifications from descendants.
 */
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Views.Developer
{
    public interface IDecisionNode
    {
        void AddValueProperty(IFieldProperty prop);
        void ApplyToOwnAndChildProperties(Action<IFieldProperty> a);
        void ApplyToSelfAndAncestors(Action<DecisionNode> a);
        void ClearAllFieldProperties();
        void CopyToSelf(IDecisionNode src);
        bool HasNonDefaultChoice();
        bool HaveChoicesChangedSinceSnapshot { get; set; }
        void MakeDecisionChoice();
        IDecisionNode Parent { get; }
        List<IFieldProperty> ValueProperties { get; }

        void OnDescendantChoiceChanged(object sender, EventArgs args);
        void OnDescendantResolvedChoiceChanged(object sender, EventArgs args);
    }
}
