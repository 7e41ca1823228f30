using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using wp = DocumentFormat.OpenXml.Wordprocessing;
using a = DocumentFormat.OpenXml.Drawing;
using dw = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using c = DocumentFormat.OpenXml.Drawing.Charts;
using EvmeDex.Platform.FormProc.OpenXml.MarkerLevels;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	public partial class DocxFormProc : DocxBaseFormProc, INotesBroker, IDisposable
	{

        private bool HasKeepHeaderFooter<T>(DocxFormProc.InsertOptions options) where T : wp.HeaderFooterReferenceType
        {
			if (typeof(T) == typeof(wp.HeaderReference))
				return options.HasFlag(DocxFormProc.InsertOptions.KeepHeader);

			else if (typeof(T) == typeof(wp.FooterReference))
				return options.HasFlag(DocxFormProc.InsertOptions.KeepFooter);

			else throw new ArgumentException("Unexpected type.", nameof(T));
		}

		/// <summary>
		/// Requires lastSectProps and parentSectProps; throws when either is null. With no
		/// firstSectProps nothing moves and only the header/footer references stay where they are.
		/// </summary>
		private void MergeOtherSectionProps(wp.SectionProperties firstSectProps, wp.SectionProperties lastSectProps, wp.SectionProperties parentSectProps)
		{
			if (lastSectProps == null || parentSectProps == null)
				throw new Exception("Some required section properties are missing.");
			else if (firstSectProps != null)
			{
				// move data from the parent's inherited section properties to the first candidate's entry
				// we must remove some inherited props (like headers/footers) on the first candidate before moving
				// this is done in a way that allows us to disguinish explicit from implicit later on.
				MoveOtherSectionProps(parentSectProps, firstSectProps);

				// move data back out of the first node to last candidate's entry and finish reconciling section properties
				MoveOtherSectionProps(lastSectProps, parentSectProps);
			}
		}

		private void MoveOtherSectionProps(wp.SectionProperties srcProps, wp.SectionProperties dstProps)
		{
			// prep props list -- remove props for processing
			var otherProps = RemoveOtherSectionProps(srcProps);
			// The destination's own non-header/footer settings are discarded, so after the move it
			// holds only the source's settings plus its existing header/footer references.
			RemoveOtherSectionProps(dstProps);

			// add props to last candidate's entry
			AddSectionProps(otherProps, dstProps);
		}


		private List<OpenXmlElement> RemoveOtherSectionProps(wp.SectionProperties sectProps)
        {
			// Header and footer references stay on their section; every other child (page size,
			// margins, columns and so on) counts as an "other" property and moves.
			var otherProps = sectProps.ChildElements.Where(n => !(n is wp.HeaderFooterReferenceType)).ToList();
			otherProps.ForEach(p => p.Remove());
			return otherProps;
        }

		private void AddSectionProps(IEnumerable<OpenXmlElement> srcProps, wp.SectionProperties targetSectProps)
        {
			// Elements are placed in source order at the front, ahead of any remaining
			// header/footer references. For source [A,B,C] the result is [A,B,C,refs...].
			OpenXmlElement prevInsertedProp = null;

			foreach (var p in srcProps)
            {
				if (prevInsertedProp == null)
                {
					targetSectProps.PrependChild(p);
					prevInsertedProp = p;
					continue;
                }

				targetSectProps.InsertAfter(p, prevInsertedProp);
				prevInsertedProp = p;
			}
        }

		private void ReconcileLastMergedNode(DocxFormProcMkr dstMkr, InsertionType insertionType, ref OpenXmlElement lastNode)
        {
			// Text, paragraph and content-control nodes already mark a usable end position and are
			// left unchanged.
			if (lastNode is wp.Text || lastNode is wp.Paragraph || lastNode is wp.SdtElement)
				return;

			if (lastNode is wp.Run lastRun)
            {
				// A run is normalised to end in a Text node, appending an empty one if needed, so
				// lastNode always points at text inside the run.
				if (lastNode.LastChild is wp.Text)
                {
					lastNode = lastNode.LastChild;
					return;
                }

				var newTxt = new wp.Text();
				lastNode.AppendChild(newTxt);
				lastNode = newTxt;
				return;
            }

			OpenXmlElement candNode = FindLastPositionCandidate(dstMkr, insertionType, lastNode);

			// if candidate is in preceding para, append after last node
			if (candNode == null)
            {
				// Ensure we insert into paragraph if coming from contents, footnote, or header/footer
				if (lastNode != null && lastNode.Parent is wp.Paragraph)
                {
					var newTxt = new wp.Text();
					var newRun = new wp.Run(newTxt);
					lastNode.InsertAfterSelf(newRun);
					lastNode = newTxt;
					return;
				}

				lastNode = dstMkr.TopLevel.Node;
				// For a replacement the marker node is being replaced, so the position is taken
				// from the node just before it.
				if (insertionType == InsertionType.Replacement)
					lastNode = lastNode.PreviousSibling();              // keep this inside else if relocating node

				return;
            }

			if (candNode is wp.Run)
            {
				lastNode = candNode.LastChild;
				if (!(lastNode is wp.Text))
				{
					lastNode = new wp.Text();
					candNode.AppendChild(lastNode);
				}

				return;
			}

			// A text position cannot sit inside a content control, so an empty run is placed after
			// it to hold the end position.
			if (candNode is wp.SdtElement)
            {
				lastNode = new wp.Text();
				candNode.InsertAfterSelf(new wp.Run(lastNode));
				return;
            }

			lastNode = candNode;
		}

		private OpenXmlElement FindLastPositionCandidate(DocxFormProcMkr dstMkr, InsertionType insertionType, OpenXmlElement lastNode)
		{
			OpenXmlElement curNode = lastNode;
			OpenXmlElement bottomBound = dstMkr.TopLevel.Node; // we search above this node
			// In a replacement the marker node itself is consumed, so the search stops one sibling
			// earlier.
			if (insertionType == InsertionType.Replacement)
				bottomBound = bottomBound.PreviousSibling();

			// Walks backwards over siblings, searching each subtree, until reaching the bound.
			// Null means nothing usable lies between lastNode and the marker.
			while (curNode != null && curNode != bottomBound)
            {
				OpenXmlElement checkNode = FindLastPositionCandidate(curNode);
				if (checkNode != null)
					return checkNode;

				curNode = curNode.PreviousSibling();
            }

			return null;
		}

		private OpenXmlElement FindLastPositionCandidate(OpenXmlElement root)
		{
			// Depth-first from the last child, so the result is the deepest-last text-bearing
			// element; returns null when the subtree holds none.
			if (root is wp.Text || root is wp.Paragraph || root is wp.SdtElement || root is wp.Run)
				return root;

			OpenXmlElement curNode = root.LastChild;
			while(curNode != null)
            {
				OpenXmlElement checkNode = FindLastPositionCandidate(curNode);
				if (checkNode != null)
					return checkNode;

				curNode = curNode.PreviousSibling();
			}

			return null;
		}
		private void PrependSourceNodes(bool atEndPara, OpenXmlElement srcNode, ref OpenXmlElement dstNode, ref int nInsSize, ref bool insertedContent, DocxFormProcMkr dstMkr, wp.SectionProperties dstParaSectProps, List<OpenXmlElement> precedingCrossNodes, OpenXmlElement dstBoundaryChild, out OpenXmlElement lastNode)
		{
			TextMarkerLevel dstMkrTxt = (TextMarkerLevel) dstMkr.TopLevel;

			// The prepend target is the sibling before the boundary child. When there is none, a
			// temporary empty paragraph serves as an anchor and is removed at the end.
			dstNode = dstBoundaryChild.PreviousSibling();

			OpenXmlElement newParaNode = null;
			if (dstNode == null)
			{
				newParaNode = new wp.Paragraph();
				dstBoundaryChild.InsertBeforeSelf(newParaNode);
				dstNode = newParaNode;
			}

			dstMkrTxt.Node = dstNode;
			dstMkrTxt.AtNodeStart = false;

			// insert any cross structure nodes before current marker location
			if (precedingCrossNodes != null)
			{
				foreach (OpenXmlElement srcCrossNode in precedingCrossNodes)
				{
					// A cross node may already be the anchor; moving it onto itself would detach
					// it.
					if (dstNode != srcCrossNode)
					{
						srcCrossNode.Remove();
						dstNode.InsertAfterSelf(srcCrossNode);
						dstNode = srcCrossNode;
					}
				}
			}

			if (srcNode != null)
			{
				OpenXmlElement srcNodeNext = srcNode.NextSibling();     // save for later;

				// insert source nodes into the sub level structure until reach have reached the last child in a subtree.
				// or we run out of nodes in the source;
				while (!NodeBeginsEndingParagraphLevelEntity(srcNode))
				{
					insertedContent = true;
					dstNode = InsertNode(srcNode, dstNode, ref nInsSize);
					srcNode = srcNodeNext;
					// Assumes the loop stops before srcNodeDup runs out; the ending-entity test
					// returns true once no sibling follows.
					srcNodeNext = srcNodeNext.NextSibling();
				}
			}

			// now try to merge nodes
			lastNode = dstNode;

			// merge the seam matching nodes
			bool srcBoundaryIsSectBreak = IsSectBreakPara(srcNode);
			if (srcNode != null && !(srcNode is wp.SectionProperties))
			{
				insertedContent = true;

				OpenXmlElement savSrcNext = srcNode.NextSibling();

				// check whether we can merge the last paragraph.
				var dstSave = dstNode.NextSibling();
				// Section-break paragraphs are never merged; their paragraph mark has to stay so
				// the break survives.
				if (!atEndPara && dstSave is wp.Paragraph && srcNode is wp.Paragraph && !srcBoundaryIsSectBreak)
				{
					MergeLastParagraphs_Prepend(srcNode, dstSave, ref nInsSize, ref lastNode);
				}
				else
				{
					lastNode = dstNode = InsertNode(srcNode, dstNode, ref nInsSize);
				}

				srcNode = savSrcNext;
				dstNode = dstSave;
			}


			// if there's a matching section break on the destination node and a section break in source, we must merge them.
			if (dstParaSectProps != null)
			{
				// A non-null dstParaSectProps assumes dstBoundaryChild is a paragraph; the cast
				// throws otherwise.
				var dstPara = (wp.Paragraph)dstBoundaryChild;
				if (dstPara.ParagraphProperties == null)
					dstPara.ParagraphProperties = new wp.ParagraphProperties();

				dstPara.ParagraphProperties.SectionProperties = dstParaSectProps;
			}

			// check to see if a paragraph was inserted from our swapping and fixup the bookmark levels
			if (newParaNode != null)
			{
				// The marker moves to whatever followed the temporary anchor before the anchor is
				// dropped, so it never points at a removed node.
				dstMkrTxt.Node = newParaNode.NextSibling();
				dstMkrTxt.AtNodeStart = true;
				newParaNode.Remove();
			}
		}

		private void InsertSourceNodes(bool atEndPara, OpenXmlElement srcNode, ref OpenXmlElement dstNode, ref int nInsSize, ref bool insertedContent,
				DocxFormProcMkr dstMkr, wp.SectionProperties dstParaSectProps, wp.Paragraph dstPara, bool childrenNeedMultipleParagraphs, out OpenXmlElement lastNode)
		{
			wp.Paragraph dstParaNode = null;

			// check and see if children need mupltiple paragraphs and automatically split this paragraph in advance.
			// then swap the section properties and clear it out for later use.
			if (!atEndPara & childrenNeedMultipleParagraphs)
			{
				SplitParaForInsert(dstMkr);

				if (dstParaSectProps != null)
				{
					((wp.Paragraph)dstPara.NextSibling()).ParagraphProperties.SectionProperties = dstParaSectProps;
					dstParaSectProps = null;
				}
			}


			// start processing
			insertedContent = true;

			// if the source paragraph is a section break, we're going to strip it in order to merge without extra para breaks and save aside.
			// we'll put it back when we're done
			wp.SectionProperties srcPara = null;
			// The source break is detached so the first paragraph merges without an extra
			// paragraph mark, then reattached as a clone on dstPara.
			if (IsSectBreakPara(srcNode))
			{
				srcPara = ((wp.Paragraph)srcNode).ParagraphProperties.SectionProperties;
				srcPara.Remove();
			}

			// get the destination node, usually marked by the deletion marker.
			if (IsCrossStructureNode(srcNode))
			{
				// this only happens from the srcNode direction.
				dstNode = MergeFirstCrossStructureNodes(dstMkr, ref srcNode);
			}
			else
			{
				dstNode = dstMkr.TopLevel.Node;
				// The first paragraph's runs go after dstNode, so a marker at the start of its node
				// takes the node before it.
				if (dstMkr.TopLevel.AtNodeStart && dstNode.PreviousSibling() != null)
					dstNode = dstNode.PreviousSibling();
			}

			// merge the first node into the existing structure, swallowing text pieces and inserting paragraphs
			dstNode = MergeFirstNode(ref srcNode, dstNode, ref nInsSize, out lastNode);
			if (dstNode is wp.Paragraph)
				dstParaNode = (wp.Paragraph)dstNode;

			// if there's a section break, add it back here
			if (srcPara != null)
			{
				if (dstPara.ParagraphProperties == null)
					dstPara.ParagraphProperties = new wp.ParagraphProperties();

				// This assumes dstPara is non-null whenever the source starts with a section-break
				// paragraph.
				dstPara.ParagraphProperties.SectionProperties = (wp.SectionProperties) srcPara.CloneNode(true);
			}

			srcNode = srcNode.NextSibling();

			// insert remaining node structure into the sub level structure until there are no more nodes;
			bool srcBoundaryIsSectBreak;
			if (srcNode != null)
			{
				OpenXmlElement srcNodeNext = srcNode.NextSibling();     // save for later

				while (!NodeBeginsEndingParagraphLevelEntity(srcNode))
				{
					insertedContent = true;
					dstNode = InsertNode(srcNode, dstNode, ref nInsSize);
					dstParaNode = dstNode is wp.Paragraph ? (wp.Paragraph)dstNode : null;
					srcNode = srcNodeNext;
					srcNodeNext = srcNodeNext.NextSibling();
				}
			}
			srcBoundaryIsSectBreak = IsSectBreakPara(srcNode);

			// now try to merge nodes at the boundary
			if (srcNode != null && !(srcNode is wp.SectionProperties))
			{
				insertedContent = true;

				// check if this this last paragraph
				var dstCur = dstNode.NextSibling();

				// Merging is skipped while a destination section break is still pending, because
				// that break needs its own paragraph after the inserted content.
				if (!atEndPara && dstParaSectProps == null && dstCur is wp.Paragraph && srcNode is wp.Paragraph && !srcBoundaryIsSectBreak)
				{
					MergeLastParagraphs_Insert(srcNode, dstCur, ref nInsSize, ref lastNode);
					dstParaNode = (wp.Paragraph)dstCur;
				}
				else
				{
					lastNode = dstNode = InsertNode(srcNode, dstNode, ref nInsSize);
					if (lastNode is wp.Paragraph)
						dstParaNode = (wp.Paragraph)lastNode;
				}
			}

			// if there's a matching section break on the destination node and a section break in source, we must merge them.
			if (dstParaSectProps != null)
			{

				// create a new node here.
				if (dstParaNode == null || srcBoundaryIsSectBreak || IsSectBreakPara(dstParaNode))
				{
					dstParaNode = new wp.Paragraph();
					if (dstPara != null && dstPara.ParagraphProperties != null)
						dstParaNode.ParagraphProperties = (wp.ParagraphProperties) dstPara.ParagraphProperties.CloneNode(true);

					dstNode.InsertAfterSelf(dstParaNode);
				}

				if (dstParaNode.ParagraphProperties == null)
					dstParaNode.ParagraphProperties = new wp.ParagraphProperties();

				dstParaNode.ParagraphProperties.SectionProperties = dstParaSectProps;
			}
		}

		private bool NodeBeginsEndingParagraphLevelEntity(OpenXmlElement node)
		{
			// Cross-structure nodes that follow a paragraph are skipped, so a paragraph trailed
			// only by such nodes still counts as the last entity before the body's sectPr or the
			// end.
			if (node is wp.Paragraph)
            {
				node = node.NextSibling();
				if (IsCrossStructureNode(node))
                {
					do
					{
						node = node.NextSibling();
					} while (IsCrossStructureNode(node));
				}

				if (node == null || node is wp.SectionProperties)
					return true;

				return false;
			}
			else
            {
				node = node.NextSibling();
				return node == null || node is wp.SectionProperties;
			}
		}

		private OpenXmlElement MergeFirstCrossStructureNodes(DocxFormProcMkr dstMkr, ref OpenXmlElement srcNode)
		{
			OpenXmlElement dstCrossNodePrev = dstMkr.TopLevel.Node;
			// The clones go after the parent of the marker node, at paragraph level, not inside
			// the paragraph.
			dstCrossNodePrev = dstCrossNodePrev.Parent;

			OpenXmlElement dstCrossNode = null;
			do
			{
				// Source nodes are cloned rather than moved, so the source body keeps its
				// structure for the caller's traversal.
				OpenXmlElement dstXNode = srcNode.CloneNode(true);
				dstCrossNodePrev.InsertAfterSelf(dstXNode);
				dstCrossNode = dstXNode;
				dstCrossNodePrev = dstXNode;
				srcNode = srcNode.NextSibling();

			} while (IsCrossStructureNode(srcNode));

			return dstCrossNode;
		}

		// main replacement method
		private void ReplaceSourceNodes(bool atEndPara, OpenXmlElement srcNode, ref OpenXmlElement dstNode, ref int nInsSize, ref bool insertedContent, DocxFormProcMkr dstMkr, wp.SectionProperties dstParaSectProps, List<OpenXmlElement> precedingCrossNodes, wp.Paragraph dstPara, out OpenXmlElement lastNode)
		{
			TextMarkerLevel dstMkrTxt = (TextMarkerLevel) dstMkr.TopLevel;

			wp.Paragraph dstParaNode = null;

			dstNode = ReplaceFirstNode(srcNode, dstMkr, ref nInsSize);
			dstMkr.TopLevel.Node = dstNode;
			dstMkrTxt = (TextMarkerLevel) dstMkr.TopLevel;
			// The marker offset is reset to sit at the start of the replacing node.
			dstMkrTxt.SetTxtOffset(dstMkrTxt.NodeTxtOffset, 0, true);

			if (dstNode is wp.Paragraph)
				dstParaNode = (wp.Paragraph)dstNode;

			// insert any cross structure nodes before current marker location 
			if (precedingCrossNodes != null)
			{
				foreach (OpenXmlElement srcCrossNode in precedingCrossNodes)
				{
					if (dstNode != srcCrossNode)
					{
						srcCrossNode.Remove();
						// Here the cross nodes go before the replacement node, the reverse of the
						// prepend path.
						dstNode.InsertBeforeSelf(srcCrossNode);
					}
				}
			}

			srcNode = srcNode.NextSibling();
			if (srcNode != null)
			{
				OpenXmlElement srcNodeNext = srcNode.NextSibling();     // save for later;

				// insert source nodes into the sub level structure; we've alerady ruled out the consumed field characters.
				while (srcNodeNext != null && !(srcNodeNext is wp.SectionProperties))
				{
					insertedContent = true;
					dstNode = InsertNode(srcNode, dstNode, ref nInsSize);
					dstParaNode = dstNode is wp.Paragraph ? (wp.Paragraph)dstNode : null;
					srcNode = srcNodeNext;
					srcNodeNext = srcNodeNext.NextSibling();
				}
			}

			// now try to merge nodes at the boundary
			lastNode = dstNode;

			// merge the seam matching nodes
			bool srcBoundaryIsSectBreak = IsSectBreakPara(srcNode);
			if (srcNode != null && !(srcNode is wp.SectionProperties))
			{
				insertedContent = true;

				var dstCurNode = dstNode.NextSibling();

				// try to merge the last paragraphs.
				if (!atEndPara && dstParaSectProps == null && dstCurNode is wp.Paragraph && srcNode is wp.Paragraph && !srcBoundaryIsSectBreak)
				{
					MergeLastParagraphs(srcNode, dstCurNode, ref nInsSize, ref lastNode);
					dstParaNode = (wp.Paragraph)dstCurNode;
				}
				else
				{
					lastNode = dstNode = InsertNode(srcNode, dstNode, ref nInsSize);
					if (lastNode is wp.Paragraph)
						dstParaNode = (wp.Paragraph)lastNode;
				}
			}

			// if there's a matching section break on the destination node and a section break in source, we must merge them.
			if (dstParaSectProps != null)
			{
				if (dstParaNode == null || srcBoundaryIsSectBreak)
				{
					// For a replacement the break paragraph is a deep copy of dstPara (or a new
					// paragraph) and is only returned through lastNode, not inserted here.
					dstParaNode = dstPara != null ? (wp.Paragraph)dstPara.CloneNode(true) : new wp.Paragraph();
					lastNode = dstNode = dstParaNode;
				}

				if (dstParaNode.ParagraphProperties == null)
					dstParaNode.ParagraphProperties = new wp.ParagraphProperties();

				dstParaNode.ParagraphProperties.SectionProperties = dstParaSectProps;
			}
		}

		private void MergeLastParagraphs(OpenXmlElement srcNode, OpenXmlElement nextDstNode, ref int nInsSize, ref OpenXmlElement lastNode)
		{
			// nInsSize grows by the merged paragraph's text length. A source paragraph reading
			// "abc" adds 3.
			nInsSize += srcNode.InnerText.Length;
			OpenXmlElement srcNodeDup = srcNode.CloneNode(true);
			// Source runs go after the destination's paragraph properties, or at index 0 when
			// there are none, so pPr stays the first child.
			OpenXmlElement dstNodeLast = nextDstNode.FirstChild;             // we skip paragraph properties at the beginning;
			if (!(dstNodeLast is wp.ParagraphProperties))
				dstNodeLast = null;

			OpenXmlElement nextSrcNode;
			for (var curSrcNode = srcNodeDup.FirstChild; curSrcNode != null; curSrcNode = nextSrcNode)
			{
				nextSrcNode = curSrcNode.NextSibling();
				curSrcNode.Remove();
				// The source's paragraph properties are dropped, and the destination paragraph
				// keeps its own formatting.
				if (!(curSrcNode is wp.ParagraphProperties))
				{
					if (dstNodeLast == null)
						nextDstNode.InsertAt(curSrcNode, 0);
					else
						dstNodeLast.InsertAfterSelf(curSrcNode);

					lastNode = dstNodeLast = curSrcNode;
				}
			}
		}

		private void MergeLastParagraphs_Prepend(OpenXmlElement srcNode, OpenXmlElement nextDstNode, ref int nInsSize, ref OpenXmlElement lastNode)
		{
			MergeLastParagraphs_Insert(srcNode, nextDstNode, ref nInsSize, ref lastNode);
		}

		private void MergeLastParagraphs_Insert(OpenXmlElement srcNode, OpenXmlElement nextDstNode, ref int nInsSize, ref OpenXmlElement lastNode)
		{
			nInsSize += srcNode.InnerText.Length;
			OpenXmlElement srcNodeDup = srcNode.CloneNode(true);
			OpenXmlElement dstNodeLast = nextDstNode.FirstChild;             // we skip paragraph properties at the beginning;
			if (!(dstNodeLast is wp.ParagraphProperties))
				dstNodeLast = null;

			OpenXmlElement nextSrcNode;
			for (var curSrcNode = srcNodeDup.FirstChild; curSrcNode != null; curSrcNode = nextSrcNode)
			{
				nextSrcNode = curSrcNode.NextSibling();
				curSrcNode.Remove();
				if (!(curSrcNode is wp.ParagraphProperties))
				{
					if (dstNodeLast == null)
						nextDstNode.InsertAt(curSrcNode, 0);
					else
						dstNodeLast.InsertAfterSelf(curSrcNode);

					dstNodeLast = lastNode = curSrcNode;
				}
			}

			// now move any cross structure nodes following
			srcNode = srcNode.NextSibling();
			// Cross-structure nodes trailing the merged source paragraph are cloned into the same
			// destination paragraph after the merged runs.
			while(srcNode != null && IsCrossStructureNode(srcNode))
            {
				srcNodeDup = srcNode.CloneNode(true);
				if (dstNodeLast == null)
					nextDstNode.InsertAt(srcNodeDup, 0);
				else
					dstNodeLast.InsertAfterSelf(srcNodeDup);

				dstNodeLast = srcNodeDup;
				srcNode = srcNode.NextSibling();
			}
		}

		private void GetPrecedingCrossStructureNodes(OpenXmlElement posNode, OpenXmlElement bound, out List<OpenXmlElement> precedingCrossNodes)
		{
			precedingCrossNodes = null;
			OpenXmlElement curNode = posNode;
			// Items are inserted at the front, so the list stays in document order even though the
			// scan runs backwards.
			while(FindPrevMatchingNode(ref curNode, bound, x => IsCrossStructureNode(x)))
            {
				if (precedingCrossNodes == null)
					precedingCrossNodes = new List<OpenXmlElement>();

				precedingCrossNodes.Insert(0, curNode);
            }

			precedingCrossNodes = RemoveMatchingPairs(precedingCrossNodes);
		}

		private void GetFollowingCrossStructureNodes(OpenXmlElement posNode, OpenXmlElement bound, out List<OpenXmlElement> followingCrossNodes)
		{
			followingCrossNodes = null;
			OpenXmlElement curNode = posNode;
			// the null match must be an element that stops searching; https://stackoverflow.com/questions/49713849/openxml-wordprocessingsectionproperties-placement
			while(FindNextMatchingNodeEx(ref curNode, bound, x => IsCrossStructureNode(x), null, x => IsBottomFieldElement(x)))
            {
				if (followingCrossNodes == null)
					followingCrossNodes = new List<OpenXmlElement>();

				followingCrossNodes.Add(curNode);
			}

			followingCrossNodes = RemoveMatchingPairs(followingCrossNodes);
		}

		private bool ChildrenNeedMultipleParagraphs(wp.Body body)
        {
			var node = body.FirstChild;
			wp.Paragraph pNode = null;

			// Leading cross-structure nodes are ignored. Any other non-paragraph block before the
			// first paragraph needs multiple paragraphs.
			while(node != null && pNode == null)
            {
				if (node is wp.Paragraph)
					pNode = (wp.Paragraph) node;
				else if (!IsCrossStructureNode(node))
					return true;

				node = node.NextSibling();
			}

			if (pNode != null && IsSectBreakPara(pNode))
				return true;

			// After the first paragraph, anything other than cross-structure nodes up to the
			// body's sectPr means more than one paragraph.
			while (node != null && !(node is wp.SectionProperties))
			{
				if (!IsCrossStructureNode(node))
					return true;

				node = node.NextSibling();
			}

			return false;
		}
		public OpenXmlElement MergeFirstNode(ref OpenXmlElement srcNode, OpenXmlElement dstNode, ref int nInsSize, out OpenXmlElement lastNode)
		{
			lastNode = null;
			wp.Paragraph dstPara = GetParaNode(dstNode);
			// Returns null, with lastNode null, when dstNode has no enclosing paragraph.
			if (dstPara == null)
				return null;

			// make sure we merge the runs involved
			nInsSize += GetTreeTextLen(srcNode);

			if (srcNode is wp.Paragraph srcPara)
			{
				// insert a copy of the paragraph at destination.  this will transfer text runs and delete/bookmark nodes.
				// bookmarks are really useless since we can replace them and their unlikely to be on a boundary.
				lastNode = InsertParaContentAfter(srcPara, dstNode);

				if (IsCrossStructureNode(srcNode.NextSibling()))
                {
					srcNode = srcNode.NextSibling();
					lastNode = AppendCrossStructureNodes(lastNode, ref srcNode);
				}

				return dstPara;
			}

			// holding structure node, put it directly after the destination para node, which will always hold the deletion marker.
			OpenXmlElement srcNodeDup = srcNode.CloneNode(true);
			dstPara.InsertAfterSelf(srcNodeDup);

			// for empty paragraphs, delete them and add the deletion so we can move anything between the para and the run we are placing.
			if (IsEmptyPara(dstPara))
			{
				dstPara.Remove();
				m_mkrRepository.NodeDeletionUpdate(dstPara, srcNodeDup, true);
			}

			lastNode = srcNodeDup;
			return srcNodeDup;
		}

		private OpenXmlElement AppendCrossStructureNodes(OpenXmlElement dstNode, ref OpenXmlElement srcNode)
        {
			var prepDstNode = dstNode;
			var prepSrcNode = srcNode;
			do
            {
				srcNode = prepSrcNode;
				OpenXmlElement srcNodeDup = srcNode.CloneNode(true);
				prepDstNode.InsertAfterSelf(srcNodeDup);
				dstNode = srcNodeDup;
				prepDstNode = srcNodeDup;
				prepSrcNode = srcNode.NextSibling();
			} while (IsCrossStructureNode(prepSrcNode));

			return dstNode;

		}

	}
}
