/*
 * Serializes answers into an XML answer-set document in the 2017 "hd" namespace, writing through a
 * caller-supplied XmlWriter, with synchronous and asynchronous paths that produce the same element
 * layout. The public static methods check their arguments. The document methods also add a
 * standalone XML declaration before handing off to a short-lived instance that holds only the
 * writer. That instance writes the root answerSet element with both namespace declarations, then
 * each kept answer in sorted order. It dispatches on the runtime value type to writers for
 * scalars, lists, multiple choice, records, record lists, repeats and unanswered values. Nested
 * elements pass a prefix with a null namespace, so they rely on the root's declarations being in
 * scope.
 */
using EvmeDex.Platform.Answers.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace EvmeDex.Platform.Answers
{
    /// <summary>
    /// Instances are created only inside the static fragment methods. The instance lets the
    /// recursive private writers share one XmlWriter without passing it to every call.
    /// </summary>
    public class Answer2017XmlWriter
    {
        /// <summary>
        /// Prefix used for every element this class writes, and also the key into Namespaces for
        /// the answer-set URI. It is declared above Namespaces because static initializers run in
        /// textual order and the dictionary reads this value as a key.
        /// </summary>
        public static string HdNsPrefix = "hd";
        /// <summary>
        /// Prefix for the XML Schema instance namespace, used only for xsi:nil attributes on empty
        /// values. Like HdNsPrefix, it must stay declared above Namespaces.
        /// </summary>
        public static string XsiNsPrefix = "xsi";

        /// <summary>
        /// Maps each prefix to its namespace URI. The root element declares both, so nested
        /// elements and xsi:nil attributes can pass a null namespace and let the XmlWriter resolve
        /// the prefix from scope.
        /// </summary>
        public static IDictionary<string, string> Namespaces = new Dictionary<string, string>()
        {
            { HdNsPrefix, "http://www.evmedex.com/schemas/answer_set/2017" },
            { XsiNsPrefix, "http://www.w3.org/2001/XMLSchema-instance" }
        };

        /// <summary>
        /// Destination shared by all instance methods. It is set once in the constructor and is
        /// non-null afterwards. This class never flushes or closes it; that stays with the caller.
        /// </summary>
        private XmlWriter _writer;

        /// <summary>
        /// Writes a complete document: an XML declaration marked standalone, the answerSet root
        /// with its answers, then WriteEndDocument. The collection's Title becomes the title
        /// attribute and its Values supply the answers. When saveAllAnswers is false, answers
        /// flagged as don't-save are left out.
        /// </summary>
        public static void WriteAnswerCollection(XmlWriter writer, AnswerCollection collection, bool saveAllAnswers)
        {
            // Both arguments are checked before anything is written, so a failed check leaves the
            // writer untouched.
            if (writer == null)
                throw new ArgumentNullException("writer", "An XmlWriter must be provided.");

            if (collection == null)
                throw new ArgumentNullException("collection", "Unable to serialize a null answer collection.");

            writer.WriteStartDocument(standalone: true);
            WriteAnswerSetFragment(writer, collection.Title, collection.Values, saveAllAnswers);
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Awaitable twin of WriteAnswerCollection. The writer must have been created with Async
        /// enabled in its XmlWriterSettings, otherwise the async XmlWriter calls throw
        /// InvalidOperationException.
        /// </summary>
        public static async Task WriteAnswerCollectionAsync(XmlWriter writer, AnswerCollection collection, bool saveAllAnswers)
        {
            if (writer == null)
                throw new ArgumentNullException("writer", "An XmlWriter must be provided.");

            if (collection == null)
                throw new ArgumentNullException("collection", "Unable to serialize a null answer collection.");

            await writer.WriteStartDocumentAsync(standalone: true);
            await WriteAnswerSetFragmentAsync(writer, collection.Title, collection.Values, saveAllAnswers);
            await writer.WriteEndDocumentAsync();
        }

        /// <summary>
        /// Same document shape as WriteAnswerCollection, but for a loose sequence of answers with
        /// an explicit title. The title itself is not checked here.
        /// </summary>
        public static void WriteAnswers(XmlWriter writer, string title, IEnumerable<Answer> answers, bool saveAllAnswers)
        {
            if (writer == null)
                throw new ArgumentNullException("writer", "An XmlWriter must be provided.");

            if (answers == null)
                throw new ArgumentNullException("answers", "Unable to serialize a null answer collection.");

            writer.WriteStartDocument(standalone: true);
            WriteAnswerSetFragment(writer, title, answers, saveAllAnswers);
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Asynchronous form of WriteAnswers, with the same argument checks and document framing.
        /// </summary>
        public static async Task WriteAnswersAsync(XmlWriter writer, string title, IEnumerable<Answer> answers, bool saveAllAnswers)
        {
            if (writer == null)
                throw new ArgumentNullException("writer", "An XmlWriter must be provided.");

            if (answers == null)
                throw new ArgumentNullException("answers", "Unable to serialize a null answer collection.");

            await writer.WriteStartDocumentAsync(standalone: true);
            await WriteAnswerSetFragmentAsync(writer, title, answers, saveAllAnswers);
            await writer.WriteEndDocumentAsync();
        }

        /// <summary>
        /// Writes only the answerSet element, with no XML declaration, so it can be embedded in a
        /// larger document the caller is already writing. The writer's null check happens in the
        /// constructor, so a null writer still raises ArgumentNullException, but with the parameter
        /// name xmlWriter.
        /// </summary>
        public static void WriteAnswerSetFragment(XmlWriter writer, string title, IEnumerable<Answer> answers, bool saveAllAnswers)
        {
            if (answers == null)
                throw new ArgumentNullException("answers", "A enumeration of answers must be provided.");

            // A fresh instance per call means nothing carries over between calls.
            var serializer = new Answer2017XmlWriter(xmlWriter: writer);
            serializer.WriteAnswerSetFragment(title: title, answers: answers, saveAllAnswers: saveAllAnswers);
        }

        /// <summary>
        /// Asynchronous fragment writer; like the synchronous one, it emits no declaration and so
        /// can be embedded.
        /// </summary>
        public static async Task WriteAnswerSetFragmentAsync(XmlWriter writer, string title, IEnumerable<Answer> answers, bool saveAllAnswers)
        {
            if (answers == null)
                throw new ArgumentNullException("answers", "A enumeration of answers must be provided.");

            var serializer = new Answer2017XmlWriter(xmlWriter: writer);
            await serializer.WriteAnswerSetFragmentAsync(title: title, answers: answers, saveAllAnswers: saveAllAnswers);
        }

        /// <summary>
        /// Private, so instances come only from the static fragment methods, which have already
        /// rejected a null answer sequence.
        /// </summary>
        private Answer2017XmlWriter(XmlWriter xmlWriter)
        {
            _writer = xmlWriter ?? throw new ArgumentNullException("xmlWriter", "An XmlWriter must be provided.");
        }

        /// <summary>
        /// Writes the root answerSet element. The title, the fixed version 2.0 and the xsi
        /// namespace declaration must all be written before any child element, because XmlWriter
        /// accepts attributes only while the start tag is still open.
        /// </summary>
        private void WriteAnswerSetFragment(string title, IEnumerable<Answer> answers, bool saveAllAnswers)
        {
            _writer.WriteStartElement(HdNsPrefix, "answerSet", Namespaces[HdNsPrefix]);
            _writer.WriteAttributeString("title", title);
            _writer.WriteAttributeString("version", "2.0");
            // Declares xmlns:xsi explicitly on the root. The hd prefix needs no such line, because
            // WriteStartElement with both a prefix and a namespace declares it itself.
            _writer.WriteAttributeString("xmlns", XsiNsPrefix, null, Namespaces[XsiNsPrefix]);

            // Answers are sorted by the key's value type, then by key name using invariant-culture
            // comparison, so output order does not depend on the machine's culture or the input
            // order. For example, two Text answers named Beta and Alpha come out Alpha then Beta.
            // Answers whose type has a lower enum value come first. OrderBy reads the whole
            // sequence before the first answer is written.
            foreach (Answer answer in answers.OrderBy(a => a.Key.ValueType).ThenBy(a => a.Key.Name, StringComparer.InvariantCulture))
            {
                // Don't-save answers are skipped unless the caller asks for all answers; when
                // kept, WriteAnswer marks them with save="false".
                if (!saveAllAnswers && answer.IsDontSave)
                    continue;

                // Answers whose declared type is not in the supported list are dropped silently
                // rather than failing the document.
                if (!IsSupportedAnswerType(answer.ValueType))
                    continue;

                WriteAnswer(answer: answer);
            }

            // Closes answerSet. This must pair with the start tag above, since each nested writer
            // closes only the elements it opened.
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Mirrors the synchronous fragment writer step for step, combining the two skip tests into
        /// one condition. Attributes use the four-argument async overload with a null prefix and
        /// namespace, which leaves them in no namespace, matching the synchronous overload.
        /// </summary>
        private async Task WriteAnswerSetFragmentAsync(string title, IEnumerable<Answer> answers, bool saveAllAnswers)
        {
            await _writer.WriteStartElementAsync(HdNsPrefix, "answerSet", Namespaces[HdNsPrefix]);
            await _writer.WriteAttributeStringAsync(null, "title", null, title);
            await _writer.WriteAttributeStringAsync(null, "version", null, "2.0");
            await _writer.WriteAttributeStringAsync("xmlns", XsiNsPrefix, null, Namespaces[XsiNsPrefix]);

            // Same ordering as the synchronous path, so both paths emit answers in identical
            // order.
            foreach (Answer answer in answers.OrderBy(a => a.Key.ValueType).ThenBy(a => a.Key.Name, StringComparer.InvariantCulture))
            {
                if ((!saveAllAnswers && answer.IsDontSave) || !IsSupportedAnswerType(answer.ValueType))
                    continue;

                await WriteAnswerAsync(answer: answer);
            }

            await _writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Filter for answers by declared type. Any type not listed, Unanswered included, makes the
        /// fragment writer skip that answer.
        /// </summary>
        private static bool IsSupportedAnswerType(ValType answerType)
        {
            switch (answerType)
            {
                case ValType.Text:
                case ValType.TextList:
                case ValType.Number:
                case ValType.NumberList:
                case ValType.Date:
                case ValType.DateList:
                case ValType.TrueFalse:
                case ValType.TrueFalseList:
                case ValType.MultipleChoice:
                case ValType.Record:
                case ValType.RecordList:
                case ValType.Repeat:
                case ValType.Image:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Maps an answer's declared type to the element name that wraps it. A type not listed
        /// throws AnswerXmlInvalidAnswerTypeException, which stops the write with the answerSet
        /// element still open.
        /// </summary>
        private static string GetAnswerTag(ValType answerType)
        {
            switch (answerType)
            {
                case ValType.Text:
                    return "textAnswer";
                case ValType.TextList:
                    return "textListAnswer";
                case ValType.Number:
                    return "numberAnswer";
                case ValType.NumberList:
                    return "numberListAnswer";
                case ValType.Date:
                    return "dateAnswer";
                case ValType.DateList:
                    return "dateListAnswer";
                case ValType.TrueFalse:
                    return "trueFalseAnswer";
                case ValType.TrueFalseList:
                    return "trueFalseListAnswer";
                case ValType.MultipleChoice:
                    return "multipleChoiceAnswer";
                case ValType.Record:
                    return "recordAnswer";
                case ValType.RecordList:
                    return "recordListAnswer";
                case ValType.Image:
                    return "imageAnswer";
            }

            throw new AnswerXmlInvalidAnswerTypeException();
        }

        /// <summary>
        /// Writes one answer element: the type-specific tag, the trimmed name, the optional save
        /// and userExtendible flags, then the value. Flags are written only when they differ from
        /// their default, so an ordinary answer carries just a name attribute. The declared type is
        /// passed as both currentType and answerType, which starts the recursion for repeats and
        /// unanswered values.
        /// </summary>
        private void WriteAnswer(Answer answer)
        {
            // A prefix with a null namespace: XmlWriter resolves hd from the root's declaration,
            // so this element is only valid inside answerSet.
            _writer.WriteStartElement(HdNsPrefix, GetAnswerTag(answerType: answer.ValueType), null);
            // The name is trimmed, so " Client Name " is written as "Client Name". Name must not
            // be null, since Trim is called on it.
            _writer.WriteAttributeString("name", answer.Name.Trim());

            if (answer.IsDontSave)
                _writer.WriteAttributeString("save", "false");

            // XmlConvert.ToString(false) yields "false", matching the literal used for the save
            // flag.
            if (!answer.IsUserExtendible)
                _writer.WriteAttributeString("userExtendible", XmlConvert.ToString(false));

            // GetValue supplies the runtime value. Its own Type() decides the layout, which can
            // differ from the declared ValueType, for instance when the value is a repeat or
            // unanswered.
            WriteValue(value: answer.GetValue(), currentType: answer.ValueType, answerType: answer.ValueType);
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Asynchronous counterpart of WriteAnswer, writing the same attributes in the same order.
        /// </summary>
        private async Task WriteAnswerAsync(Answer answer)
        {
            await _writer.WriteStartElementAsync(HdNsPrefix, GetAnswerTag(answerType: answer.ValueType), null);
            await _writer.WriteAttributeStringAsync(null, "name", null, answer.Name.Trim());

            if (answer.IsDontSave)
                await _writer.WriteAttributeStringAsync(null, "save", null, "false");

            if (!answer.IsUserExtendible)
                await _writer.WriteAttributeStringAsync(null, "userExtendible", null, XmlConvert.ToString(false));

            await WriteValueAsync(value: answer.GetValue(), currentType: answer.ValueType, answerType: answer.ValueType);
            await _writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Dispatches on the value's runtime type. Scalars become one value element, lists a values
        /// element with value children, and multiple choice a value element with selection
        /// children. Records, record lists, repeats and unanswered values go to their own
        /// overloads. currentType matters only for unanswered values, where it picks the element
        /// tag, and answerType is carried down into repeats. A runtime type with no case writes
        /// nothing.
        /// </summary>
        private void WriteValue(Value value, ValType currentType, ValType answerType)
        {
            switch (value.Type())
            {
                case ValType.Text:
                    // The lambda runs after WriteXmlValue has opened the element and written any
                    // userModifiable flag, so it supplies only the content.
                    WriteXmlValue<TextValue>((TextValue)value, "value", (v) =>
                    {
                        _writer.WriteValue(v.GetText());
                    });

                    break;
                case ValType.TextList:
                    WriteXmlListValue<TextValue>((TextListValue)value, "values", "value", (v) =>
                    {
                        _writer.WriteValue(v.GetText());
                    });
                    break;
                case ValType.Number:
                    WriteXmlValue<NumberValue>((NumberValue)value, "value", (v) =>
                    {
                        // GetNumber().GetDouble() gives the double, and XmlWriter.WriteValue
                        // formats it as culture-independent XML text.
                        _writer.WriteValue(v.GetNumber().GetDouble());
                    });
                    break;
                case ValType.NumberList:
                    WriteXmlListValue<NumberValue>((NumberListValue)value, "values", "value", (v) =>
                    {
                        _writer.WriteValue(v.GetNumber().GetDouble());
                    });
                    break;
                case ValType.Date:
                    WriteXmlValue<DateValue>((DateValue)value, "value", (v) =>
                    {
                        // A missing date is not an error. Because no text has been written yet,
                        // the start tag is still open, so xsi:nil="true" lands on the value
                        // element and gives an empty nil element. A present date is written as
                        // four-digit year, month and day, separated by dashes, with no time part.
                        if (v.GetDate().HasValue)
                            _writer.WriteString(v.GetDate().Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                        else
                            _writer.WriteAttributeString(XsiNsPrefix, "nil", null, "true");
                    });
                    break;
                case ValType.DateList:
                    WriteXmlListValue<DateValue>((DateListValue)value, "values", "value", (v) =>
                    {
                        if (v.GetDate().HasValue)
                            _writer.WriteString(v.GetDate().Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                        else
                            _writer.WriteAttributeString(XsiNsPrefix, "nil", null, "true");
                    });
                    break;
                case ValType.TrueFalse:
                    WriteXmlValue<TrueFalseValue>((TrueFalseValue)value, "value", (v) =>
                    {
                        _writer.WriteValue(v.GetBool());
                    });
                    break;
                case ValType.TrueFalseList:
                    WriteXmlListValue<TrueFalseValue>((TrueFalseListValue)value, "values", "value", (v) =>
                    {
                        _writer.WriteValue(v.GetBool());
                    });
                    break;
                case ValType.MultipleChoice:
                    WriteXmlValue<MultipleChoiceValue>((MultipleChoiceValue)value, "value", (v) =>
                    {
                        // Each chosen option becomes its own hd:selection child. Two choices yield
                        // two selection elements; no choices yield an empty value element.
                        foreach (string choice in v.GetChoices())
                            _writer.WriteElementString(HdNsPrefix, "selection", null, choice);
                    });
                    break;
                case ValType.Record:
                    // Records bring their own value element and field children, so no content
                    // callback is needed.
                    WriteXmlValue((RecordValue)value);
                    break;
                case ValType.RecordList:
                    WriteXmlValue((RecordListValue)value);
                    break;
                case ValType.Repeat:
                    // Repeats receive both types so that nested unanswered entries can pick their
                    // tags; see the RepeatValue overload.
                    WriteXmlValue((RepeatValue)value, currentType, answerType);
                    break;
                case ValType.Image:
                    WriteXmlValue((ImageValue)value, "value", (v) =>
                    {
                        // The image is written as the string form of its Value property.
                        _writer.WriteValue(v.Value.ToString());
                    });
                    break;
                case ValType.Unanswered:
                    // An unanswered value uses currentType to choose its tag. For a top-level
                    // answer, that is the declared answer type.
                    WriteXmlValue((UnansweredValue)value, currentType);
                    break;
            }
        }

        /// <summary>
        /// Asynchronous twin of WriteValue. Because content is written with WriteStringAsync,
        /// numbers and booleans are first turned into text with XmlConvert; for example, 1.5
        /// becomes "1.5" and true becomes "true".
        /// </summary>
        private async Task WriteValueAsync(Value value, ValType currentType, ValType answerType)
        {
            switch (value.Type())
            {
                case ValType.Text:
                    await WriteXmlValueAsync<TextValue>((TextValue)value, "value", async (v) =>
                    {
                        // WriteStringAsync escapes markup characters, so text containing < or & is
                        // written as entity references.
                        await _writer.WriteStringAsync(v.GetText());
                    });

                    break;
                case ValType.TextList:
                    await WriteXmlListValueAsync<TextValue>((TextListValue)value, "values", "value", async (v) =>
                    {
                        await _writer.WriteStringAsync(v.GetText());
                    });
                    break;
                case ValType.Number:
                    await WriteXmlValueAsync<NumberValue>((NumberValue)value, "value", async (v) =>
                    {
                        await _writer.WriteStringAsync(XmlConvert.ToString(v.GetNumber().GetDouble()));
                    });
                    break;
                case ValType.NumberList:
                    await WriteXmlListValueAsync<NumberValue>((NumberListValue)value, "values", "value", async (v) =>
                    {
                        await _writer.WriteStringAsync(XmlConvert.ToString(v.GetNumber().GetDouble()));
                    });
                    break;
                case ValType.Date:
                    await WriteXmlValueAsync<DateValue>((DateValue)value, "value", async (v) =>
                    {
                        if (v.GetDate().HasValue)
                            await _writer.WriteStringAsync(v.GetDate().Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                        else
                            await _writer.WriteAttributeStringAsync(XsiNsPrefix, "nil", null, "true");
                    });
                    break;
                case ValType.DateList:
                    await WriteXmlListValueAsync<DateValue>((DateListValue)value, "values", "value", async (v) =>
                    {
                        if (v.GetDate().HasValue)
                            await _writer.WriteStringAsync(v.GetDate().Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                        else
                            await _writer.WriteAttributeStringAsync(XsiNsPrefix, "nil", null, "true");
                    });
                    break;
                case ValType.TrueFalse:
                    await WriteXmlValueAsync<TrueFalseValue>((TrueFalseValue)value, "value", async (v) =>
                    {
                        await _writer.WriteStringAsync(XmlConvert.ToString(v.GetBool()));
                    });
                    break;
                case ValType.TrueFalseList:
                    await WriteXmlListValueAsync<TrueFalseValue>((TrueFalseListValue)value, "values", "value", async (v) =>
                    {
                        await _writer.WriteStringAsync(XmlConvert.ToString(v.GetBool()));
                    });
                    break;
                case ValType.MultipleChoice:
                    await WriteXmlValueAsync<MultipleChoiceValue>((MultipleChoiceValue)value, "value", async (v) =>
                    {
                        // Selections are awaited one at a time, keeping them in the order
                        // GetChoices returns.
                        foreach (string choice in v.GetChoices())
                            await _writer.WriteElementStringAsync(HdNsPrefix, "selection", null, choice);
                    });
                    break;
                case ValType.Record:
                    await WriteXmlValueAsync((RecordValue)value);
                    break;
                case ValType.RecordList:
                    await WriteXmlValueAsync((RecordListValue)value);
                    break;
                case ValType.Repeat:
                    await WriteXmlValueAsync((RepeatValue)value, currentType, answerType);
                    break;
                case ValType.Image:
                    await WriteXmlValueAsync<ImageValue>((ImageValue)value, "value", async (v) =>
                    {
                        await _writer.WriteStringAsync(v.Value.ToString());
                    });
                    break;
                case ValType.Unanswered:
                    await WriteXmlValueAsync((UnansweredValue)value, currentType);
                    break;
            }
        }

        /// <summary>
        /// Common frame for a single value. It opens hd:tag, adds userModifiable="false" only when
        /// the value is locked, lets the callback write content, then closes the element. The
        /// callback may still add attributes, as the date writers do, provided it writes them
        /// before any text.
        /// </summary>
        private void WriteXmlValue<TValue>(TValue value, string tag, Action<TValue> writeContent) where TValue : Value
        {
            _writer.WriteStartElement(HdNsPrefix, tag, null);

            if (!value.IsUserModifiable)
                _writer.WriteAttributeString("userModifiable", "false");

            writeContent(value);

            _writer.WriteEndElement();
        }

        /// <summary>
        /// Async frame with the same order as WriteXmlValue. The callback is awaited before the end
        /// tag, so its output lands inside the element.
        /// </summary>
        private async Task WriteXmlValueAsync<TValue>(TValue value, string tag, Func<TValue, Task> writeContentAsync) where TValue : Value
        {
            await _writer.WriteStartElementAsync(HdNsPrefix, tag, null);

            if (!value.IsUserModifiable)
                await _writer.WriteAttributeStringAsync(null, "userModifiable", null, "false");

            await writeContentAsync(value);
            await _writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Writes a list as an hd:listTag element, reusing WriteXmlValue so the list's own
        /// userModifiable flag goes on the wrapper, and writes each item as an hd:valueTag child.
        /// Items of the expected type use writeContent, unanswered items become empty elements with
        /// xsi:nil="true", and items of any other type are left out. For example, a number list of
        /// 3, unanswered, 7 gives three value children, with the middle one nil.
        /// </summary>
        private void WriteXmlListValue<TValue>(ListValue listValue, string listTag, string valueTag, Action<TValue> writeContent) where TValue : Value
        {
            WriteXmlValue<ListValue>(listValue, listTag, (values) =>
            {
                foreach (Value response in values)
                {
                    var value = response as TValue;
                    if (value != null) WriteXmlValue<TValue>(value, valueTag, writeContent);
                    else
                    {
                        var unansweredValue = response as UnansweredValue;
                        // Passing false for useEmpty is what adds the xsi:nil attribute.
                        if (unansweredValue != null) WriteXmlValue(unansweredValue, valueTag, false);
                    }
                }
            });
        }

        /// <summary>
        /// Asynchronous list writer, with the same item rules as WriteXmlListValue.
        /// </summary>
        private async Task WriteXmlListValueAsync<TValue>(ListValue listValue, string listTag, string valueTag, Func<TValue, Task> writeContentAsync) where TValue : Value
        {
            await WriteXmlValueAsync<ListValue>(listValue, listTag, async (values) =>
            {
                foreach (Value response in values)
                {
                    var value = response as TValue;
                    if (value != null)
                        await WriteXmlValueAsync<TValue>(value, valueTag, writeContentAsync);
                    else
                    {
                        var unansweredValue = response as UnansweredValue;
                        if (unansweredValue != null) await WriteXmlValueAsync(unansweredValue, valueTag, false);
                    }
                }
            });
        }

        /// <summary>
        /// Writes one record as an hd:value element holding a named child per field. Fields whose
        /// declared type and value are both unanswered are dropped first. The rest are ordered by
        /// field name with invariant comparison, then by field type. A record left with no fields
        /// becomes a nil value element. A field value whose type is not text, number, date,
        /// true/false or unanswered throws AnswerXmlInvalidAnswerTypeException.
        /// </summary>
        private void WriteXmlValue(RecordValue value)
        {
            _writer.WriteStartElement(HdNsPrefix, "value", null);
            var fieldValues = value.RecordFieldValues.Where(r => !(r.FieldType == ValType.Unanswered && r.Value.Type() == ValType.Unanswered)).OrderBy(r => r.FieldName, StringComparer.InvariantCulture)
              .ThenBy(r => r.FieldType).GetEnumerator();
            // The using block disposes the enumerator even when an unsupported field type throws.
            using (fieldValues)
            {
                // Taking the first element before the loop is what separates an empty record from
                // a non-empty one. The do-while then writes that element before advancing.
                if (fieldValues.MoveNext())
                {
                    do
                    {
                        Value v = fieldValues.Current.Value;
                        switch (v.Type())
                        {
                            case ValType.Text:
                                WriteFieldValue((TextValue)v, fieldValues.Current.FieldName);
                                break;
                            case ValType.Number:
                                WriteFieldValue((NumberValue)v, fieldValues.Current.FieldName);
                                break;
                            case ValType.Date:
                                WriteFieldValue((DateValue)v, fieldValues.Current.FieldName);
                                break;
                            case ValType.TrueFalse:
                                WriteFieldValue((TrueFalseValue)v, fieldValues.Current.FieldName);
                                break;
                            case ValType.Unanswered:
                                // Unanswered fields pass the declared field type, so the element
                                // still gets a typed tag, such as an empty date element marked
                                // nil.
                                WriteFieldValue((UnansweredValue)v, fieldValues.Current.FieldName, fieldValues.Current.FieldType);
                                break;
                            default:
                                throw new AnswerXmlInvalidAnswerTypeException(v.Type(), string.Format(Resources.ANX_UNKNOWN_ANSWER_TYPE, v.Type()));
                        }
                    }
                    while (fieldValues.MoveNext());
                }
                else
                    _writer.WriteAttributeString(XsiNsPrefix, "nil", null, "true");
            }
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Asynchronous record writer, with the same filtering, ordering and empty-record handling
        /// as the synchronous one.
        /// </summary>
        private async Task WriteXmlValueAsync(RecordValue value)
        {
            await _writer.WriteStartElementAsync(HdNsPrefix, "value", null);
            var fieldValues = value.RecordFieldValues.Where(r => !(r.FieldType == ValType.Unanswered && r.Value.Type() == ValType.Unanswered)).OrderBy(r => r.FieldName, StringComparer.InvariantCulture)
              .ThenBy(r => r.FieldType).GetEnumerator();
            using (fieldValues)
            {
                if (fieldValues.MoveNext())
                {
                    do
                    {
                        Value v = fieldValues.Current.Value;
                        switch (v.Type())
                        {
                            case ValType.Text:
                                await WriteFieldValueAsync((TextValue)v, fieldValues.Current.FieldName);
                                break;
                            case ValType.Number:
                                await WriteFieldValueAsync((NumberValue)v, fieldValues.Current.FieldName);
                                break;
                            case ValType.Date:
                                await WriteFieldValueAsync((DateValue)v, fieldValues.Current.FieldName);
                                break;
                            case ValType.TrueFalse:
                                await WriteFieldValueAsync((TrueFalseValue)v, fieldValues.Current.FieldName);
                                break;
                            case ValType.Unanswered:
                                await WriteFieldValueAsync((UnansweredValue)v, fieldValues.Current.FieldName, fieldValues.Current.FieldType);
                                break;
                            default:
                                throw new AnswerXmlInvalidAnswerTypeException(v.Type(), string.Format(Resources.ANX_UNKNOWN_ANSWER_TYPE, v.Type()));
                        }
                    }
                    while (fieldValues.MoveNext());
                }
                else
                    _writer.WriteAttributeString(XsiNsPrefix, "nil", null, "true");
            }
            await _writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Each field writer emits an hd element named for the field's type, with a name attribute,
        /// an optional userModifiable flag, then the value as text. The attributes must come first,
        /// because writing content closes the start tag.
        /// </summary>
        private void WriteFieldValue(TextValue value, string fieldName)
        {
            _writer.WriteStartElement(HdNsPrefix, "text", null);
            _writer.WriteAttributeString("name", fieldName);
            if (!value.IsUserModifiable)
                _writer.WriteAttributeString("userModifiable", "false");
            // WriteValue writes the string as escaped text content.
            _writer.WriteValue(value.GetText());
            _writer.WriteEndElement();
        }

        private async Task WriteFieldValueAsync(TextValue value, string fieldName)
        {
            await _writer.WriteStartElementAsync(HdNsPrefix, "text", null);
            await _writer.WriteAttributeStringAsync(null, "name", null, fieldName);
            if (!value.IsUserModifiable)
                await _writer.WriteAttributeStringAsync(null, "userModifiable", null, "false");

            await _writer.WriteStringAsync(value.GetText());
            await _writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Number field; the double comes from GetNumber().GetDouble(), as it does for top-level
        /// numbers.
        /// </summary>
        private void WriteFieldValue(NumberValue value, string fieldName)
        {
            _writer.WriteStartElement(HdNsPrefix, "number", null);
            _writer.WriteAttributeString("name", fieldName);
            if (!value.IsUserModifiable)
                _writer.WriteAttributeString("userModifiable", "false");
            _writer.WriteValue(value.GetNumber().GetDouble());
            _writer.WriteEndElement();
        }

        private async Task WriteFieldValueAsync(NumberValue value, string fieldName)
        {
            await _writer.WriteStartElementAsync(HdNsPrefix, "number", null);
            await _writer.WriteAttributeStringAsync(null, "name", null, fieldName);
            if (!value.IsUserModifiable)
                await _writer.WriteAttributeStringAsync(null, "userModifiable", null, "false");
            await _writer.WriteStringAsync(XmlConvert.ToString(value.GetNumber().GetDouble()));
            await _writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Date field with the same nil handling as top-level dates: a missing date gives an empty
        /// date element carrying xsi:nil.
        /// </summary>
        private void WriteFieldValue(DateValue value, string fieldName)
        {
            _writer.WriteStartElement(HdNsPrefix, "date", null);
            _writer.WriteAttributeString("name", fieldName);
            if (!value.IsUserModifiable)
                _writer.WriteAttributeString("userModifiable", "false");
            if (value.GetDate().HasValue)
                _writer.WriteString(value.GetDate().Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            else
                _writer.WriteAttributeString(XsiNsPrefix, "nil", null, "true");
            _writer.WriteEndElement();
        }

        private async Task WriteFieldValueAsync(DateValue value, string fieldName)
        {
            await _writer.WriteStartElementAsync(HdNsPrefix, "date", null);
            await _writer.WriteAttributeStringAsync(null, "name", null, fieldName);
            if (!value.IsUserModifiable)
                await _writer.WriteAttributeStringAsync(null, "userModifiable", null, "false");
            if (value.GetDate().HasValue)
                await _writer.WriteStringAsync(value.GetDate().Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            else
                await _writer.WriteAttributeStringAsync(XsiNsPrefix, "nil", null, "true");
            await _writer.WriteEndElementAsync();
        }

        /// <summary>
        /// True/false field; XmlWriter writes the bool as true or false.
        /// </summary>
        private void WriteFieldValue(TrueFalseValue value, string fieldName)
        {
            _writer.WriteStartElement(HdNsPrefix, "trueFalse", null);
            _writer.WriteAttributeString("name", fieldName);
            if (!value.IsUserModifiable)
                _writer.WriteAttributeString("userModifiable", "false");
            _writer.WriteValue(value.GetBool());
            _writer.WriteEndElement();
        }

        private async Task WriteFieldValueAsync(TrueFalseValue value, string fieldName)
        {
            await _writer.WriteStartElementAsync(HdNsPrefix, "trueFalse", null);
            await _writer.WriteAttributeStringAsync(null, "name", null, fieldName);
            if (!value.IsUserModifiable)
                await _writer.WriteAttributeStringAsync(null, "userModifiable", null, "false");
            await _writer.WriteStringAsync(XmlConvert.ToString(value.GetBool()));
            await _writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Writes an unanswered field as an empty element, tagged by its declared field type and
        /// marked xsi:nil. A declared type of Unanswered writes nothing. Any other type throws,
        /// since this writer has tags only for the four scalar types.
        /// </summary>
        private void WriteFieldValue(UnansweredValue value, string fieldName, ValType fieldType)
        {
            string str;
            switch (fieldType)
            {
                case ValType.Text:
                    str = "text";
                    break;
                case ValType.Number:
                    str = "number";
                    break;
                case ValType.Date:
                    str = "date";
                    break;
                case ValType.TrueFalse:
                    str = "trueFalse";
                    break;
                case ValType.Unanswered:
                    return;
                default:
                    throw new AnswerXmlInvalidAnswerTypeException(fieldType, string.Format(Resources.ANX_UNKNOWN_ANSWER_TYPE, fieldType));
            }
            _writer.WriteStartElement(HdNsPrefix, str, null);
            _writer.WriteAttributeString("name", fieldName);
            if (!value.IsUserModifiable)
                _writer.WriteAttributeString("userModifiable", "false");
            // The name, userModifiable and xsi:nil attributes all sit on the same empty element.
            _writer.WriteAttributeString(XsiNsPrefix, "nil", null, "true");
            _writer.WriteEndElement();
        }

        private async Task WriteFieldValueAsync(UnansweredValue value, string fieldName, ValType fieldType)
        {
            string str;
            switch (fieldType)
            {
                case ValType.Text:
                    str = "text";
                    break;
                case ValType.Number:
                    str = "number";
                    break;
                case ValType.Date:
                    str = "date";
                    break;
                case ValType.TrueFalse:
                    str = "trueFalse";
                    break;
                case ValType.Unanswered:
                    return;
                default:
                    throw new AnswerXmlInvalidAnswerTypeException(fieldType, string.Format(Resources.ANX_UNKNOWN_ANSWER_TYPE, fieldType));
            }
            await _writer.WriteStartElementAsync(HdNsPrefix, str, null);
            await _writer.WriteAttributeStringAsync(null, "name", null, fieldName);
            if (!value.IsUserModifiable)
                await _writer.WriteAttributeStringAsync(null, "userModifiable", null, "false");
            await _writer.WriteAttributeStringAsync(XsiNsPrefix, "nil", null, "true");
            await _writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Writes a record list as an hd:values wrapper carrying the list's userModifiable flag.
        /// Each record becomes an hd:value element through the record writer, each unanswered entry
        /// becomes an hd:value marked nil, and children of other types are left out. An empty list
        /// yields an empty values element without nil, unlike an empty record.
        /// </summary>
        private void WriteXmlValue(RecordListValue values)
        {
            _writer.WriteStartElement(HdNsPrefix, "values", null);
            if (!values.IsUserModifiable)
                _writer.WriteAttributeString("userModifiable", "false");
            foreach (Value child in values)
            {
                if (child is RecordValue recordValue)
                    WriteXmlValue(recordValue);
                else if (child is UnansweredValue unansweredValue)
                    WriteXmlValue(unansweredValue, "value", false);
            }
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Asynchronous record-list writer, with the same child rules.
        /// </summary>
        private async Task WriteXmlValueAsync(RecordListValue values)
        {
            await _writer.WriteStartElementAsync(HdNsPrefix, "values", null);
            if (!values.IsUserModifiable)
                await _writer.WriteAttributeStringAsync(null, "userModifiable", null, "false");
            foreach (Value child in values)
            {
                if (child is RecordValue recordValue)
                    await WriteXmlValueAsync(recordValue);
                else if (child is UnansweredValue unansweredValue)
                    await WriteXmlValueAsync(unansweredValue, "value", false);
            }
            await _writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Chooses the element tag for an unanswered value from the type it stands in for. Singular
        /// types use value, list types use values, and Repeat uses repeat. Types outside this list
        /// throw AnswerXmlInvalidAnswerTypeException.
        /// </summary>
        private string GetElementTag(ValType answerType)
        {
            switch (answerType)
            {
                case ValType.Text: return "value";
                case ValType.TextList: return "values";
                case ValType.Number: return "value";
                case ValType.NumberList: return "values";
                case ValType.Date: return "value";
                case ValType.DateList: return "values";
                case ValType.TrueFalse: return "value";
                case ValType.TrueFalseList: return "values";
                case ValType.MultipleChoice: return "value";
                case ValType.Record: return "value";
                case ValType.RecordList: return "values";
                case ValType.Repeat: return "repeat";
                case ValType.Image: return "value";
                default:
                    throw new AnswerXmlInvalidAnswerTypeException(answerType, string.Format(Resources.ANX_UNKNOWN_ANSWER_TYPE, answerType));
            }
        }

        /// <summary>
        /// Writes an empty element for an unanswered value, always putting the userModifiable flag
        /// first. With useEmpty false it adds xsi:nil="true"; with useEmpty true it stays a plain
        /// empty element.
        /// </summary>
        private void WriteXmlValue(UnansweredValue value, string elementTag, bool useEmpty)
        {
            _writer.WriteStartElement(HdNsPrefix, elementTag, null);
            if (!value.IsUserModifiable)
                _writer.WriteAttributeString("userModifiable", "false");
            if (!useEmpty)
                _writer.WriteAttributeString(XsiNsPrefix, "nil", null, "true");
            _writer.WriteEndElement();
        }

        private async Task WriteXmlValueAsync(UnansweredValue value, string elementTag, bool useEmpty)
        {
            await _writer.WriteStartElementAsync(HdNsPrefix, elementTag, null);
            if (!value.IsUserModifiable)
                await _writer.WriteAttributeStringAsync(null, "userModifiable", null, "false");
            if (!useEmpty)
                await _writer.WriteAttributeStringAsync(XsiNsPrefix, "nil", null, "true");
            await _writer.WriteEndElementAsync();
        }

        /// <summary>
        /// Handles an unanswered value at answer or repeat level. The tag follows answerType, and
        /// only Repeat gets a plain empty element. So an unanswered Text answer gives &lt;hd:value
        /// xsi:nil="true"/&gt;, while an unanswered entry beside nested repeats gives
        /// &lt;hd:repeat/&gt;.
        /// </summary>
        private void WriteXmlValue(UnansweredValue value, ValType answerType)
        {
            WriteXmlValue(value, GetElementTag(answerType), answerType == ValType.Repeat);
        }

        private async Task WriteXmlValueAsync(UnansweredValue value, ValType answerType)
        {
            await WriteXmlValueAsync(value, GetElementTag(answerType), answerType == ValType.Repeat);
        }

        /// <summary>
        /// Writes a repeat as an hd:repeat element, passing each entry through WriteValue, so
        /// entries can be scalars, lists, records or further repeats. If any entry is itself a
        /// repeat, repeatType becomes Repeat, and unanswered siblings are written as empty
        /// hd:repeat elements. Otherwise they use the answer's declared type, such as a nil
        /// hd:value for a Text answer. answerType is passed down unchanged to every nested level.
        /// </summary>
        private void WriteXmlValue(RepeatValue repeatValue, ValType currentType, ValType answerType)
        {
            _writer.WriteStartElement(HdNsPrefix, "repeat", null);
            ValType repeatType = answerType;
            // Any scans the entries once before writing. A single nested repeat changes the tag
            // for every unanswered entry at this level.
            if (repeatValue.Any(v => v.Type() == ValType.Repeat))
                repeatType = ValType.Repeat;
            foreach (Value repeatEntry in repeatValue)
                WriteValue(repeatEntry, repeatType, answerType);
            _writer.WriteEndElement();
        }

        /// <summary>
        /// Asynchronous repeat writer, with the same choice of repeatType.
        /// </summary>
        private async Task WriteXmlValueAsync(RepeatValue repeatValue, ValType currentType, ValType answerType)
        {
            await _writer.WriteStartElementAsync(HdNsPrefix, "repeat", null);
            ValType repeatType = answerType;
            if (repeatValue.Any(v => v.Type() == ValType.Repeat))
                repeatType = ValType.Repeat;
            foreach (Value repeatEntry in repeatValue)
                await WriteValueAsync(repeatEntry, repeatType, answerType);
            await _writer.WriteEndElementAsync();
        }
    }
}
