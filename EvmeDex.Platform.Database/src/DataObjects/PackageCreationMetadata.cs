using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Manifest;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;

namespace EvmeDex.Platform.Database.DataObjects
{
	public class PackageCreationMetadata : ITemplateReferences<PackageCreationMetadata>, IEquatable<PackageCreationMetadata>
	{
		public PackageCreationMetadata(
			string templateId,
			bool auxiliaryTemplateOnly,
			string templateFilePath,
			string title,
			string description,
			string effectiveCmpFileName,
			System.Collections.Generic.IEnumerable<FileDependency> fileDependencies,
			System.Collections.Generic.IEnumerable<string> additionalFiles,
			bool hasErrors)
		{
			TemplateId = templateId;
			AuxiliaryTemplateOnly = auxiliaryTemplateOnly;

			//	Keep the file path, in the general case, since it will be needed to analyze/extract template dependencies.
			TemplateFilePath = templateFilePath;
			TemplateFileName = Path.GetFileName(templateFilePath);
			Title = title;
			Description = description;
			EffectiveCmpFileName = effectiveCmpFileName;

			//	For dependencies, keep file names only. The paths will be irrelevant when restoring the
			//	template, since absolute template file paths will become relative `Templates/****.xxx`
			FileDependencies = ImmutableArray.CreateRange(fileDependencies.Select(fd => new FileDependency(Path.GetFileName(fd.FileName), fd.DependencyType)));

			//	Cache these as convenience properties:
			string workspaceFolderPath = Path.GetDirectoryName(TemplateFilePath);
			// Referenced templates are assumed to sit in this template's own folder, so only the
			// file name of each template dependency is joined to it: "C:\ws\Main.docx" with
			// dependency "Sub.docx" gives "C:\ws\Sub.docx".
			var referencedTemplateFilePaths = FileDependencies
				.Where(df => df.IsTemplateDependency)
				.Select(df => Path.Combine(workspaceFolderPath, Path.GetFileName(df.FileName)));

			ReferencedTemplateFilePaths = ImmutableArray.CreateRange(referencedTemplateFilePaths);

			AdditionalFiles = ImmutableArray.CreateRange(additionalFiles);
			HasErrors = hasErrors;
		}

		public string TemplateId { get; }
		public bool AuxiliaryTemplateOnly { get; }
		public string Title { get; }
		public string Description { get; }
		public string EffectiveCmpFileName { get; }
		public string TemplateFilePath { get; }
		public ImmutableArray<string> ReferencedTemplateFilePaths { get; }
		public string TemplateFileName { get; }
		public ImmutableArray<FileDependency> FileDependencies { get; }
		public ImmutableArray<string> AdditionalFiles { get; }

		//	Flag indicating whether an error occurred while analyzing this template (eg. could not
		//	determine file dependencies).
		public bool HasErrors { get; }

		public TemplateInfo ToTemplateInfo()
		{
			var result = new TemplateInfo();

			result.TemplateId			= this.TemplateId;
			result.FileName				= this.TemplateFileName;
			result.Title				= this.Title;
			result.Description			= this.Description;
			result.EffectiveComponentFile = this.EffectiveCmpFileName;
			// Only the analyzed dependencies are sorted, case-insensitively; the component file
			// and the config file are always appended after them, in that order.
			result.FileDependencies		= this.FileDependencies.OrderBy(d => d.FileName, System.StringComparer.OrdinalIgnoreCase)
										.Concat(new[] {
											new FileDependency(this.EffectiveCmpFileName, FileDependencyType.BaseCmpFile),
											new FileDependency(Util.GetTemplateConfigFilePath(this.TemplateFileName), FileDependencyType.ConfigFile)
										})
										.ToArray();

			// The extension is appended to the full file name, keeping its existing extension, as
			// in "Main.docx" plus the new extension.
			result.GeneratedHDFiles = new[]
			{
				new FileNameInfo(this.TemplateFileName + Util.GetFileExt(FileType.JavaScriptInterviewFile)),
				new FileNameInfo(this.TemplateFileName + Util.GetFileExt(FileType.TemplateManifestFile)),
			};

			return result;
		}

		public override bool Equals(object obj)
		{
			// Objects of any other type become null here and compare as not equal.
			return Equals(obj as PackageCreationMetadata);
		}

		/// <summary>
		/// Templates with the same file name in different folders count as equal, so a set keeps
		/// only one of them. Two instances with null file names are also equal.
		/// </summary>
		public bool Equals(PackageCreationMetadata other)
		{
			//	The instance being compared must not be null.
			if (other == null)
				return false;

			//	Identical objects are definitely equal.
			if (object.ReferenceEquals(this, other))
				return true;

			//	The templates are equal if they have the same file name.
			return (string.Equals(TemplateFileName, other.TemplateFileName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// This must use the same case-insensitive comparer as Equals, so equal instances get equal
		/// hashes.
		/// </summary>
		public override int GetHashCode()
		{
			//	Since two equal PackageCreationMetadata instances may have different FileDependencies,
			//	the actual hash code only considers the TemplateFileName.
			return TemplateFileName != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(TemplateFileName) : 0;
		}
	}
}
