/*
 * Converts component collections to XML and back. The static constructor runs once before any
 * member is used. It loads an XSD schema embedded in the assembly and builds four shared settings
 * objects: validating reader settings, writer settings (tab-indented, UTF8EncodingEx), and an
 * async copy of each. The public Serialize, Deserialize, ToXml and FromXml overloads hold no logic
 * of their own. They forward to private WriteXml, WriteXmlAsync, ReadXml and ReadXmlAsync
 * overloads, one per target type (Stream, file name or URI, StringBuilder, TextWriter or
 * TextReader). Each of those checks its arguments, creates an XmlWriter or XmlReader from the
 * matching shared settings, and passes it to the XmlWriter or XmlReader overload that does the
 * element work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using EvmeDex.Platform.Utility;
using Properties = EvmeDex.Platform.Components.Properties;

namespace EvmeDex.Platform.Components {

public static partial class ComponentXmlSerializer {
	/// <summary>
	/// Maps a comparison attribute's text to its DBComparisonOps value by exact, case-sensitive
	/// match against the CMPX_DB_ constants. For example, text equal to CMPX_DB_LIKE gives LIKE. A
	/// null string matches no case in a C# string switch, so it falls through to default like any
	/// other unknown text.
	/// </summary>
	private static DBComparisonOps XmlStringToComparisonOp(string s) {
        switch (s) {
            case CMPX_DB_NOOP:
                return DBComparisonOps.NO_OP;
            case CMPX_DB_EQUAL:
                return DBComparisonOps.EQUAL;
            case CMPX_DB_NOTEQUAL:
                return DBComparisonOps.NOT_EQUAL;
            case CMPX_DB_LESSTHAN:
                return DBComparisonOps.LESS_THAN;
            case CMPX_DB_LESSTHANOREQUAL:
                return DBComparisonOps.LESS_THAN_OR_EQUAL;
            case CMPX_DB_GREATERTHAN:
                return DBComparisonOps.GREATER_THAN;
            case CMPX_DB_GREATERTHANOREQUAL:
                return DBComparisonOps.GREATER_THAN_OR_EQUAL;
            case CMPX_DB_ISEMPTY:
                return DBComparisonOps.IS_EMPTY;
            case CMPX_DB_ISNOTEMPTY:
                return DBComparisonOps.IS_NOT_EMPTY;
            case CMPX_DB_LIKE:
                return DBComparisonOps.LIKE;
            case CMPX_DB_NOTLIKE:
                return DBComparisonOps.NOT_LIKE;
            default:
                // Unrecognized text is not an error here: it reads as NO_OP, the same result as
                // the explicit no-op constant, so a misspelled value cannot be told apart from "no
                // comparison" after reading.
                return DBComparisonOps.NO_OP;
        }
    }

	#region String sanitation
	/// <summary>
	/// Forwards to Util.TrimXml with the serializer's namespace prefix and a fixed list of element
	/// names, which Util.TrimXml receives as its allowedEmptyTags argument.
	/// </summary>
	public static string TrimXml(string text) {
		// The list mixes two literal names with serializer constants and is rebuilt on every call.
		// An element name that also needs that handling has to be added here.
		string[] allowedEmptyTags = { "script", CMPX_DE_TEXT, CMPX_TITLE, "prompt", CMPX_HLP_PLAIN, CMPX_FMT_CHOICE, CMPX_PREF, CMPX_CMP_ANNOTATION };
		return Util.TrimXml(text, NsPrefix, allowedEmptyTags);
	}

	#endregion

	#region (De)serialization
	/// <summary>
	/// Because this is a static constructor, an exception thrown here surfaces as
	/// TypeInitializationException, and the whole class is unusable for the rest of the process.
	/// That includes TrimXml and every overload below.
	/// </summary>
	static ComponentXmlSerializer() {
		// The schema is read from the manifest resource named by ResourceName. The callback turns
		// any schema error or warning into an Exception carrying the CMP_INVALID_XSD message, with
		// the original as its inner exception.
		XmlSchema libSchema =
			XmlSchema.Read(
				Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName),
				(sender, e) => throw new Exception(Properties.Resources.CMP_INVALID_XSD, e.Exception)
			);
		// With Qualified, local elements must carry the library namespace to validate, which
		// matches WriteStartElement below always writing NsPrefix and CompLibNamespaceUri.
		libSchema.ElementFormDefault = XmlSchemaForm.Qualified;
		// One schema set is shared by both reader settings objects, so every reader created below
		// validates against the same loaded schema.
		s_schemaSet = new XmlSchemaSet();
		s_schemaSet.Add(libSchema);

		// No ValidationEventHandler is attached, so a schema violation in the input throws an
		// XmlSchemaValidationException while reading. Comments and processing instructions are
		// skipped, but whitespace nodes are kept and reach the code that consumes the reader.
		s_readerSettings = new XmlReaderSettings {
			Async = false,
			ValidationType = ValidationType.Schema,
			Schemas = s_schemaSet,
			IgnoreComments = true,
			IgnoreProcessingInstructions = true,
			IgnoreWhitespace = false
		};

		// XmlReader and XmlWriter instances created with Async = false throw
		// InvalidOperationException when an async method is called on them. Each async path
		// therefore needs its own settings, cloned so that everything except Async stays
		// identical.
		s_readerSettingsAsync = s_readerSettings.Clone();
		s_readerSettingsAsync.Async = true;

		// CheckCharacters = false lets characters outside the XML character range through the
		// writer instead of throwing. ConformanceLevel.Document requires exactly one root element.
		// The Encoding setting only affects Stream and file outputs; StringBuilder and TextWriter
		// outputs use the text target's own encoding.
		s_writerSettings = new XmlWriterSettings {
			Async = false,
			ConformanceLevel = ConformanceLevel.Document,
			CheckCharacters = false,
			Encoding = new UTF8EncodingEx(),
			Indent = true,
			IndentChars = "\t",
		};

		s_writerSettingsAsync = s_writerSettings.Clone();
		s_writerSettingsAsync.Async = true;
	}

	/// <summary>
	/// Overloads without a version argument ask GetSaveAsVersion to pick the version from the
	/// collection itself. The overloads that take saveAsVersion use the caller's value as given.
	/// </summary>
	public static void SerializeComponentCollection(Stream output, ComponentCollection collection) {
		WriteXml(output, collection, GetSaveAsVersion(collection));
	}

	public static void SerializeComponentCollection(String outputFileName, ComponentCollection collection) {
		WriteXml(outputFileName, collection, GetSaveAsVersion(collection));
	}

	public static void SerializeComponentCollection(StringBuilder output, ComponentCollection collection) {
		WriteXml(output, collection, GetSaveAsVersion(collection));
	}

	public static void SerializeComponentCollection(TextWriter output, ComponentCollection collection) {
		WriteXml(output, collection, GetSaveAsVersion(collection));
	}

	public static void SerializeComponentCollection(Stream output, ComponentCollection collection, SaveAsVersion saveAsVersion) {
		WriteXml(output, collection, saveAsVersion);
	}

	public static void SerializeComponentCollection(String outputFileName, ComponentCollection collection, SaveAsVersion saveAsVersion) {
		WriteXml(outputFileName, collection, saveAsVersion);
	}

	public static void SerializeComponentCollection(StringBuilder output, ComponentCollection collection, SaveAsVersion saveAsVersion) {
		WriteXml(output, collection, saveAsVersion);
	}

	public static void SerializeComponentCollection(TextWriter output, ComponentCollection collection, SaveAsVersion saveAsVersion) {
		WriteXml(output, collection, saveAsVersion);
	}

	/// <summary>
	/// Serialize an IEnumerable&lt;Component&gt; into XML and writes to output.
	/// </summary>
	/// <param name="output">Stream in which to write serialized Component object. Do not specify stream along with filename.</param>
	/// <param name="components">Enumerable of Components to serialize</param>
	public static void SerializeComponents(Stream output, IEnumerable<Component> components, SaveAsVersion saveAsVersion = SaveAsVersion.CURRENT) {
		WriteXml(output, components, saveAsVersion);
	}

	/// <summary>
	/// Serialize an IEnumerable&lt;Component&gt; into XML and writes to file at specified path.
	/// </summary>
	/// <param name="outputFileName">Path of file in which to write serialized Component object. Do not specify file along with stream.</param>
	/// <param name="components">Enumerable of Components to serialize</param>
	public static void SerializeComponents(String outputFileName, IEnumerable<Component> components, SaveAsVersion saveAsVersion = SaveAsVersion.CURRENT) {
		WriteXml(outputFileName, components, saveAsVersion);
	}

	public static void SerializeComponents(StringBuilder output, IEnumerable<Component> components, SaveAsVersion saveAsVersion = SaveAsVersion.CURRENT) {
		WriteXml(output, components, saveAsVersion);
	}

	public static void SerializeComponents(TextWriter output, IEnumerable<Component> components, SaveAsVersion saveAsVersion = SaveAsVersion.CURRENT) {
		WriteXml(output, components, saveAsVersion);
	}

	/// <summary>
	/// The async overloads mirror the synchronous ones argument for argument. ConfigureAwait(false)
	/// keeps continuations off the caller's synchronization context.
	/// </summary>
	public static async Task SerializeComponentCollectionAsync(Stream output, ComponentCollection collection, CancellationToken ct = default(CancellationToken)) {
		await WriteXmlAsync(output, collection, GetSaveAsVersion(collection), ct).ConfigureAwait(false);
	}

	public static async Task SerializeComponentCollectionAsync(String outputFileName, ComponentCollection collection, CancellationToken ct = default(CancellationToken)) {
		await WriteXmlAsync(outputFileName, collection, GetSaveAsVersion(collection), ct).ConfigureAwait(false);
	}

	public static async Task SerializeComponentCollectionAsync(StringBuilder output, ComponentCollection collection, CancellationToken ct = default(CancellationToken)) {
		await WriteXmlAsync(output, collection, GetSaveAsVersion(collection), ct).ConfigureAwait(false);
	}

	public static async Task SerializeComponentCollectionAsync(TextWriter output, ComponentCollection collection, CancellationToken ct = default(CancellationToken)) {
		await WriteXmlAsync(output, collection, GetSaveAsVersion(collection), ct).ConfigureAwait(false);
	}

	public static async Task SerializeComponentCollectionAsync(Stream output, ComponentCollection collection, SaveAsVersion saveAsVersion, CancellationToken ct = default(CancellationToken)) {
		await WriteXmlAsync(output, collection, saveAsVersion, ct).ConfigureAwait(false);
	}

	public static async Task SerializeComponentCollectionAsync(String outputFileName, ComponentCollection collection, SaveAsVersion saveAsVersion, CancellationToken ct = default(CancellationToken)) {
		await WriteXmlAsync(outputFileName, collection, saveAsVersion, ct).ConfigureAwait(false);
	}

	public static async Task SerializeComponentCollectionAsync(StringBuilder output, ComponentCollection collection, SaveAsVersion saveAsVersion, CancellationToken ct = default(CancellationToken)) {
		await WriteXmlAsync(output, collection, saveAsVersion, ct).ConfigureAwait(false);
	}

	public static async Task SerializeComponentCollectionAsync(TextWriter output, ComponentCollection collection, SaveAsVersion saveAsVersion, CancellationToken ct = default(CancellationToken)) {
		await WriteXmlAsync(output, collection, saveAsVersion, ct).ConfigureAwait(false);
	}

	public static async Task SerializeComponentsAsync(Stream output, IEnumerable<Component> components, SaveAsVersion saveAsVersion = SaveAsVersion.CURRENT, CancellationToken ct = default(CancellationToken)) {
		await WriteXmlAsync(output, components, saveAsVersion, ct).ConfigureAwait(false);
	}

	public static async Task SerializeComponentsAsync(String outputFileName, IEnumerable<Component> components, SaveAsVersion saveAsVersion = SaveAsVersion.CURRENT, CancellationToken ct = default(CancellationToken)) {
		await WriteXmlAsync(outputFileName, components, saveAsVersion, ct).ConfigureAwait(false);
	}

	public static async Task SerializeComponentsAsync(StringBuilder output, IEnumerable<Component> components, SaveAsVersion saveAsVersion = SaveAsVersion.CURRENT, CancellationToken ct = default(CancellationToken)) {
		await WriteXmlAsync(output, components, saveAsVersion, ct).ConfigureAwait(false);
	}

	public static async Task SerializeComponentsAsync(TextWriter output, IEnumerable<Component> components, SaveAsVersion saveAsVersion = SaveAsVersion.CURRENT, CancellationToken ct = default(CancellationToken)) {
		await WriteXmlAsync(output, components, saveAsVersion, ct).ConfigureAwait(false);
	}


	/// <summary>
	/// Deserializes into a collection the caller already owns. The reader's content is added to
	/// that instance rather than returned as a new one.
	/// </summary>
	public static void DeserializeComponentCollection(Stream input, ComponentCollection collection) {
		ReadXml(input, collection);
	}

	/// <summary>
	/// The string is handed to XmlReader.Create as a URI, so a file path or an absolute URL is
	/// resolved by the reader itself.
	/// </summary>
	public static void DeserializeComponentCollection(String inputUri, ComponentCollection collection) {
		ReadXml(inputUri, collection);
	}

	public static void DeserializeComponentCollection(TextReader input, ComponentCollection collection) {
		ReadXml(input, collection);
	}

	public static async Task DeserializeComponentCollectionAsync(Stream input, ComponentCollection collection, CancellationToken ct = default(CancellationToken)) {
		await ReadXmlAsync(input, collection, ct).ConfigureAwait(false);
	}

	public static async Task DeserializeComponentCollectionAsync(String inputUri, ComponentCollection collection, CancellationToken ct = default(CancellationToken)) {
		await ReadXmlAsync(inputUri, collection, ct).ConfigureAwait(false);
	}

	public static async Task DeserializeComponentCollectionAsync(TextReader input, ComponentCollection collection, CancellationToken ct = default(CancellationToken)) {
		await ReadXmlAsync(input, collection, ct).ConfigureAwait(false);
	}


	/// <summary>
	/// These overloads create and return a new collection, so the caller does not supply one.
	/// </summary>
	public static ComponentCollection DeserializeComponentCollection(Stream input) {
		return ReadXml(input);
	}

	public static ComponentCollection DeserializeComponentCollection(String inputUri) {
		return ReadXml(inputUri);
	}

	public static ComponentCollection DeserializeComponentCollection(TextReader input) {
		return ReadXml(input);
	}

	public static async Task<ComponentCollection> DeserializeComponentCollectionAsync(Stream input, CancellationToken ct = default(CancellationToken)) {
		return await ReadXmlAsync(input, ct).ConfigureAwait(false);
	}

	public static async Task<ComponentCollection> DeserializeComponentCollectionAsync(String inputUri, CancellationToken ct = default(CancellationToken)) {
		return await ReadXmlAsync(inputUri, ct).ConfigureAwait(false);
	}

	public static async Task<ComponentCollection> DeserializeComponentCollectionAsync(TextReader input, CancellationToken ct = default(CancellationToken)) {
		return await ReadXmlAsync(input, ct).ConfigureAwait(false);
	}


	/// <summary>
	/// Null is rejected here, before the string is wrapped in a StringReader and run through the
	/// same validating TextReader path as any other input.
	/// </summary>
	public static ComponentCollection FromXml(String cmpXml) {
		if (cmpXml == null)
			throw new ArgumentNullException(nameof(cmpXml));
		return DeserializeComponentCollection(new StringReader(cmpXml));
	}

	public static async Task<ComponentCollection> FromXmlAsync(String cmpXml, CancellationToken ct = default(CancellationToken)) {
		if (cmpXml == null)
			throw new ArgumentNullException(nameof(cmpXml));
		return await DeserializeComponentCollectionAsync(new StringReader(cmpXml), ct);
	}

	/// <summary>
	/// The XML is built in a StringBuilder, so it goes through the TextWriter-style path. Any XML
	/// declaration written then reports the string's UTF-16 encoding rather than UTF8EncodingEx.
	/// </summary>
	public static string ToXml(this ComponentCollection collection) {
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));
		var sb = new StringBuilder();
		SerializeComponentCollection(sb, collection);
		return sb.ToString();
	}

	public static async Task<String> ToXmlAsync(this ComponentCollection collection, CancellationToken ct = default(CancellationToken)) {
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));
		var sb = new StringBuilder();
		await SerializeComponentCollectionAsync(sb, collection, ct);
		return sb.ToString();
	}

	/// <summary>
	/// Each component is deep-copied with DeepCopy(false) before being added, so the caller's
	/// objects are never placed in the temporary collection. Because the result then goes through
	/// the collection path, the version comes from GetSaveAsVersion on that temporary collection,
	/// not the CURRENT default used by SerializeComponents. A null element fails at DeepCopy.
	/// </summary>
	public static string ToXml(this IEnumerable<Component> components) {
		if (components == null)
			throw new ArgumentNullException(CMPX_COMPONENTS);
		ComponentCollection collection = new ComponentCollection();
		foreach (Component c in components)
			collection.AddComponent(c.DeepCopy(false));
		return collection.ToXml();
	}

	/// <summary>
	/// Cancellation is checked before each copy, so a long sequence can stop before any XML is
	/// written. The token is also passed on to the serialization itself.
	/// </summary>
	public static async Task<String> ToXmlAsync(this IEnumerable<Component> components, CancellationToken ct = default(CancellationToken)) {
		if (components == null)
			throw new ArgumentNullException(CMPX_COMPONENTS);
		var coll = new ComponentCollection();
		foreach (Component c in components) {
			ct.ThrowIfCancellationRequested();
			coll.AddComponent(c.DeepCopy(false));
		}
		return await coll.ToXmlAsync(ct);
	}

	/// <summary>
	/// A single component is wrapped the same way: it is deep-copied into a one-element collection
	/// and serialized through the collection path.
	/// </summary>
	public static string ToXml(this Component component) {
		if (component == null)
			throw new ArgumentNullException(nameof(component));
		ComponentCollection collection = new ComponentCollection();
		collection.AddComponent(component.DeepCopy(false));
		return collection.ToXml();
	}

	public static async Task<String> ToXmlAsync(this Component component, CancellationToken ct = default(CancellationToken)) {
		if (component == null)
			throw new ArgumentNullException(nameof(component));
		var coll = new ComponentCollection();
		coll.AddComponent(component.DeepCopy(false));
		return await coll.ToXmlAsync(ct);
	}

	/// <summary>
	/// CanWrite is checked before a writer is created, so a read-only stream fails with
	/// ArgumentException carrying CMP_STREAM_CANNOT_WRITE instead of failing partway through
	/// writing.
	/// </summary>
	private static void WriteXml(Stream output, ComponentCollection collection, SaveAsVersion saveAsVersion) {
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		if (!output.CanWrite)
			throw new ArgumentException(Properties.Resources.CMP_STREAM_CANNOT_WRITE, nameof(output));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		// The collection is passed twice, once as the collection and once as the component
		// sequence, while the IEnumerable overloads pass null in the first position. Disposing the
		// writer flushes it, but the caller's stream stays open because CloseOutput keeps its
		// default of false.
		using (XmlWriter writer = XmlWriter.Create(output, s_writerSettings))
			WriteXml(writer, collection, collection, saveAsVersion);
	}

	/// <summary>
	/// An empty file name is rejected with ArgumentNullException too, not ArgumentException.
	/// XmlWriter.Create creates the file or overwrites an existing one, and disposing the writer
	/// closes it.
	/// </summary>
	private static void WriteXml(String outputFileName, ComponentCollection collection, SaveAsVersion saveAsVersion) {
		if (String.IsNullOrEmpty(outputFileName))
			throw new ArgumentNullException(nameof(outputFileName));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlWriter writer = XmlWriter.Create(outputFileName, s_writerSettings))
			WriteXml(writer, collection, collection, saveAsVersion);
	}

	/// <summary>
	/// The XML is appended to whatever the builder already contains. The builder is not cleared
	/// first.
	/// </summary>
	private static void WriteXml(StringBuilder output, ComponentCollection collection, SaveAsVersion saveAsVersion) {
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlWriter writer = XmlWriter.Create(output, s_writerSettings))
			WriteXml(writer, collection, collection, saveAsVersion);
	}

	/// <summary>
	/// The caller's TextWriter is flushed on dispose but left open, so it can be written to after
	/// the XML.
	/// </summary>
	private static void WriteXml(TextWriter output, ComponentCollection collection, SaveAsVersion saveAsVersion) {
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlWriter writer = XmlWriter.Create(output, s_writerSettings))
			WriteXml(writer, collection, collection, saveAsVersion);
	}


	/// <summary>
	/// Passing null as the collection tells the core writer that only a bare component sequence is
	/// available.
	/// </summary>
	private static void WriteXml(Stream output, IEnumerable<Component> components, SaveAsVersion saveAsVersion) {
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		if (!output.CanWrite)
			throw new ArgumentException(Properties.Resources.CMP_STREAM_CANNOT_WRITE, nameof(output));
		if (components == null)
			throw new ArgumentNullException(CMPX_COMPONENTS);

		using (XmlWriter writer = XmlWriter.Create(output, s_writerSettings))
			WriteXml(writer, null, components, saveAsVersion);
	}

	private static void WriteXml(String outputFileName, IEnumerable<Component> components, SaveAsVersion saveAsVersion) {
		if (String.IsNullOrEmpty(outputFileName))
			throw new ArgumentNullException(nameof(outputFileName));
		if (components == null)
			throw new ArgumentNullException(CMPX_COMPONENTS);

		using (XmlWriter writer = XmlWriter.Create(outputFileName, s_writerSettings))
			WriteXml(writer, null, components, saveAsVersion);
	}

	private static void WriteXml(StringBuilder output, IEnumerable<Component> components, SaveAsVersion saveAsVersion) {
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		if (components == null)
			throw new ArgumentNullException(CMPX_COMPONENTS);

		using (XmlWriter writer = XmlWriter.Create(output, s_writerSettings))
			WriteXml(writer, null, components, saveAsVersion);
	}

	private static void WriteXml(TextWriter output, IEnumerable<Component> components, SaveAsVersion saveAsVersion) {
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		if (components == null)
			throw new ArgumentNullException(CMPX_COMPONENTS);

		using (XmlWriter writer = XmlWriter.Create(output, s_writerSettings))
			WriteXml(writer, null, components, saveAsVersion);
	}


	/// <summary>
	/// Same checks as the synchronous Stream overload, but the writer is built from
	/// s_writerSettingsAsync, the only settings that allow the async writer calls made downstream.
	/// </summary>
	private static async Task WriteXmlAsync(Stream output, ComponentCollection collection, SaveAsVersion saveAsVersion, CancellationToken ct) {
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		if (!output.CanWrite)
			throw new ArgumentException(Properties.Resources.CMP_STREAM_CANNOT_WRITE, nameof(output));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlWriter writer = XmlWriter.Create(output, s_writerSettingsAsync))
			await WriteXmlAsync(writer, collection, collection, saveAsVersion, ct).ConfigureAwait(false);
	}

	/// <summary>
	/// The async file variant rejects an empty name exactly as the synchronous one does.
	/// </summary>
	private static async Task WriteXmlAsync(String outputFileName, ComponentCollection collection, SaveAsVersion saveAsVersion, CancellationToken ct) {
		if (String.IsNullOrEmpty(outputFileName))
			throw new ArgumentNullException(nameof(outputFileName));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlWriter writer = XmlWriter.Create(outputFileName, s_writerSettingsAsync))
			await WriteXmlAsync(writer, collection, collection, saveAsVersion, ct).ConfigureAwait(false);
	}

	private static async Task WriteXmlAsync(StringBuilder output, ComponentCollection collection, SaveAsVersion saveAsVersion, CancellationToken ct) {
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlWriter writer = XmlWriter.Create(output, s_writerSettingsAsync))
			await WriteXmlAsync(writer, collection, collection, saveAsVersion, ct).ConfigureAwait(false);
	}

	private static async Task WriteXmlAsync(TextWriter output, ComponentCollection collection, SaveAsVersion saveAsVersion, CancellationToken ct) {
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlWriter writer = XmlWriter.Create(output, s_writerSettingsAsync))
			await WriteXmlAsync(writer, collection, collection, saveAsVersion, ct).ConfigureAwait(false);
	}


	/// <summary>
	/// The async component-sequence overloads combine the null-collection convention with the async
	/// writer settings.
	/// </summary>
	private static async Task WriteXmlAsync(Stream output, IEnumerable<Component> components, SaveAsVersion saveAsVersion, CancellationToken ct) {
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		if (!output.CanWrite)
			throw new ArgumentException(Properties.Resources.CMP_STREAM_CANNOT_WRITE, nameof(output));
		if (components == null)
			throw new ArgumentNullException(CMPX_COMPONENTS);

		using (XmlWriter writer = XmlWriter.Create(output, s_writerSettingsAsync))
			await WriteXmlAsync(writer, null, components, saveAsVersion, ct).ConfigureAwait(false);
	}

	private static async Task WriteXmlAsync(String outputFileName, IEnumerable<Component> components, SaveAsVersion saveAsVersion, CancellationToken ct) {
		if (String.IsNullOrEmpty(outputFileName))
			throw new ArgumentNullException(nameof(outputFileName));
		if (components == null)
			throw new ArgumentNullException(CMPX_COMPONENTS);

		using (XmlWriter writer = XmlWriter.Create(outputFileName, s_writerSettingsAsync))
			await WriteXmlAsync(writer, null, components, saveAsVersion, ct).ConfigureAwait(false);
	}

	private static async Task WriteXmlAsync(StringBuilder output, IEnumerable<Component> components, SaveAsVersion saveAsVersion, CancellationToken ct) {
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		if (components == null)
			throw new ArgumentNullException(CMPX_COMPONENTS);

		using (XmlWriter writer = XmlWriter.Create(output, s_writerSettingsAsync))
			await WriteXmlAsync(writer, null, components, saveAsVersion, ct).ConfigureAwait(false);
	}
	private static async Task WriteXmlAsync(TextWriter output, IEnumerable<Component> components, SaveAsVersion saveAsVersion, CancellationToken ct) {
		if (output == null)
			throw new ArgumentNullException(nameof(output));
		if (components == null)
			throw new ArgumentNullException(CMPX_COMPONENTS);

		using (XmlWriter writer = XmlWriter.Create(output, s_writerSettingsAsync))
			await WriteXmlAsync(writer, null, components, saveAsVersion, ct).ConfigureAwait(false);
	}

	/// <summary>
	/// The reader validates while it reads, so invalid input throws out of the reading code. The
	/// stream is not closed, because CloseInput keeps its default of false.
	/// </summary>
	private static void ReadXml(Stream input, ComponentCollection collection) {
		if (input == null)
			throw new ArgumentNullException(nameof(input));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlReader reader = XmlReader.Create(input, s_readerSettings))
			ReadXml(reader, collection);
	}

	/// <summary>
	/// The new collection is returned only if reading finishes. If validation or parsing throws,
	/// the partly filled collection is discarded along with the exception.
	/// </summary>
	private static ComponentCollection ReadXml(Stream input) {
		ComponentCollection collection = new ComponentCollection();

		if (input == null)
			throw new ArgumentNullException(nameof(input));

		using (XmlReader reader = XmlReader.Create(input, s_readerSettings))
			ReadXml(reader, collection);
		return collection;
	}

	/// <summary>
	/// Null and empty URIs are both rejected here with ArgumentNullException.
	/// </summary>
	private static void ReadXml(String inputUri, ComponentCollection collection) {
		if (String.IsNullOrEmpty(inputUri))
			throw new ArgumentNullException(nameof(inputUri));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlReader reader = XmlReader.Create(inputUri, s_readerSettings))
			ReadXml(reader, collection);
	}

	private static ComponentCollection ReadXml(String inputUri) {
		ComponentCollection collection = new ComponentCollection();

		if (String.IsNullOrEmpty(inputUri))
			throw new ArgumentNullException(nameof(inputUri));

		using (XmlReader reader = XmlReader.Create(inputUri, s_readerSettings))
			ReadXml(reader, collection);
		return collection;
	}

	/// <summary>
	/// The TextReader's own decoding is used, so any encoding named in the XML declaration has no
	/// effect on this path.
	/// </summary>
	private static void ReadXml(TextReader input, ComponentCollection collection) {
		if (input == null)
			throw new ArgumentNullException(nameof(input));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlReader reader = XmlReader.Create(input, s_readerSettings))
			ReadXml(reader, collection);
	}

	private static ComponentCollection ReadXml(TextReader input) {
		ComponentCollection collection = new ComponentCollection();

		if (input == null)
			throw new ArgumentNullException(nameof(input));

		using (XmlReader reader = XmlReader.Create(input, s_readerSettings))
			ReadXml(reader, collection);
		return collection;
	}

	/// <summary>
	/// Uses s_readerSettingsAsync so that the async reader calls made downstream are permitted.
	/// </summary>
	private static async Task ReadXmlAsync(Stream input, ComponentCollection collection, CancellationToken ct) {
		if (input == null)
			throw new ArgumentNullException(nameof(input));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlReader reader = XmlReader.Create(input, s_readerSettingsAsync)) {
			await ReadXmlAsync(reader, collection, ct).ConfigureAwait(false);
		}
	}

	private static async Task<ComponentCollection> ReadXmlAsync(Stream input, CancellationToken ct) {
		ComponentCollection collection = new ComponentCollection();
		if (input == null)
			throw new ArgumentNullException(nameof(input));

		using (XmlReader reader = XmlReader.Create(input, s_readerSettingsAsync)) {
			await ReadXmlAsync(reader, collection, ct).ConfigureAwait(false);
		}

		return collection;
	}

	/// <summary>
	/// Only null is checked here. An empty string is passed on to XmlReader.Create instead of being
	/// rejected as in the synchronous URI overloads.
	/// </summary>
	private static async Task ReadXmlAsync(String inputUri, ComponentCollection collection, CancellationToken ct) {
		if (inputUri == null)
			throw new ArgumentNullException(nameof(inputUri));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlReader reader = XmlReader.Create(inputUri, s_readerSettingsAsync)) {
			await ReadXmlAsync(reader, collection, ct).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// Returns a new collection once the async read completes. A cancellation or validation
	/// exception propagates and no collection is returned.
	/// </summary>
	private static async Task<ComponentCollection> ReadXmlAsync(String inputUri, CancellationToken ct) {
		if (inputUri == null)
			throw new ArgumentNullException(nameof(inputUri));

		ComponentCollection collection = new ComponentCollection();

		using (XmlReader reader = XmlReader.Create(inputUri, s_readerSettingsAsync)) {
			await ReadXmlAsync(reader, collection, ct).ConfigureAwait(false);
		}

		return collection;
	}

	private static async Task ReadXmlAsync(TextReader input, ComponentCollection collection, CancellationToken ct) {
		if (input == null)
			throw new ArgumentNullException(nameof(input));
		if (collection == null)
			throw new ArgumentNullException(nameof(collection));

		using (XmlReader reader = XmlReader.Create(input, s_readerSettingsAsync)) {
			await ReadXmlAsync(reader, collection, ct).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// The TextReader counterpart of the two overloads above, also building a fresh collection.
	/// </summary>
	private static async Task<ComponentCollection> ReadXmlAsync(TextReader input, CancellationToken ct) {
		ComponentCollection collection = new ComponentCollection();
		if (input == null)
			throw new ArgumentNullException(nameof(input));

		using (XmlReader reader = XmlReader.Create(input, s_readerSettingsAsync)) {
			await ReadXmlAsync(reader, collection, ct).ConfigureAwait(false);
		}

		return collection;
	}

	#region XML Serialization Utilities
	/// <summary>
	/// Every element is written with NsPrefix in CompLibNamespaceUri, which keeps output valid
	/// against the schema's qualified element form.
	/// </summary>
	private static void WriteStartElement(XmlWriter writer, string name) {
		writer.WriteStartElement(NsPrefix, name, CompLibNamespaceUri);
	}

	private static async Task WriteStartElementAsync(XmlWriter writer, string name) {
		await writer.WriteStartElementAsync(NsPrefix, name, CompLibNamespaceUri);
	}

	/// <summary>
	/// Attributes get no prefix and no namespace, so they are written unqualified on whatever
	/// element is open.
	/// </summary>
	private static void WriteAttribute(XmlWriter writer, String name, String value) {
		writer.WriteAttributeString(null, name, null, value);
	}

	private static async Task WriteAttributeAsync(XmlWriter writer, String name, String value) {
		await writer.WriteAttributeStringAsync(null, name, null, value);
	}

	/// <summary>
	/// A char is written as a one-character string, for example 'x' becomes "x".
	/// </summary>
	private static void WriteAttribute(XmlWriter writer, String name, Char value) {
		writer.WriteAttributeString(null, name, null, value.ToString());
	}

	private static async Task WriteAttributeAsync(XmlWriter writer, String name, Char value) {
		await writer.WriteAttributeStringAsync(null, name, null, value.ToString());
	}

	/// <summary>
	/// The number is written with XmlConvert.ToString(), which does not depend on the current culture.
	/// </summary>
	private static void WriteAttribute(XmlWriter writer, String name, Int32 value) {
		// For example, 1234 is always written as "1234", never with a group separator such as
		// "1,234".
		writer.WriteAttributeString(null, name, null, XmlConvert.ToString(value));
	}
	#endregion
	#endregion
}

}
