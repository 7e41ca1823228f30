using System.Threading.Tasks;

namespace EvmeDex.Platform.TestBrowser
{
    /// <summary>
    /// Runs a named page script with its arguments and gives back the script's JSON result.
    /// </summary>
    public delegate Task<string> ScriptActionDelegateAsync(string functionName, params object[] arguments);

    /// <summary>
    /// A view-model whose page scripts are run by the window that shows it.
    /// </summary>
    public interface IBrowserScriptInvoker
    {
        ScriptActionDelegateAsync InvokeScriptActionAsync { set; }
    }

    /// <summary>
    /// The calls page script makes through the "testBrowserWebViewApi" host object.
    /// </summary>
    public interface ITestBrowserWebViewApi
    {
        void ContinueAjax(string guid);

        void EditComponent(string componentName, string componentFileName);
    }
}
