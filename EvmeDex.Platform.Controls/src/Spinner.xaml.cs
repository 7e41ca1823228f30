/*
 * Plays the canvasAnimation storyboard on the canvas while the control is visible and removes it
 * when it is hidden, switching on IsVisibleChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EvmeDex.Platform.Controls {
  public partial class Spinner : UserControl {
    Storyboard _storyboard;
    DispatcherTimer _dispatcherTimer;

    public Spinner() {
      InitializeComponent();
      _dispatcherTimer = new DispatcherTimer();
      _dispatcherTimer.Tick += DispatcherTimer_Tick;
      _dispatcherTimer.Interval = new TimeSpan(125);
      IsVisibleChanged += OnVisibleChanged;
    }

    private void DispatcherTimer_Tick(object sender, EventArgs e) {
      this.Refresh();
    }

    private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
      if (IsVisible) {
        StartAnimation();
      } else {
        StopAnimation();
      }
    }

    void StartAnimation() {
      _storyboard = (Storyboard) FindResource("canvasAnimation");
      // Begin with isControllable true is what lets Remove later stop the storyboard on this
      // canvas.
      _storyboard.Begin(this.canvas, true);
    }

    void StopAnimation() {
      // Needs StartAnimation to have run first, as only it sets _storyboard.
      _storyboard.Remove(this.canvas);
    }
  }
}
