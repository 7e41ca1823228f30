/*
 * Converts AuthorWorkspaceProperties to and from a namespaced XML document, writing and reading
 * only the workspace id, the file version and the upload destinations with their name/value
 * properties. The public Serialize, Deserialize and ToXml/FromXml entry points only forward to
 * private WriteXml/ReadXml overloads. Those overloads check arguments, open an XmlWriter or
 * XmlReader with settings built once by the static constructor, and hand it to the
 * XmlWriter/XmlReader-level methods that do the work. Reading is a hand-written cursor walk in
 * which each helper leaves the reader on the next element or end tag for its caller. Every
 * synchronous path has an async twin that must stay in step with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Threading.Tasks;

using EvmeDex.Platform;
using EvmeDex.Platform.Properties;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform
{
	/// <summary>
	/// Class for XML serialization of AuthorWorkspaceProperties, with only
    /// UploadDestination information serialized and deserialized.
	/// </summary>
	public static class AuthorWorkspacePropertiesXmlSerializer
	{
		#region Construction

        /// <summary>
        /// The prefix is written on every element, and the reader also requires it: elements are
        /// matched by prefix as well as local name, so a document that binds the same namespace to
        /// another prefix is not recognised.
        /// </summary>
        private const string NsPrefix = "hd";
		private const string NamespaceUri = @"http://www.evmedex.com/schemas/author_workspace_properties/2017";
		/// <summary>
		/// Manifest resource name of the embedded XSD that the static constructor loads into the
		/// validating reader settings.
		/// </summary>
		private const string ResourceName = @"EvmeDex.Platform.AuthorWorkspaceProperties_2017.xsd";

		/// <summary>
		/// Element and attribute local names; the writer and the reader must use the same set for
		/// round-tripping to work.
		/// </summary>
		private const string TPX_LIBPROPS = @"authorWorkspaceProperties";
		private const string TPX_VERSION = @"version";
        private const string TPX_ID = @"id";
		private const string TPX_UPLOAD_DESTINATIONS = @"uploadDestinations";
		private const string TPX_UPLOAD_DESTINATION = @"uploadDestination";
        private const string TPX_PROP = @"property";
        private const string TPX_NAME = @"name";

		/// <summary>
		/// Shared, read-only-after-construction settings used by every reader and writer this class
		/// opens.
		/// </summary>
		private static XmlSchemaSet s_schemaSet;
		private static XmlReaderSettings s_readerSettings;
        /// <summary>
        /// Separate async copies exist because XmlReader and XmlWriter async methods throw unless
        /// the settings they were created with have Async set to true.
        /// </summary>
        private static XmlReaderSettings s_readerSettingsAsync;
		private static XmlWriterSettings s_writerSettings;
        private static XmlWriterSettings s_writerSettingsAsync;

		/// <summary>
		/// Initialize default XmlReaderSettings and XmlWriterSettings to conform to XML schema.
		/// </summary>
		static AuthorWorkspacePropertiesXmlSerializer()
		{
			// set up schema validation
			XmlSchema schema = XmlSchema.Read(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName),
				delegate (object s, ValidationEventArgs e) { throw new Exception(Resources.HDW_INVALID_XSD, e.Exception); });
			// The schema object's element form is forced to qualified after loading, before it is
			// added to the set used for validation.
			schema.ElementFormDefault = XmlSchemaForm.Qualified;
			s_schemaSet = new XmlSchemaSet();
			s_schemaSet.Add(schema);

			// IgnoreWhitespace is false, so whitespace text nodes reach the parsing code; the
			// ReadToNextElement-style loops exist to step over them, and whitespace inside
			// property values is kept.
			s_readerSettings = new XmlReaderSettings() {
                Async = false,
				ValidationType = ValidationType.Schema,
				Schemas = s_schemaSet,
				IgnoreComments = true,
				IgnoreProcessingInstructions = true,
				IgnoreWhitespace = false };

            // Clone keeps the schema set and the ignore flags, so the only difference between the
            // two reader settings is the Async flag.
            s_readerSettingsAsync = s_readerSettings.Clone();
            s_readerSettingsAsync.Async = true;

            // Output is indented with tabs, and CheckCharacters is off, so the writer does not
            // check written characters for XML validity.
            s_writerSettings = new XmlWriterSettings() {
                Async = false,
				ConformanceLevel = ConformanceLevel.Document,
				CheckCharacters = false,
				Encoding = new UTF8EncodingEx(),
				Indent = true,
				IndentChars = "\t" };

            s_writerSettingsAsync = s_writerSettings.Clone();
            s_writerSettingsAsync.Async = true;
		}

		#endregion Construction

		#region Public Methods

		/// <summary>
		/// Each synchronous serialize overload forwards straight to the matching private WriteXml,
		/// which validates the target and the properties.
		/// </summary>
		public static void SerializeAuthorWorkspaceProperties(System.IO.Stream output, AuthorWorkspaceProperties properties) { WriteXml(output, properties); }
		public static void SerializeAuthorWorkspaceProperties(string outputFileName, AuthorWorkspaceProperties properties) { WriteXml(outputFileName, properties); }
		public static void SerializeAuthorWorkspaceProperties(StringBuilder output, AuthorWorkspaceProperties properties) { WriteXml(output, properties); }
		public static void SerializeAuthorWorkspaceProperties(TextWriter output, AuthorWorkspaceProperties properties) { WriteXml(output, properties); }

        /// <summary>
        /// Async counterparts of the overloads above; they use the async writer settings through
        /// WriteXmlAsync.
        /// </summary>
        public static async Task SerializeAuthorWorkspacePropertiesAsync(System.IO.Stream output, AuthorWorkspaceProperties properties) { await WriteXmlAsync(output, properties).ConfigureAwait(false); }
        public static async Task SerializeAuthorWorkspacePropertiesAsync(string outputFileName, AuthorWorkspaceProperties properties) { await WriteXmlAsync(outputFileName, properties).ConfigureAwait(false); }
        public static async Task SerializeAuthorWorkspacePropertiesAsync(StringBuilder output, AuthorWorkspaceProperties properties) { await WriteXmlAsync(output, properties).ConfigureAwait(false); }
        public static async Task SerializeAuthorWorkspacePropertiesAsync(TextWriter output, AuthorWorkspaceProperties properties) { await WriteXmlAsync(output, properties).ConfigureAwait(false); }

		/// <summary>
		/// These overloads fill a caller-supplied instance, which ReadXml clears first, so any
		/// destinations it already held are discarded.
		/// </summary>
		public static void DeserializeAuthorWorkspaceProperties(System.IO.Stream input, AuthorWorkspaceProperties properties) { ReadXml(input, properties); }
		public static void DeserializeAuthorWorkspaceProperties(string inputUri, AuthorWorkspaceProperties properties) { ReadXml(inputUri, properties); }
        public static void DeserializeAuthorWorkspaceProperties(TextReader input, AuthorWorkspaceProperties properties) { ReadXml(input, properties); }

        public static async Task DeserializeAuthorWorkspacePropertiesAsync(System.IO.Stream input, AuthorWorkspaceProperties properties) { await ReadXmlAsync(input, properties).ConfigureAwait(false); }
        public static async Task DeserializeAuthorWorkspacePropertiesAsync(string inputUri, AuthorWorkspaceProperties properties) { await ReadXmlAsync(inputUri, properties).ConfigureAwait(false); }
        public static async Task DeserializeAuthorWorkspacePropertiesAsync(TextReader input, AuthorWorkspaceProperties properties) { await ReadXmlAsync(input, properties).ConfigureAwait(false); }

        /// <summary>
        /// These overloads return a new AuthorWorkspaceProperties filled from the input instead of
        /// reusing one.
        /// </summary>
        public static AuthorWorkspaceProperties DeserializeAuthorWorkspaceProperties(System.IO.Stream input) { return ReadXml(input); }
        public static AuthorWorkspaceProperties DeserializeAuthorWorkspaceProperties(string inputUri) { return ReadXml(inputUri); }
        public static AuthorWorkspaceProperties DeserializeAuthorWorkspaceProperties(TextReader input) { return ReadXml(input); }

        public static async Task<AuthorWorkspaceProperties> DeserializeAuthorWorkspacePropertiesAsync(System.IO.Stream input) { return await ReadXmlAsync(input).ConfigureAwait(false); }
        public static async Task<AuthorWorkspaceProperties> DeserializeAuthorWorkspacePropertiesAsync(string inputUri) { return await ReadXmlAsync(inputUri).ConfigureAwait(false); }
        public static async Task<AuthorWorkspaceProperties> DeserializeAuthorWorkspacePropertiesAsync(TextReader input) { return await ReadXmlAsync(input).ConfigureAwait(false); }

        /// <summary>
        /// Parses an XML string by wrapping it in a StringReader and going through the synchronous
        /// TextReader path, so schema validation applies here too.
        /// </summary>
        public static AuthorWorkspaceProperties FromXml(string propertiesXml)
        {
            if (propertiesXml == null) throw new ArgumentNullException(nameof(propertiesXml));
            return DeserializeAuthorWorkspaceProperties(new StringReader(propertiesXml));
        }

        /// <summary>
        /// Serializes into a StringBuilder, so the whole document, declaration included, comes back
        /// as one string.
        /// </summary>
        public static string ToXml(this AuthorWorkspaceProperties properties)
        {
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            var sb = new StringBuilder();
            SerializeAuthorWorkspaceProperties(sb, properties);
            return sb.ToString();
        }

        /// <summary>
        /// Builds a temporary AuthorWorkspaceProperties holding DeepCopy results of each
        /// destination and serializes that; only UploadDestinations is filled here, and the other
        /// fields keep what the parameterless constructor gives them.
        /// </summary>
        public static string ToXml(this IEnumerable<UploadDestination> destinations)
        {
            if (destinations == null) throw new ArgumentNullException(nameof(destinations));

            var properties = new AuthorWorkspaceProperties();
            foreach (var dest in destinations)
            {
                properties.UploadDestinations.Add(dest.DeepCopy());
            }

            return properties.ToXml();
        }

        /// <summary>
        /// Single-destination form of the method above: the output is a full document whose
        /// uploadDestinations element holds exactly one uploadDestination.
        /// </summary>
        public static string ToXml(this UploadDestination destination)
        {
            if (destination == null) throw new ArgumentNullException(nameof(destination));
            return new AuthorWorkspaceProperties
            {
                UploadDestinations = { destination.DeepCopy() }
            }.ToXml();
        }

        #endregion Public Methods

        #region Class NameValuePair

        /// <summary>
        /// Holds one property element while it is being read: the name attribute and the text
        /// content, both starting as empty strings until the reader fills them.
        /// </summary>
        class NameValuePair
        {
            public NameValuePair()
            {
                Name = string.Empty;
                Value = string.Empty;
            }

            public string Name { get; set; }

            public string Value { get; set; }
        }

		#endregion Class NameValuePair

        #region Write Methods

        /// <summary>
        /// Stream target: besides null checks it rejects streams that report CanWrite false before
        /// any XML is produced.
        /// </summary>
        private static void WriteXml(Stream output, AuthorWorkspaceProperties properties)
        {
            if (output == null)
                throw new ArgumentNullException("output");
            else if (!output.CanWrite)
                throw new ArgumentException(Resources.HDW_STREAM_CANNOT_WRITE, "output");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            // Disposing the writer does not close the caller's stream, because CloseOutput keeps
            // its default of false in these settings.
            using (XmlWriter writer = XmlWriter.Create(output, s_writerSettings))
                WriteXml(writer, properties);
        }

        /// <summary>
        /// An empty file name is rejected with ArgumentNullException, the same as null; the writer
        /// creates or overwrites the named file.
        /// </summary>
        private static void WriteXml(string outputFileName, AuthorWorkspaceProperties properties)
        {
            if (String.IsNullOrEmpty(outputFileName))
                throw new ArgumentNullException("outputFileName");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlWriter writer = XmlWriter.Create(outputFileName, s_writerSettings))
                WriteXml(writer, properties);
        }

        /// <summary>
        /// Appends the document to the caller's StringBuilder; existing content in the builder is
        /// left in front of it.
        /// </summary>
        private static void WriteXml(StringBuilder output, AuthorWorkspaceProperties properties)
        {
            if (output == null)
                throw new ArgumentNullException("output");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlWriter writer = XmlWriter.Create(output, s_writerSettings))
                WriteXml(writer, properties);
        }

        private static void WriteXml(TextWriter output, AuthorWorkspaceProperties properties)
        {
            if (output == null)
                throw new ArgumentNullException("output");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlWriter writer = XmlWriter.Create(output, s_writerSettings))
                WriteXml(writer, properties);
        }

        /// <summary>
        /// Same checks as the synchronous Stream overload, but the writer comes from the async
        /// settings so the awaited Write*Async calls are permitted.
        /// </summary>
        private static async Task WriteXmlAsync(Stream output, AuthorWorkspaceProperties properties)
        {
            if (output == null)
                throw new ArgumentNullException("output");
            else if (!output.CanWrite)
                throw new ArgumentException(Resources.HDW_STREAM_CANNOT_WRITE, "output");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlWriter writer = XmlWriter.Create(output, s_writerSettingsAsync))
                await WriteXmlAsync(writer, properties).ConfigureAwait(false);
        }

        /// <summary>
        /// Same empty-name rule as the synchronous file overload.
        /// </summary>
        private static async Task WriteXmlAsync(string outputFileName, AuthorWorkspaceProperties properties)
        {
            if (String.IsNullOrEmpty(outputFileName))
                throw new ArgumentNullException("outputFileName");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlWriter writer = XmlWriter.Create(outputFileName, s_writerSettingsAsync))
                await WriteXmlAsync(writer, properties).ConfigureAwait(false);
        }

        private static async Task WriteXmlAsync(StringBuilder output, AuthorWorkspaceProperties properties)
        {
            if (output == null)
                throw new ArgumentNullException("output");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlWriter writer = XmlWriter.Create(output, s_writerSettingsAsync))
                await WriteXmlAsync(writer, properties).ConfigureAwait(false);
        }

        private static async Task WriteXmlAsync(TextWriter output, AuthorWorkspaceProperties properties)
        {
            if (output == null)
                throw new ArgumentNullException("output");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlWriter writer = XmlWriter.Create(output, s_writerSettingsAsync))
                await WriteXmlAsync(writer, properties).ConfigureAwait(false);
        }

        #endregion Write Methods

        #region Read Methods

        /// <summary>
        /// Fills the given instance from a stream; the reader leaves the caller's stream open on
        /// dispose, as CloseInput keeps its default.
        /// </summary>
        private static void ReadXml(Stream input, AuthorWorkspaceProperties properties)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlReader reader = XmlReader.Create(input, s_readerSettings))
                ReadXml(reader, properties);
        }

        /// <summary>
        /// The new instance is handed to the XmlReader-level ReadXml, which clears it and fills it
        /// or throws.
        /// </summary>
        private static AuthorWorkspaceProperties ReadXml(Stream input)
        {
            var properties = new AuthorWorkspaceProperties();

            if (input == null)
                throw new ArgumentNullException("input");

            using (XmlReader reader = XmlReader.Create(input, s_readerSettings))
                ReadXml(reader, properties);

            return properties;
        }

        /// <summary>
        /// The string is treated as a URI (typically a file path) that XmlReader opens and closes
        /// itself; empty and null are both rejected.
        /// </summary>
        private static void ReadXml(string inputUri, AuthorWorkspaceProperties properties)
        {
            if (String.IsNullOrEmpty(inputUri))
                throw new ArgumentNullException("inputUri");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlReader reader = XmlReader.Create(inputUri, s_readerSettings))
                ReadXml(reader, properties);
        }

        private static AuthorWorkspaceProperties ReadXml(string inputUri)
        {
            var properties = new AuthorWorkspaceProperties();

            if (String.IsNullOrEmpty(inputUri))
                throw new ArgumentNullException("inputUri");

            using (XmlReader reader = XmlReader.Create(inputUri, s_readerSettings))
                ReadXml(reader, properties);

            return properties;
        }

        private static void ReadXml(TextReader input, AuthorWorkspaceProperties properties)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlReader reader = XmlReader.Create(input, s_readerSettings))
                ReadXml(reader, properties);
        }

        private static AuthorWorkspaceProperties ReadXml(TextReader input)
        {
            var properties = new AuthorWorkspaceProperties();

            if (input == null)
                throw new ArgumentNullException("input");

            using (XmlReader reader = XmlReader.Create(input, s_readerSettings))
                ReadXml(reader, properties);

            return properties;
        }

        private static async Task ReadXmlAsync(Stream input, AuthorWorkspaceProperties properties)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlReader reader = XmlReader.Create(input, s_readerSettingsAsync))
                await ReadXmlAsync(reader, properties).ConfigureAwait(false);
        }

        private static async Task<AuthorWorkspaceProperties> ReadXmlAsync(Stream input)
        {
            var properties = new AuthorWorkspaceProperties();

            if (input == null)
                throw new ArgumentNullException("input");

            using (XmlReader reader = XmlReader.Create(input, s_readerSettingsAsync))
                await ReadXmlAsync(reader, properties).ConfigureAwait(false);

            return properties;
        }


        /// <summary>
        /// Unlike the synchronous URI overloads, only null is checked here; an empty string goes on
        /// to XmlReader.Create.
        /// </summary>
        private static async Task ReadXmlAsync(string inputUri, AuthorWorkspaceProperties properties)
        {
            if (inputUri == null)
                throw new ArgumentNullException("inputUri");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlReader reader = XmlReader.Create(inputUri, s_readerSettingsAsync))
                await ReadXmlAsync(reader, properties).ConfigureAwait(false);
        }

        private static async Task<AuthorWorkspaceProperties> ReadXmlAsync(string inputUri)
        {
            var properties = new AuthorWorkspaceProperties();

            if (inputUri == null)
                throw new ArgumentNullException("inputUri");

            using (XmlReader reader = XmlReader.Create(inputUri, s_readerSettingsAsync))
                await ReadXmlAsync(reader, properties).ConfigureAwait(false);

            return properties;
        }

        private static async Task ReadXmlAsync(TextReader input, AuthorWorkspaceProperties properties)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            else if (properties == null)
                throw new ArgumentNullException("properties");

            using (XmlReader reader = XmlReader.Create(input, s_readerSettingsAsync))
                await ReadXmlAsync(reader, properties).ConfigureAwait(false);
        }

        private static async Task<AuthorWorkspaceProperties> ReadXmlAsync(TextReader input)
        {
            var properties = new AuthorWorkspaceProperties();

            if (input == null)
                throw new ArgumentNullException("input");

            using (XmlReader reader = XmlReader.Create(input, s_readerSettingsAsync))
                await ReadXmlAsync(reader, properties).ConfigureAwait(false);

            return properties;
        }

        #endregion Read Methods

        #region XML Writer

        /// <summary>
        /// Writes a start tag in the class namespace with the fixed prefix; because the root
        /// already declares that prefix, child elements reuse it without redeclaring it.
        /// </summary>
        private static void WriteStartElement(XmlWriter writer, string name)
		{
            writer.WriteStartElement(NsPrefix, name, NamespaceUri);
		}

        private static async Task WriteStartElementAsync(XmlWriter writer, string name)
        {
            await writer.WriteStartElementAsync(NsPrefix, name, NamespaceUri);
        }

        /// <summary>
        /// Attributes are written unprefixed and without a namespace, which is the only form
        /// ReadXmlAttributes and ReadTmplLibPropsAttributes accept when reading back.
        /// </summary>
        private static void WriteAttribute(XmlWriter writer, string name, string value)
		{
			writer.WriteAttributeString(null, name, null, value);
		}

        private static async Task WriteAttributeAsync(XmlWriter writer, string name, string value)
        {
            await writer.WriteAttributeStringAsync(null, name, null, value);
        }

        /// <summary>
        /// Integer attributes are converted with int.ToString before writing; used for the version
        /// attribute.
        /// </summary>
        private static void WriteAttribute(XmlWriter writer, string name, int value)
		{
			writer.WriteAttributeString(null, name, null, value.ToString());
		}

        private static async Task WriteAttributeAsync(XmlWriter writer, string name, int value)
        {
            await writer.WriteAttributeStringAsync(null, name, null, value.ToString());
        }

        private static void WriteEndElement(XmlWriter writer, bool bIndent = true)
        {
            writer.WriteEndElement();
        }

        private static async Task WriteEndElementAsync(XmlWriter writer, bool bIndent = true)
        {
            await writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Writes text content only; XmlWriter escapes markup characters such as ampersand and
        /// angle brackets, so any string value round-trips as text.
        /// </summary>
        private static void WriteElementString(XmlWriter writer, string text, bool bIndent = true)
        {
            writer.WriteString(text);
        }

        private static async Task WriteElementStringAsync(XmlWriter writer, string text, bool bIndent = true)
        {
            await writer.WriteStringAsync(text);
        }

        #endregion XML Writer

        #region XML Read Methods

        /// <summary>
        /// Copies the pairs into an ordinal-sorted dictionary so properties are written in a stable
        /// order; a later pair with the same key overwrites an earlier one. For keys "b", "A", "a"
        /// the output order is "A", "a", "b", since ordinal order puts uppercase before lowercase.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetSortedActualProperties(IEnumerable<KeyValuePair<string, string>> properties)
        {
            var result = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var i in properties) result[i.Key] = i.Value;
            return result;
        }

        /// <summary>
        /// Writes the full document: declaration, root with namespace declaration and attributes,
        /// the uploadDestinations container and one element per destination, then closes everything
        /// and flushes.
        /// </summary>
        private static void WriteXml(XmlWriter writer, AuthorWorkspaceProperties properties)
        {
            writer.WriteStartDocument();

            writer.WriteStartElement(NsPrefix, TPX_LIBPROPS, NamespaceUri);
            // The namespace declaration is written explicitly; ReadTmplLibPropsAttributes
            // recognises and skips exactly this attribute when the prefix and value match.
            writer.WriteAttributeString("xmlns", NsPrefix, null, NamespaceUri);

            // The id attribute is omitted when empty or null, so reading such a document leaves
            // AuthorWorkspaceId untouched after Clear.
            if (!String.IsNullOrEmpty(properties.AuthorWorkspaceId))
                WriteAttribute(writer, TPX_ID, properties.AuthorWorkspaceId);

            // Version is always written; on reading, any value other than 1 is rejected, so
            // FileVersion must be 1 for the output to load again.
            WriteAttribute(writer, TPX_VERSION, properties.FileVersion);

            // The container is written even with no destinations, in which case the writer emits a
            // self-closing tag that ReadXmlUploadDestinations handles through its IsEmptyElement
            // branch.
            WriteStartElement(writer, TPX_UPLOAD_DESTINATIONS);
            foreach (UploadDestination dest in properties.UploadDestinations)
                WriteXml(writer, dest);
            WriteEndElement(writer);

            WriteEndElement(writer);
            writer.WriteEndDocument();

            // Flush pushes buffered output to the underlying target before the calling overload
            // disposes the writer.
            writer.Flush();
        }

        /// <summary>
        /// Must produce the same document as the synchronous WriteXml; any change to one should be
        /// mirrored in the other.
        /// </summary>
        private static async Task WriteXmlAsync(XmlWriter writer, AuthorWorkspaceProperties properties)
        {
            await writer.WriteStartDocumentAsync().ConfigureAwait(false);

            await writer.WriteStartElementAsync(NsPrefix, TPX_LIBPROPS, NamespaceUri);
            await writer.WriteAttributeStringAsync("xmlns", NsPrefix, null, NamespaceUri);

            if (!string.IsNullOrEmpty(properties.AuthorWorkspaceId))
                await WriteAttributeAsync(writer, TPX_ID, properties.AuthorWorkspaceId);

            await WriteAttributeAsync(writer, TPX_VERSION, properties.FileVersion);

            await WriteStartElementAsync(writer, TPX_UPLOAD_DESTINATIONS);
            foreach (UploadDestination dest in properties.UploadDestinations)
                await WriteXmlAsync(writer, dest);
            await WriteEndElementAsync(writer);

            await WriteEndElementAsync(writer);
            await writer.WriteEndDocumentAsync();

            await writer.FlushAsync();
        }

        /// <summary>
        /// Each destination is enumerated as key/value pairs, sorted, and written as property
        /// children of one uploadDestination element.
        /// </summary>
        private static void WriteXml(XmlWriter writer, UploadDestination destination)
        {
            WriteStartElement(writer, TPX_UPLOAD_DESTINATION);
            foreach (var pair in GetSortedActualProperties(destination))
                WriteXml(writer, pair.Key, pair.Value);
            WriteEndElement(writer);
        }

        private static async Task WriteXmlAsync(XmlWriter writer, UploadDestination destination)
        {
            await WriteStartElementAsync(writer, TPX_UPLOAD_DESTINATION);
            foreach (var pair in GetSortedActualProperties(destination))
                await WriteXmlAsync(writer, pair.Key, pair.Value);
            await WriteEndElementAsync(writer);
        }

        /// <summary>
        /// A null value writes nothing at all, so the property is absent on reading; an empty
        /// string writes an empty property element, which ReadElementContent reads back as an empty
        /// string.
        /// </summary>
        private static void WriteXml(XmlWriter writer, string name, string val)
        {
            if (val != null)
            {
                WriteStartElement(writer, TPX_PROP);
                WriteAttribute(writer, TPX_NAME, name);
                WriteElementString(writer, val, false);
                WriteEndElement(writer, false);
            }
        }

        /// <summary>
        /// Async mirror of the property writer; the same null-value rule applies.
        /// </summary>
        private static async Task WriteXmlAsync(XmlWriter writer, string name, string val)
        {
            if (val != null)
            {
                await WriteStartElementAsync(writer, TPX_PROP);
                await WriteAttributeAsync(writer, TPX_NAME, name);
                await WriteElementStringAsync(writer, val, false);
                await WriteEndElementAsync(writer);
            }
        }

        /// <summary>
        /// Only the unprefixed name attribute is taken, trimmed of surrounding whitespace; any
        /// other attribute is ignored. If name is absent, Name keeps the empty value from the
        /// constructor.
        /// </summary>
        private static void ReadXmlAttributes(XmlReader reader, NameValuePair pair)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (!String.IsNullOrEmpty(reader.Prefix) || reader.LocalName != TPX_NAME)
                        ; // do nothing
                    else
                        pair.Name = reader.Value.Trim();
                } while (reader.MoveToNextAttribute());

                // Returns the cursor from the attribute to the element node so the content read
                // that follows starts at the start tag.
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Attributes must be read first, because ReadElementContent moves the reader past the
        /// element; the value is passed through Util.EnforceCRLF before being stored.
        /// </summary>
        private static void ReadXml(XmlReader reader, NameValuePair pair)
        {
            ReadXmlAttributes(reader, pair);
            pair.Value = Util.EnforceCRLF(ReadElementContent(reader));
        }
        /// <summary>
        /// Attribute reading stays synchronous, which an async-enabled reader still allows; only
        /// the content read is awaited.
        /// </summary>
        private static async Task ReadXmlAsync(XmlReader reader, NameValuePair pair)
        {
            ReadXmlAttributes(reader, pair);
            pair.Value = Util.EnforceCRLF(await ReadElementContentAsync(reader));
        }

        /// <summary>
        /// Always reads at least once, so it leaves the current node even when that node is itself
        /// an element, then skips text, whitespace and other nodes until an element or end tag. For
        /// example, from a start tag followed by a newline and tabs and then a child element, it
        /// stops on the child. It also stops when the reader leaves the Interactive state, such as
        /// at end of file.
        /// </summary>
        private static void ReadToNextElement(XmlReader reader)
        {
            do
            {
                reader.Read();
            }
            while (reader.ReadState == ReadState.Interactive && (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement));
        }
        private static async Task ReadToNextElementAsync(XmlReader reader)
        {
            do
            {
                await reader.ReadAsync();
            }
            while (reader.ReadState == ReadState.Interactive && (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement));
        }

        /// <summary>
        /// Returns the element's text and leaves the reader on the next element or end tag, the
        /// position the caller's loop expects.
        /// </summary>
        private static string ReadElementContent(XmlReader reader)
        {
            // we can't use reader.ReadContentAsString, because that assumes that there is not an
            // end tag for the content (it also would read in elements; we only want text content)
            string result;
            // ReadElementContentAsString consumes the start tag, the text and the end tag, and
            // throws if the element contains child elements; the loop after it skips the
            // whitespace that follows.
            if (!reader.IsEmptyElement)
            {
                result = reader.ReadElementContentAsString();
                while (reader.ReadState == ReadState.Interactive && (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement))
                    reader.Read();
            }
            else
            {
                // An empty element has no content and no end tag, so the result is empty and the
                // reader just steps to the next element or end tag.
                result = String.Empty;
                ReadToNextElement(reader);
            }
            return result;
        }
        private static async Task<string> ReadElementContentAsync(XmlReader reader)
        {
            string result;
            if (!reader.IsEmptyElement)
            {
                result = await reader.ReadElementContentAsStringAsync();
                while (reader.ReadState == ReadState.Interactive && (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement))
                    await reader.ReadAsync();
            }
            else
            {
                result = String.Empty;
                await ReadToNextElementAsync(reader);
            }
            return result;
        }

        /// <summary>
        /// Consumes the end tag only when the reader is on the end tag of the given prefix and
        /// local name; otherwise nothing is read and the caller's loop deals with the current node.
        /// </summary>
        private static void ReadEndElement(XmlReader reader, string prefix, string localName)
        {
            if (reader.NodeType == XmlNodeType.EndElement && reader.ReadState == ReadState.Interactive
                && reader.Prefix == prefix && reader.LocalName == localName)
            {
				reader.ReadEndElement();
                while (reader.ReadState == ReadState.Interactive && (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement))
                    reader.Read();
			}
        }
        private static async Task ReadEndElementAsync(XmlReader reader, string prefix, string localName)
        {
            if (reader.NodeType == XmlNodeType.EndElement && reader.ReadState == ReadState.Interactive
                && reader.Prefix == prefix && reader.LocalName == localName)
            {
                // async equivalent of reader.ReadEndElement()
                if (await reader.MoveToContentAsync() != XmlNodeType.EndElement)
                    throw new InvalidOperationException();
                if (!reader.IsEmptyElement)
                    await reader.ReadAsync();

                // async equivalent of ReadEndElement(reader);
                while (reader.ReadState == ReadState.Interactive && (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement))
                    await reader.ReadAsync();
            }
        }

        /// <summary>
        /// Applies the root's attributes: the matching namespace declaration is skipped, unprefixed
        /// id sets AuthorWorkspaceId, unprefixed version sets FileVersion, and any other attribute
        /// is ignored.
        /// </summary>
        private static void ReadTmplLibPropsAttributes(XmlReader reader, AuthorWorkspaceProperties properties)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (reader.Prefix == "xmlns" && reader.LocalName == NsPrefix && reader.Value == NamespaceUri)
                        ; // do nothing
                    else if (!String.IsNullOrEmpty(reader.Prefix) || reader.LocalName != TPX_VERSION)
                    {
                        if (!String.IsNullOrEmpty(reader.Prefix) || reader.LocalName != TPX_ID)
                            ; // do nothing
                        else
                            properties.AuthorWorkspaceId = reader.Value;
                    }
                    else
                    {
                        // Only version 1 is accepted: "abc" throws the number-expected error, "0"
                        // throws the greater-than error and "2" throws the less-than error, each
                        // with the 1 bound in the message.
                        int version;
                        if (!int.TryParse(reader.Value, out version))
                            throw new Exception(String.Format(Resources.HDW_ATTR_NUMBER_EXPECTED, TPX_LIBPROPS, reader.LocalName, reader.Value));
                        else if (version < 1)
                            throw new Exception(String.Format(Resources.HDW_ATTR_NUMBER_GT_EXPECTED, TPX_LIBPROPS, reader.LocalName, reader.Value, 1));
                        else if (version > 1)
                            throw new Exception(String.Format(Resources.HDW_ATTR_NUMBER_LT_EXPECTED, TPX_LIBPROPS, reader.LocalName, reader.Value, 1));
                        properties.FileVersion = version;
                    }
                } while (reader.MoveToNextAttribute());

                // Moves back to the root element so the following ReadToNextElement advances from
                // the element and not from an attribute.
                reader.MoveToElement();
            }

        }

        /// <summary>
        /// Scans forward to the root element, reads its attributes and upload destinations, and
        /// succeeds only once the root's end tag has been reached; otherwise it clears the
        /// properties and throws the unknown-format error.
        /// </summary>
        private static void ReadXml(XmlReader reader, AuthorWorkspaceProperties properties)
        {
            var found = false;

            // Clearing first means a successful read reflects only the document; exceptions thrown
            // later inside the loop propagate without the second Clear below, so destinations read
            // so far stay in place.
            properties.Clear();

            try
            {
                // Only a failure on this first read is mapped to the unknown-file-format error,
                // and the original exception is not attached; exceptions from later reads, schema
                // validation errors included, pass through unchanged.
                reader.Read();
            }
            catch { throw new Exception(Resources.HDW_UNKNOWN_FILE_FORMAT); }

            while (!found && reader.ReadState == ReadState.Interactive)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // The root is recognised only when namespace, prefix and local name all
                        // match; other elements are stepped over one node at a time.
                        if (reader.NamespaceURI == NamespaceUri && reader.Prefix == NsPrefix && reader.LocalName == TPX_LIBPROPS)
                        {
                            ReadTmplLibPropsAttributes(reader, properties);
                            // Moves from the root start tag to its first child element or to its
                            // end tag.
                            ReadToNextElement(reader);
                            // After the destinations are read, the reader should be on the root's
                            // end tag, which the next check tests to finish the loop.
                            if (reader.Prefix == NsPrefix && reader.LocalName == TPX_UPLOAD_DESTINATIONS)
                                ReadXmlUploadDestinations(reader, properties);
                            if (reader.NodeType == XmlNodeType.EndElement && reader.NamespaceURI == NamespaceUri && reader.Prefix == NsPrefix && reader.LocalName == TPX_LIBPROPS)
                                found = true;
                        }
                        else
                            reader.Read();
                        break;
                    // Covers the case where the root's end tag is reached by the general loop and
                    // not directly after reading the destinations.
                    case XmlNodeType.EndElement:
                        if (reader.NamespaceURI == NamespaceUri && reader.Prefix == NsPrefix && reader.LocalName == TPX_LIBPROPS)
                            found = true;
                        reader.Read();
                        break;
                    default:
                        reader.Read();
                        break;
                }
            }

            // Reaching end of input without seeing the root's end tag is treated as an unknown
            // document format.
            if (!found)
            {
                properties.Clear();
                throw new Exception(Resources.HDW_UNKNOWN_XML_FORMAT);
            }
        }
        /// <summary>
        /// Async mirror of ReadXml; it must keep the same matching rules and end conditions.
        /// </summary>
        private static async Task ReadXmlAsync(XmlReader reader, AuthorWorkspaceProperties properties)
        {
            var ok = false;

            properties.Clear();

            try
            {
                await reader.ReadAsync().ConfigureAwait(false);
            }
            catch { throw new Exception(Resources.HDW_UNKNOWN_FILE_FORMAT); }

            while (!ok && reader.ReadState == ReadState.Interactive)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.NamespaceURI == NamespaceUri && reader.Prefix == NsPrefix && reader.LocalName == TPX_LIBPROPS)
                        {
                            ReadTmplLibPropsAttributes(reader, properties);
                            await ReadToNextElementAsync(reader);
                            if (reader.Prefix == NsPrefix && reader.LocalName == TPX_UPLOAD_DESTINATIONS)
                                await ReadXmlUploadDestinationsAsync(reader, properties);
                            if (reader.NodeType == XmlNodeType.EndElement && reader.NamespaceURI == NamespaceUri && reader.Prefix == NsPrefix && reader.LocalName == TPX_LIBPROPS)
                                ok = true;
                        }
                        else
                            await reader.ReadAsync();
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.NamespaceURI == NamespaceUri && reader.Prefix == NsPrefix && reader.LocalName == TPX_LIBPROPS)
                            ok = true;
                        await reader.ReadAsync();
                        break;
                    default:
                        await reader.ReadAsync();
                        break;
                }
            }

            if (!ok)
            {
                properties.Clear();
                throw new Exception(Resources.HDW_UNKNOWN_XML_FORMAT);
            }
        }

        /// <summary>
        /// Adds one UploadDestination for each consecutive uploadDestination child, then consumes
        /// the container's end tag.
        /// </summary>
        private static void ReadXmlUploadDestinations(XmlReader reader, AuthorWorkspaceProperties properties)
        {
            // A self-closing container has no children and no end tag, so stepping past it and
            // returning leaves the reader where the root check expects it.
            if (reader.IsEmptyElement)
            {
                ReadToNextElement(reader);
                return;
            }

            ReadToNextElement(reader);
            // Each iteration's ReadXml leaves the reader on the next element or end tag, which is
            // what moves this loop forward; the first node of another name ends it.
            while (reader.NodeType == XmlNodeType.Element && reader.ReadState == ReadState.Interactive &&
                reader.Prefix == NsPrefix && reader.LocalName == TPX_UPLOAD_DESTINATION)
            {
                UploadDestination destination = new UploadDestination();
                ReadXml(reader, destination);
                properties.UploadDestinations.Add(destination);
            }

            ReadEndElement(reader, NsPrefix, TPX_UPLOAD_DESTINATIONS);
        }
        /// <summary>
        /// Async mirror of ReadXmlUploadDestinations.
        /// </summary>
        private static async Task ReadXmlUploadDestinationsAsync(XmlReader reader, AuthorWorkspaceProperties properties)
        {
            if (reader.IsEmptyElement)
            {
                await ReadToNextElementAsync(reader);
                return;
            }

            await ReadToNextElementAsync(reader);
            while (reader.NodeType == XmlNodeType.Element && reader.ReadState == ReadState.Interactive &&
                reader.Prefix == NsPrefix && reader.LocalName == TPX_UPLOAD_DESTINATION)
            {
                UploadDestination destination = new UploadDestination();
                await ReadXmlAsync(reader, destination);
                properties.UploadDestinations.Add(destination);
            }

            await ReadEndElementAsync(reader, NsPrefix, TPX_UPLOAD_DESTINATIONS);
        }

        /// <summary>
        /// Reads consecutive property children into the destination through SetString, then
        /// consumes the destination's end tag; an empty uploadDestination adds a destination with
        /// no properties.
        /// </summary>
        private static void ReadXml(XmlReader reader, UploadDestination destination)
        {
            if (reader.IsEmptyElement)
            {
                ReadToNextElement(reader);
                return;
            }

            ReadToNextElement(reader);
            while (reader.NodeType == XmlNodeType.Element && reader.ReadState == ReadState.Interactive &&
                reader.Prefix == NsPrefix && reader.LocalName == TPX_PROP)
            {
                var pair = new NameValuePair();
                ReadXml(reader, pair);
                destination.SetString(pair.Name, pair.Value);
            }

            ReadEndElement(reader, NsPrefix, TPX_UPLOAD_DESTINATION);
        }
        /// <summary>
        /// Async mirror of the destination reader above.
        /// </summary>
        private static async Task ReadXmlAsync(XmlReader reader, UploadDestination destination)
        {
            if (reader.IsEmptyElement)
            {
                await ReadToNextElementAsync(reader);
                return;
            }

            await ReadToNextElementAsync(reader);

            while (reader.NodeType == XmlNodeType.Element && reader.ReadState == ReadState.Interactive &&
                reader.Prefix == NsPrefix && reader.LocalName == TPX_PROP)
            {
                var pair = new NameValuePair();
                await ReadXmlAsync(reader, pair);
                destination.SetString(pair.Name, pair.Value);
            }

            await ReadEndElementAsync(reader, NsPrefix, TPX_UPLOAD_DESTINATION);
        }

        #endregion XML ReadMethods
    }
}
