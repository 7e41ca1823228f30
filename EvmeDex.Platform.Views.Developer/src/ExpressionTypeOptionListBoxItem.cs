/*
 * Wraps an ExpressionValueFieldType as a list-box option item whose equality and hash follow that
 * option value.
 */
using EvmeDex.Platform.Views.Developer.Common;

namespace EvmeDex.Platform.Views.Developer
{
    public class ExpressionTypeOptionListBoxItem : OptionsItem
    {
        /// <summary>
        /// Passes the source to the base copy constructor and copies Option.
        /// </summary>
        public ExpressionTypeOptionListBoxItem(ExpressionTypeOptionListBoxItem item) : base(item)
        {
            Option = item.Option;
        }

        public ExpressionTypeOptionListBoxItem(ExpressionValueFieldType compType, bool advanced = false, string groupName = "") : base(advanced, groupName)
        {
            Option = compType;
        }

        public ExpressionValueFieldType Option { get; set; }

        public override bool Equals(object obj)
        {
            // Base equality is tried first; failing that, two items of this type are equal
            // whenever their Option matches, whatever their advanced flag or group name.
            if(base.Equals(obj))
            {
                return true;
            }

            var item = obj as ExpressionTypeOptionListBoxItem;

            if (item == null)
            {
                return false;
            }

            return this.Option == item.Option;
        }

        /// <summary>
        /// Hashes by the enum's integer value, so items equal by Option share a hash.
        /// </summary>
        public override int GetHashCode() => (int)Option;
    }
}
