namespace EvmeDex.Platform.Database.DataObjects
{
	/// <summary>
	/// The name of a file that goes with a template, e.g. the answer and filled files EvmeDex
	/// generates for it (TemplateInfo.GeneratedHDFiles).
	/// </summary>
	public class FileNameInfo
	{
		public FileNameInfo(string fileName)
		{
			FileName = fileName;
		}

		public string FileName { get; set; }
	}
}
