/*
 * Declares a field editor property that keeps a suggested value and a chosen value side by side,
 * and lets listeners register and unregister for changes to each value and its presence flag.
 * Values move to and from a parser Field. The non-generic interface lets code handle properties of
 * any value type, while IFieldProperty<ValueT> adds the typed Suggestion, Choice and
 * ResolvedChoice.
 */
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding
{
    public interface IFieldProperty
    {
        /// <summary>
        /// Each of these five Add methods has a matching Remove method below that takes the same
        /// handler type.
        /// </summary>
        void AddSuggestionChangedHandler(FieldPropertyChangedHandler handler);
        void AddHasSuggestionChangedHandler(FieldPropertyChangedHandler handler);
        void AddChoiceChangedHandler(FieldPropertyChangedHandler handler);
        void AddHasChoiceChangedHandler(FieldPropertyChangedHandler handler);
        void AddResolvedChoiceChangedHandler(FieldPropertyChangedHandler handler);

        void RemoveSuggestionChangedHandler(FieldPropertyChangedHandler handler);
        void RemoveHasSuggestionChangedHandler(FieldPropertyChangedHandler handler);
        void RemoveChoiceChangedHandler(FieldPropertyChangedHandler handler);
        void RemoveHasChoiceChangedHandler(FieldPropertyChangedHandler handler);
        void RemoveResolvedChoiceChangedHandler(FieldPropertyChangedHandler handler);

        void ClearAll();
        void ClearSuggestion();
        bool HasSuggestion { get; }
        bool HasChoice { get; }
        void ClearChoice();
        void MakeSuggestionChoice();
        void SaveToField(Field field);
        void SaveChoiceToField(Field field);
        void LoadFromField(Field field);
        void AutoChooseChanged(bool defaultToSuggestion);
        IDecisionNode Owner { get; set; }
        /// <summary>
        /// Takes a concrete DecisionNode, while Owner is typed as the IDecisionNode interface.
        /// </summary>
        IFieldProperty CreateEmptyDuplicate(DecisionNode owner);
        void CopyToSelf(IFieldProperty src);

        IFieldPropertyGovernor FieldGovernor { get; }

        bool HasNonEmptyChoice { get; }
    }

    public interface IFieldProperty<ValueT> : IFieldProperty
    {
        ValueT Suggestion { get; }
        void SetSuggestion(ValueT val);

        ValueT Choice { get; set; }
        /// <summary>
        /// Unlike the Choice setter, this takes an extra makeParentChoices flag.
        /// </summary>
        void SetChoice(ValueT value, bool makeParentChoices);

        ValueT ResolvedChoice { get; set; }
        bool HasResolvedChoice { get; }
        /// <summary>
        /// Takes the same defaultToSuggestion flag as AutoChooseChanged.
        /// </summary>
        ValueT GetResolvedChoice(bool defaultToSuggestion);
    }
}
