/*
 * Holds an immutable record of one template translation: its paths, title, file timestamps,
 * component and file dependencies, emitted interview script and any parser or translation errors.
 * Five constructors build it from a stored DTO, from a bare error message, from an existing record
 * with new file timestamps, from separate parser fields, or from an incrementally translated
 * template. Each constructor computes the identity key last. Identity is the template path,
 * compared case-insensitively, plus the translation time, so two records with those two values
 * equal are equal whatever else they hold. ToTranslationMetadataDTO turns a record back into a
 * DTO, and ToTemplateManifest projects it into a manifest.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.IO;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Parser.Manifest;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
	public class TranslationMetadata : ITemplateReferences<TranslationMetadata>, IEquatable<TranslationMetadata>
	{
		/// <summary>
		/// Lower-cased template path and translation time text, built once by CreateKey and used
		/// only as the hash source, so records that Equals treats as equal hash alike.
		/// </summary>
		private readonly string _key;

		/// <summary>
		/// Full paths of templates this one depends on, each rebuilt from a dependency's bare file
		/// name placed in this template's own folder.
		/// </summary>
		public ImmutableArray<string> ReferencedTemplateFilePaths { get; } = ImmutableArray<string>.Empty;
		/// <summary>
		/// Has no initializer, unlike most string properties; every constructor either sets it from
		/// validated input or copies it from an existing record.
		/// </summary>
		public string TemplateFilePath { get; }
		public string TemplateId { get; } = string.Empty;
		public string EffectiveCmpFilePath { get; } = string.Empty;
		public string Title { get; } = string.Empty;
		public string Description { get; } = string.Empty;
		public TranslationMetadataSource MetadataSource { get; }
		public DateTime? TranslationTime { get; }
		public bool IsAuxiliaryOnly { get; }
		public ImmutableArray<VariableDependency> DependentVariables { get; } = ImmutableArray<VariableDependency>.Empty;
		public DateTime? ExpirationDate { get; }
		/// <summary>
		/// Never negative when built from a DTO, because that constructor rejects negative values;
		/// other constructors copy or read it without that check.
		/// </summary>
		public int WarningDays { get; }
		public int ExtensionDays { get; }
		public DateTime? TemplateFileLastModifiedTime { get; }
		public DateTime? ConfigFileLastModifiedTime { get; }
		public DateTime? ComponentFileLastModifiedTime { get; }
		public ImmutableArray<TargetComponentLibrary> TemplateToComponentRefs { get; } = ImmutableArray<TargetComponentLibrary>.Empty;
		public ImmutableArray<SourceComponentLibrary> ComponentToComponentRefs { get; } = ImmutableArray<SourceComponentLibrary>.Empty;
		public ImmutableArray<FileDependency> DependentFiles { get; } = ImmutableArray<FileDependency>.Empty;
		public ImmutableArray<FileDependency> GeneratedFiles { get; } = ImmutableArray<FileDependency>.Empty;
		public ImmutableArray<FileDependency> AdditionalFiles { get; } = ImmutableArray<FileDependency>.Empty;
		public ImmutableArray<DataSource> DataSources { get; } = ImmutableArray<DataSource>.Empty;
		public string InterviewJavaScript { get; } = string.Empty;
		public ImmutableArray<ParserErrorInfo> ParserErrors { get; } = ImmutableArray<ParserErrorInfo>.Empty;
		public string TranslationError { get; } = string.Empty;
		public ImmutableArray<string> MissingFiles { get; } = ImmutableArray<string>.Empty;
		public string TargetInterviewVersion { get; } = string.Empty;


		/// <summary>
		/// Restores a record from its DTO form; the DTO must carry a non-empty template and
		/// component path, non-negative day counts and non-null reference and file lists.
		/// </summary>
		public TranslationMetadata(TranslationMetadataDTO translationMetadataDTO)
		{
			// The null check comes first so a missing path raises ArgumentNullException; the next
			// check then only catches the empty string.
			if (translationMetadataDTO.TemplateFilePath == null)
				throw new ArgumentNullException("TemplateFilePath");
			if (string.IsNullOrEmpty(translationMetadataDTO.TemplateFilePath))
				throw new ArgumentException("Cannot be an empty string", "TemplateFilePath");
			if (translationMetadataDTO.EffectiveCmpFilePath == null)
				throw new ArgumentNullException("EffectiveCmpFilePath");
			if (string.IsNullOrEmpty(translationMetadataDTO.EffectiveCmpFilePath))
				throw new ArgumentException("Cannot be an empty string", "EffectiveCmpFilePath");
			if (translationMetadataDTO.WarningDays < 0)
				throw new ArgumentOutOfRangeException("WarningDays");
			if (translationMetadataDTO.ExtensionDays < 0)
				throw new ArgumentOutOfRangeException("ExtensionDays");
			if (translationMetadataDTO.TemplateToComponentRefs == null)
				throw new ArgumentNullException("TemplateToComponentRefs");
			if (translationMetadataDTO.ComponentToComponentRefs == null)
				throw new ArgumentNullException("ComponentToComponentRefs");
			if (translationMetadataDTO.DependentFiles == null)
				throw new ArgumentNullException("DependentFiles");
			if (translationMetadataDTO.GeneratedFiles == null)
				throw new ArgumentNullException("GeneratedFiles");
			if (translationMetadataDTO.AdditionalFiles == null)
				throw new ArgumentNullException("AdditionalFiles");

			// Properties not assigned below, such as DataSources and InterviewJavaScript, keep
			// their empty initializer values.
			this.MetadataSource = translationMetadataDTO.MetadataSource;
			this.TranslationTime = translationMetadataDTO.TranslationTime;
			this.TemplateId = translationMetadataDTO.TemplateId;
			this.TemplateFilePath = translationMetadataDTO.TemplateFilePath;
			this.EffectiveCmpFilePath = translationMetadataDTO.EffectiveCmpFilePath;
			this.Title = translationMetadataDTO.Title;
			this.Description = translationMetadataDTO.Description;
			this.IsAuxiliaryOnly = translationMetadataDTO.IsAuxiliaryOnly;
			this.ExpirationDate = translationMetadataDTO.ExpirationDate;
			this.WarningDays = translationMetadataDTO.WarningDays;
			this.ExtensionDays = translationMetadataDTO.ExtensionDays;
			this.TemplateFileLastModifiedTime = translationMetadataDTO.TemplateLastModifedTime;
			this.ConfigFileLastModifiedTime = translationMetadataDTO.ConfigLastModifiedTime;
			this.ComponentFileLastModifiedTime = translationMetadataDTO.ComponentFileLastModifiedTime;
			this.TargetInterviewVersion = translationMetadataDTO.TargetInterviewVersion;

			// The variable list is taken from a newly created collection, not from the DTO.
			this.DependentVariables = ImmutableArray.CreateRange(DummyVarCollection.Create().AllVariables);
			this.TemplateToComponentRefs = ImmutableArray.CreateRange(translationMetadataDTO.TemplateToComponentRefs.Select(tcr => tcr.ToTargetComponentLibrary()));
			this.ComponentToComponentRefs = ImmutableArray.CreateRange(translationMetadataDTO.ComponentToComponentRefs.Select(ccr => ccr.ToSourceComponentLibrary()));
			this.DependentFiles = ImmutableArray.CreateRange(translationMetadataDTO.DependentFiles.Select(fd => fd.ToFileDependency()));
			this.GeneratedFiles = ImmutableArray.CreateRange(translationMetadataDTO.GeneratedFiles.Select(fd => fd.ToFileDependency()));
			this.AdditionalFiles = ImmutableArray.CreateRange(translationMetadataDTO.AdditionalFiles.Select(fd => fd.ToFileDependency()));
			// Only the file name of each template dependency is kept and joined to this template's
			// folder. Example: path "C:\T\a.docx" and dependency "sub\b.docx" give "C:\T\b.docx".
			var templateFolderPath = Path.GetDirectoryName(this.TemplateFilePath);
			var referencedTemplates = this.DependentFiles.Where(fd => fd.IsTemplateDependency).Select(fd => Path.Combine(templateFolderPath, Path.GetFileName(fd.FileName)));
			this.ReferencedTemplateFilePaths = ImmutableArray.CreateRange(referencedTemplates);

			// Must run after TemplateFilePath and TranslationTime are set, because the key is
			// built from them.
			this._key = this.CreateKey();
		}

		/// <summary>
		/// Builds an error-only record: MetadataSource is Undefined, all lists stay empty, and
		/// HasErrors is true because TranslationError must be non-empty.
		/// </summary>
		public TranslationMetadata(DateTime? translationTime, string templateFilePath, string translationError)
		{
			if (templateFilePath == null)
				throw new ArgumentNullException("templateFilePath");
			if (string.IsNullOrEmpty(templateFilePath))
				throw new ArgumentException("Cannot be an empty string", "templateFilePath");
			if (translationError == null)
				throw new ArgumentNullException("translationError");
			if (string.IsNullOrEmpty(translationError))
				throw new ArgumentException("Cannot be an empty string", "translationError");

			this.MetadataSource = TranslationMetadataSource.Undefined;
			this.TranslationTime = translationTime;
			this.TemplateFilePath = templateFilePath;
			this.TranslationError = translationError;

			this._key = this.CreateKey();
		}
		
		/// <summary>
		/// Copies every value from an existing record but replaces the three file timestamps; the
		/// immutable arrays are shared, not rebuilt. Path and translation time are unchanged, so
		/// the new record equals the source.
		/// </summary>
		public TranslationMetadata(TranslationMetadata translationMetadata, DateTime? templateFileLastModifiedTime, DateTime? configFileLastModifiedTime, DateTime? componentFileLastModifiedTime)
		{
			// Only the source itself is checked; its fields already passed the checks of whichever
			// constructor built it.
			if (translationMetadata == null)
				throw new ArgumentNullException("translationMetadata");

			// copy metadata from passed in parameter
			this.MetadataSource = translationMetadata.MetadataSource;
			this.TranslationTime = translationMetadata.TranslationTime;
			this.TemplateId = translationMetadata.TemplateId;
			this.TemplateFilePath = translationMetadata.TemplateFilePath;
			this.EffectiveCmpFilePath = translationMetadata.EffectiveCmpFilePath;
			this.Title = translationMetadata.Title;
			this.Description = translationMetadata.Description;
			this.IsAuxiliaryOnly = translationMetadata.IsAuxiliaryOnly;

			// update the times from the passed parameters
			this.TemplateFileLastModifiedTime = templateFileLastModifiedTime;
			this.ConfigFileLastModifiedTime = configFileLastModifiedTime;
			this.ComponentFileLastModifiedTime = componentFileLastModifiedTime;

			this.ExpirationDate = translationMetadata.ExpirationDate;
			this.WarningDays = translationMetadata.WarningDays;
			this.ExtensionDays = translationMetadata.ExtensionDays;
			this.DependentVariables = translationMetadata.DependentVariables;
			this.TemplateToComponentRefs = translationMetadata.TemplateToComponentRefs;
			this.ComponentToComponentRefs = translationMetadata.ComponentToComponentRefs;
			this.ReferencedTemplateFilePaths = translationMetadata.ReferencedTemplateFilePaths;
			this.DependentFiles = translationMetadata.DependentFiles;
			this.GeneratedFiles = translationMetadata.GeneratedFiles;
			this.AdditionalFiles = translationMetadata.AdditionalFiles;
			this.DataSources = translationMetadata.DataSources;
			this.InterviewJavaScript = translationMetadata.InterviewJavaScript;
			this.ParserErrors = translationMetadata.ParserErrors;
			this.TranslationError = translationMetadata.TranslationError;
			this.MissingFiles = translationMetadata.MissingFiles;
			this.TargetInterviewVersion = translationMetadata.TargetInterviewVersion;
			
			this._key = this.CreateKey();
		}

		/// <summary>
		/// Builds a parser-sourced record from separate fields, carrying parser errors and missing
		/// files but no dependency lists, which stay empty.
		/// </summary>
		public TranslationMetadata(DateTime? translationTime, string templateId, string templateFilePath, string effectiveCmpFileName, string title, string description, bool isAuxiliaryOnly, DateTime? templateFileLastModifiedTime, DateTime? configFileLastModifiedTime, DateTime? componentFileLastModifiedTime, IEnumerable<ParserErrorInfo> parserErrors, IEnumerable<string> missingFiles, string targetInterviewVersion)
		{
			if (templateFilePath == null)
				throw new ArgumentNullException("templateFilePath");
			if (string.IsNullOrEmpty(templateFilePath))
				throw new ArgumentException("Cannot be an empty string", "templateFilePath");
			if (effectiveCmpFileName == null)
				throw new ArgumentNullException("effectiveCmpFileName");
			if (string.IsNullOrEmpty(effectiveCmpFileName))
				throw new ArgumentException("Cannot be an empty string", "effectiveCmpFileName");
			if (parserErrors == null)
				throw new ArgumentNullException("parserErrors");
			if (missingFiles == null)
				throw new ArgumentNullException("missingFiles");

			this.MetadataSource = TranslationMetadataSource.Parser;
			this.TranslationTime = translationTime;
			this.TemplateId = templateId;
			this.TemplateFilePath = templateFilePath;
			this.EffectiveCmpFilePath = effectiveCmpFileName;
			this.Title = title;
			this.Description = description;
			this.IsAuxiliaryOnly = isAuxiliaryOnly;
			this.TemplateFileLastModifiedTime = templateFileLastModifiedTime;
			this.ConfigFileLastModifiedTime = configFileLastModifiedTime;
			this.ComponentFileLastModifiedTime = componentFileLastModifiedTime;
			// CreateRange enumerates the sequences now, so later changes to the caller's
			// collections do not reach this record.
			this.ParserErrors = ImmutableArray.CreateRange(parserErrors);
			this.MissingFiles = ImmutableArray.CreateRange(missingFiles);
			this.TargetInterviewVersion = targetInterviewVersion;
			
			this._key = this.CreateKey();
		}

		/// <summary>
		/// Builds a record from an incremental translation, taking timestamps, paths and template
		/// properties from it; the template file's own modification time is supplied by the caller.
		/// </summary>
		public TranslationMetadata(DateTime? templateFileLastModifiedTime, IncrementallyTranslatedTemplate translatedTemplate, IEnumerable<FileDependency> generatedFiles)
		{
			if (translatedTemplate == null)
				throw new ArgumentNullException("translatedTemplate");
			if (generatedFiles == null)
				throw new ArgumentNullException("generatedFiles");

			this.MetadataSource = TranslationMetadataSource.Parser;
			this.TranslationTime = translatedTemplate.TimeStamp;
			this.TemplateFilePath = translatedTemplate.TemplateContext.FilePath;
			this.TemplateId = translatedTemplate.TemplateContext.TemplateProperties.TemplateId;
			this.EffectiveCmpFilePath = translatedTemplate.TemplateContext.ComponentContext.FilePath;
			this.Title = translatedTemplate.TemplateContext.TemplateProperties.TemplateTitle;
			this.Description = translatedTemplate.TemplateContext.TemplateProperties.TemplateDescription;
			this.IsAuxiliaryOnly = translatedTemplate.TemplateContext.TemplateProperties.AuxiliaryTemplateOnly;
			this.TargetInterviewVersion = translatedTemplate.TemplateContext.TemplateProperties.TargetInterviewVersion;
			this.TemplateFileLastModifiedTime = templateFileLastModifiedTime;
			this.ConfigFileLastModifiedTime = translatedTemplate.ConfigTimeStamp;
			this.ComponentFileLastModifiedTime = translatedTemplate.CmpTimeStamp;

			// A translation without errors records its full output; one with errors keeps only
			// dependent files, referenced templates, errors and missing files, leaving
			// ExpirationDate null, the day counts zero and the other lists empty.
			if (translatedTemplate.HasErrors == false)
			{
				this.ExpirationDate = translatedTemplate.TemplateContext.ComponentContext.ExpirationDate;
				this.WarningDays = translatedTemplate.TemplateContext.ComponentContext.WarningDays;
				this.ExtensionDays = translatedTemplate.TemplateContext.ComponentContext.ExtensionDays;
				this.DependentVariables = ImmutableArray.CreateRange(translatedTemplate.VarCollection.AllVariables);
				this.TemplateToComponentRefs = ImmutableArray.CreateRange(translatedTemplate.TemplateToComponentRefs);
				// Set empty here; only the DTO constructor fills component-to-component
				// references.
				this.ComponentToComponentRefs = ImmutableArray<SourceComponentLibrary>.Empty;
				this.DependentFiles = ImmutableArray.CreateRange(translatedTemplate.DependentFiles);
				var templateFolderPath = Path.GetDirectoryName(this.TemplateFilePath);
				var referencedTemplates = this.DependentFiles.Where(fd => fd.IsTemplateDependency).Select(fd => Path.Combine(templateFolderPath, Path.GetFileName(fd.FileName)));
				this.ReferencedTemplateFilePaths = ImmutableArray.CreateRange(referencedTemplates);
				this.GeneratedFiles = ImmutableArray.CreateRange(generatedFiles);
				this.AdditionalFiles = ImmutableArray.CreateRange(translatedTemplate.AdditionalFiles);
				this.DataSources = ImmutableArray.CreateRange(translatedTemplate.DataSources);
				this.InterviewJavaScript = translatedTemplate.EmittedInterview;
			}
			else
			{
				// Dependent files are kept even on failure, so the templates this one references
				// are still known.
				this.DependentFiles = ImmutableArray.CreateRange(translatedTemplate.DependentFiles);
				var templateFolderPath = Path.GetDirectoryName(this.TemplateFilePath);
				var referencedTemplates = this.DependentFiles.Where(fd => fd.IsTemplateDependency).Select(fd => Path.Combine(templateFolderPath, Path.GetFileName(fd.FileName)));
				this.ReferencedTemplateFilePaths = ImmutableArray.CreateRange(referencedTemplates);
				// Each error is turned into a ParserErrorInfo holding its message and its parser
				// stack converted by CParser.ToParserStackEntries.
				var parserErrors = translatedTemplate.Errors.Select(ei => new ParserErrorInfo(ei.Message, CParser.ToParserStackEntries(ei.ParserStack)));
				this.ParserErrors = ImmutableArray.CreateRange(parserErrors);
				this.MissingFiles = ImmutableArray.CreateRange(translatedTemplate.MissingFiles);
			}

			this._key = this.CreateKey();
		}

		/// <summary>
		/// A non-TranslationMetadata argument becomes null through the as cast and so compares
		/// unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			return this.Equals(obj as TranslationMetadata);
		}

		public bool Equals(TranslationMetadata other)
		{
			// If parameter is null, return false.
			if (object.ReferenceEquals(other, null))
			{
				return false;
			}

			// Optimization for a common success case.
			if (object.ReferenceEquals(this, other))
			{
				return true;
			}
			
			// Other properties are ignored. Example: "A.docx" and "a.docx" with the same
			// translation time are equal even if their errors or dependencies differ.
			return string.Equals(this.TemplateFilePath, other.TemplateFilePath, StringComparison.OrdinalIgnoreCase) 
				&& this.TranslationTime == other.TranslationTime;
		}

		public override int GetHashCode()
		{
			// Hashes the lower-cased key so paths differing only in case land in the same bucket,
			// matching the case-insensitive Equals.
			return this._key.GetHashCode();
		}

		// Equals version above is IEquatable<TranslationMetadata>, so this method defines the static
		// version of Equals() based on the non-static version of IEquatable<TranslationMetadata>.
		public static bool Equals(TranslationMetadata a, TranslationMetadata b)
		{
			// Two nulls are equal; a null and a non-null record are not.
			if (!object.ReferenceEquals(a, null))
				return a.Equals(b);
			return object.ReferenceEquals(b, null);
		}

		public static bool operator ==(TranslationMetadata a, TranslationMetadata b)
		{
			return Equals(a, b);
		}

		public static bool operator !=(TranslationMetadata a, TranslationMetadata b)
		{
			return !Equals(a, b);
		}

		public bool HasErrors
		{
			// IsDefaultOrEmpty also covers a default, uninitialised array, so a record with
			// neither parser errors nor a translation error message reports false.
			get { return this.ParserErrors.IsDefaultOrEmpty == false || string.IsNullOrEmpty(this.TranslationError) == false; }
		}

		public override string ToString()
		{
			// A missing translation time prints as DateTime's default value rather than as an
			// empty field.
			return string.Format("'{0}' : {1}", this.TemplateFilePath, this.TranslationTime.GetValueOrDefault());
		}

		/// <summary>
		/// Converts the record back to its DTO form, turning each immutable array into a new list
		/// of DTO items; DependentVariables, DataSources and InterviewJavaScript have no entry in
		/// the DTO.
		/// </summary>
		public TranslationMetadataDTO ToTranslationMetadataDTO()
		{
			// Description is capped at 4096 characters and null becomes empty. Example: a
			// 5000-character description keeps its first 4096 characters.
			return new TranslationMetadataDTO
			{
				TemplateFilePath = this.TemplateFilePath,
				MetadataSource = this.MetadataSource,
				TranslationTime = this.TranslationTime,
				TemplateId = this.TemplateId,
				EffectiveCmpFilePath = this.EffectiveCmpFilePath,
				Title = this.Title,
				Description = this.Description == null ? string.Empty : (this.Description.Length <= 4096) ? this.Description : this.Description.Substring(0, 4096),
				IsAuxiliaryOnly = this.IsAuxiliaryOnly,
				ExpirationDate = this.ExpirationDate,
				WarningDays = this.WarningDays,
				ExtensionDays = this.ExtensionDays,
				TemplateLastModifedTime = this.TemplateFileLastModifiedTime,
				ConfigLastModifiedTime = this.ConfigFileLastModifiedTime,
				ComponentFileLastModifiedTime = this.ComponentFileLastModifiedTime,

				TemplateToComponentRefs = this.TemplateToComponentRefs.Select(tcr => tcr.ToTargetComponentLibraryDTO()).ToList(),
				ComponentToComponentRefs = this.ComponentToComponentRefs.Select(ccr => ccr.ToSourceComponentLibraryDTO()).ToList(),
				DependentFiles = this.DependentFiles.Select(fd => fd.ToFileDependencyDTO()).ToList(),
				GeneratedFiles = this.GeneratedFiles.Select(fd => fd.ToFileDependencyDTO()).ToList(),
				AdditionalFiles = this.AdditionalFiles.Select(fd => fd.ToFileDependencyDTO()).ToList(),
				ParserErrors = this.ParserErrors.Select(pe => pe.ToParserErrorInfoDTO()).ToList(),
				TranslationError = this.TranslationError,
				MissingFiles = this.MissingFiles.ToList(),
				TargetInterviewVersion = this.TargetInterviewVersion
			};
		}

		/// <summary>
		/// The manifest receives the identity, title, expiration settings, variables, dependent and
		/// additional files and data sources; timestamps, generated files and errors are not
		/// passed.
		/// </summary>
		public TemplateManifest ToTemplateManifest()
		{
			return new TemplateManifest("12.0.0.0", this.TemplateId, this.TemplateFilePath, this.EffectiveCmpFilePath, this.Title, this.Description, this.ExpirationDate, this.WarningDays, this.ExtensionDays, this.DependentVariables, this.DependentFiles, this.AdditionalFiles, this.DataSources, this.TargetInterviewVersion);
		}

		/// <summary>
		/// Example: path "C:\T\A.docx" with no translation time gives "c:\t\a.docx|" followed by
		/// the text of DateTime's default value, the same as for a time equal to that default.
		/// </summary>
		private string CreateKey()
		{
			return this.TemplateFilePath.ToLower() + "|" + this.TranslationTime.GetValueOrDefault().ToString();
		}
	}
}
