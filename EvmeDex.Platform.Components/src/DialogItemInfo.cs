/*
 * Holds one dialog item's name, placement, optional variable map and key flag on an undoable base,
 * with copying, assignment and value equality. The map is created only on demand: the
 * constructors, the Mapping getter and the copy path each make this item the Owner of any mutable
 * map it holds, while read-only items hold a snapshot or VariableMap.Empty without an owner.
 * Assign compares with Equals first, and only then checks read-only state and copies the fields
 * inside one undo group. The == operators share that field comparison, and the hash is constant.
 */
using System;
using System.Collections.Generic;

using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
    public class DialogItemInfo : UndoableObject<DialogItemInfo>, IEquatable<DialogItemInfo>
    {
        /// <summary>
        /// Built through the read-only constructor; Assign falls back to it when given null.
        /// </summary>
        public static readonly DialogItemInfo Empty = new DialogItemInfo(true);

        private string _name;
        private VariablePlacement _placement;
        private VariableMap _mapping;
        private bool _isKey;

        public DialogItemInfo()
        {
            _name = string.Empty;
            _placement = VariablePlacement.Default;
            _mapping = null;
            _isKey = false;
        }

        public DialogItemInfo(bool readOnly)
            : base(readOnly)
        {
            _name = string.Empty;
            _placement = VariablePlacement.Default;
            _mapping = null;
            _isKey = false;
        }

        /// <summary>
        /// The key flag always starts false here; only the copy constructor and the IsKey setter
        /// change it.
        /// </summary>
        public DialogItemInfo(string name, VariablePlacement placement = VariablePlacement.Default, VariableMap mapping = null)
        {
            _name = name;
            _placement = placement;
            if (mapping != null)
            {
                // A new VariableMap is built from the passed one and owned by this item, so the
                // item never holds the caller's map instance.
                _mapping = new VariableMap(mapping, false) { Owner = this };
            }
            _isKey = false;
        }

        public DialogItemInfo(DialogItemInfo other, bool readOnly = false)
            : base(other, readOnly)
        {
            _name = other._name;
            _placement = other._placement;
            if (other._mapping != null)
            {
                // A read-only copy keeps a Snapshot of the source map and leaves Owner unset; a
                // mutable copy builds its own map and takes ownership of it.
                _mapping = readOnly ? other._mapping.Snapshot() : new VariableMap(other._mapping, readOnly);
                if (!readOnly)
                    _mapping.Owner = this;
            }
            _isKey = other._isKey;

            // The list reference is shared, so both items see the same unknown attributes.
            UnknownXmlAttributes = other.UnknownXmlAttributes;
        }

        public override DialogItemInfo DeepCopy(bool readOnly = false)
        {
            return new DialogItemInfo(this, readOnly);
        }

        public string Name
        {
            get { return _name; }
            set { SetValue<string>(ref _name, value, "Name"); }
        }

        public VariablePlacement Placement
        {
            get { return _placement; }
            set { SetValue<VariablePlacement>(ref _placement, value, "Placement"); }
        }

        /// <summary>
        /// Tests for a map without going through the Mapping getter, which would create one.
        /// </summary>
        public bool HasMapping()
        {
            return _mapping != null;
        }

        public VariableMap Mapping
        {
            get
            {
                // Once this runs, HasMapping returns true and Equals compares against the created
                // map.
                if (_mapping == null)
                {
                    _mapping = _isReadOnly ? VariableMap.Empty : new VariableMap();
                    if (!_isReadOnly)
                        _mapping.Owner = this;
                }
                return _mapping;
            }
            // Assigns into the existing or newly created map instead of replacing the reference,
            // so its Owner stays this item.
            set { Mapping.Assign(value); }
        }

        public bool IsKey
        {
            get { return _isKey; }
            set { SetValue<bool>(ref _isKey, value, "IsKey"); }
        }

        internal List<UnknownXmlAttribute> UnknownXmlAttributes { get; set; }

        internal void AddUnknownXmlAttribute(string prefix, string localName, string namespaceUri, string value)
        {
            if (UnknownXmlAttributes == null)
            {
                UnknownXmlAttributes = new List<UnknownXmlAttribute>();
            }
            UnknownXmlAttributes.Add(new UnknownXmlAttribute(prefix, localName, namespaceUri, value));
        }

        public bool Assign(DialogItemInfo other)
        {

            if (other == null)
                other = Empty;
            // The read-only check comes after the comparison, so assigning an equal value to a
            // read-only item returns false without throwing.
            if (Equals(other) == false)
            {
                ThrowIfReadOnly();

                using (UndoGroup(null))
                {
                    Name = other.Name;
                    Placement = other.Placement;

                    // Skipped when neither side has a map, so the getter does not create an empty
                    // one for an item whose map is unchanged.
                    if (_mapping != null || other._mapping != null)
                        Mapping = other._mapping;

                    IsKey = other.IsKey;
                    UnknownXmlAttributes = other.UnknownXmlAttributes;
                }
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DialogItemInfo);
        }

        public bool Equals(DialogItemInfo other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // UnknownXmlAttributes and base-class state take no part in this comparison.
            return _name == other._name
                && _placement == other._placement
                && _mapping == other._mapping
                && _isKey == other._isKey;
        }

        public override int GetHashCode()
        {
            // A constant: the fields can change, and a read-only object must hash like an equal mutable one.
            return 0;
        }

        public static bool Equals(DialogItemInfo a, DialogItemInfo b)
        {
            // The reference equals case is handled here.
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator ==(DialogItemInfo a, DialogItemInfo b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(DialogItemInfo a, DialogItemInfo b)
        {
            return !Equals(a, b);
        }
    }
}
