/*
 * WPF user control that hosts a WebView2 browser and navigates to StartUri once loaded, and again
 * whenever StartUri changes after loading. Page script can call a WebBrowserEventReceiver host
 * object, whose two methods raise this control's installation request events carrying the file
 * name passed by the page. The host object is withdrawn as each navigation starts, and the
 * completion handler decides whether to expose it to the new page.
 */
using EvmeDex.Platform.Views.Common.EventArgs;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Views
{
    /// <summary>
    /// Interaction logic for TutorialControl.xaml
    /// </summary>
    public partial class TutorialControl : UserControl
    {
        private WebBrowserEventReceiver _receiver;

        public TutorialControl()
        {
            InitializeComponent();

            // A single receiver per control, reused across navigations, holding a back-reference
            // so its calls can raise this control's events.
            _receiver = new WebBrowserEventReceiver(this);

            WebView2Extensions.SetInitialProperties(BrowserControl);
            // Withdrawn as soon as any navigation begins, so the page being left and the incoming
            // page cannot call it until the completion check adds it back. The null-conditional
            // skips removal while CoreWebView2 has not been created yet.
            BrowserControl.NavigationStarting += (s, a) => BrowserControl.CoreWebView2?.RemoveHostObjectFromScript("WebBrowserEventReceiver");
        }

        public string StartUri
        {
            get { return (string)GetValue(StartUriProperty); }
            set { SetValue(StartUriProperty, value); }
        }

        public event EventHandler<TutorialInstallationRequestEventArgs> TutorialInstallationRequestEvent;
        public event EventHandler<TutorialInstallationRequestEventArgs> TutorialDocumentInstallationRequestEvent;

        private void RaiseTutorialInstallationRequestEvent(string tutorialFileName)
        {
            TutorialInstallationRequestEvent?.Invoke(this, new TutorialInstallationRequestEventArgs(tutorialFileName));
        }

        private void RaiseTutorialDocumentInstallationRequestEvent(string tutorialFileName)
        {
            TutorialDocumentInstallationRequestEvent?.Invoke(this, new TutorialInstallationRequestEventArgs(tutorialFileName));
        }

        public static readonly DependencyProperty StartUriProperty =
            DependencyProperty.Register("StartUri", typeof(string), typeof(TutorialControl),
            new PropertyMetadata(null, StartUriChanged));

        /// <summary>
        /// A change made before Loaded is only stored; UserControl_Loaded then navigates to
        /// whatever value StartUri holds at that point.
        /// </summary>
        static void StartUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TutorialControl)d;

            // force navigation after StartUri has changed
            if (control.IsLoaded)
                control.NavigateToUri(e.NewValue as string);
        }

        /// <summary>
        /// WebView2 exposes only COM-visible classes through AddHostObjectToScript, so this
        /// attribute is required for the page to call the receiver.
        /// </summary>
        [ComVisible(true)]
        public class WebBrowserEventReceiver : ITutorialView
        {
            private TutorialControl _control;

            public WebBrowserEventReceiver(TutorialControl control)
            {
                _control = control;
            }

            public void RequestTutorialInstallation(string tutorialFileName)
            {
                _control.RaiseTutorialInstallationRequestEvent(tutorialFileName);
            }

            public void RequestTutorialDocumentInstallation(string documentFileName)
            {
                _control.RaiseTutorialDocumentInstallationRequestEvent(documentFileName);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The initialization task is not awaited, so navigation starts at once; setting Source
            // on the WPF WebView2 control also starts initialization when needed.
            InitializeCoreWebView2Async().ConfigureAwait(false);

            NavigateToUri(StartUri);
        }

        public async Task InitializeCoreWebView2Async()
        {
            await this.BrowserControl.EnsureCoreWebView2Async(null);
        }

        void NavigateToUri(string uri)
        {
            // Null or empty strings are ignored and the current page stays; a relative or
            // malformed string makes the Uri constructor throw.
            if (!string.IsNullOrEmpty(uri))
                this.BrowserControl.Source = new System.Uri(uri);
        }

        /// <summary>
        /// Runs after every navigation. AddHostObjectToScript replaces the object of the same name,
        /// so re-adding is harmless, and only pages with the same scheme and server as StartUri can
        /// reach the receiver, once a navigation has completed.
        /// </summary>
        private void BrowserControl_Navigated(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Uri start;
            if (Uri.TryCreate(StartUri, UriKind.Absolute, out start) && BrowserControl.Source != null
                && Uri.Compare(BrowserControl.Source, start, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
                BrowserControl.CoreWebView2.AddHostObjectToScript("WebBrowserEventReceiver", _receiver);
            else
                BrowserControl.CoreWebView2.RemoveHostObjectFromScript("WebBrowserEventReceiver");
        }
    }
}
