/*
 * Code-behind for the create-component dialog. On load it moves keyboard focus to the first field
 * to type in, chosen by the type of element view model in the details area. It turns the view
 * model's CanCreateNewLocalVariables flag on at load and off at unload. Before each render it
 * re-measures both property panels.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
	/// <summary>
	/// Interaction logic for CreateNewComponentView.xaml
	/// </summary>
	public partial class CreateNewComponentView : UserControl
	{
		public CreateNewComponentView()
		{
			InitializeComponent();
			// The dialog service sets the DataContext only after the view is made, so the handlers
			// are hooked whatever it holds now; they read the view model when they run.
			Loaded += CreateNewComponentView_Loaded;
			Unloaded += CreateNewComponentView_Unloaded;
		}

		private void CreateNewComponentView_Unloaded(object sender, RoutedEventArgs e)
		{
			if (DataContext is CreateNewComponentViewModel vm)
				vm.CanCreateNewLocalVariables = false;
		}

		private void CreateNewComponentView_Loaded(object sender, RoutedEventArgs e)
		{
			IInputElement elementToFocus = null;
			var vm = DataContext as CreateNewComponentViewModel;
			// Text and divider elements focus their Prompt property, and link elements their
			// LinkTarget property in IdentityProperties; these requests go through FocusUtilities
			// and leave elementToFocus null.
			if (DialogElementDetails.Content is TextDialogElementViewModel || DialogElementDetails.Content is HorizontalDividerDialogElementViewModel)
			{
				FocusUtilities.FindSetFocusableChildAndRequestSetFocus(DialogElementDetails, new Views.Developer.Common.FocusedProperty() { PropertyName = "Prompt", FieldNumber = -1, Offset = 0 }, 128);
			}
			else if (DialogElementDetails.Content is BaseLinkDialogElementViewModel)
			{
				FocusUtilities.FindSetFocusableChildAndRequestSetFocus(IdentityProperties, new Views.Developer.Common.FocusedProperty() { PropertyName = "LinkTarget", FieldNumber = -1, Offset = 0 }, 128);
			}
			else if(DialogElementDetails.Content is ImageDialogElementViewModel || DialogElementDetails.Content is VerticalSpacingDialogElementViewModel)
			{
				// Image and spacing elements take the first TextBox inside the details area, and
				// all other types take the first one in the whole view.
				elementToFocus = FocusUtilities.FindVisualChildren<TextBox>(DialogElementDetails).FirstOrDefault();
			}
			else
			{
				elementToFocus = FocusUtilities.FindVisualChildren<TextBox>(this).FirstOrDefault();
			}
			// Only the two TextBox branches can reach this call, and a view with no TextBox keeps
			// its current focus.
			if (elementToFocus != null)
			{
				FocusManager.SetFocusedElement(this, elementToFocus);
			}
			vm.CanCreateNewLocalVariables = true;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			// InvalidateMeasure marks each panel stale and UpdateLayout lays it out at once, so
			// the render that follows uses the new sizes.
			IdentityProperties.InvalidateMeasure();
			IdentityProperties.UpdateLayout();

			DialogElementDetails.InvalidateMeasure();
			DialogElementDetails.UpdateLayout();
			base.OnRender(drawingContext);
		}
	}
}
