/*
 * Decides whether two Error records describe the same error by pairing their stack entries by
 * Ordinal and comparing each pair with ErrorStackEntryComparer, which looks only at the
 * parse-context stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Database.Models
{
    public class ErrorComparer : EqualityComparer<Error>
    {
        ErrorStackEntryComparer _stackEntryComparer = new ErrorStackEntryComparer();

        public override bool Equals(Error x, Error y)
        {
            if (ReferenceEquals(x, y)) return true;

            // Messages must match exactly, and differing entry counts fail fast before any entries
            // are paired.
            if (!string.Equals(x.ErrorMsg, y.ErrorMsg, StringComparison.Ordinal) || x.StackEntries.Count != y.StackEntries.Count)
            {
                return false;
            }

            foreach (var xStackEntry in x.StackEntries)
            {
                // Entries are paired by Ordinal, not by list position, and a non-null x entry with
                // no matching Ordinal in y gets null here, which the entry comparer treats as
                // unequal.
                var c = y.StackEntries.FirstOrDefault(st => st.Ordinal == xStackEntry.Ordinal);
                if (!_stackEntryComparer.Equals(xStackEntry, c))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode(Error obj)
        {
            return (obj.ErrorMsg.ToLower().GetHashCode() ^ (obj.StackEntries == null ? 0 : obj.StackEntries.Count.GetHashCode()));

        }
    }
}
