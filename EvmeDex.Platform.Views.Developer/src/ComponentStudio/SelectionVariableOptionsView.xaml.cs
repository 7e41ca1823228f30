/*
 * Routes a focus request either to this view's combo box or to its built-in options table. A
 * request for the property named "OptionSource" focuses the combo box; any other request is handed
 * to the table, whose answer becomes the result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public partial class SelectionVariableOptionsView : ISetFocusable
    {
        public SelectionVariableOptionsView()
        {
            this.InitializeComponent();
        }

        public bool RequestSetFocus(RequestSetFocusArgs args)
        {
            // Null args or a null FocusProperty leave this false, so the request falls through to
            // the table.
            var result = (args?.FocusProperty?.PropertyName == "OptionSource");
             
            // for OptionSource, move focus to combo box
            if (result)
            {
               
                this.VarComboBox.Focus();
                FocusUtilities.SetKeyboardFocus(VarComboBox);
                return true;
            }

            // next check the child table
            return this.BuiltInOptionsTable.RequestSetFocus(args);
        }
    }
}
