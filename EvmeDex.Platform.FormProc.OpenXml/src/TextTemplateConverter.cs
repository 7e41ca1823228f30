using System;
using System.Collections.Generic;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.FormProc.OpenXml
  {
  /// <summary>
  /// Converts a Word document containing EvmeDex instructions from draft 11
  /// format to draft 12 format, upgrading fields, AskFormats, and Numbering
  /// present in the text. The operations of this class must be performed on
  /// a paragraph that is devoid of any content besides EvmeDex instructions.
  /// </summary>
  /// <remarks>
  /// Draft 12 is a completely revised language, and scanner was specifically
  /// updated to accommodate both the draft 12 instructions and the draft 11
  /// instructions. There is no scanning work required to finish the upgrade:
  /// inserting the upgraded instructions into the text is the final step.
  /// </remarks>
  public class TextTemplateConverter
    {
    readonly ITextConverterFormProc _formProc;

    readonly ComponentCollection _componentCollection;

    readonly Platform.Import.InstructionImporter _instructionImporter;

    readonly Utility.IConversionLog _report;

    readonly string _location;

    readonly Utility.IScanner _scanner = Utility.ScannerFactory.CreateTextScanner11("");

    readonly bool _mayHaveTransientParagraphs = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="T:TextTemplateConverter"/> class. The dependencies and
    /// source folder path are passed on to the instruction importer.
    /// </summary>
    /// <param name="report">The instructions upgrade log.</param>
    /// <param name="componentCollection">The component collection.</param>
    public TextTemplateConverter(ITextConverterFormProc formProc, ComponentCollection componentCollection, ISet<Parser.FileDependency> dependencies, string sourceFolderPath, Utility.IConversionLog report, bool mayHaveTransientParagraphs, string location)
      {
      _formProc = formProc;
      _componentCollection = componentCollection;
      _instructionImporter = new Platform.Import.InstructionImporter(dependencies, sourceFolderPath);
      _report = report;
      _mayHaveTransientParagraphs = mayHaveTransientParagraphs;
      _location = location;
      }

    /// <summary>
    /// Converts the OpenXml file from draft 11 instruction format to draft 12.
    /// </summary>
    public void ConvertFrom11To12()
      {
      // must stamp this on so later code knows the document is specific to EvmeDex 11
      _formProc.SetEvmeDexVersion();
      _formProc.UpdateWordCompatibility();
      // instruct the field appearance manger to update the fields
      _formProc.SetDocVar("HDFieldAppearanceNeedsUpdate", true.ToString());
      // Fields are upgraded only after the version stamp, compatibility update and appearance flag
      // are set on the document.
      UpgradeFields();
      }

    private void UpgradeFields()
      {
      // The first pass upgrades every field and collects only the REPEAT and END REPEAT fields it
      // inserted, in document order. The second pass reads that list to find table repeats that
      // have no matching END REPEAT.
      var insertedEndRepeatFields = UpgradeExistingFields();

      InsertMissingEndRepeatFields(insertedEndRepeatFields);
      }

    private IList<IConverterField> UpgradeExistingFields()
      {
      var insertedEndRepeatFields = new List<IConverterField>();

      // Each old field is deleted before its replacement is inserted. This loop must not rely on
      // position state kept from before the delete.
      while (_formProc.GetNextField11())
        {
        var fieldInfo = GetCurrentFieldInfo();
        // The field text and paragraph position are read before this delete, because they cannot
        // be read from the document afterwards.
        _formProc.DeleteField11();

        var field = InsertUpgradedField(
          fieldInfo,
          _formProc);

        // A null field means the instruction was removed as unsupported. Nothing was inserted, so
        // there is nothing to track.
        var isNullField = field == null;
        if (!isNullField)
          {
          // Both REPEAT and END REPEAT are kept so that IsRepeatInTableRowRepeat can balance
          // nesting within a cell.
          if (fieldInfo.InitialToken == Platform.Utility.Token.repeatTkn
          || fieldInfo.InitialToken == Platform.Utility.Token.endRepeatTkn)
            {
            insertedEndRepeatFields.Add(field);
            }
          }
        }
      return insertedEndRepeatFields;
      }

    private struct FieldInfo
      {
      public bool AtParagraphStart { get; set; }
      public bool AtParagraphEnd { get; set; }
      public string FieldText { get; set; }
      public Platform.Utility.Token InitialToken { get; set; }
      public bool DeleteEndOfPara { get; set; }
      }

    private FieldInfo GetCurrentFieldInfo()
      {
      var ret = new FieldInfo
        {
          AtParagraphStart = _formProc.IsFieldAtParagraphStart(),
          AtParagraphEnd = _formProc.IsFieldAtParagraphEnd(),
        };

      string fieldText;
      // The text is trimmed so that a trailing '|' is the last character when SetScanSourceText
      // checks for it.
      _formProc.GetFieldText11(out fieldText);
      fieldText = fieldText.Trim();
      ret.FieldText = fieldText;
      bool deleteEndOfPara;
      // This also loads the text into the shared scanner. Later upgrade steps continue scanning
      // from the token read here.
      ret.InitialToken = GetInitialToken(fieldText, out deleteEndOfPara);
      ret.DeleteEndOfPara = deleteEndOfPara;
      return ret;
      }

    private IConverterField InsertUpgradedField(
      FieldInfo fieldInfo,
      ITextConverterFormProc formProc)
      {
      if (IsDeletableField(fieldInfo.InitialToken))
        {
        // USEFORMAT is removed without a warning. The other removable fields are logged as
        // unsupported.
        if (fieldInfo.InitialToken != Utility.Token.useFormatTkn)
          {
          _report.AddWarningEntry(
            string.Format(
              Platform.Import.ImportReportMessages.RemovedUnsupportedField,
              fieldInfo.FieldText));
          }

        // If the field is deleted (removed), make sure the containing paragraph remains.
        if (FieldHasTransientParagraphMark(fieldInfo))
          {
          // Removing a field whose paragraph mark would also be deleted could join two paragraphs.
          // Merging in reverse keeps the containing paragraph.
          formProc.MergeWithNextParagraphReverse();
          }

        return null;
        }

      if (IsAssembleInstruction(fieldInfo.InitialToken))
        {
        fieldInfo = UpgradeAssembleInstruction(fieldInfo);
        }
      else if (IsInsertInstruction(fieldInfo.InitialToken))
        {
        fieldInfo = UpgradeInsertInstruction(fieldInfo);
        }
      else if (IsAskInstruction(fieldInfo.InitialToken))
        {
        fieldInfo = UpgradeAskInstruction(fieldInfo);
        }

      // This runs for every field that was not removed. It scans the rest of the text from where
      // the shared scanner currently stands.
      fieldInfo = UpgradeFormatExample(fieldInfo);

      IConverterField field;
      formProc.InsertField(fieldInfo.FieldText, out field);

      // If the field is another code field (and thus another paragraph follows this one), make sure we don't lose that paragraph.
      if (FieldHasTransientParagraphMark(fieldInfo) && !fieldInfo.AtParagraphStart)
        {
        IConverterField extraField;
        formProc.InsertField(".mr", out extraField);
        }

      return field;
      }

    private bool FieldHasTransientParagraphMark(FieldInfo fieldInfo)
      {
      // All four conditions must hold. If transient paragraphs are ruled out for this document, no
      // paragraph handling is done.
      return
        _mayHaveTransientParagraphs
        && fieldInfo.DeleteEndOfPara
        && IsInstructionField(fieldInfo.InitialToken)
        && fieldInfo.AtParagraphEnd;
      }

    private void SetScanSourceText(string sourceText, out bool deleteEndOfPara)
      {
      deleteEndOfPara = false;

      // A trailing '|' marks a field whose paragraph end is kept. It is stripped before scanning.
      // Any other ending, including empty text, sets deleteEndOfPara. For example, "ASK x|" scans
      // as "ASK x" with deleteEndOfPara false.
      if (sourceText.Length > 0 && sourceText[sourceText.Length - 1] == '|')
        {
        sourceText = sourceText.Substring(0, sourceText.Length - 1);
        }
      else
        {
        deleteEndOfPara = true;
        }

      // The scanner is shared. Every call here resets its source text and position for all later
      // scanner reads.
      _scanner.SetSourceText(sourceText);
      }

    private bool IsDeletableField(Utility.Token startToken)
      {
      // These start tokens mark fields that have no draft 12 form and are removed instead of
      // upgraded.
      if (startToken == Platform.Utility.Token.weirnTkn
        || startToken == Utility.Token.wBelowTkn
        || startToken == Utility.Token.wAboveTkn
        || startToken == Utility.Token.wCrossTkn
        || startToken == Utility.Token.useFormatTkn)
        {
        return true;
        }
      return false;
      }

    private bool IsInstructionField(Utility.Token startToken)
      {
      switch (startToken)
        {
        case Platform.Utility.Token.showTkn:
        case Utility.Token.assembleTkn:
        case Utility.Token.weirnTkn:
        case Utility.Token.wAboveTkn:
        case Utility.Token.sendTkn:
        case Utility.Token.askTkn:
        case Utility.Token.repeatTkn:
        case Utility.Token.endRepeatTkn:
        case Utility.Token.indexManyToManyTkn:
        case Utility.Token.indexOneToOneTkn:
        case Utility.Token.askPlainTextTkn:
        case Utility.Token.askRichTextTkn:
          return true;
        default:
          return false;
        }
      }

    private bool IsAssembleInstruction(Utility.Token startToken)
      {
      return startToken == Utility.Token.assembleTkn;
      }

    private bool IsInsertInstruction(Utility.Token startToken)
      {
      return startToken == Utility.Token.insertTkn;
      }

    private bool IsAskInstruction(Utility.Token startToken)
      {
      return startToken == Utility.Token.askTkn;
      }

    private void InsertMissingEndRepeatFields(IList<IConverterField> fields)
      {
      // fieldIndex follows the position in fields, so the lookahead can start at the field after
      // this one.
      int fieldIndex = 0;
      foreach (var field in fields)
        {
        if (IsRowRepeatField(field, fieldIndex, fields))
          {
          var row = _formProc.GetFieldRow(field);
          // A table-row repeat gets its END REPEAT as a new row after the repeat's row. A report
          // entry is added for each one.
          _formProc.InsertFieldAfterRow(row, "END REPEAT");
          _report.AddInfoEntry(Platform.Import.ImportReportMessages.InsertedEndRepeatTableRow);
          }
        fieldIndex++;
        }
      }

    private bool IsRowRepeatField(IConverterField field, int fieldIndex, IList<IConverterField> fields)
      {
      IConverterCell cell;
      if (!IsRepeatInTable(field, out cell))
        {
        return false;
        }
      return IsRepeatInTableRowRepeat(field, fieldIndex, cell, fields);
      }

    private bool IsRepeatInTable(IConverterField field, out IConverterCell cell)
      {
      cell = null;
      if (IsRepeatField(field))
        {
        // A null cell means the field is not inside a table.
        cell = _formProc.GetFieldCell(field);
        }

      return cell != null;
      }

    private bool IsRepeatInTableRowRepeat(IConverterField field, int fieldIndex, IConverterCell cell, IList<IConverterField> fields)
      {
      // See if this is the only <<repeat*>> field in the cell.
      var nestedRepeatLevel = 1;

      // The scan stops at the first field in a different cell, or with no cell. The count drops to
      // 0 once an END REPEAT in the same cell closes this repeat.
      for (var i = fieldIndex + 1; i < fields.Count && nestedRepeatLevel > 0; i++)
        {
        var fld = fields[i];

        var fldCell = _formProc.GetFieldCell(fld);
        if (fldCell == null || !fldCell.Equals(cell))
          {
          break;
          }

        if (IsRepeatField(fld))
          {
          nestedRepeatLevel++;
          }
        else if (IsEndRepeatField(fld))
          {
          nestedRepeatLevel--;
          }
        }

      // A result of 1 means no END REPEAT in this cell closed the repeat, so the repeat spans the
      // row. A nested REPEAT with no matching END REPEAT also leaves the count above 1 and gives
      // false.
      return nestedRepeatLevel == 1;
      }

    private bool IsRepeatField(IConverterField field)
      {
      // This rescans the field text, which replaces the shared scanner's source.
      return
        GetInitialToken(field.FieldText) == Utility.Token.repeatTkn;
      }

    private bool IsEndRepeatField(IConverterField field)
      {
      return
        GetInitialToken(field.FieldText) == Utility.Token.endRepeatTkn;
      }

    private Utility.Token GetInitialToken(string fieldText)
      {
      bool deleteEndOfPara;
      return GetInitialToken(fieldText, out deleteEndOfPara);
      }

    private Utility.Token GetInitialToken(string fieldText, out bool deleteEndOfPara)
      {
      SetScanSourceText(fieldText, out deleteEndOfPara);
      return _scanner.GetToken(true);
      }

    /// <summary>
    /// If the field is an Assemble instruction, the instruction is upgraded.
    /// </summary>
    /// <param name="fieldInfo">State of the field.</param>
    private FieldInfo UpgradeAssembleInstruction(FieldInfo fieldInfo)
      {
      if (fieldInfo.InitialToken != Utility.Token.assembleTkn)
        {
        return fieldInfo;
        }

      // If the scanner's current token is not ASSEMBLE, the text is rescanned so the importer
      // starts just after the ASSEMBLE token.
      if (_scanner.GetTokenText() != "ASSEMBLE" && GetInitialToken(fieldInfo.FieldText) != Utility.Token.assembleTkn)
        {
        return fieldInfo;
        }

      _instructionImporter
        .ConvertAssembleInstruction(_scanner, _report, true, _location);

      // The field text is replaced only when the importer changed the scanner's source. Otherwise
      // the original text is kept.
      if (_scanner.SourceTextModified())
        {
        fieldInfo.FieldText = _scanner.GetSourceText();
        }

      return fieldInfo;
      }

    /// <summary>
    /// If the field is an Insert instruction, the instruction is upgraded. The field text is
    /// replaced when the scanner modified it.
    /// </summary>
    /// <param name="fieldInfo">State of the field.</param>
    private FieldInfo UpgradeInsertInstruction(FieldInfo fieldInfo)
      {
      if (fieldInfo.InitialToken != Utility.Token.insertTkn)
        {
        return fieldInfo;
        }

      // This is the same repositioning as for ASSEMBLE, so the converter starts just after INSERT.
      if (_scanner.GetTokenText() != "INSERT" && GetInitialToken(fieldInfo.FieldText) != Utility.Token.insertTkn)
        {
        return fieldInfo;
        }

      _instructionImporter
        .ConvertInsertInstruction(_scanner, _report, true, _location);

      if (_scanner.SourceTextModified())
        {
        fieldInfo.FieldText = _scanner.GetSourceText();
        }

      return fieldInfo;
      }

    /// <summary>
    /// If the field is an Ask instruction, the instruction is upgraded.
    /// </summary>
    /// <param name="fieldInfo">State of the field.</param>
    private FieldInfo UpgradeAskInstruction(FieldInfo fieldInfo)
      {
      if (fieldInfo.InitialToken != Utility.Token.askTkn)
        {
        return fieldInfo;
        }

      // This is the same repositioning as for ASSEMBLE, so the converter starts just after ASK.
      if (_scanner.GetTokenText() != "ASK" && GetInitialToken(fieldInfo.FieldText) != Utility.Token.askTkn)
        {
        return fieldInfo;
        }

      Platform.Import.InstructionImporter.ConvertAskInstruction(_scanner, _report, true, _location);

      if (_scanner.SourceTextModified())
        {
        fieldInfo.FieldText = _scanner.GetSourceText();
        }

      return fieldInfo;
      }

    /// <summary>
    /// Gets the next token of a format example, using a colon as delimiter.
    /// </summary>
    private Utility.Token GetNextFormatToken()
      {
      var stopTokens = new[] { Utility.Token.colonTkn };

      return _scanner.GetToken(":", stopTokens);
      }

    /// <summary>
    /// Upgrades format example values. Names that don't match a format component are
    /// escaped so they are not recognized as component names.
    /// </summary>
    /// <param name="fieldInfo">State of the field.</param>
    private FieldInfo UpgradeFormatExample(FieldInfo fieldInfo)
      {
      // find starting bracket
      var t = _scanner.GetToken(true);
      // The search for the format example stops at the end of the paragraph. A bracket in a later
      // paragraph is never treated as this field's example.
      while (t != Utility.Token.endOfSrcTkn
        && t != Utility.Token.paragraphMarkDotCmdTkn
        && t != Utility.Token.colonTkn)
        {
        t = _scanner.GetToken(true);
        }
      if (t != Utility.Token.colonTkn)
        {
        return fieldInfo;
        }

      // From this point, tokens split on ':', so each piece of the format example is checked on
      // its own.
      for (t = GetNextFormatToken(); t != Utility.Token.endOfSrcTkn; t = GetNextFormatToken())
        {
        var str = _scanner.GetTokenText();

        if (t == Utility.Token.identTkn && !string.IsNullOrEmpty(str))
          {
          // if it's a component name, verify that it exists. If it doesn't, escape it so it looks
          // like an unused format instead of being recognized as a component name
          var fmt = _componentCollection.FindComponent(str, CompMask.M_ALL_FORMATS) as Format;
          // Known formats are replaced by their escaped text. Unknown names are escaped as they
          // stand. The token is rewritten only when escaping changed it.
          var escapedText = FormatUtil.EscapeFormatString(fmt == null ? str : fmt.Text);
          if (str != escapedText)
            {
            _scanner.SetTokenText(escapedText);
            }
          }
        }

      if (_scanner.SourceTextModified())
        {
        fieldInfo.FieldText = _scanner.GetSourceText();
        }
      return fieldInfo;
      }
    }
  }
