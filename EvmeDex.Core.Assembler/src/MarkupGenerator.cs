/*------------------------------------------------------

	CLASS	MarkupGenerator

	Masked assembly annotater.

--------------------------------------------------------*/

using System.Collections.Generic;
using System.Drawing;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler
{

    // Class MarkupGenerator
    public class MarkupGenerator
    {
        /// <summary>
        /// The constructor leaves the inserter and markup builder null. Call SetInserter and
        /// SetTextMarkupBuilder before any Generate call, because every generator writes through
        /// the inserter. Numbering starts at 1 so that the first annotated field gets "1" or "a"
        /// and not an empty reference.
        /// </summary>
        public MarkupGenerator(PrettyTplOpt pOptions, bool bUseUnansText)
        {
            _pOpts = pOptions;
            _pInserter = null;
            _pTextMarkupBuilder = null;
            _nNdx = 1;
            _bUseUnansText = bUseUnansText;
        }

        // Markup Generator Functions
        public void SetTextMarkupBuilder(ITextMarkupBuilder pTextMarkupBuilder)
        {
            _pTextMarkupBuilder = pTextMarkupBuilder;
        }

        public void SetInserter(ITextInserter pInserter)
        {
            _pInserter = pInserter;
        }

        /// <summary>
        /// This always returns true. Only an unpaired repeat on top of the stack is removed here;
        /// any other open level waits for its own end tag.
        /// </summary>
        public bool EndRow()
        {
            //	Check to see if there is a field that has been paired
            //	with a repeat that has not been ended with a field
            //	marker. If so end the pair with a row ending of our
            //	own.

            if (_fieldLevels.Count > 0)
            {
                FieldLevel pLevel = _fieldLevels.Peek();

                if (pLevel != null &&
                    pLevel._fieldType == HDPrettyTplFieldType.RepeatFieldType &&
                    pLevel._bUnpairedRpt)
                {
                    //	the top field needs to be tied with this repeat
                    //	so there is no good to save it for later!
                    //	
                    _fieldLevels.Pop();
                }
            }

            return true;
        }
        /// <summary>
        /// This returns false only when the markup builder rejects the title. Every other path
        /// returns true, including paths that insert nothing.
        /// </summary>
        public bool GenerateMergeVarMarkup(Variable pMergeVar, MultipleChoiceFormat pMCFormat, string mergeTextName, string cmts, string fieldUnansTxt)
        {
            // When unanswered text is in use and the variable is not set to warn, that text
            // replaces the field entirely and no marker is written. Text given for this one field
            // takes priority over the variable's default.
            if (_bUseUnansText && !pMergeVar.WarnIfUnanswered)
            {
                string unansTxt = !string.IsNullOrEmpty(fieldUnansTxt) ? fieldUnansTxt :
                    pMergeVar.DefUnansText;

                if (!string.IsNullOrEmpty(unansTxt))
                {
                    _pInserter.InsertTxt(unansTxt);
                    return true;
                }
            }

            TrimSpace(ref mergeTextName);
            TrimCmts(ref cmts);

            string szAnnot = string.Empty;
            if (_pOpts.GetUseDevCmtsForAnsFields() &&
                !string.IsNullOrEmpty(cmts))
            {
                szAnnot = cmts;
            }
            else
            {
                if (pMergeVar.CompType == CompType.multChoiceVarType && _pOpts.GetUseMCOptions())
                {
                    if (pMCFormat != null)
                    {
                        // The choices are joined with "/", so "Yes", "No" and "Maybe" give
                        // "Yes/No/Maybe", with no separator after the last one.
                        int nChoicesCount = pMCFormat.ChoicesCount;
                        szAnnot = "";

                        for (int ch = 0; ch < nChoicesCount; ch++)
                        {
                            string szChoice = pMCFormat.Choices[ch];
                            szAnnot += szChoice;

                            if (ch < nChoicesCount - 1)
                            {
                                szAnnot += "/";
                            }
                        }
                    }
                    else
                    {
                        szAnnot = mergeTextName;
                    }

                    // This caps the label at 103 characters: the first 100 followed by "...".
                    if (szAnnot.Length > 100)
                        szAnnot = szAnnot.Substring(0, 100) + "...";
                }

                // This is reached for any variable that is not multiple choice, and for a
                // multiple-choice variable whose label came out empty.
                if (string.IsNullOrEmpty(szAnnot))
                {
                    szAnnot = pMergeVar.Title;
                    // The builder may rewrite the title in place. A false result abandons the
                    // field before any marker is written.
                    if (!_pTextMarkupBuilder.MarkupTitle(pMergeVar, ref szAnnot))
                    {
                        return false;
                    }
                }

                //	if there is no title then use the document assigned name
                //	which is guaranteed to be not null.
                //	
                if (string.IsNullOrEmpty(szAnnot))
                {
                    szAnnot = pMergeVar.Name;
                }

                // A single-select variable titled "NONE" gets no markup at all, even after the
                // name fallback above.
                if (pMergeVar.CompType == CompType.singleSelectVarType && pMergeVar.Title == "NONE")
                {
                    szAnnot = string.Empty;
                }
            }

            // Insert markup into the file
            // --------------------------------------------------
            if (!string.IsNullOrEmpty(szAnnot))
            {
                // An empty annotation inserts nothing, not even the markers. The attribute flag
                // controls only bold, italic and colour; markers and label are written either way.
                bool bAttributes =
                    _pOpts.GetProcessField(HDPrettyTplFieldType.VarFieldType);

                InsertMarkerText(
                    _pOpts.GetBeginText(HDPrettyTplFieldType.VarFieldType),
                    HDPrettyTplFieldType.VarFieldType, bAttributes);

                InsertLabelText(szAnnot,
                    HDPrettyTplFieldType.VarFieldType, bAttributes);

                InsertMarkerText(
                    _pOpts.GetEndText(HDPrettyTplFieldType.VarFieldType),
                    HDPrettyTplFieldType.VarFieldType, bAttributes);
            }

            return true;
        }

        /// <summary>
        /// pbRemoveHdHrt is set to true only when insert fields are not processed, because then no
        /// markup takes the place of the marker.
        /// </summary>
        public bool GenerateInsertFileMarkup(string insParm, string cmts, out bool pbRemoveHdHrt)
        {
            pbRemoveHdHrt = false; // used to remove the '\\HDhrt' marker in the Trim method 

            TrimSpace(ref insParm);
            TrimCmts(ref cmts);

            if (_pOpts.GetProcessField(HDPrettyTplFieldType.InsertFieldType))
            {
                string szDesc = string.Empty;
                if (_pOpts.GetUseDevCmtsForAnsFields() && !string.IsNullOrEmpty(cmts))
                {
                    szDesc = cmts;
                }

                if (string.IsNullOrEmpty(szDesc)) // set up default label
                {
                    szDesc = "Insert ";
                    szDesc += insParm;
                }

                InsertMarkerText(_pOpts.GetBeginText(HDPrettyTplFieldType.InsertFieldType),
                    HDPrettyTplFieldType.InsertFieldType, true);

                InsertLabelText(szDesc, HDPrettyTplFieldType.InsertFieldType, true);

                InsertMarkerText(_pOpts.GetEndText(HDPrettyTplFieldType.InsertFieldType),
                    HDPrettyTplFieldType.InsertFieldType, true);
            }
            else
            {
                // do not include the HD-specific marker in 'PrettyTemplate' when no markup is created
                pbRemoveHdHrt = true;
            }

            return true;
        }

        /// <summary>
        /// This maps the block token to a field type and part, writes the markers and label, and
        /// keeps the field stack in step. Else-if and else never push or pop, so they take their
        /// colours and index from the enclosing if. A token outside the switch is treated as a
        /// condition start. This always returns true.
        /// </summary>
        public bool GenerateBlockMarkup(Token primaryToken, string stmt, string cmts, bool bEscHRT, out bool pbRemoveHdHrt, bool bUnpairedRpt)
        {
            TrimSpace(ref stmt);
            TrimCmts(ref cmts);

            HDPrettyTplFieldType fieldType = HDPrettyTplFieldType.ConditionFieldType;
            FieldPart position = FieldPart.start;

            switch (primaryToken)
            {
                case Token.ifTkn:
                    fieldType = HDPrettyTplFieldType.ConditionFieldType;
                    position = FieldPart.start;
                    break;
                case Token.elseIfTkn:
                    fieldType = HDPrettyTplFieldType.AlternateFieldType;
                    position = FieldPart.start;
                    break;
                case Token.elseTkn:
                    fieldType = HDPrettyTplFieldType.AlternateFieldType;
                    position = FieldPart.end;
                    break;
                case Token.endIfTkn:
                    fieldType = HDPrettyTplFieldType.ConditionFieldType;
                    position = FieldPart.end;
                    break;
                case Token.repeatTkn:
                    fieldType = HDPrettyTplFieldType.RepeatFieldType;
                    position = FieldPart.start;
                    break;
                case Token.endRepeatTkn:
                    fieldType = HDPrettyTplFieldType.RepeatFieldType;
                    position = FieldPart.end;
                    break;
                case Token.spanTkn:
                    fieldType = HDPrettyTplFieldType.SpanFieldType;
                    position = FieldPart.start;
                    break;
                case Token.endSpanTkn:
                    fieldType = HDPrettyTplFieldType.SpanFieldType;
                    position = FieldPart.end;
                    break;
            }

            pbRemoveHdHrt = false; // used to remove the '\\HDhrt' marker in the Trim method 

            // Both span tokens return here under the same setting, so an unprocessed span neither
            // pushes nor pops.
            if (fieldType == HDPrettyTplFieldType.SpanFieldType &&
                !_pOpts.GetProcessField(HDPrettyTplFieldType.SpanFieldType))
            {
                return true;
            }


            string szDesc = string.Empty;
            string szBeg = string.Empty;
            string szEnd = string.Empty;

            bool bShowAttributes = _pOpts.GetProcessField(fieldType);

            if (fieldType == HDPrettyTplFieldType.AlternateFieldType)
            {
                // Else-if opens with the alternate begin text, while else uses the alternate end
                // text as its opening marker. Both close their label with the condition end text.
                if (primaryToken == Token.elseIfTkn)
                {
                    szBeg = _pOpts.GetBeginText(HDPrettyTplFieldType.AlternateFieldType);
                }
                else if (primaryToken == Token.elseTkn)
                {
                    szBeg = _pOpts.GetEndText(HDPrettyTplFieldType.AlternateFieldType);
                }

                if (position == FieldPart.end || _pOpts.GetEncloseLabelsInMarkers())
                {
                    szEnd = _pOpts.GetEndText(HDPrettyTplFieldType.ConditionFieldType);
                }

                InsertMarkerText(szBeg, fieldType, bShowAttributes);

                // Get the user-entered comments
                if (_pOpts.GetUseDevCmtsForTextBlocks() && !string.IsNullOrEmpty(cmts))
                {
                    szDesc = cmts;
                }

                if (!string.IsNullOrEmpty(szDesc) && bShowAttributes)
                {
                    InsertLabelText(szDesc, fieldType, true);

                    if (_pOpts.GetEncloseLabelsInMarkers() && !string.IsNullOrEmpty(szDesc))
                    {
                        InsertMarkerText(szEnd, fieldType, bShowAttributes);
                    }
                }
                else if (!bEscHRT)
                {
                    // do not include the HD-specific marker in 'PrettyTemplate' when no markup is created
                    pbRemoveHdHrt = true;
                }

                if (bShowAttributes)
                {
                    Annotate(fieldType, stmt);
                }
            }
            else // fieldType not FGTYPE_IT
            {

                // set flag if it is an opening or "standalone" tag
                if (position == FieldPart.start)
                {
                    // The level is pushed before the start marker is written. Colours are looked
                    // up from the top of the stack, so the marker must already see the new level
                    // and its index.
                    _fieldLevels.Push(new FieldLevel(fieldType, bUnpairedRpt, cmts));

                    // The new level takes the current counter value. The counter advances only
                    // when attributes are shown, so numbering counts only visibly marked fields.
                    SetTopCompoundStmtIndex(_nNdx);

                    szBeg = _pOpts.GetBeginText(fieldType);

                    if (_pOpts.GetEncloseLabelsInMarkers())
                    {
                        szEnd = _pOpts.GetEndText(fieldType);
                    }

                    if (bShowAttributes)
                    {
                        _nNdx++;
                    }

                    InsertMarkerText(szBeg, fieldType, bShowAttributes);

                    // Get the user-entered comments
                    if (_pOpts.GetUseDevCmtsForTextBlocks() && !string.IsNullOrEmpty(cmts))
                    {
                        szDesc = cmts;
                    }

                    if (!string.IsNullOrEmpty(szDesc) && bShowAttributes)
                    {
                        InsertLabelText(szDesc, fieldType, true);

                        if (_pOpts.GetEncloseLabelsInMarkers() && !string.IsNullOrEmpty(szDesc))
                        {
                            InsertMarkerText(szEnd, fieldType, bShowAttributes);
                        }
                    }
                    else if (!bEscHRT && fieldType != HDPrettyTplFieldType.SpanFieldType)
                    {
                        // do not include the HD-specific marker in 'PrettyTemplate' when no markup is created
                        pbRemoveHdHrt = true;
                    }

                    if (bShowAttributes)
                    {
                        Annotate(fieldType, stmt);
                    }
                }

                // set flag if it is a closing tag or standalone
                if (position == FieldPart.end ||
                    ((fieldType == HDPrettyTplFieldType.RepeatFieldType) && (bUnpairedRpt)))
                {
                    // An unpaired repeat is opened and closed by the same token. The start part
                    // above pushed its level and this part pops it straight away. Its label sits
                    // inside end-of-row text and is annotated as "END REPEAT".
                    if ((fieldType == HDPrettyTplFieldType.RepeatFieldType) && (bUnpairedRpt))
                    {
                        stmt = "END REPEAT";

                        _pInserter.BeginEndOfRowText();
                    }

                    // need this for a Look Ahead opened in a repeat end tag
                    if (_fieldLevels.Count <= 0)
                    {
                        // Stack.Pop throws on an empty stack, so a placeholder level is pushed
                        // when an end tag arrives with nothing open.
                        _fieldLevels.Push(new FieldLevel(fieldType, bUnpairedRpt, cmts));
                    }

                    if (_pOpts.GetEncloseLabelsInMarkers())
                    {
                        szBeg = _pOpts.GetBeginText(fieldType);
                    }

                    szEnd = _pOpts.GetEndText(fieldType);

                    if (_pOpts.GetUseDevCmtsForTextBlocks() && _pOpts.GetLabelEndOfField())
                    {
                        if (!string.IsNullOrEmpty(cmts))
                        {
                            szDesc = cmts;
                        }
                        else if (!string.IsNullOrEmpty(GetTopCompoundStmtCmts()))
                        {
                            szDesc = GetTopCompoundStmtCmts();
                        }
                    }

                    if (!string.IsNullOrEmpty(szDesc) && bShowAttributes)
                    {
                        if (_pOpts.GetEncloseLabelsInMarkers() && !string.IsNullOrEmpty(szDesc))
                        {
                            InsertMarkerText(szBeg, fieldType, bShowAttributes);
                        }

                        InsertLabelText(szDesc, fieldType, true);
                    }
                    else if (!bEscHRT && fieldType  != HDPrettyTplFieldType.SpanFieldType)
                    {
                        // do not include the HD-specific marker in 'PrettyTemplate' when no markup is created
                        pbRemoveHdHrt = true;
                    }

                    // The end marker is written before the pop so it is coloured with the same
                    // level and index as its start marker.
                    InsertMarkerText(szEnd, fieldType, bShowAttributes);

                    if (bShowAttributes && _pOpts.GetAnnotateEnd())
                    {
                        Annotate(fieldType, stmt);
                    }

                    // This pairs with the push in the start part, or with the placeholder push
                    // above. Each end tag pops exactly one level.
                    _fieldLevels.Pop();

                    if ((fieldType == HDPrettyTplFieldType.RepeatFieldType) && (bUnpairedRpt))
                    {
                        _pInserter.EndEndOfRowText();
                    }
                }
            }

            return true;
        }

        public bool GenerateMergeMarkup(string textUpToCmt, string cmts)
        {
            TrimSpace(ref textUpToCmt);
            TrimCmts(ref cmts);

            string szAnnot;
            if (_pOpts.GetUseDevCmtsForAnsFields() &&
                !string.IsNullOrEmpty(cmts))
            {
                szAnnot = cmts;
            }
            else
            {
                szAnnot = textUpToCmt;
            }

            // Insert markup into the file
            // --------------------------------------------------
            if (!string.IsNullOrEmpty(szAnnot))
            {
                bool bAttributes =
                    _pOpts.GetProcessField(HDPrettyTplFieldType.VarFieldType);

                InsertMarkerText(
                    _pOpts.GetBeginText(HDPrettyTplFieldType.VarFieldType),
                    HDPrettyTplFieldType.VarFieldType, bAttributes);

                InsertLabelText(szAnnot,
                    HDPrettyTplFieldType.VarFieldType, bAttributes);

                InsertMarkerText(
                    _pOpts.GetEndText(HDPrettyTplFieldType.VarFieldType),
                    HDPrettyTplFieldType.VarFieldType, bAttributes);
            }

            return true;
        }

        /*--------------------------------------------------------
            Function:	GetTopCompoundStmtIndex().

            Description:	Just what the function names says, gets the
                top index, which is a sequential number assigned to 
                a function as it is encountered in the assembly.

            Return Value:	The index of the statement currently on
                top of the stack, 0 if the stack is empty.

            Parameters:		None.

        --------------------------------------------------------*/
        private int GetTopCompoundStmtIndex()
        {
            if (_fieldLevels.Count == 0)
            {
                return 0;
            }

            return _fieldLevels.Peek()._nNdx;
        }

        /*--------------------------------------------------------
            Function:	SetTopCompoundStmtIndex().

            Description:	Just what the function names says.

            Return Value:	Nothing

            Parameters:		nNdx index to place on top of the stack.

        --------------------------------------------------------*/
        private void  SetTopCompoundStmtIndex(int nNdx)
        {
            if (_fieldLevels.Count == 0)
            {
                return;
            }

             _fieldLevels.Peek()._nNdx = nNdx;
        }

        /*--------------------------------------------------------
            Function:	GetTopCompoundStmtCmts().

            Description:	Just what the function names says, gets the
                comments for the field currently on the top of the stack.

            Return Value:	The comments for the field on top of the stack.
                Empty string if there are none.

            Parameters:		None.

        --------------------------------------------------------*/
        private string GetTopCompoundStmtCmts()
        {
            if (_fieldLevels.Count == 0)
            {
                return string.Empty;
            }

            return _fieldLevels.Peek()._cmts;
        }

        /*--------------------------------------------------------
            Function:	GetCompoundStmtDepth().

            Description:	Just what the funcion name says, gets the
                current depth of a compound statement.

            Return Value:	The current depth of the compound statement.

            Parameters:		None.

        --------------------------------------------------------*/
        private int GetCompoundStmtDepth()
        {
            return _fieldLevels.Count;
        }

        /*--------------------------------------------------------
            Function:	GetFieldColors().

            Description:	Gets the correct colors for assembler output based
                on the Colorization type.

            Return Value:	No return value.

            Parameters:		fieldType	The markup type
                pClrFgnd	Foreground color.
                pClrBgnd	Background color.

        --------------------------------------------------------*/
        private void GetFieldColors(
            HDPrettyTplFieldType fieldType,
            out Color pClrFgnd,
            out Color pClrBgnd)
        {
            // Only compound fields follow the sequential or nested schemes. Variables and inserts
            // always use their per-type colour.
            HDClrScheme ClrScheme = _pOpts.GetClrScheme();

            if (fieldType != HDPrettyTplFieldType.ConditionFieldType &&
                fieldType != HDPrettyTplFieldType.RepeatFieldType &&
                fieldType != HDPrettyTplFieldType.SpanFieldType &&
                fieldType != HDPrettyTplFieldType.AlternateFieldType)
            {
                ClrScheme = HDClrScheme.RegularClrScheme;
            }

            switch (ClrScheme)
            {
                case HDClrScheme.RegularClrScheme:
                    pClrFgnd = _pOpts.GetFieldColor(fieldType);
                    pClrBgnd = _pOpts.GetFieldBColor(fieldType);
                    break;
                case HDClrScheme.SequentialClrScheme:
                    {
                        // In the sequential colorization case, the color is based
                        // on the index (unique sequential number of the compound field)

                        int nNdx = (GetCompoundStmtDepth() > 0) ?
                            GetTopCompoundStmtIndex() : 0;

                        pClrFgnd = _pOpts.GetSeqColor(nNdx);
                        pClrBgnd = _pOpts.GetSeqBColor(nNdx);

                        break;
                    }
                case HDClrScheme.NestedClrScheme:
                {
                    // The depth includes the field's own level, so an outermost field uses nested
                    // colour 1, not 0.
                    int nLevel = GetCompoundStmtDepth();

                    pClrFgnd = _pOpts.GetNestColor(nLevel);
                    pClrBgnd = _pOpts.GetNestBColor(nLevel);

                    break;
                }
                default:
                    pClrFgnd = _pOpts.GetFieldColor(fieldType);
                    pClrBgnd = _pOpts.GetFieldBColor(fieldType);
                    break;
            }
        }

        /// <summary>
        /// This builds the reference text for an annotation. Letters style gives spreadsheet-column
        /// style names in lowercase: 1 is "a", 26 is "z", 27 is "aa" and 28 is "ab". Zero or a
        /// negative number gives an empty string, as does any other style.
        /// </summary>
        private string GetAnnotRefString(int nNdx)
        {
            if (_pOpts.GetAnnotStyle() == HDAnnotStyle.NumbersStyle)
            {
                return nNdx.ToString();
            }

            if (_pOpts.GetAnnotStyle() == HDAnnotStyle.LettersStyle)
            {
                // convert the integer to an Excel style column string
                string szIndex = string.Empty;

                int n2 = nNdx;
                while (n2 > 0)
                {
                    // adjust the value by 1 so A%26==A and Z%26==Z
                    int n = (n2 - 1) % 26;
                    n2 = (n2 - 1) / 26;


                    char c = (char)('a' + n);
                    szIndex = c + szIndex;
                }

                return szIndex;
            }

            return string.Empty;
        }

        /*--------------------------------------------------------
            Function:	Annotate().

            Description:	Annotates the field if requested by the user.

            Return Value:	No return value.

            Parameters:		fieldType	The field data type.
                szAnnot		The annotation text.

        --------------------------------------------------------*/
        private void Annotate(HDPrettyTplFieldType fieldType,  string szAnnot)
        {
            // The reference is split in two. Its first character becomes the footnote reference
            // mark, and the rest follows after the note. For 12, the mark shows "1", the note body
            // starts "12 ", and "2" is written after the note so the text reads "12". The
            // reference must be at least one character long for this split.
            if (_pOpts.GetAnnotateFields())
            {

                int nNdx = GetCompoundStmtDepth() != 0 ? GetTopCompoundStmtIndex() : 0;

                string szRef = GetAnnotRefString(nNdx);

                string szRefHead = szRef.Substring(0, 1);
                szRef = szRef.Substring(1, szRef.Length - 1);

                // Insert the footnote request and the other stuff (start/end label)
                // -------------------------------------------------------

                bool bEndnote =
                    (_pOpts.GetAnnotType() == HDAnnotType.EndnoteType);

                // nFldIndex ties the reference mark to the note body opened below.
                int nFldIndex;
                _pInserter.BeginFootnoteRef(bEndnote, out nFldIndex);

                _pInserter.BeginSuper();

                if (_pOpts.GetColorMarkers())
                {
                    Color clrFgnd;
                    Color clrBgnd;

                    GetFieldColors(fieldType, out clrFgnd, out clrBgnd);

                    _pInserter.BeginFgndColor(clrFgnd.R, clrFgnd.G, clrFgnd.B);
                    _pInserter.BeginBgndColor(clrBgnd.R, clrBgnd.G, clrBgnd.B);
                }

                _pInserter.InsertTxt(szRefHead);

                _pInserter.EndFootnoteRef();

                _pInserter.BeginFootnote(bEndnote, nFldIndex);

                if (_pOpts.GetColorMarkers())
                {
                    Color clrFgnd;
                    Color clrBgnd;

                    GetFieldColors(fieldType, out clrFgnd, out clrBgnd);

                    // Inside the note body the background is reset to the field type's own
                    // background, whatever the colour scheme chose.
                    clrBgnd = _pOpts.GetFieldBColor(fieldType);

                    _pInserter.BeginFgndColor(clrFgnd.R, clrFgnd.G, clrFgnd.B);
                    _pInserter.BeginBgndColor(clrBgnd.R, clrBgnd.G, clrBgnd.B);
                }

                _pInserter.BeginRun();

                _pInserter.BeginSuper();

                _pInserter.InsertTxt(szRefHead);

                _pInserter.InsertTxt(szRef);

                _pInserter.InsertTxt(" ");

                _pInserter.EndRun();

                _pInserter.InsertTxt(szAnnot);

                _pInserter.EndFootnote();

                _pInserter.BeginRun();

                _pInserter.BeginSuper();

                if (_pOpts.GetColorMarkers())
                {
                    Color clrFgnd;
                    Color clrBgnd;

                    GetFieldColors(fieldType, out clrFgnd, out clrBgnd);

                    _pInserter.BeginFgndColor(clrFgnd.R, clrFgnd.G, clrFgnd.B);
                    _pInserter.BeginBgndColor(clrBgnd.R, clrBgnd.G, clrBgnd.B);
                }
                _pInserter.InsertTxt(szRef);

                _pInserter.EndRun();
            }
        }

        /// <summary>
        /// Each marker goes in a run of its own. With attributes off, only the plain text is
        /// written.
        /// </summary>
        private void InsertMarkerText(string szMkr,  HDPrettyTplFieldType fieldType, bool bShowAttributes)
        {
            _pInserter.BeginRun();

            if (bShowAttributes)
            {
                if (_pOpts.GetBoldMarkers())
                {
                    _pInserter.BeginBold();
                }

                if (_pOpts.GetItalicMarkers())
                {
                    _pInserter.BeginItalic();
                }

                if (_pOpts.GetColorMarkers())
                {
                    Color clrFgnd;
                    Color clrBgnd;

                    GetFieldColors(fieldType, out clrFgnd, out clrBgnd);

                    _pInserter.BeginFgndColor(clrFgnd.R, clrFgnd.G, clrFgnd.B);
                    _pInserter.BeginBgndColor(clrBgnd.R, clrBgnd.G, clrBgnd.B);
                }
            }

            _pInserter.InsertTxt(szMkr);

            _pInserter.EndRun();
        }

        /// <summary>
        /// This matches InsertMarkerText, except that the label style options apply.
        /// </summary>
        private void InsertLabelText(string szLabel, HDPrettyTplFieldType fieldType, bool bShowAttributes)
        {
            _pInserter.BeginRun();

            if (bShowAttributes)
            {
                if (_pOpts.GetBoldLabels())
                {
                    _pInserter.BeginBold();
                }

                if (_pOpts.GetItalicLabels())
                {
                    _pInserter.BeginItalic();
                }

                if (_pOpts.GetColorLabels())
                {
                    Color clrFgnd;
                    Color clrBgnd;

                    GetFieldColors(fieldType, out clrFgnd, out clrBgnd);

                    _pInserter.BeginFgndColor(clrFgnd.R, clrFgnd.G, clrFgnd.B);
                    _pInserter.BeginBgndColor(clrBgnd.R, clrBgnd.G, clrBgnd.B);
                }
            }

            _pInserter.InsertTxt(szLabel);

            _pInserter.EndRun();
        }

        /// <summary>
        /// pCmts must not be null. A leading "//" is removed and then whitespace is trimmed. A
        /// string shorter than two characters is returned unchanged, without trimming.
        /// </summary>
        private void TrimCmts(ref string pCmts)
        {
            if (pCmts.Length >= 2)
            {
                // strip off the initial // chars
                if (pCmts[0] == '/' && pCmts[1] == '/')
                {
                    pCmts = pCmts.Substring(2, pCmts.Length - 2);
                }

                TrimSpace(ref pCmts);
            }
        }

        /// <summary>
        /// pStr must not be null.
        /// </summary>
        private void TrimSpace(ref string pStr)
        {
            pStr = pStr.Trim();
        }


        // Type
        public enum FieldPart
        {
            start, end, standalone
        }

        // Data
        private PrettyTplOpt _pOpts;
        private ITextInserter _pInserter;  // Pointer to the text inserter interface
        private ITextMarkupBuilder _pTextMarkupBuilder;

        private int _nNdx;              // to keep track of the top stmt index
        /// <summary>
        /// This holds the open compound fields with the innermost on top. Its count is the depth
        /// used for nested colours.
        /// </summary>
        private readonly Stack<FieldLevel> _fieldLevels = new Stack<FieldLevel>();

        private bool _bUseUnansText;


    }; // MarkupGenerator Class


}
