/*
 * Serializes database and span components to XML and reads them back, reads preference components,
 * and supplies the reader-positioning helpers these readers share. Each component type has a
 * synchronous and an asynchronous writer and reader that follow the same steps, while attribute
 * parsing stays synchronous in both. Writers put the name and flags in attributes, then emit child
 * elements in a fixed order, and the readers test for those children in that same order without
 * looking back. The positioning helpers skip text, whitespace and other non-element nodes after
 * each step, so callers can test the current node's Prefix and LocalName directly. Unrecognised
 * attributes and foreign-prefixed elements are kept on the component, and the database and span
 * writers emit them again.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Schema;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Components
{
    public static partial class ComponentXmlSerializer
    {
        //STATIC XML FUNCTIONS --------------------------------

        private static void ReadXmlAttributes(XmlReader reader, Preference comp)
        {
            // Only an unprefixed name attribute is interpreted: its trimmed value goes through
            // Preference.GetImportedPreferenceName. Every other attribute, prefixed or not, is
            // stored as an unknown attribute so it is not lost.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (String.IsNullOrEmpty(reader.Prefix) && reader.LocalName == ComponentXmlSerializer.CMPX_NAME)
                        comp.Name = Preference.GetImportedPreferenceName(reader.Value.Trim());
                    else
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                }
                while (reader.MoveToNextAttribute());

                // Returns the reader from the last attribute to the element node; without this,
                // the content read that follows would start from an attribute node instead of the
                // element.
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// The name must be set before the content is read, because GetImportedPreference takes the
        /// name together with the file version to build the setting from the element text.
        /// </summary>
        private static void ReadXml(XmlReader reader, Preference comp, int fileVersion)
        {
            ReadXmlAttributes(reader, comp);

            // ReadElementContent returns an empty string for a self-closing element and leaves the
            // reader on the next element or end tag; the text then passes through Util.EnforceCRLF
            // before it is handed on.
            comp.Setting = GetImportedPreference(comp.Name, Util.EnforceCRLF(ReadElementContent(reader)), fileVersion);
        }

        /// <summary>
        /// Same steps as ReadXml for preferences; the attribute pass is synchronous and only the
        /// element content read is awaited.
        /// </summary>
        private static async Task ReadXmlAsync(XmlReader reader, Preference comp, int fileVersion)
        {
            ReadXmlAttributes(reader, comp);

            comp.Setting = GetImportedPreference(comp.Name, Util.EnforceCRLF(await ReadElementContentAsync(reader)), fileVersion);
        }

        /// <summary>
        /// Writes one database element: the name and non-default flags as attributes, then title,
        /// metadata, optional resource, prompt, connection, command, columns and kept unknown
        /// elements, in the order the database reader expects them.
        /// </summary>
        private static void WriteXml(XmlWriter writer, DataBase comp, SaveAsVersion saveAsVersion)
        {
            WriteStartElement(writer, CMPX_DB);
            WriteAttribute(writer, CMPX_NAME, comp.Name);
            // The first four flags are written only when true and the next three only when false,
            // so an absent attribute means the other value. The reader passes matching fallbacks
            // to StrToBool: false for these four and true for the last three.
            if (comp.IsAllowWriteback)
                WriteAttribute(writer, CMPX_DB_ALLOWWRITEBACK, true);
            if (comp.IsMultipleSelect)
                WriteAttribute(writer, CMPX_DB_ALLOWMULT, true);
            if (comp.IsAutoSelectFiltered)
                WriteAttribute(writer, CMPX_DB_SELFILTERED, true);
            if (comp.IsAutoRefreshAnswers)
                WriteAttribute(writer, CMPX_DB_REFRESHLINKED, true);
            if (!comp.IsClientCursor)
                WriteAttribute(writer, CMPX_DB_USEDISCONN, false);
            if (!comp.IsUserSortAllowed)
                WriteAttribute(writer, CMPX_DB_ALLOWSORT, false);
            if (!comp.IsUserFilterAllowed)
                WriteAttribute(writer, CMPX_DB_ALLOWFILTER, false);

            // SET_ANSWERED and SET_NONE map to their attribute values; any other mode, such as
            // SET_ALL, writes no attribute, and the reader turns a missing or unrecognised value
            // into SET_ALL.
            string askedMode = null;
            switch (comp.AskedMode)
            {
                case DataBase.AskedModeType.SET_ANSWERED: askedMode = ComponentXmlSerializer.CMPX_DB_IFANSWERED; break;
                case DataBase.AskedModeType.SET_NONE: askedMode = ComponentXmlSerializer.CMPX_DB_NEVER; break;
            }
            if (!String.IsNullOrEmpty(askedMode))
                WriteAttribute(writer, CMPX_DB_LINKEDASASKED, askedMode);

            // An empty or null username writes no attribute; otherwise the value is passed through
            // Component.EncryptString with true, and the attribute is skipped if that result is
            // empty.
            string encryptedUsername = String.IsNullOrEmpty(comp.Username) ? String.Empty : Component.EncryptString(comp.Username, true);
            if (!String.IsNullOrEmpty(encryptedUsername))
                WriteAttribute(writer, CMPX_DB_USERNAME, encryptedUsername);

            // The password follows the same rule as the username: nothing is written for an empty
            // value.
            string encryptedPassword = String.IsNullOrEmpty(comp.Password) ? String.Empty : Component.EncryptString(comp.Password, true);
            if (!String.IsNullOrEmpty(encryptedPassword))
                WriteAttribute(writer, CMPX_DB_PWD, encryptedPassword);

            // Attributes kept from an earlier read are written after the known ones so they
            // survive a load and save round trip.
            if (comp.UnknownXmlAttributes != null)
                WriteAttributes(writer, comp.UnknownXmlAttributes);

            WriteXmlTitle(writer, comp);
            WriteXmlMetaDataElements(writer, comp);
            // The database reader checks for the resource only after title and metadata and before
            // the prompt; writing these in another order would leave elements that the reader does
            // not pick up.
            if (comp.HasResource())
                WriteXml(writer, comp.Resource);
            // The element name is the literal "prompt" here and in both readers, so the literals
            // must change together.
            if (!String.IsNullOrEmpty(comp.Prompt))
                WriteSimpleElement(writer, "prompt", comp.Prompt, false);

            // Exactly one connection form is written for the ADO, ODBC and UDL types; any other
            // type writes no connection element. Only the ADO connection string goes through
            // EncryptString, while the DSN, options and UDL filename are written as they are.
            switch (comp.GetConnectionStringType())
            {
                case DataBase.ConnectionStringType.CST_ADO:
                    WriteSimpleElement(writer, CMPX_DB_ADOCONN, Component.EncryptString(comp.GetADOConnectionString(), true), false);
                    break;
                case DataBase.ConnectionStringType.CST_ODBC:
                    WriteSimpleElement(writer, CMPX_DB_ODBCDSN, comp.GetODBCDataSrcName(), false);
                    // The options element is optional and must directly follow the DSN element,
                    // because the reader looks for it only right after reading the DSN.
                    if (!String.IsNullOrEmpty(comp.GetODBCConnectOptions()))
                        WriteSimpleElement(writer, CMPX_DB_OTHERODBC, comp.GetODBCConnectOptions(), false);
                    break;
                case DataBase.ConnectionStringType.CST_UDL_FILE:
                    WriteSimpleElement(writer, CMPX_DB_UDL, comp.GetUDLFilename(), false);
                    break;
            }

            //this is either user defined, or a simple table-join
            if (comp.IsUserCommand)
            {
                // A user command is written as a single element holding the command text; the
                // reader sets IsUserCommand from which of the two elements it finds.
                WriteSimpleElement(writer, CMPX_DB_USERDEFINED, comp.GetCommandText(), false);
            }
            else
            {
                // The simple form keeps the table name in an attribute and the sort items and
                // filters as children. Sort items come first because the reader loops over sort
                // elements before filter elements.
                WriteStartElement(writer, CMPX_DB_SIMPLE);
                WriteAttribute(writer, CMPX_DB_TABLE, comp.GetTableName());
                bool bAddedChildElement = false;
                if (comp.GetNumSortCols() > 0)
                {
                    bAddedChildElement = true;
                    for (int i = 0; i < comp.GetNumSortCols(); i++)
                        WriteXml(writer, (comp.SortItems as Collection<DataBaseSortItem>)[i]);
                }
                if (comp.GetNumColConds() > 0)
                {
                    bAddedChildElement = true;
                    for (int i = 0; i < comp.GetNumColConds(); i++)
                        WriteXml(writer, (comp.Filters as Collection<DataBaseFilter>)[i]);
                }
                // Passes whether any sort or filter child was written, so WriteEndElement can
                // close the element to match its content.
                WriteEndElement(writer, bAddedChildElement);
            }

            // Each column carries its 1-based position in DisplayColumns, or -1 when it is not
            // displayed. Names are compared with string equality, which is case-sensitive, and the
            // first match wins. Example: DisplayColumns [B, A] and Columns [A, B, C] give A=2,
            // B=1, C=-1.
            for (int i = 0; i < comp.GetNumCols(); i++)
            {
                int displayIdx = -1;
                for (int j = 0; j < comp.GetNumDisplayCols(); j++)
                {
                    if ((comp.DisplayColumns as Collection<string>)[j] == (comp.Columns as Collection<DataBaseColumn>)[i].Name)
                    {
                        displayIdx = j + 1;
                        break;
                    }
                }
                WriteXml(writer, (comp.Columns as Collection<DataBaseColumn>)[i], displayIdx);
            }

            // Kept unknown elements go last, after the columns, which is the only place the reader
            // collects them.
            if (comp.UnknownXmlElements != null)
                WriteUnknownElements(writer, comp.UnknownXmlElements, 3);

            WriteEndElement(writer, true);
        }

        /// <summary>
        /// Async twin of the database WriteXml with the same attribute rules and element order;
        /// keep the two methods in step when either changes.
        /// </summary>
        private static async Task WriteXmlAsync(XmlWriter writer, DataBase comp, SaveAsVersion saveAsVersion)
        {
            await WriteStartElementAsync(writer, CMPX_DB);
            await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
            if (comp.IsAllowWriteback)
                await WriteAttributeAsync(writer, CMPX_DB_ALLOWWRITEBACK, true);
            if (comp.IsMultipleSelect)
                await WriteAttributeAsync(writer, CMPX_DB_ALLOWMULT, true);
            if (comp.IsAutoSelectFiltered)
                await WriteAttributeAsync(writer, CMPX_DB_SELFILTERED, true);
            if (comp.IsAutoRefreshAnswers)
                await WriteAttributeAsync(writer, CMPX_DB_REFRESHLINKED, true);
            if (!comp.IsClientCursor)
                await WriteAttributeAsync(writer, CMPX_DB_USEDISCONN, false);
            if (!comp.IsUserSortAllowed)
                await WriteAttributeAsync(writer, CMPX_DB_ALLOWSORT, false);
            if (!comp.IsUserFilterAllowed)
                await WriteAttributeAsync(writer, CMPX_DB_ALLOWFILTER, false);

            // As in the synchronous writer, only SET_ANSWERED and SET_NONE produce an attribute.
            string askedMode = null;
            switch (comp.AskedMode)
            {
                case DataBase.AskedModeType.SET_ANSWERED: askedMode = ComponentXmlSerializer.CMPX_DB_IFANSWERED; break;
                case DataBase.AskedModeType.SET_NONE: askedMode = ComponentXmlSerializer.CMPX_DB_NEVER; break;
            }
            if (!String.IsNullOrEmpty(askedMode))
                await WriteAttributeAsync(writer, CMPX_DB_LINKEDASASKED, askedMode);

            string encryptedUsername = String.IsNullOrEmpty(comp.Username) ? String.Empty : Component.EncryptString(comp.Username, true);
            if (!String.IsNullOrEmpty(encryptedUsername))
                await WriteAttributeAsync(writer, CMPX_DB_USERNAME, encryptedUsername);

            string encryptedPassword = String.IsNullOrEmpty(comp.Password) ? String.Empty : Component.EncryptString(comp.Password, true);
            if (!String.IsNullOrEmpty(encryptedPassword))
                await WriteAttributeAsync(writer, CMPX_DB_PWD, encryptedPassword);

            if (comp.UnknownXmlAttributes != null)
                await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);

            await WriteXmlTitleAsync(writer, comp);
            await WriteXmlMetaDataElementsAsync(writer, comp);
            if (comp.HasResource())
                await WriteXmlAsync(writer, comp.Resource);
            if (!String.IsNullOrEmpty(comp.Prompt))
                await WriteSimpleElementAsync(writer, "prompt", comp.Prompt, false);

            // One connection element per type, as in the synchronous writer; only the ADO string
            // is passed through EncryptString.
            switch (comp.GetConnectionStringType())
            {
                case DataBase.ConnectionStringType.CST_ADO:
                    await WriteSimpleElementAsync(writer, CMPX_DB_ADOCONN, Component.EncryptString(comp.GetADOConnectionString(), true), false);
                    break;
                case DataBase.ConnectionStringType.CST_ODBC:
                    await WriteSimpleElementAsync(writer, CMPX_DB_ODBCDSN, comp.GetODBCDataSrcName(), false);
                    if (!String.IsNullOrEmpty(comp.GetODBCConnectOptions()))
                        await WriteSimpleElementAsync(writer, CMPX_DB_OTHERODBC, comp.GetODBCConnectOptions(), false);
                    break;
                case DataBase.ConnectionStringType.CST_UDL_FILE:
                    await WriteSimpleElementAsync(writer, CMPX_DB_UDL, comp.GetUDLFilename(), false);
                    break;
            }

            //this is either user defined, or a simple table-join
            if (comp.IsUserCommand)
            {
                await WriteSimpleElementAsync(writer, CMPX_DB_USERDEFINED, comp.GetCommandText(), false);
            }
            else
            {
                await WriteStartElementAsync(writer, CMPX_DB_SIMPLE);
                await WriteAttributeAsync(writer, CMPX_DB_TABLE, comp.GetTableName());
                bool bAddedChildElement = false;
                if (comp.GetNumSortCols() > 0)
                {
                    bAddedChildElement = true;
                    for (int i = 0; i < comp.GetNumSortCols(); i++)
                        await WriteXmlAsync(writer, (comp.SortItems as Collection<DataBaseSortItem>)[i]);
                }
                if (comp.GetNumColConds() > 0)
                {
                    bAddedChildElement = true;
                    for (int i = 0; i < comp.GetNumColConds(); i++)
                        await WriteXmlAsync(writer, (comp.Filters as Collection<DataBaseFilter>)[i]);
                }
                await WriteEndElementAsync(writer, bAddedChildElement);
            }

            // Display positions are computed the same way as in the synchronous writer: 1-based
            // when the column name is found in DisplayColumns, -1 otherwise.
            for (int i = 0; i < comp.GetNumCols(); i++)
            {
                int displayIdx = -1;
                for (int j = 0; j < comp.GetNumDisplayCols(); j++)
                {
                    if ((comp.DisplayColumns as Collection<string>)[j] == (comp.Columns as Collection<DataBaseColumn>)[i].Name)
                    {
                        displayIdx = j + 1;
                        break;
                    }
                }
                await WriteXmlAsync(writer, (comp.Columns as Collection<DataBaseColumn>)[i], displayIdx);
            }

            if (comp.UnknownXmlElements != null)
                await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);

            await WriteEndElementAsync(writer, true);
        }

        /// <summary>
        /// Prefixed attributes are always kept as unknown, even when their local name matches a
        /// known one. Attributes that are missing leave the property at whatever value the
        /// component already has.
        /// </summary>
        private static void ReadXmlAttributes(XmlReader reader, DataBase comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (!String.IsNullOrEmpty(reader.Prefix))
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                    else if (reader.LocalName == ComponentXmlSerializer.CMPX_NAME)
                        comp.Name = reader.Value;
                    else if (reader.LocalName == ComponentXmlSerializer.CMPX_DB_ALLOWWRITEBACK)
                        comp.IsAllowWriteback = Util.StrToBool(reader.Value, false);
                    else if (reader.LocalName == ComponentXmlSerializer.CMPX_DB_ALLOWMULT)
                        comp.IsMultipleSelect = Util.StrToBool(reader.Value, false);
                    else if (reader.LocalName == ComponentXmlSerializer.CMPX_DB_SELFILTERED)
                        comp.IsAutoSelectFiltered = Util.StrToBool(reader.Value, false);
                    else if (reader.LocalName == ComponentXmlSerializer.CMPX_DB_REFRESHLINKED)
                        comp.IsAutoRefreshAnswers = Util.StrToBool(reader.Value, false);
                    else if (reader.LocalName == ComponentXmlSerializer.CMPX_DB_USEDISCONN)
                        comp.IsClientCursor = Util.StrToBool(reader.Value, true);
                    else if (reader.LocalName == ComponentXmlSerializer.CMPX_DB_ALLOWSORT)
                        comp.IsUserSortAllowed = Util.StrToBool(reader.Value, true);
                    else if (reader.LocalName == ComponentXmlSerializer.CMPX_DB_ALLOWFILTER)
                        comp.IsUserFilterAllowed = Util.StrToBool(reader.Value, true);
                    else if (reader.LocalName == ComponentXmlSerializer.CMPX_DB_LINKEDASASKED)
                        comp.AskedMode = (reader.Value == ComponentXmlSerializer.CMPX_DB_IFANSWERED ? DataBase.AskedModeType.SET_ANSWERED :
                            reader.Value == ComponentXmlSerializer.CMPX_DB_NEVER ? DataBase.AskedModeType.SET_NONE : DataBase.AskedModeType.SET_ALL);
                    else if (reader.LocalName == ComponentXmlSerializer.CMPX_DB_USERNAME)
                        comp.Username = String.IsNullOrEmpty(reader.Value) ? String.Empty : Component.EncryptString(reader.Value, false);
                    else if (reader.LocalName == ComponentXmlSerializer.CMPX_DB_PWD)
                        comp.Password = String.IsNullOrEmpty(reader.Value) ? String.Empty : Component.EncryptString(reader.Value, false);
                    else
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                }
                while (reader.MoveToNextAttribute());

                // Returns the reader to the element so the IsEmptyElement test in the caller sees
                // the element and not an attribute.
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Only the unprefixed table attribute is used; it sets the command text as a table
        /// command. Any other attribute on this element is not stored anywhere.
        /// </summary>
        private static void ReadXmlAttributesSimple(XmlReader reader, DataBase comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (String.IsNullOrEmpty(reader.Prefix) && reader.LocalName == ComponentXmlSerializer.CMPX_DB_TABLE)
                        comp.SetCommandText(reader.Value, DataBase.CommandType.CTYPE_TABLE);
                }
                while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Reads a database element that the writer produced. Each optional child is tested once,
        /// in the writer's order, and child readers are relied on to leave the reader on the
        /// following element. A self-closing database element sets only the attribute values.
        /// </summary>
        private static void ReadXml(XmlReader reader, DataBase comp)
        {
            ReadXmlAttributes(reader, comp);

            if (reader.IsEmptyElement)
            {
                ReadToNextElement(reader);
                return;
            }

            // Steps from the database start tag to its first child element, or to its end tag when
            // the element has no child elements.
            ReadToNextElement(reader);

            //read the title and metadata elements
            ReadXmlTitle(reader, comp);
            ReadXmlMetaDataElements(reader, comp);

            //read the database resource, if one is linked
            if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_RESOURCE)
                ReadXml(reader, comp.Resource);

            //read the prompt (if there is one)
            if (reader.Prefix == NsPrefix && reader.LocalName == "prompt")
                comp.Prompt = Util.EnforceCRLF(ReadElementContent(reader));

            // The connection forms exclude each other: once one matches, the others are not
            // tested. The ADO string goes through EncryptString with false, while the writer
            // passes true for the same element.
            if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_ADOCONN)
                comp.SetADOConnectionString(Component.EncryptString(ReadElementContent(reader), false));
            else if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_ODBCDSN)
            {
                comp.SetODBCDataSrcName(ReadElementContent(reader));
                // The ODBC options element is recognised only immediately after the DSN element.
                if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_OTHERODBC)
                    comp.SetODBCConnectOptions(ReadElementContent(reader));
            }
            else if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_UDL)
                comp.SetUDLFilename(ReadElementContent(reader));

            // If neither command element is present, IsUserCommand and the command text are left
            // unchanged.
            if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_USERDEFINED)
            {
                comp.IsUserCommand = true;
                comp.SetCommandText(ReadElementContent(reader), DataBase.CommandType.CTYPE_CUSTOM);
            }
            else if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_SIMPLE)
            {
                comp.IsUserCommand = false;
                ReadXmlAttributesSimple(reader, comp);
                // Each sort and filter reader must move past its own element; otherwise these
                // loops would keep matching the same node. Filters are read only after all sort
                // items, matching the writer's order.
                if (!reader.IsEmptyElement)
                {
                    ReadToNextElement(reader);
                    while (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_SORT)
                    {
                        DataBaseSortItem item = new DataBaseSortItem();
                        ReadXml(reader, item);
                        comp.AddSortItem(item);
                    }

                    while (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_FILTER)
                    {
                        DataBaseFilter filter = new DataBaseFilter();
                        ReadXml(reader, filter);
                        comp.AddFilter(filter);
                    }
                    // Consumes the simple element's end tag only if the reader is on it; an
                    // unexpected child leaves the reader where it is.
                    ReadEndElement(reader, ComponentXmlSerializer.NsPrefix, ComponentXmlSerializer.CMPX_DB_SIMPLE);
                }
                else
                    ReadToNextElement(reader);
            }

            // Display positions are collected keyed by index so that Values comes out in ascending
            // order. Example: columns read with A=2 and B=1 give [B, A]. A repeated positive index
            // makes SortedList.Add throw ArgumentException.
            SortedList<int, string> orderedColumns = new SortedList<int, string>();

            while (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_COLUMN)
            {
                int displayIndex = 0;
                DataBaseColumn column = new DataBaseColumn();
                displayIndex = ReadXml(reader, column);
                // Zero or negative positions, including the writer's -1, mark a column that is
                // stored but not displayed.
                if (displayIndex > 0)
                    orderedColumns.Add(displayIndex, column.Name);
                comp.AddColumn(column);
            }

            // Called even when no column is displayed, in which case the display list is set to an
            // empty sequence.
            comp.SetDisplayColumns(orderedColumns.Values);

            //read custom elements and add each one to the component's list
            while (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != ComponentXmlSerializer.NsPrefix)
                comp.AddUnknownXmlElement(ReadUnknownElement(reader));

            //ending element    
            ReadEndElement(reader, ComponentXmlSerializer.NsPrefix, ComponentXmlSerializer.CMPX_DB);
        }

        /// <summary>
        /// Async twin of the database ReadXml with the same element order and tests; the attribute
        /// passes stay synchronous.
        /// </summary>
        private static async Task ReadXmlAsync(XmlReader reader, DataBase comp)
        {
            ReadXmlAttributes(reader, comp);

            if (reader.IsEmptyElement)
            {
                await ReadToNextElementAsync(reader);
                return;
            }

            await ReadToNextElementAsync(reader);

            //read the title and metadata elements
            await ReadXmlTitleAsync(reader, comp);
            await ReadXmlMetaDataElementsAsync(reader, comp);

            //read the database resource, if one is linked
            if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_RESOURCE)
                await ReadXmlAsync(reader, comp.Resource);

            //read the prompt (if there is one)
            if (reader.Prefix == NsPrefix && reader.LocalName == "prompt")
                comp.Prompt = Util.EnforceCRLF(await ReadElementContentAsync(reader));

            // Same mutually exclusive connection handling as the synchronous reader, with ODBC
            // options accepted only right after the DSN.
            if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_ADOCONN)
                comp.SetADOConnectionString(Component.EncryptString(await ReadElementContentAsync(reader), false));
            else if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_ODBCDSN)
            {
                comp.SetODBCDataSrcName(await ReadElementContentAsync(reader));
                if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_OTHERODBC)
                    comp.SetODBCConnectOptions(await ReadElementContentAsync(reader));
            }
            else if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_UDL)
                comp.SetUDLFilename(await ReadElementContentAsync(reader));

            if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_USERDEFINED)
            {
                comp.IsUserCommand = true;
                comp.SetCommandText(await ReadElementContentAsync(reader), DataBase.CommandType.CTYPE_CUSTOM);
            }
            else if (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_SIMPLE)
            {
                comp.IsUserCommand = false;
                ReadXmlAttributesSimple(reader, comp);
                // A self-closing simple element has no sort or filter children, so the reader only
                // moves on to the next element.
                if (!reader.IsEmptyElement)
                {
                    await ReadToNextElementAsync(reader);
                    while (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_SORT)
                    {
                        DataBaseSortItem item = new DataBaseSortItem();
                        await ReadXmlAsync(reader, item);
                        comp.AddSortItem(item);
                    }

                    while (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_FILTER)
                    {
                        DataBaseFilter filter = new DataBaseFilter();
                        await ReadXmlAsync(reader, filter);
                        comp.AddFilter(filter);
                    }
                    await ReadEndElementAsync(reader, ComponentXmlSerializer.NsPrefix, ComponentXmlSerializer.CMPX_DB_SIMPLE);
                }
                else
                    await ReadToNextElementAsync(reader);
            }

            // Rebuilds the display order from the positive 1-based positions, the same way as the
            // synchronous reader.
            SortedList<int, string> orderedColumns = new SortedList<int, string>();

            while (reader.Prefix == ComponentXmlSerializer.NsPrefix && reader.LocalName == ComponentXmlSerializer.CMPX_DB_COLUMN)
            {
                int displayIndex = 0;
                DataBaseColumn column = new DataBaseColumn();
                displayIndex = await ReadXmlAsync(reader, column);
                if (displayIndex > 0)
                    orderedColumns.Add(displayIndex, column.Name);
                comp.AddColumn(column);
            }

            comp.SetDisplayColumns(orderedColumns.Values);

            //read custom elements and add each one to the component's list
            while (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != ComponentXmlSerializer.NsPrefix)
                comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));

            //ending element    
            await ReadEndElementAsync(reader, ComponentXmlSerializer.NsPrefix, ComponentXmlSerializer.CMPX_DB);
        }
        
        /// <summary>
        /// A span is written as name, kept attributes, title, metadata and kept unknown elements,
        /// and nothing else.
        /// </summary>
        private static void WriteXml(XmlWriter writer, Span comp, SaveAsVersion saveAsVersion)
        {
            WriteStartElement(writer, CMPX_SPAN);
            WriteAttribute(writer, CMPX_NAME, comp.Name);
            if (comp.UnknownXmlAttributes != null)
                WriteAttributes(writer, comp.UnknownXmlAttributes);
            WriteXmlTitle(writer, comp);
            WriteXmlMetaDataElements(writer, comp);
            if (comp.UnknownXmlElements != null)
                WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
            WriteEndElement(writer, true);
        }

        private static async Task WriteXmlAsync(XmlWriter writer, Span comp, SaveAsVersion saveAsVersion)
        {
            await WriteStartElementAsync(writer, CMPX_SPAN);
            await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
            if (comp.UnknownXmlAttributes != null)
                await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
            await WriteXmlTitleAsync(writer, comp);
            await WriteXmlMetaDataElementsAsync(writer, comp);
            if (comp.UnknownXmlElements != null)
                await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
            await WriteEndElementAsync(writer, true);
        }
        /// <summary>
        /// Only an unprefixed name attribute is interpreted. The name is stored as read, without
        /// the trimming and import mapping used for preferences.
        /// </summary>
        private static void ReadXmlAttributes(XmlReader reader, Span comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (!String.IsNullOrEmpty(reader.Prefix))                    
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);                    
                    else if (reader.LocalName == ComponentXmlSerializer.CMPX_NAME)
                        comp.Name = reader.Value;
                    else
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                }
                while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Mirrors the span writer: title, metadata, then foreign-prefixed elements until the
        /// span's end tag. A self-closing span sets only the name and attributes.
        /// </summary>
        private static void ReadXml(XmlReader reader, Span comp)
        {
            ReadXmlAttributes(reader, comp);

            if (reader.IsEmptyElement)
            {
                ReadToNextElement(reader);
                return;
            }

            ReadToNextElement(reader);

            //read the title and metadata elements
            ReadXmlTitle(reader, comp);
            ReadXmlMetaDataElements(reader, comp);

            //read custom elements and add each one to the component's list
            while (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != ComponentXmlSerializer.NsPrefix)
                comp.AddUnknownXmlElement(ReadUnknownElement(reader));

            //ending element
            ReadEndElement(reader, NsPrefix, ComponentXmlSerializer.CMPX_SPAN);
        }

        /// <summary>
        /// Async twin of the span ReadXml; the attribute pass stays synchronous.
        /// </summary>
        private static async Task ReadXmlAsync(XmlReader reader, Span comp)
        {
            ReadXmlAttributes(reader, comp);

            if (reader.IsEmptyElement)
            {
                await ReadToNextElementAsync(reader);
                return;
            }

            await ReadToNextElementAsync(reader);

            //read the title and metadata elements
            await ReadXmlTitleAsync(reader, comp);
            await ReadXmlMetaDataElementsAsync(reader, comp);

            //read custom elements and add each one to the component's list
            while (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != ComponentXmlSerializer.NsPrefix)
                comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));

            //ending element
            await ReadEndElementAsync(reader, NsPrefix, ComponentXmlSerializer.CMPX_SPAN);
        }

        /// <summary>
        /// Always reads at least once, so called on a start tag it moves to the first child or end
        /// tag rather than staying put. It skips text, whitespace, comments and other nodes, and
        /// stops at an element, an end element, or once the reader leaves the Interactive state,
        /// for example at end of file.
        /// </summary>
        private static void ReadToNextElement(XmlReader reader)
        {
            do
                reader.Read();
            while ( reader.ReadState == ReadState.Interactive && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement );
        }

        private static async Task ReadToNextElementAsync(XmlReader reader)
        {
            do
                await reader.ReadAsync();
            while ( reader.ReadState == ReadState.Interactive && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement );
        }

        /// <summary>
        /// Returns the text content and leaves the reader on the next element or end tag. Child
        /// elements inside the element make ReadElementContentAsString throw, so this is only for
        /// text-only elements.
        /// </summary>
        private static string ReadElementContent(XmlReader reader)
        {
            string retVal;
            if (!reader.IsEmptyElement)     //using ReadElementContentAsString on an self-closing element attempts to read until the next closing element, causing unwanted skipping
            {
                retVal = reader.ReadElementContentAsString();
                // ReadElementContentAsString stops right after the end tag, which may be
                // whitespace; this loop moves on to the next element or end tag.
                while ( reader.ReadState == ReadState.Interactive && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement )
                    reader.Read();
            }
            else 
            {
                retVal = String.Empty;
                ComponentXmlSerializer.ReadToNextElement(reader);
            }
            return retVal;
        }

        /// <summary>
        /// Async counterpart of ReadElementContent with the same empty-element handling.
        /// </summary>
        private static async Task<string> ReadElementContentAsync(XmlReader reader)
        {
            string retVal;
            if ( !reader.IsEmptyElement )     //using ReadElementContentAsString on an self-closing element attempts to read until the next closing element, causing unwanted skipping
            {
                retVal = await reader.ReadElementContentAsStringAsync();
                while ( reader.ReadState == ReadState.Interactive && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement )
                    await reader.ReadAsync();
            }
            else
            {
                retVal = String.Empty;
                await ReadToNextElementAsync(reader);
            }
            return retVal;
        }

        /// <summary>
        /// ReadInnerXml returns the markup between the element's tags and excludes the element
        /// itself; the loop then moves on to the next element or end tag.
        /// </summary>
        private static string ReadUnknownElementContent(XmlReader reader)
        {
            string retVal = reader.ReadInnerXml();
            while ( reader.ReadState == ReadState.Interactive && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement )
                reader.Read();
            return retVal;
        }

        /// <summary>
        /// Async counterpart of ReadUnknownElementContent.
        /// </summary>
        private static async Task<string> ReadUnknownElementContentAsync(XmlReader reader)
        {
            string retVal = await reader.ReadInnerXmlAsync();
            while ( reader.ReadState == ReadState.Interactive && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement )
                await reader.ReadAsync();
            return retVal;
        }

        /// <summary>
        /// ReadOuterXml includes the element's own tags and attributes, so the stored string can be
        /// written back out as a whole element.
        /// </summary>
        private static string ReadUnknownElement(XmlReader reader)
        {
            string retVal = reader.ReadOuterXml();
            while ( reader.ReadState == ReadState.Interactive && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement )
                reader.Read();
            return retVal;
        }

        /// <summary>
        /// Async counterpart of ReadUnknownElement, used by the async readers to collect
        /// foreign-prefixed elements.
        /// </summary>
        private static async Task<string> ReadUnknownElementAsync(XmlReader reader)
        {
            string retVal = await reader.ReadOuterXmlAsync();
            while (reader.ReadState == ReadState.Interactive && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement )
                await reader.ReadAsync();
            return retVal;
        }
        /// <summary>
        /// Discards the current element, including any children, and stops on the next element or
        /// end tag.
        /// </summary>
        private static void SkipElementContent(XmlReader reader)
        {
            if (!reader.IsEmptyElement)   //calling Skip() with an empty element can move ahead to the next open tag, skipping an element
            {
                reader.Skip();
                while ( reader.ReadState == ReadState.Interactive && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement )
                    reader.Read();
            }
            else
                ReadToNextElement(reader);
        }

        /// <summary>
        /// Async counterpart of SkipElementContent with the same empty-element check.
        /// </summary>
        private static async Task SkipElementContentAsync(XmlReader reader)
        {
            if ( !reader.IsEmptyElement )   //calling Skip() with an empty element can move ahead to the next open tag, skipping an element
            {
                await reader.SkipAsync();
                while ( reader.ReadState == ReadState.Interactive && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement )
                    await reader.ReadAsync();
            }
            else
                await ReadToNextElementAsync(reader);
        }

        /// <summary>
        /// Consumes the end tag only when the reader is on an end tag with the given prefix and
        /// local name. In every other case it does nothing and does not move the reader.
        /// </summary>
        private static void ReadEndElement(XmlReader reader, string prefix, string localName)
        {
            if ((reader.NodeType == XmlNodeType.EndElement) && (reader.ReadState == ReadState.Interactive) && (reader.Prefix == prefix) && (reader.LocalName == localName))
            {
                reader.ReadEndElement();
                // After the end tag, skips whitespace and other non-element nodes so the caller
                // sees the next sibling element or the parent's end tag.
                while (reader.ReadState == ReadState.Interactive && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement)
                    reader.Read();
            }
        }
    }
}
