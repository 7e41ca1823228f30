/*
 * Sizes the rename progress window to match whether rename details are shown. Once loaded inside a
 * window with a RenameComponentsProgressViewModel as data context, it records the collapsed height
 * and listens for ShowRenameDetails changes. Showing details makes the window resizable within
 * fixed bounds and restores the last expanded height. Hiding them saves the current height and
 * pins the window at the collapsed height.
 */
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Controls;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    /// <summary>
    /// Interaction logic for RenameComponentsProgressView.xaml
    /// </summary>
    public partial class RenameComponentsProgressView : UserControl
    {
        private const int RenameDetailsMinHeight = 250;
        private const int RenameDetailsMaxHeight = 600;
        private const int RenameDetailsMinWidth = 300;
        private const int RenameDetailsMaxWidth = 600;

        public RenameComponentsProgressView()
        {
            InitializeComponent();
            Loaded += PublishTemplatesView_Loaded;
        }


        void PublishTemplatesView_Loaded(object sender, RoutedEventArgs e)
        {
            double uploadDetailsHeight, collapsedHeight;
            var vm = DataContext as RenameComponentsProgressViewModel;
            var window = EvmeDex.Platform.Controls.Extensions.VisualTreeExtensions.GetVisualParent<Window>(this);
            // Without both a matching view model and a parent window nothing is subscribed, so the
            // window keeps its XAML sizing.
            if (vm != null && window != null)
            {
                collapsedHeight = window.ActualHeight + 17; // add 17 as the horizontal scroll bar appears when collapsed.
                
                // The first expansion uses the minimum detail height; later ones reuse the height
                // saved at the last collapse, e.g. a window dragged to 420 and then collapsed
                // reopens at 420.
                uploadDetailsHeight = RenameDetailsMinHeight;
                
                vm.PropertyChanged += (s, ev) =>
                {
                    if (ev.PropertyName == nameof(vm.ShowRenameDetails))
                    {
                        if (vm.ShowRenameDetails)
                        {
                            // always keep the window within these constraints, even when "Hide Details is clicked"
                            window.MinHeight = RenameDetailsMinHeight;
                            window.MaxHeight = RenameDetailsMaxHeight;
                            window.MinWidth = RenameDetailsMinWidth;
                            window.MaxWidth = RenameDetailsMaxWidth;
                            window.Height = uploadDetailsHeight;

                            window.ResizeMode = ResizeMode.CanResize;
                        }
                        else
                        {
                            uploadDetailsHeight = window.ActualHeight;

                            // Equal minimum, maximum and height fix the window at the collapsed
                            // size.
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
