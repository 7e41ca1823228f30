/*
 * Reads a component library XML document into a ComponentCollection, with synchronous and
 * asynchronous versions that follow the same steps. ReadXml and ReadXmlAsync reset the collection,
 * look for the library root element, check its version attributes, read optional metadata, and
 * then read either an encoded data section or the plain sections: security, preferences and
 * components, followed by any unknown elements. The encoded section's content is passed through
 * DecryptAndDecodeXml, wrapped in a rebuilt root element that carries the outer attributes and
 * metadata, and loaded again through the stream overload. Each helper expects the reader to be on
 * the element it handles and leaves it on whatever follows, so the calls must run in document
 * order. A failure resets the collection and is rethrown as ComponentXmlSerializationException; a
 * cancellation is rethrown unchanged.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using EvmeDex.Platform.Utility;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Platform.Components
{
    #region ComponentXmlSerializer

    public static partial class ComponentXmlSerializer
    {
        #region Async Helper Methods

        /// <summary>
        /// Does something only when the reader is on the matching end tag; otherwise it leaves the
        /// reader where it is. Callers can therefore call it whether or not the closing tag is
        /// actually next. After the end tag is consumed, the reader stops on the next element or
        /// end element, so the caller can test Prefix and LocalName straight away.
        /// </summary>
        private static async System.Threading.Tasks.Task ReadEndElementAsync(System.Xml.XmlReader reader, string prefix, string localName)
        {
            if (reader.NodeType == System.Xml.XmlNodeType.EndElement &&
                reader.ReadState == System.Xml.ReadState.Interactive &&
                reader.Prefix == prefix &&
                reader.LocalName == localName)
            {
                if (await reader.MoveToContentAsync() != System.Xml.XmlNodeType.EndElement)
                {
                    throw new InvalidOperationException();
                }
                await reader.ReadAsync();
                // Skips whitespace, comments, text and similar nodes after the end tag. It stops
                // on the first element or end element, or when the reader leaves the Interactive
                // state at end of input.
                while (reader.ReadState == System.Xml.ReadState.Interactive &&
                    (reader.NodeType != System.Xml.XmlNodeType.Element && reader.NodeType != System.Xml.XmlNodeType.EndElement))
                {
                    await reader.ReadAsync();
                }
            }
        }
        #endregion Async Helper Methods

        #region ReadXml Helper Methods

        /// <summary>
        /// Reads the library root's attributes into the collection while the reader is still on the
        /// root start tag. Version numbers outside their accepted range throw at once, so a file
        /// that is too old or too new is rejected before any section is read. Any attribute that is
        /// not recognised is kept on the collection so it can be written back later.
        /// </summary>
        private static void ReadCompLibAttributes(XmlReader reader, ComponentCollection collection)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    // ignore the namespace declaration
                    if (reader.Prefix == "xmlns" && reader.LocalName == NsPrefix && reader.Value == CompLibNamespaceUri)
                        continue;

                    int i;
                    // FileVersion must be an integer from 10 to 12. For example, "11" is stored,
                    // "9" throws the greater-than message with 10, "13" throws the less-than
                    // message with 12, and "abc" throws the number-expected message.
                    if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_VERSION)
                    {
                        if (!int.TryParse(reader.Value, out i))
                            throw new Exception(string.Format(EvmeDex.Platform.Components.Properties.Resources.CMP_ATTR_NUMBER_EXPECTED, CMPX_CMP_LIB, reader.LocalName, reader.Value));
                        if (i < 10)
                            throw new Exception(string.Format(EvmeDex.Platform.Components.Properties.Resources.CMP_ATTR_NUMBER_GT_EXPECTED, CMPX_CMP_LIB, reader.LocalName, reader.Value, 10));
                        if (i > 12)
                            throw new Exception(string.Format(EvmeDex.Platform.Components.Properties.Resources.CMP_ATTR_NUMBER_LT_EXPECTED, CMPX_CMP_LIB, reader.LocalName, reader.Value, 12));
                        collection.FileVersion = i;
                    }
                    else if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_SAVEASVERSION)
                    {
                        if (!int.TryParse(reader.Value, out i))
                            throw new Exception(string.Format(EvmeDex.Platform.Components.Properties.Resources.CMP_ATTR_NUMBER_EXPECTED, CMPX_CMP_LIB, reader.LocalName, reader.Value));
                        if (i < 0)
                            throw new Exception(string.Format(EvmeDex.Platform.Components.Properties.Resources.CMP_ATTR_NUMBER_GT_EXPECTED, CMPX_CMP_LIB, reader.LocalName, reader.Value, 0));
                        // SaveAsVersion accepts 0 or a value from 4 to 6. For example, "0" and "5"
                        // are cast to the enum, "-1" fails the first check, "2" fails this check
                        // with 4 as the bound, and "7" fails the check below with 6.
                        if (0 < i && i < 4)
                            throw new Exception(string.Format(EvmeDex.Platform.Components.Properties.Resources.CMP_ATTR_NUMBER_GT0_EXPECTED, CMPX_CMP_LIB, reader.LocalName, reader.Value, 4));
                        if (i > 6)
                            throw new Exception(string.Format(EvmeDex.Platform.Components.Properties.Resources.CMP_ATTR_NUMBER_LT_EXPECTED, CMPX_CMP_LIB, reader.LocalName, reader.Value, 6));
                        collection.SaveAsVersion = (SaveAsVersion)i;
                    }
                    else if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_POINTED_CMP)
                    {
                        // The value is handed to SetPointedToCmp. CreateWrapperXML later reads it
                        // back through GetPointedToCmp when it rebuilds the root for an encoded
                        // section.
                        SetPointedToCmp(collection, reader.Value);
                    }
                    else
                    {
                        // Keeping prefix, name, namespace and value lets CreateWrapperXML write
                        // these attributes back onto the wrapper root. Without that, the inner
                        // reload would lose them.
                        collection.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                    }
                }
                while (reader.MoveToNextAttribute()) ;

                // Later steps test the element's name and call ReadToNextElement. Both need the
                // reader back on the element node rather than on its last attribute.
                reader.MoveToElement();	// Move the reader back to the element node.
            }
        }

        /// <summary>
        /// Main synchronous loader. It walks the nodes until the library root has been read and its
        /// closing tag reached, which sets ok. Nodes before the root are passed over. On success
        /// the collection is marked unmodified, undo is cleared and a reset notification is raised.
        /// Every failure path resets the collection before throwing, so callers never see a partly
        /// loaded library.
        /// </summary>
        private static void ReadXml(XmlReader reader, ComponentCollection collection)
        {
            bool ok = false;
            // Starts from an empty collection. Everything read below is added to it, and the
            // encoded path reloads into this same instance.
            collection.ResetCollection();
            try
            {
                reader.Read();  // advance to hd:componentLibrary
            }
            catch
            {
                // If even the first read fails, the input is not treated as XML. It is reported as
                // an unknown file format, with no inner exception.
                throw new ComponentXmlSerializationException(Properties.Resources.CMP_UNKNOWN_FILE_FORMAT);
            }

            try
            {
                // The loop ends as soon as the root has been read and closed, or when the input
                // runs out. In the second case ok stays false and the unknown-format error below
                // is thrown.
                while (!ok && reader.ReadState == ReadState.Interactive)
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.NamespaceURI == CompLibNamespaceUri && reader.Prefix == NsPrefix && reader.LocalName == CMPX_CMP_LIB)
                            {
                                ReadCompLibAttributes(reader, collection);

                                // Steps past the root start tag so that the checks below see its
                                // first child element.
                                ReadToNextElement(reader);

                                ReadXmlMetaData(reader, collection);

                                // An encoded data element takes the place of the plain sections.
                                // Only one of the two paths is read for a given root.
                                if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_ENCODEDDATA)
                                {
                                    ReadEncryptedDataSection(reader, collection);
                                }
                                else
                                {
                                    ReadXmlSections(reader, collection, collection.FileVersion);
                                }

                                // If the section readers stop right on the root's closing tag, the
                                // load is complete without another pass through the loop.
                                // Otherwise the loop goes on, and the EndElement case below can
                                // still set ok when it reaches that tag.
                                if (reader.NodeType == XmlNodeType.EndElement &&
                                    reader.NamespaceURI == CompLibNamespaceUri &&
                                    reader.Prefix == NsPrefix &&
                                    reader.LocalName == CMPX_CMP_LIB)
                                {
                                    ok = true;
                                }
                            }
                            else
                            {
                                // Any element other than the library root, such as one that comes
                                // before it, is stepped over one node at a time.
                                reader.Read();
                            }
                            break;

                        case XmlNodeType.EndElement:
                            // The root's closing tag is also accepted here for the case where the
                            // section readers stopped short of it. The reader is advanced in
                            // either case.
                            if (reader.NamespaceURI == CompLibNamespaceUri && reader.Prefix == NsPrefix && reader.LocalName == CMPX_CMP_LIB)
                            {
                                ok = true;
                            }
                            reader.Read();
                            break;
                        default:
                            reader.Read();
                            break;
                    }
                }
            }
            catch (XmlException ex)
            {
                // XML syntax errors are reported as invalid XML. The original exception is kept as
                // the inner exception.
                collection.ResetCollection();
                throw new ComponentXmlSerializationException(Properties.Resources.CMP_INVALID_XML, ex);
            }
            catch (Exception ex)
            {
                // Any other exception, including those thrown by the helper readers, is wrapped as
                // a fatal error after the collection is reset.
                collection.ResetCollection();
                throw new ComponentXmlSerializationException(Properties.Resources.CMP_FATAL_ERROR, ex);
            }

            // Only a completed load clears the modified flag and the undo history. Listeners are
            // notified once, after all components are in place.
            if (ok)
            {
                collection.IsModified = false;
                collection.ClearUndo();
                collection.NotifyComponentCollectionReset();
            }
            else
            {
                // The input was readable XML, but no library root was closed in it, so the format
                // is rejected.
                collection.ResetCollection();
                throw new ComponentXmlSerializationException(Properties.Resources.CMP_UNKNOWN_XML_FORMAT);
            }
        }

        /// <summary>
        /// Asynchronous form of ReadXml. It has the same steps and the same error mapping, and it
        /// checks the token once for each node it visits. Attribute reading stays synchronous
        /// because the reader is already positioned on the start tag.
        /// </summary>
        private static async System.Threading.Tasks.Task ReadXmlAsync(System.Xml.XmlReader reader, ComponentCollection collection, CancellationToken ct)
        {
            bool ok = false;

            collection.ResetCollection();

            try
            {
                await reader.ReadAsync().ConfigureAwait(false);
            }
            catch
            {
                throw new ComponentXmlSerializationException(Properties.Resources.CMP_UNKNOWN_FILE_FORMAT);
            }

            try
            {
                while (!ok && reader.ReadState == System.Xml.ReadState.Interactive)
                {
                    // Cancellation is checked once per loop pass, so a long file stops between
                    // nodes, not in the middle of a node.
                    ct.ThrowIfCancellationRequested();
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            if (reader.NamespaceURI == CompLibNamespaceUri && reader.Prefix == NsPrefix && reader.LocalName == CMPX_CMP_LIB)
                            {
                                ReadCompLibAttributes(reader, collection);

                                await ReadToNextElementAsync(reader);

                                await ReadXmlMetaDataAsync(reader, collection);

                                if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_ENCODEDDATA)
                                {
                                    await ReadEncryptedDataSectionAsync(reader, collection, ct);
                                }
                                else
                                {
                                    await ReadXmlSectionsAsync(reader, collection, collection.FileVersion, ct);
                                }

                                if (reader.NodeType == System.Xml.XmlNodeType.EndElement &&
                                    reader.NamespaceURI == CompLibNamespaceUri &&
                                    reader.Prefix == NsPrefix &&
                                    reader.LocalName == CMPX_CMP_LIB)
                                {
                                    ok = true;
                                }
                            }
                            else
                            {
                                await reader.ReadAsync();
                            }
                            break;

                        case System.Xml.XmlNodeType.EndElement:
                            if (reader.NamespaceURI == CompLibNamespaceUri && reader.Prefix == NsPrefix && reader.LocalName == CMPX_CMP_LIB)
                            {
                                ok = true;
                            }
                            await reader.ReadAsync();
                            break;
                        default:
                            await reader.ReadAsync();
                            break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // The collection is reset so no partial content remains. The cancellation itself
                // is rethrown unwrapped, so callers can tell it apart from a load error.
                collection.ResetCollection();
                throw;
            }
            catch (System.Xml.XmlException ex)
            {
                collection.ResetCollection();
                throw new ComponentXmlSerializationException(Properties.Resources.CMP_INVALID_XML, ex);
            }
            catch (Exception ex)
            {
                collection.ResetCollection();
                throw new ComponentXmlSerializationException(Properties.Resources.CMP_FATAL_ERROR, ex);
            }

            if (ok)
            {
                collection.IsModified = false;
                collection.ClearUndo();
                collection.NotifyComponentCollectionReset();
            }
            else
            {
                collection.ResetCollection();
                throw new ComponentXmlSerializationException(Properties.Resources.CMP_UNKNOWN_XML_FORMAT);
            }
        }

        /// <summary>
        /// Metadata is optional. If the reader is not on the metadata element, nothing is consumed.
        /// When it is there, its content is stored as raw XML text, which CreateWrapperXML can
        /// later insert again.
        /// </summary>
        private static void ReadXmlMetaData(XmlReader reader, ComponentCollection collection)
        {
            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_METADATA)
                collection.MetaDataXml = ReadUnknownElementContent(reader);
        }

        private static async System.Threading.Tasks.Task ReadXmlMetaDataAsync(System.Xml.XmlReader reader, ComponentCollection collection)
        {
            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_METADATA)
                collection.MetaDataXml = await ReadUnknownElementContentAsync(reader);
        }

        /// <summary>
        /// Each section is optional but is recognised only in the order security, preferences,
        /// components. A section that appears out of that order is not read by these checks. Each
        /// reader leaves the reader on whatever follows its section, so the next test sees the next
        /// element.
        /// </summary>
        private static void ReadXmlSections(XmlReader reader, ComponentCollection collection, int fileVersion)
        {
            // read elements in order

            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_SECURITY)
            {
                ReadXmlSecurity(reader, collection);
            }

            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_PREFS)
            {
                ReadXmlPreferences(reader, collection, fileVersion);
            }

            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_COMPONENTS)
            {
                ReadXmlComponents(reader, collection);
            }

            // read any unknown elements and exit
            for (; reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix; )
            {
                // Collects consecutive elements that are not in the library prefix, each as an
                // unknown element. The loop stops at the first element in the library prefix, at
                // an end tag, or at the end of input.
                collection.AddUnknownXmlElement(ReadUnknownElement(reader));
            }
        }

        private static async System.Threading.Tasks.Task ReadXmlSectionsAsync(System.Xml.XmlReader reader, ComponentCollection collection, int fileVersion, CancellationToken ct)
        {
            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_SECURITY)
            {
                await ReadXmlSecurityAsync(reader, collection);
            }

            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_PREFS)
            {
                await ReadXmlPreferencesAsync(reader, collection, fileVersion, ct);
            }

            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_COMPONENTS)
            {
                await ReadXmlComponentsAsync(reader, collection, ct);
            }

            // read any unknown elements and exit
            for (; reader.ReadState == System.Xml.ReadState.Interactive && reader.NodeType == System.Xml.XmlNodeType.Element && reader.Prefix != NsPrefix;)
            {
                // Same trailing collection of unknown elements as in the synchronous form.
                collection.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
            }
        }

        #endregion

        #region ReadXml Helper Methods (security)

        /// <summary>
        /// Builds a complete library document around the decoded inner sections so the normal
        /// loader can read them. The root repeats the namespace declaration and version checked on
        /// the outer element, plus the save-as version, pointed-to component, unknown attributes
        /// and metadata. The result is returned as bytes ready for a MemoryStream.
        /// </summary>
        private static byte[] CreateWrapperXML(string sDecrypted, ComponentCollection collection)
        {
            StringBuilder sWrapper = new StringBuilder(sDecrypted.Length);

            // A byte order mark is added as a character. Encoding.Unicode.GetBytes writes no
            // preamble of its own, and the encoded mark lets the reader match the UTF-16
            // declaration that follows.
            sWrapper.Append('\ufeff');
            sWrapper.Append("<?xml version=\"1.0\" encoding=\"UTF-16\"?>\r\n");

            sWrapper.Append("<");
            sWrapper.Append(NsPrefix);
            sWrapper.Append(":");
            sWrapper.Append(CMPX_CMP_LIB);
            sWrapper.Append(" xmlns:");
            sWrapper.Append(NsPrefix);
            sWrapper.Append("=\"");
            sWrapper.Append(CompLibNamespaceUri);
            sWrapper.Append("\" ");
            sWrapper.Append(CMPX_VERSION);
            sWrapper.Append("=\"");
            // The outer version, already checked, so the inner sections are read as they were written.
            sWrapper.Append(collection.FileVersion);
            sWrapper.Append("\"");
            // The inner load starts with ResetCollection. Anything kept from the outer element
            // therefore has to be carried through the wrapper: these attributes and the metadata.
            if (collection.SaveAsVersion != SaveAsVersion.CURRENT)
                sWrapper.Append(" " + CMPX_SAVEASVERSION + "=\"" + (int)collection.SaveAsVersion + "\"");
            // Attribute values are encoded before being placed between quotes. The metadata below
            // is inserted as raw XML because it was captured as XML content.
            if (!string.IsNullOrEmpty(GetPointedToCmp(collection)))
                sWrapper.Append(" " + CMPX_POINTED_CMP + "=\"" + LibraryBuilder.EncodeXmlAttribute(GetPointedToCmp(collection)) + "\"");
            if (collection.UnknownXmlAttributes != null)
            {
                foreach (var a in collection.UnknownXmlAttributes)
                {
                    sWrapper.Append(" ");
                    if (!string.IsNullOrEmpty(a.Prefix))
                    {
                        sWrapper.Append(a.Prefix);
                        sWrapper.Append(":");
                    }
                    sWrapper.Append(a.LocalName);
                    sWrapper.Append("=\"");
                    sWrapper.Append(LibraryBuilder.EncodeXmlAttribute(a.Value));
                    sWrapper.Append("\"");
                }
            }
            sWrapper.Append(">\r\n");
            // Metadata is written before the decoded sections. This matches the order ReadXml
            // expects: metadata first, then security, preferences and components.
            if (!string.IsNullOrEmpty(collection.MetaDataXml))
                sWrapper.Append("<" + NsPrefix + ":" + CMPX_METADATA + ">" + collection.MetaDataXml + "</" + NsPrefix + ":" + CMPX_METADATA + ">");
            sWrapper.Append(sDecrypted);
            sWrapper.Append("</");
            sWrapper.Append(NsPrefix);
            sWrapper.Append(":");
            sWrapper.Append(CMPX_CMP_LIB);
            sWrapper.Append(">");

            // Encoding.Unicode is little-endian UTF-16, the same encoding the declaration and byte
            // order mark describe.
            return Encoding.Unicode.GetBytes(sWrapper.ToString());
        }

        /// <summary>
        /// Returns the hash attribute's value, or an empty string if there is none. Any other
        /// attribute on the data element is ignored, and the reader is put back on the element for
        /// ReadElementContent.
        /// </summary>
        private static void ReadEncryptedDataSectionAttributes(XmlReader reader, out string sHash)
        {
            sHash = string.Empty;

            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_DATAHASH)
                        sHash = reader.Value;
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement(); // Move the reader back to the element node.
            }
        }

        /// <summary>
        /// Reads the encoded content, checks and decodes it through DecryptAndDecodeXml with the
        /// hash, and loads the result into the same collection through the stream overload.
        /// Whatever that inner load sets up stays in the collection when the outer ReadXml
        /// continues after this call.
        /// </summary>
        private static void ReadEncryptedDataSection(XmlReader reader, ComponentCollection collection)
        {
            // reader is on the hd:data element containing the encrypted data
            string sHash;
            ReadEncryptedDataSectionAttributes(reader, out sHash);

            string sDecryptedData;

            // A false result from DecryptAndDecodeXml means the content and hash do not match or
            // could not be decoded. No partial data is loaded in that case.
            if (!DecryptAndDecodeXml(ReadElementContent(reader), sHash, out sDecryptedData))
                throw new ComponentXmlSerializationException(Properties.Resources.CMP_ENCRYPTED_DATA_CORRUPTED);

            // The stream is disposed as soon as the inner load returns, whether it succeeds or
            // throws.
            using (var ms = new MemoryStream(CreateWrapperXML(sDecryptedData, collection)))
            {
                ReadXml(ms, collection);
            }
        }

        private static async System.Threading.Tasks.Task ReadEncryptedDataSectionAsync(System.Xml.XmlReader reader, ComponentCollection collection, CancellationToken ct)
        {
            // reader is on the hd:data element containing the encrypted data
            string sHash;
            ReadEncryptedDataSectionAttributes(reader, out sHash);

            string sDecryptedData;

            if (!DecryptAndDecodeXml(await ReadElementContentAsync(reader), sHash, out sDecryptedData))
                throw new ComponentXmlSerializationException(Properties.Resources.CMP_ENCRYPTED_DATA_CORRUPTED);

            using (var ms = new MemoryStream(CreateWrapperXML(sDecryptedData, collection)))
            {
                // The token is passed on so the inner load can also be cancelled.
                await ReadXmlAsync(ms, collection, ct);
            }
        }

        /// <summary>
        /// Attributes with a prefix, and unprefixed ones other than the lock flag, are kept as
        /// unknown security attributes. The lock flag only ever adds LOCK_FILE: a false or
        /// unreadable value leaves the flags as they were.
        /// </summary>
        private static void ReadXmlSecurityAttributes(XmlReader reader, ComponentCollection collection)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (!string.IsNullOrEmpty(reader.Prefix))
                    {
                        collection.AddUnknownXmlSecurityAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                    }
                    else if (reader.LocalName == CMPX_LOCKFILE)
                    {
                        if (Util.StrToBool(reader.Value, false))
                        {
                            collection.SecurityFlags |= SecurityOption.LOCK_FILE;
                        }
                    }
                    else
                    {
                        collection.AddUnknownXmlSecurityAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                    }
                }
                while (reader.MoveToNextAttribute());

                reader.MoveToElement();	// Move the reader back to the element node.
            }
        }

        /// <summary>
        /// Reads the expiration date and the warning and extension day counts. Day values that
        /// cannot be parsed become 0. Attributes with a prefix, and unprefixed ones that are not
        /// recognised, are not stored anywhere.
        /// </summary>
        private static void ReadXmlSecurityAttributesExpiration(XmlReader reader, ComponentCollection collection)
        {
            // Read the component library's user security expiration flags
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (!string.IsNullOrEmpty(reader.Prefix))
                        continue;

                    if (reader.LocalName == "date")
                        collection.ExpirationDate = Util.DateFromXmlDateString(reader.Value);
                    else if (reader.LocalName == CMPX_WARNINGDAYS)
                        collection.WarningDays = Util.StrToInt(reader.Value, 0);
                    else if (reader.LocalName == CMPX_EXTENSIONDAYS)
                        collection.ExtensionDays = Util.StrToInt(reader.Value, 0);
                }

                while (reader.MoveToNextAttribute());

                reader.MoveToElement();	// Move the reader back to the element node.
            }
        }

        /// <summary>
        /// Reads the security element's attributes and then up to two children. An expiration child
        /// sets EXPIRE_FILE and its date fields; a document password child sets LOCK_ASM_FORM and
        /// stores the password text. Expiration is checked only before the password, so it must
        /// come first in the file to be read.
        /// </summary>
        private static void ReadXmlSecurity(XmlReader reader, ComponentCollection collection)
        {
            // called when reader is on the security element
            ReadXmlSecurityAttributes(reader, collection);

            // A self-closing security element has only attributes. The reader is moved past it
            // without looking for an end tag.
            if (reader.IsEmptyElement)
            {
                ReadToNextElement(reader);
                return;
            }

            ReadToNextElement(reader);

            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_EXPIRATION)
            {
                collection.SecurityFlags |= SecurityOption.EXPIRE_FILE;

                ReadXmlSecurityAttributesExpiration(reader, collection);

                // The expiration element's content is read only to move past it. The information
                // it carries comes from its attributes.
                ReadElementContent(reader);
            }

            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DOCPASSWORD)
            {
                collection.SecurityFlags |= SecurityOption.LOCK_ASM_FORM;
                collection.DocPassword = ReadElementContent(reader);
            }

            // Consumes the security closing tag, which leaves the reader on the next section for
            // ReadXmlSections.
            ReadEndElement(reader, NsPrefix, CMPX_SECURITY);
        }

        /// <summary>
        /// Asynchronous form of ReadXmlSecurity, with the same child order and flag handling.
        /// </summary>
        private static async System.Threading.Tasks.Task ReadXmlSecurityAsync(System.Xml.XmlReader reader, ComponentCollection collection)
        {
            // called when reader is on the security element
            ReadXmlSecurityAttributes(reader, collection);

            if (reader.IsEmptyElement)
            {
                await ReadToNextElementAsync(reader);
                return;
            }

            await ReadToNextElementAsync(reader);

            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_EXPIRATION)
            {
                collection.SecurityFlags |= SecurityOption.EXPIRE_FILE;

                ReadXmlSecurityAttributesExpiration(reader, collection);

                await ReadElementContentAsync(reader);
            }

            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DOCPASSWORD)
            {
                collection.SecurityFlags |= SecurityOption.LOCK_ASM_FORM;
                collection.DocPassword = await ReadElementContentAsync(reader);
            }

            await ReadEndElementAsync(reader, NsPrefix, CMPX_SECURITY);
        }
        #endregion

        #region ReadXml Helper Methods (preference)

        /// <summary>
        /// Reads consecutive preference elements until something other than a preference appears,
        /// then consumes the closing tag of the preferences section. The file version is passed on
        /// so each preference can be read the way it was written.
        /// </summary>
        private static void ReadXmlPreferences(XmlReader reader, ComponentCollection collection, int fileVersion)
        {
            ReadToNextElement(reader);
            // The loop relies on each ReadXml call for a preference moving the reader past that
            // preference. If it did not, the same element would match again.
            while (reader.NodeType == XmlNodeType.Element && reader.ReadState == ReadState.Interactive && reader.Prefix == NsPrefix && reader.LocalName == CMPX_PREF)
            {
                // don't use a factory here - it will call back for an id
                Preference pref = new Preference();

                ReadXml(reader, pref, fileVersion);

                // When a preference with this name already exists, it is removed before the new
                // one is added. With several such entries in a file, the last one read is the one
                // kept.
                if (pref.Name == "(POINTED TO CMP)" && collection.ContainsComponent(pref.Name))
                {
                    // An old bug causes a new "(POINTED TO CMP)" to be added instead of replacing the existing one
                    collection.RemovePref(pref.Name);
                }
                collection.AddComponentInternal(pref, false);
            }

            ReadEndElement(reader, NsPrefix, CMPX_PREFS);
        }

        /// <summary>
        /// Asynchronous form of ReadXmlPreferences. It checks the token before each preference.
        /// </summary>
        private static async System.Threading.Tasks.Task ReadXmlPreferencesAsync(System.Xml.XmlReader reader, ComponentCollection collection, int fileVersion, CancellationToken ct)
        {
            // Read to the metadata or preference element.
            await ReadToNextElementAsync(reader);

            Preference pref;
            while (reader.NodeType == XmlNodeType.Element && reader.ReadState == ReadState.Interactive && reader.Prefix == NsPrefix && reader.LocalName == CMPX_PREF)
            {
                ct.ThrowIfCancellationRequested();
                // don't use a factory here - it will call back for an id
                pref = new Preference();

                await ReadXmlAsync(reader, pref, fileVersion);

                if (pref.Name == "(POINTED TO CMP)" && collection.ContainsComponent(pref.Name))
                {
                    // An old bug causes a new "(POINTED TO CMP)" to be added instead of replacing the existing one
                    collection.RemovePref(pref.Name);
                }
                collection.AddComponentInternal(pref, false);
            }

            await ReadEndElementAsync(reader, NsPrefix, CMPX_PREFS);
        }

        #endregion

        #region ReadXml Helper Methods (dialog element)

        /// <summary>
        /// Copies the shared identity, title, audit and annotation fields from the placeholder text
        /// element onto the specific element type. Values read before the type was known are
        /// therefore not lost. The unknown-attribute collection is assigned, not copied element by
        /// element.
        /// </summary>
        private static void AssignCommonDialogElementProperties(EvmeDex.Platform.Components.DialogElements.DialogElement to, Platform.Components.DialogElements.DialogElement from)
        {
            to.Name = from.Name;
            to.GenerateNameAutomatically = from.GenerateNameAutomatically;
            to.UnknownXmlAttributes = from.UnknownXmlAttributes;
            to.InternalTitle = from.InternalTitle;
            to.IsAutoTitle = from.IsAutoTitle;
            to.CreationDate = from.CreationDate;
            to.CreatedBy = from.CreatedBy;
            to.ModificationDate = from.ModificationDate;
            to.ModifiedBy = from.ModifiedBy;
            to.Annotation = from.Annotation;
            to.UnknownXmlAttributes = from.UnknownXmlAttributes;
        }

        /// <summary>
        /// Prefixed attributes and unrecognised unprefixed ones are kept as unknown attributes.
        /// Only the name and the automatic-name flag are applied directly. The reader ends back on
        /// the element node.
        /// </summary>
        private static void ReadXmlDialogElementAttributes(XmlReader reader, Platform.Components.DialogElements.TextDialogElement comp)
        {
            // Read the name attribute
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (!string.IsNullOrEmpty(reader.Prefix))
                    {
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                    }
                    else if (reader.LocalName == CMPX_NAME)
                    {
                        comp.Name = reader.Value;
                    }
                    else if (reader.LocalName == CMPX_DE_AUTONAME)
                    {
                        comp.GenerateNameAutomatically = Util.StrToBool(reader.Value, false);
                    }
                    else
                    {
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();	// Move the reader back to the element node.
            }
        }

        /// <summary>
        /// Reads the attributes, title and metadata into a TextDialogElement first, because the
        /// concrete type is known only from the first typed child. If that child names another
        /// type, a new instance of that type receives the common properties and reads the child.
        /// The chosen element is then added to the collection, and the closing tag is consumed.
        /// </summary>
        private static void ReadXmlDialogElement(XmlReader reader, ComponentCollection collection)
        {
            // Called when the reader is on the dialogElement tag.

            // First read the attributes
            Platform.Components.DialogElements.TextDialogElement textElement = new Platform.Components.DialogElements.TextDialogElement();
            // compAdd holds whichever element is finally added. It starts as the text element and
            // is replaced when a typed child is found.
            Component compAdd = textElement;
            ReadXmlDialogElementAttributes(reader, textElement);

            // For a self-closing element the reader only moves on; the method returns before the
            // type-specific reading below.
            if (reader.IsEmptyElement)
            {
                ReadToNextElement(reader);
                return;
            }

            ReadToNextElement(reader);

            // Next read the title, if any
            ReadXmlTitle(reader, textElement);

            // Title and metadata are read before the type is known.
            // AssignCommonDialogElementProperties carries them across to the typed element.
            ReadXmlMetaDataElements(reader, textElement);

            if (reader.Prefix == NsPrefix)
            {
                if (reader.LocalName == CMPX_DE_TEXT)
                {
                    // Read old version 5.0 text elements which could only be "caption"
                    ReadXml(reader, textElement);
                    compAdd = textElement;
                }
                else if (reader.LocalName == CMPX_DE_DIVIDER)
                {
                    // Read old version 5.0 divider elements
                    Platform.Components.DialogElements.HorizontalDividerDialogElement divider = new Platform.Components.DialogElements.HorizontalDividerDialogElement();
                    // Common properties are copied before ReadXml so that the type-specific reader
                    // works on an element that already has its name and title.
                    AssignCommonDialogElementProperties(divider, textElement);
                    ReadXml(reader, divider);
                    compAdd = divider;
                }
                else if (reader.LocalName == CMPX_DE_VERTSPACE)
                {
                    // Read old version 5.1 vertical spacing elements
                    Platform.Components.DialogElements.VerticalSpacingDialogElement vs = new Platform.Components.DialogElements.VerticalSpacingDialogElement();
                    AssignCommonDialogElementProperties(vs, textElement);
                    ReadXml(reader, vs);
                    compAdd = vs;
                }
                else if (reader.LocalName == CMPX_DE_SCRIPTLINK)
                {
                    // Read old version 5.0 script link elements
                    Platform.Components.DialogElements.ScriptLinkDialogElement link = new Platform.Components.DialogElements.ScriptLinkDialogElement();
                    AssignCommonDialogElementProperties(link, textElement);
                    ReadXml(reader, link);
                    compAdd = link;
                }
                else if (reader.LocalName == CMPX_DE_INTERVIEWEVENT)
                {
                    // Read old version 5.0 interview event elements
                    Platform.Components.DialogElements.InterviewEventDialogElement eve = new Platform.Components.DialogElements.InterviewEventDialogElement();
                    AssignCommonDialogElementProperties(eve, textElement);
                    ReadXml(reader, eve);
                    compAdd = eve;
                }
                else if (reader.LocalName == CMPX_DE_APPLINK)
                {
                    // Read old version 5.1 application link elements
                    Platform.Components.DialogElements.ApplicationLinkDialogElement link = new Platform.Components.DialogElements.ApplicationLinkDialogElement();
                    AssignCommonDialogElementProperties(link, textElement);
                    ReadXml(reader, link);
                    compAdd = link;
                }
                else if (reader.LocalName == CMPX_DE_WEBLINK)
                {
                    // Read old version 5.1 web link elements
                    Platform.Components.DialogElements.WebLinkDialogElement link = new Platform.Components.DialogElements.WebLinkDialogElement();
                    AssignCommonDialogElementProperties(link, textElement);
                    ReadXml(reader, link);
                    compAdd = link;
                }
                else if (reader.LocalName == "image")
                {
                    Platform.Components.DialogElements.ImageDialogElement image = new Platform.Components.DialogElements.ImageDialogElement();
                    AssignCommonDialogElementProperties(image, textElement);
                    ReadXml(reader, image);
                    compAdd = image;
                }
                else
                {
                    // A child in the library prefix that matches none of the known types is
                    // skipped, and the element stays a text element.
                    SkipElementContent(reader);
                }
            }
            else
            {
                SkipElementContent(reader);
            }

            // Read unknown child elements (ReadXml does not read unknown elements)
            for (; reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix; )
            {
                // Unknown children that follow the typed child are kept on the element that will
                // be added, not on the placeholder, unless they are the same object.
                compAdd.AddUnknownXmlElement(ReadUnknownElement(reader));
            }

            // Add the component
            collection.AddComponentInternal(compAdd, false);

            // Consumes the dialog element's closing tag, which leaves the reader on the next
            // sibling for the caller's loop.
            ReadEndElement(reader, NsPrefix, CMPX_DE);
        }

        /// <summary>
        /// Asynchronous form of ReadXmlDialogElement. It chooses the element type the same way and
        /// adds one element to the collection after reading its children.
        /// </summary>
        private static async System.Threading.Tasks.Task ReadXmlDialogElementAsync(System.Xml.XmlReader reader, ComponentCollection collection)
        {
            Platform.Components.DialogElements.TextDialogElement textElement = new Platform.Components.DialogElements.TextDialogElement();
            Component compAdd = textElement;
            // Read the attributes
            ReadXmlDialogElementAttributes(reader, textElement);

            if (reader.IsEmptyElement)
            {
                await ReadToNextElementAsync(reader);
                return;
            }

            await ReadToNextElementAsync(reader);

            // Next read the title, if any
            await ReadXmlTitleAsync(reader, textElement);

            await ReadXmlMetaDataElementsAsync(reader, textElement);

            if (reader.Prefix == NsPrefix)
            {
                if (reader.LocalName == CMPX_DE_TEXT)
                {
                    // Read old version 5.0 text elements which could only be "caption"
                    await ReadXmlAsync(reader, textElement);
                    compAdd = textElement;
                }
                else if (reader.LocalName == CMPX_DE_DIVIDER)
                {
                    // Read old version 5.0 divider elements
                    Platform.Components.DialogElements.HorizontalDividerDialogElement comp = new Platform.Components.DialogElements.HorizontalDividerDialogElement();
                    AssignCommonDialogElementProperties(comp, textElement);
                    await ReadXmlAsync(reader, comp);
                    compAdd = comp;
                }
                else if (reader.LocalName == CMPX_DE_VERTSPACE)
                {
                    Platform.Components.DialogElements.VerticalSpacingDialogElement comp = new Platform.Components.DialogElements.VerticalSpacingDialogElement();
                    AssignCommonDialogElementProperties(comp, textElement);
                    await ReadXmlAsync(reader, comp);
                    compAdd = comp;
                }
                else if (reader.LocalName == CMPX_DE_SCRIPTLINK)
                {
                    // Read old version 5.0 script link elements
                    Platform.Components.DialogElements.ScriptLinkDialogElement comp = new Platform.Components.DialogElements.ScriptLinkDialogElement();
                    AssignCommonDialogElementProperties(comp, textElement);
                    await ReadXmlAsync(reader, comp);
                    compAdd = comp;
                }
                else if (reader.LocalName == CMPX_DE_INTERVIEWEVENT)
                {
                    // Read old version 5.0 interview event elements
                    Platform.Components.DialogElements.InterviewEventDialogElement comp = new Platform.Components.DialogElements.InterviewEventDialogElement();
                    AssignCommonDialogElementProperties(comp, textElement);
                    await ReadXmlAsync(reader, comp);
                    compAdd = comp;
                }
                else if (reader.LocalName == CMPX_DE_APPLINK)
                {
                    // Read old version 5.1 application link elements
                    Platform.Components.DialogElements.ApplicationLinkDialogElement comp = new Platform.Components.DialogElements.ApplicationLinkDialogElement();
                    AssignCommonDialogElementProperties(comp, textElement);
                    await ReadXmlAsync(reader, comp);
                    compAdd = comp;
                }
                else if (reader.LocalName == CMPX_DE_WEBLINK)
                {
                    // Read old version 5.1 web link elements
                    Platform.Components.DialogElements.WebLinkDialogElement comp = new Platform.Components.DialogElements.WebLinkDialogElement();
                    AssignCommonDialogElementProperties(comp, textElement);
                    await ReadXmlAsync(reader, comp);
                    compAdd = comp;
                }
                else if (reader.LocalName == "image")
                {
                    Platform.Components.DialogElements.ImageDialogElement comp = new Platform.Components.DialogElements.ImageDialogElement();
                    AssignCommonDialogElementProperties(comp, textElement);
                    await ReadXmlAsync(reader, comp);
                    compAdd = comp;
                }
                else
                {
                    await SkipElementContentAsync(reader);
                }
            }
            else
            {
                await SkipElementContentAsync(reader);
            }

            // Read unknown child elements (ReadXml does not read unknown elements)
            for (; reader.ReadState == System.Xml.ReadState.Interactive && reader.NodeType == System.Xml.XmlNodeType.Element && reader.Prefix != NsPrefix;)
            {
                compAdd.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
            }

            // Add the component
            collection.AddComponentInternal(compAdd, false);

            await ReadEndElementAsync(reader, NsPrefix, CMPX_DE);
        }

        #endregion

    }

    #endregion

}
