/*
 * Describes a source of data by id, name and kind, with an optional list of field definitions, as
 * an undoable object. ToAnswerSource turns the kind and name into a text label, such as a fixed
 * constant for the current answer file and a braced name for custom sources. The instance and
 * static Equals and the == and != operators compare id, name and kind by value. Assign copies
 * those three properties from another source inside one undo group.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Components
{
    public class DataSource : UndoableObject<DataSource>, IEquatable<DataSource>
    {
        /// <summary>
        /// Label that ToAnswerSource returns for the CurrentAnswerFile kind, whatever Name holds.
        /// </summary>
        public const string CUR_ANS_FILE = "CURRENT ANSWER FILE";

        public static readonly DataSource Empty = new DataSource(true);

        string _id;
        string _name;
        DataSourceType _type;
        List<DataSourceField> _dataSourceFields;

        public DataSource()
        {
            _id = String.Empty;
            _name = String.Empty;
            _type = DataSourceType.None;
            _dataSourceFields = null;
        }

        public DataSource(bool readOnly)
            : base(readOnly)
        {
            _id = String.Empty;
            _name = String.Empty;
            _type = DataSourceType.None;
            _dataSourceFields = null;
        }

        public DataSource(string id, string name, DataSourceType type, IEnumerable<DataSourceField> dataSourceFields)
        {
            _id = id;
            _name = name;
            _type = type;
            // Copies the given sequence into a new list, so later changes to the caller's
            // collection don't reach this source; a null sequence leaves the list null.
            _dataSourceFields = (dataSourceFields == null) ? null : new List<DataSourceField>(dataSourceFields);
        }

        public DataSource(DataSource other, bool readOnly = false)
            : base(other, readOnly)
        {
            _id = other._id;
            _name = other._name;
            _type = other._type;
            // A new list is built from the other source's list, so adding or removing fields on
            // either one afterwards doesn't affect the other.
            _dataSourceFields = (other._dataSourceFields == null) ? null : new List<DataSourceField>(other._dataSourceFields);
        }

        public override DataSource DeepCopy(bool readOnly = false)
        {
            return new DataSource(this, readOnly);
        }


        public string Id
        {
            get { return _id; }
            set { base.SetValue(ref _id, value, "Id"); }
        }

        public string Name
        {
            get { return _name; }
            set { base.SetValue(ref _name, value, "Name"); }
        }

        public DataSourceType Type
        {
            get { return _type; }
            set { base.SetValue(ref _type, value, "Type"); }
        }

        /// <summary>
        /// Returns the stored list itself as a sequence, or null when no fields were supplied, so
        /// callers must check for null before enumerating.
        /// </summary>
        public IEnumerable<DataSourceField> GetFields()
        {
            return _dataSourceFields;
        }
        /// <summary>
        /// Example: a Custom source named Sales gives "{Sales}", an AnswerFile or DatabaseComponent
        /// source gives its plain Name, and None gives an empty string regardless of Name.
        /// </summary>
        public string ToAnswerSource()
        {
            switch (Type)
            {
                case DataSourceType.None:
                    return String.Empty;
                case DataSourceType.CurrentAnswerFile:
                    return CUR_ANS_FILE;
                case DataSourceType.AnswerFile:
                    return Name;
                case DataSourceType.DatabaseComponent:
                    return Name;
                case DataSourceType.Custom:
                    return "{" + Name + "}";
                default:
                    return Name;
            }
        }

        public bool Assign(DataSource other)
        {
            // A null argument becomes the read-only Empty instance, so Assign(null) clears id and
            // name to empty and sets the kind to None; a read-only target only throws when the
            // values actually differ.
            if (other == null) other = Empty;
            if (!Equals(other))
            {
                ThrowIfReadOnly();
                using (UndoGroup())
                {
                    Id = other.Id;
                    Name = other.Name;
                    Type = other.Type;
                }
                return true;
            }
            return false;
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as DataSource);
        }

        public bool Equals(DataSource other)
        {
            if (((object)other) == null) return false;
            if (((Object)this) == ((Object)other)) return true;

            return (_id == other._id)
                && (_name == other._name)
                && (_type == other._type);
        }

        public override int GetHashCode()
        {
            // A constant: the fields can change, and a read-only object must hash like an equal mutable one.
            return 0;
        }

        public static bool Equals(DataSource a, DataSource b)
        {
            return (((object)a) != null) ? a.Equals(b) : ((object)b) == null;
        }

        public static bool operator ==(DataSource a, DataSource b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(DataSource a, DataSource b)
        {
            return !Equals(a, b);
        }
    }
}
