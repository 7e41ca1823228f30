/*
 * Hosts a component editor inside a modal Window and ties that window to the view model. On load,
 * it places the dialog and binds the window's title and icon to the view model. It then subscribes
 * to the view model's property changes and raises all of them. The ComponentVM notification
 * creates the hosted editor and keeps its DataContext in step with ComponentVM. Unloading empties
 * the host.
 */
using EvmeDex.Platform.Views.Developer.ComponentStudio;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvmeDex.Platform.Views.Developer {
    /// <summary>
    /// Interaction logic for ModalComponentEditorView.xaml
    /// </summary>
    public partial class ModalComponentEditorView : UserControl {
        public static readonly DependencyProperty IsEditInComponentStudioVisibleProperty =
			DependencyProperty.Register(nameof(IsEditInComponentStudioVisible), typeof(bool), typeof(ModalComponentEditorView), new PropertyMetadata(true));

		public bool IsEditInComponentStudioVisible { get { return (bool)GetValue(IsEditInComponentStudioVisibleProperty); } set { SetValue(IsEditInComponentStudioVisibleProperty, value); } }

		public ModalComponentEditorView() {
			InitializeComponent();
		}

		private void ModalComponentEditorView_Unloaded(object sender, RoutedEventArgs e) {
			// With the content cleared, the next ComponentVM notification after a reload builds a
			// new editor.
			EditorView.Content = null;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			// We assume 'Parent' is a Window.
			this.HandleDialogWindowPlacement("ModalComponentEditor");
			var vm = ((sender as ModalComponentEditorView)).DataContext as ModalComponentEditorViewModel;
			if(vm != null) {
				((Window)(Parent)).SetBinding(Window.TitleProperty, new Binding() { Path=new PropertyPath("WindowTitle"),Source=vm});
				((Window)(Parent)).SetBinding(Window.IconProperty, new Binding() { Path = new PropertyPath("WindowIcon"),Source=vm});

				// Removing the handler first keeps repeated Loaded events from subscribing it
				// twice.
				vm.PropertyChanged -= Vm_PropertyChanged;
				vm.PropertyChanged += Vm_PropertyChanged;
				// This sends the ComponentVM notification at once, so the editor is set up
				// straight after loading.
				vm.RaiseAllPropertyChanged();
			}
		}

		void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			switch(e.PropertyName) {
				case nameof(ModalComponentEditorViewModel.ComponentVM):
					var vm = DataContext as ModalComponentEditorViewModel;
					if(vm != null) {
						// The editor is created once and reused, so later ComponentVM changes only
						// replace its DataContext.
						if(EditorView.Content == null) {
							EditorView.Content = new BaseComponentEditorView();
						}
						(EditorView.Content as BaseComponentEditorView).DataContext = vm.ComponentVM;
					}
					break;
			}
		}
	}
}
