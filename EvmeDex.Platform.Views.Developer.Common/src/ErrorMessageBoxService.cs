/*
 * Implements the error message service by showing the text in an Xceed toolkit message box.
 */
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Xceed.Wpf.Toolkit;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class ErrorMessageBoxService : IErrorMessageBoxService
    {
        public void Show(string message)
        {
            MessageBox.Show(message);
        }
    }
}
