/*
 * Attaches a typed Option to an options entry. Two entries are equal when the base comparison
 * matches or when both hold equal options.
 */
using System;

namespace EvmeDex.Platform.Views.Developer {
    public abstract class OptionListBoxItem<T> : OptionsItem {
        protected OptionListBoxItem(bool advanced, string groupName) : base(advanced, groupName) {
        }

        public T Option { get; set; }

        public override bool Equals(object obj) {
            if (base.Equals(obj))
                return true;
            // The as cast yields null for other types, including another T, so those compare
            // unequal.
            OptionListBoxItem<T> o = obj as OptionListBoxItem<T>;
            if (o == null)
                return false;
            // object.Equals treats two null Options as equal.
            return object.Equals(Option, o.Option);
        }

        public override int GetHashCode() {
            // Hashes only Option to stay consistent with Equals; a null Option hashes to zero.
            return Option == null ? 0 : Option.GetHashCode();
        }
    }
}
