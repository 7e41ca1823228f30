/*
 * Adapts a Word range to ITextRange by passing it to RangeModelBase and keeping a dictionary of
 * fields keyed by string.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.WordInterface;

namespace EvmeDex.Platform.WordAddIn
{
    /// <summary>
    /// RtfRangeModel is an implementation of ITextRange that wraps an IWordRange.
    /// </summary>
    class RtfRangeModel : RangeModelBase, ITextRange
    {
        /// <summary>
        /// Never null after construction, because the constructor rejects a null dictionary.
        /// </summary>
        Dictionary<string, Field> _fieldDict;

        internal RtfRangeModel(IWordRange range, Dictionary<string, Field> fieldDict)
            : base(range)
        {
            if (fieldDict == null)
                throw new ArgumentNullException("fieldDict");
            _fieldDict = fieldDict;
        }

        #region ITextRange Members

        public List<Field> Fields
        {
            get { throw new NotImplementedException(); }
        }

        public ITextRange CreateNewRange(int start, int end)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// An empty range is one whose start equals its end, so start 5 asks CreateNewRange for the
        /// range from 5 to 5.
        /// </summary>
        public ITextRange CreateNewEmptyRange(int start)
        {
            return CreateNewRange(start, start);
        }

        public bool StartsWithField()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
