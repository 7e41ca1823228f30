/*
 * When the view loads, it focuses the field text box and sets its selection or caret by whether
 * the field is new. It then turns the hosting window into a frameless, fixed-size box. The box
 * sits on the view model's Context rectangle, or at zero when Context is null.
 */
namespace EvmeDex.Platform.Views.Developer
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for DirectFieldEditorView.xaml
  /// </summary>
  public partial class DirectFieldEditorView : UserControl
  {
    public DirectFieldEditorView()
    {
      InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      FieldTextBox.Focus();
      // Without this view model as DataContext, only the focus call takes effect.
      var viewModel = DataContext as DirectFieldEditorViewModel;
      if (viewModel != null)
      {
        if (viewModel.IsNewField)
        {
          // A new field's text is all selected so typing replaces it.
          FieldTextBox.SelectAll();
        }
        else
        {
          // An existing field keeps its text, with the caret after the last character.
          FieldTextBox.CaretIndex = FieldTextBox.Text.Length;
        }
        // The window is the rectangle itself: no title bar or frame around the text box.
        ((Window)Parent).WindowStyle = WindowStyle.None;
        ((Window)Parent).ResizeMode = ResizeMode.NoResize;
        ((Window)Parent).Left = viewModel.Context != null ? viewModel.Context.Left : 0;
        ((Window)Parent).Top = viewModel.Context != null ? viewModel.Context.Top : 0;
        ((Window)Parent).Width = viewModel.Context != null ? viewModel.Context.Width : 0;
        ((Window)Parent).Height = viewModel.Context != null ? viewModel.Context.Height : 0;
      }
    }
  }
}
