/*
 * Applies a sequence of JSON answer objects to an AnswerCollection in the given order: each one
 * sets, replaces or removes the entry keyed by its name and type. OverlayJsonAnswers reads the
 * flags on each object and hands its value token to the local ReadValue. ReadValue dispatches on
 * type and token shape. It calls ReadRepeatedValue for arrays of repeated items, ReadRecordValue
 * for record objects and ReadListValue for list objects. ReadRepeatedValue and ReadRecordValue
 * call back into ReadValue, so nested repeats and records resolve recursively. A null result from
 * ReadValue removes the answer instead of storing it.
 */
using EvmeDex.Platform.Answers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvmeDex.Core.InterviewService.Models
{
    public static class AnswerCollectionOverlayJsonExtension
    {
        /// <summary>
        /// A null sequence leaves the collection untouched. When two strings carry the same name
        /// and type, the later one wins. Parse or conversion exceptions stop the loop, and entries
        /// already applied stay in the collection.
        /// </summary>
        public static void OverlayJsonAnswers(this AnswerCollection answerCollection, IEnumerable<string> jsonAnswers)
        {
            if (jsonAnswers == null)
                return;

            // Note: Assumes the answers in the JSON array are sorted in dependency order.
            foreach (var answerString in jsonAnswers)
            {
                var jObject = JObject.Parse(answerString);
                var answerName = jObject.Value<string>("n");
                // An unrecognised type code maps to Undefined. The entry is then skipped, and any
                // existing answer under that name is left as it is.
                var answerType = AnswerJSUtils.JSValueCodeToValType(jObject.Value<string>("t"));
                if (answerType == ValType.Undefined)
                    continue;

                // The "s" flag is a save flag, so it is inverted: "s": false gives dontSave =
                // true, while "s": true or no "s" leaves it false.
                var dontSave = false;
                var dontSaveToken = jObject.GetValue("s");
                if (dontSaveToken != null)
                    dontSave = !dontSaveToken.Value<bool>();

                var userExtendibleToken = jObject.GetValue("ext");
                // With no "ext" property the answer defaults to extendible; only an explicit false
                // clears it.
                var isUserExtendible = true;
                if (userExtendibleToken != null)
                    isUserExtendible = userExtendibleToken.Value<bool>();

                var modToken = jObject.GetValue("mod");
                var vToken = jObject.GetValue("v");
                // ReadValue returns null when "v" is missing, or for a MultipleChoice "v" that is
                // neither an array nor null; the else branch then removes the answer.
                var newValue = ReadValue(answerName, answerType, vToken, modToken);
                if (newValue != null)
                {
                    var key = new AnswerKey(answerName, answerType);
                    var newAnswer = new Answer(answerName, answerType, newValue);

                    // Copy UserExtendible and DontSave flag from existing answer, if any.
                    if (answerCollection.TryGetValue(key, out var answer))
                    {
                        // Flags from the existing answer are copied first, so an answer that was
                        // already DontSave or not extendible keeps that state even if the JSON
                        // says otherwise.
                        if (answer.IsDontSave)
                            newAnswer.SetDontSave();
                        newAnswer.IsUserExtendible = answer.IsUserExtendible;
                    }

                    // The JSON flags are applied after the inherited ones and can only add
                    // DontSave or clear extendibility, never undo either.
                    if (dontSave)
                        newAnswer.SetDontSave();

                    if (!isUserExtendible)
                        newAnswer.IsUserExtendible = false;

                    // The indexer replaces any existing answer under the same key rather than
                    // throwing on a duplicate.
                    answerCollection[key] = newAnswer;
                }
                else
                    answerCollection.Remove(new AnswerKey(answerName, answerType));
            }

            return;

            // Converts one value token into a Value, with modToken giving user-modifiability. A
            // missing token gives null. For MultipleChoice, an array is either a flat list of
            // choices or a repeated value, and null is unanswered. For other types an array always
            // means repeated, and a scalar is converted by type.
            Value ReadValue(string answerName, ValType answerType, JToken vToken, JToken modToken)
            {
                if (vToken == null)
                    return null;

                if (answerType == ValType.MultipleChoice)
                {
                    // v can be:
                    // [true, false, true] for MultipleChoice
                    // [["item 1", null, "item 2"], [false, true, false]] for MultipleChoice with repeated multichoice variable
                    // ["item 1"] for Text Variable List
                    // [[0, 1, 2.2], [false, true, false]] for Number Variable List
                    // [["2002/01/29", null, 2014-06-13], [true, false, true]] for DateTime Variable List
                    // [[true, false], [false, true]] for True/False Variable List
                    // [{"n": "Record Var With No Fields", "t": "rc"}, null, [{"n": "Var", "t": "tf", "v": true, "mod": true}]] for Record Variable List
                    //
                    // The first array is the list of choices, and the second array is the list of
                    // mod flags for each choice.
                    //
                    // mod per value is optional. When omitted, all values are considered modifiable.
                    // mod can be omitted altogether, which means the individual values are modifiable.

                    if (vToken.Type == JTokenType.Array)
                    {
                        // This can be:
                        // 1. MultipleChoice (i.e. [true, true, false] or [true, false])
                        // 2. Repeated MC (i.e. [[true, true, false], [true, false]]
                        // 3. Text Variable List
                        // 4. Number Variable List
                        // 5. DateTime Variable List
                        // 6. True/False Variable List
                        // 7. Repeated Record Variable List Item

                        var valArray = vToken as JArray;

                        // An empty array, or one whose first element is an array or null, is read
                        // as repeated. For example, [[true, false], [false, true]] becomes a
                        // RepeatValue of two MultipleChoiceValues, because each inner array starts
                        // with a boolean and takes the flat path.
                        if (valArray.First == null || valArray.First.Type == JTokenType.Array || valArray.First.Type == JTokenType.Null)
                        {
                            // Repeated MC, or repeated variable list item or a Record Variable List answer
                            var modArray = modToken as JArray;
                            // A mod that is not an array (for example a plain boolean) becomes
                            // null here, so every repeated item is read as modifiable.
                            return ReadRepeatedValue(answerName, answerType, valArray, modArray);
                        }
                        else
                        {
                            // Non-repeatable MC value
                            var value = new MultipleChoiceValue();
                            value.SetVarName(answerName);

                            var mod = true;
                            // Only a boolean mod is honoured; any other token type keeps the
                            // default of modifiable.
                            if (modToken != null && modToken.Type == JTokenType.Boolean)
                                mod = modToken.Value<bool>();

                            foreach (var valToken in valArray)
                            {
                                // Choices are added in array order, and JSON nulls become null
                                // choices.
                                value.AddChoice(valToken.Type == JTokenType.Null ? null : valToken.ToObject<string>());
                            }

                            value.IsUserModifiable = mod;

                            return value;
                        }
                    }
                    else if (vToken.Type == JTokenType.Null)
                    {
                        // Non repeatable, unanswered value
                        var mod = true;
                        if (modToken != null && modToken.Type == JTokenType.Boolean)
                            mod = modToken.Value<bool>();

                        return new UnansweredValue { IsUserModifiable = mod };
                    }
                    else
                    {
                        // A scalar, non-null value for a MultipleChoice answer is not supported
                        // and yields null.
                        return null;
                    }
                }
                else
                {
                    if (vToken.Type == JTokenType.Array)
                    {
                        // Repeated variable list item or a Record Variable List answer
                        var valArray = vToken as JArray;
                        var modArray = modToken as JArray;
                        // As in the MultipleChoice branch, a non-array mod becomes null here and
                        // leaves each item modifiable.
                        return ReadRepeatedValue(answerName, answerType, valArray, modArray);
                    }
                    else
                    {
                        var userModifiable = true;
                        if (modToken != null && modToken.Type == JTokenType.Boolean)
                            userModifiable = modToken.Value<bool>();

                        Value value = null;

                        // A JSON null gives UnansweredValue for every type, before any
                        // type-specific conversion is tried.
                        if (vToken.Type == JTokenType.Null)
                            value = new UnansweredValue();
                        else if (answerType == ValType.Text)
                            value = new TextValue(vToken.ToObject<string>());
                        else if (answerType == ValType.Number)
                        {
                            // The nullable conversion lets a value that converts to null fall back
                            // to UnansweredValue instead of failing.
                            var number = vToken.ToObject<double?>();
                            if (number != null)
                                value = new NumberValue(number.Value);
                            else
                                value = new UnansweredValue();
                        }
                        else if (answerType == ValType.Date)
                        {
                            // Dates are split on slash, space, dash or dot and read as year, month
                            // and day; "2014-06-13" gives 13 June 2014. Fewer than three
                            // parts throws, and non-numeric parts make Convert.ToInt32 throw.
                            var dateParts = vToken.ToObject<string>().Split('/', ' ', '-', '.');
                            if (dateParts.Length < 3)
                                throw new InvalidDataException();

                            value = new DateValue(Convert.ToInt32(dateParts[2]), Convert.ToInt32(dateParts[1]), Convert.ToInt32(dateParts[0]));
                        }
                        else if (answerType == ValType.TrueFalse)
                        {
                            var trueFalse = vToken.ToObject<bool?>();
                            if (trueFalse != null)
                                value = new TrueFalseValue(trueFalse.Value);
                            else
                                value = new UnansweredValue();
                        }
                        else if (answerType == ValType.Record)
                        {
                            // A record must be a JSON object; anything else is stored as
                            // unanswered.
                            if (vToken.Type != JTokenType.Object)
                                value = new UnansweredValue();
                            else
                                value = ReadRecordValue(vToken as JObject);
                        }
                        else if (answerType == ValType.Image)
                        {
                            // Non-null tokens are converted to a Guid, so a token that cannot be
                            // converted throws.
                            var imageGuid = vToken.ToObject<Guid?>();
                            if (imageGuid != null)
                                value = new ImageValue(imageGuid.Value);
                            else
                                value = new UnansweredValue();
                        }
                        else if (answerType == ValType.TextList)
                        {
                            // Text Variable List item
                            if (vToken.Type != JTokenType.Object)
                                value = new UnansweredValue();
                            else
                                value = ReadListValue(
                                    vToken as JObject,
                                    values =>
                                    {
                                        return new TextListValue(values);
                                    },
                                    v =>
                                    {
                                        return new TextValue(v.ToObject<string>());
                                    });
                        }
                        else if (answerType == ValType.NumberList)
                        {
                            // Number Variable List item
                            if (vToken.Type != JTokenType.Object)
                                value = new UnansweredValue();
                            else
                                value = ReadListValue(
                                    vToken as JObject,
                                    values =>
                                    {
                                        return new NumberListValue(values);
                                    },
                                    v =>
                                    {
                                        var number = v.ToObject<double?>();
                                        if (number != null)
                                            return new NumberValue(number.Value);

                                        // A number list item that converts to null is treated as
                                        // malformed and throws, where a top-level number would
                                        // become unanswered.
                                        throw new InvalidDataException();
                                    });
                        }
                        else if (answerType == ValType.DateList)
                        {
                            // DateTime Variable List item
                            if (vToken.Type != JTokenType.Object)
                                value = new UnansweredValue();
                            else
                                value = ReadListValue(
                                    vToken as JObject,
                                    values =>
                                    {
                                        return new DateListValue(values);
                                    },
                                    v =>
                                    {
                                        var dateParts = v.ToObject<string>().Split('/', ' ', '-', '.');
                                        if (dateParts.Length < 3)
                                            throw new InvalidDataException();

                                        // Same year/month/day splitting as the single Date case
                                        // above, applied to each list item.
                                        return new DateValue(Convert.ToInt32(dateParts[2]), Convert.ToInt32(dateParts[1]), Convert.ToInt32(dateParts[0]));
                                    });
                        }
                        else if (answerType == ValType.TrueFalseList)
                        {
                            // True/False Variable List item
                            if (vToken.Type != JTokenType.Object)
                                value = new UnansweredValue();
                            else
                                value = ReadListValue(
                                    vToken as JObject,
                                    values =>
                                    {
                                        return new TrueFalseListValue(values);
                                    },
                                    v =>
                                    {
                                        var trueFalse = v.ToObject<bool?>();
                                        if (trueFalse != null)
                                            return new TrueFalseValue(trueFalse.Value);
                                        else
                                            throw new InvalidDataException();
                                    });
                        }
                        else if (answerType == ValType.RecordList)
                        {
                            // Record Variable List item
                            if (vToken.Type != JTokenType.Object)
                                value = new UnansweredValue();
                            else
                                value = ReadListValue(
                                    vToken as JObject,
                                    values =>
                                    {
                                        return new RecordListValue(values);
                                    },
                                    v =>
                                    {
                                        // Each record list item must itself be an object; its
                                        // fields are read through ReadRecordValue.
                                        if (v.Type == JTokenType.Object)
                                        {
                                            return ReadRecordValue(v as JObject);
                                        }
                                        else
                                            throw new InvalidDataException();
                                    });
                        }

                        // A type not matched above leaves value null. The caller then removes the
                        // answer, or a null item is added to a RepeatValue.
                        if (value != null)
                            value.IsUserModifiable = userModifiable;

                        return value;
                    }
                }
            }

            // Reads each element of vArray through ReadValue, pairing it with the mod element at
            // the same index. When mod is shorter, the remaining items get a null mod and stay
            // modifiable; surplus mod entries are ignored. For example, three values with mod
            // [false] give one read-only item followed by two modifiable ones.
            Value ReadRepeatedValue(string answerName, ValType answerType, JArray vArray, JArray modArray)
            {
                var repeatedValue = new RepeatValue();
                if (modArray == null)
                {
                    // Make each value in vArray user modifiable
                    foreach (var repeatedVToken in vArray)
                    {
                        // modArray is null in this branch, so each item is read with no mod token.
                        var repeatedValueValue = ReadValue(answerName, answerType, repeatedVToken, modArray);
                        repeatedValue.Add(repeatedValueValue);
                    }
                }
                else
                {
                    var repeatedValueCount = vArray.Count;
                    var repeatedModCount = modArray.Count;
                    var index = 0;
                    while (index < repeatedValueCount && index < repeatedModCount)
                    {
                        // A mod element is passed on as is: a boolean sets modifiability, and an
                        // array drives a nested repeat.
                        var repeatedValueValue = ReadValue(answerName, answerType, vArray[index], modArray[index]);
                        repeatedValue.Add(repeatedValueValue);
                        ++index;
                    }

                    while (index < repeatedValueCount)
                    {
                        var repeatedValueValue = ReadValue(answerName, answerType, vArray[index], null);
                        repeatedValue.Add(repeatedValueValue);
                        ++index;
                    }
                }
                return repeatedValue;
            }

            // Builds a record from an object's properties, in property order. An object property
            // is read as a typed field from its "t", "v" and "mod". A field that is missing "v" or
            // reads as unanswered is stored with its type only. A property that is not an object
            // becomes a field holding UnansweredValue.
            RecordValue ReadRecordValue(JObject jObject)
            {
                var fieldValues = new List<RecordFieldValue>();

                foreach (var property in jObject)
                {
                    if (property.Value.Type == JTokenType.Object)
                    {
                        var jRecordField = property.Value as JObject;

                        var valueType = AnswerJSUtils.JSValueCodeToValType(jRecordField.Value<string>("t"));

                        var vToken = jRecordField.GetValue("v");
                        var modToken = jRecordField.GetValue("mod");

                        var value = ReadValue(property.Key, valueType, vToken, modToken);
                        // Both cases use the type-only constructor, so the field keeps its
                        // declared type even without a value.
                        if (vToken == null || value is UnansweredValue)
                            fieldValues.Add(new RecordFieldValue(property.Key, valueType));
                        else
                            fieldValues.Add(new RecordFieldValue(property.Key, value));
                    }
                    else
                    {
                        fieldValues.Add(new RecordFieldValue(property.Key, new UnansweredValue()));
                    }
                }

                return new RecordValue(fieldValues);
            }

            // Reads a list object's "v" array, and its "mod" array when there is one, into Values
            // through the given readValue. The result is wrapped with createListValue. Null items
            // become UnansweredValue without calling readValue. If "v" is missing or not an array,
            // the result is an empty list.
            ListValue ReadListValue(JObject jObject, Func<IEnumerable<Value>, ListValue> createListValue, Func<JToken, Value> readValue)
            {
                var valueList = new List<Value>();
                if (jObject.GetValue("mod") is JArray modArray && jObject.GetValue("v") is JArray vArray)
                {
                    // Read the array in parallel.
                    var i = 0;
                    // Values and mod flags are paired by index for as long as both arrays have
                    // elements.
                    while (i < vArray.Count && i < modArray.Count)
                    {
                        var mod = true;
                        // A mod entry that is not a boolean, such as a JSON null, keeps the item
                        // modifiable.
                        if (modArray[i] != null && modArray[i].Type == JTokenType.Boolean)
                            mod = modArray[i].Value<bool>();

                        Value v;
                        if (vArray[i].Type == JTokenType.Null)
                            v = new UnansweredValue();
                        else
                            v = readValue(vArray[i]);

                        v.IsUserModifiable = mod;
                        valueList.Add(v);
                        i++;
                    }

                    // Items beyond the end of the mod array keep the modifiability they were
                    // created with.
                    while (i < vArray.Count)
                    {
                        // mod array is shorter than value array. The rest of the value items are user modifiable
                        Value v;
                        if (vArray[i].Type == JTokenType.Null)
                            v = new UnansweredValue();
                        else
                            v = readValue(vArray[i]);
                        valueList.Add(v);
                        i++;
                    }
                }
                else if (jObject.GetValue("v") is JArray vArray2)
                {
                    // There is no mod array. The values in the list are user modifiable.
                    foreach (var item in vArray2)
                    {
                        Value v;
                        if (item.Type == JTokenType.Null)
                            v = new UnansweredValue();
                        else
                            v = readValue(item);
                        valueList.Add(v);
                    }
                }

                // An empty valueList still produces a list value, so a list object without "v" is
                // stored as an empty list rather than removed.
                return createListValue(valueList);
            }
        }
    }
}
