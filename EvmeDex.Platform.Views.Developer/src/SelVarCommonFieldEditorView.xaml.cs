using System;
using System.Windows.Controls;
using EvmeDex.Platform.Controls;

using Xceed.Wpf.Toolkit;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Interaction logic for SelVarCommonFieldEditorView.xaml
    /// </summary>
    public partial class SelVarCommonFieldEditorView : StackPanel
    {
        public SelVarCommonFieldEditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the drop-down opens, the selection is reconciled with typed text. Otherwise the
        /// combo box, which only syncs from value to text, would show a stale item.
        /// </summary>
        private void WatermarkComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            var cb = sender as WatermarkComboBox;
            if (cb != null)
            {
                var vm = DataContext as SingleSelectVariableFieldEditorVM;
                if (vm != null)
                {
                    EvmeDex.Platform.Components.RecordFieldDef recDef = cb.SelectedItem as EvmeDex.Platform.Components.RecordFieldDef;
                    if (recDef != null)
                    {
                        string txt = vm.SelVarCommonFieldEditorVM.ColumnName;
                        // A null ColumnName counts as a mismatch. The comparison is exact and
                        // case-sensitive.
                        if (!string.Equals(txt, recDef.Name))
                        {
                            // we must clear the selected item if the text and value don't match (because the combobox only updates one direction - from value to text)

                            cb.SelectedItem = null;

                            // if the above code didn't update the text, explicitly do that here. It would have updated if the control was running natively because the ComboBox
                            // does a to-string conversion - but we need to be more resiliant with the value returned from DataContext.PropertyType (which could be an enum or class)
                            if (vm.SelVarCommonFieldEditorVM.ColumnName != txt)  // checking for update first prevents text overwrites when typing text in
                            {
                                vm.SelVarCommonFieldEditorVM.ColumnName = txt;
                            }
                        }
                    }
                }
            }
        }
    }
}
