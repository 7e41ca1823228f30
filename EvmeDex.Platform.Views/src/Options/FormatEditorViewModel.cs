using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Views.Options
{
    /// <summary>
    /// Model used by FormatEditorView object.
    /// </summary>
    public sealed class FormatEditorViewModel : ListEditorViewModel<FormatInfo> {
        #region fields

        private readonly FormatKind _formatKind;
        private LangInfo _langInfo;
        
        #endregion

        #region construction

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatEditorViewModel"/> class.
        /// </summary>
        ///<param name="formatKind">Format type formats being edited.</param>        
        ///<param name="langInfo">Language to be used for validation.</param> 
        public FormatEditorViewModel(FormatKind formatKind, LangInfo langInfo) : base(FormatInfo.GetUserFormats(formatKind).Select(s => new FormatInfo(s, formatKind, langInfo)).Concat(new [] { new FormatInfo(String.Empty, formatKind, langInfo) })) {
            // The list always ends with one blank row, which serves as the placeholder for a new
            // entry.
            _formatKind = formatKind;
            // The language is normalised here, so _langInfo is never left in an unvalidated state.
            _langInfo = Language.Lang.EnsureValid(langInfo);
        }

        #endregion

        #region ListEditorViewModel overrides

        /// <summary>
        /// Saves formats to settings.
        /// </summary>
        internal override void SaveChanges()
        {
            // The trailing blank placeholder is saved along with the other items; any filtering of
            // blanks is left to SetUserFormats.
            FormatInfo.SetUserFormats(_formatKind, Items.Select(f => f.Format));
        }

        /// <summary>
        /// Checks for a new item.
        /// </summary>
        /// <param name="item">Item to query.</param>
        /// <returns>A value that indicates if the item is new.</returns>
        protected override bool IsNewItem(FormatInfo item)
        {
            // A blank or whitespace-only format counts as the placeholder row.
            return string.IsNullOrWhiteSpace(item.Format);
        }

        /// <summary>
        /// Creates a new FormatInfo instance.
        /// </summary>
        /// <returns>New FormatInfo instance.</returns>
        protected override FormatInfo NewItem()
        {
            return new FormatInfo(String.Empty, _formatKind, _langInfo);
        }

        /// <summary>
        /// Resets items to original collection.
        /// </summary>
        /// <param name="items">Items to reset.</param>
        protected override void ResetItems(IList<FormatInfo> items)
        {
            // The list is updated in place, so bindings to Items stay attached.
            FormatInfo.UpdateFormatsCollection(items, FormatInfo.GetDefaultFormats(_formatKind), _formatKind, _langInfo);
        }

        #endregion

        #region properties

        /// <summary>
        /// Locale being used to validate formats.
        /// </summary>
        public LangInfo LangInfo {
            get {
                return _langInfo;
            }
            set {
                var validLang = Language.Lang.EnsureValid(value);
                // The check compares references, so setting an equivalent but distinct LangInfo
                // still pushes it down to every item.
                if (!ReferenceEquals(_langInfo, validLang)) {
                    _langInfo = validLang;
                    foreach (var formatInfo in Items) {
                        formatInfo.LangInfo = validLang;
                    }
                    RaisePropertyChanged("LangInfo");
                }
            }
        }
        #endregion

    }
}
