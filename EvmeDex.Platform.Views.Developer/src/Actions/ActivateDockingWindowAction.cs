/*
 * Activates the docking window that hosts the element this trigger action is attached to. Invoke
 * ignores any parameter that is not ActivateDockingWindowEventArgs, finds the nearest
 * DockingWindow ancestor through GetVisualParent, and calls Activate with the arguments' SetFocus
 * flag.
 */
using ActiproSoftware.Windows.Controls.Docking;
using EvmeDex.Platform.Controls.Extensions;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Media;

namespace EvmeDex.Platform.Views.Developer.Actions
{
    public class ActivateDockingWindowAction : TriggerAction<FrameworkElement>
    {
        protected override void Invoke(object parameter)
        {
            if (!(parameter is ActivateDockingWindowEventArgs args))
                return;

            bool focus = args.SetFocus;

            var window = AssociatedObject.GetVisualParent<DockingWindow>();
            // An element with no docking window above it leaves the request unhandled, and no
            // error is raised.
            if (window != null)
            {
                window.Activate(focus);
            }
        }

        private DockingWindow FindDockingWindowParent(DependencyObject element)
        {
            while (element != null)
            {
                element = VisualTreeHelper.GetParent(element);
                if (element is DockingWindow)
                    return element as DockingWindow;
            }
            return null;
        }
    }
}
