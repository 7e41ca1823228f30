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
            // DataContext is read right after InitializeComponent, so the list only gets its model
            // if one is already inherited or set in XAML; a DataContext assigned later is not
            // picked up.
            if (DataContext is PopOutExpressionEditorViewModel vm)
            {
                intrinsics.DataContext = vm.ScriptItemListViewModel;
            }

        }
    }
}
