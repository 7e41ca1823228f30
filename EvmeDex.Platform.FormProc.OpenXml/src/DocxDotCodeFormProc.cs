/*
 * Edits an Open XML Word document through a current-position marker, m_curPos. It walks fields and
 * entities, inserts text, symbols, images, tables, hyperlinks and section breaks, and applies
 * forced character formatting and font zoom to runs. An instance built from a parent shares the
 * parent's document and note/comment dictionaries. An instance built from a file copies the file
 * into a MemoryStream it owns; Close disposes that stream and SaveAs writes it out. Run formatting
 * depends on a cache of the "native" properties of _lastFormattedRun, which is filled before a run
 * is changed and written back to runs split off from it. Tables must be built in the order
 * BeginTable, BeginRow, BeginCell/EndCell, EndRow, EndTable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EvmeDex.Platform.FormProc.OpenXml.MarkerLevels;
using A = DocumentFormat.OpenXml.Drawing;
using wp = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using pic = DocumentFormat.OpenXml.Drawing.Pictures;
using dcc = DocumentFormat.OpenXml.Drawing.ChartDrawing;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	/// <summary>
	/// Most public methods catch every exception, record its message with SetError and report
	/// failure through their bool result, so callers must check the result or HasError.
	/// </summary>
	public class DocxDotCodeFormProc : DocxBaseFormProc
	{
		/// <summary>
		/// WordprocessingML main namespace, used by GetCharProp to read the w:val attribute of a
		/// run property element.
		/// </summary>
		private const string WML = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

		#region Member variables

		/// <summary>
		/// Effective font size of _lastFormattedRun, captured by ReadNativeCharPropsFromRun; zoom
		/// percentages are applied to a copy of it.
		/// </summary>
		DocxFontSize _nativeSize = new DocxFontSize();
		/// <summary>
		/// Run whose native properties are cached in _nativeProps, _nativeUnderline and
		/// _nativeSize; comparing against it avoids re-reading the same run.
		/// </summary>
		Run _lastFormattedRun;

		/// <summary>
		/// Table currently under construction; while it is non-null BeginTable refuses to start
		/// another one.
		/// </summary>
		Table _table;
		/// <summary>
		/// Rows and cells are appended to these in order; a null value means no row or cell is
		/// open.
		/// </summary>
		TableRow _row;					// current row when translating table
		DocxTblRowDef _rowDef;          // current row definition
		TableCell _cell;                // current cell when translating table
		/// <summary>
		/// Target URI recorded by BeginLink; EndLink treats null as no open link and resets it to
		/// null when done.
		/// </summary>
		string _hyperlinkAddress;
		/// <summary>
		/// Start of the pending hyperlink; a marker at its end position means no link has been
		/// started.
		/// </summary>
		DocxFormProcMkr _hyperlinkPos;
		Style _hyperlinkStyle;
		/// <summary>
		/// Relationship that the Hyperlink element created by ImplementHyperlink points to through
		/// its Id.
		/// </summary>
		HyperlinkRelationship _hyperlinkRelationship;
		/// <summary>
		/// Bit set of the boolean character properties (caps, bold, hidden, italics, small caps,
		/// strike) in effect on _lastFormattedRun.
		/// </summary>
		CharProp _nativeProps;			// current character properties
		/// <summary>
		/// Effective underline of _lastFormattedRun, kept as a detached clone so it can be copied
		/// into other runs.
		/// </summary>
		Underline _nativeUnderline;

		/// <summary>
		/// Shared with the parent instance; when null, the base class resolves comment, footnote
		/// and endnote references instead.
		/// </summary>
		Dictionary<string, Comment> m_comments;
		Dictionary<long, Endnote> m_endnotes;
		Dictionary<long, Footnote> m_footnotes;

		/// <summary>
		/// Drawing element ids already used in the main document, loaded on first use by
		/// LoadDrawingElementIds.
		/// </summary>
		HashSet<UInt32> _drawingElementIds;
		UInt32 _lastDrawingElementId;

		/// <summary>
		/// Backing store of the document when this instance opened a file itself; null for an
		/// instance that shares its parent's document.
		/// </summary>
		MemoryStream _stream;
		WordprocessingDocument m_doc;
		internal override WordprocessingDocument Doc { get { return m_doc; } }

		#endregion

		#region Constructor(s)

		/// <summary>
		/// Child instance: works on the parent's document and dictionaries, and because _stream
		/// stays null, Close and SaveAs leave the shared document alone.
		/// </summary>
		public DocxDotCodeFormProc(DocxFormProc fp, bool useHD12Fields)
			: base(fp, useHD12Fields)
		{
			m_doc = fp.Doc;
			_stream = null;
			m_footnotes = fp.Footnotes;
			m_endnotes = fp.Endnotes;
			m_comments = fp.Comments;

			Init();
		}

		/// <summary>
		/// Loads the whole file into memory so the package can be opened read-write without writing
		/// to the file until SaveAs is called.
		/// </summary>
		public DocxDotCodeFormProc(string fileName, bool useHD12Fields, Utility.IIdGenerator idGenerator)
			: base(useHD12Fields, idGenerator)
		{
			try
			{
				// FileShare.ReadWrite allows opening a file that another process still has open
				// for writing.
				using (FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// MemoryStream capacity is an int, so files over int.MaxValue bytes are
					// rejected before copying.
					if (fs.Length > int.MaxValue)
						throw new IOException(fileName + " is too large to be loaded into memory");

					_stream = new MemoryStream((int)fs.Length);

				    fs.CopyTo(_stream);
				}

				// Opened editable on the memory stream; every change stays in memory.
				m_doc = WordprocessingDocument.Open(_stream, true);
			}
			catch (Exception ex)
			{
				// A load failure is only recorded; Init still runs and m_doc may be null, so
				// callers such as InsertImageFromFile check HasError before using the instance.
				SetError(ex.Message);
			}

			Init();
		}

		/// <summary>
		/// Registers the current-position marker and the hyperlink marker with the marker
		/// repository, which keeps registered markers updated as the document is edited.
		/// </summary>
		private void Init()
		{
			m_curPos = m_mkrRepository.CreateMarker(this);
			m_curPos.Reset();
			m_mkrRepository.UpdateMarkerPos(m_curPos);

			_lastFormattedRun = null;
			// Clears the native-property cache so the first run visited is read fresh.
			_nativeProps = 0;
			_nativeUnderline = null;

			_drawingElementIds = null;
			// Starting value for id allocation; LoadDrawingElementIds raises it to the highest id
			// found in the document.
			_lastDrawingElementId = 1;

			_hyperlinkPos = m_mkrRepository.CreateMarker(this);
			// Parking the hyperlink marker at the end signals that no BeginLink is pending.
			_hyperlinkPos.SetPosToEnd();
			m_mkrRepository.UpdateMarkerPos(m_curPos);
			_hyperlinkAddress = null;			
		}

		#endregion
		
		#region Public member functions

		/// <summary>
		/// Only the owning instance closes the package and disposes its stream; a child instance
		/// with no stream does nothing here.
		/// </summary>
		public void Close()
		{
			try
			{
				if (_stream != null)
				{
					if (m_doc != null)
					{
						m_doc.Close();
						m_doc = null;
					}
					_stream.Dispose();
					_stream = null;
				}
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
			}
		}


		/// <summary>
		/// Flushes all parts into the memory stream with SaveAllParts and Doc.Save, then copies the
		/// entire buffer to the file, replacing any existing file.
		/// </summary>
		public bool SaveAs(string fileName)
		{
			try
			{
				if (_stream != null)// If this is a child FormProc then there is no stream. No save, rely on parent
				{
					SaveAllParts();

					Doc.Save();

					using (var outputfileStream = new FileStream(fileName, FileMode.Create))
					{
						_stream.WriteTo(outputfileStream);
						outputfileStream.Close();
					}
				}
				return true;
			}
			catch (System.Exception e)
			{
				SetError(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Pushes a CommentMarkerLevel for the referenced comment so the traversal continues inside
		/// the comment's content. An unknown id returns false; a repeated id returns true without
		/// pushing anything.
		/// </summary>
		override protected bool ParseComment(DocxFormProcMkr mkr, CommentReference r)
		{
			if (m_comments == null)
				return base.ParseComment(mkr, r);

			Comment cmt;
			if (!m_comments.TryGetValue(r.Id.Value, out cmt))
				return false;
			if (m_visitedCmts.ContainsKey(r.Id.Value))	// Ignore repeated comment reference because "EvmeDex sees a recursion violation when the same comment references appears in the same script"
				return true;
			// The id is recorded before pushing, so any later reference to the same comment is
			// skipped.
			m_visitedCmts.Add(r.Id.Value, null);
			var pl = new MarkerLevels.CommentMarkerLevel(cmt, mkr.MainDocumentPart.WordprocessingCommentsPart);
			mkr.PushLevel(pl);
			return true;
		}

		/// <summary>
		/// Same scheme as ParseComment for footnotes: the first reference to an id pushes a level
		/// over the footnote body, later references are skipped.
		/// </summary>
		override protected bool ParseFootnote(DocxFormProcMkr mkr, FootnoteReference r)
		{
			if (m_footnotes == null)
				return base.ParseFootnote(mkr, r);

			Footnote fn;
			if (!m_footnotes.TryGetValue(r.Id.Value, out fn))
				return false;
			if (m_visitedFootnotes.ContainsKey(r.Id.Value))	// Ignore repeated footnote reference because "EvmeDex sees a recursion violation when the same footnote references appears in the same script"
				return true;
			m_visitedFootnotes.Add(r.Id.Value, null);
			var pl = new MarkerLevels.FootnoteMarkerLevel(fn, mkr.MainDocumentPart.FootnotesPart);
			mkr.PushLevel(pl);
			return true;
		}

		/// <summary>
		/// Same scheme as ParseComment for endnotes, tracking visited ids in m_visitedEndnotes.
		/// </summary>
		override protected bool ParseEndnote(DocxFormProcMkr mkr, EndnoteReference r)
		{
			if (m_endnotes == null)
				return base.ParseEndnote(mkr, r);

			Endnote en;
			if (!m_endnotes.TryGetValue(r.Id.Value, out en))
				return false;
			if (m_visitedEndnotes.ContainsKey(r.Id.Value))	// Ignore repeated endnote reference because "EvmeDex sees a recursion violation when the same endnote references appears in the same script"
				return true;
			m_visitedEndnotes.Add(r.Id.Value, null);
			var pl = new MarkerLevels.EndNoteMarkerLevel(en, mkr.MainDocumentPart.EndnotesPart);
			mkr.PushLevel(pl);
			return true;
		}

		/// <summary>
		/// Uppercases the first letter of each word in the current Text node from TxtOffset up to
		/// end. Example: with a space before it, "ab cd" becomes "Ab Cd".
		/// </summary>
		private void ProcessLeadingCaps(DocxFormProcMkr mkr, int end)
		{
			TextMarkerLevel pl = mkr.TopLevel as TextMarkerLevel;
			if (pl == null || !(pl.Node is Text))
				return;

			Text t = pl.Node as Text;
			if (t == null)
				return;

			StringBuilder sb = new StringBuilder(t.Text);
			int begin = pl.TxtOffset;

			// Get char before area to be processed
			char prevChar;
			// Works on a copy so looking at the previous character does not move the caller's
			// marker.
			DocxFormProcMkr mkr2 = new DocxFormProcMkr(mkr);
			// The first character counts as a word start when nothing textual precedes it, or when
			// the preceding character is NUL or whitespace.
			bool atStart = (FindPrevCode(ref mkr2, out prevChar) != DocxCode.TextCharCode
							|| prevChar == '\0'
							|| Char.IsWhiteSpace(prevChar));

			int i = begin;
			for (; i < end; i++)
			{
				char c = sb[i];
				if (atStart && Char.IsLetter(c))
					sb[i] = Char.ToUpper(c);
				// Only whitespace opens a new word, so a letter after punctuation such as '-'
				// keeps its case.
				atStart = (c != '\0' && Char.IsWhiteSpace(c));
			}
			t.Text = sb.ToString();
		}

		#region GetNextField/GetNextField12/GetNextField11

		/// <summary>
		/// Chooses between the two field syntaxes: one handled by FindNextFieldItem12, the other
		/// delimited by chevron characters.
		/// </summary>
		public bool GetNextField(out string fldText, bool bDeleteField, DestDepthOption destDepthOption, out BoundaryType boundaryType)
		{
			if (UseHD12Fields)
				return GetNextField12(out fldText, bDeleteField, destDepthOption, out boundaryType);
			return GetNextField11(out fldText, bDeleteField, destDepthOption, out boundaryType);
		}

		/// <summary>
		/// Reads the field text at the boundary found; only a field boundary can be deleted, never
		/// a destination start or end.
		/// </summary>
		private bool GetNextField12(out string fldText, bool bDeleteField, DestDepthOption destDepthOption, out BoundaryType boundaryType)
		{
			fldText = "";
			boundaryType = BoundaryType.NoBoundary;

			try
			{
				if (!GetNext12FieldOrDestBoundary(destDepthOption, out boundaryType))
					return false;
				GetFieldText12(out fldText);
				if (bDeleteField && boundaryType == BoundaryType.FieldBoundary)
					DeleteField12();
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// m_bAtField tells the next search that the marker already sits on a field, so that field
		/// is passed over instead of found again.
		/// </summary>
		private bool GetNext12FieldOrDestBoundary(DestDepthOption destDepthOption, out BoundaryType boundaryType)
		{
			boundaryType = BoundaryType.NoBoundary;
			if (!FindNext12FieldOrDestBoundary(m_curPos, m_bAtField, destDepthOption, out boundaryType))
			{
				m_bAtField = false;
				return false;
			}
			m_bAtField = (boundaryType == BoundaryType.FieldBoundary);
			m_mkrRepository.UpdateMarkerPos(m_curPos);
			return true;
		}

		/// <summary>
		/// Builds the search options for the field search; when forced leading caps are on at the
		/// current text level, ProcessLeadingCaps is run on the text passed over.
		/// </summary>
		private bool FindNext12FieldOrDestBoundary(DocxFormProcMkr mkr, bool bAtField, DestDepthOption destDepthOption, out BoundaryType boundaryType)
		{
			TextMarkerLevel pl = m_curPos.TopLevel as TextMarkerLevel;
			FindFieldInfo fi = new FindFieldInfo
			{
				_skipCurChevron = false,
				_curDestOnly = (destDepthOption == DestDepthOption.CurDestOnly),
				_findBoundaries = true,
				_findEscapedChevrons = false,
				_processText = null,
				_boundingNode = mkr.TopLevel.GetBoundingNode()
			};

			if (pl != null && pl.IsForcedCharPropOn(CharProp.CP_LCAPS))
				fi._processText = new Action<DocxFormProcMkr, int>(ProcessLeadingCaps);

			return FindNext12FieldOrDestBoundary(mkr, bAtField , fi, out boundaryType);
		}

		/// <summary>
		/// The search moves mkr, so whether it started inside section properties is captured first.
		/// </summary>
		private bool FindNext12FieldOrDestBoundary(DocxFormProcMkr mkr, bool bAtField, FindFieldInfo fi, out BoundaryType boundaryType)
		{
			boundaryType = BoundaryType.NoBoundary;

			bool inSectionProp = mkr.TopLevel is SectionPropMarkerLevel;
			FieldItemType fieldItemType;
			if (!FindNextFieldItem12(mkr, bAtField, ref fi, out fieldItemType))
				return false;

			if (fieldItemType == FieldItemType.Field)
			{
				boundaryType = BoundaryType.FieldBoundary;
				return true;
			}

			// A destination start reached by entering section properties, or a destination end
			// reached by leaving them, is not reported; the search continues with bAtField false
			// so nothing extra is skipped.
			if (fi._findBoundaries && fieldItemType == FieldItemType.Boundary)
			{
				// Special case for DestStart or DestEnd within a sectPr: Do not treat as a dest boundary; continue search
				if ((fi._boundaryType == BoundaryType.DestStart && mkr.TopLevel is SectionPropMarkerLevel)
					|| (fi._boundaryType == BoundaryType.DestEnd && inSectionProp))
					return FindNext12FieldOrDestBoundary(mkr, false, fi, out boundaryType);

				boundaryType = fi._boundaryType;
				return true;
			}
			// Any other item type yields no result.
			return false;
		}

		/// <summary>
		/// Finds the next chevron-delimited field or destination boundary. For a field it reads the
		/// text up to the closing '»' into fldText and can delete the whole field.
		/// </summary>
		private bool GetNextField11(out string fldText, bool bDeleteField, DestDepthOption destDepthOption, out BoundaryType boundaryType)
		{
			fldText = "";
			boundaryType = BoundaryType.NoBoundary;

			try
			{
				FindFieldInfo fi = new FindFieldInfo
				{
					_skipCurChevron = m_bAtField,
					_curDestOnly = (destDepthOption == DestDepthOption.CurDestOnly),
					_findBoundaries = true,
					_findEscapedChevrons = true
				};

				TextMarkerLevel pl = m_curPos.TopLevel as TextMarkerLevel;
				if (pl != null && pl.IsForcedCharPropOn(CharProp.CP_LCAPS))
					fi._processText = new Action<DocxFormProcMkr, int>(ProcessLeadingCaps);
				else
					fi._processText = null;

				while (true)
				{
					// Each pass either resolves an escaped chevron and searches again, or ends
					// with a boundary or field.
					if (!FindNextField11(m_curPos, ref fi))
						return false;

					if (fi._foundEscapedChevron)
					{
						// Special case for escaped chevrons (i.e. "<<" or ">>"
						// that should be interpreted as literal characters, not
						// as target delimiters. For this, delete the first chevron
						// and adjust _skipCurChevron in order to skip past the
						// second chevron.
						DeleteCurChar();
						fi._skipCurChevron = true;
						continue;
					}

					boundaryType = fi._boundaryType;
					BoundaryType bt = (boundaryType);
					// A destination start is always reported; a destination end is reported only
					// when all destinations were requested.
					if (bt == BoundaryType.DestStart || bt == BoundaryType.DestEnd)
						return (boundaryType == BoundaryType.DestStart || destDepthOption == DestDepthOption.AllDest);

					// Field found.  Extract field text and delete field (optionally).
					DocxFormProcMkr mkr2 = new DocxFormProcMkr(m_curPos);
					StringBuilder tb = new StringBuilder();
					// Reads characters until the closing chevron or the end of the document; the
					// chevron itself is not added to fldText.
					for (char ch; ReadNextChar(ref m_curPos, out ch);)
					{
						if (ch == '»') break;
						tb.Append(ch);
					}
					fldText = tb.ToString();

					// Move to the end of the character text, so that calling modules will always find the right line width
					MarkerLevel ml = m_curPos.TopLevel;
					if (ml.IsTextLevel())
					{
						pl = (TextMarkerLevel)ml;
						// Steps one character further in the text level before the marker is
						// registered, so the deletion range ends there.
						pl.TxtOffset++;
					}
					m_mkrRepository.UpdateMarkerPos(m_curPos);

					if (bDeleteField)
						Delete(ref mkr2, ref m_curPos);

					break;
				}
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
			}

			return true;
		}
		#endregion

		/// <summary>
		/// Peeks at the entity before the current position without moving it; returns false when
		/// FindPrevCode reports EndOfFileCode.
		/// </summary>
		public bool GetPrevEntity(out bool isChar, out char ch)
		{
			isChar = false;
			ch = '\0';

			try
			{
				DocxFormProcMkr mkr = new DocxFormProcMkr(m_curPos);
				DocxCode c = FindPrevCode(ref mkr, out ch);
				isChar = (c == DocxCode.TextCharCode);

				return c != DocxCode.EndOfFileCode;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return true;
			}
		}

		/// <summary>
		/// With skipSpace set, consumes whitespace characters and returns the first non-whitespace
		/// entity, which is consumed too. Example: before "  x", three entities are consumed and ch
		/// is 'x'.
		/// </summary>
		public bool GetNextEntity(out bool isChar, out char ch, bool skipSpace)
		{
			isChar = false;
			ch = '\0';

			try
			{
				if (!skipSpace)
				{
					EntityType et;
					bool bOK = GetNextEntity(out et, out ch);
					isChar = (et == EntityType.ET_CHAR);
					return bOK;
				}

				// Skip past non-textural whitespace
				EntityType etype;
				bool bWhite;
				do
				{
					if (!GetNextEntity(out etype, out ch))
						break;
					// Non-character entities such as paragraph marks end the loop even though they
					// may count as whitespace in a document.
					bWhite = (etype == EntityType.ET_CHAR && char.IsWhiteSpace(ch));
				}
				while (bWhite);
				// If the loop stopped because GetNextEntity failed, etype is ET_NONE and the
				// method returns false.
				isChar = (etype == EntityType.ET_CHAR);
				return (etype != EntityType.ET_NONE);
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Advances m_curPos past one entity and classifies it; field begin and end markers are
		/// reported as characters.
		/// </summary>
		public bool GetNextEntity(out EntityType entityType, out char ch)
		{
			entityType = EntityType.ET_NONE;
			ch = '\0';

			try
			{
				bool bInField;
				DocxCode code = FindNextCode(ref m_curPos, out ch, out bInField);
				if (code == DocxCode.TextCharCode || code == DocxCode.BeginHdFieldCode || code == DocxCode.EndHdFieldCode)
					entityType = EntityType.ET_CHAR;
				else if (code == DocxCode.EndOfFileCode)
					entityType = EntityType.ET_NONE;
				else if (code == DocxCode.ParagraphMarkCode)
					entityType = EntityType.ET_PAR;
				else
					entityType = EntityType.ET_OTHER;

				return (entityType != EntityType.ET_NONE);
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Classifies the entity at the current position without moving the marker.
		/// </summary>
		public bool GetCurEntity(out bool isChar, out char ch, out bool inField)
		{
			isChar = false;
			ch = '\0';
			inField = false;

			try
			{
				DocxCode code = GetCurCode(m_curPos, out ch, out inField);
				isChar = (code == DocxCode.TextCharCode || code == DocxCode.BeginHdFieldCode || code == DocxCode.EndHdFieldCode);
				return (code != DocxCode.EndOfFileCode);
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return true;
			}
		}


		/// <summary>
		/// Advances a copy past one entity and deletes the span between the current position and
		/// that copy.
		/// </summary>
		public bool DeleteCurEntity()
		{
			bool bDeleted;
			try
			{
				DocxFormProcMkr mkr = new DocxFormProcMkr(m_curPos);

				char ch;
				bool inField;
				FindNextCode(ref mkr, out ch, out inField);
				bDeleted = Delete(ref m_curPos, ref mkr);
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				bDeleted = false;
			}
			return bDeleted;
		}

		/// <summary>
		/// Overwrites the character at the current offset in place. Returns false outside a Text
		/// node, for empty text, or when the offset is out of range, for example an offset equal to
		/// the text length.
		/// </summary>
		public bool SetEntityChar(char c)
		{
			try
			{
				if (!m_curPos.TopLevel.IsTextLevel())
					return false;
				TextMarkerLevel txtLvl = (TextMarkerLevel)m_curPos.TopLevel;
				if (!(txtLvl.Node is Text))
					return false;
				Text txt = (Text)txtLvl.Node;
				StringBuilder sb = new StringBuilder(txt.Text);
				if (sb.Length == 0 || txtLvl.TxtOffset >= sb.Length || txtLvl.TxtOffset < 0)
					return false;
				sb[txtLvl.TxtOffset] = c;
				txt.Text = sb.ToString();
				return true;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// The text level records the forced property; run formatting is changed only when the
		/// level reports that the state actually changed. A position outside a text level returns
		/// false.
		/// </summary>
		public bool BeginCharProp(CharProp prop)
		{
			try
			{
				TextMarkerLevel pl = m_curPos.TopLevel as TextMarkerLevel;
				if (pl == null)
					return false;
				if (pl.BeginCharProp(prop))
					ImplementCharProp(prop, pl);
				return true;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Mirror of BeginCharProp: ending a property lets ImplementCharProp restore the native
		/// formatting from this point.
		/// </summary>
		public bool EndCharProp(CharProp prop)
		{
			try
			{
				TextMarkerLevel pl = m_curPos.TopLevel as TextMarkerLevel;
				if (pl == null)
					return false;
				if (pl.EndCharProp(prop))
					ImplementCharProp(prop, pl);
				return true;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		public bool BeginFontName(string fontName)
		{
			return true;
		}

		public bool EndFontName()
		{
			return true;
		}

		/// <summary>
		/// Records a zoom percentage on the text level and, when it changed, rescales the run's
		/// font size from its native size.
		/// </summary>
		public bool BeginFontZoom(int percent)
		{
			try
			{
				TextMarkerLevel pl = m_curPos.TopLevel as TextMarkerLevel;
				if (pl == null)
					return false;
				if (pl.BeginFontZoom(percent))
					ImplementFontZoom(pl);
				return true;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		public bool EndFontZoom()
		{
			try
			{
				TextMarkerLevel pl = m_curPos.TopLevel as TextMarkerLevel;
				if (pl == null)
					return false;
				if (pl.EndFontZoom())
					ImplementFontZoom(pl);
				return true;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Records the target and start position, then validates the location and gets a
		/// relationship id, which is returned to the caller. The link itself is only built by
		/// EndLink.
		/// </summary>
		public bool BeginLink(string target, out string hyperlinkID)
		{
			hyperlinkID = "";
			try
			{
				_hyperlinkAddress = target;
				_hyperlinkPos.Duplicate(m_curPos);
				m_mkrRepository.UpdateMarkerPos(_hyperlinkPos);
				CreateHyperlinkPart();
				if (_hyperlinkRelationship != null && _hyperlinkRelationship.Id != null)
				{
					hyperlinkID = _hyperlinkRelationship.Id;
				}
				return true;
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Throws unless the position is in a Text inside a Run whose parent can hold a hyperlink,
		/// and the target is an absolute well-formed URI.
		/// </summary>
		public void CreateHyperlinkPart()
		{
			if (!m_curPos.TopLevel.IsTextLevel())
				throw new Exception("Cannot begin a hyperlink outside of a text level.");
			TextMarkerLevel txtLvl = (TextMarkerLevel)m_curPos.TopLevel;
			if (!(txtLvl.Node is Text))
				throw new Exception("Cannot begin a hyperlink outside of a text element.");
			OpenXmlElement txtElem = (Text)txtLvl.Node;
			if (!(txtElem.Parent is Run))
				throw new Exception("Cannot begin a hyperlink outside of a run element.");
			Run run = (Run)txtElem.Parent;
			if (!IsHyperlinkParent(run.Parent))
				throw new Exception("Not a valid location for hyperlink.");
			if (!Uri.IsWellFormedUriString(_hyperlinkAddress, UriKind.Absolute))
				throw new Exception("The hyperlink is not a well formed URI.");

			// If this part already has a relationship for the target URI, use it; otherwise
			// add a new relationship:
			Uri cmpUri = new Uri(_hyperlinkAddress);
			_hyperlinkRelationship = null;
			// Relationships are looked up on the part that contains the position, such as the main
			// document or a header, because that part owns the link.
			foreach (HyperlinkRelationship hr in m_curPos.TopLevel.Part.HyperlinkRelationships)
			{
				// Compares the escaped absolute form of both URIs so equal targets written
				// differently reuse one relationship.
				if (Uri.Compare(cmpUri, hr.Uri, UriComponents.AbsoluteUri, UriFormat.UriEscaped, System.StringComparison.InvariantCulture) == 0)
				{
					_hyperlinkRelationship = hr;
					break;
				}
			}
			if (_hyperlinkRelationship == null)
			{
				// New relationships are external and get an id made from "H" and a generated GUID,
				// which avoids clashes with existing ids.
				_hyperlinkRelationship = m_curPos.TopLevel.Part.AddHyperlinkRelationship(new Uri(_hyperlinkAddress), true, $"H{IdGenerator.NewGuidId()}");
			}
		}

		/// <summary>
		/// Wraps everything from the BeginLink position to the current position in a Hyperlink
		/// element, then clears the pending link state. Returns false without a pending link or
		/// outside a text level.
		/// </summary>
		public bool EndLink()
		{
			try
			{
				if (_hyperlinkPos.AtEnd || _hyperlinkAddress == null)
					return false;	// Invalid operation

				if (!(m_curPos.TopLevel is TextMarkerLevel))
				{
					return false;
				}
				ImplementHyperlink(_hyperlinkPos, m_curPos);
				_hyperlinkAddress = null;
				_hyperlinkPos.SetPosToEnd();
				m_mkrRepository.UpdateMarkerPos(_hyperlinkPos);
				return true;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		public SDotCmdCharProps GetCharProps(DocxFormProcMkr pos)
		{
			return new SDotCmdCharProps();
		}

		/// <summary>
		/// Delegates to the base three-argument Insert; errors are recorded rather than thrown.
		/// </summary>
		public bool Insert(string text)
		{
			try
			{
				return Insert(text, false, null);
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Maps each SymbolCode to literal typographic characters or to run content elements;
		/// unknown codes return false.
		/// </summary>
		public bool Insert(SymbolCode sc)
		{
			try
			{
				switch (sc)
				{
					case SymbolCode.SC_LA: return Insert("‘");
					case SymbolCode.SC_LB: return InsertAtTextLevel(m_curPos, new Break());
					case SymbolCode.SC_LQ: return Insert("“");
					case SymbolCode.SC_NH: return InsertAtTextLevel(m_curPos, new NoBreakHyphen());
					case SymbolCode.SC_NS: return Insert("\u00A0");
					case SymbolCode.SC_OH: return InsertAtTextLevel(m_curPos, new SoftHyphen());
					// Page breaks and paragraph marks need structural changes rather than
					// characters, so they go through InsertPageBreak and InsertPara.
					case SymbolCode.SC_PB: return InsertPageBreak();
					case SymbolCode.SC_PC: return Insert("¶");
					case SymbolCode.SC_PM: return InsertPara();
					case SymbolCode.SC_RA: return Insert("’");
					case SymbolCode.SC_RQ: return Insert("”");
					case SymbolCode.SC_SC: return Insert("§");
					case SymbolCode.SC_TC: return InsertAtTextLevel(m_curPos, new TabChar());
					default: return false;
				}
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		#region Insert Helper functions

		/// <summary>
		/// Splits the paragraph at the current position. Returns false outside a text level or when
		/// no paragraph with a parent encloses the position.
		/// </summary>
		protected bool InsertPara()
		{
			OpenXmlElement node = m_curPos.TopLevel.Node;
			if (node == null || !m_curPos.TopLevel.IsTextLevel())
				return false;

			TextMarkerLevel txtLvl = (TextMarkerLevel)m_curPos.TopLevel;
			// A text node placed directly under Body has no paragraph to split, so a new paragraph
			// with an empty run and text is added after it and the position moves into it.
			if (!(node is Paragraph) && node.Parent is Body)
			{
				// Special case for simple doc that has one text node, and nothing else in content stream
				Paragraph para = new Paragraph();
				Run run = new Run();
				Text text = new Text();
				run.AppendChild(text);
				para.AppendChild(run);
				node.InsertAfterSelf(para);
				txtLvl.Node = text;
				// Resets the text level to offset 0 of the new node while keeping the running
				// offset; the same call appears wherever the position jumps to a new node.
				txtLvl.SetTxtOffset((txtLvl.NodeTxtOffset + txtLvl.TxtOffset), 0, true);
				m_mkrRepository.UpdateMarkerPos(m_curPos);
				return true;
			}

			// Find containing paragraph
			OpenXmlElement para2 = m_curPos.TopLevel.Node;
			while (para2 != null && !(para2 is Paragraph))
				para2 = para2.Parent;

			if (para2 == null)
				return false;
			OpenXmlElement root = para2.Parent;
			if (root == null)
				return false;
			// Splitting at the paragraph's parent splits every element between the position and
			// that parent, leaving two sibling paragraphs.
			SplitAt(m_curPos, root);
			m_mkrRepository.UpdateMarkerPos(m_curPos);
			OpenXmlElement node2 = m_curPos.TopLevel.Node;

			while (node2 != null && !(node2 is Paragraph))
				node2 = node2.Parent;

			// Removes section properties from the paragraph that now holds the position, so the
			// section break is not carried by it.
			if (node2 != null && ((Paragraph)node2).ParagraphProperties != null)
				((Paragraph)node2).ParagraphProperties.SectionProperties = null;

			return true;
		}

		/// <summary>
		/// Inserts a w:br element of type page into the current run.
		/// </summary>
		protected bool InsertPageBreak()
		{
			Break brk = new Break()
							{
								Type = new EnumValue<BreakValues>(BreakValues.Page)
							};
			return InsertAtTextLevel(m_curPos, brk);
		}

		#region InsertFile/InsertImageFile/InsertImageFromFile
		/// <summary>
		/// A .docx file is treated as a container whose first drawing is copied in; other files
		/// must have a jpg, png, bmp or gif extension, compared without regard to case.
		/// </summary>
		public bool InsertFile(string fileName)
		{
			try
			{
				string ext = Path.GetExtension(fileName);
				if (string.Equals(ext, ".docx", StringComparison.OrdinalIgnoreCase))
					return InsertImageFromFile(fileName);

				if (!string.Equals(ext, ".jpg", StringComparison.OrdinalIgnoreCase)
				&& !string.Equals(ext, ".png", StringComparison.OrdinalIgnoreCase)
				&& !string.Equals(ext, ".bmp", StringComparison.OrdinalIgnoreCase)
				&& !string.Equals(ext, ".gif", StringComparison.OrdinalIgnoreCase))
				{
					SetError("Unsupported image file type.");
					return false;
				}
				return InsertImageFile(fileName);
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Opens the source document in its own instance, deep-clones its first Drawing, copies the
		/// referenced parts across, inserts the clone, and closes the source. The result is false
		/// if any error has been recorded on this instance.
		/// </summary>
		internal bool InsertImageFromFile(string fileName)
		{
			DocxDotCodeFormProc fp = new DocxDotCodeFormProc(fileName, UseHD12Fields, IdGenerator);
			if (fp.HasError())
			{
				SetError(fp.GetError());
				return false;
			}

			OpenXmlElement drawingElem = fp.FindFirstDrawing();
			if (drawingElem == null)
			{
				SetError("The inserted file is missing an expected image.");
				fp.Close();
				return false;
			}
			Drawing drawing = (Drawing)drawingElem.CloneNode(true);
			ProcessDrawingNodesForInsert(drawing, fp.Doc);
			InsertDrawing(drawing);
			fp.Close();

			return !HasError();
		}

		internal Drawing FindFirstDrawing()
		{
			// Searches only the main document, so drawings in headers, footers or notes are not
			// found.
			return FindFirstMatchingNodeEx(Doc.MainDocumentPart.Document, x => { return x is Drawing; }, null) as Drawing;
		}

		/// <summary>
		/// Walks the cloned drawing depth-first, rewriting each node before its children. Drawing
		/// ids are replaced with fresh ones so they do not collide with ids in the target document.
		/// </summary>
		private void ProcessDrawingNodesForInsert(OpenXmlElement root, WordprocessingDocument srcDoc)
		{
			//get part we are inserting to
			OpenXmlPart dstParent = m_curPos.TopLevel.Part;

			if (root is wp.DocProperties)
			{
				((wp.DocProperties)root).Id = GetNextDrawingElementId();
			}
			else if (root is pic.NonVisualDrawingProperties)
			{
				((pic.NonVisualDrawingProperties)root).Id = GetNextDrawingElementId();
			}
			else if (root is A.Blip)
			{
				// Picture and diagram relationship ids point into the source package, so each
				// referenced part is copied into the target part and the attribute is replaced by
				// the new relationship id.
				A.Blip bl = (A.Blip)root;
				bl.Embed = CopyPartToTarget(srcDoc.MainDocumentPart, dstParent, bl.Embed);
			}
			else if (root is DocumentFormat.OpenXml.Drawing.Diagrams.RelationshipIds)
			{
				var ri = (DocumentFormat.OpenXml.Drawing.Diagrams.RelationshipIds)root;
				ri.DataPart = CopyPartToTarget(srcDoc.MainDocumentPart, dstParent, ri.DataPart);
				ri.LayoutPart = CopyPartToTarget(srcDoc.MainDocumentPart, dstParent, ri.LayoutPart);
				ri.StylePart = CopyPartToTarget(srcDoc.MainDocumentPart, dstParent, ri.StylePart);
				ri.ColorPart = CopyPartToTarget(srcDoc.MainDocumentPart, dstParent, ri.ColorPart);
			}

			foreach (OpenXmlElement child in root.ChildElements)
			{
				ProcessDrawingNodesForInsert(child, srcDoc);
			}
		}

		/// <summary>
		/// AddPart copies the part, with its content, into the target package; the id returned is
		/// the relationship id under dstParent.
		/// </summary>
		internal string CopyPartToTarget(OpenXmlPart srcParent, OpenXmlPart dstParent, string srcPartId)
		{
			OpenXmlPart srcPart = srcParent.GetPartById(srcPartId);
			OpenXmlPart dstPart = dstParent.AddPart(srcPart);
			return dstParent.GetIdOfPart(dstPart);
		}
		

		/// <summary>
		/// Adds an ImagePart with content type image/jpeg to the part holding the position, streams
		/// the file into it, then builds and inserts a drawing that references it.
		/// </summary>
		internal bool InsertImageFile(string fileName)
		{
			try
			{
				OpenXmlPart parent = m_curPos.TopLevel.Part;
				// Load image
				var imagePart = parent.AddNewPart<ImagePart>("image/jpeg", null);
				using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					imagePart.FeedData(stream);
				}
				Drawing drawing = CreateImage(fileName, parent.GetIdOfPart(imagePart));
				if (drawing == null)
					return false;

				if (!InsertDrawing(drawing))
					return false;
			}
			catch (Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Places the drawing as a sibling of the current Text inside its run. At offset 0 it goes
		/// before the text and at the end after it. In the middle, the run is split at the position
		/// and the drawing goes after the node the position then refers to.
		/// </summary>
		internal bool InsertDrawing(Drawing drawing)
		{
			if (!m_curPos.TopLevel.IsTextLevel())
				return false;
			TextMarkerLevel txtLvl = (TextMarkerLevel)m_curPos.TopLevel;
			if (!(txtLvl.Node is Text))
				return false;

			Text t = (Text)txtLvl.Node;
			bool bInsertBefore = false;
			OpenXmlElement node;
			if (txtLvl.TxtOffset == 0)
			{
				bInsertBefore = true;
				node = t;
			}
			else if (txtLvl.TxtOffset == t.Text.Length)
			{
				node = t;
			}
			else
			{
				SplitAt(m_curPos, t.Parent);
				node = ((TextMarkerLevel)m_curPos.TopLevel).Node;
			}
			if (bInsertBefore)
			{
				node.Parent.InsertBefore(drawing, node);
			}
			else
			{
				node.Parent.InsertAfter(drawing, node);
			}
			return true;
		}

		/// <summary>
		/// Reads the image's pixel size with System.Drawing and builds an inline picture of that
		/// size; the image is disposed before the drawing is built.
		/// </summary>
		internal Drawing CreateImage(string filePath, string relId)
		{
			long width, height;
			try
			{
				System.Drawing.Image image = System.Drawing.Image.FromFile(filePath);
				try
				{
					width = image.Width;
					height = image.Height;
				}
				finally
				{
					image.Dispose();
				}
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return null;
			}

			// Converts pixels to EMUs, using 914400 EMU per inch and 96 pixels per inch, so 200 px
			// becomes 1,905,000 EMU.
			width = width * 9525;
			height = height * 9525;

			// get unique DrawingElement id's
			uint imageId = GetNextDrawingElementId();
			string imageName = "Picture " + imageId.ToString();
			uint shapeId = GetNextDrawingElementId();

			string fileName = Path.GetFileName(filePath);

			Drawing drawing = new Drawing(new OpenXmlElement[] {
				new wp.Inline (
					new OpenXmlElement[] {
						new wp.Extent() { Cx = width, Cy = height },
						new wp.EffectExtent() { LeftEdge=0, TopEdge=0, RightEdge=0, BottomEdge=0 },
						new wp.DocProperties() { Id = shapeId, Name = imageName },
						new wp.NonVisualGraphicFrameDrawingProperties(
							new A.GraphicFrameLocks() { NoChangeAspect = true }
						),
						new A.Graphic(
							new A.GraphicData (
								new pic.Picture(
									new pic.NonVisualPictureProperties(
										new pic.NonVisualDrawingProperties() { Id = imageId, Name = fileName },
										new pic.NonVisualPictureDrawingProperties ()
									),
									new pic.BlipFill (
										new A.Blip () { Embed = relId, CompressionState = A.BlipCompressionValues.Print },
										new A.Stretch (new A.FillRectangle())
									),
									new pic.ShapeProperties (
										new A.Transform2D (
											new A.Offset()
											{
												X = 0L,
												Y = 0L
											},
											new A.Extents() { Cx = width, Cy = height }
										),
										new A.PresetGeometry (new A.AdjustValueList ()) { Preset = A.ShapeTypeValues.Rectangle }
									)
								)
							) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }
						)
					}
					)
				{
					DistanceFromTop = 0,
					DistanceFromBottom = 0,
					DistanceFromLeft = 0,
					DistanceFromRight = 0
				}
			});

			return drawing;
		}

		#endregion

		/// <summary>
		/// Always returns false with empty outputs and does not change the document.
		/// </summary>
		public bool DeleteField(out string fldText, DestDepthOption destDepthOption, out BoundaryType boundaryType)
		{
			fldText = "";
			boundaryType = BoundaryType.NoBoundary;

			return false;
		}

		/// <summary>
		/// Default borders are single lines of size 4 in eighths of a point, so half a point, in
		/// automatic color, on every outer and inner edge.
		/// </summary>
		internal TableProperties CreateDefTableProps()
		{
			TableProperties tblProp = new TableProperties();
			TableBorders borders = new TableBorders();

			borders.Append(new TopBorder() { Val = new EnumValue<BorderValues>(BorderValues.Single), Color = "auto", Size = 4, Space = 0 });
			borders.Append(new LeftBorder() { Val = new EnumValue<BorderValues>(BorderValues.Single), Color = "auto", Size = 4, Space = 0 });
			borders.Append(new BottomBorder() { Val = new EnumValue<BorderValues>(BorderValues.Single), Color = "auto", Size = 4, Space = 0 });
			borders.Append(new RightBorder() { Val = new EnumValue<BorderValues>(BorderValues.Single), Color = "auto", Size = 4, Space = 0 });
			borders.Append(new InsideHorizontalBorder() { Val = new EnumValue<BorderValues>(BorderValues.Single), Color = "auto", Size = 4, Space = 0 });
			borders.Append(new InsideVerticalBorder() { Val = new EnumValue<BorderValues>(BorderValues.Single), Color = "auto", Size = 4, Space = 0 });

			tblProp.Append(borders);
			return tblProp;
		}

		/// <summary>
		///  Ends old table, if any, and starts a new one
		/// </summary>
		public bool BeginTable()
		{
			// Only one table can be open at a time.
			try
			{
				if (_table != null)
					return false;

				// A marker at the end has no node to anchor to, so it is first moved to the last
				// insertion position.
				if (m_curPos.AtEnd)
				{
					FindLastInsPos(m_curPos);
					m_mkrRepository.UpdateMarkerPos(m_curPos);
				}

				OpenXmlElement t = m_curPos.TopLevel.Node;
				OpenXmlElement par = t.Parent;
				// Climbs to the block-level element directly under Body that contains the
				// position; the table is inserted after it.
				while (par != null && !(par is Body))
				{
					t = par;
					par = par.Parent;
				}
				if (t == null || par == null)
					return false;

				_table = new Table();
				TableProperties tblProp = CreateDefTableProps();
				_table.AppendChild(tblProp);

				par.InsertAfter(_table, t);
				if (m_curPos.TopLevel.IsTextLevel())
				{
					TextMarkerLevel pl = (TextMarkerLevel)m_curPos.TopLevel;
					// The position is moved onto the table, so later row and cell calls place
					// their content inside it.
					pl.Node = _table;
					pl.SetTxtOffset((pl.NodeTxtOffset + pl.TxtOffset), 0, true);
				}
				return true;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Begins a new row; a row in OOXML references individual cells
		/// </summary>
		/// <param name="rowDef"></param>
		public bool BeginRow(DocxTblRowDef rowDef)
		{
			try
			{
				if (_table == null)
					return false;

				// Kept for BeginCell, which divides the line width by its ColCnt.
				_rowDef = rowDef;

				_row = new TableRow();
				_table.AppendChild(_row);
				return true;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Opens a cell in the current row. Requires an open table and row and no open cell.
		/// </summary>
		public bool BeginCell()
		{
			try
			{
				if (_table == null || _cell != null || _row == null)
					return false;
				int width;
				GetLineWidth(m_curPos, out width);

				// Default width of cell is divided equally, later on user can change the width
				int defWidth = width / _rowDef.ColCnt;

				// Create paragraph, run and text nodes
				Text text = new Text();

				Run run = new Run();
				Paragraph para = new Paragraph();

				run.AppendChild(text);
				para.AppendChild(run);

				_cell = new TableCell();
				// Dxa widths are twentieths of a point, the same unit GetLineWidth returns.
				_cell.TableCellProperties = new TableCellProperties
				{
					TableCellWidth = new TableCellWidth { Width = defWidth.ToString(), Type = TableWidthUnitValues.Dxa }
				};
				_cell.AppendChild(para);
				_row.AppendChild(_cell);

				if (m_curPos.TopLevel.IsTextLevel())
				{
					TextMarkerLevel pl = (TextMarkerLevel)m_curPos.TopLevel;
					// The position moves into the cell's empty Text, so inserted text goes into
					// the new cell.
					pl.Node = text;
					pl.SetTxtOffset((pl.NodeTxtOffset + pl.TxtOffset), 0, true);
				}
				return true;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		public bool EndCell()
		{
			try
			{
				if (_table == null || _cell == null || _row == null)
					return false;

				// Move pos. so behind last cell in row, which in Word is a null
				m_curPos.TopLevel.Node = _cell;
				m_curPos.TopLevel.AtNodeStart = false;
				_cell = null;
				return true;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		public bool EndRow()
		{
			try
			{
				if (_table == null || _row == null)
					return false;

                // Move pos. so behind last row in table, which in Word is a null
                m_curPos.TopLevel.Node = _row;
				m_curPos.TopLevel.AtNodeStart = false;
				_row = null;
				return true;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		public bool EndTable()
		{
			try
			{
				if (_table == null)
					return false;

				// Move pos. so that it will be outside table
				m_curPos.TopLevel.Node = _table;
				m_curPos.TopLevel.AtNodeStart = false;
				_table = null;
				return true;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}


		#region Line width functions

		/// <summary>
		/// Returns the text width in twips: page width minus left and right margins from the
		/// section properties that apply to the position's body-level element.
		/// </summary>
		private void GetLineWidth(DocxFormProcMkr pos, out int width)
		{
			OpenXmlElement node = pos.TopLevel.Node;
			// Find body node
			while (node != null)
			{
				OpenXmlElement parent = node.Parent;
				if (parent is Body)
					break;
				node = parent;
			}

			// Defaults to letter size
			uint pageWidth = 12240;	// used letter as fallback
			uint leftMargin = 1440;	//  ..
			uint rightMargin = 1440;	// ..

			SectionProperties sectProps;
			if (FindSectionProps(node, out sectProps) && sectProps != null)
			{
				// Scans the section's children, so a later PageSize or PageMargin overrides an
				// earlier one.
				OpenXmlElement sect = sectProps.FirstChild;
				while (sect != null)
				{
					if (sect is PageSize)
					{
						pageWidth = (uint)((PageSize)sect).Width;
					}
					else if (sect is PageMargin)
					{
						leftMargin = (uint)((PageMargin)sect).Left;
						rightMargin = (uint)((PageMargin)sect).Right;
					}
					sect = sect.NextSibling();
				}
			}
			width = (int)(pageWidth - leftMargin - rightMargin);
		}

		#endregion

		#region Append default break

		/// <summary>
		/// Appends a section break at the end of the document. It writes the marker text so callers
		/// can tell the section was not really ended, and gives the paragraph holding the break a
		/// next-page section type.
		/// </summary>
		public bool AppendDefaultBreak(string text)
		{
			try
			{
				// Moves to the last insertion position; if that is not a Text node, an insertion
				// point is created first.
				DocxUtil.FindLastInsPos(m_curPos, Doc.MainDocumentPart.Document);

				OpenXmlElement root = m_curPos.TopLevel.Node;

				if (!(root is Text))
				{
					DocxUtil.CreateInsertPos(m_curPos);
				}
				m_mkrRepository.UpdateMarkerPos(m_curPos);

				OpenXmlElement paraElm = m_curPos.TopLevel.Node;
				while (paraElm != null && !(paraElm is Paragraph))
				{
					paraElm = paraElm.Parent;
				}
				if (paraElm != null && paraElm.Parent != null && m_curPos.TopLevel.IsTextLevel())
				{
					TextMarkerLevel pl = (TextMarkerLevel)m_curPos.TopLevel;
					InsertEop();					// Insert new paragraph where we once were now
					InsertEop();					//... Do it again, this time Word will actually register the para-break in its xml

					bool ok = Insert(text);			// Insert the default-break-indicator, since the caller may use this understand we never really ended the section
					// Splits the paragraph after the inserted text and moves the position onto the
					// split-off element.
					SplitAt(m_curPos, paraElm.Parent, out OpenXmlElement splitElm);
					pl.Node = (splitElm);
					pl.SetTxtOffset((pl.NodeTxtOffset + pl.TxtOffset), 0, true);
					m_mkrRepository.UpdateMarkerPos(m_curPos);

					// Copy sectionprops from node into next para.. since this convoluted operation leaves it above us
					Paragraph node = GetParaNode(splitElm);
					// The section properties now sit on the following paragraph; a deep copy is
					// placed on the current paragraph instead.
					if (FindSectionProps(node.NextSibling(), out SectionProperties sectProp))//secProp is now the section of the next paragraph, which just got to copy
					{
						if (node.ParagraphProperties == null)
							node.ParagraphProperties = new ParagraphProperties();
						SectionProperties paraSectProp = (SectionProperties)sectProp.CloneNode(true);

						//Remove the section-type from the copy
						OpenXmlElement child = paraSectProp.FirstChild;
						// Any copied section type is dropped and replaced, so the new section
						// always begins on the next page.
						while (child != null && !(child is SectionType))
							child = child.NextSibling();
						child?.Remove();

						//Set the new section-type
						SectionType newType = new SectionType() { Val = SectionMarkValues.NextPage };
						paraSectProp.AppendChild(newType);

						//Add the section properties to the paragraph
						node.ParagraphProperties.SectionProperties = paraSectProp;
					}

					return ok;
				}

				return false;
			}
			catch (System.Exception ex)
			{
				SetError(ex.Message);
				return false;
			}
		}

		#endregion


		/// <summary>
		/// Always returns false and does not add a variable.
		/// </summary>
		public bool AddDocVar(string name, string val)
		{
			return false;
		}
		#endregion

		#endregion

		#region Overrides

		/// <summary>
		/// Called during traversal when a text node is entered; forced character properties and
		/// zoom are applied once to each run reached, after its native properties are read.
		/// </summary>
		internal override void OnVisitTextNode(Text txtNode)
		{
			// Push down character property overrides to the node level
			if (m_curPos.TopLevel.IsTextLevel())
			{
				TextMarkerLevel txtLvl = (TextMarkerLevel)m_curPos.TopLevel;
				if (txtLvl.HasForcedCharProps() && (txtNode.Parent is Run))
				{
					Run run = (Run)txtNode.Parent;
					if (run != _lastFormattedRun)
					{
						ReadNativeCharPropsFromRun(run);
						ProcessCharPropChanges(run, txtLvl);
					}
				}
			}
		}

		#endregion
		#region Run character property helper functions

		/// <summary>
		/// Looks for a direct child with the given local name. Finding it means the property is on
		/// unless w:val is "off", "0" or "false", compared without regard to case. Returns whether
		/// the element was found. Example: &lt;w:b w:val="0"/&gt; gives true with propVal false.
		/// </summary>
		internal bool GetCharProp(OpenXmlElement runProps, string charPropLocalName, out bool propVal)
		{
			propVal = false;

			OpenXmlElement elem = runProps.FirstChild;
			while (elem != null)
			{
				if (elem.LocalName == charPropLocalName)
				{
					propVal = true;
					if (elem.HasAttributes)
					{
						try
						{
							OpenXmlAttribute attr = elem.GetAttribute("val", WML);
							string refVal = attr.Value;
							if (refVal != null)
							{
								if (string.Compare(refVal, "off", true) == 0 || string.Compare(refVal, "0", true) == 0 || string.Compare(refVal, "false", true) == 0)
									propVal = false;
							}
						}
						catch (Exception) { }
					}

					return true;
				}

				elem = elem.NextSibling();
			}
			return false;
		}

		/// <summary>
		/// Resolves an on/off property in order: direct run properties, then the run's style or the
		/// default character style, then document defaults. The paragraph style is not consulted.
		/// </summary>
		internal bool IsRunCharBoolPropOn(Run run, string charPropLocalName)
		{
			RunProperties runProps = run.RunProperties;
			bool propVal = false;
			bool foundVal = false;
			if (runProps != null)
			{
				// Check run props
				foundVal = GetCharProp(runProps, charPropLocalName, out propVal);
				if (!foundVal)
				{
					// Check run-level style props
					Style style = null;
					if (runProps.RunStyle != null)
					{
						style = FindStyle(runProps.RunStyle.Val);
					}
					if (style == null)
					{
						style = GetDefaultStyle(StyleValues.Character);
					}
					if (style != null && style.StyleRunProperties != null)
					{
						foundVal = GetCharProp(style.StyleRunProperties, charPropLocalName, out propVal);
					}
				}
			}
			// Document defaults are also used when the run has no run properties at all.
			if (!foundVal)
			{
				// Check default doc props
				DocDefaults dd = GetDocDefaults();
				if (dd != null && dd.RunPropertiesDefault != null && dd.RunPropertiesDefault.RunPropertiesBaseStyle != null)
				{
					GetCharProp(dd.RunPropertiesDefault.RunPropertiesBaseStyle, charPropLocalName, out propVal);
				}
			}
			return propVal;
		}

		/// <summary>
		/// Resolves underline with the same order as IsRunCharBoolPropOn and returns a detached
		/// clone, so callers can store it or insert it elsewhere.
		/// </summary>
		internal Underline GetUnderlineProp(Run run)
		{
			RunProperties runProps = run.RunProperties;
			Underline ul = null;
			if (runProps != null)
			{
				// Check run props
				ul = runProps.Underline;
				if (ul == null)
				{
					// Check run-level style props
					Style style = null;
					if (runProps.RunStyle != null)
					{
						style = FindStyle(runProps.RunStyle.Val);
					}
					if (style == null)
					{
						style = GetDefaultStyle(StyleValues.Character);
					}
					if (style != null && style.StyleRunProperties != null)
					{
						ul = style.StyleRunProperties.Underline;
					}
				}
			}
			if (ul == null)
			{
				// Check default doc props
				DocDefaults dd = GetDocDefaults();
				if (dd != null && dd.RunPropertiesDefault != null && dd.RunPropertiesDefault.RunPropertiesBaseStyle != null)
				{
					ul = dd.RunPropertiesDefault.RunPropertiesBaseStyle.Underline;
				}
			}
			if (ul != null)
				return (Underline)ul.CloneNode(true);
			return null;
		}

		/// <summary>
		/// Maps CharProp values to WordprocessingML element names; unmapped values, including the
		/// leading and title caps modes, count as off.
		/// </summary>
		internal bool IsRunCharPropOn(Run run, CharProp prop)
		{
			switch (prop)
			{
				case CharProp.CP_CAPS:
					return IsRunCharBoolPropOn(run, "caps");
				case CharProp.CP_BOLD:
					return IsRunCharBoolPropOn(run, "b");
				case CharProp.CP_HIDDEN:
					return IsRunCharBoolPropOn(run, "vanish");
				case CharProp.CP_ITALICS:
					return IsRunCharBoolPropOn(run, "i");
				case CharProp.CP_SMALL_CAPS:
					return IsRunCharBoolPropOn(run, "smallCaps");
				case CharProp.CP_UNDERLINE:
					Underline ul = GetUnderlineProp(run);
					return IsUnderlineOn(ul);
				case CharProp.CP_STRIKE:
					return IsRunCharBoolPropOn(run, "strike");
				default:
					return false;
			}
		}

		internal void ImplementCharProp(CharProp prop, TextMarkerLevel txtLvl)
		{
			// Leading and title caps are applied as text changes during the field search, not as
			// run formatting.
			if (prop == CharProp.CP_LCAPS || prop == CharProp.CP_TCAPS)
				return;

			OpenXmlElement node = txtLvl.Node;
			if (node != null && node.Parent is Run)
			{
				Run run = (Run)node.Parent;

				bool forced = txtLvl.IsForcedCharPropOn(prop);
				bool bIsNative = IsRunCharPropOn(run, prop);


				if (run != _lastFormattedRun)
				{
					ReadNativeCharPropsFromRun(run);
				}

				// Nothing is written when the run already looks the way the forced state requires.
				if (forced != bIsNative)
				{
					// Note: Code assumes in ImplementCharProp that all run props are sepa-
					// rated into different text levels by the time the text level is turned off.
					// This must be assured by calling functions that handle the on-off properties
					// like bold and italic.
					if (!AtRunEnd(txtLvl))
					{
						if (AtRunStart(txtLvl))
							ProcessCharPropChange(run, prop, txtLvl);

						else
						{
							// If not at start or end of run, split the run and process the
							// next run, which will be the staring run of the forced character range:
							SplitAt(m_curPos, run.Parent);
							Run run2 = (Run)run.NextSibling();
							WriteNativeCharPropsToRun(run2);
						}
					}
				}
			}
		}

		/// <summary>
		/// Computes the target size as the native size scaled by the zoom percentage, and changes
		/// formatting only where it differs from the run's current effective size.
		/// </summary>
		internal void ImplementFontZoom(TextMarkerLevel txtLvl)
		{
			OpenXmlElement node = txtLvl.Node;
			if (node != null && node.Parent is Run)
			{
				Run run = (Run)node.Parent;

				DocxFontSize nativeSize = GetRunFontSize(run);
				if (run != _lastFormattedRun)
				{
					ReadNativeCharPropsFromRun(run);
				}
				DocxFontSize fmtSize = _nativeSize.Duplicate();
				if (txtLvl.IsFontZoomed())
				{
					int percent = txtLvl.GetFontZoom();
					fmtSize.IncreasePercent(percent);
				}

				if (DocxFontSize.CompareTo(fmtSize, nativeSize) != 0)
				{
					if (!AtRunEnd(txtLvl))
					{
						if (AtRunStart(txtLvl))
							ProcessZoomChange(run, txtLvl);

						else
						{
							// If not at start or end of run, split the run and process the
							// next run, which will be the staring run of the forced character range:
							SplitAt(m_curPos, run.Parent);
							Run run2 = (Run)run.NextSibling();
							WriteNativeCharPropsToRun(run2);
						}
					}
				}
			}
		}

		/// <summary>
		/// Splits every ancestor from right's parent up to, but not including, root, so that right
		/// becomes the first child at each level. Earlier siblings move into shallow clones
		/// inserted before. Example: a run holding texts A and B, split before B under the
		/// paragraph, becomes a run with A followed by the original run with B.
		/// </summary>
		internal void SplitBefore(OpenXmlElement right, OpenXmlElement root)
		{
			OpenXmlElement child = right;
			OpenXmlElement parent = right.Parent;
			while (parent != null && parent != root)
			{
				OpenXmlElement left = parent.CloneNode(false);
				OpenXmlElement child2 = parent.FirstChild;
				while (child2 != child)
				{
					OpenXmlElement next = child2.NextSibling();
					child2.Remove();
					left.AppendChild(child2);
					child2 = next;
				}

				// Shallow clones carry no children, so the parent's properties are copied into the
				// left part explicitly.
				DuplicateProperties(parent, left);

				parent.InsertBeforeSelf(left);
				child = parent;
				parent = parent.Parent;
			}
		}
		#endregion

		#region Hyperlink helper functions

		/// <summary>
		/// Returns the cached hyperlink character style, or finds or creates one in the style
		/// definitions part. Returns null when the document has no style definitions part.
		/// </summary>
		internal Style GetHyperlinkStyle()
		{
			if (_hyperlinkStyle != null)
				return _hyperlinkStyle;
			if (Doc.MainDocumentPart.StyleDefinitionsPart == null)
				return null;
			if (Doc.MainDocumentPart.StyleDefinitionsPart.Styles == null)
				Doc.MainDocumentPart.StyleDefinitionsPart.Styles = new Styles();
			Styles styles = Doc.MainDocumentPart.StyleDefinitionsPart.Styles;
			Style hyperlinkStyle = null;
			Style defParaStyle = null;
			OpenXmlElement elem = styles.FirstChild;
			// Scanning stops as soon as either a style named "Hyperlink" or the default character
			// style is found.
			while (elem != null && (hyperlinkStyle == null && defParaStyle == null))
			{
				if (elem is Style)
				{
					Style style = (Style)elem;

					if ((string)style.StyleName.Val == "Hyperlink")
					{
						hyperlinkStyle = style;
					}
					else if (style.Type == StyleValues.Character && (bool)style.Default)
					{
						defParaStyle = style;
					}
				}
				elem = elem.NextSibling();
			}

			// If no hyperlink style found, create a character style
			// as defined in ECMA 376, 2nd Ed., Part 1, Section 17.7.3.2
			// (Fields and Hyperlinks) with the following modifications
			// to the w:styleId and w:uiPriority attributes:
			// 
			// <w:styles ...>
			//		<w:style w:type="character" w:styleId="hyperlink">
			//			<w:name w:val="Hyperlink"/>
			//			<w:basedOn w:val="NORMAL_PARA_STYLE_ID"/>
			//			<w:uiPriority w:val="99"/>
			//			<w:unhideWhenUsed/>
			//			<w:rPr>
			//				<w:color w:val="0000FF" w:themecolor="hyperlink"/>
			//				<w:u w:val="single"/>
			//			</w:rPr>
			//		</w:style>
			// </w:styles>
			//
			if (hyperlinkStyle == null)
			{
				// Create default hyperlink style (see spec section 17.7.3.2)
				hyperlinkStyle = new Style();
				if (hyperlinkStyle.StyleName == null)
					hyperlinkStyle.StyleName = new StyleName();
				hyperlinkStyle.StyleName.Val = "Hyperlink";
				hyperlinkStyle.StyleId = new StringValue("hyperlink");
				hyperlinkStyle.Type = StyleValues.Character;
				// The new style is based on the default character style when one was seen, and is
				// appended to the styles so it is saved with the document.
				if (defParaStyle != null)
				{
					if (hyperlinkStyle.BasedOn == null)
						hyperlinkStyle.BasedOn = new BasedOn();
					hyperlinkStyle.BasedOn.Val = defParaStyle.StyleId;
				}
				if (hyperlinkStyle.UIPriority == null)
					hyperlinkStyle.UIPriority = new UIPriority();
				hyperlinkStyle.UIPriority.Val = 99;	// Spec says 99, read comment above
				if (hyperlinkStyle.UnhideWhenUsed == null)
					hyperlinkStyle.UnhideWhenUsed = new UnhideWhenUsed();
				hyperlinkStyle.UnhideWhenUsed.Val = OnOffOnlyValues.On;
				hyperlinkStyle.StyleRunProperties = new StyleRunProperties
				{
					Color = new Color
					{
						Val = "0000ff",
						ThemeColor = ThemeColorValues.Hyperlink
					},
					Underline = new Underline()
				};
				hyperlinkStyle.StyleRunProperties.Underline.Val = UnderlineValues.Single;


				styles.AppendChild(hyperlinkStyle);
			}

			_hyperlinkStyle = hyperlinkStyle;
			return _hyperlinkStyle;
		}

		/// <summary>
		/// Element kinds accepted as the direct parent of a run that is wrapped in a hyperlink.
		/// </summary>
		internal bool IsHyperlinkParent(OpenXmlElement node)
		{
			return (node is Paragraph || node is CustomXmlElement || node is Hyperlink
					|| node is SdtContentBlock || node is BidirectionalOverride);
		}

		private bool IsNonEmptyText(OpenXmlElement node)
		{
			return (node is Text && ((Text)node).Text.Length > 0);
		}

		/// <summary>
		/// Wraps the sibling runs between two positions in a Hyperlink element. Both positions must
		/// be in Text inside Runs that share the same valid parent; otherwise it returns without
		/// building a link.
		/// </summary>
		internal void ImplementHyperlink(DocxFormProcMkr startPos, DocxFormProcMkr endPos)
		{
			if (!startPos.TopLevel.IsTextLevel())
				return; // can't begin hyperlink outside of text level

			TextMarkerLevel startTxtLvl = (TextMarkerLevel)startPos.TopLevel;
			if (!(startTxtLvl.Node is Text))
				return; // can't begin hyperlink outside of text nodes

			Text startTxtElem = (Text)startTxtLvl.Node;
			if (!(startTxtElem.Parent is Run))
				return; // can't begin hyperlink not directly within run element

			Run startRun = (Run)startTxtElem.Parent;
			if (!IsHyperlinkParent(startRun.Parent))
				return; // not valid parent for hyperlink

			OpenXmlElement root = startRun.Parent;
			if (!Uri.IsWellFormedUriString(_hyperlinkAddress, UriKind.Absolute))
				return; // the hyperlink is not a well formed URI
			Uri cmpUri = new Uri(_hyperlinkAddress);

			// startNode becomes the first run inside the link. At the start of a text, split
			// before it; at or past its end, start at the next non-empty text; in the middle,
			// split at the position and take the following run.
			OpenXmlElement startNode;
			if (startTxtLvl.AtNodeStart ||
				(startTxtLvl.TxtOffset == 0 && startTxtElem.Text.Length > 0))
			{
				if (startTxtElem.PreviousSibling() != null)
				{
					SplitBefore(startTxtElem, root);
				}
				startNode = startTxtElem.Parent;
			}
			else if (startTxtLvl.TxtOffset >= startTxtElem.Text.Length)
			{
				OpenXmlElement nextTxtElem = startTxtElem;
				if (!FindNextMatchingNodeEx(ref nextTxtElem, root, x => { return IsNonEmptyText(x); }))
					return;
				if (nextTxtElem.PreviousSibling() != null)
				{
					SplitBefore(nextTxtElem, root);
				}
				startNode = nextTxtElem.Parent;
			}
			else
			{
				SplitAt(startPos, root);
				startNode = startPos.TopLevel.Node.Parent.NextSibling();
			}

			if (!endPos.TopLevel.IsTextLevel())
				return; // can't end a hyperlink outside of a text level
			TextMarkerLevel endTxtLvl = endPos.TopLevel as TextMarkerLevel;
			if (endTxtLvl == null)
				return; // can't end a hyperlink outside of a text level
			if (!(endTxtLvl.Node is Text))
				return; // can't end a hyperlink outside of text nodes

			Text endTxtElem = (Text)endTxtLvl.Node;
			if (!(endTxtElem.Parent is Run))
				return; // can't end hyperlink not directly within run element

			Run endRun = (Run)endTxtElem.Parent;
			if (!IsHyperlinkParent(endRun.Parent))
				return; // not valid parent for hyperlink

			OpenXmlElement rootEnd = endRun.Parent;
			if (root != rootEnd)
				return; // can't process anything but same parent nodes

			// When the link starts and ends in the same run, splitting that run for the end leaves
			// the start in a new run before it, so startNode is moved back to that run.
			bool bSplitRun = (startNode == endRun);

			// endNode is the first node after the link and is excluded; it is null when the link
			// runs to the end of the parent.
			OpenXmlElement endNode;
			if (endTxtLvl.AtNodeStart ||
				(endTxtLvl.TxtOffset == 0 && endTxtElem.Text.Length > 0))
			{
				if (endTxtElem.PreviousSibling() != null)
				{
					SplitBefore(endTxtElem, rootEnd);
					if (bSplitRun)
						startNode = startNode.PreviousSibling();
				}
				endNode = endTxtElem.Parent;
			}
			else if (endTxtLvl.TxtOffset >= endTxtElem.Text.Length)
			{
				OpenXmlElement nextTxtElem = endTxtElem.NextSibling();
				if (nextTxtElem != null)
				{
					SplitBefore(nextTxtElem, rootEnd);
					if (bSplitRun)
						startNode = startNode.PreviousSibling();
					endNode = nextTxtElem.Parent;
				}
				else
				{
					endNode = endRun.NextSibling();
				}
			}
			else
			{
				SplitAt(endPos, rootEnd);
				endNode = endTxtElem.Parent.NextSibling();
			}

			// Neighbors are captured before the runs are moved, so the link can be put back at the
			// same place.
			OpenXmlElement prevNode = startNode.PreviousSibling();
			OpenXmlElement nextNode = endNode;
			Style hyperlinkStyle = GetHyperlinkStyle();

			Hyperlink link = new Hyperlink
			{
				Id = _hyperlinkRelationship.Id,
				History = new OnOffValue(true)
			};

			OpenXmlElement elem = startNode;
			OpenXmlElement elem2;
			while (elem != endNode)
			{
				elem2 = elem.NextSibling();
				elem.Remove();

				// Each moved run gets the hyperlink style as its run style, creating run
				// properties when needed.
				if (elem is Run)
				{
					Run run = (Run)elem;
					if (run.RunProperties == null)
						run.RunProperties = new RunProperties();
					if (hyperlinkStyle != null)
					{
						if (run.RunProperties.RunStyle == null)
							run.RunProperties.RunStyle = new RunStyle();
						run.RunProperties.RunStyle.Val = hyperlinkStyle.StyleId;
					}
				}
				link.AppendChild(elem);
				elem = elem2;
			}

			if (prevNode != null)
			{
				prevNode.InsertAfterSelf(link);
			}
			else if (nextNode != null)
			{
				nextNode.InsertBeforeSelf(link);
			}
			else
			{
				root.AppendChild(link);
			}
		}

		#endregion

		#region Character variable helper functions

		/// <summary>
		/// Writes one property onto a run: the forced value while forced, otherwise the native
		/// value cached from the run. Once the property is no longer forced, its forced flag is
		/// cleared on the level.
		/// </summary>
		internal void ProcessCharPropChange(Run run, CharProp prop, TextMarkerLevel txtLvl)
		{
			if (prop == CharProp.CP_LCAPS || prop == CharProp.CP_TCAPS)
				return;

			bool forced = txtLvl.IsForcedCharPropOn(prop);
			if (prop == CharProp.CP_UNDERLINE)
			{
				Underline ul = GetUnderlineProp(run);
				bool bIsNative = IsUnderlineOn(ul);
				if (forced != bIsNative)
				{
					// Forcing underline writes a single underline; ending it restores a clone of
					// the native underline or removes the element.
					if (forced)
					{
						ul = new Underline();
						ul.Val = UnderlineValues.Single;
						SetRunUnderline(run, ul);
					}
					else if (_nativeUnderline == null)
					{
						SetRunUnderline(run, null);
					}
					else
					{
						SetRunUnderline(run, (Underline)_nativeUnderline.CloneNode(true));
					}
				}
			}
			else
			{
				SetRunCharProp(run, prop, (forced ? forced : ((_nativeProps & prop) == prop)));
			}
			if (!forced)
				txtLvl.ClearForcedCharProp(prop);
		}

		/// <summary>
		/// Writes the native size, scaled by the zoom percentage while zoom is on; once zoom is off
		/// the native size is restored and the zoom flag cleared.
		/// </summary>
		internal void ProcessZoomChange(Run run, TextMarkerLevel txtLvl)
		{
			bool fZoom = txtLvl.IsFontZoomed();
			DocxFontSize fmtSize = _nativeSize.Duplicate();
			if (fZoom)
			{
				DocxFontSize runSize = GetRunFontSize(run);
				int percent = txtLvl.GetFontZoom();
				fmtSize.IncreasePercent(percent);
			}
			SetRunFontSize(run, fmtSize);

			if (!fZoom)
			{
				txtLvl.ClearZoomSet();
			}
		}

		/// <summary>
		/// Passing null removes the run's direct underline so the inherited value applies.
		/// </summary>
		internal void SetRunUnderline(Run run, Underline underline)
		{
			RunProperties runProps = run.RunProperties;
			if (runProps == null)
			{
				runProps = new RunProperties();
				run.RunProperties = runProps;
			}
			runProps.Underline = underline;
		}

		/// <summary>
		/// An element is created only when turning a property on. Turning off a property the run
		/// does not set directly writes nothing, so the run keeps what its style or defaults
		/// supply.
		/// </summary>
		internal void SetRunCharProp(Run run, CharProp prop, bool bOn)
		{
			RunProperties runProps = run.RunProperties;
			if (runProps == null)
			{
				runProps = new RunProperties();
				run.RunProperties = runProps;
			}
			switch (prop)
			{
				case CharProp.CP_CAPS:
					if (runProps.Caps == null && bOn)
						runProps.Caps = new Caps();
					if (runProps.Caps != null)
						runProps.Caps.Val = bOn;
					break;
				case CharProp.CP_BOLD:
					if (runProps.Bold == null && bOn)
						runProps.Bold = new Bold();
					if (runProps.Bold != null)
						runProps.Bold.Val = bOn;
					break;
				case CharProp.CP_HIDDEN:
					if (runProps.Vanish == null && bOn)
						runProps.Vanish = new Vanish();
					if (runProps.Vanish != null)
						runProps.Vanish.Val = bOn;
					break;
				case CharProp.CP_ITALICS:
					if (runProps.Italic == null && bOn)
						runProps.Italic = new Italic();
					if (runProps.Italic != null)
						runProps.Italic.Val = bOn;
					break;
				case CharProp.CP_SMALL_CAPS:
					if (runProps.SmallCaps == null && bOn)
						runProps.SmallCaps = new SmallCaps();
					if (runProps.SmallCaps != null)
						runProps.SmallCaps.Val = bOn;
					break;
				case CharProp.CP_UNDERLINE:
					if (runProps.Underline == null && bOn)
						runProps.Underline = new Underline();
					if (runProps.Underline != null)
						runProps.Underline.Val = bOn ? UnderlineValues.Single : UnderlineValues.None;
					break;
				case CharProp.CP_STRIKE:
					if (runProps.Strike == null && bOn)
						runProps.Strike = new Strike();
					if (runProps.Strike != null)
						runProps.Strike.Val = bOn;
					break;
				case CharProp.CP_LCAPS:
				case CharProp.CP_TCAPS:
				default:
					break;
			}
		}

		/// <summary>
		/// Snapshots the effective formatting of run, from direct properties, styles and defaults,
		/// and remembers the run so repeated visits skip the lookup.
		/// </summary>
		internal void ReadNativeCharPropsFromRun(Run run)
		{
			_nativeProps = 0;
			if (IsRunCharPropOn(run, CharProp.CP_CAPS))
				_nativeProps |= CharProp.CP_CAPS;
			if (IsRunCharPropOn(run, CharProp.CP_BOLD))
				_nativeProps |= CharProp.CP_BOLD;
			if (IsRunCharPropOn(run, CharProp.CP_HIDDEN))
				_nativeProps |= CharProp.CP_HIDDEN;
			if (IsRunCharPropOn(run, CharProp.CP_ITALICS))
				_nativeProps |= CharProp.CP_ITALICS;
			if (IsRunCharPropOn(run, CharProp.CP_SMALL_CAPS))
				_nativeProps |= CharProp.CP_SMALL_CAPS;
			_nativeUnderline = GetUnderlineProp(run);
			if (IsRunCharPropOn(run, CharProp.CP_STRIKE))
				_nativeProps |= CharProp.CP_STRIKE;
			_nativeSize = GetRunFontSize(run);

			_nativeUnderline = GetUnderlineProp(run);

			_lastFormattedRun = run;
		}

		/// <summary>
		/// Makes a run's effective formatting match the cached native snapshot, writing only
		/// properties that differ. It is used on runs split off from a run whose formatting is
		/// about to change.
		/// </summary>
		internal void WriteNativeCharPropsToRun(Run run)
		{
			CharProp props = _nativeProps;
			bool bNative, bRun;

			// If native property does not agree with run property then correct it
			bNative = IsRunCharPropOn(run, CharProp.CP_CAPS);
			bRun = ((props & CharProp.CP_CAPS) == CharProp.CP_CAPS);
			if (bNative != bRun)
			{
				SetRunCharProp(run, CharProp.CP_CAPS, bRun);
			}
			// Each handled bit is cleared from props; every bit is tested before it is cleared, so
			// the order of the tests is irrelevant.
			props &= ~CharProp.CP_CAPS;
			bNative = IsRunCharPropOn(run, CharProp.CP_BOLD);
			bRun = ((props & CharProp.CP_BOLD) == CharProp.CP_BOLD);
			if (bNative != bRun)
			{
				SetRunCharProp(run, CharProp.CP_BOLD, bRun);
			}
			props &= ~CharProp.CP_BOLD;
			bNative = IsRunCharPropOn(run, CharProp.CP_HIDDEN);
			bRun = ((props & CharProp.CP_HIDDEN) == CharProp.CP_HIDDEN);
			if (bNative != bRun)
			{
				SetRunCharProp(run, CharProp.CP_HIDDEN, bRun);
			}
			props &= ~CharProp.CP_HIDDEN;
			bNative = IsRunCharPropOn(run, CharProp.CP_ITALICS);
			bRun = ((props & CharProp.CP_ITALICS) == CharProp.CP_ITALICS);
			if (bNative != bRun)
			{
				SetRunCharProp(run, CharProp.CP_ITALICS, bRun);
			}
			props &= ~CharProp.CP_ITALICS;
			bNative = IsRunCharPropOn(run, CharProp.CP_SMALL_CAPS);
			bRun = ((props & CharProp.CP_SMALL_CAPS) == CharProp.CP_SMALL_CAPS);
			if (bNative != bRun)
			{
				SetRunCharProp(run, CharProp.CP_SMALL_CAPS, bRun);
			}
			props &= ~CharProp.CP_SMALL_CAPS;
			Underline ul = GetUnderlineProp(run);
			bNative = IsUnderlineOn(ul);
			bRun = IsUnderlineOn(_nativeUnderline);
			if (bNative != bRun)
			{
				if (_nativeUnderline == null)
					SetRunUnderline(run, null);
				else
					SetRunUnderline(run, (Underline)_nativeUnderline.CloneNode(true));
			}
			props &= ~CharProp.CP_UNDERLINE;
			bNative = IsRunCharPropOn(run, CharProp.CP_STRIKE);
			bRun = ((props & CharProp.CP_STRIKE) == CharProp.CP_STRIKE);
			if (bNative != bRun)
			{
				SetRunCharProp(run, CharProp.CP_STRIKE, bRun);
			}

			// Set font size
			DocxFontSize fmtSize = GetRunFontSize(run);
			if (DocxFontSize.CompareTo(fmtSize, _nativeSize) != 0)
			{
				SetRunFontSize(run, _nativeSize);
			}
		}

		/// <summary>
		/// A missing element or a missing value counts as off.
		/// </summary>
		internal bool IsUnderlineOn(Underline underline)
		{
			return (underline != null && underline.Val != null && !(underline.Val == UnderlineValues.None));
		}

		/// <summary>
		/// Resolves the effective font size in order: direct run properties, run style or default
		/// character style, paragraph style or default paragraph style, table style or default
		/// table style, then document defaults. IsSet is true only for a direct size. Example: sz
		/// "24", in half-points, gives Size 24, which is 12 pt.
		/// </summary>
		internal DocxFontSize GetRunFontSize(Run run)
		{
			FontSize fs = null;
			RunProperties runProps = run.RunProperties;
			bool bIsSet = false;
			if (runProps != null)
			{
				fs = runProps.FontSize;
				if (fs != null)
					bIsSet = true;
				if (fs == null)
				{
					// Check run-level style props
					Style style = null;
					if (runProps.RunStyle != null)
					{
						style = FindStyle(runProps.RunStyle.Val);
					}
					if (style == null)
					{
						style = GetDefaultStyle(StyleValues.Character);
					}
					if (style != null && style.StyleRunProperties != null)
					{
						fs = style.StyleRunProperties.FontSize;
					}
				}
			}
			if (fs == null)
			{
				OpenXmlElement para = run.Parent;
				while (!(para is Paragraph) && para != null)
					para = para.Parent;
				if (para != null)
				{
					// Check paragraph-level style props
					Paragraph node = (Paragraph)para;
					Style style = null;
					if (node.ParagraphProperties != null && node.ParagraphProperties.ParagraphStyleId != null)
					{
						style = FindStyle(node.ParagraphProperties.ParagraphStyleId.Val);
					}
					if (style == null)
					{
						style = GetDefaultStyle(StyleValues.Paragraph);
					}
					if (style != null && style.StyleRunProperties != null)
					{
						fs = style.StyleRunProperties.FontSize;
					}
				}
			}
			if (fs == null)
			{
				OpenXmlElement table = run.Parent;
				while (!(table is Table) && table != null)
					table = table.Parent;
				if (table != null)
				{
					// Check table-level style props
					Table node = (Table)table;
					TableProperties tp = null;
					foreach (OpenXmlElement currOpenXmlElement in node.ChildElements)
					{
						if (currOpenXmlElement is TableProperties)
						{
							tp = (TableProperties)currOpenXmlElement;
							break;
						}

					}
					Style style = null;
					if (tp != null && tp.TableStyle != null && tp.TableStyle.Val != null)
					{
						style = FindStyle(tp.TableStyle.Val);
					}
					if (style == null)
					{
						style = GetDefaultStyle(StyleValues.Table);
					}
					if (style != null && style.StyleRunProperties != null)
					{
						fs = style.StyleRunProperties.FontSize;
					}
				}
			}
			if (fs == null)
			{
				// Check doc-level props
				DocDefaults dd = GetDocDefaults();
				if (dd != null && dd.RunPropertiesDefault != null && dd.RunPropertiesDefault.RunPropertiesBaseStyle != null)
				{
					fs = dd.RunPropertiesDefault.RunPropertiesBaseStyle.FontSize;
				}
			}
			DocxFontSize size = new DocxFontSize();
			if (fs != null)
			{
				// Val must be numeric; otherwise int.Parse throws and the calling method records
				// the error.
				size.Size = int.Parse(fs.Val);
				if (bIsSet)
					size.IsSet = true;
			}
			return size;
		}

		/// <summary>
		/// Writes the size as direct run formatting, creating run properties and the size element
		/// when they are missing.
		/// </summary>
		internal void SetRunFontSize(Run run, DocxFontSize size)
		{
			RunProperties runProps = run.RunProperties;
			if (runProps == null)
			{
				runProps = new RunProperties();
				run.RunProperties = runProps;
			}
			if (runProps.FontSize == null)
			{
				runProps.FontSize = new FontSize();
			}
			runProps.FontSize.Val = size.Size.ToString();
		}
		/// <summary>
		/// The styles-with-effects part is searched before the plain style definitions part.
		/// </summary>
		internal Style FindStyle(string styleId)
		{
			Style st = FindStyle(Doc.MainDocumentPart.StylesWithEffectsPart, styleId);
			if (st == null)
				st = FindStyle(Doc.MainDocumentPart.StyleDefinitionsPart, styleId);
			return st;
		}

		internal Style FindStyle(StylesPart stylesPart, string styleId)
		{
			if (stylesPart == null)
				return null;
			return stylesPart.Styles.OfType<Style>().Where(s => s.StyleId.Value == styleId).FirstOrDefault();
		}

		/// <summary>
		/// Default styles are read only from the style definitions part.
		/// </summary>
		internal Style GetDefaultStyle(StyleValues styleType)
		{
			return GetDefaultStyle(Doc.MainDocumentPart.StyleDefinitionsPart, styleType);
		}

		internal Style GetDefaultStyle(StylesPart stylesPart, StyleValues styleType)
		{
			if (stylesPart == null)
				return null;
			return stylesPart.Styles.OfType<Style>().Where(s => s.Type == styleType && s.Default != null && s.Default.HasValue && s.Default.Value).FirstOrDefault();
		}

		internal DocDefaults GetDocDefaults()
		{
			if (Doc.MainDocumentPart.StyleDefinitionsPart != null
			&& Doc.MainDocumentPart.StyleDefinitionsPart.Styles != null)
			{
				return Doc.MainDocumentPart.StyleDefinitionsPart.Styles.DocDefaults;
			}
			return null;
		}

		/// <summary>
		/// True when the position is at the start of its node and no earlier sibling in the run
		/// holds entity content, so formatting can be changed on the run without splitting it.
		/// </summary>
		internal bool AtRunStart(TextMarkerLevel txtLvl)
		{
			if (!txtLvl.AtNodeStart)
				return false;

			OpenXmlElement node = txtLvl.Node;
			node = node.PreviousSibling();
			while (node != null)
			{
				if (ContainsEntityContent(node))
					return false;
				node = node.PreviousSibling();
			}
			return true;
		}

		/// <summary>
		/// True when the position is past the last character of its node and no later sibling holds
		/// entity content; nothing remains in the run to reformat.
		/// </summary>
		internal bool AtRunEnd(TextMarkerLevel txtLvl)
		{
			if (txtLvl.AtNodeStart)
				return false;

			OpenXmlElement node = txtLvl.Node;
			if (node is Text && txtLvl.TxtOffset < ((Text)node).Text.Length)
				return false;

			node = node.NextSibling();
			while (node != null)
			{
				if (ContainsEntityContent(node))
					return false;
				node = node.NextSibling();
			}
			return true;
		}

		/// <summary>
		/// Applies every property that has a forced flag on the level, then the zoom when one is
		/// set.
		/// </summary>
		private void ProcessCharPropChanges(Run run, TextMarkerLevel txtLvl)
		{
			if (txtLvl.IsForcedCharPropSet(CharProp.CP_CAPS))
				ProcessCharPropChange(run, CharProp.CP_CAPS, txtLvl);
			if (txtLvl.IsForcedCharPropSet(CharProp.CP_BOLD))
				ProcessCharPropChange(run, CharProp.CP_BOLD, txtLvl);
			if (txtLvl.IsForcedCharPropSet(CharProp.CP_HIDDEN))
				ProcessCharPropChange(run, CharProp.CP_HIDDEN, txtLvl);
			if (txtLvl.IsForcedCharPropSet(CharProp.CP_ITALICS))
				ProcessCharPropChange(run, CharProp.CP_ITALICS, txtLvl);
			if (txtLvl.IsForcedCharPropSet(CharProp.CP_SMALL_CAPS))
				ProcessCharPropChange(run, CharProp.CP_SMALL_CAPS, txtLvl);
			if (txtLvl.IsForcedCharPropSet(CharProp.CP_UNDERLINE))
				ProcessCharPropChange(run, CharProp.CP_UNDERLINE, txtLvl);
			if (txtLvl.IsForcedCharPropSet(CharProp.CP_STRIKE))
				ProcessCharPropChange(run, CharProp.CP_STRIKE, txtLvl);

			if (txtLvl.IsZoomSet())
			{
				ProcessZoomChange(run, txtLvl);
			}
		}

		#endregion

		#region Drawing Element IDs

		/// <summary>
		/// Returns an id not yet used by drawing elements in the main document and records it. An
		/// empty set gives 1; otherwise counting starts after the last id and skips used ones.
		/// Example: used {1, 2, 5} with last 5 gives 6.
		/// </summary>
		private UInt32 GetNextDrawingElementId()
		{
			LoadDrawingElementIds();

			UInt32 id;
			if (!_drawingElementIds.Any())
			{
				// None in the doc yet. (Or, no DrawingML at all).
				id = 1u;
			}
			else
			{
				id = _lastDrawingElementId + 1;
				while (_drawingElementIds.Contains(id))
					id++;
			}

			_drawingElementIds.Add(id);
			_lastDrawingElementId = id;
			return _lastDrawingElementId;
		}
		/// <summary>
		/// Runs once per instance and scans only the main document part.
		/// </summary>
		private void LoadDrawingElementIds()
		{
			if (_drawingElementIds != null)
				return;

			_drawingElementIds = new HashSet<UInt32>();

			IEnumerable<OpenXmlCompositeElement> elements = Doc.MainDocumentPart.Document.Descendants<OpenXmlCompositeElement>();

			UInt32 id = 0;
			// This is more liberal than it needs to be. The only elements with
			// Id attributes seem to be DocProperties, NonVisualDrawingProperties,
			// and NonVisualPictureItem.
			//
			foreach (OpenXmlCompositeElement elem in elements)
			{
				if (elem is A.NonVisualDrawingProperties)
				{
					id = ((A.NonVisualDrawingProperties)elem).Id;
					_drawingElementIds.Add(id);
				}
				else if (elem is pic.NonVisualDrawingProperties)
				{
					id = ((pic.NonVisualDrawingProperties)elem).Id;
					_drawingElementIds.Add(id);
				}
				else if (elem is dcc.NonVisualDrawingProperties)
				{
					id = ((dcc.NonVisualDrawingProperties)elem).Id;
					_drawingElementIds.Add(id);
				}
				else if (elem is wp.DocProperties)
				{
					id = ((wp.DocProperties)elem).Id;
					_drawingElementIds.Add(id);
				}

				// id keeps its last value across elements that carry none, so this test only
				// raises the maximum when a new id was read.
				if (id > _lastDrawingElementId)
					_lastDrawingElementId = id;
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Table row's width definition
		/// </summary>
		public class DocxTblRowDef
		{
			// member variables
			private int _colCnt;                        // number of columns to translate

			#region Properties

			/// <summary>
			/// Number of columns in a row; BeginCell divides the line width by it, so it must be
			/// non-zero.
			/// </summary>
			public int ColCnt
			{
				get { return _colCnt; }
				set { _colCnt = value; }
			}

			#endregion
		}

		/// <summary>
		/// Possible tokens, given by GetNextEntity()
		/// </summary>
		public enum EntityType
		{
			/// <summary>
			/// ET_NONE marks the end of the document, ET_PAR a paragraph mark, ET_CHAR text or
			/// field markers, ET_OTHER anything else.
			/// </summary>
			ET_NONE = 0,
			ET_OTHER = 1,
			ET_CHAR = 2,
			ET_PAR = 3
		}

		/// <summary>
		/// Codes passed to Insert(SymbolCode), which maps each one to a character or a document
		/// element.
		/// </summary>
		public enum SymbolCode
		{
			SC_LA = 0,
			SC_LB = 1,
			SC_LQ = 2,
			SC_NH = 3,
			SC_NS = 4,
			SC_OH = 5,
			SC_PB = 6,
			SC_PC = 7,
			SC_PM = 8,
			SC_RA = 9,
			SC_RQ = 10,
			SC_SC = 11,
			SC_TC = 12
		}

		#endregion
	}
}
