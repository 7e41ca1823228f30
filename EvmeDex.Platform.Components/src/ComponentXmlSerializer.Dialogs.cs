/*
 * Serializes dialog-related components to and from XML: text validation patterns, dialogs with
 * their repeat style, items, selection group and prompt position, single preferences, and the body
 * of a GroupFormat element. Most component types have a synchronous and an asynchronous path that
 * emit or consume the same elements in the same order. Each reader starts on the component's start
 * tag, reads its attributes, then walks forward through the children, testing for each known
 * section once in the writer's order. It then collects elements with a foreign prefix as unknown
 * and consumes the closing tag. Writers leave out attributes that hold their default value, so on
 * reading, an absent attribute leaves the property as the component already held it.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System;
using System.Threading.Tasks;
using System.Xml;

namespace EvmeDex.Platform.Components
{
    public static partial class ComponentXmlSerializer
    {
        /// <summary>
        /// Reads a GroupFormat element from its start tag: attributes, then for a non-empty element
        /// the title, metadata, any elements outside NsPrefix as unknown, and finally the
        /// CMPX_LIFMT end tag. An empty element is only stepped past, so the component keeps
        /// whatever attribute reading set and nothing else.
        /// </summary>
        static async Task ReadXmlAsync(XmlReader reader, GroupFormat comp)
        {
            // Attributes must be read while the reader sits on the start tag; the attribute
            // helpers end with MoveToElement, so the IsEmptyElement test that follows still sees
            // the element itself.
            ReadXmlAttributes(reader, comp);
            // A self-closing element has no children and no end tag, so the title, unknown-element
            // and end-tag steps below would misread the following sibling; advancing to the next
            // element is all that is needed.
            if (reader.IsEmptyElement)
            {
                await ReadToNextElementAsync(reader);
                return;
            }

            // Moves off the start tag so the title and metadata readers begin at the first child.
            await ReadToNextElementAsync(reader);
            await ReadXmlTitleAsync(reader, comp);
            await ReadXmlMetaDataElementsAsync(reader, comp);

            // Collects elements outside the component prefix as unknown. The loop stops at the
            // closing tag, which is not an Element node, at the next element in NsPrefix, or when
            // the reader leaves the Interactive state at end of input or after an error.
            while (reader.ReadState == ReadState.Interactive
            && (reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix))
            {
                comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
            }
            await ReadEndElementAsync(reader, NsPrefix, CMPX_LIFMT);
        }

        /// <summary>
        /// Writes a TextValidation as a CMPX_PATTERN element holding its name attribute, title,
        /// metadata and any unknown child elements kept from an earlier read.
        /// </summary>
        static void WriteXml(XmlWriter writer, TextValidation comp, SaveAsVersion saveAsVersion)
        {
            WriteStartElement(writer, CMPX_PATTERN);
            WriteAttribute(writer, CMPX_NAME, comp.Name);
            WriteXmlTitle(writer, comp);
            WriteXmlMetaDataElements(writer, comp);
            // The unknown-element list can be null, in which case no unknown elements are written.
            if (comp.UnknownXmlElements != null)
                WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
            WriteEndElement(writer);
        }

        /// <summary>
        /// Asynchronous twin of the writer above; it emits the same elements in the same order,
        /// awaiting each write.
        /// </summary>
        static async Task WriteXmlAsync(XmlWriter writer, TextValidation comp, SaveAsVersion saveAsVersion)
        {
            await WriteStartElementAsync(writer, CMPX_PATTERN);
            await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
            await WriteXmlTitleAsync(writer, comp);
            await WriteXmlMetaDataElementsAsync(writer, comp);
            if (comp.UnknownXmlElements != null)
                await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
            await WriteEndElementAsync(writer);
        }


        // read common attributes for all patterns
        static void ReadXmlAttributes(XmlReader reader, TextValidation comp)
        {
            // Walks every attribute of the current element. An unprefixed CMPX_NAME sets the name,
            // and any other attribute, prefixed or not, is stored as unknown with its prefix,
            // local name, namespace URI and value.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (!string.IsNullOrEmpty(reader.Prefix)) // everything we recognize has no prefix
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                    else if (reader.LocalName == CMPX_NAME)
                        comp.Name = reader.Value;
                    else
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                }
                while (reader.MoveToNextAttribute());
                // Returns the reader from the last attribute to the element node; callers test
                // IsEmptyElement and advance from the element, which would not work while the
                // reader is still positioned on an attribute.
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Synchronous read of a CMPX_PATTERN element, following the same sequence as the
        /// GroupFormat reader and ending on the CMPX_PATTERN end tag.
        /// </summary>
        static void ReadXml(XmlReader reader, TextValidation comp)
        {
            ReadXmlAttributes(reader, comp);
            if (reader.IsEmptyElement)
            {
                ReadToNextElement(reader);
                return;
            }

            // Advances past the start tag so the title and metadata readers start at the first
            // child.
            ReadToNextElement(reader);
            ReadXmlTitle(reader, comp);
            ReadXmlMetaDataElements(reader, comp);

            while (reader.ReadState == ReadState.Interactive
            && (reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix))
            {
                comp.AddUnknownXmlElement(ReadUnknownElement(reader));
            }
            ReadEndElement(reader, NsPrefix, CMPX_PATTERN);
        }

        /// <summary>
        /// Asynchronous twin of the TextValidation reader. Attribute reading stays synchronous
        /// because XmlReader has no asynchronous form of attribute navigation, and the attributes
        /// of the current node are already available.
        /// </summary>
        static async Task ReadXmlAsync(XmlReader reader, TextValidation comp)
        {
            ReadXmlAttributes(reader, comp);
            if (reader.IsEmptyElement)
            {
                await ReadToNextElementAsync(reader);
                return;
            }

            await ReadToNextElementAsync(reader);
            await ReadXmlTitleAsync(reader, comp);
            await ReadXmlMetaDataElementsAsync(reader, comp);

            while (reader.ReadState == ReadState.Interactive
            && (reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix))
            {
                comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
            }
            await ReadEndElementAsync(reader, NsPrefix, CMPX_PATTERN);
        }


        /// <summary>
        /// Writes a Dialog as a CMPX_DIALOG element. Children come in this order: title, metadata,
        /// optional style, contents, optional selection group, optional prompt position, optional
        /// resource, optional local variables, optional script, unknown elements. The Dialog reader
        /// tests for these sections in exactly this order, so a change to the order here needs the
        /// same change in both readers and in the asynchronous writer.
        /// </summary>
        static void WriteXml(XmlWriter writer, Dialog comp, SaveAsVersion saveAsVersion)
        {
            WriteStartElement(writer, CMPX_DIALOG);
            WriteAttribute(writer, CMPX_NAME, comp.Name);
            // Each attribute below is written only when it differs from its default or is
            // non-empty, so a Dialog with all default settings carries only its name plus any
            // unknown attributes.
            if (!string.IsNullOrEmpty(comp.ChildPrompt)) WriteAttribute(writer, CMPX_DLG_CHILDPROMPT, comp.ChildPrompt);
            // The attribute holds the inverse of HideChildButtons. When HideChildButtons is true,
            // the value false is written, and the reader computes HideChildButtons =
            // !StrToBool(value, true), which gives back true.
            if (comp.HideChildButtons) WriteAttribute(writer, CMPX_DLG_CHILDBTNS, false); // default is TRUE
            if (!comp.HideIfVarsUnused) WriteAttribute(writer, CMPX_DLG_HIDEAUTO, false); // default is TRUE
            if (!comp.TrimEndmostIterations) WriteAttribute(writer, CMPX_DLG_HIDEDISABLEDITER, false); // default is TRUE
            if (comp.AlwaysStop) WriteAttribute(writer, CMPX_DLG_ALWAYSSTOP, true); // default is FALSE
            if (!comp.AskAutomatically) WriteAttribute(writer, "askAutomatically", false); // default is TRUE
            if (!comp.LinkVariables) WriteAttribute(writer, CMPX_DLG_LINKVARS, false); // default is TRUE
            if (!string.IsNullOrEmpty(comp.AnswerSource)) WriteAttribute(writer, CMPX_DLG_ANSSRC, comp.AnswerSource);
            // Unknown attributes collected by the Dialog attribute reader are written after all
            // known ones, so attributes this code does not recognize are carried through a read
            // and write.
            if (comp.UnknownXmlAttributes != null)
                WriteAttributes(writer, comp.UnknownXmlAttributes);
            WriteXmlTitle(writer, comp);
            WriteXmlMetaDataElements(writer, comp);
            // repeats
            if (comp.RepeatType != RepeatType.None)
            {
                // The style wrapper gets one child chosen from RepeatType and IsOnParent. Series
                // writes CMPX_DLG_REPEATED, Spreadsheet with IsOnParent false writes
                // "spreadsheet", and Spreadsheet with IsOnParent true writes CMPX_DLG_SSONP. A
                // non-None repeat type other than these two leaves the style element empty.
                WriteStartElement(writer, "style");
                if (comp.RepeatType == RepeatType.Series)
                {
                    WriteStartElement(writer, CMPX_DLG_REPEATED);
                    if (!string.IsNullOrEmpty(comp.RepeatTitle)) WriteAttribute(writer, CMPX_DLG_LABEL, comp.RepeatTitle);
                    if (!string.IsNullOrEmpty(comp.AddIterationButtonText)) WriteAttribute(writer, CMPX_DLG_ADD_BUTTON_TEXT, comp.AddIterationButtonText);
                    WriteEndElement(writer, false);
                }

                else if (comp.RepeatType == RepeatType.Spreadsheet
                && !comp.IsOnParent)
                {
                    WriteStartElement(writer, "spreadsheet");
                    // The row count is written only when it differs from 10, the same fallback the
                    // reader passes to StrToInt. For example, 25 writes rows="25" and 10 writes
                    // nothing.
                    if (comp.MaxSpreadsheetRows != 10) WriteAttribute(writer, CMPX_DLG_SSROWS, comp.MaxSpreadsheetRows);
                    if (comp.HideSpreadsheetButtons) WriteAttribute(writer, CMPX_DLG_HIDE_SPREAD_BTNS, true);
                    if (!string.IsNullOrEmpty(comp.AddIterationButtonText)) WriteAttribute(writer, CMPX_DLG_ADD_BUTTON_TEXT, comp.AddIterationButtonText);
                    WriteEndElement(writer, false);
                }

                else if (comp.RepeatType == RepeatType.Spreadsheet
                && comp.IsOnParent)
                {
                    // Carries the same attributes as the plain spreadsheet element; only the
                    // element name records IsOnParent, and the reader sets that flag from the name
                    // alone.
                    WriteStartElement(writer, CMPX_DLG_SSONP);
                    if (comp.MaxSpreadsheetRows != 10) WriteAttribute(writer, CMPX_DLG_SSROWS, comp.MaxSpreadsheetRows);
                    if (comp.HideSpreadsheetButtons) WriteAttribute(writer, CMPX_DLG_HIDE_SPREAD_BTNS, true);
                    if (!string.IsNullOrEmpty(comp.AddIterationButtonText)) WriteAttribute(writer, CMPX_DLG_ADD_BUTTON_TEXT, comp.AddIterationButtonText);
                    WriteEndElement(writer, false);
                }
                WriteEndElement(writer); // end style
            }

            // The contents element is written even when GetItemsCount returns 0. Items are written
            // in index order, and the reader appends them in document order, so the order of items
            // is kept.
            WriteStartElement(writer, CMPX_DLG_CONTENTS);
            int n = comp.GetItemsCount();
            for (int i = 0; i < n; i++)
                WriteXml(writer, comp.Items[i]);
            WriteEndElement(writer); // end contents

            // The selection-group element is left out for None. SingleSelect writes type
            // CMPX_DLG_ONE and MultipleSelect writes "all", which are the two values the reader
            // maps back.
            if (comp.GroupType != TrueFalseGroupType.None)
            {
                WriteStartElement(writer, CMPX_DLG_SELGROUP);
                if (comp.GroupType == TrueFalseGroupType.SingleSelect) WriteAttribute(writer, "type", CMPX_DLG_ONE);
                else if (comp.GroupType == TrueFalseGroupType.MultipleSelect) WriteAttribute(writer, "type", "all");
                // noneOfTheAbove is written only when true, matching the false fallback the reader
                // passes to StrToBool.
                if (comp.NoneOfTheAbove) WriteAttribute(writer, "noneOfTheAbove", true);
                WriteEndElement(writer, false);
            }

            // Left is written as "left", and any position other than Left or Automatic is written
            // as CMPX_DLG_AUTOMATIC. The reader turns CMPX_DLG_AUTOMATIC, like any unrecognized
            // type value, into Automatic.
            string sPosition;
            if (comp.PromptPosition == PromptPosition.Left)
                sPosition = "left";
            else if (comp.PromptPosition == PromptPosition.Automatic)
                sPosition = string.Empty;
            else
                sPosition = CMPX_DLG_AUTOMATIC;

            bool bAlign = comp.PromptAlignLeft;
            int nMaxUnits = comp.MaxPromptWidth;
            // The prompt-position element is written only when at least one of its settings is off
            // its default: a non-empty position, alignment not left, or a width other than 12.
            // PromptPosition.Automatic maps to an empty string, so no type attribute is written and a
            // reader that finds no type leaves the position at whatever the Dialog already holds.
            if (!string.IsNullOrEmpty(sPosition)
            || !bAlign
            || nMaxUnits != 12)
            {
                WriteStartElement(writer, CMPX_DLG_PROMPTPOS);
                if (!string.IsNullOrEmpty(sPosition)) WriteAttribute(writer, "type", sPosition);
                if (!bAlign) WriteAttribute(writer, CMPX_DLG_ALIGNLEFT, false);
                // The width attribute is written only for 13 through 50, the range the reader
                // clamps to. A width below 12 or above 50 still causes the element to be written,
                // but with no width attribute, so on reading MaxPromptWidth stays as the Dialog
                // held it. For example, 30 writes maxUnits="30", and 60 writes the element without
                // it.
                if (nMaxUnits > 12
                && nMaxUnits <= 50)
                    WriteAttribute(writer, CMPX_DLG_MAXUNITS, nMaxUnits);
                WriteEndElement(writer, false);
            }

            // The resource is written only when HasResource reports one. On reading it is filled
            // into the existing comp.Resource object rather than into a new one.
            if (comp.HasResource())
                WriteXml(writer, comp.Resource);

            // Local variables are written only when the target save version accepts features from
            // EVMEDEX11 onward, so saving for an older version drops them even if the Dialog has
            // some.
            if (ComponentCollection.ShouldSaveEvmeDexVersionFeatures(saveAsVersion, SaveAsVersion.EVMEDEX11) && comp.HasLocalVars())
                WriteXml(writer, comp.LocalVars);

            // The script is written only when non-empty; the reader passes its text through
            // EnforceCRLF, so line endings come back as CRLF whatever form they took in the file.
            if (!string.IsNullOrEmpty(comp.Script))
                WriteSimpleElement(writer, "script", comp.Script, false);

            // Unknown child elements go last, after every known section, which matches the reader,
            // where they are collected only after the script check.
            if (comp.UnknownXmlElements != null)
                WriteUnknownElements(writer, comp.UnknownXmlElements, 3);

            WriteEndElement(writer);
        }

        /// <summary>
        /// Asynchronous twin of the Dialog writer with the same attributes, defaults and child
        /// order; both must stay identical for either output to be read back the same way.
        /// </summary>
        static async Task WriteXmlAsync(XmlWriter writer, Dialog comp, SaveAsVersion saveAsVersion)
        {
            await WriteStartElementAsync(writer, CMPX_DIALOG);
            await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);

            if (!string.IsNullOrEmpty(comp.ChildPrompt))
                await WriteAttributeAsync(writer, CMPX_DLG_CHILDPROMPT, comp.ChildPrompt);

            if (comp.HideChildButtons)
                await WriteAttributeAsync(writer, CMPX_DLG_CHILDBTNS, false); // default is TRUE

            if (!comp.HideIfVarsUnused)
                await WriteAttributeAsync(writer, CMPX_DLG_HIDEAUTO, false); // default is TRUE

            if (!comp.TrimEndmostIterations)
                await WriteAttributeAsync(writer, CMPX_DLG_HIDEDISABLEDITER, false); // default is TRUE

            if (comp.AlwaysStop)
                await WriteAttributeAsync(writer, CMPX_DLG_ALWAYSSTOP, true); // default is FALSE

            if (!comp.AskAutomatically)
                await WriteAttributeAsync(writer, "askAutomatically", false); // default is TRUE

            if (!comp.LinkVariables)
                await WriteAttributeAsync(writer, CMPX_DLG_LINKVARS, false); // default is TRUE

            if (!string.IsNullOrEmpty(comp.AnswerSource))
                await WriteAttributeAsync(writer, CMPX_DLG_ANSSRC, comp.AnswerSource);

            if (comp.UnknownXmlAttributes != null)
                await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);

            await WriteXmlTitleAsync(writer, comp);
            await WriteXmlMetaDataElementsAsync(writer, comp);

            // repeats
            if (comp.RepeatType != RepeatType.None)
            {
                await WriteStartElementAsync(writer, "style");
                if (comp.RepeatType == RepeatType.Series)
                {
                    await WriteStartElementAsync(writer, CMPX_DLG_REPEATED);
                    if (!string.IsNullOrEmpty(comp.RepeatTitle))
                        await WriteAttributeAsync(writer, CMPX_DLG_LABEL, comp.RepeatTitle);
                    if (!string.IsNullOrEmpty(comp.AddIterationButtonText))
                        await WriteAttributeAsync(writer, CMPX_DLG_ADD_BUTTON_TEXT, comp.AddIterationButtonText);

                    await WriteEndElementAsync(writer, false);
                }

                else if (comp.RepeatType == RepeatType.Spreadsheet
                && !comp.IsOnParent)
                {
                    await WriteStartElementAsync(writer, "spreadsheet");
                    if (comp.MaxSpreadsheetRows != 10)
                        await WriteAttributeAsync(writer, CMPX_DLG_SSROWS, comp.MaxSpreadsheetRows);
                    if (comp.HideSpreadsheetButtons)
                        await WriteAttributeAsync(writer, CMPX_DLG_HIDE_SPREAD_BTNS, true);
                    if (!string.IsNullOrEmpty(comp.AddIterationButtonText))
                        await WriteAttributeAsync(writer, CMPX_DLG_ADD_BUTTON_TEXT, comp.AddIterationButtonText);

                    await WriteEndElementAsync(writer, false);
                }

                else if (comp.RepeatType == RepeatType.Spreadsheet
                && comp.IsOnParent)
                {
                    await WriteStartElementAsync(writer, CMPX_DLG_SSONP);
                    if (comp.MaxSpreadsheetRows != 10)
                        await WriteAttributeAsync(writer, CMPX_DLG_SSROWS, comp.MaxSpreadsheetRows);
                    if (comp.HideSpreadsheetButtons)
                        await WriteAttributeAsync(writer, CMPX_DLG_HIDE_SPREAD_BTNS, true);
                    if (!string.IsNullOrEmpty(comp.AddIterationButtonText))
                        await WriteAttributeAsync(writer, CMPX_DLG_ADD_BUTTON_TEXT, comp.AddIterationButtonText);

                    await WriteEndElementAsync(writer, false);
                }
                await WriteEndElementAsync(writer); // end style
            }

            await WriteStartElementAsync(writer, CMPX_DLG_CONTENTS);
            // The item count is taken once before the loop, as in the synchronous writer.
            for (int n = comp.GetItemsCount(), i = 0; i < n; i++)
                await WriteXmlAsync(writer, comp.Items[i]);
            await WriteEndElementAsync(writer); // end contents

            if (comp.GroupType != TrueFalseGroupType.None)
            {
                await WriteStartElementAsync(writer, CMPX_DLG_SELGROUP);
                if (comp.GroupType == TrueFalseGroupType.SingleSelect)
                    await WriteAttributeAsync(writer, "type", CMPX_DLG_ONE);
                else if (comp.GroupType == TrueFalseGroupType.MultipleSelect)
                    await WriteAttributeAsync(writer, "type", "all");
                if (comp.NoneOfTheAbove)
                    await WriteAttributeAsync(writer, "noneOfTheAbove", true);
                await WriteEndElementAsync(writer, false);
            }

            string sPosition;
            if (comp.PromptPosition == PromptPosition.Left)
                sPosition = "left";
            else if (comp.PromptPosition == PromptPosition.Automatic)
                sPosition = string.Empty;
            else
                sPosition = CMPX_DLG_AUTOMATIC;

            bool bAlign = comp.PromptAlignLeft;
            int nMaxUnits = comp.MaxPromptWidth;
            if (!string.IsNullOrEmpty(sPosition)
            || !bAlign
            || nMaxUnits != 12)
            {
                await WriteStartElementAsync(writer, CMPX_DLG_PROMPTPOS);
                if (!string.IsNullOrEmpty(sPosition))
                    await WriteAttributeAsync(writer, "type", sPosition);
                if (!bAlign)
                    await WriteAttributeAsync(writer, CMPX_DLG_ALIGNLEFT, false);
                if (nMaxUnits > 12 && nMaxUnits <= 50)
                    await WriteAttributeAsync(writer, CMPX_DLG_MAXUNITS, nMaxUnits);
                await WriteEndElementAsync(writer, false);
            }

            if (comp.HasResource())
                await WriteXmlAsync(writer, comp.Resource);

            // Uses the same EVMEDEX11 gate as the synchronous writer, so saving for an earlier
            // version skips local variables here as well.
            if (ComponentCollection.ShouldSaveEvmeDexVersionFeatures(saveAsVersion, SaveAsVersion.EVMEDEX11) && comp.HasLocalVars())
                await WriteXmlAsync(writer, comp.LocalVars);

            if (!string.IsNullOrEmpty(comp.Script))
                await WriteSimpleElementAsync(writer, "script", comp.Script, false);

            if (comp.UnknownXmlElements != null)
                await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);

            await WriteEndElementAsync(writer);
        }

        /// <summary>
        /// Reads the CMPX_DIALOG attributes into the Dialog. Boolean flags go through
        /// Util.StrToBool with the fallback named in each comment. An absent attribute leaves its
        /// property untouched, so the Dialog's initial values serve as the defaults the writer
        /// omits. Prefixed attributes and unrecognized names are both kept as unknown so the writer
        /// can emit them again.
        /// </summary>
        static void ReadXmlAttributes(XmlReader reader, Dialog comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (!string.IsNullOrEmpty(reader.Prefix)) // everything we recognize has no prefix
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                    else if (reader.LocalName == CMPX_NAME)
                        comp.Name = reader.Value;
                    else if (reader.LocalName == CMPX_DLG_CHILDPROMPT)
                        comp.ChildPrompt = reader.Value;
                    else if (reader.LocalName == CMPX_DLG_CHILDBTNS)
                        comp.HideChildButtons = !Util.StrToBool(reader.Value, true); // default is TRUE
                    else if (reader.LocalName == CMPX_DLG_HIDEAUTO)
                        comp.HideIfVarsUnused = Util.StrToBool(reader.Value, true); // default is TRUE
                    else if (reader.LocalName == CMPX_DLG_HIDEDISABLEDITER)
                        comp.TrimEndmostIterations = Util.StrToBool(reader.Value, true); // default is TRUE
                    else if (reader.LocalName == CMPX_DLG_ALWAYSSTOP)
                        comp.AlwaysStop = Util.StrToBool(reader.Value, false); // default is FALSE
                    else if (reader.LocalName == "askAutomatically")
                        comp.AskAutomatically = Util.StrToBool(reader.Value, true); // default is TRUE
                    else if (reader.LocalName == CMPX_DLG_LINKVARS)
                        comp.LinkVariables = Util.StrToBool(reader.Value, true); // default is TRUE
                    else if (reader.LocalName == CMPX_DLG_ANSSRC)
                        comp.AnswerSource = reader.Value;
                    else
                        comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
                }
                while (reader.MoveToNextAttribute());
                // Back on the element so the IsEmptyElement test and the advance in ReadXml act on
                // the dialog element itself.
                reader.MoveToElement();
            }
        }


        /// <summary>
        /// Reads the repeat label and add-button text from the CMPX_DLG_REPEATED element. Unlike
        /// the main attribute reader, prefixed and unrecognized attributes here are ignored rather
        /// than kept as unknown, so they are not written back.
        /// </summary>
        static void ReadXmlAttributesSeries(XmlReader reader, Dialog comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (string.IsNullOrEmpty(reader.Prefix))
                    {
                        if (reader.LocalName == CMPX_DLG_LABEL)
                            comp.RepeatTitle = reader.Value;
                        else if (reader.LocalName == CMPX_DLG_ADD_BUTTON_TEXT)
                            comp.AddIterationButtonText = reader.Value;
                    }
                }
                while (reader.MoveToNextAttribute());
                // Returns to the element so the caller's ReadElementContent consumes this element
                // rather than starting from an attribute.
                reader.MoveToElement();
            }
        }


        /// <summary>
        /// Reads the attributes of the plain spreadsheet element. MaxSpreadsheetRows uses StrToInt
        /// with 10 as the fallback, the same value the writer leaves out. As with the series
        /// reader, other attributes are skipped.
        /// </summary>
        static void ReadXmlAttributesSpreadsheet(XmlReader reader, Dialog comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (string.IsNullOrEmpty(reader.Prefix))
                    {
                        if (reader.LocalName == CMPX_DLG_SSROWS)
                            comp.MaxSpreadsheetRows = Util.StrToInt(reader.Value, 10);
                        else if (reader.LocalName == CMPX_DLG_HIDE_SPREAD_BTNS)
                            comp.HideSpreadsheetButtons = Util.StrToBool(reader.Value, false);
                        else if (reader.LocalName == CMPX_DLG_ADD_BUTTON_TEXT)
                            comp.AddIterationButtonText = reader.Value;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
        }


        /// <summary>
        /// Reads the same three attributes as the plain spreadsheet reader. The on-parent flag is
        /// set by the caller from the element name, not from any attribute.
        /// </summary>
        static void ReadXmlAttributesSpreadsheetOnParent(XmlReader reader, Dialog comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (string.IsNullOrEmpty(reader.Prefix))
                    {
                        if (reader.LocalName == CMPX_DLG_SSROWS)
                            comp.MaxSpreadsheetRows = Util.StrToInt(reader.Value, 10);
                        else if (reader.LocalName == CMPX_DLG_HIDE_SPREAD_BTNS)
                            comp.HideSpreadsheetButtons = Util.StrToBool(reader.Value, false);
                        else if (reader.LocalName == CMPX_DLG_ADD_BUTTON_TEXT)
                            comp.AddIterationButtonText = reader.Value;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Maps the type attribute: CMPX_DLG_ONE gives SingleSelect, "all" gives MultipleSelect,
        /// and any other value gives None, so type="any" yields None even though the element was
        /// present. noneOfTheAbove is parsed with false as the fallback.
        /// </summary>
        static void ReadXmlAttributesSelGroup(XmlReader reader, Dialog comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (string.IsNullOrEmpty(reader.Prefix))
                    {
                        if (reader.LocalName == "type")
                            comp.GroupType = reader.Value == CMPX_DLG_ONE
                            ? TrueFalseGroupType.SingleSelect
                            : reader.Value == "all"
                            ? TrueFalseGroupType.MultipleSelect
                            : TrueFalseGroupType.None;
                        else if (reader.LocalName == "noneOfTheAbove")
                            comp.NoneOfTheAbove = Util.StrToBool(reader.Value, false);
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Reads the prompt-position settings. Alignment uses false as its StrToBool fallback.
        /// Width is clamped to 12..50 after StrToInt with 12 as its fallback: "75" gives Min(75,
        /// 50) = 50, then Max(12, 50) = 50, and "5" gives Min(5, 50) = 5, then Max(12, 5) = 12.
        /// </summary>
        static void ReadXmlAttributesPromptPos(XmlReader reader, Dialog comp)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (string.IsNullOrEmpty(reader.Prefix))
                    {
                        // Any type value other than "left" or CMPX_DLG_AUTOMATIC yields
                        // PromptPosition.Automatic. This mirrors the writer, which omits the type for
                        // None.
                        if (reader.LocalName == "type")
                            comp.PromptPosition = reader.Value == "left"
                            ? PromptPosition.Left
                            : reader.Value == CMPX_DLG_AUTOMATIC
                            ? PromptPosition.Automatic
                            : PromptPosition.Automatic;
                        else if (reader.LocalName == CMPX_DLG_ALIGNLEFT)
                            comp.PromptAlignLeft = Util.StrToBool(reader.Value, false);
                        else if (reader.LocalName == CMPX_DLG_MAXUNITS)
                            comp.MaxPromptWidth = Math.Max(12, Math.Min(Util.StrToInt(reader.Value, 12), 50));
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Reads a CMPX_DIALOG element. After attributes, title and metadata, each known section is
        /// tested once by the prefix and local name of the current element. A missing section is
        /// skipped. Sections must appear in the writer's order, because a test that has already
        /// passed is not repeated.
        /// </summary>
        static void ReadXml(XmlReader reader, Dialog comp)
        {
            ReadXmlAttributes(reader, comp);
            if (reader.IsEmptyElement)
            {
                ReadToNextElement(reader);
                return;
            }
            else
            {
                // Moves to the first child so the title and metadata readers start there.
                ReadToNextElement(reader);
                ReadXmlTitle(reader, comp);
                ReadXmlMetaDataElements(reader, comp);

                // repeats
                if (reader.Prefix == NsPrefix && reader.LocalName == "style")
                {
                    // A non-empty style holds at most one repeat element. A style with none of the
                    // three leaves RepeatType unchanged and goes straight to its end tag.
                    if (!reader.IsEmptyElement)
                    {
                        ReadToNextElement(reader);
                        if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_REPEATED)
                        {
                            // Each branch sets RepeatType from the element name before its
                            // attribute helper fills in the details; the two spreadsheet branches
                            // also set IsOnParent, which is all that distinguishes their element
                            // names.
                            comp.RepeatType = RepeatType.Series;
                            ReadXmlAttributesSeries(reader, comp);
                            ReadElementContent(reader); // must do even though this elem is always empty
                        }
                        else if (reader.Prefix == NsPrefix && reader.LocalName == "spreadsheet")
                        {
                            comp.RepeatType = RepeatType.Spreadsheet;
                            comp.IsOnParent = false;
                            ReadXmlAttributesSpreadsheet(reader, comp);
                            ReadElementContent(reader); // must do even though this elem is always empty
                        }
                        else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_SSONP)
                        {
                            comp.RepeatType = RepeatType.Spreadsheet;
                            comp.IsOnParent = true;
                            ReadXmlAttributesSpreadsheetOnParent(reader, comp);
                            ReadElementContent(reader); // must do even though this elem is always empty
                        }
                        // Consumes the style end tag so the contents check below sees the next
                        // sibling.
                        ReadEndElement(reader, NsPrefix, "style");
                    }
                    else
                    {
                        // An empty style element has no end tag, so stepping to the next element
                        // is enough, and the repeat settings stay as they were.
                        ReadToNextElement(reader);
                    }
                }

                // contents
                if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_CONTENTS)
                {
                    if (!reader.IsEmptyElement)
                    {
                        ReadToNextElement(reader);

                        // get dialog items
                        while (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_DIALOGITEM)
                        {
                            DialogItemInfo item = new DialogItemInfo();
                            ReadXml(reader, item);
                            comp.AddItem(item);
                        }

                        ReadEndElement(reader, NsPrefix, CMPX_DLG_CONTENTS);
                    }
                    else
                    {
                        // Empty contents have no end tag and add no items.
                        ReadToNextElement(reader);
                    }
                }

                // selection group
                if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_SELGROUP)
                {
                    // GroupType and NoneOfTheAbove are changed only here; without this element
                    // they keep the values the Dialog already holds.
                    ReadXmlAttributesSelGroup(reader, comp);
                    ReadElementContent(reader); // must do even though this elem is always empty
                }

                // prompt position
                if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_PROMPTPOS)
                {
                    // The prompt settings are read from the attributes before ReadElementContent
                    // moves the reader past the element.
                    ReadXmlAttributesPromptPos(reader, comp);
                    ReadElementContent(reader); // must do even though this elem is always empty
                }

                // resource
                if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
                    ReadXml(reader, comp.Resource);

                // local variables
                if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_LOCALVARS)
                    ReadXml(reader, comp.LocalVars);

                // script
                if (reader.Prefix == NsPrefix && reader.LocalName == "script")
                    comp.Script = Util.EnforceCRLF(ReadElementContent(reader));

                // get extra elements
                while (reader.ReadState == ReadState.Interactive && (reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix))
                    comp.AddUnknownXmlElement(ReadUnknownElement(reader));

                // Once known and unknown children have been consumed, the reader is expected to be
                // on the CMPX_DIALOG end tag.
                ReadEndElement(reader, NsPrefix, CMPX_DIALOG);
            }
        }

        /// <summary>
        /// Asynchronous twin of the Dialog reader with the same section order and defaults. The
        /// attribute helpers stay synchronous because they only move among the attributes of the
        /// current element.
        /// </summary>
        static async Task ReadXmlAsync(XmlReader reader, Dialog comp)
        {
            ReadXmlAttributes(reader, comp);
            if (reader.IsEmptyElement)
            {
                await ReadToNextElementAsync(reader);
                return;
            }
            else
            {
                await ReadToNextElementAsync(reader);
                await ReadXmlTitleAsync(reader, comp);
                await ReadXmlMetaDataElementsAsync(reader, comp);

                // repeats
                if (reader.Prefix == NsPrefix && reader.LocalName == "style")
                {
                    if (!reader.IsEmptyElement)
                    {
                        await ReadToNextElementAsync(reader);
                        if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_REPEATED)
                        {
                            comp.RepeatType = RepeatType.Series;
                            ReadXmlAttributesSeries(reader, comp);
                            await ReadElementContentAsync(reader); // must do even though this elem is always empty
                        }
                        else if (reader.Prefix == NsPrefix && reader.LocalName == "spreadsheet")
                        {
                            comp.RepeatType = RepeatType.Spreadsheet;
                            comp.IsOnParent = false;
                            ReadXmlAttributesSpreadsheet(reader, comp);
                            await ReadElementContentAsync(reader); // must do even though this elem is always empty
                        }
                        else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_SSONP)
                        {
                            comp.RepeatType = RepeatType.Spreadsheet;
                            comp.IsOnParent = true;
                            ReadXmlAttributesSpreadsheetOnParent(reader, comp);
                            await ReadElementContentAsync(reader); // must do even though this elem is always empty
                        }
                        await ReadEndElementAsync(reader, NsPrefix, "style");
                    }
                    else
                    {
                        await ReadToNextElementAsync(reader);
                    }
                }

                // contents
                if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_CONTENTS)
                {
                    if (!reader.IsEmptyElement)
                    {
                        await ReadToNextElementAsync(reader);

                        // get dialog items
                        while (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_DIALOGITEM)
                        {
                            // Each item is read to completion before the next loop test, because
                            // the test reads the position that ReadXmlAsync leaves behind.
                            DialogItemInfo item = new DialogItemInfo();
                            await ReadXmlAsync(reader, item);
                            comp.AddItem(item);
                        }

                        await ReadEndElementAsync(reader, NsPrefix, CMPX_DLG_CONTENTS);
                    }
                    else
                    {
                        await ReadToNextElementAsync(reader);
                    }
                }

                // selection group
                if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_SELGROUP)
                {
                    ReadXmlAttributesSelGroup(reader, comp);
                    await ReadElementContentAsync(reader); // must do even though this elem is always empty
                }

                // prompt position
                if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DLG_PROMPTPOS)
                {
                    ReadXmlAttributesPromptPos(reader, comp);
                    await ReadElementContentAsync(reader); // must do even though this elem is always empty
                }

                // resource
                if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
                    await ReadXmlAsync(reader, comp.Resource);

                // local variables
                if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_LOCALVARS)
                    await ReadXmlAsync(reader, comp.LocalVars);

                // script
                if (reader.Prefix == NsPrefix && reader.LocalName == "script")
                    comp.Script = Util.EnforceCRLF(await ReadElementContentAsync(reader));

                // get extra elements
                while (reader.ReadState == ReadState.Interactive && (reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix))
                    comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));

                await ReadEndElementAsync(reader, NsPrefix, CMPX_DIALOG);
            }
        }


        /// <summary>
        /// Writes one preference as a CMPX_PREF element. Its name attribute is the exported form of
        /// the preference name, and its text is the setting converted by GetExportedPreference for
        /// the given fileVersion. Nothing is written when the preference or its setting is null, so
        /// callers may pass either without checking.
        /// </summary>
        static void WriteXml(XmlWriter writer, Preference pref, int fileVersion, SaveAsVersion saveAsVersion)
        {
            if (pref != null && pref.Setting != null)
            {
                WriteStartElement(writer, CMPX_PREF);
                WriteAttribute(writer, CMPX_NAME, Preference.GetExportedPreferenceName(pref.Name));
                WriteElementString(writer, GetExportedPreference(pref.Name, pref.Setting, fileVersion), false);
                WriteEndElement(writer, false);
            }
        }

        /// <summary>
        /// Asynchronous form of the preference writer, with the same null check, name export and
        /// conversion of the setting for fileVersion.
        /// </summary>
        static async Task WriteXmlAsync(XmlWriter writer, Preference pref, int fileVersion, SaveAsVersion saveAsVersion)
        {
            if (pref != null && pref.Setting != null)
            {
                await WriteStartElementAsync(writer, CMPX_PREF);
                await WriteAttributeAsync(writer, CMPX_NAME, Preference.GetExportedPreferenceName(pref.Name));
                await WriteElementStringAsync(writer, GetExportedPreference(pref.Name, pref.Setting, fileVersion), false);
                await WriteEndElementAsync(writer);
            }
        }
    }
}
