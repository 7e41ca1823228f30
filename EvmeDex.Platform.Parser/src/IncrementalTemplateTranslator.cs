/*
 * Translates a template and returns its metadata. The template goes through
 * IncrementallyTranslatedTemplate, and the result is wrapped in TranslationMetadata together with
 * the template's UTC last write time and the two output paths, recorded as generated-file
 * dependencies. Only after that are the JavaScript interview and the manifest written. The static
 * helpers build the output paths and write each file either synchronously or asynchronously, so
 * they can be used without an instance.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using EvmeDex.Platform.Parser.Manifest;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Parser
{
	/// <summary>
	/// Translates a template to its JavaScript interview and template manifest, and writes both into the
	/// folder of generated files ("name.docx.js" and "name.docx.manifest.xml").
	/// </summary>
	public class IncrementalTemplateTranslator
	{
		/// <summary>
		/// A flags value; each feature is tested by masking its bit, so several options can be
		/// combined.
		/// </summary>
		private readonly IncrementalTranslationOptions _options;
		private readonly string _generatedFilesPath;

		public IncrementalTemplateTranslator(IncrementalTranslationOptions options, string generatedFilesPath)
		{
			_options = options;
			_generatedFilesPath = generatedFilesPath;
		}

		/// <summary>
		/// Translates the template and gives its metadata. The interview and manifest are written only with
		/// <see cref="IncrementalTranslationOptions.WriteInterview"/> and only when the translation has no errors.
		/// </summary>
		public async Task<TranslationMetadata> TranslateTemplateAsync(string templateFilePath, CancellationToken cancellationToken = default)
		{
			// For example, UsePrettyFormatting | WriteInterview gives pretty formatting and, on an
			// error-free translation, writes both files.
			bool usePrettyFormatting = (_options & IncrementalTranslationOptions.UsePrettyFormatting) != 0;
			var translatedTemplate = await IncrementallyTranslatedTemplate.CreateAsync(templateFilePath, usePrettyFormatting, cancellationToken).ConfigureAwait(false);

			// The paths are computed, and the folder created, even when nothing is written,
			// because the metadata lists them as the template's generated files.
			string interviewFilePath = GetInterviewFilePath(templateFilePath, _generatedFilesPath);
			string manifestFilePath = GetManifestFilePath(templateFilePath, _generatedFilesPath);
			var generatedFiles = new[]
			{
				new FileDependency(interviewFilePath, FileDependencyType.Interview),
				new FileDependency(manifestFilePath, FileDependencyType.Manifest)
			};
			var translationMetadata = new TranslationMetadata(File.GetLastWriteTimeUtc(templateFilePath), translatedTemplate, generatedFiles);

			if ((_options & IncrementalTranslationOptions.WriteInterview) != 0 && !translationMetadata.HasErrors)
			{
				// The files are written in sequence, interview first. If the JavaScript write
				// throws, no manifest is written.
				await WriteInterviewJavaScriptAsync(interviewFilePath, translationMetadata.InterviewJavaScript).ConfigureAwait(false);
				await WriteTemplateManifestAsync(manifestFilePath, translationMetadata).ConfigureAwait(false);
			}
			return translationMetadata;
		}

		public static string GetInterviewFilePath(string templateFilePath, string generatedFilesPath, bool createFolder = true)
			=> GetGeneratedFilePath(templateFilePath, generatedFilesPath, Util.JAVASCRIPT_INTERVIEW_FILE_EXT, createFolder);

		public static string GetManifestFilePath(string templateFilePath, string generatedFilesPath, bool createFolder = true)
			=> GetGeneratedFilePath(templateFilePath, generatedFilesPath, Util.TEMPLATE_MANIFEST_EXT, createFolder);

		public static void WriteInterviewJavaScript(string interviewFilePath, string interviewJavaScript)
		{
			// A null script produces an empty file instead of throwing, and an existing file is
			// overwritten.
			File.WriteAllText(interviewFilePath, interviewJavaScript ?? string.Empty, new UTF8EncodingEx());
		}

		public static async Task WriteInterviewJavaScriptAsync(string interviewFilePath, string interviewJavaScript)
		{
			// Passing false for append truncates an existing file. Disposing the writer at the end
			// of the using block flushes what was written.
			using (var writer = new StreamWriter(interviewFilePath, false, new UTF8EncodingEx()))
			{
				await writer.WriteAsync(interviewJavaScript ?? string.Empty).ConfigureAwait(false);
			}
		}

		public static void WriteTemplateManifest(string manifestFilePath, TranslationMetadata translationMetadata)
		{
			TemplateManifestXmlSerializer.SerializeManifest(manifestFilePath, translationMetadata.ToTemplateManifest());
		}

		public static Task WriteTemplateManifestAsync(string manifestFilePath, TranslationMetadata translationMetadata)
		{
			return TemplateManifestXmlSerializer.SerializeManifestAsync(manifestFilePath, translationMetadata.ToTemplateManifest());
		}

		private static string GetGeneratedFilePath(string templateFilePath, string generatedFilesPath, string extension, bool createFolder)
		{
			if (createFolder)
			{
				Directory.CreateDirectory(generatedFilesPath);
			}
			// Only the template's file name is kept. For example, C:\t\Lease.docx with C:\gen
			// gives C:\gen\Lease.docx followed by the extension, so templates of the same name in
			// different folders share output paths. CreateDirectory does nothing when the folder
			// already exists.
			return Path.Combine(generatedFilesPath, Path.GetFileName(templateFilePath) + extension);
		}
	}
}
