/*
 * Forwards footnote and endnote building to a text builder and turns any exception into an error
 * message and a false result. It inserts merge fields at the end of a table row, either as text in
 * «» marks or as a structured content element. It strips span bookmarks and span document
 * variables from every reachable package part, and queues only changed parts for saving through
 * m_file. The rest are tree-walking helpers: seeking within and across table rows by counting text
 * lengths, and splicing pasted paragraphs or nodes into the document, including cloning section
 * properties and header and footer parts.
 */
namespace EvmeDex.Platform.FormProc.OpenXml;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using EvmeDex.Platform.FormProc.OpenXml.MarkerLevels;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;

public partial class DocxFormProc : DocxBaseFormProc, INotesBroker, IDisposable
{
	#region Methods

	/// <summary>
	/// Zeroes id first so the out parameter has a value even when the builder throws. This wrapper
	/// and the three below return false on an exception after recording its message, so callers
	/// must check the result.
	/// </summary>
	public bool BeginFootnoteRef(bool bIsEndNote, out int id)
	{
		id = 0;

		try
		{
			return (m_txtBldr.BeginFootnoteRef(bIsEndNote, out id));
		}
		catch (Exception ex)
		{
			SetError(ex.Message);
			return false;
		}
	}

	public bool EndFootnoteRef()
	{
		try { return (m_txtBldr.EndFootnoteRef()); }
		catch (Exception ex)
		{
			SetError(ex.Message);
			return false;
		}
	}

	public bool BeginFootnote(bool bIsEndNote, int id)
	{
		try { return (m_txtBldr.BeginFootnote(bIsEndNote, id)); }
		catch (Exception ex)
		{
			SetError(ex.Message);
			return false;
		}
	}

	public bool EndFootnote()
	{
		try { return (m_txtBldr.EndFootnote()); }
		catch (Exception ex)
		{
			SetError(ex.Message);
			return false;
		}
	}

	/// <summary>
	/// Picks the plain-text or structured-element form from UseHD12Fields.
	/// </summary>
	public bool InsertFieldAtEndOfRow(string field)
	{
		if (!this.UseHD12Fields)
			return this.InsertFieldAtEndOfRow11(field);
		else
			return this.InsertFieldAtEndOfRow12(field);
	}

	/// <summary>
	/// Moves a marker built from m_curPos to the end-of-row insertion point and inserts the field
	/// as text, so a field named Name becomes «Name».
	/// </summary>
	public bool InsertFieldAtEndOfRow11(string field)
	{
		try
		{
			DocxFormProcMkr mkr = new(m_curPos);

			if (!GetEndOfRowInsPos11(mkr))
				return false;  // error message already set

			string txt = "«" + field + "»";

			return Insert(txt, false, null, mkr);
		}
		catch (Exception ex)
		{
			SetError(ex.Message);
			return false;
		}
	}

	/// <summary>
	/// Uses the same end-of-row position search as the text form. When UseHD12Fields is set,
	/// InsertFieldEx reports failure only through the error state, so success is read back from
	/// HasError.
	/// </summary>
	public bool InsertFieldAtEndOfRow12(string field)
	{
		try
		{
			DocxFormProcMkr mkr = new(m_curPos);

			if (!GetEndOfRowInsPos11(mkr))
				return false;  // error message already set

			if (!this.UseHD12Fields)
			{
				string txt = "«" + field + "»";
				return Insert(txt, false, null, mkr);
			}
            else
            {
                SdtElement sdt = this.CreateEvmeDexFieldElement(field);
                InsertFieldEx(sdt, mkr);
                return !HasError();
            }
        }
		catch (Exception ex)
		{
			SetError(ex.Message);
			return false;
		}
	}

	/// <summary>
	/// The shared purgedParts set stops a part that is reached through several relationships from
	/// being processed twice. Document variables are purged after all parts.
	/// </summary>
	public void PurgeSpanInfo(bool bDelModTextBkmks, bool bDelAnsBkmks)
	{
		try
		{
			var purgedParts = new HashSet<OpenXmlPart>();
			foreach (var idRelPair in Doc.Parts)
				PurgeSpanBkmks(idRelPair.OpenXmlPart, bDelModTextBkmks, bDelAnsBkmks, purgedParts);
			PurgeSpanDocVars();
		}
		catch (Exception ex)
		{
			SetError(ex.Message);
		}
	}

	/// <summary>
	/// An id with no entry in m_comments returns false without pushing a level. Otherwise the
	/// marker gains a level over the comment and the comments part.
	/// </summary>
	protected override bool ParseComment(DocxFormProcMkr mkr,
	                                     DocumentFormat.OpenXml.Wordprocessing.CommentReference r)
	{
		if (!m_comments.TryGetValue(r.Id.Value, out DocumentFormat.OpenXml.Wordprocessing.Comment cmt))
			return false;
		CommentMarkerLevel cml = new(cmt, mkr.MainDocumentPart.WordprocessingCommentsPart);
		mkr.PushLevel(cml);
		return true;
	}

	/// <summary>
	/// Same lookup-then-push pattern as comments, using m_footnotes and the footnotes part.
	/// </summary>
	protected override bool ParseFootnote(DocxFormProcMkr mkr,
	                                      DocumentFormat.OpenXml.Wordprocessing.FootnoteReference r)
	{
		if (!m_footnotes.TryGetValue(r.Id.Value, out Footnote fn))
			return false;
		FootnoteMarkerLevel fml = new(fn, mkr.MainDocumentPart.FootnotesPart);
		mkr.PushLevel(fml);
		return true;
	}

	/// <summary>
	/// Same pattern again, using m_endnotes and the endnotes part.
	/// </summary>
	protected override bool ParseEndnote(DocxFormProcMkr mkr,
	                                     DocumentFormat.OpenXml.Wordprocessing.EndnoteReference r)
	{
		if (!m_endnotes.TryGetValue(r.Id.Value, out Endnote en))
			return false;
		EndNoteMarkerLevel eml = new(en, mkr.MainDocumentPart.EndnotesPart);
		mkr.PushLevel(eml);
		return true;
	}

	/// <summary>
	/// Removes variables only from the first DocumentVariables child of the settings. The settings
	/// part is queued for saving only when something was removed.
	/// </summary>
	void PurgeSpanDocVars()
	{
		// this throws away the design-time doc vars
		Settings settings = Doc.MainDocumentPart.DocumentSettingsPart?.Settings;
		if (settings == null)
			return;

		DocumentVariables docVars = null;
		foreach (var x in settings.ChildElements)
		{
            if (x is DocumentVariables)
            {
                docVars = (DocumentVariables)x;
                break;
            }
        }
        if (docVars == null)
            return;

        var node = docVars.FirstChild;
        bool changes = false;
        while (node != null)
        {
            // The next sibling is taken before a possible Remove, because a detached node no
            // longer links to the rest of the list.
            var next = node.NextSibling();

            if (node is DocumentVariable)
            {
                // Each test compares only the prefix length, so names such as HDSPANS or HDSPANS2
                // both match. The comparison is case-sensitive.
                if (string.Compare(((DocumentVariable)node).Name, 0, "HDSPANS", 0, 7) == 0 ||
                    string.Compare(((DocumentVariable)node).Name, 0, "HDSTMTS", 0, 7) == 0 ||
                    string.Compare(((DocumentVariable)node).Name, 0, "HDFMTS", 0, 6) == 0 ||
                    string.Compare(((DocumentVariable)node).Name, 0, "HDFNMS", 0, 6) == 0 ||
                    string.Compare(((DocumentVariable)node).Name, 0, "HDLNGS", 0, 6) == 0 ||
                    string.Compare(((DocumentVariable)node).Name, 0, "HDDLSS", 0, 6) == 0 ||
                    string.Compare(((DocumentVariable)node).Name, 0, "HDDVV", 0, 5) == 0)
                {
                    node.Remove();
                    changes = true;
                }
            }

            node = next;
        }

        if (changes)
            m_file.AddPartToSave(Doc.MainDocumentPart.DocumentSettingsPart);
    }

    /// <summary>
    /// The part is marked visited before its children are walked, so cycles in the relationship
    /// graph end here.
    /// </summary>
    void PurgeSpanBkmks(OpenXmlPart part, bool bDelModTextBkmks, bool bDelAnsBkmks,
                        HashSet<OpenXmlPart> purgedParts)
    {
        if (purgedParts.Contains(part))
            return;
        purgedParts.Add(part);
        PurgeSpanBkmks(part.RootElement, bDelModTextBkmks, bDelAnsBkmks, out bool modified);
        if (modified)
            m_file.AddPartToSave(part);
        foreach (var idRelPair in part.Parts)
            PurgeSpanBkmks(idRelPair.OpenXmlPart, bDelModTextBkmks, bDelAnsBkmks, purgedParts);
    }

    /// <summary>
    /// Starts and ends are copied into lists first, so removing elements does not disturb the
    /// Descendants walk. The return value always equals modified.
    /// </summary>
    bool PurgeSpanBkmks(OpenXmlElement root, bool bDelModTextBkmks, bool bDelAnsBkmks, out bool modified)
	{
		modified = false;
		if (root == null) return false;

		// collect all the bookmark starts
		var starts = new List<BookmarkStart>();
		foreach (var s in root.Descendants<BookmarkStart>())
			starts.Add(s);

		var ends = new List<BookmarkEnd>();
		foreach (var e in root.Descendants<BookmarkEnd>())
			ends.Add(e);

		//Remove the start and ends that contain bookmarks HDSTD , HDNDD, HDSTA, and HDNDA
		var matchingStarts = new HashSet<string>();
		foreach (var s in starts)
		{
			string name = s.Name;
			if (string.Compare("HDST", 0, name, 0, 4) == 0 ||
				string.Compare("HDND", 0, name, 0, 4) == 0)
			{
				bool bIsDocBkmk = (name.Length > 4) && (name[4] == 'D' || name[4] == 'I');
				// && binds tighter than ||, so this reads as (doc and delete-module-text) or (not
				// doc and delete-answers).
				if (bIsDocBkmk && bDelModTextBkmks || !bIsDocBkmk && bDelAnsBkmks)
				{
					matchingStarts.Add(s.Id);
					s.Remove();
					modified = true;
				}
			}
		}

		// Remove end for spanning bookmark
		foreach (var e in ends)
		{
			// Ends are matched by the ids of removed starts only, so ends of kept bookmarks stay.
			if (matchingStarts.Contains(e.Id))
			{
				e.Remove();
				modified = true;
			}
		}

		return modified;
	}

	/// <summary>
	/// Looks only at direct children and returns null when none matches.
	/// </summary>
	T GetFirstChildOfType<T>(OpenXmlElement node) where T : OpenXmlElement
    {
		if (node == null) throw new ArgumentNullException();

        for (var n = node.FirstChild; n != null; n = n.NextSibling())
		{
            if (n is T t)
                return t;
        }
		return default;
	}

	T GetLastChildOfType<T>(OpenXmlElement node) where T : OpenXmlElement
    {
		if (node == null) throw new ArgumentNullException();

        for (var n = node.LastChild; n != null; n = n.PreviousSibling())
        {
            if (n is T t)
                return t;
        }
        return default;
    }

	/// <summary>
	/// The node itself counts as its own ancestor. A null node, or no match, gives null.
	/// </summary>
	T GetAncestor<T>(OpenXmlElement node) where T : OpenXmlElement
    {
		var n = node;
		for (; n != null && !(n is T); n = n.Parent)
        { }
		return (T)n;
    }

	/// <summary>
	/// The top marker level must be a TextMarkerLevel. For example, a node starting at count 3 with
	/// 5 characters, followed by a 4-character text in the same row, leaves txtCnt at 12 when the
	/// walk leaves the row.
	/// </summary>
	bool SeekToNextRow(DocxFormProcMkr mkr)
	{
		var txtMkr = mkr.TopLevel as TextMarkerLevel;

		OpenXmlElement curNode = txtMkr.Node;
		OpenXmlElement ancestorRow = GetAncestor<TableRow>(curNode);
		if (ancestorRow == null)
			return false;
		// The running count starts at the end of the current node, which is the node's offset
		// plus the whole length of the node.
		int txtCnt = txtMkr.NodeTxtOffset;
		if (curNode is Text)
			txtCnt += (curNode as Text).Text.Length;
		else if (IsHDField(curNode))
			txtCnt += curNode.InnerText.Length;

		while (FindNextMatchingNodeEx(ref curNode, ancestorRow,
									  (OpenXmlElement x) => x is Text || x is Paragraph || IsHDField(x),
									  (OpenXmlElement x) => IsCrossStructureNode(x) || IsChildPropOfParent(x),
									  IsBottomFieldElement))
		{
			if (curNode is Text)
				txtCnt += (curNode as Text).Text.Length;
			else if (IsHDField(curNode))
				txtCnt += curNode.InnerText.Length;
		}

		if (curNode == null)
			return false;

        // Only the immediately following sibling qualifies. A last row, or a row followed by
        // anything other than a tr, gives false.
        ancestorRow = ancestorRow.NextSibling();
        if (ancestorRow == null || ancestorRow.LocalName != "tr")
            return false;

        // Keeps searching forward until a Text or field node is reached, then puts the marker
        // there at the running count. It gives false if the search runs out first.
        while (true)
        {
            if (curNode is Text || IsHDField(curNode))
            {
                txtMkr.Node = curNode;
                txtMkr.SetTxtOffset(txtCnt, 0, true);
                return true;
            }
            var startNode = ancestorRow;
            if (!FindNextMatchingNodeEx(ref curNode, startNode,
                                        (OpenXmlElement x) => x is Text || x is Paragraph || IsHDField(x),
                                        (OpenXmlElement x) => IsCrossStructureNode(x) || IsChildPropOfParent(x),
                                        IsBottomFieldElement))
                return false;
        }
    }

	/// <summary>
	/// The total row text is counted the same way, but the marker is then placed on the row's last
	/// cell, or on that cell's last paragraph-level child.
	/// </summary>
	bool SeekToEndOfRow(DocxFormProcMkr mkr)
	{
        // run forward through nodes until we run off the end of the row counting chars as we go
		var txtMkr = mkr.TopLevel as TextMarkerLevel;
		OpenXmlElement curNode = txtMkr.Node;
		OpenXmlElement ancestorRow = GetAncestor<TableRow>(curNode);
		if (ancestorRow == null)
			return false;

		// As in SeekToNextRow, the count here includes the whole length of the current node,
		// because the target is past all of the row's text.
		int txtCnt = txtMkr.NodeTxtOffset;
		if (curNode is Text)
			txtCnt += (curNode as Text).Text.Length;
		else if (IsHDField(curNode))
			txtCnt += curNode.InnerText.Length;

		while (FindNextMatchingNodeEx(ref curNode, ancestorRow,
									(OpenXmlElement x) => x is Text || x is Paragraph || IsHDField(x),
									(OpenXmlElement x) => IsCrossStructureNode(x) || IsChildPropOfParent(x),
									IsBottomFieldElement))
		{
			if (curNode is Text)
				txtCnt += (curNode as Text).Text.Length;
			else if (IsHDField(curNode))
				txtCnt += curNode.InnerText.Length;
        }
		
		OpenXmlElement startNode = ancestorRow;
		OpenXmlElement li = ancestorRow.LastChild;
		if (li is TableCell)
		{
			startNode = li;
			li = startNode.LastChild;
			if (IsParaLevelSiblingEntity(li))
				startNode = li;
		}

		txtMkr.MovePastStart();
		txtMkr.Node = startNode;
		int nLastTxtLen = 0;
		if (curNode is Text)
			nLastTxtLen = (curNode as Text).Text.Length;
		else if (IsHDField(curNode))
			nLastTxtLen = curNode.InnerText.Length;

		// The offset points at the start of the last counted node, with that node's length. For a
		// row totalling 12 characters whose last text has 4, this gives offset 8 and length 4.
		txtMkr.SetTxtOffset(txtCnt - nLastTxtLen, nLastTxtLen, false);
		txtMkr.AtNodeStart = false;
		return true;
	}

	/// <summary>
	/// The caller must pass properties that hold a section break. The first break of an insertion
	/// (count 0) is replaced by a deep clone of the receiving section. Every header or footer
	/// reference then gets a duplicated part and a new relationship id, so pasted sections do not
	/// share parts with the source. The count is passed by ref to carry across calls.
	/// </summary>
	void UpdatePastedSectProps(ParagraphProperties pastedParaProps, ref int sectBreakCnt,
	                           SectionProperties receivingSectProps)
	{
		var pastedSectProps = pastedParaProps.SectionProperties;
		if (sectBreakCnt == 0)
		{
			// first section break paste... for this insertion, match receiving section properties
			pastedParaProps.SectionProperties = pastedSectProps =
				(SectionProperties)receivingSectProps.CloneNode(true);
		}

		for (var li = pastedSectProps.FirstChild; li != null; li = li.NextSibling())
		{
			if (li is HeaderFooterReferenceType)
			{
				var hfRef = (HeaderFooterReferenceType)li;
				var part = Doc.MainDocumentPart.GetPartById(hfRef.Id);
				var srcPair = new IdPartPair(hfRef.Id, part);

				if (DuplicatePart(srcPair, out IdPartPair destPair, Doc.MainDocumentPart))
				{
					hfRef.Id = destPair.RelationshipId;
					m_file.AddPartToSave(destPair.OpenXmlPart);
				}
			}
		}

		sectBreakCnt++;
	}

	void InsertParagraphs(DocxFormProcMkr at, OpenXmlElement srcRoot)
	{
		var txtMkr = at.TopLevel as TextMarkerLevel;

		// The receiving section is found from m_curPos, not from the at marker.
		SectionProperties finalDestSectPr = FindInsertPosSectProps(m_curPos);

		// move to closest ancestor that's a paragraph
		OpenXmlElement n = txtMkr.Node;
		// The marker's node is required to lie inside a paragraph, because n is used below without
		// a null check.
		while (n != null)
		{
			if (n.LocalName == "p")
				break;
			n = n.Parent;
		}

		// Captured before splicing, so middle nodes land between n and this sibling. It must exist
		// whenever the source has two or more top-level nodes.
		var nextSibling = n.NextSibling();
		int nNumSectProps = 0;

		var li = srcRoot.FirstChild;
		ParagraphProperties pastedParaProps = null;
		if (li != null)
		{
			// The first source node's children are appended to n. Its pPr is held back and then
			// replaces n's paragraph properties.
			while (true)
			{
				var liFirstChild = li.FirstChild;
				if (liFirstChild == null)
					break;
				liFirstChild.Remove();
				if (liFirstChild.LocalName != "pPr")
					n.AppendChild(liFirstChild);
				else
					pastedParaProps = (ParagraphProperties)liFirstChild;
			}

			// if n is a paragraph, apply the paste paragraph properties to it
			if (n is Paragraph)
				(n as Paragraph).ParagraphProperties = pastedParaProps;
        }
		// With three source paragraphs, the first has already been merged into n, the second is
		// moved before nextSibling here, and the loop ends with li on the third. A one-node source
		// leaves li null and stops.
		if (li != null)
		{
			var removeLi = li.NextSibling();
			li.Remove();
			li = null;
			if (removeLi != null)
			{
				li = removeLi;
				removeLi = li.NextSibling();
				while (removeLi != null)
				{
					li.Remove();
					nextSibling.InsertBeforeSelf(li);
					if (li is Paragraph)
					{
						Paragraph destPara = (Paragraph)li;
						if (destPara.ParagraphProperties != null && destPara.ParagraphProperties.SectionProperties != null)
							UpdatePastedSectProps(destPara.ParagraphProperties, ref nNumSectProps, finalDestSectPr);
					}
					li = removeLi;
					removeLi = li.NextSibling();
				}
			}
		}

		// A last paragraph's content goes at the front of nextSibling, after any pPr it has. The
		// pasted pPr of that last paragraph is dropped.
		if (li != null)
		{
			if (li is Paragraph)
			{
				var dstLi = nextSibling.FirstChild;
				var dstLiFirstChild = li.FirstChild;
				ParagraphProperties pastedParaPropsLast = null;

				if (dstLi is ParagraphProperties)
				{
					pastedParaPropsLast = (ParagraphProperties)dstLi;
					dstLi = dstLi.NextSibling();
				}
				while (dstLiFirstChild != null)
				{
					dstLiFirstChild.Remove();
					if (!(dstLiFirstChild is ParagraphProperties))
					{
						if (dstLi != null)
							dstLi.InsertBeforeSelf(dstLiFirstChild);
						else
							nextSibling.AppendChild(dstLiFirstChild);
					}
					dstLiFirstChild = li.FirstChild;
				}

				// patch the section properties
				if (pastedParaPropsLast != null && pastedParaPropsLast.SectionProperties != null &&
					nextSibling is Paragraph && ((Paragraph)nextSibling).ParagraphProperties != null
					&& ((Paragraph)nextSibling).ParagraphProperties.SectionProperties != null)
					((Paragraph)nextSibling).ParagraphProperties.SectionProperties =
						(SectionProperties)pastedParaPropsLast.SectionProperties.CloneNode(true);

				li.Remove();
			}
			else
			{
				// last node is non-para... in that case, just insert the node
				li.Remove();
				nextSibling.InsertBeforeSelf(li);
			}
		}
	}

	/// <summary>
	/// Empties srcRoot into the parent of at. Advancing insAfter keeps order, so children A, B, C
	/// end up as at, A, B, C. A detached at does nothing.
	/// </summary>
	void InsertNodes(OpenXmlElement at, OpenXmlElement srcRoot)
	{
		var atParent = at.Parent;
		if (atParent == null)
			return;
		OpenXmlElement insAfter = at;

		while (true)
		{
			var li = srcRoot.FirstChild;
			if (li == null)
				break;
			li.Remove();
			atParent.InsertAfter(li, insAfter);
			insAfter = li;
		}
	}

	/// <summary>
	/// Pre-order depth-first search by local name that includes root itself. The namespace is not
	/// checked.
	/// </summary>
	OpenXmlElement FindFirstNodeOfKind(OpenXmlElement root, string localName)
	{
		if (root.LocalName == localName)
			return root;
		for (var li = root.FirstChild; li != null; li = li.NextSibling())
		{
			var retVal = FindFirstNodeOfKind(li, localName);
			if (retVal != null)
				return retVal;
		}
		return null;
	}

	/// <summary>
	/// True for range markers that come as start and end pairs: bookmarks, comment ranges and
	/// permissions.
	/// </summary>
	bool IsPairedNode(OpenXmlElement node)
	{
		if (node is BookmarkStart
			|| node is BookmarkEnd
			|| node is CommentRangeStart
			|| node is CommentRangeEnd
			|| node is PermStart
			|| node is PermEnd)
			return true;
		return false;
	}

	/// <summary>
	/// Searches children from the last one backwards, so the result is the last Text in document
	/// order.
	/// </summary>
	Text FindLastTextNode(OpenXmlElement root)
	{
		if (root is Text)
			return (Text)root;
		for (var li = root.LastChild; li != null; li = li.PreviousSibling())
		{
			var txt = FindLastTextNode(li);
			if (txt != null)
				return txt;
		}
		return null;
	}

	/// <summary>
	/// leaf is left unchanged when no later insertion leaf exists.
	/// </summary>
	bool FindNextInsLeaf(ref OpenXmlElement leaf)
	{
		var li = leaf;
		while (FindNextLeaf(ref li))
		{
			if (DocxUtil.IsInsNode(li))
			{
				leaf = li;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Strict test: the climb starts at child.Parent, so a node is never its own descendant.
	/// </summary>
	bool IsDescendant(OpenXmlElement parent, OpenXmlElement child)
	{
		var li = child.Parent;
		while (li != null && li != parent)
			li = li.Parent;
		return (li != null);
	}

	/// <summary>
	/// Includes node itself, and returns null if no Run encloses it.
	/// </summary>
	protected Run GetRunNode(OpenXmlElement node)
	{
		while (node != null && !(node is Run)) node = node.Parent;
		return (node as Run);
	}

	/// <summary>
	/// Matches local names ending in Pr, such as pPr, rPr, tblPr or sectPr.
	/// </summary>
	bool IsPropertyNode(OpenXmlElement node)
	{
		if (node == null) return false;
		string localName = node.LocalName;
		if (localName.Length < 2) return false;
		if (localName.Substring(localName.Length - 2) == "Pr") return true;
		return false;
	}

	/// <summary>
	/// For a next sibling that is a Run starting with rPr, the descent reaches rPr and returns it,
	/// because property nodes are not entered. With no next sibling the parent is returned.
	/// </summary>
	OpenXmlElement DepthFirstFindNextNode(OpenXmlElement node)
	{
		// find next tree structured depth first
		var next = node.NextSibling();
		if (next != null)
		{
			var li = next.FirstChild;
			while (li != null)
			{
				if (IsPropertyNode(next))
					return next;
				next = li;
				li = next.FirstChild;
			}
		}
		if (next == null)
			next = node.Parent;
		return next;
	}

	#endregion Methods

	#region Properties

	/// <summary>
	/// Keyed by comment id and read by ParseComment. The setter replaces the whole map.
	/// </summary>
	public Dictionary<string, DocumentFormat.OpenXml.Wordprocessing.Comment> Comments
	{
        get => m_comments;
    
		set => m_comments = value;
    }

	/// <summary>
	/// Keyed by endnote id and read by ParseEndnote.
	/// </summary>
	public Dictionary<long, Endnote> Endnotes
	{
		get => m_endnotes;
	
		set => m_endnotes = value;
	}

	/// <summary>
	/// Keyed by footnote id and read by ParseFootnote.
	/// </summary>
	public Dictionary<long, Footnote> Footnotes
	{
		get => m_footnotes;

		set => m_footnotes = value;
	}

	internal override WordprocessingDocument Doc => m_file.Doc;

    #endregion Properties

    #region IDisposable Members

    /// <summary>
    /// An owned file is disposed. A borrowed one is flushed unless it holds an error. m_file is
    /// cleared either way, so a second call does nothing and Doc afterwards throws.
    /// </summary>
    public void Dispose()
	{
		if (_disposeFile)
			m_file?.Dispose();
		else if (m_file != null && !m_file.HasError)
			Flush();

		m_file = null;
	}

	#endregion IDisposable Members
}
