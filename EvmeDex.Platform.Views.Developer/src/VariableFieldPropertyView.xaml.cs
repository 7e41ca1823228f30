/*
 * Fills the three content hosts of the variable field property view with sub-views chosen by the
 * field type passed to the constructor. The constructor loads the XAML and then runs CreateView
 * once, so each instance keeps one fixed layout.
 */
using EvmeDex.Platform.Views.Developer.Common;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Interaction logic for VariableFieldPropertyView.xaml
    /// </summary>
    public partial class VariableFieldPropertyView : UserControl
    {
        public VariableFieldPropertyView(ExpressionValueFieldType option)
        {
            // This must run before CreateView, because the content hosts that CreateView fills are
            // named elements created from the XAML.
            InitializeComponent();
            CreateView(option);
        }

        /// <summary>
        /// Text multi-select and single-select share the default formats view, while multi-select
        /// uses its own formats view. The default case leaves the additional-properties content
        /// unset.
        /// </summary>
        private void CreateView(ExpressionValueFieldType option)
        {
            switch (option)
            {
                // Only this type uses MCVariableFieldView and MCAddtionalPropertiesView.
                case ExpressionValueFieldType.multChoiceVarType:
                    MergeFieldContent.Content = new MCVariableFieldView();
                    AdditionalMergeFieldContent.Content = new MCAddtionalPropertiesView();
                    FormatFieldContent.Content = new VariableFieldPropertyFormatsView();
                    break;
                case ExpressionValueFieldType.singleSelectVarType:
                    MergeFieldContent.Content = new SelectionVariableFieldView();
                    AdditionalMergeFieldContent.Content = new SelectionAddtionalPropertiesView();
                    FormatFieldContent.Content = new VariableFieldPropertyFormatsView();
                    break;
                // Single-select and multi-select share the merge and additional-properties views
                // and differ only in the formats view.
                case ExpressionValueFieldType.multiSelectVarType:
                    MergeFieldContent.Content = new SelectionVariableFieldView();
                    AdditionalMergeFieldContent.Content = new SelectionAddtionalPropertiesView();
                    FormatFieldContent.Content = new MutliSelectPropertyFormatsView();
                    break;
                // Any other field type falls back to the plain VariableFieldView.
                default:
                    MergeFieldContent.Content = new VariableFieldView();
                    FormatFieldContent.Content = new VariableFieldPropertyFormatsView();
                    break;
            }
        }
    }
}
