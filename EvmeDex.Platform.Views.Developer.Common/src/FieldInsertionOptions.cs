using System;

namespace EvmeDex.Platform.Views.Developer.Common
{
    /// <summary>
    /// Compared by value so that insertion states can be checked for change.
    /// </summary>
    public class FieldInsertionOptions :
        IEquatable<FieldInsertionOptions>
    {
        public FieldInsertionOptions() { }

        /// <summary>
        /// IsModelReadOnly stays false here.
        /// </summary>
        public FieldInsertionOptions(bool hasInvalidTableSelection, TopFieldType topFieldType)
        {
            HasInvalidTableSelection = hasInvalidTableSelection;
            AvailableTopFieldTypes = topFieldType;
        }

        /// <summary>
        /// Indicates that the model is in a readonly state
        /// </summary>
        public bool IsModelReadOnly { get; set; }

        /// <summary>
        /// Indicates whether the cell selection is valid for inserting a table field
        /// </summary>
        public bool HasInvalidTableSelection { get; set; }

        /// <summary>
        /// Indicates what types of shared top-level field insertion is available
        /// </summary>
        public TopFieldType AvailableTopFieldTypes { get; set; }

        /// <summary>
        /// Indicates whether template insertion is allowed
        /// </summary>
        public bool IsTemplateInsertAllowed { get { return AvailableTopFieldTypes.HasFlag(TopFieldType.SharedContent); } }

        /// <summary>
        /// Indicates whether image insertion is allowed
        /// </summary>
        public bool IsImageInsertAllowed { get { return AvailableTopFieldTypes.HasFlag(TopFieldType.SharedContent); } }

        /// <summary>
        /// Indicates that the cell selection included an irregularly shaped area
        /// </summary>
        public bool SelectionInNonUniformTable { get; set; }

        public bool Equals(FieldInsertionOptions other)
        {
            return AreEqual(this, other);
        }
        public override bool Equals(object obj)
        {
            if(!(obj is FieldInsertionOptions))
            {
                return false;
            }

            return AreEqual(this, (FieldInsertionOptions)obj);
        }
        public static bool operator ==(FieldInsertionOptions opt1, FieldInsertionOptions opt2)
        {
            return AreEqual(opt1, opt2);
        }
        public static bool operator !=(FieldInsertionOptions opt1, FieldInsertionOptions opt2)
        {
            return !AreEqual(opt1, opt2);
        }
        /// <summary>
        /// Compares only the table-selection flags and the top field types. IsModelReadOnly is
        /// ignored.
        /// </summary>
        private static bool AreEqual(FieldInsertionOptions opt1, FieldInsertionOptions opt2)
        {
            if (ReferenceEquals(opt1, opt2))
            {
                return true;
            }
            if (ReferenceEquals(opt1, null) || ReferenceEquals(opt2, null))
            {
                return false;
            }
            return opt1.HasInvalidTableSelection == opt2.HasInvalidTableSelection &&
                   opt1.AvailableTopFieldTypes == opt2.AvailableTopFieldTypes &&
                   opt1.SelectionInNonUniformTable == opt2.SelectionInNonUniformTable;
        }

        public override int GetHashCode()
        {
            // For example, true and SharedContent give "True|SharedContent".
            string val = $"{HasInvalidTableSelection}|{AvailableTopFieldTypes}";

            return val.ToString().GetHashCode();
        }
    }
}
