using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;

namespace EvmeDex.Platform.Answers
{
    /// <summary>
    /// Represents a value of type Record that contains zero or more named fields, each having its own
    /// name and value. Record values are immutable. What this means in practice is that it's safe to
    /// access and pass around record values anywhere, but it's up to the caller to copy the record
    /// value before mutating it in any way. This class's methods never modify state in any way.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public sealed class RecordValue : Value, IEquatable<RecordValue>
    {
        /// <summary>
        /// Immutable list of field names in the order in which they appear in the record value.  This list is exposed through the
        /// <see cref="FieldNames"/> property. Internal library functions should take care not to modify the order of field names
        /// and one should generally not rely on access by index as a stable way to identify a particular field. Use the field names
        /// and the <see cref="_fieldDict"/> instead.
        /// </summary>
        private readonly ImmutableArray<string> _fieldNames;

        /// <summary>
        /// Immutable dictionary that maps a field name to a <see cref="RecordFieldValue"/> object to hold the field value. The
        /// <see cref="RecordValue"/> class has an indexer that accesses fields by
        /// name, so external code should use that whenever possible instead of accessing this dictionary directly.
        /// </summary>
        private readonly ImmutableDictionary<string, RecordFieldValue> _fieldDict;

        /// <summary>
        /// Constructs an empty <see cref="RecordValue"/> object.
        /// </summary>
        public RecordValue()
        {
            // An empty record has no names and no entries, so ToString gives "{}" and FieldNames
            // yields nothing.
            _fieldNames = ImmutableArray.Create<string>();
            _fieldDict = ImmutableDictionary<string, RecordFieldValue>.Empty;
        }

        /// <summary>
        /// Constructs a <see cref="RecordValue">record value</see> by cloning an enumerable source of field name and <see cref="Value">value</see> tuples. The order of the tuples
        /// in the source determines the order of fields in the record value.
        /// </summary>
        /// <param name="fieldValues"></param>
        public RecordValue(IEnumerable<Tuple<string, Value>> fieldValues)
        {
            // A null source is rejected before any enumeration. An empty source is allowed and
            // gives a record with no fields.
            if (fieldValues == null)
            {
                throw new ArgumentNullException(nameof(fieldValues));
            }

            // The source is enumerated here, again for the duplicate check and again below, so a
            // lazy sequence must yield the same tuples each time. The array keeps input order,
            // which the dictionary does not.
            _fieldNames = ImmutableArray.CreateRange(fieldValues.Select(fv => fv.Item1));
            // Distinct uses the default string comparison, so names differing only in case are
            // both accepted. For example, names ("a", "b", "a") give 2 distinct against 3 in
            // total, and the constructor throws.
            if (_fieldNames.Distinct().Count() < _fieldNames.Count())
            {
                throw new ArgumentException("Field names in a record value must be unique.", nameof(fieldValues));
            }

            // The dictionary serves lookup by name only. Order is always taken from _fieldNames,
            // never from here.
            _fieldDict = ImmutableDictionary.CreateRange(fieldValues.Select(fv => new KeyValuePair<string, RecordFieldValue>(fv.Item1, new RecordFieldValue(fv.Item1, fv.Item2))));
        }

        /// <summary>
        /// Constructs a <see cref="RecordValue">record value</see> by cloning an enumerable source of <see cref="RecordFieldValue"/>. The order of the record field values
        /// in the source determines the order of fields in the record value.
        /// </summary>
        /// <param name="fieldValues"></param>
        public RecordValue(IEnumerable<RecordFieldValue> fieldValues)
        {
            if (fieldValues == null)
            {
                throw new ArgumentNullException(nameof(fieldValues));
            }

            // This follows the same rules as the tuple constructor: the source is enumerated more
            // than once, order comes from the source, and names must be unique under
            // case-sensitive comparison.
            _fieldNames = ImmutableArray.CreateRange(fieldValues.Select(fv => fv.FieldName));
            if (_fieldNames.Distinct().Count() < _fieldNames.Count())
            {
                throw new ArgumentException("Field names in a record value must be unique.", nameof(fieldValues));
            }

            // Each field is passed through the RecordFieldValue(RecordFieldValue) constructor
            // rather than stored as given.
            _fieldDict = ImmutableDictionary.CreateRange(fieldValues.Select(fv => new KeyValuePair<string, RecordFieldValue>(fv.FieldName, new RecordFieldValue(fv))));
        }

        /// <summary>
        /// Constructs a <see cref="RecordValue">record value</see> that is a deep copy of another record value.
        /// </summary>
        /// <param name="recordValue"></param>
        public RecordValue(RecordValue recordValue)
        {
            if (recordValue == null)
            {
                throw new ArgumentNullException(nameof(recordValue));
            }

            // The name array is immutable, so sharing it is enough. Field objects are rebuilt
            // below because the indexer setter changes a field's Value in place, and shared field
            // objects would let a set on one record appear in the other.
            _fieldNames = recordValue._fieldNames;
            // Rebuilding from the unordered Values loses nothing, because field order lives only
            // in _fieldNames.
            _fieldDict = ImmutableDictionary.CreateRange(recordValue._fieldDict.Values.Select(fv => new KeyValuePair<string, RecordFieldValue>(fv.FieldName, new RecordFieldValue(fv))));
        }

        /// <summary>
        /// Returns the value type.
        /// </summary>
        /// <returns></returns>
        public override ValType Type()
        {
            return ValType.Record;
        }

        public override string TypeName()
        {
            return ValueName(Type());
        }

        public override Value ValueCopy()
        {
            return new RecordValue(this);
        }

        /// <summary>
        /// Returns <c>true</c> if this value is equal to a spedified value. This method performs a deep equality comparison.
        /// </summary>
        /// <param name="other">The value to which to compare this one.</param>
        /// <returns><c>true</c> if this value and the other value are equal; otherwise, <c>false</c>.</returns>
        public bool Equals(RecordValue other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equal may return UnansweredValue, UnassembledValue or null. Only a TrueFalse true
            // counts here, so an unanswered comparison makes Equals return false.
            return Equal(other) is TrueFalseValue tfValue && tfValue.GetBool();
        }

        /// <summary>
        /// Returns <c>true</c> if this value is equal to a spedified value. This method performs a deep equality comparison.
        /// </summary>
        /// <param name="obj">The value to which to compare this one.</param>
        /// <returns><c>true</c> if this value and the other value are equal; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as RecordValue);
        }

        /// <summary>
        /// Only the names of answered fields are hashed, in ordinal order. Records with the same
        /// answered fields but different answers therefore share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return string.Join("|", _fieldNames.Where(n => _fieldDict[n].Value.Type() != ValType.Unanswered).OrderBy(n => n, StringComparer.Ordinal)).GetHashCode();
        }

        public override string ToString()
        {
            // The walk follows _fieldNames so output keeps field order. Every listed name has a
            // dictionary entry, so the lookup finds it.
            return "{" + string.Join(", ", _fieldNames.Select(n => _fieldDict[n].ToString())) + "}";
        }

        /// <summary>
        /// Returns a value that indicates whether the two values are equal. Record values that have different sets of fields are
        /// not necessarily considered unequal, however, due to how Boolean comparisons in template logic generally work. Using
        /// ranked value logic, <see cref="UnansweredValue"/> or <see cref="UnassembledValue"/> is returned when the values or fields
        /// being tested are unanswered or not assembled, respectively. Specific examples of how comparisons work:
        /// <code>
        /// (a b c) = (a b c) -> True
        /// (a b c) = (a b c d) -> True
        /// (a b c d) = (a b c) -> True
        /// (a b c) = (a z c) -> False
        /// (a b z d) = (a b c) -> False
        /// (a b c) = (a b) -> False
        /// (a b c d e) = (a b c) -> False
        /// (a b c) = (a b unanswered) -> Unanswered
        /// (unanswered) = (a b c) -> Unanswered
        /// </code>
        /// You get the idea. These semantics were implemented to (try to) preserve compatibility with earlier versions of EvmeDex.
        /// </summary>
        /// <param name="other">The value to which to compare this one.</param>
        /// <returns>A value of type <see cref="TrueFalseValue"/> if the two values can be compared; otherwise, either an
        /// instance of <see cref="UnansweredValue"/> or <see cref="UnassembledValue"/> when answerte rules dictate that the 
        /// result of the comparison is unknown at runtime; or <c>null</c> if the values cannot be compared usefully.</returns>
        public override Value Equal(Value other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            if (other.Type() == ValType.Record)
            {
                return InnerEqual((RecordValue)other);
            }
            else
            {
                // Comparisons with non-record values are left to the base rules.
                return base.Equal(other);
            }
        }

        public override Value NotEqual(Value other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            if (other.Type() == ValType.Record)
            {
                var result = InnerEqual((RecordValue)other);
                // Null (not comparable) and Unanswered or Unassembled results pass through
                // unchanged. Only a definite TrueFalse is negated.
                if (result == null || result.Type() != ValType.TrueFalse)
                {
                    return result;
                }
                else
                {
                    return new TrueFalseValue(!((TrueFalseValue)result).GetBool());
                }
            }
            else
            {
                return base.NotEqual(other);
            }
        }

        /// <summary>
        /// Compares this value to <paramref name="newValue"/> and returns <c>true</c> if they are different. Unlike the <see cref="Equal(Value)"/>
        /// and <see cref="NotEqual(Value)"/> methods, the result of this method is definitive in all cases; there is never a result that 
        /// is <see cref="UnansweredValue"/> or <see cref="UnassembledValue"/>.
        /// </summary>
        /// <param name="newValue"></param>
        /// <returns></returns>
        public override bool IsValueDifferent(Value newValue)
        {
            // A null or non-record new value always counts as different.
            if (newValue == null || newValue.Type() != ValType.Record)
            {
                return true;
            }

            RecordValue newRecValue = (RecordValue)newValue;

            // Field count different?
            if (_fieldDict.Count != newRecValue._fieldDict.Count)
            {
                // This check is stricter than Equal. {a} against {a, b unanswered} is True under
                // Equal, but here the counts are 1 and 2, so the values are different.
                return true;
            }

            // Check the fields.
            foreach (RecordFieldValue field in _fieldDict.Values)
            {
                // With equal counts and unique names, finding every one of this record's names in
                // the other means both hold the same set of names. The field type is checked
                // before the value.
                if (!newRecValue.TryGetFieldRecordValue(field.FieldName, out RecordFieldValue otherField) ||
                    field.FieldType != otherField.FieldType)
                {
                    return true;
                }

                if (Value.AreValuesDifferent(field.Value, otherField.Value))
                {
                    return true;
                }
            }

            return false;
        }

        private Value InnerEqual(RecordValue otherRecordValue)
        {
            // This starts true, so a record with no fields counts as all unanswered, and comparing
            // with an empty record gives Unanswered.
            bool allFieldsUnanswered = true;
            // This flag means the records are already known to be unequal. It stops further value
            // comparisons, but both loops still visit every field so that allFieldsUnanswered
            // stays complete.
            bool retQuickly = false;

            // First compare the fields in us with fields in the other.
            foreach (RecordFieldValue field in _fieldDict.Values)
            {
                // This is updated before the retQuickly check so it covers every field, including
                // those after a difference.
                allFieldsUnanswered = allFieldsUnanswered && (field.Value.Type() == ValType.Unanswered);

                // Returning quickly if we've determined we're unequal.
                if (!retQuickly)
                {
                    // Does this field exist in the other record?
                    if (otherRecordValue.TryGetFieldRecordValue(field.FieldName, out RecordFieldValue otherField))
                    {
                        // The field exists in both records -- compare values.
                        // This could result in TrueFalse unanswered, or unassembled, as well as true and false.
                        Value val = field.Equal(otherField);

                        // If a shared field compares as null or Unanswered before any difference
                        // is found, that result decides the whole comparison, as in (a b c) = (a b
                        // unanswered).
                        if (val == null || val.Type() == ValType.Unanswered)
                        {
                            return val;
                        }

                        var tf = val as TrueFalseValue;

                        // Any result other than null, Unanswered or TrueFalse ends in an
                        // exception.
                        if (!(val is TrueFalseValue))
                        {
                            throw new InvalidOperationException("Record field value equality test returned an invalid result.");
                        }

                        // If the two field values are different, note that we're done.
                        if (!tf.GetBool())
                        {
                            // After the first differing field, no more values are compared. The
                            // result is False unless one side turns out to be all unanswered.
                            retQuickly = true;
                        }
                    }
                    else if (field.Value.Type() != ValType.Unanswered)
                    {
                        // Field is not in the other record. So the two records are considered unequal
                        // unless that field value is unanswered.
                        retQuickly = true;
                    }
                }
            }

            // If all fields of this record are unanswered, then return unanswered.
            if (allFieldsUnanswered)
            {
                // This is checked after the loop, so a record whose fields are all unanswered
                // gives Unanswered even when a difference was found. For example, (unanswered) =
                // (a b c) gives Unanswered.
                return new UnansweredValue();
            }

            // Now compare the fields in the other record with fields in this record.
            allFieldsUnanswered = true;

            // This second pass only looks for fields that exist in the other record alone. Shared
            // fields were already compared above.
            foreach (RecordFieldValue field in otherRecordValue._fieldDict.Values)
            {
                allFieldsUnanswered = allFieldsUnanswered && (field.Value.Type() == ValType.Unanswered);

                if (!retQuickly)
                {
                    // Only an answered field missing from this record makes the records unequal.
                    // An unanswered one is ignored.
                    if (!_fieldDict.ContainsKey(field.FieldName) && field.Value.Type() != ValType.Unanswered)
                    {
                        // Field was not found in this record. So the two records are unequal
                        // if the field isn't unanswered.
                        retQuickly = true;
                    }
                }
            }

            // If all fields of the other record are unanswered, then return unanswered.
            if (allFieldsUnanswered)
            {
                // The same rule applies to the other record: all unanswered, or no fields at all,
                // gives Unanswered.
                return new UnansweredValue();
            }

            // Return true or false based on whether we're still "equal" or not.
            return new TrueFalseValue(!retQuickly);
        }

        /// <summary>
        /// Returns <c>true</c> if the record has a field with the given name.
        /// </summary>
        /// <param name="fieldName">The name of the field to find.</param>
        /// <returns>true if the field exists.</returns>
        public bool HasField(string fieldName)
        {
            return _fieldDict.ContainsKey(fieldName);
        }

        /// <summary>
        /// Gets the field names for this record value.
        /// </summary>
        public IEnumerable<string> FieldNames => _fieldNames;

        /// <summary>
        /// Gets the <see cref="RecordFieldValue">record field values</see> for this record value.
        /// </summary>
        public IEnumerable<RecordFieldValue> RecordFieldValues => _fieldDict.Values;

        /// <summary>
        /// Gets the <see cref="ValType">value type</see> of the specified field. This method will succeed even if the field is not currently
        /// assigned a value. In that case, the field type is <see cref="ValType.Unanswered"/>. If a field is assigned a value, the form of the
        /// result depends on the current type of the value. See <see cref="RecordFieldValue.FieldType"/> for more information.
        /// </summary>
        /// <param name="fieldName">The name of the field for which to return the value type.</param>
        /// <returns>The value type of the value associated with the specified field.</returns>
        public ValType GetFieldType(string fieldName) => _fieldDict[fieldName].FieldType;

        /// <summary>
        /// Returns <c>true</c> if the specified value type can be assigned into the value that is currently associated with the
        /// specified field. If the record currently contains a field with this name AND the field's type and the specified type are
        /// the same type or promotable to a single type, <c>true</c> is returned. This method will return <c>true</c> when the field exists
        /// but does not currently have a value, even if the field does not accept the specified type. The assumption is that since the
        /// value is not answered, <see cref="SetField(string, Value)"/> will only be able to assign <see cref="UnansweredValue"/> to it.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="valueType"></param>
        /// <returns></returns>
        public bool CanAssignValueTypeToField(string fieldName, ValType valueType)
        {
            // If the field is absent, this returns false without asking about the type.
            return TryGetFieldRecordValue(fieldName, out RecordFieldValue fieldVal) && fieldVal.CanAssignValueType(valueType);
        }

        /// <summary>
        /// Gets the answer <see cref="Value">value</see> associated with the specified field.
        /// </summary>
        /// <param name="fieldName">The name of the field for which to get the value.</param>
        public Value this[string fieldName]
        {
            // An unknown name throws KeyNotFoundException. Use TryGetFieldRecordValue when the
            // field may be absent.
            get => _fieldDict[fieldName].Value;
            // The setter changes the stored RecordFieldValue in place. It never adds a field, and
            // an unknown name throws instead.
            set => _fieldDict[fieldName].Value = value;
        }

        /// <summary>
        /// Retrieves the <see cref="RecordFieldValue"/> with the specified field name.
        /// </summary>
        /// <param name="fieldName">The name of the field to retrieve.</param>
        /// <param name="fieldValue">The <see cref="RecordFieldValue"/> returned or <c>null</c> if the function returns <c>false</c>.</param>
        /// <returns><c>true</c> if the record field exists; otherwise, <c>false</c>.</returns>
        public bool TryGetFieldRecordValue(string fieldName, out RecordFieldValue fieldValue)
        {
            // When this returns false, fieldValue is null.
            return _fieldDict.TryGetValue(fieldName, out fieldValue);
        }

        /// <summary>
        /// Two nulls are equal; null and non-null are not.
        /// </summary>
        public static bool Equals(RecordValue a, RecordValue b) => !(a is null) ? a.Equals(b) : (b is null);

        public static bool operator ==(RecordValue a, RecordValue b) => Equals(a, b);

        public static bool operator !=(RecordValue a, RecordValue b) => !Equals(a, b);

        /// <summary>
        /// This uses the same field order as ToString.
        /// </summary>
        internal override string DebuggerDisplay => "{" + string.Join(", ", _fieldNames.Select(n => _fieldDict[n].DebuggerDisplay)) + "}";
    }
}
