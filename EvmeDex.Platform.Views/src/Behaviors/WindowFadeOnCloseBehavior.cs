/*
 * Turns a window's first close into a fade. The close is cancelled, opacity animates from its
 * current value to zero over FadeDuration, and the window is closed again when the animation
 * completes.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Views.Behaviors
{
  public class WindowFadeOnCloseBehavior : Behavior<Window>
  {
    public static readonly DependencyProperty FadeDurationProperty =
      DependencyProperty.Register("FadeDuration", typeof(TimeSpan), typeof(WindowFadeOnCloseBehavior), new PropertyMetadata(TimeSpan.Zero));

    public TimeSpan FadeDuration
    {
      get { return (TimeSpan)GetValue(FadeDurationProperty); }
      set { SetValue(FadeDurationProperty, value); }
    }

    protected override void OnAttached()
    {
      AssociatedObject.Closing += AssociatedObject_Closing;
    }

    private void AssociatedObject_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      var window = sender as Window;
      // Unsubscribing first lets the Close call from the animation's Completed handler go through
      // instead of being cancelled again.
      window.Closing -= this.AssociatedObject_Closing;
      e.Cancel = true;

      // With the default FadeDuration of zero, the animation finishes at once.
      var anim = new DoubleAnimation(0, FadeDuration);
      anim.Completed += (s, _) => window.Close();
      window.BeginAnimation(UIElement.OpacityProperty, anim);
    }

    protected override void OnDetaching()
    {
      AssociatedObject.Closing -= AssociatedObject_Closing;
    }
  }
}
