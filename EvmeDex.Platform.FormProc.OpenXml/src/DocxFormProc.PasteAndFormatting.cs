using System.Collections.Generic;
using System.Linq;
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using EvmeDex.Platform.Utility;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;
using TableRowProperties = DocumentFormat.OpenXml.Wordprocessing.TableRowProperties;
using TableCellProperties = DocumentFormat.OpenXml.Wordprocessing.TableCellProperties;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;

namespace EvmeDex.Platform.FormProc.OpenXml
{
    public partial class DocxFormProc : DocxBaseFormProc, INotesBroker, IDisposable
    {
        public bool Paste()  // Same as PasteReplace()
        {
            // Do nothing if the Clip Pad is empty.
            if (m_clipPad.IsEmpty())
                return true;
            // If the Current Position in the Form Proc is not a suitable attachment point for the Clip Pad's current content,
            // throw an exception (and assume that some external mechanism has placed the FormProc in a suitable attachment point).
            // After the paste operation is complete, verify that the current position is still a valid attachment point and throw
            // and exception otherwise.
            string sErrMsg;
            if (!IsValidPastePosition(out sErrMsg))
                throw new Exception(sErrMsg);

            OpenXmlElement clipTree = m_clipPad.GetContentCopy();

            // Tables must be treated as a special case.

            if ((clipTree as Table) != null)
                return PasteTableRows(clipTree);

            // Grab the text-level marker for later use:

            MarkerLevels.TextMarkerLevel txtMkr = (MarkerLevels.TextMarkerLevel)m_curPos.TopLevel;

            // Append the word "Copy" to the names of any drawing objects in the clipboard tree.

            AdjustNewTreeDrawingIds(clipTree);

            // If there are any comments in the clipboard tree, replicate those comments (update comment ID's).

            ReplicateTreeComments(clipTree);

            // If we're pasting a clipboard tree with references to HD fields, we need to copy any referenced section props that come before an HD end mkr.
            if (m_curPos.TopLevel.Part is MainDocumentPart)
            {
                // Section properties attached near the first leaf of the clip tree are checked
                // here.
                OpenXmlElement firstLeaf;
                FindFirstLeaf(clipTree, out firstLeaf);
                DocumentFormat.OpenXml.Wordprocessing.SectionProperties leftFragSectPr = GetSectProps(firstLeaf);
                if (leftFragSectPr != null)
                {
                    // Replace the clip's section settings with a copy of those at the current
                    // position. The pasted fragment then keeps the layout of the section it lands
                    // in.
                    leftFragSectPr.RemoveAllChildren();
                    DocumentFormat.OpenXml.Wordprocessing.SectionProperties currentPosSectPr = GetSectProps(m_curPos.TopLevel.Node);
                    if (currentPosSectPr != null)
                        foreach (OpenXmlElement sectPrChild in currentPosSectPr.ChildElements)
                            leftFragSectPr.AppendChild(sectPrChild.CloneNode(true));
                }

                // Point each header or footer reference at a duplicated part, so the pasted copy
                // and the source never share one part.
                foreach (DocumentFormat.OpenXml.Wordprocessing.HeaderFooterReferenceType hdrFtrRef in clipTree.Descendants<DocumentFormat.OpenXml.Wordprocessing.HeaderFooterReferenceType>())
                    hdrFtrRef.Id = DuplicateHeaderFooter(hdrFtrRef).Id.Value;
                // If the clipboard tree being pasted contains footnote/endnote references, repeat the footnote/endnote contents if necessary.
                foreach (DocumentFormat.OpenXml.Wordprocessing.FootnoteEndnoteReferenceType noteRef in clipTree.Descendants<DocumentFormat.OpenXml.Wordprocessing.FootnoteEndnoteReferenceType>())
                    DuplicateRepeatedNote(noteRef, (MainDocumentPart)m_curPos.TopLevel.Part);
            }

            // Measure the text before any nodes are moved, because the loops below empty clipTree.
            int dstNodeTxtLen = GetTreeTextLen(clipTree);
            OpenXmlElement srcNode = clipTree.FirstChild;
            OpenXmlElement tgtNode = null;
            OpenXmlElement tgtParent = null;
            OpenXmlElement srcNext = null;

            // Unless the first clipboard node is a non-paragraph, paragraph-level entity being pasted at the start of a paragraph,
            // split the tree at the current position and unpack the clipboard tree there.

            if
            (
                !IsParaLevelSiblingEntity(srcNode) ||
                srcNode is Paragraph || !AtStartPara(m_curPos)
            )
            {
                // Split the node containing the marker at the current position into two parts.
                OpenXmlElement txtNode;
                System.Type contTyp = m_clipPad.GetRootType();
                OpenXmlElement limit;
                // Climb from the current node to the nearest ancestor whose type matches the clip
                // pad's root type. That ancestor is the container the split is confined to; limit
                // ends up null if no ancestor matches.
                for (limit = m_curPos.TopLevel.Node; limit != null && limit.GetType() != contTyp; limit = limit.Parent) ;
                // SplitAt splits every level up to and including the root it is given, so the root
                // is the child of limit that holds the marker: limit itself stays whole.
                OpenXmlElement splitRoot = m_curPos.TopLevel.Node;
                while (splitRoot != null && splitRoot.Parent != limit)
                    splitRoot = splitRoot.Parent;
                // A marker at the start of a field or text keeps that node, now the first of the right half.
                OpenXmlElement startNode = m_curPos.TopLevel.AtNodeStart ? m_curPos.TopLevel.Node : null;
                SplitAt(m_curPos, splitRoot, out txtNode);
                txtMkr.Node = startNode ?? txtNode;
                // After the split the marker sits at the start of the right-hand piece, so the
                // offset within the old node is folded into the node offset. For example, a node
                // offset of 10 and a text offset of 3 become 13 and 0.
                txtMkr.SetTxtOffset(txtMkr.NodeTxtOffset + txtMkr.TxtOffset, 0, true);
                m_mkrRepository.UpdateMarkerPos(m_curPos);
                tgtNode = txtNode;
                // Climb to the direct child of limit that holds the split point. That child is the
                // right-hand half of the split, and its previous sibling is the left-hand half.
                while (tgtNode != null && tgtNode.Parent != limit)
                    tgtNode = tgtNode.Parent;
                tgtParent = tgtNode;
                tgtNode = tgtNode.PreviousSibling();
                srcNext = srcNode?.NextSibling();
                // Nothing lies to the left of the split, so the first clip node goes in front of
                // the right half and becomes the anchor for the rest.
                if (tgtNode == null && srcNode != null)
                {
                    srcNode.Remove();
                    tgtParent.InsertBeforeSelf(srcNode);
                    tgtNode = srcNode;
                    srcNode = srcNext;
                    if (srcNode != null)
                        srcNext = srcNode.NextSibling();
                }
                else if (srcNode is Paragraph && tgtNode is Paragraph)
                {
                    // The left half and the first clip node are both paragraphs, so the clip
                    // paragraph's runs are appended to the left half. The left half then takes the
                    // clip paragraph's properties.
                    MergeParagraphs(srcNode as Paragraph, tgtNode as Paragraph);
                    srcNode = srcNext;
                    if (srcNode != null)
                        srcNext = srcNode.NextSibling();
                }
            }
            else
            {
                // Pasting a non-paragraph entity at the start of a paragraph needs no split. The
                // clip goes in just before the paragraph-level sibling that holds the cursor.
                tgtNode = GetParaLevelSiblingEntity(m_curPos.TopLevel.Node);

                // If the node at the curent position is not a valid paste position, throw and exception.

                if (tgtNode == null)
                    throw new Exception("Invalid location for a paste.");

                // Insert the first sibling from the clipboard immediately before the sibling corresponding to the current pos.

                srcNext = srcNode?.NextSibling();
                srcNode.Remove();
                tgtNode.InsertBeforeSelf(srcNode);
                tgtNode = srcNode;
                srcNode = srcNext;
                if (srcNode != null)
                    srcNext = srcNode.NextSibling();
            }

            // Iterate over the rest of the clipboard nodes (i.e., starting from the second node) and drop
            // those nodes immediately after the marked node (while 'marking' each node that's moved).

            while (srcNext != null)
            {
                // Each moved node becomes the new anchor, so the clip order is kept. The loop
                // stops while one node is still in srcNode; that last node is handled separately
                // below.
                srcNode.Remove();
                tgtNode.InsertAfterSelf(srcNode);
                tgtNode = srcNode;
                srcNode = srcNext;
                srcNext = srcNext.NextSibling();
            }

            // Upon completion of the insertion step, tgtNode points to the last inserted node and srcNode
            // holds the last clipboard node (if any).

            // Merge the last paragraph (and paragraph properties) of what has been put into the tree with the next top-level node
            // if the last one put in is a paragraph, the next node is a paragraph, and the next paragraph and the current contain other text
            //It is assumed that for paragraphs we only want to preserve the paragraph properties of the last paragraph inserted.

            tgtNode = tgtNode.NextSibling();
            // The last clip node is a paragraph and is followed by a paragraph, which is the right
            // half of the split. The two are joined so that the paste does not leave an extra
            // paragraph break.
            if (srcNode is Paragraph && tgtNode is Paragraph)
            {
                // Start in front of the right half's first content child, skipping its properties.
                OpenXmlElement movingNode = tgtNode.FirstChild;
                if (movingNode is DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties)
                    movingNode = movingNode.NextSibling();
                while (true)
                {
                    // Children are taken from the end of the source paragraph. Each one is
                    // inserted before the one moved just before it, so the original order is kept.
                    OpenXmlElement lastChild = srcNode.LastChild;

                    if (lastChild == null) break;

                    lastChild.Remove();

                    // The source paragraph's properties are dropped, so the joined paragraph keeps
                    // the right half's properties.
                    if (lastChild is DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties)
                        continue;

                    if (movingNode == null)
                        tgtNode.AppendChild(lastChild);
                    else
                        movingNode.InsertBeforeSelf(lastChild);
                    movingNode = lastChild;
                }
            }
            else if (srcNode != null)
            {
                // The last clip node is not joined with anything, so it goes in front of the node
                // that follows the insertion.
                srcNode.Remove();
                tgtNode.InsertBeforeSelf(srcNode);
            }

            // Update the positions of any markers that come after the clipboard insertion point.

            m_mkrRepository.InsertionUpdate(m_curPos, dstNodeTxtLen, true);

            // Move the cursor passed what was inserted:

            txtMkr.SetTxtOffset(txtMkr.NodeTxtOffset + dstNodeTxtLen, 0, true);

            // Ensure that we're not accidentally inside a field.  Right now this is just a "stop-gap" to keep the IsValidPastePosition check from failing.

            m_bAtField = false;

            // Verify that the cursor is at a valid paste destination before returning.

            if (!IsValidPastePosition(out sErrMsg))
                throw new Exception(sErrMsg);

            return true;
        }

        /// <summary>
        /// Moves all content of srcPara to the end of dstPara. srcPara is left empty. dstPara's
        /// properties are replaced by srcPara's, or removed when srcPara has none.
        /// </summary>
        private void MergeParagraphs(DocumentFormat.OpenXml.Wordprocessing.Paragraph srcPara, DocumentFormat.OpenXml.Wordprocessing.Paragraph dstPara)
        {
            DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties pPr = null;
            for (; ; )
            {
                OpenXmlElement c = srcPara.FirstChild;
                if (c == null)
                    break;
                c.Remove();
                if (c is DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties)
                    pPr = (DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties)c;
                else
                    dstPara.AppendChild(c);
            }
            dstPara.ParagraphProperties = pPr;
        }

        private bool PasteTableRows(OpenXmlElement srcTable)
        {

            // Create a copy of the clipboard tree:

            try
            {
                // A fresh copy is taken from the clip pad, and all later changes are made to that
                // copy.
                OpenXmlElement tbl = m_clipPad.GetContentCopy();

                // Append the word "Copy" to the names of any drawing objects in the clipboard tree.

                AdjustNewTreeDrawingIds(tbl);

                // If there are any comments in the clipboard tree, replicate those comments (update comment ID's).

                ReplicateTreeComments(tbl);

                // If the clipboard tree being pasted contains footnote/endnote references, repeat the footnote/endnote contents if necessary.
                if (m_curPos.TopLevel.Part is MainDocumentPart)
                    foreach (DocumentFormat.OpenXml.Wordprocessing.FootnoteEndnoteReferenceType noteRef in
                        tbl.Descendants<DocumentFormat.OpenXml.Wordprocessing.FootnoteEndnoteReferenceType>())
                        DuplicateRepeatedNote(noteRef, (MainDocumentPart)m_curPos.TopLevel.Part);

                // Measure the text before the rows are moved out of tbl.
                int dstNodeTxtLen = GetTreeTextLen(tbl);
                OpenXmlElement curNode = tbl.FirstChild;

                // If there are existing table rows at the insertion poition, the first piece
                // of what needs to be inserted is the last piece of the last fragment of the last row being pasted.
                // If there are no existing table rows at the current position, but the current position comes after a table,
                // the last piece needs to go before the paragraph marker for last paragraph of the last cell of the last row of
                // the preceding table.

                OpenXmlElement prevSib = m_curPos.TopLevel.Node.Parent.PreviousSibling();
                OpenXmlElement rowSib = this.GetAncestor<TableRow>(m_curPos.TopLevel.Node);
                OpenXmlElement splitNode;
                // The cursor is inside a table row that does not directly follow a table. Split
                // that row's table at the cursor, then merge the first clip row into the row
                // fragment.
                if (rowSib != null && !(prevSib is Table))
                {
                    // This is most likely the common case.  Either this is the case, or the last table row that is
                    // being pasted will have to be inserted before the current node's parent row (i.e., a former row) and become the last insertion node.

                    SplitAt(m_curPos, rowSib.Parent, out splitNode);

                    // If the split results in a property node becoming a sibling, push the cursor one marker to the left.

                    if (IsChildPropOfParent(m_curPos.TopLevel.Node))
                    {
                        // The split left the marker on a property node, so move it up to the node
                        // that owns that property.
                        MarkerLevels.TextMarkerLevel txtMkr = (MarkerLevels.TextMarkerLevel)m_curPos.TopLevel;
                        txtMkr.Node = txtMkr.Node.Parent;
                        txtMkr.SetTxtOffset(txtMkr.NodeTxtOffset, 0, true);
                    }
                    TableRow dstRow = this.GetAncestor<TableRow>(m_curPos.TopLevel.Node);
                    // The destination row takes a copy of the first clip row's properties. If the
                    // clip row has none, the destination row's properties are removed.
                    dstRow.TableRowProperties = ((TableRow)curNode).TableRowProperties != null ? (TableRowProperties)((TableRow)curNode).TableRowProperties.CloneNode(true) : null;
                    DocumentFormat.OpenXml.Wordprocessing.TableCell dstCell = this.GetFirstChildOfType<DocumentFormat.OpenXml.Wordprocessing.TableCell>(dstRow);
                    bool bMerged = false;

                    // If splitting node at the current position yields a node that still belongs to it's parent, push the last node into that node,
                    // otherwise prepend the first node put into the destination node.

                    OpenXmlElement curDstNode = curNode.FirstChild;
                    // New children go after the row properties when there are any, and otherwise
                    // at the front of the row.
                    OpenXmlElement prevDstNode = dstRow.FirstChild;
                    if (!(prevDstNode is TableRowProperties))
                        prevDstNode = null;
                    while (curDstNode != null)
                    {
                        OpenXmlElement tmpDstNode = curDstNode.NextSibling();
                        curDstNode.Remove();
                        if (!IsChildPropOfParent(curDstNode))
                        {
                            if (!bMerged && curDstNode is DocumentFormat.OpenXml.Wordprocessing.TableCell)
                            {
                                // Only the first clip cell is merged into the row's first cell.
                                // The clip's remaining cells are placed after the merged cell.
                                MergeTableCells(curDstNode as DocumentFormat.OpenXml.Wordprocessing.TableCell, dstCell);
                                bMerged = true;
                                prevDstNode = dstCell;
                            }
                            else
                            {
                                if (prevDstNode != null)
                                    prevDstNode.InsertAfterSelf(curDstNode);
                                else
                                    dstRow.PrependChild(curDstNode);
                                prevDstNode = curDstNode;
                            }
                        }
                        curDstNode = tmpDstNode;
                    }

                    // Begin iteration on table row-level clipboard entities:

                    curNode = curNode.NextSibling();
                    // From here on, the clip rows are chained after the row that was just filled.
                    rowSib = dstRow;
                }
                else
                {
                    // This is much less expected; we check to see if the last inserted
                    // node needs to go into the last paragraph of the last cell of the LAST row of the preceding table.

                    Paragraph prevPara = this.GetAncestor<Paragraph>(m_curPos.TopLevel.Node);
                    // The fallback path needs a paragraph directly after a table; without one the
                    // paste is refused.
                    if (prevPara == null)
                        return false;
                    prevSib = prevPara.PreviousSibling();
                    if (!(prevSib is Table))
                        return false;
                    // The clip rows follow the last row of the table before the cursor.
                    rowSib = prevSib.LastChild;
                    splitNode = m_curPos.TopLevel.Node;
                }

                // Iterate over all clipboard top-level nodes inserting them as siblings after row or row fragment entity at (before) the current position.

                while (curNode != null)
                {
                    OpenXmlElement nextNode = curNode.NextSibling();
                    curNode.Remove();
                    // Each inserted row becomes the anchor for the next one, so the clip order is
                    // kept.
                    rowSib.InsertAfterSelf(curNode);
                    rowSib = curNode;
                    curNode = nextNode;
                }

                // Update markers and the position in the current text entity to reflect the insertion.

                m_mkrRepository.InsertionUpdate(m_curPos, dstNodeTxtLen, true);
                if (m_curPos.TopLevel.IsTextLevel())
                {
                    MarkerLevels.TextMarkerLevel txtMkr = (MarkerLevels.TextMarkerLevel)m_curPos.TopLevel;
                    // The marker moves to the node at the split and past the inserted text length.
                    txtMkr.Node = splitNode;
                    txtMkr.SetTxtOffset(txtMkr.NodeTxtOffset + dstNodeTxtLen, 0, true);
                }
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }

        private void MergeTableCells(DocumentFormat.OpenXml.Wordprocessing.TableCell srcCell, DocumentFormat.OpenXml.Wordprocessing.TableCell dstCell)
        {
            // The destination cell takes a copy of the source cell's properties, or loses its own
            // when the source has none.
            dstCell.TableCellProperties = srcCell.TableCellProperties != null ? (TableCellProperties)srcCell.TableCellProperties.CloneNode(true) : null;
            OpenXmlElement movingNode = srcCell.FirstChild;
            OpenXmlElement insNode = dstCell.FirstChild;
            if (!(insNode is TableCellProperties))
                insNode = null;

            // Get the last paragraph in the destination cell.
            Paragraph dstPara = this.GetLastChildOfType<Paragraph>(dstCell);
            bool bMerged = false;

            while (movingNode != null)
            {
                OpenXmlElement tmpMoving = movingNode.NextSibling();
                // The source cell's own property children are skipped, so they stay behind in
                // srcCell.
                if (!IsChildPropOfParent(movingNode))
                {
                    movingNode.Remove();
                    if (!bMerged && movingNode is Paragraph && dstPara != null)
                    {
                        bMerged = true;
                        MergeParagraphs(movingNode as Paragraph, dstPara);
                        insNode = dstPara;
                    }
                    else
                    {
                        if (insNode != null)
                            insNode.InsertAfterSelf(movingNode);
                        else
                            dstCell.AppendChild(movingNode);
                        insNode = movingNode;
                    }
                }
                movingNode = tmpMoving;
            }
        }

        private void DuplicateRepeatedNote(DocumentFormat.OpenXml.Wordprocessing.FootnoteEndnoteReferenceType noteRef, MainDocumentPart mainDocPart)
        {
            if (noteRef is DocumentFormat.OpenXml.Wordprocessing.FootnoteReference)
            {
                // When no note has this ID, FirstOrDefault returns a default pair whose Value is
                // null, and nothing is duplicated.
                KeyValuePair<long, DocumentFormat.OpenXml.Wordprocessing.Footnote> fn = m_footnotes.FirstOrDefault(x => x.Value.Id.Value == noteRef.Id.Value);
                DocumentFormat.OpenXml.Wordprocessing.Footnote oldFoot = fn.Value;
                if (oldFoot == null)
                    return;
                DocumentFormat.OpenXml.Wordprocessing.Footnote newFoot = (DocumentFormat.OpenXml.Wordprocessing.Footnote)oldFoot.CloneNode(true);
                AdjustNewTreeDrawingIds(newFoot);
                // The search for an unused ID starts one above the original ID.
                long newFootId = GetUniqueFootnoteId(m_footnotes, oldFoot.Id + 1);
                newFoot.Id.Value = newFootId;
                // The reference is pointed at the copy, so the pasted reference and the source
                // reference name different notes.
                noteRef.Id = newFootId;
                m_footnotes.Add(newFootId, newFoot);
            }
            else if (noteRef is DocumentFormat.OpenXml.Wordprocessing.EndnoteReference)
            {
                KeyValuePair<long, DocumentFormat.OpenXml.Wordprocessing.Endnote> en = m_endnotes.FirstOrDefault(x => x.Value.Id.Value == noteRef.Id.Value);
                DocumentFormat.OpenXml.Wordprocessing.Endnote oldEnd = en.Value;
                if (oldEnd == null)
                    return;
                DocumentFormat.OpenXml.Wordprocessing.Endnote newEnd = (DocumentFormat.OpenXml.Wordprocessing.Endnote)oldEnd.CloneNode(true);
                AdjustNewTreeDrawingIds(newEnd);
                long newEndId = GetUniqueEndnoteId(m_endnotes, oldEnd.Id + 1);
                newEnd.Id.Value = newEndId;
                noteRef.Id = newEndId;
                m_endnotes.Add(newEndId, newEnd);
            }
        }

        public bool MoveToFieldEnd()
        {
            return UseHD12Fields ? MoveToFieldEnd12() : MoveToFieldEnd11();
        }

        public bool MoveToFieldEnd12()
        {
            try
            {
                if (!m_curPos.TopLevel.IsTextLevel())
                    return false;
                MarkerLevels.TextMarkerLevel textMkr = (MarkerLevels.TextMarkerLevel)m_curPos.TopLevel;
                if (!IsHDField(textMkr.Node))
                    return false;
                // The marker is put at the end of the field node, which leaves the cursor past the
                // field.
                textMkr.SetPosToNodeEnd();
                m_mkrRepository.UpdateMarkerPos(m_curPos);
                m_bAtField = false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool BeginBkmk(string sBkmkName)
        {
            try
            {
                m_curBkmk.Name = sBkmkName;
                // Each new start gets a freshly calculated ID, and EndBkmk reuses that ID.
                m_curBkmk.Id = CalcNewBookmarkId();
                DocumentFormat.OpenXml.Wordprocessing.BookmarkStart bkmk =
                    new DocumentFormat.OpenXml.Wordprocessing.BookmarkStart()
                    {
                        Name = sBkmkName,
                        Id = new StringValue(m_curBkmk.Id)
                    };
                bool bRet = InsertAtRunLevel(m_curPos, bkmk);
                // The ID is recorded after the start has already been inserted. If Add throws, for
                // example on a duplicate key, the start stays in the document and the method
                // returns false.
                m_bookmarkIds.Add(bkmk.Id.Value, null);
                m_mkrRepository.UpdateMarkerPos(m_curPos);
                return bRet;
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }

        public bool EndBkmk()
        {
            try
            {
                // The end element copies the ID before m_curBkmk is cleared; clearing first would
                // lose it.
                DocumentFormat.OpenXml.Wordprocessing.BookmarkEnd bkmkEnd = new DocumentFormat.OpenXml.Wordprocessing.BookmarkEnd() { Id = new StringValue(m_curBkmk.Id) };
                m_curBkmk.Clear();
                bool bRet = InsertAtRunLevel(m_curPos, bkmkEnd);
                m_mkrRepository.UpdateMarkerPos(m_curPos);
                return bRet;
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }

        // Returns true if a field with escaped field indicators in it has been encountered; false otherwise.
        public bool HasEscapedFieldMkr()
        {
            return m_bHasEscapedFieldMkr;
        }

        // Set the text between the «» field delimiters.
        public bool SetFieldText(string text)
        {
            return UseHD12Fields ? SetFieldText12(text) : SetFieldText11(text);
        }

        private bool SetFieldText12(string text)
        {
            try
            {
                if (!(m_curPos.TopLevel.Node is DocumentFormat.OpenXml.Wordprocessing.SdtElement))
                    return false;
                DocumentFormat.OpenXml.Wordprocessing.SdtElement sdt = (DocumentFormat.OpenXml.Wordprocessing.SdtElement)m_curPos.TopLevel.Node;
                return SetFieldText12(sdt, text);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }

        private bool SetFieldText12(DocumentFormat.OpenXml.Wordprocessing.SdtElement sdt, string fieldText)
        {
            DocumentFormat.OpenXml.Wordprocessing.DocPartReference docPartRef = GetDocPartReference(sdt);
            if (docPartRef == null)
                return false;
            // An unchanged value is not recorded again, so m_updatedFieldPlaceholders holds only
            // the text that has actually been changed.
            if (m_fieldPlaceholders[docPartRef.Val] == fieldText)
                // The field placeholder is unchanged; nothing more to do.
                return true;
            m_fieldPlaceholders[docPartRef.Val] = fieldText;
            m_updatedFieldPlaceholders[docPartRef.Val] = fieldText;
            return true;
        }

        private bool SetFieldText11(string text)
        {
            try
            {
                // Check that we are at a text level node.
                if (!m_curPos.TopLevel.IsTextLevel())
                    return false;
                // Check that we're actually inside a text node.
                if (!(m_curPos.TopLevel.Node is DocumentFormat.OpenXml.Wordprocessing.Text))
                    return false;
                MarkerLevels.TextMarkerLevel textMkr = (MarkerLevels.TextMarkerLevel)m_curPos.TopLevel;
                string txt = ((DocumentFormat.OpenXml.Wordprocessing.Text)textMkr.Node).Text; // Cache text as string for speed.
                // An offset outside the current text node means the cursor is not inside field
                // text.
                if (textMkr.TxtOffset < 0 || textMkr.TxtOffset >= txt.Length)
                    return false;
                // Mark a backward looking position:
                DocxFormProcMkr revBeg = new DocxFormProcMkr(m_curPos);
                // Continue reading forward until closing char of field found.
                char c;
                if (!ReadNextChar(ref revBeg, out c))
                    return false;
                DocxFormProcMkr revEnd = new DocxFormProcMkr(revBeg);
                // Read forward until the character code checked here is found or the end is
                // reached. When it is found, the span between the two markers is deleted and
                // replaced by the new text.
                while (!revEnd.TopLevel.AtEnd && c != Util.TEXT_RIGHT_CHEV)
                    if (!ReadNextChar(ref revEnd, out c))
                        return false;
                if (c != Util.TEXT_RIGHT_CHEV)
                    return false;
                if (!Delete(ref revBeg, ref revEnd))
                    return false;
                return Insert(text);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }

        public bool InsertHiddenField(string sField)
        {
            if (UseHD12Fields)
                return false;
            try
            {
                // If the InsertHiddenField call is within a delete operation then we save the hidden field
                // until the delete operation has been completed.
                if (m_inContiguousDelMode)
                {
                    // During a contiguous delete the field is queued rather than inserted, and is
                    // added after the delete has finished.
                    m_hiddenFieldQueue.Enqueue(sField);
                    return true;
                }

                // The hidden field is added to the end of what is already there;

                if (null == Doc)
                  return false;

                if (null == (m_curPos.TopLevel as MarkerLevels.TextMarkerLevel).Node)
                    return false;

                DocxFormProcMkr origCurPos = new DocxFormProcMkr(m_curPos);

                FindLeafPos(m_curPos);
                // If the leaf position is at the end of the document, back up to the last insertion position.
                if (m_curPos.AtEnd)
                    FindLastInsPos(m_curPos);

                if (m_curPos.AtEnd || !m_curPos.TopLevel.IsTextLevel() || null == m_curPos.TopLevel.Node)
                    return false;

                MarkerLevels.TextMarkerLevel txtLvlMkr = (MarkerLevels.TextMarkerLevel)m_curPos.TopLevel;
                DocumentFormat.OpenXml.Wordprocessing.Text nodMain;

                // When the marker is not on a text node, build the missing run and text node so
                // that there is a text node to split.
                if (!(m_curPos.TopLevel.Node is DocumentFormat.OpenXml.Wordprocessing.Text))
                {
                    if (txtLvlMkr.Node is DocumentFormat.OpenXml.Wordprocessing.Paragraph)
                    {
                        DocumentFormat.OpenXml.Wordprocessing.Run newRun = new DocumentFormat.OpenXml.Wordprocessing.Run() { RunProperties = new DocumentFormat.OpenXml.Wordprocessing.RunProperties() };
                        txtLvlMkr.Node.Append(newRun);
                        txtLvlMkr.Node = newRun;
                    }
                    if (txtLvlMkr.Node is DocumentFormat.OpenXml.Wordprocessing.Run)
                    {
                        DocumentFormat.OpenXml.Wordprocessing.Text newText = new DocumentFormat.OpenXml.Wordprocessing.Text();
                        txtLvlMkr.Node.Append(newText);
                        txtLvlMkr.Node = newText;
                    }

                    if (!(txtLvlMkr.Node is DocumentFormat.OpenXml.Wordprocessing.Text))
                        DocxUtil.CreateInsertPos(m_curPos);
                }
                nodMain = (DocumentFormat.OpenXml.Wordprocessing.Text)txtLvlMkr.Node;

                // Split at the paragraph level so that the new field can be inserted after the run at the split position.

                SplitAt(m_curPos, txtLvlMkr.Node.Parent.Parent);
                DocumentFormat.OpenXml.Wordprocessing.Run fieldRun = (DocumentFormat.OpenXml.Wordprocessing.Run)nodMain.Parent.NextSibling();
                DocumentFormat.OpenXml.Wordprocessing.Text rightNod = fieldRun.FirstChild is DocumentFormat.OpenXml.Wordprocessing.RunProperties ? (DocumentFormat.OpenXml.Wordprocessing.Text)fieldRun.FirstChild.NextSibling() : (DocumentFormat.OpenXml.Wordprocessing.Text)fieldRun.FirstChild;
                // Insert new node right here between left and right nodes.

                // Create a new run with vanish directly after the current run.
                DocumentFormat.OpenXml.Wordprocessing.Run tempRun = (DocumentFormat.OpenXml.Wordprocessing.Run)m_curPos.TopLevel.Node.Parent;
                // The hidden run is a shallow copy of the current run with deep-copied properties.
                // It keeps the surrounding formatting, and setting Vanish does not change the
                // original run.
                DocumentFormat.OpenXml.Wordprocessing.Run newRunVan = (DocumentFormat.OpenXml.Wordprocessing.Run)tempRun.CloneNode(false);
                if (tempRun.RunProperties != null)
                    newRunVan.RunProperties = (DocumentFormat.OpenXml.Wordprocessing.RunProperties)tempRun.RunProperties.CloneNode(true);
                else
                    newRunVan.RunProperties = new DocumentFormat.OpenXml.Wordprocessing.RunProperties();
                newRunVan.RunProperties.Vanish = new DocumentFormat.OpenXml.Wordprocessing.Vanish();
                // The field name is wrapped in the delimiters that SetFieldText11 reads up to. For
                // example, a field name "ab" gives a 4-character literal.
                string fieldLit = "«" + sField + "»";
                DocumentFormat.OpenXml.Wordprocessing.Text newText2 = new DocumentFormat.OpenXml.Wordprocessing.Text(fieldLit);
                newRunVan.AppendChild(newText2);
                tempRun.InsertAfterSelf(newRunVan);

                // Adjust insertion position to account for insertion.
                m_mkrRepository.InsertionUpdate(m_curPos, fieldLit.Length, false);
                txtLvlMkr.Node = rightNod;
                // The cursor moves onto the right-hand text node and past the hidden literal, by
                // old offsets plus the literal length.
                txtLvlMkr.SetTxtOffset(txtLvlMkr.NodeTxtOffset + txtLvlMkr.TxtOffset + fieldLit.Length, 0, false);
                m_mkrRepository.UpdateMarkerPos(m_curPos);
                return true;
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }

        public bool Append(string text)
        {
            // An end of paragraph is inserted first, so the appended content always starts a new
            // paragraph after the last insertion point.
            GoToLastInsertPos(false);
            InsertEop();
            return Insert(text);
        }

        public bool Append(DocxCode code)
        {
            GoToLastInsertPos(false);
            InsertEop();
            return Insert(code);
        }

        /// <summary>
        /// This and EndEndOfRowText do nothing and always return true.
        /// </summary>
        public bool BeginEndOfRowText()
        {
            return true;
        }

        public bool EndEndOfRowText()
        {
            return true;
        }

        public bool BeginBold()
        {
            try
            {
                // The builder's exceptions are turned into SetError and false. The same applies to
                // the other Begin formatting methods below.
                return m_txtBldr.BeginBold();
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }

        public bool BeginItalic()
        {
            try
            {
                return m_txtBldr.BeginItalic();
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }

        public bool BeginSuper()
        {
            try
            {
                return m_txtBldr.BeginSuper();
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }

        public bool BeginHidden()
        {
            try
            {
                return m_txtBldr.BeginHidden();
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }

        public bool BeginFgndColor(Byte red, Byte green, Byte blue)
        {
            try
            {
                return m_txtBldr.BeginFgndColor(red, green, blue);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }

        public bool BeginBgndColor(Byte red, Byte green, Byte blue)
        {
            try
            {
                return m_txtBldr.BeginBgndColor(red, green, blue);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }
    }
}
