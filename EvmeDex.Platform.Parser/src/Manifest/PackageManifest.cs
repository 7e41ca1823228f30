using System.Collections.Generic;

namespace EvmeDex.Platform.Parser.Manifest
{
	/// <summary>
	/// The templates of a package: the main template and the others it brings along.
	/// </summary>
	public class PackageManifest
	{
		public string EvmeDexVersion { get; set; }
		public TemplateInfo MainTemplate { get; set; }
		public List<TemplateInfo> OtherTemplates { get; set; } = new List<TemplateInfo>();
		/// <summary>The package's files signed by PackageSigner.</summary>
		public string Signature { get; set; }
	}
}
