/*
 * Converts TemplateManifest objects to and from XML, checking input against one embedded XSD that
 * the static constructor picks once from the Util.GetHDRegBool "Use Interview2" setting; the same
 * setting fixes the namespace written on output. Each public overload checks its arguments, opens
 * an XmlWriter or XmlReader over a stream, file path or text writer/reader with shared static
 * settings, and calls WriteManifest or ReadManifest or their async twins. Reading walks the
 * document forward-only, fills defaulted locals, and hands each section to a helper that stops on
 * that section's end tag. Mapping methods turn enum values into attribute strings and back.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using EvmeDex.Platform.Answers;

namespace EvmeDex.Platform.Parser.Manifest
{
	/// <summary>
	/// Holds no instance state: every field is static readonly and set once during type
	/// initialization, so all calls share the same name table, schema set and settings objects.
	/// </summary>
	public static class TemplateManifestXmlSerializer
	{
    /// <summary>
    /// Namespace and embedded-resource pair used when the "Use Interview2" setting is off; the
    /// resource name has to match the XSD's manifest resource name in this assembly exactly.
    /// </summary>
    private const string TemplateManifest2016NamespaceUri = "http://www.docvendor.example/schemas/template_manifest/2016";
    private const string TemplateManifest2016ResourceName = "EvmeDex.Platform.Parser.Schemas.TemplateManifest_2016.xsd";

    /// <summary>
    /// Namespace and embedded-resource pair used when the "Use Interview2" setting is on.
    /// </summary>
    private const string TemplateManifestV3NamespaceUri = "http://www.docvendor.example/schemas/template_manifest/v3";
    private const string TemplateManifestV3ResourceName = "EvmeDex.Platform.Parser.Schemas.TemplateManifest_v3.xsd";

		/// <summary>
		/// Passed to the readers through the reader settings, so names the parser reports come from
		/// the same table as the strings added below.
		/// </summary>
		private static readonly NameTable s_nameTable = new NameTable();

		/// <summary>
		/// Each name is added once; the writer uses these as local names and the reader compares
		/// LocalName and GetAttribute keys against them. Several serve more than one element:
		/// "type" appears on variable, dependency, dataSource and dataSourceField, and "fileName"
		/// on the root, dependency and file.
		/// </summary>
		private static readonly string s_templateManifestElem = s_nameTable.Add("templateManifest");
		/// <summary>
		/// Written as a plain attribute on the root to declare the target namespace as the default
		/// namespace.
		/// </summary>
		private static readonly string s_xmlnsAttr = s_nameTable.Add("xmlns");
		private static readonly string s_templateIdAttr = s_nameTable.Add("templateId");
		private static readonly string s_evmedexVersionAttr = s_nameTable.Add("evmedexVersion");
		private static readonly string s_fileNameAttr = s_nameTable.Add("fileName");
		private static readonly string s_effectiveCmpFileAttr = s_nameTable.Add("effectiveCmpFile");
		private static readonly string s_expirationDateAttr = s_nameTable.Add("expirationDate");
		private static readonly string s_warningDaysAttr = s_nameTable.Add("warningDays");
		private static readonly string s_extensionDaysAttr = s_nameTable.Add("extensionDays");
		private static readonly string s_targetInterviewVersionAttr = s_nameTable.Add("targetInterviewVersion");
		private static readonly string s_titleElem = s_nameTable.Add("title");
		private static readonly string s_descriptionElem = s_nameTable.Add("description");
		private static readonly string s_variablesElem = s_nameTable.Add("variables");
		private static readonly string s_variableElem = s_nameTable.Add("variable");
		private static readonly string s_nameAttr = s_nameTable.Add("name");
		private static readonly string s_dependenciesElem = s_nameTable.Add("dependencies");
		private static readonly string s_dependencyElem = s_nameTable.Add("dependency");
		private static readonly string s_typeAttr = s_nameTable.Add("type");
		private static readonly string s_additionalFilesElem = s_nameTable.Add("additionalFiles");
		private static readonly string s_fileElem = s_nameTable.Add("file");
		private static readonly string s_dataSourcesElem = s_nameTable.Add("dataSources");
		private static readonly string s_dataSourceElem = s_nameTable.Add("dataSource");
		private static readonly string s_idAttr = s_nameTable.Add("id");
		private static readonly string s_dataSourceFieldElem = s_nameTable.Add("dataSourceField");
		private static readonly string s_sourceNameAttr = s_nameTable.Add("sourceName");
		private static readonly string s_backfillAttr = s_nameTable.Add("backfill");
		private static readonly string s_isKeyAttr = s_nameTable.Add("isKey");

		/// <summary>
		/// Holds only the single schema chosen in the static constructor; both reader settings
		/// point at it.
		/// </summary>
		private static readonly XmlSchemaSet s_schemaSet;

		/// <summary>
		/// Sync and async settings differ only in Async; XmlReader async methods throw
		/// InvalidOperationException unless the reader was created with Async set, so each path
		/// must use its matching settings.
		/// </summary>
		private static readonly XmlReaderSettings s_readerSettings;
		private static readonly XmlReaderSettings s_readerSettingsAsync;
		/// <summary>
		/// Same sync/async pairing as the reader settings; XmlWriter async methods also require
		/// Async to be set.
		/// </summary>
		private static readonly XmlWriterSettings s_writerSettings;
		private static readonly XmlWriterSettings s_writerSettingsAsync;

		/// <summary>
		/// Set once during type initialization, so a later change to the setting is not picked up
		/// by this type while the process runs.
		/// </summary>
		private static readonly string s_targetTemplateManifestNamespaceUri;
		/// <summary>
		/// Also decides whether targetInterviewVersion is ever written, through
		/// IsTargetInterviewVersionSerializable.
		/// </summary>
		private static readonly bool   s_useInterview2;

		/// <summary>
		/// Any exception here, including a schema load failure, surfaces as a
		/// TypeInitializationException on first use of the class and leaves the type unusable
		/// afterwards.
		/// </summary>
		static TemplateManifestXmlSerializer()
		{
      // The default false selects the 2016 schema and namespace when the setting is absent.
      s_useInterview2 = Util.GetHDRegBool("Internal", "Use Interview2", false);

      // Resource and namespace are chosen from the same flag, so output is always written in the
      // namespace of the schema used to validate input.
      Stream xsdStream = s_useInterview2
        ? Assembly.GetExecutingAssembly().GetManifestResourceStream(TemplateManifestV3ResourceName)
        : Assembly.GetExecutingAssembly().GetManifestResourceStream(TemplateManifest2016ResourceName);

      s_targetTemplateManifestNamespaceUri = s_useInterview2
        ? TemplateManifestV3NamespaceUri
        : TemplateManifest2016NamespaceUri;

			// The callback throws for every validation event, warning or error, wrapping the
			// original exception under the TEMPLATE_MANIFEST_INVALID_XSD resource message.
			var schema = XmlSchema.Read(xsdStream, (s, e) => { throw new Exception(Properties.Resources.TEMPLATE_MANIFEST_INVALID_XSD, e.Exception); });
			s_schemaSet = new XmlSchemaSet();
			s_schemaSet.Add(schema);

			// With schema validation on and no ValidationEventHandler, a document that breaks the
			// XSD throws XmlSchemaValidationException while it is being read. Dropping comments,
			// processing instructions and whitespace means the read loops only meet elements, text
			// and end tags, which their NodeType checks rely on.
			s_readerSettings = new XmlReaderSettings
				{
					Async = false,
					ValidationType = ValidationType.Schema,
					Schemas = s_schemaSet,
					NameTable = s_nameTable,
					IgnoreComments = true,
					IgnoreProcessingInstructions = true,
					IgnoreWhitespace = true
				};
			// Cloned so both settings share the same schema set and name table, then switched to
			// async.
			s_readerSettingsAsync = s_readerSettings.Clone();
			s_readerSettingsAsync.Async = true;

			// Document conformance requires exactly one root element. CheckCharacters is off, so
			// the writer does not reject characters that are not allowed in XML. The Encoding here
			// applies to the stream and file overloads; a TextWriter keeps its own encoding.
			s_writerSettings = new XmlWriterSettings
				{
					Async = false,
					ConformanceLevel = ConformanceLevel.Document,
					CheckCharacters = false,
					Encoding = new UTF8EncodingEx()
				};
			s_writerSettingsAsync = s_writerSettings.Clone();
			s_writerSettingsAsync.Async = true;
		}

    #region Methods - Publicly Accessible Methods

    /// <summary>
    /// Disposing the XmlWriter flushes it but leaves the caller's stream open, since CloseOutput
    /// defaults to false; output starts at the stream's current position.
    /// </summary>
    public static void SerializeManifest(Stream outputStream, TemplateManifest manifest)
		{
			if (outputStream == null)
			{
				throw new ArgumentNullException(nameof(outputStream));
			}
			if (!outputStream.CanWrite)
			{
				throw new ArgumentException("Stream cannot be written to.", nameof(outputStream));
			}
			if (manifest == null)
			{
				throw new ArgumentNullException(nameof(manifest));
			}

			using (var writer = XmlWriter.Create(outputStream, s_writerSettings))
			{
				WriteManifest(writer, manifest);
			}
		}

		/// <summary>
		/// A null path gives ArgumentNullException; an empty or whitespace-only path gives
		/// ArgumentException. XmlWriter.Create creates or overwrites the file, and disposing the
		/// writer closes it.
		/// </summary>
		public static void SerializeManifest(string outputFilePath, TemplateManifest manifest)
		{
			if (outputFilePath == null)
			{
				throw new ArgumentNullException(nameof(outputFilePath));
			}
			if (string.IsNullOrWhiteSpace(outputFilePath))
			{
				throw new ArgumentException("Cannot be whitespace.", nameof(outputFilePath));
			}
			if (manifest == null)
			{
				throw new ArgumentNullException(nameof(manifest));
			}

			using (var writer = XmlWriter.Create(outputFilePath, s_writerSettings))
			{
				WriteManifest(writer, manifest);
			}
		}

		/// <summary>
		/// No capability check is possible for a TextWriter; the writer is left open after the
		/// XmlWriter is disposed.
		/// </summary>
		public static void SerializeManifest(TextWriter textWriter, TemplateManifest manifest)
		{
			if (textWriter == null)
			{
				throw new ArgumentNullException(nameof(textWriter));
			}
			if (manifest == null)
			{
				throw new ArgumentNullException(nameof(manifest));
			}

			using (var writer = XmlWriter.Create(textWriter, s_writerSettings))
			{
				WriteManifest(writer, manifest);
			}
		}

		/// <summary>
		/// Same argument checks as the synchronous stream overload, but uses the async writer
		/// settings that WriteManifestAsync needs.
		/// </summary>
		public static async Task SerializeManifestAsync(Stream outputStream, TemplateManifest manifest)
		{
			if (outputStream == null)
			{
				throw new ArgumentNullException(nameof(outputStream));
			}
			if (!outputStream.CanWrite)
			{
				throw new ArgumentException("Stream cannot be written to.", nameof(outputStream));
			}
			if (manifest == null)
			{
				throw new ArgumentNullException(nameof(manifest));
			}

			using (var writer = XmlWriter.Create(outputStream, s_writerSettingsAsync))
			{
				await WriteManifestAsync(writer, manifest).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Same path checks as the synchronous file overload; the file is created with the async
		/// writer settings.
		/// </summary>
		public static async Task SerializeManifestAsync(string outputFilePath, TemplateManifest manifest)
		{
			if (outputFilePath == null)
			{
				throw new ArgumentNullException(nameof(outputFilePath));
			}
			if (string.IsNullOrWhiteSpace(outputFilePath))
			{
				throw new ArgumentException("Cannot be whitespace.", nameof(outputFilePath));
			}
			if (manifest == null)
			{
				throw new ArgumentNullException(nameof(manifest));
			}

			using (var writer = XmlWriter.Create(outputFilePath, s_writerSettingsAsync))
			{
				await WriteManifestAsync(writer, manifest).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Same checks as the synchronous TextWriter overload; only the writer settings differ.
		/// </summary>
		public static async Task SerializeManifestAsync(TextWriter textWriter, TemplateManifest manifest)
		{
			if (textWriter == null)
			{
				throw new ArgumentNullException(nameof(textWriter));
			}
			if (manifest == null)
			{
				throw new ArgumentNullException(nameof(manifest));
			}

			using (var writer = XmlWriter.Create(textWriter, s_writerSettingsAsync))
			{
				await WriteManifestAsync(writer, manifest).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// readFlags chooses which collections are parsed; sections whose flag is missing are
		/// skipped and come back empty. Schema errors throw while reading, and the stream is left
		/// open when the reader is disposed.
		/// </summary>
		public static TemplateManifest DeserializeManifest(Stream inputStream, ManifestReadFlags readFlags)
		{
			if (inputStream == null)
			{
				throw new ArgumentNullException(nameof(inputStream));
			}
			if (!inputStream.CanRead)
			{
				throw new ArgumentException("Stream cannot be read from.", nameof(inputStream));
			}

			using (var reader = XmlReader.Create(inputStream, s_readerSettings))
			{
				return ReadManifest(reader, readFlags);
			}
		}

		/// <summary>
		/// Unlike the path overload of SerializeManifest, an empty string throws
		/// ArgumentNullException here. Only a whitespace-only path such as "  " reaches the second
		/// check and gets ArgumentException.
		/// </summary>
		public static TemplateManifest DeserializeManifest(string inputFilePath, ManifestReadFlags readFlags)
		{
			if (string.IsNullOrEmpty(inputFilePath))
			{
				throw new ArgumentNullException(nameof(inputFilePath));
			}
			if (string.IsNullOrWhiteSpace(inputFilePath))
			{
				throw new ArgumentException("Cannot be whitespace.", nameof(inputFilePath));
			}

			using (var reader = XmlReader.Create(inputFilePath, s_readerSettings))
			{
				return ReadManifest(reader, readFlags);
			}
		}

		/// <summary>
		/// The reader validates and parses exactly as the stream overload does; the TextReader is
		/// left open afterwards.
		/// </summary>
		public static TemplateManifest DeserializeManifest(TextReader textReader, ManifestReadFlags readFlags)
		{
			if (textReader == null)
			{
				throw new ArgumentNullException(nameof(textReader));
			}

			using (var reader = XmlReader.Create(textReader, s_readerSettings))
			{
				return ReadManifest(reader, readFlags);
			}
		}

		/// <summary>
		/// Uses the async reader settings so that ReadManifestAsync can call ReadAsync and
		/// SkipAsync.
		/// </summary>
		public static async Task<TemplateManifest> DeserializeManifestAsync(Stream inputStream, ManifestReadFlags readFlags)
		{
			if (inputStream == null)
			{
				throw new ArgumentNullException(nameof(inputStream));
			}
			if (!inputStream.CanRead)
			{
				throw new ArgumentException("Stream cannot be read from.", nameof(inputStream));
			}

			using (var reader = XmlReader.Create(inputStream, s_readerSettingsAsync))
			{
				return await ReadManifestAsync(reader, readFlags).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Same path checks as the synchronous file overload, including ArgumentNullException for
		/// an empty string.
		/// </summary>
		public static async Task<TemplateManifest> DeserializeManifestAsync(string inputFilePath, ManifestReadFlags readFlags)
		{
			if (string.IsNullOrEmpty(inputFilePath))
			{
				throw new ArgumentNullException(nameof(inputFilePath));
			}
			if (string.IsNullOrWhiteSpace(inputFilePath))
			{
				throw new ArgumentException("Cannot be whitespace.", nameof(inputFilePath));
			}

			using (var reader = XmlReader.Create(inputFilePath, s_readerSettingsAsync))
			{
				return await ReadManifestAsync(reader, readFlags).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// TextReader counterpart of the async stream overload.
		/// </summary>
		public static async Task<TemplateManifest> DeserializeManifestAsync(TextReader textReader, ManifestReadFlags readFlags)
		{
			if (textReader == null)
			{
				throw new ArgumentNullException(nameof(textReader));
			}

			using (var reader = XmlReader.Create(textReader, s_readerSettingsAsync))
			{
				return await ReadManifestAsync(reader, readFlags).ConfigureAwait(false);
			}
		}

    #endregion

    #region Methods - Not Publicly Accessible

    /// <summary>
    /// Writes the root attributes first and then title, description, variables, dependencies,
    /// additionalFiles and dataSources in that fixed order. Empty values and empty collections are
    /// left out rather than written as empty elements. Output read back is validated against the
    /// same XSD, so this order has to stay valid for that schema.
    /// </summary>
    private static void WriteManifest(XmlWriter writer, TemplateManifest manifest)
		{
			// Emits the XML declaration, whose encoding follows the writer's output.
			writer.WriteStartDocument();
			// Child elements are started without a namespace argument, so they take the default
			// namespace in scope from the root.
			writer.WriteStartElement(s_templateManifestElem, s_targetTemplateManifestNamespaceUri);
			writer.WriteAttributeString(s_xmlnsAttr, s_targetTemplateManifestNamespaceUri);

			// Written as given; templateId, fileName and effectiveCmpFile are always written,
			// while the optional attributes below depend on the manifest's values.
			writer.WriteAttributeString(s_templateIdAttr, manifest.TemplateId);
			// A fixed literal rather than a value from the manifest; ReadManifest returns whatever
			// value the file carries.
			writer.WriteAttributeString(s_evmedexVersionAttr, "12.0.0.0");
			// Path.GetFileName keeps only the last segment, so a template at "C:\t\a.docx" is
			// written as "a.docx" and reads back without its directory.
			writer.WriteAttributeString(s_fileNameAttr, Path.GetFileName(manifest.TemplateFileName));
			writer.WriteAttributeString(s_effectiveCmpFileAttr, Path.GetFileName(manifest.EffectiveCmpFileName));
			// Warning and extension days are written only together with an expiration date;
			// without one they are dropped even if set.
			if (manifest.ExpirationDate != null)
			{
				writer.WriteAttributeString(s_expirationDateAttr, Util.DateToXmlDateString(manifest.ExpirationDate));

				// Only positive counts are written: a WarningDays of 0 or -3 is omitted and reads
				// back as 0, the reader's default.
				if (manifest.WarningDays != null && manifest.WarningDays.Value > 0)
				{
					writer.WriteAttributeString(s_warningDaysAttr, System.Xml.XmlConvert.ToString(manifest.WarningDays.Value));
				}

				if (manifest.ExtensionDays != null && manifest.ExtensionDays.Value > 0)
				{
					writer.WriteAttributeString(s_extensionDaysAttr, System.Xml.XmlConvert.ToString(manifest.ExtensionDays.Value));
				}
			}

			// Written only when the Interview2 setting is on and the version is non-empty.
			if (IsTargetInterviewVersionSerializable(manifest))
			{
				writer.WriteAttributeString(s_targetInterviewVersionAttr, manifest.TargetInterviewVersion);
			}

			// Trimmed before the test, so a whitespace-only title is omitted and reads back as an
			// empty string.
			string title = manifest.Title?.Trim();
			if (!string.IsNullOrEmpty(title))
			{
				writer.WriteStartElement(s_titleElem);
				writer.WriteString(title);
				writer.WriteEndElement();
			}

			string description = manifest.Description?.Trim();
			if (!string.IsNullOrEmpty(description))
			{
				writer.WriteStartElement(s_descriptionElem);
				writer.WriteString(description);
				writer.WriteEndElement();
			}

			// An empty collection writes no wrapper element at all; the reader returns an empty
			// sequence either way.
			if (manifest.VariableDependencies.Any())
			{
				writer.WriteStartElement(s_variablesElem);
				foreach (var variable in manifest.VariableDependencies)
				{
					writer.WriteStartElement(s_variableElem);
					writer.WriteAttributeString(s_nameAttr, variable.Name);
					// Types without a string of their own are written as "none" instead of
					// throwing.
					writer.WriteAttributeString(s_typeAttr, VariableTypeToAttributeType(variable.Type));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			if (manifest.FileDependencies.Any())
			{
				writer.WriteStartElement(s_dependenciesElem);
				foreach (var dependency in manifest.FileDependencies)
				{
					writer.WriteStartElement(s_dependencyElem);
					writer.WriteAttributeString(s_fileNameAttr, dependency.FileName);
					// Throws for any dependency type without a case in
					// DependencyTypeToAttributeType, after earlier parts of the document may
					// already have been written.
					writer.WriteAttributeString(s_typeAttr, DependencyTypeToAttributeType(dependency.DependencyType));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			// Only fileName is stored for additional files; the reader gives every entry the
			// AdditionalFile type.
			if (manifest.AdditionalFiles.Any())
			{
				writer.WriteStartElement(s_additionalFilesElem);
				foreach (var additionalFile in manifest.AdditionalFiles)
				{
					writer.WriteStartElement(s_fileElem);
					writer.WriteAttributeString(s_fileNameAttr, additionalFile.FileName);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			// Each dataSource element nests one dataSourceField child per field, in the order
			// GetFields returns them.
			if (manifest.DataSourceDependencies.Any())
			{
				writer.WriteStartElement(s_dataSourcesElem);
				foreach (var dataSource in manifest.DataSourceDependencies)
				{
					writer.WriteStartElement(s_dataSourceElem);
					writer.WriteAttributeString(s_idAttr, dataSource.Id);
					writer.WriteAttributeString(s_nameAttr, dataSource.Name);
					writer.WriteAttributeString(s_typeAttr, DataSourceTypeToAttributeType(dataSource.Type));
					foreach (var dataSourceField in dataSource.GetFields())
					{
						writer.WriteStartElement(s_dataSourceFieldElem);
						writer.WriteAttributeString(s_sourceNameAttr, dataSourceField.Name);
						writer.WriteAttributeString(s_typeAttr, DataSourceFieldTypeToAttributeType(dataSourceField.ValType));
						writer.WriteAttributeString(s_backfillAttr, BackfillTypeToAttributeType(dataSourceField.BackfillType));
						// isKey is written only when true; when it is absent the reader uses
						// false, so false round-trips without the attribute.
						if (dataSourceField.IsKey)
						{
							writer.WriteAttributeString(s_isKeyAttr, "true");
						}
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			// WriteEndDocument closes any elements still open, and Flush pushes buffered output
			// before the caller's using block disposes the writer.
			writer.WriteEndDocument();
			writer.Flush();
		}

		/// <summary>
		/// Produces the same document as WriteManifest step for step, using the
		/// prefix/localName/namespace overloads with null prefix and namespace; the two methods
		/// must be kept in step.
		/// </summary>
		private static async Task WriteManifestAsync(XmlWriter writer, TemplateManifest manifest)
		{
			await writer.WriteStartDocumentAsync().ConfigureAwait(false);
			await writer.WriteStartElementAsync(null, s_templateManifestElem, s_targetTemplateManifestNamespaceUri).ConfigureAwait(false);
			// Declares the default namespace explicitly, as WriteManifest does.
			await writer.WriteAttributeStringAsync(null, s_xmlnsAttr, null, s_targetTemplateManifestNamespaceUri).ConfigureAwait(false);

			await writer.WriteAttributeStringAsync(null, s_templateIdAttr, null, manifest.TemplateId).ConfigureAwait(false);
			await writer.WriteAttributeStringAsync(null, s_evmedexVersionAttr, null, "12.0.0.0").ConfigureAwait(false);
			await writer.WriteAttributeStringAsync(null, s_fileNameAttr, null, Path.GetFileName(manifest.TemplateFileName)).ConfigureAwait(false);
			await writer.WriteAttributeStringAsync(null, s_effectiveCmpFileAttr, null, Path.GetFileName(manifest.EffectiveCmpFileName)).ConfigureAwait(false);
			// Same rule as the synchronous writer: the day counts depend on an expiration date and
			// are written only when positive.
			if (manifest.ExpirationDate != null)
			{
				await writer.WriteAttributeStringAsync(null, s_expirationDateAttr, null, Util.DateToXmlDateString(manifest.ExpirationDate)).ConfigureAwait(false);

				if (manifest.WarningDays != null && manifest.WarningDays.Value > 0)
				{
					await writer.WriteAttributeStringAsync(null, s_warningDaysAttr, null, XmlConvert.ToString(manifest.WarningDays.Value)).ConfigureAwait(false);
				}

				if (manifest.ExtensionDays != null && manifest.ExtensionDays.Value > 0)
				{
					await writer.WriteAttributeStringAsync(null, s_extensionDaysAttr, null, XmlConvert.ToString(manifest.ExtensionDays.Value)).ConfigureAwait(false);
				}
			}

			// Gated by the same check as the synchronous writer.
			if (IsTargetInterviewVersionSerializable(manifest))
			{
				await writer.WriteAttributeStringAsync(null, s_targetInterviewVersionAttr, null, manifest.TargetInterviewVersion).ConfigureAwait(false);
			}

			// Trimmed and omitted when empty, as in WriteManifest.
			string title = manifest.Title?.Trim();
			if (!string.IsNullOrEmpty(title))
			{
				await writer.WriteStartElementAsync(null, s_titleElem, null).ConfigureAwait(false);
				await writer.WriteStringAsync(title).ConfigureAwait(false);
				await writer.WriteEndElementAsync().ConfigureAwait(false);
			}

			string description = manifest.Description?.Trim();
			if (!string.IsNullOrEmpty(description))
			{
				await writer.WriteStartElementAsync(null, s_descriptionElem, null).ConfigureAwait(false);
				await writer.WriteStringAsync(description).ConfigureAwait(false);
				await writer.WriteEndElementAsync().ConfigureAwait(false);
			}

			// Empty collections write no wrapper element, matching WriteManifest.
			if (manifest.VariableDependencies.Any())
			{
				await writer.WriteStartElementAsync(null, s_variablesElem, null).ConfigureAwait(false);
				foreach (VariableDependency variable in manifest.VariableDependencies)
				{
					await writer.WriteStartElementAsync(null, s_variableElem, null).ConfigureAwait(false);
					await writer.WriteAttributeStringAsync(null, s_nameAttr, null, variable.Name).ConfigureAwait(false);
					await writer.WriteAttributeStringAsync(null, s_typeAttr, null, VariableTypeToAttributeType(variable.Type)).ConfigureAwait(false);
					await writer.WriteEndElementAsync().ConfigureAwait(false);
				}
				await writer.WriteEndElementAsync().ConfigureAwait(false);
			}

			if (manifest.FileDependencies.Any())
			{
				await writer.WriteStartElementAsync(null, s_dependenciesElem, null).ConfigureAwait(false);
				foreach (FileDependency dependency in manifest.FileDependencies)
				{
					await writer.WriteStartElementAsync(null, s_dependencyElem, null).ConfigureAwait(false);
					await writer.WriteAttributeStringAsync(null, s_fileNameAttr, null, dependency.FileName).ConfigureAwait(false);
					await writer.WriteAttributeStringAsync(null, s_typeAttr, null, DependencyTypeToAttributeType(dependency.DependencyType)).ConfigureAwait(false);
					await writer.WriteEndElementAsync().ConfigureAwait(false);
				}
				await writer.WriteEndElementAsync().ConfigureAwait(false);
			}

			// Additional files carry only a fileName attribute here as well.
			if (manifest.AdditionalFiles.Any())
			{
				await writer.WriteStartElementAsync(null, s_additionalFilesElem, null).ConfigureAwait(false);
				foreach (FileDependency dependency in manifest.AdditionalFiles)
				{
					await writer.WriteStartElementAsync(null, s_fileElem, null).ConfigureAwait(false);
					await writer.WriteAttributeStringAsync(null, s_fileNameAttr, null, dependency.FileName).ConfigureAwait(false);
					await writer.WriteEndElementAsync().ConfigureAwait(false);
				}
				await writer.WriteEndElementAsync().ConfigureAwait(false);
			}

			if (manifest.DataSourceDependencies.Any())
			{
				await writer.WriteStartElementAsync(null, s_dataSourcesElem, null).ConfigureAwait(false);
				foreach (DataSource dataSource in manifest.DataSourceDependencies)
				{
					await writer.WriteStartElementAsync(null, s_dataSourceElem, null).ConfigureAwait(false);
					await writer.WriteAttributeStringAsync(null, s_idAttr, null, dataSource.Id).ConfigureAwait(false);
					await writer.WriteAttributeStringAsync(null, s_nameAttr, null, dataSource.Name).ConfigureAwait(false);
					await writer.WriteAttributeStringAsync(null, s_typeAttr, null, DataSourceTypeToAttributeType(dataSource.Type)).ConfigureAwait(false);
					// Fields are written in GetFields order; isKey appears only when true.
					foreach (DataSourceField dataSourceField in dataSource.GetFields())
					{
						await writer.WriteStartElementAsync(null, s_dataSourceFieldElem, null).ConfigureAwait(false);
						await writer.WriteAttributeStringAsync(null, s_sourceNameAttr, null, dataSourceField.Name).ConfigureAwait(false);
						await writer.WriteAttributeStringAsync(null, s_typeAttr, null, DataSourceFieldTypeToAttributeType(dataSourceField.ValType)).ConfigureAwait(false);
						await writer.WriteAttributeStringAsync(null, s_backfillAttr, null, BackfillTypeToAttributeType(dataSourceField.BackfillType)).ConfigureAwait(false);
						if (dataSourceField.IsKey)
						{
							await writer.WriteAttributeStringAsync(null, s_isKeyAttr, null, "true").ConfigureAwait(false);
						}
						await writer.WriteEndElementAsync().ConfigureAwait(false);
					}
					await writer.WriteEndElementAsync().ConfigureAwait(false);
				}
				await writer.WriteEndElementAsync().ConfigureAwait(false);
			}

			// Ends any open elements and flushes before the caller disposes the writer.
			await writer.WriteEndDocumentAsync().ConfigureAwait(false);
			await writer.FlushAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Any ValType without a case, including None, maps to "none"; ReadVariable turns "none"
		/// and any other unknown string back into ValType.None, so None round-trips.
		/// </summary>
		private static string VariableTypeToAttributeType(ValType variableType)
		{
			switch (variableType)
			{
				case ValType.Text:
					return "text";
				case ValType.Number:
					return "number";
				case ValType.Date:
					return "date";
				case ValType.TrueFalse:
					return "trueFalse";
				case ValType.MultipleChoice:
					return "multipleChoice";
				case ValType.Record:
					return "record";
				case ValType.TextList:
					return "textList";
				case ValType.NumberList:
					return "numberList";
				case ValType.DateList:
					return "dateList";
				case ValType.TrueFalseList:
					return "trueFalseList";
				case ValType.RecordList:
					return "recordList";
        case ValType.Image:
          return "image";
				default:
					return "none";
			}
		}

		/// <summary>
		/// Throws a plain Exception for every type without a case. ReadDependency recognizes
		/// clauseInsert, clauseLibraryInsert, publisherMapFile and userMapFile, which have no case
		/// here, so dependencies of those types fall to the default and throw when written.
		/// </summary>
		private static string DependencyTypeToAttributeType(FileDependencyType dependencyType)
		{
			switch (dependencyType)
			{
				case FileDependencyType.ConfigFile:
					return "configFile";
				case FileDependencyType.BaseCmpFile:
					return "baseCmpFile";
				case FileDependencyType.PointedToCmpFile:
					return "pointedToCmpFile";
				case FileDependencyType.TemplateInsert:
					return "templateInsert";
				case FileDependencyType.ImageInsert:
					return "imageInsert";
				case FileDependencyType.InterviewImage:
					return "interviewImage";
				case FileDependencyType.Assemble:
					return "assemble";
				case FileDependencyType.AssembleWithInterview:
					return "assembleWithInterview";
				case FileDependencyType.AdditionalTemplate:
					return "additionalTemplate";
				default:
					throw new Exception("Encountered an invalid template dependency type while writing a template manifest.");
			}
		}

		/// <summary>
		/// Covers the same four strings that ReadDataSources accepts; any other value throws.
		/// </summary>
		private static string DataSourceTypeToAttributeType(DataSourceType dataSourceType)
		{
			switch (dataSourceType)
			{
				case DataSourceType.CurrentAnswerFile:
					return "currentAnswerFile";
				case DataSourceType.AnswerFile:
					return "answerFile";
				case DataSourceType.DatabaseComponent:
					return "databaseComponent";
				case DataSourceType.Custom:
					return "custom";
				default:
					throw new Exception("Encountered an invalid data source type while writing a template manifest.");
			}
		}

		/// <summary>
		/// Only the four scalar types are allowed for data source fields, matching
		/// ReadDataSourceField; list, record or image types throw.
		/// </summary>
		private static string DataSourceFieldTypeToAttributeType(ValType valueType)
		{
			switch (valueType)
			{
				case ValType.Text:
					return "text";
				case ValType.Number:
					return "number";
				case ValType.Date:
					return "date";
				case ValType.TrueFalse:
					return "trueFalse";
				default:
					throw new Exception("Encountered an invalid data source field type while writing a template manifest.");
			}
		}

		/// <summary>
		/// Throws InvalidOperationException, whereas the other mapping methods throw a plain
		/// Exception for an unknown value.
		/// </summary>
		private static string BackfillTypeToAttributeType(BackfillType backfillType)
		{
			switch (backfillType)
			{
				case BackfillType.BackfillNever:
					return "never";
				case BackfillType.BackfillAlways:
					return "always";
				case BackfillType.BackfillPrompt:
					return "prompt";
				case BackfillType.BackfillDoNotAllow:
					return "doNotAllow";
				default:
					throw new InvalidOperationException("Encountered an invalid backfill type while writing a template manifest.");
			}
		}

		/// <summary>
		/// Starts every value at a default (empty strings, zero days, empty collections) and walks
		/// the whole document forward. Branches that consume their node and leave the reader on the
		/// next one use continue; the others fall through to the Read at the bottom. The result is
		/// built only after the loop ends.
		/// </summary>
		private static TemplateManifest ReadManifest(XmlReader reader, ManifestReadFlags readFlags)
		{
			string evmeDexVersion = string.Empty;
			string templateId = string.Empty;
			string templateFileName = string.Empty;
			string effectiveCmpFileName = string.Empty;
			DateTime? expirationDate = null;
			int warningDays = 0;
			int extensionDays = 0;
			string title = string.Empty;
			string description = string.Empty;
			string targetInterviewVersion = string.Empty;
			IEnumerable<VariableDependency> variables = Enumerable.Empty<VariableDependency>();
			IEnumerable<FileDependency> dependencies = Enumerable.Empty<FileDependency>();
			IEnumerable<FileDependency> additionalFiles = Enumerable.Empty<FileDependency>();
			IEnumerable<DataSource> dataSources = Enumerable.Empty<DataSource>();

			// The loop ends at end of input, or when Read reports there is nothing more to read.
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					// Attributes are read while the reader sits on the root start tag; the branch
					// then falls through to Read, which steps into the first child.
					if (reader.LocalName == s_templateManifestElem)
					{
						// GetAttribute returns null for an absent attribute. Once the root is
						// seen, a missing templateId, fileName, effectiveCmpFile or
						// evmedexVersion becomes null, not the empty default.
						evmeDexVersion = reader.GetAttribute(s_evmedexVersionAttr);
						templateId = reader.GetAttribute(s_templateIdAttr);
						templateFileName = reader.GetAttribute(s_fileNameAttr);
						effectiveCmpFileName = reader.GetAttribute(s_effectiveCmpFileAttr);

						String strDate = reader.GetAttribute(s_expirationDateAttr);
						if (strDate != null)
						{
							// Local mode converts a value that carries an offset to local clock
							// time, and treats a value without one as already local.
							expirationDate = XmlConvert.ToDateTime(strDate, XmlDateTimeSerializationMode.Local);

							// Days are parsed only when an expiration date exists, mirroring the
							// writer. strDate is reused for each attribute, and XmlConvert.ToInt32
							// throws FormatException on a non-integer value.
							strDate = reader.GetAttribute(s_warningDaysAttr);
							if (strDate != null)
							{
								warningDays = XmlConvert.ToInt32(strDate);
							}

							strDate = reader.GetAttribute(s_extensionDaysAttr);
							if (strDate != null)
							{
								extensionDays = XmlConvert.ToInt32(strDate);
							}
						}

            // Read whenever present, whatever the Interview2 setting, and trimmed.
            string targetInterviewVersionAttr = reader.GetAttribute(s_targetInterviewVersionAttr);
            if (targetInterviewVersionAttr != null)
            {
              targetInterviewVersion = targetInterviewVersionAttr.Trim();
            }
          }
					else if (reader.LocalName == s_titleElem)
					{
						// ReadElementContentAsString leaves the reader on the node after </title>.
						// The continue stops an extra Read from stepping past that node; without
						// it, in "<title>A</title><description>B</description>" the description
						// start tag would be skipped.
						string elemValue = reader.ReadElementContentAsString();
						if (elemValue != null)
						{
							title = elemValue.Trim();
						}
						continue;
					}
					else if (reader.LocalName == s_descriptionElem)
					{
						// Same consumption rule as the title branch: the reader already sits on
						// the next node.
						string elemValue = reader.ReadElementContentAsString();
						if (elemValue != null)
						{
							description = elemValue.Trim();
						}
						continue;
					}
					else if (reader.LocalName == s_variablesElem && !reader.IsEmptyElement)
					{
						// The test requires every bit of ReadVariables to be set in readFlags.
						if ((readFlags & ManifestReadFlags.ReadVariables) == ManifestReadFlags.ReadVariables)
						{
							// The helper returns with the reader on </variables>, and the Read at
							// the bottom of the loop moves past it.
							variables = ReadVariables(reader);
						}
						else
						{
							// Skip moves to the node after </variables>, so continue keeps the
							// loop from passing over that node.
							reader.Skip();
							continue;
						}
					}
					else if (reader.LocalName == s_dependenciesElem && !reader.IsEmptyElement)
					{
						if ((readFlags & ManifestReadFlags.ReadDependencies) == ManifestReadFlags.ReadDependencies)
						{
							// Returns on </dependencies>; the Read below moves past it.
							dependencies = ReadDependencies(reader);
						}
						else
						{
							reader.Skip();
							continue;
						}
					}
					else if (reader.LocalName == s_additionalFilesElem && !reader.IsEmptyElement)
					{
						if ((readFlags & ManifestReadFlags.ReadAdditionalFiles) == ManifestReadFlags.ReadAdditionalFiles)
						{
							// Returns on </additionalFiles>; the Read below moves past it.
							additionalFiles = ReadAdditionalFiles(reader);
						}
						else
						{
							reader.Skip();
							continue;
						}
					}
					else if (reader.LocalName == s_dataSourcesElem && !reader.IsEmptyElement)
					{
						if ((readFlags & ManifestReadFlags.ReadDataSources) == ManifestReadFlags.ReadDataSources)
						{
							// Returns on </dataSources>; the Read below moves past it.
							dataSources = ReadDataSources(reader);
						}
						else
						{
							reader.Skip();
							continue;
						}
					}
				}
				// Read returns false at end of input, which ends the loop even if EOF is not yet
				// set.
				if (!reader.Read())
				{
					break;
				}
			}

			// Arguments follow the TemplateManifest constructor's order; the version comes first
			// and targetInterviewVersion last.
			return new TemplateManifest(evmeDexVersion, templateId, templateFileName, effectiveCmpFileName, title, description, expirationDate, warningDays, extensionDays, variables, dependencies, additionalFiles, dataSources, targetInterviewVersion);
		}

		/// <summary>
		/// Called with the reader on the non-empty &lt;variables&gt; start tag. The first pass sees
		/// that tag, which is not "variable", and reads inward. Because every &lt;variable&gt; is
		/// consumed whole, the first EndElement met is &lt;/variables&gt;, where the method stops
		/// without moving on. The HashSet drops entries that VariableDependency's equality treats
		/// as duplicates.
		/// </summary>
		private static IEnumerable<VariableDependency> ReadVariables(XmlReader reader)
		{
			var variables = new HashSet<VariableDependency>();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == s_variableElem)
					{
						// Captured before moving on; ReadVariable only calls GetAttribute, so the
						// reader is still on the variable element afterwards.
						bool isEmptyElem = reader.IsEmptyElement;

						variables.Add(ReadVariable(reader));

						// An empty <variable/> has no end tag, so one Read reaches the next
						// sibling or </variables>.
						if (isEmptyElem)
						{
							if (!reader.Read())
							{
								break;
							}
							continue;
						}

						// Skip passes over any children and the end tag of a non-empty variable
						// element, so nested content is ignored.
						reader.Skip();
						continue;
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					// The reader is left on the closing wrapper tag; the caller's Read advances
					// past it.
					break;
				}
				if (!reader.Read())
				{
					break;
				}
			}

			return variables;
		}

		/// <summary>
		/// Same traversal as ReadVariables, for &lt;dependency&gt; elements; an unknown type string
		/// becomes NoDependency rather than an error.
		/// </summary>
		private static IEnumerable<FileDependency> ReadDependencies(XmlReader reader)
		{
			var dependencies = new HashSet<FileDependency>();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == s_dependencyElem)
					{
						bool isEmptyElem = reader.IsEmptyElement;

						dependencies.Add(ReadDependency(reader));

						if (isEmptyElem)
						{
							if (!reader.Read())
							{
								break;
							}
							continue;
						}

						reader.Skip();
						continue;
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
				if (!reader.Read())
				{
					break;
				}
			}

			return dependencies;
		}

		/// <summary>
		/// Same traversal as ReadVariables. Each file gets the AdditionalFile type; if fileName is
		/// absent, GetAttribute returns null and that null becomes the dependency's file name.
		/// </summary>
		private static IEnumerable<FileDependency> ReadAdditionalFiles(XmlReader reader)
		{
			var additionalFiles = new HashSet<FileDependency>();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == s_fileElem)
					{
						bool isEmptyElem = reader.IsEmptyElement;

						String elemValue = reader.GetAttribute(s_fileNameAttr);

						var fileDependency = new FileDependency(elemValue, FileDependencyType.AdditionalFile);
						additionalFiles.Add(fileDependency);

						if (isEmptyElem)
						{
							if (!reader.Read())
							{
								break;
							}
							continue;
						}

						reader.Skip();
						continue;
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
				if (!reader.Read())
				{
					break;
				}
			}

			return additionalFiles;
		}

		/// <summary>
		/// Unlike its sibling helpers, the matching branch here does not continue.
		/// ReadDataSourceFields leaves the reader on &lt;/dataSource&gt;, or the reader stays on an
		/// empty &lt;dataSource/&gt;, and the Read at the bottom moves past either one.
		/// </summary>
		private static IEnumerable<DataSource> ReadDataSources(XmlReader reader)
		{
			var dataSources = new HashSet<DataSource>();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == s_dataSourceElem)
					{
						// id and name have to be read now, before ReadDataSourceFields moves the
						// reader off the dataSource element.
						String id = reader.GetAttribute(s_idAttr);
						String name = reader.GetAttribute(s_nameAttr);
						DataSourceType dataSourceType;
						// A missing type attribute gives null, which matches no case, so it throws
						// InvalidDataException just like an unknown string.
						switch(reader.GetAttribute(s_typeAttr))
						{
							case "currentAnswerFile":
								dataSourceType = DataSourceType.CurrentAnswerFile;
								break;
							case "answerFile":
								dataSourceType = DataSourceType.AnswerFile;
								break;
							case "databaseComponent":
								dataSourceType = DataSourceType.DatabaseComponent;
								break;
							case "custom":
								dataSourceType = DataSourceType.Custom;
								break;
							default:
								throw new InvalidDataException("Invalid data source type '" + reader.GetAttribute(s_typeAttr) + "'.");
						}
						// Arguments are evaluated left to right, so IsEmptyElement is tested while
						// the reader is still on the dataSource start tag.
						dataSources.Add(new DataSource(id, name, dataSourceType, reader.IsEmptyElement ? Enumerable.Empty<DataSourceField>() : ReadDataSourceFields(reader)));
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
				if (!reader.Read())
				{
					break;
				}
			}

			return dataSources;
		}

		/// <summary>
		/// Uses a List, so fields keep document order and duplicates are kept. The first pass sees
		/// the enclosing &lt;dataSource&gt; tag, which does not match, and reads inward; the method
		/// stops on &lt;/dataSource&gt;.
		/// </summary>
		private static IEnumerable<DataSourceField> ReadDataSourceFields(XmlReader reader)
		{
			var dataSourceFields = new List<DataSourceField>();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == s_dataSourceFieldElem)
					{
						bool isEmptyElem = reader.IsEmptyElement;

						dataSourceFields.Add(ReadDataSourceField(reader));

						if (isEmptyElem)
						{
							if (!reader.Read())
							{
								break;
							}
							continue;
						}

						reader.Skip();
						continue;
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
				if (!reader.Read())
				{
					break;
				}
			}

			return dataSourceFields;
		}

		/// <summary>
		/// Mirrors ReadManifest step for step, using the async reader calls. ReadVariable,
		/// ReadDependency and ReadDataSourceField stay synchronous because they only call
		/// GetAttribute and never move the reader.
		/// </summary>
		private static async Task<TemplateManifest> ReadManifestAsync(XmlReader reader, ManifestReadFlags readFlags)
		{
			string evmeDexVersion = string.Empty;
			string templateId = string.Empty;
			string templateFileName = string.Empty;
			string effectiveCmpFileName = string.Empty;
			DateTime? expirationDate = null;
			int warningDays = 0;
			int extensionDays = 0;
			string title = string.Empty;
			string description = string.Empty;
			string targetInterviewVersion = string.Empty;
			IEnumerable<VariableDependency> variables = Enumerable.Empty<VariableDependency>();
			IEnumerable<FileDependency> dependencies = Enumerable.Empty<FileDependency>();
			IEnumerable<FileDependency> additionalFiles = Enumerable.Empty<FileDependency>();
			IEnumerable<DataSource> dataSources = Enumerable.Empty<DataSource>();

			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					// Attribute handling matches the synchronous reader, including null for
					// missing required attributes and day counts parsed only after an expiration
					// date.
					if (reader.LocalName == s_templateManifestElem)
					{
						evmeDexVersion = reader.GetAttribute(s_evmedexVersionAttr);
						templateId = reader.GetAttribute(s_templateIdAttr);
						templateFileName = reader.GetAttribute(s_fileNameAttr);
						effectiveCmpFileName = reader.GetAttribute(s_effectiveCmpFileAttr);

						String strDate = reader.GetAttribute(s_expirationDateAttr);
						if (strDate != null)
						{
							expirationDate = XmlConvert.ToDateTime(strDate, XmlDateTimeSerializationMode.Local);

							strDate = reader.GetAttribute(s_warningDaysAttr);
							if (strDate != null)
							{
								warningDays = XmlConvert.ToInt32(strDate);
							}

							strDate = reader.GetAttribute(s_extensionDaysAttr);
							if (strDate != null)
							{
								extensionDays = XmlConvert.ToInt32(strDate);
							}
						}

            string targetInterviewVersionAttr = reader.GetAttribute(s_targetInterviewVersionAttr);
            if (targetInterviewVersionAttr != null)
            {
              targetInterviewVersion = targetInterviewVersionAttr.Trim();
            }
          }
					else if (reader.LocalName == s_titleElem)
					{
						// Consumes the element and leaves the reader on the next node, so continue
						// skips the trailing ReadAsync.
						string elemValue = await reader.ReadElementContentAsStringAsync().ConfigureAwait(false);
						if (elemValue != null)
						{
							title = elemValue.Trim();
						}
						continue;
					}
					else if (reader.LocalName == s_descriptionElem)
					{
						string elemValue = await reader.ReadElementContentAsStringAsync().ConfigureAwait(false);
						if (elemValue != null)
						{
							description = elemValue.Trim();
						}
						continue;
					}
					else if (reader.LocalName == s_variablesElem && !reader.IsEmptyElement)
					{
						if ((readFlags & ManifestReadFlags.ReadVariables) == ManifestReadFlags.ReadVariables)
						{
							variables = await ReadVariablesAsync(reader);
						}
						else
						{
							// SkipAsync lands on the node after the section, so the loop continues
							// without another ReadAsync.
							await reader.SkipAsync().ConfigureAwait(false);
							continue;
						}
					}
					else if (reader.LocalName == s_dependenciesElem && !reader.IsEmptyElement)
					{
						if ((readFlags & ManifestReadFlags.ReadDependencies) == ManifestReadFlags.ReadDependencies)
						{
							dependencies = await ReadDependenciesAsync(reader);
						}
						else
						{
							await reader.SkipAsync().ConfigureAwait(false);
							continue;
						}
					}
					else if (reader.LocalName == s_additionalFilesElem && !reader.IsEmptyElement)
					{
						if ((readFlags & ManifestReadFlags.ReadAdditionalFiles) == ManifestReadFlags.ReadAdditionalFiles)
						{
							additionalFiles = await ReadAdditionalFilesAsync(reader);
						}
						else
						{
							await reader.SkipAsync().ConfigureAwait(false);
							continue;
						}
					}
					else if (reader.LocalName == s_dataSourcesElem && !reader.IsEmptyElement)
					{
						if ((readFlags & ManifestReadFlags.ReadDataSources) == ManifestReadFlags.ReadDataSources)
						{
							dataSources = await ReadDataSourcesAsync(reader);
						}
						else
						{
							await reader.SkipAsync().ConfigureAwait(false);
							continue;
						}
					}
				}
				// ReadAsync returns false at end of input.
				if (!await reader.ReadAsync().ConfigureAwait(false))
				{
					break;
				}
			}

			return new TemplateManifest(evmeDexVersion, templateId, templateFileName, effectiveCmpFileName, title, description, expirationDate, warningDays, extensionDays, variables, dependencies, additionalFiles, dataSources, targetInterviewVersion);
		}

		/// <summary>
		/// Same traversal and stopping point as ReadVariables: it starts on &lt;variables&gt; and
		/// returns on &lt;/variables&gt;.
		/// </summary>
		private static async Task<IEnumerable<VariableDependency>> ReadVariablesAsync(XmlReader reader)
		{
			var variables = new HashSet<VariableDependency>();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == s_variableElem)
					{
						// Captured before moving on, because ReadAsync or SkipAsync below depends
						// on whether the variable element had an end tag.
						bool isEmptyElem = reader.IsEmptyElement;

						variables.Add(ReadVariable(reader));

						if (isEmptyElem)
						{
							if (!await reader.ReadAsync().ConfigureAwait(false))
							{
								break;
							}
							continue;
						}

						await reader.SkipAsync().ConfigureAwait(false);
						continue;
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
				if (!await reader.ReadAsync().ConfigureAwait(false))
				{
					break;
				}
			}

			return variables;
		}

		/// <summary>
		/// Same traversal as ReadDependencies, with async reader movement.
		/// </summary>
		private static async Task<IEnumerable<FileDependency>> ReadDependenciesAsync(XmlReader reader)
		{
			var dependencies = new HashSet<FileDependency>();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == s_dependencyElem)
					{
						bool isEmptyElem = reader.IsEmptyElement;

						dependencies.Add(ReadDependency(reader));

						if (isEmptyElem)
						{
							if (!await reader.ReadAsync().ConfigureAwait(false))
							{
								break;
							}
							continue;
						}

						await reader.SkipAsync().ConfigureAwait(false);
						continue;
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
				if (!await reader.ReadAsync().ConfigureAwait(false))
				{
					break;
				}
			}

			return dependencies;
		}

		/// <summary>
		/// Same traversal as ReadAdditionalFiles; each entry is typed AdditionalFile.
		/// </summary>
		private static async Task<IEnumerable<FileDependency>> ReadAdditionalFilesAsync(XmlReader reader)
		{
			var additionalFiles = new HashSet<FileDependency>();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == s_fileElem)
					{
						bool isEmptyElem = reader.IsEmptyElement;

						String elemValue = reader.GetAttribute(s_fileNameAttr);

						var fileDependency = new FileDependency(elemValue, FileDependencyType.AdditionalFile);
						additionalFiles.Add(fileDependency);

						if (isEmptyElem)
						{
							if (!await reader.ReadAsync().ConfigureAwait(false))
							{
								break;
							}
							continue;
						}

						await reader.SkipAsync().ConfigureAwait(false);
						continue;
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
				if (!await reader.ReadAsync().ConfigureAwait(false))
				{
					break;
				}
			}

			return additionalFiles;
		}

		/// <summary>
		/// As in ReadDataSources, the matching branch falls through to ReadAsync, which moves past
		/// &lt;/dataSource&gt; or an empty &lt;dataSource/&gt;.
		/// </summary>
		private static async Task<IEnumerable<DataSource>> ReadDataSourcesAsync(XmlReader reader)
		{
			var dataSources = new HashSet<DataSource>();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == s_dataSourceElem)
					{
						String id = reader.GetAttribute(s_idAttr);
						String name = reader.GetAttribute(s_nameAttr);
						DataSourceType dataSourceType;
						// A missing or unknown type throws InvalidDataException, as in the
						// synchronous reader.
						switch (reader.GetAttribute(s_typeAttr))
						{
							case "currentAnswerFile":
								dataSourceType = DataSourceType.CurrentAnswerFile;
								break;
							case "answerFile":
								dataSourceType = DataSourceType.AnswerFile;
								break;
							case "databaseComponent":
								dataSourceType = DataSourceType.DatabaseComponent;
								break;
							case "custom":
								dataSourceType = DataSourceType.Custom;
								break;
							default:
								throw new InvalidDataException("Invalid data source type '" + reader.GetAttribute(s_typeAttr) + "'.");
						}
						// The await sits inside the ternary, so the fields are read only for a
						// non-empty element, after id, name and type have been captured.
						dataSources.Add(new DataSource(id, name, dataSourceType, reader.IsEmptyElement ? Enumerable.Empty<DataSourceField>() : await ReadDataSourceFieldsAsync(reader)));
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
				if (!await reader.ReadAsync().ConfigureAwait(false))
				{
					break;
				}
			}

			return dataSources;
		}

		/// <summary>
		/// Same traversal as ReadDataSourceFields; it keeps order and duplicates in a List and
		/// stops on &lt;/dataSource&gt;.
		/// </summary>
		private static async Task<IEnumerable<DataSourceField>> ReadDataSourceFieldsAsync(XmlReader reader)
		{
			var dataSourceFields = new List<DataSourceField>();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.LocalName == s_dataSourceFieldElem)
					{
						bool isEmptyElem = reader.IsEmptyElement;

						dataSourceFields.Add(ReadDataSourceField(reader));

						if (isEmptyElem)
						{
							if (!await reader.ReadAsync().ConfigureAwait(false))
							{
								break;
							}
							continue;
						}

						await reader.SkipAsync().ConfigureAwait(false);
						continue;
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
				if (!await reader.ReadAsync().ConfigureAwait(false))
				{
					break;
				}
			}

			return dataSourceFields;
		}

		/// <summary>
		/// Reads only attributes and leaves the reader where it was. String matching is ordinal and
		/// case-sensitive, so "Text" or a missing type attribute falls to the default and becomes
		/// ValType.None instead of an error.
		/// </summary>
		private static VariableDependency ReadVariable(XmlReader reader)
		{
			var variableName = reader.GetAttribute(s_nameAttr);
			ValType variableType;

			switch (reader.GetAttribute(s_typeAttr))
			{
				case "text":
					variableType = ValType.Text;
					break;
				case "number":
					variableType = ValType.Number;
					break;
				case "date":
					variableType = ValType.Date;
					break;
				case "trueFalse":
					variableType = ValType.TrueFalse;
					break;
				case "multipleChoice":
					variableType = ValType.MultipleChoice;
					break;
				case "record":
					variableType = ValType.Record;
					break;
				case "textList":
					variableType = ValType.TextList;
					break;
				case "numberList":
					variableType = ValType.NumberList;
					break;
				case "dateList":
					variableType = ValType.DateList;
					break;
				case "trueFalseList":
					variableType = ValType.TrueFalseList;
					break;
				case "recordList":
					variableType = ValType.RecordList;
					break;
        case "image":
          variableType = ValType.Image;
          break;
        default:
					variableType = ValType.None;
					break;
			}

			return new VariableDependency(variableName, variableType);
		}

		/// <summary>
		/// Lenient like ReadVariable: a missing or unrecognized type becomes NoDependency. It
		/// accepts some strings, such as "clauseInsert" and "userMapFile", that
		/// DependencyTypeToAttributeType has no case for.
		/// </summary>
		private static FileDependency ReadDependency(XmlReader reader)
		{
			var dependencyName = reader.GetAttribute(s_fileNameAttr);
			FileDependencyType fileDependencyType;

			switch (reader.GetAttribute(s_typeAttr))
			{
				case "configFile":
					fileDependencyType = FileDependencyType.ConfigFile;
					break;
				case "baseCmpFile":
					fileDependencyType = FileDependencyType.BaseCmpFile;
					break;
				case "pointedToCmpFile":
					fileDependencyType = FileDependencyType.PointedToCmpFile;
					break;
				case "templateInsert":
					fileDependencyType = FileDependencyType.TemplateInsert;
					break;
				case "clauseInsert":
					fileDependencyType = FileDependencyType.ClauseInsert;
					break;
				case "clauseLibraryInsert":
					fileDependencyType = FileDependencyType.ClauseLibraryInsert;
					break;
				case "imageInsert":
					fileDependencyType = FileDependencyType.ImageInsert;
					break;
				case "interviewImage":
					fileDependencyType = FileDependencyType.InterviewImage;
					break;
				case "assemble":
					fileDependencyType = FileDependencyType.Assemble;
					break;
				case "assembleWithInterview":
					fileDependencyType = FileDependencyType.AssembleWithInterview;
					break;
				case "publisherMapFile":
					fileDependencyType = FileDependencyType.PublisherMapFile;
					break;
				case "userMapFile":
					fileDependencyType = FileDependencyType.UserMapFile;
					break;
				case "additionalTemplate":
					fileDependencyType = FileDependencyType.AdditionalTemplate;
					break;
				default:
					fileDependencyType = FileDependencyType.NoDependency;
					break;
			}

			return new FileDependency(dependencyName, fileDependencyType);
		}

		/// <summary>
		/// Strict, unlike ReadVariable and ReadDependency: an unrecognized or missing type or
		/// backfill value throws InvalidDataException that names the raw attribute value.
		/// </summary>
		private static DataSourceField ReadDataSourceField(XmlReader reader)
		{
			var sourceName = reader.GetAttribute(s_sourceNameAttr);
			ValType valType;

			switch (reader.GetAttribute(s_typeAttr))
			{
				case "text":
					valType = ValType.Text;
					break;
				case "number":
					valType = ValType.Number;
					break;
				case "date":
					valType = ValType.Date;
					break;
				case "trueFalse":
					valType = ValType.TrueFalse;
					break;
				default:
					throw new InvalidDataException("Invalid data source field type '" + reader.GetAttribute(s_typeAttr) + "'.");
			}

			BackfillType backfillType;

			switch(reader.GetAttribute(s_backfillAttr))
			{
				case "never":
					backfillType = BackfillType.BackfillNever;
					break;
				case "always":
					backfillType = BackfillType.BackfillAlways;
					break;
				case "prompt":
					backfillType = BackfillType.BackfillPrompt;
					break;
				case "doNotAllow":
					backfillType = BackfillType.BackfillDoNotAllow;
					break;
				default:
					throw new InvalidDataException("Invalid data source backfill type '" + reader.GetAttribute(s_backfillAttr) + "'.");
			}

			String isKeyStr = reader.GetAttribute(s_isKeyAttr);
			// An absent isKey means false. XmlConvert.ToBoolean accepts "true", "false", "1" and
			// "0" and throws FormatException for anything else, such as "yes".
			bool isKey = isKeyStr != null ? XmlConvert.ToBoolean(isKeyStr) : false;

			return new DataSourceField(sourceName, valType, backfillType, isKey);
		}

    /// <summary>
    /// Both conditions must hold: with the Interview2 setting off, the version is never written
    /// even when the manifest has one, although the readers still load it when it is present.
    /// </summary>
    private static bool IsTargetInterviewVersionSerializable(TemplateManifest manifest)
    {
      return s_useInterview2 && !String.IsNullOrEmpty(manifest.TargetInterviewVersion);
    }

    #endregion
  }
}
