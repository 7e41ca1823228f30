/*
 * Converts option, local-variable, dialog-item, database-column, sort and filter objects to and
 * from XML elements, and each reader or writer has an async twin that takes the same steps in the
 * same order. Readers first walk the attributes of the current element and return the reader to
 * that element, then step into any child elements and consume the closing tag, so callers must
 * position the reader on the start element. Writers leave out most attributes whose values are the
 * defaults the readers fall back to. Dialog items flag key names with a trailing "$", and mapping
 * source names that cannot be stored as an attribute are written Base64-encoded with a flag
 * attribute.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using U = EvmeDex.Platform.Utility.Util;

namespace EvmeDex.Platform.Components
{
	/// <summary>
	/// Serializes and de-serializes assembled information objects
	/// to/from an Xml Document. The objects must match the XML
	/// schema, as defined by EvmeDex Automate.
	/// </summary>
	public static partial class ComponentXmlSerializer
	{
		/// <summary>
		/// Acts only when the reader is on the local-vars element; otherwise both the reader and
		/// def are left untouched. Each local-var child adds one entry, and children whose name
		/// comes back empty are skipped, but the reader still advances past them. The loop ends at
		/// the first element that is not a local var, and after that the local-vars closing tag is
		/// expected.
		/// </summary>
		private static void ReadXml(XmlReader reader, LocalVarsDef def)
		{
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_LOCALVARS)
			{
				ReadToNextElement(reader);
				while (reader.Prefix == NsPrefix && reader.LocalName == CMPX_LOCALVAR)
				{
					String varName;
					ValType varType;
					ReadXmlLocalVarsAttributes(reader, out varName, out varType);
					if (!String.IsNullOrEmpty(varName))
						def.Add(new LocalVarDef(varName, varType));
					ReadToNextElement(reader);
				}
				ReadEndElement(reader, NsPrefix, CMPX_LOCALVARS);
			}
		}

		/// <summary>
		/// Async twin of the synchronous local-vars reader; attribute parsing stays synchronous and
		/// only the reader movement is awaited.
		/// </summary>
		private static async System.Threading.Tasks.Task ReadXmlAsync(XmlReader reader, LocalVarsDef def)
		{
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_LOCALVARS)
			{
				await ReadToNextElementAsync(reader);
				while (reader.Prefix == NsPrefix && reader.LocalName == CMPX_LOCALVAR)
				{
					String varName;
					ValType varType;
					ReadXmlLocalVarsAttributes(reader, out varName, out varType);
					if (!String.IsNullOrEmpty(varName))
						def.Add(new LocalVarDef(varName, varType));
					await ReadToNextElementAsync(reader);
				}
				await ReadEndElementAsync(reader, NsPrefix, CMPX_LOCALVARS);
			}
		}

		/// <summary>
		/// The name is always written, auto-select only when true, and the resource and prompt
		/// children only when present. The children are written resource first, then prompt, which
		/// is the order ReadXml checks for them.
		/// </summary>
		private static void WriteXml(XmlWriter writer, Option option)
		{
			WriteStartElement(writer, CMPX_MC_OPTION);
			WriteAttribute(writer, CMPX_NAME, option.Name);
			if (option.IsAutoSelect)
				WriteAttribute(writer, CMPX_MC_AUTOSELECT, true);
			if (option.HasResource())
				WriteXml(writer, option.Resource);
			if (!String.IsNullOrEmpty(option.Prompt))
				WriteSimpleElement(writer, "prompt", option.Prompt, false);
			WriteEndElement(writer, true);
		}

		private static async System.Threading.Tasks.Task WriteXmlAsync(XmlWriter writer, Option option)
		{
			await WriteStartElementAsync(writer, CMPX_MC_OPTION);
			await WriteAttributeAsync(writer, CMPX_NAME, option.Name);
			if (option.IsAutoSelect)
				await WriteAttributeAsync(writer, CMPX_MC_AUTOSELECT, true);
			if (option.HasResource())
				await WriteXmlAsync(writer, option.Resource);
			if (!String.IsNullOrEmpty(option.Prompt))
				await WriteSimpleElementAsync(writer, "prompt", option.Prompt, false);
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// Only unprefixed attributes are looked at, and any others are ignored. An absent
		/// auto-select attribute leaves the option's current value in place, and a value that
		/// StrToBool cannot read falls back to false.
		/// </summary>
		private static void ReadXmlAttributes(XmlReader reader, Option option)
		{
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (String.IsNullOrEmpty(reader.Prefix))
					{
						if (reader.LocalName == CMPX_NAME)
							option.Name = reader.Value;
						else if (reader.LocalName == CMPX_MC_AUTOSELECT)
							option.IsAutoSelect = reader.Value.StrToBool(false);
					}
				}
				while (reader.MoveToNextAttribute());
				// Returns the reader from the attribute nodes to the element node itself, so the
				// IsEmptyElement check and the next move made by the caller work on the element.
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Children are read in the order the writer emits them, resource and then prompt, and each
		/// one is optional.
		/// </summary>
		private static void ReadXml(XmlReader reader, Option option)
		{
			ReadXmlAttributes(reader, option);
			// A self-closing option has no children and no separate end tag, so the reader just
			// moves on to the next element.
			if (reader.IsEmptyElement)
			{
				ReadToNextElement(reader);
				return;
			}
			
			ReadToNextElement(reader);  // Move to the next element after <hd:option>
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
				ReadXml(reader, option.Resource);
			if (reader.Prefix == NsPrefix && reader.LocalName == "prompt")
				option.Prompt = ReadElementContent(reader);
			ReadEndElement(reader, NsPrefix, CMPX_MC_OPTION);
		}

		/// <summary>
		/// Async twin of the synchronous option reader, following the same attribute, empty-element
		/// and child order steps.
		/// </summary>
		private static async System.Threading.Tasks.Task ReadXmlAsync(XmlReader reader, Option option)
		{
			ReadXmlAttributes(reader, option);
			if (reader.IsEmptyElement)
			{
				await ReadToNextElementAsync(reader);
				return;
			}
			
			await ReadToNextElementAsync(reader);  // Move to the next element after <hd:option>
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
				await ReadXmlAsync(reader, option.Resource);
			if (reader.Prefix == NsPrefix && reader.LocalName == "prompt")
				option.Prompt = await ReadElementContentAsync(reader);
			await ReadEndElementAsync(reader, NsPrefix, CMPX_MC_OPTION);
		}



		/// <summary>
		/// Marks key items by appending "$", so a key item named "Total" is written as "Total$".
		/// </summary>
		private static String PackDialogItemName(String name, bool isKey)
		{
			return isKey ? name + "$" : name;
		}

		/// <summary>
		/// Strips one trailing "$" and reports the item as a key: "Total$" gives "Total" with isKey
		/// true, and "A$$" gives "A$" with isKey true. A null or empty value is returned unchanged
		/// with isKey false. Names of non-key items must not end in "$", because the reader would
		/// take that character as the key flag.
		/// </summary>
		private static String UnPackDialogItemName(String val, out bool isKey)
		{
			if (!String.IsNullOrEmpty(val) && val[val.Length - 1] == '$')
			{
				isKey = true;
				return val.Substring(0, val.Length - 1);
			}
			else
			{
				isKey = false;
				return val;
			}
		}

		/// <summary>
		/// Null or unnamed items produce no output at all. Each placement flag becomes its own
		/// boolean attribute. Attributes that were kept as unknown during reading are written back,
		/// so they survive a read and write round trip. A mapping child is written only when the
		/// item has a mapping whose source name is not empty.
		/// </summary>
		private static void WriteXml(XmlWriter writer, DialogItemInfo item)
		{
			if (item == null || String.IsNullOrEmpty(item.Name))
				return;
			WriteStartElement(writer, CMPX_DLG_DIALOGITEM);
			WriteAttribute(writer, CMPX_NAME, PackDialogItemName(item.Name, item.IsKey));
			if ((item.Placement & VariablePlacement.Wide) == VariablePlacement.Wide)
				WriteAttribute(writer, CMPX_DLG_WIDE, true);
			if ((item.Placement & VariablePlacement.OnPreviousLine) == VariablePlacement.OnPreviousLine)
				WriteAttribute(writer, CMPX_DLG_PREVLINE, true);
			if (item.UnknownXmlAttributes != null)
				WriteAttributes(writer, item.UnknownXmlAttributes);
			// Set only when a mapping child is written, and passed on when the item element is
			// closed.
			bool bHasInnerElement = false;
			if (item.HasMapping())
			{
				VariableMap pInfo = item.Mapping;
				if (!String.IsNullOrEmpty(pInfo.FromName))
				{
					bHasInnerElement = true;
					WriteStartElement(writer, CMPX_DLG_MAPPING);
					String encName;
					// When EncodeAttribute reports false, the name is stored as Base64 together
					// with the encode flag, which ReadXmlAttributesMapping uses to decode it.
					// Otherwise the raw name is written.
					if (!EncodeAttribute(pInfo.FromName, out encName))
					{
						String b64 = Base64Encode(pInfo.FromName);
						WriteAttribute(writer, CMPX_DLG_MAPTO, b64);
						WriteAttribute(writer, CMPX_DLG_ENCODEMAPTO, true);
					}
					else
					{
						WriteAttribute(writer, CMPX_DLG_MAPTO, pInfo.FromName);
					}
					String varType;
					// Any type outside these four cases, None for example, is written as "text",
					// which is also what the reader uses by default.
					switch (pInfo.ExpectedType)
					{
						case ValType.Number: varType = "number"; break;
						case ValType.Date: varType = "date"; break;
						case ValType.TrueFalse: varType = "trueFalse"; break;
						case ValType.MultipleChoice: varType = "multipleChoice"; break;
						default: varType = "text"; break;
					}
					WriteAttribute(writer, "type", varType);
					String backFill = String.Empty;
					// Never, and any value not listed, writes no attribute. The reader assumes
					// Never when the attribute is absent, so these values round-trip.
					switch (pInfo.BackfillType)
					{
						case BackfillType.BackfillAlways: backFill = "always"; break;
						case BackfillType.BackfillPrompt: backFill = "prompt"; break;
						case BackfillType.BackfillDoNotAllow: backFill = CMPX_DLG_DONOTALLOW; break;
						case BackfillType.BackfillNever:
						default: break;
					}
					if (!String.IsNullOrEmpty(backFill))
						WriteAttribute(writer, CMPX_DLG_BACKFILL, backFill);
					WriteEndElement(writer, false);
				}
			}
			WriteEndElement(writer, bHasInnerElement);
		}

		/// <summary>
		/// Async twin of the synchronous dialog-item writer; its attribute, encoding and type
		/// choices must be kept in step with it.
		/// </summary>
		private static async System.Threading.Tasks.Task WriteXmlAsync(XmlWriter writer, DialogItemInfo item)
		{
			if (item == null || String.IsNullOrEmpty(item.Name))
				return;
			await WriteStartElementAsync(writer, CMPX_DLG_DIALOGITEM);
			await WriteAttributeAsync(writer, CMPX_NAME, PackDialogItemName(item.Name, item.IsKey));
			if ((item.Placement & VariablePlacement.Wide) == VariablePlacement.Wide)
				await WriteAttributeAsync(writer, CMPX_DLG_WIDE, true);
			if ((item.Placement & VariablePlacement.OnPreviousLine) == VariablePlacement.OnPreviousLine)
				await WriteAttributeAsync(writer, CMPX_DLG_PREVLINE, true);
			if (item.UnknownXmlAttributes != null)
				await WriteAttributesAsync(writer, item.UnknownXmlAttributes);
			bool bHasInnerElement = false;
			if (item.HasMapping())
			{
				VariableMap pInfo = item.Mapping;
				if (!String.IsNullOrEmpty(pInfo.FromName))
				{
					bHasInnerElement = true;
					await WriteStartElementAsync(writer, CMPX_DLG_MAPPING);
					String encName;
					if (!EncodeAttribute(pInfo.FromName, out encName))
					{
						String b64 = Base64Encode(pInfo.FromName);
						await WriteAttributeAsync(writer, CMPX_DLG_MAPTO, b64);
						await WriteAttributeAsync(writer, CMPX_DLG_ENCODEMAPTO, true);
					}
					else
					{
						await WriteAttributeAsync(writer, CMPX_DLG_MAPTO, pInfo.FromName);
					}
					String varType;
					switch (pInfo.ExpectedType)
					{
						case ValType.Number: varType = "number"; break;
						case ValType.Date: varType = "date"; break;
						case ValType.TrueFalse: varType = "trueFalse"; break;
						case ValType.MultipleChoice: varType = "multipleChoice"; break;
						default: varType = "text"; break;
					}
					await WriteAttributeAsync(writer, "type", varType);
					String backFill = String.Empty;
					switch (pInfo.BackfillType)
					{
						case BackfillType.BackfillAlways: backFill = "always"; break;
						case BackfillType.BackfillPrompt: backFill = "prompt"; break;
						case BackfillType.BackfillDoNotAllow: backFill = CMPX_DLG_DONOTALLOW; break;
						case BackfillType.BackfillNever:
						default: break;
					}
					if (!String.IsNullOrEmpty(backFill))
						await WriteAttributeAsync(writer, CMPX_DLG_BACKFILL, backFill);
					await WriteEndElementAsync(writer, false);
				}
			}
			await WriteEndElementAsync(writer, bHasInnerElement);
		}

		/// <summary>
		/// Unlike the other attribute readers, this one keeps prefixed and unrecognized attributes
		/// through AddUnknownXmlAttribute so the writer can emit them again. The wide and
		/// previous-line attributes each set or clear only their own flag bit, so a Placement of
		/// Wide read with prevLine="true" becomes Wide plus OnPreviousLine.
		/// </summary>
		private static void ReadXmlAttributes(XmlReader reader, DialogItemInfo item)
		{
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (!String.IsNullOrEmpty(reader.Prefix))
					{
						item.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
					}
					else if (reader.LocalName == CMPX_NAME)
					{
						bool isKey;
						// Splits off the "$" key marker written by PackDialogItemName.
						item.Name = UnPackDialogItemName(reader.Value, out isKey);
						item.IsKey = isKey;
					}
					else if (reader.LocalName == CMPX_DLG_WIDE)
					{
						if (reader.Value.StrToBool(false))
							item.Placement |= VariablePlacement.Wide;
						else
							item.Placement &= ~VariablePlacement.Wide;
					}
					else if (reader.LocalName == CMPX_DLG_PREVLINE)
					{
						if (reader.Value.StrToBool(false))
							item.Placement |= VariablePlacement.OnPreviousLine;
						else
							item.Placement &= ~VariablePlacement.OnPreviousLine;
					}
					else
					{
						item.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
					}
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Starts from text, backfill never and not encoded, which are the values used when an
		/// attribute is absent. Unrecognized type values become Text, and unrecognized backfill
		/// values become Never. The item's mapping is always replaced, even when no map-to
		/// attribute exists, and in that case the name is empty.
		/// </summary>
		private static void ReadXmlAttributesMapping(XmlReader reader, DialogItemInfo item)
		{
			String toName = String.Empty;
			bool encoded = false;
			ValType varType = ValType.Text;
			BackfillType backFill = BackfillType.BackfillNever;

			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (String.IsNullOrEmpty(reader.Prefix))
					{
						if (reader.LocalName == CMPX_DLG_MAPTO)
							toName = reader.Value;
						else if (reader.LocalName == CMPX_DLG_ENCODEMAPTO)
							encoded = reader.Value.StrToBool(false);
						else if (reader.LocalName == "type")
							varType = reader.Value == "text" ? ValType.Text :
								reader.Value == "number" ? ValType.Number :
								reader.Value == "date" ? ValType.Date :
								reader.Value == "trueFalse" ? ValType.TrueFalse :
								reader.Value == "multipleChoice" ? ValType.MultipleChoice :
								ValType.Text;
						else if (reader.LocalName == CMPX_DLG_BACKFILL)
							backFill = reader.Value == "always" ? BackfillType.BackfillAlways :
								reader.Value == "prompt" ? BackfillType.BackfillPrompt :
								reader.Value == CMPX_DLG_DONOTALLOW ? BackfillType.BackfillDoNotAllow :
								BackfillType.BackfillNever;
					}
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			// Decoding happens after the loop, so it does not matter whether the map-to attribute
			// or the encode flag comes first.
			item.Mapping = new VariableMap(encoded ? Base64Decode(toName) : toName, varType, backFill);
		}

		/// <summary>
		/// The mapping attributes are read while the reader still sits on the mapping element,
		/// before ReadElementContent moves past it. The item's closing tag is expected after that.
		/// </summary>
		private static void ReadXml(XmlReader reader, DialogItemInfo item)
		{
			ReadXmlAttributes(reader, item);
			if (reader.IsEmptyElement)
			{
				ReadToNextElement(reader);
				return;
			}

			ReadToNextElement(reader);  // Move to the next element after <hd:item>
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_MAPPING)
			{
				ReadXmlAttributesMapping(reader, item);
				// The returned content is discarded, and the call serves only to move the reader
				// past the mapping element.
				ReadElementContent(reader);
			}
			ReadEndElement(reader, NsPrefix, CMPX_DLG_DIALOGITEM);
		}

		/// <summary>
		/// Async twin of the synchronous dialog-item reader; mapping attribute parsing stays
		/// synchronous, as it does there.
		/// </summary>
		private static async System.Threading.Tasks.Task ReadXmlAsync(XmlReader reader, DialogItemInfo item)
		{
			ReadXmlAttributes(reader, item);
			if (reader.IsEmptyElement)
			{
				await ReadToNextElementAsync(reader);
				return;
			}

			await ReadToNextElementAsync(reader);  // Move to the next element after <hd:item>
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_MAPPING)
			{
				ReadXmlAttributesMapping(reader, item);
				await ReadElementContentAsync(reader);
			}
			await ReadEndElementAsync(reader, NsPrefix, CMPX_DLG_DIALOGITEM);
		}



		/// <summary>
		/// The display order comes from the caller and is written only when it is positive. Types
		/// outside the five listed leave out the type attribute, which the reader then turns back
		/// into None. A width of 0 is also left out.
		/// </summary>
		private static void WriteXml(XmlWriter writer, DataBaseColumn column, int nDisplayOrder)
		{
			WriteStartElement(writer, CMPX_DB_COLUMN);
			WriteAttribute(writer, CMPX_NAME, column.Name);	// Attrib
			string strType = string.Empty;
			switch (column.Type)
			{
				case ValType.Text: strType = "text"; break;
				case ValType.Number: strType = "number"; break;
				case ValType.Date: strType = "date"; break;
				case ValType.TrueFalse: strType = "trueFalse"; break;
				case ValType.MultipleChoice: strType = "multipleChoice"; break;
			}
			if (!String.IsNullOrEmpty(strType))
				WriteAttribute(writer, "type", strType);		// Attrib
			if (column.Width != 0)
				WriteAttribute(writer, "width", column.Width);	// Attrib
			if (!String.IsNullOrEmpty(column.LinkedVariable))
				WriteAttribute(writer, "linkedVariable", column.LinkedVariable);	// Attrib
			if (column.IsKey)
				WriteAttribute(writer, CMPX_DB_KEY, column.IsKey);		// Attrib
			// Write-back together with confirm gives the ask value, and write-back alone gives
			// "always". Confirm without write-back writes nothing, so it reads back as false.
			string wb = null;
			if (column.IsWriteBack && column.IsConfirmWrite)
				wb = CMPX_DB_ASK;
			else if (column.IsWriteBack)
				wb = "always";
			if (!String.IsNullOrEmpty(wb))
				WriteAttribute(writer, CMPX_DB_WRITEBACK, wb);		// Attrib
			if (nDisplayOrder > 0)
				WriteAttribute(writer, CMPX_DB_DISPLORDER, nDisplayOrder);	// Attrib
			WriteEndElement(writer, true);
		}

		/// <summary>
		/// Async twin of the synchronous column writer; the attribute choices must match it.
		/// </summary>
		private static async System.Threading.Tasks.Task WriteXmlAsync(XmlWriter writer, DataBaseColumn column, int nDisplayOrder)
		{
			await WriteStartElementAsync(writer, CMPX_DB_COLUMN);
			await WriteAttributeAsync(writer, CMPX_NAME, column.Name);
			string strType = string.Empty;
			switch (column.Type)
			{
				case ValType.Text: strType = "text"; break;
				case ValType.Number: strType = "number"; break;
				case ValType.Date: strType = "date"; break;
				case ValType.TrueFalse: strType = "trueFalse"; break;
				case ValType.MultipleChoice: strType = "multipleChoice"; break;
			}
			if (!String.IsNullOrEmpty(strType))
				await WriteAttributeAsync(writer, "type", strType);
			if (column.Width != 0)
				await WriteAttributeAsync(writer, "width", column.Width);
			if (!String.IsNullOrEmpty(column.LinkedVariable))
				await WriteAttributeAsync(writer, "linkedVariable", column.LinkedVariable);
			if (column.IsKey)
				await WriteAttributeAsync(writer, CMPX_DB_KEY, column.IsKey);
			string wb = null;
			if (column.IsWriteBack && column.IsConfirmWrite)
				wb = CMPX_DB_ASK;
			else if (column.IsWriteBack)
				wb = "always";
			if (!String.IsNullOrEmpty(wb))
				await WriteAttributeAsync(writer, CMPX_DB_WRITEBACK, wb);
			if (nDisplayOrder > 0)
				await WriteAttributeAsync(writer, CMPX_DB_DISPLORDER, nDisplayOrder);
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// The display order and the type are reset first, so a missing type attribute reads back
		/// as None, which matches the writer leaving it out. Other properties change only when
		/// their attribute is present. Width and display order values that StrToInt cannot read
		/// become 0.
		/// </summary>
		private static void ReadXmlAttributes(XmlReader reader, DataBaseColumn column, out int nDisplayOrder)
		{
			nDisplayOrder = 0;
			column.Type = ValType.None;
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (String.IsNullOrEmpty(reader.Prefix))
					{
						if (reader.LocalName == CMPX_NAME)
							column.Name = reader.Value;
						else if (reader.LocalName == "type")
							column.Type = reader.Value == "text" ? ValType.Text :
								reader.Value == "number" ? ValType.Number :
								reader.Value == "date" ? ValType.Date :
								reader.Value == "trueFalse" ? ValType.TrueFalse :
								reader.Value == "multipleChoice" ? ValType.MultipleChoice :
									ValType.None;
						else if (reader.LocalName == "width")
							column.Width = reader.Value.StrToInt(0);
						else if (reader.LocalName == "linkedVariable")
							column.LinkedVariable = reader.Value;
						else if (reader.LocalName == CMPX_DB_KEY)
							column.IsKey = reader.Value.StrToBool(false);
						else if (reader.LocalName == CMPX_DB_WRITEBACK)
						{
							// The ask value sets both flags, and "always" sets only write-back.
							// Any other value clears both.
							column.IsWriteBack = reader.Value == CMPX_DB_ASK || reader.Value == "always";
							column.IsConfirmWrite = reader.Value == CMPX_DB_ASK;
						}
						else if (reader.LocalName == CMPX_DB_DISPLORDER)
							nDisplayOrder = reader.Value.StrToInt(0);
					}
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Returns the display order so the caller can place the column. The column element has no
		/// children that are read, and ReadElementContent consumes the whole element.
		/// </summary>
		private static int ReadXml(XmlReader reader, DataBaseColumn column)
		{
			int nDisplayOrder;
			ReadXmlAttributes(reader, column, out nDisplayOrder);
			ReadElementContent(reader);
			return nDisplayOrder;
		}

		/// <summary>
		/// Async twin of the synchronous column reader; it returns the same display order.
		/// </summary>
		private static async System.Threading.Tasks.Task<int> ReadXmlAsync(XmlReader reader, DataBaseColumn column)
		{
			int nDisplayOrder;
			ReadXmlAttributes(reader, column, out nDisplayOrder);
			await ReadElementContentAsync(reader);
			return nDisplayOrder;
		}



		/// <summary>
		/// The field name is always written, and the order attribute only for descending, because
		/// the reader treats any other value as ascending. Only date, number, text and trueFalse
		/// have a field-type string here.
		/// </summary>
		private static void WriteXml(XmlWriter writer, DataBaseSortItem item)
		{
			WriteStartElement(writer, CMPX_DB_SORT);
			WriteAttribute(writer, CMPX_DB_FIELD, item.ColumnName);	//Attrib
			if (item.SortOrder == SortOrder.Descending)
				WriteAttribute(writer, CMPX_DB_ORDER, CMPX_DB_DESC);	//Attrib
			string ftype = null;
			switch (item.ColumnType)
			{
				case ValType.Date: ftype = "date"; break;
				case ValType.Number: ftype = "number"; break;
				case ValType.Text: ftype = "text"; break;
				case ValType.TrueFalse: ftype = "trueFalse"; break;
			}
			WriteAttribute(writer, CMPX_DB_FIELDTYPE, ftype);	//Attrib
			WriteEndElement(writer, false);
		}

		/// <summary>
		/// Async twin of the synchronous sort writer.
		/// </summary>
		private static async System.Threading.Tasks.Task WriteXmlAsync(XmlWriter writer, DataBaseSortItem item)
		{
			await WriteStartElementAsync(writer, CMPX_DB_SORT);
			await WriteAttributeAsync(writer, CMPX_DB_FIELD, item.ColumnName);
			if (item.SortOrder == SortOrder.Descending)
				await WriteAttributeAsync(writer, CMPX_DB_ORDER, CMPX_DB_DESC);
			string ftype = null;
			switch (item.ColumnType)
			{
				case ValType.Date: ftype = "date"; break;
				case ValType.Number: ftype = "number"; break;
				case ValType.Text: ftype = "text"; break;
				case ValType.TrueFalse: ftype = "trueFalse"; break;
			}
			await WriteAttributeAsync(writer, CMPX_DB_FIELDTYPE, ftype);
			await WriteEndElementAsync(writer, false);
		}

		/// <summary>
		/// An absent order or field-type attribute leaves the item's current value. An unrecognized
		/// field type becomes Text.
		/// </summary>
		private static void ReadXmlAttributes(XmlReader reader, DataBaseSortItem item)
		{
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (String.IsNullOrEmpty(reader.Prefix))
					{
						if (reader.LocalName == CMPX_DB_FIELD)
							item.ColumnName = reader.Value;
						else if (reader.LocalName == CMPX_DB_ORDER)
							item.SortOrder = reader.Value == CMPX_DB_DESC ? SortOrder.Descending : SortOrder.Ascending;
						else if (reader.LocalName == CMPX_DB_FIELDTYPE)
							item.ColumnType = reader.Value == "date" ? ValType.Date :
								reader.Value == "number" ? ValType.Number :
								reader.Value == "trueFalse" ? ValType.TrueFalse
								: ValType.Text;
					}
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// The sort element carries only attributes, so its content is consumed in one step.
		/// </summary>
		private static void ReadXml(XmlReader reader, DataBaseSortItem item)
		{
			ReadXmlAttributes(reader, item);
			ReadElementContent(reader);
		}

		/// <summary>
		/// Async twin of the synchronous sort reader.
		/// </summary>
		private static async System.Threading.Tasks.Task ReadXmlAsync(XmlReader reader, DataBaseSortItem item)
		{
			ReadXmlAttributes(reader, item);
			await ReadElementContentAsync(reader);
		}



		/// <summary>
		/// The logical operator is written only for OR, and the column name always. Exactly one
		/// comparison child may follow, chosen by the condition kind and type. Value conditions
		/// nest a constant carrying the value, variable conditions nest a variable carrying its
		/// name, and null conditions carry only the comparison operator.
		/// </summary>
		private static void WriteXml(XmlWriter writer, DataBaseFilter filter)
		{
			WriteStartElement(writer, CMPX_DB_FILTER);
			if (filter.LogicalOp == DBLogicalOps.OR)
				WriteAttribute(writer, CMPX_DB_LOGOP, CMPX_DB_OR);
			WriteAttribute(writer, CMPX_DB_FIELD, filter.ColumnName);
			switch (filter.CondType)
			{
				case CondType.VALUE_COND:
					// A value condition with no value text writes no comparison child, which
					// leaves only the field attributes.
					if (filter.ValText != null)
					{
						// Only text, number, date and true/false value types produce a comparison
						// child, and other types leave the filter without one.
						switch (filter.ValType)
						{
							case ValType.Text:
								WriteStartElement(writer, CMPX_DB_COMPARETEXT);
								WriteAttribute(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
								WriteStartElement(writer, CMPX_DB_CONSTANT);
								WriteAttribute(writer, "value", filter.ValText);
								WriteEndElement(writer, false);
								WriteEndElement(writer, true);
								break;
							case ValType.Number:
								WriteStartElement(writer, CMPX_DB_COMPARENUM);
								WriteAttribute(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
								WriteStartElement(writer, CMPX_DB_CONSTANT);
								WriteAttribute(writer, "value", filter.ValText);
								WriteEndElement(writer, false);
								WriteEndElement(writer, true);
								break;
							case ValType.Date:
								WriteStartElement(writer, CMPX_DB_COMPAREDATE);
								WriteAttribute(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
								WriteStartElement(writer, CMPX_DB_CONSTANT);
								WriteAttribute(writer, "value", filter.ValText);
								WriteEndElement(writer, false);
								WriteEndElement(writer, true);
								break;
							case ValType.TrueFalse:
								WriteStartElement(writer, CMPX_DB_COMPARETF);
								WriteAttribute(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
								WriteStartElement(writer, CMPX_DB_CONSTANT);
								WriteAttribute(writer, "value", filter.ValText);
								WriteEndElement(writer, false);
								WriteEndElement(writer, true);
								break;
						}
					}
					break;
				// Only text, number and date variable types produce a comparison child.
				case CondType.VARIABLE_COND:
					switch (filter.VarType)
					{
						case CompType.textVarType:
							WriteStartElement(writer, CMPX_DB_COMPARETEXT);
							WriteAttribute(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
							WriteStartElement(writer, CMPX_DB_VARIABLE);
							WriteAttribute(writer, CMPX_NAME, filter.VarName);
							WriteEndElement(writer, false);
							WriteEndElement(writer, true);
							break;
						case CompType.numberVarType:
							WriteStartElement(writer, CMPX_DB_COMPARENUM);
							WriteAttribute(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
							WriteStartElement(writer, CMPX_DB_VARIABLE);
							WriteAttribute(writer, CMPX_NAME, filter.VarName);
							WriteEndElement(writer, false);
							WriteEndElement(writer, true);
							break;
						case CompType.dateVarType:
							WriteStartElement(writer, CMPX_DB_COMPAREDATE);
							WriteAttribute(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
							WriteStartElement(writer, CMPX_DB_VARIABLE);
							WriteAttribute(writer, CMPX_NAME, filter.VarName);
							WriteEndElement(writer, false);
							WriteEndElement(writer, true);
							break;
					}
					break;
				// A null comparison has no operand, so only the operator is written.
				case CondType.NULL_COND:
					WriteStartElement(writer, CMPX_DB_COMPARENULL);
					WriteAttribute(writer, CMPX_DB_COMPARISON, ComparisonOpToXmlString(filter.ComparisonOp));
					WriteEndElement(writer, true);
					break;
			}
			// Closes the filter element, which is written whether or not a comparison child was
			// written.
			WriteEndElement(writer, true); //</filter>
		}
	}
}
