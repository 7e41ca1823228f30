/*
 * Hosts the WebView2 browser and links the window's view-model in both directions. It gives the
 * view-model RunScriptAsync for calling page functions, and registers it behind a host object so
 * page script can call back. Core initialization starts on Loaded, and its completion handler
 * publishes the host object. Script calls wait on the initialization task before running. The
 * window's placement is restored when its handle is created and saved when closing goes ahead.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Views;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;

namespace EvmeDex.Platform.TestBrowser
{
    public partial class TestBrowserWindow
    {
        /// <summary>
        /// Assigned in Loaded. RunScriptAsync awaits it, so script runs only once the WebView2 core
        /// exists.
        /// </summary>
        private Task _coreWebView2InitializeTask;
        /// <summary>
        /// One instance serves the window's whole lifetime; only its ViewModel is swapped.
        /// </summary>
        private readonly TestBrowserWebViewApi _webViewApi = new TestBrowserWebViewApi();

        public TestBrowserWindow()
        {
            InitializeComponent();
            BrowserView.KeyDown += BrowserView_KeyDown;

            DataContextChanged += TestBrowserWindow_DataContextChanged;
            // Wires a DataContext already present at construction, since the change handler sees
            // only later changes.
            if (DataContext is IBrowserScriptInvoker scriptViewModel)
                scriptViewModel.InvokeScriptActionAsync = RunScriptAsync;

            if (DataContext is ITestBrowserWebViewApi viewModelAPI)
            {
                _webViewApi.ViewModel = viewModelAPI;
            }

            BrowserView.SetInitialProperties();
        }

        private void TestBrowserWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed before initialization starts, so the completion event cannot be missed.
            BrowserView.CoreWebView2InitializationCompleted += BrowserView_CoreWebView2InitializationCompleted;
            _coreWebView2InitializeTask = InitializeCoreWebView2Async();
        }

        private async Task InitializeCoreWebView2Async()
        {
            await BrowserView.EnsureCoreWebView2Async();
        }

        /// <summary>
        /// Checks the event's exception, then the task's presence and fault, then success. The host
        /// object is added only if every check passes.
        /// </summary>
        private void BrowserView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.InitializationException != null)
            {
                Logger.Log.Exception(e.InitializationException);
                return;
            }

            if (_coreWebView2InitializeTask == null)
            {
                Logger.Log.Error(SubSystem.TestBrowser, "Test browser web control failed to initialise (missing initialisation task).");
                return;
            }

            if (_coreWebView2InitializeTask.Exception != null)
            {
                Logger.Log.Exception(_coreWebView2InitializeTask.Exception);
                return;
            }

            if (!e.IsSuccess)
            {
                Logger.Log.Error(SubSystem.TestBrowser, $"Test browser web control failed to initialise (task status: {_coreWebView2InitializeTask.Status}).");
                return;
            }

            try
            {
                // Page JavaScript reaches this object under the name "testBrowserWebViewApi"
                // through chrome.webview.hostObjects.
                BrowserView.CoreWebView2.AddHostObjectToScript("testBrowserWebViewApi", _webViewApi);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
        }

        // Don't allow alt+letter to activate the menu bar
        private void BrowserView_KeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports the real key in SystemKey. Alt+letter is swallowed while
            // Alt+F4 still passes. The test is for Alt alone, so Alt+Shift+letter is not
            // suppressed.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey != Key.F4)    // Support Alt-F4 for closing the dialog
                e.Handled = true;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.RestorePlacement();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Placement is saved only if no handler cancelled the close.
            if(!e.Cancel)
                this.SavePlacement();
        }

        private async void SwitchInterviewVersionButton_OnClick(object sender, RoutedEventArgs e)
        {
            await RunScriptAsync("toggleInterview");
        }

        /// <summary>
        /// Each argument is JSON-serialized so strings arrive quoted and escaped. For example,
        /// ("f", "a", 2) builds the script f("a", 2);. ExecuteScriptAsync returns the result as a
        /// JSON string.
        /// </summary>
        private async Task<string> RunScriptAsync(string functionName, params object[] arguments) 
        {
            await _coreWebView2InitializeTask;

            var serializedArgs = new string[arguments.Length];
            for (int i = 0; i < arguments.Length; ++i)
                serializedArgs[i] = JsonConvert.SerializeObject(arguments[i]);

            var script = $"{functionName}({string.Join(", ", serializedArgs)});";
            return await BrowserView.ExecuteScriptAsync(script);
        }

        /// <summary>
        /// Detaches the old view-model before attaching the new one, so the old one can no longer
        /// run script or receive page calls.
        /// </summary>
        private void TestBrowserWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is IBrowserScriptInvoker oldScriptVM)
                oldScriptVM.InvokeScriptActionAsync = null;

            if (e.OldValue is ITestBrowserWebViewApi)
                _webViewApi.ViewModel = null;

            if (e.NewValue is IBrowserScriptInvoker newScriptVM)
                newScriptVM.InvokeScriptActionAsync = RunScriptAsync;

            if (e.NewValue is ITestBrowserWebViewApi newViewModelAPI)
                _webViewApi.ViewModel = newViewModelAPI;
        }
    }
}
