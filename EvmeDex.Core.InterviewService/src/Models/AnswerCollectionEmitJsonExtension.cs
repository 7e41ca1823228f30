/*
 * Turns answers into a list of JSON object strings, one per variable.
 * EmitJsonAnswersInVariableList limits output to the variables that the given template manifests
 * depend on. EmitAllJsonAnswers emits every answer in the collection. Both pass each variable to
 * WriteAnswer, which writes short property names: "n" name, "t" type code, and the optional "m",
 * "ext", "s", "mod" and "v". WriteJsonValue then writes values recursively, dispatching to helpers
 * for repeats, multiple choice, records and record lists. An answer whose type has no type code
 * produces an empty string and is left out of the result.
 */
namespace EvmeDex.Core.InterviewService.Models
{
	using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using EvmeDex.Platform.Answers;
    using EvmeDex.Platform.Parser;
    using EvmeDex.Platform.Parser.Manifest;
    using Newtonsoft.Json;
    using EvmeDex.Platform.Logging;

    public static partial class AnswerCollectionEmitJsonExtension
    {
        /// <summary>
        /// Emits only variables that are both referenced by a manifest and either answered or
        /// listed as unanswered. A listed variable with no answer still yields an object carrying
        /// only n, t and m.
        /// </summary>
        public static IList<string> EmitJsonAnswersInVariableList(this AnswerCollection answerCollection, IEnumerable<TemplateManifest> templateManifests, IEnumerable<string> unansweredVariables)
        {
            if (answerCollection == null)
            {
                throw new ArgumentNullException("answerCollection");
            }
            if (templateManifests == null)
            {
                throw new ArgumentNullException("templateManifests");
            }
            if (unansweredVariables == null)
            {
                throw new ArgumentNullException("unansweredVariables");
            }

            List<string> ret = new List<string>();
            // A hash set makes each name lookup constant time, and duplicate names in the input
            // collapse.
            HashSet<string> unansweredHash = new HashSet<string>(unansweredVariables);

            // An empty collection returns at once. Variables listed as unanswered are then not
            // emitted at all, even though they would be if at least one answer existed.
            if (answerCollection.Count == 0)
            {
                return ret;
            }

            // Distinct drops dependencies that compare equal, so a variable shared by several
            // manifests is emitted only once.
            foreach (VariableDependency dep in templateManifests.SelectMany(tm => tm.VariableDependencies).Distinct())
            {
                if (dep.Type == ValType.Undefined)
                {
                    continue;
                }

                bool isMarked = unansweredHash.Contains(dep.Name);

                Answer ans;
                // When the lookup fails, ans stays null and WriteAnswer writes no answer details.
                // For example, a marked variable "X" with no answer gives
                // {"n":"X","t":<code>,"m":true}.
                if (answerCollection.TryGetValue(new AnswerKey(dep.Name, dep.Type, false), out ans) || isMarked)
                {
                    string jsonString = WriteAnswer(dep, ans, isMarked);
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        ret.Add(jsonString);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Name and type come from each answer itself rather than from a manifest, so the type
        /// check in WriteAnswer always compares a value against its own answer's type.
        /// </summary>
        public static IList<string> EmitAllJsonAnswers(this AnswerCollection answerCollection, IEnumerable<string> unansweredVariables)
        {
            if (answerCollection == null)
            {
                throw new ArgumentNullException("answerCollection");
            }
            if (unansweredVariables == null)
            {
                throw new ArgumentNullException("unansweredVariables");
            }

            List<string> ret = new List<string>();
            HashSet<string> unansweredHash = new HashSet<string>(unansweredVariables);
            foreach (Answer ans in answerCollection.Values)
            {
                if (ans.ValueType == ValType.Undefined)
                {
                    continue;
                }

                // Unlike the manifest-based method, a listed name with no answer in the collection
                // is never emitted here.
                bool isMarked = unansweredHash.Contains(ans.Name);

                string jsonString = WriteAnswer(ans.Name, ans.ValueType, ans, isMarked);
                if (!string.IsNullOrEmpty(jsonString))
                {
                    ret.Add(jsonString);
                }
            }
            return ret;
        }

        private static string WriteAnswer(VariableDependency variableDependency, Answer ans, bool isMarked)
        {
            return WriteAnswer(variableDependency.Name, variableDependency.Type, ans, isMarked);
        }

        /// <summary>
        /// Returns the object's JSON text, or an empty string when expectedValType has no type
        /// code. Optional flags are written only when they differ from their defaults, which keeps
        /// the output short.
        /// </summary>
        private static string WriteAnswer(string varName, ValType expectedValType, Answer answer, bool isMarked)
        {
            using (StringWriter sw = new StringWriter())
            {
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("n");
                    writer.WriteValue(varName);

                    writer.WritePropertyName("t");
                    string jsTypeCode = AnswerJSUtils.ValTypeToJSValueCode(expectedValType);
                    if (string.IsNullOrEmpty(jsTypeCode))
                    {
                        // Returning here discards the partly written object. The using blocks
                        // still dispose both writers.
                        return string.Empty;
                    }

                    writer.WriteValue(jsTypeCode);

                    // "m" is written only as true, so a missing "m" means the variable is not
                    // marked.
                    if (isMarked)
                    {
                        writer.WritePropertyName("m");
                        writer.WriteValue(isMarked);
                    }

                    if (answer != null)
                    {
                        // "ext" appears only as false, so its absence means the answer is
                        // user-extendible.
                        if (!answer.IsUserExtendible)
                        {
                            writer.WritePropertyName("ext");
                            writer.WriteValue(answer.IsUserExtendible);
                        }

                        // "s" appears only as false, meaning the answer must not be saved. Its
                        // absence means the answer may be saved.
                        if (answer.IsDontSave)
                        {
                            writer.WritePropertyName("s");
                            writer.WriteValue(!answer.IsDontSave);
                        }

                        Value value = answer.GetValue();
                        if (value.Type() == ValType.Repeat)
                        {
                            RepeatValue rv = (RepeatValue)value;
                            // A repeat made entirely of undefined, modifiable entries gets no "v".
                            // If any entry is defined or locked, the whole nested structure is
                            // written.
                            if (rv.AnyRecursive(v => v.Type() != ValType.Undefined || v.IsUserModifiable == false))
                            {
                                // "mod" is an array with the same nesting as "v", holding one
                                // modifiable flag per leaf. It is written only when at least one
                                // leaf is locked.
                                if (rv.AnyRecursive(v => !v.IsUserModifiable))
                                {
                                    writer.WritePropertyName("mod");
                                    WriteJsonRepeatedValues(writer, rv, (w, v) => w.WriteValue(v.IsUserModifiable));
                                }

                                writer.WritePropertyName("v");
                                WriteJsonRepeatedValues(writer, rv, WriteJsonValue);
                            }
                        }
                        else if (value.Type() != ValType.Undefined || value.IsUserModifiable == false)
                        {
                            if (value.IsUserModifiable == false)
                            {
                                writer.WritePropertyName("mod");
                                writer.WriteValue(value.IsUserModifiable);
                            }

                            // A value whose type differs from the expected type keeps its "mod"
                            // flag but gets no "v". This avoids emitting a value that would not
                            // match "t".
                            if (value.Type() == expectedValType)
                            {
                                writer.WritePropertyName("v");
                                WriteJsonValue(writer, value);
                            }
                        }
                    }
                    writer.WriteEndObject();
                    // The writer buffers output, so it is flushed before sw is read.
                    writer.Flush();
                }

                return sw.ToString();
            }
        }

        /// <summary>
        /// Writes one value in the JSON shape for its type. Undefined becomes null, composite types
        /// go to their helpers, and scalars and scalar lists are handled by the switch.
        /// </summary>
        private static void WriteJsonValue(JsonWriter writer, Value value)
        {
            //Prevent errors trying to write an Invalid type answer
            if (value.Type() == ValType.Undefined)
            {
                writer.WriteNull();
            }
            else if (value.Type() == ValType.Repeat)
            {
                WriteJsonRepeatedValues(writer, (RepeatValue)value, WriteJsonValue);
            }
            else if (value.Type() == ValType.MultipleChoice)
            {
                WriteJsonMultipleChoiceValue(writer, (MultipleChoiceValue)value);
            }
            else if (value.Type() == ValType.Record)
            {
                WriteJsonRecordValue(writer, (RecordValue)value);
            }
            else if (value.Type() == ValType.RecordList)
            {
                WriteJsonRecordListValue(writer, (RecordListValue)value);
            }
            else
            {
                switch (value.Type())
                {
                    case ValType.Text:
                        writer.WriteValue(((TextValue)value).GetText());
                        break;
                    case ValType.TextList:
                        WriteJsonListValue<TextValue>(writer, (TextListValue)value, (w, v) => w.WriteValue(v.GetText()));
                        break;
                    case ValType.TrueFalse:
                        writer.WriteValue(((TrueFalseValue)value).GetBool());
                        break;
                    case ValType.TrueFalseList:
                        WriteJsonListValue<TrueFalseValue>(writer, (TrueFalseListValue)value, (w, v) => w.WriteValue(v.GetBool()));
                        break;
                    case ValType.Number:
                        // Numbers are always written as doubles, whatever their underlying
                        // representation.
                        writer.WriteValue(((NumberValue)value).GetNumber().GetDouble());
                        break;
                    case ValType.NumberList:
                        WriteJsonListValue<NumberValue>(writer, (NumberListValue)value, (w, v) => w.WriteValue(v.GetNumber().GetDouble()));
                        break;
                    case ValType.Date:
                        // Dates are written as day, month and four-digit year separated by spaces.
                        // A null date passes null through the ?. operator, so JSON null is
                        // written.
                        writer.WriteValue(((DateValue)value).GetDate()?.ToString("dd MM yyyy"));
                        break;
                    case ValType.DateList:
                        WriteJsonListValue<DateValue>(writer, (DateListValue)value, (w, v) => w.WriteValue(v.GetDate()?.ToString("dd MM yyyy")));
                        break;
                    default:
                        // Any other type is written as its ToString text.
                        writer.WriteValue(value.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Always writes an array. Zero choices give [""] rather than [], so a reader sees one
        /// empty selection.
        /// </summary>
        private static void WriteJsonMultipleChoiceValue(JsonWriter writer, MultipleChoiceValue value)
        {
            int numChoices = value.GetNumChoices();
            writer.WriteStartArray();
            if (numChoices == 0)
            {
                writer.WriteValue(string.Empty);
            }
            else
            {
                foreach (string str in value.GetChoices())
                {
                    writer.WriteValue(str);
                }
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Nested repeats become nested arrays of the same depth. writeAction is applied only to
        /// leaves, which lets the same walk produce both the "v" and "mod" arrays.
        /// </summary>
        private static void WriteJsonRepeatedValues(JsonWriter writer, IEnumerable<Value> values, Action<JsonWriter, Value> writeAction)
        {
            writer.WriteStartArray();
            foreach (Value value in values)
            {
                if (value.Type() == ValType.Repeat)
                {
                    WriteJsonRepeatedValues(writer, (RepeatValue)value, writeAction);
                }
                else
                {
                    writeAction(writer, value);
                }
            }
            writer.WriteEndArray();
        }
            
        /// <summary>
        /// Writes an object keyed by field name. Each entry carries the declared field type "t",
        /// "mod" only when the field is locked, and "v" only when the stored value's type matches
        /// the declared type.
        /// </summary>
        private static void WriteJsonRecordValue(JsonWriter writer, RecordValue value)
        {
            writer.WriteStartObject();

            foreach (string fieldName in value.FieldNames)
            {
                writer.WritePropertyName(fieldName);
                writer.WriteStartObject();

                writer.WritePropertyName("t");
                string jsTypeCode = AnswerJSUtils.ValTypeToJSValueCode(value.GetFieldType(fieldName));
                writer.WriteValue(jsTypeCode);

                Value fieldValue = value[fieldName];
                if (!fieldValue.IsUserModifiable)
                {
                    writer.WritePropertyName("mod");
                    writer.WriteValue(fieldValue.IsUserModifiable);
                }

                if (fieldValue.Type() == value.GetFieldType(fieldName))
                {
                    writer.WritePropertyName("v");
                    WriteJsonValue(writer, fieldValue);
                }

                writer.WriteEndObject();
            }
            writer.WriteEndObject();
        }
    
        /// <summary>
        /// A record list is wrapped as {"v":[...]}. Entries that are not records become null, so
        /// array positions still line up with list indices.
        /// </summary>
        private static void WriteJsonRecordListValue(JsonWriter writer, RecordListValue listValue)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("v");
            writer.WriteStartArray();
            // The cast to ListValue selects that type's enumeration of entries.
            foreach (Value value in (ListValue)listValue)
            {
                if (value is RecordValue recordValue)
                {
                    WriteJsonRecordValue(writer, recordValue);
                }
                else
                {
                    writer.WriteNull();
                }
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }
    }
}
