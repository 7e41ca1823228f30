/*
 * Serves as the host object exposed to page script in the WebView2 control. Each public method
 * forwards a call from JavaScript to the current view-model; with none registered, it logs a
 * warning and does nothing. ComVisible with an AutoDual class interface lets WebView2 expose these
 * methods to script through COM.
 */
using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.Core;

namespace EvmeDex.Platform.TestBrowser
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TestBrowserWebViewApi : ITestBrowserWebViewApi
    {
        /// <summary>
        /// Hidden from COM so script cannot reach or replace it. The window sets and clears it as
        /// its DataContext changes.
        /// </summary>
        [ComVisible(false)]
        public ITestBrowserWebViewApi ViewModel { get; set; }

        public void ContinueAjax(string guid)
        {
            if (ViewModel == null)
            {
                Logging.Logger.Log.Warning(Logging.SubSystem.TestBrowser, "No view-model registered when receiving an 'ContinueAjax' call.");
                return;
            }
            ViewModel.ContinueAjax(guid);
        }

        public void EditComponent(string componentName, string componentFileName)
        {
            if (ViewModel == null)
            {
                Logging.Logger.Log.Warning(Logging.SubSystem.TestBrowser, "No view-model registered when receiving an 'EditComponent' call.");
                return;
            }
            ViewModel.EditComponent(componentName, componentFileName);
        }
    }
}
