using EvmeDex.Platform.Views.Triggers;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Diagnostics;

namespace EvmeDex.Platform.Author.Views.Import
{
    /// <summary>
    /// The view model for the import report.  Note that we do NOT use the standard windowing mechanisms to display this report, as they are
    /// intended for windows that are (or act like) dialog boxes.  
    /// </summary>
    public class ImportReportViewModel : BindableBase
    {
        #region Constructor

        public ImportReportViewModel(Uri reportUri)
        {
            this.ReportUri = reportUri;
            CloseWindowRequest = new CloseWindowRequest();
            OpenInBrowserCommand = new DelegateCommand(OpenInBrowser);
            CloseWindowCommand = new DelegateCommand(Close);

        }

        #endregion

        #region Properties

        public Uri ReportUri { get; }

        public CloseWindowRequest CloseWindowRequest { get; }

        public DelegateCommand OpenInBrowserCommand { get; }

        public DelegateCommand CloseWindowCommand { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Opens the report file uri with the shell's default handler, normally a browser, and then
        /// closes this window.
        /// </summary>
        public void OpenInBrowser()
        {
            Process.Start(new ProcessStartInfo(ReportUri.AbsoluteUri));
            CloseWindowRequest.Raise();
        }

        public void Close()
        {
            CloseWindowRequest.Raise();
        }

        #endregion
    }
}
