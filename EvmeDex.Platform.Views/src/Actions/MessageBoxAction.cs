/*
 * Trigger action that shows a standard WPF message box described by a request context carried in
 * the trigger's event arguments. It writes the button the user chose back into that same context
 * object.
 */
using System.Windows;
using EvmeDex.Platform.Views.Triggers;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Actions
{
  public class MessageBoxAction : TriggerAction<FrameworkElement>
  {
    public static readonly DependencyProperty OwnerProperty =
      DependencyProperty.Register("Owner", typeof(Window), typeof(MessageBoxAction), new PropertyMetadata(null));

    public Window Owner
    {
      get
      {
        return (Window)GetValue(OwnerProperty);
      }

      set
      {
        SetValue(OwnerProperty, value);
      }
    }

    protected override void Invoke(object parameter)
    {
      // A parameter that is not MessageBoxEventArgs is ignored, so no box is shown and no result
      // is written.
      MessageBoxEventArgs args = parameter as MessageBoxEventArgs;
      if (args != null)
      {
        MessageBoxRequestContext context = args.MessageBoxSpecification;

        // With an Owner set, the box is modal to that window; otherwise it is shown unowned.
        if (this.Owner != null)
        {
          context.Result = MessageBox.Show(this.Owner, context.Text, context.Caption, context.Button, context.Image, context.DefaultResult, context.Options);
        }
        else
        {
          context.Result = MessageBox.Show(context.Text, context.Caption, context.Button, context.Image, context.DefaultResult, context.Options);
        }
      }
    }
  }
}
