/*
 * Hosts display settings for a selection variable and routes focus requests into them. On each
 * data context change, AdvancedMultiSelectDisplay gets a new multi-select advanced panel for a
 * MultiSelectVariableVM and is cleared for any other context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    /// Interaction logic for SelectionVariableDisplayPropertiesView.xaml
    /// </summary>
    public partial class SelectionVariableDisplayPropertiesView : UserControl, ISetFocusable
    {
        public SelectionVariableDisplayPropertiesView()
        {
            InitializeComponent();
            DataContextChanged += SelectionVariableDisplayPropertiesView_DataContextChanged;
        }

        void SelectionVariableDisplayPropertiesView_DataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is MultiSelectVariableVM)
            {
                AdvancedMultiSelectDisplay.Content = new MultiSelectAdvancedDisplayProperties();
            }
            else
            {
                AdvancedMultiSelectDisplay.Content = null;
            }
        }

        public bool RequestSetFocus(RequestSetFocusArgs args)
        {
            // DisplayColumn is handled here by moving to the requested offset and field in
            // SelectionVariableDisplayColumn and giving it keyboard focus; any other property is
            // passed on to a focusable child, whose result is returned.
            if (args.FocusProperty.PropertyName == "DisplayColumn")
            {
                FocusedProperty fp = args.FocusProperty;
                FocusUtilities.GotoOffset(SelectionVariableDisplayColumn, fp.Offset, fp.FieldNumber, fp.FieldOffset);
                FocusUtilities.SetKeyboardFocus(SelectionVariableDisplayColumn);
                return true;
            }
            else
            {
                return FocusUtilities.FindSetFocusableChildAndRequestSetFocus(this, args.FocusProperty);
            }
        }
    }
}
