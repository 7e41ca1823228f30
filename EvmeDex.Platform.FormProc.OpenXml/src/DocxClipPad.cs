using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FormProc.OpenXml.MarkerLevels;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using EvmeDex.Platform.FormProc.OpenXml;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	// Clip pad that uses node refs instead of node paths.
	internal class DocxClipPad
	{
		private OpenXmlElement _root; // root node in the copied subtree

		public DocxClipPad()
		{
			_root = null;
		}

		// Copy the specified content. Throws if the range is invalid.
		public bool Copy(DocxFormProcMkr startMkr, DocxFormProcMkr endMkr)
		{
			_root = null;
			bool isRowCopy;

			ValidateCopyRange(startMkr, endMkr, out isRowCopy);
			if (isRowCopy)
				return CopyTableRows(startMkr, endMkr);

			if ( startMkr.TopLevel.Node == endMkr.TopLevel.Node )
			{	// A copy within one node's text, or just returns same point, not really a copy.
				// If the markers share a node but either is not a text level, nothing is copied
				// and false is returned.
				if (!startMkr.TopLevel.IsTextLevel() || !endMkr.TopLevel.IsTextLevel())
					return false;
				TextMarkerLevel startTxt = (TextMarkerLevel)startMkr.TopLevel;
				TextMarkerLevel endTxt = (TextMarkerLevel)endMkr.TopLevel;
				// Equal offsets mean an empty range; the pad stays empty but this still counts as
				// success.
				if (startTxt.TxtOffset == endTxt.TxtOffset)
					return true;
			}

			DocxFormProcMkr adjEnd = new DocxFormProcMkr(endMkr);
			// Special case... if at start of a paragraph that isn't the start's paragraph and isn't preceded
			// by a paragraph, then set the end to the start of that paragraph.
			if (DocxBaseFormProc.AtStartPara(adjEnd) && DocxBaseFormProc.GetPara(startMkr) != DocxBaseFormProc.GetPara(adjEnd))
			{
				Paragraph p = DocxBaseFormProc.GetPara(adjEnd);
				OpenXmlElement e = p.PreviousSibling();
				if (!(e is Paragraph))
				{
					adjEnd.TopLevel.Node = p;
					adjEnd.TopLevel.AtNodeStart = true;
				}
			}

			// Special case... if at start of paragraph, then set to
			// start of first run's content.
			DocxFormProcMkr adjStart = new DocxFormProcMkr(startMkr);
			// A start at the beginning of a paragraph is moved past the paragraph and run
			// properties to the first content node, so those properties are not copied twice.
			if (adjStart.TopLevel.Node is Paragraph && adjStart.TopLevel.AtNodeStart)
			{
				OpenXmlElement e = adjStart.TopLevel.Node.FirstChild;
				if (e is ParagraphProperties)
					e = e.NextSibling();
				if (e is Run)
				{
					e = e.FirstChild;
					if (e is RunProperties)
						e = e.NextSibling();
				}
				if (e != null)
				{
					adjStart.TopLevel.Node = e;
				}
			}

			// Start the clip pad tree
			var leaf = adjStart.TopLevel;
			_root = null;
			bool endFound = false;

			OpenXmlElement leafData = leaf.Node;

			OpenXmlElement closestFormatNode = null;   //formatting node closest to the leaf
			OpenXmlElement closestFormatNodeParent = leafData.Parent;
			// The clone is made without children; properties are added again only for Run and
			// Paragraph parents.
			OpenXmlElement closestFormatNodeParentClone = closestFormatNodeParent.CloneNode(false);

			// duplicate the run properties or paragraph properties if _closestFormatNodeParent is run or paragraph
			if ((closestFormatNodeParent is Run) || (closestFormatNodeParent is Paragraph))
				DocxBaseFormProc.DuplicateProperties(closestFormatNodeParent, closestFormatNodeParentClone);

			if (leaf.AtNodeStart)
			{
				closestFormatNode = DownCopyToEnd(leafData, adjEnd, ref endFound);
				// A null result means the end was found at the start node, so the range is empty
				// and _root stays null.
				if (closestFormatNode == null)
				{
					return true;
				}
			}
			else
			{
				// Note that clone here has empty child node list because it was performed with children = false.
				OpenXmlElement c = leafData.CloneNode(false);
				Text leafNode = leafData as Text;
				// The offset is checked against the text length so Substring cannot throw; if the
				// check fails, only the empty parent clone is kept.
				if (leaf.IsTextLevel() && leafNode != null && ((TextMarkerLevel)leaf).TxtOffset <= leafNode.Text.Length)
				{	// Cut up the leaf text.
					TextMarkerLevel txt = (TextMarkerLevel)leaf;
					Text cClone = (Text)c;
					string nodeText = cClone.Text;
					int offset = txt.TxtOffset;
					// If the end is in the same text node, the length is end offset minus start
					// offset, so offsets 2 and 7 give 5 characters; a negative length becomes 0.
					int len = (txt.Node == adjEnd.TopLevel.Node) ?
						((TextMarkerLevel)adjEnd.TopLevel).TxtOffset - offset : 
						nodeText.Length - offset;
					if (len < 0)
						len = 0;
					DocxUtil.SetNodeText(cClone, nodeText.Substring(offset, len));

					closestFormatNode = cClone;
				}
			}
			if (closestFormatNode != null)
				closestFormatNodeParentClone.AppendChild(closestFormatNode);

			_root = closestFormatNodeParentClone;

			// Copy rest of "text" node if the copy isn't entirely in one text node.
			if (endFound || leafData == adjEnd.TopLevel.Node)
				return true;

			OpenXmlElement continuingNode = leafData.NextSibling();
			OpenXmlElement continuingClone;
			// Each pass copies the remaining siblings, then wraps the clone so far in a clone of
			// the next parent up and goes on with that parent's next sibling, until the end marker
			// is reached.
			while (!endFound)
			{
				while (continuingNode != null && !endFound)
				{
					continuingClone = DownCopyToEnd(continuingNode, adjEnd, ref endFound);
					if (continuingClone == null)
					{
						endFound = true;
						break;
					}

					closestFormatNodeParentClone.AppendChild(continuingClone);
					if (!endFound)
						continuingNode = continuingNode.NextSibling();

				}
				if (!endFound)
				{
					// Work up through the parents for the rest of the end, wrapping the clone built so far
					// in a clone of the next parent up and continuing with that parent's next sibling.
					continuingNode = closestFormatNodeParent;
					continuingClone = closestFormatNodeParentClone;
					if (continuingNode != null)
					{
						closestFormatNodeParent = continuingNode.Parent;
						closestFormatNodeParentClone = closestFormatNodeParent.CloneNode(false);

						// The parent's leading property children are copied ahead of the wrapped
						// content so the formatting of each new level is kept.
						CopyNodeProperties(closestFormatNodeParent, closestFormatNodeParentClone);

						closestFormatNodeParentClone.AppendChild(continuingClone);

						_root = closestFormatNodeParentClone;

						continuingNode = continuingNode.NextSibling();
					}
				}
			}

			// Climbing up can leave a copied property element as the first child of the root; it
			// is removed here.
			if (_root != null && _root.FirstChild != null && DocxBaseFormProc.IsChildPropOfParent(_root.FirstChild))
				_root.FirstChild.Remove(); // Clean up - duplicated child node pushed down from start marker. See tag "#DUPCHILDPROP".
			return true;
		}

		private bool CopyTableRows(DocxFormProcMkr startMkr, DocxFormProcMkr endMkr)
		{
			TableRow startRow = DocxBaseFormProc.GetRow(startMkr);
			TableRow endRow = DocxBaseFormProc.GetRow(endMkr);
			// Rows are cloned from startRow up to, but not including, endRow; if endRow is never
			// reached, copying goes on to the table's last row.
			_root = new Table();
			OpenXmlElement e = startRow;
			do
			{
				_root.AppendChild(e.CloneNode(true));
				e = e.NextSibling();
			} while (e != endRow && e != null);

			return true;
		}

		// return null if no sub-tree nodes are in tree, like node data doesn't have text child to copy
		// endFound true when "end" has been found and copied
		private OpenXmlElement DownCopyToEnd(OpenXmlElement root, DocxFormProcMkr end, ref bool endFound)
		{
			if (root == null)
				return null;
			if (root == end.TopLevel.Node && end.TopLevel.AtNodeStart )
			{
				endFound = true;
				return null;
			}

			// The clone has no children; they are added back one by one only up to the end marker.
			OpenXmlElement otree = root.CloneNode(false);

			if (root == end.TopLevel.Node)
			{
				endFound = true;
				TextMarkerLevel leaf = end.TopLevel as TextMarkerLevel;
				Text otreeT = otree as Text;

				if (leaf != null && otreeT != null)
				{
					string nodeText = otreeT.Text;
					// At the end node only the text before the end offset is kept.
					DocxUtil.SetNodeText(otreeT, nodeText.Substring(0, leaf.TxtOffset));
				}

				return otree;
			}

			for (OpenXmlElement child = root.FirstChild; child != null && !endFound; child = child.NextSibling())
			{
				OpenXmlElement childClone = DownCopyToEnd(child, end, ref endFound);
				if (childClone != null) otree.AppendChild(childClone);
			}
			if (!endFound && root == end.TopLevel.Node)
				endFound = true;    // Shouldn't hit, hit earlier...

			return otree;
		}

		private void CopyNodeProperties(OpenXmlElement node, OpenXmlElement nodeCopy)
		{
			OpenXmlElement child = node.FirstChild;
			int i = 0;

			// Only the leading run of property children is copied, in their original order.
			while (child != null && DocxBaseFormProc.IsChildPropOfParent(child))
			{
				nodeCopy.InsertAt(child.CloneNode(true), i++);

				child = child.NextSibling();
			}
		}
		public bool CopySubTree(OpenXmlElement root)
		{
			_root = root.CloneNode(true);
			return _root != null;
		}

		public bool IsEmpty()
		{
			return _root == null;
		}

		internal Type GetRootType()
		{
			// This throws if the pad is empty; check IsEmpty first.
			return _root.GetType();
		}

		/// <summary>
		/// A deep clone is returned each time, so callers can paste it more than once without
		/// changing the pad.
		/// </summary>
		public OpenXmlElement GetContentCopy()
		{
			if (_root == null)
				return null;
			return _root.CloneNode(true);
		}

		#region "copy range verification"

		public void ValidateCopyRange(DocxFormProcMkr startMkr, DocxFormProcMkr endMkr, out bool isRowCopy)
		{
			isRowCopy = false;
			// A range that crosses parts (for example body to header) is rejected before any node
			// comparison, since nodes from different parts can never share a context.
			if (startMkr.TopLevel.Part != endMkr.TopLevel.Part)
				throw new InvalidCopyRangeException("The copy range must start and end in the same part.");

			TextMarkerLevel startTxt = startMkr.TopLevel as TextMarkerLevel;  // null if it's just an object
			TextMarkerLevel endTxt = endMkr.TopLevel as TextMarkerLevel;

			if (startMkr.TopLevel.Node == endMkr.TopLevel.Node)
			{
				// Offsets are compared as node offset plus text offset, so a start of 3+2 against
				// an end of 0+4 is rejected as reversed.
				if ((startTxt != null) && (endTxt != null) && (startTxt.NodeTxtOffset + startTxt.TxtOffset  > endTxt.NodeTxtOffset + endTxt.TxtOffset))
					throw new InvalidCopyRangeException("The start of the copy range must be less than or equal to the end of the range.");
			}
			else
			{
				OpenXmlElement startHardContext = GetHardContextNode(startMkr.TopLevel.Node);
				OpenXmlElement endHardContext = GetHardContextNode(endMkr.TopLevel.Node);

				if (startHardContext == null || endHardContext == null || startHardContext != endHardContext)
					throw new InvalidCopyRangeException("The start of the copy range must be in a context similar to the end of the range.");

				Table table = DocxBaseFormProc.GetTable(startMkr);
				if (table != null)
				{
					// Like nodes or cells, or like cell and row, or like cell and table?
					OpenXmlElement startSoftContext = GetSoftContextNode(startMkr.TopLevel.Node);
					OpenXmlElement endSoftContext = GetSoftContextNode(endMkr.TopLevel.Node);

					// Both markers climb through table cells, rows and tables while they are the
					// same kind but different nodes; they stop at a shared node, at a kind
					// mismatch, or at the top.
					while (startSoftContext != null && endSoftContext != null &&
							(startSoftContext.GetType() == endSoftContext.GetType() && startSoftContext != endSoftContext))
					{
						startSoftContext = GetSoftContextNode(startSoftContext);
						endSoftContext = GetSoftContextNode(endSoftContext);
					}
					if (startSoftContext != null && startSoftContext == endSoftContext)
					{
						// Both ends are in the same cell, so this is an ordinary content copy.
						if (startSoftContext is TableCell)
							return;
						else if (startSoftContext is TableRow)
							throw new InvalidCopyRangeException("If the copy range begins and ends in the same row, it must begin and end in the same cell.");
						else if (startSoftContext is Table && DocxBaseFormProc.InFirstTableColumn(startMkr) && DocxBaseFormProc.InFirstTableColumn(endMkr))
						{
							isRowCopy = true;
							return;
						}
					}

					// Starting in the first column and ending right after the table also copies
					// whole rows.
					if (DocxBaseFormProc.InFirstTableColumn(startMkr) && DocxBaseFormProc.FollowsTable(endMkr, table))
					{
						isRowCopy = true;
						return;
					}

					// This case passes validation without setting isRowCopy, so Copy handles it as
					// an ordinary content copy.
					if (DocxBaseFormProc.InFirstTableColumn(startMkr) && DocxBaseFormProc.InFirstTableRow(startMkr) && !DocxBaseFormProc.InTable(endMkr))
							return;

					throw new InvalidCopyRangeException("If the copy range begins in a table and ends outside of a table, the end must immediately follow the table.");
				}
				else
				{
					table = DocxBaseFormProc.GetTable(endMkr);
					if (table != null)
						throw new InvalidCopyRangeException("If the copy range begins outside any table, it must end outside any table.");
					return;
				}
			}
		}

		// Like a paragraph, or in a checkbox, or list box, etc. Basically, not table cell, table row, or table...
		private OpenXmlElement GetHardContextNode(OpenXmlElement node)
		{
			if (node == null)
				return null;

			OpenXmlElement ctxt = node.Parent;

			while (ctxt != null && !IsHardContext(ctxt))
				ctxt = ctxt.Parent;

			return ctxt;
		}

		// Returns the nearest enclosing table cell, table row, or table.
		private OpenXmlElement GetSoftContextNode(OpenXmlElement node)
		{
			if (node == null)
				return null;

			OpenXmlElement ctxt = node.Parent;

			while (ctxt != null && !IsSoftContext(ctxt))
				ctxt = ctxt.Parent;

			return ctxt;
		}
		private bool IsSoftContext(OpenXmlElement node)
		{
			return (node is TableCell || node is TableRow || node is Table);
		}

		private bool IsHardContext(OpenXmlElement node)
		{
			// These containers bound a copy: both ends must share the nearest one of them.
			return (node is Body || node is Comment || node is CustomXmlBlock || node is DocPartBody || node is Endnote ||
					node is Footnote || node is Footer || node is Header || node is SdtContentBlock || node is TextBoxContent);
		}

		#endregion
	}
}
