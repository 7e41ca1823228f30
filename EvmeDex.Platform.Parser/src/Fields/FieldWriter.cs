/*
 * Turns a parsed Field object back into its hdscript source text, without surrounding delimiters.
 * Write checks the argument, picks one writer per FieldType, and each writer appends to a single
 * StringBuilder created for that call; the optional comment and preserve-paragraph trailer is
 * added last. Variable, expression, personal-info and token fields also go through
 * WriteMergeFieldPredicate, which appends colon-separated slots in a fixed order: parameters,
 * column, padding, multiple-choice text, format, then list format. Names and format strings in
 * those slots pass through FormatUtil.EscapeFormatString, and a field type with no case makes
 * Write throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvmeDex.Platform.Components;
using System.Diagnostics;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;

namespace EvmeDex.Platform.Parser.Fields
{
    /// <summary>
    /// Holds no fields. Each Write call creates its own StringBuilder, so the private writers share
    /// state only through the builder passed to them during that one call.
    /// </summary>
    public static class FieldWriter
    {
        /// <summary>
        /// Returns the text for one field. With includeTrailer false, only the field body is
        /// returned, without the " // comment" and " |" suffixes.
        /// </summary>
        public static string Write(Field field, bool includeTrailer = true)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            // One builder per call. WriteMergeFieldListFormat relies on this when it inserts "LIST
            // " at index 0, because index 0 is then the start of this field's text.
            StringBuilder fieldText = new StringBuilder();
            // Each case casts to the class that matches the FieldType value. If a field reports a
            // type that its runtime class does not match, the cast throws InvalidCastException
            // before anything is written.
            switch (field.FieldType)
            {
                case FieldType.ImageVariable:
                    WriteImageVariableField((ImageVariableField)field, fieldText);
                    break;
                case FieldType.Variable:
                    WriteVariableField((TextualVariableField)field, fieldText);
                    break;
                // Multiple-choice fields share the variable writer: name plus predicate. The extra
                // multiple-choice slots are added inside the predicate writers through "as
                // MultipleChoiceField" tests, not here.
                case FieldType.MultChoiceVariable:
                    WriteVariableField((MultipleChoiceField)field, fieldText);
                    break;
                case FieldType.PersonalInfo:
                    WritePersonalInfoField((PersonalInfoField)field, fieldText);
                    break;
                case FieldType.Expression:
                    WriteExpressionField((ExpressionField)field, fieldText);
                    break;
                case FieldType.Instruction:
                    WriteInstructionField((OtherInstructionField)field, fieldText);
                    break;
                case FieldType.InsertTemplate:
                    WriteInsertTemplateField((InsertTemplateField)field, fieldText);
                    break;
                case FieldType.InsertClause:
                    WriteInsertClauseField((InsertClauseField)field, fieldText);
                    break;
                case FieldType.InsertClauseLibrary:
                    WriteInsertClauseLibraryField((InsertClauseLibraryField)field, fieldText);
                    break;
                case FieldType.InsertFileImage:
                    WriteInsertFileImageField((InsertFileImageField)field, fieldText);
                    break;
                case FieldType.InsertVariableImage:
                    WriteInsertVariableImageField((InsertVariableImageField)field, fieldText);
                    break;
                case FieldType.InsertVariableTemplate:
                    WriteInsertVariableTemplateField((InsertVariableTemplateField)field, fieldText);
                    break;
                case FieldType.Repeat:
                    WriteRepeatField((RepeatField)field, fieldText);
                    break;
                case FieldType.EndRepeat:
                    WriteEndRepeatField((EndRepeatField)field, fieldText);
                    break;
                case FieldType.IfExpression:
                    WriteIfExpressionField((IfExpressionField)field, fieldText);
                    break;
                case FieldType.ElseIfExpression:
                    WriteElseIfExpressionField((ElseIfExpressionField)field, fieldText);
                    break;
                case FieldType.Else:
                    WriteElseField((ElseField)field, fieldText);
                    break;
                case FieldType.EndIf:
                    WriteEndIfField((EndIfField)field, fieldText);
                    break;
                case FieldType.Span:
                    WriteSpanField((SpanField)field, fieldText);
                    break;
                case FieldType.EndSpan:
                    WriteEndSpanField((EndSpanField)field, fieldText);
                    break;
                case FieldType.Ask:
                    WriteAskField((AskField)field, fieldText);
                    break;
                case FieldType.AskMode:
                    WriteAskModeField((AskModeField)field, fieldText);
                    break;
                case FieldType.AssembleTemplate:
                    WriteAssembleField((AssembleField)field, fieldText);
                    break;
                case FieldType.Play:
                    WritePlayField((PlayField)field, fieldText);
                    break;
                case FieldType.Language:
                    WriteLanguageField((LanguageField)field, fieldText);
                    break;
                case FieldType.Debug:
                    WriteDebugField((DebugField)field, fieldText);
                    break;
                case FieldType.Token:
                    WriteTokenField((TokenField)field, fieldText);
                    break;
                case FieldType.ParagraphNumber:
                    WriteParagraphNumberField((ParagraphNumberField)field, fieldText);
                    break;
                case FieldType.BeginListPunctuation:
                    WriteBeginListPunctMarkerField((BeginListPunctMarkerField)field, fieldText);
                    break;
                case FieldType.FontSizeBegin:
                    WriteFontSizeBeginMarkerField((FontSizeBeginMarkerField)field, fieldText);
                    break;
                case FieldType.WebLinkBegin:
                    WriteWebLinkBeginMarkerField((WebLinkBeginMarkerField)field, fieldText);
                    break;
                case FieldType.Unknown:
                    WriteUnknownField((UnknownField)field, fieldText);
                    break;
                // From here on, each case writes one fixed token with no operands, for example
                // ".pe" for EndListPunctuation or "." for Period.
                case FieldType.EndListPunctuation:
                    WriteSingleItemField(field, ".pe", fieldText);
                    break;
                case FieldType.ListPunctuationDelimiter:
                    WriteSingleItemField(field, ".p", fieldText);
                    break;
                case FieldType.Period:
                    WriteSingleItemField(field, ".", fieldText);
                    break;
                case FieldType.Exclamation:
                    WriteSingleItemField(field, "!", fieldText);
                    break;
                case FieldType.Comma:
                    WriteSingleItemField(field, ",", fieldText);
                    break;
                case FieldType.Semicolon:
                    WriteSingleItemField(field, ";", fieldText);
                    break;
                case FieldType.Colon:
                    WriteSingleItemField(field, ":", fieldText);
                    break;
                case FieldType.QuestionMark:
                    WriteSingleItemField(field, "?", fieldText);
                    break;
                case FieldType.AllCapsBegin:
                    WriteSingleItemField(field, ".a", fieldText);
                    break;
                case FieldType.AllCapsEnd:
                    WriteSingleItemField(field, ".ae", fieldText);
                    break;
                case FieldType.BoldBegin:
                    WriteSingleItemField(field, ".b", fieldText);
                    break;
                case FieldType.BoldEnd:
                    WriteSingleItemField(field, ".be", fieldText);
                    break;
                case FieldType.FontNameEnd:
                    WriteSingleItemField(field, ".fe", fieldText);
                    break;
                case FieldType.HiddenBegin:
                    WriteSingleItemField(field, ".h", fieldText);
                    break;
                case FieldType.HiddenEnd:
                    WriteSingleItemField(field, ".he", fieldText);
                    break;
                case FieldType.ItalicsBegin:
                    WriteSingleItemField(field, ".i", fieldText);
                    break;
                case FieldType.ItalicsEnd:
                    WriteSingleItemField(field, ".ie", fieldText);
                    break;
                case FieldType.SmallCapsBegin:
                    WriteSingleItemField(field, ".s", fieldText);
                    break;
                case FieldType.SmallCapsEnd:
                    WriteSingleItemField(field, ".se", fieldText);
                    break;
                case FieldType.UnderlineBegin:
                    WriteSingleItemField(field, ".u", fieldText);
                    break;
                case FieldType.UnderlineEnd:
                    WriteSingleItemField(field, ".ue", fieldText);
                    break;
                case FieldType.WebLinkEnd:
                    WriteSingleItemField(field, ".we", fieldText);
                    break;
                case FieldType.StrikeBegin:
                    WriteSingleItemField(field, ".x", fieldText);
                    break;
                case FieldType.StrikeEnd:
                    WriteSingleItemField(field, ".xe", fieldText);
                    break;
                case FieldType.FontSizeEnd:
                    WriteSingleItemField(field, ".ze", fieldText);
                    break;
                case FieldType.LeadCapsBegin:
                    WriteSingleItemField(field, ".l", fieldText);
                    break;
                case FieldType.LeadCapsEnd:
                    WriteSingleItemField(field, ".le", fieldText);
                    break;
                case FieldType.TitleCapsBegin:
                    WriteSingleItemField(field, ".t", fieldText);
                    break;
                case FieldType.TitleCapsEnd:
                    WriteSingleItemField(field, ".te", fieldText);
                    break;
                case FieldType.FirstCap:
                    WriteSingleItemField(field, ".c", fieldText);
                    break;
                case FieldType.LeftApost:
                    WriteSingleItemField(field, ".la", fieldText);
                    break;
                case FieldType.RightApost:
                    WriteSingleItemField(field, ".ra", fieldText);
                    break;
                case FieldType.LeftQuote:
                    WriteSingleItemField(field, ".lq", fieldText);
                    break;
                case FieldType.RightQuote:
                    WriteSingleItemField(field, ".rq", fieldText);
                    break;
                case FieldType.LineBreak:
                    WriteSingleItemField(field, ".lb", fieldText);
                    break;
                case FieldType.NonBreakHyphen:
                    WriteSingleItemField(field, ".nh", fieldText);
                    break;
                case FieldType.NonBreakSpace:
                    WriteSingleItemField(field, ".ns", fieldText);
                    break;
                case FieldType.PageBreak:
                    WriteSingleItemField(field, ".pb", fieldText);
                    break;
                case FieldType.OptionalHyphen:
                    WriteSingleItemField(field, ".oh", fieldText);
                    break;
                case FieldType.Pilcrow:
                    WriteSingleItemField(field, ".ps", fieldText);
                    break;
                case FieldType.NewParagraph:
                    WriteSingleItemField(field, ".pm", fieldText);
                    break;
                case FieldType.SectionChar:
                    WriteSingleItemField(field, ".ss", fieldText);
                    break;
                case FieldType.Tab:
                    WriteSingleItemField(field, ".tc", fieldText);
                    break;
                case FieldType.An:
                    WriteSingleItemField(field, ".an", fieldText);
                    break;
                case FieldType.Image:
                    WriteSingleItemField(field, ".img", fieldText);
                    break;
                case FieldType.MergeParagraph:
                    WriteSingleItemField(field, ".mp", fieldText);
                    break;
                case FieldType.MergeParagraphReverse:
                    WriteSingleItemField(field, ".mr", fieldText);
                    break;
                // Reached for any FieldType with no case above. Adding a new field type needs a
                // case here, or Write fails for it.
                default:
                    throw new NotImplementedException("Writing the specified field type needs to be implemented.");
            }

            // Trailer order is fixed: comment first, then the preserve flag. A field with both
            // ends in "... // note |".
            if (includeTrailer)
            {
                // write comment
                string comment = field.Comment.Trim();
                // Comment is trimmed first, so a comment made only of whitespace writes nothing.
                if (!string.IsNullOrEmpty(comment))
                {
                    fieldText.Append(" // " + comment);
                }

                // write preserve flag
                if (field.PreserveEmptyParagraph)
                {
                    fieldText.Append(" |");
                }
            }
            return fieldText.ToString();
        }

        /// <summary>
        /// Writes "MY " plus the trimmed name, then the predicate slots. Example: name "Full Name"
        /// with no other settings gives "MY Full Name".
        /// </summary>
        private static void WritePersonalInfoField(PersonalInfoField field, StringBuilder fieldText)
        {
            fieldText.Append("MY " + field.Name.Trim());
            WriteMergeFieldPredicate(field, fieldText);
        }

        /// <summary>
        /// Image variables write only the trimmed name. Unlike textual variables, no predicate
        /// slots follow.
        /// </summary>
        private static void WriteImageVariableField(ImageVariableField field, StringBuilder fieldText)
        {
            fieldText.Append(field.VariableName.Trim());
        }

        /// <summary>
        /// Writes the trimmed variable name, then any predicate slots that apply to its type.
        /// </summary>
        private static void WriteVariableField(TextualVariableField field, StringBuilder fieldText)
        {
            fieldText.Append(field.VariableName.Trim());
            WriteMergeFieldPredicate(field, fieldText);
        }

        /// <summary>
        /// Statement text is trimmed and written as is, then followed by the same predicate slots a
        /// variable would get.
        /// </summary>
        private static void WriteExpressionField(ExpressionField field, StringBuilder fieldText)
        {
            fieldText.Append(field.Statement.Trim());
            WriteMergeFieldPredicate(field, fieldText);
        }

        /// <summary>
        /// Every name or format placed in a predicate slot passes through
        /// FormatUtil.EscapeFormatString before it is appended.
        /// </summary>
        private static void AppendFormatString(StringBuilder fieldText, string s)
        {
            fieldText.Append(FormatUtil.EscapeFormatString(s));
        }

        /*
         * write all the stuff that goes after the : in a field
         */
        private static void WriteMergeFieldPredicate(TextualField field, StringBuilder fieldText)
        {
            // Only computation fields carry a parameter list. It follows the name directly, before
            // the first colon.
            ComputationField computationField = field as ComputationField;
            if (computationField != null)
            {
                WriteParameterList(computationField.Parameters, fieldText);
            }

            // Order matters. Each call adds the next positional slot, so moving a call changes
            // where its value lands in the written text.
            WriteMergeFieldColumn(field, fieldText);
            WriteMergeFieldPadInfo(field, fieldText);
            WriteMCMergeText(field, fieldText);
            WriteMergeFieldFormat(field, fieldText);
            WriteMergeFieldListFormat(field, fieldText);
        }

        private static void WriteMergeFieldColumn(TextualField field, StringBuilder fieldText)
        {
            // Selection fields and table variables each write their own column property. A field
            // that is neither writes no column.
            SelectionField selectionField = field as SelectionField;
            if (selectionField != null)
            {
                // Column is joined with a dot, not a colon. Example: name "Kids" with column "Age"
                // gives "Kids.Age".
                if (!string.IsNullOrEmpty(selectionField.MergeSelectionColumnName))
                {
                    fieldText.Append('.');
                    AppendFormatString(fieldText, selectionField.MergeSelectionColumnName);
                }
            }
            else
            {
                TableVariableField tableVariableField = field as TableVariableField;
                if (tableVariableField != null)
                {
                    if (!string.IsNullOrEmpty(tableVariableField.MergeColumnName))
                    {
                        fieldText.Append('.');
                        AppendFormatString(fieldText, tableVariableField.MergeColumnName);
                    }
                }
            }
        }

        private static void WriteMergeFieldPadInfo(TextualField field, StringBuilder fieldText)
        {
            // Padding slot is written if any of unanswered text, font name or a positive width is
            // set. With none of them, nothing is written, not even the colon.
            if (!string.IsNullOrEmpty(field.UnansweredText) || !string.IsNullOrEmpty(field.FontName) || field.FieldWidth > 0)
            {
                // The whole padding slot is built separately so that it is escaped as one string,
                // quotes and commas included, by AppendFormatString.
                StringBuilder sb = new StringBuilder();
                // A NUL fill character is written as a space. Example: fill '\0', Right alignment,
                // width 10, unanswered "___" gives the pre-escape text ' ',<10,"___".
                char fillChar = (field.FillCharacter == '\0' ? ' ' : field.FillCharacter);
                // Right alignment writes '<'. Any other Alignment value writes '>'.
                char align = ((field.Alignment == TextualField.Align.Right) ? '<' : '>');
                fieldText.Append(':');
                sb.Append(string.Format("'{0}',{1}{2},\"{3}\"", fillChar, align, field.FieldWidth, field.UnansweredText));
                // Font name is added as a fourth quoted item only when set. Otherwise the slot has
                // three items.
                if (!string.IsNullOrEmpty(field.FontName))
                {
                    sb.Append(",\"" + field.FontName + "\"");
                }
                AppendFormatString(fieldText, sb.ToString());
            }
        }

        private static void WriteMCMergeText(TextualField field, StringBuilder fieldText)
        {
            MultipleChoiceField multipleChoiceField = field as MultipleChoiceField;
            // Multiple-choice merge text gets its own colon slot between padding and format, and
            // only when a component name is set.
            if (multipleChoiceField != null && !string.IsNullOrEmpty(multipleChoiceField.MergeTextComponentName))
            {
                fieldText.Append(':');
                AppendFormatString(fieldText, multipleChoiceField.MergeTextComponentName);
            }
        }

        private static void WriteMergeFieldFormat(TextualField field, StringBuilder fieldText)
        {
            // Format may be the plain format name or its nonbreaking form. See GetWrittenFormat.
            string format = GetWrittenFormat(field);
            if (!string.IsNullOrEmpty(format))
            {
                MultipleChoiceField multipleChoiceField = field as MultipleChoiceField;
                // For a multiple-choice field with no merge text, an extra colon keeps that slot
                // present but empty, so the format stays in its own position. Example: format "a"
                // gives "::a" rather than ":a".
                if (multipleChoiceField != null && string.IsNullOrEmpty(multipleChoiceField.MergeTextComponentName))
                {
                    fieldText.Append(':');
                }
                // Fields that are not multiple-choice get a single colon before the format.
                fieldText.Append(':');
                AppendFormatString(fieldText, format);
            }
        }

        private static void WriteMergeFieldListFormat(TextualField field, StringBuilder fieldText)
        {
            // Multi-select and table fields are list merges. "LIST " is inserted at the very start
            // of the builder even when no list format is set.
            MultiSelectField multiSelectField = field as MultiSelectField;
            if (multiSelectField != null)
            {
                fieldText.Insert(0, "LIST ");
                // With a list format but no written format, a doubled colon keeps the empty format
                // slot. Example: name "Kids" with list format L and no format gives "LIST Kids::"
                // plus the escaped L.
                if (!string.IsNullOrEmpty(multiSelectField.MergeSelectionListFormat))
                {
                    if (string.IsNullOrEmpty(GetWrittenFormat(field)))
                    {
                        fieldText.Append(':');
                    }
                    fieldText.Append(':');
                    AppendFormatString(fieldText, multiSelectField.MergeSelectionListFormat);
                }
            }
            else
            {
                // Same rule as the multi-select branch, but it reads the table field's
                // MergeListFormat.
                TableVariableField tableVariableField = field as TableVariableField;
                if (tableVariableField != null)
                {
                    fieldText.Insert(0, "LIST ");
                    if (!string.IsNullOrEmpty(tableVariableField.MergeListFormat))
                    {
                        if (string.IsNullOrEmpty(GetWrittenFormat(field)))
                        {
                            fieldText.Append(':');
                        }
                        fieldText.Append(':');
                        AppendFormatString(fieldText, tableVariableField.MergeListFormat);
                    }
                }
            }
        }

        private static string GetWrittenFormat(TextualField field)
        {
            // Nonbreaking fields get a starred format from CreateNonbreakingFormatName. Otherwise
            // the trimmed format name is used, which may be empty and then writes no format slot.
            return field.IsNonbreaking ? CreateNonbreakingFormatName(field.FormatName.Trim(), field.FormatType) : field.FormatName.Trim();
        }

        private static string CreateDummyParameter(ValType valType)
        {
            // Maps a value type to a literal of that type: empty string, 0, TODAY or FALSE. Image
            // and any other type map to UNANSWERED.
            switch (valType)
            {
                case ValType.Text:
                    return "\"\"";
                case ValType.Number:
                    return "0";
                case ValType.Date:
                    return "TODAY";
                case ValType.TrueFalse:
                    return "FALSE";
                case ValType.Image:
                    return "UNANSWERED";
                default:
                    return "UNANSWERED";
            }
        }

        private static void WriteParameterList(IReadOnlyList<string> parameters, StringBuilder fieldText)
        {
            // An empty list writes nothing, not "()". Example: parameters ["a", "b"] give "(a,
            // b)", with each item first passed through Util.TrimExpression.
            if (parameters.Count > 0)
            {
                fieldText.Append('(');
                for (int i = 0; i < parameters.Count; i++)
                {
                    if (i > 0)
                    {
                        fieldText.Append(", ");
                    }
                    string param = Util.TrimExpression(parameters[i]);
                    fieldText.Append(param);
                }
                fieldText.Append(')');
            }
        }

        private static void WriteInstructionField(OtherInstructionField field, StringBuilder fieldText)
        {
            // Instruction text is appended exactly as stored, with no trimming, unlike most other
            // writers.
            fieldText.Append(field.Instruction);
        }

        private static void WriteInsertTemplateField(InsertTemplateField field, StringBuilder fieldText)
        {
            // File name is trimmed and always quoted. The keep options follow the closing quote.
            fieldText.Append("INSERT \"" + field.FileName.Trim() + "\"");
            WriteKeepHeaderFooter(field, fieldText);
        }

        private static void WriteInsertClauseField(InsertClauseField field, StringBuilder fieldText)
        {
            fieldText.Append("INSERT ");
            // InsertIf adds IF between INSERT and the clause name, giving for example "INSERT IF
            // MyClause".
            if (field.InsertIf)
            {
                fieldText.Append("IF ");
            }
            fieldText.Append(field.ClauseName.Trim());
            WriteKeepHeaderFooter(field, fieldText);
        }

        private static void WriteInsertClauseLibraryField(InsertClauseLibraryField field, StringBuilder fieldText)
        {
            // Output matches the template insert writer: quoted file name, then the keep options.
            fieldText.Append("INSERT \"" + field.FileName.Trim() + "\"");
            WriteKeepHeaderFooter(field, fieldText);
        }

        private static void WriteInsertVariableTemplateField(InsertVariableTemplateField field, StringBuilder fieldText)
        {
            // Variable name is written unquoted, which is what distinguishes it from the file-name
            // forms.
            fieldText.Append("INSERT " + field.VariableName.Trim());
            WriteKeepHeaderFooter(field, fieldText);
        }

        private static void WriteKeepHeaderFooter(InsertTemplateFieldBase field, StringBuilder fieldText)
        {
            // Both flags set write one combined " KEEP HEADER FOOTER". A single flag writes only
            // its own word, and neither flag writes nothing.
            if (field.KeepHeader && field.KeepFooter)
            {
                fieldText.Append(" KEEP HEADER FOOTER");
            }
            else if (field.KeepHeader)
            {
                fieldText.Append(" KEEP HEADER");
            }
            else if (field.KeepFooter)
            {
                fieldText.Append(" KEEP FOOTER");
            }
        }

        private static void WriteInsertFileImageField(InsertFileImageField field, StringBuilder fieldText)
        {
            // Image inserts never write keep options. The IMAGE keyword follows the quoted name.
            fieldText.Append("INSERT \"" + field.FileName.Trim() + "\" IMAGE");
        }

        private static void WriteInsertVariableImageField(InsertVariableImageField field, StringBuilder fieldText)
        {
            // Variable image insert: unquoted variable name, then " IMAGE".
            fieldText.Append("INSERT " + field.VariableName.Trim() + " IMAGE");
        }

        private static void WriteRepeatField(RepeatField field, StringBuilder fieldText)
        {
            // Repeat slots are nested. Each later slot is written only when it or a later one has
            // a value, so empty trailing slots are left off.
            fieldText.Append("REPEAT " + field.ComponentName.Trim());
            string format = field.RepeatFormat.Trim();
            // The format slot is written, possibly empty, whenever a format, a first sort key or a
            // filter is set. A second sort key alone does not open these slots.
            if (!string.IsNullOrEmpty(format) || !string.IsNullOrEmpty(field.SortByComponentName1) || !string.IsNullOrEmpty(field.FilterByComponentName))
            {
                fieldText.Append(':');
                AppendFormatString(fieldText, format);
                // Example: component "Kids", no format, first sort "Name" ascending, nothing else
                // gives "REPEAT Kids::>Name".
                if (!string.IsNullOrEmpty(field.SortByComponentName1) || !string.IsNullOrEmpty(field.FilterByComponentName))
                {
                    fieldText.Append(':');
                    if (!string.IsNullOrEmpty(field.SortByComponentName1))
                    {
                        // Ascending writes '>' and descending writes '<' before the sort component
                        // name.
                        char asc = field.Ascending1 ? '>' : '<';
                        string sortBy1 = string.Format("{0}{1}", asc, field.SortByComponentName1.Trim());
                        AppendFormatString(fieldText, sortBy1);
                    }
                    // Example: only filter "Adult" set gives "REPEAT Kids::::Adult". Four colons
                    // mark the format, first sort, second sort and filter positions.
                    if (!string.IsNullOrEmpty(field.SortByComponentName2) || !string.IsNullOrEmpty(field.FilterByComponentName))
                    {
                        fieldText.Append(':');
                        if (!string.IsNullOrEmpty(field.SortByComponentName2))
                        {
                            char asc = field.Ascending2 ? '>' : '<';
                            string sortBy2 = string.Format("{0}{1}", asc, field.SortByComponentName2.Trim());
                            AppendFormatString(fieldText, sortBy2);
                        }
                        if (!string.IsNullOrEmpty(field.FilterByComponentName))
                        {
                            fieldText.Append(':');
                            AppendFormatString(fieldText, field.FilterByComponentName.Trim());
                        }
                        // The sort-first flag is written as a final ":S", but only inside this
                        // block, which needs a second sort key or a filter.
                        if (field.SortFirst)
                        {
                            fieldText.Append(":");
                            AppendFormatString(fieldText, "S");
                        }
                    }
                }
            }
        }

        private static void WriteEndRepeatField(EndRepeatField field, StringBuilder fieldText)
        {
            // Written as the fixed text "END REPEAT".
            WriteSingleItemField(field, "END REPEAT", fieldText);
        }

        private static void WriteIfExpressionField(IfExpressionField field, StringBuilder fieldText)
        {
            // Expression is trimmed and follows "IF ". It is not escaped.
            fieldText.Append("IF " + field.Expression.Trim());
        }

        private static void WriteElseIfExpressionField(ElseIfExpressionField field, StringBuilder fieldText)
        {
            // Same form as IF, with the prefix "ELSE IF ".
            fieldText.Append("ELSE IF " + field.Expression.Trim());
        }

        private static void WriteElseField(ElseField field, StringBuilder fieldText)
        {
            fieldText.Append("ELSE");
        }

        private static void WriteEndIfField(EndIfField field, StringBuilder fieldText)
        {
            WriteSingleItemField(field, "END IF", fieldText);
        }

        private static void WriteSpanField(SpanField field, StringBuilder fieldText)
        {
            // Writes "SPAN " and the trimmed component name, with no further slots.
            fieldText.Append("SPAN " + field.ComponentName.Trim());
        }

        private static void WriteEndSpanField(EndSpanField field, StringBuilder fieldText)
        {
            WriteSingleItemField(field, "END SPAN", fieldText);
        }

        private static void WriteAskField(AskField field, StringBuilder fieldText)
        {
            fieldText.Append("ASK " + field.ComponentName.Trim());
            // ALWAYS is added after the component name only when AskAlways is set.
            if (field.AskAlways)
            {
                fieldText.Append(" ALWAYS");
            }
        }

        private static void WriteAskModeField(AskModeField field, StringBuilder fieldText)
        {
            fieldText.Append("ASK ");
            // Only All, Unanswered and None have their own words. Any other mode value is written
            // as "ASK DEFAULT".
            switch (field.AskMode)
            {
                case FieldAskMode.All:
                    fieldText.Append("ALL");
                    break;
                case FieldAskMode.Unanswered:
                    fieldText.Append("UNANSWERED");
                    break;
                case FieldAskMode.None:
                    fieldText.Append("NONE");
                    break;
                default:
                    fieldText.Append("DEFAULT");
                    break;
            }
        }

        private static void WriteAssembleField(AssembleField field, StringBuilder fieldText)
        {
            // The switches go inside the quotes, after the file name. Example: file "a.docx" with
            // both flags set gives ASSEMBLE "a.docx /ni /rc".
            fieldText.Append("ASSEMBLE \"" + field.FileName.Trim());
            if (field.SuppressInterview && field.KeepRepeatContext)
            {
                fieldText.Append(" /ni /rc\"");
            }
            else if (field.SuppressInterview && !field.KeepRepeatContext)
            {
                fieldText.Append(" /ni\"");
            }
            else if (!field.SuppressInterview && field.KeepRepeatContext)
            {
                fieldText.Append(" /rc\"");
            }
            else
            {
                // With neither flag set, only the closing quote is added.
                fieldText.Append("\"");
            }
        }

        private static void WritePlayField(PlayField field, StringBuilder fieldText)
        {
            // Macro name is trimmed and quoted.
            fieldText.Append("PLAY \"" + field.MacroName.Trim() + "\"");
        }

        private static void WriteLanguageField(LanguageField field, StringBuilder fieldText)
        {
            // Tracks whether separators were written, because that changes how a known language
            // code is written below.
            bool genNumberFormat = false;
            fieldText.Append("LANGUAGE");
            // Separators are written only when both are set. They are joined into one
            // two-character string, for example ',' and '.' become ",." before
            // Util.StrToHDScriptLiteral.
            if (field.ThousandsSeparator != '\0' && field.DecimalSeparator != '\0')
            {
                fieldText.Append(" ");
                fieldText.Append(Util.StrToHDScriptLiteral(string.Format("{0}{1}", field.ThousandsSeparator, field.DecimalSeparator)));
                genNumberFormat = true;
            }
            string langCode = field.LanguageCode.Trim();
            // DEFAULT is always written bare, with no lookup.
            if (langCode != "DEFAULT")
            {
                LanguageCode lang = Lang.GetLanguage(langCode);
                // With separators written and a language that Lang.GetLanguage recognizes, the
                // code is replaced by the value of Lang.GetOldLangID.
                if (genNumberFormat && lang != LanguageCode.noLanguage)
                {
                    langCode = Lang.GetOldLangID(lang);
                }
                else if (lang == LanguageCode.noLanguage || langCode != Lang.GetOldLangID(lang))
                {
                    langCode = Util.InQuotes(langCode);
                }
            }
            // A single space separates the language code from "LANGUAGE" or from the separator
            // literal.
            fieldText.Append(" " + langCode);
        }

        private static void WriteDebugField(DebugField field, StringBuilder fieldText)
        {
            fieldText.Append("DEBUG");
        }

        private static void WriteTokenField(TokenField field, StringBuilder fieldText)
        {
            // Keyword.GetTokenString supplies the token text, and the predicate slots follow as
            // for variables.
            fieldText.Append(Keyword.GetTokenString(field.Token));
            WriteMergeFieldPredicate(field, fieldText);
        }

        private static void WriteParagraphNumberField(ParagraphNumberField field, StringBuilder fieldText)
        {
            // Level is written right after "PN", for example level 2 gives "PN2".
            fieldText.Append(string.Format("PN{0}", field.Level));
            if (!string.IsNullOrEmpty(field.FormatName))
            {
                fieldText.Append(':');
                string fName = field.FormatName.Trim();
                // A nonbreaking number adds '*' to its format. Example: level 2 with format "1."
                // gives "PN2:1.*" before escaping.
                AppendFormatString(fieldText, field.IsNonbreaking ? fName + "*" : fName);
            }
            else if (field.IsNonbreaking)
            {
                fieldText.Append(':');
                AppendFormatString(fieldText, "N*");
            }
        }
        private static void WriteBeginListPunctMarkerField(BeginListPunctMarkerField field, StringBuilder fieldText)
        {
            // Format is trimmed and written as a script literal after ".p ".
            fieldText.Append(".p " + Util.StrToHDScriptLiteral(field.Format.Trim()));
        }

        /// <summary>
        /// Example: Increase with 20 writes ".z +20". Any direction other than Increase writes '-'.
        /// </summary>
        private static void WriteFontSizeBeginMarkerField(FontSizeBeginMarkerField field, StringBuilder fieldText)
        {
            fieldText.Append(".z ");
            fieldText.Append(field.FontSizeChangeDirection == FontSizeChangeDirection.Increase ? '+' : '-');
            // Percent is written as a plain integer directly after the sign.
            fieldText.Append(field.FontSizePercentChange.ToString());
        }

        private static void WriteWebLinkBeginMarkerField(WebLinkBeginMarkerField field, StringBuilder fieldText)
        {
            // Link is trimmed and wrapped in quotes, but not escaped.
            fieldText.Append(".w \"" + field.Link.Trim() + "\"");
        }

        private static void WriteUnknownField(UnknownField field, StringBuilder fieldText)
        {
            // Unknown fields keep their raw content unchanged, so their text is written back as it
            // was stored.
            fieldText.Append(field.FieldContent);
        }

        private static void WriteSingleItemField(Field field, string itemText, StringBuilder fieldText)
        {
            // Appends the fixed token text. No value is read from the field.
            fieldText.Append(itemText);
        }

        private static string CreateNonbreakingFormatName(string componentName, CompType componentType)
        {
            // An empty name yields a bare type letter with a star, for example "D*" for dates. A
            // component type outside the five cases falls through and returns the empty name.
            if (string.IsNullOrEmpty(componentName))
            {
                switch (componentType)
                {
                    case CompType.textVarType:
                        return "T*"; // only use name letter prefix
                    case CompType.dateVarType:
                        return "D*"; // only use name letter prefix
                    case CompType.numberVarType:
                        return "N*"; // only use name letter prefix
                    case CompType.trueFalseVarType:
                        return "TF*"; // only use name letter prefix
                    case CompType.imageVarType:
                        return "M*"; // only use name letter prefix
                }
            }
            else if (!string.IsNullOrEmpty(componentName) && componentName[componentName.Length - 1] != '*')
            {
                return componentName + "*"; // append a star to end of component name format // don't add a '*' to the end of a '*' already has one
            }
            return componentName;
        }
    }
}
