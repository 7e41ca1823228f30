/*
 * Strips optional metadata and markup from a WordprocessingML package through the Open XML SDK, or
 * in analysis mode only reports which kinds of such content are present. CondenseDocument and
 * AnalyzeDocument both run ProcessContent, which first filters the property parts, web settings,
 * comments, styles and settings, then calls Read from the base reader, which drives the VisitTree
 * override. VisitTree removes nodes such as proofing marks, rsids, comment anchors and the _GoBack
 * bookmark according to CondenserOptions, and accepts tracked changes. It also records which
 * header, footer, comment and note ids are referenced. After the walk, those id sets decide which
 * parts and elements count as orphaned. The shared _analyzeOnly flag switches each branch between
 * editing the document and setting flags in a CondensableContent result.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;
using EvmeDex.Platform.FormProc;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	/// <summary>
	// DocxCondenser performs docx condensing.
	/// </summary>
	public class DocxCondenser : DocxReader  
	{
		/// <summary>
		/// Performs document condensing
		/// </summary>
		/// <param name="opts">Options controlling the process</param>
		/// <returns>true on success, false otherwise</returns>
		public bool CondenseDocument(CondenserOptions opts)
		{
			// _analyzeOnly is set before ProcessContent because the filters and VisitTree consult
			// it to choose between removing content and only flagging it.
			_analyzeOnly = false;
			// The walk also fills the used-id sets that the orphan removal below depends on, so
			// removal has to come after this call.
			bool result = ProcessContent(opts);

			// Remove orphaned header/footers, comments, footnotes and endnotes
			if (opts._removeUnusedHdrFtr)
			{
				// A header or footer part is kept only if its relationship id was seen on a
				// w:headerReference or w:footerReference during the walk.
				RemoveOrphanedParts(_usedHeaderIds, m_doc.MainDocumentPart.HeaderParts);
				RemoveOrphanedParts(_usedFooterIds, m_doc.MainDocumentPart.FooterParts);
				// Separator notes are referenced only from settings, so their ids go into the used
				// sets before footnote and endnote elements are pruned; otherwise they would look
				// orphaned and be removed.
				if (m_doc.MainDocumentPart.DocumentSettingsPart != null && m_doc.MainDocumentPart.DocumentSettingsPart.Settings != null)
					MarkSpecialNotes();
				if (m_doc.MainDocumentPart.WordprocessingCommentsPart != null && m_doc.MainDocumentPart.WordprocessingCommentsPart.Comments != null)
					RemoveOrphanedElements(_usedCommentIds, m_doc.MainDocumentPart.WordprocessingCommentsPart.Comments, typeof(W.Comment));
				if (m_doc.MainDocumentPart.FootnotesPart != null && m_doc.MainDocumentPart.FootnotesPart.Footnotes != null)
					RemoveOrphanedElements(_usedFootnoteIds, m_doc.MainDocumentPart.FootnotesPart.Footnotes, typeof(W.Footnote));
				if (m_doc.MainDocumentPart.EndnotesPart != null && m_doc.MainDocumentPart.EndnotesPart.Endnotes != null)
					RemoveOrphanedElements(_usedEndnoteIds, m_doc.MainDocumentPart.EndnotesPart.Endnotes, typeof(W.Endnote));
			}

			// The returned value comes only from ProcessContent; the orphan removal steps above
			// report no status.
			return result;
		}

		#region Remove unused headers/footers, comments, footnotes and endnotes
		/// <summary>
		/// Adds the id of each separator or continuation-separator note to usedNotes; notes with no
		/// type or any other type are skipped.
		/// </summary>
		private void MarkSeparatorsAsUsed(IEnumerable<W.FootnoteEndnoteType> notes, HashSet<string> usedNotes)
		{
			foreach (W.FootnoteEndnoteType note in notes)
			{
				if (note.Type != null &&
					(note.Type == W.FootnoteEndnoteValues.Separator ||
					note.Type == W.FootnoteEndnoteValues.ContinuationSeparator))
				{
					usedNotes.Add(note.Id.ToString());
				}
			}
		}

		/// <summary>
		/// Scans the settings root's direct children for footnotePr and endnotePr blocks and adds
		/// the id of each special-reference child to the matching used set, so the notes they name
		/// survive pruning. Example: a footnotePr with special references -1 and 0 adds "-1" and
		/// "0" to the used footnote ids.
		/// </summary>
		private void MarkSpecialNotes()
		{
			// Look for FootnoteDocumentWideProperties in settings
			foreach (OpenXmlElement elem in m_doc.MainDocumentPart.DocumentSettingsPart.Settings)
			{
				W.FootnoteDocumentWideProperties footnoteProps = elem as W.FootnoteDocumentWideProperties;
				if (footnoteProps != null)
				{
					foreach (OpenXmlElement elem2 in footnoteProps)
					{
						W.FootnoteSpecialReference specialNote = elem2 as W.FootnoteSpecialReference;
						if (specialNote != null)
						{
							_usedFootnoteIds.Add(specialNote.Id.ToString());
						}
					}
					// This element was the footnote block, so the endnote test is skipped for it.
					continue;
				}

				W.EndnoteDocumentWideProperties endnoteProps = elem as W.EndnoteDocumentWideProperties;
				if (endnoteProps != null)
				{
					foreach (OpenXmlElement elem2 in endnoteProps)
					{
						W.EndnoteSpecialReference specialNote = elem2 as W.EndnoteSpecialReference;
						if (specialNote != null)
						{
							_usedEndnoteIds.Add(specialNote.Id.ToString());
						}
					}
				}		
			}
		}

		/// <summary>
		/// Relationship ids from the main part are compared with the id strings gathered from
		/// reference elements during the walk.
		/// </summary>
		private void RemoveOrphanedParts(HashSet<string> usedIds, IEnumerable parts)
		{
			// Parts are collected first and deleted in a second loop, so the collection being
			// enumerated is not changed while it is iterated.
			var toDelete = new List<IdPartPair>();
			foreach (OpenXmlPart part in parts)
			{
				string id = m_doc.MainDocumentPart.GetIdOfPart(part);
				if (!usedIds.Contains(id))
					toDelete.Add(new IdPartPair(id, part));
			}

			foreach (IdPartPair pair in toDelete)
				m_doc.MainDocumentPart.DeletePart(pair.OpenXmlPart);
		}

		/// <summary>
		/// Removes direct children of root whose exact runtime type is elementType and whose w:id
		/// is not in usedIds, then saves root back to its part.
		/// </summary>
		private void RemoveOrphanedElements(HashSet<string> usedIds, OpenXmlPartRootElement root, Type elementType)
		{
			var toRemove = new List<OpenXmlElement>();
			foreach (OpenXmlElement elem in root.ChildElements)
			{
				// GetType equality is used rather than is, so only that exact class matches.
				if (elem.GetType() == elementType && elem.HasAttributes)
				{
					// An exception while reading the id leaves that element in place.
					try
					{
						OpenXmlAttribute attr = elem.GetAttribute("id", _wML);
						string elemId = attr.Value;
						// Elements with a missing or empty id are kept. Example: with used comment
						// ids {"1"}, comments with ids "0", "1" and "2" lose "0" and "2".
						if (elemId != null && elemId.Length > 0 &&
							!usedIds.Contains(elemId))
						{
							toRemove.Add(elem);
						}
					}
					catch (Exception) { }
				}
			}

			foreach (OpenXmlElement elem in toRemove)
				elem.Remove();

			root.Save();
		}
		#endregion
		/// <summary>
		/// Runs the same pass as CondenseDocument with _analyzeOnly true, so branches set flags
		/// instead of editing. The flags are cleared first so that values from an earlier call on
		/// this instance do not carry over.
		/// </summary>
		public bool AnalyzeDocument(CondenserOptions opts, out CondensableContent results)
		{
			_analyzeOnly = true;
			_analyzeResults._hasRsids = false;
			_analyzeResults._hasDocProps = false;
			_analyzeResults._hasTrackedChanges = false;
			_analyzeResults._hasComments = false;
			_analyzeResults._hasGoBackBkmk = false;
			_analyzeResults._hasProofErrors = false;
			_analyzeResults._hasHtmlCodes = false;
			_analyzeResults._hasUnusedHeadersAndFooters = false;

			bool result = ProcessContent(opts);

			// Check for orphaned parts, comments, footnotes and endnotes
			if (opts._removeUnusedHdrFtr)
			{
				// These calls only record; a single orphan is enough to set the flag.
				RecordOrphanedParts(_usedHeaderIds, m_doc.MainDocumentPart.HeaderParts);
				RecordOrphanedParts(_usedFooterIds, m_doc.MainDocumentPart.FooterParts);
				// Separator notes are referenced only from settings, so mark them as condensing does.
				if (m_doc.MainDocumentPart.DocumentSettingsPart != null && m_doc.MainDocumentPart.DocumentSettingsPart.Settings != null)
					MarkSpecialNotes();
				if (m_doc.MainDocumentPart.WordprocessingCommentsPart != null)
					RecordOrphanedElements(_usedCommentIds, m_doc.MainDocumentPart.WordprocessingCommentsPart.Comments, typeof(W.Comment));
				if (m_doc.MainDocumentPart.FootnotesPart != null)
					RecordOrphanedElements(_usedFootnoteIds, m_doc.MainDocumentPart.FootnotesPart.Footnotes, typeof(W.Footnote));
				if (m_doc.MainDocumentPart.EndnotesPart != null)
					RecordOrphanedElements(_usedEndnoteIds, m_doc.MainDocumentPart.EndnotesPart.Endnotes, typeof(W.Endnote));
			}

			// The out value is the results field that was filled during the pass.
			results = _analyzeResults;
			return result;
		}

		#region Detect unused headers/footers, comments, footnotes and endnotes
		/// <summary>
		/// Stops at the first part whose relationship id was never referenced, and leaves every
		/// part in place.
		/// </summary>
		private void RecordOrphanedParts(HashSet<string> usedIds, IEnumerable parts)
		{
			foreach (OpenXmlPart part in parts)
			{
				string id = m_doc.MainDocumentPart.GetIdOfPart(part);
				if (!usedIds.Contains(id))
				{
					_analyzeResults._hasUnusedHeadersAndFooters = true;
					break;
				}
			}
		}

		/// <summary>
		/// Mirrors RemoveOrphanedElements without removing anything: the first matching element
		/// with a non-empty, unused id sets the flag and ends the scan.
		/// </summary>
		private void RecordOrphanedElements(HashSet<string> usedIds, OpenXmlPartRootElement root, Type elementType)
		{
			foreach (OpenXmlElement elem in root.ChildElements)
			{
				if (elem.GetType() == elementType && elem.HasAttributes)
				{
					try
					{
						OpenXmlAttribute attr = elem.GetAttribute("id", _wML);
						string elemId = attr.Value;
						if (elemId != null && elemId.Length > 0 &&
							!usedIds.Contains(elemId))
						{
							_analyzeResults._hasUnusedHeadersAndFooters = true;
							break;
						}
					}
					catch (Exception) { }
				}
			}
		}
		#endregion
		/// <summary>
		/// Options are stored first because every filter reads them. Property parts, web settings,
		/// comments, styles and settings are handled before Read walks the main document.
		/// _goBackBkmkId is reset so each run starts without a remembered bookmark id.
		/// </summary>
		private bool ProcessContent(CondenserOptions opts)
		{
			_opts = opts;
			_goBackBkmkId = "";
			FilterCore(m_doc.CoreFilePropertiesPart);
			FilterExtProps(m_doc.ExtendedFilePropertiesPart);
			FilterWebPart();
			FilterComments();
			FilterStyles();
			FilterDocSettings();
			return Read();
		}

		/// <summary>
		/// Invoked for each node during the walk and returns whether enumeration continues.
		/// afterRoot lets a handler set the node from which enumeration resumes after a structural
		/// edit. Referenced ids are recorded first; then unwanted nodes are removed or flagged;
		/// otherwise tracked changes are accepted and the base class descends into the node.
		/// </summary>
		protected override bool VisitTree(OpenXmlElement root, ref OpenXmlElement afterRoot)
		{
			bool bContinue = true;

			// Ids are recorded before any removal, so a reference that is removed further down
			// still keeps its target from being pruned.
			if (root is W.HeaderReference)
				_usedHeaderIds.Add((string)((W.HeaderReference)root).Id);
			else if (root is W.FooterReference)
				_usedFooterIds.Add((string)((W.FooterReference)root).Id);
			else if (root is W.CommentReference)
				_usedCommentIds.Add((string)((W.CommentReference)root).Id);
			else if (root is W.CommentRangeStart)
				_usedCommentIds.Add((string)((W.CommentRangeStart)root).Id);
			else if (root is W.FootnoteReference)
				_usedFootnoteIds.Add((string)((W.FootnoteReference)root).Id);
			else if (root is W.EndnoteReference)
				_usedEndnoteIds.Add((string)((W.EndnoteReference)root).Id);

			if (_opts._removeGoBackBkmk)
			{
				// Because && binds tighter than ||, this matches either a start named _GoBack (in
				// any case) or an end whose id equals the remembered start id.
				if (root is W.BookmarkStart &&
					string.Compare((string)((W.BookmarkStart)root).Name, "_GoBack", true) == 0 ||
					root is W.BookmarkEnd &&
					string.Compare((string)((W.BookmarkEnd)root).Id, _goBackBkmkId, true) == 0)
				{
					if (root is W.BookmarkStart)
					{
						W.BookmarkStart bmStart = (W.BookmarkStart)root;
						// The id is remembered so that the matching BookmarkEnd, which has no
						// name, can be recognised later in the walk.
						_goBackBkmkId = (string)bmStart.Id;
					}

					if (_analyzeOnly)
						_analyzeResults._hasGoBackBkmk = true;
					else
						root.Remove();
					// Returning here skips the descent into the node's children.
					return bContinue;
				}
			}

			// Empty w:t elements are removed whatever the options are; each of the other kinds
			// depends on its own option.
			if (_opts._removeProofing && root is W.ProofError ||
				root is W.Text && ((W.Text)root).Text.Length == 0 ||
				_opts._removeHtmlInfo && root is W.DivId ||
				_opts._removeComments &&
				(root is W.CommentReference ||
				 root is W.CommentRangeStart ||
				 root is W.CommentRangeEnd) ||
				_opts._removeRsids && root is W.Rsid ||
				_opts._removeLastRenderedBreaks && root is W.LastRenderedPageBreak)
			{
				if (_analyzeOnly)
				{
					// In analyze mode, an empty text node or a last-rendered page break sets no
					// flag.
					if (root is W.ProofError)
						_analyzeResults._hasProofErrors = true;
					else if (root is W.Text && ((W.Text)root).Text.Length == 0)
					{
						// Nothing to do here
					}
					else if (root is W.DivId)
						_analyzeResults._hasHtmlCodes = true;
					else if (root is W.CommentReference ||
							 root is W.CommentRangeStart ||
							 root is W.CommentRangeEnd)
						_analyzeResults._hasComments = true;
					else if (root is W.Rsid)
						_analyzeResults._hasRsids = true;
				}
				else
					root.Remove();
			}
			else
			{
				// Only the node's own attributes are handled here; its children are handled when
				// they are visited.
				FilterRsids(root);

				if (_opts._acceptChanges)
					AcceptChanges(ref root, ref afterRoot);

				// A null root means the node is gone, so its subtree is not visited.
				if (root != null)
				{
					bContinue = base.VisitTree(root, ref afterRoot);

					// This check runs after the node's children have been visited. Inside an open
					// moveFrom range, each visited node is queued and is deleted when the matching
					// range end arrives.
					if (bContinue && _moveDelInfo.InMoveFromRange)
					{
						if (_analyzeOnly)
							_analyzeResults._hasTrackedChanges = true;
						else
							_moveDelInfo.AddToDeletion(root);
					}

					// Runs are checked after their children, so a run that held only an empty w:t,
					// which was just removed, now holds at most w:rPr and is removed as well.
					if (!_analyzeOnly && root is W.Run && IsEmptyRun((W.Run)root))
						root.Remove();
				}
			}

			return bContinue;
		}

		#region Handle w:run with only w:rPr child
		/// <summary>
		/// Returns true for a run with no children, or with only w:rPr children.
		/// </summary>
		private bool IsEmptyRun(W.Run run)
		{
			for (OpenXmlElement child = run.FirstChild; child != null; child = child.NextSibling())
			{
				if (!(child is W.RunProperties))
					return false;
			}

			return true;
		}
		#endregion
		#region Accept changes
		/// <summary>
		/// Removing the property-change element keeps the current properties, which accepts the
		/// formatting change.
		/// </summary>
		private void AcceptPropChanges(OpenXmlElement propChanges)
		{
			if (_analyzeOnly)
				_analyzeResults._hasTrackedChanges = true;
			else
				propChanges.Remove();
		}

		/// <summary>
		/// Sets node to null through the ref so that VisitTree does not descend into the removed
		/// element.
		/// </summary>
		private void AcceptNodeDeletion(ref OpenXmlElement node)
		{
			if (_analyzeOnly)
				_analyzeResults._hasTrackedChanges = true;
			else
			{
				node.Remove();
				node = null;
			}
		}

		/// <summary>
		/// Dispatches on the element type. Property-change records are dropped. Deleted rows,
		/// cells, paragraph marks and w:del runs are removed along with their content. Insertion
		/// markers are dropped so the inserted content stays. w:ins and moveTo wrappers are
		/// unwrapped into their parent.
		/// </summary>
		private void AcceptChanges(ref OpenXmlElement root, ref OpenXmlElement afterRoot)
		{
			OpenXmlElement changes;

			if (root is W.Run)
			{
				// Property changes
				if (RunHasPropChanges((W.Run)root, out changes))
				{
					// Returning early still leaves the run's content for base.VisitTree to walk.
					AcceptPropChanges(changes);
					return;
				}
			}
			else if (root is W.Paragraph)
			{
				W.Paragraph para = (W.Paragraph)root;

				// Property changes
				if (ParaHasPropChanges(para, out changes))
					AcceptPropChanges(changes);

				W.ParagraphProperties paraProps = para.ParagraphProperties;
				if (paraProps != null)
				{
					W.SectionProperties secProps = paraProps.SectionProperties;
					if (secProps != null && SectionHasPropChanges(secProps, out changes))
						AcceptPropChanges(changes);
				}

				// Deleted paragraphs
				W.Deleted deleted;
				// A w:del in the paragraph mark's run properties means the mark itself was
				// deleted. The next paragraph's content is merged into this one and the marker is
				// dropped.
				if (IsDeletedPara(para, out deleted))
				{
					if (_analyzeOnly)
						_analyzeResults._hasTrackedChanges = true;
					else
					{
						AcceptDeleteParaMark(para);
						deleted.Remove();

						// Set the new starting point for enumerating the tree.
						afterRoot = para.NextSibling();
					}
					return;
				}
			}
			else if (root is W.TableRow)
			{
				W.TableRow row = (W.TableRow)root;

				// Deleted table rows
				W.Deleted deleted;
				if (IsDeletedTableRow(row, out deleted))
				{
					// The next sibling is read before removal, since a removed row has no
					// siblings.
					afterRoot = row.NextSibling();
					if (_analyzeOnly)
						_analyzeResults._hasTrackedChanges = true;
					else
						row.Remove();
					return;
				}

				// Property changes
				if (TableRowHasPropChanges(row, out changes))
					AcceptPropChanges(changes);

				// Table property exception property changes
				if (TableRowHasTblPropChanges(row, out changes))
				{
					AcceptPropChanges(changes);
					return;
				}
			}
			else if (root is W.TableGrid)
			{
				if (TableGridHasPropChanges((W.TableGrid)root, out changes))
				{
					AcceptPropChanges(changes);
					return;
				}
			}
			else if (root is W.SectionProperties)
			{
				if (SectionHasPropChanges((W.SectionProperties)root, out changes))
				{
					AcceptPropChanges(changes);
					return;
				}
			}
			else if (root is W.Table)
			{
				if (TableHasPropChanges((W.Table)root, out changes))
				{
					AcceptPropChanges(changes);
					return;
				}
			}
			else if (root is W.TableCell)
			{
				W.TableCell cell = (W.TableCell)root;

				// Deleted table cells
				W.CellDeletion deleted;
				if (IsDeletedTableCell(cell, out deleted))
				{
					// w:cellDel marks a deleted cell, so the whole cell is removed.
					AcceptNodeDeletion(ref root);
					return;
				}
				// Property changes
				if (TableCellHasPropChanges(cell, out changes))
				{
					AcceptPropChanges(changes);
					return;
				}
			}
			else if (root is W.DeletedRun)
				AcceptNodeDeletion(ref root);
			else if (root is W.Inserted)
				AcceptNodeDeletion(ref root);
			else if (root is W.CellInsertion)
				AcceptNodeDeletion(ref root);
			else if (root is W.InsertedRun)
				AcceptInsertedRun(ref root, ref afterRoot);
			else if (root is W.MoveFromRangeStart)
			{
				// Only the start is stored here; nodes inside the range are queued by VisitTree
				// and deleted when the end with the same id arrives.
				if (_analyzeOnly)
					_analyzeResults._hasTrackedChanges = true;
				else
					_moveDelInfo.SetRangeStart((W.MoveFromRangeStart)root);
			}
			else if (root is W.MoveFromRangeEnd)
			{
				if (_analyzeOnly)
					_analyzeResults._hasTrackedChanges = true;
				else
				{
					// On a matching id, ExecDeletion has already removed this end tag, so root is
					// nulled; an end with a different id is left and walked normally.
					if (_moveDelInfo.ProcessRangeEnd((W.MoveFromRangeEnd)root))
						root = null;
				}
			}
			else if (root is W.MoveToRangeStart || root is W.MoveToRangeEnd)
				AcceptNodeDeletion(ref root);
			else if (root is W.MoveFrom || root is W.MoveFromRun)
				AcceptNodeDeletion(ref root);
			else if (root is W.MoveTo || root is W.MoveToRun)
				AcceptInsertedTree(ref root, ref afterRoot);
		}

		/// <summary>
		/// Yields null and false when the run has no rPr or its rPr has no rPrChange.
		/// </summary>
		private bool RunHasPropChanges(W.Run run, out OpenXmlElement changes)
		{
			changes = null;
			W.RunProperties props = run.RunProperties;
			if (props != null)
				changes = props.RunPropertiesChange;

			return changes != null;
		}

		private bool ParaHasPropChanges(W.Paragraph para, out OpenXmlElement changes)
		{
			changes = null;
			W.ParagraphProperties props = para.ParagraphProperties;
			if (props != null)
				changes = props.ParagraphPropertiesChange;

			return changes != null;
		}

		private bool TableCellHasPropChanges(W.TableCell cell, out OpenXmlElement changes)
		{
			changes = null;
			W.TableCellProperties props = cell.TableCellProperties;
			if (props != null)
			{
				// Enumerate child elements to see if there's a TableCellPropertiesChange element
				foreach (OpenXmlElement elem in props.ChildElements)
				{
					if (elem is W.TableCellPropertiesChange)
					{
						changes = elem;
						return true;
					}
				}
			}

			return false;
		}

		private bool TableRowHasPropChanges(W.TableRow row, out OpenXmlElement changes)
		{
			changes = null;
			W.TableRowProperties props = row.TableRowProperties;
			if (props != null)
			{
				// Enumerate child elements to see if there's a TableRowPropertiesChange element
				foreach (OpenXmlElement elem in props.ChildElements)
				{
					if (elem is W.TableRowPropertiesChange)
					{
						changes = elem;
						return true;
					}
				}
			}

			return false;
		}

		private bool TableRowHasTblPropChanges(W.TableRow row, out OpenXmlElement changes)
		{
			changes = null;
			W.TablePropertyExceptions exceptions = row.TablePropertyExceptions;
			if (exceptions != null)
				changes = exceptions.TablePropertyExceptionsChange;

			return changes != null;
		}

		/// <summary>
		/// Only the first w:tblPr child is examined; if it holds no tblPrChange, the result is
		/// false.
		/// </summary>
		private bool TableHasPropChanges(W.Table tbl, out OpenXmlElement changes)
		{
			changes = null;
			foreach (OpenXmlElement elem in tbl.ChildElements)
			{
				W.TableProperties props = elem as W.TableProperties;
				if (props != null)
				{
					foreach (OpenXmlElement child in props.ChildElements)
					{
						if (child is W.TablePropertiesChange)
						{
							changes = child;
							return true;
						}
					}
					return false;
				}
			}
			return false;
		}

		private bool TableGridHasPropChanges(W.TableGrid grid, out OpenXmlElement changes)
		{
			changes = null;
			foreach (OpenXmlElement elem in grid.ChildElements)
			{
				if (elem is W.TableGridChange)
				{
					changes = elem;
					break;
				}
			}

			return changes != null;
		}

		private bool SectionHasPropChanges(W.SectionProperties props, out OpenXmlElement changes)
		{
			changes = null;
			foreach (OpenXmlElement elem in props.ChildElements)
			{
				if (elem is W.SectionPropertiesChange)
				{
					changes = elem;
					break;
				}
			}

			return changes != null;
		}

		/// <summary>
		/// Looks only in the first w:rPr under pPr, which holds the paragraph mark's properties,
		/// for a w:del.
		/// </summary>
		private bool IsDeletedPara(W.Paragraph para, out W.Deleted del)
		{
			del = null;
			W.ParagraphProperties paraProps = para.ParagraphProperties;
			if (paraProps == null)
				return false;

			foreach (OpenXmlElement elem in paraProps.ChildElements)
			{
				if (elem is W.ParagraphMarkRunProperties)
				{
					foreach (OpenXmlElement propElem in elem.ChildElements)
					{
						if (propElem is W.Deleted)
						{
							del = (W.Deleted)propElem;
							return true;
						}
					}

					return false;
				}
			}

			return false;
		}

		private bool IsDeletedTableRow(W.TableRow row, out W.Deleted del)
		{
			del = null;
			W.TableRowProperties props = row.TableRowProperties;
			if (props == null)
				return false;

			foreach (OpenXmlElement elem in props.ChildElements)
			{
				if (elem is W.Deleted)
				{
					del = (W.Deleted)elem;
					return true;
				}
			}

			return false;
		}

		private bool IsDeletedTableCell(W.TableCell cell, out W.CellDeletion del)
		{
			del = null;
			W.TableCellProperties props = cell.TableCellProperties;
			if (props == null)
				return false;

			foreach (OpenXmlElement elem in props.ChildElements)
			{
				if (elem is W.CellDeletion)
				{
					del = (W.CellDeletion)elem;
					return true;
				}
			}

			return false;
		}

		private void AcceptInsertedRun(ref OpenXmlElement root, ref OpenXmlElement afterRoot)
		{
			AcceptInsertedTree(ref root, ref afterRoot);
		}

		/// <summary>
		/// Moves each child of root, in order, to just before root, then removes the empty wrapper.
		/// afterRoot is set to the first moved child so the walk resumes there and the unwrapped
		/// content is still visited. Example: ins(r1, r2) becomes r1, r2 in the parent, with the
		/// walk resuming at r1.
		/// </summary>
		private void AcceptInsertedTree(ref OpenXmlElement root, ref OpenXmlElement afterRoot)
		{
			if (_analyzeOnly)
				_analyzeResults._hasTrackedChanges = true;
			else
			{
				OpenXmlElement curChild, nextChild;
				curChild = root.FirstChild;
				if (curChild != null)
					afterRoot = curChild;

				while (curChild != null)
				{
					// The next sibling is taken before Remove, because a detached node no longer
					// has siblings.
					nextChild = curChild.NextSibling();

					curChild.Remove();
					root.InsertBeforeSelf(curChild);

					curChild = nextChild;
				}
				root.Remove();
				root = null;
			}
		}

		private void AcceptDeleteParaMark(W.Paragraph para)
		{
			if (_analyzeOnly)
				_analyzeResults._hasTrackedChanges = true;
			else
				DeleteParaMark(para);
		}

		/// <summary>
		/// Merges the following paragraph into para: every child except w:pPr is appended to para
		/// in order, and the following paragraph is then removed. If para is not followed by a w:p,
		/// nothing changes. It is static so MoveDelInfo can call it.
		/// </summary>
		private static void DeleteParaMark(W.Paragraph para)
		{
			W.Paragraph followPara = para.NextSibling() as W.Paragraph;
			if (followPara == null)
				return;

			OpenXmlElement elem = followPara.FirstChild;
			while (elem != null)
			{
				OpenXmlElement next = elem.NextSibling();

				if (!(elem is W.ParagraphProperties))
				{
					elem.Remove();
					para.AppendChild(elem);
				}

				elem = next;
			}

			followPara.Remove();
		}
		#endregion
		#region Filter unused rsids
		/// <summary>
		/// Compares the first four characters of each local name with "rsid", so names such as
		/// rsidR and rsidRPr all count.
		/// </summary>
		private bool HasRsids(OpenXmlElement node)
		{
			IList<OpenXmlAttribute> attribs = node.GetAttributes();
			foreach (OpenXmlAttribute attrib in attribs)
			{
				if (string.Compare(attrib.LocalName, 0, "rsid", 0, 4) == 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// In analyze mode, a node with any rsid attribute sets a flag. Otherwise, the rsid
		/// attributes named for that element type are removed from the WordprocessingML namespace.
		/// </summary>
		private void FilterRsids(OpenXmlElement node)
		{
			if (!_opts._removeRsids)
				return;

			if (node is W.Paragraph)
			{
				if (_analyzeOnly && HasRsids(node))
					_analyzeResults._hasTrackedChanges = true;
				else
				{
					node.RemoveAttribute("rsidDel", _wML);
					node.RemoveAttribute("rsidP", _wML);
					node.RemoveAttribute("rsidR", _wML);
					node.RemoveAttribute("rsidRDefault", _wML);
					node.RemoveAttribute("rsidRPr", _wML);
				}
			}
			else if (node is W.Run)
			{
				if (_analyzeOnly && HasRsids(node))
					_analyzeResults._hasTrackedChanges = true;
				else
				{
					node.RemoveAttribute("rsidDel", _wML);
					node.RemoveAttribute("rsidR", _wML);
					node.RemoveAttribute("rsidRPr", _wML);
				}
			}
			else if (node is W.TableRow)
			{
				if (_analyzeOnly && HasRsids(node))
					_analyzeResults._hasTrackedChanges = true;
				else
				{
					node.RemoveAttribute("rsidDel", _wML);
					node.RemoveAttribute("rsidR", _wML);
					node.RemoveAttribute("rsidRPr", _wML);
					node.RemoveAttribute("rsidTr", _wML);
				}
			}
			else if (node is W.SectionProperties)
			{
				if (_analyzeOnly && HasRsids(node))
					_analyzeResults._hasTrackedChanges = true;
				else
				{
					node.RemoveAttribute("rsidDel", _wML);
					node.RemoveAttribute("rsidR", _wML);
					node.RemoveAttribute("rsidRPr", _wML);
					node.RemoveAttribute("rsidSect", _wML);
				}
			}
		}
		#endregion
		#region Filter doc props
		/// <summary>
		/// Edits the core properties through System.Xml rather than the SDK object model. It loads
		/// the part stream, finds the top-level element whose local name is coreProperties, and
		/// removes selected children by local name, case-insensitively and whatever their prefix.
		/// Example: with _removeAuthor set, both creator and lastModifiedBy are removed.
		/// </summary>
		private void FilterCore(CoreFilePropertiesPart corePart)
		{
			if (corePart == null)
                return;

            XmlDocument doc = new XmlDocument();
			Stream strm = corePart.GetStream();
            doc.Load(strm);

			// Get the fileProperties node
			XmlNode docPropsNode = doc.FirstChild;
			// The document's first child can be the XML declaration, so the code walks siblings
			// until it finds the element.
			while (docPropsNode != null &&
				string.Compare(docPropsNode.LocalName, "coreProperties", true) != 0)
				docPropsNode = docPropsNode.NextSibling;

			if (docPropsNode != null)
			{
				XmlNode propNode = docPropsNode.FirstChild, nextProp;

				while (propNode != null)
				{
					// The next sibling is captured before RemoveChild detaches propNode.
					nextProp = propNode.NextSibling;

					if (_opts._removeTitle && string.Compare(propNode.LocalName, "title", true) == 0 ||
						_opts._removeAuthor && string.Compare(propNode.LocalName, "creator", true) == 0 ||
						_opts._removeAuthor && string.Compare(propNode.LocalName, "lastModifiedBy", true) == 0 ||
						_opts._removeId && string.Compare(propNode.LocalName, "id", true) == 0 ||
						_opts._removeVersion && string.Compare(propNode.LocalName, "version", true) == 0 ||
						_opts._removeSubject && string.Compare(propNode.LocalName, "subject", true) == 0 ||
						_opts._removeVersion && string.Compare(propNode.LocalName, "version", true) == 0 ||
						_opts._removeCategory && string.Compare(propNode.LocalName, "category", true) == 0 ||
						_opts._removeKeywords && string.Compare(propNode.LocalName, "keywords", true) == 0 ||
						_opts._removeCreationTime && string.Compare(propNode.LocalName, "created", true) == 0 ||
						_opts._removeRevisionTime && string.Compare(propNode.LocalName, "modified", true) == 0 ||
						_opts._removeLastPrintTime && string.Compare(propNode.LocalName, "lastPrinted", true) == 0 ||
						_opts._removeInternalVersion && string.Compare(propNode.LocalName, "revision", true) == 0 ||	// revision #
						_opts._removeVersion && string.Compare(propNode.LocalName, "version", true) == 0)
					{
						// In analyze mode, the first match sets the flag and returns at once, so
						// the part is not rewritten.
						if (_analyzeOnly)
						{
							_analyzeResults._hasDocProps = true;
							return;
						}
						else
							docPropsNode.RemoveChild(propNode);
					}

					propNode = nextProp;
				}
			}

			// A fresh stream is truncated before saving, so a shorter document leaves no trailing
			// bytes from the old content.
			strm = corePart.GetStream();
			strm.SetLength(0);
			doc.Save(strm);
		}

		/// <summary>
		/// Uses the same load, filter and rewrite pattern as FilterCore, applied to the extended
		/// properties root element named Properties, which holds statistics and company or manager
		/// entries.
		/// </summary>
		private void FilterExtProps(ExtendedFilePropertiesPart propsPart)
		{
			if (propsPart == null)
                return;

            XmlDocument doc = new XmlDocument();
			Stream strm = propsPart.GetStream();
            doc.Load(strm);

			// Get the Properties node
			XmlNode propsNode = doc.FirstChild;
			while (propsNode != null &&
				string.Compare(propsNode.LocalName, "Properties", true) != 0)
				propsNode = propsNode.NextSibling;

			if (propsNode != null)
			{
				XmlNode propNode = propsNode.FirstChild, nextProp;

				while (propNode != null)
				{
					nextProp = propNode.NextSibling;

					if (_opts._removeCharCount && string.Compare(propNode.LocalName, "CharactersWithSpaces", true) == 0 ||
						_opts._removeTitle && string.Compare(propNode.LocalName, "TitlesOfParts", true) == 0 ||
						_opts._removeNonSpaceCharCount && string.Compare(propNode.LocalName, "Characters", true) == 0 ||
						_opts._removeCompany && string.Compare(propNode.LocalName, "Company", true) == 0 ||
						_opts._removeManager && string.Compare(propNode.LocalName, "Manager", true) == 0 ||
						_opts._removeHLinkBase && string.Compare(propNode.LocalName, "HyperlinkBase", true) == 0 ||
						_opts._removeTotalEditingTime && string.Compare(propNode.LocalName, "TotalTime", true) == 0 || // Total editing time
						_opts._removeWordCount && string.Compare(propNode.LocalName, "Words", true) == 0 || 
						_opts._removeLineCount && string.Compare(propNode.LocalName, "Lines", true) == 0 ||
						_opts._removeParaCount && string.Compare(propNode.LocalName, "Paragraphs", true) == 0 ||
						_opts._removePageCount && string.Compare(propNode.LocalName, "Pages", true) == 0)
					{
						if (_analyzeOnly)
						{
							_analyzeResults._hasTrackedChanges = true;
							// Returning here skips the rewrite below.
							return;
						}
						else
							propsNode.RemoveChild(propNode);
					}

					propNode = nextProp;
				}
			}

			strm = propsPart.GetStream();
			strm.SetLength(0);
			doc.Save(strm);
		}
		#endregion
		#region Filter other crap
		/// <summary>
		/// Removes HTML-related data from the WebSettings part of the document
		/// </summary>
		private void FilterWebPart()
		{
			if (!_opts._removeHtmlInfo)
                return;

            if (m_doc.MainDocumentPart.WebSettingsPart != null && m_doc.MainDocumentPart.WebSettingsPart.WebSettings != null)
			{
				if (_analyzeOnly)
					_analyzeResults._hasTrackedChanges = true;
				else
				{
					// Remove child elements
					W.WebSettings root = m_doc.MainDocumentPart.WebSettingsPart.WebSettings;
					root.RemoveAllChildren();
					root.Save();
				}
			}
		}

		/// <summary>
		/// Removes comments-related data from the Comments part of the document
		/// </summary>
		private void FilterComments()
		{
            // Clears every comment in the part; the anchors and references in the body are removed
            // later by VisitTree under the same option.
            if (!_opts._removeComments || m_doc.MainDocumentPart.WordprocessingCommentsPart == null)
                return;

			W.Comments root = m_doc.MainDocumentPart.WordprocessingCommentsPart.Comments;
			if (root != null)
			{
				if (_analyzeOnly)
					_analyzeResults._hasTrackedChanges = true;
				else
				{
					// Remove child elements
					root.RemoveAllChildren();
					root.Save();
				}
			}
		}

		/// <summary>
		/// Removes rsids from styles.
		/// </summary>
		private void FilterStyles()
		{
			if (m_doc.MainDocumentPart.StyleDefinitionsPart != null &&
				m_doc.MainDocumentPart.StyleDefinitionsPart.Styles != null)
			{
				W.Styles root = m_doc.MainDocumentPart.StyleDefinitionsPart.Styles;
				OpenXmlElement afterRoot = null;
				VisitTree(root, ref afterRoot);
				if (_analyzeOnly)
					return;   // No need to save changes.
				root.Save();
			}
		}

		/// <summary>
		/// Filters settings part looking for rsids and change tracking settings
		/// </summary>
		protected void FilterDocSettings()
		{
            if (!_opts._removeChangeTracking ||
				 m_doc.MainDocumentPart.DocumentSettingsPart == null ||
                 m_doc.MainDocumentPart.DocumentSettingsPart.Settings == null)
                return;

            W.Settings root = m_doc.MainDocumentPart.DocumentSettingsPart.Settings;

            // Look for w:rsids in settings part
            // Also look for w:trackChanges element - remove if present unless the
            // document is protected for tracked changes.
            OpenXmlElement child = root.FirstChild;
            W.TrackRevisions trackChanges = null;
            W.DocumentProtection docProtect = null;
            // Both elements are found in one pass before deciding, because the protection element
            // may come after trackRevisions.
            while (child != null)
            {
                OpenXmlElement nextChild = child.NextSibling();
                if (child is W.TrackRevisions)
                    trackChanges = (W.TrackRevisions)child;
                else if (child is W.DocumentProtection)
                    docProtect = (W.DocumentProtection)child;

                if (child is W.Rsids)
                {
					if (_analyzeOnly)
						_analyzeResults._hasRsids = true;
					else
						child.Remove();
				}

                child = nextChild;
            }

            if (trackChanges != null)
            {
                if (docProtect == null || docProtect.Edit != W.DocumentProtectionValues.TrackedChanges)
                {
					if (_analyzeOnly)
					{
						_analyzeResults._hasTrackedChanges = true;
						return;
					}
					else
						trackChanges.Remove();
				}
            }

            root.Save();
		}
		#endregion
		#region Private data
		/// <summary>
		/// Namespace URI used for every attribute lookup and removal by name.
		/// </summary>
		private string			_wML = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
		private CondenserOptions _opts;
		private bool			_analyzeOnly;		// True if we're just checking to see if document is condensed
		private CondensableContent _analyzeResults;
		private string			_goBackBkmkId = "";	// Id of a _GoBack_ bookmark start tag
		/// <summary>
		/// Carries state across VisitTree calls from a moveFrom range start to its end.
		/// </summary>
		private MoveDelInfo		_moveDelInfo = new MoveDelInfo();   // info relating to moves turned into deletions
		#region Unused headers/footers, comments, footnotes and endnotes
		/// <summary>
		/// Relationship ids or w:id values seen on references; filled by VisitTree and
		/// MarkSpecialNotes, and read by the orphan removal and recording steps.
		/// </summary>
		private HashSet<string> _usedHeaderIds = new HashSet<string>();
		private HashSet<string> _usedFooterIds = new HashSet<string>();
		private HashSet<string> _usedCommentIds = new HashSet<string>();
		private HashSet<string> _usedFootnoteIds = new HashSet<string>();
		private HashSet<string> _usedEndnoteIds = new HashSet<string>();
		#endregion
		/// <summary>
		/// Tracks one moveFrom range at a time: SetRangeStart opens it, AddToDeletion queues
		/// visited nodes, and ProcessRangeEnd deletes them when the end with the same id arrives. A
		/// second start before an end replaces the first and clears its queue.
		/// </summary>
		private class MoveDelInfo
		{
			public void SetRangeStart(W.MoveFromRangeStart rangeStart)
			{
				_rangeStart = rangeStart;
				_moveDelList.Clear();
			}

			public void AddToDeletion(OpenXmlElement node)
			{
				// The range start and its ancestors also finish their visit while the range is
				// open, so they are excluded. Example: when the paragraph containing the start
				// finishes its visit, it lies on the start's parent chain and is not queued.
				if (!IsNodeInRangeStartLine(node))
					_moveDelList.Add(node);
			}

			public bool ProcessRangeEnd(W.MoveFromRangeEnd rangeEnd)
			{
				// An end with another id leaves the range open and returns false.
				if (string.Compare(rangeEnd.Id, _rangeStart.Id) != 0)
					return false;

				ExecDeletion(rangeEnd);
				return true;
			}

			public bool InMoveFromRange
			{
				get{ return _rangeStart != null; }
			}

			#region Private members
			/// <summary>
			/// Removes the queued nodes, then repairs paragraph structure if the range spanned
			/// paragraphs. If the start paragraph still has content and the end paragraph directly
			/// follows it, the two are merged; otherwise an empty start paragraph is removed. Both
			/// range tags are then removed and the range is closed.
			/// </summary>
			private void ExecDeletion(W.MoveFromRangeEnd rangeEnd)
			{
				// Delete the moveFrom run, converting paragraph marks to paragraph deletion as necessary
				foreach (OpenXmlElement node in _moveDelList)
					node.Remove();

				_moveDelList.Clear();

				// Check to see if we need to handle paragraphs
				OpenXmlElement startPara, endPara;
				startPara = _rangeStart.Parent;
				endPara = rangeEnd.Parent;
				if (startPara is W.Paragraph && startPara != endPara)
				{
					// Check to see if we're deleting a paragraph
					if (DocxBaseFormProc.ContainsEntityContent(startPara))
					{
						if (endPara is W.Paragraph && startPara.NextSibling() == endPara)
							DocxCondenser.DeleteParaMark((W.Paragraph)startPara);
					}
					else
						startPara.Remove();
				}

				// Remove the range start and end tags
				_rangeStart.Remove();
				_rangeStart = null;

				rangeEnd.Remove();
			}

			private bool IsNodeInRangeStartLine(OpenXmlElement node)
			{
				OpenXmlElement curAnc;
				// Walks up from the range start and stops early when node is the start itself or
				// one of its ancestors.
				for (curAnc = _rangeStart; curAnc != null && curAnc != node; curAnc = curAnc.Parent)
					continue;

				return curAnc != null;
			}
			#endregion
			#region Private data
			private W.MoveFromRangeStart _rangeStart;
			List<OpenXmlElement> _moveDelList = new List<OpenXmlElement>();
			#endregion
		}
		#endregion
	}
}
