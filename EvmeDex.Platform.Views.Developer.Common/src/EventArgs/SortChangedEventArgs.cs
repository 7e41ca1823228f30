/*
 * Immutable event data that pairs a sort order with a sort option.
 */
using System;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public sealed class SortChangedEventArgs
    {
        public SortChangedEventArgs(SortOrder sortOrder, SortOption sortOption)
        {
            SortOrder = sortOrder;
            SortOption = sortOption;
        }

        public SortOrder SortOrder { get; }
        public SortOption SortOption { get; }
    }
}
