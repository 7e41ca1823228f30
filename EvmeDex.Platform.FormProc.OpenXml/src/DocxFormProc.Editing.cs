using CustomFilePropertiesPart = DocumentFormat.OpenXml.Packaging.CustomFilePropertiesPart;
using OpenXmlRunPropertiesLanguage = DocumentFormat.OpenXml.Wordprocessing.Languages;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DC = DocumentFormat.OpenXml;
using DCC = DocumentFormat.OpenXml.CustomProperties;
using DCD = DocumentFormat.OpenXml.Drawing;
using DCDD = DocumentFormat.OpenXml.Drawing.Diagrams;
using DCDP = DocumentFormat.OpenXml.Drawing.Pictures;
using DCDW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DCP = DocumentFormat.OpenXml.Packaging;
using DCXVT = DocumentFormat.OpenXml.VariantTypes;
using DCW = DocumentFormat.OpenXml.Wordprocessing;
using DCWOP = DocumentFormat.OpenXml.Office2010.Word.DrawingGroup;
using DCWP = DocumentFormat.OpenXml.Office2010.Word.DrawingCanvas;
using EvmeDex.Platform.FormProc.OpenXml.MarkerLevels;

namespace EvmeDex.Platform.FormProc.OpenXml
{
    public partial class DocxFormProc : DocxBaseFormProc, INotesBroker, IDisposable
    {
        private void RemoveEvmeDexVersionProperty()
        {
            // SingleOrDefault throws when more than one property has this name; that exception is
            // not caught here.
            DCC.CustomDocumentProperty hdVerProp = Doc.CustomFilePropertiesPart?.Properties?.OfType<DCC.CustomDocumentProperty>().SingleOrDefault(p => "EvmeDex version".Equals((string)p.Name));
            if (hdVerProp != null)
            {
                hdVerProp.Remove();
                // The custom properties part is queued so the removal is written when the file is
                // saved.
                m_file.AddPartToSave(Doc.CustomFilePropertiesPart);
            }
        }

        private void SavePartDom(DCP.OpenXmlPart part)
        {
            // A part whose root element was never loaded has nothing to write back.
            if (part != null && part.RootElement != null)
            {
                part.RootElement.Save();
            }
        }

        #region marker management

        /// <summary>
        /// Get the DocxFormProcMkr for the beginning of the form proc.
        /// </summary>
        /// <param name="mkr">The DocxFormProcMkr representing the begin of the form proc.</param>
        public void GetStartPos(DocxFormProcMkr mkr)
        {
            try
            {
                mkr.Reset();
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }

        /// <summary>
        /// Duplicate the position represented by the source DocxFormProcMkr
        /// in the destination DocxFormProcMkr, updating all previously issued
        /// markers.
        /// </summary>
        /// <param name="dst">The destination DocxFormProcMkr.</param>
        /// <param name="src">The source DocxFormProcMkr.</param>
        public void DuplicatePos(DocxFormProcMkr dst, DocxFormProcMkr src)
        {
            try
            {
                dst.Duplicate(src);
                // Other issued markers are adjusted to the new position of dst so they stay
                // consistent with it.
                m_mkrRepository.UpdateMarkerPos(dst);
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }

        /// <summary>
        /// Set the current position to the place that the next item would be inserted.
        /// When possible, this function will position to position that is just
        /// inside any formatting previously applied.
        /// </summary>
        /// <param name="goPastEop">If the insert position is the end of a paragraph,
        /// this switch determines whether the next insert should be placed before that
        /// paragraph mark or after it.</param>
        public void GoToLastInsertPos(bool goPastEop)
        {
            try
            {
                // When no last insert position exists, the marker and repository are left
                // unchanged and no paragraph mark is inserted.
                if (FindLastInsPos(m_curPos))
                {
                    // Synchronize the repository and the current marker for last-insert
                    m_mkrRepository.UpdateMarkerPos(m_curPos);

                    // The paragraph mark is inserted only after the repository is updated, so the
                    // insert starts from the synchronized position.
                    if (goPastEop)
                    {
                        InsertEop();
                    }
                }
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }

        #endregion

        #region input functions
        /// <summary>
        /// Scan forward from the current position until either a field or the
        /// end of the table cell is encountered.  If a field is found, set the
        /// current position to point after its ending chevron.
        /// </summary>
        /// <returns>True when a field is found; false otherwise.</returns>
        public bool GetNextFieldInCell()
        {
            if (!UseHD12Fields)
            {
                return GetNextFieldInCell11();
            }
            return GetNextFieldInCell12();
        }

        public bool GetNextFieldInCell11()
        {
            try
            {
                if (Doc == null)
                {
                    return false;
                }

                // Find top-level node for the table cell
                DC.OpenXmlElement node = m_curPos.TopLevel.Node;
                // Searching is bounded by the enclosing table cell; a marker outside any cell is
                // an error rather than a whole-document search.
                while (node != null && !(node is DCW.TableCell))
                {
                    node = node.Parent;
                }
                if (node == null)
                {
                    throw new Exception("An attempt was made to search a table cell that does not exist.");
                }

                // Passing the previous at-field state lets the search step past the field the
                // marker is already on instead of finding it again.
                m_bAtField = this.FindNextFieldEx11(ref m_curPos, m_bAtField, node);
                m_mkrRepository.UpdateMarkerPos(m_curPos);
                return m_bAtField;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return false;
        }

        public bool GetNextFieldInCell12()
        {
            try
            {
                if (Doc == null)
                {
                    return false;
                }

                // Find top-level node for the table cell
                DC.OpenXmlElement node = m_curPos.TopLevel.Node;
                while (node != null && !(node is DCW.TableCell))
                {
                    node = node.Parent;
                }
                if (node == null)
                {
                    throw new Exception("An attempt was made to search a table cell that does not exist.");
                }

                FindFieldInfo ffi = new FindFieldInfo
                {
                    _skipCurChevron = m_bAtField,
                    _curDestOnly = false,
                    _findBoundaries = true,
                    _findEscapedChevrons = false,
                    _processText = null,
                    _boundingNode = node
                };

                FieldItemType type = FieldItemType.None;
                bool bFound = true;
                var skipCurChevronForFindNextFieldItem12 = m_bAtField;

                // Items that are neither fields nor boundaries are passed over; the loop ends at
                // the first field, at a cell boundary, or when nothing more is found.
                while (bFound && type != FieldItemType.Boundary && type != FieldItemType.Field)
                {
                    bFound = this.FindNextFieldItem12(m_curPos, skipCurChevronForFindNextFieldItem12, ref ffi, out type);
                    // Only the first search may skip the chevron the marker already sits on; later
                    // searches start past it and must see every chevron.
                    skipCurChevronForFindNextFieldItem12 = false; // only start skipping chevron first call to FindNextFieldItem12
                }

                m_bAtField = type == FieldItemType.Field;
                m_mkrRepository.UpdateMarkerPos(m_curPos);
                return m_bAtField;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return false;
        }

        #endregion

        #region append file functions

        public bool AppendFile(string fileName, InsertOptions options)
        {
            try
            {
                // When no last insert position is found, the merge still runs at the current
                // marker without appending a paragraph.
                if(this.FindLastInsPos(m_curPos))
                {
                    // Appending adds a new paragraph to the end, makes that paragraph the top level,
                    // and does an insert from there. This makes the functionality the same as inserting.
                    // AppendParForAppendFile checks that there is a Body element to add the paragraph to.
                    this.AppendParForAppendFile();

                    this.ExcludeLastEop();

                    // Synchronize the repository and the current marker for last-insert
                    m_mkrRepository.UpdateMarkerPos(m_curPos);
                }

                // The child form proc is disposed even if Open or the merge throws, while the
                // exception still reaches the catch below.
                using (DocxFormProc srcFormproc = new DocxFormProc(this.UseHD12Fields, FormProcMode, IdGenerator))
                {
                    // Note: if adding functionality to this method, added code will ***need*** to handle exceptions that arise in the 'using' block.
                    srcFormproc.Open(fileName);
                    bool wasInserted;
                    this.MergeChildDoc(srcFormproc, options, m_curPos, out wasInserted);
                    srcFormproc.Close();
                }

                return true;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            // Both the success and failure paths return true; failure is reported only through the
            // error text.
            return true;
        }

        public void AppendFiles(IEnumerable<string> fileNames, InsertOptions options)
        {
            try
            {
                // The file list is enumerated twice, once here and once in the loop, so it should
                // yield the same items each time.
                int count = fileNames.Count();
                int pos = 0;

                // We start by finding the last-ins position, creating a new paragraph after that position, and pointing to that
                // final paragraph mark.  From there, we do the AppendFile protocol until we've exhausted the file list.

                if (!FindLastInsPos(m_curPos))
                {
                    throw new Exception(String.Format("Unable to locate the append location after \"{0}\".", m_file.FileName));
                }

                foreach (string fileName in fileNames)
                {
                    AppendParForAppendFile();
                    ExcludeLastEop();
                    m_mkrRepository.UpdateMarkerPos(m_curPos);

                    using (DocxFormProc srcFormproc = new DocxFormProc(this.UseHD12Fields, FormProcMode, IdGenerator))
                    {
                        // Note: if adding functionality to this method, added code will ***need*** to handle exceptions that arise in the 'using' block.
                        srcFormproc.Open(fileName);
                        bool wasInserted;
                        this.MergeChildDoc(srcFormproc, options, m_curPos, out wasInserted);
                        srcFormproc.Close();
                    }

                    // After the last file the position is left where the merge put it; the
                    // re-location and deferred mark removal happen only between files.
                    if (pos < count - 1)
                    {
                        if (!FindLastInsPos(m_curPos))
                        {
                            throw new Exception(String.Format("Unable to locate the append location after inserting \"{0}\".", fileName));
                        }

                        // Synchronize the repository and the current marker for last-insert
                        m_mkrRepository.UpdateMarkerPos(m_curPos);
                        
                        // Apply the deferred ExcludeLastEop operation if necessary and if we're in an empty para right now
                        if(m_delLastEop)
                        {
                            m_delLastEop = false;
                            if(InEmptyPara(m_curPos))
                            {
                                DC.OpenXmlElement ieop = m_curPos.TopLevel.Node.NextSibling();
                                if(ieop != null)
                                {
                                    DeleteNode(m_curPos, ieop);
                                }
                            }
                        }
                    }

                    pos++;
                }
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }

        private void AppendParForAppendFile()
        {
            var body = this.GetBody();

            if (body == null)
            {
                return;
            }

            // Only a text-level marker carries the node and offset that are repositioned below;
            // any other level leaves the document unchanged.
            if(!m_curPos.TopLevel.IsTextLevel())
            {
                return;
            }

            var tml = (TextMarkerLevel)m_curPos.TopLevel;
            DC.OpenXmlElement refnode;
            // At this point, we could be in a body or a top-level table cell.  
            // If we're just in a zone, appending after the last child, then nothing more is needed.
            refnode = body.LastChild;
            // Body-level section properties must stay the last child of the body, so the new
            // paragraph goes before them.
            if(refnode is DCW.SectionProperties)
            {
                refnode = refnode.PreviousSibling();
            }
            if(refnode != null)
            {
                // An empty last paragraph is reused instead of adding another, but only when the
                // nearest earlier sibling that is not a cross-structure node is a paragraph;
                // otherwise a fresh paragraph is still appended.
                if(refnode.InnerText.Length == 0)
                {
                    DC.OpenXmlElement pnode = refnode.PreviousSibling();
                    while(IsCrossStructureNode(pnode))
                    {
                        pnode = pnode.PreviousSibling();
                    }
                    if(!(pnode is DCW.Paragraph))
                    {
                        return;
                    }
                }
            }
            var npara = new DCW.Paragraph();
            if(refnode != null)
            {
                refnode.InsertAfterSelf(npara);
            }
            else
            {
                // With no other content in the body, the paragraph becomes its first child.
                body.InsertAt(npara, 0);
            }
            tml.Node = npara;
            // Both the node and its text offset are moved onto the new empty paragraph; the offset
            // folds NodeTxtOffset into TxtOffset so the document-wide text position is kept while
            // the in-node offset becomes zero.
            tml.SetTxtOffset(tml.NodeTxtOffset + tml.TxtOffset, 0, true);
        }

        private DCW.Body GetBody()
        {
            DC.OpenXmlElement mainBodyElement = m_curPos.TopLevel.Node;
            // Climbs until the body is reached; if the climb ends at the root without finding one,
            // the root's first child is checked below.
            for(var node = mainBodyElement.Parent; node != null && !(mainBodyElement is DCW.Body); mainBodyElement = node, node = node.Parent) { }

            if (!(mainBodyElement is DCW.Body)
                && mainBodyElement.FirstChild is DCW.Body)
            {
                // If the top-level element holds the body as its first child, use that body
                mainBodyElement = mainBodyElement.FirstChild;
            }

            return mainBodyElement is DCW.Body ? (DCW.Body)mainBodyElement : null;
        }

        /// <summary>
        /// When merging another file's contents, the normal case is to insert the content before
        /// any paragraph mark in the insert position.  When this method is called, it sets a flag
        /// that causes the final paragraph mark to be omitted.
        /// </summary>
        public void ExcludeLastEop()
        {
            m_delLastEop = true;
        }

        #endregion
        #region navigation functions

        /// <summary>
        /// Position before or after the next or previous code (non-text character).
        /// </summary>
        /// <param name="ch">Character code if return is TextCharCode.</param>
        /// <returns>The next or previous code.</returns>
        public DocxCode ReadNextCode(out char ch)
        {
            ch = '\0';
            try
            {
                m_bAtField = false;
                var retVal = FindNextCodeEx(m_curPos, out ch);
                m_mkrRepository.UpdateMarkerPos(m_curPos);
                return retVal;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return DocxCode.EndOfFileCode;
        }

        public DocxCode ReadPrevCode(out char ch)
        {
            ch = '\0';
            try
            {
                // We need to consume the field boundary when we encounter it. It should be in this case when reading
                // the field name, i.e. "DocText", "HDField", or "Fld_1".
                // When we find a boundary, we can't stop, since there may not be a chevron for it, i.e. "LegacyField1". In that case 
                // the full field name would be "BLegacyField1" but would process the boundary, get the field text, then read backwards
                // and see the boundary again, and thinking it was real, stop there, and search forward for the chevron.
                m_bAtField = false;
                var retVal = FindPrevCode(ref m_curPos, out ch);
                m_mkrRepository.UpdateMarkerPos(m_curPos);
                return retVal;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return DocxCode.EndOfFileCode;
        }

        /// <summary>
        /// Find the next code for the purposes of seeing what type it is.  The 
        /// initial position is not changed.
        /// </summary>
        /// <param name="ch">Char code if next code is TextCharCode.</param>
        /// <returns>Type of next code.</returns>
        public DocxCode PeekAtNextCode(out char ch)
        {
            ch = '\0';
            try
            {
                // Note: this explicitly doesn't update the repository.
                DocxFormProcMkr tmpMkr = new DocxFormProcMkr(m_curPos);
                return FindNextCodeEx(tmpMkr, out ch);
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return DocxCode.EndOfFileCode;
        }
        #endregion

        #region misc functions

        /// <summary>
        /// Get the error text for the most recently failed operation.
        /// </summary>
        /// <returns>The error text.</returns>
        public string GetErrorTxt()
        {
            return m_error;
        }

        public void AssociateDataWithField(string data)
        {
            DC.OpenXmlElement node = m_curPos.TopLevel.Node;

            this.AddAnswerData(node, data);
        }
        #endregion
        #region insertion functions
        /// <summary>
        /// Insert textual content into this form proc.
        /// </summary>
        /// <param name="txt">The content to insert.</param>
        /// <returns>True on success; false on failure.</returns>
        public bool Insert(string txt)
        {
            try
            {
                // While a text builder has an open run, text goes into that run rather than
                // through the general insert path.
                if (m_txtBldr != null && m_txtBldr.InRun)
                {
                    return m_txtBldr.Insert(txt);
                }

                return Insert(txt, false, null);
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Inserts the representation for a code (character or paragraph gyph) into this form proc.
        /// </summary>
        /// <param name="code">The code to insert.</param>
        /// <returns>True on success; false on failure.</returns>
        public bool Insert(DocxCode code)
        {
            try
            {
                // Codes not handled in the switch report success without inserting anything.
                bool bQueueHiddenField = true;

                // Start and end field codes are not represented; they are just
                // inserted as text at the current position.  The form proc will
                // allow their use to indicate form processing, but in this
                // OpenXml environment will just insert them as textual content.
                switch (code)
                {
                    case DocxCode.BeginHdFieldCode:
                        // Begin and end field codes are written as chevron text only when the
                        // older field format is used; with the newer format they are refused.
                        if (UseHD12Fields)
                        {
                            return false;
                        }
                        bQueueHiddenField = Insert("«");
                        break;
                    case DocxCode.EndHdFieldCode:
                        if (UseHD12Fields)
                        {
                            return false;
                        }
                        bQueueHiddenField = Insert("»");
                        break;
                    case DocxCode.ParagraphMarkCode:
                        return InsertEop();
                }

                return bQueueHiddenField;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Determine if the specified position is valid for inserting another file.
        /// </summary>
        /// <param name="mkr">The document position.</param>
        /// <param name="options">The options for file insertion.</param>
        /// <param name="error">The descriptive error if the position is not valid.</param>
        /// <returns>True if it is valid to insert another file here with the specified options; false otherwise.</returns>
        public bool IsValidFileInsertPos(DocxFormProcMkr mkr, INSERT_FILE_OPTIONS options, out string error)
        {
            try
            {
                error = "Unsupported location for a file insertion.";
                DC.OpenXmlElement node = mkr == null ? m_curPos.TopLevel.Node : mkr.TopLevel.Node;
                // Picture insertion requires the position to be a content control whose properties
                // declare picture content.
                if (options.HasFlag(INSERT_FILE_OPTIONS.insertIntoPicture))
                {
                    var sdt = node as DCW.SdtElement;
                    if (sdt == null || sdt.SdtProperties.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.SdtContentPicture>() == null)
                    {
                        return false;
                    }

                    // An exact match means picture insertion is the only flag, so the paragraph
                    // rules below do not apply; combined with other flags they still must pass.
                    if (options == INSERT_FILE_OPTIONS.insertIntoPicture)
                    {
                        // We're inserting into a picture, so no need to check any further
                        return true;
                    }  
                }

                if (!this.GetInsertPosParagraph(ref node))
                {
                    return false;
                }

                if (this.IsValidFileInsertPosParagraph((DCW.Paragraph)node, options))
                {
                    error = "";

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                SetError(e.Message);
                // The returned error is the message just recorded, replacing the generic text set
                // at the start.
                error = GetError();

                return false;
            }
        }

        private bool GetInsertPosParagraph(ref DC.OpenXmlElement node)
        {
            // The tagging value of the mode enumeration is taken as the number 4.
            const FormProcMode TaggingMode = (FormProcMode)4;

            if (this.FormProcMode == TaggingMode)
            {
                // In tagging mode the position must be a text element inside a run, so the
                // paragraph is two levels up instead of one.
                if (!(node is DCW.Text))
                {
                    return false;
                }

                node = node.Parent;

                if (!(node is DCW.Run))
                {
                    return false;
                }
            }

            node = node.Parent;

            if (!(node is DCW.Paragraph))
            {
                return false;
            }

            return true;
        }

        private bool IsValidFileInsertPosParagraph(DCW.Paragraph para, INSERT_FILE_OPTIONS options)
        {
            DC.OpenXmlElement p = para.Parent;

            // Headers, footers and table cells reject page or section breaks, and table cells also
            // require cleared formatting; only paragraphs directly in the body accept every
            // option.
            if (p is DCW.Header || p is DCW.Footer)
            {
                return this.IsValidForHeaderFooter(options);
            }
            else if (p is DCW.TableCell)
            {
                return this.IsValidForTableCell(options);
            }
            else if (p is DCW.Body)
            {
                return true;
            }

            // Paragraphs under any other parent, such as content controls, are not valid insertion
            // points.
            return false;
        }

        private bool IsValidForHeaderFooter(INSERT_FILE_OPTIONS options)
        {
            if (options.HasFlag(INSERT_FILE_OPTIONS.startNewPage) || options.HasFlag(INSERT_FILE_OPTIONS.startNewSection))
            {
                return false;
            }

            return true;
        }

        private bool IsValidForTableCell(INSERT_FILE_OPTIONS options)
        {
            if (options.HasFlag(INSERT_FILE_OPTIONS.startNewPage) || options.HasFlag(INSERT_FILE_OPTIONS.startNewSection))
            {
                return false;
            }

            if (!options.HasFlag(INSERT_FILE_OPTIONS.clearFormatting))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Insert the specified file's textual representation.
        /// </summary>
        /// <param name="sFileName">The name of the file to insert.</param>
        /// <param name="type">The type of the file to insert.</param>
        /// <returns>True on success; false on failure.</returns>
        public bool InsertFile(string sFileName, FileType type, DocxFormProcMkr mkr)
        {
            try
            {
                // Open the file as a binary file and pull it into an array of bytes
                byte[] byteArray = null;
                try
                {
                    // Any read failure is reported as an unopenable file, which drops the
                    // underlying reason.
                    byteArray = File.ReadAllBytes(sFileName);
                }
                catch
                {
                    SetError("Unable to open file '" + sFileName + "'.");
                    return false;
                }

                return InsertFileBuf(byteArray, type, mkr);
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Insert the textual representation from a custom binary format.
        /// </summary>
        /// <param name="byteArray">The array of bytes that hold the custom binary text representation.</param>
        /// <param name="type">The type of textual representation.</param>
        /// <returns>True on success; false on failure.</returns>
        public bool InsertFileBuf(byte[] byteArray, FileType type, DocxFormProcMkr mkr)
        {
            try
            {
                m_bAtField = false;

                // The marker must be at a text level; any other level leaves refmkr null and the
                // dereference below throws, which is reported through the catch.
                var refmkr = mkr.TopLevel as TextMarkerLevel;

                DCP.AlternativeFormatImportPartType afipType;
                switch (type)
                {
                    case FileType.WordprocessingML:
                        afipType = DCP.AlternativeFormatImportPartType.WordprocessingML;
                        break;
                    case FileType.Rtf:
                        afipType = DCP.AlternativeFormatImportPartType.Rtf;
                        break;
                    case FileType.Doc:
                        // Legacy binary documents are not supported as embedded chunks.
                        return false;
                    case FileType.Txt:
                        afipType = DCP.AlternativeFormatImportPartType.TextPlain;
                        break;
                    default:
                        return false;
                }

                // Each chunk gets a unique relationship id from the running counter, e.g.
                // AltChunkId0, then AltChunkId1.
                string sChunkId = "AltChunkId" + m_chunkId++;

                // This API requires the package to be in open mode.  Any tests that use this formProc must be sure
                // to use OpenMode.OpenCopy on form procs that use this method.
                DCP.AlternativeFormatImportPart afip = Doc.MainDocumentPart.AddAlternativeFormatImportPart(afipType, sChunkId);
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(byteArray, 0, byteArray.Length);
                    // FeedData reads from the current stream position, so the stream is rewound
                    // after writing.
                    ms.Seek(0, SeekOrigin.Begin);
                    afip.FeedData(ms);
                }
                DCW.AltChunk altchunk = new DCW.AltChunk() { Id = sChunkId };

                var node = refmkr.Node;

                DC.OpenXmlElement insertBefore = null;
                // An altChunk may only be a direct child of the body, so the walk climbs to the
                // body and remembers the ancestor just below it as the insertion point.
                while (node != null && !IsValidAltChunkParent(node))
                {
                    insertBefore = node;
                    node = node.Parent;
                }

                // The content is split at the marker first so the chunk lands between the two
                // halves instead of inside a paragraph.
                SplitAt(mkr, node);

                // Outside the body no valid parent exists; the split still happens but no chunk is
                // inserted, and the call still reports success.
                if(node != null)
                {
                    node.InsertBefore(altchunk, insertBefore);
                }

                return true;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Insert the content from another DocxFormProc into this one.
        /// </summary>
        /// <param name="formProc">The Docx form proc to insert.</param>
        /// <returns>The error state after the merge.</returns>
        public bool InsertFormProc(DocxFormProcMkr mkr, DocxFormProc formProc, InsertOptions options, out bool insertedContent)
        {
            insertedContent = false;
            try
            {
                this.MergeChildDoc(formProc, options, mkr, out insertedContent);
                // The result is the error state, so true means the merge recorded an error.
                return HasError();
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Insert the source text for a code (character or paragraph glyph).
        /// </summary>
        /// <param name="code">The code to insert.</param>
        /// <returns>True on success; false on failure.</returns>
        public bool InsertCode(DocxCode code)
        {
            try
            {
                m_bAtField = false;
                bool bRetVal = false;

                // Start and end field codes are not represented; they are just
                // inserted as text at the current position.  The form proc will
                // allow their use to indicate form processing, but in this
                // OpenXml environment will just insert them as textual content.
                switch (code)
                {
                    case DocxCode.BeginHdFieldCode:
                        if (UseHD12Fields)
                        {
                            return false;
                        }
                        bRetVal = Insert("«");
                        break;
                    case DocxCode.EndHdFieldCode:
                        if (UseHD12Fields)
                        {
                            return false;
                        }
                        bRetVal = Insert("»");
                        break;
                    case DocxCode.ParagraphMarkCode:
                        bRetVal = InsertEop();
                        break;
                    // Unlike Insert(DocxCode), unknown codes here report failure.
                    default:
                        return false;
                }

                return bRetVal;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Establish whether or not contiguous delete mode is enabled.  In this mode,
        /// multiple requests to delete text are combined into a single larger delete
        /// request.  All other operations flush the request early.
        /// </summary>
        /// <param name="bOn">When true, set contiguous delete mode; when false,
        /// clear it.</param>
        public void SetContiguousDeleteMode(bool bOn)
        {
            try
            {
                // Determine whether this call flushes previously queued deletes
                bool bFlush = m_inContiguousDelMode;
                m_inContiguousDelMode = bOn;
                if (bFlush && !bOn)
                {
                    // Apply whatever was deleted in the contig range thus far.
                    if (!m_delStartMkr.AtEnd || !m_delStartMkr.AtEnd)
                    {
                        // Delete() updates these markers, so we need to make
                        // copies first.
                        DocxFormProcMkr mkrStart = new DocxFormProcMkr(m_delStartMkr);
                        DocxFormProcMkr mkrEnd = new DocxFormProcMkr(m_delEndMkr);
                        // Every delete operation sets markers to the end of the doc.
                        m_delStartMkr.SetPosToEnd();
                        m_mkrRepository.UpdateMarkerPos(m_delStartMkr);
                        m_delEndMkr.SetPosToEnd();
                        m_mkrRepository.UpdateMarkerPos(m_delEndMkr);
                        Delete(ref mkrStart, ref mkrEnd);

                        // With the current markers pointing in the right position,
                        // it's safe to insert hidden fields.
                        InsertQueuedHiddenFields();
                    }
                }
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }
        }

        /// <summary>
        /// Insert all of the hidden fields that were queued while the contiguous
        /// delete mode was in effect.
        /// </summary>
        private void InsertQueuedHiddenFields()
        {
            // The queue is emptied in the order the fields were queued.
            while (m_hiddenFieldQueue.Count > 0)
            {
                string txt = m_hiddenFieldQueue.Dequeue();
                InsertHiddenField(txt);
            }
        }

        /// <summary>
        /// Append a new paragraph mark to the end of the document.
        /// </summary>
        /// <returns>True on success; false on failure.</returns>
        public bool AppendPara()
        {
            try
            {
                DC.OpenXmlElement body = this.Doc.MainDocumentPart.Document.Body;
                if (body == null)
                {
                    return false;
                }

                DC.OpenXmlElement node = body.LastChild;

                // Section properties must stay last in the body, so the paragraph goes before
                // them.
                if (node != null
                    && node.GetType() == typeof(DCW.SectionProperties))
                {
                    node = node.PreviousSibling();
                }

                if (node == null)
                {
                    this.Doc.MainDocumentPart.Document.Body.InsertAt(new DCW.Paragraph(), 0);
                    return true;
                }

                body.InsertAfter(new DCW.Paragraph(), node);

                return true;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return false;
        }

        #endregion

        #region private functions

        /// <summary>
        /// Determine whether a node is valid for insertion of a structure even though content may be present.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool IsValidAltChunkParent(DC.OpenXmlElement node)
        {
            // Only valid in Body
            if (node.GetType() == typeof(DCW.Body))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Save the form proc's contents into the original file.
        /// </summary>
        /// <returns>True on success; false otherwise.</returns>
        public bool Save()
        {
            try
            {
                // Pending operations are flushed before writing; the form proc is closed after
                // saving whatever the result.
                Flush();
                bool b = m_file.Save();
                Close();
                return b;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Save the form proc's content to another location in OpenXml format.
        /// </summary>
        /// <param name="sFileName">The name of the file to save to.</param>
        /// <returns>True on success; false otherwise.</returns>
        public bool SaveAs(string sFileName)
        {
            try
            {
                Flush();
                bool b = m_file.WriteTo(sFileName);
                // The file's own error is copied before Close so the failure text is not lost.
                if (!b)
                {
                    SetError(m_file.Error);
                }
                Close();
                return b;
            }
            catch (Exception e)
            {
                SetError(e.Message);
            }

            return false;
        }

        public bool AtField
        {
            get
            {
                return m_bAtField;
            }
        }

        #endregion

        #region Copy and Paste

        /// <summary>
        /// Copy the specified portion of this form proc to the internal clippad.
        /// </summary>
        /// <param name="start">The beginning of the region to copy.</param>
        /// <param name="end">The end of the region to copy.</param>
        /// <returns>True on success; false on failure.</returns>
        public bool Copy(DocxFormProcMkr start, DocxFormProcMkr end)
        {
            try
            {
                // Note that m_clipPad doesn't *need* to have an existing file package. If there are problems 
                // copying between packages it would be possible to always use this.Doc as the package for
                // m_clipPad.
                return m_clipPad.Copy(start, end ?? m_curPos);
            }
            catch (Exception err)
            {
                SetError(err.Message);
                // Unlike the other operations, a copy failure is recorded and also rethrown.
                throw err;
            }
        }

        /// <summary>
        /// Find the OpenXmlElement's SectionProperties for the container of the node.
        /// SectionProperties are always the last child of a paragraph when exist, and last child of body always.
        /// </summary>
        /// <param name="mkr">The position whose node's SectionProperties are to be found.</param>
        /// <returns>DCW.SectionProperties</returns>
        private DCW.SectionProperties FindInsertPosSectProps(DocxFormProcMkr mkr)
        {
            DC.OpenXmlElement node = mkr.TopLevel.Node;

            // A marker on the document root starts from the body's first child.
            if (node is DCW.Document)
            {
                // The first child of the body is the earliest position we can use
                node = ((DCW.Document)node).Body.FirstChild;
            }
            else if (node != null)
            {
                // Get the body
                while (node != null)
                {
                    DC.OpenXmlElement parent = node.Parent;
                    if (parent is DCW.Body)
                    {
                        break;
                    }
                    else if (node is DCW.Paragraph)
                    {
                        // Likely no section properties for paragraphs
                        return null;
                    }

                    node = parent;
                }
            }

            // Return the section properties of the node's parent if they exist
            DCW.SectionProperties sectPr;
            
            if(node != null && this.FindSectionProps(node, out sectPr))
            {
                return sectPr;
                
            }

            return null;
        }

        #endregion

        #region Tagging Mode additions
        /// <summary>
        /// Determine whether the paste location is valid from a tagging mode perspective.  The position must
        /// be directly in a run (TextRunPart) and at its beginning.  In that case it is preceded by the run
        /// properties (possibly empty) if they exist.
        /// </summary>
        /// <param name="error">Where to return a descriptive error if the paste position is invalid.</param>
        /// <returns>True if the input position is valid; false otherwise.</returns>
        private bool IsValidPastePosition(out string error)
        {
            DC.OpenXmlElement node = m_curPos.TopLevel.Node;
            // A paste is allowed only at the start of a node, or anywhere inside a text element;
            // the node must be text or a field, and the level must be a text level.
            if (!m_curPos.TopLevel.AtNodeStart
                && !(node is DCW.Text))
            {
                error = "Invalid paste location.";
                return false;
            }

            if (!(node is DCW.Text) &&
                !IsHDField(node))
            {
                error = "Invalid paste location.";
                return false;
            }

            if (!(m_curPos.TopLevel is TextMarkerLevel))
            {
                error = "Invalid paste location.";
                return false;
            }

            error = "";

            return true;
        }
        #endregion
        #region Insert Answer Fields
        public void InsertNextField(string fieldText)
        {
            // The field is inserted through a copy so the current marker is not moved by this
            // call.
            var pos = new DocxFormProcMkr(m_curPos);

            DCW.Table table;
            if (FollowsTable(m_curPos, out table))
            {
                InsertFieldInsideEndOfTable(fieldText, table, pos);
            }
            else
            {
                InsertField(fieldText, pos);
            }
        }

        private bool FollowsTable(DocxFormProcMkr pos, out DCW.Table table)
        {
            // A position at the start of a paragraph that immediately follows a table puts the
            // field inside the table's last cell instead of in that paragraph.
            if (AtStartPara(pos))
            {
                var parentPara = this.GetAncestor<DCW.Paragraph>(pos.TopLevel.Node);

                if (parentPara != null)
                {
                    var prevelement = parentPara.PreviousSibling();

                    if (prevelement is DCW.Table)
                    {
                        table = (DCW.Table)prevelement;
                        return true;
                    }
                }
            }

            table = null;
            return false;
        }

        private void InsertFieldInsideEndOfTable(string fieldText, DCW.Table table, DocxFormProcMkr pos)
        {
            var lastTableParagraph = GetLastTableParagraph(table);

            // A table with no row, cell or paragraph at the end gets no field, and the marker and
            // repository are left unchanged.
            if (lastTableParagraph != null)
            {
                var lastChild = lastTableParagraph.LastChild;

                DCW.SdtElement element;
                if (lastChild != null)
                {
                    // The field is added after the paragraph's last child, or as its only child in
                    // an empty paragraph.
                    element = InsertFieldAfterNode(fieldText, lastChild);
                }
                else
                {
                    element = InsertFieldAsLastChild(fieldText, lastTableParagraph);
                }

                // The marker is moved to the start of the new field before the repository records
                // an insertion of the field's text length.
                var textPosition = (TextMarkerLevel)pos.TopLevel;
                textPosition.Node = element;
                textPosition.AtNodeStart = true;

                m_mkrRepository.InsertionUpdate(pos, element.InnerText.Length, false);
            }
        }

        private DCW.Paragraph GetLastTableParagraph(DCW.Table table)
        {
            var row = this.GetLastChildOfType<DCW.TableRow>(table);

            if (row != null)
            {
                var cell = this.GetLastChildOfType<DCW.TableCell>(row);

                if (cell != null)
                {
                    return this.GetLastChildOfType<DCW.Paragraph>(cell);
                }
            }

            return null;
        }

        private DCW.SdtElement InsertFieldAfterNode(string fieldText, DC.OpenXmlElement lastChild)
        {
            DCW.SdtElement element = CreateEvmeDexFieldElement(fieldText);
            lastChild.InsertAfterSelf(element);

            return element;
        }

        private DCW.SdtElement InsertFieldAsLastChild(string fieldText, DCW.Paragraph paragraph)
        {
            DCW.SdtElement element = CreateEvmeDexFieldElement(fieldText);
            paragraph.AppendChild(element);

            return element;
        }
        #endregion
    }
}
