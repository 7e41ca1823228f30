/*
 * Forwards focus requests for the Prompt property to the ComponentPromptInput control, returning
 * true to claim the request and false for any other property name. If the view has not loaded yet,
 * the request is stored and replayed from a Loaded handler, which then detaches itself.
 */
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    /// Interaction logic for PromptDisplayPropertiesView.xaml
    /// </summary>
    public partial class PromptDisplayPropertiesView : UserControl, ISetFocusable
    {
        private RequestSetFocusArgs _focusArgs;

        public PromptDisplayPropertiesView()
        {
            InitializeComponent();
        }

        public bool RequestSetFocus(RequestSetFocusArgs args)
        {
            if (args.FocusProperty.PropertyName == "Prompt")
            {
                if (this.IsLoaded)
                {
                    ComponentPromptInput.SetFocus(args.FocusProperty);
                }
                else
                {
                    _focusArgs = args;
                    // The handler reads the stored request rather than capturing args, so a second
                    // request made before loading replaces the first one.
                    this.Loaded += SetFocusOnLoaded;
                }
                return true;
            }
            return false;
        }

        private void SetFocusOnLoaded(object sender, RoutedEventArgs e)
        {
            // Once the stored request has been used it is cleared, so any later Loaded call finds
            // null and does nothing.
            if (_focusArgs != null)
            {
                ComponentPromptInput.SetFocus(_focusArgs.FocusProperty);
                _focusArgs = null;
                this.Loaded -= SetFocusOnLoaded;
            }
        }
    }
}
