using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using Prism.Events;
using System.Windows;
using System.Windows.Controls;

namespace EvmeDex.Platform.Views.Developer
{
    public class FocusChangedToNonTemplatableLocationInsideComponentStudio : PubSubEvent { }

    /// <summary>
    /// Interaction logic for ExpressionEditor.xaml
    /// </summary>
    public partial class ExpressionEditor : UserControl
    {

        public ExpressionEditor()
        {
            InitializeComponent();
            // DataContext is read right after InitializeComponent; a DataContext assigned later
            // reaches the list through its binding in ExpressionEditor.xaml.
            if (DataContext is PopOutExpressionEditorViewModel vm)
            {
                intrinsics.DataContext = vm.ScriptItemListViewModel;
            }

        }
    }
}
