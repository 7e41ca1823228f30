/*
 * Lets code ask the view to open an import report. Raise fires the OpenImportReport event with the
 * report path, and OpenImportReportTrigger listens for that event by name so that markup actions
 * can respond.
 */
using System;
using Microsoft.Xaml.Behaviors;

namespace EvmeDex.Platform.Author.Triggers
{
    public class OpenImportReportEventArgs : EventArgs
    {
        public OpenImportReportEventArgs(string reportPath)
        {
            ReportPath = reportPath;
        }

        public string ReportPath { get; }
    }

    public class OpenImportReportRequest
    {
        public event EventHandler<OpenImportReportEventArgs> OpenImportReport;

        public void Raise(string reportPath)
        {
            // Null paths are rejected. With no subscribers, Raise does nothing.
            if (reportPath == null)
                throw new ArgumentNullException(nameof(reportPath));

            OpenImportReport?.Invoke(this, new OpenImportReportEventArgs(reportPath));
        }
    }

    public class OpenImportReportTrigger : EventTrigger
    {
        protected override string GetEventName() => nameof(OpenImportReportRequest.OpenImportReport);
    }
}
