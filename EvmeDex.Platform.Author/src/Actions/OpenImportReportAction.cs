/*
 * WPF trigger action that opens an import report on the attached WorkspaceView, using the path
 * carried by OpenImportReportEventArgs.
 */
using System.Windows;
using EvmeDex.Platform.Author.Triggers;
using EvmeDex.Platform.Author.Views.Workspace;
using Microsoft.Xaml.Behaviors;
using EvmeDex.Platform.Author.Views.Import;

namespace EvmeDex.Platform.Author.Actions
{
    public class OpenImportReportAction : TriggerAction<WorkspaceView>
    {
        protected override void Invoke(object parameter)
        {
            // Any other parameter type is silently ignored.
            if (!(parameter is OpenImportReportEventArgs args))
            {
                return;
            }

            AssociatedObject.OpenImportReport(args.ReportPath);
        }
    }
}
