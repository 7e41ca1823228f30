/*
 * Merge field editor view that builds its XAML content and then passes the MergeFieldContent
 * element to the base Initialize. It supplies the child view for each ExpressionValueFieldType
 * through CreateViewFromOptionType, mapping several option kinds onto a shared view and others
 * onto dedicated ones.
 */
using EvmeDex.Platform.Views.Developer.Common;
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Interaction logic for MergeFieldView.xaml
    /// </summary>
    public partial class MergeFieldView : MergeFieldUserControl
    {
        public MergeFieldView()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, which assigns the named MergeFieldContent element;
            // called earlier, that element would be null.
            this.Initialize(this.MergeFieldContent);
        }

        // override to connect this view with its viewmodel and child components
        protected override FrameworkElement CreateViewFromOptionType(ExpressionValueFieldType option)
        {
            switch (option)
            {
            case ExpressionValueFieldType.singleSelectVarType:
            case ExpressionValueFieldType.textVarType:
            case ExpressionValueFieldType.numberVarType:
            case ExpressionValueFieldType.multChoiceVarType:
            case ExpressionValueFieldType.dateVarType:
            case ExpressionValueFieldType.trueFalseVarType:
            case ExpressionValueFieldType.multiSelectVarType:
                // All seven variable kinds share one view, which receives the option to tell them
                // apart.
                return new VariableFieldPropertyView(option);
            case ExpressionValueFieldType.imageVarType:
                return new FieldEditor.ImageVariableFieldPropertyEditorView();
            case ExpressionValueFieldType.compVarType:
                return new ComputationFieldView();
            case ExpressionValueFieldType.expressionType:
                return new ExpressionFieldView();
            case ExpressionValueFieldType.insertTemplateType:
                return new InsertFieldView();
            case ExpressionValueFieldType.insertImageType:
                return new InsertImageFieldView();
            default:
                // Options not listed above yield null instead of a view.
                return null;
            }
        }
    }
}
