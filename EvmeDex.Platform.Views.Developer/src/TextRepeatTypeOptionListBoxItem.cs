/*
 * Option list item that carries a TextRepeatType, so two separate items holding the same option
 * compare as equal.
 */
using System;
using EvmeDex.Platform.Views.Developer.Common;
using System.Windows;

namespace EvmeDex.Platform.Views.Developer
{
    public class TextRepeatTypeOptionListBoxItem : OptionsItem
    {
        /// <summary>
        /// Gets or sets the type of text repeat option selected.
        /// </summary>
        /// <value>The type of text repeat option selected.</value>
        public TextRepeatType Option { get; set; }

        public TextRepeatTypeOptionListBoxItem(TextRepeatType compType, bool advanced = false,
                                               string groupName = "") : base(advanced, groupName)
        {
            Option = compType;
        }

        public override bool Equals(object obj)
        {
            // Base equality is tried first; if it already says equal, the options are not
            // compared.
            if (base.Equals(obj))
            {
                return true;
            }

            var compItem = obj as TextRepeatTypeOptionListBoxItem;

            // Null or any other type is never equal.
            if (compItem is null)
            {
                return false;
            }

            return Option == compItem.Option;
        }

        public override int GetHashCode()
        {
            // The enum's underlying integer is the hash, so items with the same Option hash alike.
            return (int)Option;
        }
    }
}
