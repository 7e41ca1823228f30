using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using M = EvmeDex.Platform.FormProc.OpenXml.MarkerLevels;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	/// <summary>
	/// Holds every live marker of a document run and shifts their positions when the document tree
	/// is edited, so each marker keeps pointing at the same logical spot.
	/// </summary>
	public class DocxMarkerRepository
	{
		List<DocxFormProcMkr> m_list;
		bool _useHD12Fields; // Set true for HD 12+ field codes

		public DocxMarkerRepository(bool useHD12Fields)
		{
			_useHD12Fields = useHD12Fields;
			m_list = new List<DocxFormProcMkr>(16);
		}

		internal List<DocxFormProcMkr> Markers
		{
			get { return m_list; }
		}

		/// <summary>
		/// Markers are added at the begining of the repository collection, so iteration order is opposite order of creation time.
		/// This is intentional for marker updating to work properly. This also means the collection should ONLY be iterated over
		/// from the "bottom up" because of this.
		/// </summary>
		public DocxFormProcMkr CreateMarker(DocxBaseFormProc formProc)
		{
			DocxFormProcMkr mkr = new DocxFormProcMkr(formProc);
			// Newest marker goes to index 0; the update loops walk from index 0 upward and rely on
			// this order.
			m_list.Insert(0, mkr);
			return mkr;
		}
		public void DeleteMarker(DocxFormProcMkr mkr)
		{
			InternalDeleteMarker(mkr);
		}

		/// <summary>
		/// This function tests whether the marker is a member if the repository,
		/// by REFERENCE.
		/// </summary>
		public bool Contains(DocxFormProcMkr mkr)
		{
			// Casting to object forces a reference comparison even if an equality operator is
			// overloaded for the marker type.
			return m_list.Any(m => (object)m == (object)mkr);
		}

		public void ParagraphMergeUpdate(Paragraph sourcePara, Paragraph targetPara, OpenXmlElement sourceLeaf, OpenXmlElement targetLeaf)
		{
			foreach (DocxFormProcMkr mkr in m_list)
				if (mkr.TopLevel.IsTextLevel())
					ParagraphMergeSingleMarkerUpdate(mkr, sourcePara, targetPara, sourceLeaf, targetLeaf);
		}

		public void ParagraphMergeSingleMarkerUpdate(DocxFormProcMkr mkr, Paragraph sourcePara, Paragraph targetPara, OpenXmlElement sourceLeaf, OpenXmlElement targetLeaf)
		{
			// This cast throws if the top level is not a text level, so callers must only pass
			// markers positioned in text.
			M.TextMarkerLevel lvl = (M.TextMarkerLevel)mkr.TopLevel;

			// A marker at the very start of the source paragraph moves to its first field code
			// node if there is one, otherwise to the start of the target paragraph.
			if (lvl.Node == sourcePara && lvl.AtNodeStart)
			{
				OpenXmlElement firstCodeNode = _useHD12Fields ? DocxBaseFormProc.FindFirstCodeNode12Ex(lvl.Node) : DocxBaseFormProc.FindFirstCodeNode11Ex(lvl.Node);
				if (firstCodeNode != null)
					lvl.Node = firstCodeNode;
				else
					lvl.Node = targetPara;
			}
			else if (lvl.Node == sourcePara && !lvl.AtNodeStart)
			{
				if (sourceLeaf != null)
				{
					lvl.Node = sourceLeaf;
					// Only a Text leaf has a length; any other leaf counts as zero characters.
					int txtSize = (lvl.Node is Text) ? ((Text)lvl.Node).Text.Length : 0;
					// Rebases the marker to the end of the source leaf. Example: NodeTxtOffset 12
					// with a 5-character leaf gives node offset 7 and text offset 5.
					lvl.SetTxtOffset(lvl.NodeTxtOffset - txtSize, txtSize, false);
				}
				else if (targetLeaf != null)
				{
					lvl.Node = targetLeaf;
					lvl.AtNodeStart = true;
				}
				else
				{
					lvl.Node = targetPara;
					lvl.AtNodeStart = true;
				}
			}
			else if (lvl.Node == targetPara && lvl.AtNodeStart)
			{
				if (targetLeaf != null)
				{
					lvl.Node = targetLeaf;
					lvl.AtNodeStart = true;
				}
				else if (sourceLeaf != null)
				{
					lvl.Node = sourceLeaf;
					int txtSize = (lvl.Node is Text) ? ((Text)lvl.Node).Text.Length : 0;
					lvl.SetTxtOffset(lvl.NodeTxtOffset - txtSize, txtSize, false);
				}
				else
				{
					lvl.Node = targetPara;
					lvl.AtNodeStart = true;
				}
			}
		}

		/// <summary>
		/// This operation should be performed *after* any delete operation, if they were to occur in that order.
		/// For the case where selection includes paragraph marks, this update should be performed after the delete and the merge of the two paragraphs.
		/// Note: The lastMergedNode argument can use some explanation: When the caller performs a delete selection operation that includes
		/// two paragraphs, we use lastMergedNode to detect what was opposite side node where the to-be-deleted part of the opposite side node
		/// was needed to be removed, recalculating the marker positions for the to-be-deleted node (if the affected marker was pointing to the
		/// left side node to date) and updating the NodeOffset and TxtOffset appropriately.
		/// </summary>
		public void DeletionUpdate(DocxFormProcMkr first, DocxFormProcMkr last, OpenXmlElement lastMergedNode)
		{
			M.TextMarkerLevel f = first.TopLevel as M.TextMarkerLevel;
			M.TextMarkerLevel l = last.TopLevel as M.TextMarkerLevel;

			// A deletion starting at the end of the document leaves no marker to shift.
			if (f.AtEnd)
				return;

			Paragraph lastMergedPara = null;
			if (lastMergedNode != null)
				lastMergedPara = lastMergedNode.Parent as Paragraph;

			OpenXmlElement lastEntityNode;
			int nodeOffset, txtOffset;
			bool hasMergedPos = GetLastMergedPosInfo(first, lastMergedPara, lastMergedNode, out lastEntityNode, out nodeOffset, out txtOffset);

			// Absolute character position where the deleted range begins.
			int pos = f.NodeTxtOffset + f.TxtOffset;
			// When the range runs to the end, everything after the start collapses onto the start;
			// no length is subtracted.
			if (l.AtEnd) {
				for (int i = 0; i < m_list.Count; i++)
				{
					DocxFormProcMkr mkr = m_list[i];
					if (!mkr.AtEnd)
					{
						M.TextMarkerLevel tl = mkr.FindMatchingLevel(f) as M.TextMarkerLevel;
						if (tl != null && tl.Node != null && !tl.AtEnd && tl.NodeTxtOffset + tl.TxtOffset >= f.NodeTxtOffset + f.TxtOffset)
						{
							// Markers at the start of the merged paragraph are moved to its last
							// text entity and skip the offset adjustment below.
							if (hasMergedPos && tl.Node == lastMergedPara && tl.AtNodeStart)
							{
								tl.Node = lastEntityNode;
								tl.SetTxtOffset(nodeOffset, txtOffset, false);
								continue;
							}
							int mpos = tl.NodeTxtOffset + tl.TxtOffset;
							if (M.TextMarkerLevel.CompareTo(f, tl) <= 0)
							{
								// Markers whose node was removed are reattached, either at the
								// merged position or at the end marker.
								if (pos <= mpos && tl.IsOrphanedNode())
								{
									if (hasMergedPos)
									{
										tl.Node = lastEntityNode;
										tl.SetTxtOffset(nodeOffset, txtOffset, false);
									}
									else
									{
										tl.Duplicate(l);
									}
								}
								if (mpos > pos && !tl.AtEnd)
								{
									if (tl.NodeTxtOffset > pos)
									{
										tl.NodeTxtOffset = pos;
										tl.TxtOffset = 0;
									}
									else if (tl.NodeTxtOffset == f.NodeTxtOffset && tl.TxtOffset > f.TxtOffset)
									{
										tl.TxtOffset = f.TxtOffset;
									}

								}
							}
						}
					}
				}
				return;
			}
			if (!((f.Node is Text) || f.AtNodeStart)) {
				GetFirstEntityNode(l.Node);
			}
			// Length of the deleted range in characters. Example: start 10, end 25 gives 15.
			int diff = l.NodeTxtOffset + l.TxtOffset - pos;
			for (int i = 0; i < m_list.Count; i++)
			{
				DocxFormProcMkr mkr = m_list[i];
				if (!mkr.AtEnd)
				{
					M.TextMarkerLevel tl = mkr.FindMatchingLevel(f) as M.TextMarkerLevel;
					if (tl != null && tl.Node != null && !tl.AtEnd)
					{
						if (hasMergedPos && tl.Node == lastMergedPara && tl.AtNodeStart)
						{
							tl.Node = lastEntityNode;
							tl.SetTxtOffset(nodeOffset, txtOffset, false);
							continue;
						}
						int mpos = tl.NodeTxtOffset + tl.TxtOffset;
						if (M.TextMarkerLevel.CompareTo(f, tl) <= 0)
						{
							// Only orphaned markers that fall inside the deleted range are
							// reattached.
							if (pos <= mpos && mpos <= pos + diff && tl.IsOrphanedNode())
							{
								if (hasMergedPos)
								{
									tl.Node = lastEntityNode;
									tl.SetTxtOffset(nodeOffset, txtOffset, false);
								}
								else
								{
									tl.Node = l.Node;
									tl.AtNodeStart = l.AtNodeStart;
								}
							}
							if (mpos > pos)
							{
								if (tl.NodeTxtOffset > pos)
								{
									// Positions after the range shift left by its length and are
									// clamped so none lands before its start.
									tl.NodeTxtOffset -= diff;
									if (tl.NodeTxtOffset < pos)
										tl.NodeTxtOffset = pos;
								}
								mpos -= diff;
								if (mpos < pos)
									mpos = pos;
								// TxtOffset is recomputed so NodeTxtOffset + TxtOffset still
								// equals the shifted absolute position.
								tl.TxtOffset = mpos - tl.NodeTxtOffset;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// This function is called to determine whether a marker is a member of the repository.
		/// </summary>
		public bool HasMarker(DocxFormProcMkr mkr)
		{
			foreach (DocxFormProcMkr m in m_list)
			{
				if (m == mkr) return true;
			}
			return false;
		}

		// Finds the first non-empty text run in the "root" element
		OpenXmlElement GetFirstEntityNode(OpenXmlElement root)
		{
			// Matches any child of a Run except its RunProperties, and does not descend into
			// RunProperties.
			return FindFirstMatchingNode(root, x => (x.Parent is Run && !(x is RunProperties)), x => x is RunProperties);
		}

		// Update a marker as if the "node" is getting deleted from the document.
		// If the marker path goes through the node, move the path to "followingNode" and set the offset to 0
		public void DeleteNodeUpdate(DocxFormProcMkr posToDelete, OpenXmlElement followingNode)
		{
			M.MarkerLevel topLevel = posToDelete.TopLevel;
			OpenXmlElement delNode = topLevel.Node;

			for (int i = 0; i < m_list.Count; i++)
			{
				DocxFormProcMkr mkr = m_list[i];

				if (!mkr.AtEnd)
				{
					M.TextMarkerLevel matchingLevel = mkr.FindMatchingLevel(topLevel) as M.TextMarkerLevel;
					if (matchingLevel != null)
					{
						OpenXmlElement node = matchingLevel.Node;

						// Walks up the ancestors; node equals delNode afterwards only if the
						// marker lies inside the deleted subtree.
						while (node != null && node != delNode)
							node = node.Parent;

						if (node == delNode)
						{
							matchingLevel.Node = followingNode;
							matchingLevel.AtNodeStart = true;
						}
					}
				}
			}
		}

		bool GetLastMergedPosInfo(DocxFormProcMkr first, Paragraph mergedPar, OpenXmlElement lastMergedNode, out OpenXmlElement lastMergedEntityNode, out int lastMergedNodeOffset, out int lastMergedTxtOffset)
		{
			// Returns false with zeroed outputs when there is no merged paragraph or the first
			// marker is not in text.
			if (mergedPar == null || !first.TopLevel.IsTextLevel())
			{
				lastMergedEntityNode = null;
				lastMergedNodeOffset = 0;
				lastMergedTxtOffset = 0;
				return false;
			}

			M.TextMarkerLevel l = (M.TextMarkerLevel)first.TopLevel;

			// Searches backwards from lastMergedNode for the last run content that is not run
			// properties.
			lastMergedEntityNode = FindLastMatchingNode(lastMergedNode, x => (x.Parent is Run && !(x is RunProperties)), x => x is RunProperties);

			if (lastMergedEntityNode == l.Node)
			{
				lastMergedNodeOffset = l.NodeTxtOffset;
				lastMergedTxtOffset = l.TxtOffset;
			}
			else if (lastMergedEntityNode is Text)
			{
				int txtSize = ((Text)lastMergedEntityNode).Text.Length;
				// Expresses the same absolute position relative to the end of the found Text.
				// Example: position 30 and a 4-character Text give node offset 26 and text offset
				// 4.
				lastMergedNodeOffset = l.NodeTxtOffset + l.TxtOffset - txtSize;
				lastMergedTxtOffset = txtSize;
			}
			else
			{
				lastMergedNodeOffset = l.NodeTxtOffset + l.TxtOffset;
				lastMergedTxtOffset = 0;
			}
			return true;
		}


		/// <summary>
		/// Gets the previous sibling of the node, skipping over empty runs
		/// </summary>
		protected OpenXmlElement GetPrevNonSkipNode(OpenXmlElement node, ElementTypeMatch skip)
		{
			OpenXmlElement sib = node.PreviousSibling();
			if (skip != null)
			{
				while (sib != null && skip(sib))
					sib = sib.PreviousSibling();
			}
			return sib;
		}

		/// <summary>
		/// Start at the last sibling node and search backwards to find a descendant matching the target entity. Used to find the target text/GIF/file entity of a paragraph region. For example, if the paragraph
		/// had a picture at the end of it, this would find the image. Skips all instance codes and run properties
		/// </summary>
		protected OpenXmlElement FindLastMatchingNode(OpenXmlElement lastSibNode, ElementTypeMatch match, ElementTypeMatch skip)
		{
			for (OpenXmlElement sib = lastSibNode; sib != null; sib = sib.PreviousSibling())
			{
				OpenXmlElement found = FindLastMatchingNodeInTree(sib, match, skip);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Starting at a given root and traversing backwards through its children until a match is found. skipping empty runs
		/// </summary>
		protected OpenXmlElement FindLastMatchingNodeInTree(OpenXmlElement root, ElementTypeMatch match, ElementTypeMatch skip)
		{
			if (root == null)
				return null;

			if (match(root))
				return root;

			// Children are visited last to first; siblings matching skip are passed over, but the
			// last child itself is always visited.
			for (OpenXmlElement node = root.LastChild; node != null; node = GetPrevNonSkipNode(node, skip))
			{
				OpenXmlElement found = FindLastMatchingNodeInTree(node, match, skip);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Gets the next sibling of the node, skipping over empty runs
		/// </summary>
		protected OpenXmlElement GetNextNonSkipNode(OpenXmlElement node, ElementTypeMatch skip)
		{
			OpenXmlElement sib = node.NextSibling();
			if (skip != null)
			{
				while (sib != null && skip(sib))
					sib = sib.NextSibling();
			}
			return sib;
		}

		/// <summary>
		/// Start at the starting sibling node and search forwards to find a descendant matching the target entity. Used to find the target text/GIF/file entity of a paragraph region. For example, if the paragraph
		/// had a picture at the start of it, this would find the image. Skips all empty runs
		/// </summary>
		protected OpenXmlElement FindFirstMatchingNode(OpenXmlElement firstSibNode, ElementTypeMatch match, ElementTypeMatch skip)
		{
			for (OpenXmlElement sib = firstSibNode; sib != null; sib = sib.NextSibling())
			{
				OpenXmlElement found = FindFirstMatchingNodeInTree(sib, match, skip);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Starting at a given root and traversing forwards through its children until a match is found. skipping empty runs
		/// </summary>
		protected OpenXmlElement FindFirstMatchingNodeInTree(OpenXmlElement root, ElementTypeMatch match, ElementTypeMatch skip)
		{
			if (root == null)
				return null;

			if (match(root))
				return root;

			// Children are visited first to last; siblings matching skip are passed over, but the
			// first child itself is always visited.
			for (OpenXmlElement node = root.FirstChild; node != null; node = GetNextNonSkipNode(node, skip))
			{
				OpenXmlElement found = FindFirstMatchingNodeInTree(node, match, skip);
				if (found != null)
					return found;
			}
			return null;
		}

		// Update a marker as if the "node" is getting deleted from the document.
		// If the marker path goes through the node, move the path to "nextNode" and set the offset to 0
		public void NodeDeletionUpdate(OpenXmlElement deletedNode, OpenXmlElement nextNode, bool nextAtStart)
		{
			for (int i = 0; i < m_list.Count; i++)
			{
				DocxFormProcMkr mkr = m_list[i];

				if (mkr.AtEnd)
					continue;

				// Every level is checked, so a marker whose outer level lies in the deleted
				// subtree is moved as well as one whose top level does.
				for (int curLevel = 0; curLevel < mkr.LevelCount; curLevel++)
				{
					M.MarkerLevel level = mkr.GetLevel(curLevel);

					if (IsNodeInTree(deletedNode, level.Node))
					{
						level.Node = nextNode;
						if (level.IsTextLevel())
						{
							M.TextMarkerLevel tlevel = (M.TextMarkerLevel)level;
							if (!tlevel.AtEnd)
								tlevel.SetTxtOffset(tlevel.NodeTxtOffset + tlevel.TxtOffset, 0, nextAtStart);
						}
					}
				}
			}
		}

		/// <summary>
		/// Update all markers following (but do not effect this inserted content)
		/// </summary>
		public void InsertionUpdate(DocxFormProcMkr insAt, int nInsSize, bool insertBeforeNode)
		{
			// A zero-length insertion moves nothing.
			if (nInsSize == 0)
				return;

			OpenXmlPart ipart = insAt.TopLevel.Part;
			M.TextMarkerLevel inTxtLevel = insAt.TopLevel as M.TextMarkerLevel;

			for (int i = 0; i < m_list.Count; i++)
			{
				DocxFormProcMkr mkr = m_list[i];

				// The marker used as the insertion point is not moved, so it stays in front of the
				// inserted content.
				if (mkr.AtEnd || mkr == insAt)
					continue;

				for (int curLevelIdx = 0; curLevelIdx < mkr.LevelCount; curLevelIdx++)
				{
					M.MarkerLevel level = mkr.GetLevel(curLevelIdx);

					// Only text levels in the same document part as the insertion can be affected.
					if (level.Part != ipart || !level.IsTextLevel())
						continue;

					M.TextMarkerLevel tlevel = (M.TextMarkerLevel)level;
					int levelOffCompare = DocxFormProcMkr.CompareLevels(inTxtLevel, tlevel);
					// Markers after the insertion point shift; a marker at the same point shifts
					// only when the content goes in front of its node.
					if (levelOffCompare < 0 || (levelOffCompare == 0 && insertBeforeNode))
					{
						if (tlevel.Node != null && tlevel.Node == inTxtLevel.Node && !insertBeforeNode)
						{
							// Make the marker advance past any text inserted at its insertion point
							tlevel.TxtOffset += nInsSize;
							tlevel.AtNodeStart = false;
						}
						else
						{
							// Just advance NodeOffset, since TxtOffset will be relative to the same (moved) Text object
							tlevel.NodeTxtOffset += nInsSize;
						}
					}
				}
			}
		}

		public void MoveMarkersLeftFromNode(OpenXmlElement from, OpenXmlElement to)
		{
			int txtSize = 0;
			// Markers move to the end of "to"; a non-Text target counts as zero characters.
			if (to is Text)
				txtSize = ((Text)to).Text.Length;

			for (int i = 0; i < m_list.Count; i++)
			{
				DocxFormProcMkr mkr = m_list[i];

				// Move all markers pointing at the node being deleted. 
				if (mkr.TopLevel.Node == from)
				{
					mkr.TopLevel.Node = to;
					if (mkr.TopLevel is M.TextMarkerLevel)
					{
						M.TextMarkerLevel tlevel = (M.TextMarkerLevel)mkr.TopLevel;
						tlevel.SetTxtOffset(tlevel.NodeTxtOffset - txtSize, txtSize, false);
					}
				}
			}
		}

		public void SplitUpdate(DocxFormProcMkr splitAt, OpenXmlElement newRightNode)
		{
			M.TextMarkerLevel splitAtTxtLevel = splitAt.TopLevel as M.TextMarkerLevel;
			// Characters left of the split point stay in the original node.
			int leftSide = splitAtTxtLevel.TxtOffset;
			OpenXmlElement splitNode = splitAtTxtLevel.Node;

			for (int i = 0; i < m_list.Count; i++)
			{
				DocxFormProcMkr mkr = m_list[i];

				M.MarkerLevel level = mkr.FindMatchingLevel(splitAtTxtLevel);
				M.TextMarkerLevel txtLevel = level as M.TextMarkerLevel;
				if (txtLevel != null)
				{
					// Only markers inside the split node and right of the split point move;
					// markers exactly at the split stay on the left.
					if (level.Node == splitNode && txtLevel.TxtOffset > splitAtTxtLevel.TxtOffset)
					{
						txtLevel.Node = newRightNode;
						// Absolute position is unchanged. Example: split at 4, marker at TxtOffset
						// 9 becomes offset 5 in the new node with NodeTxtOffset increased by 4.
						txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset + leftSide, txtLevel.TxtOffset - leftSide, true);
					}
				}
			}
		}

		/// <param name="mkr">marker to be updated</param>
		public void UpdateMarkerPos(DocxFormProcMkr mkr)
		{
			for (int i = 0; i < m_list.Count; i++)// Enumerate the list of FormProc markers in the repository
			{
				if (mkr == m_list[i])
				{
					m_list[i] = mkr;// If the input marker is found in the repository, over-write the entry
					break;
				}
			}
		}

		/// <summary>
		/// Change marker positions pointing at the empty paragraph that is being deleted. This function will move the markers to the beginning of the next paragraph, or to the end if there is none
		/// </summary>
		public void DeleteEmptyParagraphUpdate(Paragraph deletedParagraph, Paragraph nextParagraph)
		{
			foreach (DocxFormProcMkr mkr in m_list)// Enumerate the list of FormProc markers in the repository
			{
				// Every level is checked, innermost first, because any of them may sit inside the
				// removed paragraph.
				for (int i = mkr.LevelCount - 1; i >= 0; i--)
				{
					// The nodes that are to be deleted must be child nodes of the deleted paragraph
					M.MarkerLevel node = mkr.GetLevel(i);
					if (node.Node == deletedParagraph || DocxUtil.NodeHasAncestor(node.Node, deletedParagraph))
					{
						if (nextParagraph != null)
						{
							node.Node = nextParagraph;
							node.AtNodeStart = true;
						}
						else
							node.SetPosToEnd();
					}
				}
			}
		}

		void InternalDeleteMarker(DocxFormProcMkr mkr)
		{
			m_list.Remove(mkr);
		}

		bool IsNodeInTree(OpenXmlElement root, OpenXmlElement node)
		{
			if (root == node)
				return true;

			for (OpenXmlElement child = root.FirstChild; child != null; child = child.NextSibling())
			{
				if (IsNodeInTree(child, node))
					return true;
			}
			return false;
		}

		protected delegate bool ElementTypeMatch(OpenXmlElement x);
	}
}
