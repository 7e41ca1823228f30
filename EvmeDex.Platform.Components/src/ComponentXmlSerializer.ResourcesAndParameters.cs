/*
 * Reads and writes the XML form of several pieces of component data: a Variable's dialog field and
 * column widths, the display options of a link dialog element, help resources, component
 * parameters and local variables. Each writer has an async twin that emits the same elements in
 * the same order. Most readers also have async twins, and both share synchronous attribute
 * helpers. A reader starts on an element, checks its prefix and local name, takes its attributes,
 * then advances with the shared ReadToNextElement and ReadEndElement helpers. The link and
 * resource writers leave out attributes that hold the values their readers assume when an
 * attribute is absent.
 */
using System;
using System.Threading.Tasks;
using System.Xml;

using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Components
{
	public static partial class ComponentXmlSerializer
	{
		#region Variables: Field Width/Widths In Columns---------------------------------------------------

		/// <summary>
		/// Applies the width-type and exact-width attributes to comp as they are met, so attribute
		/// order matters. An exact width read before a width type of default, full or calculated is
		/// overwritten by that type's fixed value, while a width type of exact keeps whatever value
		/// was read. Only attributes without a prefix are considered.
		/// </summary>
		private static void ReadXmlDialogFieldWidthsAttributes(XmlReader reader, Variable comp)
		{
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (String.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_VAR_WIDTHTYPE)
					{
						if (reader.Value == CMPX_VAR_DEFAULT)
						{
							comp.FieldWidth = FieldWidth.Default;
							comp.FieldWidthValue = 0;
						}
						else if (reader.Value == CMPX_VAR_FULL)
						{
							comp.FieldWidth = FieldWidth.Full;
							// For full width the stored value depends on the variable kind: number
							// and multiple-choice variables get -1, and every other kind gets 0.
							comp.FieldWidthValue = (comp.CompType == CompType.numberVarType || comp.CompType == CompType.multChoiceVarType) ? -1 : 0;
						}
						else if (reader.Value == CMPX_VAR_CALCULATED)
						{
							comp.FieldWidth = FieldWidth.Calculated;
							// Traced by kind: a multiple-choice variable gets -2, a number
							// variable gets 0, and any other kind gets -1.
							comp.FieldWidthValue = (comp.CompType == CompType.multChoiceVarType) ? -2 : (comp.CompType == CompType.numberVarType ? 0 : -1);
						}
						else if (reader.Value == CMPX_VAR_EXACT)
						{
							// Exact sets only the kind. FieldWidthValue comes from the exact-width
							// attribute, or keeps its previous value when that attribute is
							// absent.
							comp.FieldWidth = FieldWidth.Exact;
						}
					}
					else if (String.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_VAR_EXACTWIDTH)
					{
						// 0 is passed to Util.StrToInt as the fallback value.
						comp.FieldWidthValue = Util.StrToInt(reader.Value, 0);
					}
				} while (reader.MoveToNextAttribute());
				// Returns the reader from the last attribute to the element node, so the caller's
				// name checks and its next read start from the element itself.
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Only the width types "calculated" and "minimum" (stored as AtLeast) are recognised, and
		/// any other value leaves ColumnWidth unchanged. The minimum width is stored whatever the
		/// type is, so it is kept even when the type is calculated.
		/// </summary>
		private static void ReadXmlDialogColumnWidthsAttributes(XmlReader reader, Variable comp)
		{
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (String.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_VAR_WIDTHTYPE)
					{
						if (reader.Value == CMPX_VAR_CALCULATED)
						{
							comp.ColumnWidth = ColumnWidth.Calculated;
						}
						else if (reader.Value == "minimum")
						{
							comp.ColumnWidth = ColumnWidth.AtLeast;
						}
					}
					else if (String.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_VAR_MINWIDTH)
					{
						comp.ColumnWidthValue = Util.StrToInt(reader.Value, 0);
					}
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Consumes an optional field-width element and then an optional column-width element, in
		/// that order. If the column-width element comes first, the field-width check fails and the
		/// column width is read. A field-width element after it is then left for the caller. Each
		/// element's attributes are read before ReadToNextElement, because advancing leaves the
		/// element they belong to.
		/// </summary>
		private static void ReadXmlDialogFieldWidths(XmlReader reader, Variable comp)
		{
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_VAR_FIELDWIDTH)
			{
				ReadXmlDialogFieldWidthsAttributes(reader, comp);
				ReadToNextElement(reader);
			}
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_VAR_COLWIDTH)
			{
				ReadXmlDialogColumnWidthsAttributes(reader, comp);
				ReadToNextElement(reader);
			}
		}

		/// <summary>
		/// Async twin of ReadXmlDialogFieldWidths. Attribute parsing stays synchronous, and only
		/// the steps that advance the reader are awaited.
		/// </summary>
		private static async Task ReadXmlDialogFieldWidthsAsync(XmlReader reader, Variable comp)
		{
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_VAR_FIELDWIDTH)
			{
				ReadXmlDialogFieldWidthsAttributes(reader, comp);
				await ReadToNextElementAsync(reader);
			}
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_VAR_COLWIDTH)
			{
				ReadXmlDialogColumnWidthsAttributes(reader, comp);
				await ReadToNextElementAsync(reader);
			}
		}

		#endregion

		#region Dialog Elements: Link----------------------------------------------------------------------

		/// <summary>
		/// Writes only the options that differ from what ApplyXmlLinkAttribute assumes when an
		/// attribute is absent: hyperlink display, text shown, image hidden, shown in both desktop
		/// and server, zero button size and no image file. For example, a style of Image alone
		/// emits the text flag as false and the image flag as true. Nothing is written for the
		/// environment when both Desktop and Server are set.
		/// </summary>
		private static void WriteXmlLinkAttributes(XmlWriter writer, LinkDialogElement comp)
		{
			// Any display type other than Hyperlink is marked by writing the CMPX_DE_HYPERLINK
			// constant as the value. ApplyXmlLinkAttribute maps that value back to Button.
			if (comp.LinkDisplayType != LinkDisplayType.Hyperlink)
				WriteAttribute(writer, CMPX_DE_DISPLAYAS, CMPX_DE_HYPERLINK);

			// Style and environment are flag sets, so each bit is tested on its own. A cleared
			// Text bit is written as false because the reader's fallback for it is true.
			if ((comp.LinkDisplayStyle & LinkDisplayStyle.Text) == 0)
				WriteAttribute(writer, CMPX_DE_DISPASTEXT, false);

			if ((comp.LinkDisplayStyle & LinkDisplayStyle.Image) == LinkDisplayStyle.Image)
				WriteAttribute(writer, CMPX_DE_DISPASIMAGE, true);

			if ((comp.LinkDisplayEnvironment & LinkDisplayEnvironment.Desktop) == 0)
				WriteAttribute(writer, CMPX_DE_DISPINDESKTOP, false);

			if ((comp.LinkDisplayEnvironment & LinkDisplayEnvironment.Server) == 0)
				WriteAttribute(writer, CMPX_DE_DISPINSERVER, false);

			if (comp.ButtonWidth != 0)
				WriteAttribute(writer, CMPX_DE_BUTWIDTH, comp.ButtonWidth);

			if (comp.ButtonHeight != 0)
				WriteAttribute(writer, CMPX_DE_BUTHEIGHT, comp.ButtonHeight);

			if (!String.IsNullOrEmpty(comp.ImageFile))
				WriteAttribute(writer, CMPX_DE_IMAGEFILE, comp.ImageFile);
		}

		/// <summary>
		/// Async twin of WriteXmlLinkAttributes; it emits the same attributes under the same
		/// conditions.
		/// </summary>
		private static async Task WriteXmlLinkAttributesAsync(XmlWriter writer, LinkDialogElement comp)
		{
			if (comp.LinkDisplayType != LinkDisplayType.Hyperlink)
				await WriteAttributeAsync(writer, CMPX_DE_DISPLAYAS, CMPX_DE_HYPERLINK);

			if ((comp.LinkDisplayStyle & LinkDisplayStyle.Text) == 0)
				await WriteAttributeAsync(writer, CMPX_DE_DISPASTEXT, false);

			if ((comp.LinkDisplayStyle & LinkDisplayStyle.Image) == LinkDisplayStyle.Image)
				await WriteAttributeAsync(writer, CMPX_DE_DISPASIMAGE, true);

			if ((comp.LinkDisplayEnvironment & LinkDisplayEnvironment.Desktop) == 0)
				await WriteAttributeAsync(writer, CMPX_DE_DISPINDESKTOP, false);

			if ((comp.LinkDisplayEnvironment & LinkDisplayEnvironment.Server) == 0)
				await WriteAttributeAsync(writer, CMPX_DE_DISPINSERVER, false);

			if (comp.ButtonWidth != 0)
				await WriteAttributeAsync(writer, CMPX_DE_BUTWIDTH, comp.ButtonWidth);

			if (comp.ButtonHeight != 0)
				await WriteAttributeAsync(writer, CMPX_DE_BUTHEIGHT, comp.ButtonHeight);

			if (!String.IsNullOrEmpty(comp.ImageFile))
				await WriteAttributeAsync(writer, CMPX_DE_IMAGEFILE, comp.ImageFile);
		}

		/// <summary>
		/// Sets one link property from an attribute name and value and returns true. An
		/// unrecognised name changes nothing and returns false, so the caller can handle that
		/// attribute some other way. Boolean attributes set or clear a single bit, which keeps the
		/// other bits of the same flag set.
		/// </summary>
		private static bool ApplyXmlLinkAttribute(LinkDialogElement comp, string name, string value)
		{
			// Maps CMPX_DE_HYPERLINK to Button and any other value to Hyperlink, the inverse of
			// what the writer emits.
			if (name == CMPX_DE_DISPLAYAS)
				comp.LinkDisplayType = (value == CMPX_DE_HYPERLINK) ? LinkDisplayType.Button : LinkDisplayType.Hyperlink;
			else if (name == CMPX_DE_DISPASTEXT)
			{
				// The fallback of true matches the writer, which emits this flag only when it is
				// false.
				if (Util.StrToBool(value, true))
					comp.LinkDisplayStyle |= LinkDisplayStyle.Text;
				else
					comp.LinkDisplayStyle &= ~LinkDisplayStyle.Text;
			}
			else if (name == CMPX_DE_DISPASIMAGE)
			{
				// Image's fallback is false, matching the writer, which emits this flag only when
				// the bit is set.
				if (Util.StrToBool(value, false))
					comp.LinkDisplayStyle |= LinkDisplayStyle.Image;
				else
					comp.LinkDisplayStyle &= ~LinkDisplayStyle.Image;
			}
			else if (name == CMPX_DE_DISPINDESKTOP)
			{
				if (Util.StrToBool(value, true))
					comp.LinkDisplayEnvironment |= LinkDisplayEnvironment.Desktop;
				else
					comp.LinkDisplayEnvironment &= ~LinkDisplayEnvironment.Desktop;
			}
			else if (name == CMPX_DE_DISPINSERVER)
			{
				if (Util.StrToBool(value, true))
					comp.LinkDisplayEnvironment |= LinkDisplayEnvironment.Server;
				else
					comp.LinkDisplayEnvironment &= ~LinkDisplayEnvironment.Server;
			}
			else if (name == CMPX_DE_BUTWIDTH)
				comp.ButtonWidth = Util.StrToInt(value, 0);
			else if (name == CMPX_DE_BUTHEIGHT)
				comp.ButtonHeight = Util.StrToInt(value, 0);
			else if (name == CMPX_DE_IMAGEFILE)
				comp.ImageFile = value;
			else
				return false;

			return true;
		}

		#endregion

		#region Resources----------------------------------------------------------------------------------

		/// <summary>
		/// Writes a resource element holding one child element chosen by ResourceType. A resource
		/// that Resource.IsNullOrEmpty rejects writes nothing, not even an empty resource element.
		/// The location is stored as boolean flags. The popup and resource-pane flags are written
		/// only for the types whose readers look for them, and the remaining location is implied
		/// when they are absent.
		/// </summary>
		private static void WriteXml(XmlWriter writer, Resource resource)
		{
			if (Resource.IsNullOrEmpty(resource))
				return;

			WriteStartElement(writer, CMPX_RESOURCE);

			// Text is the only type whose payload is element content rather than attributes.
			if (resource.ResourceType == ResourceType.Text)
			{
				WriteStartElement(writer, CMPX_HLP_PLAIN);
				if (resource.ResourceLocation == ResourceLocation.PopupWindow)
					WriteAttribute(writer, CMPX_HLP_POPUP, true);
				if (resource.IsAutoResource)
					WriteAttribute(writer, "auto", true);
				WriteElementString(writer, resource.Text, false);
				WriteEndElement(writer, false);
			}

			if (resource.ResourceType == ResourceType.HtmlHelp)
			{
				WriteStartElement(writer, CMPX_HLP_HTML);
				WriteAttribute(writer, CMPX_HLP_HELPFILE, resource.FileName);
				if (!String.IsNullOrEmpty(resource.Topic))
					WriteAttribute(writer, CMPX_HLP_TOPIC, resource.Topic);
				if (!String.IsNullOrEmpty(resource.CustomView))
					WriteAttribute(writer, CMPX_HLP_CUSTOM, resource.CustomView);
				if (resource.ResourceLocation == ResourceLocation.PopupWindow)
					WriteAttribute(writer, CMPX_HLP_POPUP, true);
				// Location holds a single value, so at most one of these two flags is written. On
				// reading, the popup flag takes precedence.
				if (resource.ResourceLocation == ResourceLocation.ResourcePane)
					WriteAttribute(writer, CMPX_HLP_RESOURCE, true);
				WriteEndElement(writer, true);
			}

			if (resource.ResourceType == ResourceType.WindowsHelp)
			{
				WriteStartElement(writer, CMPX_HLP_WINHELP);
				WriteAttribute(writer, CMPX_HLP_HELPFILE, resource.FileName);
				if (!String.IsNullOrEmpty(resource.Topic))
					WriteAttribute(writer, CMPX_HLP_TOPIC, resource.Topic);
				if (resource.ResourceLocation == ResourceLocation.PopupWindow)
					WriteAttribute(writer, CMPX_HLP_POPUP, true);
				WriteEndElement(writer, true);
			}

			if (resource.ResourceType == ResourceType.FolioInfobase)
			{
				WriteStartElement(writer, CMPX_HLP_FOLIO);
				// Folio reuses FileName and Topic under the infobase and jump-link names, just as
				// the custom-program branch writes them as executable and parameters.
				WriteAttribute(writer, CMPX_HLP_INFOBASE, resource.FileName);
				if (!String.IsNullOrEmpty(resource.Topic))
					WriteAttribute(writer, CMPX_HLP_JUMPLINK, resource.Topic);
				if (!String.IsNullOrEmpty(resource.CustomView))
					WriteAttribute(writer, CMPX_HLP_CUSTOM, resource.CustomView);
				WriteEndElement(writer, true);
			}

			// ResourceType holds one value, so at most one child element is written. A type
			// matching none of the branches still gets an empty resource element.
			if (resource.ResourceType == ResourceType.CustomProgram)
			{
				WriteStartElement(writer, CMPX_HLP_PROGRAM);
				WriteAttribute(writer, "executable", resource.FileName);
				if (!String.IsNullOrEmpty(resource.Topic))
					WriteAttribute(writer, "parameters", resource.Topic);
				WriteEndElement(writer, true);
			}
			else if (resource.ResourceType == ResourceType.Url)
			{
				WriteStartElement(writer, "url");
				// A Url resource writes the Url and AnchorTag fields, not FileName and Topic.
				WriteAttribute(writer, CMPX_HLP_ADDRESS, resource.Url);
				if (!String.IsNullOrEmpty(resource.AnchorTag))
					WriteAttribute(writer, CMPX_HLP_ANCHOR, resource.AnchorTag);
				if (resource.ResourceLocation == ResourceLocation.ResourcePane)
					WriteAttribute(writer, CMPX_HLP_RESOURCE, true);
				WriteEndElement(writer, true);
			}

			WriteEndElement(writer, true);
		}

		/// <summary>
		/// Async twin of the resource writer, emitting the same elements and attributes.
		/// </summary>
		private static async Task WriteXmlAsync(XmlWriter writer, Resource resource)
		{
			if (Resource.IsNullOrEmpty(resource))
				return;

			await WriteStartElementAsync(writer, CMPX_RESOURCE);

			if (resource.ResourceType == ResourceType.Text)
			{
				await WriteStartElementAsync(writer, CMPX_HLP_PLAIN);
				if (resource.ResourceLocation == ResourceLocation.PopupWindow)
					await WriteAttributeAsync(writer, CMPX_HLP_POPUP, true);
				if (resource.IsAutoResource)
					await WriteAttributeAsync(writer, "auto", true);
				await WriteElementStringAsync(writer, resource.Text, false);
				await WriteEndElementAsync(writer, false);
			}

			if (resource.ResourceType == ResourceType.HtmlHelp)
			{
				await WriteStartElementAsync(writer, CMPX_HLP_HTML);
				await WriteAttributeAsync(writer, CMPX_HLP_HELPFILE, resource.FileName);
				if (!String.IsNullOrEmpty(resource.Topic))
					await WriteAttributeAsync(writer, CMPX_HLP_TOPIC, resource.Topic);
				if (!String.IsNullOrEmpty(resource.CustomView))
					await WriteAttributeAsync(writer, CMPX_HLP_CUSTOM, resource.CustomView);
				if (resource.ResourceLocation == ResourceLocation.PopupWindow)
					await WriteAttributeAsync(writer, CMPX_HLP_POPUP, true);
				if (resource.ResourceLocation == ResourceLocation.ResourcePane)
					await WriteAttributeAsync(writer, CMPX_HLP_RESOURCE, true);
				await WriteEndElementAsync(writer, true);
			}

			if (resource.ResourceType == ResourceType.WindowsHelp)
			{
				await WriteStartElementAsync(writer, CMPX_HLP_WINHELP);
				await WriteAttributeAsync(writer, CMPX_HLP_HELPFILE, resource.FileName);
				if (!String.IsNullOrEmpty(resource.Topic))
					await WriteAttributeAsync(writer, CMPX_HLP_TOPIC, resource.Topic);
				if (resource.ResourceLocation == ResourceLocation.PopupWindow)
					await WriteAttributeAsync(writer, CMPX_HLP_POPUP, true);
				await WriteEndElementAsync(writer, true);
			}

			if (resource.ResourceType == ResourceType.FolioInfobase)
			{
				await WriteStartElementAsync(writer, CMPX_HLP_FOLIO);
				await WriteAttributeAsync(writer, CMPX_HLP_INFOBASE, resource.FileName);
				if (!String.IsNullOrEmpty(resource.Topic))
					await WriteAttributeAsync(writer, CMPX_HLP_JUMPLINK, resource.Topic);
				if (!String.IsNullOrEmpty(resource.CustomView))
					await WriteAttributeAsync(writer, CMPX_HLP_CUSTOM, resource.CustomView);
				await WriteEndElementAsync(writer, true);
			}

			if (resource.ResourceType == ResourceType.CustomProgram)
			{
				await WriteStartElementAsync(writer, CMPX_HLP_PROGRAM);
				await WriteAttributeAsync(writer, "executable", resource.FileName);
				if (!String.IsNullOrEmpty(resource.Topic))
					await WriteAttributeAsync(writer, "parameters", resource.Topic);
				await WriteEndElementAsync(writer, true);
			}
			else if (resource.ResourceType == ResourceType.Url)
			{
				await WriteStartElementAsync(writer, "url");
				await WriteAttributeAsync(writer, CMPX_HLP_ADDRESS, resource.Url);
				if (!String.IsNullOrEmpty(resource.AnchorTag))
					await WriteAttributeAsync(writer, CMPX_HLP_ANCHOR, resource.AnchorTag);
				if (resource.ResourceLocation == ResourceLocation.ResourcePane)
					await WriteAttributeAsync(writer, CMPX_HLP_RESOURCE, true);
				await WriteEndElementAsync(writer, true);
			}

			await WriteEndElementAsync(writer, true);
		}

		/// <summary>
		/// The location is worked out after all attributes are read, so attribute order does not
		/// matter. With no popup flag, a text resource is shown in the EvmeDexApp location, not in
		/// a window.
		/// </summary>
		private static void ReadXmlAttributesText(XmlReader reader, Resource resource)
		{
			bool showResponseWindow = false;
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					// Attributes here are matched by local name alone, whatever their prefix,
					// unlike the variable and parameter readers.
					if (reader.LocalName == CMPX_HLP_POPUP)
						showResponseWindow = Util.StrToBool(reader.Value, false);
					else if (reader.LocalName == "auto")
						resource.IsAutoResource = Util.StrToBool(reader.Value, false);
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			resource.ResourceLocation = (showResponseWindow ? ResourceLocation.PopupWindow : ResourceLocation.ResourcePane);
		}

		/// <summary>
		/// Reads the file, topic and custom view, then derives the location once every attribute
		/// has been seen. The popup flag wins over the resource flag, and with neither flag the
		/// resource opens in a window. For example, popup false with resource true gives
		/// ResourcePane.
		/// </summary>
		private static void ReadXmlAttributesHtmlHelp(XmlReader reader, Resource resource)
		{
			bool showResponseWindow = false;
			bool isResource = false;
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (reader.LocalName == CMPX_HLP_HELPFILE)
						resource.FileName = reader.Value;
					else if (reader.LocalName == CMPX_HLP_TOPIC)
						resource.Topic = reader.Value;
					else if (reader.LocalName == CMPX_HLP_CUSTOM)
						resource.CustomView = reader.Value;
					else if (reader.LocalName == CMPX_HLP_POPUP)
						showResponseWindow = Util.StrToBool(reader.Value, false);
					else if (reader.LocalName == CMPX_HLP_RESOURCE)
						isResource = Util.StrToBool(reader.Value, false);
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			resource.ResourceLocation = (showResponseWindow ? ResourceLocation.PopupWindow : (isResource ? ResourceLocation.ResourcePane : ResourceLocation.Window));
		}

		/// <summary>
		/// Windows help reads only the popup flag, so its location is PopupWindow or Window, never
		/// ResourcePane.
		/// </summary>
		private static void ReadXmlAttributesWindowsHelp(XmlReader reader, Resource resource)
		{
			bool showResponseWindow = false;
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (reader.LocalName == CMPX_HLP_HELPFILE)
						resource.FileName = reader.Value;
					else if (reader.LocalName == CMPX_HLP_TOPIC)
						resource.Topic = reader.Value;
					else if (reader.LocalName == CMPX_HLP_POPUP)
						showResponseWindow = Util.StrToBool(reader.Value, false);
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			resource.ResourceLocation = (showResponseWindow ? ResourceLocation.PopupWindow : ResourceLocation.Window);
		}

		/// <summary>
		/// The infobase and jump-link attributes fill FileName and Topic. Folio has no location
		/// attributes, so its location is always Window.
		/// </summary>
		private static void ReadXmlAttributesFolioInfobase(XmlReader reader, Resource resource)
		{
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (reader.LocalName == CMPX_HLP_INFOBASE)
						resource.FileName = reader.Value;
					else if (reader.LocalName == CMPX_HLP_JUMPLINK)
						resource.Topic = reader.Value;
					else if (reader.LocalName == CMPX_HLP_CUSTOM)
						resource.CustomView = reader.Value;
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			resource.ResourceLocation = ResourceLocation.Window;
		}

		/// <summary>
		/// Sets the type as well as reading executable and parameters into FileName and Topic. The
		/// location is always Window.
		/// </summary>
		private static void ReadXmlAttributesCustomProgram(XmlReader reader, Resource resource)
		{
			resource.ResourceType = ResourceType.CustomProgram;
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (reader.LocalName == "executable")
						resource.FileName = reader.Value;
					else if (reader.LocalName == "parameters")
						resource.Topic = reader.Value;
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			resource.ResourceLocation = ResourceLocation.Window;
		}

		/// <summary>
		/// A Url resource goes to the resource pane only when its resource flag is true, and to a
		/// window otherwise. No popup flag is read for this type.
		/// </summary>
		private static void ReadXmlAttributesUrl(XmlReader reader, Resource resource)
		{
			bool isResource = false;
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (reader.LocalName == CMPX_HLP_ADDRESS)
						resource.Url = reader.Value;
					else if (reader.LocalName == CMPX_HLP_ANCHOR)
						resource.AnchorTag = reader.Value;
					else if (reader.LocalName == CMPX_HLP_RESOURCE)
						isResource = Util.StrToBool(reader.Value, false);
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			resource.ResourceLocation = (isResource ? ResourceLocation.ResourcePane : ResourceLocation.Window);
		}

		/// <summary>
		/// Works only when the reader is on the resource element, and does nothing otherwise. It
		/// steps into the first child and fills resource according to that child's name, reading
		/// the child's attributes before advancing past it. A child matching none of the names
		/// leaves resource unchanged, and control passes straight to ReadEndElement.
		/// </summary>
		private static void ReadXml(XmlReader reader, Resource resource)
		{
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
			{
				ReadToNextElement(reader);

				if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_HLP_PLAIN)
				{
					resource.ResourceType = ResourceType.Text;
					ReadXmlAttributesText(reader, resource);
					// The text child is the one case with content, so it is read through
					// ReadElementContent instead of being skipped with ReadToNextElement. The text
					// passes through Util.EnforceCRLF before it is stored.
					resource.Text = Util.EnforceCRLF(ReadElementContent(reader));
				}
				else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_HLP_HTML)
				{
					resource.ResourceType = ResourceType.HtmlHelp;
					ReadXmlAttributesHtmlHelp(reader, resource);
					ReadToNextElement(reader);
				}
				else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_HLP_WINHELP)
				{
					resource.ResourceType = ResourceType.WindowsHelp;
					ReadXmlAttributesWindowsHelp(reader, resource);
					ReadToNextElement(reader);
				}
				else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_HLP_FOLIO)
				{
					resource.ResourceType = ResourceType.FolioInfobase;
					ReadXmlAttributesFolioInfobase(reader, resource);
					ReadToNextElement(reader);
				}
				else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_HLP_PROGRAM)
				{
					resource.ResourceType = ResourceType.CustomProgram;
					ReadXmlAttributesCustomProgram(reader, resource);
					ReadToNextElement(reader);
				}
				else if (reader.Prefix == NsPrefix && reader.LocalName == "url")
				{
					resource.ResourceType = ResourceType.Url;
					ReadXmlAttributesUrl(reader, resource);
					ReadToNextElement(reader);
				}
				
				ReadEndElement(reader, NsPrefix, CMPX_RESOURCE);
			}
		}

		/// <summary>
		/// Async twin of the resource reader. The attribute readers are shared and run
		/// synchronously on the current element.
		/// </summary>
		private static async Task ReadXmlAsync(XmlReader reader, Resource resource)
		{
			if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE)
			{
				await ReadToNextElementAsync(reader);

				if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_HLP_PLAIN)
				{
					resource.ResourceType = ResourceType.Text;
					ReadXmlAttributesText(reader, resource);
					resource.Text = Util.EnforceCRLF(await ReadElementContentAsync(reader));
				}
				else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_HLP_HTML)
				{
					resource.ResourceType = ResourceType.HtmlHelp;
					ReadXmlAttributesHtmlHelp(reader, resource);
					await ReadToNextElementAsync(reader);
				}
				else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_HLP_WINHELP)
				{
					resource.ResourceType = ResourceType.WindowsHelp;
					ReadXmlAttributesWindowsHelp(reader, resource);
					await ReadToNextElementAsync(reader);
				}
				else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_HLP_FOLIO)
				{
					resource.ResourceType = ResourceType.FolioInfobase;
					ReadXmlAttributesFolioInfobase(reader, resource);
					await ReadToNextElementAsync(reader);
				}
				else if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_HLP_PROGRAM)
				{
					resource.ResourceType = ResourceType.CustomProgram;
					ReadXmlAttributesCustomProgram(reader, resource);
					await ReadToNextElementAsync(reader);
				}
				else if (reader.Prefix == NsPrefix && reader.LocalName == "url")
				{
					resource.ResourceType = ResourceType.Url;
					ReadXmlAttributesUrl(reader, resource);
					await ReadToNextElementAsync(reader);
				}
				
				await ReadEndElementAsync(reader, NsPrefix, CMPX_RESOURCE);
			}
		}

		#endregion

		#region Components: Parameters---------------------------------------------------------------------

		/// <summary>
		/// Writes a parameters element with one param child per entry, in index order. Each child
		/// carries the name and the type converted by LocalValTypeToXmlString. A null definition,
		/// or one with no parameters, writes nothing, so an empty parameters element never appears.
		/// </summary>
		private static void WriteXml(XmlWriter writer, CompParametersDef def)
		{
			int cParams = (def == null) ? 0 : def.NumParams();
			if (cParams > 0)
			{
				WriteStartElement(writer, "parameters");
				for (int iP = 0; iP < cParams; iP++)
				{
					WriteStartElement(writer, CMPX_PARAM);
					WriteAttribute(writer, CMPX_NAME, def.GetParam(iP).Name);
					WriteAttribute(writer, "type", LocalValTypeToXmlString(def.GetParam(iP).Type));
					WriteEndElement(writer, true);
				}
				WriteEndElement(writer, true);
			}
		}

		/// <summary>
		/// Async twin of the parameter writer, with the same null and empty handling.
		/// </summary>
		private static async Task WriteXmlAsync(XmlWriter writer, CompParametersDef def)
		{
			int cParams = (def == null) ? 0 : def.NumParams();
			if (cParams > 0)
			{
				await WriteStartElementAsync(writer, "parameters");
				for (int iP = 0; iP < cParams; iP++)
				{
					await WriteStartElementAsync(writer, CMPX_PARAM);
					await WriteAttributeAsync(writer, CMPX_NAME, def.GetParam(iP).Name);
					await WriteAttributeAsync(writer, "type", LocalValTypeToXmlString(def.GetParam(iP).Type));
					await WriteEndElementAsync(writer, true);
				}
				await WriteEndElementAsync(writer, true);
			}
		}

		/// <summary>
		/// Returns the unprefixed name and type attributes of a param element. A missing name comes
		/// back as an empty string and a missing type as Text.
		/// </summary>
		private static void ReadXmlParamsAttributes(XmlReader reader, out string name, out ValType valType)
		{
			name = string.Empty;
			valType = ValType.Text;
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (String.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_NAME)
						name = reader.Value;
					else if (String.IsNullOrEmpty(reader.Prefix) && reader.LocalName == "type")
						valType = XmlStringToLocalValType(reader.Value);
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		/// <summary>
		/// Reads consecutive param elements into def while the current element is a param, then
		/// hands the parameters end tag to ReadEndElement. A param with an empty or missing name is
		/// skipped but still advanced past, so later parameters are still read. def is dereferenced
		/// only when a named parameter is added.
		/// </summary>
		private static void ReadXml(XmlReader reader, CompParametersDef def)
		{
			if (reader.Prefix == NsPrefix && reader.LocalName == "parameters")
			{
				ReadToNextElement(reader);
				while (reader.Prefix == NsPrefix && reader.LocalName == CMPX_PARAM)
				{
					string name;
					EvmeDex.Platform.Answers.ValType valType;
					ReadXmlParamsAttributes(reader, out name, out valType);
					if (!String.IsNullOrEmpty(name))
						def.Add(new CompParameterDef(name, valType));
					ReadToNextElement(reader);
				}
				ReadEndElement(reader, NsPrefix, "parameters");
			}
		}

		/// <summary>
		/// Async twin of the parameter reader; attribute parsing is shared, and only advancing is
		/// awaited.
		/// </summary>
		private static async Task ReadXmlAsync(XmlReader reader, CompParametersDef def)
		{
			if (reader.Prefix == NsPrefix && reader.LocalName == "parameters")
			{
				await ReadToNextElementAsync(reader);
				while (reader.Prefix == NsPrefix && reader.LocalName == CMPX_PARAM)
				{
					string name;
					EvmeDex.Platform.Answers.ValType valType;
					ReadXmlParamsAttributes(reader, out name, out valType);
					if (!String.IsNullOrEmpty(name))
						def.Add(new CompParameterDef(name, valType));
					await ReadToNextElementAsync(reader);
				}
				await ReadEndElementAsync(reader, NsPrefix, "parameters");
			}
		}
		#endregion

		#region Components: Local Variables----------------------------------------------------------------

		/// <summary>
		/// Same layout and type encoding as the parameter writer, using the local-variable element
		/// names. Nothing is written for a null or empty definition.
		/// </summary>
		private static void WriteXml(XmlWriter writer, LocalVarsDef def)
		{
			int cVars = (def == null) ? 0 : def.NumVars();
			if (cVars > 0)
			{
				WriteStartElement(writer, CMPX_LOCALVARS);
				for (int iV = 0; iV < cVars; iV++)
				{
					WriteStartElement(writer, CMPX_LOCALVAR);
					WriteAttribute(writer, CMPX_NAME, def.GetVar(iV).Name);
					WriteAttribute(writer, "type", LocalValTypeToXmlString(def.GetVar(iV).Type));
					WriteEndElement(writer, true);
				}
				WriteEndElement(writer, true);
			}
		}

		/// <summary>
		/// Async twin of the local-variable writer.
		/// </summary>
		private static async Task WriteXmlAsync(XmlWriter writer, LocalVarsDef def)
		{
			int cVars = (def == null) ? 0 : def.NumVars();
			if (cVars > 0)
			{
				await WriteStartElementAsync(writer, CMPX_LOCALVARS);
				for (int iV = 0; iV < cVars; iV++)
				{
					await WriteStartElementAsync(writer, CMPX_LOCALVAR);
					await WriteAttributeAsync(writer, CMPX_NAME, def.GetVar(iV).Name);
					await WriteAttributeAsync(writer, "type", LocalValTypeToXmlString(def.GetVar(iV).Type));
					await WriteEndElementAsync(writer, true);
				}
				await WriteEndElementAsync(writer, true);
			}
		}

		/// <summary>
		/// Same defaults as the parameter attribute reader: a missing name gives an empty string, a
		/// missing type gives Text, and prefixed attributes are ignored.
		/// </summary>
		private static void ReadXmlLocalVarsAttributes(XmlReader reader, out string name, out ValType valType)
		{
			name = string.Empty;
			valType = ValType.Text;
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					if (String.IsNullOrEmpty(reader.Prefix) && reader.LocalName == CMPX_NAME)
						name = reader.Value;
					else if (String.IsNullOrEmpty(reader.Prefix) && reader.LocalName == "type")
						valType = XmlStringToLocalValType(reader.Value);
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
		}

		#endregion
	}
}
