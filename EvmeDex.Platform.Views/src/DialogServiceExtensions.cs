/*
 * Helpers on IDialogService that wrap a request context in a DialogParametersDictionary, so the
 * dialog's view model can read it under "Context". ShowNotification opens the dialog modally
 * through ShowDialog, and Show opens it non-modally.
 */
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Common.LocalResources;
using Prism.Services.Dialogs;
using System;

namespace EvmeDex.Platform.Views
{
    public static class DialogServiceExtensions
    {
        public static void ShowNotification(this IDialogService dialogService, string viewName, RequestContextBase context, Action<IDialogResult> callBack)
        {
            dialogService.ShowDialog(viewName, new DialogParametersDictionary(context), callBack);
        }

        public static void Show(this IDialogService dialogService, string viewName, RequestContextBase context, Action<IDialogResult> callBack)
        {
            dialogService.Show(viewName, new DialogParametersDictionary(context), callBack);
        }
    }
}
