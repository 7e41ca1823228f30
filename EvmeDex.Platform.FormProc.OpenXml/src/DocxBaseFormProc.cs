using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvmeDex.Platform.FormProc.OpenXml.MarkerLevels;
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



		#region State shared with the subclasses

		protected bool m_bAtField;
		protected bool m_inContiguousDelMode;
		protected bool m_delLastEop;
		protected DocxFormProcMkr m_delStartMkr;
		protected DocxFormProcMkr m_delEndMkr;
		protected Queue<string> m_hiddenFieldQueue = new Queue<string>();
		protected Dictionary<string, object> m_visitedCmts = new Dictionary<string, object>();
		protected Dictionary<long, object> m_visitedFootnotes = new Dictionary<long, object>();
		protected Dictionary<long, object> m_visitedEndnotes = new Dictionary<long, object>();
		// HD 12 fields: the text of each field is kept in a glossary building block named by
		// the field's placeholder reference.
		internal Dictionary<string, string> m_fieldPlaceholders = new Dictionary<string, string>();
		protected Dictionary<string, string> m_updatedFieldPlaceholders = new Dictionary<string, string>();

		public Utility.IIdGenerator IdGenerator { get { return _idGenerator; } }

		/// <summary>
		/// The field element created most recently by CreateEvmeDexFieldElement.
		/// </summary>
		public SdtRun LastFieldCreated { get; private set; }

		#endregion

		#region Markers

		public DocxFormProcMkr AllocMarker()
		{
			DocxFormProcMkr mkr = m_mkrRepository.CreateMarker(this);
			mkr.Duplicate(m_curPos);
			return mkr;
		}

		public void FreeMarker(DocxFormProcMkr mkr)
		{
			if (mkr != null)
				m_mkrRepository.DeleteMarker(mkr);
		}

		/// <summary>
		/// Copies the current position into the marker.
		/// </summary>
		public void GetPos(DocxFormProcMkr mkr)
		{
			mkr.Duplicate(m_curPos);
			m_mkrRepository.UpdateMarkerPos(mkr);
		}

		/// <summary>
		/// Moves the current position to the marker.
		/// </summary>
		public void SetPos(DocxFormProcMkr mkr)
		{
			m_curPos.Duplicate(mkr);
			m_bAtField = UseHD12Fields && m_curPos.TopLevel.AtNodeStart && IsHDField(m_curPos.TopLevel.Node);
			m_mkrRepository.UpdateMarkerPos(m_curPos);
		}

		public bool Reset()
		{
			try
			{
				if (Doc == null)
					return false;
				if (m_curPos == null)
					m_curPos = m_mkrRepository.CreateMarker(this);
				m_curPos.Reset();
				m_bAtField = false;
				m_visitedCmts.Clear();
				m_visitedFootnotes.Clear();
				m_visitedEndnotes.Clear();
				m_mkrRepository.UpdateMarkerPos(m_curPos);
				return true;
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		#endregion

		#region Tree walking

		protected static bool FindDepthFirstNextNode(ref OpenXmlElement node)
		{
			return FindDepthFirstNextNode(ref node, null);
		}

		/// <summary>
		/// Moves to the next node in document order that is inside bound (children first, then
		/// siblings, then the parents' siblings). Sets node to null and returns false past the end.
		/// Children of a node for which noDescend is true are passed over.
		/// </summary>
		protected static bool FindDepthFirstNextNode(ref OpenXmlElement node, OpenXmlElement bound, Func<OpenXmlElement, bool> noDescend = null)
		{
			if (node == null)
				return false;
			if (node.FirstChild != null && (noDescend == null || !noDescend(node)))
			{
				node = node.FirstChild;
				return true;
			}
			for (OpenXmlElement n = node; n != null && n != bound; n = n.Parent)
			{
				OpenXmlElement sib = n.NextSibling();
				if (sib != null)
				{
					node = sib;
					return true;
				}
			}
			node = null;
			return false;
		}

		/// <summary>
		/// Finds the next node after node inside bound that matches. Nodes for which skip is true
		/// are neither matched nor entered; nodes for which bottom is true may match but are not
		/// entered. On failure node is null.
		/// </summary>
		protected static bool FindNextMatchingNodeEx(ref OpenXmlElement node, OpenXmlElement bound, Func<OpenXmlElement, bool> match,
			Func<OpenXmlElement, bool> skip = null, Func<OpenXmlElement, bool> bottom = null)
		{
			OpenXmlElement cur = node;
			Func<OpenXmlElement, bool> noDescend = x => (skip != null && skip(x)) || (bottom != null && bottom(x));
			while (FindDepthFirstNextNode(ref cur, bound, noDescend))
			{
				if (skip != null && skip(cur))
					continue;
				if (match(cur))
				{
					node = cur;
					return true;
				}
			}
			node = null;
			return false;
		}

		/// <summary>
		/// The first node under root, root itself excluded, that matches.
		/// </summary>
		protected static OpenXmlElement FindFirstMatchingNodeEx(OpenXmlElement root, Func<OpenXmlElement, bool> match, Func<OpenXmlElement, bool> skip)
		{
			OpenXmlElement node = root;
			return FindNextMatchingNodeEx(ref node, root, match, skip) ? node : null;
		}

		/// <summary>
		/// Finds the node before node in document order, staying inside bound, that matches.
		/// </summary>
		protected static bool FindPrevMatchingNode(ref OpenXmlElement node, OpenXmlElement bound, Func<OpenXmlElement, bool> match)
		{
			OpenXmlElement cur = node;
			while (cur != null && cur != bound)
			{
				OpenXmlElement prev = cur.PreviousSibling();
				if (prev != null)
				{
					while (prev.LastChild != null)
						prev = prev.LastChild;
					cur = prev;
				}
				else
				{
					cur = cur.Parent;
					if (cur == bound)
						break;
				}
				if (cur != null && match(cur))
				{
					node = cur;
					return true;
				}
			}
			node = null;
			return false;
		}

		protected static bool FindFirstLeaf(OpenXmlElement root, out OpenXmlElement leaf)
		{
			leaf = root;
			if (root == null)
				return false;
			while (leaf.FirstChild != null)
				leaf = leaf.FirstChild;
			return true;
		}

		protected static bool FindNextLeaf(ref OpenXmlElement leaf)
		{
			return DocxUtil.FindNextLeaf(ref leaf);
		}

		protected bool FindLastInsPos(DocxFormProcMkr mkr)
		{
			return DocxUtil.FindLastInsPos(mkr, mkr.TopLevel.GetBoundingNode());
		}

		/// <summary>
		/// Moves a position that sits on an element with children to the first leaf under it.
		/// </summary>
		protected void FindLeafPos(DocxFormProcMkr mkr)
		{
			MarkerLevel lvl = mkr.TopLevel;
			if (!lvl.AtNodeStart || lvl.Node == null || IsBottomFieldElement(lvl.Node))
				return;
			OpenXmlElement leaf;
			if (FindFirstLeaf(lvl.Node, out leaf) && leaf != lvl.Node)
			{
				lvl.Node = leaf;
				lvl.AtNodeStart = true;
			}
		}

		protected static int GetTreeTextLen(OpenXmlElement root)
		{
			int len = 0;
			foreach (Text t in root.Descendants<Text>())
				len += t.Text.Length;
			if (root is Text)
				len += ((Text)root).Text.Length;
			return len;
		}

		#endregion

		#region Node kinds

		internal static bool IsChildPropOfParent(OpenXmlElement node)
		{
			return DocxUtil.IsChildPropOfParent(node) || node is SectionProperties;
		}

		/// <summary>
		/// Markers that may open in one paragraph and close in another: bookmarks, comment ranges,
		/// permissions and tracked-move ranges.
		/// </summary>
		protected static bool IsCrossStructureNode(OpenXmlElement node)
		{
			return node is BookmarkStart || node is BookmarkEnd ||
				node is CommentRangeStart || node is CommentRangeEnd ||
				node is PermStart || node is PermEnd ||
				node is MoveFromRangeStart || node is MoveFromRangeEnd ||
				node is MoveToRangeStart || node is MoveToRangeEnd ||
				node is ProofError;
		}

		/// <summary>
		/// True for a content control that holds an HD 12 field: its tag is a field tag and its
		/// placeholder names the building block with the field text.
		/// </summary>
		public static bool IsHDField(OpenXmlElement node)
		{
			SdtElement sdt = node as SdtElement;
			Utility.FieldTag tag;
			return GetDocPartReference(sdt) != null && Utility.FieldTag.TryParse(sdt.SdtProperties.GetFirstChild<Tag>()?.Val?.Value, out tag);
		}

		protected static bool IsBottomFieldElement(OpenXmlElement node)
		{
			return IsHDField(node);
		}

		protected static DocPartReference GetDocPartReference(SdtElement sdt)
		{
			return sdt?.SdtProperties?.GetFirstChild<SdtPlaceholder>()?.GetFirstChild<DocPartReference>();
		}

		/// <summary>
		/// Entity content is what a reader sees: text, tabs, breaks, pictures, symbols, notes
		/// and fields.
		/// </summary>
		internal static bool ContainsEntityContent(OpenXmlElement node)
		{
			if (node == null)
				return false;
			if (IsEntity(node))
				return true;
			return node.Descendants().Any(IsEntity);
		}

		private static bool IsEntity(OpenXmlElement x)
		{
			return (x is Text && ((Text)x).Text.Length > 0) || x is TabChar || x is Break || x is Drawing || x is Picture ||
				x is SymbolChar || x is FootnoteReference || x is EndnoteReference || x is NoBreakHyphen || x is EmbeddedObject ||
				IsHDField(x);
		}

		protected static bool IsParaLevelSiblingEntity(OpenXmlElement node)
		{
			return node is Paragraph || node is Table || node is SdtBlock;
		}

		/// <summary>
		/// The paragraph-level element (paragraph, table, block control) that holds node.
		/// </summary>
		protected static OpenXmlElement GetParaLevelSiblingEntity(OpenXmlElement node)
		{
			for (OpenXmlElement n = node; n != null; n = n.Parent)
				if (IsParaLevelSiblingEntity(n))
					return n;
			return null;
		}

		protected static Paragraph GetParaNode(OpenXmlElement node)
		{
			for (OpenXmlElement n = node; n != null; n = n.Parent)
				if (n is Paragraph)
					return (Paragraph)n;
			return null;
		}

		protected static bool GetParaNode(DocxFormProcMkr mkr, out Paragraph para)
		{
			para = GetPara(mkr);
			return para != null;
		}

		protected static bool IsEmptyPara(Paragraph para)
		{
			return para != null && !ContainsEntityContent(para);
		}

		protected static bool InEmptyPara(DocxFormProcMkr mkr)
		{
			return IsEmptyPara(GetPara(mkr));
		}

		internal static void DuplicateProperties(OpenXmlElement src, OpenXmlElement dst)
		{
			if (src is Run && dst is Run)
			{
				RunProperties rp = ((Run)src).RunProperties;
				if (rp != null)
					((Run)dst).RunProperties = (RunProperties)rp.CloneNode(true);
			}
			else if (src is Paragraph && dst is Paragraph)
			{
				ParagraphProperties pp = ((Paragraph)src).ParagraphProperties;
				if (pp != null)
					((Paragraph)dst).ParagraphProperties = (ParagraphProperties)pp.CloneNode(true);
			}
		}

		/// <summary>
		/// The section properties that govern node: those in its paragraph's properties, or the
		/// first following ones, or the body's own.
		/// </summary>
		protected bool FindSectionProps(OpenXmlElement node, out SectionProperties sectPr)
		{
			sectPr = null;
			for (OpenXmlElement n = GetParaLevelSiblingEntity(node) ?? node; n != null; n = n.NextSibling())
			{
				if (n is SectionProperties)
				{
					sectPr = (SectionProperties)n;
					return true;
				}
				SectionProperties p = (n as Paragraph)?.ParagraphProperties?.SectionProperties;
				if (p != null)
				{
					sectPr = p;
					return true;
				}
			}
			sectPr = Doc?.MainDocumentPart?.Document?.Body?.GetFirstChild<SectionProperties>();
			return sectPr != null;
		}

		#endregion

		#region Paragraph and table position

		internal static Paragraph GetPara(DocxFormProcMkr mkr)
		{
			return GetParaNode(mkr.TopLevel.Node);
		}

		internal static TableRow GetRow(DocxFormProcMkr mkr)
		{
			return mkr.TopLevel.Node?.Ancestors<TableRow>().FirstOrDefault() ?? mkr.TopLevel.Node as TableRow;
		}

		internal static Table GetTable(DocxFormProcMkr mkr)
		{
			return mkr.TopLevel.Node?.Ancestors<Table>().FirstOrDefault() ?? mkr.TopLevel.Node as Table;
		}

		internal static bool InTable(DocxFormProcMkr mkr)
		{
			return GetTable(mkr) != null;
		}

		internal static bool InFirstTableRow(DocxFormProcMkr mkr)
		{
			TableRow row = GetRow(mkr);
			return row != null && row.PreviousSibling<TableRow>() == null;
		}

		internal static bool InFirstTableColumn(DocxFormProcMkr mkr)
		{
			TableCell cell = mkr.TopLevel.Node?.Ancestors<TableCell>().FirstOrDefault() ?? mkr.TopLevel.Node as TableCell;
			return cell != null && cell.PreviousSibling<TableCell>() == null;
		}

		/// <summary>
		/// True when the position is at the start of the paragraph right after the table.
		/// </summary>
		internal static bool FollowsTable(DocxFormProcMkr mkr, Table table)
		{
			Paragraph para = GetPara(mkr);
			return para != null && table != null && para.PreviousSibling() == table && AtStartPara(mkr);
		}

		/// <summary>
		/// True when nothing a reader sees stands between the start of the paragraph and the
		/// position.
		/// </summary>
		internal static bool AtStartPara(DocxFormProcMkr mkr)
		{
			MarkerLevel lvl = mkr.TopLevel;
			Paragraph para = GetParaNode(lvl.Node);
			if (para == null)
				return false;
			if (lvl.Node == para)
				return lvl.AtNodeStart || !ContainsEntityContent(para);
			TextMarkerLevel tl = lvl as TextMarkerLevel;
			if (lvl.Node is Text && tl != null && tl.TxtOffset > 0)
				return false;
			if (!lvl.AtNodeStart && ContainsEntityContent(lvl.Node))
				return false;
			for (OpenXmlElement n = lvl.Node; n != para; n = n.Parent)
				for (OpenXmlElement s = n.PreviousSibling(); s != null; s = s.PreviousSibling())
					if (ContainsEntityContent(s))
						return false;
			return true;
		}

		protected static bool ParaContainsEntityContentBeforePos(Paragraph para, DocxFormProcMkr mkr)
		{
			return para != null && !AtStartPara(mkr);
		}

		protected static bool ParaHasEntityContentAfter(DocxFormProcMkr mkr, Paragraph para)
		{
			MarkerLevel lvl = mkr.TopLevel;
			if (para == null)
				return false;
			if (lvl.Node == para)
				return lvl.AtNodeStart && ContainsEntityContent(para);
			TextMarkerLevel tl = lvl as TextMarkerLevel;
			if (lvl.Node is Text && tl != null && tl.TxtOffset < ((Text)lvl.Node).Text.Length)
				return true;
			if (lvl.AtNodeStart && !(lvl.Node is Text) && ContainsEntityContent(lvl.Node))
				return true;
			for (OpenXmlElement n = lvl.Node; n != null && n != para; n = n.Parent)
				for (OpenXmlElement s = n.NextSibling(); s != null; s = s.NextSibling())
					if (ContainsEntityContent(s))
						return true;
			return false;
		}

		/// <summary>
		/// True when only the paragraph mark follows the current position in its paragraph.
		/// </summary>
		public bool AtEop()
		{
			Paragraph para = GetPara(m_curPos);
			return para != null && !ParaHasEntityContentAfter(m_curPos, para);
		}

		/// <summary>
		/// Moves the marker to the end of the text of the current table row (before the first
		/// paragraph mark of its last cell is passed), for inserting there.
		/// </summary>
		protected bool GetEndOfRowInsPos11(DocxFormProcMkr mkr)
		{
			TableRow row = GetRow(mkr);
			if (row == null)
			{
				SetError("The current position is not in a table row.");
				return false;
			}
			TableCell cell = row.Elements<TableCell>().LastOrDefault();
			Paragraph para = cell?.Elements<Paragraph>().LastOrDefault();
			if (para == null)
			{
				SetError("The last cell of the row holds no paragraph.");
				return false;
			}
			TextMarkerLevel tl = (TextMarkerLevel)mkr.TopLevel;
			OpenXmlElement last = para.Descendants<Text>().LastOrDefault();
			if (last != null)
			{
				tl.Node = last;
				tl.SetTxtOffset(TextBefore(last, tl.GetBoundingNode()), ((Text)last).Text.Length, false);
			}
			else
			{
				tl.Node = para;
				tl.SetTxtOffset(TextBefore(para, tl.GetBoundingNode()), 0, true);
			}
			return true;
		}

		/// <summary>
		/// The number of text characters (fields counted by their text) before node in root.
		/// </summary>
		protected static int TextBefore(OpenXmlElement node, OpenXmlElement root)
		{
			int sum = 0;
			OpenXmlElement cur = root;
			while (FindDepthFirstNextNode(ref cur, root, IsHDField) && cur != node)
			{
				if (cur is Text)
					sum += ((Text)cur).Text.Length;
				else if (IsHDField(cur))
					sum += cur.InnerText.Length;
			}
			return sum;
		}

		#endregion

		#region Reading codes

		private static bool NoDescend(OpenXmlElement node)
		{
			return IsChildPropOfParent(node) || IsHDField(node) || node is Drawing || node is Picture || node is EmbeddedObject
				|| node is FieldCode || node is DeletedText;
		}

		/// <summary>
		/// Steps from the end of the level's node to the next node: its next sibling, or else the
		/// end of its parent. Returns true when that parent is a paragraph, whose mark is then
		/// passed.
		/// </summary>
		private static bool StepOut(TextMarkerLevel tl)
		{
			OpenXmlElement node = tl.Node;
			tl.MovePastStart();
			if (tl.AtBoundingNode(node) || node.Parent == null)
			{
				tl.Node = tl.GetBoundingNode();
				tl.AtNodeStart = false;
				return false;
			}
			OpenXmlElement sib = node.NextSibling();
			if (sib != null)
			{
				tl.Node = sib;
				tl.AtNodeStart = true;
				return false;
			}
			tl.Node = node.Parent;
			tl.AtNodeStart = false;
			return node.Parent is Paragraph;
		}

		protected DocxCode FindNextCodeEx(DocxFormProcMkr mkr, out char ch)
		{
			bool inField;
			return FindNextCode(ref mkr, out ch, out inField);
		}

		/// <summary>
		/// Reads the next code after the marker and moves the marker past it: a character of text
		/// (tabs and breaks included), the begin or end of an HD 12 field, a paragraph mark, or
		/// the end of the document. References to notes and comments are entered.
		/// </summary>
		protected DocxCode FindNextCode(ref DocxFormProcMkr mkr, out char ch, out bool inField)
		{
			ch = '\0';
			inField = false;
			while (true)
			{
				MarkerLevel lvl = mkr.TopLevel;
				TextMarkerLevel tl = lvl as TextMarkerLevel;
				if (tl == null)
				{
					if (mkr.LevelCount <= 1)
						return DocxCode.EndOfFileCode;
					mkr.PopLevel();
					continue;
				}
				if (tl.AtEnd)
				{
					if (mkr.LevelCount <= 1)
						return DocxCode.EndOfFileCode;
					mkr.PopLevel();
					continue;
				}
				OpenXmlElement node = tl.Node;
				if (node is Text)
				{
					string s = ((Text)node).Text;
					int off = tl.AtNodeStart ? 0 : tl.TxtOffset;
					if (off < s.Length)
					{
						if (off == 0)
							OnVisitTextNode((Text)node);
						s = ((Text)tl.Node).Text;
						ch = s[off];
						tl.TxtOffset = off + 1;
						tl.AtNodeStart = false;
						tl.MovePastStart();
						return DocxCode.TextCharCode;
					}
					tl.NodeTxtOffset += s.Length;
					tl.TxtOffset = 0;
					tl.AtNodeStart = false;
					if (StepOut(tl))
						return DocxCode.ParagraphMarkCode;
					continue;
				}
				if (UseHD12Fields && IsHDField(node))
				{
					if (tl.AtNodeStart)
					{
						tl.SetPosToNodeEnd();
						tl.MovePastStart();
						inField = true;
						return DocxCode.BeginHdFieldCode;
					}
					StepOut(tl);
					return DocxCode.EndHdFieldCode;
				}
				if (tl.AtNodeStart)
				{
					if (node is TabChar || node is Break || node is CarriageReturn || node is NoBreakHyphen)
					{
						ch = node is TabChar ? '\t' : node is NoBreakHyphen ? '\u2011' : '\v';
						tl.SetPosToNodeEnd();
						tl.MovePastStart();
						return DocxCode.TextCharCode;
					}
					bool entered = false;
					if (node is FootnoteReference || node is EndnoteReference || node is CommentReference)
					{
						tl.SetPosToNodeEnd();
						tl.MovePastStart();
						if (node is FootnoteReference)
							entered = ParseFootnote(mkr, (FootnoteReference)node);
						else if (node is EndnoteReference)
							entered = ParseEndnote(mkr, (EndnoteReference)node);
						else
							entered = ParseComment(mkr, (CommentReference)node);
						if (entered && mkr.TopLevel != tl)
						{
							// The new level starts on its note; walk into it.
							mkr.TopLevel.AtNodeStart = true;
						}
						continue;
					}
					if (node.FirstChild != null && !NoDescend(node))
					{
						tl.MovePastStart();
						tl.Node = node.FirstChild;
						tl.AtNodeStart = true;
						continue;
					}
					tl.AtNodeStart = false;
					tl.MovePastStart();
					if (node is Paragraph)
						return DocxCode.ParagraphMarkCode;
					continue;
				}
				if (StepOut(tl))
					return DocxCode.ParagraphMarkCode;
			}
		}

		/// <summary>
		/// The next code without moving the marker.
		/// </summary>
		protected DocxCode GetCurCode(DocxFormProcMkr mkr, out char ch, out bool inField)
		{
			DocxFormProcMkr tmp = new DocxFormProcMkr(mkr);
			return FindNextCode(ref tmp, out ch, out inField);
		}

		/// <summary>
		/// Reads the code before the marker and moves the marker in front of it. The walk starts
		/// again from the start of the marker's level, so the text offsets stay exact.
		/// </summary>
		protected DocxCode FindPrevCode(ref DocxFormProcMkr mkr, out char ch)
		{
			ch = '\0';
			DocxFormProcMkr tmp = new DocxFormProcMkr(mkr);
			while (tmp.LevelCount > 1)
				tmp.PopLevel();
			tmp.TopLevel.SetPosToStart();
			// The answer is the last code that ends at or before the marker.
			DocxCode lastCode = DocxCode.EndOfFileCode;
			DocxFormProcMkr lastPrev = null;
			while (true)
			{
				DocxFormProcMkr prev = new DocxFormProcMkr(tmp);
				char c;
				bool inField;
				DocxCode code = FindNextCode(ref tmp, out c, out inField);
				if (code == DocxCode.EndOfFileCode || DocxFormProcMkr.CompareTo(tmp, mkr) > 0)
					break;
				lastCode = code;
				lastPrev = prev;
				ch = c;
			}
			if (lastPrev == null)
			{
				ch = '\0';
				return DocxCode.EndOfFileCode;
			}
			mkr.Duplicate(lastPrev);
			return lastCode;
		}

		/// <summary>
		/// Steps past the character under the marker and returns the one it then stands on;
		/// false at the end. ch is '\r' for a paragraph mark and '\0' for field boundaries.
		/// </summary>
		protected bool ReadNextChar(ref DocxFormProcMkr mkr, out char ch)
		{
			bool inField;
			ch = '\0';
			if (FindNextCode(ref mkr, out ch, out inField) == DocxCode.EndOfFileCode)
				return false;
			DocxCode code = GetCurCode(mkr, out ch, out inField);
			if (code == DocxCode.ParagraphMarkCode)
				ch = '\r';
			return code != DocxCode.EndOfFileCode;
		}

		/// <summary>
		/// The first node of a paragraph that holds a code (text, field or paragraph mark).
		/// </summary>
		internal static OpenXmlElement FindFirstCodeNode12Ex(OpenXmlElement para)
		{
			return FindFirstMatchingNodeEx(para, x => (x is Text && ((Text)x).Text.Length > 0) || IsHDField(x) || x is TabChar || x is Break, NoDescend);
		}

		internal static OpenXmlElement FindFirstCodeNode11Ex(OpenXmlElement para)
		{
			return FindFirstMatchingNodeEx(para, x => (x is Text && ((Text)x).Text.Length > 0) || x is TabChar || x is Break, NoDescend);
		}

		#endregion

		#region Fields

		/// <summary>
		/// Searches from the marker for the next HD 12 field; the marker is left at its start.
		/// A destination boundary (entering or leaving a note or comment, or leaving
		/// fi._boundingNode) ends the search when boundaries are asked for.
		/// </summary>
		protected bool FindNextFieldItem12(DocxFormProcMkr mkr, bool skipCurField, ref FindFieldInfo fi, out FieldItemType type)
		{
			type = FieldItemType.None;
			fi._boundaryType = BoundaryType.NoBoundary;
			if (skipCurField && mkr.TopLevel.AtNodeStart && IsHDField(mkr.TopLevel.Node))
			{
				((TextMarkerLevel)mkr.TopLevel).SetPosToNodeEnd();
				mkr.TopLevel.MovePastStart();
			}
			while (true)
			{
				MarkerLevel top = mkr.TopLevel;
				if (top.AtNodeStart && IsHDField(top.Node))
				{
					type = FieldItemType.Field;
					fi._boundaryType = BoundaryType.FieldBoundary;
					return true;
				}
				if (fi._boundingNode != null && top.Node != fi._boundingNode && !top.Node.Ancestors().Contains(fi._boundingNode))
				{
					type = FieldItemType.Boundary;
					fi._boundaryType = BoundaryType.DestEnd;
					return true;
				}
				int depth = mkr.LevelCount;
				DocxFormProcMkr before = new DocxFormProcMkr(mkr);
				char ch;
				bool inField;
				DocxCode code = FindNextCode(ref mkr, out ch, out inField);
				if (code == DocxCode.EndOfFileCode)
				{
					if (fi._findBoundaries && depth > 1)
					{
						type = FieldItemType.Boundary;
						fi._boundaryType = BoundaryType.DestEnd;
						return true;
					}
					return false;
				}
				if (code == DocxCode.BeginHdFieldCode)
				{
					TextMarkerLevel tl = (TextMarkerLevel)mkr.TopLevel;
					tl.NodeTxtOffset -= tl.Node.InnerText.Length;
					tl.AtNodeStart = true;
					type = FieldItemType.Field;
					fi._boundaryType = BoundaryType.FieldBoundary;
					return true;
				}
				if (code == DocxCode.TextCharCode && fi._processText != null && before.TopLevel.Node is Text && mkr.TopLevel.Node == before.TopLevel.Node && ((TextMarkerLevel)mkr.TopLevel).TxtOffset == 1)
					fi._processText(before, ((Text)before.TopLevel.Node).Text.Length);
				if (mkr.LevelCount > depth)
				{
					if (fi._curDestOnly)
					{
						mkr.PopLevel();
						continue;
					}
					if (fi._findBoundaries)
					{
						type = FieldItemType.Boundary;
						fi._boundaryType = BoundaryType.DestStart;
						return true;
					}
				}
				else if (mkr.LevelCount < depth && fi._findBoundaries)
				{
					type = FieldItemType.Boundary;
					fi._boundaryType = BoundaryType.DestEnd;
					return true;
				}
			}
		}

		public bool GetNextField12()
		{
			try
			{
				if (Doc == null)
					return false;
				FindFieldInfo fi = new FindFieldInfo();
				FieldItemType type = FieldItemType.None;
				bool skip = m_bAtField;
				bool found = true;
				while (found && type != FieldItemType.Field)
				{
					found = FindNextFieldItem12(m_curPos, skip, ref fi, out type);
					skip = false;
				}
				m_bAtField = found && type == FieldItemType.Field;
				m_mkrRepository.UpdateMarkerPos(m_curPos);
				return m_bAtField;
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		public bool GetFieldText12(out string txt)
		{
			txt = "";
			if (!m_bAtField && !(m_curPos.TopLevel.AtNodeStart && IsHDField(m_curPos.TopLevel.Node)))
				return false;
			return GetFieldText(m_curPos.TopLevel.Node as SdtElement, out txt);
		}

		/// <summary>
		/// The text of an HD 12 field, held by its placeholder building block.
		/// </summary>
		public bool GetFieldText(SdtElement sdt, out string txt)
		{
			txt = "";
			DocPartReference r = GetDocPartReference(sdt);
			if (r == null || r.Val == null)
				return false;
			if (!m_fieldPlaceholders.TryGetValue(r.Val.Value, out txt))
				txt = sdt.InnerText;
			return true;
		}

		public bool DeleteField12()
		{
			try
			{
				SdtElement sdt = m_curPos.TopLevel.Node as SdtElement;
				if (sdt == null || !IsHDField(sdt) || !m_curPos.TopLevel.AtNodeStart)
					return false;
				RemoveNodeAt(m_curPos, sdt);
				m_bAtField = false;
				m_mkrRepository.UpdateMarkerPos(m_curPos);
				return true;
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Finds the next chevron-delimited field and leaves the marker on its '«'. A doubled '«'
		/// (when asked for) leaves it on the first of the pair and sets _foundEscapedChevron.
		/// With _skipCurChevron a '«' under the marker is passed over.
		/// </summary>
		protected bool FindNextField11(DocxFormProcMkr mkr, ref FindFieldInfo fi)
		{
			fi._foundEscapedChevron = false;
			fi._boundaryType = BoundaryType.NoBoundary;
			bool skip = fi._skipCurChevron;
			fi._skipCurChevron = false;
			while (true)
			{
				if (fi._boundingNode != null && mkr.TopLevel.Node != fi._boundingNode && !mkr.TopLevel.Node.Ancestors().Contains(fi._boundingNode))
				{
					fi._boundaryType = BoundaryType.DestEnd;
					return false;
				}
				int depth = mkr.LevelCount;
				DocxFormProcMkr before = new DocxFormProcMkr(mkr);
				char ch;
				bool inField;
				DocxCode code = FindNextCode(ref mkr, out ch, out inField);
				if (code == DocxCode.EndOfFileCode)
					return false;
				if (mkr.LevelCount != depth && fi._findBoundaries)
				{
					if (mkr.LevelCount > depth && fi._curDestOnly)
					{
						mkr.PopLevel();
						continue;
					}
					fi._boundaryType = mkr.LevelCount > depth ? BoundaryType.DestStart : BoundaryType.DestEnd;
					return true;
				}
				if (code != DocxCode.TextCharCode)
				{
					skip = false;
					continue;
				}
				if (fi._processText != null && before.TopLevel.Node is Text && ((TextMarkerLevel)mkr.TopLevel).TxtOffset == 1)
					fi._processText(before, ((Text)before.TopLevel.Node).Text.Length);
				if (ch != '\u00AB')
				{
					skip = false;
					continue;
				}
				if (skip)
				{
					skip = false;
					continue;
				}
				char next;
				bool nextInField;
				if (GetCurCode(mkr, out next, out nextInField) == DocxCode.TextCharCode && next == '\u00AB')
				{
					if (fi._findEscapedChevrons)
					{
						BackUpOneChar(mkr, before);
						fi._foundEscapedChevron = true;
						return true;
					}
					FindNextCode(ref mkr, out next, out nextInField);
					continue;
				}
				BackUpOneChar(mkr, before);
				fi._boundaryType = BoundaryType.FieldBoundary;
				return true;
			}
		}

		/// <summary>
		/// Puts the marker back on the character it has just read, in that character's text.
		/// </summary>
		private static void BackUpOneChar(DocxFormProcMkr mkr, DocxFormProcMkr before)
		{
			TextMarkerLevel tl = mkr.TopLevel as TextMarkerLevel;
			if (tl != null && tl.Node is Text && !tl.AtNodeStart && tl.TxtOffset > 0)
				tl.SetTxtOffset(tl.NodeTxtOffset, tl.TxtOffset - 1, true);
			else
				mkr.Duplicate(before);
		}

		/// <summary>
		/// Finds the next chevron field inside node, passing over the field the marker is on.
		/// </summary>
		protected bool FindNextFieldEx11(ref DocxFormProcMkr mkr, bool bAtField, OpenXmlElement node)
		{
			FindFieldInfo fi = new FindFieldInfo { _skipCurChevron = bAtField, _findBoundaries = true, _boundingNode = node };
			DocxFormProcMkr tmp = new DocxFormProcMkr(mkr);
			if (FindNextField11(tmp, ref fi) && fi._boundaryType == BoundaryType.FieldBoundary)
			{
				mkr.Duplicate(tmp);
				return true;
			}
			return false;
		}

		public virtual bool GetNextField11()
		{
			try
			{
				if (Doc == null)
					return false;
				FindFieldInfo fi = new FindFieldInfo { _skipCurChevron = m_bAtField };
				DocxFormProcMkr tmp = new DocxFormProcMkr(m_curPos);
				m_bAtField = FindNextField11(tmp, ref fi) && fi._boundaryType == BoundaryType.FieldBoundary;
				if (m_bAtField)
					m_curPos.Duplicate(tmp);
				m_mkrRepository.UpdateMarkerPos(m_curPos);
				return m_bAtField;
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// The text between the '«' under the marker and the closing '»'.
		/// </summary>
		public bool GetFieldText11(out string txt)
		{
			txt = "";
			DocxFormProcMkr tmp = new DocxFormProcMkr(m_curPos);
			StringBuilder sb = new StringBuilder();
			char ch;
			bool inField;
			if (GetCurCode(tmp, out ch, out inField) == DocxCode.TextCharCode && ch == '\u00AB')
				FindNextCode(ref tmp, out ch, out inField);
			DocxCode code;
			while ((code = FindNextCode(ref tmp, out ch, out inField)) != DocxCode.EndOfFileCode)
			{
				if (code == DocxCode.TextCharCode && ch == '\u00BB')
				{
					txt = sb.ToString();
					return true;
				}
				sb.Append(code == DocxCode.ParagraphMarkCode ? '\r' : ch);
			}
			SetError("The field has no closing chevron.");
			return false;
		}

		/// <summary>
		/// Moves the marker past the '»' that closes the field it is in.
		/// </summary>
		protected bool MoveToFieldEnd11(DocxFormProcMkr mkr)
		{
			char ch;
			bool inField;
			DocxCode code;
			while ((code = FindNextCode(ref mkr, out ch, out inField)) != DocxCode.EndOfFileCode)
				if (code == DocxCode.TextCharCode && ch == '\u00BB')
					return true;
			return false;
		}

		protected bool MoveToFieldEnd11()
		{
			bool b = MoveToFieldEnd11(m_curPos);
			m_bAtField = false;
			m_mkrRepository.UpdateMarkerPos(m_curPos);
			return b;
		}

		/// <summary>
		/// Deletes the chevron field under the marker, from its '«' through its '»'.
		/// </summary>
		public bool DeleteField11()
		{
			try
			{
				DocxFormProcMkr start = new DocxFormProcMkr(m_curPos);
				DocxFormProcMkr end = new DocxFormProcMkr(m_curPos);
				if (!MoveToFieldEnd11(end))
				{
					SetError("The field has no closing chevron.");
					return false;
				}
				m_curPos.Duplicate(start);
				bool b = Delete(ref m_curPos, ref end);
				m_bAtField = false;
				m_mkrRepository.UpdateMarkerPos(m_curPos);
				return b;
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		#endregion

		#region Editing

		/// <summary>
		/// Inserts text at the marker (the current position when none is given) and moves the
		/// marker past it. With a font name the text goes into a run of its own in that font.
		/// </summary>
		public bool Insert(string txt, bool insBefEop, string fontName, DocxFormProcMkr pos = null)
		{
			try
			{
				if (pos == null)
					pos = m_curPos;
				if (string.IsNullOrEmpty(txt))
					return true;
				TextMarkerLevel tl = pos.TopLevel as TextMarkerLevel;
				if (tl == null)
				{
					SetError("Text can't be inserted here.");
					return false;
				}
				if (insBefEop && tl.Node is Paragraph && !tl.AtNodeStart)
				{
					Paragraph para = (Paragraph)tl.Node;
					OpenXmlElement last = para.LastChild;
					if (last != null && !IsChildPropOfParent(last))
					{
						tl.Node = last;
						tl.NodeTxtOffset -= GetTreeTextLen(last);
						tl.SetPosToNodeEnd();
					}
				}
				if (fontName != null)
				{
					Run run = new Run(new RunProperties(new RunFonts { Ascii = fontName, HighAnsi = fontName, ComplexScript = fontName }),
						new Text(txt) { Space = SpaceProcessingModeValues.Preserve });
					if (!InsertAtRunLevel(pos, run))
						return false;
					m_mkrRepository.InsertionUpdate(pos, txt.Length, false);
					tl = (TextMarkerLevel)pos.TopLevel;
					tl.NodeTxtOffset += txt.Length;
					return true;
				}
				DocxUtil.CreateInsertPos(pos);
				tl = (TextMarkerLevel)pos.TopLevel;
				Text t = tl.Node as Text;
				if (t == null)
				{
					SetError("No text position could be made here.");
					return false;
				}
				int off = tl.AtNodeStart ? 0 : tl.TxtOffset;
				t.Text = t.Text.Insert(off, txt);
				t.Space = SpaceProcessingModeValues.Preserve;
				m_mkrRepository.InsertionUpdate(pos, txt.Length, false);
				tl.TxtOffset = off + txt.Length;
				tl.AtNodeStart = false;
				tl.MovePastStart();
				return true;
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		public bool Insert(string txt)
		{
			return Insert(txt, false, null);
		}

		/// <summary>
		/// Splits the parents of the marker's node up to and including root, so the marker ends
		/// up between two copies of root. splitElm is the right-hand copy.
		/// </summary>
		protected void SplitAt(DocxFormProcMkr mkr, OpenXmlElement root)
		{
			OpenXmlElement right;
			SplitAt(mkr, root, out right);
		}

		protected void SplitAt(DocxFormProcMkr mkr, OpenXmlElement root, out OpenXmlElement splitElm)
		{
			splitElm = null;
			TextMarkerLevel tl = (TextMarkerLevel)mkr.TopLevel;
			OpenXmlElement node = tl.Node;
			OpenXmlElement firstRight;
			// The first node on the right-hand side of the split.
			if (node is Text && !tl.AtNodeStart && tl.TxtOffset > 0)
			{
				Text t = (Text)node;
				if (tl.TxtOffset < t.Text.Length)
				{
					Text rightText = (Text)t.CloneNode(false);
					rightText.Text = t.Text.Substring(tl.TxtOffset);
					rightText.Space = SpaceProcessingModeValues.Preserve;
					t.Text = t.Text.Substring(0, tl.TxtOffset);
					t.Space = SpaceProcessingModeValues.Preserve;
					t.InsertAfterSelf(rightText);
					m_mkrRepository.SplitUpdate(mkr, rightText);
					firstRight = rightText;
				}
				else
					firstRight = t.NextSibling();
			}
			else if (tl.AtNodeStart)
				firstRight = node;
			else
				firstRight = node.NextSibling();

			OpenXmlElement child = firstRight;
			OpenXmlElement parent = firstRight != null ? firstRight.Parent : node.Parent;
			if (firstRight == null)
				child = null;
			// A body is never split: with the body as root, the split stops at its child.
			while (parent != null && !(parent is Body))
			{
				OpenXmlElement rightParent = parent.CloneNode(false);
				DuplicateProperties(parent, rightParent);
				OpenXmlElement c = child;
				while (c != null)
				{
					OpenXmlElement next = c.NextSibling();
					c.Remove();
					rightParent.AppendChild(c);
					c = next;
				}
				parent.InsertAfterSelf(rightParent);
				splitElm = rightParent;
				if (parent == root)
					break;
				child = rightParent;
				parent = parent.Parent;
			}
			if (splitElm != null)
			{
				tl.Node = splitElm;
				tl.SetTxtOffset(tl.NodeTxtOffset + (tl.Node is Text ? 0 : tl.TxtOffset), 0, true);
				tl.AtNodeStart = true;
			}
		}

		/// <summary>
		/// Inserts an element among the runs' children (break, tab, hyphen) at the marker, and
		/// leaves the marker after it.
		/// </summary>
		protected bool InsertAtTextLevel(DocxFormProcMkr mkr, OpenXmlElement element)
		{
			DocxUtil.CreateInsertPos(mkr);
			TextMarkerLevel tl = (TextMarkerLevel)mkr.TopLevel;
			Text t = tl.Node as Text;
			if (t == null || !(t.Parent is Run))
			{
				SetError("The element can't be inserted here.");
				return false;
			}
			if (!tl.AtNodeStart && tl.TxtOffset > 0 && tl.TxtOffset < t.Text.Length)
			{
				SplitAt(mkr, t.Parent);
				Run right = (Run)tl.Node;
				right.InsertAt(element, right.RunProperties != null ? 1 : 0);
			}
			else if (!tl.AtNodeStart && tl.TxtOffset > 0)
				t.InsertAfterSelf(element);
			else
				t.InsertBeforeSelf(element);
			tl.Node = element;
			tl.SetPosToNodeEnd();
			tl.MovePastStart();
			return true;
		}

		/// <summary>
		/// Inserts an element beside the runs of a paragraph (bookmarks, fields) at the marker.
		/// </summary>
		protected bool InsertAtRunLevel(DocxFormProcMkr mkr, OpenXmlElement element)
		{
			TextMarkerLevel tl = (TextMarkerLevel)mkr.TopLevel;
			OpenXmlElement node = tl.Node;
			if (node is Paragraph)
			{
				Paragraph para = (Paragraph)node;
				if (tl.AtNodeStart)
				{
					if (para.ParagraphProperties != null)
						para.ParagraphProperties.InsertAfterSelf(element);
					else
						para.PrependChild(element);
				}
				else
					para.AppendChild(element);
			}
			else
			{
				Paragraph para = GetParaNode(node);
				if (para == null)
				{
					SetError("The element can't be inserted outside a paragraph.");
					return false;
				}
				OpenXmlElement runLevel = node;
				if (node is Text && !tl.AtNodeStart && tl.TxtOffset > 0 && tl.TxtOffset < ((Text)node).Text.Length)
				{
					SplitAt(mkr, GetRunLevelNode(node, para));
					runLevel = tl.Node;
					runLevel.InsertBeforeSelf(element);
				}
				else
				{
					runLevel = GetRunLevelNode(node, para);
					bool after = !tl.AtNodeStart && (!(node is Text) || tl.TxtOffset > 0 || ((Text)node).Text.Length == 0);
					if (after || (node != runLevel && node.PreviousSibling() != null && !IsChildPropOfParent(node.PreviousSibling())))
						runLevel.InsertAfterSelf(element);
					else
						runLevel.InsertBeforeSelf(element);
				}
			}
			tl.Node = element;
			tl.SetPosToNodeEnd();
			tl.MovePastStart();
			return true;
		}

		private static OpenXmlElement GetRunLevelNode(OpenXmlElement node, Paragraph para)
		{
			OpenXmlElement n = node;
			while (n.Parent != null && n.Parent != para)
				n = n.Parent;
			return n;
		}

		/// <summary>
		/// Inserts a paragraph mark at the current position: the paragraph is split there.
		/// </summary>
		public bool InsertEop()
		{
			try
			{
				TextMarkerLevel tl = m_curPos.TopLevel as TextMarkerLevel;
				Paragraph para = tl == null ? null : GetParaNode(tl.Node);
				if (para == null)
				{
					if (tl == null)
						return false;
					// Outside any paragraph (at the end of the body): add one.
					Paragraph p = new Paragraph();
					OpenXmlElement bound = tl.GetBoundingNode();
					OpenXmlElement body = bound is Document ? (OpenXmlElement)((Document)bound).Body : bound;
					SectionProperties sp = body.GetFirstChild<SectionProperties>();
					if (sp != null)
						sp.InsertBeforeSelf(p);
					else
						body.AppendChild(p);
					tl.Node = p;
					tl.AtNodeStart = false;
					tl.MovePastStart();
					return true;
				}
				if (tl.Node == para && !tl.AtNodeStart)
				{
					Paragraph p = new Paragraph();
					DuplicateProperties(para, p);
					para.InsertAfterSelf(p);
					tl.Node = p;
					tl.AtNodeStart = true;
					return true;
				}
				OpenXmlElement right;
				SplitAt(m_curPos, para, out right);
				return right != null;
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Removes a node the marker stands on and leaves the marker where the node was.
		/// </summary>
		protected void RemoveNodeAt(DocxFormProcMkr mkr, OpenXmlElement node)
		{
			MarkerLevel lvl = mkr.TopLevel;
			OpenXmlElement next = node.NextSibling();
			OpenXmlElement prev = node.PreviousSibling();
			OpenXmlElement parent = node.Parent;
			int len = node is Text ? ((Text)node).Text.Length : IsHDField(node) ? node.InnerText.Length : GetTreeTextLen(node);
			if (next != null)
				m_mkrRepository.NodeDeletionUpdate(node, next, true);
			node.Remove();
			if (lvl.Node == node || lvl.Node == null || (lvl.Node.Parent == null && lvl.Node != lvl.GetBoundingNode()))
			{
				TextMarkerLevel tl = lvl as TextMarkerLevel;
				if (next != null)
				{
					lvl.Node = next;
					lvl.AtNodeStart = true;
				}
				else if (prev != null)
				{
					lvl.Node = prev;
					if (tl != null)
						tl.NodeTxtOffset -= prev is Text ? ((Text)prev).Text.Length : GetTreeTextLen(prev);
					lvl.SetPosToNodeEnd();
				}
				else
				{
					lvl.Node = parent;
					lvl.AtNodeStart = true;
				}
				if (tl != null && lvl.AtNodeStart)
					tl.TxtOffset = 0;
			}
		}

		protected void DeleteNode(DocxFormProcMkr mkr, OpenXmlElement node)
		{
			RemoveNodeAt(mkr, node);
			m_mkrRepository.UpdateMarkerPos(mkr);
		}

		/// <summary>
		/// Deletes the next code after the marker: a character, a whole field, or a paragraph
		/// mark (the next paragraph is joined to this one).
		/// </summary>
		private bool DeleteNextCode(DocxFormProcMkr mkr)
		{
			DocxFormProcMkr probe = new DocxFormProcMkr(mkr);
			char ch;
			bool inField;
			DocxCode code = FindNextCode(ref probe, out ch, out inField);
			TextMarkerLevel pl = probe.TopLevel as TextMarkerLevel;
			switch (code)
			{
				case DocxCode.TextCharCode:
					if (pl.Node is Text)
					{
						Text t = (Text)pl.Node;
						t.Text = t.Text.Remove(pl.TxtOffset - 1, 1);
						t.Space = SpaceProcessingModeValues.Preserve;
						TextMarkerLevel ml = mkr.TopLevel as TextMarkerLevel;
						if (ml != null && ml.Node != t)
						{
							ml.Node = t;
							ml.NodeTxtOffset = pl.NodeTxtOffset;
							ml.TxtOffset = pl.TxtOffset - 1;
							ml.AtNodeStart = ml.TxtOffset == 0;
						}
					}
					else
						RemoveNodeAt(mkr, pl.Node);
					return true;
				case DocxCode.BeginHdFieldCode:
					if (mkr.TopLevel.Node != pl.Node)
					{
						mkr.TopLevel.Node = pl.Node;
						mkr.TopLevel.AtNodeStart = true;
						((TextMarkerLevel)mkr.TopLevel).NodeTxtOffset = pl.NodeTxtOffset - pl.Node.InnerText.Length;
						((TextMarkerLevel)mkr.TopLevel).TxtOffset = 0;
					}
					RemoveNodeAt(mkr, pl.Node);
					return true;
				case DocxCode.ParagraphMarkCode:
					return JoinNextParagraph(pl.Node as Paragraph, false);
				default:
					return false;
			}
		}

		/// <summary>
		/// Moves the content of the paragraph after para into para and removes it; with reverse,
		/// para's content moves to the start of the next paragraph instead, so the next
		/// paragraph's properties are kept.
		/// </summary>
		private bool JoinNextParagraph(Paragraph para, bool reverse)
		{
			Paragraph next = para?.NextSibling() as Paragraph;
			if (next == null)
				return false;
			if (!reverse)
			{
				OpenXmlElement lastLeaf = para.Descendants<Text>().LastOrDefault();
				OpenXmlElement c = next.FirstChild;
				while (c != null)
				{
					OpenXmlElement n = c.NextSibling();
					if (!(c is ParagraphProperties))
					{
						c.Remove();
						para.AppendChild(c);
					}
					c = n;
				}
				m_mkrRepository.ParagraphMergeUpdate(next, para, null, lastLeaf);
				m_mkrRepository.NodeDeletionUpdate(next, para, false);
				next.Remove();
			}
			else
			{
				OpenXmlElement anchor = next.ParagraphProperties;
				OpenXmlElement c = para.FirstChild;
				while (c != null)
				{
					OpenXmlElement n = c.NextSibling();
					if (!(c is ParagraphProperties))
					{
						c.Remove();
						if (anchor == null)
							next.PrependChild(c);
						else
							anchor.InsertAfterSelf(c);
						anchor = c;
					}
					c = n;
				}
				m_mkrRepository.NodeDeletionUpdate(para, next, true);
				para.Remove();
			}
			return true;
		}

		public bool MergeWithNextParagraph()
		{
			try
			{
				return JoinNextParagraph(GetPara(m_curPos), false);
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		public bool MergeWithNextParagraphReverse()
		{
			try
			{
				return JoinNextParagraph(GetPara(m_curPos), true);
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Deletes from start up to end; both markers are left at the start of the deleted range.
		/// </summary>
		public bool Delete(ref DocxFormProcMkr start, ref DocxFormProcMkr end)
		{
			try
			{
				// Without an end the range runs to the current position.
				if (end == null)
					end = m_curPos;
				if (m_inContiguousDelMode && m_delStartMkr != null)
				{
					// The range is only recorded; it is deleted when the mode is switched off.
					if (m_delStartMkr.AtEnd || DocxFormProcMkr.CompareTo(start, m_delStartMkr) < 0)
						m_delStartMkr.Duplicate(DocxFormProcMkr.CompareTo(start, end) <= 0 ? start : end);
					if (m_delEndMkr.AtEnd || DocxFormProcMkr.CompareTo(end, m_delEndMkr) > 0)
						m_delEndMkr.Duplicate(DocxFormProcMkr.CompareTo(start, end) <= 0 ? end : start);
					return true;
				}
				if (DocxFormProcMkr.CompareTo(start, end) > 0)
				{
					DocxFormProcMkr tmp = start;
					start = end;
					end = tmp;
				}
				// Count the codes in the range first; the range is then deleted code by code.
				int count = 0;
				DocxFormProcMkr walk = new DocxFormProcMkr(start);
				while (DocxFormProcMkr.CompareTo(walk, end) < 0)
				{
					char ch;
					bool inField;
					if (FindNextCode(ref walk, out ch, out inField) == DocxCode.EndOfFileCode)
						break;
					if (DocxFormProcMkr.CompareTo(walk, end) > 0 && count > 0)
						break;
					count++;
				}
				bool ok = true;
				for (int i = 0; i < count && ok; i++)
					ok = DeleteNextCode(start);
				end.Duplicate(start);
				m_mkrRepository.UpdateMarkerPos(start);
				m_mkrRepository.UpdateMarkerPos(end);
				return ok;
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Deletes the character (or field, or paragraph mark) after the current position.
		/// </summary>
		public bool DeleteCurChar()
		{
			try
			{
				bool b = DeleteNextCode(m_curPos);
				m_mkrRepository.UpdateMarkerPos(m_curPos);
				return b;
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Deletes the paragraph mark at the end of the current paragraph.
		/// </summary>
		public bool DeleteEop()
		{
			try
			{
				return JoinNextParagraph(GetPara(m_curPos), false);
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// After an insertion, deletes the paragraph mark that ends the inserted text when the
		/// rest of its paragraph is empty; otherwise it is kept for when the paragraph is left.
		/// </summary>
		public bool DeleteEopAfterInsert()
		{
			Paragraph para = GetPara(m_curPos);
			if (para == null)
				return false;
			if (!ParaHasEntityContentAfter(m_curPos, para) && para.NextSibling() is Paragraph)
				return DeleteEop();
			m_delLastEop = true;
			return true;
		}

		/// <summary>
		/// Removes the current paragraph when it holds nothing a reader sees.
		/// </summary>
		public void DeleteTransientParagraph()
		{
			try
			{
				Paragraph para = GetPara(m_curPos);
				if (para == null || !IsEmptyPara(para) || para.Parent == null || para.Parent.Elements<Paragraph>().Count() < 2)
					return;
				Paragraph next = para.NextSibling() as Paragraph;
				m_mkrRepository.DeleteEmptyParagraphUpdate(para, next);
				para.Remove();
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
			}
		}

		/// <summary>
		/// Applies a deferred deletion of the last paragraph mark: an empty last paragraph
		/// before the end of the body is removed.
		/// </summary>
		protected void ProcessLastDelPara()
		{
			if (!m_delLastEop)
				return;
			m_delLastEop = false;
			Body body = Doc?.MainDocumentPart?.Document?.Body;
			Paragraph last = body?.Elements<Paragraph>().LastOrDefault();
			if (last != null && IsEmptyPara(last) && body.Elements<Paragraph>().Count() > 1 && last.ParagraphProperties?.SectionProperties == null)
			{
				m_mkrRepository.DeleteEmptyParagraphUpdate(last, null);
				last.Remove();
			}
		}

		#endregion

		#region HD 12 field elements and their placeholders

		/// <summary>
		/// The template format version the processors write.
		/// </summary>
		protected static class EvmeDexVersion
		{
			public const int MajorMinor = 12;
		}

		private const string VersionPropertyName = "EvmeDex version";

		/// <summary>
		/// The format version stored in the template's custom properties; 0 when there is none.
		/// </summary>
		protected int GetTemplateEvmeDexVersion()
		{
			var props = Doc?.CustomFilePropertiesPart?.Properties;
			if (props == null)
				return 0;
			foreach (DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty p in props.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>())
			{
				if (p.Name != null && p.Name.Value == VersionPropertyName)
				{
					int v;
					return int.TryParse(p.InnerText.Trim(), out v) ? v : 0;
				}
			}
			return 0;
		}

		/// <summary>
		/// Registers the text of a new field under a new building-block name.
		/// </summary>
		internal void AllocEvmeDexField(string fieldText, out string fieldName)
		{
			fieldName = Guid.NewGuid().ToString("N").ToUpperInvariant();
			AllocEvmeDexField(fieldText, fieldName);
		}

		internal void AllocEvmeDexField(string fieldText, string fieldName)
		{
			m_fieldPlaceholders[fieldName] = fieldText;
			m_updatedFieldPlaceholders[fieldName] = fieldText;
		}

		/// <summary>
		/// A new HD 12 field: a content control tagged as a field whose placeholder building
		/// block holds the field text, showing that text.
		/// </summary>
		protected SdtRun CreateEvmeDexFieldElement(string fieldText)
		{
			string name;
			AllocEvmeDexField(fieldText, out name);
			string id = _idGenerator != null ? _idGenerator.NewUintId().ToString() : Guid.NewGuid().ToString("N");
			SdtRun sdt = new SdtRun(
				new SdtProperties(
					new Tag { Val = Utility.FieldTag.MakeCurrentFieldTagText(id) },
					new SdtPlaceholder(new DocPartReference { Val = name }),
					new ShowingPlaceholder()),
				new SdtContentRun(new Run(new Text(fieldText) { Space = SpaceProcessingModeValues.Preserve })));
			LastFieldCreated = sdt;
			return sdt;
		}

		protected void InsertFieldEx(SdtElement sdt, DocxFormProcMkr mkr = null)
		{
			try
			{
				if (mkr == null)
					mkr = m_curPos;
				if (InsertAtRunLevel(mkr, sdt))
					m_mkrRepository.InsertionUpdate(mkr, sdt.InnerText.Length, false);
				m_mkrRepository.UpdateMarkerPos(mkr);
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
			}
		}

		public bool InsertField(string field)
		{
			if (!UseHD12Fields)
				return Insert("\u00AB" + field + "\u00BB");
			InsertFieldEx(CreateEvmeDexFieldElement(field));
			return !HasError();
		}

		protected void InsertField(string fieldText, DocxFormProcMkr pos)
		{
			if (UseHD12Fields)
				InsertFieldEx(CreateEvmeDexFieldElement(fieldText), pos);
			else
				Insert("\u00AB" + fieldText + "\u00BB", false, null, pos);
		}

		/// <summary>
		/// Reads the field texts from the glossary building blocks.
		/// </summary>
		protected void LoadFieldPlaceholders()
		{
			m_fieldPlaceholders.Clear();
			m_updatedFieldPlaceholders.Clear();
			var parts = Doc?.MainDocumentPart?.GlossaryDocumentPart?.GlossaryDocument?.DocParts;
			if (parts == null)
				return;
			foreach (DocPart dp in parts.Elements<DocPart>())
			{
				string name = dp.DocPartProperties?.DocPartName?.Val?.Value;
				if (name == null || dp.DocPartBody == null)
					continue;
				m_fieldPlaceholders[name] = string.Concat(dp.DocPartBody.Descendants<Text>().Select(t => t.Text));
			}
		}

		/// <summary>
		/// Writes the changed and new field texts into the glossary building blocks.
		/// </summary>
		protected void UpdateFieldPlaceholders()
		{
			if (m_updatedFieldPlaceholders.Count == 0 || Doc?.MainDocumentPart == null)
				return;
			GlossaryDocumentPart gpart = Doc.MainDocumentPart.GlossaryDocumentPart ?? Doc.MainDocumentPart.AddNewPart<GlossaryDocumentPart>();
			if (gpart.GlossaryDocument == null)
				gpart.GlossaryDocument = new GlossaryDocument();
			DocParts parts = gpart.GlossaryDocument.DocParts;
			if (parts == null)
			{
				parts = new DocParts();
				gpart.GlossaryDocument.DocParts = parts;
			}
			foreach (KeyValuePair<string, string> kvp in m_updatedFieldPlaceholders)
			{
				DocPart dp = parts.Elements<DocPart>().FirstOrDefault(d => d.DocPartProperties?.DocPartName?.Val?.Value == kvp.Key);
				if (dp == null)
				{
					dp = new DocPart(
						new DocPartProperties(
							new DocPartName { Val = kvp.Key },
							new Category(new Name { Val = "General" }, new Gallery { Val = DocPartGalleryValues.Placeholder }),
							new DocPartTypes(new DocPartType { Val = DocPartValues.SdtPlaceholder }),
							new Behaviors(new Behavior { Val = DocPartBehaviorValues.Content }),
							new DocPartId { Val = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}" }),
						new DocPartBody());
					parts.AppendChild(dp);
				}
				if (dp.DocPartBody == null)
					dp.DocPartBody = new DocPartBody();
				dp.DocPartBody.RemoveAllChildren();
				dp.DocPartBody.AppendChild(new Paragraph(new Run(new Text(kvp.Value) { Space = SpaceProcessingModeValues.Preserve })));
			}
			m_updatedFieldPlaceholders.Clear();
			gpart.GlossaryDocument.Save();
		}

		/// <summary>
		/// Turns the chevron fields of every story (body, headers, footers) into HD 12 fields.
		/// </summary>
		protected void UpgradeFields()
		{
			NormalizeFields();
		}

		public void NormalizeFields()
		{
			if (Doc?.MainDocumentPart == null)
				return;
			NormalizeFields(Doc.MainDocumentPart);
			foreach (HeaderPart h in Doc.MainDocumentPart.HeaderParts)
				NormalizeFields(h);
			foreach (FooterPart f in Doc.MainDocumentPart.FooterParts)
				NormalizeFields(f);
		}

		/// <summary>
		/// Each «text» that lies in one text element of a part becomes an HD 12 field; fields
		/// already in that form get their text registered.
		/// </summary>
		protected void NormalizeFields(OpenXmlPart part)
		{
			if (!UseHD12Fields || part?.RootElement == null)
				return;
			foreach (SdtElement sdt in part.RootElement.Descendants<SdtElement>().Where(s => IsHDField(s)).ToList())
			{
				string name = GetDocPartReference(sdt).Val.Value;
				if (!m_fieldPlaceholders.ContainsKey(name))
					AllocEvmeDexField(sdt.InnerText, name);
			}
			foreach (Paragraph para in part.RootElement.Descendants<Paragraph>().ToList())
				JoinSplitChevronFields(para);
			foreach (Text t in part.RootElement.Descendants<Text>().ToList())
			{
				Run run = t.Parent as Run;
				if (run == null || run.Ancestors<SdtElement>().Any(IsHDField))
					continue;
				Text cur = t;
				while (cur != null)
				{
					string s = cur.Text;
					int b = s.IndexOf('\u00AB');
					int e = b < 0 ? -1 : s.IndexOf('\u00BB', b + 1);
					if (b < 0 || e < 0)
						break;
					if (b + 1 < s.Length && s[b + 1] == '\u00AB')
					{
						// A doubled chevron stands for the character itself.
						cur.Text = s.Remove(b, 1);
						continue;
					}
					Run parentRun = (Run)cur.Parent;
					Run before = (Run)parentRun.CloneNode(true);
					Run after = (Run)parentRun.CloneNode(true);
					// Runs that keep only the text before and after the field.
					KeepOnlyText(before, cur, s.Substring(0, b));
					Text afterText = KeepOnlyText(after, cur, s.Substring(e + 1));
					SdtRun field = CreateEvmeDexFieldElement(s.Substring(b + 1, e - b - 1));
					if (parentRun.RunProperties != null)
						field.Descendants<Run>().First().PrependChild((RunProperties)parentRun.RunProperties.CloneNode(true));
					parentRun.InsertBeforeSelf(before);
					parentRun.InsertBeforeSelf(field);
					parentRun.InsertBeforeSelf(after);
					parentRun.Remove();
					if (string.IsNullOrEmpty(before.InnerText) && !before.Elements().Any(x => !(x is RunProperties) && !(x is Text)))
						before.Remove();
					cur = afterText;
				}
			}
		}

		/// <summary>
		/// Word often splits a «field» over several runs; the whole field is moved into the
		/// text element where it starts, so it can be turned into one field element.
		/// </summary>
		private static void JoinSplitChevronFields(Paragraph para)
		{
			List<Text> texts = para.Descendants<Text>().Where(x => x.Parent is Run && GetParaNode(x) == para && !x.Ancestors<SdtElement>().Any(IsHDField)).ToList();
			for (int i = 0; i < texts.Count; i++)
			{
				string s = texts[i].Text;
				int b = s.LastIndexOf('\u00AB');
				if (b < 0 || s.IndexOf('\u00BB', b) >= 0 || (b > 0 && s[b - 1] == '\u00AB'))
					continue;
				// Look for the closing chevron in the following text elements.
				StringBuilder field = new StringBuilder(s.Substring(b));
				int j = i + 1;
				int e = -1;
				for (; j < texts.Count; j++)
				{
					e = texts[j].Text.IndexOf('\u00BB');
					if (e >= 0 || texts[j].Text.IndexOf('\u00AB') >= 0)
						break;
					field.Append(texts[j].Text);
				}
				if (j >= texts.Count || e < 0)
					continue;
				int o = texts[j].Text.IndexOf('\u00AB');
				if (o >= 0 && o < e)
					continue;
				field.Append(texts[j].Text.Substring(0, e + 1));
				texts[i].Text = s.Substring(0, b) + field.ToString();
				texts[i].Space = SpaceProcessingModeValues.Preserve;
				for (int k = i + 1; k < j; k++)
					texts[k].Text = "";
				texts[j].Text = texts[j].Text.Substring(e + 1);
				texts[j].Space = SpaceProcessingModeValues.Preserve;
				i = j - 1;
			}
		}

		/// <summary>
		/// In a copy of a run, sets the copy of text to s and drops the other children after or
		/// before it accordingly; returns the copy of text.
		/// </summary>
		private static Text KeepOnlyText(Run copy, Text original, string s)
		{
			Run orig = (Run)original.Parent;
			int idx = orig.ChildElements.ToList().IndexOf(original);
			Text t = (Text)copy.ChildElements[idx];
			t.Text = s;
			t.Space = SpaceProcessingModeValues.Preserve;
			return t;
		}

		/// <summary>
		/// Keeps answer data for the field at node in a document variable named after the
		/// field's tag.
		/// </summary>
		protected void AddAnswerData(OpenXmlElement node, string data)
		{
			SdtElement sdt = node as SdtElement ?? node?.Ancestors<SdtElement>().FirstOrDefault();
			string tag = sdt?.SdtProperties?.GetFirstChild<Tag>()?.Val?.Value;
			if (tag == null)
			{
				SetError("There is no field to associate the data with.");
				return;
			}
			SetDocVar("AnswerData:" + tag, data);
		}

		#endregion

		#region Document variables, parts and rows

		private DocumentVariables GetDocVars(bool create)
		{
			DocumentSettingsPart sp = Doc?.MainDocumentPart?.DocumentSettingsPart;
			if (sp == null)
			{
				if (!create || Doc?.MainDocumentPart == null)
					return null;
				sp = Doc.MainDocumentPart.AddNewPart<DocumentSettingsPart>();
				sp.Settings = new Settings();
			}
			if (sp.Settings == null)
				sp.Settings = new Settings();
			DocumentVariables vars = sp.Settings.GetFirstChild<DocumentVariables>();
			if (vars == null && create)
			{
				vars = new DocumentVariables();
				sp.Settings.AppendChild(vars);
			}
			return vars;
		}

		public bool SetDocVar(string name, string value)
		{
			try
			{
				DocumentVariables vars = GetDocVars(true);
				if (vars == null)
					return false;
				DocumentVariable v = vars.Elements<DocumentVariable>().FirstOrDefault(x => x.Name?.Value == name);
				if (v == null)
					vars.AppendChild(new DocumentVariable { Name = name, Val = value });
				else
					v.Val = value;
				return true;
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		public void GetDocVar(string name, out string value)
		{
			value = GetDocVars(false)?.Elements<DocumentVariable>().FirstOrDefault(x => x.Name?.Value == name)?.Val?.Value ?? "";
		}

		public bool DeleteDocVar(string name)
		{
			DocumentVariable v = GetDocVars(false)?.Elements<DocumentVariable>().FirstOrDefault(x => x.Name?.Value == name);
			if (v == null)
				return false;
			v.Remove();
			return true;
		}

		/// <summary>
		/// Writes every loaded XML part back into the package.
		/// </summary>
		protected void SaveAllParts()
		{
			if (Doc == null)
				return;
			HashSet<OpenXmlPart> seen = new HashSet<OpenXmlPart>();
			Stack<OpenXmlPart> todo = new Stack<OpenXmlPart>(Doc.Parts.Select(p => p.OpenXmlPart));
			while (todo.Count > 0)
			{
				OpenXmlPart part = todo.Pop();
				if (!seen.Add(part))
					continue;
				if (!(part is ImagePart) && part.RootElement != null)
					part.RootElement.Save();
				foreach (IdPartPair child in part.Parts)
					todo.Push(child.OpenXmlPart);
			}
		}

		internal string GetDocumentXml()
		{
			return Doc.MainDocumentPart.Document.OuterXml;
		}

		internal void SetDocumentXml(string documentOuterXml)
		{
			Doc.MainDocumentPart.Document = new Document(documentOuterXml);
			Reset();
		}

		private TableRow m_copiedRow;

		/// <summary>
		/// Copies the table row the current position is in; PasteTableRow inserts the copy.
		/// </summary>
		public bool CopyTableRow()
		{
			TableRow row = GetRow(m_curPos);
			if (row == null)
			{
				SetError("The current position is not in a table row.");
				return false;
			}
			m_copiedRow = (TableRow)row.CloneNode(true);
			return true;
		}

		/// <summary>
		/// Inserts the copied row after the current row and moves to the start of the new row.
		/// </summary>
		public bool PasteTableRow()
		{
			TableRow row = GetRow(m_curPos);
			if (row == null || m_copiedRow == null)
			{
				SetError(row == null ? "The current position is not in a table row." : "No table row has been copied.");
				return false;
			}
			TableRow newRow = (TableRow)m_copiedRow.CloneNode(true);
			foreach (SdtElement sdt in newRow.Descendants<SdtElement>().Where(s => IsHDField(s)).ToList())
			{
				// The copy's fields get building blocks of their own.
				string text;
				GetFieldText(sdt, out text);
				string name;
				AllocEvmeDexField(text, out name);
				GetDocPartReference(sdt).Val = name;
			}
			row.InsertAfterSelf(newRow);
			TextMarkerLevel tl = (TextMarkerLevel)m_curPos.TopLevel;
			tl.Node = newRow;
			tl.SetTxtOffset(TextBefore(newRow, tl.GetBoundingNode()), 0, true);
			tl.AtNodeStart = true;
			m_mkrRepository.InsertionUpdate(m_curPos, GetTreeTextLen(newRow), true);
			m_mkrRepository.UpdateMarkerPos(m_curPos);
			return true;
		}

		#endregion

		#region Error state

		protected string m_error = string.Empty;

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
