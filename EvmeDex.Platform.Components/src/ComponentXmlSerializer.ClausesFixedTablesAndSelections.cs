/*
 * Reads and writes the component XML for web link and image dialog elements and clause variables,
 * and encodes fixed tables and single- and multi-select variables as other component kinds. A
 * fixed table is written as a ComputedVariable whose name carries a suffix and whose script holds
 * the table as JSON. Select variables are written as MultipleChoiceVariables whose options carry
 * option-source, display-column and answer-type data in suffixed strings. TryGetFixedTable,
 * TryGetSingleSelectVariable and TryGetMultiSelectVariable undo that encoding. Each writer has a
 * sync and an async twin that must emit the same sequence. Each reader first scans attributes,
 * then consumes child elements in a fixed order.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components.DialogElements;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Linq;

namespace EvmeDex.Platform.Components {
  /// <summary>
  /// Serializes <see cref="Component"/> objects to and from Component XML (.cmpx).
  /// </summary>
  public static partial class ComponentXmlSerializer {
    #region Xml Write/Read

    /// <summary>
    /// Writes an outer dialog-element node whose name, auto-name flag and preserved unknown
    /// attributes come first, because an XmlWriter only accepts attributes before any child
    /// content. Title and metadata follow, then a nested web link element with its own attributes
    /// and optional caption, then unknown elements.
    /// </summary>
    private static async Task WriteXmlAsync(XmlWriter writer, WebLinkDialogElement comp, SaveAsVersion saveAsVersion) {
      await WriteStartElementAsync(writer, CMPX_DE);

      await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
      if (comp.GenerateNameAutomatically) {
        await WriteAttributeAsync(writer, CMPX_DE_AUTONAME, true);
      }
      // Attributes kept from an earlier read are written back, so markup this code does not
      // understand survives a round trip.
      if (comp.UnknownXmlAttributes is object) {
        await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
      }

      // elements
      await WriteXmlTitleAsync(writer, comp);
      await WriteXmlMetaDataElementsAsync(writer, comp);

      // The nested element's url, link and window-open attributes must be written right after it
      // opens, before the caption child.
      await WriteStartElementAsync(writer, CMPX_DE_WEBLINK);

      // attributes
      await WriteAttributeAsync(writer, "url", comp.Url);
      await WriteXmlLinkAttributesAsync(writer, comp);
      await WriteAttributeAsync(writer, CMPX_DE_WINOPEN, comp.WindowOpenFeatures);

      // may contain: caption

      if (!string.IsNullOrEmpty(comp.Caption)) {
        // An empty or null caption produces no text element, and the reader then leaves Caption
        // untouched.
        await WriteSimpleElementAsync(writer, CMPX_DE_TEXT, comp.Caption, false);
      }

      // Closing the web link element here makes any unknown elements siblings of it inside the
      // outer dialog element, not children of it.
      await WriteEndElementAsync(writer, true);

      if (comp.UnknownXmlElements is object)
        await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);

      await WriteEndElementAsync(writer, true);
    }

    /// <summary>
    /// Only unprefixed attributes are handled. url and the window-open features are stored
    /// directly, and every other name goes to ApplyXmlLinkAttribute. Prefixed attributes are
    /// skipped and are not kept as unknown attributes.
    /// </summary>
    private static void ReadXmlAttributes(XmlReader reader, WebLinkDialogElement comp) {
      if (reader.MoveToFirstAttribute()) {
        do {
          if (string.IsNullOrEmpty(reader.Prefix)) {
            // attributes
            if (reader.LocalName == "url") {
              comp.Url = reader.Value;
            }
            else if (reader.LocalName == CMPX_DE_WINOPEN) {
              comp.WindowOpenFeatures = reader.Value;
            }
            else {
              ApplyXmlLinkAttribute(comp, reader.LocalName, reader.Value);
            }
          }
        } while (reader.MoveToNextAttribute());
        // Returns the reader from the last attribute to the element node, so the caller's
        // IsEmptyElement check and later reads start from the element itself.
        reader.MoveToElement();
      }
    }

    /// <summary>
    /// Expects the reader on the web link element. A self-closing element just advances the reader.
    /// Otherwise the reader moves to the first child, reads an optional caption, and then must find
    /// the closing web link tag.
    /// </summary>
    private static void ReadXml(XmlReader reader, WebLinkDialogElement comp) {
      

      // attributes

      ReadXmlAttributes(reader, comp);

      if (reader.IsEmptyElement) {
        ReadToNextElement(reader);
        return;
      }

      // elements

      ReadToNextElement(reader);

      // may contain: caption

      if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DE_TEXT) {
        // Caption text passes through Util.EnforceCRLF before being stored.
        comp.Caption = Utility.Util.EnforceCRLF(ReadElementContent(reader));
      }

      ReadEndElement(reader, NsPrefix, CMPX_DE_WEBLINK);
    }

    /// <summary>
    /// Async twin of ReadXml for web links; keep the two step sequences identical.
    /// </summary>
    private static async Task ReadXmlAsync(XmlReader reader, WebLinkDialogElement comp) {
      // attributes

      ReadXmlAttributes(reader, comp);

      if (reader.IsEmptyElement) {
        await ReadToNextElementAsync(reader);
        return;
      }

      // elements

      await ReadToNextElementAsync(reader);

      // may contain: caption

      if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DE_TEXT) {
        comp.Caption = Utility.Util.EnforceCRLF(await ReadElementContentAsync(reader));
      }

      await ReadEndElementAsync(reader, NsPrefix, CMPX_DE_WEBLINK);
    }

    /// <summary>
    /// Has the same outer shape as the web link writer, but the nested element is "image" and
    /// carries only the image file and, when set, a position attribute.
    /// </summary>
    private static void WriteXml(XmlWriter writer, ImageDialogElement comp, SaveAsVersion saveAsVersion) {
      WriteStartElement(writer, CMPX_DE);

      WriteAttribute(writer, CMPX_NAME, comp.Name);
      if (comp.GenerateNameAutomatically) {
        WriteAttribute(writer, CMPX_DE_AUTONAME, true);
      }
      if (comp.UnknownXmlAttributes is object) {
        WriteAttributes(writer, comp.UnknownXmlAttributes);
      }

      // elements

      WriteXmlTitle(writer, comp);
      WriteXmlMetaDataElements(writer, comp);

      WriteStartElement(writer, "image");

      // attributes

      WriteAttribute(writer, CMPX_DE_FILE, comp.ImageFile);
      // Left justification is never written, because the reader maps a missing position to Left.
      // Center writes CMPX_DE_CENTER and Right writes "right". Any other value falls through to
      // "left".
      if (comp.Justification != Justification.Left) {
        string val = comp.Justification == Justification.Center ? CMPX_DE_CENTER : comp.Justification == Justification.Right ? "right" : "left";
        WriteAttribute(writer, CMPX_DE_POSITION, val);
      }

      // no end tag

      WriteEndElement(writer, false);

      // Unknown elements go after the image element closes and inside the outer dialog element.
      if (comp.UnknownXmlElements is object)
        WriteUnknownElements(writer, comp.UnknownXmlElements, 3);

      WriteEndElement(writer, true);
    }

    /// <summary>
    /// Async twin of the image writer; keep its output in step with WriteXml.
    /// </summary>
    private static async Task WriteXmlAsync(XmlWriter writer, ImageDialogElement comp, SaveAsVersion saveAsVersion) {
      await WriteStartElementAsync(writer, CMPX_DE);

      await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
      if (comp.GenerateNameAutomatically) {
        await WriteAttributeAsync(writer, CMPX_DE_AUTONAME, true);
      }
      if (comp.UnknownXmlAttributes is object) {
        await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
      }

      // elements

      await WriteXmlTitleAsync(writer, comp);
      await WriteXmlMetaDataElementsAsync(writer, comp);

      await WriteStartElementAsync(writer, "image");

      // attributes

      await WriteAttributeAsync(writer, CMPX_DE_FILE, comp.ImageFile);
      if (comp.Justification != Justification.Left) {
        string val = comp.Justification == Justification.Center ? CMPX_DE_CENTER : comp.Justification == Justification.Right ? "right" : "left";
        await WriteAttributeAsync(writer, CMPX_DE_POSITION, val);
      }

      // no end tag

      await WriteEndElementAsync(writer, false);

      if (comp.UnknownXmlElements is object)
        await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);

      await WriteEndElementAsync(writer, true);
    }

    /// <summary>
    /// Unprefixed file and position attributes are the only ones read. Every other attribute,
    /// prefixed or not, is dropped and is not preserved.
    /// </summary>
    private static void ReadXmlAttributes(XmlReader reader, ImageDialogElement comp) {
      if (reader.MoveToFirstAttribute()) {
        do {
          if (string.IsNullOrEmpty(reader.Prefix)) {
            if (reader.LocalName == CMPX_DE_FILE) {
              comp.ImageFile = reader.Value;
            }
            else if (reader.LocalName == CMPX_DE_POSITION) {
              // Only CMPX_DE_CENTER and "right" are recognized. Anything else, including "left" or
              // a misspelling, yields Left.
              comp.Justification = reader.Value == CMPX_DE_CENTER ? Justification.Center : reader.Value == "right" ? Justification.Right : Justification.Left;
            }
          }
        } while (reader.MoveToNextAttribute());

        reader.MoveToElement();
      }
    }

    /// <summary>
    /// All image data lives in attributes. The element's content is read only to move the reader
    /// past it, and the result is discarded.
    /// </summary>
    private static void ReadXml(XmlReader reader, ImageDialogElement comp) {
      // attributes

      ReadXmlAttributes(reader, comp);

      ReadElementContent(reader);
    }

    private static async Task ReadXmlAsync(XmlReader reader, ImageDialogElement comp) {
      // attributes

      ReadXmlAttributes(reader, comp);

      await ReadElementContentAsync(reader);
    }

    /// <summary>
    /// Child order here (title, metadata, resource, prompt, description, unknown elements) is the
    /// order ReadXml expects. Moving one child on the write side means changing the read sequence
    /// too.
    /// </summary>
    private static void WriteXml(XmlWriter writer, ClauseVariable comp, SaveAsVersion saveAsVersion) {
      WriteStartElement(writer, CMPX_CLAUSE);

      WriteAttribute(writer, CMPX_NAME, comp.Name);
      // An empty identifier is omitted, and yesNoOnSameLine is only written when true, so absent
      // attributes keep the reader's defaults.
      if (!string.IsNullOrEmpty(comp.Identifier)) {
        WriteAttribute(writer, CMPX_CL_IDENTIFIER, comp.Identifier);
      }
      if (comp.TrueFalseSameLine) {
        WriteAttribute(writer, "yesNoOnSameLine", true);
      }
      if (comp.UnknownXmlAttributes is object) {
        WriteAttributes(writer, comp.UnknownXmlAttributes);
      }

      WriteXmlTitle(writer, comp);
      WriteXmlMetaDataElements(writer, comp);

      // The resource child is only emitted when HasResource reports one, and it is read back into
      // comp.Resource.
      if (comp.HasResource()) {
        WriteXml(writer, comp.Resource);
      }

      if (!string.IsNullOrEmpty(comp.Prompt)) {
        WriteSimpleElement(writer, "prompt", comp.Prompt, false);
      }

      if (!string.IsNullOrEmpty(comp.Description)) {
        WriteSimpleElement(writer, CMPX_DESCRIPTION, comp.Description, false);
      }

      if (comp.UnknownXmlElements is object)
        WriteUnknownElements(writer, comp.UnknownXmlElements, 3);

      WriteEndElement(writer, true);
    }

    /// <summary>
    /// Async twin of the clause writer; both must emit the same children in the same order.
    /// </summary>
    private static async Task WriteXmlAsync(XmlWriter writer, ClauseVariable comp, SaveAsVersion saveAsVersion) {
      await WriteStartElementAsync(writer, CMPX_CLAUSE);

      await WriteAttributeAsync(writer, CMPX_NAME, comp.Name);
      if (!string.IsNullOrEmpty(comp.Identifier)) {
        await WriteAttributeAsync(writer, CMPX_CL_IDENTIFIER, comp.Identifier);
      }
      if (comp.TrueFalseSameLine) {
        await WriteAttributeAsync(writer, "yesNoOnSameLine", true);
      }
      if (comp.UnknownXmlAttributes is object) {
        await WriteAttributesAsync(writer, comp.UnknownXmlAttributes);
      }

      await WriteXmlTitleAsync(writer, comp);
      await WriteXmlMetaDataElementsAsync(writer, comp);

      if (comp.HasResource()) {
        await WriteXmlAsync(writer, comp.Resource);
      }

      if (!string.IsNullOrEmpty(comp.Prompt)) {
        await WriteSimpleElementAsync(writer, "prompt", comp.Prompt, false);
      }

      if (!string.IsNullOrEmpty(comp.Description)) {
        await WriteSimpleElementAsync(writer, CMPX_DESCRIPTION, comp.Description, false);
      }

      if (comp.UnknownXmlElements is object)
        await WriteUnknownElementsAsync(writer, comp.UnknownXmlElements, 3);

      await WriteEndElementAsync(writer, true);
    }

    /// <summary>
    /// Prefixed attributes are kept as unknown attributes. Name, identifier and the same-line flag
    /// are stored directly. Any other name is offered to ApplyXmlAskAttribute, and when that
    /// returns false it is also kept as unknown, so nothing is lost on a round trip.
    /// </summary>
    private static void ReadXmlAttributes(XmlReader reader, ClauseVariable comp) {
      if (reader.MoveToFirstAttribute()) {
        do {
          if (!string.IsNullOrEmpty(reader.Prefix)) {
            comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
          }
          else if (reader.LocalName == CMPX_NAME) {
            comp.Name = reader.Value;
          }
          else if (reader.LocalName == CMPX_CL_IDENTIFIER) {
            comp.Identifier = reader.Value;
          }
          else if (reader.LocalName == "yesNoOnSameLine") {
            // A value StrToBool cannot interpret falls back to false.
            comp.TrueFalseSameLine = Util.StrToBool(reader.Value, false);
          }
          else if (!ApplyXmlAskAttribute(comp, reader.LocalName, reader.Value)) {
            comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
          }
        } while (reader.MoveToNextAttribute());

        reader.MoveToElement();
      }
    }

    /// <summary>
    /// Each optional child is recognized only at its own step, by prefix and local name at the
    /// reader's current position. A known element that appears out of order is not picked up by an
    /// earlier step and is left for the remaining steps.
    /// </summary>
    private static void ReadXml(XmlReader reader, ClauseVariable comp) {
      // attributes

      ReadXmlAttributes(reader, comp);

      if (reader.IsEmptyElement) {
        ReadToNextElement(reader);
        return;
      }

      // elements

      ReadToNextElement(reader);

      ReadXmlTitle(reader, comp);
      ReadXmlMetaDataElements(reader, comp);

      if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE) {
        // The resource element is read into the existing comp.Resource object rather than a new
        // one.
        ReadXml(reader, comp.Resource);
      }

      ReadXmlPrompt(reader, comp);

      if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DESCRIPTION) {
        comp.Description = Utility.Util.EnforceCRLF(ReadElementContent(reader));
      }

      // unknown elements

      while (reader.ReadState == System.Xml.ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
        comp.AddUnknownXmlElement(ReadUnknownElement(reader));
      }

      ReadEndElement(reader, NsPrefix, CMPX_CLAUSE);
    }

    /// <summary>
    /// Async twin of the clause reader; keep the step order identical.
    /// </summary>
    private static async Task ReadXmlAsync(XmlReader reader, ClauseVariable comp) {
      // attributes

      ReadXmlAttributes(reader, comp);

      if (reader.IsEmptyElement) {
        await ReadToNextElementAsync(reader);
        return;
      }

      // elements

      await ReadToNextElementAsync(reader);

      await ReadXmlTitleAsync(reader, comp);
      await ReadXmlMetaDataElementsAsync(reader, comp);

      if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_RESOURCE) {
        await ReadXmlAsync(reader, comp.Resource);
      }

      await ReadXmlPromptAsync(reader, comp);

      if (reader.Prefix == NsPrefix && reader.LocalName == CMPX_DESCRIPTION) {
        comp.Description = Utility.Util.EnforceCRLF(await ReadElementContentAsync(reader));
      }

      // unknown elements

      while (reader.ReadState == System.Xml.ReadState.Interactive && reader.NodeType == XmlNodeType.Element && reader.Prefix != NsPrefix) {
        comp.AddUnknownXmlElement(await ReadUnknownElementAsync(reader));
      }

      await ReadEndElementAsync(reader, NsPrefix, CMPX_CLAUSE);
    }

    /// <summary>
    /// Encodes the table as a TextList ComputedVariable named with TEMP_FIXEDTABLE appended to the
    /// table's name or to nameOverride. Its script is TEMP_FIXEDTABLE_SCRIPTPREFIX followed by
    /// compact JSON of the form {"Fields":[{Name,Type,IsKey,IsOptional}],"Rows":[[cell,...],...]}.
    /// </summary>
    private static ComputedVariable ToComputation(FixedTable comp, string nameOverride) {
      // We compute a single-line string from this computation when we read it back in,
      // so that we don't mess with the line ends in any of the embedded string data
      // when exporting a component XML document.

      // We're not worrying about the possibility of the user having created a ComputedVariable
      // with our script prefix:
      // * Our special name suffix makes it unlikely a custom ComputedVariable would be recognized as an FixedTable.
      var cv = new ComputedVariable(
        (nameOverride ?? comp.Name) + TEMP_FIXEDTABLE,
        Answers.ValType.TextList);
      AssignCmpProps(cv, comp);

      JsonValue rows = Json.NewArray();
      JsonValue fields;
      {
        // Every row is emitted with exactly one cell per field. With 3 fields, a row holding
        // ["a","b"] becomes ["a","b",""], and a row holding four cells keeps only its first three.
        foreach (var row in comp.Rows) {
          var cells = Json.NewArray();
          for (int i = 0; i < comp.Fields.Count; i++) {
            cells.Add(
              row.Cells.Count > i ?
                row.Cells[i] :
                string.Empty);
          }
          rows.Add(cells);
        }

        var arr = Json.NewArray();
        foreach (var f in comp.Fields) {
          var dv = Json.NewObject();
          dv.SetString("Name", f.Name);
          // The field type is stored as the enum's integer and cast back on read, so the numeric
          // values of ValType must stay stable for saved files to load.
          dv.SetInt("Type", (int)f.Type);
          dv.SetBool("IsKey", f.IsKey);
          dv.SetBool("IsOptional", f.IsOptional);
          arr.Add(dv);
        }

        fields = Json.NewObject();
        fields.Set("Fields", arr);
        fields.Set("Rows", rows);
      }
      cv.Script = TEMP_FIXEDTABLE_SCRIPTPREFIX + fields.ToString(/*pretty*/false, /*extPerms*/false);
      return cv;
    }

    /// <summary>
    /// Succeeds only when name is strictly longer than pat and ends with it, so the prefix is never
    /// empty. A name equal to the suffix returns false. On failure, prefix is set to string.Empty.
    /// </summary>
    private static bool TryGetPrefix(string name, string pat, out string prefix) {
      if (!string.IsNullOrEmpty(name) && name.Length > pat.Length && name.EndsWith(pat)) {
        prefix = name.Substring(0, name.Length - pat.Length);
        return true;
      }
      prefix = string.Empty;
      return false;
    }

    /// <summary>
    /// Reverses ToComputation. The name must end with TEMP_FIXEDTABLE. Everything up to and
    /// including the script marker is cut off, and the rest is parsed as JSON. A bare JSON array is
    /// taken as the rows, with field definitions rebuilt from comp.LocalVars. An object supplies
    /// both its Fields and Rows arrays.
    /// </summary>
    private static bool TryGetFixedTable(ComputedVariable comp, out FixedTable fixedTable) {
      if (TryGetPrefix(comp.Name, TEMP_FIXEDTABLE, out string prefix)) {
        fixedTable = new FixedTable(prefix);
        AssignCmpProps(fixedTable, comp);
        var script = comp.Script ?? string.Empty;
        int iprefix = script.IndexOf(TEMP_FIXEDTABLE_SCRIPTPREFIX);
        if (iprefix >= 0) {
          script = script.Substring(iprefix + TEMP_FIXEDTABLE_SCRIPTPREFIX.Length);
        }
        JsonValue json = Json.TryParse(script);
        if (json.IsArray()) {
          // Rows are padded to the number of local variables, and those variables are then turned
          // into fields, stripping their key and optional suffixes.
          BuildRows(json, comp.LocalVars.Count, fixedTable);
          foreach (var localVar in comp.LocalVars) {
            fixedTable.AddField(ToRecordFieldDef(localVar));
          }
        }
        else {
          var arr = json.Get("Fields");
          if (arr is not null && arr.IsArray()) {
            for (int i = 0; i < arr.Count(); i++) {
              var jfield = arr.Get(i);
              var name = jfield.GetString("Name");
              // Mirrors the integer cast used when writing the field type.
              var type = (Answers.ValType)jfield.GetInt("Type");
              var isKey = jfield.GetBool("IsKey");
              var isOpt = jfield.GetBool("IsOptional");

              var field = new RecordFieldDef(name, type, isKey, isOpt);
              fixedTable.Fields.Add(field);
            }
          }

          // Rows are padded to the number of entries in the Fields array.
          BuildRows(json.Get("Rows"), arr.Count(), fixedTable);
        }
        return true;
      }
      fixedTable = null;
      return false;
    }

    /// <summary>
    /// Turns each JSON row into a FixedTableRow of strings. A row whose cells are all empty is
    /// dropped, so blank rows written by ToComputation do not survive a round trip. Kept rows
    /// shorter than fieldCount are padded, and longer ones are left as they are. With fieldCount 3,
    /// ["",""] is dropped and ["x"] becomes ["x","",""].
    /// </summary>
    private static void BuildRows(JsonValue rows, int fieldCount, FixedTable fixedTable) {
      if (rows is not null && rows.IsArray()) {
        for (int i = 0; i < rows.Count(); i++) {
          var fsrow = new FixedTableRow();
          var jrow = rows.Get(i);
          var hasValues = false;
          for (int j = 0; j < jrow.Count(); j++) {
            var value = jrow.Get(j).GetString();
            fsrow.Cells.Add(value);
            if (!string.IsNullOrEmpty(value)) {
              hasValues = true;
            }
          }
          if (hasValues) {
            for (int q = fsrow.Cells.Count; q < fieldCount; q++) {
              // Rows may not be complete; pad them to the field count.
              fsrow.Cells.Add(string.Empty);
            }
            fixedTable.Rows.Add(fsrow);
          }
        }
      }
    }

    /// <summary>
    /// A fixed table has no element of its own: it is written through the ComputedVariable overload
    /// in its encoded form.
    /// </summary>
    private static void WriteXml(XmlWriter writer, FixedTable comp, int fileVersion, SaveAsVersion saveAsVersion, string nameOverride = null) {
      WriteXml(writer, ToComputation(comp, nameOverride), fileVersion, saveAsVersion);
    }

    private static async Task WriteXmlAsync(XmlWriter writer, FixedTable comp, int fileVersion, SaveAsVersion saveAsVersion, string nameOverride = null) {
      await WriteXmlAsync(writer, ToComputation(comp, nameOverride), fileVersion, saveAsVersion);
    }

    /// <summary>
    /// Only the name and prefixed attributes are taken, and prefixed ones are kept as unknown.
    /// Other unprefixed attributes are ignored.
    /// </summary>
    private static void ReadXmlAttributes(XmlReader reader, FixedTable comp) {
      if (reader.MoveToFirstAttribute()) {
        do {
          if (!string.IsNullOrEmpty(reader.Prefix)) {
            comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
          }
          else if (reader.LocalName == CMPX_NAME) {
            comp.Name = reader.Value;
          }
        } while (reader.MoveToNextAttribute());

        reader.MoveToElement();
      }
    }

    /// <summary>
    /// Reads nothing and leaves the reader where it is.
    /// </summary>
    private static void ReadXml(XmlReader reader, FixedTable comp) {
    }

    private static async Task ReadXmlAsync(XmlReader reader, FixedTable comp) {
      await Task.CompletedTask;
    }

    /// <summary>
    /// Encodes the variable as a MultipleChoiceVariable named with TEMP_SINGLE_SELVAR appended.
    /// Option source and display column go into one option's name and prompt, each with its own
    /// suffix. A non-Text answer type goes into a second option as its ToString name plus
    /// TEMP_ANSWERTYPE. For example, OptionSource "States" with no display column yields one option
    /// named "States" plus TEMP_OPTIONSOURCE, with an empty prompt.
    /// </summary>
    private static MultipleChoiceVariable ToMCVariable(SingleSelectVariable comp) {
      // We're not worrying about the possibility of the user having created a MultipleChoiceVariable with our
      // source and display column labels and suffixes: Our special name suffix makes it unlikely a custom
      // MultipleChoiceVariable would be recognized as an SsVariable.

      var mcv = new MultipleChoiceVariable(comp.Name + TEMP_SINGLE_SELVAR);
      AssignVarProps(mcv, comp);
      mcv.Style = SingleSelectVariable.ToMultipleChoiceStyle(comp.Style);
      mcv.OtherAllowed = comp.OtherAllowed;
      // Empty values stay empty instead of becoming a bare suffix, so TryGetPrefix fails for them
      // on read and the property keeps its default.
      string optSrc = !string.IsNullOrEmpty(comp.OptionSource) ? comp.OptionSource + TEMP_OPTIONSOURCE : string.Empty;
      string dispCol = !string.IsNullOrEmpty(comp.DisplayColumn) ? comp.DisplayColumn + TEMP_DISPLAYCOLUMN : string.Empty;
      if (!string.IsNullOrEmpty(optSrc) || !string.IsNullOrEmpty(dispCol)) {
        mcv.AddOption(optSrc, dispCol, null);
      }
      // Text is omitted because TryGetSingleSelectVariable constructs the variable with Text as
      // its answer type.
      if (comp.AnswerType != Answers.ValType.Text) {
        mcv.AddOption(comp.AnswerType.ToString() + TEMP_ANSWERTYPE, string.Empty, null);
      }
      return mcv;
    }

    /// <summary>
    /// Same encoding as the single-select version, with TEMP_MULTI_SELVAR as the name suffix.
    /// NoneOfTheAboveAllowed is carried in OtherAllowed, and TextList is the answer type left
    /// implicit.
    /// </summary>
    private static MultipleChoiceVariable ToMCVariable(MultiSelectVariable comp) {
      // We're not worrying about the possibility of the user having created a MultipleChoiceVariable with our
      // source and display column labels and suffixes: Our special name suffix makes it unlikely a custom
      // MultipleChoiceVariable would be recognized as an MsVariable.

      var mcv = new MultipleChoiceVariable(comp.Name + TEMP_MULTI_SELVAR);
      AssignVarProps(mcv, comp);
      mcv.Style = MultiSelectVariable.ToMultipleChoiceStyle(comp.Style);
      mcv.OtherAllowed = comp.NoneOfTheAboveAllowed;
      string optSrc = !string.IsNullOrEmpty(comp.OptionSource) ? comp.OptionSource + TEMP_OPTIONSOURCE : string.Empty;
      string dispCol = !string.IsNullOrEmpty(comp.DisplayColumn) ? comp.DisplayColumn + TEMP_DISPLAYCOLUMN : string.Empty;
      if (!string.IsNullOrEmpty(optSrc) || !string.IsNullOrEmpty(dispCol)) {
        mcv.AddOption(optSrc, dispCol, null);
      }
      if (comp.AnswerType != Answers.ValType.TextList) {
        mcv.AddOption(comp.AnswerType.ToString() + TEMP_ANSWERTYPE, string.Empty, null);
      }
      return mcv;
    }

    /// <summary>
    /// Reverses ToMCVariable. Every option is tested against all three suffixes, the name for
    /// option source and answer type and the prompt for display column, and a later match
    /// overwrites an earlier one. An answer type that Enum.TryParse rejects leaves the
    /// constructor's Text in place.
    /// </summary>
    private static bool TryGetSingleSelectVariable(MultipleChoiceVariable comp, out SingleSelectVariable selVar) {
      if (TryGetPrefix(comp.Name, TEMP_SINGLE_SELVAR, out string prefix)) {
        selVar = new SingleSelectVariable(prefix, string.Empty, Answers.ValType.Text);
        AssignVarProps(selVar, comp);
        selVar.Style = SingleSelectVariable.ToSingleSelectStyle(comp.Style);
        selVar.OtherAllowed = comp.OtherAllowed;
        foreach (Option opt in comp.Options) {
          var name = opt.Name;
          var displayCol = opt.Prompt;
          if (TryGetPrefix(name, TEMP_OPTIONSOURCE, out prefix)) {
            selVar.OptionSource = prefix;
          }
          if (TryGetPrefix(displayCol, TEMP_DISPLAYCOLUMN, out prefix)) {
            selVar.DisplayColumn = prefix;
          }
          if (TryGetPrefix(name, TEMP_ANSWERTYPE, out prefix) && Enum.TryParse(prefix, out ValType answerType)) {
            selVar.AnswerType = answerType;
          }
        }
        return true;
      }
      selVar = null;
      return false;
    }

    /// <summary>
    /// Reverses the multi-select encoding, with TextList as the fallback answer type and
    /// OtherAllowed restored into NoneOfTheAboveAllowed.
    /// </summary>
    private static bool TryGetMultiSelectVariable(MultipleChoiceVariable comp, out MultiSelectVariable selVar) {
      if (TryGetPrefix(comp.Name, TEMP_MULTI_SELVAR, out string prefix)) {
        selVar = new MultiSelectVariable(prefix, string.Empty, Answers.ValType.TextList);
        AssignVarProps(selVar, comp);
        selVar.Style = MultiSelectVariable.ToMultiSelectStyle(comp.Style);
        selVar.NoneOfTheAboveAllowed = comp.OtherAllowed;
        foreach (Option opt in comp.Options) {
          var name = opt.Name;
          var displayCol = opt.Prompt;
          if (TryGetPrefix(name, TEMP_OPTIONSOURCE, out prefix)) {
            selVar.OptionSource = prefix;
          }
          if (TryGetPrefix(displayCol, TEMP_DISPLAYCOLUMN, out prefix)) {
            selVar.DisplayColumn = prefix;
          }
          if ((TryGetPrefix(name, TEMP_ANSWERTYPE, out prefix) && Enum.TryParse(prefix, out ValType answerType))) {
            selVar.AnswerType = answerType;
          }
        }
        return true;
      }
      selVar = null;
      return false;
    }

    /// <summary>
    /// Joins parent and child names with a dot. For example, "Color" and "Opts" give "Color.Opts".
    /// </summary>
    private static string CombineName(Component comp, Component childComp) {
      return comp.Name + '.' + childComp.Name;
    }

    /// <summary>
    /// Splits on tabs when the name contains any tab, otherwise on dots. "A.B" gives ["A","B"],
    /// while "A.B\tC" gives ["A.B","C"], keeping the dot.
    /// </summary>
    private static string[] SplitName(string fullName) {
      if (fullName.IndexOf('\t') < 0) {
        return fullName.Split('.');
      }
      return fullName.Split('\t');
    }

    /// <summary>
    /// Writes the encoded multiple-choice form first. A non-empty built-in table then follows as
    /// its own encoded ComputedVariable, whose name comes from CombineName plus TEMP_FIXEDTABLE,
    /// for example "Color.Opts" with the suffix.
    /// </summary>
    private static void WriteXml(XmlWriter writer, SingleSelectVariable comp, int fileVersion, SaveAsVersion saveAsVersion) {
      WriteXml(writer, ToMCVariable(comp), saveAsVersion);
      if (!comp.BuiltInIsEmpty) {
        WriteXml(writer, comp.BuiltIn, fileVersion, saveAsVersion, CombineName(comp, comp.BuiltIn));
      }
    }

    /// <summary>
    /// Async twin; writes the same two components in the same order.
    /// </summary>
    private static async Task WriteXmlAsync(XmlWriter writer, SingleSelectVariable comp, int fileVersion, SaveAsVersion saveAsVersion) {
      await WriteXmlAsync(writer, ToMCVariable(comp), saveAsVersion);
      if (!comp.BuiltInIsEmpty) {
        await WriteXmlAsync(writer, comp.BuiltIn, fileVersion, saveAsVersion, CombineName(comp, comp.BuiltIn));
      }
    }

    private static void WriteXml(XmlWriter writer, MultiSelectVariable comp, int fileVersion, SaveAsVersion saveAsVersion) {
      WriteXml(writer, ToMCVariable(comp), saveAsVersion);
      if (!comp.BuiltInIsEmpty) {
        WriteXml(writer, comp.BuiltIn, fileVersion, saveAsVersion, CombineName(comp, comp.BuiltIn));
      }
    }

    private static async Task WriteXmlAsync(XmlWriter writer, MultiSelectVariable comp, int fileVersion, SaveAsVersion saveAsVersion) {
      await WriteXmlAsync(writer, ToMCVariable(comp), saveAsVersion);
      if (!comp.BuiltInIsEmpty) {
        await WriteXmlAsync(writer, comp.BuiltIn, fileVersion, saveAsVersion, CombineName(comp, comp.BuiltIn));
      }
    }

    /// <summary>
    /// Same attribute handling as for clauses without the clause-only names. Unrecognized
    /// attributes are kept as unknown attributes.
    /// </summary>
    private static void ReadXmlAttributes(XmlReader reader, SingleSelectVariable comp) {
      if (reader.MoveToFirstAttribute()) {
        do {
          if (!string.IsNullOrEmpty(reader.Prefix)) {
            comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
          }
          else if (reader.LocalName == CMPX_NAME) {
            comp.Name = reader.Value;
          }
          else if (!ApplyXmlAskAttribute(comp, reader.LocalName, reader.Value)) {
            comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
          }
        } while (reader.MoveToNextAttribute());

        reader.MoveToElement();
      }
    }

    private static void ReadXmlAttributes(XmlReader reader, MultiSelectVariable comp) {
      if (reader.MoveToFirstAttribute()) {
        do {
          if (!string.IsNullOrEmpty(reader.Prefix)) {
            comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
          }
          else if (reader.LocalName == CMPX_NAME) {
            comp.Name = reader.Value;
          }
          else if (!ApplyXmlAskAttribute(comp, reader.LocalName, reader.Value)) {
            comp.AddUnknownXmlAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI, reader.Value);
          }
        } while (reader.MoveToNextAttribute());

        reader.MoveToElement();
      }
    }

    /// <summary>
    /// Reads nothing and leaves the reader where it is.
    /// </summary>
    private static void ReadXml(XmlReader reader, SingleSelectVariable comp) {
    }

    private static async Task ReadXmlAsync(XmlReader reader, SingleSelectVariable comp) {
      await Task.CompletedTask;
    }

    private static void ReadXml(XmlReader reader, MultiSelectVariable comp) {
    }

    private static async Task ReadXmlAsync(XmlReader reader, MultiSelectVariable comp) {
      await Task.CompletedTask;
    }

    /// <summary>
    /// Appends TEMP_ISKEY and then TEMP_ISOPT. ToRecordFieldDef strips them in the reverse order,
    /// so a key, optional field "Id" becomes "Id" plus both suffixes and comes back as "Id" with
    /// both flags set.
    /// </summary>
    private static LocalVarDef ToLocalVarDef(RecordFieldDef field) {
      var name = field.Name;
      if (field.IsKey) {
        name += TEMP_ISKEY;
      }
      if (field.IsOptional) {
        name += TEMP_ISOPT;
      }
      return new LocalVarDef(name, field.Type);
    }

    /// <summary>
    /// The optional suffix must be stripped first because it is the outer one. Testing for the key
    /// suffix first would fail on a name that ends with the optional suffix.
    /// </summary>
    private static RecordFieldDef ToRecordFieldDef(LocalVarDef def) {
      var name = def.Name;
      var isKey = false;
      var isOptional = false;
      if (TryGetPrefix(name, TEMP_ISOPT, out string prefix)) {
        name = prefix;
        isOptional = true;
      }
      if (TryGetPrefix(name, TEMP_ISKEY, out prefix)) {
        name = prefix;
        isKey = true;
      }

      return new RecordFieldDef(name, def.Type, isKey, isOptional);
    }

    /// <summary>
    /// Copies component metadata and then the variable-level settings. Resource is only assigned
    /// when at least one side reports having one, so two variables without resources are left
    /// alone.
    /// </summary>
    private static void AssignVarProps(Variable variable, Variable other) {
      AssignCmpProps(variable, other);
      variable.InternalPrompt = other.InternalPrompt;
      variable.IsAutoPrompt = other.IsAutoPrompt;
      if (variable.HasResource() || other.HasResource()) {
        variable.Resource = other.Resource;
      }
      variable.FieldWidth = other.FieldWidth;
      variable.FieldWidthValue = other.FieldWidthValue;
      variable.ColumnWidth = other.ColumnWidth;
      variable.ColumnWidthValue = other.ColumnWidthValue;
      variable.AskAutomatically = other.AskAutomatically;
      variable.SaveAnswer = other.SaveAnswer;
      variable.WarnIfUnanswered = other.WarnIfUnanswered;
      variable.AutoInterviewAction = other.AutoInterviewAction;
      variable.DefFormat = other.DefFormat;
      variable.DefUnansText = other.DefUnansText;
      variable.DefFillChar = other.DefFillChar;
      variable.DefFieldWidth = other.DefFieldWidth;
      variable.DefAlignment = other.DefAlignment;
    }

    /// <summary>
    /// Copies title, auto-title flag, creation and modification data and annotation. The name is
    /// not copied; callers set it through the constructor.
    /// </summary>
    private static void AssignCmpProps(Component variable, Component other) {
      variable.InternalTitle = other.InternalTitle;
      variable.IsAutoTitle = other.IsAutoTitle;
      variable.CreationDate = other.CreationDate;
      variable.CreatedBy = other.CreatedBy;
      variable.ModificationDate = other.ModificationDate;
      variable.ModifiedBy = other.ModifiedBy;
      variable.Annotation = other.Annotation;
    }

    #endregion
  }
}
