/*
 * Converts component libraries to and from XML. The root writer emits the library element with
 * version attributes and metadata. It then writes the security, preference and component sections
 * either directly or, when security flags are set, into a separate fragment that is encrypted and
 * embedded as one encoded element. Each synchronous method has an async twin with the same element
 * order; the async twins check the cancellation token once per preference or component. Database
 * filters go out as a filter element with one typed comparison child, and the reader rebuilds the
 * filter's kind from that child's name and content.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Utility;
using System.Threading.Tasks;
using System.Threading;

namespace EvmeDex.Platform.Components
{
    /// <summary>
    /// Serializes component libraries and their parts to and from XML.
    /// </summary>
    public static partial class ComponentXmlSerializer
    {
        #region Read database filter from xml
		/// <summary>
		/// Writes one filter element. The comparison child's element name encodes the value or
		/// variable type, and its content encodes where the compared value comes from: a constant,
		/// a variable, or nothing for a null test.
		/// </summary>
		private static async Task WriteXmlAsync(XmlWriter writer, DataBaseFilter filter)
		{
			// Attributes must be written before any child element, so the logical operator and
			// field go out immediately after the start tag.
			await WriteStartElementAsync(writer, CMPX_DB_FILTER);
			// Only OR is written; AND is the implied default, and the reader maps any value other
			// than the OR string to AND.
			if (filter.LogicalOp == DBLogicalOps.OR) {
				await WriteAttributeAsync(writer, CMPX_DB_LOGOP, CMPX_DB_OR);
			}
			// The column name is written for every condition type, including null tests.
			await WriteAttributeAsync(writer, CMPX_DB_FIELD, filter.ColumnName);
			switch (filter.CondType)
			{
				case CondType.VALUE_COND: 
					// there's a comparison type (column).. 
					if (filter.ValText != null) {
						// If ValText is null, no comparison child is written, and on reading back
						// CondType, ComparisonOp and ColumnType are left as they were on the
						// target filter.
						switch (filter.ValType) {
							case ValType.Text:
								await WriteStartElementAsync(writer, CMPX_DB_COMPARETEXT);
								await WriteAttributeAsync(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
								await WriteStartElementAsync(writer, CMPX_DB_CONSTANT);
								await WriteAttributeAsync(writer, "value", filter.ValText);
								await WriteEndElementAsync(writer, false);
								await WriteEndElementAsync(writer, true);
								break;
							case ValType.Number:
								await WriteStartElementAsync(writer, CMPX_DB_COMPARENUM);
								await WriteAttributeAsync(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
								await WriteStartElementAsync(writer, CMPX_DB_CONSTANT);
								await WriteAttributeAsync(writer, "value", filter.ValText);
								await WriteEndElementAsync(writer, false);
								await WriteEndElementAsync(writer, true);
								break;
							case ValType.Date:
								await WriteStartElementAsync(writer, CMPX_DB_COMPAREDATE);
								await WriteAttributeAsync(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
								await WriteStartElementAsync(writer, CMPX_DB_CONSTANT);
								await WriteAttributeAsync(writer, "value", filter.ValText);
								await WriteEndElementAsync(writer, false);
								await WriteEndElementAsync(writer, true);
								break;
							case ValType.TrueFalse:
								await WriteStartElementAsync(writer, CMPX_DB_COMPARETF);
								await WriteAttributeAsync(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
								await WriteStartElementAsync(writer, CMPX_DB_CONSTANT);
								await WriteAttributeAsync(writer, "value", filter.ValText);
								await WriteEndElementAsync(writer, false);
								await WriteEndElementAsync(writer, true);
								break;
						}
					}
					break;
							
				// Variable comparisons cover only text, number and date variables; any other
				// VarType writes no comparison child.
				case CondType.VARIABLE_COND: // var
					switch (filter.VarType) {
						case CompType.textVarType:
							await WriteStartElementAsync(writer, CMPX_DB_COMPARETEXT);
							await WriteAttributeAsync(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
							await WriteStartElementAsync(writer, CMPX_DB_VARIABLE);
							await WriteAttributeAsync(writer, CMPX_NAME, filter.VarName);
							await WriteEndElementAsync(writer, false);
							await WriteEndElementAsync(writer, true);
							break;
						case CompType.numberVarType:
							await WriteStartElementAsync(writer, CMPX_DB_COMPARENUM);
							await WriteAttributeAsync(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
							await WriteStartElementAsync(writer, CMPX_DB_VARIABLE);
							await WriteAttributeAsync(writer, CMPX_NAME, filter.VarName);
							await WriteEndElementAsync(writer, false);
							await WriteEndElementAsync(writer, true);
							break;
						case CompType.dateVarType:
							await WriteStartElementAsync(writer, CMPX_DB_COMPAREDATE);
							await WriteAttributeAsync(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
							await WriteStartElementAsync(writer, CMPX_DB_VARIABLE);
							await WriteAttributeAsync(writer, CMPX_NAME, filter.VarName);
							await WriteEndElementAsync(writer, false);
							await WriteEndElementAsync(writer, true);
							break;
					}
					break;
				// A null test has a comparison element with no child, which is exactly what the
				// reader treats as NULL_COND.
				case CondType.NULL_COND: // no comparison type: empty element
					await WriteStartElementAsync(writer, CMPX_DB_COMPARENULL);
					await WriteAttributeAsync(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
					await WriteEndElementAsync(writer, true);
					break;
			}
			// Closes the filter element opened at the top, after whichever comparison child was
			// written.
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// Shared by both readers. It looks only at unprefixed attributes, so a prefixed attribute
		/// with the same local name is ignored.
		/// </summary>
		private static void ReadXmlAttributes(XmlReader reader, DataBaseFilter filter)
		{
			// If the logical-operator attribute is absent, LogicalOp keeps whatever value the
			// filter already had; it is not reset to AND.
			if (reader.MoveToFirstAttribute()) {
				do {
					if (string.IsNullOrEmpty(reader.Prefix)) {
						if (reader.LocalName == CMPX_DB_LOGOP) {
							// Example: logicalOperator="or" gives OR, while "and" or any other
							// text gives AND.
							filter.LogicalOp = reader.Value == CMPX_DB_OR ? DBLogicalOps.OR : DBLogicalOps.AND;
						}
						// field
						else if (reader.LocalName == CMPX_DB_FIELD) {
							filter.ColumnName = reader.Value;
						}
					}
				} while (reader.MoveToNextAttribute());
				// Returns from the attribute axis to the element so that IsEmptyElement and the
				// following reads act on the filter element itself.
				reader.MoveToElement();
			}
		}

        /// <summary>
		/// Reads a database filter element, e.g.
		/// 
		/// <filter field=".x" logicalOperator="or">
		///	    <compareToText comparison="...">
		///	        <constant value="..."/>
		///	    </compareToText>
		///	</filter>
		///
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="filter"></param>
		private static void ReadXml(XmlReader reader, DataBaseFilter filter)
		{
			// Attributes are read first because the reader is still positioned on the filter start
			// tag.
			ReadXmlAttributes(reader, filter);
			
			// An empty filter element has no comparison child, so only the attributes are applied
			// and the reader moves past it.
			if (reader.IsEmptyElement) {
				// no values, null
				ReadToNextElement(reader);
				return;
			}
			// skip <filter>
			ReadToNextElement(reader);
				
			// After the skip, the reader is on the first child; its local name selects both the
			// column type and, through its content, the condition type.
			string sKind = reader.LocalName;
			// An unrecognised or differently prefixed child is not consumed here; the code goes
			// straight to the closing filter check.
			if (reader.Prefix == NsPrefix 
				&& (sKind == CMPX_DB_COMPARETEXT || sKind == CMPX_DB_COMPARENUM || sKind == CMPX_DB_COMPAREDATE 
					|| sKind == CMPX_DB_COMPARETF || sKind == CMPX_DB_COMPARENULL)) {

				// value type (column type)
				filter.ColumnType = sKind == CMPX_DB_COMPARETEXT ? ValType.Text :
					sKind == CMPX_DB_COMPARENUM ? ValType.Number :
						sKind == CMPX_DB_COMPAREDATE ? ValType.Date :
							sKind == CMPX_DB_COMPARETF ? ValType.TrueFalse : ValType.Text;
				
				// get comparison operator
				if (reader.MoveToFirstAttribute()) {
					do {
						if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_DB_COMPARISON)
							filter.ComparisonOp = XmlStringToComparisonOp(reader.Value);
					} while (reader.MoveToNextAttribute());
					reader.MoveToElement();
				}
					
				// A non-empty comparison element must contain either a constant or a variable; the
				// empty form is the null test.
				if (!reader.IsEmptyElement) {
					ReadToNextElement(reader);
					// constant
					if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DB_CONSTANT) {
						// Setting CondType here and in the variable branch mirrors the writer: a
						// constant child means VALUE_COND, a variable child means VARIABLE_COND.
						filter.CondType = CondType.VALUE_COND;
						// get value
						if (reader.MoveToFirstAttribute()) {
							do {
								if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == "value")
									filter.ValText = reader.Value;
							} while (reader.MoveToNextAttribute());
							reader.MoveToElement();
						}
						// Consumes the constant element, including any content, so the next read
						// lands on the comparison element's end tag.
						ReadElementContent(reader);
					}
					// variable
					else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DB_VARIABLE) {
						filter.CondType = CondType.VARIABLE_COND;
						// get var name
						if (reader.MoveToFirstAttribute()) {
							do {
								if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_NAME)
									filter.VarName = reader.Value;
							} while (reader.MoveToNextAttribute());
							reader.MoveToElement();
						}
						ReadElementContent(reader);
					}
					// Expects the end tag of the same comparison element whose name was stored in
					// sKind.
					ReadEndElement(reader, NsPrefix, sKind);
				}
				else { // w/o comparisons, null
					// Example: <compareNull comparison="..."/> yields CondType NULL_COND with
					// ColumnType Text.
					filter.CondType = CondType.NULL_COND;
					ReadToNextElement(reader);
				}
			}
			// Every path, except the early return for an empty filter, must end on the filter's
			// closing tag.
			ReadEndElement(reader, NsPrefix, CMPX_DB_FILTER);
		}

		/// <summary>
		/// Same steps and element order as ReadXml, using the async reader helpers; attribute
		/// scanning stays synchronous because it does not advance through the stream.
		/// </summary>
		private static async Task ReadXmlAsync(XmlReader reader, DataBaseFilter filter)
		{
			ReadXmlAttributes(reader, filter);
			
			if (reader.IsEmptyElement) {
				await ReadToNextElementAsync(reader);
				return;
			}
			await ReadToNextElementAsync(reader);
				
			string sKind = reader.LocalName;
			if (reader.Prefix == NsPrefix 
				&& (sKind == CMPX_DB_COMPARETEXT || sKind == CMPX_DB_COMPARENUM || sKind == CMPX_DB_COMPAREDATE 
					|| sKind == CMPX_DB_COMPARETF || sKind == CMPX_DB_COMPARENULL)) {
				filter.ColumnType = sKind == CMPX_DB_COMPARETEXT ? ValType.Text :
					sKind == CMPX_DB_COMPARENUM ? ValType.Number :
						sKind == CMPX_DB_COMPAREDATE ? ValType.Date :
							sKind == CMPX_DB_COMPARETF ? ValType.TrueFalse : ValType.Text;
				
				if (reader.MoveToFirstAttribute()) {
					do {
						if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_DB_COMPARISON)
							filter.ComparisonOp = XmlStringToComparisonOp(reader.Value);
					} while (reader.MoveToNextAttribute());
					reader.MoveToElement();
				}
					
				if (!reader.IsEmptyElement) {
					await ReadToNextElementAsync(reader);
					if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DB_CONSTANT) {
						filter.CondType = CondType.VALUE_COND;
						// get value
						if (reader.MoveToFirstAttribute()) {
							do {
								if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == "value")
									filter.ValText = reader.Value;
							} while (reader.MoveToNextAttribute());
							reader.MoveToElement();
						}
						await ReadElementContentAsync(reader);
					}
					else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DB_VARIABLE) {
						filter.CondType = CondType.VARIABLE_COND;
						if (reader.MoveToFirstAttribute()) {
							do {
								if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_NAME)
									filter.VarName = reader.Value;
							} while (reader.MoveToNextAttribute());
							reader.MoveToElement();
						}
						await ReadElementContentAsync(reader);
					}
					await ReadEndElementAsync(reader, NsPrefix, sKind);
				}
				else {
					filter.CondType = CondType.NULL_COND;
					await ReadToNextElementAsync(reader);
				}
			}
			await ReadEndElementAsync(reader, NsPrefix, CMPX_DB_FILTER);
		}

		#endregion

		#region Helper methods (GetSaveAsVersion, XmlWriter methods)
		/// <summary>
		/// Gives the save-as target of a collection, with a null collection treated as CURRENT.
		/// </summary>
		private static SaveAsVersion GetSaveAsVersion(ComponentCollection collection)
		{
			// Default to CURRENT if no collection is given
			if (collection == null)
				return SaveAsVersion.CURRENT;
			
			return collection.SaveAsVersion;
		}

		/// <summary>
		/// Returns the actual file version to save for the given collection and current save-as version
		/// </summary>
		private static int GetActualFileSaveVersion(ComponentCollection collection, SaveAsVersion saveAsVersion)
		{
			// Ignore the specified file version if...
			if (saveAsVersion == SaveAsVersion.CURRENT || saveAsVersion >= SaveAsVersion.EVMEDEX12)
				return ComponentCollection.COMPONENT_FILE_VERSION;  // V10.0 and subsequent save as the current xml version
			// Relies on the enum's ordering. For example, EVMEDEX11 gives 11, any value below it
			// gives 10, and CURRENT or EVMEDEX12 and above give COMPONENT_FILE_VERSION.
			if (saveAsVersion >= SaveAsVersion.EVMEDEX11)
				return 11;
			
			return 10;  // V9.0
		}

		/// <summary>
		/// Writes a complete library document. The components are passed separately from the
		/// collection, and the collection may be null, in which case only the root attributes and
		/// the sections built from the components are written.
		/// </summary>
		private static void WriteXml(XmlWriter writer, ComponentCollection collection, System.Collections.Generic.IEnumerable<Component> components, SaveAsVersion saveAsVersion)
		{
			string sPointedToCmp = GetPointedToCmp(collection);
			int nFileVersion = GetActualFileSaveVersion(collection, saveAsVersion);  // Version to save

			// The order matters: all root attributes must be written before the metadata element,
			// since XmlWriter accepts no attributes after child content.
			writer.WriteStartDocument();
			writer.WriteStartElement(NsPrefix, CMPX_CMP_LIB, CompLibNamespaceUri);
			// Declares the prefix explicitly on the root so that all nested elements written with
			// NsPrefix share this one declaration.
			writer.WriteAttributeString("xmlns", NsPrefix, null, CompLibNamespaceUri);
			
			if (!String.IsNullOrEmpty(sPointedToCmp)) {	
				WriteAttribute(writer, CMPX_POINTED_CMP, sPointedToCmp);
			}

			// The version attribute holds the effective format number; the save-as attribute is
			// added only for a non-CURRENT target, so a plain save leaves it out.
			WriteAttribute(writer, CMPX_VERSION, nFileVersion);
			if (saveAsVersion != SaveAsVersion.CURRENT) {
				WriteAttribute(writer, CMPX_SAVEASVERSION, (int)saveAsVersion);
			}

			// Any additional attributes on the root element
			if ((collection != null) && (collection.UnknownXmlAttributes != null)) {
				// Attributes read from an earlier file and not otherwise understood are written
				// back so they survive a round trip.
				WriteAttributes(writer, collection.UnknownXmlAttributes);
			}

			WriteXmlMetaData(writer, collection);

			// Gets all the [nonempty] sections 

			if ((collection != null) && (collection.SecurityFlags != 0))
				WriteEncryptedDataSection(writer, collection, components, nFileVersion, saveAsVersion);
			else
				WriteXmlSections(writer, collection, components, nFileVersion, saveAsVersion);

			// Closes the library root; the writer is then flushed so callers see the full document
			// in the underlying output.
			WriteEndElement(writer, true);
			
			writer.WriteEndDocument();

			writer.Flush();
		}

		/// <summary>
		/// Async twin of WriteXml with the same element order; the token is passed down to the
		/// section writers.
		/// </summary>
		private static async Task WriteXmlAsync(XmlWriter writer, ComponentCollection collection, System.Collections.Generic.IEnumerable<Component> components, SaveAsVersion saveAsVersion, CancellationToken ct)
		{
			string sPointedToCmp = GetPointedToCmp(collection);
			int nFileVersion = GetActualFileSaveVersion(collection, saveAsVersion);  // Version to save

			await writer.WriteStartDocumentAsync().ConfigureAwait(false);
			await writer.WriteStartElementAsync(NsPrefix, CMPX_CMP_LIB, CompLibNamespaceUri);
			await writer.WriteAttributeStringAsync("xmlns", NsPrefix, null, CompLibNamespaceUri);
			
			if (!String.IsNullOrEmpty(sPointedToCmp)) {	
				await WriteAttributeAsync(writer, CMPX_POINTED_CMP, sPointedToCmp);
			}

			await WriteAttributeAsync(writer, CMPX_VERSION, nFileVersion);
			if (saveAsVersion != SaveAsVersion.CURRENT) {
				await WriteAttributeAsync(writer, CMPX_SAVEASVERSION, (int)saveAsVersion);
			}

			// Any additional attributes on the root element
			if ((collection != null) && (collection.UnknownXmlAttributes != null)) {
				await WriteAttributesAsync(writer, collection.UnknownXmlAttributes);
			}

			await WriteXmlMetaDataAsync(writer, collection);

			// Gets all the [nonempty] sections 

			if ((collection != null) && (collection.SecurityFlags != 0))
				await WriteEncryptedDataSectionAsync(writer, collection, components, nFileVersion, saveAsVersion, ct);
			else
				await WriteXmlSectionsAsync(writer, collection, components, nFileVersion, saveAsVersion, ct);

			await WriteEndElementAsync(writer, true);
			
			await writer.WriteEndDocumentAsync();

			await writer.FlushAsync();
		}

		/// <summary>
		/// Writes a metadata element only when the collection holds non-empty metadata XML, which
		/// is copied in as raw element content.
		/// </summary>
		private static void WriteXmlMetaData(XmlWriter writer, ComponentCollection collection)
		{
            if ((collection != null) && (!string.IsNullOrEmpty(collection.MetaDataXml)))
            {
                // Any arbitrary XML as metadata
                WriteStartElement(writer, CMPX_METADATA);
                WriteUnknownElementContent(writer, collection.MetaDataXml);
	            WriteEndElement(writer, true);
    		}
		}

		private static async Task WriteXmlMetaDataAsync(XmlWriter writer, ComponentCollection collection)
		{
            if ((collection != null) && (!string.IsNullOrEmpty(collection.MetaDataXml)))
            {
                // Any arbitrary XML as metadata
                await WriteStartElementAsync(writer, CMPX_METADATA);
                await WriteUnknownElementContentAsync(writer, collection.MetaDataXml);
	            await WriteEndElementAsync(writer, true);
    		}
		}

		/// <summary>
		/// Builds the normal sections as text, encodes them, and writes the result as a single
		/// element carrying a hash attribute.
		/// </summary>
		private static void WriteEncryptedDataSection(XmlWriter writer, ComponentCollection collection, System.Collections.Generic.IEnumerable<Component> components, int fileVersion, SaveAsVersion saveAsVersion)
		{
			// assemble data section into a stringbuilder so it can be encrypted and hashed
			StringBuilder sb = new StringBuilder();
			// The shared settings are cloned so that switching this writer to fragment mode does
			// not change the settings used elsewhere.
			XmlWriterSettings settings = s_writerSettings.Clone();
			// Fragment conformance is needed because the sections are several sibling elements
			// with no single root.
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			string sXml;
			
			// Disposing the inner writer flushes it, so the StringBuilder is complete before
			// ToString is called below.
			using (XmlWriter w = XmlWriter.Create(sb, settings))
				WriteXmlSections(w, collection, components, fileVersion, saveAsVersion);
			
			// Remove namespace declaration from nested element
			sXml = sb.ToString();
			// The fragment writer has no root element in scope, so it declares the namespace on
			// the nested elements; that declaration text is removed here, leaving the elements to
			// use the outer root's declaration once decoded.
			string xmlns = @" xmlns:hd=""http://www.docassembly.example/schemas/component_library/2009""";
			sXml = sXml.Replace(xmlns, "");
				
			// Convert the xml data section to bytes and use these as a security string
			byte [] byteArray = Encoding.UTF8.GetBytes(sXml);
			// The encoder gets the byte array together with a length one greater than its byte
			// count.
			int nLen = byteArray.Length;

			// Encrypt the encoded data.
			EncryptAndEncodeXml(byteArray, nLen+1, out string sHash, out string sEncoded);
			// Add tab markers
			sEncoded = "\t\t" + sEncoded + "\r\n";

			// Write started to the event stream.
			WriteStartElement(writer, CMPX_ENCODEDDATA);
			// The hash attribute must come before the element text is written.
			WriteAttribute(writer, CMPX_DATAHASH, sHash);

            // Write encrypted data to the event stream
            WriteElementString(writer, sEncoded, true);

			WriteEndElement(writer, false);
		}

		/// <summary>
		/// Async twin of WriteEncryptedDataSection; only building the sections is awaited, while
		/// encoding stays synchronous.
		/// </summary>
		private static async Task WriteEncryptedDataSectionAsync(XmlWriter writer, ComponentCollection collection, System.Collections.Generic.IEnumerable<Component> components, int fileVersion, SaveAsVersion saveAsVersion, CancellationToken ct)
		{
			// assemble data section into a stringbuilder so it can be encrypted and hashed
			StringBuilder output = new StringBuilder();
			// The async settings object is cloned here, so an XmlWriter created for async use
			// receives settings meant for async writes.
			XmlWriterSettings settings = s_writerSettingsAsync.Clone();
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			
			
			using (XmlWriter w = XmlWriter.Create(output, settings)) {
				await WriteXmlSectionsAsync(w, collection, components, fileVersion, saveAsVersion, ct);
			}
			
			// Remove namespace declaration from nested element
			string sXml = output.ToString();
			string xmlns = @" xmlns:hd=""http://www.docassembly.example/schemas/component_library/2009""";
			sXml = sXml.Replace(xmlns, "");
				
			// Convert the xml data section to bytes and use these as a security string
			byte [] byteArray = Encoding.UTF8.GetBytes(sXml);
			int nLen = byteArray.Length;

			// Encrypt the encoded data.
			EncryptAndEncodeXml(byteArray, nLen+1, out string sHash, out string sEncoded);
			// Add tab markers
			sEncoded = "\t\t" + sEncoded + "\r\n";

			// Write started to the event stream.
			await WriteStartElementAsync(writer, CMPX_ENCODEDDATA);
			await WriteAttributeAsync(writer, CMPX_DATAHASH, sHash);

            // Write encrypted data to the event stream
            await WriteElementStringAsync(writer, sEncoded, true);

			await WriteEndElementAsync(writer, false);
		}

		/// <summary>
		/// Writes the sections in a fixed order: security, preferences, components, then unknown
		/// elements. This runs both for plain output and inside the encrypted fragment.
		/// </summary>
		private static void WriteXmlSections(XmlWriter writer, ComponentCollection collection, System.Collections.Generic.IEnumerable<Component> components, int fileVersion, SaveAsVersion saveAsVersion)
		{
			// Writes nothing unless the collection has security flags, which means it produces
			// output only in the encrypted path.
			WriteXmlSecurity(writer, collection, saveAsVersion);
			WriteXmlPreferences(writer, collection, components, fileVersion, saveAsVersion);
			WriteXmlComponents(writer, components, fileVersion, saveAsVersion);

			// Unknown elements
			if ((collection != null) && (collection.UnknownXmlElements != null))
				WriteUnknownElements(writer, collection.UnknownXmlElements, 1);
		}

		private static async Task WriteXmlSectionsAsync(XmlWriter writer, ComponentCollection collection, System.Collections.Generic.IEnumerable<Component> components, int fileVersion, SaveAsVersion saveAsVersion, CancellationToken ct)
		{
			await WriteXmlSecurityAsync(writer, collection, saveAsVersion);
			await WriteXmlPreferencesAsync(writer, collection, components, fileVersion, saveAsVersion, ct);
			await WriteXmlComponentsAsync(writer, components, fileVersion, saveAsVersion, ct);

			// Unknown elements
			if ((collection != null) && (collection.UnknownXmlElements != null))
				await WriteUnknownElementsAsync(writer, collection.UnknownXmlElements, 1);
		}

		/// <summary>
		/// Each security option is a bit in SecurityFlags and is tested on its own, so any
		/// combination of lock, expiry and form password can appear.
		/// </summary>
		private static void WriteXmlSecurity(XmlWriter writer, ComponentCollection collection, SaveAsVersion saveAsVersion = SaveAsVersion.CURRENT)
		{
			// A null collection or zero flags writes no security element at all.
			if ((collection != null) && (collection.SecurityFlags != 0)) 
			{
                WriteStartElement(writer, CMPX_SECURITY);

                if ((collection.SecurityFlags & SecurityOption.LOCK_FILE) == SecurityOption.LOCK_FILE) 
				{
                    WriteAttribute(writer, CMPX_LOCKFILE, true);
				}

                // Unknown security attributes are written before the expiration child, because
                // attributes cannot follow child elements.
                if (collection.UnknownXmlSecurityAttributes != null) 
				{
                    WriteAttributes(writer, collection.UnknownXmlSecurityAttributes);
				}

                if ((collection.SecurityFlags & SecurityOption.EXPIRE_FILE) == SecurityOption.EXPIRE_FILE)
				{
					WriteStartElement(writer, CMPX_EXPIRATION);
					// The expiration date is always written when EXPIRE_FILE is set; warning and
					// extension days are left out when they are zero.
					WriteAttribute(writer, "date", Util.DateToXmlDateString(collection.ExpirationDate));

					if (collection.WarningDays != 0) 
						WriteAttribute(writer, CMPX_WARNINGDAYS, collection.WarningDays);

					if (collection.ExtensionDays != 0) 
						WriteAttribute(writer, CMPX_EXTENSIONDAYS, collection.ExtensionDays);

					WriteEndElement(writer, true);
				}
				// The password is written as the text of its own element, inside the security
				// element.
				if ((collection.SecurityFlags & SecurityOption.LOCK_ASM_FORM) == SecurityOption.LOCK_ASM_FORM) 
				{
					WriteStartElement(writer, CMPX_DOCPASSWORD);
					WriteElementString(writer, collection.DocPassword, false);
					WriteEndElement(writer, false);
				}
				// Closes the security element opened at the top.
				WriteEndElement(writer, true);
			}
		}

		/// <summary>
		/// Async twin of WriteXmlSecurity with the same attribute and child order.
		/// </summary>
		private static async Task WriteXmlSecurityAsync(XmlWriter writer, ComponentCollection collection, SaveAsVersion saveAsVersion = SaveAsVersion.CURRENT)
		{
			if ((collection != null) && (collection.SecurityFlags != 0)) 
			{
                await WriteStartElementAsync(writer, CMPX_SECURITY);

                if ((collection.SecurityFlags & SecurityOption.LOCK_FILE) == SecurityOption.LOCK_FILE) 
				{
                    await WriteAttributeAsync(writer, CMPX_LOCKFILE, true);
				}

                if (collection.UnknownXmlSecurityAttributes != null) 
				{
                    await WriteAttributesAsync(writer, collection.UnknownXmlSecurityAttributes);
				}

                if ((collection.SecurityFlags & SecurityOption.EXPIRE_FILE) == SecurityOption.EXPIRE_FILE)
				{
					await WriteStartElementAsync(writer, CMPX_EXPIRATION);
					await WriteAttributeAsync(writer, "date", Util.DateToXmlDateString(collection.ExpirationDate));

					if (collection.WarningDays != 0) 
					{
						await WriteAttributeAsync(writer, CMPX_WARNINGDAYS, collection.WarningDays);
					}

					if (collection.ExtensionDays != 0) 
					{
						await WriteAttributeAsync(writer, CMPX_EXTENSIONDAYS, collection.ExtensionDays);
					}

					await WriteEndElementAsync(writer, true);
				}
				if ((collection.SecurityFlags & SecurityOption.LOCK_ASM_FORM) == SecurityOption.LOCK_ASM_FORM) 
				{
					await WriteStartElementAsync(writer, CMPX_DOCPASSWORD);
					await WriteElementStringAsync(writer, collection.DocPassword, false);
					await WriteEndElementAsync(writer, false);
				}
				await WriteEndElementAsync(writer, true);
			}
		}

		/// <summary>
		/// The preferences element is always written, even when it has no entries.
		/// </summary>
		private static void WriteXmlPreferences(XmlWriter writer, ComponentCollection collection, System.Collections.Generic.IEnumerable<Component> components, int fileVersion, SaveAsVersion saveAsVersion)
		{
			WriteStartElement(writer, CMPX_PREFS);

			// Preferences are chosen and ordered by the helper, which also receives the collection
			// and file version; each entry is cast to Preference before writing.
			foreach (var comp in GetSortedActualPreferenceComponents(collection, components, fileVersion))
				WriteXml(writer, (Preference)comp, fileVersion, saveAsVersion);

            WriteEndElement(writer, true);
		}

		private static async Task WriteXmlPreferencesAsync(XmlWriter writer, ComponentCollection collection, System.Collections.Generic.IEnumerable<Component> components, int fileVersion, SaveAsVersion saveAsVersion, CancellationToken ct)
		{
			await WriteStartElementAsync(writer, CMPX_PREFS);

			foreach (var comp in GetSortedActualPreferenceComponents(collection, components, fileVersion)) {
				ct.ThrowIfCancellationRequested();
				await WriteXmlAsync(writer, (Preference)comp, fileVersion, saveAsVersion);
			}

            await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// The components element is always written; it receives every non-preference component in
		/// sorted order.
		/// </summary>
		private static void WriteXmlComponents(XmlWriter writer, System.Collections.Generic.IEnumerable<Component> components, int fileVersion, SaveAsVersion saveAsVersion)
		{
			WriteStartElement(writer, CMPX_COMPONENTS);

			// Preferences are excluded here because they were already written in their own
			// section.
			foreach (var comp in GetSortedNonPreferenceComponents(components))
				WriteXmlComponent(writer, comp, fileVersion, saveAsVersion);

			WriteEndElement(writer, true);
		}

		private static async Task WriteXmlComponentsAsync(XmlWriter writer, System.Collections.Generic.IEnumerable<Component> components, int fileVersion, SaveAsVersion saveAsVersion, CancellationToken ct)
		{
			await WriteStartElementAsync(writer, CMPX_COMPONENTS);

			foreach (var comp in GetSortedNonPreferenceComponents(components)) {
				ct.ThrowIfCancellationRequested();
				await WriteXmlComponentAsync(writer, comp, fileVersion, saveAsVersion);
			}

			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// Dispatches on CompType to the type-specific writer; a CompType with no matching case
		/// writes nothing for that component.
		/// </summary>
		private static void WriteXmlComponent(XmlWriter writer, Component comp, int fileVersion, SaveAsVersion saveAsVersion)
		{
			// Only some writers take fileVersion; the others depend on saveAsVersion alone.
			switch (comp.CompType)
			{
				case CompType.textVarType:		
					WriteXml(writer, (TextVariable) comp, saveAsVersion);			
					break;
				case CompType.numberVarType:		
					WriteXml(writer, (NumberVariable) comp, saveAsVersion);		
					break;
				case CompType.dateVarType:			
					WriteXml(writer, (DateVariable) comp, saveAsVersion);			
					break;
				case CompType.imageVarType:			
					WriteXml(writer, (ImageVariable) comp, saveAsVersion);		
					break;
				case CompType.trueFalseVarType:		
					WriteXml(writer, (TrueFalseVariable) comp, saveAsVersion);		
					break;
				case CompType.multChoiceVarType:	
					WriteXml(writer, (MultipleChoiceVariable) comp, saveAsVersion);	
					break;
				case CompType.singleSelectVarType:	
					WriteXml(writer, (SingleSelectVariable) comp, fileVersion, saveAsVersion);
					break;
				case CompType.multiSelectVarType:	
					WriteXml(writer, (MultiSelectVariable) comp, fileVersion, saveAsVersion);	
					break;
				case CompType.compVarType:			
					WriteXml(writer, (ComputedVariable) comp, fileVersion, saveAsVersion);			
					break;
				case CompType.staticTextType:
					// Static text items are told apart by their dialog item type; a component of
					// this CompType that does not implement IDialogItem fails the cast with an
					// InvalidCastException.
					switch(((IDialogItem)comp).Type)
					{
						case DialogItemType.TextDialogElement:						
							WriteXml(writer, (TextDialogElement) comp, saveAsVersion);						
							break;
						case DialogItemType.HorizontalDividerDialogElement:		
							WriteXml(writer, (HorizontalDividerDialogElement) comp, saveAsVersion);		
							break;
						case DialogItemType.VerticalSpacingDialogElement:		
							WriteXml(writer, (VerticalSpacingDialogElement) comp, saveAsVersion);		
							break;
						case DialogItemType.ScriptLinkDialogElement:			
							WriteXml(writer, (ScriptLinkDialogElement) comp, saveAsVersion);			
							break;
						case DialogItemType.InterviewEventDialogElement:		
							WriteXml(writer, (InterviewEventDialogElement) comp, saveAsVersion);		
							break;
						case DialogItemType.ApplicationLinkDialogElement:		
							WriteXml(writer, (ApplicationLinkDialogElement) comp, saveAsVersion);		
							break;
						case DialogItemType.WebLinkDialogElement:				
							WriteXml(writer, (WebLinkDialogElement) comp, saveAsVersion);				
							break;
						case DialogItemType.ImageDialogElement:					
							WriteXml(writer, (ImageDialogElement) comp, saveAsVersion);					
							break;
					}
					break;
				case CompType.clauseVarType:		
					WriteXml(writer, (ClauseVariable) comp, saveAsVersion);			
					break;
				case CompType.recordVarType:		
					WriteXml(writer, (RecordVariable) comp, fileVersion, saveAsVersion);	
					break;
				case CompType.tableVarType:			
					WriteXml(writer, (TableVariable) comp, fileVersion, saveAsVersion);			
					break;
				case CompType.textFormatType:		
					WriteXml(writer, (TextFormat) comp, saveAsVersion);			
					break;
				case CompType.numberFormatType:		
					WriteXml(writer, (NumberFormat) comp, saveAsVersion);		
					break;
				case CompType.dateFormatType:		
					WriteXml(writer, (DateFormat) comp, saveAsVersion);			
					break;
				case CompType.trueFalseFormatType:	
					WriteXml(writer, (TrueFalseFormat) comp, saveAsVersion);		
					break;
				case CompType.multChoiceFormatType:	
					WriteXml(writer, (MultipleChoiceFormat) comp, saveAsVersion);	
					break;
				case CompType.groupFormatType:		
					WriteXml(writer, (GroupFormat) comp, saveAsVersion);				
					break;
				case CompType.textValidationType:	
					WriteXml(writer, (TextValidation) comp, saveAsVersion);		
					break;
				case CompType.variableListType:		
					WriteXml(writer, (Dialog) comp, saveAsVersion);				
					break;
				case CompType.preferenceType:		
					WriteXml(writer, (Preference) comp, fileVersion, saveAsVersion);			
					break;
				case CompType.dataBaseType:			
					WriteXml(writer, (DataBase) comp, saveAsVersion);			
					break;
				case CompType.spanType:				
					WriteXml(writer, (Span) comp, saveAsVersion);					
					break;
				case CompType.fixedTableType:		
					WriteXml(writer, (FixedTable) comp, fileVersion, saveAsVersion);			
					break;
			}
		}
		#endregion
	}

}
