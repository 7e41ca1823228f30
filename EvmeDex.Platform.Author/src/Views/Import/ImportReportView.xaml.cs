/*
 * Code-behind for the import report window. Whenever the data context changes, it points the
 * embedded browser at the view model's report address. It restores window placement once the
 * window's source is ready and saves it on close.
 */
using System;
using System.Windows;
using EvmeDex.Platform.Views;

namespace EvmeDex.Platform.Author.Views.Import
{
    /// <summary>
    /// Interaction logic for ImportReportView.xaml
    /// </summary>
    public partial class ImportReportView
    {
        public ImportReportView()
        {
            this.InitializeComponent();

            DataContextChanged += ImportReportView_DataContextChanged;
            ImportReportBrowser.SetInitialProperties();
        }

        private void ImportReportView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Other data context types leave the browser's current source untouched.
            if (this.DataContext is ImportReportViewModel viewModel)
            {
                ImportReportBrowser.Source = viewModel.ReportUri;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            this.RestorePlacement();
        }
        
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            // Placement is saved only when no handler cancelled the close, so a cancelled close
            // stores nothing.
            if (!e.Cancel)
            {
                this.SavePlacement();
            }
        }
    }
}
