namespace EvmeDex.Platform.Author.Triggers
{
    /// <summary>
    /// ReportPath is passed unchanged to WorkspaceView.OpenImportReport.
    /// </summary>
    public class OpenImportReportEventArgs
    {
        public string ReportPath { get; set; }
    }
    public class SelectTemplateEventArgs
	{
		public Views.Templates.TemplateListGridItemBase Template { get; set; }

		public bool IsSelected { get; set; }
	}

	/// <summary>
	/// Set replaces the text box contents; Append adds to the end.
	/// </summary>
	public enum UpdateOperation { Set, Append }

	public class UpdateTextRequestContext
	{
        public UpdateOperation Operation { get; set; }

		public string Text { get; set; }
	}

	public class UpdateTextEventArgs
	{
		public UpdateTextRequestContext Context { get; set; }
	}
}
