/*
 * Holds a template's manifest as read-only values. The constructor copies every sequence it is
 * given into a list, turning a null sequence into an empty one, and precomputes the file names of
 * the templates listed as dependencies. Equality looks only at the template file name, compared
 * without case, and at the template id, compared exactly. Two manifests with different variables
 * or files therefore still compare equal.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;

using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Parser.Manifest
{
	/// <summary>
	/// What a template's manifest holds: the template's identity and title, its expiration, and the variables,
	/// files and data sources it depends on. Read and written by <see cref="TemplateManifestXmlSerializer"/>.
	/// </summary>
	public class TemplateManifest : ITemplateReferences<TemplateManifest>
	{
		public TemplateManifest(string evmeDexVersion, string templateId, string templateFileName, string effectiveCmpFileName,
			string title, string description, DateTime? expirationDate, int? warningDays, int? extensionDays,
			IEnumerable<VariableDependency> variables, IEnumerable<FileDependency> dependencies, IEnumerable<FileDependency> additionalFiles,
			IEnumerable<DataSource> dataSources, string targetInterviewVersion)
		{
			EvmeDexVersion = evmeDexVersion;
			TemplateId = templateId;
			TemplateFileName = templateFileName;
			EffectiveCmpFileName = effectiveCmpFileName;
			Title = title;
			Description = description;
			ExpirationDate = expirationDate;
			WarningDays = warningDays;
			ExtensionDays = extensionDays;
			// ToList takes a snapshot, so later changes to the caller's collections do not reach
			// the manifest.
			VariableDependencies = (variables ?? Enumerable.Empty<VariableDependency>()).ToList();
			FileDependencies = (dependencies ?? Enumerable.Empty<FileDependency>()).ToList();
			AdditionalFiles = (additionalFiles ?? Enumerable.Empty<FileDependency>()).ToList();
			DataSourceDependencies = (dataSources ?? Enumerable.Empty<DataSource>()).ToList();
			TargetInterviewVersion = targetInterviewVersion;
			// The manifest names its files without folders, so the templates it refers to are file names too.
			ReferencedTemplateFilePaths = ImmutableArray.CreateRange(FileDependencies.Where(fd => fd.IsTemplateDependency).Select(fd => Path.GetFileName(fd.FileName)));
		}

		public string EvmeDexVersion { get; }
		public string TemplateId { get; }
		public string TemplateFileName { get; }
		public string EffectiveCmpFileName { get; }
		public string Title { get; }
		public string Description { get; }
		public DateTime? ExpirationDate { get; }
		public int? WarningDays { get; }
		public int? ExtensionDays { get; }
		public IReadOnlyList<VariableDependency> VariableDependencies { get; }
		public IReadOnlyList<FileDependency> FileDependencies { get; }
		public IReadOnlyList<FileDependency> AdditionalFiles { get; }
		public IReadOnlyList<DataSource> DataSourceDependencies { get; }
		public string TargetInterviewVersion { get; }

		/// <summary>
		/// The path is just the file name, matching the folderless names in
		/// ReferencedTemplateFilePaths.
		/// </summary>
		public string TemplateFilePath => TemplateFileName;
		public ImmutableArray<string> ReferencedTemplateFilePaths { get; }

		/// <summary>
		/// For example, "Lease.docx" and "LEASE.DOCX" with the same id are equal. With ids that
		/// differ only in case they are not. Two null file names also count as equal.
		/// </summary>
		public bool Equals(TemplateManifest other)
			=> other != null && string.Equals(TemplateFileName, other.TemplateFileName, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(TemplateId, other.TemplateId, StringComparison.Ordinal);

		public override bool Equals(object obj) => Equals(obj as TemplateManifest);

		/// <summary>
		/// The hash uses only the file name, without case, so equal manifests always hash alike.
		/// Manifests that differ only in id share a hash but are not equal.
		/// </summary>
		public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(TemplateFileName ?? string.Empty);
	}
}
