/*
 * A WPF user control whose code-behind only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;


namespace EvmeDex.Platform.Views.Developer
{
    public partial class ExpressionFieldView : UserControl
    {
        public ExpressionFieldView()
        {
            // Must run first; named XAML elements are null until it does.
            InitializeComponent();
        }
    }
}
