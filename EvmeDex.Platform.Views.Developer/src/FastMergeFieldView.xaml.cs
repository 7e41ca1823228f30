/*
 * Lets the user keep typing in the hint text box while Up and Down move the selection in the
 * component list and Return runs the list's selection command on the current item. These keys are
 * intercepted only while the text box has focus, and all other input goes to the base handler.
 * ForcePreviewKeyDownHandling lets other code send a key event through the same logic.
 */
using System.Windows.Input;

namespace EvmeDex.Platform.Views.Developer
{
    /// <summary>
    /// Interaction logic for FastMergeFieldView.xaml
    /// </summary>
    public partial class FastMergeFieldView
    {
        #region Public Instance Constructors
        public FastMergeFieldView()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Instance Methods
        public void SetFocus()
        {
            HintTextBox.Focus();
            // Puts the caret after the existing text so that further typing appends to it.
            HintTextBox.CaretIndex = HintTextBox.Text.Length;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (HintTextBox.IsFocused)
            {
                if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    // With three items, Down moves the index from -1 to 0, 1 and then 2, and stops
                    // there.
                    if (ComponentsList.SelectedIndex + 1 < ComponentsList.Items.Count)
                    {
                        ComponentsList.SelectedIndex++;
                    }
                }
                else if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    // Up stops at -1, so pressing it on the first item clears the selection
                    // instead of wrapping around.
                    if (ComponentsList.SelectedIndex > -1)
                    {
                        ComponentsList.SelectedIndex--;
                    }
                }
                else if (e.Key == Key.Return)
                {
                    e.Handled = true;
                    // The selected item is passed even when nothing is selected, in which case it
                    // is null.
                    ComponentsList.ExecuteSelectionCommand(ComponentsList.SelectedItem);
                }
                else
                {
                    base.OnPreviewKeyDown(e);
                }
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }

        public void ForcePreviewKeyDownHandling(KeyEventArgs e)
        {
            OnPreviewKeyDown(e);
        }
        #endregion
    }
}
