/*
 * Resizes the hosting window as the publish view model shows or hides its upload details. On load
 * it records the window's height as the collapsed size. Whenever ShowUploadDetails changes, it
 * either allows resizing between 400 and 800 pixels or pins the window back to that collapsed
 * height, and it remembers the expanded height the user last had.
 */
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Controls.Extensions;

namespace EvmeDex.Platform.Author.Views.Publishing
{
    public partial class PublishTemplatesView : UserControl
    {
        private const int UploadDetailsMinHeight = 400;
        private const int UploadDetailsMaxHeight = 800;

        public PublishTemplatesView()
        {
            InitializeComponent();
            this.Loaded += PublishTemplatesView_Loaded;
        }

        private void PublishTemplatesView_Loaded(object sender, RoutedEventArgs e)
        {
            // Nothing is wired up unless the DataContext is the publish view model and a parent
            // Window is found.
            if (this.DataContext is PublishTemplatesViewModel vm && this.GetVisualParent<Window>() is Window window)
            {
                var collapsedHeight = window.ActualHeight;
                // Starts at the minimum, and each collapse saves the current height: dragging to
                // 650, collapsing and expanding again restores 650.
                double uploadDetailsHeight = UploadDetailsMinHeight;
                vm.PropertyChanged += (s, ev) =>
                {
                    if (ev.PropertyName == nameof(vm.ShowUploadDetails))
                    {
                        if (vm.ShowUploadDetails)
                        {
                            window.MinHeight = UploadDetailsMinHeight;
                            window.MaxHeight = UploadDetailsMaxHeight;
                            window.Height = uploadDetailsHeight;
                            window.ResizeMode = ResizeMode.CanResize;
                        }
                        else
                        {
                            uploadDetailsHeight = window.ActualHeight;
                            window.MinHeight = collapsedHeight;
                            window.MaxHeight = collapsedHeight;
                            window.Height = collapsedHeight;
                            window.ResizeMode = ResizeMode.NoResize;
                        }
                    }
                };
            }
        }
    }
}
