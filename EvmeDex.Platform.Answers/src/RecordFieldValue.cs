namespace EvmeDex.Platform.Answers
{
    using System;
    using System.Diagnostics;

    /// <summary>
    ///  Holds the value of a record field.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public sealed class RecordFieldValue : IEquatable<RecordFieldValue>
    {
		/// <summary>
		/// Construct the value of a record field.
		/// </summary>
		/// <param name="fieldName">The name of the record field.</param>
		/// <param name="value">The value of the record field.</param>
        public RecordFieldValue(string fieldName, Value value)
        {
            // Null is tested first because IsNullOrWhiteSpace is also true for null, and null
            // should raise ArgumentNullException rather than the white-space ArgumentException.
            if (fieldName == null)
            {
                throw new ArgumentNullException("fieldName");
            }

            if (String.IsNullOrWhiteSpace(fieldName))
            {
                throw new ArgumentException("Record field name cannot be white space.", "fieldName");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

			if (!IsValidRecordFieldType(value.Type()))
			{
				throw new ArgumentOutOfRangeException("value", "Not a supported record field value type.");
			}

            this.FieldName = fieldName;
            this.FieldType = value.Type();
			// The value is copied so that later changes to the caller's instance do not reach this
			// field.
			this._value = value.ValueCopy();
        }

		/// <summary>
		/// Construct the value of a record field.
		/// </summary>
		/// <param name="fieldName">The name of the record field.</param>
		/// <param name="valType">The enumerated type of value for the record field.</param>
		public RecordFieldValue(string fieldName, ValType valType)
        {
            if (fieldName == null)
            {
                throw new ArgumentNullException("fieldName");
            }

            if (String.IsNullOrWhiteSpace(fieldName))
            {
                throw new ArgumentException("Record field name cannot be white space.", "fieldName");
            }

			if (!IsValidRecordFieldType(valType))
			{
				throw new ArgumentOutOfRangeException("valType", "Not a supported record field value type.");
			}

            this.FieldName = fieldName;
            this.FieldType = valType;
            // FieldType records valType while the value starts unanswered, so the field keeps its
            // type before any answer is given.
            this._value = new UnansweredValue();
        }

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="recordFieldValue">the instance to copy.</param>
		public RecordFieldValue(RecordFieldValue recordFieldValue)
        {
            if (recordFieldValue == null)
            {
                throw new ArgumentNullException("recordFieldValue");
            }

            this.FieldName = recordFieldValue.FieldName;
            this.FieldType = recordFieldValue.FieldType;
			// The copy gets its own value instance, so changes to one do not show in the other.
			this._value = recordFieldValue.Value.ValueCopy();
        }

		/// <summary>
		/// The name of the record field.
		/// </summary>
		public string FieldName { get; private set; }

		/// <summary>
		/// The enumerated type of value for the record field.
		/// </summary>
		public ValType FieldType { get; private set; }

        /// <summary>
        /// The value for the record field.
        /// </summary>
		public Value Value
        {
            // The getter returns the stored instance itself, not a copy.
            get { return _value; }
            set
            {
                if (value == null)
                {
                    throw new InvalidOperationException("A record field value cannot be set to 'null'.");
                }

                ValType valueType = value.Type();
                // An unanswered value skips the type checks, is stored without a copy and leaves
                // FieldType unchanged, so a typed field can be reset to unanswered.
                if (valueType == ValType.Unanswered)
                {
                    // Unanswereds are always assignable, so stop processing.
                    _value = value;
                    return;
                }
                if (!IsValidRecordFieldType(valueType))
                {
                    throw new InvalidOperationException(string.Format("{0} is not a supported record field value type.", valueType));
                }
                // A field of Undefined type takes the type of the first answered value assigned to
                // it. After that, only values of that type are accepted.
                if (FieldType == ValType.Undefined)
                {
                    //Make a copy of the value or we may end up with two references to one value.
                    _value = value.ValueCopy();

                    FieldType = value.Type();
                }
                else if (FieldType != valueType)
                {
                    throw new InvalidOperationException(string.Format("A '{0}' value cannot be assigned to a record field of type '{1}'.", valueType, FieldType));
                }
                else
                {
                    //Even if the types match, we still need to make a copy or we may end up with two references to one value.
                    _value = value.ValueCopy();
                }
            }
        }

        /// <summary>
        /// Test whether the record field type supports assignment of values of a given type.
        /// </summary>
        /// <param name="valueType">Type of value to test.</param>
        /// <returns>True, if the record value type can assign a value of the specified type.</returns>
		public bool CanAssignValueType(ValType valueType)
		{
			return IsValidRecordFieldType(valueType) &&
				(valueType == ValType.Undefined ||
				FieldType == ValType.Undefined ||
				FieldType == valueType);
		}

        /// <summary>
        /// Value equality test.
        /// </summary>
        /// <param name="other">Other instance to test equality.</param>
        /// <returns>true if values are equal.</returns>
        public bool Equals(RecordFieldValue other)
        {
            // Casting to object keeps this null test off the overloaded == operator, which calls
            // back into Equals and would recurse.
            if ((object)other == null)
            {
                return false;
            }

            // The same cast gives a plain reference check that cannot re-enter the overloaded
            // operators.
            if ((object)this == (object)other)
            {
                return true;
            }

            // Equal returns a Value, and any result that is not a TrueFalseValue counts as
            // unequal.
            TrueFalseValue equalResult = Equal(other) as TrueFalseValue;
            //The return should never be null, however, we're playing it safe.
            return equalResult != null && equalResult.GetBool();
        }

        /// <summary>
		/// Value equality test.
		/// </summary>
		/// <param name="obj">Object to compare to.</param>
		/// <returns>true if object references are equal, or if the object values are equal.</returns>
        public override bool Equals(object obj)
        {
			return Equals(obj as RecordFieldValue);
        }

		/// <summary>
        /// The hash code for this instance.
        /// </summary>
        /// <returns>the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // Only the name is hashed because Equal never reports fields with different names as
            // equal. Fields that share a name but hold different values simply collide.
            return FieldName.GetHashCode();
        }

        /// <summary>
        /// String representation of the record field name and its value.
        /// </summary>
        /// <returns>The field name followed by its value.</returns>
        public override string ToString()
        {
			// An unanswered value prints as "UNANSWERED", e.g. "Age: UNANSWERED".
			string valueText = (_value.Type() != ValType.Unanswered) ? _value.ToString() : "UNANSWERED";
            return FieldName + ": " + valueText;
        }

        /// <summary>
        /// Value equality test.
        /// The record field names must be the same for the field values to be equal.
        /// If the field value types are defined, they must be the same.
        /// Undefined field value types are always equal.
        /// </summary>
        /// <param name="other">value to compare to.</param>
        /// <returns>true if EvmeDex.Platform.Answers.TrueFalseValue.True if values are equal.</returns>
        public Value Equal(RecordFieldValue other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // String.Equals here is ordinal and case-sensitive, so "Age" and "age" are different
            // fields.
            if (!FieldName.Equals(other.FieldName))
            {
                return new TrueFalseValue(false);
            }

            // An Undefined field type on either side matches any type. Equality is ruled out only
            // when both types are defined and different.
            if ((FieldType != ValType.Undefined) && (other.FieldType != ValType.Undefined) && (FieldType != other.FieldType))
            {
                return new TrueFalseValue(false);
            }

			// The value types match or field types are undefined.
			if ((Value.Type() == ValType.Undefined) || (other.Value.Type() == ValType.Undefined))
			{
				return new TrueFalseValue(Value.Type() == other.Value.Type());
			}

			// Otherwise, use the value's equal test.
            return Value.Equal(other.Value);
        }

		/// <summary>
		/// Test whether the enumerated value type is supported for a record field.
		/// </summary>
		/// <param name="valueType">Enumerated type of value to test.</param>
		/// <returns>True, if the value type is supported for record fields.</returns>
		public static bool IsValidRecordFieldType(ValType valueType)
		{
			// A type is accepted if its mask shares any bit with the five supported kinds.
			return (Value.ValueTypeToMask(valueType) &
				(ValueMask.Unanswered | ValueMask.Text | ValueMask.Number | ValueMask.Date | ValueMask.TrueFalse)) !=
                ValueMask.None;
		}

		/// <summary>
		/// Value equality test for nulls.
		/// </summary>
		/// <param name="a">First item. May be null.</param>
		/// <param name="b">Second item. May be null.</param>
		/// <returns>True if the objects are equal. If both are null, they are considered equal.</returns>
		public static bool Equals(RecordFieldValue a, RecordFieldValue b)
        {
            // With a null first item, equality holds only when the second item is null too.
            if ((object)a != null)
            {
                return a.Equals(b);
            }


            //input is null.  Check that other is also null.
            return (object)b == null;
        }

		/// <summary>
		/// Equality operator.
		/// </summary>
		/// <param name="a">The first instance.</param>
		/// <param name="b">The second instance.</param>
		/// <returns>true if thr instances are equal.</returns>
		public static bool operator ==(RecordFieldValue a, RecordFieldValue b)
		{
			return Equals(a, b);
		}

		/// <summary>
		/// Inequality operator.
		/// </summary>
		/// <param name="a">The first instance.</param>
		/// <param name="b">The second instance.</param>
		/// <returns>true if the instances are not equal.</returns>
		public static bool operator !=(RecordFieldValue a, RecordFieldValue b)
		{
			return !Equals(a, b);
		}

        internal String DebuggerDisplay
        {
            get
            {
                // Flags a field whose type differs from its current value, e.g. a Number field
                // still unanswered, by appending "(FieldType ...)" with the field type's name.
                string typeDifferenceText = (FieldType != _value.Type())
                    ? "(FieldType " + Value.ValueName(this.FieldType) + ")"
                    : string.Empty;

                return FieldName + ": " + _value.DebuggerDisplay + typeDifferenceText;
            }
        }

        private Value _value;
    }
}
