/*
 * Turns a docking-window event into a call of a bound command. The command receives an EventData
 * built from the event's window and that window's DataContext. Command is a dependency property,
 * so XAML can bind it.
 */
using ActiproSoftware.Windows.Controls.Docking;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Input;

namespace EvmeDex.Platform.Views.Developer.Actions
{
    public class EventCommandExecuter : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty =
           DependencyProperty.Register("Command", typeof(ICommand), typeof(EventCommandExecuter));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            if (Command != null)
            {
                // The parameter must be DockingWindowEventArgs: a null or other-typed parameter
                // throws here, while a null Window gives EventData with both members null.
                var window = ((DockingWindowEventArgs)parameter).Window;
                var eventData = new EventData()
                {
                    DataContext = window?.DataContext,
                    Window = window
                };

                if (Command.CanExecute(eventData))
                    Command.Execute(eventData);
            }
        }
    }
}
