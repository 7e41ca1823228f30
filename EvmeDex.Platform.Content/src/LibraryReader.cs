/*
 * Turns library XML, validated against an embedded schema, into a tree of Library,
 * FolderLibraryItem, UrlLibraryItem and CommandLineLibraryItem objects. Each ReadLibraryAsync
 * overload opens an XmlReader with the shared settings and hands it to ReadRootFolderAsync. That
 * method finds the library element, reads its title and optional description, then calls
 * ReadFolderContentsAsync, which sends folder elements to ReadFolderAsync (which recurses back
 * into ReadFolderContentsAsync) and item elements to ReadItemAsync. Every step leaves the reader
 * just past what it consumed, so the caller carries on from there. Unrecognised attributes are
 * kept as OtherAttribute lists and elements from other namespaces as raw XML strings, while
 * GetLibraryTitle only scans for the root title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;

namespace EvmeDex.Platform.Content
{
    public static class LibraryReader
    {
        /// <summary>
        /// The reader settings use this same table, so the element and attribute names the reader
        /// reports are atomized against the strings added here.
        /// </summary>
        private static readonly NameTable s_nameTable;
        private static readonly string s_libraryElem;
        private static readonly string s_folderElem;
        private static readonly string s_itemElem;
        private static readonly string s_descriptionElem;
        private static readonly string s_titleAttr;
        private static readonly string s_filenameAttr;
        private static readonly string s_favoriteAttr;
        private static readonly string s_library2009NamespaceUri;

        /// <summary>
        /// Manifest resource name of the XSD embedded in this assembly; the static constructor
        /// loads the schema from it.
        /// </summary>
        private const string Library2009SchemaResourceName = "EvmeDex.Platform.Content.Library_2009.xsd";
        private const string Library2009NamespaceUri = "http://www.evmedex.com/schemas/library/2009";

        private static readonly XmlReaderSettings s_v2009ReaderSettings;

        /// <summary>
        /// Runs once before first use; if the embedded schema cannot be read, the handler throws
        /// and the type cannot be initialised, so every later call to this class fails.
        /// </summary>
        static LibraryReader()
        {
            s_nameTable = new NameTable();
            s_libraryElem = s_nameTable.Add("library");
            s_folderElem = s_nameTable.Add("folder");
            s_itemElem = s_nameTable.Add("item");
            s_descriptionElem = s_nameTable.Add("description");
            s_titleAttr = s_nameTable.Add("title");
            s_filenameAttr = s_nameTable.Add("filename");
            s_favoriteAttr = s_nameTable.Add("favorite");
            s_library2009NamespaceUri = s_nameTable.Add(Library2009NamespaceUri);

            XmlSchema schema = XmlSchema.Read(Assembly.GetExecutingAssembly().GetManifestResourceStream(Library2009SchemaResourceName), delegate (object s, ValidationEventArgs e)
            {
                throw new Exception(string.Format("A library XSD with the resource name '{0}' cannot be read.", Library2009SchemaResourceName), e.Exception);
            });
            // Qualified means locally declared elements in a library file must also be in the
            // schema's namespace to validate.
            schema.ElementFormDefault = XmlSchemaForm.Qualified;
            var schemaSet = new XmlSchemaSet();
            schemaSet.Add(schema);

            // Async must be true, or the ReadAsync family of calls used below throws
            // InvalidOperationException. With schema validation and no event handler attached, any
            // validation error is thrown while reading. Ignoring whitespace and comments lets the
            // code check the very next node after a start tag for a description element.
            s_v2009ReaderSettings = new XmlReaderSettings()
            {
                Async = true,
                ValidationType = ValidationType.Schema,
                Schemas = schemaSet,
                NameTable = s_nameTable,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true
            };
        }

        /// <summary>
        /// Reads a Library from a Stream.
        /// </summary>
        /// <param name="stream">The Stream to read the Library from.</param>
        /// <returns>A Library instance.</returns>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="stream"/> is null.</exception>
        /// <exception cref="System.ArgumentException">Parameter <paramref name="stream"/> cannot be read from.</exception>
        /// <exception cref="XmlException">Exception thrown while reading or parsing the Library file.</exception>
        public static async Task<Library> ReadLibraryAsync(Stream stream)
        {
            // Checked before creating the reader so the caller gets an argument exception rather
            // than an XML error.
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (!stream.CanRead)
                throw new ArgumentException("Stream cannot be read from.", "stream");

            // CloseInput is left at its default, so disposing the reader leaves the caller's
            // stream open.
            using (var reader = XmlReader.Create(stream, s_v2009ReaderSettings))
            {
                return await ReadRootFolderAsync(reader).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads a Library from a file system path or URL.
        /// </summary>
        /// <param name="inputUri">A file system path or URL.</param>
        /// <returns>Library.</returns>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="inputUri"/> is null.</exception>
        /// <exception cref="XmlException">Exception thrown while reading or parsing the Library file.</exception>
        public static async Task<Library> ReadLibraryAsync(string inputUri)
        {
            // An empty string is rejected with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(inputUri))
                throw new ArgumentNullException("inputUri");

            using (var reader = XmlReader.Create(inputUri, s_v2009ReaderSettings))
            {
                return await ReadRootFolderAsync(reader).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads a Library from a TextReader.
        /// </summary>
        /// <param name="textReader">The TextReader.</param>
        /// <returns>Library.</returns>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="textReader"/> is null.</exception>
        /// <exception cref="XmlException">Exception thrown while reading or parsing the Library file.</exception>
        public static async Task<Library> ReadLibraryAsync(TextReader textReader)
        {
            if (textReader == null)
                throw new ArgumentNullException("textReader");

            // As with the stream overload, the TextReader stays open for the caller after this
            // reader is disposed.
            using (var reader = XmlReader.Create(textReader, s_v2009ReaderSettings))
            {
                return await ReadRootFolderAsync(reader).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads the title of a Library from a Stream.
        /// </summary>
        /// <param name="stream">The Stream to read the Library from.</param>
        /// <returns>The title of the Library, or null if no library element is found.</returns>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="stream"/> is null.</exception>
        /// <exception cref="System.ArgumentException">Parameter <paramref name="stream"/> cannot be read from.</exception>
        /// <exception cref="XmlException">Exception thrown while reading or parsing the Library file.</exception>
        public static async Task<string> GetLibraryTitle(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (!stream.CanRead)
                throw new ArgumentException("Stream cannot be read from.", "stream");

            using (var reader = XmlReader.Create(stream, s_v2009ReaderSettings))
            {
                // Moves node by node and stops at the first library element, so the rest of the
                // file is not read or validated.
                await reader.ReadAsync().ConfigureAwait(false);
                while (reader.ReadState == ReadState.Interactive)
                {
                    // The local name is tested first, so a library element in any namespace stops
                    // the scan, and the namespace check below then decides whether it is accepted.
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == s_libraryElem)
                    {
                        // A library element in any namespace other than the 2009 one is treated as
                        // a file in an older format.
                        if (reader.NamespaceURI != s_library2009NamespaceUri)
                            throw new Exception(Properties.Resources.CannotReadOlderVersionLibraryFile);

                        // GetAttribute returns null when the title attribute is absent.
                        return reader.GetAttribute(s_titleAttr);
                    }
                    await reader.ReadAsync().ConfigureAwait(false);
                }
                // Reached when the input ends without any library element.
                return null;
            }
        }

        /// <summary>
        /// Starts before the first node and loops until the library end tag has been passed; it
        /// returns null if no library element is found.
        /// </summary>
        private static async Task<Library> ReadRootFolderAsync(XmlReader reader)
        {
            Library rootFolderItem = null;
            bool rootFolderRead = false;
            await reader.ReadAsync().ConfigureAwait(false);
            while (!rootFolderRead && reader.ReadState == ReadState.Interactive)
            {
                switch (reader.NodeType)
                {
                    // Non-library elements at this level are stepped over one node at a time.
                    case XmlNodeType.Element:
                        if (reader.LocalName == s_libraryElem)
                        {
                            if (reader.NamespaceURI != s_library2009NamespaceUri)
                                throw new Exception(Properties.Resources.CannotReadOlderVersionLibraryFile);

                            // ReadAttributes copies every attribute, namespace declarations
                            // included. Single throws unless exactly one attribute has the local
                            // name title, whatever its namespace.
                            var attributes = ReadAttributes(reader);
                            var titleAttr = attributes.Single(a => a.LocalName == s_titleAttr);
                            var title = titleAttr.Value;
                            attributes.Remove(titleAttr);
                            // Only the xmlns:hd declaration is dropped from the kept attributes;
                            // any other namespace declaration stays in the list.
                            var hdAttr = attributes.SingleOrDefault(a => a.Prefix == "xmlns" && a.LocalName == "hd" && a.NamespaceUri == "http://www.w3.org/2000/xmlns/");
                            if (hdAttr != null) attributes.Remove(hdAttr);

                            // After ReadAsync the reader sits on the first child.
                            // ReadElementContentAsStringAsync consumes the whole description
                            // element, so folder contents start right after it.
                            if (!reader.IsEmptyElement)
                            {
                                var description = string.Empty;
                                await reader.ReadAsync().ConfigureAwait(false);
                                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == s_library2009NamespaceUri && reader.LocalName == s_descriptionElem)
                                    description = await reader.ReadElementContentAsStringAsync().ConfigureAwait(false);

                                // Arguments are evaluated left to right, so folder contents are
                                // read before the trailing foreign elements. The reader then stops
                                // on the library end tag, and rootFolderRead stays false until the
                                // EndElement branch handles it.
                                rootFolderItem = new Library(title, description, s_library2009NamespaceUri, await ReadFolderContentsAsync(reader).ConfigureAwait(false), attributes, await ReadOtherElementsAsync(reader).ConfigureAwait(false));
                            }
                            else
                            {
                                // A self-closing library has no end tag, so the loop is ended here
                                // and the reader moved past the element.
                                rootFolderItem = new Library(title, string.Empty, s_library2009NamespaceUri, null, attributes, null);
                                rootFolderRead = true;
                                await reader.ReadAsync().ConfigureAwait(false);
                            }
                        }
                        else
                            await reader.ReadAsync().ConfigureAwait(false);
                        break;
                    // End tags from other namespaces or elements are only stepped over.
                    case XmlNodeType.EndElement:
                        if (reader.NamespaceURI == s_library2009NamespaceUri && reader.LocalName == s_libraryElem)
                            rootFolderRead = true;
                        await reader.ReadAsync().ConfigureAwait(false);
                        break;
                    default:
                        await reader.ReadAsync().ConfigureAwait(false);
                        break;
                }
            }
            return rootFolderItem;
        }

        /// <summary>
        /// Collects children until it meets an element outside the library namespace, which is left
        /// for ReadOtherElementsAsync, or the end tag of a library or folder. That end tag is not
        /// consumed, so the caller sees it. A nested folder consumes its own end tag inside
        /// ReadFolderAsync, so the end tag that stops this loop belongs to the enclosing element.
        /// </summary>
        private static async Task<IEnumerable<LibraryItem>> ReadFolderContentsAsync(XmlReader reader)
        {
            var childItems = new List<LibraryItem>();
            var folderContentsRead = false;
            while (!folderContentsRead && reader.ReadState == ReadState.Interactive)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Library-namespace elements other than folder and item are stepped into
                        // with a single ReadAsync, and their content is then skipped node by node.
                        if (reader.NamespaceURI == s_library2009NamespaceUri)
                        {
                            if (reader.LocalName == s_folderElem)
                            childItems.Add(await ReadFolderAsync(reader).ConfigureAwait(false));
                            else if (reader.LocalName == s_itemElem)
                                childItems.Add(await ReadItemAsync(reader).ConfigureAwait(false));
                            else
                                await reader.ReadAsync().ConfigureAwait(false);
                        }
                        else
                            folderContentsRead = true;
                        break;
                    case XmlNodeType.EndElement:
                        // Other end tags, such as that of a non-empty item left behind by
                        // ReadItemAsync, are stepped over.
                        if (reader.NamespaceURI == s_library2009NamespaceUri && (reader.LocalName == s_libraryElem || reader.LocalName == s_folderElem))
                            folderContentsRead = true;
                        else
                            await reader.ReadAsync().ConfigureAwait(false);
                        break;
                    default:
                        await reader.ReadAsync().ConfigureAwait(false);
                        break;
                }
            }
            return childItems;
        }

        /// <summary>
        /// Entered with the reader on a folder start tag; returns once the folder's own end tag, or
        /// the self-closing folder element, has been consumed.
        /// </summary>
        private static async Task<FolderLibraryItem> ReadFolderAsync(XmlReader reader)
        {
            FolderLibraryItem folderItem = null;
            var folderRead = false;
            while (!folderRead && reader.ReadState == ReadState.Interactive)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.NamespaceURI == s_library2009NamespaceUri)
                        {
                            if (reader.LocalName == s_folderElem)
                            {
                                var attributes = ReadAttributes(reader);
                                // As at the root, exactly one attribute with local name title is
                                // required; favorite is optional and defaults to false.
                                var titleAttr = attributes.Single(a => a.LocalName == s_titleAttr);
                                var title = titleAttr.Value;
                                attributes.Remove(titleAttr);

                                var isFavorite = false;
                                var favoriteAttr = attributes.SingleOrDefault(a => a.LocalName == s_favoriteAttr);
                                if (favoriteAttr != null)
                                {
                                    // XmlConvert.ToBoolean accepts only true, false, 1 and 0
                                    // (surrounding whitespace allowed) and throws FormatException
                                    // for anything else.
                                    isFavorite = XmlConvert.ToBoolean(favoriteAttr.Value);
                                    attributes.Remove(favoriteAttr);
                                }

                                if (!reader.IsEmptyElement)
                                {
                                    var description = string.Empty;
                                    await reader.ReadAsync().ConfigureAwait(false);
                                    if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == s_library2009NamespaceUri && reader.LocalName == s_descriptionElem)
                                        description = await reader.ReadElementContentAsStringAsync().ConfigureAwait(false);

                                    // After the contents and foreign elements are read, the reader
                                    // is on this folder's end tag, and the EndElement branch below
                                    // ends the loop.
                                    folderItem = new FolderLibraryItem(title, description, isFavorite, await ReadFolderContentsAsync(reader).ConfigureAwait(false), attributes, await ReadOtherElementsAsync(reader).ConfigureAwait(false));
                                }
                                else
                                {
                                    // A self-closing folder gets an empty child collection through
                                    // the FolderLibraryItem constructor's null handling.
                                    folderItem = new FolderLibraryItem(title, string.Empty, isFavorite, null, attributes, null);
                                    folderRead = true;
                                    await reader.ReadAsync().ConfigureAwait(false);
                                }
                            }
                            else
                                await reader.ReadAsync().ConfigureAwait(false);
                        }
                        else
                            await reader.ReadAsync().ConfigureAwait(false);
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.NamespaceURI == s_library2009NamespaceUri && reader.LocalName == s_folderElem)
                            folderRead = true;
                        await reader.ReadAsync().ConfigureAwait(false);
                        break;
                    default:
                        await reader.ReadAsync().ConfigureAwait(false);
                        break;
                }
            }
            return folderItem;
        }

        /// <summary>
        /// Entered on an item start tag; title and filename are required, and favorite is optional
        /// and defaults to false.
        /// </summary>
        private static async Task<LibraryItem> ReadItemAsync(XmlReader reader)
        {
            var attributes = ReadAttributes(reader);
            var titleAttr = attributes.Single(a => a.LocalName == s_titleAttr);
            var title = titleAttr.Value;
            attributes.Remove(titleAttr);
            var isFavorite = false;
            var favoriteAttr = attributes.SingleOrDefault(a => a.LocalName == s_favoriteAttr);
            if (favoriteAttr != null)
            {
                isFavorite = XmlConvert.ToBoolean(favoriteAttr.Value);
                attributes.Remove(favoriteAttr);
            }
            var filenameAttr = attributes.Single(a => a.LocalName == s_filenameAttr);
            var filename = filenameAttr.Value;
            attributes.Remove(filenameAttr);

            string description;
            // For a non-empty item without a description, the reader is left on its first child.
            // The item's end tag is not consumed here and is stepped over by
            // ReadFolderContentsAsync.
            if (!reader.IsEmptyElement)
            {
                await reader.ReadAsync().ConfigureAwait(false);
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == s_library2009NamespaceUri && reader.LocalName == s_descriptionElem)
                    description = await reader.ReadElementContentAsStringAsync().ConfigureAwait(false);
                else
                    description = string.Empty;
            }
            else
            {
                description = string.Empty;
                await reader.ReadAsync().ConfigureAwait(false);
            }

            // Splits the filename at the first space followed by a slash into target and
            // arguments. For "C:\Tools\app.exe /x" the split index is 16, so src becomes
            // "C:\Tools\app.exe" and args becomes " /x", keeping its leading space.
            int iQuote = filename.IndexOf(" /");
            string src = filename;
            string args = string.Empty;
            if (iQuote != -1)
            {
                // Cuts at the space; Trim then strips any trailing space.
                src = src.Substring(0, iQuote).Trim();
                args = filename.Substring(iQuote);
            }
            Uri url;
            // Only the part before the arguments is parsed. An absolute http or https target
            // becomes a URL item and its arguments are dropped.
            if (Uri.TryCreate(src, UriKind.Absolute, out url))
            {
                if (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps)
                    return new UrlLibraryItem(title, description, isFavorite, url, attributes, await ReadOtherElementsAsync(reader).ConfigureAwait(false));
                else if (url.Scheme == Uri.UriSchemeFile)
                {
                    // A file target is converted to a local path, and the arguments, still
                    // starting with their space, are appended back.
                    string localUrl = url.LocalPath;
                    if (!String.IsNullOrEmpty(args)) localUrl += args;
                    return new CommandLineLibraryItem(title, description, isFavorite, localUrl, attributes, await ReadOtherElementsAsync(reader).ConfigureAwait(false));
                }
            }
            // Relative paths, unparseable text and other schemes fall through here and keep the
            // unsplit filename, arguments included.
            return new CommandLineLibraryItem(title, description, isFavorite, filename, attributes, await ReadOtherElementsAsync(reader).ConfigureAwait(false));
        }

        /// <summary>
        /// Copies every attribute as prefix, local name, namespace and value, in document order,
        /// with list capacity taken from AttributeCount.
        /// </summary>
        private static List<OtherAttribute> ReadAttributes(XmlReader reader, params OtherAttribute[] excludeAttributes)
        {
            var result = new List<OtherAttribute>(reader.AttributeCount);
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    result.Add(new OtherAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value));
                } while (reader.MoveToNextAttribute());
                // Returns the reader to the element, so the callers' IsEmptyElement checks and
                // next ReadAsync act on the element and not on its last attribute.
                reader.MoveToElement();
            }
            return result;
        }

        /// <summary>
        /// Collects consecutive elements outside the library namespace as outer XML.
        /// ReadOuterXmlAsync moves past each one, and collection stops at the first non-element
        /// node or the first library-namespace element.
        /// </summary>
        private static async Task<List<string>> ReadOtherElementsAsync(XmlReader reader)
        {
            var result = new List<string>();
            while (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.NamespaceURI != s_library2009NamespaceUri)
                result.Add(await reader.ReadOuterXmlAsync().ConfigureAwait(false));
            return result;
        }
    }
}
