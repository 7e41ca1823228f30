/*
 * Walks a Word document's XML in document order and reports its content through overridable hooks:
 * each character of text, and the start and end of tables, rows and cells. DocxFile does the
 * opening, saving and closing, and Init resets the per-document state that Read relies on.
 * Starting at the main document, VisitTree recurses through children. Along the way it jumps into
 * the header and footer parts named by section properties, and into the footnotes, endnotes and
 * comments referenced from the text. m_part holds the part whose relationships resolve ids, and
 * the visited sets keep each shared target from being read twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using V = DocumentFormat.OpenXml.Vml;

namespace EvmeDex.Platform.FormProc.OpenXml
{
    /// <summary>
    /// Meant to be subclassed: the base hooks all return true, so a plain DocxReader traverses
    /// everything and reports nothing.
    /// </summary>
    public class DocxReader
    {
        protected WordprocessingDocument m_doc;
        /// <summary>
        /// Owns the open package. m_doc is just its Doc, captured in Init and set back to null in
        /// Close.
        /// </summary>
        internal DocxFile _file;
        protected bool m_isEditable;
        protected string m_error;

        /// <summary>
        /// Keyed by part URI, so a header or footer shared by several sections is read only once
        /// per opened document.
        /// </summary>
        protected Dictionary<string, object> m_visitedParts;
        /// <summary>
        /// The part currently being walked. VisitPart resolves relationship ids against it, so
        /// every nested visit saves it and restores it afterwards.
        /// </summary>
        protected OpenXmlPart m_part;
        /// <summary>
        /// The comment, footnote and endnote sets are cleared only when a document is opened, so a
        /// second Read on the same document skips everything already visited.
        /// </summary>
        protected Dictionary<string, object> m_visitedCmts;
        /// <summary>
        /// Footnote and endnote ids are numeric, so these sets are keyed by long, while comment ids
        /// are strings.
        /// </summary>
        protected Dictionary<long, object> m_visitedFootnotes;
        protected Dictionary<long, object> m_visitedEndnotes;

        public DocxReader()
        {
            m_doc = null;
            _file = new DocxFile();
            m_visitedParts = new Dictionary<string, object>();
            m_visitedCmts = new Dictionary<string, object>();
            m_visitedFootnotes = new Dictionary<long, object>();
            m_visitedEndnotes = new Dictionary<long, object>();
            m_error = "";
        }

        // Open a .docx file from the file system

        public bool Open(string sFileName, bool isEditable)
        {
            // On failure the package error is copied and Init is skipped, so the fields from any
            // earlier document stay as they were.
            if (!_file.Open(sFileName, isEditable))
            {
                m_error = _file.Error;
                return false;
            }

            Init(isEditable);
            return true;
        }

        // Open a .docx file from memory

        public bool OpenXml(string xml, bool isEditable)
        {
            if (!_file.OpenXml(xml, isEditable))
            {
                m_error = _file.Error;
                return false;
            }

            Init(isEditable);
            return true;
        }

        /// <summary>
        /// Runs only after a successful open. Clearing the visited sets here is the only reset, so
        /// each newly opened document starts with nothing marked as read.
        /// </summary>
        private void Init(bool isEditable)
        {
            m_doc = _file.Doc;
            m_error = "";
            m_isEditable = isEditable;
            m_visitedParts.Clear();
            m_visitedCmts.Clear();
            m_visitedFootnotes.Clear();
            m_visitedEndnotes.Clear();
        }

        // Read all tagged content

        public virtual bool Read()
        {
            // A closed or never-opened reader has no document, and Read reports false without
            // setting an error.
            if (m_doc == null)
            {
                return false;
            }

            m_error = "";
            // Header and footer relationship ids in the body's section properties belong to the
            // main part, so it must be current before the walk starts.
            m_part = m_doc.MainDocumentPart;
            OpenXmlElement after = null;
            // The top-level after value is never read again. Only sibling loops inside VisitTree
            // use it.
            VisitTree(m_doc.MainDocumentPart.Document, ref after);
            m_part = null;

            // Success depends only on m_error. A hook that stops the walk by returning false,
            // without setting an error, still makes Read return true.
            if (m_error.Length > 0)
            {
                return false;
            }

            return true;
        }

        // Close the file

        public void Close()
        {
            if (m_doc != null)
            {
                _file.Close();
                m_doc = null;
            }
        }

        // Save and close the file

        public void SaveAndClose()
        {
            if (m_doc != null)
            {
                // A read-only document is closed without saving.
                if (m_isEditable)
                {
                    _file.Save();
                }

                Close();
            }
        }

        // Save the OpenXML package under a new name

        public bool WriteTo(string fileName)
        {
            // Unlike the other operations, this does not check whether a document is open, and it
            // leaves it for DocxFile to report failure.
            if (_file.WriteTo(fileName))
            {
                return true;
            }
            else
            {
                m_error = _file.Error;
                return false;
            }
        }

        //
        // Error reporting
        //

        public string Error
        {
            get { return m_error; }
        }

        public bool HasError
        {
            get { return m_error.Length > 0;  }
        }

        /// <summary>
        /// Every hook returns true to continue. Returning false stops the whole traversal, because
        /// each caller up the recursion returns false at once.
        /// </summary>
        protected virtual bool OnChar(char ch)
        {
            // Continue       
            return true;
        }
        protected virtual bool OnBeginTable()
        {
            // Continue       
            return true;
        }
        protected virtual bool OnEndTable()
        {
            // Continue       
            return true;
        }
        protected virtual bool OnBeginRow()
        {
            // Continue       
            return true;

        }
        protected virtual bool OnEndRow()
        {
            // Continue       
            return true;
        }
        protected virtual bool OnBeginCell()
        {
            // Continue       
            return true;
        }
        protected virtual bool OnEndCell()
        {
            // Continue       
            return true;
        }

        // Traversal machinery

        protected virtual bool VisitTree(OpenXmlElement root, ref OpenXmlElement afterRoot)
        {
            //
            // Pre-order actions
            //

            if (root is Table)
            {
                if (!OnBeginTable())
                {
                    return false;
                }
            }
            else if (root is TableRow)
            {
                if (!OnBeginRow())
                {
                    return false;
                }
            }
            else if (root is Text)
            {
                // Characters are reported one at a time. For the text "ab", OnChar gets 'a' and
                // then 'b', and a false for 'a' means 'b' is never reported.
                string s = (root as Text).Text;
                int n = s.Length;

                for (int i = 0; i < n; i++)
                {
                    if (!OnChar(s[i]))
                    {
                        return false;
                    }
                }
            }
            else if (root is TableCell)
            {
                if (!OnBeginCell())
                {
                    return false;
                }
            }

            //
            // Recursion
            //

            // Note: Must find the sectPr before we can traverse the tree

            if (root is Body)
            {
                // Start with the first paragraph in the body

                OpenXmlElement child = root.FirstChild;
                // Before any body content is walked, the headers and footers of the first section
                // are visited. That section ends at the first paragraph carrying a sectPr in its
                // properties, or at the body-level sectPr.
                if (child != null)
                {
                    if (!VisitSectProps(child))
                    {
                        return false;
                    }
                }
            }
            else if (root is SectionProperties)
            {
                // For some reason, sectPrs that aren't in paragraphs need to be processed one level
                // higher...

                OpenXmlElement parent = root.Parent;
                // A sectPr inside a paragraph's properties ends one section. Scanning on from the
                // paragraph after it finds the next section's sectPr, whose headers and footers
                // are then visited before that section's content. A sectPr directly under the body
                // matches none of these checks, because the body visit already handled it.
                if (parent is ParagraphProperties)
                {
                    parent = parent.Parent;
                    if (parent is Paragraph)
                    {
                        // Example: with body p1, p2 (sectPr), p3 and a final sectPr, the body
                        // visit handles p2's headers. Reaching p2's sectPr then scans from p3 and
                        // reaches the final sectPr.
                        parent = parent.NextSibling();
                        if (!VisitSectProps(parent))
                        {
                            return false;
                        }
                    }
                }
            }
            else if (root is FootnoteReference)
            {
                // Visit the actual footnote
                if (!VisitFootnote(root as FootnoteReference))
                {
                    return false;
                }
            }
            else if (root is EndnoteReference)
            {
                // Visit the actual endnote
                if (!VisitEndnote(root as EndnoteReference))
                {
                    return false;
                }
            }
            else if (root is CommentReference)
            {
                // Visit the actual comment
                if (!VisitComment(root as CommentReference))
                {
                    return false;
                }
            }

            OpenXmlElement child2 = root.FirstChild;
            while (child2 != null)
            {
                // The next sibling is taken before the visit and passed by reference, so an
                // override of VisitTree can change or skip where the loop continues.
                OpenXmlElement after = child2.NextSibling();
                if (!VisitTree(child2, ref after))
                {
                    return false;
                }
                child2 = after;
            }

            //
            // Post-order actions
            //

            if (root.LocalName == "tbl")
            {
                // The closing hooks test the element's local name, while the opening hooks test
                // its typed class.
                if (!OnEndTable())
                {
                    return false;
                }
            }
            else if (root.LocalName == "tr")
            {
                if (!OnEndRow())
                {
                    return false;
                }
            }
            else if (root is TableCell)
            {
                if (!OnEndCell())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Scans forward from start to the first sectPr. That is either inside a paragraph's
        /// properties or a sibling element. Every header or footer reference it holds is then
        /// visited, in order. If no sectPr is found, it returns true and visits nothing.
        /// </summary>
        protected bool VisitSectProps(OpenXmlElement start)
        {
            SectionProperties sectionProperties = null;

            OpenXmlElement child = start;
            while (child != null)
            {
                if (child is Paragraph)
                {
                    OpenXmlElement paragraphChild = child.FirstChild;
                    // Only checks a paragraph whose first child is its properties element.
                    if (paragraphChild is ParagraphProperties)
                    {
                        paragraphChild = paragraphChild.FirstChild;
                        while (paragraphChild != null)
                        {
                            if (paragraphChild is SectionProperties)
                            {
                                sectionProperties = paragraphChild as SectionProperties;
                                break;
                            }
                            paragraphChild = paragraphChild.NextSibling();
                        }
                    }

                    if (sectionProperties != null)
                    {
                        break;
                    }
                }
                else if (child is SectionProperties)
                {
                    sectionProperties = child as SectionProperties;
                    break;
                }

                child = child.NextSibling();
            }

            // Now find the header and footer references

            if (sectionProperties != null)
            {
                child = sectionProperties.FirstChild;
                while (child != null)
                {
                    if (child is HeaderFooterReferenceType)
                    {
                        HeaderFooterReferenceType reference = child as HeaderFooterReferenceType;
                        // The reference id is a relationship id that m_part must own, and
                        // VisitPart resolves it relative to that part.
                        if (!VisitPart(reference.Id.Value))
                        {
                            return false;
                        }
                    }

                    child = child.NextSibling();
                }
            }


            // Success!

            return true;
        }

        /// <summary>
        /// Linear search of the comments part for the matching id. A reference with no matching
        /// comment, or a document with no comments part, is treated as success.
        /// </summary>
        protected bool VisitComment(CommentReference r)
        {
            if (m_doc.MainDocumentPart.WordprocessingCommentsPart != null)
            {
                if (m_doc.MainDocumentPart.WordprocessingCommentsPart.RootElement as Comments != null)
                {
                    OpenXmlElement child = m_doc.MainDocumentPart.WordprocessingCommentsPart.RootElement.FirstChild;
                    while (child != null)
                    {
                        OpenXmlElement after = child.NextSibling();
                        if (child is Comment)
                        {
                            Comment c = child as Comment;
                            if (r.Id.Value == c.Id.Value)
                            {
                                // Only the first reference to a comment walks its content. Later
                                // references return true without calling any hooks.
                                if (m_visitedCmts.ContainsKey(r.Id.Value))
                                {
                                    return true;
                                }
                                m_visitedCmts.Add(r.Id.Value, null);
                                // Comment content lives in its own part, so m_part is switched to
                                // it during the nested walk and then restored.
                                OpenXmlPart part = m_part;

                                m_part = m_doc.MainDocumentPart.WordprocessingCommentsPart;

                                bool b = VisitTree(c, ref after);

                                m_part = part;

                                return b;
                            }
                        }
                        child = after;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Mirrors VisitComment for the footnotes part, with numeric ids. The same shape is
        /// repeated in VisitEndnote for the endnotes part.
        /// </summary>
        protected bool VisitFootnote(FootnoteEndnoteReferenceType r)
        {
            if (m_doc.MainDocumentPart.FootnotesPart != null)
            {
                if (m_doc.MainDocumentPart.FootnotesPart.RootElement as Footnotes != null)
                {
                    OpenXmlElement child = m_doc.MainDocumentPart.FootnotesPart.RootElement.FirstChild;
                    while (child != null)
                    {
                        OpenXmlElement after = child.NextSibling();
                        if (child is Footnote)
                        {
                            Footnote c = child as Footnote;
                            if (r.Id.Value == c.Id.Value)
                            {
                                if (m_visitedFootnotes.ContainsKey(r.Id.Value))
                                {
                                    return true;
                                }
                                m_visitedFootnotes.Add(r.Id.Value, null);
                                OpenXmlPart part = m_part;

                                m_part = m_doc.MainDocumentPart.FootnotesPart;

                                bool b = VisitTree(c, ref after);

                                m_part = part;

                                return b;
                            }
                        }
                        child = after;
                    }
                }
            }
            return true;
        }

        protected bool VisitEndnote(FootnoteEndnoteReferenceType r)
        {
            if (m_doc.MainDocumentPart.EndnotesPart != null)
            {
                if (m_doc.MainDocumentPart.EndnotesPart.RootElement as Endnotes != null)
                {
                    OpenXmlElement child = m_doc.MainDocumentPart.EndnotesPart.RootElement.FirstChild;
                    while (child != null)
                    {
                        OpenXmlElement after = child.NextSibling();
                        if (child is Endnote)
                        {
                            Endnote c = child as Endnote;
                            if (r.Id.Value == c.Id.Value)
                            {
                                if (m_visitedEndnotes.ContainsKey(r.Id.Value))
                                {
                                    return true;
                                }
                                m_visitedEndnotes.Add(r.Id.Value, null);
                                OpenXmlPart part = m_part;

                                m_part = m_doc.MainDocumentPart.EndnotesPart;

                                bool b =  VisitTree(c, ref after);

                                m_part = part;

                                return b;
                            }
                        }
                        child = after;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the whole root element of a header or footer part the first time it is seen. Later
        /// references to the same part return true without walking it again.
        /// </summary>
        protected bool VisitPart(string partId)
        {
            OpenXmlPart part = m_part.GetPartById(partId);
            if (part != null && !IsPartVisited(part))
            {
                // The part is marked before its walk, so a chain of references that leads back to
                // it does not re-enter it.
                SetPartVisited(part);

                OpenXmlPart save = m_part;

                m_part = part;

                OpenXmlElement after = null;
                bool b = VisitTree(part.RootElement, ref after);

                m_part = save;

                return b;
            }
            return true;
        }

        protected bool IsPartVisited(OpenXmlPart part)
        {
            // The part URI is used as the key, so the same header or footer reached through
            // different relationship ids still counts as one part.
            return m_visitedParts.ContainsKey(part.Uri.ToString());
        }

        protected void SetPartVisited(OpenXmlPart part)
        {
            // Add would throw on a duplicate key, so this is only called after IsPartVisited has
            // returned false.
            m_visitedParts.Add(part.Uri.ToString(), null);
        }

    }
}
