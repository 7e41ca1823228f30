/*
 * Serializes components to XML and reads text, number and date variables back from it. The async
 * dispatcher picks a writer by CompType, and for static text also by the dialog item type. Each
 * writer emits one element: name first, then type-specific and ask attributes, then the retained
 * unknown attributes, then child elements in a fixed order. Each reader walks the children in that
 * same order, so a writer and its reader must always be changed together. Prefixed attributes and
 * foreign child elements are kept on the component and written back, so extension data such as a
 * text variable's answer-suggestion settings survives a load and save.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Components.DialogElements;

namespace EvmeDex.Platform.Components
{
    public static partial class ComponentXmlSerializer
    {
        //****************************************
        //************** WRITE XML ***************
        #region WriteXml

        private static async Task WriteXmlComponentAsync(XmlWriter writer, Component comp, int fileVersion, SaveAsVersion saveAsVersion)
        {
            // Picks the overload by CompType and casts to the matching class. A CompType with no
            // case here writes nothing at all. Only the select, computed, record, table,
            // preference and fixed-table writers receive fileVersion; the rest get only
            // saveAsVersion.
            switch (comp.CompType)
            {
                case CompType.textVarType:
                    await WriteXmlAsync(writer, (TextVariable)comp, saveAsVersion);
                    break;
                case CompType.numberVarType:
                    await WriteXmlAsync(writer, (NumberVariable)comp, saveAsVersion);
                    break;
                case CompType.dateVarType:
                    await WriteXmlAsync(writer, (DateVariable)comp, saveAsVersion);
                    break;
                case CompType.imageVarType:
                    await WriteXmlAsync(writer, (ImageVariable)comp, saveAsVersion);
                    break;
                case CompType.trueFalseVarType:
                    await WriteXmlAsync(writer, (TrueFalseVariable)comp, saveAsVersion);
                    break;
                case CompType.multChoiceVarType:
                    await WriteXmlAsync(writer, (MultipleChoiceVariable)comp, saveAsVersion);
                    break;
                case CompType.singleSelectVarType:
                    await WriteXmlAsync(writer, (SingleSelectVariable)comp, fileVersion, saveAsVersion);
                    break;
                case CompType.multiSelectVarType:
                    await WriteXmlAsync(writer, (MultiSelectVariable)comp, fileVersion, saveAsVersion);
                    break;
                case CompType.compVarType:
                    await WriteXmlAsync(writer, (ComputedVariable)comp, fileVersion, saveAsVersion);
                    break;
                case CompType.staticTextType:
                    // Static text components are split further by their IDialogItem.Type, so comp
                    // must implement IDialogItem or this cast throws InvalidCastException. A
                    // dialog item type with no case writes nothing, and the outer break below then
                    // ends the method.
                    switch (((IDialogItem)comp).Type)
                    {
                        case DialogItemType.TextDialogElement:
                            await WriteXmlAsync(writer, (TextDialogElement)comp, saveAsVersion);
                            break;
                        case DialogItemType.HorizontalDividerDialogElement:
                            await WriteXmlAsync(writer, (HorizontalDividerDialogElement)comp, saveAsVersion);
                            break;
                        case DialogItemType.VerticalSpacingDialogElement:
                            await WriteXmlAsync(writer, (VerticalSpacingDialogElement)comp, saveAsVersion);
                            break;
                        case DialogItemType.ScriptLinkDialogElement:
                            await WriteXmlAsync(writer, (ScriptLinkDialogElement)comp, saveAsVersion);
                            break;
                        case DialogItemType.InterviewEventDialogElement:
                            await WriteXmlAsync(writer, (InterviewEventDialogElement)comp, saveAsVersion);
                            break;
                        case DialogItemType.ApplicationLinkDialogElement:
                            await WriteXmlAsync(writer, (ApplicationLinkDialogElement)comp, saveAsVersion);
                            break;
                        case DialogItemType.WebLinkDialogElement:
                            await WriteXmlAsync(writer, (WebLinkDialogElement)comp, saveAsVersion);
                            break;
                        case DialogItemType.ImageDialogElement:
                            await WriteXmlAsync(writer, (ImageDialogElement)comp, saveAsVersion);
                            break;
                    }
                    break;
                case CompType.clauseVarType:
                    await WriteXmlAsync(writer, (ClauseVariable)comp, saveAsVersion);
                    break;
                case CompType.recordVarType:
                    await WriteXmlAsync(writer, (RecordVariable)comp, fileVersion, saveAsVersion);
                    break;
                case CompType.tableVarType:
                    await WriteXmlAsync(writer, (TableVariable)comp, fileVersion, saveAsVersion);
                    break;
                case CompType.textFormatType:
                    await WriteXmlAsync(writer, (TextFormat)comp, saveAsVersion);
                    break;
                case CompType.numberFormatType:
                    await WriteXmlAsync(writer, (NumberFormat)comp, saveAsVersion);
                    break;
                case CompType.dateFormatType:
                    await WriteXmlAsync(writer, (DateFormat)comp, saveAsVersion);
                    break;
                case CompType.trueFalseFormatType:
                    await WriteXmlAsync(writer, (TrueFalseFormat)comp, saveAsVersion);
                    break;
                case CompType.multChoiceFormatType:
                    await WriteXmlAsync(writer, (MultipleChoiceFormat)comp, saveAsVersion);
                    break;
                case CompType.groupFormatType:
                    await WriteXmlAsync(writer, (GroupFormat)comp, saveAsVersion);
                    break;
                case CompType.textValidationType:
                    await WriteXmlAsync(writer, (TextValidation)comp, saveAsVersion);
                    break;
                case CompType.variableListType:
                    // The variableListType value is written through the Dialog overload.
                    await WriteXmlAsync(writer, (Dialog)comp, saveAsVersion);
                    break;
                case CompType.preferenceType:
                    await WriteXmlAsync(writer, (Preference)comp, fileVersion, saveAsVersion);
                    break;
                case CompType.dataBaseType:
                    await WriteXmlAsync(writer, (DataBase)comp, saveAsVersion);
                    break;
                case CompType.spanType:
                    await WriteXmlAsync(writer, (Span)comp, saveAsVersion);
                    break;
                case CompType.fixedTableType:
                    await WriteXmlAsync(writer, (FixedTable)comp, fileVersion, saveAsVersion);
                    break;
            }
        }

        #region Text variable Write XML

        /// <summary>
        /// Writes a text variable as one "text" element. Attributes come first because XmlWriter
        /// cannot add attributes once child content has started. The children follow in the order
        /// ReadXml for TextVariable expects: title, metadata, optional resource, default format,
        /// merge properties, prompt, field widths, then the single-line or multi-line element.
        /// </summary>
        private static void WriteXml(XmlWriter writer, TextVariable comp, SaveAsVersion saveAsVersion)
        {
            // start element
            WriteStartElement(writer, "text");
            // attributes
            WriteAttribute(writer, CMPX_NAME, comp.Name);
            WriteXmlAskAttributes(writer, comp);
            // A MaxLength of zero writes no attribute. On reading, a missing attribute leaves
            // MaxLength at whatever value the component already holds.
            if (comp.MaxLength != 0)
            {
                WriteAttribute(writer, CMPX_TX_MAX, comp.MaxLength);
            }

            // This must run before the unknown attributes are written. It rebuilds the extension
            // answer-suggestion entries in UnknownXmlAttributes from the current properties, and
            // WriteAttributes below then emits them with the rest.
            WriteAnswerSuggestionAttributes(comp);

            // A null list means no unknown attributes were kept, so nothing extra is written.
            if (comp.UnknownXmlAttributes != null)
            {
                WriteAttributes(writer, comp.UnknownXmlAttributes);
            }

            // elements
            WriteXmlTitle(writer, comp);
            // Metadata must come right after the title, because the reader looks for it at that
            // position.
            WriteXmlMetaDataElements(writer, comp);

            // The resource child is optional. The reader detects it by its prefix and local name,
            // so leaving it out does not shift the later children.
            if (comp.HasResource())
            {
                WriteXml(writer, comp.Resource);
            }

            WriteXmlDefaultFormat(writer, comp);
            WriteXmlDefaultMergeProperties(writer, comp);
            WriteXmlPrompt(writer, comp);
            WriteXmlDialogFieldWidths(writer, comp);

            // Example: FieldHeight 0 or 1 takes this branch and writes a single-line element only
            // if Validation is non-empty. FieldHeight 4 writes a multi-line element with height 4,
            // and Validation is then not written at all.
            if (comp.FieldHeight <= 1) // then use the text validation "single line" pattern
            {
                if (!string.IsNullOrEmpty(comp.Validation)) // write the pattern
                {
                    WriteStartElement(writer, CMPX_TX_SINGLE);
                    WriteAttribute(writer, CMPX_TX_PATTERN, comp.Validation);
                    WriteEndElement(writer, true);
                }
            }
            else // multiple text lines supported
            {
                WriteStartElement(writer, CMPX_TX_MULTI);
                WriteAttribute(writer, CMPX_TX_HEIGHT, comp.FieldHeight);
                // The paragraph flag is written only when true; the reader leaves
                // EnterKeyInsertParagraph unchanged when it is absent.
                if (comp.EnterKeyInsertParagraph)
                {
                    WriteAttribute(writer, CMPX_TX_PARA, true);
                }
                WriteEndElement(writer, true);
            }

            // Foreign child elements go last. The reader collects them only after the single-line
            // or multi-line element, so moving them earlier would stop them being recognised.
            if (comp.UnknownXmlElements != null)
            {
                WriteUnknownElements(writer, comp.UnknownXmlElements);
            }

            // end element
            WriteEndElement(writer, true);
        }

        /// <summary>
        /// Async twin of the synchronous text writer. It must keep the same attribute and element
        /// order, or files would differ depending on which path saved them.
        /// </summary>
        private static async Task WriteXmlAsync(XmlWriter writer, TextVariable comp, SaveAsVersion saveAsVersion)
        {
            // start element
            await WriteStartElementAsync(writer, "text");
            // attributes
            await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
            await WriteXmlAskAttributesAsync(writer, comp);
            if (comp.MaxLength != 0)
            {
                await WriteAttributeAsync(writer, CMPX_TX_MAX, comp.MaxLength);
            }

            // Called synchronously because it only edits the component's attribute list and writes
            // nothing to the writer.
            WriteAnswerSuggestionAttributes(comp);

            if (comp.UnknownXmlAttributes != null)
            {
                await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
            }

            // elements
            await WriteXmlTitleAsync(writer, comp);
            await WriteXmlMetaDataElementsAsync(writer, comp);

            if (comp.HasResource())
            {
                await WriteXmlAsync(writer, comp.Resource);
            }

            await WriteXmlDefaultFormatAsync(writer, comp);
            await WriteXmlDefaultMergePropertiesAsync(writer, comp);
            await WriteXmlPromptAsync(writer, comp);
            await WriteXmlDialogFieldWidthsAsync(writer, comp);

            if (comp.FieldHeight <= 1) // then use the text validation "single line" pattern
            {
                if (!string.IsNullOrEmpty(comp.Validation)) // write the pattern
                {
                    await WriteStartElementAsync(writer, CMPX_TX_SINGLE);
                    await WriteAttributeAsync(writer, CMPX_TX_PATTERN, comp.Validation);
                    await WriteEndElementAsync(writer, true);
                }
            }
            else // multiple text lines supported
            {
                await WriteStartElementAsync(writer, CMPX_TX_MULTI);
                await WriteAttributeAsync(writer, CMPX_TX_HEIGHT, comp.FieldHeight);
                if (comp.EnterKeyInsertParagraph)
                {
                    await WriteAttributeAsync(writer, CMPX_TX_PARA, true);
                }
                await WriteEndElementAsync(writer, true);
            }

            if (comp.UnknownXmlElements != null)
            {
                await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements);
            }

            // end element
            await WriteEndElementAsync(writer, true);
        }

        /// <summary>
        /// Replaces any extension answer-suggestion entries in UnknownXmlAttributes with entries
        /// built from the properties. Example: source name "S", empty column and style None leave
        /// exactly one extension entry, for the source. If the source name is empty, no entries are
        /// added, even when a column or style is set.
        /// </summary>
        private static void WriteAnswerSuggestionAttributes(TextVariable comp)
        {
            // These attributes will appear to the consumer as unknown for the components target
            // namespace, so we need to remove our known values from the unknown attributes so
            // we don't write them twice.
            if (comp.UnknownXmlAttributes != null)
            {
                // Find returns only the first match, so a single pass removes one entry per
                // attribute name.
                var sourceAttribute = comp.UnknownXmlAttributes.Find(x =>
                    x.Prefix == ExtensionNsPrefix && x.LocalName == CMPX_EXT_VAR_ANS_SUGG_SOURCE);
                if (sourceAttribute != null)
                {
                    comp.UnknownXmlAttributes.Remove(sourceAttribute);
                }

                var colAttribute = comp.UnknownXmlAttributes.Find(x =>
                    x.Prefix == ExtensionNsPrefix && x.LocalName == CMPX_EXT_VAR_ANS_SUGG_COL);
                if (colAttribute != null)
                {
                    comp.UnknownXmlAttributes.Remove(colAttribute);
                }

                var styleAttribute = comp.UnknownXmlAttributes.Find(x =>
                    x.Prefix == ExtensionNsPrefix && x.LocalName == CMPX_EXT_VAR_ANS_SUGG_STYLE);
                if (styleAttribute != null)
                {
                    comp.UnknownXmlAttributes.Remove(styleAttribute);
                }
            }

            // The column and style entries are added only when a source name exists, so they never
            // appear on their own.
            if (!string.IsNullOrEmpty(comp.AnswerSuggestionSourceName))
            {
                comp.AddUnknownXmlAttribute(ExtensionNsPrefix, CMPX_EXT_VAR_ANS_SUGG_SOURCE,
                    ExtensionNamespaceUri, comp.AnswerSuggestionSourceName);

                if (!string.IsNullOrEmpty(comp.AnswerSuggestionSourceColumn))
                {
                    comp.AddUnknownXmlAttribute(ExtensionNsPrefix, CMPX_EXT_VAR_ANS_SUGG_COL,
                        ExtensionNamespaceUri, comp.AnswerSuggestionSourceColumn);
                }

                // The style is stored as the enum member's name, which
                // ReadAnswerSuggestionAttributes parses back with Enum.TryParse.
                if (comp.AnswerSuggestionStyle != AnswerSuggestionStyle.None)
                {
                    comp.AddUnknownXmlAttribute(ExtensionNsPrefix, CMPX_EXT_VAR_ANS_SUGG_STYLE,
                        ExtensionNamespaceUri, comp.AnswerSuggestionStyle.ToString());
                }
            }
        }

        #endregion Text variable Write XML


        #region Text variable Read XML

        /// <summary>
        /// Reads the attributes of a "text" element into comp. Any prefixed attribute is kept as
        /// unknown without further checks. Afterwards the answer-suggestion extension attributes
        /// are pulled out of those unknown entries.
        /// </summary>
        private static void ReadXmlAttributes(XmlReader reader, TextVariable comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                // Inside a do-while, continue jumps to the while condition, so the reader still
                // moves on to the next attribute.
                do
                {
                    if (!string.IsNullOrEmpty(reader.Prefix))
                    {
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                        continue;
                    }

                    // The name and max-length checks run before ApplyXmlAskAttribute, so those two
                    // attributes never reach it.
                    if (reader.LocalName == CMPX_NAME)
                    {
                        comp.Name = reader.Value;
                    }
                    else if (reader.LocalName == CMPX_TX_MAX)
                    {
                        // The text is parsed through Util.StrToInt with 0 as its second argument.
                        comp.MaxLength = Util.StrToInt(reader.Value, 0);
                    }
                    else if (ApplyXmlAskAttribute(comp, reader.LocalName, reader.Value)) { }
                    else
                    {
                        // This is reached only by unprefixed attributes that are neither name nor
                        // max length and that ApplyXmlAskAttribute did not accept. A true return
                        // from ApplyXmlAskAttribute ends the chain through its empty body.
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                    }
                }
                while (reader.MoveToNextAttribute());
                // Returns the reader from the last attribute to the element node, so that
                // IsEmptyElement and the child reading in ReadXml act on the element itself.
                reader.MoveToElement();
            }

            // Runs even when the element has no attributes. In that case the list may be null and
            // only the re-adding step below can apply.
            ReadAnswerSuggestionAttributes(comp);
        }

        /// <summary>
        /// Moves the extension entries out of the unknown list into the properties, then re-adds
        /// them from those properties. The list ends up in the same shape that
        /// WriteAnswerSuggestionAttributes produces.
        /// </summary>
        private static void ReadAnswerSuggestionAttributes(TextVariable comp)
        {
            if (comp.UnknownXmlAttributes != null)
            {
                var sourceAttribute = comp.UnknownXmlAttributes.Find(x =>
                    x.Prefix == ExtensionNsPrefix && x.LocalName == CMPX_EXT_VAR_ANS_SUGG_SOURCE);
                if (sourceAttribute != null)
                {
                    comp.AnswerSuggestionSourceName = sourceAttribute.Value;
                    comp.UnknownXmlAttributes.Remove(sourceAttribute);
                }

                var colAttribute = comp.UnknownXmlAttributes.Find(x =>
                    x.Prefix == ExtensionNsPrefix && x.LocalName == CMPX_EXT_VAR_ANS_SUGG_COL);
                if (colAttribute != null)
                {
                    comp.AnswerSuggestionSourceColumn = colAttribute.Value;
                    comp.UnknownXmlAttributes.Remove(colAttribute);
                }

                var styleAttribute = comp.UnknownXmlAttributes.Find(x =>
                    x.Prefix == ExtensionNsPrefix && x.LocalName == CMPX_EXT_VAR_ANS_SUGG_STYLE);
                if (styleAttribute != null)
                {
                    AnswerSuggestionStyle nodeValue;
                    // If parsing fails, TryParse sets nodeValue to the enum's zero value and that
                    // value is still assigned. This overload is case-sensitive and also accepts
                    // numeric strings.
                    Enum.TryParse<AnswerSuggestionStyle>(styleAttribute.Value, out nodeValue);
                    comp.AnswerSuggestionStyle = nodeValue;
                    comp.UnknownXmlAttributes.Remove(styleAttribute);
                }
            }

            // The entries are rebuilt from the properties, so a column or style read without a
            // source name is left out of the list, though its property keeps the value.
            if (!string.IsNullOrEmpty(comp.AnswerSuggestionSourceName))
            {
                comp.AddUnknownXmlAttribute(ExtensionNsPrefix, CMPX_EXT_VAR_ANS_SUGG_SOURCE,
                    ExtensionNamespaceUri, comp.AnswerSuggestionSourceName);

                if (!string.IsNullOrEmpty(comp.AnswerSuggestionSourceColumn))
                {
                    comp.AddUnknownXmlAttribute(ExtensionNsPrefix, CMPX_EXT_VAR_ANS_SUGG_COL,
                        ExtensionNamespaceUri, comp.AnswerSuggestionSourceColumn);
                }

                if (comp.AnswerSuggestionStyle != AnswerSuggestionStyle.None)
                {
                    comp.AddUnknownXmlAttribute(ExtensionNsPrefix, CMPX_EXT_VAR_ANS_SUGG_STYLE,
                        ExtensionNamespaceUri, comp.AnswerSuggestionStyle.ToString());
                }
            }
        }

        /// <summary>
        /// Reads the single-line element, taking only the pattern into Validation. Any other
        /// attribute on this element is ignored rather than kept as unknown.
        /// </summary>
        private static void ReadXmlAttributesSingle(XmlReader reader, TextVariable comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (reader.LocalName == CMPX_TX_PATTERN)
                        comp.Validation = reader.Value;
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Reads the multi-line element. The height goes into FieldHeight through Util.StrToInt
        /// with 0 as its second argument, and the paragraph flag goes into EnterKeyInsertParagraph
        /// with false as its second argument. Other attributes are ignored.
        /// </summary>
        private static void ReadXmlAttributesMulti(XmlReader reader, TextVariable comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (reader.LocalName == CMPX_TX_HEIGHT)
                    {
                        comp.FieldHeight = Util.StrToInt(reader.Value, 0);
                    }
                    else if (reader.LocalName == CMPX_TX_PARA)
                    {
                        comp.EnterKeyInsertParagraph = Util.StrToBool(reader.Value, false);
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Expects the reader on the "text" start element and reads the children in the order the
        /// writer emits them. A child that is out of order is not matched by the checks that follow
        /// it.
        /// </summary>
        private static void ReadXml(XmlReader reader, TextVariable comp)
        {
            // Read the attributes.
            ReadXmlAttributes(reader, comp);
            // A self-closing element has no children and no end tag. The reader only moves past it
            // here, since reading children would consume the elements that follow it.
            if (reader.IsEmptyElement)
            {
                ReadToNextElement(reader);
                return;
            }

            // Read child elements.
            ReadToNextElement(reader);
            ReadXmlTitle(reader, comp);
            ReadXmlMetaDataElements(reader, comp);
            // Only an element in the component namespace named as the resource is read into
            // comp.Resource; otherwise reading moves on to the default format.
            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
            {
                ReadXml(reader, comp.Resource);
            }
            ReadXmlDefaultFormat(reader, comp);
            ReadXmlDefaultMergeProperties(reader, comp);
            ReadXmlPrompt(reader, comp);
            ReadXmlDialogFieldWidths(reader, comp);
            // At most one of the single-line and multi-line elements is read. If neither is
            // present, Validation, FieldHeight and EnterKeyInsertParagraph keep their current
            // values.
            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_TX_SINGLE)
            {
                ReadXmlAttributesSingle(reader, comp);
                ReadToNextElement(reader);
            }
            else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_TX_MULTI)
            {
                ReadXmlAttributesMulti(reader, comp);
                ReadToNextElement(reader);
            }

            // Collects consecutive child elements outside the component prefix. It stops at the
            // first element with NsPrefix, at any non-element node, or when the reader leaves the
            // interactive state.
            while (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)
                comp.AddUnknownXmlElement(ReadUnknownElement(reader));

            // Read to the end of this variable.
            ReadEndElement(reader, NsPrefix, "text");
        }

        /// <summary>
        /// Async twin of the synchronous text reader. Attribute reading stays synchronous because
        /// it only moves across the attributes of the current node.
        /// </summary>
        private static async Task ReadXmlAsync(XmlReader reader, TextVariable comp)
        {
            // Read the attributes.
            ReadXmlAttributes(reader, comp);
            if (reader.IsEmptyElement)
            {
                await ReadToNextElementAsync(reader);
                return;
            }

            // Read child elements.
            await ReadToNextElementAsync(reader);
            await ReadXmlTitleAsync(reader, comp);
            await ReadXmlMetaDataElementsAsync(reader, comp);
            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
            {
                await ReadXmlAsync(reader, comp.Resource);
            }
            await ReadXmlDefaultFormatAsync(reader, comp);
            await ReadXmlDefaultMergePropertiesAsync(reader, comp);
            await ReadXmlPromptAsync(reader, comp);
            await ReadXmlDialogFieldWidthsAsync(reader, comp);
            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_TX_SINGLE)
            {
                ReadXmlAttributesSingle(reader, comp);
                await ReadToNextElementAsync(reader);
            }
            else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_TX_MULTI)
            {
                ReadXmlAttributesMulti(reader, comp);
                await ReadToNextElementAsync(reader);
            }

            while (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)
                comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));

            // Read to the end of this variable.
            await ReadEndElementAsync(reader, NsPrefix, "text");
        }

        #endregion Text variable Read XML


        #region Number variable Write XML

        /// <summary>
        /// Writes a number variable as a "number" element. Its attributes come in this order: name,
        /// decimal places, currency symbol, minimum, maximum, ask attributes, then unknown
        /// attributes. The children follow the text variable's order, but without a single-line or
        /// multi-line element.
        /// </summary>
        private static void WriteXml(XmlWriter writer, NumberVariable comp, SaveAsVersion saveAsVersion)
        {
            // start element
            WriteStartElement(writer, "number");
            // attributes
            WriteAttribute(writer, CMPX_NAME, comp.Name);
            // Zero decimal places writes no attribute; the reader then leaves DecimalPlaces
            // unchanged.
            if (comp.DecimalPlaces != 0)
            {
                WriteAttribute(writer, CMPX_NUM_DECIMAL, comp.DecimalPlaces);
            }
            if (!string.IsNullOrEmpty(comp.CurrencySymbol))
            {
                WriteAttribute(writer, CMPX_NUM_CURRENCY, comp.CurrencySymbol);
            }
            // Example: Min 0.0 and Max 100.0 write only the maximum attribute. Negative zero
            // compares equal to 0.0, so it is left out too.
            if (comp.Min != 0.0)
            {
                // The literal "minimum" must stay identical to the string the number reader
                // compares against.
                WriteAttribute(writer, "minimum", comp.Min);
            }
            if (comp.Max != 0.0)
            {
                WriteAttribute(writer, CMPX_NUM_MAX, comp.Max);
            }
            WriteXmlAskAttributes(writer, comp);
            if (comp.UnknownXmlAttributes != null)
            {
                WriteAttributes(writer, comp.UnknownXmlAttributes);
            }

            // elements
            WriteXmlTitle(writer, comp);
            WriteXmlMetaDataElements(writer, comp);
            if (comp.HasResource())
            {
                WriteXml(writer, comp.Resource);
            }
            // The default format, merge properties, prompt and field widths must keep this order
            // to match ReadXml for NumberVariable.
            WriteXmlDefaultFormat(writer, comp);
            WriteXmlDefaultMergeProperties(writer, comp);
            WriteXmlPrompt(writer, comp);
            WriteXmlDialogFieldWidths(writer, comp);

            // Foreign child elements come after all known children, which is where the reader
            // gathers them.
            if (comp.UnknownXmlElements != null)
            {
                WriteUnknownElements(writer, comp.UnknownXmlElements);
            }

            // end element
            WriteEndElement(writer, true);
        }

        /// <summary>
        /// Async twin of the synchronous number writer, with the same attribute and child order.
        /// </summary>
        private static async Task WriteXmlAsync(XmlWriter writer, NumberVariable comp, SaveAsVersion saveAsVersion)
        {
            // start element
            await WriteStartElementAsync(writer, "number");
            // attributes
            await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
            if (comp.DecimalPlaces != 0)
            {
                await WriteAttributeAsync(writer, CMPX_NUM_DECIMAL, comp.DecimalPlaces);
            }
            if (!string.IsNullOrEmpty(comp.CurrencySymbol))
            {
                await WriteAttributeAsync(writer, CMPX_NUM_CURRENCY, comp.CurrencySymbol);
            }
            if (comp.Min != 0.0)
            {
                await WriteAttributeAsync(writer, "minimum", comp.Min);
            }
            if (comp.Max != 0.0)
            {
                await WriteAttributeAsync(writer, CMPX_NUM_MAX, comp.Max);
            }
            await WriteXmlAskAttributesAsync(writer, comp);
            if (comp.UnknownXmlAttributes != null)
            {
                await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
            }

            // elements
            await WriteXmlTitleAsync(writer, comp);
            await WriteXmlMetaDataElementsAsync(writer, comp);
            if (comp.HasResource())
            {
                await WriteXmlAsync(writer, comp.Resource);
            }
            await WriteXmlDefaultFormatAsync(writer, comp);
            await WriteXmlDefaultMergePropertiesAsync(writer, comp);
            await WriteXmlPromptAsync(writer, comp);
            await WriteXmlDialogFieldWidthsAsync(writer, comp);

            if (comp.UnknownXmlElements != null)
            {
                await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements);
            }

            // end element
            await WriteEndElementAsync(writer, true);
        }

        #endregion Number variable Write XML


        #region Number variable Read XML

        /// <summary>
        /// Reads the attributes of a "number" element. Prefixed attributes and unrecognised
        /// unprefixed ones are kept as unknown, and recognised ones are parsed into their
        /// properties.
        /// </summary>
        private static void ReadXmlAttributes(XmlReader reader, NumberVariable comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (!string.IsNullOrEmpty(reader.Prefix))
                    {
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                        continue;
                    }

                    if (reader.LocalName == CMPX_NAME)
                    {
                        comp.Name = reader.Value;
                    }
                    else if (reader.LocalName == CMPX_NUM_DECIMAL)
                    {
                        // Parsed through Util.StrToInt with 0 as its second argument.
                        comp.DecimalPlaces = Util.StrToInt(reader.Value, 0);
                    }
                    else if (reader.LocalName == CMPX_NUM_CURRENCY)
                    {
                        comp.CurrencySymbol = reader.Value;
                    }
                    else if (reader.LocalName == "minimum") // minimum
                    {
                        // The minimum and maximum are parsed through Util.StrToDouble with 0.0 as
                        // the second argument, matching the writer, which leaves out 0.0.
                        comp.Min = Util.StrToDouble(reader.Value, 0.0);
                    }
                    else if (reader.LocalName == CMPX_NUM_MAX) // maximum
                    {
                        comp.Max = Util.StrToDouble(reader.Value, 0.0);
                    }
                    else if (ApplyXmlAskAttribute(comp, reader.LocalName, reader.Value)) { }
                    else
                    {
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                    }
                }
                while (reader.MoveToNextAttribute());
                // Puts the reader back on the element so that the IsEmptyElement check in ReadXml
                // is valid.
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Reads a "number" element in the writer's child order. A self-closing element ends after
        /// its attributes.
        /// </summary>
        private static void ReadXml(XmlReader reader, NumberVariable comp)
        {
            // Read the attributes.
            ReadXmlAttributes(reader, comp);
            if (reader.IsEmptyElement)
            {
                ReadToNextElement(reader);
                return;
            }

            // Read child elements.
            ReadToNextElement(reader);
            ReadXmlTitle(reader, comp);
            ReadXmlMetaDataElements(reader, comp);
            // The resource is optional and is recognised only by the component prefix and its
            // local name.
            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
            {
                ReadXml(reader, comp.Resource);
            }
            ReadXmlDefaultFormat(reader, comp);
            ReadXmlDefaultMergeProperties(reader, comp);
            ReadXmlPrompt(reader, comp);
            ReadXmlDialogFieldWidths(reader, comp);

            // Gathers trailing foreign elements until an element in the component namespace, a
            // non-element node or the end of input is reached.
            while (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)
                comp.AddUnknownXmlElement(ReadUnknownElement(reader));

            // Read to the end of this variable.
            ReadEndElement(reader, NsPrefix, "number");
        }

        /// <summary>
        /// Async twin of the synchronous number reader. Attributes are still read synchronously.
        /// </summary>
        private static async Task ReadXmlAsync(XmlReader reader, NumberVariable comp)
        {
            // Read the attributes.
            ReadXmlAttributes(reader, comp);
            if (reader.IsEmptyElement)
            {
                await ReadToNextElementAsync(reader);
                return;
            }

            // Read child elements.
            await ReadToNextElementAsync(reader);
            await ReadXmlTitleAsync(reader, comp);
            await ReadXmlMetaDataElementsAsync(reader, comp);
            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
            {
                await ReadXmlAsync(reader, comp.Resource);
            }
            await ReadXmlDefaultFormatAsync(reader, comp);
            await ReadXmlDefaultMergePropertiesAsync(reader, comp);
            await ReadXmlPromptAsync(reader, comp);
            await ReadXmlDialogFieldWidthsAsync(reader, comp);

            while (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)
                comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));

            // Read to the end of this variable.
            await ReadEndElementAsync(reader, NsPrefix, "number");
        }

        #endregion Number variable Read XML


        #region Date variable Write XML

        /// <summary>
        /// Writes a date variable as a "date" element. The only known attributes are the name and
        /// the ask attributes; the children use the same order as the number variable's.
        /// </summary>
        private static void WriteXml(XmlWriter writer, DateVariable comp, SaveAsVersion saveAsVersion)
        {
            // start element
            WriteStartElement(writer, "date");
            // attributes
            WriteAttribute(writer, CMPX_NAME, comp.Name);
            WriteXmlAskAttributes(writer, comp);
            // Unknown attributes must be written before the title, because no attribute can follow
            // element content.
            if (comp.UnknownXmlAttributes != null)
            {
                WriteAttributes(writer, comp.UnknownXmlAttributes);
            }
            // elements
            WriteXmlTitle(writer, comp);
            WriteXmlMetaDataElements(writer, comp);
            // The resource child is written only when HasResource reports one.
            if (comp.HasResource())
            {
                WriteXml(writer, comp.Resource);
            }
            WriteXmlDefaultFormat(writer, comp);
            WriteXmlDefaultMergeProperties(writer, comp);
            WriteXmlPrompt(writer, comp);
            WriteXmlDialogFieldWidths(writer, comp);

            // Foreign child elements come last, where the date reader collects them.
            if (comp.UnknownXmlElements != null)
            {
                WriteUnknownElements(writer, comp.UnknownXmlElements);
            }

            // end element
            WriteEndElement(writer, true);
        }

        /// <summary>
        /// Async twin of the synchronous date writer, with the same order.
        /// </summary>
        private static async Task WriteXmlAsync(XmlWriter writer, DateVariable comp, SaveAsVersion saveAsVersion)
        {
            // start element
            await WriteStartElementAsync(writer, "date");
            // attributes
            await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
            await WriteXmlAskAttributesAsync(writer, comp);
            if (comp.UnknownXmlAttributes != null)
            {
                await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
            }
            // elements
            await WriteXmlTitleAsync(writer, comp);
            await WriteXmlMetaDataElementsAsync(writer, comp);
            if (comp.HasResource())
            {
                await WriteXmlAsync(writer, comp.Resource);
            }
            await WriteXmlDefaultFormatAsync(writer, comp);
            await WriteXmlDefaultMergePropertiesAsync(writer, comp);
            await WriteXmlPromptAsync(writer, comp);
            await WriteXmlDialogFieldWidthsAsync(writer, comp);

            if (comp.UnknownXmlElements != null)
            {
                await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements);
            }

            // end element
            await WriteEndElementAsync(writer, true);
        }

        #endregion Date variable Write XML


        #region Date variable Read XML

        /// <summary>
        /// Reads the attributes of a "date" element. Anything other than the name or an attribute
        /// accepted by ApplyXmlAskAttribute is kept as unknown.
        /// </summary>
        private static void ReadXmlAttributes(XmlReader reader, DateVariable comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (!string.IsNullOrEmpty(reader.Prefix))
                    {
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                        continue;
                    }

                    if (reader.LocalName == CMPX_NAME)
                    {
                        comp.Name = reader.Value;
                    }
                    else if (ApplyXmlAskAttribute(comp, reader.LocalName, reader.Value)) { }
                    else
                    {
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                    }
                }
                while (reader.MoveToNextAttribute());
                // Returns the reader to the element node before the caller checks IsEmptyElement.
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Reads a "date" element in the date writer's child order. A self-closing element is
        /// skipped after its attributes are read.
        /// </summary>
        private static void ReadXml(XmlReader reader, DateVariable comp)
        {
            // Read the attributes.
            ReadXmlAttributes(reader, comp);
            if (reader.IsEmptyElement)
            {
                ReadToNextElement(reader);
                return;
            }

            // Read child elements.
            ReadToNextElement(reader);
            ReadXmlTitle(reader, comp);
            ReadXmlMetaDataElements(reader, comp);
            // The optional resource is read only when the current node is the resource element in
            // the component namespace.
            if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
            {
                ReadXml(reader, comp.Resource);
            }
            ReadXmlDefaultFormat(reader, comp);
            ReadXmlDefaultMergeProperties(reader, comp);
            ReadXmlPrompt(reader, comp);
            ReadXmlDialogFieldWidths(reader, comp);

            // Collects trailing foreign elements and stops at the first element in the component
            // namespace or at any non-element node.
            while (reader.ReadState == ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)
                comp.AddUnknownXmlElement(ReadUnknownElement(reader));

            // Read to the end of this variable.
            ReadEndElement(reader, NsPrefix, "date");
        }

        #endregion Date variable Read XML

        #endregion WriteXml

    }
}
