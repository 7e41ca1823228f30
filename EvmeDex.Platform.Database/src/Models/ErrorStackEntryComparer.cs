/*
 * Treats two stack entries as equal when their ParseContextStack strings match ordinally, ignoring
 * Type, FieldPosition, FieldNumber and the keys.
 */
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Database.Models
{
    public class ErrorStackEntryComparer : EqualityComparer<ErrorStackEntry>
    {
        public override bool Equals(ErrorStackEntry x, ErrorStackEntry y)
        {
            if (ReferenceEquals(x, y)) return true;

            if (x == null || y == null) return false;

            return string.Equals(x.ParseContextStack, y.ParseContextStack, StringComparison.Ordinal);
        }

        public override int GetHashCode(ErrorStackEntry obj)
        {
            // Null stacks hash to 0, which agrees with Equals, where two null stacks compare
            // equal.
            if (obj.ParseContextStack == null)
                return 0;

            return obj.ParseContextStack.GetHashCode();
        }
    }
}
