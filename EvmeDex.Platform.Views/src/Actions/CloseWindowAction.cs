/*
 * Trigger action that closes the window it is attached to, and does nothing when it is detached.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Actions
{
  public class CloseWindowAction : TriggerAction<Window>
  {
    protected override void Invoke(object parameter)
    {
      Window window = this.AssociatedObject;
      if (window != null)
      {
        window.Close();
      }
    }
  }
}
