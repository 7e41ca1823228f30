/*
 * Merges the parts of a source document processor into this document and manages section header
 * and footer references. MergeChildParts runs the merge in order: fonts, styles, numbering, notes,
 * comments, custom XML and placeholder dictionaries first, then the collected styles, then a
 * recursive copy of non-special child parts through MergePartChildren. Changed note ids go into a
 * shared MergeMaps, and old-to-new relationship ids go into per-parent part maps. UpdateRefsInText
 * then rewrites references in the copied content from those maps. CreateNewChildPartRelId picks
 * relationship ids that do not clash in the destination part, and the header/footer helpers either
 * clone references onto duplicated parts or point them at one shared empty header or footer part.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Resources;
using PT = DocumentFormat.OpenXml.Packaging;
using EvmeDex.Platform.Logging;
using Fex = EvmeDex.Platform.FormProc;
namespace EvmeDex.Platform.FormProc.OpenXml
{
    public partial class DocxFormProc : DocxBaseFormProc, INotesBroker, IDisposable
    {
        #region Private
        /// <summary>
        /// Swaps the paragraph located by dstMkr for a deep clone of srcNode and adds the clone's
        /// text length to nInsSize. Returns null, leaving the tree and nInsSize untouched, when no
        /// paragraph is found at the marker.
        /// </summary>
        private OpenXmlElement ReplaceFirstNode(OpenXmlElement srcNode, DocxFormProcMkr dstMkr, ref int nInsSize)
        {
            Paragraph origPara;

            if (!GetParaNode(dstMkr, out origPara))
                return null;

            nInsSize += GetTreeTextLen(srcNode);
            
            // The clone is inserted before origPara is removed, because origPara is the only
            // anchor for the position. The marker repository is then told which node replaced the
            // removed paragraph.
            var bodyNode = srcNode.CloneNode(true); 
            origPara.InsertAfterSelf(bodyNode);
            origPara.Remove();
            m_mkrRepository.NodeDeletionUpdate(origPara, bodyNode, true);
            return bodyNode;
        }

        /// <summary>
        /// Deep-clones srcNode and places it directly after dstNode as a sibling, adding its text
        /// length to nInsSize. The clone is returned so callers can pass it as dstNode for the next
        /// insert and keep the source order.
        /// </summary>
        public OpenXmlElement  InsertNode(OpenXmlElement srcNode, OpenXmlElement  dstNode, ref int nInsSize)
        {
            var bodyNode = srcNode.CloneNode(true);
            nInsSize += GetTreeTextLen(bodyNode);
            dstNode.InsertAfterSelf(bodyNode);
            return bodyNode;
        }

        /// <summary>
        /// Splits the content at dstPos inside the marker's top-level bounding node. When that node
        /// is the Document root, the split is done one level down in its first child, because
        /// paragraphs sit below the root and not on it.
        /// </summary>
        private void SplitParaForInsert(DocxFormProcMkr dstPos)
        {
            OpenXmlElement topElement = dstPos.TopLevel.GetBoundingNode();
            if (topElement is Document)
                topElement = topElement.FirstChild;
            
            SplitAt(dstPos, topElement);
        }        

        /// <summary>
        /// Shallow clone copies the reference's attributes, such as its type, without child
        /// content. When duplication succeeds, the clone is re-pointed at the new part's
        /// relationship id, the part's drawing ids are adjusted, and the part is queued for saving.
        /// Otherwise the returned reference still points at the original part.
        /// </summary>
        HeaderFooterReferenceType DuplicateHeaderFooter(HeaderFooterReferenceType hdrFtrRef)
        {
            var newRef = (HeaderFooterReferenceType)hdrFtrRef.CloneNode(false);
            var part = Doc.MainDocumentPart.GetPartById(hdrFtrRef.Id);
            var pair = new IdPartPair(hdrFtrRef.Id, part);
            IdPartPair newPair;

            bool bDuplicated = DuplicatePart(pair, out newPair, Doc.MainDocumentPart);            
            if (bDuplicated)
            {
                newRef.Id = newPair.RelationshipId;
                AdjustNewPartDrawingIds(newPair.OpenXmlPart);
                m_file.AddPartToSave(newPair.OpenXmlPart);
            }
            return newRef;
        }

        /// <summary>
        /// insertAfter is advanced to the node just added, so successive calls keep references in
        /// call order. A null insertAfter appends the first one at the end of parent.
        /// </summary>
        private void AddHeaderFooter(HeaderFooterReferenceType newNode, SectionProperties parent,
            ref OpenXmlElement insertAfter)
        {
            if (insertAfter == null)
                parent.AppendChild(newNode);
            else
                parent.InsertAfter(newNode, insertAfter);
            insertAfter = newNode;
        }

        private void RemoveHeaderFooterRefs<T>(SectionProperties childSectProps)
            where T : HeaderFooterReferenceType
        {
            var child = childSectProps.FirstChild;
            while (child != null)
            {
                // The next sibling is read before any removal, since a removed child is detached
                // and its NextSibling would no longer lead through the remaining children.
                var nextChild = child.NextSibling();
                if (child is T)
                    child.Remove();
                child = nextChild;
            }
        }

        /// <summary>
        /// Dispatches on T to build a reference to the shared empty header or footer part. Any
        /// other type derived from HeaderFooterReferenceType throws.
        /// </summary>
        private T CreateEmptyHeaderFooter<T>(HeaderFooterValues type) where T : HeaderFooterReferenceType
        {
            HeaderFooterReferenceType newRef;
            if (typeof(T) == typeof(HeaderReference))
                CreateEmptyHeader(out newRef, type);
            else if (typeof(T) == typeof(FooterReference))
                CreateEmptyFooter(out newRef, type);
            else
                throw new ArgumentException("Unexpected type.", "T");
            return (T)newRef;
        }

        /// <summary>
        /// A new header part is created only while m_emptyHdrId is empty, and its id is then
        /// stored. Later calls return new references of the requested type that all share that one
        /// part.
        /// </summary>
        private void CreateEmptyHeader(out HeaderFooterReferenceType hdrRef, HeaderFooterValues type)
        {
            if (m_emptyHdrId == "")
            {
                m_emptyHdrId = CreateNewChildPartRelId(Doc.MainDocumentPart, "rId1");
                var part = Doc.MainDocumentPart.AddNewPart<HeaderPart>(m_emptyHdrId);
                part.Header = new Header();
            }

            var headerRef = new HeaderReference();
            headerRef.Id = new StringValue(m_emptyHdrId);
            headerRef.Type = type;
            hdrRef = headerRef;
        }

        /// <summary>
        /// Works like CreateEmptyHeader, caching one shared empty footer part in m_emptyFtrId.
        /// </summary>
        private void CreateEmptyFooter(out HeaderFooterReferenceType ftrRef, HeaderFooterValues type)
        {
            if (m_emptyFtrId == "")
            {
                m_emptyFtrId = CreateNewChildPartRelId(Doc.MainDocumentPart, "rId1");
                var part = Doc.MainDocumentPart.AddNewPart<FooterPart>(m_emptyFtrId);
                part.Footer = new Footer();
            }

            var footerRef = new FooterReference();
            footerRef.Id = new StringValue(m_emptyFtrId);
            footerRef.Type = type;
            ftrRef = footerRef;
        }

        /// <summary>
        /// A paragraph whose properties hold SectionProperties ends a section. Non-paragraph nodes
        /// are never treated as section breaks.
        /// </summary>
        private bool IsSectBreakPara(OpenXmlElement node)
        {
            ParagraphProperties props;
            if (node is Paragraph)
            {
                props = (node as Paragraph).ParagraphProperties;
                return (props != null && props.SectionProperties != null);
            }
            return false;
        }

        /// <summary>
        /// Parts of these types are skipped by MergePartChildren at every level of its recursion,
        /// so the generic copy never reaches them. MergeChildParts handles comment part
        /// relationships itself, and MergeNotes handles notes.
        /// </summary>
        private bool IsSpecialPart(OpenXmlPart part)
        {
            return part is FontTablePart ||
                part is StyleDefinitionsPart ||
                part is StylesWithEffectsPart ||
                part is NumberingDefinitionsPart ||
                part is ThemePart ||
                part is WebSettingsPart ||
                part is DocumentSettingsPart ||
                part is WordAttachedToolbarsPart ||
                part is CustomizationPart ||
                part is CustomXmlPart ||
                part is CustomXmlPropertiesPart ||
                part is CustomFilePropertiesPart ||
                part is FootnotesPart ||
                part is EndnotesPart ||
                part is GlossaryDocumentPart ||
                part is WordprocessingCommentsPart ||
                part is WordprocessingCommentsExPart ||
                part is WordprocessingPeoplePart;
        }

        /// <summary>
        /// The order of steps matters: the numbering, notes, comments and placeholder merges fill
        /// mergeMaps, which the final UpdateRefsInText call needs in order to rewrite references in
        /// the main document text.
        /// </summary>
        private void MergeChildParts(DocxFormProc srcProc, OpenXmlPart dstPart)
        {
            // Merge font table into dst doc
            var srcMainDocPart = srcProc.Doc.MainDocumentPart;
            MergeFontTables(srcMainDocPart.FontTablePart);
            var mergeMaps = new MergeMaps();
            Dictionary<string, StyleMerge> numStylesToMerge;
            Dictionary<string, StyleMerge> stylesToMerge;
            
            GetStylesToMerge(srcProc.Doc, out numStylesToMerge, out stylesToMerge);
            MergeNumbering(srcProc, numStylesToMerge, stylesToMerge, mergeMaps);
            MergeNotes(srcProc, mergeMaps);
            MergeComments(srcProc, mergeMaps);
            MergeCustomXml(srcProc.Doc.MainDocumentPart);
            MergePlaceholderDictionaries(srcProc, mergeMaps);

            // Add styles to dst styles part
            var styles = Doc.MainDocumentPart.StyleDefinitionsPart.Styles;
            // Styles collected for numbering are appended to the main style definitions part. That
            // part is queued for saving even when nothing was appended.
            if (numStylesToMerge.Count > 0 && styles != null)
            {
                foreach (var kvp in numStylesToMerge)
                {
                    StyleMerge styleToMerge = kvp.Value;
                    styles.AppendChild(styleToMerge.Style);
                }
            }
            m_file.AddPartToSave(Doc.MainDocumentPart.StyleDefinitionsPart);
            // Other merged styles go into the styles-with-effects part. The part and its Styles
            // root are created first if either is missing.
            if (stylesToMerge.Count > 0)
            {
                // Put theme/custom styles in stylesWithEffects
                var stylesWithEffectsPart = Doc.MainDocumentPart.StylesWithEffectsPart;
                if (stylesWithEffectsPart == null)
                    stylesWithEffectsPart = Doc.MainDocumentPart.AddNewPart<StylesWithEffectsPart>();

                if (stylesWithEffectsPart.Styles == null)
                    stylesWithEffectsPart.Styles = new Styles();

                styles = Doc.MainDocumentPart.StylesWithEffectsPart.Styles;
                if (styles != null)
                {
                    foreach (var kvp in stylesToMerge)
                    {
                        StyleMerge styleToMerge = kvp.Value;
                        styles.AppendChild(styleToMerge.Style);
                    }
                }
                m_file.AddPartToSave(stylesWithEffectsPart);
            }

            // Collects source-to-destination relationship ids for the main document part's direct
            // children, for use by UpdateRefsInText at the end.
            var partMap = new Dictionary<string, string>();

            // Header and footer parts are copied only when the destination is the main document
            // part.
            MergePartChildren(srcMainDocPart, dstPart, mergeMaps,
                partMap, dstPart is MainDocumentPart);
            if (dstPart is MainDocumentPart)
            {
                var mainDocPart = dstPart as MainDocumentPart;

                // Comment parts are skipped by MergePartChildren as special parts, so their own
                // child relationships are merged here into the destination comment parts. Each
                // gets its own map, because relationship ids are scoped to their parent part.
                if (srcMainDocPart.WordprocessingCommentsPart != null)
                    MergePartChildren(srcMainDocPart.WordprocessingCommentsPart, GetValidCommentsPart(mainDocPart), mergeMaps,
                    new Dictionary<string, string>(), false);

                if (srcMainDocPart.WordprocessingCommentsExPart != null)
                    MergePartChildren(srcMainDocPart.WordprocessingCommentsExPart, GetValidCommentsExPart(mainDocPart), mergeMaps,
                    new Dictionary<string, string>(), false);
            }
            UpdateRefsInText(srcMainDocPart, mergeMaps, partMap);
        }

        /// <summary>
        /// Handles endnotes and footnotes in the same way. Each source note is cloned, and if its
        /// id is already taken in the destination dictionary it gets the next free id, with the
        /// change recorded in mergeMaps. For example, with destination ids 0, 1 and 2, source note
        /// 1 becomes 3 and the map gets 1→3. The notes part's child relationships are copied next,
        /// and references are then rewritten only inside the newly added notes.
        /// </summary>
        private void MergeNotes(DocxFormProc srcProc, MergeMaps mergeMaps)
        {
            if (srcProc.m_endnotes != null)
            {
                if (Doc.MainDocumentPart.EndnotesPart == null)
                    Doc.MainDocumentPart.AddNewPart<EndnotesPart>().Endnotes = new Endnotes();
                if (m_endnotes == null)
                    m_endnotes = new Dictionary<long, Endnote>();
                var addedEndnotes = new List<Endnote>();
                foreach (var kvp in srcProc.m_endnotes)
                {
                    var uniqueId = GetUniqueEndnoteId(m_endnotes, kvp.Key);
                    var destEndnote = (Endnote)kvp.Value.CloneNode(true);
                    if (uniqueId != kvp.Key)
                    {
                        destEndnote.Id.Value = uniqueId;
                        mergeMaps.EndnoteMap.Add(kvp.Key, uniqueId);
                    }
                    m_endnotes.Add(uniqueId, destEndnote);
                    addedEndnotes.Add(destEndnote);
                }
                var partMap = new Dictionary<string, string>();
                MergePartChildren(srcProc.Doc.MainDocumentPart.EndnotesPart, Doc.MainDocumentPart.EndnotesPart, mergeMaps,
                    partMap, false);
                foreach (var newNote in addedEndnotes)
                    UpdateRefsInText(newNote, mergeMaps, partMap);
            }
            if (srcProc.m_footnotes != null)
            {
                if (Doc.MainDocumentPart.FootnotesPart == null)
                    Doc.MainDocumentPart.AddNewPart<FootnotesPart>().Footnotes = new Footnotes();
                if (m_footnotes == null)
                    m_footnotes = new Dictionary<long, Footnote>();
                var addedFootnotes = new List<Footnote>();
                foreach (var kvp in srcProc.m_footnotes)
                {
                    var uniqueId = GetUniqueFootnoteId(m_footnotes, kvp.Key);
                    var destFootnote = (Footnote)kvp.Value.CloneNode(true);
                    if (uniqueId != kvp.Key)
                    {
                        destFootnote.Id.Value = uniqueId;
                        mergeMaps.FootnoteMap.Add(kvp.Key, uniqueId);
                    }
                    m_footnotes.Add(uniqueId, destFootnote);
                    addedFootnotes.Add(destFootnote);
                }
                var partMap = new Dictionary<string, string>();
                MergePartChildren(srcProc.Doc.MainDocumentPart.FootnotesPart, Doc.MainDocumentPart.FootnotesPart, mergeMaps,
                    partMap, false);
                foreach (var newNote in addedFootnotes)
                    UpdateRefsInText(newNote, mergeMaps, partMap);
            }
        }

        /// <summary>
        /// Probes upward from suggestedId until it finds an unused key. For example, with keys {1,
        /// 2, 3} and suggestion 2, the result is 4.
        /// </summary>
        protected long GetUniqueEndnoteId(Dictionary<long, Endnote> notes, long suggestedId)
        {
            if (!notes.ContainsKey(suggestedId))
                return suggestedId;
            var id = suggestedId;
            while (true)
            {
                if (!notes.ContainsKey(id))
                    return id;
                id++;
            }
        }

        protected long GetUniqueFootnoteId(Dictionary<long, Footnote> notes, long suggestedId)
        {
            if (!notes.ContainsKey(suggestedId))
                return suggestedId;
            var id = suggestedId;
            while (true)
            {
                if (!notes.ContainsKey(id))
                    return id;
                id++;
            }
        }

        private bool IsParsedPartType(OpenXmlPart part)
        {
            return false;
        }

        private bool IsHeaderFooterPart(OpenXmlPart childPart)
        {
            return childPart is HeaderPart || childPart is FooterPart;
        }

        /// <summary>
        /// For each child part that is not special, and for header/footer parts only when
        /// isFullDocMerge is true, the part is duplicated under a non-clashing id and the mapping
        /// is recorded. The method then recurses with a fresh child map, because relationship ids
        /// are scoped to their parent part, and finally rewrites references inside the new part.
        /// Hyperlink and external relationships are re-added afterwards under their own
        /// non-clashing ids.
        /// </summary>
        private void MergePartChildren(OpenXmlPart srcParentPart, OpenXmlPart dstParentPart, MergeMaps mergeMaps, 
            Dictionary<string, string> partMap, bool isFullDocMerge)
        {
            foreach (var idPartPair in srcParentPart.Parts)
            {
                if (!IsSpecialPart(idPartPair.OpenXmlPart))
                {
                    if (isFullDocMerge || !IsHeaderFooterPart(idPartPair.OpenXmlPart))
                    {
                        string getIdOfNewPart = CreateNewChildPartRelId(dstParentPart, idPartPair.RelationshipId);
                        var newPart = CreateDuplicatePart(
                            idPartPair.OpenXmlPart, dstParentPart, getIdOfNewPart);
                        if (newPart != null)
                        {
                            string newPartId = dstParentPart.GetIdOfPart(newPart);
                            // Dictionary.Add throws if this source id is already in partMap, so
                            // each map must belong to a single source parent part.
                            partMap.Add(idPartPair.RelationshipId, newPartId);
                            var childMap = new Dictionary<string, string>();
                            MergePartChildren(idPartPair.OpenXmlPart, newPart, mergeMaps, childMap, isFullDocMerge);
                            UpdateRefsInText(newPart, mergeMaps, childMap);
                        }
                    }
                }
            }
            foreach (var hyperlink in srcParentPart.HyperlinkRelationships)
            {
                string newId = CreateNewChildPartRelId(dstParentPart, hyperlink.Id);
                var newLink = dstParentPart.AddHyperlinkRelationship(hyperlink.Uri, hyperlink.IsExternal, newId);
                if (newLink != null)
                    partMap.Add(hyperlink.Id, newLink.Id);
            }
            foreach (var extLink in srcParentPart.ExternalRelationships)
            {
                var newID = CreateNewChildPartRelId(dstParentPart, extLink.Id);
                var newRelLink = dstParentPart.AddExternalRelationship(extLink.RelationshipType,
                    extLink.Uri, newID);
                if (newRelLink != null)
                    partMap.Add(extLink.Id, newRelLink.Id);
            }
        }

        /// <summary>
        /// Copies one part under a non-clashing id in dstParentPart and reports the new pair
        /// through newIdPartPair. Hyperlink and external relationships are added to the new part
        /// with their original ids.
        /// </summary>
        private bool DuplicatePart(IdPartPair idPartPair, out IdPartPair newIdPartPair, OpenXmlPart dstParentPart)
        {
            newIdPartPair = null;
            var sNewId = CreateNewChildPartRelId(dstParentPart, idPartPair.RelationshipId);
            var destPart = CreateDuplicatePart(idPartPair.OpenXmlPart, dstParentPart, sNewId);
            if (destPart == null)
                return false;
            newIdPartPair = new IdPartPair(sNewId, destPart);
            foreach (var hyperlink in idPartPair.OpenXmlPart.HyperlinkRelationships)
                newIdPartPair.OpenXmlPart.AddHyperlinkRelationship(hyperlink.Uri, hyperlink.IsExternal, hyperlink.Id);
            foreach (var est in idPartPair.OpenXmlPart.ExternalRelationships)
                newIdPartPair.OpenXmlPart.AddExternalRelationship(est.RelationshipType, est.Uri, est.Id);                
            return true;
        }

        /// <summary>
        /// Notes, header, footer and comments parts are rebuilt: an empty root is created and the
        /// original root's children are deep-cloned into it. Any other part type is attached to
        /// dstParentPart directly through AddPart under sNewId. Child parts of the original are
        /// then duplicated under the new part, keeping their relationship ids.
        /// </summary>
        private OpenXmlPart CreateDuplicatePart(OpenXmlPart origPart, OpenXmlPart dstParentPart, string sNewId)
        {
            OpenXmlPart newPart = null;
            bool fromScratch = false;
            if (origPart is EndnotesPart)
            {
                var part = dstParentPart.AddNewPart<EndnotesPart>(sNewId);
                part.Endnotes = new Endnotes();
                newPart = part;
                fromScratch = true;
            }
            else if (origPart is FooterPart)
            {
                var part = dstParentPart.AddNewPart<FooterPart>(sNewId);
                part.Footer = new Footer();
                newPart = part;
                fromScratch = true;
            }
            else if (origPart is FootnotesPart)
            {
                var part = dstParentPart.AddNewPart<FootnotesPart>(sNewId);
                part.Footnotes = new Footnotes();
                newPart = part;
                fromScratch = true;
            }
            else if (origPart is HeaderPart)
            {
                var part = dstParentPart.AddNewPart<HeaderPart>(sNewId);
                part.Header = new Header();
                newPart = part;
                fromScratch = true;
            }
            else if (origPart is WordprocessingCommentsPart)
            {
                var part = dstParentPart.AddNewPart<WordprocessingCommentsPart>(sNewId);
                part.Comments = new Comments();
                newPart = part;
                fromScratch = true;
            }
            if (newPart != null)
            {
                if (fromScratch)
                {
                    // Namespace declarations are copied onto the new root so that prefixes used by
                    // the cloned children stay declared.
                    foreach (var ns in origPart.RootElement.NamespaceDeclarations)
                        newPart.RootElement.AddNamespaceDeclaration(ns.Key, ns.Value);
                    foreach (var child in origPart.RootElement.ChildElements)
                    {
                        var newChild = child.CloneNode(true);
                        newPart.RootElement.AppendChild(newChild);
                    }
                }
                else
                    newPart.FeedData(origPart.GetStream());
            }
            else
                newPart = dstParentPart.AddPart(origPart, sNewId);
            foreach (var idPart in origPart.Parts)
                this.CreateDuplicatePart(idPart.OpenXmlPart, newPart, idPart.RelationshipId);
            return newPart;
        }

        /// <summary>
        /// Checks part, hyperlink and external relationships, since all three draw their ids from
        /// the same per-part id space.
        /// </summary>
        private bool PartHasChildPart(OpenXmlPart parent, string childId)
        {
            foreach (var idPart in parent.Parts)
                if (idPart.RelationshipId == childId)
                    return true;
            foreach (var hl in parent.HyperlinkRelationships)
                if (hl.Id == childId)
                    return true;
            foreach (var extLl in parent.ExternalRelationships)
                if (extLl.Id == childId)
                    return true;
            return false;
        }

        /// <summary>
        /// Keeps the suggested id if it is free. Otherwise it returns the first unused "rId"+n,
        /// counting n up from 1. For example, if rId3 is suggested and rId1 through rId3 exist, the
        /// result is rId4.
        /// </summary>
        private string CreateNewChildPartRelId(OpenXmlPart parentPart, string sSuggestedChildId)
        {
            string sChildId = sSuggestedChildId;
            if (PartHasChildPart(parentPart, sChildId))
            {
                var relIdNumber = 1;
                while (true)
                {
                    sChildId = "rId" + relIdNumber;
                    if (!PartHasChildPart(parentPart, sChildId))
                        return sChildId;
                    relIdNumber++;
                }
            }
            return sChildId;
        }

        /// <summary>
        /// Parts without a loaded root element are left unchanged.
        /// </summary>
        private void UpdateRefsInText(OpenXmlPart part, MergeMaps mergeMaps, Dictionary<string, string> partMap)
        {
            var root = part.RootElement;
            if (root != null)
                UpdateRefsInText(root, mergeMaps, partMap);
        }

        /// <summary>
        /// Walks the subtree depth-first in pre-order, so each node is passed to UpdateRefsInNode
        /// with the maps before its children.
        /// </summary>
        private void UpdateRefsInText(OpenXmlElement root, MergeMaps mergeMaps, Dictionary<string, string> partMap)
        {
            UpdateRefsInNode(root, mergeMaps, partMap);
            var child = root.FirstChild;
            while (child != null)
            {
                UpdateRefsInText(child, mergeMaps, partMap);
                child = child.NextSibling();
            }
        }

        #endregion
    }
}
