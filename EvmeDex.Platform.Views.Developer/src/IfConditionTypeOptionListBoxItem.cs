/*
 * Wraps one IfConditionType value as a list box option item, adding to the base OptionsItem a copy
 * constructor and equality based on that option.
 */
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
    public class IfConditionTypeOptionListBoxItem : OptionsItem
    {
        public IfConditionTypeOptionListBoxItem(IfConditionTypeOptionListBoxItem item) : base(item)
        {
            this.Option = item.Option;
        }

        public IfConditionTypeOptionListBoxItem(IfConditionType ifType, bool advanced = false, string groupName = "") : base(advanced, groupName)
        {
            this.Option = ifType;
        }

        public IfConditionType Option { get; set; }

        /// <summary>
        /// Items equal under the base comparison are equal; otherwise both must be this type and
        /// hold the same Option, and the hash below uses the enum's integer value to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Check base
            if (base.Equals(obj))
                return true;

            IfConditionTypeOptionListBoxItem item = obj as IfConditionTypeOptionListBoxItem;

            if (item == null)
                return false;

            return this.Option == item.Option;
        }

        public override int GetHashCode()
        {
            return (int)this.Option;
        }
    }
}
