using DocumentFormat.OpenXml;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Logging;
using System.Collections.Generic;
using System.Text;
using System;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc.OpenXml
{

	/// <summary>
	/// Adapts the tree walk of DocxReader into callbacks on an ICSMarkupToHDTplParser, and edits
	/// the same tree in place through Insert, Delete and DeleteToEnd. _curPos follows the walk;
	/// edits use it as the cursor.
	/// </summary>
	public class DocxModelToHdTplFormProc : DocxReader
	{
        ICSMarkupToHDTplParser  _parser;
        int     _tblDepth;
        int     _row;
        int     _col;
        int     _cellDepth;
        int     _cellParaCnt;
        string  _error = "";

        DocxModelToHdTplFormProcMkr         _curPos;
        DocxModelToHdTplFormProcMkr         _charPos;

        /// <summary>
        /// public constructor
        /// </summary>
        /// <param name="parser">
        /// object that implements interface ICSMarkupToHDTplParser
        /// </param>
		public DocxModelToHdTplFormProc(ICSMarkupToHDTplParser parser)
		{
            _parser = parser;
            _curPos = new DocxModelToHdTplFormProcMkr();
            _charPos = new DocxModelToHdTplFormProcMkr();
        }

        /// <summary>
        /// Overridden method from DocxReader class.
        /// </summary>
        /// <returns>
        /// true == success
        /// false == documenter aborted
        /// </returns>
        public override bool    Read()
        {
            // Counters are reset on every Read, so the same instance can be read again.
            _tblDepth = 
                _row = 
                _col =
                _cellDepth =
                _cellParaCnt = 0;

            // If the parser refuses to begin, Read returns false without calling OnEndParse.
            if (!_parser.OnBeginParse())
            {
                return false;
            }

            DocumentFormat.OpenXml.Wordprocessing.DocumentVariables   docDefVars = null;
            // A document without a settings part has no variables. Only the first DocumentVariables
            // element is used.
            var settingsPart = m_doc.MainDocumentPart.DocumentSettingsPart;
            if (settingsPart != null)
            foreach (var child in settingsPart.Settings)
            {
                if (child is DocumentFormat.OpenXml.Wordprocessing.DocumentVariables)
                {
                    docDefVars = (DocumentFormat.OpenXml.Wordprocessing.DocumentVariables)child;
                    break;
                }
            }

            if (docDefVars != null)
            {
                List<DocumentFormat.OpenXml.Wordprocessing.DocumentVariable>  defVars = new List<DocumentFormat.OpenXml.Wordprocessing.DocumentVariable>();

                // Doc vars are at the beginning of the text - start it at zero
                _curPos.TxtOffset = 0;

                // Variables are copied to a list first, so a callback can delete a variable
                // through Delete without changing the collection during the loop.
                foreach (DocumentFormat.OpenXml.Wordprocessing.DocumentVariable defVar in docDefVars.Elements<DocumentFormat.OpenXml.Wordprocessing.DocumentVariable>()) 
                {
                    defVars.Add(defVar);
                }

                foreach (DocumentFormat.OpenXml.Wordprocessing.DocumentVariable defVar in defVars)
                {
                    _curPos.Node = defVar;
                    if (!_parser.OnDocVar(defVar.Name, defVar.Val))
                    {
                        // An abort during the variable pass returns without calling OnEndParse,
                        // unlike an abort during the body walk.
                        return false;
                    }
                }
                // The cursor is cleared, so it no longer points at a variable once the body walk
                // starts.
                _curPos.Clear();
            }

            bool    bRet = base.Read();

            // OnEndParse is called whether or not the body walk succeeded.
            _parser.OnEndParse();

            return bRet;
        }

        /// <summary>
        /// Fills in the contents of the mkr parameter based upon the current
        /// tree walking position.  Useful for navigating through the XML tree
        /// in a calling app.
        /// </summary>
        /// <param name="mkr">
        /// container to fill
        /// </param>
        public void GetPos(DocxModelToHdTplFormProcMkr mkr)
        {
	        mkr.Duplicate(_curPos);
        }

        /// <summary>
        /// Called by the parser when a text character is found.
        /// </summary>
        /// <param name="ch">
        /// character
        /// </param>
        /// <returns>
        /// </returns>
        protected override bool OnChar(char ch)
        {
            // The position before the character is saved, so GetCharPos can report it while the
            // parser runs. It is cleared afterwards, so outside OnChar GetCharPos returns an empty
            // marker.
            _charPos.Duplicate(_curPos);
	        _curPos.TxtOffset++;
            // The second argument tells the parser whether the character is inside a table at any
            // depth.
            bool    bRet = _parser.OnChar(ch, (_tblDepth > 0));
            _charPos.Clear();
	        return bRet;
        }

        /// <summary>
        /// Notifier that a table encapsulation has been traversed
        /// *** This recursive invocation.  If you have a table within a table, this will be called twice * before encountering the first OnEndTable. ***
        /// </summary>
        /// 
        /// <returns>
        /// false == failure
        /// </returns>
        protected override bool OnBeginTable()
        {
            // Rows are numbered only for the outermost table. A nested table's rows leave the
            // outer row count unchanged.
            if (_tblDepth == 0)
                _row = 0;
            _tblDepth++;
            return true;
        }

        /// <summary>
        /// Notifier that a table encapsulation has ended
        /// </summary>
        /// <returns>
        /// false == failure
        /// </returns>
        protected override bool OnEndTable()
        {
            _tblDepth--;
            return true;
        }

        /// <summary>
        /// Notifier that a row encapsulation has been traversed
        /// </summary>
        /// <returns>
        /// false == failure
        /// </returns>
        protected override bool OnBeginRow()
        {
            // Only top-level rows and cells are reported. A nested table's cells belong to the
            // enclosing outer cell.
            if (_tblDepth == 1)
                _col = 0;
            return true;
        }

        /// <summary>
        /// Notifier that a row encapsulation has ended
        /// </summary>
        /// <returns>
        /// false == failure
        /// </returns>
        protected override bool OnEndRow()
        {
            if (_tblDepth == 1)
            {
                // The column is set to -1 between rows. It is reset to 0 at the next top-level
                // row.
                _col = -1;
                // The row index is reported before it is incremented, so rows are numbered from 0.
                _parser.OnTableRow(_row++);
            }
            return true;
        }

        /// <summary>
        /// Notifier that a cell encapsulation has traversed
        /// </summary>
        /// <returns>
        /// false == failure
        /// </returns>
        protected override bool OnBeginCell()
        {
            return true;
        }
        
        /// <summary>
        /// Notifier that a cell encapsulation has ended
        /// </summary>
        /// <returns>
        /// false == failure
        /// </returns>
        protected override bool OnEndCell()
        {
            if (_tblDepth == 1)
            {
                // Cells are reported with 0-based column and row numbers, and the column is
                // advanced after the call.
                return _parser.OnCell((uint)_col++, (uint)_row);
            }
            return true;
        }

        /// <summary>
        /// Walks the tree below root, tracking table cells and reporting
        /// paragraph marks and line breaks to the parser
        /// </summary>
        /// <param name="root">
        /// node to walk
        /// </param>
        /// <param name="afterRoot">
        /// passed on to the base tree walker
        /// </param>
        protected override bool VisitTree(OpenXmlElement root, ref OpenXmlElement afterRoot)
        {
	        // Each visited node becomes the cursor with offset 0. OnChar then advances the offset
	        // within the current text node.
	        _curPos.Node = root;
	        _curPos.TxtOffset = 0;

	        bool        bRet = false;
            if (root is DocumentFormat.OpenXml.Wordprocessing.TableCell)
            {
                // Only the outermost cell resets the paragraph count. A nested cell keeps counting
                // within the outer cell, so the outer cell's first paragraph is still the only one
                // without a break.
                _cellDepth++;
		        if (_cellDepth == 1)
			        _cellParaCnt = 0;
            }

            // Break reporting runs after the subtree, so a paragraph mark follows that paragraph's
            // characters.
            bRet = base.VisitTree(root, ref afterRoot);

            // Now, do the stuff after the tree walk

            if (root is DocumentFormat.OpenXml.Wordprocessing.Paragraph)
            {
                // In a table cell, the first paragraph generates no break;
                // every following paragraph does
		        if (_cellDepth == 0 || _cellParaCnt > 0)
		        {
			        if (!_parser.OnBreak(BreakType.ParagraphMark, _tblDepth > 0))
				        return false;
		        }
		        _cellParaCnt++;
            }
            else if (root is DocumentFormat.OpenXml.Wordprocessing.Break)
            {
                DocumentFormat.OpenXml.Wordprocessing.Break breakElement = (DocumentFormat.OpenXml.Wordprocessing.Break)root;
                // A break with no type is a text-wrapping break by default. Page and column breaks
                // are not reported.
                if (breakElement.Type == null || breakElement.Type == DocumentFormat.OpenXml.Wordprocessing.BreakValues.TextWrapping)
                {
			        if (!_parser.OnBreak(BreakType.LineBreak, _tblDepth > 0))
				        return false;
                }
            }

            // The depth is decremented after the paragraph handling, so paragraphs inside the cell
            // see the correct depth.
            if (root is DocumentFormat.OpenXml.Wordprocessing.TableCell)
                _cellDepth--;
	        return bRet;
        }

        /// <summary>
        /// EXTENSION TO ICSMarkupTo<whatever>:
        /// Have to save this because OnEndParse has returned or the dispatched wizard is being shown
        /// </summary>
        /// <param name="error"></param>
        public void SetError(string error)
        {
	        _error = error;
        }

        /// <summary>
        /// EXTENSION TO ICSMarkupTo<whatever>:
        /// Have to save this because OnEndParse has returned or the dispatched wizard is being shown
        /// </summary>
        /// <param name="error"></param>
        public void GetError(out string error)
        {
	        error = _error;
        }

        /// <summary>
        /// fills mkr with the offset of caret when OnChar was called.
        /// </summary>
        /// <returns>
        /// true == success
        /// </returns>
        public bool GetCharPos(DocxModelToHdTplFormProcMkr mkr)
        {
	        mkr.Duplicate(_charPos);
	        return true;
        }

        /// <summary>
        /// Insert a text string into the XML tree.  Called during transparent itemization only.
        /// </summary>
        /// <param name="text">
        /// text to insert
        /// </param>
        /// <returns>
        /// true == success
        /// </returns>
        public bool Insert(string text)
        {
	        // Get the current node (type CT_Text) and insert the text into it
	        if (!(_curPos.Node is DocumentFormat.OpenXml.Wordprocessing.Text))
	        {
		        // Need to insert into a text node
		        return false;
	        }

            DocumentFormat.OpenXml.Wordprocessing.Text textNode = (DocumentFormat.OpenXml.Wordprocessing.Text)_curPos.Node;

	        // Get the insertion point and insert the text
	        if (_curPos.TxtOffset > textNode.Text.Length)
	        {
		        return false;
	        }

            string  oldText = textNode.Text;
            StringBuilder   sbTxt = new StringBuilder(oldText.Substring(0, _curPos.TxtOffset));
            sbTxt.Append(text);
            sbTxt.Append(oldText.Substring(_curPos.TxtOffset, oldText.Length - _curPos.TxtOffset));

            DocxUtil.SetNodeText(textNode, sbTxt.ToString());

	        // Move the cursor
	        _curPos.TxtOffset += text.Length;

	        return true;
        }

        /// <summary>
        /// delete text/mark text
        /// </summary>
        /// <param name="mkrDelFrom">
        /// point to delete 'from'
        /// </param>
        /// <returns>
        /// true == success
        /// </returns>
        public bool     Delete(DocxModelToHdTplFormProcMkr mkrDelFrom)
        {
            // Special case document variables - delete the whole node
            if (mkrDelFrom.Node is DocumentFormat.OpenXml.Wordprocessing.DocumentVariable)
            {
                mkrDelFrom.Node.Remove();
                return true;
            }

            // The range runs from mkrDelFrom up to the current walk position, not including it.
            return DeleteInternal(mkrDelFrom, _curPos);
        }

        /// <summary>
        /// delete text/mark text to the end of the object.
        /// This will delete all items until the last node - that node is traversed
        /// recursively from right to left.
        /// </summary>
        /// <param name="mkrDelFrom">
        /// point to delete 'from'
        /// </param>
        /// <returns>
        /// true == success
        /// </returns>
        public bool DeleteToEnd(DocxModelToHdTplFormProcMkr mkrDelFrom)
        {
            DocxModelToHdTplFormProcMkr midPos = new DocxModelToHdTplFormProcMkr();
            midPos.Duplicate(mkrDelFrom);

            DocumentFormat.OpenXml.OpenXmlElement   startNode = mkrDelFrom.Node;
            // This climbs to the ancestor directly under Body, which is the top-level block that
            // contains the start.
            for ( ; (startNode.Parent != null) && !(startNode.Parent is DocumentFormat.OpenXml.Wordprocessing.Body); startNode = startNode.Parent)
            {
            }

            DocumentFormat.OpenXml.OpenXmlElement   end = null;
            if (startNode != null)
            {
                // Everything after that top-level block is removed later. Then the marker goes to
                // its deepest last descendant, so the first delete pass ends at the block's final
                // text.
                end = startNode.NextSibling();

                for (; startNode.LastChild != null; startNode = startNode.LastChild)
                {
                }
            }

            if (startNode != null)
            {
                midPos.Node = startNode;
                // The end offset is the full length of the last text, so that text is cut to its
                // end. A node that is not text uses offset 0.
                midPos.TxtOffset = (startNode is DocumentFormat.OpenXml.Wordprocessing.Text) ? ((DocumentFormat.OpenXml.Wordprocessing.Text)startNode).Text.Length : 0;
                DeleteInternal(mkrDelFrom, midPos);
            }

            if (end != null)
            {
                startNode = end;
                DocumentFormat.OpenXml.OpenXmlElement   next;
                // Trailing blocks are removed up to the body-level SectionProperties, which must
                // remain as the last child of the body.
                for ( ; !(startNode is DocumentFormat.OpenXml.Wordprocessing.SectionProperties) && startNode != null; startNode = next)
                {
                    next = startNode.NextSibling();
                    startNode.Remove();
                }
            }
           
            return true;
        }

        /// <summary>
        /// called by other platform functions.  Delete between startPos and endPos.
        /// Used internally and for cut/paste scenarios
        /// </summary>
        /// <param name="startPos">
        /// mark the beginning of the range 
        /// </param>
        /// <param name="endPos">
        /// mark the end of the range (non-inclusive)
        /// </param>
        /// <returns>
        /// true == success
        /// </returns>
        internal bool   DeleteInternal(DocxModelToHdTplFormProcMkr startPos, DocxModelToHdTplFormProcMkr endPos)
        {
	        if (startPos == null)
		        return false;

	        // Endpoints in the same node delete only text. If that node is not Text, nothing is
	        // removed.
	        if (startPos.Node == endPos.Node)
	        {
		        // Delete the text in one text node
		        if (startPos.Node is DocumentFormat.OpenXml.Wordprocessing.Text)
		        {
                    DocumentFormat.OpenXml.Wordprocessing.Text  nodeText = (DocumentFormat.OpenXml.Wordprocessing.Text)startPos.Node;
                    string          text = nodeText.Text;
                    // The text between the two offsets in the same node is removed. For example,
                    // "abcdef" with offsets 1 and 4 becomes "aef". This requires
                    // startPos.TxtOffset <= endPos.TxtOffset <= length, or Substring throws.
                    DocxUtil.SetNodeText(nodeText, text.Substring(0, startPos.TxtOffset) + text.Substring(endPos.TxtOffset, text.Length - endPos.TxtOffset));
		        }
	        }
	        else
	        {
		        // text in start node gets deleted from [startPos.TxtOffset, end of node)
		        if (startPos.Node is DocumentFormat.OpenXml.Wordprocessing.Text)
		        {
                    DocumentFormat.OpenXml.Wordprocessing.Text  nodeText = (DocumentFormat.OpenXml.Wordprocessing.Text)startPos.Node;
                    string          text = nodeText.Text;
                    int             size = text.Length;
                    DocxUtil.SetNodeText(nodeText, text.Substring(0, startPos.TxtOffset));
		        }

		        // text in last node gets deleted from [0, endPos.TxtOffset)
		        if (endPos.Node is DocumentFormat.OpenXml.Wordprocessing.Text)
		        {
                    DocumentFormat.OpenXml.Wordprocessing.Text  nodeText = (DocumentFormat.OpenXml.Wordprocessing.Text)endPos.Node;
                    string          text = nodeText.Text;
                    int             size = text.Length;
                    DocxUtil.SetNodeText(nodeText, text.Substring(endPos.TxtOffset, size - endPos.TxtOffset));
		        }

		        // Now delete all right siblings (and their children) from start to end
		        Delete(startPos, endPos.Node);
	        }

	        // Set this so parser knows to add a paragraph break when encountering the Delete location in
	        // the itemization
	        endPos.TxtOffset = (startPos.Node == endPos.Node) ? startPos.TxtOffset : 0;
	        return true;
        }

        /// <summary>
        /// Deletes from mkrStart (inclusive) to end (exclusive)
        /// </summary>
        /// <param name="mkrStart">
        /// node to delete start from
        /// </param>
        /// <param name="end">
        /// end node (exclusive)
        /// </param>
        protected void Delete(DocxModelToHdTplFormProcMkr mkrStart, DocumentFormat.OpenXml.OpenXmlElement end)
        {
            DocumentFormat.OpenXml.OpenXmlElement          start = mkrStart.Node;
            List<DocumentFormat.OpenXml.OpenXmlElement>    crossNodes = new List<DocumentFormat.OpenXml.OpenXmlElement>();

            bool    bFoundEnd = false;
            var     nextSibling = start.NextSibling();
            var     parent = start.Parent;
            int     delSize = 0;    // amount of text removed

            // When a block-level node is the start, it is itself deleted as a subtree. If end was
            // not inside it, start is set to null so the paragraph merge below is skipped, since
            // the starting paragraph may no longer be in the tree.
            if (start is DocumentFormat.OpenXml.Wordprocessing.Paragraph || start is DocumentFormat.OpenXml.Wordprocessing.Table || start is DocumentFormat.OpenXml.Wordprocessing.TableRow)
            {
                DeleteTreeToEnd(start, end, out bFoundEnd, ref delSize, crossNodes);
                if (!bFoundEnd)
                {
                    start = null;
                }
            }

            if (!bFoundEnd)
            {
                // Right siblings are deleted at each level, then the walk climbs to the parent's
                // next sibling. This continues until end is reached or the root is passed. The
                // next sibling is read before the delete because DeleteTreeToEnd may remove the
                // sibling.
                for ( ; parent != null && !bFoundEnd; nextSibling = parent.NextSibling(), parent = parent.Parent)
                {
                    for ( ; nextSibling != null && !bFoundEnd; )
                    {
                        var sib = nextSibling;
                        nextSibling = sib.NextSibling();
                        DeleteTreeToEnd(sib, end, out bFoundEnd, ref delSize, crossNodes);
                    }
                }

                // Move the remaining content of the starting paragraph into the
                // following paragraph, or drop the starting paragraph if it is empty
                if (start != null)
                {
			        DocumentFormat.OpenXml.Wordprocessing.Paragraph     p1 = GetParaNode(start);
			        DocumentFormat.OpenXml.Wordprocessing.Paragraph     p2 = GetParaNode(end);
			        // This runs only when the range crossed a paragraph boundary. The surviving
			        // head of the first paragraph is joined with the paragraph that follows it, so
			        // the two halves read as one paragraph.
			        if (p1 != null && p2 != null && p1 != p2)
			        {
				        var     t1 = p1.NextSibling();
				        if (t1 is DocumentFormat.OpenXml.Wordprocessing.Paragraph)
				        {
					        DocumentFormat.OpenXml.OpenXmlElement       moveMe = p1.FirstChild;
					        int         count = 0;
					        // Moved nodes go after the target's paragraph properties, because
					        // those must stay its first child. The count increases with each node,
					        // which keeps the moved nodes in their original order.
					        if (t1.FirstChild is DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties)
					        {
						        count = 1;
					        }

					        for ( ; moveMe != null; )
					        {
						        var     saveNext = moveMe.NextSibling();
						        // The source paragraph's own properties are left behind and
						        // removed along with it. The target keeps its own formatting.
						        if (moveMe is DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties)
						        {
                                    // NOP
						        }
						        else
						        {
							        moveMe.Remove();
							        t1.InsertAt(moveMe, count++);
						        }

						        moveMe = saveNext;
					        }

					        p1.Remove();
				        }
				        else
				        {
					        bool    bOutIsContentContainer;
					        // If there is no following paragraph, the start paragraph is dropped
					        // only when it is empty. It is also kept when it is the sole paragraph
					        // of a table cell, because a cell needs at least one paragraph.
					        if (IsEmptyPara(p1) && !HasDependentParent(p1, out bOutIsContentContainer))
					        {
						        p1.Remove();
					        }
				        }
				        start = null;
			        }
                }
            }

            // Cross-structure nodes need to have their pair completers removed
            if (crossNodes.Count > 0)
            {
                DocumentFormat.OpenXml.OpenXmlElement   one;
                DocumentFormat.OpenXml.OpenXmlElement   two;
                for (int iOne = 0; iOne < crossNodes.Count; iOne++)
                {
                    // Each marker is paired with at most one later partner. Matched pairs are set
                    // to null, because both ends were deleted and neither needs restoring.
                    one = crossNodes[iOne];;
                    for (int iTwo = iOne + 1; iTwo < crossNodes.Count; iTwo++)
                    {
                        two = crossNodes[iTwo];
                        if (two != null && IsCrossStructureMatch(one, two))
                        {
                            crossNodes[iOne] = null;
                            crossNodes[iTwo] = null;
                            break;
                        }
                    }
                }

                DocumentFormat.OpenXml.OpenXmlElement   n;
                // Unpaired start markers are walked from last to first, and each one is prepended
                // at end. The first marker found therefore ends up first. For example, removed
                // starts A then B are restored in the order A, B.
                for (int i = crossNodes.Count - 1; i >= 0; i--)
                {
                    n = crossNodes[i];
                    if (n != null && IsCrossStructureStartNode(n))
                    {
                        crossNodes[i] = null;
                        PrependCrossStructureNodeAt(n, end);
                    }
                }

                // Unpaired end markers are prepended after the start markers in forward order.
                // Each later one goes in front of the earlier ones, so ends come before starts at
                // the insertion point.
                for (int i = 0; i < crossNodes.Count; i++)
                {
                    n = crossNodes[i];
                    if (n != null && !IsCrossStructureStartNode(n))
                    {
                        crossNodes[i] = null;
                        PrependCrossStructureNodeAt(n, end);
                    }
                }
            }
        }

        /// <summary>
        /// Walk the starting node's parent's right siblings, then their descendents.
        /// Delete all nodes until the "end" node is encountered.  If end is never
        /// encountered, nodes will have to be rebuilt as the function unwinds.
        /// </summary>
        /// <param name="root">
        /// root node from which delete starts
        /// </param>
        /// <param name="end">
        /// stop looking here
        /// </param>
        /// <param name="bFoundEnd">
        /// return value, true == found the "end" node
        /// </param>
        /// <param name="delSize">
        /// return value, amount of text removed as a result
        /// </param>
        /// <param name="crossNodes">
        /// returns all cross-structure nodes encountered so that
        /// we can find their pair completer (closing node if we're a
        /// node that starts a contruct or (more likely) an open node
        /// if we're a closing node).
        /// </param>
        protected void DeleteTreeToEnd(DocumentFormat.OpenXml.OpenXmlElement root, DocumentFormat.OpenXml.OpenXmlElement end, out bool bFoundEnd, ref int delSize, List<DocumentFormat.OpenXml.OpenXmlElement> crossNodes)
        {
            if (root == end)
            {
                bFoundEnd = true;
                return;
            }

            bool    bRoot;          // is root a property of the parent element
            var         sib = root.FirstChild;
            var         saveNext = sib;
	        while (sib != null)
            {
                saveNext = sib.NextSibling();

                // Property children are only recursed into when they are content containers, and
                // HasDependentParent reports every property element as not one. So property
                // elements are skipped, and cells and the last paragraph of a cell are never
                // descended.
                if ((HasDependentParent(sib, out bRoot) == false) || bRoot)
                {
                    DeleteTreeToEnd(sib, end, out bFoundEnd, ref delSize, crossNodes);
			        if (bFoundEnd)
			        {
				        return;
			        }
                }

                sib = saveNext;
	        }

	        // A table row is removed whole once its children are walked, even if cells remain.
	        // Pruning a row piecewise could leave a row without cells.
	        if (root is DocumentFormat.OpenXml.Wordprocessing.TableRow)
	        {
		        // Avoid destroying odd structure
		        root.Remove();
	        }
	        else
	        {
		        sib = root.FirstChild;
                // This skips leading children that the parent depends on, unless they hold
                // content. If only such children remain, sib ends up null and the node counts as
                // empty enough to remove.
                while (sib != null && HasDependentParent(sib, out bRoot) && (!bRoot || !ContainsEntityContent(sib)))
                {
                    sib = sib.NextSibling();
                }

                if (sib == null)
                {
                    // A node that its parent depends on, such as a cell or the last paragraph of a
                    // cell, is kept in place even when its content is gone.
                    if (!HasDependentParent(root, out bRoot))
                    {
                        // Ensure break doesn't have a dependent property
                        // Ensure we're not a root.  If root, there's a complimentary
                        // element above us that will be deleted as a child.

                        // Still more parents.  Delete this node since it's a nil operation
                        // At the same time, get the size of the text being removed and remove
                        // all nodes between the current node and the *next parent with a
                        // sibling*.
                        if (root is DocumentFormat.OpenXml.Wordprocessing.Text)
                        {
                            delSize += ((DocumentFormat.OpenXml.Wordprocessing.Text)root).Text.Length;
                        }

                        if (root is DocumentFormat.OpenXml.Wordprocessing.Paragraph)
                        {
                            // By removing the paragraph, we will remove the section info
                            DocumentFormat.OpenXml.Wordprocessing.Paragraph   p = (DocumentFormat.OpenXml.Wordprocessing.Paragraph)root;
                            if (p.ParagraphProperties != null && p.ParagraphProperties.SectionProperties != null)
                            {
                                // Don't see anything to do with this other than to clone it
                                p.ParagraphProperties.SectionProperties.CloneNode(true);
                            }
                        }
                        root.Remove();
                    }

                    // A removed bookmark or range marker is recorded so that Delete can restore
                    // its partner if that partner survives outside the range.
                    if (crossNodes != null && IsCrossStructureNode(root))
                    {
                        crossNodes.Add(root);
                    }
                }
	        }
	        // Reaching here means end was not found anywhere under root, so the walk must continue
	        // with the next sibling.
	        bFoundEnd = false;
        }

        /// <summary>
        /// Does the parent of the passed node have a dependency on it?
        /// </summary>
        /// <param name="childNode">
        /// Child component to examine
        /// </param>
        /// <param name="bIsContentContainer">
        /// Return value, false when the node is a property element of its parent
        /// </param>
        /// <returns>
        /// </returns>
        protected bool HasDependentParent(DocumentFormat.OpenXml.OpenXmlElement childNode, out bool bIsContentContainer)
        {
            bIsContentContainer = true;
            // Property elements must stay with their parent, and they report no content container.
            if (DocxModelToHdTplFormProc.IsChildPropOfParent(childNode))
            {
                bIsContentContainer = false;
                return true;

            }

            // A cell is never reported as independent, so deletes never remove cells one by one;
            // only whole rows go.
            if (childNode is DocumentFormat.OpenXml.Wordprocessing.TableCell)
            {
                return true;
            }

            if (childNode is DocumentFormat.OpenXml.Wordprocessing.Paragraph)
            {
                // If this is the only para in the cell, return true
                // Get paragraph
                var     cellNode = childNode.Parent;
                if (cellNode != null && (cellNode is DocumentFormat.OpenXml.Wordprocessing.TableCell))
                {
                    // A paragraph in a cell is dependent only when it is the cell's last
                    // paragraph, because the cell must keep at least one.
                    for (var sib = cellNode.FirstChild; sib != null; sib = sib.NextSibling())
                    {
                        if (sib != childNode && (sib is DocumentFormat.OpenXml.Wordprocessing.Paragraph))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Is the node one of the property elements of its parent
        /// (paragraph, run, table, table row, table grid or table cell properties)?
        /// </summary>
        /// <param name="node">
        /// node to check
        /// </param>
        /// <returns>
        /// true == it's a child properties node
        /// </returns>
        internal static bool IsChildPropOfParent(DocumentFormat.OpenXml.OpenXmlElement node)
        {
            return
                (node is DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties) || 
                (node is DocumentFormat.OpenXml.Wordprocessing.RunProperties) || 
                (node is DocumentFormat.OpenXml.Wordprocessing.TableProperties) || 
                (node is DocumentFormat.OpenXml.Wordprocessing.TableRowProperties) || 
                (node is DocumentFormat.OpenXml.Wordprocessing.TableGrid) || 
                (node is DocumentFormat.OpenXml.Wordprocessing.TableCellProperties);
        }

        /// <summary>
        /// is there *any* content in this node
        /// </summary>
        /// <param name="node">
        /// node to check content of
        /// </param>
        /// <returns>
        /// true == yes, content found
        /// </returns>
        protected bool ContainsEntityContent(DocumentFormat.OpenXml.OpenXmlElement node)
        {
            if (DocxModelToHdTplFormProc.IsChildPropOfParent(node))
            {
                return false;
            }

            if (node is DocumentFormat.OpenXml.Wordprocessing.Text)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.Text)node).Text.Length > 0;
            }

            // Inside a run, any child other than text or run properties counts as content, so a
            // run holding only a break or a tab is not empty. Text counts only if its length is
            // above 0. The loop assumes the run has at least one child.
            if (node is DocumentFormat.OpenXml.Wordprocessing.Run)
            {
                var child = node.FirstChild;
                do
                {
                    if (child is DocumentFormat.OpenXml.Wordprocessing.Text)
                    {
                        if (((DocumentFormat.OpenXml.Wordprocessing.Text)child).Text.Length > 0)
                            return true;
                    }
                    else if (!(child is DocumentFormat.OpenXml.Wordprocessing.RunProperties))
                    {
                        return true;
                    }
                    child = child.NextSibling();
                } while (child != null);
            }

            // For other nodes, content is found recursively in any child.
            for (var child = node.FirstChild; child != null; child = child.NextSibling())
            {
                if (ContainsEntityContent(child))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the Paragraph that encapsulates the passed node.  The node can
        /// be the Paragraph node
        /// </summary>
        /// <param name="node">
        /// start here
        /// </param>
        /// <returns>
        /// Paragraph found
        /// </returns>
        protected DocumentFormat.OpenXml.Wordprocessing.Paragraph GetParaNode(DocumentFormat.OpenXml.OpenXmlElement node)
        {
            for ( ; node != null; node = node.Parent)
            {
                if (node is DocumentFormat.OpenXml.Wordprocessing.Paragraph)
                {
                    break;
                }
            }
            return (DocumentFormat.OpenXml.Wordprocessing.Paragraph)node;
        }

        /// <summary>
        /// Gets the child element of this paragraph and determines that it's an empty
        /// paragraph or not.
        /// </summary>
        /// <param name="para">
        /// paragraph to inspect
        /// </param>
        /// <returns>
        /// true == is an empty paragraph
        /// </returns>
        protected bool IsEmptyPara(DocumentFormat.OpenXml.Wordprocessing.Paragraph para)
        {
	        return !ContainsEntityContent(para);
        }

        /// <summary>
        /// Determines whether a node is a starter/closer node of some cross-
        /// structure grouping of XML elements
        /// </summary>
        /// <param name="node">
        /// node to look into
        /// </param>
        /// <returns>
        /// true == is a cross-structure node
        /// </returns>
        protected static bool IsCrossStructureNode(DocumentFormat.OpenXml.OpenXmlElement node)
        {
            return (node is DocumentFormat.OpenXml.Wordprocessing.BookmarkStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.BookmarkEnd) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CommentRangeStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CommentRangeEnd) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlDelRangeStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlDelRangeEnd) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlInsRangeStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlInsRangeEnd) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveFromRangeStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveFromRangeEnd) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveToRangeStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveToRangeEnd) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.MoveFromRangeStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.MoveFromRangeEnd) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.PermStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.PermEnd);
        }

        /// <summary>
        /// Determines if a cross-structure node is a "start" node
        /// </summary>
        /// <param name="node">
        /// node to check
        /// </param>
        /// <returns>
        /// true == it's a start node
        /// </returns>
        protected static bool IsCrossStructureStartNode(DocumentFormat.OpenXml.OpenXmlElement node)
        {
            return (node is DocumentFormat.OpenXml.Wordprocessing.BookmarkStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CommentRangeStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlDelRangeStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlInsRangeStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveFromRangeStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveToRangeStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.MoveFromRangeStart) ||
                    (node is DocumentFormat.OpenXml.Wordprocessing.PermStart);
        }

        /// <summary>
        /// Determines if the two nodes are matching children of the same parent.  Ids as well as array ordering can
        /// be taken into consideration
        /// </summary>
        /// <param name="left">
        /// left node to compare
        /// </param>
        /// <param name="right">
        /// right node to compare
        /// </param>
        /// <returns>
        /// true == they're matching
        /// </returns>
        protected static bool IsCrossStructureMatch(DocumentFormat.OpenXml.OpenXmlElement left, DocumentFormat.OpenXml.OpenXmlElement right)
        {
            if (left is DocumentFormat.OpenXml.Wordprocessing.BookmarkStart && right is DocumentFormat.OpenXml.Wordprocessing.BookmarkEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.BookmarkStart)left).Id == ((DocumentFormat.OpenXml.Wordprocessing.BookmarkEnd)right).Id;
            }
            else if (right is DocumentFormat.OpenXml.Wordprocessing.BookmarkStart && left is DocumentFormat.OpenXml.Wordprocessing.BookmarkEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.BookmarkStart)right).Id == ((DocumentFormat.OpenXml.Wordprocessing.BookmarkEnd)left).Id;
            }
            else if (left is DocumentFormat.OpenXml.Wordprocessing.CommentRangeStart && right is DocumentFormat.OpenXml.Wordprocessing.CommentRangeEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.CommentRangeStart)left).Id == ((DocumentFormat.OpenXml.Wordprocessing.CommentRangeEnd)right).Id;
            }
            else if (right is DocumentFormat.OpenXml.Wordprocessing.CommentRangeStart && left is DocumentFormat.OpenXml.Wordprocessing.CommentRangeEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.CommentRangeStart)right).Id == ((DocumentFormat.OpenXml.Wordprocessing.CommentRangeEnd)left).Id;
            }
            else if (left is DocumentFormat.OpenXml.Wordprocessing.CustomXmlDelRangeStart && right is DocumentFormat.OpenXml.Wordprocessing.CustomXmlDelRangeEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlDelRangeStart)left).Id == ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlDelRangeEnd)right).Id;
            }
            else if (right is DocumentFormat.OpenXml.Wordprocessing.CustomXmlDelRangeStart && left is DocumentFormat.OpenXml.Wordprocessing.CustomXmlDelRangeEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlDelRangeStart)right).Id == ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlDelRangeEnd)left).Id;
            }
            else if (left is DocumentFormat.OpenXml.Wordprocessing.CustomXmlInsRangeStart && right is DocumentFormat.OpenXml.Wordprocessing.CustomXmlInsRangeEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlInsRangeStart)left).Id == ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlInsRangeEnd)right).Id;
            }
            else if (right is DocumentFormat.OpenXml.Wordprocessing.CustomXmlInsRangeStart && left is DocumentFormat.OpenXml.Wordprocessing.CustomXmlInsRangeEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlInsRangeStart)right).Id == ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlInsRangeEnd)left).Id;
            }
            else if (left is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveFromRangeStart && right is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveFromRangeEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveFromRangeStart)left).Id == ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveFromRangeEnd)right).Id;
            }
            else if (right is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveFromRangeStart && left is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveFromRangeEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveFromRangeStart)right).Id == ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveFromRangeEnd)left).Id;
            }
            else if (left is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveToRangeStart && right is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveToRangeEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveToRangeStart)left).Id == ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveToRangeEnd)right).Id;
            }
            else if (right is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveToRangeStart && left is DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveToRangeEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveToRangeStart)right).Id == ((DocumentFormat.OpenXml.Wordprocessing.CustomXmlMoveToRangeEnd)left).Id;
            }
            else if (left is DocumentFormat.OpenXml.Wordprocessing.MoveFromRangeStart && right is DocumentFormat.OpenXml.Wordprocessing.MoveFromRangeEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.MoveFromRangeStart)left).Id == ((DocumentFormat.OpenXml.Wordprocessing.MoveFromRangeEnd)right).Id;
            }
            else if (right is DocumentFormat.OpenXml.Wordprocessing.MoveFromRangeStart && left is DocumentFormat.OpenXml.Wordprocessing.MoveFromRangeEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.MoveFromRangeStart)right).Id == ((DocumentFormat.OpenXml.Wordprocessing.MoveFromRangeEnd)left).Id;
            }
            else if (left is DocumentFormat.OpenXml.Wordprocessing.PermStart && right is DocumentFormat.OpenXml.Wordprocessing.PermEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.PermStart)left).Id == ((DocumentFormat.OpenXml.Wordprocessing.PermEnd)right).Id;
            }
            else if (right is DocumentFormat.OpenXml.Wordprocessing.PermStart && left is DocumentFormat.OpenXml.Wordprocessing.PermEnd)
            {
                return ((DocumentFormat.OpenXml.Wordprocessing.PermStart)right).Id == ((DocumentFormat.OpenXml.Wordprocessing.PermEnd)left).Id;
            }
            return false;
        }

        /// <summary>
        /// Inserts a new element at the passed node in the appropriate location.  Cross structure nodes
        /// belong in some special locations to remain valid
        /// </summary>
        /// <param name="newElement">
        /// Element to insert
        /// </param>
        /// <param name="at">
        /// Insert new element at this location
        /// </param>
        protected void PrependCrossStructureNodeAt(DocumentFormat.OpenXml.OpenXmlElement newElement, DocumentFormat.OpenXml.OpenXmlElement at)
        {
            // Only Text and Paragraph targets are handled. For any other node the marker is not
            // reinserted, and because it was already removed, it is lost.
            if (at is DocumentFormat.OpenXml.Wordprocessing.Text)
            {
                var     parent = at.Parent;
                if (parent != null)
                {
                    // A marker cannot sit inside a run, so it goes in front of the run that holds
                    // the text node.
                    parent.InsertBeforeSelf(newElement);
                }
            }
            else if (at is DocumentFormat.OpenXml.Wordprocessing.Paragraph)
            {
                // Paragraph properties must stay the first child of a paragraph, so the marker
                // goes after them when they are present and at index 0 otherwise.
                var    at2 = at.FirstChild;
                if (at2 is DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties)
                {
                    at2.InsertAfterSelf(newElement);
                }
                else
                {
                    at.InsertAt(newElement, 0);
                }
            }
        }

    }
}
