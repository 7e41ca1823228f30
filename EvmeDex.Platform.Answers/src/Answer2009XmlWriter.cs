/*
 * Serializes a set of answers into an XML answer-set document through a caller-supplied XmlWriter,
 * with matching synchronous and asynchronous paths. A public static entry point wraps the writer
 * in a private instance and writes the AnswerSet root. Each answer then goes through a filter that
 * decides whether it is written and which declared type it carries. Each written value is
 * dispatched on its runtime type to a per-type writer, and database columns and repeat values
 * recurse back through that dispatcher. All output flows through the one writer field, so every
 * start element must be paired with an end element in order; the writer is flushed but never
 * closed here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using EvmeDex.Platform;
using EvmeDex.Platform.Answers.Properties;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
{
    /// <summary>
    /// Holds only the target writer, and each entry call builds a new instance, so no state carries
    /// over between documents.
    /// </summary>
    public class Answer2009XmlWriter
    {
        /// <summary>
        /// Set once by the constructor and used by every helper; element nesting in the output
        /// depends entirely on the order of calls made on it.
        /// </summary>
        private XmlWriter _writer;

        /// <summary>
        /// The collection supplies only the title, and the answers sequence is enumerated once, in
        /// order. When saveAllAnswers is false, answers flagged not to save are left out entirely.
        /// </summary>
        public static void WriteXml(XmlWriter writer, AnswerCollection collection, IEnumerable<Answer> answers, bool saveAllAnswers)
        {
            new Answer2009XmlWriter(writer).WriteXml(collection, answers, saveAllAnswers);
        }

        /// <summary>
        /// The writer must have been created with async support enabled, because XmlWriter rejects
        /// its Async methods otherwise.
        /// </summary>
        public static async Task WriteXmlAsync(XmlWriter writer, AnswerCollection collection, IEnumerable<Answer> answers, bool saveAllAnswers)
        {
            await new Answer2009XmlWriter(writer).WriteXmlAsync(collection, answers, saveAllAnswers);
        }

        private Answer2009XmlWriter(XmlWriter xmlWriter)
        {
            // A null writer fails here before any output, so callers get ArgumentNullException
            // instead of a later failure partway through the document.
            _writer = xmlWriter ?? throw new ArgumentNullException("xmlWriter", "An XmlWriter must be provided.");
        }

        private void WriteXml(AnswerCollection collection, IEnumerable<Answer> answers, bool saveAllAnswers)
        {
            // Passing true writes standalone="yes" in the XML declaration.
            _writer.WriteStartDocument(true);
            _writer.WriteStartElement(string.Empty, "AnswerSet", string.Empty);
            // Attributes
            WriteAttribute("title", collection.Title);
            // The format version is fixed for this writer and does not depend on the collection.
            WriteAttribute("version", "1.1");

            // Each answer yields at most one Answer element; an empty sequence gives an AnswerSet
            // holding only its two attributes.
            foreach (Answer answer in answers)
            {
                WriteXmlAnswer(answer, saveAllAnswers);
            }

            // This closes AnswerSet. WriteEndDocument then closes anything still open, and Flush
            // pushes buffered output to the underlying stream without closing it.
            WriteEndElement();
            _writer.WriteEndDocument();
            _writer.Flush();
        }

        private async Task WriteXmlAsync(AnswerCollection collection, IEnumerable<Answer> answers, bool saveAllAnswers)
        {
            // Follows the same sequence as WriteXml, awaiting each step so that no two writer
            // operations overlap, which XmlWriter requires in async mode.
            await _writer.WriteStartDocumentAsync(true).ConfigureAwait(false);
            await _writer.WriteStartElementAsync(string.Empty, "AnswerSet", string.Empty);
            // Attributes
            await WriteAttributeAsync("title", collection.Title);
            await WriteAttributeAsync("version", "1.1");

            foreach (Answer answer in answers)
            {
                await WriteXmlAnswerAsync(answer, saveAllAnswers);
            }

            await WriteEndElementAsync();
            await _writer.WriteEndDocumentAsync();
            await _writer.FlushAsync();
        }

        /// <summary>
        /// Decides whether and how one answer is written. Unanswered and Record values are never
        /// written, and a repeat value is written only when it reports itself answered. The
        /// declared type comes from answer.ValueType when it is one of the eight listed kinds;
        /// otherwise it stays Undefined and nothing is written.
        /// </summary>
        private void WriteXmlAnswer(Answer answer, bool saveAllAnswers)
        {
            // This early return comes before ClearModified, so a skipped answer keeps its modified
            // flag unchanged.
            if (!saveAllAnswers && answer.IsDontSave)
            {
                return;
            }
            // valType is the type of the stored value, which may differ from the declared
            // answer.ValueType. It decides which empty values are skipped, while the declared type
            // later picks element names for unanswered parts.
            ValType valType = answer.GetValue().Type();
            // This flag becomes save="false" on the element. It can only be false here when
            // saveAllAnswers is true, because otherwise such answers returned above.
            bool saveInFile = !answer.IsDontSave;
            switch (valType)
            {
                case ValType.Unanswered:
                case ValType.Record:
                    break;
                default:
                    // A repeat answer with no answered entries is dropped in the same way as an
                    // unanswered one.
                    if (valType != ValType.Repeat || ((RepeatValue)answer.GetValue()).IsAnswered())
                    {
                        string name = answer.Name;
                        // Leading and trailing whitespace is not written, so " Client " is stored
                        // as "Client".
                        name = name.Trim();
                        ValType ansType = ValType.Undefined;
                        // The declared type is copied only for the listed kinds; Record, Repeat,
                        // Unanswered and any other kind fall to Undefined here.
                        switch (answer.ValueType)
                        {
                            case ValType.Text:
                                ansType = ValType.Text;
                                break;
                            case ValType.Date:
                                ansType = ValType.Date;
                                break;
                            case ValType.Number:
                                ansType = ValType.Number;
                                break;
                            case ValType.TrueFalse:
                                ansType = ValType.TrueFalse;
                                break;
                            case ValType.MultipleChoice:
                                ansType = ValType.MultipleChoice;
                                break;
                            case ValType.ClauseLibrary:
                                ansType = ValType.ClauseLibrary;
                                break;
                            case ValType.DataBase:
                                ansType = ValType.DataBase;
                                break;
                            case ValType.DocText:
                                ansType = ValType.DocText;
                                break;
                            default:
                                break;
                        }

                        // For a repeat answer the stored value's own type replaces the declared
                        // one, so a RepeatValue is passed on with ansType Repeat.
                        if (answer.ValueType == ValType.Repeat)
                        {
                            ansType = valType;
                        }

                        // An Undefined type means the answer is silently skipped, but its modified
                        // flag is still cleared below.
                        if (ansType != ValType.Undefined)
                        {
                            WriteXmlAnswer(name, saveInFile, answer.GetValue(), ansType);
                        }
                    }
                    break;
            }
            // This runs for every answer that passed the save filter, whether or not an element
            // was written.
            answer.ClearModified();
        }

        /// <summary>
        /// The async filter applies the same skips and the same choice of declared type as
        /// WriteXmlAnswer.
        /// </summary>
        private async Task WriteXmlAnswerAsync(Answer answer, bool saveAllAnswers)
        {
            if (!saveAllAnswers && answer.IsDontSave)
            {
                return;
            }
            ValType valType = answer.GetValue().Type();
            bool saveInFile = !answer.IsDontSave;
            switch (valType)
            {
                case ValType.Unanswered:
                case ValType.Record:
                    break;
                default:
                    // The cast is safe only because valType has just been checked as Repeat.
                    if (valType != ValType.Repeat || ((RepeatValue)answer.GetValue()).IsAnswered())
                    {
                        string name = answer.Name;
                        name = name.Trim();
                        ValType ansType = ValType.Undefined;
                        switch (answer.ValueType)
                        {
                            case ValType.Text:
                                ansType = ValType.Text;
                                break;
                            case ValType.Date:
                                ansType = ValType.Date;
                                break;
                            case ValType.Number:
                                ansType = ValType.Number;
                                break;
                            case ValType.TrueFalse:
                                ansType = ValType.TrueFalse;
                                break;
                            case ValType.MultipleChoice:
                                ansType = ValType.MultipleChoice;
                                break;
                            case ValType.ClauseLibrary:
                                ansType = ValType.ClauseLibrary;
                                break;
                            case ValType.DataBase:
                                ansType = ValType.DataBase;
                                break;
                            case ValType.DocText:
                                ansType = ValType.DocText;
                                break;
                            default:
                                break;
                        }

                        // Same override as the synchronous path: a repeat answer takes its stored
                        // value's type.
                        if (answer.ValueType == ValType.Repeat)
                        {
                            ansType = valType;
                        }

                        if (ansType != ValType.Undefined)
                        {
                            await WriteXmlAnswerAsync(name, saveInFile, answer.GetValue(), ansType);
                        }
                    }
                    break;
            }
            // The flag is cleared after the awaited write finishes, so a write that throws leaves
            // the flag set.
            answer.ClearModified();
        }

        /// <summary>
        /// Writes one Answer element: a name attribute, an optional save="false", then one value
        /// child. Attributes must come first, because XmlWriter does not accept attributes once
        /// element content has started.
        /// </summary>
        private void WriteXmlAnswer(string name, bool saveInFile, Value value, ValType ansType)
        {
            WriteStartElement("Answer");
            // Attributes
            WriteAttribute("name", name);
            if (!saveInFile)
            {
                WriteAttribute("save", false);
            }

            // The value writer gets the declared type, not the value's own type, so unanswered
            // entries nested inside it can choose a matching tag.
            WriteXmlValue(value, ansType);

            WriteEndElement();
        }

        /// <summary>
        /// The async Answer writer emits attributes and the value in the same order as the
        /// synchronous one.
        /// </summary>
        private async Task WriteXmlAnswerAsync(string name, bool saveInFile, Value value, ValType ansType)
        {
            await WriteStartElementAsync("Answer");
            // Attributes
            await WriteAttributeAsync("name", name);
            if (!saveInFile)
            {
                await WriteAttributeAsync("save", false);
            }

            await WriteXmlValueAsync(value, ansType);

            await WriteEndElementAsync();
        }

        /// <summary>
        /// Dispatches on the value's runtime type and passes ansType through unchanged. A type not
        /// listed here, such as Record, writes nothing and leaves the enclosing element empty.
        /// </summary>
        private void WriteXmlValue(Value value, ValType ansType)
        {
            switch (value.Type())
            {
                case ValType.Text:
                    WriteXmlValue((TextValue)value, ansType);
                    break;

                case ValType.Number:
                    WriteXmlValue((NumberValue)value, ansType);
                    break;

                case ValType.Date:
                    WriteXmlValue((DateValue)value, ansType);
                    break;

                case ValType.TrueFalse:
                    WriteXmlValue((TrueFalseValue)value, ansType);
                    break;

                case ValType.MultipleChoice:
                    WriteXmlValue((MultipleChoiceValue)value, ansType);
                    break;

                case ValType.ClauseLibrary:
                    WriteXmlValue((ClauseLibValue)value, ansType);
                    break;

                case ValType.DataBase:
                    WriteXmlValue((DatabaseValue)value, ansType);
                    break;

                case ValType.DocText:
                    WriteXmlValue((DocTextValue)value, ansType);
                    break;

                case ValType.Repeat:
                    WriteXmlValue((RepeatValue)value, ansType);
                    break;

                case ValType.Unanswered:
                    WriteXmlValue((UnansweredValue)value, ansType);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The async dispatcher has the same cases; database columns and repeat leaves re-enter it.
        /// </summary>
        private async Task WriteXmlValueAsync(Value value, ValType ansType)
        {
            switch (value.Type())
            {
                case ValType.Text:
                    await WriteXmlValueAsync((TextValue)value, ansType);
                    break;

                case ValType.Number:
                    await WriteXmlValueAsync((NumberValue)value, ansType);
                    break;

                case ValType.Date:
                    await WriteXmlValueAsync((DateValue)value, ansType);
                    break;

                case ValType.TrueFalse:
                    await WriteXmlValueAsync((TrueFalseValue)value, ansType);
                    break;

                case ValType.MultipleChoice:
                    await WriteXmlValueAsync((MultipleChoiceValue)value, ansType);
                    break;

                case ValType.ClauseLibrary:
                    await WriteXmlValueAsync((ClauseLibValue)value, ansType);
                    break;

                case ValType.DataBase:
                    await WriteXmlValueAsync((DatabaseValue)value, ansType);
                    break;

                case ValType.DocText:
                    await WriteXmlValueAsync((DocTextValue)value, ansType);
                    break;

                case ValType.Repeat:
                    await WriteXmlValueAsync((RepeatValue)value, ansType);
                    break;

                case ValType.Unanswered:
                    await WriteXmlValueAsync((UnansweredValue)value, ansType);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// WriteString escapes markup characters, so text such as "a &lt; b" is stored as "a
        /// &amp;lt; b".
        /// </summary>
        private void WriteXmlValue(TextValue value, ValType ansType)
        {
            WriteStartElement("TextValue");
            WriteElementString(value.GetText(), false);
            WriteEndElement(false);
        }

        private async Task WriteXmlValueAsync(TextValue value, ValType ansType)
        {
            await WriteStartElementAsync("TextValue");
            await WriteElementStringAsync(value.GetText(), false);
            await WriteEndElementAsync(false);
        }

        private void WriteXmlValue(NumberValue value, ValType ansType)
        {
            // The number is first adjusted by Util.FudgeDouble with 7, then formatted with exactly
            // seven decimals in the invariant culture, so the separator is a dot. For example, a
            // fudged 2.5 is written as "2.5000000".
            var num = Util.FudgeDouble(value.GetNumber().GetDouble(), 7, false);
            var s = num.ToString("F7", CultureInfo.InvariantCulture);
            WriteStartElement("NumValue");
            WriteElementString(s, false);
            WriteEndElement(false);
        }

        private async Task WriteXmlValueAsync(NumberValue value, ValType ansType)
        {
            // Uses the same adjustment and F7 invariant formatting as the synchronous number
            // writer, so both paths produce identical text.
            var num = Util.FudgeDouble(value.GetNumber().GetDouble(), 7, false);
            string sBuffer = num.ToString("F7", CultureInfo.InvariantCulture);
            await WriteStartElementAsync("NumValue");
            await WriteElementStringAsync(sBuffer, false);
            await WriteEndElementAsync(false);
        }

        /// <summary>
        /// Writes day, month and year in that order with no zero padding, so day 7 of month 4 gives
        /// "7/4/" followed by the year.
        /// </summary>
        private void WriteXmlValue(DateValue value, ValType ansType)
        {
            int day = value.GetDate().Value.Day;
            int month = value.GetDate().Value.Month;
            int year = value.GetDate().Value.Year;
            var s = string.Format("{0}/{1}/{2}", day, month, year);
            WriteStartElement("DateValue");
            WriteElementString(s, false);
            WriteEndElement(false);
        }

        /// <summary>
        /// The async date writer uses the same day/month/year layout.
        /// </summary>
        private async Task WriteXmlValueAsync(DateValue value, ValType ansType)
        {
            int day = value.GetDate().Value.Day;
            int month = value.GetDate().Value.Month;
            int year = value.GetDate().Value.Year;
            var s = string.Format("{0}/{1}/{2}", day, month, year);
            await WriteStartElementAsync("DateValue");
            await WriteElementStringAsync(s, false);
            await WriteEndElementAsync(false);
        }

        /// <summary>
        /// The boolean is written as the lowercase literal rather than bool.ToString's capitalised
        /// "True" or "False".
        /// </summary>
        private void WriteXmlValue(TrueFalseValue value, ValType ansType)
        {
            WriteStartElement("TFValue");
            WriteElementString(value.GetBool() ? "true" : "false", false);
            WriteEndElement(false);
        }

        private async Task WriteXmlValueAsync(TrueFalseValue value, ValType ansType)
        {
            await WriteStartElementAsync("TFValue");
            await WriteElementStringAsync(value.GetBool() ? "true" : "false", false);
            await WriteEndElementAsync(false);
        }

        private void WriteXmlValue(MultipleChoiceValue value, ValType ansType)
        {

            WriteStartElement("MCValue");

            // Each choice becomes its own SelValue child, in index order from 0. With zero choices
            // the MCValue element is closed with no content, in the self-closing form.
            int cnChoices = value.GetNumChoices();

            for (int i = 0; i < cnChoices; i++)
            {
                string choice = value.GetChoice(i);
                WriteStartElement("SelValue");
                WriteElementString(choice, false);
                WriteEndElement(false);
            }

            WriteEndElement();
        }

        /// <summary>
        /// Choices are written in the same order, from 0 to GetNumChoices() - 1.
        /// </summary>
        private async Task WriteXmlValueAsync(MultipleChoiceValue value, ValType ansType)
        {

            await WriteStartElementAsync("MCValue");

            var cnChoices = value.GetNumChoices();

            for (var i = 0; i < cnChoices; i++)
            {
                var choice = value.GetChoice(i);
                await WriteStartElementAsync("SelValue");
                await WriteElementStringAsync(choice, false);
                await WriteEndElementAsync(false);
            }

            await WriteEndElementAsync();
        }

        private void WriteXmlValue(ClauseLibValue value, ValType ansType)
        {
            WriteStartElement("ClauseLibValue");

            // Each folder entry becomes a ClauseSelValue element carrying title, fileName and
            // description as escaped attributes, with no text content.
            foreach (LibEntry pEntry in value.GetFolder().GetDlist())
            {
                WriteStartElement("ClauseSelValue");
                WriteAttribute("title", pEntry.GetTitle());
                WriteAttribute("fileName", pEntry.GetPathname());
                WriteAttribute("description", pEntry.GetDescription());
                WriteEndElement(false);
            }

            WriteEndElement();
        }

        /// <summary>
        /// Each entry carries the same three attributes as in the synchronous clause writer.
        /// </summary>
        private async Task WriteXmlValueAsync(ClauseLibValue value, ValType ansType)
        {
            await WriteStartElementAsync("ClauseLibValue");

            foreach (LibEntry pEntry in value.GetFolder().GetDlist())
            {
                await WriteStartElementAsync("ClauseSelValue");
                await WriteAttributeAsync("title", pEntry.GetTitle());
                await WriteAttributeAsync("fileName", pEntry.GetPathname());
                await WriteAttributeAsync("description", pEntry.GetDescription());
                await WriteEndElementAsync(false);
            }

            await WriteEndElementAsync();
        }

        private void WriteXmlValue(DatabaseValue value, ValType ansType)
        {
            WriteStartElement("DBValue");

            // Each column becomes a DBColumn named by its column name, with its value written
            // through the general dispatcher, so a column can hold any supported value kind.
            foreach (DatabaseColumnValue pColVal in value.GetCols())
            {
                WriteStartElement("DBColumn");
                WriteAttribute("name", pColVal.GetColName());
                // The answer's type is passed rather than the column's. With declared type
                // DataBase, an unanswered column becomes an empty DBValue element with
                // unans="true".
                WriteXmlValue(pColVal.GetColValue(), ansType);
                WriteEndElement();
            }

            WriteEndElement();
        }

        /// <summary>
        /// Columns recurse through WriteXmlValueAsync in the same way.
        /// </summary>
        private async Task WriteXmlValueAsync(DatabaseValue value, ValType ansType)
        {
            await WriteStartElementAsync("DBValue");

            foreach (DatabaseColumnValue pColVal in value.GetCols())
            {
                await WriteStartElementAsync("DBColumn");
                await WriteAttributeAsync("name", pColVal.GetColName());
                await WriteXmlValueAsync(pColVal.GetColValue(), ansType);
                await WriteEndElementAsync();
            }

            await WriteEndElementAsync();
        }

        /// <summary>
        /// Writes document content with a fmt attribute. When the stored format string is empty, a
        /// format is guessed: rtf if the file type says so or the bytes start with the RTF header,
        /// else docx for a Word document type. Otherwise fmt keeps its stored value.
        /// </summary>
        private void WriteXmlValue(DocTextValue value, ValType ansType)
        {
            WriteStartElement("DocTextValue");
            var fileType = value.GetFileType();
            var fileTypeStr = value.GetFileTypeStr();
            var text = value.GetText();

            // fmt may not have been set before, so guess it here
            if (string.IsNullOrEmpty(fileTypeStr))
            {
                const string searchKey = @"{\rtf1";
                const int searchKeyLen = 6;

                // The header is compared as bytes in Encoding.Default over six positions, and only
                // when the content is at least that long, so shorter content is never taken for
                // RTF.
                if (fileType == FileType.RichTextDocument || (text.Length >= searchKeyLen && Util.EqualBytes(text, Encoding.Default.GetBytes(searchKey), searchKeyLen)))
                {
                    fileTypeStr = "rtf";
                }
                else if (fileType == FileType.MSWordDocumentX)
                {
                    fileTypeStr = "docx";
                }
            }

            WriteAttribute("fmt", fileTypeStr);

            // The storage branch depends on fileType alone, so content guessed as RTF from its
            // bytes still takes the plain-text path below.
            if (fileType == FileType.MSWordDocumentX)
            {
                var sBuf = new StringBuilder();
                // Word content is stored as "[", the fmt value, "]", then base64 of the
                // gzip-compressed bytes; with fmt docx it begins with "[docx]".
                var sEncoded = Convert.ToBase64String(Compress(text));
                sBuf.Append('[');
                sBuf.Append(fileTypeStr);
                sBuf.Append(']');
                sBuf.Append(sEncoded);
                var sOut = sBuf.ToString();
                WriteElementString(sOut, false);
            }
            else
            {
                // Any other format has its bytes converted by Util.AnsiToWide and is written as
                // escaped text.
                var sOut = Util.AnsiToWide(text);
                WriteElementString(sOut, false);
            }

            WriteEndElement(false);
        }

        /// <summary>
        /// The async document writer uses the same format guess and output layout.
        /// </summary>
        private async Task WriteXmlValueAsync(DocTextValue value, ValType ansType)
        {
            await WriteStartElementAsync("DocTextValue");
            var fileType = value.GetFileType();
            var fileTypeStr = value.GetFileTypeStr();
            var text = value.GetText();

            // fmt may not have been set before, so guess it here
            if (string.IsNullOrEmpty(fileTypeStr))
            {
                const string searchKey = @"{\rtf1";
                const int searchKeyLen = 6;

                if (fileType == FileType.RichTextDocument || (text.Length >= searchKeyLen && Util.EqualBytes(text, Encoding.Default.GetBytes(searchKey), searchKeyLen)))
                {
                    fileTypeStr = "rtf";
                }
                else if (fileType == FileType.MSWordDocumentX)
                {
                    fileTypeStr = "docx";
                }
            }

            await WriteAttributeAsync("fmt", fileTypeStr);

            // As in the synchronous writer, only fileType decides between compressed and plain
            // output.
            if (fileType == FileType.MSWordDocumentX)
            {
                var sBuf = new StringBuilder();
                var sEncoded = Convert.ToBase64String(Compress(text));

                sBuf.Append('[');
                sBuf.Append(fileTypeStr);
                sBuf.Append(']');
                sBuf.Append(sEncoded);

                var sOut = sBuf.ToString();
                await WriteElementStringAsync(sOut, false);
            }
            else
            {
                var sOut = Util.AnsiToWide(text);
                await WriteElementStringAsync(sOut, false);
            }

            await WriteEndElementAsync(false);
        }

        /// <summary>
        /// Returns how deeply repeats nest below the starting level. The first call passes -1, so a
        /// repeat holding only scalars gives 0, and a repeat holding a repeat of scalars gives 1.
        /// Only Repeat entries are descended into, and the deepest branch wins.
        /// </summary>
        private static int CalcRptDepth(RepeatValue pRptVal, int curDepth)
        {
            // The pre-increment makes curDepth this level's own depth, and it is what nested calls
            // receive, so each child level counts one deeper.
            int retDepth = ++curDepth;
            foreach (Value pVal in pRptVal)
            {
                ValType type = pVal.Type();
                if (type == ValType.Repeat)
                {
                    // Trace for an outer repeat containing one inner repeat: the outer call turns
                    // -1 into 0, and this call with 0 returns 1, which replaces retDepth.
                    int maxSubDepth = CalcRptDepth((RepeatValue)pVal, curDepth);
                    if (maxSubDepth > retDepth)
                    {
                        retDepth = maxSubDepth;
                    }
                }
            }

            return retDepth;
        }

        /// <summary>
        /// Computes the maximum nesting once, then walks the value with a fresh RepeatPtrStack that
        /// records the current level and entry index. A false result means the stack refused a
        /// push.
        /// </summary>
        private bool WriteRepeatValXML(ValType type, RepeatValue val)
        {
            int maxDepth = CalcRptDepth(val, -1);
            var ndx = new RepeatPtrStack();
            return ImpWriteRepeatValXML(type, ndx, val, maxDepth);
        }

        /// <summary>
        /// The depth is computed synchronously before the awaited walk begins.
        /// </summary>
        private Task<bool> WriteRepeatValXMLAsync(ValType type, RepeatValue val)
        {
            int maxDepth = CalcRptDepth(val, -1);
            var ndx = new RepeatPtrStack();
            return ImpWriteRepeatValXMLAsync(type, ndx, val, maxDepth);
        }

        /// <summary>
        /// Writes one RptValue level. Below maxDepth it opens a child level per entry; at maxDepth
        /// it writes the entries' values directly inside this element. A non-repeat value met
        /// before maxDepth is passed down again unchanged, each pass pushing another level and
        /// opening another RptValue.
        /// </summary>
        private bool ImpWriteRepeatValXML(ValType type, RepeatPtrStack pNdx, Value pVal, int maxDepth)
        {
            // A refused push returns false before any element is opened at this level.
            if (!pNdx.Push())
            {
                return false;
            }

            WriteStartElement("RptValue");

            // This comparison against maxDepth decides between descending another level and
            // writing leaf data.
            if (pNdx.GetTopOfStack() < maxDepth)
            {
                if (pVal.Type() == ValType.Repeat)
                {
                    var pRptVal = (RepeatValue)pVal;
                    int nCount = pRptVal.GetNumValues();
                    for (var i = 0; i < nCount; i++)
                    {
                        // Records which entry of this level is current before descending into it.
                        pNdx.SetTopRepeatPtr(i);
                        var pSubVal = pRptVal.GetValue(i);

                        // An entry whose type is the enum's default value becomes an empty
                        // RptValue placeholder, so the positions of later entries are preserved.
                        if (pSubVal.Type() == default(ValType))
                        {
                            WriteStartElement("RptValue");
                            WriteEndElement(false);
                        }
                        else
                        {
                            // A failure deeper down is passed straight up and ends the walk.
                            if (!ImpWriteRepeatValXML(type, pNdx, pSubVal, maxDepth))
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    // Re-enters with the same value one level deeper, adding one more wrapping
                    // RptValue.
                    ImpWriteRepeatValXML(type, pNdx, pVal, maxDepth);
                }
            }
            else
            {
                // At the deepest level, a repeat's entries are written one after another through
                // the dispatcher inside this single RptValue, each using the answer's type.
                if (pVal.Type() == ValType.Repeat)
                {
                    var pRptVal = (RepeatValue)pVal;
                    int nCount = pRptVal.GetNumValues();
                    for (var i = 0; i < nCount; i++)
                    {

                        var subVal = pRptVal.GetValue(i);
                        // Write leaf data
                        WriteXmlValue(subVal, type);
                    }
                }
                else
                {
                    // Write leaf data
                    WriteXmlValue(pVal, type);
                }
            }

            // The element is closed before Pop, which keeps the stack level in step with the open
            // RptValue elements.
            WriteEndElement();
            pNdx.Pop();

            return true;
        }

        /// <summary>
        /// The async level writer uses the same descent rule, placeholders and leaf handling.
        /// </summary>
        private async Task<bool> ImpWriteRepeatValXMLAsync(ValType type, RepeatPtrStack pNdx, Value pVal, int maxDepth)
        {
            if (!pNdx.Push())
            {
                return false;
            }

            await WriteStartElementAsync("RptValue");

            if (pNdx.GetTopOfStack() < maxDepth)
            {
                if (pVal.Type() == ValType.Repeat)
                {
                    var pRptVal = (RepeatValue)pVal;
                    int nCount = pRptVal.GetNumValues();
                    for (var i = 0; i < nCount; i++)
                    {

                        pNdx.SetTopRepeatPtr(i);
                        var pSubVal = pRptVal.GetValue(i);

                        // Default-typed entries get the same empty RptValue placeholder as in the
                        // synchronous walk.
                        if (pSubVal.Type() == default(ValType))
                        {
                            await WriteStartElementAsync("RptValue");
                            await WriteEndElementAsync(false);
                        }
                        else
                        {
                            // An awaited failure from a deeper level propagates up as false.
                            if (!await ImpWriteRepeatValXMLAsync(type, pNdx, pSubVal, maxDepth))
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    await ImpWriteRepeatValXMLAsync(type, pNdx, pVal, maxDepth);
                }
            }
            else
            {
                if (pVal.Type() == ValType.Repeat)
                {
                    var pRptVal = (RepeatValue)pVal;
                    int nCount = pRptVal.GetNumValues();
                    for (var i = 0; i < nCount; i++)
                    {

                        var subVal = pRptVal.GetValue(i);
                        // Write leaf data
                        await WriteXmlValueAsync(subVal, type);
                    }
                }
                else
                {
                    // Write leaf data
                    await WriteXmlValueAsync(pVal, type);
                }
            }

            // Closing comes before Pop, matching the synchronous order.
            await WriteEndElementAsync();
            pNdx.Pop();

            return true;
        }

        /// <summary>
        /// A repeat value goes through the depth-aware walker, so nested lists become nested
        /// RptValue elements.
        /// </summary>
        private void WriteXmlValue(RepeatValue value, ValType ansType)
        {
            WriteRepeatValXML(ansType, value);
        }

        private async Task WriteXmlValueAsync(RepeatValue value, ValType ansType)
        {
            await WriteRepeatValXMLAsync(ansType, value);
        }

        /// <summary>
        /// Writes an empty element named for the declared type with unans="true"; declared Number
        /// gives an empty NumValue element with unans="true". Top-level unanswered answers are
        /// skipped earlier, so this is reached through repeat entries or database columns. DocText,
        /// Repeat and any other declared type throw, and the exception reaches the caller with the
        /// document partly written.
        /// </summary>
        private void WriteXmlValue(UnansweredValue value, ValType ansType)
        {
            bool supported = true;
            var sTag = string.Empty;
            switch (ansType)
            {
                case ValType.Text:
                    sTag = "TextValue";
                    break;

                case ValType.Number:
                    sTag = "NumValue";
                    break;

                case ValType.Date:
                    sTag = "DateValue";
                    break;

                case ValType.TrueFalse:
                    sTag = "TFValue";
                    break;

                case ValType.MultipleChoice:
                    sTag = "MCValue";
                    break;

                case ValType.ClauseLibrary:
                    sTag = "ClauseLibValue";
                    break;

                case ValType.DataBase:
                    sTag = "DBValue";
                    break;

                default:
                    supported = false;
                    break;
            }

            // Only the seven listed types reach this branch; every other type falls to the throw.
            if (supported)
            {
                WriteStartElement(sTag);
                WriteAttribute("unans", true);
                WriteEndElement(false);
            }
            else
            {
                throw new Exception(Resources.ANX_UNKNOWN_VALUE_TYPE);
            }
        }

        /// <summary>
        /// The async form uses the same type-to-tag mapping and throws the same exception.
        /// </summary>
        private async Task WriteXmlValueAsync(UnansweredValue value, ValType ansType)
        {
            var supported = true;
            var sTag = string.Empty;
            switch (ansType)
            {
                case ValType.Text:
                    sTag = "TextValue";
                    break;

                case ValType.Number:
                    sTag = "NumValue";
                    break;

                case ValType.Date:
                    sTag = "DateValue";
                    break;

                case ValType.TrueFalse:
                    sTag = "TFValue";
                    break;

                case ValType.MultipleChoice:
                    sTag = "MCValue";
                    break;

                case ValType.ClauseLibrary:
                    sTag = "ClauseLibValue";
                    break;

                case ValType.DataBase:
                    sTag = "DBValue";
                    break;

                default:
                    supported = false;
                    break;
            }

            if (supported)
            {
                await WriteStartElementAsync(sTag);
                await WriteAttributeAsync("unans", true);
                await WriteEndElementAsync(false);
            }
            else
            {
                throw new Exception(Resources.ANX_UNKNOWN_VALUE_TYPE);
            }
        }

        /// <summary>
        /// The empty prefix and namespace mean every element is written without a namespace.
        /// </summary>
        private void WriteStartElement(string name)
        {
            _writer.WriteStartElement(string.Empty, name, string.Empty);
        }

        private async Task WriteStartElementAsync(string name)
        {
            await _writer.WriteStartElementAsync(string.Empty, name, string.Empty);
        }

        /// <summary>
        /// A null prefix and namespace write an unqualified attribute.
        /// </summary>
        private void WriteAttribute(string name, string value)
        {
            _writer.WriteAttributeString(null, name, null, value);
        }

        private async Task WriteAttributeAsync(string name, string value)
        {
            await _writer.WriteAttributeStringAsync(null, name, null, value);
        }

        /// <summary>
        /// The char is written as a one-character string.
        /// </summary>
        private void WriteAttribute(string name, char value)
        {
            _writer.WriteAttributeString(null, name, null, value.ToString());
        }

        private async Task WriteAttributeAsync(string name, char value)
        {
            await _writer.WriteAttributeStringAsync(null, name, null, value.ToString());
        }

        /// <summary>
        /// The int is formatted with the current culture, unlike the double overload below.
        /// </summary>
        private void WriteAttribute(string name, int value)
        {
            _writer.WriteAttributeString(null, name, null, value.ToString());
        }

        private async Task WriteAttributeAsync(string name, int value)
        {
            await _writer.WriteAttributeStringAsync(null, name, null, value.ToString());
        }

        /// <summary>
        /// The "g" format with the invariant culture gives the general form with a dot separator,
        /// so 0.5 becomes "0.5".
        /// </summary>
        private void WriteAttribute(string name, double value)
        {
            _writer.WriteAttributeString(null, name, null, value.ToString("g", CultureInfo.InvariantCulture));
        }

        private async Task WriteAttributeAsync(string name, double value)
        {
            await _writer.WriteAttributeStringAsync(null, name, null, value.ToString("g", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Uses the same lowercase literals as TFValue content.
        /// </summary>
        private void WriteAttribute(string name, bool value)
        {
            _writer.WriteAttributeString(null, name, null, value ? "true" : "false");
        }

        private async Task WriteAttributeAsync(string name, bool value)
        {
            await _writer.WriteAttributeStringAsync(null, name, null, value ? "true" : "false");
        }

        /// <summary>
        /// Writes pass-through attributes with their own prefix and namespace, in sequence order.
        /// </summary>
        private void WriteAttributes(IEnumerable<UnknownXmlAttribute> attributes)
        {
            foreach (var attr in attributes)
            {
                _writer.WriteAttributeString(attr.Prefix, attr.LocalName, attr.NamespaceUri, attr.Value);
            }
        }

        private async Task WriteAttributesAsync(IEnumerable<UnknownXmlAttribute> attributes)
        {
            foreach (var attr in attributes)
            {
                await _writer.WriteAttributeStringAsync(attr.Prefix, attr.LocalName, attr.NamespaceUri, attr.Value);
            }
        }

        /// <summary>
        /// Writes raw element strings one per line. It emits a line break first, then each element
        /// indented by indent tabs and followed by a line break, then indent - 1 tabs so the
        /// parent's closing tag lines up. Indent 2 gives two tabs before each element and one tab
        /// at the end; indent 0 or 1 adds no trailing tabs.
        /// </summary>
        private void WriteUnknownElements(IEnumerable<string> elements, int indent = 0)
        {
            _writer.WriteWhitespace("\r\n");
            foreach (var element in elements)
            {
                WriteUnknownElement(element, indent);
            }
            if (indent > 1)
            {
                _writer.WriteWhitespace(new string('\t', indent - 1));
            }
        }

        /// <summary>
        /// The async form produces the same whitespace layout.
        /// </summary>
        private async Task WriteUnknownElementsAsync(IEnumerable<string> elements, int indent = 0)
        {
            await _writer.WriteWhitespaceAsync("\r\n");
            foreach (var element in elements)
            {
                await WriteUnknownElementAsync(element, indent);
            }
            if (indent > 1)
            {
                await _writer.WriteWhitespaceAsync(new string('\t', indent - 1));
            }
        }

        /// <summary>
        /// Closes whichever element is innermost on the writer; an element with no content gets the
        /// short self-closing form.
        /// </summary>
        private void WriteEndElement(bool bIndent = true)
        {
            _writer.WriteEndElement();
        }

        private async Task WriteEndElementAsync(bool bIndent = true)
        {
            await _writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Despite its name, this writes escaped text into the current element and opens no element
        /// of its own.
        /// </summary>
        private void WriteElementString(string text, bool bIndent = true)
        {
            _writer.WriteString(text);
        }

        private async Task WriteElementStringAsync(string text, bool bIndent = true)
        {
            await _writer.WriteStringAsync(text);
        }

        /// <summary>
        /// Writes the start tag, the escaped value and the end tag in one call.
        /// </summary>
        private void WriteSimpleElement(string name, string value, bool bIndent)
        {
            WriteStartElement(name);
            WriteElementString(value, bIndent);
            WriteEndElement(bIndent);
        }

        private async Task WriteSimpleElementAsync(string name, string value, bool bIndent)
        {
            await WriteStartElementAsync(name);
            await WriteElementStringAsync(value, bIndent);
            await WriteEndElementAsync(bIndent);
        }

        /// <summary>
        /// WriteRaw passes the string through without escaping or checking, so it must already be
        /// well-formed for the output to parse.
        /// </summary>
        private void WriteUnknownElementContent(string value)
        {
            _writer.WriteRaw(value);
        }

        private async Task WriteUnknownElementContentAsync(string value)
        {
            await _writer.WriteRawAsync(value);
        }

        /// <summary>
        /// Writes a raw element on its own line, prefixed with indent tabs when indent is positive.
        /// </summary>
        private void WriteUnknownElement(string value, int indent = 0)
        {
            if (indent > 0)
            {
                _writer.WriteWhitespace(new string('\t', indent));
            }
            _writer.WriteRaw(value);
            _writer.WriteWhitespace("\r\n");
        }

        private async Task WriteUnknownElementAsync(string value, int indent = 0)
        {
            if (indent > 0)
            {
                await _writer.WriteWhitespaceAsync(new string('\t', indent));
            }
            await _writer.WriteRawAsync(value);
            await _writer.WriteWhitespaceAsync("\r\n");
        }

        /// <summary>
        /// Gzip-compresses a byte array in memory. The GZipStream must be disposed before ToArray,
        /// because it writes its final block and trailer on dispose; reading earlier would give
        /// truncated data.
        /// </summary>
        private static byte[] Compress(byte[] data)
        {
            // The source stream is read-only over the caller's array, so the input bytes are not
            // changed.
            using (var ms = new MemoryStream(data, false))
            using (var ms2 = new MemoryStream())
            {
                using (var gZipStream = new GZipStream(ms2, CompressionMode.Compress))
                    ms.CopyTo(gZipStream);

                var returnValue = ms2.ToArray();

                // When the output's header holds 4 and 0 at offsets 8 and 9, they are overwritten
                // with 0 and 11. The length check keeps both indices inside the array, and only
                // these two header bytes change; the compressed data and trailer stay as produced.
                if (returnValue.Length > 10 && returnValue[8] == 0x4 && returnValue[9] == 0)
                {
                    returnValue[8] = 0;
                    returnValue[9] = 11;
                }

                return returnValue;
            }
        }
    }
}
