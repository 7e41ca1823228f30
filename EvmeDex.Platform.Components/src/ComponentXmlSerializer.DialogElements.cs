/*
 * Serializes dialog-element components to XML and reads computed variables and dialog elements
 * back, as part of a partial static serializer class. Each dialog-element writer opens a shared
 * CMPX_DE wrapper holding the name, the auto-name flag, preserved unknown attributes, title and
 * metadata. It then writes one type-specific inner element, followed by any preserved unknown
 * elements, and closes both. On the read side, a ReadXmlAttributes overload copies unprefixed
 * attributes into the component and returns the reader to the element node, after which ReadXml
 * consumes the element's content. Every synchronous method has an async twin that performs the
 * same steps in the same order, so a change to one must be mirrored in the other.
 */
using System;
using System.Xml;
using System.Linq;
using System.Threading.Tasks;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components {
	public static partial class ComponentXmlSerializer {

		#region ComputedVariable

		/// <summary>
		/// Reads a computation element into the component. Attributes are taken first, while the
		/// reader still sits on the start tag. An empty element is stepped over and leaves every
		/// child-backed property untouched. Otherwise children are read in a fixed order: title,
		/// metadata, optional resource, default format, merge properties, then optional parameters,
		/// local variables and script. Each optional check tests only the current node, so a
		/// namespaced element appearing out of this order is not picked up by its check.
		/// </summary>
		static void ReadXml(XmlReader reader, ComputedVariable comp) {
			ReadXmlAttributes(reader, comp);
			if (reader.IsEmptyElement) {
				ReadToNextElement(reader);
				return;
			}
			ReadToNextElement(reader);
			ReadXmlTitle(reader, comp);
			ReadXmlMetaDataElements(reader, comp);
			// Resource, parameters, local variables and script are each read only when the reader
			// is already on that element, so any of them may be absent.
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
				ReadXml(reader, comp.Resource);
			ReadXmlDefaultFormat(reader, comp);
			ReadXmlDefaultMergeProperties(reader, comp);
			if (reader.Prefix == NsPrefix && reader.LocalName == "parameters")
				ReadXml(reader, comp.Parameters);
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_LOCALVARS)
				ReadXml(reader, comp.LocalVars);
			// The script text is passed through Util.EnforceCRLF before it is stored, so the
			// stored script does not depend on the line endings that reached the reader.
			if (reader.Prefix == NsPrefix && reader.LocalName == "script")
				comp.Script = Util.EnforceCRLF(ReadElementContent(reader));

			// Collects trailing elements whose prefix is not NsPrefix and stores them on the
			// component through AddUnknownXmlElement. The loop stops at the first namespaced
			// element, at a non-element node, or when the reader leaves the Interactive state, for
			// example at end of input.
			while (reader.ReadState == ReadState.Interactive && (reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)) {
				comp.AddUnknownXmlElement(ReadUnknownElement(reader));
			}
			// Expects the closing computation tag; any namespaced element left unread before it is
			// not consumed by the steps above.
			ReadEndElement(reader, NsPrefix, "computation");
		}

		/// <summary>
		/// Async twin of the synchronous computation reader; it follows the same child order and
		/// the same unknown-element loop.
		/// </summary>
		static async Task ReadXmlAsync(XmlReader reader, ComputedVariable comp) {
			ReadXmlAttributes(reader, comp);
			if (reader.IsEmptyElement) {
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
			if (reader.Prefix == NsPrefix && reader.LocalName == "parameters")
				await ReadXmlAsync(reader, comp.Parameters);
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_LOCALVARS)
				await ReadXmlAsync(reader, comp.LocalVars);
			if (reader.Prefix == NsPrefix && reader.LocalName == "script")
				comp.Script = Util.EnforceCRLF(await ReadElementContentAsync(reader));

			while (reader.ReadState == ReadState.Interactive && (reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix)) {
				comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
			}
			await ReadEndElementAsync(reader, NsPrefix, "computation");
		}

		#endregion

		#region TextDialogElement

		/// <summary>
		/// Writes the wrapper, then an inner CMPX_DE_TEXT element whose string content is the text.
		/// Preserved unknown elements go after the inner element has closed, so they remain inside
		/// the wrapper and after the type-specific part.
		/// </summary>
		static void WriteXml(XmlWriter writer, TextDialogElement comp, SaveAsVersion saveAsVersion) {
			WriteStartElement(writer, CMPX_DE);
			WriteAttribute(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				WriteAttribute(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				WriteAttributes(writer, comp.UnknownXmlAttributes);
			WriteXmlTitle(writer, comp);
			WriteXmlMetaDataElements(writer, comp);
			WriteStartElement(writer, CMPX_DE_TEXT);
			// DisplayTextIn is written only when it differs from All. Spreadsheet maps to
			// "spreadsheet" and EditRow maps to the CMPX_DE_EDITROW value. Any other non-All value
			// falls through to "all", which the attribute reader maps back to All, so a round trip
			// never yields an unreadable value.
			if (comp.DisplayTextIn != DisplayTextIn.All) {
				string val = comp.DisplayTextIn == DisplayTextIn.Spreadsheet ? "spreadsheet" : (comp.DisplayTextIn == DisplayTextIn.EditRow ? CMPX_DE_EDITROW : "all");
				WriteAttribute(writer, CMPX_DE_DISPLAYIN, val);
			}
			// The text becomes the inner element's content rather than an attribute, so multi-line
			// text stays in the element body.
			WriteElementString(writer, comp.Text, false);
			WriteEndElement(writer, false);
			if (comp.UnknownXmlElements != null)
				WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
			WriteEndElement(writer, true);
		}

		/// <summary>
		/// Async twin of the text writer; attribute and element order match the synchronous
		/// version.
		/// </summary>
		static async Task WriteXmlAsync(XmlWriter writer, TextDialogElement comp, SaveAsVersion saveAsVersion) {
			await WriteStartElementAsync(writer, CMPX_DE);
			await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				await WriteAttributeAsync(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
			await WriteXmlTitleAsync(writer, comp);
			await WriteXmlMetaDataElementsAsync(writer, comp);
			await WriteStartElementAsync(writer, CMPX_DE_TEXT);
			if (comp.DisplayTextIn != DisplayTextIn.All) {
				string val = comp.DisplayTextIn == DisplayTextIn.Spreadsheet ? "spreadsheet" : (comp.DisplayTextIn == DisplayTextIn.EditRow ? CMPX_DE_EDITROW : "all");
				await WriteAttributeAsync(writer, CMPX_DE_DISPLAYIN, val);
			}
			await WriteElementStringAsync(writer, comp.Text, false);
			await WriteEndElementAsync(writer, false);
			if (comp.UnknownXmlElements != null)
				await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// Looks only at attributes with no prefix, so namespaced attributes are skipped. A missing
		/// displayin attribute leaves DisplayTextIn as it was. Any value other than "spreadsheet"
		/// or the edit-row name becomes All; for example "grid" reads as All.
		/// </summary>
		static void ReadXmlAttributes(XmlReader reader, TextDialogElement comp) {
			if (reader.MoveToFirstAttribute()) {
				do {
					if(string.IsNullOrEmpty(reader.Prefix)) {
						if (reader.LocalName == CMPX_DE_DISPLAYIN)
							comp.DisplayTextIn = reader.Value == "spreadsheet" ? DisplayTextIn.Spreadsheet : (reader.Value == CMPX_DE_EDITROW ? DisplayTextIn.EditRow : DisplayTextIn.All);
					}
				} while (reader.MoveToNextAttribute());
				// Returns the reader from the last attribute to the element node, so the following
				// content read starts from the element itself.
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Attributes must be read before the content, because ReadElementContent moves the reader
		/// past the element. The returned text is normalized with EnforceCRLF before being stored.
		/// </summary>
		static void ReadXml(XmlReader reader, TextDialogElement comp) {
			ReadXmlAttributes(reader, comp);
			comp.Text = Util.EnforceCRLF(ReadElementContent(reader));
		}

		static async Task ReadXmlAsync(XmlReader reader, TextDialogElement comp) {
			ReadXmlAttributes(reader, comp);
			comp.Text = Util.EnforceCRLF(await ReadElementContentAsync(reader));
		}

		#endregion

		#region HorizontalDividerDialogElement

		/// <summary>
		/// Writes the wrapper with an inner CMPX_DE_DIVIDER element that holds all of the divider's
		/// data as attributes: caption, font size and justification. It has no child content.
		/// </summary>
		static void WriteXml(XmlWriter writer, HorizontalDividerDialogElement comp, SaveAsVersion saveAsVersion) {
			WriteStartElement(writer, CMPX_DE);
			WriteAttribute(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				WriteAttribute(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				WriteAttributes(writer, comp.UnknownXmlAttributes);
			WriteXmlTitle(writer, comp);
			WriteXmlMetaDataElements(writer, comp);
			WriteStartElement(writer, CMPX_DE_DIVIDER);
			WriteAttribute(writer, CMPX_DE_TEXT, comp.Caption);
			// A font size of 100 is left out, so the attribute only appears for non-default sizes;
			// for example 120 writes the fontsize attribute and 100 writes nothing.
			if (comp.FontSize != 100)
				WriteAttribute(writer, CMPX_DE_FONTSIZE, comp.FontSize);
			// Left justification is omitted. Center maps to the CMPX_DE_CENTER value and Right
			// maps to "right". Any other non-Left value writes "left", which reads back as Left.
			if (comp.Justification != Justification.Left) {
				string val = comp.Justification == Justification.Center ? CMPX_DE_CENTER : comp.Justification == Justification.Right ? "right" : "left";
				WriteAttribute(writer, CMPX_DE_JUSTIFICATION, val);
			}
			WriteEndElement(writer, false);
			if (comp.UnknownXmlElements != null)
				WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
			WriteEndElement(writer, true);
		}

		/// <summary>
		/// Async twin of the divider writer, with the same default-skipping rules for font size and
		/// justification.
		/// </summary>
		static async Task WriteXmlAsync(XmlWriter writer, HorizontalDividerDialogElement comp, SaveAsVersion saveAsVersion) {
			await WriteStartElementAsync(writer, CMPX_DE);
			await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				await WriteAttributeAsync(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
			await WriteXmlTitleAsync(writer, comp);
			await WriteXmlMetaDataElementsAsync(writer, comp);
			await WriteStartElementAsync(writer, CMPX_DE_DIVIDER);
			await WriteAttributeAsync(writer, CMPX_DE_TEXT, comp.Caption);
			if (comp.FontSize != 100)
				await WriteAttributeAsync(writer, CMPX_DE_FONTSIZE, comp.FontSize);
			if (comp.Justification != Justification.Left) {
				string val = comp.Justification == Justification.Center ? CMPX_DE_CENTER : comp.Justification == Justification.Right ? "right" : "left";
				await WriteAttributeAsync(writer, CMPX_DE_JUSTIFICATION, val);
			}
			await WriteEndElementAsync(writer, false);
			if (comp.UnknownXmlElements != null)
				await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// Caption, font size and justification are read from unprefixed attributes. Font size goes
		/// through Util.StrToInt with 100 as its second argument, the same value the writer treats
		/// as the default. Any justification value other than the center name or "right" becomes
		/// Left.
		/// </summary>
		static void ReadXmlAttributes(XmlReader reader, HorizontalDividerDialogElement comp) {
			if (reader.MoveToFirstAttribute()) {
				do {
					if (string.IsNullOrEmpty(reader.Prefix)) {
						if (reader.LocalName == CMPX_DE_TEXT)
							comp.Caption = Util.EnforceCRLF(reader.Value);
						else if (reader.LocalName == CMPX_DE_FONTSIZE)
							comp.FontSize = Util.StrToInt(reader.Value, 100);
						else if (reader.LocalName == CMPX_DE_JUSTIFICATION)
							comp.Justification = reader.Value == CMPX_DE_CENTER ? Justification.Center : reader.Value == "right" ? Justification.Right : Justification.Left;
					}
				} while (reader.MoveToNextAttribute());
				// Returns the reader to the element node before ReadXml consumes the element.
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// The divider's data lives entirely in attributes, so the content read only advances the
		/// reader and its result is discarded.
		/// </summary>
		static void ReadXml(XmlReader reader, HorizontalDividerDialogElement comp) {
			ReadXmlAttributes(reader, comp);
			ReadElementContent(reader);
		}

		static async Task ReadXmlAsync(XmlReader reader, HorizontalDividerDialogElement comp) {
			ReadXmlAttributes(reader, comp);
			await ReadElementContentAsync(reader);
		}

		#endregion

		#region VerticalSpacingDialogElement

		/// <summary>
		/// Writes the wrapper with an inner CMPX_DE_VERTSPACE element whose only data is the
		/// optional spacing attribute.
		/// </summary>
		static void WriteXml(XmlWriter writer, VerticalSpacingDialogElement comp, SaveAsVersion saveAsVersion) {
			WriteStartElement(writer, CMPX_DE);
			WriteAttribute(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				WriteAttribute(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				WriteAttributes(writer, comp.UnknownXmlAttributes);
			WriteXmlTitle(writer, comp);
			WriteXmlMetaDataElements(writer, comp);
			WriteStartElement(writer, CMPX_DE_VERTSPACE);
			// Spacing of 100 is omitted; any other value, such as 50, is written as the spacing
			// attribute.
			if (comp.Spacing != 100)
				WriteAttribute(writer, CMPX_DE_SPACING, comp.Spacing);
			WriteEndElement(writer, false);
			if (comp.UnknownXmlElements != null)
				WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
			WriteEndElement(writer, true);
		}

		static async Task WriteXmlAsync(XmlWriter writer, VerticalSpacingDialogElement comp, SaveAsVersion saveAsVersion) {
			await WriteStartElementAsync(writer, CMPX_DE);
			await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				await WriteAttributeAsync(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
			await WriteXmlTitleAsync(writer, comp);
			await WriteXmlMetaDataElementsAsync(writer, comp);
			await WriteStartElementAsync(writer, CMPX_DE_VERTSPACE);
			if (comp.Spacing != 100)
				await WriteAttributeAsync(writer, CMPX_DE_SPACING, comp.Spacing);
			await WriteEndElementAsync(writer, false);
			if (comp.UnknownXmlElements != null)
				await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// Only the unprefixed spacing attribute is read, through Util.StrToInt with 100 as the
		/// second argument. When the attribute is missing, Spacing keeps its current value.
		/// </summary>
		static void ReadXmlAttributes(XmlReader reader, VerticalSpacingDialogElement comp) {
			if (reader.MoveToFirstAttribute()) {
				do {
					if (string.IsNullOrEmpty(reader.Prefix)) {
						if (reader.LocalName == CMPX_DE_SPACING)
							comp.Spacing = Util.StrToInt(reader.Value, 100);
					}
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Like the divider, the element has no meaningful content, so the content read only moves
		/// the reader past it.
		/// </summary>
		static void ReadXml(XmlReader reader, VerticalSpacingDialogElement comp) {
			ReadXmlAttributes(reader, comp);
			ReadElementContent(reader);
		}

		static async Task ReadXmlAsync(XmlReader reader, VerticalSpacingDialogElement comp) {
			ReadXmlAttributes(reader, comp);
			await ReadElementContentAsync(reader);
		}

		#endregion

		#region ScriptLinkDialogElement

		/// <summary>
		/// Writes the wrapper with an inner CMPX_DE_SCRIPTLINK element. That element carries the
		/// computed variable's name in a "computation" attribute, followed by the shared link
		/// attributes from WriteXmlLinkAttributes and an optional caption child.
		/// </summary>
		static void WriteXml(XmlWriter writer, ScriptLinkDialogElement comp, SaveAsVersion saveAsVersion) {
			WriteStartElement(writer, CMPX_DE);
			WriteAttribute(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				WriteAttribute(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				WriteAttributes(writer, comp.UnknownXmlAttributes);
			WriteXmlTitle(writer, comp);
			WriteXmlMetaDataElements(writer, comp);
			WriteStartElement(writer, CMPX_DE_SCRIPTLINK);
			WriteAttribute(writer, "computation", comp.ComputedVariableName);
			WriteXmlLinkAttributes(writer, comp);

			// The caption child is written only for a non-empty caption, so a null or empty
			// caption leaves the inner element without children. The reader's empty-element branch
			// handles that case.
			if (!string.IsNullOrEmpty(comp.Caption))
				WriteSimpleElement(writer, CMPX_DE_TEXT, comp.Caption, false);
			// Closes the inner script-link element; the wrapper and any unknown elements follow.
			WriteEndElement(writer, true);
			if (comp.UnknownXmlElements != null)
				WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
			WriteEndElement(writer, true);
		}

		/// <summary>
		/// Async twin of the script-link writer; attribute order and caption rule are the same.
		/// </summary>
		static async Task WriteXmlAsync(XmlWriter writer, ScriptLinkDialogElement comp, SaveAsVersion saveAsVersion) {
			await WriteStartElementAsync(writer, CMPX_DE);
			await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				await WriteAttributeAsync(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
			await WriteXmlTitleAsync(writer, comp);
			await WriteXmlMetaDataElementsAsync(writer, comp);
			await WriteStartElementAsync(writer, CMPX_DE_SCRIPTLINK);
			await WriteAttributeAsync(writer, "computation", comp.ComputedVariableName);
			await WriteXmlLinkAttributesAsync(writer, comp);

			if (!string.IsNullOrEmpty(comp.Caption))
				await WriteSimpleElementAsync(writer, CMPX_DE_TEXT, comp.Caption, false);
			await WriteEndElementAsync(writer, true);
			if (comp.UnknownXmlElements != null)
				await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// The "computation" attribute is matched first. Every other unprefixed attribute is handed
		/// to ApplyXmlLinkAttribute, the same routine used for the other link elements, so shared
		/// link settings are parsed in one place.
		/// </summary>
		static void ReadXmlAttributes(XmlReader reader, ScriptLinkDialogElement comp) {
			if (reader.MoveToFirstAttribute()) {
				do {
					if (string.IsNullOrEmpty(reader.Prefix)) {
						if (reader.LocalName == "computation") {
							comp.ComputedVariableName = reader.Value;
						}
						else {
							ApplyXmlLinkAttribute(comp, reader.LocalName, reader.Value);
						}
					}
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// An empty script-link element has no caption, so the reader just steps over it. Otherwise
		/// it moves to the first child, reads an optional caption and then expects the closing
		/// script-link tag.
		/// </summary>
		static void ReadXml(XmlReader reader, ScriptLinkDialogElement comp) {
			ReadXmlAttributes(reader, comp);
			if (reader.IsEmptyElement) {
				ReadToNextElement(reader);
				return;
			}

			ReadToNextElement(reader);
			// The caption is optional and is read only when the current node is the namespaced
			// text element; its line endings are normalized with EnforceCRLF.
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DE_TEXT)
				comp.Caption = Util.EnforceCRLF(ReadElementContent(reader));

			ReadEndElement(reader, NsPrefix, CMPX_DE_SCRIPTLINK);
		}

		/// <summary>
		/// Async twin of the script-link reader, with the same empty-element shortcut.
		/// </summary>
		static async Task ReadXmlAsync(XmlReader reader, ScriptLinkDialogElement comp) {
			ReadXmlAttributes(reader, comp);
			if (reader.IsEmptyElement) {
				await ReadToNextElementAsync(reader);
				return;
			}

			await ReadToNextElementAsync(reader);
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DE_TEXT)
				comp.Caption = Util.EnforceCRLF(await ReadElementContentAsync(reader));

			await ReadEndElementAsync(reader, NsPrefix, CMPX_DE_SCRIPTLINK);
		}

		#endregion

		#region InterviewEventDialogElement

		/// <summary>
		/// Same layout as the script link, except the inner CMPX_DE_INTERVIEWEVENT element names
		/// its variable in a "linkedVariable" attribute.
		/// </summary>
		static void WriteXml(XmlWriter writer, InterviewEventDialogElement comp, SaveAsVersion saveAsVersion) {
			WriteStartElement(writer, CMPX_DE);
			WriteAttribute(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				WriteAttribute(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				WriteAttributes(writer, comp.UnknownXmlAttributes);
			WriteXmlTitle(writer, comp);
			WriteXmlMetaDataElements(writer, comp);
			WriteStartElement(writer, CMPX_DE_INTERVIEWEVENT);
			WriteAttribute(writer, "linkedVariable", comp.VariableName);
			WriteXmlLinkAttributes(writer, comp);

			// Caption child only when non-empty, matching the reader's optional caption check.
			if (!string.IsNullOrEmpty(comp.Caption))
				WriteSimpleElement(writer, CMPX_DE_TEXT, comp.Caption, false);
			WriteEndElement(writer, true);
			if (comp.UnknownXmlElements != null)
				WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
			WriteEndElement(writer, true);
		}

		/// <summary>
		/// Async twin of the interview-event writer.
		/// </summary>
		static async Task WriteXmlAsync(XmlWriter writer, InterviewEventDialogElement comp, SaveAsVersion saveAsVersion) {
			await WriteStartElementAsync(writer, CMPX_DE);
			await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				await WriteAttributeAsync(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
			await WriteXmlTitleAsync(writer, comp);
			await WriteXmlMetaDataElementsAsync(writer, comp);
			await WriteStartElementAsync(writer, CMPX_DE_INTERVIEWEVENT);
			await WriteAttributeAsync(writer, "linkedVariable", comp.VariableName);
			await WriteXmlLinkAttributesAsync(writer, comp);

			if (!string.IsNullOrEmpty(comp.Caption))
				await WriteSimpleElementAsync(writer, CMPX_DE_TEXT, comp.Caption, false);
			await WriteEndElementAsync(writer, true);
			if (comp.UnknownXmlElements != null)
				await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// "linkedVariable" sets VariableName; other unprefixed attributes go through the shared
		/// link-attribute parser.
		/// </summary>
		static void ReadXmlAttributes(XmlReader reader, InterviewEventDialogElement comp) {
			if (reader.MoveToFirstAttribute()) {
				do {
					if (string.IsNullOrEmpty(reader.Prefix)) {
						if (reader.LocalName == "linkedVariable") {
							comp.VariableName = reader.Value;
						}
						else {
							ApplyXmlLinkAttribute(comp, reader.LocalName, reader.Value);
						}
					}
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Reads the optional caption, then expects the closing interview-event tag; an empty
		/// element skips both steps.
		/// </summary>
		static void ReadXml(XmlReader reader, InterviewEventDialogElement comp) {
			ReadXmlAttributes(reader, comp);
			if (reader.IsEmptyElement) {
				ReadToNextElement(reader);
				return;
			}

			ReadToNextElement(reader);
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DE_TEXT)
				comp.Caption = Util.EnforceCRLF(ReadElementContent(reader));

			ReadEndElement(reader, NsPrefix, CMPX_DE_INTERVIEWEVENT);
		}

		/// <summary>
		/// Async twin of the interview-event reader.
		/// </summary>
		static async Task ReadXmlAsync(XmlReader reader, InterviewEventDialogElement comp) {
			ReadXmlAttributes(reader, comp);
			if (reader.IsEmptyElement) {
				await ReadToNextElementAsync(reader);
				return;
			}

			await ReadToNextElementAsync(reader);
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DE_TEXT)
				comp.Caption = Util.EnforceCRLF(await ReadElementContentAsync(reader));

			await ReadEndElementAsync(reader, NsPrefix, CMPX_DE_INTERVIEWEVENT);
		}

		#endregion

		#region ApplicationLinkDialogElement

		/// <summary>
		/// Same layout as the other links; the inner CMPX_DE_APPLINK element stores the executable
		/// path in an "executable" attribute before the shared link attributes.
		/// </summary>
		static void WriteXml(XmlWriter writer, ApplicationLinkDialogElement comp, SaveAsVersion saveAsVersion) {
			WriteStartElement(writer, CMPX_DE);
			WriteAttribute(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				WriteAttribute(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				WriteAttributes(writer, comp.UnknownXmlAttributes);
			WriteXmlTitle(writer, comp);
			WriteXmlMetaDataElements(writer, comp);
			WriteStartElement(writer, CMPX_DE_APPLINK);
			WriteAttribute(writer, "executable", comp.ExecutableFile);
			WriteXmlLinkAttributes(writer, comp);

			// Caption child only when non-empty.
			if (!string.IsNullOrEmpty(comp.Caption))
				WriteSimpleElement(writer, CMPX_DE_TEXT, comp.Caption, false);
			WriteEndElement(writer, true);
			if (comp.UnknownXmlElements != null)
				WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
			WriteEndElement(writer, true);
		}

		/// <summary>
		/// Async twin of the application-link writer.
		/// </summary>
		static async Task WriteXmlAsync(XmlWriter writer, ApplicationLinkDialogElement comp, SaveAsVersion saveAsVersion) {
			await WriteStartElementAsync(writer, CMPX_DE);
			await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				await WriteAttributeAsync(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
			await WriteXmlTitleAsync(writer, comp);
			await WriteXmlMetaDataElementsAsync(writer, comp);
			await WriteStartElementAsync(writer, CMPX_DE_APPLINK);
			await WriteAttributeAsync(writer, "executable", comp.ExecutableFile);
			await WriteXmlLinkAttributesAsync(writer, comp);

			if (!string.IsNullOrEmpty(comp.Caption))
				await WriteSimpleElementAsync(writer, CMPX_DE_TEXT, comp.Caption, false);
			await WriteEndElementAsync(writer, true);
			if (comp.UnknownXmlElements != null)
				await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);
			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// "executable" sets ExecutableFile; all other unprefixed attributes are passed to
		/// ApplyXmlLinkAttribute.
		/// </summary>
		static void ReadXmlAttributes(XmlReader reader, ApplicationLinkDialogElement comp) {
			if (reader.MoveToFirstAttribute()) {
				do {
					if (string.IsNullOrEmpty(reader.Prefix)) {
						if (reader.LocalName == "executable") {
							comp.ExecutableFile = reader.Value;
						}
						else {
							ApplyXmlLinkAttribute(comp, reader.LocalName, reader.Value);
						}
					}
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Same read pattern as the other links: an empty element is skipped, otherwise an optional
		/// caption is read and the closing application-link tag is expected.
		/// </summary>
		static void ReadXml(XmlReader reader, ApplicationLinkDialogElement comp) {
			ReadXmlAttributes(reader, comp);
			if (reader.IsEmptyElement) {
				ReadToNextElement(reader);
				return;
			}

			ReadToNextElement(reader);
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DE_TEXT)
				comp.Caption = Util.EnforceCRLF(ReadElementContent(reader));

			ReadEndElement(reader, NsPrefix, CMPX_DE_APPLINK);
		}

		/// <summary>
		/// Async twin of the application-link reader.
		/// </summary>
		static async Task ReadXmlAsync(XmlReader reader, ApplicationLinkDialogElement comp) {
			ReadXmlAttributes(reader, comp);
			if (reader.IsEmptyElement) {
				await ReadToNextElementAsync(reader);
				return;
			}

			await ReadToNextElementAsync(reader);
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DE_TEXT)
				comp.Caption = Util.EnforceCRLF(await ReadElementContentAsync(reader));

			await ReadEndElementAsync(reader, NsPrefix, CMPX_DE_APPLINK);
		}

		#endregion

		#region WebLinkDialogElement

		/// <summary>
		/// Writes the wrapper with an inner CMPX_DE_WEBLINK element. It carries the url attribute,
		/// the shared link attributes, then the window-open features attribute, followed by an
		/// optional caption child.
		/// </summary>
		static void WriteXml(XmlWriter writer, WebLinkDialogElement comp, SaveAsVersion saveAsVersion) {
			WriteStartElement(writer, CMPX_DE);
			WriteAttribute(writer, CMPX_NAME, comp.Name);
			if (comp.GenerateNameAutomatically)
				WriteAttribute(writer, CMPX_DE_AUTONAME, true);
			if (comp.UnknownXmlAttributes != null)
				WriteAttributes(writer, comp.UnknownXmlAttributes);
			WriteXmlTitle(writer, comp);
			WriteXmlMetaDataElements(writer, comp);
			WriteStartElement(writer, CMPX_DE_WEBLINK);
			WriteAttribute(writer, "url", comp.Url);
			WriteXmlLinkAttributes(writer, comp);
			// WindowOpenFeatures is written after the shared link attributes and is not subject to
			// the default-skipping used by the divider and spacing writers.
			WriteAttribute(writer, CMPX_DE_WINOPEN, comp.WindowOpenFeatures);

			// As with the other links, the caption child appears only for a non-empty caption.
			if (!string.IsNullOrEmpty(comp.Caption))
				WriteSimpleElement(writer, CMPX_DE_TEXT, comp.Caption, false);
			WriteEndElement(writer, true);
			if (comp.UnknownXmlElements != null)
				WriteUnknownElements(writer, comp.UnknownXmlElements, 3);
			WriteEndElement(writer, true);
		}
	}

	#endregion
}
