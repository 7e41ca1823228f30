using System;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
    /// <summary>
    /// Represents an element of an SubAssembly's VariableMaps.
    /// </summary>
    public class VariableMap : UndoableObject<VariableMap>, IEquatable<VariableMap>
    {
        /// <summary>
        /// An empty instance.
        /// </summary>
        public static readonly VariableMap Empty = new VariableMap(true);

        private string _fromName;
        private ValType _expectedType;
        private BackfillType _backfillType;

        /// <summary>
        /// Constructor.
        /// </summary>
        public VariableMap()
        {
            // These defaults must stay the same as in the read-only constructor, because IsEmpty
            // compares against Empty, which is built by that constructor.
            _fromName = string.Empty;
            _expectedType = ValType.Text;
            _backfillType = BackfillType.BackfillAlways;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="readOnly"></param>
        public VariableMap(bool readOnly)
            : base(readOnly)
        {
            _fromName = string.Empty;
            _expectedType = ValType.Text;
            _backfillType = BackfillType.BackfillAlways;
        }

        public VariableMap(string fromName, ValType expectedType, BackfillType backfillType)
        {
            _fromName = fromName;
            _expectedType = expectedType;
            _backfillType = backfillType;
        }

        /// <summary>
        /// Copy constuctor.
        /// </summary>
        /// <param name="other"></param>
        /// <param name="readOnly"></param>
        public VariableMap(VariableMap other, bool readOnly = false)
            : base(other, readOnly)
        {
            _fromName = other._fromName;
            _expectedType = other._expectedType;
            _backfillType = other._backfillType;
        }

        /// <summary>
        /// Create a deep copy of the object.
        /// </summary>
        /// <param name="readOnly"></param>
        /// <returns></returns>
        public override VariableMap DeepCopy(bool readOnly = false)
        {
            return new VariableMap(this, readOnly);
        }

        public string FromName
        {
            get { return _fromName; }
            set { SetValue(ref _fromName, value, "FromName"); }
        }

        public ValType ExpectedType
        {
            get { return _expectedType; }
            set { SetValue(ref _expectedType, value, "ExpectedType"); }
        }

        public BackfillType BackfillType
        {
            get { return _backfillType; }
            set { SetValue(ref _backfillType, value, "BackfillType"); }
        }

        /// <summary>
        /// Assigns <see cref="VariableMap"/> values from the specified VariableMap to this one.
        /// </summary>
        /// <param name="other">The VariableMap containing the values to assign.</param>
        /// <returns>True if this VariableMap's values were changed, otherwise false.</returns>
        public bool Assign(VariableMap other)
        {
            // A null source resets this instance to the defaults held by Empty.
            if ((object)other == null)
                other = Empty;

            // The values are compared before ThrowIfReadOnly, so assigning equal values to a
            // read-only instance returns false instead of throwing.
            if (!Equals(other))
            {
                ThrowIfReadOnly();
                // Groups the three property sets so that one undo reverts all of them together.
                using (UndoGroup())
                {
                    FromName = other.FromName;
                    ExpectedType = other.ExpectedType;
                    BackfillType = other.BackfillType;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether or not the specified instance is null or empty.
        /// </summary>
        /// <param name="varMap">The VariableMap to check.</param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(VariableMap varMap)
        {
            return (object)varMap == null || varMap.IsEmpty;
        }

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj">Another object to compare to.</param>
        /// <returns>True when both objects are equal; otherwise False.</returns>
        public override bool Equals(object obj)
        {
            // Any object that is not a VariableMap, including null, compares as unequal.
            return Equals(obj as VariableMap);
        }

        /// <summary>
        /// Indicates whether this instance and a specified instance are equal.
        /// </summary>
        /// <param name="other">Another VariableMap to compare to.</param>
        /// <returns>True if other and this instance represent the same value; otherwise, False.</returns>
        public bool Equals(VariableMap other)
        {
            // The casts to object keep these null and identity checks off the overloaded ==
            // operator, which calls back into Equals.
            if ((object)other == null)
                return false;
            if ((object)this == (object)other)
                return true;

            return _fromName == other._fromName
                && _expectedType == other._expectedType
                && _backfillType == other._backfillType;
        }

        /// <summary>
        /// Gets the hash code for this object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Mutable instances all hash to 0, so a later property change cannot move them within
            // a hash-based collection. Read-only ones also hash to 0, because they can equal a
            // mutable instance and equal instances must share a hash code.
            return 0;
        }

        /// <summary>
        /// Gets whether or not this instance is considered empty.
        /// </summary>
        public bool IsEmpty
        {
            // True whenever all three values match the defaults (empty name, text type, Always),
            // whether or not this instance is read-only.
            get { return Equals(Empty); }
        }

        /// <summary>
        /// Statically compares two VariableMaps for equality.
        /// </summary>
        /// <param name="a">The first VariableMap</param>
        /// <param name="b">The second VariableMap</param>
        /// <returns>
        /// True if the two instances are equal, i.e., they both have the same
        /// FromName, ExpectedType and BackfillType, otherwise false.
        /// </returns>
        public static bool Equals(VariableMap a, VariableMap b)
        {
            // Two nulls are equal. A null against any instance is not.
            return (object)a != null ? a.Equals(b) : (object)b == null;
        }

        /// <summary>
        /// Determines whether the two specified instances are equal.
        /// </summary>
        /// <param name="a">Any instance</param>
        /// <param name="b">Any instance</param>
        /// <returns>
        /// True if the two instances are equal, i.e., they both have the same
        /// FromName, ExpectedType and BackfillType, otherwise false.
        /// </returns>
        public static bool operator ==(VariableMap a, VariableMap b)
        {
            return Equals(a, b);
        }

        /// <summary>
        /// Determines whether the two specified instances are not equal.
        /// </summary>
        /// <param name="a">Any instance</param>
        /// <param name="b">Any instance</param>
        /// <returns>
        /// True if the two instances are not equal, i.e., they do not have the same
        /// FromName, ExpectedType and BackfillType, otherwise false.
        /// </returns>
        public static bool operator !=(VariableMap a, VariableMap b)
        {
            return !Equals(a, b);
        }
    }
}
