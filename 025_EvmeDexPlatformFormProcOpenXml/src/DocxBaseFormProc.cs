using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml
{
    /// <summary>
    /// Types of breaks
    /// </summary>
    public enum BreakType
    {
        /// <summary>
        /// Paragraph mark
        /// </summary>
        ParagraphMark,
        /// <summary>
        /// Line break
        /// </summary>
        LineBreak,
    }

    /// <summary>
    /// This is a helper structure for compacting Opc Packages (the condense operation)
    /// </summary>
    public struct CondensableContent
    {
        // Children will define def'n of these and assume uninitialized structure is to be all false
        public bool _hasRsids;
        /// <summary>
        /// A zero-initialised struct means all flags are false, i.e. nothing to condense.
        /// </summary>
        public bool _hasDocProps;
        public bool _hasTrackedChanges;
        public bool _hasComments;
        public bool _hasGoBackBkmk;
        public bool _hasProofErrors;
        public bool _hasHtmlCodes;
        public bool _hasUnusedHeadersAndFooters;
    }

    /*
     * This is a component-software implemented parser interface that constructs HDTPLs
     * from non-traditional sources.  Primarily, this is used to convert CSMarkup to HDTPLs
     */
    public interface ICSMarkupToHDTplParser
    {
        // The general theme with this parser implementation is that it is
        // better not to let the formproc cause a failed parse, if the caller
        // returns false the rest of the parse is skipped.
        bool OnBeginParse();
        // When a line break ends a paragraph in a table cell, inTbl should be true.
        bool OnChar(char ch, bool inTbl);
        bool OnCell(uint col, uint row);
        bool OnBreak(BreakType type, bool inTbl);
        bool OnEndParse();
        // The general theme with the OnDocVar parser implementation is that
        // the parse is continued, whatever the return value.
        bool OnDocVar(string name, string value);
        // The semantics of OnTableRow are that the body of the row has been parsed
        // and we have entered a new row, (0 is first row)
        void OnTableRow(int nRow);
    }
    /*
     * This is the Notes Broker interface
     */
    public interface INotesBroker
    {
        /// <summary>
        /// The bool is the success flag; on false, newNote should not be used.
        /// </summary>
        bool CreateNewFootnote(
            out FootnoteEndnoteType newNote);
        bool CreateNewEndnote(
            out FootnoteEndnoteType newNote);
    }
    /// <summary>
    /// This is a temporary structure used to keep track of levels while inserting.  It is used
    /// when inserting files, and it is used when expanding Folders and Answer Files.
    /// </summary>
    internal struct SDocxInsertLevel
    {
        public DocxFormProc _coreFormProc; // Current form proc at each level of insertion (each will likely have a new mem stream)
        public DocxAsmFormProcMkr _insertPos; // Current mkr pos at each level of insertion (each will likely have a new mem stream)
        /// <summary>
        /// Siblings inserted at the same level reuse these options.
        /// </summary>
        public INSERT_FILE_OPTIONS _options; // This is how the insert level was instructed, we try to respect this for all siblings.
        public string _insertTrailer;
    }
}

namespace EvmeDex.Platform.FormProc.OpenXml
{
	/// <summary>
	/// The common base of the DOCX form processors: the current position, the marker repository,
	/// the error state and the walk over the document tree that yields text, paragraph marks and
	/// field boundaries.
	/// </summary>
	public abstract class DocxBaseFormProc
	{
		protected DocxMarkerRepository m_mkrRepository;
		protected DocxFormProcMkr m_curPos;
		private readonly bool _useHD12Fields;
		private readonly Utility.IIdGenerator _idGenerator;

		protected DocxBaseFormProc(bool useHD12Fields, Utility.IIdGenerator idGenerator)
		{
			_useHD12Fields = useHD12Fields;
			_idGenerator = idGenerator;
			m_mkrRepository = new DocxMarkerRepository(useHD12Fields);
		}

		/// <summary>
		/// A child processor works on its parent's document and shares the parent's markers.
		/// </summary>
		protected DocxBaseFormProc(DocxBaseFormProc parent, bool useHD12Fields)
			: this(useHD12Fields, parent._idGenerator)
		{
			m_mkrRepository = parent.m_mkrRepository;
		}

		public bool UseHD12Fields { get { return _useHD12Fields; } }

		internal abstract WordprocessingDocument Doc { get; }


		#region Error state

		private string m_error = string.Empty;

		public virtual void SetError(string error)
		{
			m_error = error ?? string.Empty;
		}

		public bool HasError() { return m_error.Length > 0; }

		public string GetError() { return m_error; }

		#endregion

		/// <summary>
		/// Called as the walk enters a text node.
		/// </summary>
		internal virtual void OnVisitTextNode(Text txtNode)
		{
		}

		/// <summary>
		/// Enters the note or comment a reference points at by pushing its level on the marker.
		/// </summary>
		protected virtual bool ParseComment(DocxFormProcMkr mkr, CommentReference r)
		{
			Comment cmt = mkr.MainDocumentPart.WordprocessingCommentsPart?.Comments?.Elements<Comment>().FirstOrDefault(c => c.Id?.Value == r.Id?.Value);
			if (cmt == null)
				return false;
			mkr.PushLevel(new MarkerLevels.CommentMarkerLevel(cmt, mkr.MainDocumentPart.WordprocessingCommentsPart));
			return true;
		}

		protected virtual bool ParseFootnote(DocxFormProcMkr mkr, FootnoteReference r)
		{
			Footnote fn = mkr.MainDocumentPart.FootnotesPart?.Footnotes?.Elements<Footnote>().FirstOrDefault(n => n.Id?.Value == r.Id?.Value);
			if (fn == null)
				return false;
			mkr.PushLevel(new MarkerLevels.FootnoteMarkerLevel(fn, mkr.MainDocumentPart.FootnotesPart));
			return true;
		}

		protected virtual bool ParseEndnote(DocxFormProcMkr mkr, EndnoteReference r)
		{
			Endnote en = mkr.MainDocumentPart.EndnotesPart?.Endnotes?.Elements<Endnote>().FirstOrDefault(n => n.Id?.Value == r.Id?.Value);
			if (en == null)
				return false;
			mkr.PushLevel(new MarkerLevels.EndNoteMarkerLevel(en, mkr.MainDocumentPart.EndnotesPart));
			return true;
		}

		/// <summary>
		/// What the walk over the document finds next.
		/// </summary>
		public enum DocxCode
		{
			EndOfFileCode,
			TextCharCode,
			BeginHdFieldCode,
			EndHdFieldCode,
			ParagraphMarkCode,
		}

		public enum BoundaryType
		{
			NoBoundary,
			FieldBoundary,
			DestStart,
			DestEnd,
		}

		public enum DestDepthOption
		{
			CurDestOnly,
			AllDest,
		}
	}

	/// <summary>
	/// What a field search stopped at.
	/// </summary>
	public enum FieldItemType
	{
		None,
		Field,
		Boundary,
	}

	/// <summary>
	/// The options and results of one field search: which chevrons to skip, whether to stop at
	/// destination boundaries, the node the search may not leave, and what was found.
	/// </summary>
	public struct FindFieldInfo
	{
		public bool _skipCurChevron;
		public bool _curDestOnly;
		public bool _findBoundaries;
		public bool _findEscapedChevrons;
		public Action<DocxFormProcMkr, int> _processText;
		public OpenXmlElement _boundingNode;
		public DocxBaseFormProc.BoundaryType _boundaryType;
		public bool _foundEscapedChevron;
	}

	/// <summary>
	/// Thrown when the range given to the clip pad cannot be copied as one piece.
	/// </summary>
	public class InvalidCopyRangeException : Exception
	{
		public InvalidCopyRangeException(string message) : base(message)
		{ }
	}

	/// <summary>
	/// Builds formatted runs and notes while a document is written; the form processor sends text
	/// and formatting through it while a run is open.
	/// </summary>
	internal abstract class DocxTextBuilder
	{
		internal class Note
		{
			public long Id;
			public List<Paragraph> ParaList = new List<Paragraph>();
		}

		public abstract bool InRun { get; }
		public abstract bool Insert(string txt);
		public abstract bool BeginBold();
		public abstract bool BeginItalic();
		public abstract bool BeginSuper();
		public abstract bool BeginHidden();
		public abstract bool BeginFgndColor(byte red, byte green, byte blue);
		public abstract bool BeginBgndColor(byte red, byte green, byte blue);
		public abstract bool BeginFootnoteRef(bool bIsEndNote, out int id);
		public abstract bool EndFootnoteRef();
		public abstract bool BeginFootnote(bool bIsEndNote, int id);
		public abstract bool EndFootnote();
		public abstract List<Note> GetEndnoteList();
		public abstract List<Note> GetFootnoteList();
	}
}
