/*
 * Converts date, image, true/false, multiple-choice and computed answer variables between objects
 * and XML elements, with synchronous and async variants that follow one element order. Readers
 * first apply the variable element's attributes, keeping prefixed or unrecognized ones as unknown
 * attributes. They then consume children in sequence: title, metadata, optional resource, default
 * format, merge properties, prompt, field widths, any type-specific children, foreign elements
 * kept as unknown, and the closing tag. Writers emit children in the order their readers expect
 * and write back stored unknown attributes and elements, so those survive a round trip. The
 * reader's position is the state handed from one step to the next.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Xml;
using EvmeDex.Platform.Utility;
using ValType = EvmeDex.Platform.Answers.ValType;

namespace EvmeDex.Platform.Components
{
	public static partial class ComponentXmlSerializer
	{
		#region Read/Write Component

		/// <summary>
		/// Reads a date element with the reader on its start tag. Attributes are applied before the
		/// empty-element test because the test is only meaningful on the element node. An empty
		/// element ends right after its attributes, and the reader is only advanced past it.
		/// Otherwise the children are read in a fixed sequence that must match the order in which
		/// they are written; reordering these calls would leave later steps looking at the wrong
		/// node.
		/// </summary>
		private static async Task ReadXmlAsync(XmlReader reader, DateVariable comp)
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
			// The resource child is optional. It is read only when the current node is a
			// namespaced resource element; otherwise the reader stays where it is for the
			// default-format step.
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
				await ReadXmlAsync(reader, comp.Resource);
			await ReadXmlDefaultFormatAsync(reader, comp);
			await ReadXmlDefaultMergePropertiesAsync(reader, comp);
			await ReadXmlPromptAsync(reader, comp);
			await ReadXmlDialogFieldWidthsAsync(reader, comp);
			// Unknown
			while (reader.ReadState == ReadState.Interactive &&
				reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)
			{
				// Collects every following element without the namespace prefix as an unknown
				// element, so it can be written back later. The loop stops at the first namespaced
				// element, at a non-element node such as the end tag, or when the reader is no
				// longer interactive, for example at end of input.
				comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
			}
			// The closing tag must be the namespaced "date" end element; any known child left
			// unread before this point would sit in front of it.
			await ReadEndElementAsync(reader, NsPrefix, "date");
		}

		/// <summary>
		/// Writes an image variable in the same child order that ReadXml for images consumes:
		/// title, metadata, optional resource, format, merge properties, prompt, widths, then
		/// unknown elements.
		/// </summary>
		static void WriteXml(XmlWriter writer, ImageVariable comp, SaveAsVersion saveAsVersion)
		{
			WriteStartElement(writer, "image");
			WriteAttribute(writer, CMPX_NAME, comp.Name);
			// Ask Attributes (ask, required, indent)
			WriteXmlAskAttributes(writer, comp);
			// Unknown attributes have to be written while the writer is still on the start tag,
			// before the title or any other child element is written, because XmlWriter cannot add
			// attributes once content has started.
			if (comp.UnknownXmlAttributes != null)
				WriteAttributes(writer, comp.UnknownXmlAttributes);
			// Title
			WriteXmlTitle(writer, comp);
			// Meta-data
			WriteXmlMetaDataElements(writer, comp);
			// Resource
			if (comp.HasResource())
				WriteXml(writer, comp.Resource);
			// Format and merge properties follow the optional resource, which matches where the
			// reader looks for them.
			WriteXmlDefaultFormat(writer, comp);
			WriteXmlDefaultMergeProperties(writer, comp);
			// Prompt, widths
			WriteXmlPrompt(writer, comp);
			WriteXmlDialogFieldWidths(writer, comp);
			// Unknown
			if (comp.UnknownXmlElements != null)
				WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
			// Closes the "image" element opened at the start, after the unknown elements, which
			// therefore stay inside it.
			WriteEndElement(writer, true);
		}

		/// <summary>
		/// Async form of the image writer. It issues the same calls in the same order, so both
		/// produce the same element layout.
		/// </summary>
		private static async Task WriteXmlAsync(XmlWriter writer, ImageVariable comp, SaveAsVersion saveAsVersion)
		{
			await WriteStartElementAsync(writer, "image");
			await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
			await WriteXmlAskAttributesAsync(writer, comp);
			if (comp.UnknownXmlAttributes != null)
				await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
			await WriteXmlTitleAsync(writer, comp);
			await WriteXmlMetaDataElementsAsync(writer, comp);
			if (comp.HasResource())
				await WriteXmlAsync(writer, comp.Resource);
			await WriteXmlDefaultFormatAsync(writer, comp);
			await WriteXmlDefaultMergePropertiesAsync(writer, comp);
			await WriteXmlPromptAsync(writer, comp);
			await WriteXmlDialogFieldWidthsAsync(writer, comp);
			if (comp.UnknownXmlElements != null)
				await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// Walks every attribute of the image element. Any attribute with a prefix is stored as
		/// unknown. An unprefixed name attribute sets Name. Every other attribute goes to
		/// ApplyXmlAskAttribute, and when that returns false it is also stored as unknown. Example:
		/// an unprefixed attribute that is neither the name nor an ask attribute is kept with an
		/// empty prefix and written back by WriteAttributes.
		/// </summary>
		static void ReadXmlAttributes(XmlReader reader, ImageVariable comp)
		{
			// When the element has no attributes, MoveToFirstAttribute returns false and the
			// reader never leaves the element node, so no MoveToElement is needed.
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (!string.IsNullOrEmpty(reader.Prefix))
						comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
					else if (reader.LocalName == CMPX_NAME)
					{
						comp.Name = reader.Value;
					}
					else if (!ApplyXmlAskAttribute(comp, reader.LocalName, reader.Value))
						comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
				while (reader.MoveToNextAttribute());
				// Returns the reader from the last attribute to the element node, so the caller's
				// IsEmptyElement test and the following reads start from the start tag.
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Synchronous image reader. It follows the same sequence as the date reader and ends on
		/// the "image" end tag.
		/// </summary>
		static void ReadXml(XmlReader reader, ImageVariable comp)
		{
			ReadXmlAttributes(reader, comp);
			if (reader.IsEmptyElement)
			{
				ReadToNextElement(reader);
				return;
			}
			ReadToNextElement(reader);
			ReadXmlTitle(reader, comp);
			ReadXmlMetaDataElements(reader, comp);
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
				ReadXml(reader, comp.Resource);
			ReadXmlDefaultFormat(reader, comp);
			ReadXmlDefaultMergeProperties(reader, comp);
			ReadXmlPrompt(reader, comp);
			ReadXmlDialogFieldWidths(reader, comp);
			// Unknown
			while (reader.ReadState == ReadState.Interactive &&
				reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)
			{
				comp.AddUnknownXmlElement(ReadUnknownElement(reader));
			}
			ReadEndElement(reader, NsPrefix, "image");
		}

		/// <summary>
		/// Async image reader. It uses the same step order as the synchronous version, so files
		/// written by either writer read back identically.
		/// </summary>
		private static async Task ReadXmlAsync(XmlReader reader, ImageVariable comp)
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
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
				ReadXml(reader, comp.Resource);
			await ReadXmlDefaultFormatAsync(reader, comp);
			await ReadXmlDefaultMergePropertiesAsync(reader, comp);
			await ReadXmlPromptAsync(reader, comp);
			await ReadXmlDialogFieldWidthsAsync(reader, comp);
			// Unknown
			while (reader.ReadState == ReadState.Interactive &&
				reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)
			{
				comp.AddUnknownXmlElement(ReadUnknownElement(reader));
			}
			await ReadEndElementAsync(reader, NsPrefix, "image");
		}

		/// <summary>
		/// Writes a true/false variable. It differs from the image writer only by the optional
		/// same-line attribute, which is written before the ask attributes and the unknown
		/// attributes, while the writer is still on the start tag.
		/// </summary>
		static void WriteXml(XmlWriter writer, TrueFalseVariable comp, SaveAsVersion saveAsVersion)
		{
			WriteStartElement(writer, "trueFalse");
			WriteAttribute(writer, CMPX_NAME, comp.Name);
			// The attribute is written only when the flag is true. When it is absent, the reader
			// leaves TrueFalseSameLine unchanged instead of setting it to false.
			if (comp.TrueFalseSameLine)
				WriteAttribute(writer, "yesNoOnSameLine", true);
			// Ask Attributes (ask, required, indent)
			WriteXmlAskAttributes(writer, comp);
			if (comp.UnknownXmlAttributes != null)
				WriteAttributes(writer, comp.UnknownXmlAttributes);
			// Title
			WriteXmlTitle(writer, comp);
			// Meta-data
			WriteXmlMetaDataElements(writer, comp);
			// Resource
			if (comp.HasResource())
				WriteXml(writer, comp.Resource);
			WriteXmlDefaultFormat(writer, comp);
			WriteXmlDefaultMergeProperties(writer, comp);
			// Prompt, widths
			WriteXmlPrompt(writer, comp);
			WriteXmlDialogFieldWidths(writer, comp);
			// Unknown
			if (comp.UnknownXmlElements != null)
				WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
			WriteEndElement(writer, true);
		}

		/// <summary>
		/// Async form of the true/false writer, with the same attributes and child order as the
		/// synchronous one.
		/// </summary>
		private static async Task WriteXmlAsync(XmlWriter writer, TrueFalseVariable comp, SaveAsVersion saveAsVersion)
		{
			await WriteStartElementAsync(writer, "trueFalse");
			await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
			if (comp.TrueFalseSameLine)
				await WriteAttributeAsync(writer, "yesNoOnSameLine", true);
			await WriteXmlAskAttributesAsync(writer, comp);
			if (comp.UnknownXmlAttributes != null)
				await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
			await WriteXmlTitleAsync(writer, comp);
			await WriteXmlMetaDataElementsAsync(writer, comp);
			if (comp.HasResource())
				await WriteXmlAsync(writer, comp.Resource);
			await WriteXmlDefaultFormatAsync(writer, comp);
			await WriteXmlDefaultMergePropertiesAsync(writer, comp);
			await WriteXmlPromptAsync(writer, comp);
			await WriteXmlDialogFieldWidthsAsync(writer, comp);
			if (comp.UnknownXmlElements != null)
				await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// Like the image attribute reader, with one extra unprefixed attribute, yesNoOnSameLine,
		/// parsed by Util.StrToBool with false as the fallback. Prefixed attributes and attributes
		/// rejected by ApplyXmlAskAttribute are kept as unknown.
		/// </summary>
		static void ReadXmlAttributes(XmlReader reader, TrueFalseVariable comp)
		{
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (!string.IsNullOrEmpty(reader.Prefix))
						comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
					else if (reader.LocalName == CMPX_NAME)
					{
						comp.Name = reader.Value;
					}
					else if (reader.LocalName == "yesNoOnSameLine")
						comp.TrueFalseSameLine = Util.StrToBool(reader.Value, false);
					else if (!ApplyXmlAskAttribute(comp, reader.LocalName, reader.Value))
						comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Synchronous true/false reader. It follows the common child sequence and requires the
		/// namespaced "trueFalse" end tag.
		/// </summary>
		static void ReadXml(XmlReader reader, TrueFalseVariable comp)
		{
			ReadXmlAttributes(reader, comp);
			if (reader.IsEmptyElement)
			{
				ReadToNextElement(reader);
				return;
			}
			ReadToNextElement(reader);
			ReadXmlTitle(reader, comp);
			ReadXmlMetaDataElements(reader, comp);
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
				ReadXml(reader, comp.Resource);
			ReadXmlDefaultFormat(reader, comp);
			ReadXmlDefaultMergeProperties(reader, comp);
			ReadXmlPrompt(reader, comp);
			ReadXmlDialogFieldWidths(reader, comp);
			// Unknown
			while (reader.ReadState == ReadState.Interactive &&
				reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)
			{
				comp.AddUnknownXmlElement(ReadUnknownElement(reader));
			}
			ReadEndElement(reader, NsPrefix, "trueFalse");
		}

		/// <summary>
		/// Async true/false reader. It mirrors the synchronous steps, including the optional
		/// resource check before the format step.
		/// </summary>
		private static async Task ReadXmlAsync(XmlReader reader, TrueFalseVariable comp)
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
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
				await ReadXmlAsync(reader, comp.Resource);
			await ReadXmlDefaultFormatAsync(reader, comp);
			await ReadXmlDefaultMergePropertiesAsync(reader, comp);
			await ReadXmlPromptAsync(reader, comp);
			await ReadXmlDialogFieldWidthsAsync(reader, comp);
			// Unknown
			while (reader.ReadState == ReadState.Interactive &&
				reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)
			{
				comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
			}
			await ReadEndElementAsync(reader, NsPrefix, "trueFalse");
		}

		/// <summary>
		/// Writes a multiple-choice variable. After the common children it always writes an options
		/// container, even when there are no options. That container carries the default merge
		/// list, the auto-prompt flag and any unknown option attributes, and then each option. A
		/// style element follows only when it is needed, and the unknown elements come last.
		/// </summary>
		static void WriteXml(XmlWriter writer, MultipleChoiceVariable comp, SaveAsVersion saveAsVersion)
		{
			WriteStartElement(writer, "multipleChoice");
			WriteAttribute(writer, CMPX_NAME, comp.Name);
			// Ask Attributes (ask, required, indent)
			WriteXmlAskAttributes(writer, comp);
			if (comp.UnknownXmlAttributes != null)
				WriteAttributes(writer, comp.UnknownXmlAttributes);
			// Title
			WriteXmlTitle(writer, comp);
			// Meta-data
			WriteXmlMetaDataElements(writer, comp);
			// Resource
			if (comp.HasResource())
				WriteXml(writer, comp.Resource);
			WriteXmlDefaultFormat(writer, comp);
			WriteXmlDefaultMergeProperties(writer, comp);
			// Prompt, widths
			WriteXmlPrompt(writer, comp);
			WriteXmlDialogFieldWidths(writer, comp);
			// Options
			int c = comp.GetOptionsCount();
			WriteStartElement(writer, CMPX_MC_OPTIONS);
			// The default merge list attribute is omitted when the list is null or empty, and the
			// auto-prompt attribute is written only when its flag is true.
			if (!string.IsNullOrEmpty(comp.DefaultMergeList))
				WriteAttribute(writer, CMPX_MC_DEFMERGE, comp.DefaultMergeList);
			if (comp.IsAutoOptionsPrompt)
				WriteAttribute(writer, CMPX_MC_AUTOPROMPTS, true);
			if (comp.UnknownOptionsXmlAttributes != null)
				WriteAttributes(writer, comp.UnknownOptionsXmlAttributes);
			for (int i = 0; i < c; i++)
			{
				Option o = comp.Options[i];
				WriteXml(writer, o);
			}
			WriteEndElement(writer, true);
			// General style
			if ((comp.Style != MultipleChoiceStyle.RadioButtons) || comp.OtherAllowed)
			{
				// Do we need it?
				if (comp.MultipleSelect)
				{
					WriteStartElement(writer, CMPX_MC_MULTIPLE);
					if (comp.Style == MultipleChoiceStyle.MultipleSelList)
						WriteAttribute(writer, "style", CMPX_MC_LIST);
					else if (comp.Style == MultipleChoiceStyle.CheckboxGrid)
						WriteAttribute(writer, "style", CMPX_MC_CHKGRID);
					if (comp.OtherAllowed)
						WriteAttribute(writer, "noneOfTheAbove", true);
				}
				else
				{
					// In the single-select branch, SingleSelList, Combobox and RadioButtonGrid
					// each write their own style value, and any other style writes none. "Other"
					// is written as CMPX_MC_OTHER here but as "noneOfTheAbove" in the multiple
					// branch, and each reader expects its own name.
					WriteStartElement(writer, CMPX_MC_SINGLE);
					if (comp.Style == MultipleChoiceStyle.SingleSelList)
						WriteAttribute(writer, "style", CMPX_MC_LIST);
					else if (comp.Style == MultipleChoiceStyle.Combobox)
						WriteAttribute(writer, "style", CMPX_MC_DROPLIST);
					else if (comp.Style == MultipleChoiceStyle.RadioButtonGrid)
						WriteAttribute(writer, "style", CMPX_MC_BUTGRID);
					if (comp.OtherAllowed)
						WriteAttribute(writer, CMPX_MC_OTHER, true);
				}
				WriteEndElement(writer, true);
			}
			// Unknown
			if (comp.UnknownXmlElements != null)
				WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
			WriteEndElement(writer, true);
		}

		/// <summary>
		/// Async form of the multiple-choice writer. The option count is taken before any output,
		/// but the elements and attributes written are the same as in the synchronous version.
		/// </summary>
		private static async Task WriteXmlAsync(XmlWriter writer, MultipleChoiceVariable comp, SaveAsVersion saveAsVersion)
		{
			int c = comp.GetOptionsCount();
			await WriteStartElementAsync(writer, "multipleChoice");
			await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
			await WriteXmlAskAttributesAsync(writer, comp);
			if (comp.UnknownXmlAttributes != null)
				await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
			await WriteXmlTitleAsync(writer, comp);
			await WriteXmlMetaDataElementsAsync(writer, comp);
			if (comp.HasResource())
				await WriteXmlAsync(writer, comp.Resource);
			await WriteXmlDefaultFormatAsync(writer, comp);
			await WriteXmlDefaultMergePropertiesAsync(writer, comp);
			await WriteXmlPromptAsync(writer, comp);
			await WriteXmlDialogFieldWidthsAsync(writer, comp);
			await WriteStartElementAsync(writer, CMPX_MC_OPTIONS);
			if (!string.IsNullOrEmpty(comp.DefaultMergeList))
				await WriteAttributeAsync(writer, CMPX_MC_DEFMERGE, comp.DefaultMergeList);
			if (comp.IsAutoOptionsPrompt)
				await WriteAttributeAsync(writer, CMPX_MC_AUTOPROMPTS, true);
			if (comp.UnknownOptionsXmlAttributes != null)
				await WriteAttributesAsync(writer, comp.UnknownOptionsXmlAttributes);
			for (int i = 0; i < c; i++)
			{
				Option o = comp.Options[i];
				await WriteXmlAsync(writer, o);
			}
			await WriteEndElementAsync(writer, true);
			if ((comp.Style != MultipleChoiceStyle.RadioButtons) || comp.OtherAllowed)
			{
				if (comp.MultipleSelect)
				{
					await WriteStartElementAsync(writer, CMPX_MC_MULTIPLE);
					if (comp.Style == MultipleChoiceStyle.MultipleSelList)
						await WriteAttributeAsync(writer, "style", CMPX_MC_LIST);
					else if (comp.Style == MultipleChoiceStyle.CheckboxGrid)
						await WriteAttributeAsync(writer, "style", CMPX_MC_CHKGRID);
					if (comp.OtherAllowed)
						await WriteAttributeAsync(writer, "noneOfTheAbove", true);
				}
				else
				{
					await WriteStartElementAsync(writer, CMPX_MC_SINGLE);
					if (comp.Style == MultipleChoiceStyle.SingleSelList)
						await WriteAttributeAsync(writer, "style", CMPX_MC_LIST);
					else if (comp.Style == MultipleChoiceStyle.Combobox)
						await WriteAttributeAsync(writer, "style", CMPX_MC_DROPLIST);
					else if (comp.Style == MultipleChoiceStyle.RadioButtonGrid)
						await WriteAttributeAsync(writer, "style", CMPX_MC_BUTGRID);
					if (comp.OtherAllowed)
						await WriteAttributeAsync(writer, CMPX_MC_OTHER, true);
				}
				await WriteEndElementAsync(writer, true);
			}
			if (comp.UnknownXmlElements != null)
				await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// Reads the attributes of the multiple-choice element itself: prefixed ones become
		/// unknown, the name sets Name, and the rest go through ApplyXmlAskAttribute, being kept as
		/// unknown when it rejects them.
		/// </summary>
		static void ReadXmlAttributes(XmlReader reader, MultipleChoiceVariable comp)
		{
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (!string.IsNullOrEmpty(reader.Prefix))
						comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
					else if (reader.LocalName == CMPX_NAME)
					{
						comp.Name = reader.Value;
					}
					else if (!ApplyXmlAskAttribute(comp, reader.LocalName, reader.Value))
						comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Reads attributes on the options container. Prefixed or unrecognized attributes go into a
		/// separate unknown-options list, so the writer puts them back on the options element
		/// rather than on the variable element.
		/// </summary>
		static void ReadXmlAttributesOptions(XmlReader reader, MultipleChoiceVariable comp)
		{
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (!string.IsNullOrEmpty(reader.Prefix))
						comp.AddUnknownOptionsXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
					else if (reader.LocalName == CMPX_MC_DEFMERGE)
						comp.DefaultMergeList = reader.Value;
					else if (reader.LocalName == CMPX_MC_AUTOPROMPTS)
						comp.IsAutoOptionsPrompt = Util.StrToBool(reader.Value, false);
					else
						comp.AddUnknownOptionsXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Reads the multiple-select style element. Only unprefixed style and noneOfTheAbove
		/// attributes are applied; any other attribute on this element is not kept.
		/// </summary>
		static void ReadXmlAttributesMultiple(XmlReader reader, MultipleChoiceVariable comp)
		{
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (string.IsNullOrEmpty(reader.Prefix))
					{
						// The style value maps as follows: CMPX_MC_LIST gives MultipleSelList,
						// CMPX_MC_CHKGRID gives CheckboxGrid, and any other value gives
						// Checkboxes. Style is set only if the attribute is present.
						if (reader.LocalName == "style")
							comp.Style = (reader.Value == CMPX_MC_LIST) ? MultipleChoiceStyle.MultipleSelList : ((reader.Value == CMPX_MC_CHKGRID) ? MultipleChoiceStyle.CheckboxGrid : MultipleChoiceStyle.Checkboxes);
						else if (reader.LocalName == "noneOfTheAbove")
							comp.OtherAllowed = Util.StrToBool(reader.Value, false);
					}
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Reads the single-select style element, applying only the unprefixed style attribute and
		/// the CMPX_MC_OTHER flag.
		/// </summary>
		static void ReadXmlAttributesSingle(XmlReader reader, MultipleChoiceVariable comp)
		{
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (string.IsNullOrEmpty(reader.Prefix))
					{
						// The style value maps as follows: CMPX_MC_LIST gives SingleSelList,
						// CMPX_MC_DROPLIST gives Combobox, CMPX_MC_BUTGRID gives RadioButtonGrid,
						// and any other present value gives RadioButtons.
						if (reader.LocalName == "style")
							comp.Style = (reader.Value == CMPX_MC_LIST) ? MultipleChoiceStyle.SingleSelList : ((reader.Value == CMPX_MC_DROPLIST) ? MultipleChoiceStyle.Combobox : ((reader.Value == CMPX_MC_BUTGRID) ? MultipleChoiceStyle.RadioButtonGrid : MultipleChoiceStyle.RadioButtons));
						else if (reader.LocalName == CMPX_MC_OTHER)
							comp.OtherAllowed = Util.StrToBool(reader.Value, false);
					}
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Synchronous multiple-choice reader. After the common children, it reads an optional
		/// options container and then at most one style element, either multiple or single; the
		/// multiple element is checked first. When neither style element is present, Style and
		/// OtherAllowed keep their current values.
		/// </summary>
		static void ReadXml(XmlReader reader, MultipleChoiceVariable comp)
		{
			ReadXmlAttributes(reader, comp);
			if (reader.IsEmptyElement)
			{
				ReadToNextElement(reader);
				return;
			}
			ReadToNextElement(reader);
			ReadXmlTitle(reader, comp);
			ReadXmlMetaDataElements(reader, comp);
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
				ReadXml(reader, comp.Resource);
			ReadXmlDefaultFormat(reader, comp);
			ReadXmlDefaultMergeProperties(reader, comp);
			ReadXmlPrompt(reader, comp);
			ReadXmlDialogFieldWidths(reader, comp);
			// Options
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_MC_OPTIONS)
			{
				ReadXmlAttributesOptions(reader, comp);
				// A non-empty container is entered and its option elements are read in document
				// order and appended. The loop stops at the first node that is not a namespaced
				// option, and the container's end tag must follow. An empty container is only
				// stepped past.
				if (!reader.IsEmptyElement)
				{
					ReadToNextElement(reader);
					// Each ReadXml call for an Option has to leave the reader beyond that option
					// element; otherwise this condition would stay true and the loop would not
					// end.
					while (reader.Prefix == NsPrefix && reader.LocalName == CMPX_MC_OPTION)
					{
						Option o = new Option();
						ReadXml(reader, o);
						comp.AddOption(o);
					}
					ReadEndElement(reader, NsPrefix, CMPX_MC_OPTIONS);
				}
				else
					ReadToNextElement(reader);
			}
			// Style
			if ((reader.Prefix == NsPrefix && reader.LocalName == CMPX_MC_MULTIPLE))
			{
				ReadXmlAttributesMultiple(reader, comp);
				// Only the style element's attributes matter, so any content inside it is skipped,
				// leaving the reader on the next sibling for the unknown-element loop.
				SkipElementContent(reader);
			}
			else if ((reader.Prefix == NsPrefix && reader.LocalName == CMPX_MC_SINGLE))
			{
				ReadXmlAttributesSingle(reader, comp);
				SkipElementContent(reader);
			}
			// Unknown
			while (reader.ReadState == ReadState.Interactive &&
				reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)
			{
				comp.AddUnknownXmlElement(ReadUnknownElement(reader));
			}
			ReadEndElement(reader, NsPrefix, "multipleChoice");
		}

		/// <summary>
		/// Async multiple-choice reader, with the same sequence: common children, an optional
		/// options container, an optional multiple or single style element, unknown elements, then
		/// the end tag.
		/// </summary>
		private static async Task ReadXmlAsync(XmlReader reader, MultipleChoiceVariable comp)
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
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
				await ReadXmlAsync(reader, comp.Resource);
			await ReadXmlDefaultFormatAsync(reader, comp);
			await ReadXmlDefaultMergePropertiesAsync(reader, comp);
			await ReadXmlPromptAsync(reader, comp);
			await ReadXmlDialogFieldWidthsAsync(reader, comp);
			// Options
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_MC_OPTIONS)
			{
				ReadXmlAttributesOptions(reader, comp);
				if (!reader.IsEmptyElement)
				{
					await ReadToNextElementAsync(reader);
					// The loop continues only while the reader sits on a namespaced option
					// element, so each async option read must move past its element.
					while (reader.Prefix == NsPrefix && reader.LocalName == CMPX_MC_OPTION)
					{
						Option option = new Option();
						await ReadXmlAsync(reader, option);
						comp.AddOption(option);
					}
					await ReadEndElementAsync(reader, NsPrefix, CMPX_MC_OPTIONS);
				}
				else
				{
					await ReadToNextElementAsync(reader);
				}
			}
			// Style
			if ((reader.Prefix == NsPrefix && reader.LocalName == CMPX_MC_MULTIPLE))
			{
				ReadXmlAttributesMultiple(reader, comp);
				await SkipElementContentAsync(reader);
			}
			else if ((reader.Prefix == NsPrefix && reader.LocalName == CMPX_MC_SINGLE))
			{
				ReadXmlAttributesSingle(reader, comp);
				await SkipElementContentAsync(reader);
			}
			// Unknown
			while (reader.ReadState == ReadState.Interactive &&
				reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)
			{
				comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
			}
			await ReadEndElementAsync(reader, NsPrefix, "multipleChoice");
		}


		/// <summary>
		/// Maps a value type to the text of the result-type attribute. Text, Number, Date and
		/// TrueFalse have fixed names, and any other value falls back to "text". A null result
		/// tells the caller to omit the attribute.
		/// </summary>
		static string GetResultTypeStr(ValType resultType, int fileVersion)
		{
			switch (resultType)
			{
				case ValType.Text:
					return "text";
				case ValType.Number:
					return "number";
				case ValType.Date:
					return "date";
				case ValType.TrueFalse:
					return "trueFalse";
				// Example: ValType.Undefined with fileVersion 11 returns "text", while fileVersion
				// 12 returns null, so the computation element is written without a type attribute.
				case ValType.Undefined:
					// Write as "text" if not fileVersion 12 or higher
					if (fileVersion >= 12)
						return null;
					else
						return "text";
				default:
					return "text";
			}
		}

		/// <summary>
		/// Writes a computed variable as a "computation" element. Unlike the other writers here, it
		/// writes no ask attributes. The type attribute comes from GetResultTypeStr and the file
		/// version, and the script element follows the optional parameters and local variables.
		/// </summary>
		static void WriteXml(XmlWriter writer, ComputedVariable comp, int fileVersion, SaveAsVersion saveAsVersion)
		{
			WriteStartElement(writer, "computation");
			WriteAttribute(writer, CMPX_NAME, comp.Name);
			// Result type
			string s = GetResultTypeStr(comp.ValType, fileVersion);
			// When the type string is null, nothing is written. The attribute reader then leaves
			// ResultType at the Undefined value it sets first, which keeps the Undefined state
			// through a round trip.
			if (s != null)
				WriteAttribute(writer, CMPX_CO_TYPE, s);
			if (comp.UnknownXmlAttributes != null)
				WriteAttributes(writer, comp.UnknownXmlAttributes);
			// Title
			WriteXmlTitle(writer, comp);
			// Meta-data
			WriteXmlMetaDataElements(writer, comp);
			// Resource
			if (comp.HasResource())
				WriteXml(writer, comp.Resource);
			WriteXmlDefaultFormat(writer, comp);
			WriteXmlDefaultMergeProperties(writer, comp);
			// Parameters/LocalVars
			if (ComponentCollection.ShouldSaveEvmeDexVersionFeatures(saveAsVersion, SaveAsVersion.EVMEDEX11))
			{
				// This is reached only when ShouldSaveEvmeDexVersionFeatures accepts the save
				// target against EVMEDEX11; otherwise parameters and local variables are not
				// written at all. Each is also skipped when HasParameters or HasLocalVars returns
				// false.
				if (comp.HasParameters())
					WriteXml(writer, comp.Parameters);
				if (comp.HasLocalVars())
					WriteXml(writer, comp.LocalVars);
			}
			// Script
			WriteSimpleElement(writer, "script", comp.Script, false);
			// Unknown
			if (comp.UnknownXmlElements != null)
				WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
			WriteEndElement(writer, true);
		}

		/// <summary>
		/// Async form of the computed-variable writer, with the same type rule, the same version
		/// gate for parameters and local variables, and the same order.
		/// </summary>
		private static async Task WriteXmlAsync(XmlWriter writer, ComputedVariable comp, int fileVersion, SaveAsVersion saveAsVersion)
		{
			await WriteStartElementAsync(writer, "computation");
			await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
			string s = GetResultTypeStr(comp.ValType, fileVersion);
			if (s != null)
				await WriteAttributeAsync(writer, CMPX_CO_TYPE, s);
			if (comp.UnknownXmlAttributes != null)
				await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
			await WriteXmlTitleAsync(writer, comp);
			await WriteXmlMetaDataElementsAsync(writer, comp);
			if (comp.HasResource())
				await WriteXmlAsync(writer, comp.Resource);
			await WriteXmlDefaultFormatAsync(writer, comp);
			await WriteXmlDefaultMergePropertiesAsync(writer, comp);
			if (ComponentCollection.ShouldSaveEvmeDexVersionFeatures(saveAsVersion, SaveAsVersion.EVMEDEX11))
			{
				if (comp.HasParameters())
					await WriteXmlAsync(writer, comp.Parameters);
				if (comp.HasLocalVars())
					await WriteXmlAsync(writer, comp.LocalVars);
			}
			await WriteSimpleElementAsync(writer, "script", comp.Script, false);
			if (comp.UnknownXmlElements != null)
				await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// ResultType is reset to Undefined before any attribute is read, so an element with no
		/// type attribute reads back as Undefined. A type attribute of "number", "date" or
		/// "trueFalse" maps to the matching ValType, and any other value, including "text", becomes
		/// Text. Prefixed attributes, and those rejected by ApplyXmlAskAttribute, are kept as
		/// unknown.
		/// </summary>
		static void ReadXmlAttributes(XmlReader reader, ComputedVariable comp)
		{
			// Default
			comp.ResultType = ValType.Undefined;
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (!string.IsNullOrEmpty(reader.Prefix))
						comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
					else if (reader.LocalName == CMPX_NAME)
					{
						comp.Name = reader.Value;
					}
					else if (reader.LocalName == CMPX_CO_TYPE)
						comp.ResultType = reader.Value == "number" ? ValType.Number :
							reader.Value == "date" ? ValType.Date :
							reader.Value == "trueFalse" ? ValType.TrueFalse : ValType.Text;
					else if (!ApplyXmlAskAttribute(comp, reader.LocalName, reader.Value))
						comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
				}
				while (reader.MoveToNextAttribute());
				// Returns the reader to the computation element node, so the caller can test
				// IsEmptyElement and continue with the child elements.
				reader.MoveToElement();
			}
		}
		#endregion
	}
}
