using EvmeDex.Platform.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.IO;
using System.Windows;

namespace EvmeDex.Platform.Views
{
    /// <summary>
    /// Extensions for the <see cref="WebView2"/> type.
    /// </summary>
    public static class WebView2Extensions
    {
        /// <summary>
        /// Sets initial property values on the <see cref="WebView2"/> instance.
        /// </summary>
        public static void SetInitialProperties(this WebView2 webView2)
        {
            webView2.CreationProperties = new CoreWebView2CreationProperties()
            {
                // for cache folder option that does not affect built-in AppData/Local folder see
                // https://learn.microsoft.com/en-us/microsoft-edge/webview2/concepts/user-data-folder?tabs=dotnet
                UserDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"EvmeDex\Author\WebView2Cache")
            };

            webView2.CoreWebView2InitializationCompleted += WebView2_CoreWebView2InitializationCompleted;

            // CoreWebView2Environment needs to be initialized separately from EnsureCoreWebView2Async due to WebView2Loader breaking changes:
            // https://learn.microsoft.com/en-us/microsoft-edge/webview2/release-notes/archive/october-2022#breaking-webview2-loader-api-changes
            SetEnvironmentAsync(webView2);
        }

        /// <summary>
        /// Sets the <see cref="CoreWebView2Environment"/> on the given <see cref="WebView2"/>.
        /// </summary>
        private static async void SetEnvironmentAsync(WebView2 webView2)
        {
            try
            {
                // The fourth argument sets the environment option for single sign-on with the
                // operating system's primary account.
                var options = new CoreWebView2EnvironmentOptions(null, null, null, true);
                // The same user data folder as the creation properties is passed so both refer to
                // one data folder.
                var environment = await CoreWebView2Environment.CreateAsync(null, webView2.CreationProperties.UserDataFolder, options);
                await webView2.EnsureCoreWebView2Async(environment);
            }
            catch (Exception e)
            {
                Logger.Log.Exception(e);
                // Errors are caught here because an async void method has no caller to pass them
                // to.
                MessageBox.Show("Initializing browser control failed: " + e.Message, "Upload", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Called when initialization completes for the <see cref="WebView2"/> control.
        /// </summary>
        private static void WebView2_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // Runs once the core browser exists, which is the earliest point its settings can be
            // changed.
            if (sender is WebView2 webView2)
            {
                webView2.CoreWebView2.Settings.IsPasswordAutosaveEnabled = true;
            }
        }
    }
}
