#pragma warning disable CS1591

using System;
using System.Windows.Media;
using System.Windows;

namespace EvmeDex.Platform.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Drawing;

    /// <summary>
    /// Window for displaying the splash screen.
    /// </summary>
    public partial class SplashScreen : Window
    {
        private Rect _centerRect;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="centerRect">Rectangle that is "Under" the center of the splash screen.  This should be the main window that the splash screen is representing's prior screen position.</param>
        /// <param name="fadeDuration">TimeSpan indicating how long the opacity animation should take when the Window is closed</param>
        public SplashScreen(Rect centerRect, TimeSpan fadeDuration)
        {
            _centerRect = centerRect;

            InitializeComponent();

            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.Manual;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
            // Must be set before the window is first shown, which is why it is in the constructor.
            AllowsTransparency = true;
            Topmost = true;

            Loaded += OnLoaded;

            WindowFadeBehavior.FadeDuration = fadeDuration;
        }

        /// <summary>
        /// Handles the Window's Loaded event.
        /// </summary>
        /// <param name="sender">The Window that was loaded</param>
        /// <param name="e">Event arguments</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            PositionWindowInCenterOfScreen();
        }

        /// <summary>
        /// Sets the current window to the center of the current monitor, wherever the supplied provided center rect is located.
        /// The center rect is assumed to be the previous screen position of the main starting window of the client application
        /// </summary>
        private void PositionWindowInCenterOfScreen()
        {
            PresentationSource source = PresentationSource.FromVisual(this);

            // Uses the midpoint of the rectangle's top edge, not its centre, to choose the
            // monitor.
            System.Drawing.Point centerPoint = new System.Drawing.Point(((int)_centerRect.TopLeft.X + (int)_centerRect.TopRight.X) / 2, (int)_centerRect.TopLeft.Y);

            // If no monitor's work area contains the point, Left and Top keep their defaults.
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                Rect screenRect = new Rect(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height);
                // Screen work areas are in device pixels; they are converted to device-independent
                // units so they compare with the rectangle and with Width and Height.
                screenRect.Transform(source.CompositionTarget.TransformFromDevice);
                if (screenRect.Contains(centerPoint.X, centerPoint.Y))
                {
                    // Centres the 480 by 300 window in that monitor's work area.
                    Left = (screenRect.Left) + ((screenRect.Width - Width) / 2);
                    Top = screenRect.Top + ((screenRect.Height - Height) / 2);
                    break;
                }
            }
        }
    }
}
