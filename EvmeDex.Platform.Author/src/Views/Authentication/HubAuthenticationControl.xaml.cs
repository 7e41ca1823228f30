/*
 * Hosts a WebView2 sign-in page and turns the browser's arrival at the redirect address into an
 * AuthenticationCompletedEvent whose token is the URI fragment. Navigation starts from StartUri,
 * either when the control loads, with responseMode forced to Fragment, or when StartUri changes
 * while the control is loaded. NavigateToUri clears _completionInvoked on every start. The
 * Navigating handler cancels any navigation whose address begins with RedirectUri and raises the
 * event, setting the flag. The Navigated handler raises the event from the current Source only for
 * a failed navigation that has not already completed, and lets four error statuses pass silently.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using EvmeDex.Platform.Views;
using Microsoft.Web.WebView2.Core;
using System.Web;
using EvmeDex.Platform.Logging;


namespace EvmeDex.Platform.Author.Views.Authentication
{
    /// <summary>
    /// Interaction logic for HubAuthenticationControl.xaml
    /// </summary>
    public partial class HubAuthenticationControl : UserControl
    {
        /// <summary>
        /// StartUri has a change callback so that a new value can restart navigation; RedirectUri
        /// has none because it is only read when a navigation begins.
        /// </summary>
        public static readonly DependencyProperty StartUriProperty = DependencyProperty.Register(nameof(StartUri), typeof(Uri), typeof(HubAuthenticationControl), new PropertyMetadata(default(Uri), StartUriChanged));
        public static readonly DependencyProperty RedirectUriProperty = DependencyProperty.Register(nameof(RedirectUri), typeof(Uri), typeof(HubAuthenticationControl), new PropertyMetadata());

        /// <summary>
        /// signals whether control sent authentication event after redirect event attempts were performed
        /// </summary>
        private bool _completionInvoked = false;


        /// <summary>
        /// Static callback for StartUri changes; it navigates only when the control is already
        /// loaded and the new value is a non-null Uri, so setting StartUri to null leaves the
        /// current page in place.
        /// </summary>
        private static void StartUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HubAuthenticationControl authControl = d as HubAuthenticationControl;
            if (authControl != null)
            {
                if (authControl.IsLoaded)
                {
                    Uri uri = e.NewValue as Uri;
                    if (uri != null)
                    {
                        if (authControl.IsLoaded)
                        {
                            authControl.NavigateToUri(uri);
                        }
                        else
                        {
                            authControl.Loaded += authControl.ViewLoaded;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches itself before navigating so that a later Loaded event does not navigate to
        /// StartUri a second time.
        /// </summary>
        private void ViewLoaded(object sender, RoutedEventArgs e) 
        {
            this.Loaded -= ViewLoaded;
            NavigateToUri(this.StartUri);
        }

        public HubAuthenticationControl() 
        {
            // The XAML tree must be built first because AuthenticationHost is created by
            // InitializeComponent.
            InitializeComponent();
            AuthenticationHost.SetInitialProperties();
        }

        #region Public properties

        public Uri StartUri
        {
            set => this.SetValue(StartUriProperty, value);
            get => (Uri)this.GetValue(StartUriProperty);
        }

        public Uri RedirectUri
        {
            set => this.SetValue(RedirectUriProperty, value);
            get => (Uri)this.GetValue(RedirectUriProperty);

        }

        #endregion

        #region Public events

        /// <summary>
        /// handlers of AuthenticationCompletedEvent event should call <see cref="HubAuthenticationControl.DataContext.RaiseRequestClose"/> to close authentication window
        /// </summary>
        public event EventHandler<AuthenticationCompletedEventArgs> AuthenticationCompletedEvent;

        #endregion

        private void HubAuthenticationControl_Loaded(object sender, RoutedEventArgs e)
        {
            NameValueCollection nameValues = HttpUtility.ParseQueryString(StartUri.Query);
            nameValues.Set("responseMode", "Fragment");
            // GetLeftPart(UriPartial.Path) keeps scheme, host and path but drops the old query and
            // fragment, and the collection's ToString supplies the re-encoded query.
            var uriToModify = StartUri.GetLeftPart(UriPartial.Path) + "?" + nameValues;
            NavigateToUri(new Uri(uriToModify));
        }

        private void NavigateToUri(Uri uri)
        {
            // Reset before the null check, so even an ignored null navigation re-arms completion
            // reporting for the next failed navigation.
            this._completionInvoked = false;

            if (uri == null)
            {
                return;
            }

            // Microsoft Dev suggested AuthenticationHost.Source preferable (over NavigateToString) for doing OpenID authentication
            //     See: https://github.com/MicrosoftEdge/WebView2Feedback/issues/166#issuecomment-1024334827
            this.AuthenticationHost.Source = uri;
        }

        private void AuthenticationHost_Navigated(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Logger.Log.Debug(SubSystem.AuthorProcess, "AuthenticationHost_Navigated event has fired.");

            // A failure reported after the Navigating handler has already raised completion, such
            // as the redirect navigation it cancelled, is skipped because _completionInvoked is
            // true.
            if (!e.IsSuccess && !_completionInvoked)
            {
                // These error codes are not to be considered errors (See: https://stackoverflow.com/questions/55100891/wpf-cef-where-to-handle-net-errors/56356321#56356321)
                if (e.WebErrorStatus == CoreWebView2WebErrorStatus.HostNameNotResolved ||
                    e.WebErrorStatus == CoreWebView2WebErrorStatus.ConnectionAborted ||
                    e.WebErrorStatus == CoreWebView2WebErrorStatus.ValidAuthenticationCredentialsRequired ||
                    e.WebErrorStatus == CoreWebView2WebErrorStatus.Unknown)
                {
                    // These four statuses are logged and otherwise ignored, so the window stays
                    // open and the sign-in flow can still reach the redirect address.
                    Logger.Log.Debug(SubSystem.AuthorProcess, $"AuthenticationHost_Navigated event returned web error status '{e.WebErrorStatus}' and http error status '{e.HttpStatusCode}'");

                    // Don't close anything... Just return without doing anything. Apparently this error state is okay to ignore at this point
                    //      and authentication can still be completed successfully.
                    return;
                }

                // send authentication completion event with token extracted from current Url
                AuthenticationCompletedEvent?.Invoke(this, new AuthenticationCompletedEventArgs(GetToken(AuthenticationHost.Source)));
            }
        }

        /// <summary>
        /// Runs before each navigation, so the redirect page itself is never loaded; its address is
        /// only inspected for the token.
        /// </summary>
        private void AuthenticationHost_Navigating(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            Logger.Log.Debug(SubSystem.AuthorProcess, "AuthenticationHost_Navigating event has fired.");

            // if current Uri starts with expectedRedirectUri, notify  authentication completion event passing auth token
            if (e.Uri.StartsWith(this.RedirectUri?.ToString() ?? string.Empty, StringComparison.InvariantCultureIgnoreCase))
            {
                string token = GetToken(new Uri(e.Uri));
                // Cancelling keeps the WebView from requesting the redirect address.
                e.Cancel = true;
                AuthenticationCompletedEvent?.Invoke(this, new AuthenticationCompletedEventArgs(token));
                // Set after the handlers return, so a failed Navigated event that follows does not
                // raise the event a second time.
                _completionInvoked = true;
            }
        }

        /// <summary>
        /// Returns the fragment without its leading '#', for example #access_token=x&amp;state=y
        /// gives access_token=x&amp;state=y; a URI with no fragment gives an empty string.
        /// </summary>
        private static string GetToken(Uri uri)
        {
            string token = uri.Fragment;
            if (token.StartsWith("#"))
            {
                token = token.Remove(0, 1);
            }
            return token;
        }
    }
}
