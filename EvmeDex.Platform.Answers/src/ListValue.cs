using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using HF = EvmeDex.Platform.Utility.FORMPROC_SPECIFIC_TYPE;
using LangInfo = EvmeDex.Platform.Language.LangInfo;

namespace EvmeDex.Platform.Answers
{
    /// <summary>
    /// Base class for all list values.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay,nq}")]
    public abstract partial class ListValue : Value, IEnumerable<Value>, System.IEquatable<ListValue>
    {
        /// <summary>
        /// Set once in the constructor and never changed, so every list operation builds a new
        /// instance through Create.
        /// </summary>
        readonly ImmutableArray<Value> _values;

        /// <summary>
        /// Should be overridden by derived classes to create the correct derived concrete type from a sequence of values.
        /// </summary>
        /// <param name="values">A sequence of values to use as the initial contents of the list value.</param>
        protected abstract ListValue Create(IEnumerable<Value> values);

        /// <summary>
        /// Initializes a new, empty instance of <see cref="T:EvmeDex.Platform.Answers.ListValue"/>
        /// </summary>
        protected ListValue()
        {
            // This is an empty array rather than a default ImmutableArray, because a default one
            // throws when enumerated or counted.
            _values = ImmutableArray.Create<Value>();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="T:EvmeDex.Platform.Answers.ListValue"/> with the specified
        /// initial content.
        /// </summary>
        /// <param name="values">A sequence of values to use as the initial contents of the list value.</param>
        protected ListValue(IEnumerable<Value> values)
        {
            if (values == null) throw new System.ArgumentNullException("values");

            // make sure there are no undefined values, and that all of the values are the same type:
            var v = values.Where(x => x.Type() != ValType.Undefined);
            var istart = v.FirstOrDefault();
            // Undefined items are skipped for the type check but are still stored by the next
            // line. The first defined item sets the type, and every other defined item must match
            // it and be text, number, date, true/false or record. If every item is undefined,
            // nothing is checked. The sequence is enumerated several times, so it must yield the
            // same items each time, and a null item throws here.
            if (istart != null && !v.All(x => (x.Type() == ValType.Text || x.Type() == ValType.Number || x.Type() == ValType.Date || x.Type() == ValType.TrueFalse || x.Type() == ValType.Record) && x.Type() == istart.Type()))
                throw new System.ArgumentException("All values in a list value must be the same value type, either text, number, date, true/false, or record.", "values");

            // Each item is stored through its own ValueCopy, so the list does not hold the
            // caller's instances.
            _values = ImmutableArray.CreateRange<Value>(values.Select((x) => x.ValueCopy()));
        }

        /// <summary>
        /// Serves as a hash function for a <see cref="T:EvmeDex.Platform.Answers.ListValue"/> object.
        /// </summary>
        public override int GetHashCode()
        {
			return base.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="T:EvmeDex.Platform.Answers.ListValue"/>.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="T:EvmeDex.Platform.Answers.ListValue"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to the current
        /// <see cref="T:EvmeDex.Platform.Answers.ListValue"/>; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ListValue);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:EvmeDex.Platform.Answers.ListValue"/> is equal to the current <see cref="T:EvmeDex.Platform.Answers.ListValue"/>.
        /// </summary>
        /// <param name="other">The <see cref="T:EvmeDex.Platform.Answers.ListValue"/> to compare with the current <see cref="T:EvmeDex.Platform.Answers.ListValue"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="T:EvmeDex.Platform.Answers.ListValue"/> is equal to the current
        /// <see cref="T:EvmeDex.Platform.Answers.ListValue"/>; otherwise, <c>false</c>.</returns>
        public bool Equals(ListValue other)
        {
            if ((object)other == null) return false;
            if ((object)this == other) return true;
            // Any result from Equal that is not a TrueFalseValue counts as not equal.
            var eq = this.Equal(other) as TrueFalseValue;
            return eq != null && eq.GetBool();
        }

        /// <summary>
        /// Gets the name of this value type, as used in item declarations.
        /// </summary>
        /// <returns>The name of this value type, as used in item declarations.</returns>
        public override string TypeName()
        {
            return ValueName(this.Type());
        }

        /// <summary>
        /// Returns the result of "this = other" as a Value of the appropriate type.
        /// </summary>
        /// <param name="other">The other Value to use in the binary operation.</param>
        /// <returns>A TrueFalseValue with the result of the equality comparison as its content.</returns>
        public override Value Equal(Value other)
        {
            if (other == null) throw new System.ArgumentNullException("other");
            // Lists compare when both have the same list type, when either side is untyped, or
            // when this side is untyped and the other is any list type. The cast assumes that a
            // value with a list type is a ListValue.
            if (other.Type() == this.Type() || other.Type() == ValType.UntypedList || (this.Type() == ValType.UntypedList && Value.IsListType(other.Type())))
            {
                return this.InnerEqual((ListValue)other);
            }
            return base.Equal(other);
        }

        /// <summary>
        /// Returns the result of "this != other" as a Value of the appropriate type.
        /// </summary>
        /// <param name="other">The other Value to use in the binary operation.</param>
        /// <returns>A TrueFalseValue with the result of the inequality comparison as its content.</returns>
        public override Value NotEqual(Value other)
        {
			if (other == null) throw new System.ArgumentNullException("other");
            if (other.Type() == this.Type() || other.Type() == ValType.UntypedList || (this.Type() == ValType.UntypedList && Value.IsListType(other.Type())))
            {
                Value result = this.InnerEqual((ListValue)other);
                // Only a true/false result is negated. Any other result, including null, is
                // returned as it is.
                if (result is Value && result.Type() == ValType.TrueFalse)
                    return new TrueFalseValue(!((TrueFalseValue)result).GetBool());
                return result;
            }
            return base.NotEqual(other);
        }

        /// <summary>
        /// Returns the result of "this + other" as a Value of the appropriate type.
        /// </summary>
        /// <param name="other">The other Value to use in the binary operation.</param>
        /// <returns>A Value with the sum of this and the other Value.</returns>
        public override Value Plus(Value other)
        {
            if (other == null) throw new System.ArgumentNullException("other");
            // The result takes this list's type. For example, text [a] + untyped [b] gives text
            // [a, b].
            if (other.Type() == this.Type() || other.Type() == ValType.UntypedList)
                return Concat((ListValue)other);
            else if (this.Type() == ValType.UntypedList && Value.IsListType(other.Type()))
                return ((ListValue)other).Create(_values.Concat(((ListValue)other)._values));
            return base.Plus(other);
        }

        /// <summary>
        /// Returns the result of a <c>CONTAINS</c> query on this list value
        /// with the specified value as operand.
        /// </summary>
        /// <param name="operand">The Value to compare with to see if it exists in this list.</param>
        /// <returns>A value indicating whether the operation succeeded.</returns>
        public override Value Contains(Value operand)
        {
            // An untyped list returns false for any defined item-type operand, whatever it holds.
            // Unlike Equal, there is no null check on the operand.
            if (this.Type() == ValType.UntypedList && operand.Type() != ValType.Undefined && Value.IsListItemType(operand.Type()))
                return new TrueFalseValue(false);
            else if (this.Type() != ValType.UntypedList && operand.Type() == Value.GetListItemType(this.Type()))
            {
                // Only an operand of exactly this list's item type is searched for. Undefined
                // items are skipped.
                foreach (var i in this)
                {
                    if (i.Type() != ValType.Undefined)
                    {
                        Value result = i.Equal(operand);
                        // The first match returns the item's own TrueFalseValue result and stops
                        // the search.
                        if (result != null && result.Type() == ValType.TrueFalse && ((TrueFalseValue)result).GetBool())
                            return result;
                    }
                }
                return new TrueFalseValue(false);
            }
            return base.Contains(operand);
        }

        /// <summary>
        /// Returns a deep copy of this value.
        /// </summary>
        /// <returns>A deep copy of this value.</returns>
        public override Value ValueCopy()
        {
            // Going through Create reruns the constructor, so the copy keeps the derived list type
            // and its items are copied and validated again.
            return this.Create(_values);
        }

        /// <summary>
        /// Returns an <see cref="T:System.Collections.Generic.IEnumerator`1"/> that iterates through the collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through
        /// the collection.</returns>
        public IEnumerator<Value> GetEnumerator()
        {
            // The Cast does not change the elements, because they are already of type Value.
            return _values.Cast<Value>().GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the
        /// collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _values.Cast<object>().GetEnumerator();
        }

        /// <summary>
        /// Gets the number of values in this list.
        /// </summary>
        /// <value>The number of values in this list.</value>
        public int Count
        {
            get
            {
                return _values.Count();
            }
        }

        /// <summary>
        /// Returns a string that represents the current <see cref="T:EvmeDex.Platform.Answers.ListValue"/>.
        /// </summary>
        public override string ToString()
        {
            return "[" + string.Join(", ", _values.Select(v => v.ToString())) + "]";
        }

        /// <summary>
        /// Formats each item with the list format's item format and puts the parts of its group format (such as
        /// "a, b and c") around and between them. Without a group format the items are separated by
        /// betweenTextValue when given, and otherwise by line breaks, as multiple choice values are.
        /// </summary>
        public override string Format(ValueFormat pValFmt, LangInfo pLangInfo, HF fst = HF.FST_RTF, string betweenTextValue = null)
        {
            var listValFmt = (ListValueFormat)pValFmt;
            string groupFormat = listValFmt.FormatString;
            bool bDontBreak = IsDontBreakFormat(ref groupFormat);
            var gfp = new GroupFormatParts(string.Empty, betweenTextValue ?? "\r\n", betweenTextValue ?? "\r\n", string.Empty);
            gfp.ComputeGroupParts(groupFormat);
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < _values.Length; i++)
                sb.Append(i == 0 ? gfp.PrePart : string.Empty).Append(FormatListItem(_values[i], listValFmt, pLangInfo, fst)).Append(gfp.GetPart(i, _values.Length));
            if (bDontBreak)
                MakeDontBreakValue(sb, fst);
            return sb.ToString();
        }

        string FormatListItem(Value itemValue, ListValueFormat listValFmt, LangInfo pLangInfo, HF fst)
        {
            if (itemValue.Type() == ValType.Undefined)
            {
                // Unanswered is a special case as if not typed is formats as just "unanswered"
                // otherwise use the type
                if (string.IsNullOrEmpty(listValFmt.UnansItemText))
                    return UnansweredValue.FormatUnansweredValue(listValFmt.ItemFormat, listValFmt.UnansItemFormat);
                else
                    return listValFmt.UnansItemText;
            }
            // The trailing null argument is passed to every defined item, and only the list
            // format's ItemFormat is applied to it.
            return itemValue.Format(listValFmt.ItemFormat, pLangInfo, fst, null);
        }

        /// <summary>
        /// Compares two <see cref="T:EvmeDex.Platform.Answers.ListValue"/> objects for equality.
        /// </summary>
        /// <param name="a">The first <see cref="T:EvmeDex.Platform.Answers.ListValue"/> object.</param>
        /// <param name="b">The second <see cref="T:EvmeDex.Platform.Answers.ListValue"/> object.</param>
        /// <returns><c>true</c> if the objects referenced by the <paramref name="a"/> argument are equal to the
        /// objects referenced by the <paramref name="b"/> argument; otherwise, <c>false</c>.</returns>
        public static bool operator ==(ListValue a, ListValue b)
        {
            return Equals(a, b);
        }

        /// <summary>
        /// Compares two <see cref="T:EvmeDex.Platform.Answers.ListValue"/> objects for inequality.
        /// </summary>
        /// <param name="a">The first <see cref="T:EvmeDex.Platform.Answers.ListValue"/> object.</param>
        /// <param name="b">The second <see cref="T:EvmeDex.Platform.Answers.ListValue"/> object.</param>
        /// <returns><c>true</c> if the objects referenced by the <paramref name="a"/> argument are not equal to the
        /// objects referenced by the <paramref name="b"/> argument; otherwise, <c>false</c>.</returns>
        public static bool operator !=(ListValue a, ListValue b)
        {
            return !Equals(a, b);
        }

        /// <summary>
        /// Creates a new <see cref="T:EvmeDex.Platform.Answers.ListValue"/> by concatenating the content of the
        /// two specified <see cref="T:EvmeDex.Platform.Answers.ListValue"/> objects.
        /// </summary>
        /// <param name="a">The first list value object.</param>
        /// <param name="b">The second list value object.</param>
        public static ListValue operator +(ListValue a, ListValue b)
        {
            // Unlike Plus, no type compatibility check happens here, and a null left side throws.
            // The result uses a's Create, so mixed item types raise ArgumentException from the
            // constructor.
            return a.Concat(b);
        }

        /// <summary>
        /// Indicates whether two <see cref="T:EvmeDex.Platform.Answers.ListValue"/> instances are equal.
        /// </summary>
        /// <remarks>
        /// Because <see cref="T:EvmeDex.Platform.Answers.ListValue"/> is the base class for both
        /// "array-list" and "normal" list types (which behave differently with respect to equality)
        /// this method behaves subtly differently than the equality operator defined for the derived types.
        /// </remarks>
        /// <param name="a">The first <see cref="T:EvmeDex.Platform.Answers.ListValue"/> object.</param>
        /// <param name="b">The second <see cref="T:EvmeDex.Platform.Answers.ListValue"/> object.</param>
        /// <returns><c>true</c> if there type is equal and if they contain the same values.</returns>
        public static bool Equals(ListValue a, ListValue b)
        {
            // Two nulls are equal, and null never equals a non-null list. Otherwise this defers to
            // the value comparison in Equal.
            return (object)a == null ? (object)b == null : a.Equals(b);
        }

        /// <summary>
        /// Concatenates this list value with another.
        /// </summary>
        /// <param name="other">The list value to concatenate with this list value.</param>
        private ListValue Concat(ListValue other)
        {
            // The order is this list first, then other. Create validates the combined items, so
            // mismatched item types throw ArgumentException.
            return this.Create(_values.Concat(other._values));
        }

        internal override string DebuggerDisplay
        {
            get
            {
                return "[" + string.Join(", ", _values.Select(v => v.DebuggerDisplay)) + "]";
            }
        }
    }
}
