using _Word = Microsoft.Office.Interop.Word;
using System;
using System.Linq;


namespace EvmeDex.Platform.WordAddIn
{
    public class WordUtil
    {
        #region Constants

        const string OpenMarker = @"[";
        const string CloseMarker = @"]";
        #endregion

        #region Accessors

        public static _Word.Application Application
        {
            get
            {
                return Globals.ThisAddIn.Application;
            }
        }

        public static _Word.Selection Selection
        {
            get
            {
                return Application.Selection;
            }
        }

        public static _Word.Document ActiveDocument
        {
            get
            {
                return Application.ActiveDocument;
            }
        }
        #endregion

        #region Iterate fields

        /// <summary>
        /// Iterates through all fields in the document, and calls the passed delegate for each.  Iterates over all fields in the
        /// document.
        /// </summary>
        /// <param name="action"></param>
        public static void IterateFields(IterationAction action)
        {

            // return if selection is within header/footer
            if (!(bool)Selection.Information[_Word.WdInformation.wdInHeaderFooter])
            {
                // for selections, use start & end of selection; otherwise; assume entire document
                // see if we are iterating just the selection
                int nSelectionStart = Selection.Start;
                // A non-empty selection limits the scan to it; a collapsed caret means the whole
                // document.
                int nSelectionEnd = Selection.End;
                bool bSelection = false;
                if (nSelectionStart != nSelectionEnd)
                {
                    bSelection = true;
                }

                object objOriginalView = null;
                object objOriginalShowAll = null;

                // Get the original view so we can set it back afterwards
                _Word._Application application = Application;
                // Screen updating and the view are changed for the scan and put back at the end,
                // so every step in between must not leave early or they stay changed.
                application.ScreenUpdating = false;
                objOriginalView = application.ActiveWindow.View.Type;


                // Set the view to normal in case comments are showing (otherwise they appear in the ranges being
                // adjusted below)
                if (ActiveDocument.Comments.Count > 0)
                {
                    // Only switched when comments exist, and the restore below tests the same
                    // condition, so adding or removing comments during the action can leave the
                    // view unrestored.
                    application.ActiveWindow.View.Type = _Word.WdViewType.wdNormalView;
                }
                // Need to set ShowAll so that it registers ranges (starts & ends)
                objOriginalShowAll = application.ActiveWindow.ActivePane.View.ShowAll;
                application.ActiveWindow.ActivePane.View.ShowAll = true;
                IterateRegularFields(action, bSelection);
                if (bSelection)
                {
                    // IterateRegularFields collapses and moves the selection, so it is reset
                    // before the second pass.
                    Selection.Start = nSelectionStart;
                    Selection.End = nSelectionEnd;
                }
                IterateElseFields(action, bSelection);

                // set the views back to what the doc was originally
                application.ActiveWindow.ActivePane.View.ShowAll = (bool)objOriginalShowAll;
                if (ActiveDocument.Comments.Count > 0)
                {
                    application.ActiveWindow.View.Type = (_Word.WdViewType)objOriginalView;
                }
                application.ScreenUpdating = true;

                // restore selection
                Selection.Start = nSelectionStart;
                Selection.End = nSelectionEnd;
                // Restores the user's original selection after both passes moved it.
                Selection.Range.Select();
            }

        }

        public static void RemoveProofingFromTables()
        {
        }


        /// <summary>
        /// Reset the font color of the selection, or of the whole story if nothing is selected
        /// </summary>
        public static void RemoveTextColor()
        {
            // Works on a copy of the selection range so resetting colour does not move the
            // selection itself.
            _Word.Range rng = ActiveDocument.Range(Selection.Start, Selection.End);

            // If no text is selected, select the whole story
            if (Selection.Start == Selection.End)
            {
                rng.StartOf(_Word.WdUnits.wdStory);
                rng.WholeStory();
            }
            // wdAuto lets Word choose the colour automatically, undoing the blue ColorizeField
            // applies.
            rng.Font.ColorIndex = _Word.WdColorIndex.wdAuto;

            if (Selection.Start == Selection.End)
                rng.StartOf(_Word.WdUnits.wdStory);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Scans for [ ... ] pairs and applies the action to the text between the brackets.
        /// nSelectionEnd stays -1 for the whole document, which the Find methods read as no upper
        /// limit.
        /// </summary>
        private static void IterateRegularFields(IterationAction action, bool bIterateFieldsInSelectionOnly)
        {
            _Word.Range rng;
            int nFieldStart = -1;
            int nFieldEnd = -1;
            int nSelectionEnd = -1;

            // determine if we are iterating in selection only
            if (bIterateFieldsInSelectionOnly)
            {
                _ = Selection.Start;
                nSelectionEnd = Selection.End;
            }

            // Collapse the selection range to the start of the selection for efficiency.
            object objDirection = _Word.WdCollapseDirection.wdCollapseStart;
            // Collapsing leaves a zero-length range, so the bracket search starts at the caret or
            // selection start.
            Selection.Collapse(ref objDirection);

            // And get a range to use to stream through delimiters. Initially will either be entire selection 
            // (in selection) or just beginning of selection (entire document / active document)
            object objStart = Selection.Start;
            objDirection = Selection.End;

            // Get a range that will be used to locate field delimiters (markers)
            rng = ActiveDocument.Range(ref objStart, ref objDirection);

            // if iterating fields in the entire document, set the range to the beginning
            if (!bIterateFieldsInSelectionOnly)
            {
                // Whole-document scans move the range to the start of the story, ignoring where
                // the caret was.
                rng.StartOf(_Word.WdUnits.wdStory);
            }

            // Loop through every delimiter present in the range.  This while loop first locates the opening 
            // markers, then the closing markers.
            while ((FindOpenBracket(rng, nSelectionEnd, ref nFieldStart)) && (FindCloseBracket(rng, nSelectionEnd, ref nFieldStart, ref nFieldEnd)))
            {
                // Get the inclusive range beween the opening and closing marker and act upon it.
                rng.Start = nFieldStart + 1;
                // The range covers only the inner text; e.g. "[Name]" at 10..16 gives 11..15, and
                // ColorizeField widens it again to include the brackets.
                rng.End = nFieldEnd;
                switch (action)
                {
                    case IterationAction.ColorizeAction: ColorizeField(rng); break;
                    case IterationAction.HideClutterAction: HideClutter(rng); break;
                }
                // Traverse to the next field in the document.
                rng.Start = rng.Start + 1;
                // Collapses past the field start so the next search cannot find the same open
                // bracket again.
                rng.End = rng.Start;
            }
        }

        private static void IterateElseFields(IterationAction action, bool bIterateFieldsInSelectionOnly)
        {
        }

        /// <summary>
		/// Locate a field delimiter (starting marker) in the document.  Works in conjunction
		/// with FindCloseBracket, as it doesn't know where the closing marker is, and doesn't
		/// provide any means to get an inclusive range between the two.
		/// </summary>
		/// <param name="rng">Range within which to search.</param>
		/// <param name="upperLimit">Upper limit of search.</param>
		/// <param name="openMarkerPos">Found starting bracket.</param>
		/// <returns>Whether or not a field was found within rng.</returns>
		private static bool FindOpenBracket(_Word.Range rng, int upperLimit, ref int openMarkerPos)
        {
            // An upperLimit of -1 means no limit; otherwise searching stops once the range start
            // reaches it.
            if (upperLimit == -1 || rng.Start < upperLimit)
            {
                object objOpenMarker, objMissing;

                // Optimization: jump to next bracket in document by using a very efficient range-based search.
                if ((rng.Characters.First.Text != OpenMarker) &&
                    (rng.MoveUntil(objOpenMarker = OpenMarker, objMissing = System.Type.Missing) == 0))
                {
                    // No more brackets found in this range; return false.
                    return false;
                }

                // we may have an [[ case - this means we have an escaped bracket.  
                // Other escaped brackets are either [--[ or [--[[ or [--[[[   or   [\\[   .
                // Add to defined Fields but anything between [[ doesn't count as a Field.
                if (IsEscapedBracket(true, rng))
                {
                    object Unit = _Word.WdUnits.wdCharacter;
                    object Count = 2;
                    // Skips two characters past an escaped open bracket before searching again;
                    // recursion depth grows with the number of consecutive escapes.
                    rng.Move(ref Unit, ref Count);

                    return FindOpenBracket(rng, upperLimit, ref openMarkerPos);
                }

                // found open bracket
                openMarkerPos = rng.Start;

                IsBeginTableRepeat(rng);
                return true;
            }

            // upper limit defined
            else
            {
                return false;
            }

        }   // FindOpenBracket

        /// <summary>
        /// Locate a field delimiter (ending bracket) in the document.  Works in conjunction
        /// with FindOpenBracket, as it knows the location of the starting bracket,
        /// and the location of the closing bracket.
        /// </summary>
        /// <param name="rng">Range within which to search.</param>
        /// <param name="upperLimit">Largest character location allowed for closing brace; if we go past
        /// this point, we have overrun.  Will generally be the same as rng.End, but not necessarily;
        /// may be smaller if activity is restricted range rather than the entire document.</param>
        /// <param name="openMarkerPos">The opening bracket.</param>
        /// <param name="closeMarkerPos">The closing bracket.</param>
        /// <returns></returns>
        private static bool FindCloseBracket(_Word.Range rng, int upperLimit, ref int openMarkerPos, ref int closeMarkerPos)
        {
            // The close search continues from the open bracket, so its limit check uses the same
            // upper bound.
            if (upperLimit == -1 || rng.Start < upperLimit)
            {
                object objCloseMarker, objMissing;

                // Optimization: jump to next bracket in document by using a very efficient range-based search.
                if ((rng.Characters.Last.Text != CloseMarker) &&
                    (rng.MoveUntil(objCloseMarker = CloseMarker, objMissing = System.Type.Missing) == 0))
                {
                    // No more brackets found in this range; return false.
                    return false;
                }

                //-- all escaped brackets are either ]]-- or ]]--] or ]]--]] or ]]--]]-- .
                // Add to defined fields unless we have [wrongbracket at beginning of field
                if (IsEscapedBracket(false, rng) || ContainsMismatchedBrackets(openMarkerPos + 1, rng.End))
                {
                    object Unit = _Word.WdUnits.wdCharacter;
                    object Count = 1;
                    rng.Move(ref Unit, ref Count);

                    return FindCloseBracket(rng, upperLimit, ref openMarkerPos, ref closeMarkerPos);
                }

                // found closing bracket
                closeMarkerPos = rng.End;
                return true;
            }

            // upper limit defined
            else
            {
                return false;
            }

        }   // FindCloseBracket

        private static bool IsBeginTableRepeat(_Word.Range rng)
        {
            return false;
        }

        /// <summary>
        /// If we are in a table, return the end of that table to continue scanning.
        /// If not - return the supplied end of the selection.
        /// </summary>
        /// <param name="rng"></param>
        /// <returns></returns>
        private static int GetEndTablePos(_Word.Range rng)
        {
            int nSelEnd = rng.End;
            if ((bool)rng.Information[_Word.WdInformation.wdWithInTable])
            {
                nSelEnd = rng.Tables[1].Range.End;
            }

            return nSelEnd;
        }

        /// <summary>
		/// This function determines whether a given bracket is escaped, i.e. preceded by an odd
		/// number of escape characters.
		/// </summary>
		/// <param name="bStart">True if this is a starting bracket, false otherwise.</param>
		/// <param name="rngOrig">The range in which the bracket was found.</param>
		/// <returns>True if the bracket is escaped; false otherwise.</returns>
		private static bool IsEscapedBracket(bool bStart, _Word.Range rngOrig)
        {
            string strEscapeChar = @"\";

            // Set up an origin for our search; this will be within a broader field marker range.  The origin
            // is location of the first bracket; the opposite bracket is used to complete the search (so
            // something like \alt[ or \alt]).
            object objStart = rngOrig.Start;
            object objEnd = rngOrig.Start;
            _Word.Range rngBracket = ActiveDocument.Range(ref objStart, ref objEnd);
            object objSearchText, objBackwards;

            // Counts the backslashes directly before the bracket by growing the start backwards
            // while it sees them.
            int nEscapedBrackets = rngBracket.MoveStartWhile(
                objSearchText = strEscapeChar,
                objBackwards = _Word.WdConstants.wdBackward);

            // Escape characters must exist, and in blocks of two, b/c \\[ means a normal double set of braces.  No matter
            // what we do with context, we need an even number of escape chars.
            return (nEscapedBrackets != 0) && ((nEscapedBrackets % 2) != 0);
        }

        private static int CountNumBeginRepeatsInTables(int openMarkerPos, int closeMarkerPos)
        {
            return 0;
        }

        /// <summary>
        /// Returns false for empty or inverted ranges, so such a field is accepted.
        /// </summary>
        private static bool ContainsMismatchedBrackets(int openMarkerPos, int closeMarkerPos)
        {
            if (closeMarkerPos <= openMarkerPos)
            {
                return false;
            }

            // We'll only accept the field if it contains identical number of open and closed brackets
            // within this field.

            object objStart = openMarkerPos;
            object objEnd = closeMarkerPos;
    		string strField = ActiveDocument.Range(ref objStart, ref objEnd).Text;

            // Remove escaped chars.
            strField = strField.Replace(@"\\", "");
            strField = strField.Replace(@"\[", "");
            strField = strField.Replace(@"\]", "");

            // The subtraction here is to take into account a begin repeat row on the same line as the field marker.
            int nBracketDiff = 0 - CountNumBeginRepeatsInTables(openMarkerPos, closeMarkerPos);

            //-- Get a count of stark open and closed brackets in this field; if they're unequal, indication is
            //-- that this is not thought out as a field - such incidence would be anecdotal misuse of
            //-- brackets within a field.
            // Get initial index of stark open and closed brackets.
            int openMarker = strField.IndexOf(WordUtil.OpenMarker);
            int closeMarker = strField.IndexOf(WordUtil.CloseMarker);

            // Iterate through stark open[ and closed] brackets; if there are inequal numbers, return true.
            while (openMarker >= 0)
            {
                nBracketDiff++;
                openMarker = strField.IndexOf(WordUtil.OpenMarker, openMarker + 1);
            }

            while (closeMarker >= 0)
            {
                nBracketDiff--;
                closeMarker = strField.IndexOf(WordUtil.CloseMarker, closeMarker + 1);
            }

            // Return whether number of brackets found is mismatched.
            return nBracketDiff != 0;
        }

        /// <summary>
		/// Color the given text blue, so that the author can see where the fields are.
		/// </summary>
		private static void ColorizeField(_Word.Range rng)
        {
            // Widens the inner range by one on each side so both brackets are coloured too.
            object objStart = (rng.Start - 1);
            object objEnd = (rng.End + 1);

            _Word.Range rngField = ActiveDocument.Range(ref objStart, ref objEnd);

            rngField.Font.ColorIndex = _Word.WdColorIndex.wdBlue;
            // Marks the field so Word's spelling and grammar check skips it.
            rngField.NoProofing = 1;
        }

        private static void HideClutter(_Word.Range rng)
        {
        }

        #endregion
    }
}
