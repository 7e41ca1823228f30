/*
 * Contract for the root of the field editor's decision tree, which branches on TopFieldType and
 * also acts as property governor, auto-chooser and field creator. It moves data between a Field
 * and the tree and exposes the specifications for if, repeat, variable and insert fields. It
 * tracks a dirty flag and the available top field types, and raises choice change events. It also
 * exposes the shared writable properties for statements, formatting and text layout.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;

namespace EvmeDex.Platform.Views.Developer
{
    public interface IFieldSpecification
        : IDecisionFork<TopFieldType>, IFieldPropertyGovernor, IAutoChoose, IFieldCreator
    {
        void AutoChooseChanged(bool defaultToSuggestion);

        void ClearAdvancedProperties();

        void WriteFieldToDecisionTree(Field field);

        /// <summary>
        /// This overload lets the caller choose whether upper properties are written too; the
        /// single-argument form leaves that choice to the implementation.
        /// </summary>
        void WriteFieldToDecisionTree(Field field, bool includeUpperProperties);

        void WriteSharedPropertiesToField(Field field);

        bool IsDirty { get; set; }

        event System.EventHandler AvailableTopFieldTypesChanged;

        TopFieldType AvailableTopFieldTypes { get; set; }

        IIfFieldSpecification IfFieldSpec { get; }

        IRepeatFieldSpecification RepeatFieldSpec { get; }

        IVariableFieldSpecification VariableFieldSpec { get; }
       
		IInsertFieldSpecification InsertFieldSpec { get; }

        event WriteablePropertyResolvedChoiceChangedHandler WriteablePropertyResolvedChoiceChanged;
        event System.EventHandler<System.EventArgs> OnChoiceChanged;

        IFieldEditorRegistry Registry { get; }

        FieldProperty<TopFieldType> TopFieldType { get; }

        FieldProperty<ExpressionValueFieldType> MergeValueFieldType { get; }

        WritableFieldProperty<ExpressionField, string> Statement { get; }

        IFieldProperty<bool> PreserveEmptyParagraph { get; }

        IFieldProperty<string> Comment { get; }
        WritableFieldProperty<TextualField, string> FormatName { get; }

        /// <summary>
        /// The main text component used when choosing the alternative merge text property.
        /// </summary>
        WritableFieldProperty<MultipleChoiceField, string> MergeTextComponentName { get; }

        WritableFieldProperty<TextualField, string> UnansweredText { get; }

        WritableFieldProperty<TextualField, string> FontName { get; }

        WritableFieldProperty<TextualField, bool> IsNonbreaking { get; }

        WritableFieldProperty<TextualField, int> FieldWidth { get; }

        WritableFieldProperty<TextualField, TextualField.Align> Alignment { get; }

        WritableFieldProperty<TextualField, char> FillCharacter { get; }

        /// <summary>
        /// BeginPropChangeTransaction and EndPropChangeTransaction are declared as a pair to
        /// bracket a group of property changes.
        /// </summary>
        void BeginPropChangeTransaction();
        void EndPropChangeTransaction();
    }
}
