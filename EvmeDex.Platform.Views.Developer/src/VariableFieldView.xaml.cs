/*
 * Code-behind whose constructor loads the view's XAML-defined layout.
 */
using System.Windows;

namespace EvmeDex.Platform.Views.Developer
{
    public partial class VariableFieldView
    {
        public VariableFieldView ()
        {
            // Elements named in XAML stay null until this call.
            this.InitializeComponent();
        }
    }
}
