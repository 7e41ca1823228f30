/*
 * Rewrites the identifiers inside Word XML elements copied from a source document so that they
 * point at the merged document's numbering, footnotes, endnotes, bookmarks, comments, building
 * blocks and package relationships. UpdateRefsInNode handles one element at a time and picks a
 * branch by element type, passing building blocks and content controls to two smaller helpers.
 * Relationship IDs come from the partMap dictionary and the other IDs from MergeMaps. New bookmark
 * IDs are drawn from the shared m_bookmarkIds set and m_lastGenBkmkId counter, so a bookmark end
 * is remapped only after its start has been recorded. The helper region detects paragraph ends,
 * copies paragraph content after a position, and finds the section properties that govern a
 * position.
 */
using System;
using System.Collections.Generic;
using Logging = EvmeDex.Platform.Logging;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FormProc.OpenXml.MarkerLevels;
using EvmeDex.Platform.Utility;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;
using M = DocumentFormat.OpenXml.Math;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocumentFormat.OpenXml.Drawing;
using A  = DocumentFormat.OpenXml.Drawing;
using Charts = DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Bibliography;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Vml;
using Vml = DocumentFormat.OpenXml.Vml;
using PT = DocumentFormat.OpenXml.CustomProperties;
using WX = DocumentFormat.OpenXml.Office2010.Word.DrawingGroup;
using VMLOffice = DocumentFormat.OpenXml.Vml.Office;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	public partial class DocxFormProc : DocxBaseFormProc, INotesBroker, IDisposable
	{
		#region From-Source Filling
		/// <summary>
		///   Helper function to update references within an OpenXmlElement
		/// </summary>
		/// <param name="node">Node in which to update references</param>
		/// <param name="mergeMaps"><see cref="MergeMaps"/> containing ID
		///		translations.</param>
		/// <param name="partMap">Dictionary of original part relationship IDs to their new IDs</param>
		private void UpdateRefsInNode(OpenXmlElement node, MergeMaps mergeMaps, Dictionary<string, string> partMap)
		{
			// Paragraphs, runs and text carry none of the IDs handled here, so they are skipped at
			// once. The method never descends into children, so each element needing translation
			// must be passed in by the caller.
			if (!(node is W.Paragraph) && !(node is W.Run) && !(node is W.Text))
			{
				if (node is W.NumberingId) {
					W.NumberingId numId = (W.NumberingId)node;
					NumMergeInfo numMergeInfo;
					// The ID is rewritten only when the mapping actually changes it, so an entry
					// whose old and new IDs are equal leaves the element untouched.
					if (mergeMaps.NumMap.TryGetValue(numId.Val, out numMergeInfo) && numMergeInfo.NewId != numMergeInfo.OldId)
					{
						numId.Val = numMergeInfo.NewId;
						return;
					}
				}
				else if (node is W.HeaderFooterReferenceType) // handles Headers and Footers
				{
					HeaderFooterReferenceType hfref = (HeaderFooterReferenceType)node;
					string newId;
					// partMap keys are relationship IDs as they appear in the source. If a header
					// part was re-added under a new ID, say source rId3 becoming rId9, the
					// reference is rewritten from rId3 to rId9, and unmapped IDs stay as they are.
					if (partMap.TryGetValue(hfref.Id, out newId))
					{
						hfref.Id = newId;
						return;
					}
				}
				else if (node is W.FootnoteEndnoteReferenceType)
				{
					FootnoteEndnoteReferenceType refNote = (FootnoteEndnoteReferenceType)node;
					Dictionary<long, long> noteMap;
					// Any note reference other than a footnote reference is looked up in the
					// endnote map.
					if (node is W.FootnoteReference)
						noteMap = mergeMaps.FootnoteMap;
					else
						noteMap = mergeMaps.EndnoteMap;
					long newId;
					if (noteMap.TryGetValue(refNote.Id, out newId))
					{
						refNote.Id = newId;
						return;
					}
				}
				else if (node is W.BookmarkStart)
				{
					BookmarkStart bookmarkStart = (BookmarkStart)node;
					string bmkId = bookmarkStart.Id;
					string origId = bmkId;
					// There are three cases. A start already in the map is translated. A
					// first-seen start that clashes with an ID already in use gets a fresh ID. A
					// first-seen start with no clash keeps its ID but is recorded.
					if (mergeMaps.BookmarkMap.ContainsKey(origId))
					{
						bmkId = mergeMaps.BookmarkMap[origId];
						// A map entry pointing to the same ID needs no change.
						if (bmkId != origId)
						{
							bookmarkStart.Id = bmkId;
							return;
						}
					}
					else
					{
						// m_bookmarkIds holds every bookmark ID already used in the merged
						// document.
						if (m_bookmarkIds.ContainsKey(bmkId))
						{
							// Bookmark ID collision.  We need to generate new bookmark ID.
							bmkId = CalcNewBookmarkId();
							// Recording origId here lets the matching BookmarkEnd, processed
							// later, receive the same new ID.
							mergeMaps.BookmarkMap.Add(origId, bmkId);
							bookmarkStart.Id = bmkId;
						}
						else
						{
							// No collision, no need to translate ID.  Record in the bookmark map and
							// also in the list of used bookmark IDs.
							mergeMaps.BookmarkMap.Add(bmkId, bmkId);
						}
						// The ID is reserved in both the collision and no-collision paths. For
						// example, a source bookmark "5" that clashes might get "7"; the map then
						// holds 5→7 and "7" is marked used, so neither CalcNewBookmarkId nor later
						// sources can hand it out again.
						m_bookmarkIds.Add(bmkId, null);
						return;
					}
				}
				else if (node is W.BookmarkEnd)
				{
					BookmarkEnd bookmarkEnd = (BookmarkEnd)node;
					string newId;
					// An end whose start has not yet been recorded in BookmarkMap keeps its
					// original ID.
					if (mergeMaps.BookmarkMap.TryGetValue(bookmarkEnd.Id, out newId))
					{
						bookmarkEnd.Id = newId;
						return;
					}
				}
				else if (node is W.CommentRangeStart)
				{
					string newId;
					// Comment range starts, range ends and references all use CommentMap, so the
					// three markers of one comment stay linked to the same new comment ID.
					if (mergeMaps.CommentMap.TryGetValue(((W.CommentRangeStart)node).Id, out newId))
					{
						((W.CommentRangeStart)node).Id = newId;
						return;
					}
				}
				else if (node is W.CommentRangeEnd)
				{
					string newId;
					if (mergeMaps.CommentMap.TryGetValue(((W.CommentRangeEnd)node).Id, out newId))
					{
						((W.CommentRangeEnd)node).Id = newId;
						return;
					}
				}
				else if (node is W.CommentReference)
				{
					string newId;
					if (mergeMaps.CommentMap.TryGetValue(((W.CommentReference)node).Id, out newId))
					{
						((W.CommentReference)node).Id = newId;
						return;
					}
				}
				else if (node is Vml.Fill && ((Vml.Fill)node).RelationshipId != null)
				{
					string newId;
					Vml.Fill fill = ((Vml.Fill)node);
					if (partMap.TryGetValue(fill.RelationshipId, out newId))
					{
						fill.RelationshipId = newId;
						return;
					}
				}
				else if (node is Vml.ImageData)
				{
					string newId;
					// Each of the four relationship attributes on VML image data is looked up on
					// its own, so any mix of them can be rewritten in one pass.
					Vml.ImageData imageData = ((Vml.ImageData)node);
					if (imageData.RelationshipId != null && partMap.TryGetValue(imageData.RelationshipId, out newId))
					{
						imageData.RelationshipId = newId;
					}
					if (imageData.Picture != null && partMap.TryGetValue(imageData.Picture, out newId))
					{
						imageData.Picture = newId;
					}
					if (imageData.RelId != null && partMap.TryGetValue(imageData.RelId, out newId))
					{
						imageData.RelId = newId;
					}
					if (imageData.RelHref != null && partMap.TryGetValue(imageData.RelHref, out newId))
					{
						imageData.RelHref = newId;
						return;
					}

				}
				else if (node is Vml.Stroke && ((Vml.Stroke)node).RelationshipId != null)
				{
					Vml.Stroke stroke = ((Vml.Stroke)node);
					string newId;
					if (partMap.TryGetValue(stroke.RelationshipId, out newId))
					{
						stroke.RelationshipId = newId;
						return;
					}
				}
				else if (node is Control)
				{
					Control control = (Control)node;
					string newId;
					// ToString turns the attribute value into the plain string used as the key in
					// partMap.
					if (control.Id != null && partMap.TryGetValue(control.Id.ToString(), out newId))
					{
						control.Id = newId;
						return;
					}
				}
				else if (node is AltChunk)
				{
					AltChunk altChunk = (AltChunk)node;
					string newId;
					if (altChunk.Id != null && partMap.TryGetValue(altChunk.Id.ToString(), out newId))
					{
						altChunk.Id = newId;
						return;
					}
				}
				else if (node is W.RelationshipType)
				{
					W.RelationshipType rId = (W.RelationshipType)node;
					string newId;
					if (rId.Id != null && partMap.TryGetValue(rId.Id.ToString(), out newId))
					{
						rId.Id = newId;
						return;
					}
				}
				else if (node is A.AudioFromFile)
				{
					A.AudioFromFile audio = (A.AudioFromFile)node;
					string newId;
					if (audio.Link != null && partMap.TryGetValue(audio.Link.ToString(), out newId))
					{
						audio.Link = newId;
						return;
					}
				}
				else if (node is A.Blip)
				{
					string newId;
					// Link and Embed are translated independently, so a picture with both an
					// external link and an embedded image has both rewritten.
					A.Blip blip = (A.Blip)node;
					if (blip.Link != null && partMap.TryGetValue(blip.Link.ToString(), out newId))
					{
						blip.Link = newId;
					}
					if (blip.Embed != null && partMap.TryGetValue(blip.Embed.ToString(), out newId))
					{
						blip.Embed = newId;
						return;
					}
				}
				else if (node is Charts.RelationshipIdType)
				{
					Charts.RelationshipIdType relType = (Charts.RelationshipIdType)node;
					string newId;
					if (relType.Id != null && partMap.TryGetValue(relType.Id.ToString(), out newId))
					{
						relType.Id = newId;
						return;
					}
				}
				else if (node is W.FontRelationshipType)
				{
					W.FontRelationshipType fontType = (W.FontRelationshipType)node;
					string newId;
					if (fontType.Id != null && partMap.TryGetValue(fontType.Id.ToString(), out newId))
					{
						fontType.Id = newId;
						return;
					}
				}
				else if (node is W.Hyperlink)
				{
					W.Hyperlink hyperLink = (W.Hyperlink)node;
					string newId;
					if (hyperLink.Id != null && partMap.TryGetValue(hyperLink.Id.ToString(), out newId))
					{
						hyperLink.Id = newId;
						return;
					}
				}
				else if (node is Charts.ExternalData)
				{
					Charts.ExternalData extData = (Charts.ExternalData)node;
					string newId;
					if (extData.Id != null && partMap.TryGetValue(extData.Id.ToString(), out newId))
					{
						extData.Id = newId;
						return;
					}
				}
				else if (node is A.HyperlinkType)
				{
					A.HyperlinkType hyperLinkType = (A.HyperlinkType)node;
					string newId;
					if (hyperLinkType.Id != null && partMap.TryGetValue(hyperLinkType.Id.ToString(), out newId))
					{
						hyperLinkType.Id = newId;
						return;
					}
				}
				else if(node is A.VideoFromFile)
				{
					A.VideoFromFile videoFile = (A.VideoFromFile)node;
					string newId;
					if (videoFile.Link != null && partMap.TryGetValue(videoFile.Link.ToString(), out newId))
					{
						videoFile.Link = newId;
						return;
					}
				}
				else if (node is DocumentFormat.OpenXml.Drawing.EmbeddedWavAudioFileType)
				{
					DocumentFormat.OpenXml.Drawing.EmbeddedWavAudioFileType wavAudioData = (DocumentFormat.OpenXml.Drawing.EmbeddedWavAudioFileType)node;
					string newId;
					if (wavAudioData.Embed != null && partMap.TryGetValue(wavAudioData.Embed.ToString(), out newId))
					{
						wavAudioData.Embed = newId;
						return;
					}
				}
				else if (node is A.QuickTimeFromFile)
				{
					A.QuickTimeFromFile quickTime = (A.QuickTimeFromFile)node;
					string newId;
					if (quickTime.Link != null && partMap.TryGetValue(quickTime.Link.ToString(), out newId))
					{
						quickTime.Link = newId;
						return;
					}
				}
				else if (node is VMLOffice.OleObject)
				{
					VMLOffice.OleObject oleObj = (VMLOffice.OleObject)node;
					string newId;
					if (oleObj.Id != null && partMap.TryGetValue(oleObj.Id.ToString(), out newId))
					{
						oleObj.Id = newId;
						return;
					}
				}
				else if (node is DocumentFormat.OpenXml.Drawing.Diagrams.RelationshipIds)
				{
					// All four diagram part references (colors, data, layout, style) are checked
					// separately against partMap.
					DocumentFormat.OpenXml.Drawing.Diagrams.RelationshipIds relationshipIds = (DocumentFormat.OpenXml.Drawing.Diagrams.RelationshipIds)node;
					string newId;
					if (relationshipIds.ColorPart != null && partMap.TryGetValue(relationshipIds.ColorPart.ToString(), out newId))
					{
						relationshipIds.ColorPart = newId;
					}
					if (relationshipIds.DataPart != null && partMap.TryGetValue(relationshipIds.DataPart.ToString(), out newId))
					{
						relationshipIds.DataPart = newId;
					}
					if (relationshipIds.LayoutPart != null && partMap.TryGetValue(relationshipIds.LayoutPart.ToString(), out newId))
					{
						relationshipIds.LayoutPart = newId;
					}
					if (relationshipIds.StylePart != null && partMap.TryGetValue(relationshipIds.StylePart.ToString(), out newId))
					{
						relationshipIds.StylePart = newId;
						return;
					}
				}
				else if (node is DocumentFormat.OpenXml.Drawing.Diagrams.Shape)
				{
					DocumentFormat.OpenXml.Drawing.Diagrams.Shape shape = (DocumentFormat.OpenXml.Drawing.Diagrams.Shape)node;
					string newId;
					if (shape.Blip != null && partMap.TryGetValue(shape.Blip.ToString(), out newId))
					{
						shape.Blip = newId;
						return;
					}
				}
				else if (node is W.SaveThroughXslt)
				{
					W.SaveThroughXslt saveThroughXslt = (W.SaveThroughXslt)node;
					string newId;
					if(saveThroughXslt.Id != null && partMap.TryGetValue(saveThroughXslt.Id.ToString(), out newId))
					{
						saveThroughXslt.Id = newId;
						return;
					}
				}
				else if (node is W.SubDocumentReference)
				{
					W.SubDocumentReference subDoc = (W.SubDocumentReference)node;
					string newId;
					if (subDoc.Id != null && partMap.TryGetValue(subDoc.Id.ToString(), out newId))
					{
						subDoc.Id = newId;
						return;
					}
				}
				else if (node is W.DocPart)
				{
					W.DocPart dp = (W.DocPart)node;
					// Building blocks and content controls are translated through DocPartIDMap,
					// not partMap.
					UpdateRefsInDocPart(dp, mergeMaps);
				}
				else if (node is W.SdtElement)
				{
					W.SdtElement sdt = (W.SdtElement)node;
					UpdateRefsInSdtElement(sdt, mergeMaps);
				}			
			}
		}

		private void UpdateRefsInDocPart(W.DocPart dp, MergeMaps mergeMaps)
		{
			// The building block is expected to have properties with a name, and its name is used
			// as the key into DocPartIDMap. Names without an entry are left unchanged.
			string docPartID = (string) dp.DocPartProperties.DocPartName.Val;
			if (mergeMaps.DocPartIDMap.ContainsKey(docPartID))
			{
				dp.DocPartProperties.DocPartName.Val = mergeMaps.DocPartIDMap[docPartID];
			}
		}

		private void UpdateRefsInSdtElement(W.SdtElement sdt, MergeMaps mergeMaps)
		{			
			// A null reference means the content control does not point at a building block, so
			// there is nothing to translate.
			W.DocPartReference docPart = GetDocPartReference(sdt);
			if (docPart != null)
			{
				string docPartID = (string) docPart.Val;
				if (mergeMaps.DocPartIDMap.ContainsKey(docPartID))
				{
					docPart.Val = mergeMaps.DocPartIDMap[docPartID];
				}
			}
		}

		/// <summary>
		/// Scans upward from the last generated ID and returns the first decimal string not yet in
		/// m_bookmarkIds. For example, with m_lastGenBkmkId = 4 and "4" and "5" in use, the scan
		/// returns "6" and stores 6. The ID is not reserved here, so the caller must add it to
		/// m_bookmarkIds, or the next call returns the same value.
		/// </summary>
		private string CalcNewBookmarkId()
		{
			string newBookmarkId;
			int i = m_lastGenBkmkId;
			while (m_bookmarkIds.ContainsKey(newBookmarkId = i.ToString()))
				i++;
			m_lastGenBkmkId = i;
			return newBookmarkId;
		}
		#endregion // From-Source Filling

		#region Helper Functions

		/// <summary>
		/// Determines if the end of a paragraph has been reached in the content described by the tracked content position.
		/// </summary>
		/// <param name="pos">Tracked content position</param>
		/// <returns>True if the end of the paragraph has been reached, false otherwise.</returns>
		private bool AtEndPara(DocxFormProcMkr pos)
		{
			// The top marker level is assumed to be a TextMarkerLevel, which holds the current
			// node and the character offset within it.
			TextMarkerLevel tml = pos.TopLevel as TextMarkerLevel;
			OpenXmlElement node = tml.Node;
			if (node == null) return true;	// no node pos; must be at end
			if (node is W.Paragraph)
			{
				// current level *is* a paragraph level; it's at the end only if the level is at its end
				if (tml.AtEnd) return true;
				return false;
			}
			// On any other element (a run left by a deleted field, say) it's at the end only if no
			// visible content follows in the paragraph.
			if (!(node is W.Text)) return !ParaHasEntityContentAfter(pos, GetParaNode(node));
			// it's text-type; if there's text left in this node, the end hasn't been reached
			if (tml.TxtOffset < ((W.Text)node).Text.Length) return false;
			// look forward for text
			OpenXmlElement pPara = GetParaNode(node);
			// Walks forward depth-first within the paragraph. The first non-empty text found means
			// content remains. Reaching a paragraph node means the paragraph has ended. Empty text
			// nodes are skipped. pPara never changes here, so the loop ends only by returning or
			// by the break when no next node exists.
			while (pPara != null)
			{
				if (FindDepthFirstNextNode(ref node, pPara))
				{
					if (node is W.Text)
					{
						W.Text txt = (W.Text)node;
						if (txt.Text.Length > 0)
							return false;
					}
					else if (node is W.Paragraph) return true;
				}
				else
					break;
			}
			// nothing else -- at end
			return true;
		}

		/// <summary>
		/// Clones every child of src except a leading ParagraphProperties and inserts the clones,
		/// in source order, into the paragraph containing pos, just after pos's ancestor that sits
		/// directly in that paragraph. It returns the last clone, or null if there is nothing to
		/// insert.
		/// </summary>
		private OpenXmlElement InsertParaContentAfter(W.Paragraph src, OpenXmlElement pos)
		{
			if (src == null) return null;
			if (pos == null) return null;
			
			OpenXmlElement prevNode = null;
			OpenXmlElement paraNode = pos;
			W.Paragraph dstPara = null;

			// The type is compared exactly, so only a W.Paragraph itself stops the climb. When the
			// loop ends, prevNode is the ancestor of pos that is a direct child of the paragraph.
			// It is null when pos is the paragraph itself.
			while ((paraNode != null) && (paraNode.GetType() != typeof(W.Paragraph)))
			{
				prevNode = paraNode;
				paraNode = paraNode.Parent;
			}

			if (paraNode != null)
				dstPara = (W.Paragraph)paraNode;

			OpenXmlElement lastNewNode = null;
			OpenXmlElement node = src.FirstChild;

			// Skip paragraph properties
			if ((node != null) && (node.GetType() == typeof(W.ParagraphProperties)))
				node = node.NextSibling();

			// Now insert the children of the source paragraph
			while (node != null)
			{
				OpenXmlElement clonedNode = node.CloneNode(true);
				// With no child position (pos was the paragraph), the clones are appended at the
				// end of the paragraph.
				if (prevNode != null)
					prevNode.InsertAfterSelf(clonedNode);
				else
					dstPara.AppendChild(clonedNode);

				lastNewNode = clonedNode;
				node = node.NextSibling();
				// Advancing prevNode to each clone keeps source order. For children A and B, the
				// result is pos's child, then A, then B.
				prevNode = clonedNode;
			}

			return lastNewNode;
		}

		/// <summary>
		/// Climbs to pos's ancestor that sits directly in the body, then scans it and its following
		/// siblings for the first section properties. In WordprocessingML, a section's properties
		/// are stored in its last paragraph, and the final section's are stored in a body-level
		/// sectPr. Returns null if pos is not inside a body.
		/// </summary>
		private W.SectionProperties GetSectProps(OpenXmlElement pos)
		{
			if (pos == null) return null;

			W.SectionProperties sectProps;
			
			// walk *up* first
			OpenXmlElement node = pos;
			OpenXmlElement par;
			while (node != null)
			{
				par = node.Parent;

				if (par is W.Body)
				{
					break;
				}
				node = par;
			}
			// If no Body ancestor was found, node is null after the climb and this loop does not
			// run.
			while (node != null)
			{
				if (node is W.Paragraph)
				{
					sectProps = GetParaSectProps((W.Paragraph)node);
					if (sectProps != null) return sectProps;
				}
				else if (node is W.SectionProperties)
					return (W.SectionProperties)node;
				node = node.NextSibling();
			}
			return null;
		}

		/// <summary>
		/// Returns the section properties stored in the paragraph's properties, or null when the
		/// paragraph or its properties are absent.
		/// </summary>
		private W.SectionProperties GetParaSectProps(W.Paragraph para)
		{
			if (para == null) return null;
			W.ParagraphProperties paraProps = para.ParagraphProperties;
			if (paraProps == null) return null;
			return paraProps.SectionProperties;
		}
		#endregion // Helper Functions

	}
}
