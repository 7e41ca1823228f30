/*
 * Writes and reads the small XML pieces that make up a serialized component or variable. These are
 * typed attributes, passed-through foreign attributes, raw unknown elements, the title and prompt,
 * creation and modification metadata, and a variable's ask settings, default format, default merge
 * settings and dialog widths. Nearly every writer has a synchronous and an async twin that emit
 * the same output in the same order. Writers omit values equal to their defaults, so the matching
 * readers leave a property unchanged when its element or attribute is absent. Each element reader
 * acts only when the reader sits on the matching prefixed element, reads unprefixed attributes
 * first, returns to the element node, and then reads the content.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Xml;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
    public static partial class ComponentXmlSerializer
    {
        #region Write support methods
        /// <summary>
        /// Writes an unqualified integer attribute; value.ToString() here uses the current culture,
        /// unlike the double overloads below, which pin the invariant culture.
        /// </summary>
        private static async Task WriteAttributeAsync(XmlWriter writer, string name, int value)
        {
            await writer.WriteAttributeStringAsync(null, name, null, value.ToString());
        }

        /// <summary>
        /// Formats with "g" under the invariant culture so the decimal separator is always a
        /// period; 2.5 is written as "2.5" even where the local culture would print "2,5".
        /// </summary>
        private static void WriteAttribute(XmlWriter writer, string name, double value)
        {
            writer.WriteAttributeString(null, name, null, value.ToString("g", CultureInfo.InvariantCulture));
        }

        private static async Task WriteAttributeAsync(XmlWriter writer, string name, double value)
        {
            await writer.WriteAttributeStringAsync(null, name, null, value.ToString("g", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Emits lowercase "true"/"false", the XML Schema boolean spelling, rather than
        /// bool.ToString(), which would give "True"/"False".
        /// </summary>
        private static void WriteAttribute(XmlWriter writer, string name, bool value)
        {
            writer.WriteAttributeString(null, name, null, value ? "true" : "false");
        }

        private static async Task WriteAttributeAsync(XmlWriter writer, string name, bool value)
        {
            await writer.WriteAttributeStringAsync(null, name, null, value ? "true" : "false");
        }

        /// <summary>
        /// Writes each attribute with its own prefix, local name and namespace URI rather than as
        /// an unqualified attribute; an empty sequence writes nothing.
        /// </summary>
        private static void WriteAttributes(XmlWriter writer, IEnumerable<UnknownXmlAttribute> attributes)
        {
            foreach (var attr in attributes)
            {
                writer.WriteAttributeString(attr.Prefix, attr.LocalName, attr.NamespaceUri, attr.Value);
            }
        }

        /// <summary>
        /// Awaits each write before starting the next, since an XmlWriter allows only one pending
        /// async operation at a time.
        /// </summary>
        private static async Task WriteAttributesAsync(XmlWriter writer, IEnumerable<UnknownXmlAttribute> attributes)
        {
            foreach (var attr in attributes)
            {
                await writer.WriteAttributeStringAsync(attr.Prefix, attr.LocalName, attr.NamespaceUri, attr.Value);
            }
        }

        /// <summary>
        /// Lays out raw unknown elements one per line: a line break first, then each element
        /// prefixed by indent tabs and followed by CRLF. With indent 2 and elements A and B the
        /// output is CRLF, two tabs, A, CRLF, two tabs, B, CRLF, one tab; the final indent - 1 tabs
        /// leave the line one level shallower for whatever the caller writes next. With indent 0 or
        /// 1 no trailing tabs are written.
        /// </summary>
        private static void WriteUnknownElements(XmlWriter writer, IEnumerable<string> elements, int indent = 0)
        {
            // WriteWhitespace throws ArgumentException on any non-whitespace character; the CRLF
            // and tab runs used here are all allowed.
            writer.WriteWhitespace("\r\n");
            foreach (var element in elements)
            {
                WriteUnknownElement(writer, element, indent);
            }

            if (indent > 1)
            {
                writer.WriteWhitespace(new string('\t', indent - 1));
            }
        }

        /// <summary>
        /// Same layout as WriteUnknownElements, awaiting each piece so the line breaks, tabs and
        /// markup stay in order.
        /// </summary>
        private static async Task WriteUnknownElementsAsync(XmlWriter writer, IEnumerable<string> elements, int indent = 0)
        {
            await writer.WriteWhitespaceAsync("\r\n");
            foreach (var element in elements)
            {
                await WriteUnknownElementAsync(writer, element, indent);
            }

            if (indent > 1)
            {
                await writer.WriteWhitespaceAsync(new string('\t', indent - 1));
            }
        }

        /// <summary>
        /// Closes the innermost open element; an element that received no content is closed with a
        /// self-closing tag.
        /// </summary>
        private static void WriteEndElement(XmlWriter writer, bool bIndent = true)
        {
            writer.WriteEndElement();
        }

        private static async Task WriteEndElementAsync(XmlWriter writer, bool bIndent = true)
        {
            await writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Writes text content inside the element already opened, not a new element; WriteString
        /// escapes characters such as &lt; and &amp;, so the reader gets the original text back.
        /// </summary>
        private static void WriteElementString(XmlWriter writer, string text, bool bIndent = true)
        {
            // write the string as promptText because when we do readStartElement; readContentAsString, it will clobber/move to the next element, which moves us up the XML, and we will not be able to get the proper namespace for the next node 
            writer.WriteString(text);
        }

        private static async Task WriteElementStringAsync(XmlWriter writer, string text, bool bIndent = true)
        {
            // write the string as promptText because when we do readStartElement; readContentAsString, it will clobber/move to the next element, which moves us up the XML, and we will not be able to get the proper namespace for the next node 
            await writer.WriteStringAsync(text);
        }

        // writes an element whose value is simple string data and whose attributes are always unqualified (namespace-less)
        private static void WriteSimpleElement(XmlWriter writer, string name, string value, bool bIndent)
        {
            // Open, text, close must run in this order, because the text lands inside the element
            // only while it is the innermost open one. Nothing here skips an empty value;
            // WriteXmlMetaDataElements makes that check before calling.
            WriteStartElement(writer, name);
            WriteElementString(writer, value, bIndent);
            WriteEndElement(writer, bIndent);
        }

        // writes an element whose value is simple string data and whose attributes are always unqualified (namespace-less)
        private static async Task WriteSimpleElementAsync(XmlWriter writer, string name, string value, bool bIndent)
        {
            // Each step is awaited before the next so the text is written only after the start tag
            // and before the end tag.
            await WriteStartElementAsync(writer, name);
            await WriteElementStringAsync(writer, value, bIndent);
            await WriteEndElementAsync(writer, bIndent);
        }

        #endregion

        #region Unknown content methods
        /// <summary>
        /// Writes value verbatim with no escaping or well-formedness check, so it must already be
        /// valid markup for the output to parse.
        /// </summary>
        private static void WriteUnknownElementContent(XmlWriter writer, string value)
        {
            writer.WriteRaw(value);
        }

        private static async Task WriteUnknownElementContentAsync(XmlWriter writer, string value)
        {
            await writer.WriteRawAsync(value);
        }

        /// <summary>
        /// Writes one raw element on its own line: indent tabs, the unescaped markup, then CRLF.
        /// Zero or a negative indent writes no leading tabs.
        /// </summary>
        private static void WriteUnknownElement(XmlWriter writer, string value, int indent = 0)
        {
            if (indent > 0)
            {
                writer.WriteWhitespace(new string('\t', indent));
            }

            writer.WriteRaw(value);
            writer.WriteWhitespace("\r\n");
        }

        private static async Task WriteUnknownElementAsync(XmlWriter writer, string value, int indent = 0)
        {
            if (indent > 0)
            {
                await writer.WriteWhitespaceAsync(new string('\t', indent));
            }

            await writer.WriteRawAsync(value);
            await writer.WriteWhitespaceAsync("\r\n");
        }
        #endregion

        #region ask attribute support methods
        /// <summary>
        /// Writes only the ask settings that differ from their defaults: each boolean attribute
        /// appears only when its flag is false, so absence means true. A variable with every flag
        /// true and AutoInterviewAction.Default adds no attributes at all. Must run while the
        /// variable's start element is open and before any content, since XmlWriter rejects
        /// attributes after content.
        /// </summary>
        private static void WriteXmlAskAttributes(XmlWriter writer, Variable variable)
        {
            // Write askAskAutomatically attribute
            if (!variable.AskAutomatically)
            {
                WriteAttribute(writer, "askAutomatically", false);
            }

            if (!variable.SaveAnswer)
            {
                WriteAttribute(writer, CMPX_VAR_SAVEANS, false);
            }

            // Write warnIfUnanswered attribute
            if (!variable.WarnIfUnanswered)
            {
                WriteAttribute(writer, CMPX_VAR_WARNIFUNANS, false);
            }

            // Write autoInterviewAction attribute
            if (variable.AutoInterviewAction != AutoInterviewAction.Default)
            {
                // Ignore is written with the CMPX_VAR_SHOW constant; ApplyXmlAskAttribute maps
                // that constant back to Ignore. An action value not listed in the cases falls
                // through and writes no attribute.
                switch (variable.AutoInterviewAction)
                {
                    case AutoInterviewAction.Hide:
                        WriteAttribute(writer, CMPX_VAR_AUTOINTVW, CMPX_VAR_HIDE);
                        break;
                    case AutoInterviewAction.Ignore:
                        WriteAttribute(writer, CMPX_VAR_AUTOINTVW, CMPX_VAR_SHOW);
                        break;
                    case AutoInterviewAction.Gray:
                        WriteAttribute(writer, CMPX_VAR_AUTOINTVW, CMPX_VAR_GRAY);
                        break;
                }
            }
        }

        /// <summary>
        /// Async twin of WriteXmlAskAttributes; emits the same attributes in the same order.
        /// </summary>
        private static async Task WriteXmlAskAttributesAsync(XmlWriter writer, Variable variable)
        {
            // Write askAskAutomatically attribute
            if (!variable.AskAutomatically)
            {
                await WriteAttributeAsync(writer, "askAutomatically", false);
            }

            if (!variable.SaveAnswer)
            {
                await WriteAttributeAsync(writer, CMPX_VAR_SAVEANS, false);
            }

            // Write warnIfUnanswered attribute
            if (!variable.WarnIfUnanswered)
            {
                await WriteAttributeAsync(writer, CMPX_VAR_WARNIFUNANS, false);
            }

            // Write autoInterviewAction attribute
            if (variable.AutoInterviewAction != AutoInterviewAction.Default)
            {
                switch (variable.AutoInterviewAction)
                {
                    case AutoInterviewAction.Hide:
                        await WriteAttributeAsync(writer, CMPX_VAR_AUTOINTVW, CMPX_VAR_HIDE);
                        break;
                    case AutoInterviewAction.Ignore:
                        await WriteAttributeAsync(writer, CMPX_VAR_AUTOINTVW, CMPX_VAR_SHOW);
                        break;
                    case AutoInterviewAction.Gray:
                        await WriteAttributeAsync(writer, CMPX_VAR_AUTOINTVW, CMPX_VAR_GRAY);
                        break;
                }
            }
        }

        /// <summary>
        /// returns true if the name argument was understood
        /// </summary>
        private static bool ApplyXmlAskAttribute(Variable variable, string name, string value)
        {
            // Read askAutomatically attribute
            if (name == "askAutomatically")
            {
                // StrToBool gets true as its second argument here, where the title and prompt
                // readers pass false; the writer only ever emits false for these flags.
                variable.AskAutomatically = Util.StrToBool(value, true);
            }
            // Read saveAnswer attribute
            else if (name == CMPX_VAR_SAVEANS)
            {
                variable.SaveAnswer = Util.StrToBool(value, true);
            }

            // Read warnIfUnanswered attribute
            else if (name == CMPX_VAR_WARNIFUNANS)
            {
                variable.WarnIfUnanswered = Util.StrToBool(value, true);
            }
            // Read autoInterviewAction attribute
            else if (name == CMPX_VAR_AUTOINTVW)
            {
                // Any value other than the three known constants, including an empty string, sets
                // the action to Default rather than keeping the old value.
                variable.AutoInterviewAction =
                    value == CMPX_VAR_HIDE ? AutoInterviewAction.Hide :
                    value == CMPX_VAR_SHOW ? AutoInterviewAction.Ignore :
                    value == CMPX_VAR_GRAY ? AutoInterviewAction.Gray :
                    AutoInterviewAction.Default;
            }
            else 
            {
                // Names are matched by exact, case-sensitive equality; an unrecognized name
                // changes nothing on the variable and reports false.
                return false;
            }

            return true;
        }
        #endregion

        #region Write Component support methods
        /// <summary>
        /// Writes the title element when there is title text or the title is automatic, so an
        /// automatic title with no text still records the flag as an attribute-only element. The
        /// auto attribute is written before the text, since XmlWriter rejects attributes once
        /// element content has started.
        /// </summary>
        private static void WriteXmlTitle(XmlWriter writer, Component comp)
        {
            string title = comp.Title;
            bool bAuto = comp.IsAutoTitle;
            if (!string.IsNullOrEmpty(title) || bAuto)
            {
                WriteStartElement(writer, CMPX_TITLE);
                if (bAuto)
                {
                    WriteAttribute(writer, "auto", true);
                }
                if (!string.IsNullOrEmpty(title))
                {
                    WriteElementString(writer, title, false);
                }
                WriteEndElement(writer, false);
            }
        }

        /// <summary>
        /// Async twin of WriteXmlTitle with identical output.
        /// </summary>
        private static async Task WriteXmlTitleAsync(XmlWriter writer, Component comp)
        {
            string title = comp.Title;
            bool bAuto = comp.IsAutoTitle;
            if (!string.IsNullOrEmpty(title) || bAuto)
            {
                await WriteStartElementAsync(writer, CMPX_TITLE);
                if (bAuto)
                {
                    await WriteAttributeAsync(writer, "auto", true);
                }
                if (!string.IsNullOrEmpty(title))
                {
                    await WriteElementStringAsync(writer, title, false);
                }
                await WriteEndElementAsync(writer, false);
            }
        }

        /// <summary>
        /// Sets IsAutoTitle only from an unprefixed auto attribute; all other attributes are
        /// skipped. An element without that attribute leaves IsAutoTitle unchanged.
        /// </summary>
        private static void ReadXmlTitleAttributes(XmlReader reader, Component comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    // Because we are using foreign attributes for mac to hold the creation, modification, etc dates, we need to make sure that this is only EvmeDex attributes.
                    if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == "auto")
                    {
                        comp.IsAutoTitle = Util.StrToBool(reader.Value, false);
                    }
                } while (reader.MoveToNextAttribute());

                // Returns from the attribute nodes to the element node, so the content read that
                // follows starts from the element rather than from the last attribute.
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Acts only when the reader is on the title element in the serializer's prefix; otherwise
        /// neither the component nor the reader position changes, so the caller can try other
        /// element readers at the same spot. Attributes are read first, while the reader is still
        /// on the start element.
        /// </summary>
        private static void ReadXmlTitle(XmlReader reader, Component comp)
        {
            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_TITLE)
            {
                ReadXmlTitleAttributes(reader, comp);
                // Stores the content in InternalTitle after passing it through Util.EnforceCRLF.
                comp.InternalTitle = Util.EnforceCRLF(ReadElementContent(reader));
            }
        }

        /// <summary>
        /// Attribute reading stays synchronous in this async twin because XmlReader has no async
        /// form of attribute navigation.
        /// </summary>
        private static async Task ReadXmlTitleAsync(XmlReader reader, Component comp)
        {
            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_TITLE)
            {
                ReadXmlTitleAttributes(reader, comp);
                comp.InternalTitle = Util.EnforceCRLF(await ReadElementContentAsync(reader));
            }
        }

        /// <summary>
        /// Writes up to five simple elements in a fixed order: creation date, created by,
        /// modification date, modified by, annotation. Dates are skipped when null and strings when
        /// null or empty, so a component with only an annotation writes one element. Dates are
        /// formatted with Util.DateToXmlDateString and read back with Util.DateFromXmlDateString.
        /// </summary>
        private static void WriteXmlMetaDataElements(XmlWriter writer, Component comp)
        {
            if (comp.CreationDate != null)
            {
                WriteSimpleElement(writer, CMPX_CMP_CREATEDATE, Util.DateToXmlDateString(comp.CreationDate), false);
            }

            if (!string.IsNullOrEmpty(comp.CreatedBy))
            {
                WriteSimpleElement(writer, CMPX_CMP_CREATEDBY, comp.CreatedBy, false);
            }

            if (comp.ModificationDate != null)
            {
                WriteSimpleElement(writer, CMPX_CMP_MODDATE, Util.DateToXmlDateString(comp.ModificationDate), false);
            }

            if (!string.IsNullOrEmpty(comp.ModifiedBy))
            {
                WriteSimpleElement(writer, CMPX_CMP_MODBY, comp.ModifiedBy, false);
            }

            if (!string.IsNullOrEmpty(comp.Annotation))
            {
                WriteSimpleElement(writer, CMPX_CMP_ANNOTATION, comp.Annotation, false);
            }
        }

        /// <summary>
        /// Async twin of WriteXmlMetaDataElements, same elements in the same order.
        /// </summary>
        private static async Task WriteXmlMetaDataElementsAsync(XmlWriter writer, Component comp)
        {
            if (comp.CreationDate != null)
            {
                await WriteSimpleElementAsync(writer, CMPX_CMP_CREATEDATE, Util.DateToXmlDateString(comp.CreationDate), false);
            }

            if (!string.IsNullOrEmpty(comp.CreatedBy))
            {
                await WriteSimpleElementAsync(writer, CMPX_CMP_CREATEDBY, comp.CreatedBy, false);
            }

            if (comp.ModificationDate != null)
            {
                await WriteSimpleElementAsync(writer, CMPX_CMP_MODDATE, Util.DateToXmlDateString(comp.ModificationDate), false);
            }

            if (!string.IsNullOrEmpty(comp.ModifiedBy))
            {
                await WriteSimpleElementAsync(writer, CMPX_CMP_MODBY, comp.ModifiedBy, false);
            }

            if (!string.IsNullOrEmpty(comp.Annotation))
            {
                await WriteSimpleElementAsync(writer, CMPX_CMP_ANNOTATION, comp.Annotation, false);
            }
        }

        /// <summary>
        /// Tests the five names in the same order the writer uses, with separate ifs rather than
        /// else-if, so if reading one element leaves the reader on the next metadata element, that
        /// one is taken in the same call. A node that matches none of the names leaves the
        /// component untouched. The annotation goes through Util.EnforceCRLF; the author names are
        /// stored as read.
        /// </summary>
        private static void ReadXmlMetaDataElements(XmlReader reader, Component comp)
        {
            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_CMP_CREATEDATE)
            {
                comp.CreationDate = Util.DateFromXmlDateString(ReadElementContent(reader));
            }

            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_CMP_CREATEDBY)
            {
                comp.CreatedBy = ReadElementContent(reader);
            }

            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_CMP_MODDATE)
            {
                comp.ModificationDate = Util.DateFromXmlDateString(ReadElementContent(reader));
            }

            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_CMP_MODBY)
            {
                comp.ModifiedBy = ReadElementContent(reader);
            }

            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_CMP_ANNOTATION)
            {
                comp.Annotation = Util.EnforceCRLF(ReadElementContent(reader));
            }
        }

        /// <summary>
        /// Async twin of ReadXmlMetaDataElements with the same order of checks.
        /// </summary>
        private static async Task ReadXmlMetaDataElementsAsync(XmlReader reader, Component comp)
        {
            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_CMP_CREATEDATE)
            {
                comp.CreationDate = Util.DateFromXmlDateString(await ReadElementContentAsync(reader));
            }

            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_CMP_CREATEDBY)
            {
                comp.CreatedBy = await ReadElementContentAsync(reader);
            }

            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_CMP_MODDATE)
            {
                comp.ModificationDate = Util.DateFromXmlDateString(await ReadElementContentAsync(reader));
            }

            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_CMP_MODBY)
            {
                comp.ModifiedBy = await ReadElementContentAsync(reader);
            }

            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_CMP_ANNOTATION)
            {
                comp.Annotation = Util.EnforceCRLF(await ReadElementContentAsync(reader));
            }
        }
        #endregion

        #region Write Variable support methods
        /// <summary>
        /// A trailing asterisk in DefFormat is carried as the nonbreaking attribute instead of as
        /// text. Example: "MM/dd/yyyy*" writes the attribute true and text "MM/dd/yyyy"; "*" alone
        /// writes an element with only the attribute; "x**" strips one asterisk and writes text
        /// "x*" with the attribute. A null or empty DefFormat writes nothing, which also keeps the
        /// last-character index in range.
        /// </summary>
        private static void WriteXmlDefaultFormat(XmlWriter writer, Variable comp)
        {
            if (!string.IsNullOrEmpty(comp.DefFormat))
            {
                string sFormat = comp.DefFormat;
                // We use an asterisk at the end of the default format to indicate nonbreaking
                bool bNonBreaking = (sFormat[sFormat.Length - 1] == '*');
                if (bNonBreaking)
                {
                    sFormat = sFormat.Substring(0, sFormat.Length - 1);
                }

                if (bNonBreaking || !string.IsNullOrEmpty(sFormat))
                {
                    WriteStartElement(writer, CMPX_VAR_DEFFORMAT);
                    if (bNonBreaking)
                    {
                        WriteAttribute(writer, CMPX_VAR_NONBREAK, true);
                    }
                    if (!string.IsNullOrEmpty(sFormat))
                    {
                        WriteElementString(writer, sFormat, false);
                    }
                    WriteEndElement(writer, false);
                }
            }
        }

        /// <summary>
        /// Async twin of WriteXmlDefaultFormat with the same asterisk handling.
        /// </summary>
        private static async Task WriteXmlDefaultFormatAsync(XmlWriter writer, Variable comp)
        {
            if (!string.IsNullOrEmpty(comp.DefFormat))
            {
                string sFormat = comp.DefFormat;
                // We use an asterisk at the end of the default format to indicate nonbreaking
                bool bNonBreaking = (sFormat[sFormat.Length - 1] == '*');
                if (bNonBreaking)
                {
                    sFormat = sFormat.Substring(0, sFormat.Length - 1);
                }

                if (bNonBreaking || !string.IsNullOrEmpty(sFormat))
                {
                    await WriteStartElementAsync(writer, CMPX_VAR_DEFFORMAT);
                    if (bNonBreaking)
                    {
                        await WriteAttributeAsync(writer, CMPX_VAR_NONBREAK, true);
                    }
                    if (!string.IsNullOrEmpty(sFormat))
                    {
                        await WriteElementStringAsync(writer, sFormat, false);
                    }
                    await WriteEndElementAsync(writer, false);
                }
            }
        }

        /// <summary>
        /// Reports through the out parameter whether an unprefixed nonbreaking attribute reads as
        /// true; the result is false when the element has no attributes or none with that name.
        /// </summary>
        private static void ReadXmlDefaultFormatAttributes(XmlReader reader, Variable comp, out bool bNonBreaking)
        {
            bNonBreaking = false;
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    // Because we are using foreign attributes for mac to hold the creation, modification, etc dates, we need to make sure that this is only EvmeDex attributes.
                    if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_VAR_NONBREAK)
                    {
                        bNonBreaking = Util.StrToBool(reader.Value, false);
                    }
                } while (reader.MoveToNextAttribute());
                // Back to the element node so the content read that follows starts from the
                // element.
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Rebuilds DefFormat by re-appending "*" when the nonbreaking attribute is true, so text
        /// "MM/dd/yyyy" with the attribute becomes "MM/dd/yyyy*" again. When the reader is not on
        /// the default-format element, DefFormat keeps its current value.
        /// </summary>
        private static void ReadXmlDefaultFormat(XmlReader reader, Variable comp)
        {
            string tmpFormat = string.Empty;
            // Read the default format
            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_VAR_DEFFORMAT)
            {
                bool bNonbreaking;
                ReadXmlDefaultFormatAttributes(reader, comp, out bNonbreaking);
                tmpFormat = ReadElementContent(reader);
                if (bNonbreaking)
                {
                    tmpFormat += "*";
                }
                comp.DefFormat = tmpFormat;
            }
        }

        /// <summary>
        /// Async twin of ReadXmlDefaultFormat.
        /// </summary>
        private static async Task ReadXmlDefaultFormatAsync(XmlReader reader, Variable comp)
        {
            string tmpFormat = string.Empty;
            // Read the default format
            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_VAR_DEFFORMAT)
            {
                bool bNonBreaking;
                ReadXmlDefaultFormatAttributes(reader, comp, out bNonBreaking);
                tmpFormat = await ReadElementContentAsync(reader);
                if (bNonBreaking)
                {
                    tmpFormat += "*";
                }
                comp.DefFormat = tmpFormat;
            }
        }

        /// <summary>
        /// Writes the default-merge element only when at least one setting differs from its
        /// default: unanswered text present, width above zero, alignment other than Left, or a fill
        /// character that is neither NUL nor space. All settings go into attributes and the element
        /// gets no content. Any alignment other than Left is written as "right".
        /// </summary>
        private static void WriteXmlDefaultMergeProperties(XmlWriter writer, Variable comp)
        {
            string defUnansText = comp.DefUnansText;
            int lDefFieldWidth = comp.DefFieldWidth;
            MergeAlignment lDefFieldAlign = comp.DefAlignment;

            char chDefFillChar = comp.DefFillChar;

            if (!string.IsNullOrEmpty(defUnansText)
                || lDefFieldWidth > 0
                || lDefFieldAlign != MergeAlignment.Left
                || (chDefFillChar != '\0' && chDefFillChar != ' '))
            {
                WriteStartElement(writer, CMPX_VAR_DEFMERGE);
                if (lDefFieldWidth > 0)
                {
                    WriteAttribute(writer, "width", lDefFieldWidth);
                }
                if (lDefFieldAlign != MergeAlignment.Left)
                {
                    WriteAttribute(writer, CMPX_VAR_ALIGN, "right");
                }
                // NUL and space both count as no fill, so neither is written; the reader turns an
                // empty fill value into a space, never NUL.
                if (chDefFillChar != '\0' && chDefFillChar != ' ')
                {
                    WriteAttribute(writer, CMPX_VAR_FILL, chDefFillChar);
                }
                if (!string.IsNullOrEmpty(defUnansText))
                {
                    WriteAttribute(writer, CMPX_VAR_UNANS, defUnansText);
                }
                WriteEndElement(writer);
            }
        }

        /// <summary>
        /// Async twin of WriteXmlDefaultMergeProperties with the same conditions and attribute
        /// order.
        /// </summary>
        private static async Task WriteXmlDefaultMergePropertiesAsync(XmlWriter writer, Variable comp)
        {
            string defUnansText = comp.DefUnansText;
            int lDefFieldWidth = comp.DefFieldWidth;
            MergeAlignment lDefFieldAlign = comp.DefAlignment;

            char chDefFillChar = comp.DefFillChar;

            if (!string.IsNullOrEmpty(defUnansText)
                || lDefFieldWidth > 0
                || lDefFieldAlign != MergeAlignment.Left
                || (chDefFillChar != '\0' && chDefFillChar != ' '))
            {
                await WriteStartElementAsync(writer, CMPX_VAR_DEFMERGE);
                if (lDefFieldWidth > 0)
                {
                    await WriteAttributeAsync(writer, "width", lDefFieldWidth);
                }
                if (lDefFieldAlign != MergeAlignment.Left)
                {
                    await WriteAttributeAsync(writer, CMPX_VAR_ALIGN, "right");
                }
                if (chDefFillChar != '\0' && chDefFillChar != ' ')
                {
                    await WriteAttributeAsync(writer, CMPX_VAR_FILL, chDefFillChar);
                }
                if (!string.IsNullOrEmpty(defUnansText))
                {
                    await WriteAttributeAsync(writer, CMPX_VAR_UNANS, defUnansText);
                }
                await WriteEndElementAsync(writer);
            }
        }

        /// <summary>
        /// Each recognized unprefixed attribute sets one property, and properties with no attribute
        /// keep their current values. Width goes through Util.StrToInt with 0 as the second
        /// argument; alignment is Right only for the exact string "right" and Left for anything
        /// else; fill keeps only the first character, so "ab" gives 'a'; unanswered text is stored
        /// as read.
        /// </summary>
        private static void ReadXmlDefaultMergePropertiesAttributes(XmlReader reader, Variable comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    // Because we are using foreign attributes for mac to hold the creation, modification, etc dates, we need to make sure that this is only EvmeDex attributes.
                    if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == "width")
                    {
                        comp.DefFieldWidth = Util.StrToInt(reader.Value, 0);
                    }
                    else if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_VAR_ALIGN)
                    {
                        // Read the alignment
                        comp.DefAlignment = reader.Value == "right" ? MergeAlignment.Right : MergeAlignment.Left;
                    }
                    else if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_VAR_FILL)
                    {
                        comp.DefFillChar = (reader.Value.Length > 0) ? reader.Value[0] : ' ';
                    }
                    else if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_VAR_UNANS)
                    {
                        comp.DefUnansText = reader.Value;
                    }
                } while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Settings come from attributes only; ReadToNextElement then moves past the element, which
        /// the writer leaves without content.
        /// </summary>
        private static void ReadXmlDefaultMergeProperties(XmlReader reader, Variable comp)
        {
            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_VAR_DEFMERGE)
            {
                ReadXmlDefaultMergePropertiesAttributes(reader, comp);
                ReadToNextElement(reader);
            }
        }

        private static async Task ReadXmlDefaultMergePropertiesAsync(XmlReader reader, Variable comp)
        {
            if (reader.Prefix == NsPrefix
                && reader.LocalName == CMPX_VAR_DEFMERGE)
            {
                ReadXmlDefaultMergePropertiesAttributes(reader, comp);
                await ReadToNextElementAsync(reader);
            }
        }

        /// <summary>
        /// Same pattern as the title: the prompt element appears when the prompt is automatic or
        /// has text, with the auto attribute written before any text.
        /// </summary>
        private static void WriteXmlPrompt(XmlWriter writer, Variable comp)
        {
            if (comp.IsAutoPrompt || !string.IsNullOrEmpty(comp.Prompt))
            {
                WriteStartElement(writer, "prompt");
                if (comp.IsAutoPrompt)
                {
                    WriteAttribute(writer, "auto", true);
                }
                if (!string.IsNullOrEmpty(comp.Prompt))
                {
                    WriteElementString(writer, comp.Prompt, false);
                }
                WriteEndElement(writer, false);
            }
        }

        /// <summary>
        /// Async twin of WriteXmlPrompt.
        /// </summary>
        private static async Task WriteXmlPromptAsync(XmlWriter writer, Variable comp)
        {
            if (comp.IsAutoPrompt || !string.IsNullOrEmpty(comp.Prompt))
            {
                await WriteStartElementAsync(writer, "prompt");
                if (comp.IsAutoPrompt)
                {
                    await WriteAttributeAsync(writer, "auto", true);
                }
                if (!string.IsNullOrEmpty(comp.Prompt))
                {
                    await WriteElementStringAsync(writer, comp.Prompt, false);
                }
                await WriteEndElementAsync(writer, false);
            }
        }

        /// <summary>
        /// Sets IsAutoPrompt only from an unprefixed auto attribute; other attributes are ignored
        /// and a missing one leaves the flag unchanged.
        /// </summary>
        private static void ReadXmlPromptAttributes(XmlReader reader, Variable comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    // Because we are using foreign attributes for mac to hold the creation, modification, etc dates, we need to make sure that this is only EvmeDex attributes.
                    if (string.IsNullOrEmpty(reader.Prefix) && reader.LocalName == "auto")
                    {
                        comp.IsAutoPrompt = Util.StrToBool(reader.Value, false);
                    }
                } while (reader.MoveToNextAttribute());

                // Back to the element node before the prompt text is read.
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Acts only on the prefixed prompt element and stores the content, after Util.EnforceCRLF,
        /// in InternalPrompt; any other node leaves the variable untouched.
        /// </summary>
        private static void ReadXmlPrompt(XmlReader reader, Variable comp)
        {
            if (reader.Prefix == NsPrefix
                && reader.LocalName == "prompt")
            {
                ReadXmlPromptAttributes(reader, comp);
                comp.InternalPrompt = Util.EnforceCRLF(ReadElementContent(reader));
            }
        }

        /// <summary>
        /// Async twin; attribute reading stays synchronous for the same reason as in
        /// ReadXmlTitleAsync.
        /// </summary>
        private static async Task ReadXmlPromptAsync(XmlReader reader, Variable comp)
        {
            if (reader.Prefix == NsPrefix
                && reader.LocalName == "prompt")
            {
                ReadXmlPromptAttributes(reader, comp);
                comp.InternalPrompt = Util.EnforceCRLF(await ReadElementContentAsync(reader));
            }
        }

        // does field width and column width
        private static void WriteXmlDialogFieldWidths(XmlWriter writer, Variable comp)
        {
            // FieldWidthValue and ColumnWidthValue are each written only when nonzero. For the
            // field width, a negative value's meaning depends on CompType: text, date, true/false
            // and image variables write calculated for any value at or below -1, number variables
            // write full for those values, and multiple-choice variables write full for -1 and
            // calculated for -2. Values 1 to 200 write the exact type plus the width, so 40 gives
            // exact with width 40.
            int nMaxSSWidth = comp.ColumnWidthValue;
            int nMaxWidth = comp.FieldWidthValue;

            bool bWriteMaxSS = (nMaxSSWidth != 0);
            if (nMaxWidth != 0)
            {
                WriteStartElement(writer, CMPX_VAR_FIELDWIDTH);

                // A value above 200, a multiple-choice value below -2, or a CompType with no case
                // still produces the field-width element, but with no attributes.
                switch (comp.CompType)
                {
                    case CompType.textVarType:
                    case CompType.dateVarType:
                    case CompType.trueFalseVarType:
                    case CompType.imageVarType:
                        if (nMaxWidth == 0) // Width 
                        {
                            WriteAttribute(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_FULL);
                        }
                        else if (nMaxWidth <= -1) // Calculated
                        {
                            WriteAttribute(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_CALCULATED);
                        }
                        else if (nMaxWidth > 0 && nMaxWidth <= 200) // Exact
                        {
                            WriteAttribute(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_EXACT);
                            WriteAttribute(writer, CMPX_VAR_EXACTWIDTH, nMaxWidth);
                        }
                        break;

                    case CompType.numberVarType:
                        if (nMaxWidth <= -1) // Width 
                        {
                            WriteAttribute(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_FULL);
                        }
                        else if (nMaxWidth == 0) // Calculated
                        {
                            WriteAttribute(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_CALCULATED);
                        }
                        else if (nMaxWidth > 0 && nMaxWidth <= 200) // Exact
                        {
                            WriteAttribute(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_EXACT);
                            WriteAttribute(writer, CMPX_VAR_EXACTWIDTH, nMaxWidth);
                        }
                        break;

                    case CompType.multChoiceVarType:
                        if (nMaxWidth == 0) // Default
                        {
                            WriteAttribute(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_DEFAULT);
                        }
                        else if (nMaxWidth == -1) // Full
                        {
                            WriteAttribute(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_FULL);
                        }
                        else if (nMaxWidth == -2) // Calculated
                        {
                            WriteAttribute(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_CALCULATED);
                        }
                        else if (nMaxWidth > 0 && nMaxWidth <= 200) // Exact
                        {
                            WriteAttribute(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_EXACT);
                            WriteAttribute(writer, CMPX_VAR_EXACTWIDTH, nMaxWidth);
                        }
                        break;
                }

                WriteEndElement(writer, true);
            }

            // The column-width element follows the field-width element. A value from 1 to 200
            // writes the minimum type with that value as the minimum width, so 80 gives minimum
            // and 80; a negative value or one above 200 gives an element with no attributes.
            if (bWriteMaxSS)
            {
                WriteStartElement(writer, CMPX_VAR_COLWIDTH);

                if (nMaxSSWidth == 0)
                {
                    WriteAttribute(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_CALCULATED);
                }
                else if (nMaxSSWidth > 0 && nMaxSSWidth <= 200) // Minimum Width
                {
                    WriteAttribute(writer, CMPX_VAR_WIDTHTYPE, "minimum");
                    WriteAttribute(writer, CMPX_VAR_MINWIDTH, nMaxSSWidth);
                }

                WriteEndElement(writer, true);
            }
        }

        /// <summary>
        /// Async twin of WriteXmlDialogFieldWidths with the same value mapping and the same element
        /// order.
        /// </summary>
        private static async Task WriteXmlDialogFieldWidthsAsync(XmlWriter writer, Variable comp)
        {
            int nMaxSSWidth = comp.ColumnWidthValue;
            int nMaxWidth = comp.FieldWidthValue;

            bool bWriteMaxSS = (nMaxSSWidth != 0);
            if (nMaxWidth != 0)
            {
                WriteStartElement(writer, CMPX_VAR_FIELDWIDTH);

                switch (comp.CompType)
                {
                    case CompType.textVarType:
                    case CompType.dateVarType:
                    case CompType.trueFalseVarType:
                    case CompType.imageVarType:
                        if (nMaxWidth == 0) // Width 
                        {
                            await WriteAttributeAsync(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_FULL);
                        }
                        else if (nMaxWidth <= -1) // Calculated
                        {
                            await WriteAttributeAsync(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_CALCULATED);
                        }
                        else if (nMaxWidth > 0 && nMaxWidth <= 200) // Exact
                        {
                            await WriteAttributeAsync(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_EXACT);
                            await WriteAttributeAsync(writer, CMPX_VAR_EXACTWIDTH, nMaxWidth);
                        }
                        break;

                    case CompType.numberVarType:
                        if (nMaxWidth <= -1) // Width 
                        {
                            await WriteAttributeAsync(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_FULL);
                        }
                        else if (nMaxWidth == 0) // Calculated
                        {
                            await WriteAttributeAsync(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_CALCULATED);
                        }
                        else if (nMaxWidth > 0 && nMaxWidth <= 200) // Exact
                        {
                            await WriteAttributeAsync(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_EXACT);
                            await WriteAttributeAsync(writer, CMPX_VAR_EXACTWIDTH, nMaxWidth);
                        }
                        break;

                    case CompType.multChoiceVarType:
                        if (nMaxWidth == 0) // Default
                        {
                            await WriteAttributeAsync(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_DEFAULT);
                        }
                        else if (nMaxWidth == -1) // Full
                        {
                            await WriteAttributeAsync(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_FULL);
                        }
                        else if (nMaxWidth == -2) // Calculated
                        {
                            await WriteAttributeAsync(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_CALCULATED);
                        }
                        else if (nMaxWidth > 0 && nMaxWidth <= 200) // Exact
                        {
                            await WriteAttributeAsync(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_EXACT);
                            await WriteAttributeAsync(writer, CMPX_VAR_EXACTWIDTH, nMaxWidth);
                        }
                        break;
                }

                WriteEndElement(writer, true);
            }

            if (bWriteMaxSS)
            {
                await WriteStartElementAsync(writer, CMPX_VAR_COLWIDTH);

                if (nMaxSSWidth == 0)
                {
                    await WriteAttributeAsync(writer, CMPX_VAR_WIDTHTYPE, CMPX_VAR_CALCULATED);
                }
                else if (nMaxSSWidth > 0 && nMaxSSWidth <= 200) // Minimum Width
                {
                    await WriteAttributeAsync(writer, CMPX_VAR_WIDTHTYPE, "minimum");
                    await WriteAttributeAsync(writer, CMPX_VAR_MINWIDTH, nMaxSSWidth);
                }

                await WriteEndElementAsync(writer, true);
            }
        }
        #endregion
    }
}
