/*
 * Wraps a Word document package for form processing, either a blank DocxFile created and owned
 * here or a caller's file that this object does not own. Open, OpenXml or the file constructor run
 * ProcessOpen, which resets the position and delete markers, strips ProofState from the settings
 * part, builds lookup tables for numbering, bookmark IDs, notes and comments, and then loads or
 * upgrades fields. The header, footer, note and comment helpers add raw WordprocessingML as new
 * parts or entries. Notes and comments stay in the dictionaries until Flush writes them back into
 * their parts and saves the document, headers and footers. Close resets state and closes the file.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DFOX = DocumentFormat.OpenXml;

namespace EvmeDex.Platform.FormProc.OpenXml
{
  public partial class DocxFormProc : DocxBaseFormProc, INotesBroker, IDisposable
  {
    #region Private member variables

    /// <summary>
    /// Package being processed: the first constructor creates it, the second receives it from the
    /// caller.
    /// </summary>
    private DocxFile m_file;
    /// <summary>
    /// True when the constructor created the file itself, false when the caller supplied it.
    /// </summary>
    private readonly bool _disposeFile;
    private DocxClipPad m_clipPad = new DocxClipPad();
    /// <summary>
    /// Set back to 0 by Close once the document is closed.
    /// </summary>
    private int m_chunkId;
    private int m_nextCmtId = 1;
    private bool m_bHasEscapedFieldMkr;
    private int m_nNextFontPartId;
    private Dictionary<string, object> m_fontIdDict;
    private Dictionary<string, object> m_styleIdDict;
    private Dictionary<int, AbstractNum> m_abstractNumIdDict;
    private Dictionary<string, int> m_abstractNumNsidDict;
    private Dictionary<string, int> m_abstractNumNameDict;
    private Dictionary<int, NumberingInstance> m_numIdDict;
    private Dictionary<int, NumberingPictureBullet> m_bulletIdDict;
    /// <summary>
    /// Used as a set of every bookmark ID found in any part; the values are always null.
    /// ExtractIdsFromText rebuilds it.
    /// </summary>
    private Dictionary<string, object> m_bookmarkIds;
    /// <summary>
    /// Keyed by endnote Id. ExtractNotes and CreateNewEndnote add entries, and ReplaceEndnotes
    /// empties it after writing them back.
    /// </summary>
    private Dictionary<long, Endnote> m_endnotes;
    /// <summary>
    /// Keyed by footnote Id and handled the same way as m_endnotes, through ExtractNotes,
    /// CreateNewFootnote and ReplaceFootnotes.
    /// </summary>
    private Dictionary<long, Footnote> m_footnotes;
    /// <summary>
    /// Keyed by comment Id. CreateNewComment adds entries after InitializeComments has created the
    /// dictionary and the comments part.
    /// </summary>
    private Dictionary<string, Comment> m_comments;
    private Dictionary<string, Paragraph> m_cmtParagraphs;
    private Dictionary<string, DFOX.Office2013.Word.CommentEx> m_commentExs;
    private Dictionary<string, DFOX.Office2013.Word.Person> m_persons;
    private Dictionary<uint, OpenXmlElement> m_cNvPrIds;
    private Dictionary<uint, OpenXmlElement> m_docPrIds;
    /// <summary>
    /// Reset to 0 whenever bookmark IDs are extracted again.
    /// </summary>
    private int m_lastGenBkmkId = 0;
    private DocxTextBuilder m_txtBldr;
    private string m_emptyHdrId = string.Empty;
    private string m_emptyFtrId = string.Empty;

    /// <summary>
    /// Shared by footnotes and endnotes: both creators pass it to their ID helper and overwrite it
    /// with the ID they just issued.
    /// </summary>
    private long m_lastFootnoteId = 0;

    /// <summary>
    /// Null when no file object exists, for example when the blank-document constructor failed
    /// before assigning m_file.
    /// </summary>
    internal string FileName => m_file?.FileName;

    #endregion Private member variables

    #region Constructors and Destructor

    /// <summary>
    /// Creates and owns a blank DocxFile but doesn't run ProcessOpen; Open or OpenXml must follow.
    /// A failure is recorded with SetError instead of thrown, and any assignments after the failing
    /// line are skipped.
    /// </summary>
    public DocxFormProc(bool useHD12Fields, FormProcMode mode, Utility.IIdGenerator idGenerator)
      : base(useHD12Fields, idGenerator)
    {
      try
      {
        //Create a new, blank Word document and open it
        m_file = new DocxFile();
        _disposeFile = true;
        m_txtBldr = null;
        m_lastFootnoteId = 0;
        FormProcMode = mode;
      }
      catch (Exception ex)
      {
        SetError(ex.Message);
      }
    }

    /// <summary>
    /// Uses the caller's file as it is and runs ProcessOpen at once, so the file must already hold
    /// a document. Exceptions from ProcessOpen reach the caller.
    /// </summary>
    public DocxFormProc(DocxFile file, FormProcMode mode, Utility.IIdGenerator idGenerator) : base(true, idGenerator)
    {
      m_file = file;
      _disposeFile = false;
      FormProcMode = mode;

      //Update state info
      ProcessOpen();
    }

    #endregion Constructors and Destructor

    #region Public properties and methods

    #region Open/close

    /// <summary>
    /// Gets or sets the form processing mode.
    /// </summary>
    public FormProcMode FormProcMode { get; set; }

    /// <summary>
    /// Opens a flat file
    /// </summary>
    ///
    /// <param name="sFileName">File to open.</param>
    ///
    /// <returns>True on success, false otherwise.</returns>
    public bool Open(string sFileName)
    {
      // An empty name creates a new document through m_file.New(); any other name opens that file.
      // A null name throws inside the try, so the method returns false with the error recorded.
      try
      {
        //Open or create the Word document
        if (sFileName.Length > 0)
          m_file.Open(sFileName, true);
        else
          m_file.New();
        // DocxFile reports its own failures through HasError rather than by throwing, so that flag
        // is copied into this object's error state.
        if (m_file.HasError)
        {
          SetError(m_file.Error);
          return false;
        }

        //Update state info
        ProcessOpen();
      }
      catch (Exception ex)
      {
        SetError(ex.Message);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Opens a WordProcessingML file.
    /// </summary>
    ///
    /// <param name="xml">Xml to open.</param>
    ///
    /// <returns>True on success, false otherwise.</returns>
    public bool OpenXml(string xml)
    {
      try
      {
        // The XML is loaded into the existing file object, and ProcessOpen then rebuilds all the
        // working state from it.
        m_file.OpenXml(xml, true);
        ProcessOpen();
      }
      catch (Exception ex)
      {
        SetError(ex.Message);
        return false;
      }

      return true;
    }

    /// <summary>Updates internal variables after open</summary>
    private void ProcessOpen()
    {
      // Initialize delete markers
      m_curPos = (m_mkrRepository.CreateMarker(this));
      // Creates the current-position marker and resets it. Both delete markers are placed at the
      // end position.
      m_curPos.Reset();
      m_delStartMkr = m_mkrRepository.CreateMarker(this);
      m_delEndMkr = m_mkrRepository.CreateMarker(this);
      m_delStartMkr.SetPosToEnd();
      m_delEndMkr.SetPosToEnd();

      // Initialize other working variables
      m_bAtField = false;
      // Clears state left over from an earlier document so that reopening starts fresh.
      m_bHasEscapedFieldMkr = false;
      m_error = string.Empty;

      //
      // Remove spelling and grammar errors added by Word
      //
      bool changed = false;
      // If the settings part or its root is missing, firstElem is null and the loop doesn't run.
      OpenXmlElement firstElem = this.Doc.MainDocumentPart.DocumentSettingsPart?.Settings?.FirstChild;
      OpenXmlElement nextElem;
      while (firstElem != null) {
        // We must remove the element from the tree before evaluating the next sibling, which is why we save a reference to it first.
        nextElem = firstElem.NextSibling();
        // Every ProofState child of the settings root is removed, not only the first one found.
        if (firstElem is ProofState) {
          firstElem.Remove();
          changed = true;
        }
        firstElem = nextElem;
      }
      if (changed) {
        // The settings part is queued for saving only when an element was actually removed.
        m_file.AddPartToSave(Doc.MainDocumentPart.DocumentSettingsPart);
      }
      // Numbering, bookmark IDs, notes and comments are loaded in this order, and only then are
      // fields handled.
      ExtractNumberingLists();
      ExtractIdsFromText();
      ExtractNotes();
      LoadComments(this);
      // Load/upgrade fields
      if (this.UseHD12Fields) {
        // Templates whose version is below 12 have their fields upgraded and then a Reset. Newer
        // templates only have their field placeholders loaded.
        if (GetTemplateEvmeDexVersion() < 12) {
          UpgradeFields();
          Reset();
        }
        else {
          LoadFieldPlaceholders();
        }
      }

    }

    /// <summary>
    /// Adds a new HeaderPart under a fresh relationship ID, parses the given outer XML into its
    /// Header and normalizes its fields. The ID it returns is the one GetHeaderXml accepts.
    /// </summary>
    internal string SetHeaderXml(string headerOuterXml)
    {
      if (this.Doc == null) {
        throw new Exception("A file must first be opened.");
      }
      string relId = CreateNewChildPartRelId(this.Doc.MainDocumentPart, "rId1");
      HeaderPart hdrPart = this.Doc.MainDocumentPart.AddNewPart<HeaderPart>(relId);
      hdrPart.Header = new Header(headerOuterXml);
      NormalizeFields(hdrPart);
      return relId;
      }

    /// <summary>
    /// Returns the header XML for a relationship ID. It throws if no document is loaded or if the
    /// ID names a part that isn't a header.
    /// </summary>
    internal string GetHeaderXml(string rID)
    {
      if (this.Doc == null) {
        throw new Exception("A file must first be opened.");
      }
      OpenXmlPart hdrPart = this.Doc.MainDocumentPart.GetPartById(rID);
      if (!(hdrPart is HeaderPart)) {
        throw new Exception("No header found with the specified ID.");
      }
      return ((HeaderPart)hdrPart).Header.OuterXml;
    }

    /// <summary>
    /// Same as SetHeaderXml, but creates a FooterPart from footer XML.
    /// </summary>
    internal string SetFooterXml(string footerOuterXml)
    {
      if (this.Doc == null) {
        throw new Exception("A file must first be opened.");
      }
      string relId = CreateNewChildPartRelId(this.Doc.MainDocumentPart, "rId1");
      FooterPart ftrPart = this.Doc.MainDocumentPart.AddNewPart<FooterPart>(relId);
      ftrPart.Footer = new Footer(footerOuterXml);
      NormalizeFields(ftrPart);
      return relId;
    }

    /// <summary>
    /// Same as GetHeaderXml, but accepts only footer parts.
    /// </summary>
    internal string GetFooterXml(string rID)
    {
      if (this.Doc == null) {
        throw new Exception("A file must first be opened.");
      }
      OpenXmlPart ftrPart = this.Doc.MainDocumentPart.GetPartById(rID);
      if (!(ftrPart is FooterPart)) {
        throw new Exception("No footer found with the specified ID.");
      }
      return ((FooterPart)ftrPart).Footer.OuterXml;
    }

    /// <summary>
    /// The content replaces the whole inner XML of the new footnote. The note stays in m_footnotes
    /// and reaches the footnotes part only when ReplaceFootnotes runs during Flush.
    /// </summary>
    internal string AddFootnote(string footnoteContent)
    {
      FootnoteEndnoteType newNote;
      CreateNewFootnote(out newNote);
      newNote.InnerXml = footnoteContent;
      return newNote.Id;
    }

    /// <summary>
    /// Endnote counterpart of AddFootnote; the note is written out by ReplaceEndnotes.
    /// </summary>
    internal string AddEndnote(string endnoteContent)
    {
      FootnoteEndnoteType newNote;
      CreateNewEndnote(out newNote);
      newNote.InnerXml = endnoteContent;
      return newNote.Id;
    }

    /// <summary>
    /// The comment is created and registered by CreateNewComment, and the given XML then becomes
    /// its content.
    /// </summary>
    internal string AddComment(string commentContent)
    {
      Comment newComment = CreateNewComment();
      newComment.InnerXml = commentContent;
      return newComment.Id;
    }

    /// <summary>
    /// Builds a minimal document: a body holding one paragraph with an empty run and text, followed
    /// by section properties.
    /// </summary>
    private Document CreateNewDocument()
    {
      // Create a new Document
      Document newDoc = new Document() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "w14 wp14" } };

      // The prefixes listed as Ignorable above (w14, wp14) must be declared, and they are among
      // these declarations.
      newDoc.AddNamespaceDeclaration("wpc", "http://schemas.microsoft.com/office/word/2010/wordprocessingCanvas");
      newDoc.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
      newDoc.AddNamespaceDeclaration("o", "urn:schemas-microsoft-com:office:office");
      newDoc.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
      newDoc.AddNamespaceDeclaration("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
      newDoc.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
      newDoc.AddNamespaceDeclaration("wp14", "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing");
      newDoc.AddNamespaceDeclaration("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
      newDoc.AddNamespaceDeclaration("w10", "urn:schemas-microsoft-com:office:word");
      newDoc.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
      newDoc.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
      newDoc.AddNamespaceDeclaration("wpg", "http://schemas.microsoft.com/office/word/2010/wordprocessingGroup");
      newDoc.AddNamespaceDeclaration("wpi", "http://schemas.microsoft.com/office/word/2010/wordprocessingInk");
      newDoc.AddNamespaceDeclaration("wne", "http://schemas.microsoft.com/office/word/2006/wordml");
      newDoc.AddNamespaceDeclaration("wps", "http://schemas.microsoft.com/office/word/2010/wordprocessingShape");

      // Create children of Document element
      Body docBody = new Body();
      Paragraph docPara = new Paragraph();
      Run docRun = new Run();
      Text docText = new Text();
      SectionProperties docSectionProps = new SectionProperties();

      newDoc.Append(docBody);
      docBody.Append(docPara);
      // Section properties are appended after the paragraph because WordprocessingML expects the
      // body's sectPr as its last child.
      docBody.Append(docSectionProps);
      docPara.Append(docRun);
      docRun.Append(docText);

      return newDoc;
    }

    /// <summary>
    /// Builds settings whose compatibility block sets mode 14 plus three compatibility flags, all
    /// under the Word compatibility URI.
    /// </summary>
    private Settings CreateDocSettings()
    {
      Settings docSettings = new Settings() { MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "w14" } };

      docSettings.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
      docSettings.AddNamespaceDeclaration("o", "urn:schemas-microsoft-com:office:office");
      docSettings.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
      docSettings.AddNamespaceDeclaration("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
      docSettings.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
      docSettings.AddNamespaceDeclaration("w10", "urn:schemas-microsoft-com:office:word");
      docSettings.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
      docSettings.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
      docSettings.AddNamespaceDeclaration("sl", "http://schemas.openxmlformats.org/schemaLibrary/2006/main");

      // Create children of Settings element
      Compatibility docCompat = new Compatibility();
      CompatibilitySetting docCompatSetting = new CompatibilitySetting() { Name = CompatSettingNameValues.CompatibilityMode, Uri = "http://schemas.microsoft.com/office/word", Val = "14" };
      CompatibilitySetting docCompatSetting2 = new CompatibilitySetting() { Name = CompatSettingNameValues.OverrideTableStyleFontSizeAndJustification, Uri = "http://schemas.microsoft.com/office/word", Val = "1" };
      CompatibilitySetting docCompatSetting3 = new CompatibilitySetting() { Name = CompatSettingNameValues.EnableOpenTypeFeatures, Uri = "http://schemas.microsoft.com/office/word", Val = "1" };
      CompatibilitySetting docCompatSetting4 = new CompatibilitySetting() { Name = CompatSettingNameValues.DoNotFlipMirrorIndents, Uri = "http://schemas.microsoft.com/office/word", Val = "1" };

      docSettings.Append(docCompat);
      docCompat.Append(docCompatSetting);
      docCompat.Append(docCompatSetting2);
      docCompat.Append(docCompatSetting3);
      docCompat.Append(docCompatSetting4);

      return docSettings;
    }

    /// <summary>
    /// Loads every endnote and footnote element from their parts into the dictionaries keyed by Id.
    /// Dictionary.Add throws if a part holds the same Id twice.
    /// </summary>
    protected void ExtractNotes()
    {
      EndnotesPart endsPart = Doc.MainDocumentPart.EndnotesPart;
      if (endsPart != null) {
        InitializeEndnotes();
        foreach (Endnote endnote in endsPart.Endnotes) {
          m_endnotes.Add(endnote.Id.Value, endnote);
        }
      }
      FootnotesPart fnPart = Doc.MainDocumentPart.FootnotesPart;
      if (fnPart != null) {
        InitializeFootnotes();
        foreach (Footnote footnote in fnPart.Footnotes) {
          m_footnotes.Add(footnote.Id.Value, footnote);
        }
      }
    }

    /// <summary>
    /// Writes the held endnotes back into the endnotes part. It does nothing when none are held,
    /// and creates the part or its root when missing.
    /// </summary>
    protected void ReplaceEndnotes()
    {
      if (m_endnotes == null || m_endnotes.Count == 0) {
        return;
      }
      EndnotesPart endPart = Doc.MainDocumentPart.EndnotesPart;
      if (endPart == null) {
        string relId = CreateNewChildPartRelId(this.Doc.MainDocumentPart, "rId1");
        endPart = this.Doc.MainDocumentPart.AddNewPart<EndnotesPart>(relId);
      }
      var endnotesRoot = endPart.Endnotes;
      if (endnotesRoot == null) {
        endnotesRoot = new Endnotes();
        endPart.Endnotes = endnotesRoot;
      }
      else {
        // Endnotes held in m_endnotes are detached and appended again below; endnotes missing
        // from the dictionary stay in the part.
        foreach (var existing in m_endnotes.Values) {
          // Detaching is required because AppendChild throws for an element that already has a
          // parent.
          existing.Remove();
        }
      }
      if (m_txtBldr != null) {
        // add the Endnotes just created
        var notes = m_txtBldr.GetEndnoteList();
        if (notes != null) {
          foreach (var note in notes) {
            Endnote endNode;
            // The text builder's paragraphs are added to an endnote only when that Id is held
            // here; paragraphs of notes with other IDs are dropped.
            if (m_endnotes.TryGetValue(note.Id, out endNode) && endNode != null) {
              foreach (var para in note.ParaList) {
                endNode.AppendChild<Paragraph>(para);
              }
            }
          }
        }
      }
      // add all of the endnotes we weren't able to edit above
      foreach (var endnote in m_endnotes) {
        // Held endnotes are appended in the dictionary's enumeration order, after any endnotes the
        // part kept that aren't in the dictionary.
        endnotesRoot.AppendChild<Endnote>(endnote.Value);
      }
      if (Doc.MainDocumentPart.EndnotesPart != null &&
          Doc.MainDocumentPart.EndnotesPart.Endnotes != null) {
        Doc.MainDocumentPart.EndnotesPart.Endnotes.Save();
      }
      // Clearing means a second call returns at once until notes are extracted or created again.
      m_endnotes.Clear();
    }

    /// <summary>
    /// Footnote counterpart of ReplaceEndnotes, with the same detach, fill, re-append, save and
    /// clear steps.
    /// </summary>
    protected void ReplaceFootnotes()
    {
      if (m_footnotes == null || m_footnotes.Count == 0) {
        return;
      }
      FootnotesPart footnotesPart = Doc.MainDocumentPart.FootnotesPart;
      if (footnotesPart == null) {
        string relId = CreateNewChildPartRelId(this.Doc.MainDocumentPart, "rId1");
        footnotesPart = this.Doc.MainDocumentPart.AddNewPart<FootnotesPart>(relId);
      }
      var footnotesRoot = footnotesPart.Footnotes;
      if (footnotesRoot == null) {
        footnotesRoot = new Footnotes();
        footnotesPart.Footnotes = footnotesRoot;
      }
      else {
        // Footnotes held in m_footnotes are detached and appended again below; anything not in
        // the dictionary stays in the part.
        foreach (var existing in m_footnotes.Values) {
          existing.Remove();
        }
      }
      if (m_txtBldr != null) {
        // add the Footnotes just created
        var notes = m_txtBldr.GetFootnoteList();
        if (notes != null) {
          foreach (var note in notes) {
            Footnote footNode;
            if (m_footnotes.TryGetValue(note.Id, out footNode) && footNode != null) {
              foreach (var para in note.ParaList) {
                footNode.AppendChild<Paragraph>(para);
              }
            }
          }
        }
      }
      // add all of the footnotes we weren't able to edit above
      foreach (var footnote in m_footnotes) {
        footnotesRoot.AppendChild<Footnote>(footnote.Value);
      }
      if (Doc.MainDocumentPart.FootnotesPart != null &&
          Doc.MainDocumentPart.FootnotesPart.Footnotes != null) {
        Doc.MainDocumentPart.FootnotesPart.Footnotes.Save();
      }
      m_footnotes.Clear();
    }

    /// <summary>
    /// Creates the footnote dictionary and an empty footnotes part only when they are missing;
    /// existing entries are kept.
    /// </summary>
    private void InitializeFootnotes()
    {
      if (m_footnotes == null) {
        m_footnotes = new Dictionary<long, Footnote>();
      }
      if (Doc.MainDocumentPart.FootnotesPart == null) {
        string relId = CreateNewChildPartRelId(Doc.MainDocumentPart, "rId1");
        var footnotesPart = Doc.MainDocumentPart.AddNewPart<FootnotesPart>(relId);
        footnotesPart.Footnotes = new Footnotes();
      }
    }

    /// <summary>
    /// Endnote counterpart of InitializeFootnotes.
    /// </summary>
    private void InitializeEndnotes()
    {
      if (m_endnotes == null) {
        m_endnotes = new Dictionary<long, Endnote>();
      }
      if (Doc.MainDocumentPart.EndnotesPart == null) {
        string relId = CreateNewChildPartRelId(Doc.MainDocumentPart, "rId1");
        var endnotesPart = Doc.MainDocumentPart.AddNewPart<EndnotesPart>(relId);
        endnotesPart.Endnotes = new Endnotes();
      }
    }

    /// <summary>
    /// Creates the comment dictionary and an empty comments part only when they are missing.
    /// </summary>
    private void InitializeComments()
    {
      if (m_comments == null) {
        m_comments = new Dictionary<string, Comment>();
      }
      if (Doc.MainDocumentPart.WordprocessingCommentsPart == null) {
        string relId = CreateNewChildPartRelId(Doc.MainDocumentPart, "rId1");
        var commentsPart = Doc.MainDocumentPart.AddNewPart<WordprocessingCommentsPart>(relId);
        commentsPart.Comments = new Comments();
      }
    }

    /// <summary>
    /// Asks the helper for an ID that is unique among the held footnotes, starting from the last
    /// issued ID. On any exception it records the error, leaves newNote null and returns false.
    /// </summary>
    public bool CreateNewFootnote(out FootnoteEndnoteType newNote)
    {
      newNote = null;
      try {
        InitializeFootnotes();
        // The ID is cast to int before it is stored and used as the key.
        int footnoteId = (int)GetUniqueFootnoteId(m_footnotes, m_lastFootnoteId);
        m_lastFootnoteId = footnoteId;
        var newFootnote = new Footnote { Id = footnoteId };
        m_footnotes.Add(footnoteId, newFootnote);
        newNote = newFootnote;
        return true;
      }
      catch (System.Exception ex) {
        this.SetError(ex.Message);
        return false;
      }
    }

    public bool CreateNewEndnote(out FootnoteEndnoteType newNote)
    {
      newNote = null;
      try {
        InitializeEndnotes();
        // Takes its hint from the same m_lastFootnoteId as footnotes, so footnote and endnote
        // creation share one running value.
        int endnoteId = (int)GetUniqueEndnoteId(m_endnotes, m_lastFootnoteId);
        m_lastFootnoteId = endnoteId;
        var newEndnote = new Endnote { Id = endnoteId };
        m_endnotes.Add(endnoteId, newEndnote);
        newNote = newEndnote;
        return true;
      }
      catch (System.Exception ex) {
        this.SetError(ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Unlike the note creators this has no try block, so errors propagate. A repeated ID from
    /// CreateNewCommentID would make Dictionary.Add throw.
    /// </summary>
    internal Comment CreateNewComment()
    {
      InitializeComments();
      Comment newComment = new Comment();
      var commentId = CreateNewCommentID();
      newComment.Id = commentId;
      m_comments.Add(commentId, newComment);
      return newComment;
    }

    /// <summary>
    /// Rebuilds the bookmark ID set by walking every part reachable from the package, recursing
    /// through each part's child parts.
    /// </summary>
    protected void ExtractIdsFromText()
    {
      m_bookmarkIds = new Dictionary<string, object>();
      m_lastGenBkmkId = 0;
      foreach (var opxPart in Doc.Parts) {
        ExtractIdsFromText(opxPart.OpenXmlPart);
      }
    }

    protected void ExtractIdsFromText(DocumentFormat.OpenXml.Packaging.OpenXmlPart part)
    {
      if (part.RootElement != null) {
        ExtractIdsFromText(part.RootElement);
      }
      // A part reachable through more than one relationship is walked again, which is one reason
      // for the ContainsKey check below.
      foreach (var opxPart in part.Parts) {
        ExtractIdsFromText(opxPart.OpenXmlPart);
      }
    }

    protected void ExtractIdsFromText(OpenXmlElement root)
    {
      // If this is a BookmarkStart save its Id
      if (root is BookmarkStart) {
        BookmarkStart bkmk = (BookmarkStart)root;
        if (bkmk.Id != null) {
          string bkmkId = bkmk.Id.Value;
          // An ID seen more than once, in one part or in several, is stored only once.
          if (!m_bookmarkIds.ContainsKey(bkmkId)) {
            m_bookmarkIds.Add(bkmkId, null);
          }
        }
      }

      // Recursively go through child elements, extracting IDs from the text
      OpenXmlElement child;
      // Depth-first walk over the children, so BookmarkStart elements at any depth are found.
      for (child = root.FirstChild; child != null; child = child.NextSibling()) {
        ExtractIdsFromText(child);
      }
    }

    /// <summary>
    /// Does no work and always returns true.
    /// </summary>
    public bool Unfold()
    {
      return true;
    }

    /// <summary>
    /// Resets state first, then closes the file only when a document is loaded. Failures are
    /// recorded, not thrown.
    /// </summary>
    public void Close()
    {
      try {
        Reset();
        if (Doc != null)
        {
          m_file.Close();
          m_chunkId = 0;
        }
      }
      catch (Exception ex)
      {
        SetError(ex.Message);
      }
    }

    /// <summary>
    /// Replace merged parts.
    /// </summary>
    private void ReplaceMergedParts() {
      // Numbering, then endnotes, footnotes and comments are written back into their parts.
      this.ReplaceNumberingLists();
      this.ReplaceEndnotes();
      this.ReplaceFootnotes();
      this.ReplaceComments();
    }

    /// <summary>
    /// Order matters: placeholders are updated and merged parts replaced before the main document
    /// is saved, and headers and footers are saved after it. If a step throws, the error is
    /// recorded and the saves already done stay in place.
    /// </summary>
    public void Flush()
    {
      try {
        if (Doc != null) {
          UpdateFieldPlaceholders();
          // Only Preview mode strips the version property before saving.
          if (this.FormProcMode == FormProcMode.Preview) {
            RemoveEvmeDexVersionProperty();
          }
          ReplaceMergedParts();
          // Flatten otherwise any delete paragraph is going to miss its pilcrow
          this.ProcessLastDelPara();
          Doc.MainDocumentPart.Document.Save();
          foreach (var headerPart in Doc.MainDocumentPart.HeaderParts) {
            this.SavePartDom(headerPart);
          }
          foreach (var footerPart in Doc.MainDocumentPart.FooterParts) {
            this.SavePartDom(footerPart);
          }
          // When a comments part exists, SavePartDom is called with the main document part.
          if (Doc.MainDocumentPart.WordprocessingCommentsPart != null) {
            this.SavePartDom(Doc.MainDocumentPart);
          }
        }
      }
      catch (System.Exception ex) {
        SetError(ex.Message);
      }
    }


    #endregion Open/close

    #endregion Public properties and methods

    /// <summary>
    /// Starts as an empty BkmkInfo when the object is constructed.
    /// </summary>
    BkmkInfo m_curBkmk = new BkmkInfo();
  }
}
