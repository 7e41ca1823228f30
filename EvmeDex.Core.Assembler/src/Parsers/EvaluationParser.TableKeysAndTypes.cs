using System;
using System.Collections.Generic;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Language;

namespace EvmeDex.Core.Assembler.Parsers
{
    abstract partial class EvaluationParser : CParser, ITextMarkupBuilder
    {
        #region Tabular

        /// <summary>
        /// Validates the key list parameter or list-valued composition and returns the list value that 
        /// corresponds to the valid keys.
        /// </summary>
        /// <param name="tableComp">A reference to the table component the list value relates to.</param>
        /// <param name="location">The traversal path of the table component.</param>
        /// <param name="tableVal">The table's value.</param>
        /// <param name="keyValues">The list of values used to select a row from the table.</param>
        /// <param name="itemType">The type of key field.</param>
        /// <param name="keysType">The type of keys of the table component.</param>
        /// <param name="noneOfTheAboveAllowed">Tells whether or not NOTA is allowed in the list.</param>
        /// <returns>A list value containing valid keys.</returns>
        private Value ValidateKeys(Component tableComp, Component[] location, Value tableVal, ListValue keyValues,
            ValType itemType, ValType keysType, bool noneOfTheAboveAllowed)
        {
            Value v;
            // Keyed by table row index, so the result follows table row order, not the order the
            // keys were given, and two keys that resolve to the same row collapse into one entry.
            // For example, keys matching rows 3, 1 and 3 give a two-item list for rows 1 then 3.
            SortedDictionary<int, Value> dict = new SortedDictionary<int, Value>();
            if (itemType == keysType)
            {
                // An empty list is returned as-is only when "none of the above" is allowed.
                // Otherwise an empty list leaves the dictionary empty and ends as unanswered.
                if ((0 == keyValues.Count) && noneOfTheAboveAllowed)
                    return keyValues;

                foreach (Value val in keyValues)
                {
                    int keyIndex;
                    v = ValidateKey(tableComp, location, tableVal, val, out keyIndex);
                    // Keys that fail validation, come back with a different type or have no row
                    // index are dropped silently. When two keys hit the same row, the first one is
                    // kept.
                    if (null != v && (v.Type() == itemType) && keyIndex >= 0 && !dict.ContainsKey(keyIndex))
                        dict.Add(keyIndex, v);
                }
                if (dict.Count > 0)
                {
                    switch (itemType)
                    {
                        case ValType.Text: return new TextListValue(dict.Values);
                        case ValType.Number: return new NumberListValue(dict.Values);
                        case ValType.Date: return new DateListValue(dict.Values);
                        case ValType.TrueFalse: return new TrueFalseListValue(dict.Values);
                        case ValType.Record: return new RecordListValue(dict.Values);
                    }
                }
            }
            // This is reached when the list's item type differs from the table's key type, or when
            // no key matched a row.
            return new UnansweredValue();
        }

        /// <summary>
        /// Validates the key value parameter or value-valued composition and returns the list value that 
        /// corresponds to the valid keys.
        /// </summary>
        /// <param name="tableComp">A reference to the table component the list value relates to.</param>
        /// <param name="location">The traversal path of the table component.</param>
        /// <param name="tableVal">The table's value.</param>
        /// <param name="keyValue">The value used to select a row from the table.</param>
        /// <param name="noneOfTheAboveAllowed">Tells whether or not NOTA is allowed in the list.</param>
        /// <returns>A list value containing valid keys.</returns>
        private Value ValidateKeys(Component tableComp, Component[] location, Value tableVal, Value keyValue, bool noneOfTheAboveAllowed)
        {
            IOptionSourceComponent ios = tableComp as IOptionSourceComponent;
            if (null == ios || ValType.Unanswered == keyValue.Type())
                return new UnansweredValue();
            ValType keysType = KeysValType(ios);
            if (!Value.IsValidKeyType(keysType))
                return new UnansweredValue();

            // "None of the above" becomes an empty list of the key type. It then takes the list
            // path and comes back as an empty list through the early return in the other overload.
            // If the key type is not one of the cases below, the value stays as it is and ends as
            // unanswered.
            if (ValType.None == keyValue.Type() && noneOfTheAboveAllowed)
            {
                switch (keysType)
                {
                    // use all the keys (empty list)
                    case ValType.TrueFalse: keyValue = new TrueFalseListValue(); break;
                    case ValType.Date: keyValue = new DateListValue(); break;
                    case ValType.Number: keyValue = new NumberListValue(); break;
                    case ValType.Text: keyValue = new TextListValue(); break;
                    case ValType.Record: keyValue = new RecordListValue(); break;
                }
            }

            // Only list values go on to validation. A single non-list key value, of any type,
            // returns unanswered.
            switch (keyValue.Type())
            {
                case ValType.TextList:
                    return ValidateKeys(tableComp, location, tableVal, (TextListValue)keyValue, ValType.Text, keysType, noneOfTheAboveAllowed);

                case ValType.NumberList:
                    return ValidateKeys(tableComp, location, tableVal, (NumberListValue)keyValue, ValType.Number, keysType, noneOfTheAboveAllowed);

                case ValType.DateList:
                    return ValidateKeys(tableComp, location, tableVal, (DateListValue)keyValue, ValType.Date, keysType, noneOfTheAboveAllowed);

                case ValType.TrueFalseList:
                    return ValidateKeys(tableComp, location, tableVal, (TrueFalseListValue)keyValue, ValType.TrueFalse, keysType, noneOfTheAboveAllowed);

                case ValType.RecordList:
                    return ValidateKeys(tableComp, location, tableVal, (RecordListValue)keyValue, ValType.Record, keysType, noneOfTheAboveAllowed);
            }
            return new UnansweredValue();
        }

        /// <summary>
        /// Returns the index of the first table row whose key values match the given key value.
        /// </summary>
        /// <param name="tableComp">A reference to the table component.</param>
        /// <param name="location">The table's traversal path.</param>
        /// <param name="tableVal">The table's value.</param>
        /// <param name="keyValue">The value representing the key to find.</param>
        /// <returns>The index of the matching table row.</returns>
        private int FindTableRowIndex(Component tableComp, Component[] location, Value tableVal, Value keyValue)
        {
            Value v, eq;
            int i;
            ValType localValType;
            bool localOptional, foundRow;
            string localName;

            // The table must be a knowledge source table with at least one key field.
            IOptionSourceComponent ios = tableComp as IOptionSourceComponent;
            if (null == ios || ValType.Unanswered == keyValue.Type())
                return -1;

            // If the passed value isn't a valid key type, just return -1.
            if (!Value.IsValidKeyType(keyValue.Type()))
                return -1;

            if (0 >= ios.FieldsCount)
                return -1;

            // The table component must have at least one key field.
            if (!ios.HasAnyKey)
                return -1;

            // And the table itself must have at least one row.
            int rowCount = GetTableRowCount(tableComp, tableVal);
            if (0 >= rowCount)
                return -1;

            // Collect the key field indices (these correspond to table columns), and make sure we don't
            // have duplicate local field names.
            HashSet<string> localNames = new HashSet<string>();
            List<int> keyIndices = new List<int>();
            // Record keys are matched by local field name, so two key columns sharing a name would
            // be ambiguous. In that case the whole lookup fails.
            foreach (int ki in ios.KeyIndices)
            {
                localName = ios.GetLocalName(ki);
                if (localNames.Contains(localName))
                    return -1;  // duplicate local field names
                localNames.Add(localName);
                keyIndices.Add(ki);
            }

            // If it's a multi-column match, the passed value has to be a record.
            if (keyIndices.Count > 1)
            {
                // A multi-column key must be a record that carries one field per key column.
                if (ValType.Record != keyValue.Type())
                    return -1;  // we have to match multiple columns, but we only have one key value to compare with

                RecordValue keyRec = (RecordValue)keyValue;

                // ContParsing is checked on every row and every column so that a stop request ends
                // the search. A stopped search returns -1.
                for (int row = 0; ContParsing() && row < rowCount; row++)
                {
                    foundRow = true;    // assume this row is a winner
                    // Clearing foundRow ends the column loop at the first column that does not
                    // match.
                    for (int keyIndex = 0; ContParsing() && foundRow && keyIndex < keyIndices.Count; keyIndex++)
                    {
                        i = keyIndices[keyIndex];
                        localName = ios.GetLocalName(i);
                        localValType = GetLocalType(ios, i);
                        localOptional = GetLocalIsOptional(ios, i);

                        if (!Value.IsValidColumnType(localValType))
                            return -1;
                        v = GetTableCell(tableComp, location, tableVal, row, i);
                        if (null != v)
                        {
                            RecordFieldValue rfv;
                            // A missing field, an unanswered field type and an unanswered field
                            // value are all treated as "no answer given" for this column.
                            if (!keyRec.TryGetFieldRecordValue(localName, out rfv) || ValType.Unanswered == rfv.FieldType || ValType.Unanswered == rfv.Value.Type())
                            {
                                // if the field name isn't found in the record, this row can't match
                                if (localOptional)
                                {
                                    // If the column is an optional key, however, the record value doesn't have to contain an
                                    // answer for this column. Just check that the value in the cell is unanswered.
                                    foundRow = (v.Type() == ValType.Unanswered);
                                }
                                else
                                    return -1;
                            }
                            else
                            {
                                // make sure the local field type matches the key value field type
                                if (localValType != rfv.Value.Type())
                                    return -1;
                                eq = rfv.Value.Equal(v);
                                // Equal may return null or a non-boolean value. Only a boolean
                                // true counts as a match.
                                foundRow = (null != eq) && (eq.Type() == ValType.TrueFalse && ((TrueFalseValue)eq).GetBool());
                            }
                        }
                        else
                            foundRow = false;
                    }
                    // The first matching row wins, so any later rows with the same key are never
                    // returned.
                    if (foundRow)
                        return row; // found the row!
                }
            }
            else if (keyIndices.Count > 0)
            {
                // With one key column, the key is compared directly and does not need to be a
                // record.
                i = keyIndices[0];

                localValType = GetLocalType(ios, i);

                if (!Value.IsValidColumnType(localValType))
                    return -1;
                // No conversion is attempted, so a number key never matches a text column.
                if (localValType != keyValue.Type())
                    return -1;    // the key type doesn't match the local column type
                for (int row = 0; ContParsing() && row < rowCount; row++)
                {
                    v = GetTableCell(tableComp, location, tableVal, row, i);
                    // Null cells are skipped, so the search moves on to the next row.
                    if (null != v)
                    {
                        eq = keyValue.Equal(v);
                        if ((null != eq) && (eq.Type() == ValType.TrueFalse && ((TrueFalseValue)eq).GetBool()))
                            return row;   // found a match
                    }
                }
            }

            // Didn't find a row.
            return -1;
        }

        #endregion

        /// <summary>
        /// A set of enumerations used to express whether or not information is tested and/or referenced.
        /// </summary>
        [Flags]
        protected enum AnswerUsage
        {
            /// <summary>
            /// These are flags, so they combine. Tested | Referenced gives 3.
            /// </summary>
            NotTested = 0,
            Tested = 1,
            Referenced = 2
        }

        #region private data members and structures

        enum FieldAction
        {
            SkipField,
            DeleteField,
            HideField
        }

        delegate Value FunctionEvaluator(CParameters parameters);

        protected enum InsertType
        {
            noInsert              = 0,
            textLiteral           = 1,
            deprecatedTextVariable= 2,
            clauseVariable        = 3,
            clauseVariableIf      = 4,
            clauseLibrary         = 5,
            clauseText            = 6,
            genericFile           = 7
        }

        #endregion
    }
}
