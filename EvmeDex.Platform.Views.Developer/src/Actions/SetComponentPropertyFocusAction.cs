using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Views.Developer.Common.EventArgs;
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;

namespace EvmeDex.Platform.Views.Developer.Actions
{
    /// <summary>
    /// Focuses the control bound to the property named in SetComponentPropertyFocusEventArgs.
    /// </summary>
    public class SetComponentPropertyFocusAction : TriggerAction<DependencyObject>
    {
        /// <summary>
        /// Throws on a null parameter or one of another type, so the trigger must always pass these
        /// event args.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            var focusArgs = parameter as SetComponentPropertyFocusEventArgs;
            if (focusArgs == null)
                throw new ArgumentException("Is not a " + typeof(SetComponentPropertyFocusEventArgs).Name + ".", nameof(parameter));

            var view = AssociatedObject as FrameworkElement;
            // A loaded view is focused at once; focusing an unloaded view would find no visual
            // children to take focus.
            if (view == null || view.IsLoaded)
            {
                try
                {
                    // We implemented the ISetFocusable interface for this particular control due to a recurring problem with this 
                    // method not being able to successfully give focus to the control on demand on the first try 
                    if(view is ISetFocusable)
                    {
                        (view as ISetFocusable).RequestSetFocus(new Common.EventArgs.RequestSetFocusArgs() { FocusProperty = focusArgs.FocusedProperty });
                    }
                    else
                    {
                        FocusUtilities.SetFocusFromBinding(AssociatedObject, focusArgs.FocusedProperty);
                    }
                   
                }
                catch (Exception ex)
                {
                    // Focus failures are logged and swallowed so a trigger never brings down the
                    // UI thread.
                    Logger.Log.Exception(ex);
                }
            }
            else if (!view.IsLoaded)
            {
                // Defers the same focus request until the view loads. The handler detaches
                // itself on its first run, so it does not run again on later Loaded events.
                RoutedEventHandler onLoaded = null;
                onLoaded = (sender, e) =>
                {
                    view.Loaded -= onLoaded;
                    try
                    {
                        // We implemented the ISetFocusable interface for this particular control due to a recurring problem with this 
                        // method not being able to successfully give focus to the control on demand on the first try 
                        if(view is ISetFocusable)
                        {
                            (view as ISetFocusable).RequestSetFocus(new Common.EventArgs.RequestSetFocusArgs() { FocusProperty = focusArgs.FocusedProperty });
                        }
                        else
                        {
                            FocusUtilities.SetFocusFromBinding(AssociatedObject, focusArgs.FocusedProperty);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Exception(ex);
                    }
                };
                view.Loaded += onLoaded;
            }
        }
    }
}
