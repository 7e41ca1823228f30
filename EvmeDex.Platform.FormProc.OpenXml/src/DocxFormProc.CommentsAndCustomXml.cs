/*
 * Merges and copies Word comment data, custom XML parts, bibliographies and drawing connector ids
 * for a DOCX processor. LoadComments detaches the comments, their extended CommentEx records and
 * the author entries from their parts into dictionaries. MergeComments or ReplicateTreeComments
 * then change those dictionaries in memory, and ReplaceComments appends everything back and clears
 * the dictionaries, so loading has to come before the edits and the write-back closes the cycle.
 * Colliding ids get a counter value (comments) or random hex (paragraph ids), and old-to-new maps
 * keep comment references, CommentEx ParaId and reply parent links consistent. Custom XML parts
 * from another document are matched by datastore item ID, and bibliography sources are merged by
 * GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EvmeDex.Platform.Utility;
using A = DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.CustomXmlDataProperties;
using DocumentFormat.OpenXml.Office2013.Word;

namespace EvmeDex.Platform.FormProc.OpenXml;

public partial class DocxFormProc : DocxBaseFormProc,INotesBroker
{
    #region operations on comments
    /// <summary>
    /// Detaches the comment, CommentEx and Person elements of formProc's document into dictionaries
    /// on formProc, which may be this processor or another one. It runs only while
    /// formProc.m_comments is null. ReplaceComments sets that field back to null, so a load and
    /// replace pair can repeat.
    /// </summary>
    private void LoadComments(DocxFormProc formProc)
    {
        if (formProc.m_comments == null)
        {
            var cmtPart = formProc.Doc.MainDocumentPart.WordprocessingCommentsPart;
            if (cmtPart != null)
            {
                var cmts = cmtPart.Comments;
                if (cmts != null)
                {
                    // Both dictionaries are created together, so m_cmtParagraphs is non-null
                    // whenever a comments root was loaded. Because entries go in through Add, a
                    // repeated comment Id or paragraph id throws ArgumentException.
                    formProc.m_comments = new Dictionary<string, Comment>();
                    formProc.m_cmtParagraphs = new Dictionary<string, Paragraph>();
                    foreach (Comment cmt in cmts)
                    {
                        foreach (Paragraph para in cmt.Descendants<Paragraph>())
                        {
                            if (para.ParagraphId != null)
                                formProc.m_cmtParagraphs.Add(para.ParagraphId, para);
                        }

                        formProc.m_comments.Add(cmt.Id, cmt);
                    }

                    // Detaching matters because ReplaceComments later appends these same elements
                    // to a root, and an element still attached to a tree cannot be appended
                    // elsewhere.
                    foreach (KeyValuePair<string, Comment> item in formProc.m_comments)
                    {
                        item.Value.Remove();
                    }
                }
            }

            var cmtExPart = formProc.Doc.MainDocumentPart.WordprocessingCommentsExPart;
            if (cmtExPart != null)
            {
                var cmtExs = cmtExPart.CommentsEx;
                if (cmtExs != null)
                {
                    formProc.m_commentExs = new Dictionary<string, CommentEx>();
                    foreach (CommentEx cmt in cmtExs)
                    {
                        // CommentEx records are keyed by the paragraph id of the comment paragraph
                        // they describe, which lets MergeComments and ReplicateComment find them
                        // from a paragraph.
                        formProc.m_commentExs.Add(cmt.ParaId.Value, cmt);
                    }

                    foreach (KeyValuePair<string, CommentEx> item in formProc.m_commentExs)
                    {
                        item.Value.Remove();
                    }
                }
            }

            var peoplePart = formProc.Doc.MainDocumentPart.WordprocessingPeoplePart;
            if (peoplePart != null)
            {
                var people = peoplePart.People;
                if (people != null)
                {
                    formProc.m_persons = new Dictionary<string, Person>();
                    foreach (Person person in people)
                    {
                        // Persons are keyed by author name, so two entries for the same author
                        // make Add throw.
                        formProc.m_persons.Add(person.Author, person);
                    }

                    foreach (var item in formProc.m_persons)
                    {
                        item.Value.Remove();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns a random non-negative Int32 as unpadded uppercase hex (48879 gives "BEEF") and
    /// retries until the value is not a key of m_cmtParagraphs. The caller must add the result to
    /// m_cmtParagraphs, or a later call may return it again.
    /// </summary>
    private string CreateNewParagraphID()
    {
        string s;
        var r = new Random();
        do
        {
            s = r.Next().ToString("X");
        }
        while (m_cmtParagraphs.ContainsKey(s));
        return s;
    }

    /// <summary>
    /// Skips counter values already used as comment keys and returns the first free one, then
    /// advances the counter past it. With m_nextCmtId at 4 and keys "4" and "5" present, it returns
    /// "6" and leaves the counter at 7, so consecutive calls differ even before the caller adds the
    /// key.
    /// </summary>
    private string CreateNewCommentID()
    {
        while (m_comments.ContainsKey(m_nextCmtId.ToString()))
            m_nextCmtId++;
        string s = m_nextCmtId.ToString();
        m_nextCmtId++;
        return s;
    }

    /// <summary>
    /// Adds copies of a source processor's loaded comment data to this one; both processors should
    /// have run LoadComments first. All paragraph id remaps are collected before any comment is
    /// cloned, so the cloned comments and their CommentEx records are rewritten from the same
    /// finished map.
    /// </summary>
    private void MergeComments(DocxFormProc srcProc, MergeMaps mergeMaps)
    {
        var paraIdMap = new Dictionary<string, string>();
        if (srcProc.m_cmtParagraphs != null)
        {
            if (m_cmtParagraphs == null)
            {
                m_cmtParagraphs = new Dictionary<string, Paragraph>();
            }

            // A source paragraph id already taken here gets a fresh one, and paraIdMap records old
            // to new. Ids that don't collide keep their value and get no map entry.
            foreach (var item in srcProc.m_cmtParagraphs)
            {
                string paraId = item.Key;
                if (m_cmtParagraphs.ContainsKey(paraId))
                {
                    paraId = CreateNewParagraphID();
                    paraIdMap.Add(item.Key, paraId);
                }
                m_cmtParagraphs.Add(paraId, (Paragraph)item.Value.CloneNode(true));
            }
        }

        if (srcProc.m_commentExs != null)
        {
            if (m_commentExs == null)
            {
                m_commentExs = new Dictionary<string, CommentEx>();
            }

            // A CommentEx id that wasn't remapped above but collides with an existing CommentEx
            // key gets its own random hex id. It is checked against m_commentExs only and recorded
            // in the same map.
            foreach (var item in srcProc.m_commentExs)
            {
                string newParaId = item.Key;
                if (!paraIdMap.ContainsKey(newParaId) && m_commentExs.ContainsKey(newParaId))
                {
                    var r = new Random();
                    do
                    {
                        newParaId = r.Next().ToString("X");
                    }
                    while (m_commentExs.ContainsKey(newParaId));
                    paraIdMap.Add(item.Key, newParaId);
                }
            }
        }

        if (srcProc.m_comments != null)
        {
            if (m_comments == null)
            {
                m_comments = new Dictionary<string, Comment>();
            }

            foreach (var item in srcProc.m_comments)
            {
                string cmtId = item.Key;
                // A colliding comment Id is replaced and recorded in mergeMaps.CommentMap as
                // source id to new id. The new Id is written onto the source comment before
                // cloning, so the clone carries it and the source element is changed too.
                if (m_comments.ContainsKey(cmtId))
                {
                    cmtId = CreateNewCommentID();
                    mergeMaps.CommentMap.Add(item.Key, cmtId);
                    item.Value.Id = cmtId;
                }

                var newCmt = (Comment)item.Value.CloneNode(true);
                // Paragraph ids inside the clone are rewritten from paraIdMap, so they match the
                // remapped keys in m_cmtParagraphs and the remapped CommentEx records.
                foreach (var para in newCmt.Descendants<Paragraph>())
                {
                    if (para.ParagraphId != null && paraIdMap.ContainsKey(para.ParagraphId.Value))
                    {
                        para.ParagraphId.Value = paraIdMap[para.ParagraphId.Value];
                    }
                }
                m_comments.Add(cmtId, newCmt);
            }
        }

        // Runs after the comments are cloned. Both ParaId and the reply link ParaIdParent go
        // through the map, so a reply still points at its parent's paragraph when that paragraph
        // was renamed. The record is then keyed by its possibly new ParaId.
        if (srcProc.m_commentExs != null)
        {
            foreach (var item in srcProc.m_commentExs)
            {
                var newCmtEx = (CommentEx)item.Value.CloneNode(true);
                if (newCmtEx.ParaId != null && paraIdMap.ContainsKey(newCmtEx.ParaId.Value))
                {
                    newCmtEx.ParaId.Value = paraIdMap[newCmtEx.ParaId.Value];
                }
                if (newCmtEx.ParaIdParent != null && paraIdMap.ContainsKey(newCmtEx.ParaIdParent))
                {
                    newCmtEx.ParaIdParent.Value = paraIdMap[newCmtEx.ParaIdParent];
                }
                m_commentExs.Add(newCmtEx.ParaId, newCmtEx);
            }
        }

        // When an author already exists here, this document's Person is kept and the source's
        // entry for that author is dropped.
        if (srcProc.m_persons != null)
        {
            if (m_persons == null)
            {
                m_persons = new Dictionary<string, Person>();
            }
            foreach (var person in srcProc.m_persons)
            {
                if (!m_persons.ContainsKey(person.Key))
                {
                    m_persons.Add(person.Key, (Person)person.Value.CloneNode(true));
                }
            }
        }
    }

    /// <summary>
    /// Returns the comments part, adding the part and an empty Comments root when either is
    /// missing, so callers can append without null checks.
    /// </summary>
    private WordprocessingCommentsPart GetValidCommentsPart(MainDocumentPart docPart)
    {
        var cmtPart = docPart.WordprocessingCommentsPart;
        if (cmtPart == null)
        {
            cmtPart = Doc.MainDocumentPart.AddNewPart<WordprocessingCommentsPart>();
        }

        if (cmtPart.Comments == null)
        {
            cmtPart.Comments = new Comments();
        }

        return cmtPart;
    }

    private WordprocessingCommentsExPart GetValidCommentsExPart(MainDocumentPart docPart)
    {
        var cmtExPart = docPart.WordprocessingCommentsExPart;
        if (cmtExPart == null)
        {
            cmtExPart = Doc.MainDocumentPart.AddNewPart<WordprocessingCommentsExPart>();
        }

        if (cmtExPart.CommentsEx == null)
        {
            cmtExPart.CommentsEx = new CommentsEx();
        }

        return cmtExPart;
    }
    
    /// <summary>
    /// Appends the in-memory comments, CommentEx records and persons back to their parts, creating
    /// any missing part or root, then nulls each dictionary so the next LoadComments reads the
    /// parts again. Each stored element was either detached on load or is a fresh clone, so it has
    /// no parent and can be appended. Elements go in the dictionaries' enumeration order.
    /// </summary>
    private void ReplaceComments()
    {
        if (m_comments != null)
        {
            var cmts = GetValidCommentsPart(Doc.MainDocumentPart).Comments;
            foreach (var item in m_comments)
            {
                cmts.AppendChild(item.Value);
            }
            m_comments = null;
        }

        if (m_commentExs != null)
        {
            var cmtExs = GetValidCommentsExPart(Doc.MainDocumentPart).CommentsEx;
            foreach (var item in m_commentExs)
            {
                cmtExs.AppendChild(item.Value);
            }
            m_commentExs = null;
        }

        if (m_persons != null)
        {
            var peoplePart = Doc.MainDocumentPart.WordprocessingPeoplePart;
            if (peoplePart == null)
            {
                peoplePart = Doc.MainDocumentPart.AddNewPart<WordprocessingPeoplePart>();
            }

            if (peoplePart.People == null)
            {
                peoplePart.People = new People();
            }
            var people = peoplePart.People;
            foreach (var person in m_persons)
            {
                people.AppendChild(person.Value);
            }
            m_persons = null;
        }
    }

    /// <summary>
    /// Reads the Id of a comment reference, range start or range end. Any other element, or one
    /// without an Id, gives "".
    /// </summary>
    private string GetCmtID(OpenXmlElement cmtRef)
    {
        StringValue id = null;
        if (cmtRef is CommentReference)
        {
            id = ((CommentReference)cmtRef).Id;
        }
        else if (cmtRef is CommentRangeStart)
        {
            id = ((CommentRangeStart)cmtRef).Id;
        }
        else if (cmtRef is CommentRangeEnd)
        {
            id = ((CommentRangeEnd)cmtRef).Id;
        }

        return id != null ? id.Value : "";
    }

    /// <summary>
    /// Counterpart of GetCmtID. The element must already have an Id attribute, and other element
    /// types are ignored.
    /// </summary>
    private void SetCmtID(OpenXmlElement cmtRef, string id)
    {
        if (cmtRef is CommentReference)
        {
            ((CommentReference)cmtRef).Id.Value = id;
        }
        else if (cmtRef is CommentRangeStart)
        {
            ((CommentRangeStart)cmtRef).Id.Value = id;
        }
        else if (cmtRef is CommentRangeEnd)
        {
            ((CommentRangeEnd)cmtRef).Id.Value = id;
        }
    }

    /// <summary>
    /// Clones the comment under a fresh comment ID, gives each of its paragraphs a fresh paraId and
    /// clones the matching CommentEx. A paragraph with no CommentEx keyed by its paraId in
    /// m_commentExs gets no CommentEx copy. The new CommentEx entries are only collected
    /// in newCmtExs; the caller registers them after parent links are remapped.
    /// </summary>
    private string ReplicateComment(Comment comment, Dictionary<string, string> paraIDMap, Dictionary<string, CommentEx> newCmtExs)
    {
        var newCmt = (Comment)comment.CloneNode(true);
        foreach (Paragraph para in newCmt)
        {
            if (para.ParagraphId != null)
            {
                string newParaId = CreateNewParagraphID();
                // Registering the new paragraph id at once stops later CreateNewParagraphID calls
                // in the same replication from handing it out again.
                m_cmtParagraphs.Add(newParaId, para);
                string oldParaId = para.ParagraphId.Value;
                paraIDMap.Add(oldParaId, newParaId);
                para.ParagraphId.Value = newParaId;
                CommentEx existingCmtEx;
                if (m_commentExs != null && m_commentExs.TryGetValue(oldParaId, out existingCmtEx))
                {
                    var newCmtEx = (CommentEx)existingCmtEx.CloneNode(true);
                    newCmtEx.ParaId.Value = newParaId;
                    // Keyed by the old paragraph id. The clone still carries the old ParaIdParent,
                    // which ReplicateTreeComments remaps once every paragraph in the tree has its
                    // new id.
                    newCmtExs.Add(oldParaId, newCmtEx);
                }
            }

        }
        var newCmtID = CreateNewCommentID();
        newCmt.Id.Value = newCmtID;
        m_comments.Add(newCmtID, newCmt);
        return newCmtID;
    }

    /// <summary>
    /// Gives each comment referenced inside root its own copy, so a duplicated subtree no longer
    /// shares comment ids with the content it came from. It does nothing while comments are not
    /// loaded.
    /// </summary>
    private void ReplicateTreeComments(OpenXmlElement root)
    {
        if (m_comments == null)
            return;
        var cmtIDMap = new Dictionary<string, string>();
        var paraIdMap = new Dictionary<string, string>();
        var newCmtExs = new Dictionary<string, CommentEx>();
        foreach (var cmtRef in root.Descendants().Where(x => x is CommentReference || x is CommentRangeStart || x is CommentRangeEnd))
        {
            var cmtID = GetCmtID(cmtRef);
            string newCmtID;
            // cmtIDMap makes the range start, range end and reference of one comment share a
            // single copy. For example, three markers with Id "3" cause one ReplicateComment call,
            // and all three are set to the returned id, say "9". An Id that is not in m_comments
            // makes the indexer throw KeyNotFoundException.
            if (!cmtIDMap.ContainsKey(cmtID))
            {
                var cmt = m_comments[cmtID];
                newCmtID = ReplicateComment(cmt, paraIdMap, newCmtExs);
                cmtIDMap.Add(cmtID, newCmtID);
            }
            else
            {
                newCmtID = cmtIDMap[cmtID];
            }

            SetCmtID(cmtRef, newCmtID);
        }

        // Parent links are fixed only after the walk, when paraIdMap holds every replicated
        // paragraph. A reply whose parent was also copied points at the parent's copy. Otherwise
        // ParaIdParent is removed, so the copy stands alone instead of replying into the original
        // thread.
        foreach (var item in newCmtExs)
        {
            var cmtEx = item.Value;
            if (cmtEx.ParaIdParent != null)
            {
                var parentParaId = cmtEx.ParaIdParent.Value;
                if (paraIdMap.ContainsKey(parentParaId))
                {
                    cmtEx.ParaIdParent.Value = paraIdMap[parentParaId];
                }
                else
                {
                    cmtEx.ParaIdParent = null;
                }
            }
            // newCmtExs has entries only when ReplicateComment found m_commentExs non-null, so
            // this Add always has a dictionary to go into.
            m_commentExs.Add(cmtEx.ParaId, cmtEx);
        }
    }
    #endregion
    #region operations on custom XML parts
    /// <summary>
    /// Copies custom XML parts from a source main part into this document. A bibliography part is
    /// merged into this document's bibliography when one exists. Any other part is added only if no
    /// part here has the same datastore item ID. Because null equals null in GetCustomXmlPart, a
    /// source part without an item ID is skipped when this document already has a part without one.
    /// </summary>
    private void MergeCustomXml(MainDocumentPart docPart)
    {
        if (docPart == null)
            return;

        var customPartsInSrc = docPart.CustomXmlParts;
        if (customPartsInSrc == null)
            return;

        var bibPart = GetBibliographyPart();
        foreach (var customXmlPart in customPartsInSrc)
        {
            if (bibPart != null && IsBibliographyPart(customXmlPart))
            {
                MergeBibliographies(customXmlPart, bibPart);
            }
            else
            {
                var itemID = GetCustomXmlPartId(customXmlPart);
                var existing = GetCustomXmlPart(itemID);
                if (existing == null)
                {
                    bool isNewBibPart = false;
                    if (bibPart == null && IsBibliographyPart(customXmlPart))
                    {
                        isNewBibPart = true;
                    }
                    var relId = docPart.GetIdOfPart(customXmlPart);
                    var newRelId = CreateNewChildPartRelId(Doc.MainDocumentPart, relId);
                    existing = Doc.MainDocumentPart.AddPart(customXmlPart, newRelId);
                    // A bibliography part copied here becomes bibPart, so later bibliography parts
                    // from the same source are merged into it instead of being added.
                    if (isNewBibPart)
                    {
                        bibPart = existing;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the datastore item ID from the part's properties part, or null when the properties
    /// part, its DataStoreItem or its ItemId is missing.
    /// </summary>
    private string GetCustomXmlPartId(CustomXmlPart part)
    {
        var propsPart = part.CustomXmlPropertiesPart;
        if (propsPart == null)
            return null;

        if (propsPart.DataStoreItem == null || propsPart.DataStoreItem.ItemId == null)
            return null;

        return propsPart.DataStoreItem.ItemId.Value;
    }

    /// <summary>
    /// Scans in part order and returns the first part whose item ID equals itemId.
    /// </summary>
    private CustomXmlPart GetCustomXmlPart(string itemId)
    {
        foreach (var part in Doc.MainDocumentPart.CustomXmlParts)
        {
            var partId = GetCustomXmlPartId(part);
            if (itemId == partId)
            {
                return part;
            }
        }

        return null;
    }
    #endregion
    #region operations on bibliographies
    private CustomXmlPart GetBibliographyPart()
    {
        foreach (var part in Doc.MainDocumentPart.CustomXmlParts)
        {
            if (IsBibliographyPart(part))
            {
                return part;
            }
        }
        return null;
    }

    /// <summary>
    /// True when any schema reference of the part's datastore item names the bibliography
    /// namespace, compared without regard to case. Parts without properties or schema references
    /// count as non-bibliography.
    /// </summary>
    private bool IsBibliographyPart(CustomXmlPart part)
    {
        var propsPart = part.CustomXmlPropertiesPart;
        if (propsPart == null)
        {
            return false;
        }
        if (propsPart.DataStoreItem == null || propsPart.DataStoreItem.SchemaReferences == null)
            return false;
        foreach (var child in propsPart.DataStoreItem.SchemaReferences.ChildElements)
        {
            if (string.Compare(((SchemaReference)child).Uri, "http://schemas.openxmlformats.org/officeDocument/2006/bibliography", true) == 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Adds to dst each source from src whose GUID text is not already in dst, then rewrites dst's
    /// stream. New sources are appended only after the loop, so matching uses dst's original
    /// sources only, and two src sources with the same GUID are both added. Sources lacking a Guid
    /// element all compare as "".
    /// </summary>
    private void MergeBibliographies(CustomXmlPart src, CustomXmlPart dst)
    {
        var srcSources = new DocumentFormat.OpenXml.Bibliography.Sources();
        var dstSources = new DocumentFormat.OpenXml.Bibliography.Sources();
        srcSources.Load(src);
        dstSources.Load(dst);
        var newSources = new List<DocumentFormat.OpenXml.Bibliography.Source>(srcSources.Count());
        foreach (DocumentFormat.OpenXml.Bibliography.Source src1 in srcSources)
        {
            var dst1 = GetSource(GetSourceGuid(src1), dstSources);
            if (dst1 == null)
            {
                dst1 = (DocumentFormat.OpenXml.Bibliography.Source)src1.CloneNode(true);
                newSources.Add(dst1);
            }
        }

        foreach (var newSource in newSources)
        {
            dstSources.AppendChild(newSource);
        }

        var stream = dst.GetStream();
        // Truncating first leaves the part holding only the newly saved XML, with no tail left
        // from the previous content.
        stream.SetLength(0);
        dstSources.Save(stream);
    }

    private DocumentFormat.OpenXml.Bibliography.Source GetSource(string guid, DocumentFormat.OpenXml.Bibliography.Sources sources)
    {
        foreach (DocumentFormat.OpenXml.Bibliography.Source source in sources)
        {
            if (GetSourceGuid(source) == guid)
                return source;
        }
        return null;
    }

    private string GetSourceGuid(DocumentFormat.OpenXml.Bibliography.Source source)
    {
        return source.GuidString == null ? "" : source.GuidString.Text;
    }
    #endregion
    #region operations on drawing element IDs
    /// <summary>
    /// Loads this document's drawing ids once, lets LoadChildDrawingElementIds collect the source
    /// processor's ids and connector links, then points each link at its target's current Id.
    /// </summary>
    private void AdjustDrawingIds(DocxFormProc srcProc)
    {
        LoadOwnDrawingElementIds();
        var drawingIdNodeRefs = new List<A.ConnectionType>();
        var srcCNcPrIDs = new Dictionary<uint, OpenXmlElement>();
        LoadChildDrawingElementIds(srcProc, srcCNcPrIDs, drawingIdNodeRefs);
        AdjustConnectionLinks(srcCNcPrIDs, drawingIdNodeRefs);
    }

    private void AdjustNewTreeDrawingIds(OpenXmlElement srcRoot)
    {
        LoadOwnDrawingElementIds();
        // DocIDInfo wraps the cached id dictionaries themselves, not copies, so anything the
        // loader records in them is seen by later calls.
        var docIDInfo = new DocIDInfo
        {
            cNvPrIDs = m_cNvPrIds,
            docPrIDs = m_docPrIds
        };
        var drawingIdNodeRefs = new List<A.ConnectionType>();
        var srcCNcPrIDs = new Dictionary<uint, OpenXmlElement>();
        LoadDrawingElementIds(srcRoot, docIDInfo, srcCNcPrIDs, drawingIdNodeRefs);
        AdjustConnectionLinks(srcCNcPrIDs, drawingIdNodeRefs);
    }

    private void AdjustNewPartDrawingIds(OpenXmlPart srcPart)
    {
        LoadOwnDrawingElementIds();
        // DocIDInfo holds the same cached dictionaries as in AdjustNewTreeDrawingIds; only the
        // loader's input is a part instead of an element tree.
        var docIDInfo = new DocIDInfo()
        {
            cNvPrIDs = m_cNvPrIds,
            docPrIDs = m_docPrIds
        };
        var drawingIdNodeRefs = new List<A.ConnectionType>();
        var srcCNcPrIDs = new Dictionary<uint, OpenXmlElement>();
        LoadDrawingElementIds(srcPart, docIDInfo, srcCNcPrIDs, drawingIdNodeRefs);
        AdjustConnectionLinks(srcCNcPrIDs, drawingIdNodeRefs);
    }

    /// <summary>
    /// For each connector link, this finds the element recorded under the link's old Id and copies
    /// that element's current Id onto the link. For example, a link to 5 whose recorded element now
    /// has Id 12 becomes 12. Links with no recorded element, or whose element is of none of the
    /// three types, keep their Id.
    /// </summary>
    private void AdjustConnectionLinks(Dictionary<uint, OpenXmlElement> srcCNcPrIDs, List<A.ConnectionType> drawingIdNodeRefs)
    {
        foreach (var drawingIDNodeRef in drawingIdNodeRefs)
        {
            uint oldNodeId = (uint)drawingIDNodeRef.Id;
            OpenXmlElement newTarget;
            if (srcCNcPrIDs.TryGetValue(oldNodeId, out newTarget))
            {
                if (newTarget is A.NonVisualDrawingProperties)
                {
                    drawingIDNodeRef.Id = ((A.NonVisualDrawingProperties)newTarget).Id.Value;
                }
                else if (newTarget is DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties)
                {
                    drawingIDNodeRef.Id = ((DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties)newTarget).Id.Value;
                }
                else if (newTarget is DocumentFormat.OpenXml.Drawing.ChartDrawing.NonVisualDrawingProperties)
                {
                    drawingIDNodeRef.Id = ((DocumentFormat.OpenXml.Drawing.ChartDrawing.NonVisualDrawingProperties)newTarget).Id.Value;
                }
            }
        }
    }

    /// <summary>
    /// Fills the cached id maps from this document's main part once; later calls return false
    /// without scanning again. Passing null for the source map and link list loads only this
    /// document's ids. Nothing in this code clears the cache.
    /// </summary>
    private bool LoadOwnDrawingElementIds()
    {
        if (m_cNvPrIds != null)
            return false;
        m_cNvPrIds = new Dictionary<uint, OpenXmlElement>();
        m_docPrIds = new Dictionary<uint, OpenXmlElement>();
        var docIDInfo = new DocIDInfo()
        {
            cNvPrIDs = m_cNvPrIds,
            docPrIDs = m_docPrIds
        };
        LoadDrawingElementIds(Doc.MainDocumentPart, docIDInfo, null, null);
        return true;
    }
    #endregion
}
