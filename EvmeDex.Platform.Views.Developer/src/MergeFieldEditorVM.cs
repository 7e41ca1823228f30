/*
 * View model for choosing a merge field's content type. A static table lists 21 option items in
 * two sets marked by a boolean flag, and a static map gives each of the 12 option types a display
 * name and icon. Each instance keeps only the items whose type the variable field specification
 * allows, and rebuilds that list in Update. A handler on the merge field type keeps a second
 * property, VariableType, aligned: variable types map to their component type and every other type
 * maps to CompType.lastType.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Views.Developer.FieldEditor.DataBinding;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvmeDex.Platform.Views.Developer
{
    public class MergeFieldEditorVM : FieldEditorBranchVM<ExpressionValueFieldType>
    {
        // Define the display information for each merge field type.
        private struct OptionInfo
        {
            /// <summary>
            /// When isLocal is true the icon path is relative to the current assembly's Images
            /// folder; otherwise it is a pack-style path into the EvmeDex.Platform.Views
            /// assembly's component images.
            /// </summary>
            public OptionInfo(string name, string imageName, bool isLocal)
            {
                this.Name = name;
                // Example: "TextVar.png" with isLocal false gives
                // /EvmeDex.Platform.Views;component/Images/Components/TextVar.png, while
                // "InsertImage.png" with isLocal true gives Images/InsertImage.png.
                this.ImagePath = isLocal ? new Uri("Images/" + imageName, UriKind.Relative) : new Uri("/EvmeDex.Platform.Views;component/Images/Components/" + imageName, UriKind.Relative);
            }

            public string Name { get; }
            public Uri ImagePath { get; }
        }

        public string AdvancedRegistryKey => "Mid level options expanded";

        // The field types that will be displayed in <Placeholder's Content Type>, e.g. Text variable.
        public static readonly IEnumerable<ExpressionTypeOptionListBoxItem> SupportedMergeFieldTypeOptions;

        /// <summary>
        /// Every option used in SupportedMergeFieldTypeOptions needs a key here, otherwise the
        /// lookup in the static constructor throws and the type cannot be initialized.
        /// </summary>
        private static readonly Dictionary<ExpressionValueFieldType, OptionInfo> MergeFieldTypeToOptionInfo;

        public IFieldProperty<ExpressionValueFieldType> MergeFieldType { get; }

        /// <summary>
        /// Always TopFieldType.Merge, set in the static constructor.
        /// </summary>
        public static TopFieldType ParentFieldType { get; }

        public bool IsFieldVariable => ExpressionTypeComponentMap.IsVarType(this.MergeFieldType.ResolvedChoice);

        public bool IsFieldExpression => MergeFieldType.ResolvedChoice == ExpressionValueFieldType.expressionType;

        public ISelectionMonitor SelectionMonitor { get; }

        private IFieldProperty<CompType> VariableType { get; }
        private IVariableFieldSpecification _varFieldSpec;

        public ObservableCollection<ExpressionTypeOptionListBoxItem> MergeFieldTypeOptions { get; } = new ObservableCollection<ExpressionTypeOptionListBoxItem>();

        static MergeFieldEditorVM()
        {
            // The first set has 9 items with the flag false and the second has 12 with it true.
            // trueFalseVarType, insertImageType and expressionType appear only in the second set,
            // so an allowed type can produce one or two items.
            SupportedMergeFieldTypeOptions = new ObservableCollection<ExpressionTypeOptionListBoxItem>()
            {
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.textVarType, false, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.numberVarType, false, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.dateVarType, false, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.singleSelectVarType, false, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.multiSelectVarType, false, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.multChoiceVarType, false, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.imageVarType, false, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.insertTemplateType, false, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderExternalFilesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.compVarType, false, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderComputedGroup),

                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.textVarType, true, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.numberVarType, true, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.dateVarType, true, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.trueFalseVarType, true, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.singleSelectVarType, true, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.multiSelectVarType, true, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.multChoiceVarType, true, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.imageVarType, true, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderVariablesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.insertTemplateType, true, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderExternalFilesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.insertImageType, true, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderExternalFilesGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.compVarType, true, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderComputedGroup),
                new ExpressionTypeOptionListBoxItem(ExpressionValueFieldType.expressionType, true, FieldEditor.LocalResources.FieldEditorLocResources.PlaceholderComputedGroup),
            };

            // Twelve entries, one for each distinct option type above; expressionType reuses the
            // computation icon.
            MergeFieldTypeToOptionInfo = new Dictionary<ExpressionValueFieldType, OptionInfo>
            {
                { ExpressionValueFieldType.textVarType, new OptionInfo(FieldEditor.LocalResources.FieldEditorLocResources.OPT_MERGE_Text_variable, "TextVar.png", false) },
                { ExpressionValueFieldType.numberVarType, new OptionInfo(FieldEditor.LocalResources.FieldEditorLocResources.OPT_MERGE_Number_variable, "NumberVar.png", false) },
                { ExpressionValueFieldType.dateVarType, new OptionInfo(FieldEditor.LocalResources.FieldEditorLocResources.OPT_MERGE_Date_variable, "DateVar.png", false) },
                { ExpressionValueFieldType.trueFalseVarType, new OptionInfo(FieldEditor.LocalResources.FieldEditorLocResources.OPT_MERGE_TrueFalse_variable, "TrueFalseVar.png", false) },
                { ExpressionValueFieldType.singleSelectVarType, new OptionInfo(FieldEditor.LocalResources.FieldEditorLocResources.OPT_MERGE_SingleSelect_variable, "SingleSelectVar.png", false) },
                { ExpressionValueFieldType.multiSelectVarType, new OptionInfo(FieldEditor.LocalResources.FieldEditorLocResources.OPT_MERGE_MultiSelect_variable, "MultiSelectVar.png", false) },
                { ExpressionValueFieldType.imageVarType, new OptionInfo(FieldEditor.LocalResources.FieldEditorLocResources.OPT_MERGE_Image_variable, "ImageVar.png", false) },
                { ExpressionValueFieldType.multChoiceVarType, new OptionInfo(FieldEditor.LocalResources.FieldEditorLocResources.OPT_MERGE_MultipleChoice_variable, "MultChoiceVar.png", false) },
                { ExpressionValueFieldType.compVarType, new OptionInfo(FieldEditor.LocalResources.FieldEditorLocResources.OPT_MERGE_Computation, "ComputationVar.png", false) },
                { ExpressionValueFieldType.expressionType, new OptionInfo(FieldEditor.LocalResources.FieldEditorLocResources.OPT_MERGE_Other_expression, "ComputationVar.png", false) },
                { ExpressionValueFieldType.insertTemplateType, new OptionInfo(FieldEditor.LocalResources.FieldEditorLocResources.OPT_MERGE_Insert_Template, "TemplatePlaceholder.png", true) },
                { ExpressionValueFieldType.insertImageType, new OptionInfo(FieldEditor.LocalResources.FieldEditorLocResources.OPT_MERGE_Insert_Image, "InsertImage.png", true) },
            };

            ParentFieldType = TopFieldType.Merge;

            // Both items of an option type receive the same name and icon, because the lookup is
            // by type alone.
            foreach (ExpressionTypeOptionListBoxItem item in SupportedMergeFieldTypeOptions)
            {
                OptionInfo optionInfo = MergeFieldTypeToOptionInfo[item.Option];
                item.ItemName = optionInfo.Name;
                item.ImagePath = optionInfo.ImagePath;
            }
        }

        /// <summary>
        /// The instance list is filled from the specification first. The fields are then assigned
        /// before InitializeVariableType, which reads MergeFieldType and VariableType. The handler
        /// is attached last, after the initial alignment.
        /// </summary>
        public MergeFieldEditorVM(IFieldProperty<ExpressionValueFieldType> mergeFieldType, IFieldProperty<CompType> variableType, ISelectionMonitor selectionMonitor,
            IVariableFieldSpecification variableFieldSpec, IEventAggregator eventAggregator):
            base(mergeFieldType, eventAggregator)
        {
            foreach (ExpressionTypeOptionListBoxItem item in SupportedMergeFieldTypeOptions)
            {
                if (variableFieldSpec.AvailableFieldTypes.Contains(item.Option))
                {
                    MergeFieldTypeOptions.Add(new ExpressionTypeOptionListBoxItem(item));
                }
            }
            this.MergeFieldType = mergeFieldType;
            this.VariableType = variableType;
            this.SelectionMonitor = selectionMonitor;
            _varFieldSpec = variableFieldSpec;

            this.InitializeVariableType();

            // Runs each time the resolved choice changes: raises the two derived flags and
            // realigns VariableType.
            this.MergeFieldType.AddResolvedChoiceChangedHandler(delegate (object s, EventArgs e)
            {
                this.RaisePropertyChanged(nameof(this.IsFieldVariable));
                this.RaisePropertyChanged(nameof(this.IsFieldExpression));
                this.InitializeVariableType();
            });
        }

        /// <summary>
        /// The suggestion is always mapped. The choice is mapped only when one exists, otherwise it
        /// is cleared, so VariableType never keeps a choice that the merge field type lacks.
        /// </summary>
        private void InitializeVariableType()
        {
            this.VariableType.SetSuggestion(GetVarType(this.MergeFieldType.Suggestion));

            if (this.MergeFieldType.HasChoice)
            {
                this.VariableType.Choice = GetVarType(this.MergeFieldType.Choice);
            }
            else
            {
                this.VariableType.ClearChoice();
            }
        }

        /// <summary>
        /// Non-variable types map to CompType.lastType. For example, expressionType is tested by
        /// IsVarType and, if rejected, gives lastType instead of a component type.
        /// </summary>
        private static CompType GetVarType(ExpressionValueFieldType t)
        {
            return ExpressionTypeComponentMap.IsVarType(t) ? ExpressionTypeComponentMap.GetCompType(t) : CompType.lastType;
        }

        /// <summary>
        /// Rebuilds the instance list from the current specification before the base update runs,
        /// so types added to or removed from AvailableFieldTypes take effect.
        /// </summary>
        public override void Update()
        {
            MergeFieldTypeOptions.Clear();
            foreach (ExpressionTypeOptionListBoxItem item in SupportedMergeFieldTypeOptions)
            {
                if (_varFieldSpec.AvailableFieldTypes.Contains(item.Option))
                {
                    MergeFieldTypeOptions.Add(new ExpressionTypeOptionListBoxItem(item));
                }
            }
            base.Update();
        }
    }
}
