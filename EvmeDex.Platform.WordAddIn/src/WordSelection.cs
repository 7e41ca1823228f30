/*
 * Wraps Word's Selection. Range and StoryType convert the current selection into add-in types,
 * SplitTable acts on the table at the selection, and Find searches from the selection onward.
 */
using System;
using System.Reflection;
using EvmeDex.Platform.WordInterface;
using Microsoft.Office.Interop.Word;

namespace EvmeDex.Platform.WordAddIn
{
    internal class WordSelection : IWordSelection
    {
        private Selection _coreSelection;

        public WordSelection(Selection coreSelection)
        {
            _coreSelection = coreSelection;
        }

        public IWordRange Range
        {
            get
            {
                return new WordRange(this._coreSelection.Range);
            }
        }

        public void SplitTable()
        {
            this._coreSelection.SplitTable();
        }

        public WordStoryType StoryType
        {
            get
            {
                return WordRange.GetStoryType(this._coreSelection.StoryType);
            }
        }

        /// <summary>
        /// Returns true when Word finds the text. On success Word moves the selection onto the
        /// match, so repeated calls step through successive occurrences.
        /// </summary>
        public bool Find(string text, bool stopAtEnd)
        {
            // Set whether to stop at the end of the range
            this._coreSelection.Find.Wrap = ((stopAtEnd == true) ? WdFindWrap.wdFindStop : WdFindWrap.wdFindContinue);

            
            // Only the search text is passed. Type.Missing leaves the other fourteen optional
            // arguments at Word's defaults or the Find object's current settings. The Wrap set
            // above stays on the Find object for later searches.
            return this._coreSelection.Find.Execute(text, System.Type.Missing, System.Type.Missing,
                    System.Type.Missing, System.Type.Missing, System.Type.Missing,
                    System.Type.Missing, System.Type.Missing, System.Type.Missing,
                    System.Type.Missing, System.Type.Missing, System.Type.Missing,
                    System.Type.Missing, System.Type.Missing, System.Type.Missing);
        }
    }
}
