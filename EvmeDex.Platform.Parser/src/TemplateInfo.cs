namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// A template of a package: its identity, title, component file, the files it depends on and the files
	/// generated for it.
	/// </summary>
	public class TemplateInfo
	{
		public string TemplateId { get; set; }
		public string FileName { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public string EffectiveComponentFile { get; set; }
		public FileDependency[] FileDependencies { get; set; } = new FileDependency[0];
		public FileNameInfo[] GeneratedHDFiles { get; set; } = new FileNameInfo[0];
	}

	/// <summary>
	/// The name of a file that belongs to a package.
	/// </summary>
	public class FileNameInfo
	{
		public FileNameInfo()
		{
		}

		public FileNameInfo(string fileName)
		{
			FileName = fileName;
		}

		public string FileName { get; set; }
	}
}
