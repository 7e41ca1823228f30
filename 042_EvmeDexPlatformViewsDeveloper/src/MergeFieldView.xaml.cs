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
            // Must follow InitializeComponent, because the content host is only created there.
            this.Initialize(this.MergeFieldContent);
        }

        // override to connect this view with its viewmodel and child components
        protected override FrameworkElement CreateViewFromOptionType(ExpressionValueFieldType option)
        {
            // All simple variable types share one property view parameterised by type; unknown
            // types give null and show no sub-editor.
            switch (option)
            {
            case ExpressionValueFieldType.NAME:
            case ExpressionValueFieldType.TEXT:
            case ExpressionValueFieldType.NUMBER:
            case ExpressionValueFieldType.MULTICHOICE:
            case ExpressionValueFieldType.DATE:
            case ExpressionValueFieldType.YESNO:
            case ExpressionValueFieldType.COLOR:
                return new VariableFieldPropertyView(option);
            case ExpressionValueFieldType.IMAGE:
                return new FieldEditor.ImageVariableFieldPropertyEditorView();
            case ExpressionValueFieldType.COMPUTATION:
                return new ComputationFieldView();
            case ExpressionValueFieldType.EXPRESSION:
                return new ExpressionFieldView();
            case ExpressionValueFieldType.TEXTCOMPONENT:
                return new InsertFieldView();
            case ExpressionValueFieldType.IMAGECOMPONENT:
                return new InsertImageFieldView();
            default:
                return null;
            }
        }
    }
}
