/*
 * When the column drop-down opens, a selected field whose name differs from the view model's
 * column name is cleared from the combo box, while the view model's column name is kept as it was
 * before the clear.
 */
using EvmeDex.Platform.Components;
using System;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Interaction logic for SelectionAddtionalPropertiesView.xaml
    /// </summary>
    public partial class SelectionAddtionalPropertiesView : UserControl
    {
        public SelectionAddtionalPropertiesView()
        {
            InitializeComponent();
        }

        private void WatermarkComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var cbColumnName = sender as Xceed.Wpf.Toolkit.WatermarkComboBox;
            if (cbColumnName != null)
            {
                var vm = DataContext as SingleSelectVariableFieldEditorVM;
                if (vm != null)
                {
                    var fieldDef = cbColumnName.SelectedItem as RecordFieldDef;
                    if (fieldDef != null)
                    {
                        // Read before the selection is cleared, so it can be restored if clearing
                        // changes it.
                        var propValue = vm.SelVarCommonFieldEditorVM.ColumnName;
                        // A null ColumnName counts as differing from the pick.
                        if (!object.Equals(propValue, fieldDef.Name))
                        {
                            // For example, a selected field named "Id" with ColumnName "Code"
                            // leaves the combo box with no selection.
                            cbColumnName.SelectedItem = null;

                            // If clearing the selection changed ColumnName, the earlier value is
                            // written back, so only the combo box is reset.
                            if (vm.SelVarCommonFieldEditorVM.ColumnName != propValue)
                            {
                                vm.SelVarCommonFieldEditorVM.ColumnName = propValue;
                            }
                        }
                    }
                }
            }
        }
    }
}
