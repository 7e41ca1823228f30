using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EvmeDex.Platform.FormProc.OpenXml.MarkerLevels;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	public partial class DocxFormProc : DocxBaseFormProc, INotesBroker, IDisposable
	{
		/// <summary>
		/// Numbering definitions are detached into dictionaries so that merging can renumber or
		/// reuse them before they are written back in ReplaceNumberingLists.
		/// </summary>
		private void ExtractNumberingLists()
		{
			m_abstractNumIdDict = new Dictionary<int, AbstractNum>();
			m_abstractNumNsidDict = new Dictionary<string, int>();
			m_abstractNumNameDict = new Dictionary<string, int>();
			m_numIdDict = new Dictionary<int, NumberingInstance>();
			m_bulletIdDict = new Dictionary<int, NumberingPictureBullet>();

			NumberingDefinitionsPart numbersPart = Doc.MainDocumentPart.NumberingDefinitionsPart;
			if (numbersPart == null)
				return;

			Numbering numbers = numbersPart.Numbering;
			if (numbers == null)
				return;

			// Go through child elements of the Numbering element and extract any 
			// AbstractNum or NumberingInstance elements.
			for (OpenXmlElement e = numbers.FirstChild; e != null; e = e.NextSibling())
			{
				if (e is AbstractNum)
				{
					AbstractNum abstractNum = e as AbstractNum;
					m_abstractNumIdDict.Add(abstractNum.AbstractNumberId, abstractNum);
					// Dictionary.Add throws on a repeated key, so each abstract definition must
					// have a distinct id and nsid, and an nsid must be present.
					m_abstractNumNsidDict.Add(abstractNum.Nsid.Val.Value, abstractNum.AbstractNumberId);
					if (abstractNum.AbstractNumDefinitionName != null)
					{
						// Word allows multiple definitions to have the same name, but I don't want that. 
						// If there are two definitions with the same name, ignore the second one.
						string name = abstractNum.AbstractNumDefinitionName.Val.Value;
						// Only the first definition with a given name is kept in the name lookup.
						// Later ones stay in the id and nsid dictionaries.
						if (!m_abstractNumNameDict.ContainsKey(name))
							m_abstractNumNameDict.Add(name, abstractNum.AbstractNumberId);
					}
				}
				else if (e.GetType() == typeof(NumberingInstance))
				{
					NumberingInstance numbering = e as NumberingInstance;
					m_numIdDict.Add(numbering.NumberID, numbering);
				}
				else if (e.GetType() == typeof(NumberingPictureBullet))
				{
					NumberingPictureBullet bullet = e as NumberingPictureBullet;
					m_bulletIdDict.Add(bullet.NumberingPictureBulletId, bullet);
				}
			}

			// Remove the AbstractNum and NumberingInstance elements from the original
			// document as well, and save them in our dictionaries. If any
			// of these elements needs to be reused (during MergeChildDoc or SaveDoc),
			// we'll add them back from the dictionaries.
			numbers.RemoveAllChildren();
		}

		private void ReplaceNumberingLists()
		{
			// With nothing to restore, the numbering part is left untouched and no part is queued
			// for saving.
			if (m_numIdDict.Count == 0 && m_abstractNumIdDict.Count == 0 && m_bulletIdDict.Count == 0)
				return;

			NumberingDefinitionsPart numbersPart = Doc.MainDocumentPart.NumberingDefinitionsPart;
			if (numbersPart == null)
			{
				numbersPart = Doc.MainDocumentPart.AddNewPart<NumberingDefinitionsPart>();
				numbersPart.Numbering = new Numbering();
			}

			Numbering numbers = numbersPart.Numbering;
			if (numbers == null)
				numbersPart.Numbering = numbers = new Numbering();

			// Children are appended as picture bullets, then abstract definitions, then instances.
			// This follows the child order the WordprocessingML schema requires inside the
			// numbering element, so reordering these loops would produce an invalid part.
			foreach (KeyValuePair<int, NumberingPictureBullet> bulletPair in m_bulletIdDict)
			{
				NumberingPictureBullet bullet = bulletPair.Value;
				numbers.AppendChild<NumberingPictureBullet>(bullet);
			}

			foreach (KeyValuePair<int, AbstractNum> kvp in m_abstractNumIdDict)
			{
				AbstractNum abstractNum = kvp.Value;
				if (abstractNum != null)
					numbers.AppendChild<AbstractNum>(abstractNum);
			}

			foreach (KeyValuePair<int, NumberingInstance> kvp in m_numIdDict)
			{
				NumberingInstance numbering = kvp.Value;
				if (numbering != null)
					numbers.AppendChild<NumberingInstance>(numbering);
			}

			m_file.AddPartToSave(numbersPart);

			// Numbering defs are now copied into the output doc, so we can empty the dictionaries.
			m_numIdDict.Clear();
			m_abstractNumIdDict.Clear();
			m_bulletIdDict.Clear();
		}

		private int GetNewAbstractNumId(int nSuggestedId)
		{
			// This is a linear probe upward from the suggested id. For example, a suggestion of 5
			// with 5 and 6 already taken returns 7. The id is not reserved; the caller must add it
			// to the dictionary before asking again.
			int nUniqueId = nSuggestedId;
			while (m_abstractNumIdDict.ContainsKey(nUniqueId))
				++nUniqueId;
			return nUniqueId;
		}

		private int GetNewNumId(int nSuggestedId)
		{
			int nUniqueId = nSuggestedId;
			while (m_numIdDict.ContainsKey(nUniqueId))
				++nUniqueId;
			return nUniqueId;
		}

		private int GetNewBulletId(int nSuggestedId)
		{
			int nUniqueId = nSuggestedId;
			while (m_bulletIdDict.ContainsKey(nUniqueId))
				++nUniqueId;
			return nUniqueId;
		}

		public void MergeChildDoc(DocxFormProc srcProc, InsertOptions options, DocxFormProcMkr dstPos, out bool insertedContent)
		{
			// The out flag stays false only when validation rejects the source. After that point
			// it is reported as true even if the body contributes little.
			insertedContent = false;
			if (!ValidateBeforeInsert(srcProc, dstPos))
				return;

			insertedContent = true;

			// Duplicate the marker so we don't alter it.
			DocxFormProcMkr dstMkr = new DocxFormProcMkr(dstPos);

			// Find the node that bounds (is a child of) the paragraph that contains the destination
			// marker. This node is either a ContentControl, or the body.
			OpenXmlElement dstTopNodeBound = GetDestinationBoundaryChild(dstMkr);

			// The source (child) document is fully loaded in memory, though we're working directly 
			// on the actual document object. Although we won't be saving the actual source document 
			// to disk, it's OK to modify it since its lifetime is limited to the MergeChildDoc method.
			//
			// At this point we have a position in the parent document, before which the entire body 
			// of the child document will be merged.
			Body srcBody = srcProc.Doc.MainDocumentPart.Document.Body;

			bool bChildrenNeedMultParts = ChildrenNeedMultipleParagraphs(srcBody);
			// These flags, start and end, describe whether the marker sits at the beginning and at
			// the end of its paragraph, and they choose the merge strategy below.
			bool start = AtStartPara(dstMkr);
			bool end = AtEndPara(dstMkr);
			Paragraph dstTopPara = GetPara(dstMkr);

			// In order to keep pictures visible after merging, we need to make sure their ids 
			// are unique by re-numbering in our source document.
			AdjustDrawingIds(srcProc);

			// Handle children that have image relationships by copying them into this doc
			MergeChildParts(srcProc, dstMkr.TopLevel.Part);

			// Handle the case where someone is inserting content after the last section break 
			// in the document. It's very tricky, this is something that really can't be done 
			// in the general case without a real layout engine -- let alone the fact that it 
			// makes little sense to do it in the first place. :)
			//
			// The partial mitigation that we can do is move the child's headers/footers to the 
			// parent document, only for the doc defaults, if 'first' ones are not supplied.
			// This way pages in the parent portion, below the inserted text, will look the same.
			//
			// Bottom line, it's a bit of a corner case. =)
			MergeSectionProperties(srcBody, options, dstPos);

			// We may want to keep the SectionProperties of dstTopPara and apply it to the last inserted paragraph.
			#region Not currently being addressed.
			SectionProperties parentParaSectProps = null;
			if (dstTopPara != null)
			{
				// This paragraph-level section break is detached before the insertion type is
				// chosen. A non-null value therefore rules out a plain Replacement.
				parentParaSectProps = GetParaSectProps(dstTopPara);
				if (parentParaSectProps != null)
					parentParaSectProps.Remove();
			}
			#endregion

			int nUpdatePos = 0;
			OpenXmlElement srcNode = srcBody.FirstChild;
			OpenXmlElement latestMergedParent = null;

			// Structure cross-start is any structure/diagnostic node that starts before the destination of the merge.
			List<OpenXmlElement> crossStart = null;
			// Wrapping nodes opened before the marker only matter when the marker is at the
			// paragraph start, and the paragraph is consumed or must be split.
			if (start && (end || bChildrenNeedMultParts))
				GetPrecedingCrossStructureNodes(dstMkr.TopLevel.Node, dstTopNodeBound, out crossStart);

			// Structure cross-end is any structure/diagnostic node that starts in the destination but ends after the destination of the merge.
			List<OpenXmlElement> crossEnd = null;
			if (end && bChildrenNeedMultParts)
				GetFollowingCrossStructureNodes(dstMkr.TopLevel.Node, dstTopNodeBound, out crossEnd);

			// The InsertionType determines how the source node gets merged into the destination node (in the next section).
			DocxFormProc.InsertionType insertType;
			// Replacement needs the marker to span the whole paragraph, with no section break to
			// preserve on it.
			if (start && end && parentParaSectProps == null)
			{
				ReplaceSourceNodes(end, srcNode, ref latestMergedParent, ref nUpdatePos, ref insertedContent, dstMkr, parentParaSectProps, crossStart, dstTopPara, out srcNode);
				insertType = InsertionType.Replacement;
			}
			else if (!start)
			{
				InsertSourceNodes(end, srcNode, ref latestMergedParent, ref nUpdatePos, ref insertedContent, dstMkr, parentParaSectProps, dstTopPara, bChildrenNeedMultParts, out srcNode);
				insertType = InsertionType.Insertion;
			}
			else
			{
				PrependSourceNodes(end, srcNode, ref latestMergedParent, ref nUpdatePos, ref insertedContent, dstMkr, parentParaSectProps, crossStart, dstTopNodeBound, out srcNode);
				insertType = InsertionType.Prepend;
			}

			// Copy cross-end structure nodes to after the latest copied node.
			// The structure node order is outter to inner, so we just append them.
			if (crossEnd != null)
			{
				foreach (OpenXmlElement crossNode in crossEnd)
				{
					// The check skips a node that is already the latest merged parent, because
					// removing and reinserting it after itself would detach it.
					if (latestMergedParent != crossNode)
					{
						crossNode.Remove();
						// Each cross-end node becomes the new anchor, so the outer-to-inner order
						// is kept.
						latestMergedParent.InsertAfterSelf(crossNode);
						latestMergedParent = crossNode;
					}
				}
			}

			// The other markers are shifted by the amount inserted before the insertion type's
			// final cleanup changes the nodes.
			m_mkrRepository.InsertionUpdate(dstMkr, nUpdatePos, false);

			// Remove empty section and fix internal formatting.
			ReconcileLastMergedNode(dstMkr, insertType, ref srcNode);

			// Now create a new marker that is where the user was asking us to go.
			DocxFormProcMkr newMkr = new DocxFormProcMkr(dstMkr);

			if (srcNode != null)
			{
				// Mark the last inserted node as the new position.
				TextMarkerLevel newMkrLevel = (TextMarkerLevel)newMkr.TopLevel;
				newMkrLevel.Node = srcNode;

				// The offset is moved to the start of the last inserted text. For example, offset
				// 3, update 10 and text length 4 give offset 9 with length 4. Non-text nodes use
				// length 0.
				int nOldLen = srcNode is Text ? ((Text)srcNode).Text.Length : 0;
				newMkrLevel.SetTxtOffset(newMkrLevel.NodeTxtOffset + nUpdatePos - nOldLen, nOldLen, false);
			}

			// Update this procs marker.
			m_curPos.Duplicate(newMkr);
			// Other markers in the repository are told about the new current position.
			m_mkrRepository.UpdateMarkerPos(m_curPos);

			m_bAtField = false;
		}

		/// <summary>
		/// Ranges whose start and end are both in the list are dropped; only unmatched halves
		/// remain. The result is null when nothing is left.
		/// </summary>
		private static List<OpenXmlElement> RemoveMatchingPairs(List<OpenXmlElement> nodes)
		{
			// Bookmarks
			nodes = RemoveMatchingPairs<BookmarkStart, BookmarkEnd, string>(
				nodes, n => n.Id.Value, n => n.Id.Value);

			// Comments
			nodes = RemoveMatchingPairs<CommentRangeStart, CommentRangeEnd, string>(
				nodes, n => n.Id.Value, n => n.Id.Value);

			// CustomXmlDelRange
			nodes = RemoveMatchingPairs<CustomXmlDelRangeStart, CustomXmlDelRangeEnd, string>(
				nodes, n => n.Id.Value, n => n.Id.Value);

			// CustomXmlInsRange
			nodes = RemoveMatchingPairs<CustomXmlInsRangeStart, CustomXmlInsRangeEnd, string>(
				nodes, n => n.Id.Value, n => n.Id.Value);

			// CustomXmlMoveFromRange
			nodes = RemoveMatchingPairs<CustomXmlMoveFromRangeStart, CustomXmlMoveFromRangeEnd, string>(
				nodes, n => n.Id.Value, n => n.Id.Value);

			// CustomXmlMoveToRange
			nodes = RemoveMatchingPairs<CustomXmlMoveToRangeStart, CustomXmlMoveToRangeEnd, string>(
				nodes, n => n.Id.Value, n => n.Id.Value);

			// MoveFromRange
			nodes = RemoveMatchingPairs<MoveFromRangeStart, MoveFromRangeEnd, string>(
				nodes, n => n.Id.Value, n => n.Id.Value);

			// Perm.
			nodes = RemoveMatchingPairs<PermStart, PermEnd, int>(
				nodes, n => n.Id.Value, n => n.Id.Value);

			return nodes;
		}

		private static List<OpenXmlElement> RemoveMatchingPairs<TStart, TEnd, Tid>(List<OpenXmlElement> nodes,
			Func<TStart, Tid> getStartId, Func<TEnd, Tid> getEndId)
			where TStart : OpenXmlElement
			where TEnd : OpenXmlElement
		{
			if (nodes != null)
			{
				HashSet<Tid> startIds = new HashSet<Tid>(nodes.OfType<TStart>().Select(n => getStartId(n)));
				HashSet<Tid> endIds = new HashSet<Tid>(nodes.OfType<TEnd>().Select(n => getEndId(n)));
				// An id is removed only when it appears as both a start and an end. For example,
				// starts {1,2} and ends {2,3} remove only the pair with id 2.
				HashSet<Tid> bothIds = new HashSet<Tid>(startIds.Where(id => endIds.Contains(id)));

				nodes = nodes.Where(n => !(n is TStart && bothIds.Contains(getStartId((TStart)n)))
				                         && !(n is TEnd && bothIds.Contains(getEndId((TEnd)n)))).ToList();
				// An empty result is turned into null, so callers can test a single null value.
				if (nodes.Count == 0)
					nodes = null;
			}

			return nodes;
		}

		private void MergePlaceholderDictionaries(DocxFormProc srcProc, MergeMaps mergeMaps)
		{
			foreach (KeyValuePair<string, string> kvp in srcProc.m_fieldPlaceholders)
			{
				// Keys new to this document are copied over. A key with the same value is shared
				// as-is.
				if (!m_fieldPlaceholders.ContainsKey(kvp.Key))
				{
					m_fieldPlaceholders.Add(kvp.Key, kvp.Value);
				}
				else if (m_fieldPlaceholders[kvp.Key] != kvp.Value)
				{
					string newID;
					// The same key with a different value gets a freshly allocated field, and the
					// old-to-new id mapping is recorded for rewriting the source.
					AllocEvmeDexField(kvp.Value, out newID);
					mergeMaps.DocPartIDMap.Add(kvp.Key, newID);
				}
			}
		}

		private bool ValidateBeforeInsert(DocxFormProc srcProc, DocxFormProcMkr dstPos)
		{
			// Raise an error if we have a Mail Merge -- we can't support this, and to continue
			// would corrupt the output document.
			if (srcProc.Doc.MainDocumentPart.DocumentSettingsPart?.Settings?.GetFirstChild<MailMerge>() != null)
			{
				SetError("Mail merge is not currently allowed in an inserted template.");
				return false;
			}

			OpenXmlElement srcTop = srcProc.Doc.MainDocumentPart.Document.Body;
			OpenXmlElement srcNode = srcTop.FirstChild;
			OpenXmlElement srcLast = srcTop.LastChild;

			// Backup one if it's a section break.
			if (srcLast is SectionProperties)
				srcLast = srcLast.PreviousSibling();

			// A source body that is empty or starts with its section properties has no content to
			// insert, so nothing is merged.
			if (srcNode is SectionProperties || srcNode == null)
				return false;

			return true;
		}

		private OpenXmlElement GetDestinationBoundaryChild(DocxFormProcMkr dstMkr)
		{
			OpenXmlElement parent = dstMkr.TopLevel.Node;
			OpenXmlElement boundNode = dstMkr.TopLevel.GetBoundingNode();
			// A bound that is the Document itself is replaced by its body, so the
			// climb below stops at body level.
			if (boundNode is Document)
				boundNode = ((Document)boundNode).Body;

			// The climb returns null when the marker node is not under the bound.
			while (parent != null && parent.Parent != boundNode)
				parent = parent.Parent;

			return parent;
		}

		private void MergeSectionProperties(DocumentFormat.OpenXml.Wordprocessing.Body srcBody, DocxFormProc.InsertOptions options, DocxFormProcMkr dstPos)
		{
			SectionProperties dstSp = GetSectProps(dstPos.TopLevel.Node);
			// Without destination section properties, the child's headers and footers are
			// discarded.
			if (dstSp == null)
				return; // Nowhere to merge things, so we have to throw away the header/footers.

			SectionProperties srcLastSp = GetLastSectionProperties(srcBody);
			// The trailing body-level section properties are detached first, so they are not
			// merged as content. The first-break search also stops at body-level section
			// properties.
			if (srcLastSp != null)
				srcLastSp.Remove();
			SectionProperties srcFirstSp = GetFirstSectionBreakProperties(srcBody);

			// Handle headers and footers:
			OpenXmlElement lastRefInCustomXml = null;
			OpenXmlElement lastRefInParent = null;
			MergeHeadersFooters<W.HeaderReference>(srcFirstSp, srcLastSp, dstSp, options, ref lastRefInCustomXml, ref lastRefInParent);
			MergeHeadersFooters<W.FooterReference>(srcFirstSp, srcLastSp, dstSp, options, ref lastRefInCustomXml, ref lastRefInParent);

			// And now handle the main document's section properties.
			MergeOtherSectionProps(srcFirstSp, srcLastSp, dstSp);
		}

		private DocumentFormat.OpenXml.Wordprocessing.SectionProperties GetFirstSectionBreakProperties(Body body)
		{
			for (OpenXmlElement e = body.FirstChild; e != null && !(e is SectionProperties); e = e.NextSibling())
			{
				// Only a section break inside a paragraph counts. The result is null when the
				// child has a single section.
				if (IsSectBreakPara(e))
					return ((Paragraph)e).ParagraphProperties.SectionProperties;
			}

			return null;
		}

		private DocumentFormat.OpenXml.Wordprocessing.SectionProperties GetLastSectionProperties(DocumentFormat.OpenXml.Wordprocessing.Body body)
		{
			OpenXmlElement last = body.LastChild;
			if (last is SectionProperties)
				return (SectionProperties)last;

			return null;
		}

		private void MergeHeadersFooters<T>(SectionProperties firstSectProps, SectionProperties lastSectProps,
			SectionProperties parentSectProps, InsertOptions options, ref OpenXmlElement lastRefInParent, ref OpenXmlElement lastRefInChild)
			where T : HeaderFooterReferenceType
		{
			// With a child section break, the child's first section takes the parent's references,
			// or keeps its own with gaps filled. The parent then takes the child's final-section
			// references.
			if (firstSectProps != null)
			{
				if (!HasKeepHeaderFooter<T>(options))
					MoveHdrFtrRefs<T>(parentSectProps, firstSectProps, ref lastRefInChild);
				else
					FillInMissingHeaderFooterRefs<T>(firstSectProps, ref lastRefInChild);

				// The parent's references are replaced wholesale; any type the child lacks is left
				// without a reference.
				MoveHdrFtrRefs<T>(lastSectProps, parentSectProps, ref lastRefInParent);
			}
			else if (HasKeepHeaderFooter<T>(options))
			{
				MoveHdrFtrRefs<T>(lastSectProps, parentSectProps, ref lastRefInParent);
			}
		}

		private void MoveHdrFtrRefs<T>(SectionProperties srcSectProps, SectionProperties dstSectProps,
			ref OpenXmlElement lastRef) where T : HeaderFooterReferenceType
		{
			HdrFtrInfo hdrFtrInfo = new HdrFtrInfo();
			MoveHdrFtrRefsIntoHdrFtrInfo<T>(srcSectProps, hdrFtrInfo);
			// Existing references of this kind are removed, so the destination never holds two of
			// the same type.
			RemoveHeaderFooterRefs<T>(dstSectProps);
			SetAllHeaderFooterRefs<T>(dstSectProps, hdrFtrInfo, false, ref lastRef);
		}

		private void FillInMissingHeaderFooterRefs<T>(SectionProperties firstSectProps, ref OpenXmlElement lastRefInChild)
			where T : HeaderFooterReferenceType
		{
			HdrFtrInfo hdrFtrInfo = new HdrFtrInfo();
			MoveHdrFtrRefsIntoHdrFtrInfo<T>(firstSectProps, hdrFtrInfo);

			// The anchor is reset, so filled-in references are placed relative to this section and
			// not to a previous one.
			lastRefInChild = null;
			SetAllHeaderFooterRefs<T>(firstSectProps, hdrFtrInfo, true, ref lastRefInChild);
		}

		private void MoveHdrFtrRefsIntoHdrFtrInfo<T>(SectionProperties sectProps, HdrFtrInfo hdrFtrInfo)
			where T : HeaderFooterReferenceType
		{
			OpenXmlElement child = sectProps.FirstChild, next;
			while (child != null)
			{
				next = child.NextSibling();
				if (child is T)
					MoveHdrFtrRefIntoHdrFtrInfo<T>((T)child, hdrFtrInfo);

				child = next;
			}
		}

		private void MoveHdrFtrRefIntoHdrFtrInfo<T>(T childHdrRef, HdrFtrInfo hdrFtrInfo)
			where T : HeaderFooterReferenceType
		{
			hdrFtrInfo.SetHeaderFooterRef(childHdrRef, childHdrRef.Type);
			childHdrRef.Remove();
		}

		private void SetAllHeaderFooterRefs<T>(SectionProperties sectProps, HdrFtrInfo hdrFtrInfo,
			bool fillInMissingReferences, ref OpenXmlElement lastRef) where T : HeaderFooterReferenceType
		{
			// References are set in the order Default, Even, First, each placed after the previous
			// one through lastRef.
			SetHeaderFooterRef<T>(HeaderFooterValues.Default, sectProps, hdrFtrInfo, fillInMissingReferences, ref lastRef);
			SetHeaderFooterRef<T>(HeaderFooterValues.Even, sectProps, hdrFtrInfo, fillInMissingReferences, ref lastRef);
			SetHeaderFooterRef<T>(HeaderFooterValues.First, sectProps, hdrFtrInfo, fillInMissingReferences, ref lastRef);
		}

		private void SetHeaderFooterRef<T>(HeaderFooterValues hfToSet, SectionProperties sectProps,
			HdrFtrInfo hdrFtrInfo, bool fillInMissingReferences, ref OpenXmlElement lastRef) where T : HeaderFooterReferenceType
		{
			HeaderFooterReferenceType childHdrRef = hdrFtrInfo.GetHeaderFooterRef<T>(hfToSet);
			// When filling in, a missing type gets an empty header or footer, so the child section
			// does not inherit the parent's one for that type.
			if (childHdrRef == null && fillInMissingReferences)
				childHdrRef = CreateEmptyHeaderFooter<T>(hfToSet);

			if (childHdrRef != null)
				AddHeaderFooter(childHdrRef, sectProps, ref lastRef);
		}
	}
}
