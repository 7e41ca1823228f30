/*
 * Writes template properties as XML, with a root element in a fixed namespace and one named
 * property element per key/value pair, in the order the properties enumerate. Reading checks the
 * root's name and namespace, then turns every property element into a SetString call and skips all
 * other nodes. XML and argument errors are wrapped in TemplatePropertiesSerializationException.
 * The Async methods run the synchronous ones through Task.Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Reads and writes a template's configuration file: its <see cref="TemplateProperties"/> as named property elements.
	/// </summary>
	public static class TemplatePropertiesXmlSerializer
	{
		private const string NsPrefix = "hd";
		private const string NamespaceUri = "http://www.evmedex.com/schemas/template_properties/2009";
		private const string TPX_ROOT = "templateProperties";
		private const string TPX_VERSION = "version";
		private const string TPX_PROP = "property";
		private const string TPX_NAME = "name";

		public static void SerializeTemplateProperties(string outputFileName, TemplateProperties properties)
		{
			if (String.IsNullOrEmpty(outputFileName))
				throw new ArgumentNullException(nameof(outputFileName));
			// File.Create truncates an existing file before anything is written, so a failure
			// while writing leaves the old contents lost.
			using (Stream output = File.Create(outputFileName))
				SerializeTemplateProperties(output, properties);
		}

		public static void SerializeTemplateProperties(Stream output, TemplateProperties properties)
		{
			if (properties == null)
				throw new ArgumentNullException(nameof(properties));
			// UTF-8 without a byte order mark, indented with tabs.
			var settings = new XmlWriterSettings { Indent = true, IndentChars = "\t", Encoding = new System.Text.UTF8Encoding(false) };
			using (XmlWriter writer = XmlWriter.Create(output, settings)) {
				writer.WriteStartElement(NsPrefix, TPX_ROOT, NamespaceUri);
				// The version is written but never checked on reading.
				writer.WriteAttributeString(TPX_VERSION, "1");
				foreach (KeyValuePair<string, string> prop in properties) {
					writer.WriteStartElement(NsPrefix, TPX_PROP, NamespaceUri);
					writer.WriteAttributeString(TPX_NAME, prop.Key);
					writer.WriteString(prop.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		public static Task SerializeTemplatePropertiesAsync(string outputFileName, TemplateProperties properties)
		{
			// Exceptions from the synchronous method surface when the returned task is awaited.
			return Task.Run(() => SerializeTemplateProperties(outputFileName, properties));
		}

		public static TemplateProperties DeserializeTemplateProperties(string inputFileName)
		{
			using (Stream input = File.OpenRead(inputFileName))
				return DeserializeTemplateProperties(input);
		}

		/// <summary>
		/// The stream is left open for the caller, because XmlReaderSettings keeps CloseInput false
		/// by default.
		/// </summary>
		public static TemplateProperties DeserializeTemplateProperties(Stream input)
		{
			var result = new TemplateProperties();
			try {
				var settings = new XmlReaderSettings { IgnoreComments = true, IgnoreProcessingInstructions = true, IgnoreWhitespace = true };
				using (XmlReader reader = XmlReader.Create(input, settings)) {
					reader.MoveToContent();
					// MoveToContent has put the reader on the root element; a wrong name or
					// namespace throws here, outside the catch blocks below, so it keeps its own
					// message.
					if (reader.LocalName != TPX_ROOT || reader.NamespaceURI != NamespaceUri)
						throw new TemplatePropertiesSerializationException(Properties.Resources.CMP_UNKNOWN_XML_FORMAT);
					// Read descends into child nodes, so a property element is picked up at any
					// depth under the root, and every other node, including end tags, is stepped
					// over one at a time until EOF.
					reader.Read();
					while (!reader.EOF) {
						if (reader.NodeType == XmlNodeType.Element && reader.LocalName == TPX_PROP && reader.NamespaceURI == NamespaceUri) {
							string name = reader.GetAttribute(TPX_NAME);
							// ReadElementContentAsString leaves the reader on the next node already.
							result.SetString(name, reader.ReadElementContentAsString());
						}
						else
							reader.Read();
					}
				}
			}
			catch (XmlException ex) {
				// Malformed XML and an ArgumentException raised while reading or storing a
				// property get the same message, and the original exception is kept as the inner
				// one.
				throw new TemplatePropertiesSerializationException(Properties.Resources.CMP_INVALID_XML, ex);
			}
			catch (ArgumentException ex) {
				throw new TemplatePropertiesSerializationException(Properties.Resources.CMP_INVALID_XML, ex);
			}
			// The loaded values are the file's, so they are not a change (as a loaded component collection).
			result.IsModified = false;
			return result;
		}

		public static Task<TemplateProperties> DeserializeTemplatePropertiesAsync(string inputFileName)
		{
			return Task.Run(() => DeserializeTemplateProperties(inputFileName));
		}

		public static Task<TemplateProperties> DeserializeTemplatePropertiesAsync(Stream input)
		{
			return Task.Run(() => DeserializeTemplateProperties(input));
		}
	}
}
