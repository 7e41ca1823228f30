/*
 * Shows the folder picker in response to an OpenFolderDialogRequest. A trigger invokes it with the
 * request's event args, and it then picks an owner window. It copies the title, initial folder and
 * validator from the shared context into a FolderSelectDialog and shows it modally. DialogResult
 * and, on OK, FolderName are written back into the same context, where the raising view model
 * reads them once Raise returns.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvmeDex.Platform.SourceControl.SubversionPlugin
{
    public class OpenFolderDialogAction : TriggerAction<FrameworkElement>
    {
        /// <summary>
        /// Gets or sets the owning window which can be attached to the folder dialog.
        /// </summary>
        public Window Owner
        {
            get { return (Window)GetValue(OwnerProperty); }
            set { SetValue(OwnerProperty, value); }
        }

        /// <summary>
        /// Takes precedence over VisualOwner when both are set.
        /// </summary>
        public static readonly DependencyProperty OwnerProperty =
            DependencyProperty.Register("Owner", typeof(Window), typeof(OpenFolderDialogAction), new PropertyMetadata(null));

        public UserControl VisualOwner
        {
            get { return (UserControl)GetValue(VisualOwnerProperty); }
            set { SetValue(VisualOwnerProperty, value); }
        }

        /// <summary>
        /// Used only when Owner is unset: the nearest Window above this control in the visual tree
        /// becomes the owner.
        /// </summary>
        public static readonly DependencyProperty VisualOwnerProperty =
            DependencyProperty.Register("VisualOwner", typeof(UserControl), typeof(OpenFolderDialogAction), new PropertyMetadata(null));

        protected override void Invoke(object parameter)
        {
            // Any other parameter type is ignored and no dialog is shown.
            var args = parameter as OpenFolderDialogEventArgs;
            if (args != null)
            {
                OpenFolderDialogRequestContext context = args.Context;

                Window owner = null;
                if (Owner != null)
                {
                    owner = Owner;
                }
                else
                {
                    if (VisualOwner != null)
                    {
                        DependencyObject dependencyObject = VisualOwner;
                        // Climbs parents until a Window is met or the tree runs out; in the latter
                        // case owner stays null.
                        while (dependencyObject != null && !(dependencyObject is Window))
                        {
                            dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                        }

                        if (dependencyObject is Window)
                        {
                            owner = dependencyObject as Window;
                        }
                    }
                }

                FolderSelectDialog dialog = new FolderSelectDialog()
                {
                    Title = context.Title,
                    InitialDirectory = context.InitialDirectory,
                    ValidateFolder = context.FolderValidator
                };

                // With no owner found the parameterless overload is used, since the Window
                // overload rejects null.
                if (owner != null)
                {
                    // results specified in the EventArgs context
                    context.DialogResult = dialog.ShowDialog(owner);
                }
                else
                {
                    context.DialogResult = dialog.ShowDialog();
                }

                // On cancel FolderName in the context is left as it was.
                if (context.DialogResult)
                {
                    context.FolderName = dialog.FolderName;
                }
            }
        }
    }
}
