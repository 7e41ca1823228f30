/*
 * Scans a marker-based character stream for fields delimited by '«' and '»'. It either reads a
 * field's text in read-only mode or hands the field to the subclass for deletion, and it
 * upper-cases letters after whitespace when leading caps are in force. The base class owns a
 * cursor marker, a read-only nesting counter and the last error text, while concrete formats
 * supply character reading, positioning, deletion and insertion through the abstract members.
 * Initialize must run before GetNextField so the marker exists, and Dispose releases it through
 * Uninitialize. Many non-abstract members return a fixed result unless a subclass overrides them.
 */
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Utility;
using System;
using System.Linq;
using System.Text;


namespace EvmeDex.Platform.FormProc
{
	/// <summary>
	/// Bridges the field-scanning logic to a concrete document format; every public member except
	/// SetReadOnly, MergeParagraphs and Dispose checks disposal first and throws
	/// ObjectDisposedException afterwards.
	/// </summary>
	public abstract class CBaseDotCmdFormProc : IDotCmdFormProc, System.IDisposable
	{
		/// <summary>
		/// Last message passed to SetError; HasError treats an empty string as "no error".
		/// </summary>
		private string _error;
		/// <summary>
		/// Nesting counter, not a flag: each SetReadOnly(true) must be paired with a
		/// SetReadOnly(false), and read-only holds while the count is above zero.
		/// </summary>
		private int _nReadOnlyDepth;

		/// <summary>
		/// Cursor marker from AllocMarker, null until Initialize and again after Uninitialize;
		/// GetNextField records the current position into it.
		/// </summary>
		private IDotCmdMkr _pMkr;

		private bool _disposed = false;

		/// <summary>
		/// The error text starts empty, so HasError is false on a new instance.
		/// </summary>
		public CBaseDotCmdFormProc()	{
			_error = string.Empty;
			_nReadOnlyDepth = 0;
			_pMkr = null;
		}

		public CBaseDotCmdFormProc(string szFileName) {
			_error = string.Empty;
			_nReadOnlyDepth = 0;
			_pMkr = null;
		}

		/// <summary>
		/// Allocates the marker GetNextField relies on; calling it twice replaces the reference
		/// without freeing the first marker.
		/// </summary>
		public virtual bool Initialize() {
			ThrowIfDisposed();

			_pMkr = AllocMarker();
		
			return true;
		}

		/// <summary>
		/// Frees the marker only if one is held, so repeated calls are harmless.
		/// </summary>
		public virtual void Uninitialize() {
			ThrowIfDisposed();

			if (_pMkr != null) {
				FreeMarker(_pMkr);
				_pMkr = null;
			}
		}

		public virtual bool SaveAs(string szFileName) {
			ThrowIfDisposed();

			Util.NotImplemented();

			return false;
		}

		/// <summary>
		/// Advances to the next field. It returns false at end of input or on an unterminated
		/// field, and otherwise returns true with pBoundaryType telling why scanning stopped:
		/// FieldBoundary when a field was found, DestStart or DestEnd when a destination edge was
		/// hit first.
		/// </summary>
		public virtual bool GetNextField(out string pFldText, bool bDeleteField, DestDepthOption destDepthOption, out BoundaryType pBoundaryType) {
			ThrowIfDisposed();

			BeginGetNextField();

			pBoundaryType = BoundaryType.NoBoundary;

			pFldText = string.Empty;

			int pc;
			// The return value is ignored; this only stores the current position in _pMkr.
			GetPos(_pMkr);
			// The depths are captured once at the start position, so leading caps is judged by
			// those depths for the whole scan, not re-read per character.
			SDotCmdCharProps fp = new SDotCmdCharProps();

			// Subclass may set SDotCmdCharProps to something other than default.
			fp.CopyStateDepths(GetCharProps(_pMkr));

			bool fResult = true;

			while (true) {
				fResult = ReadNextChar(out pc, destDepthOption, out pBoundaryType);
				// A destination edge ends the scan with fResult still true but no field, so the
				// field-reading block below is skipped.
				if (!fResult || pBoundaryType == BoundaryType.DestStart || pBoundaryType == BoundaryType.DestEnd) {
					break;
				}

				// A doubled '«' is a literal character, not a field start. For example, with
				// bDeleteField set, "a««b" becomes "a«b" and scanning goes on past it.
				if (pc == '«' && pBoundaryType == BoundaryType.FieldBoundary) {
					// for literal left angle quote inside °< >°, we need to peek next char
					if (PeekNextChar(out pc, DestDepthOption.CurDestOnly) && pc == '«') {
						ReadNextChar(out pc, destDepthOption, out pBoundaryType);
						// Remove the ANOTHER one from here
						if (!IsReadOnly() && bDeleteField)
						{
							// Removes the second '«' so only the single literal remains in the
							// output.
							DeleteCurChar();
						}

						// The pair was text, not a boundary, so the boundary is cleared before
						// reading on.
						pBoundaryType = BoundaryType.NoBoundary;
						continue;
					}
					else {
						//	inner "BEGIN_FIELD"
						pBoundaryType = BoundaryType.FieldBoundary;
						// A lone '«' opens a field; the loop ends with the cursor just past it.
						pc = '«';
						break;
					}
				}

				// In read-only mode characters are only passed over, never rewritten.
				if (IsReadOnly()) continue;

				bool bIsChar;
				int nChar;

				// Leading caps: a lowercase letter whose previous entity is a whitespace character
				// is rewritten upper-case in place; for example " word" becomes " Word".
				if (fp._forcedLeadingCapsDepth > 0 && GetPrevEntity(out bIsChar, out nChar) && bIsChar && char.IsWhiteSpace((char)nChar) && char.IsLower((char)pc)) {
					SetEntityChar(char.ToUpper((char)pc));
				}
			}

			// Runs only when a field opener was found and reading did not fail.
			if (fResult && pBoundaryType == BoundaryType.FieldBoundary) {
				if (bDeleteField) {
					// The subclass removes the field from the document and supplies its text.
					fResult = DeleteField(out pFldText, destDepthOption);
				}
				else {
					// Reading the field body must not alter the document, so read-only is raised
					// for the loop and lowered again below.
					SetReadOnly(true);

					pc = 0;

					// pFldText is empty here, so the builder collects only the body; for "«name»"
					// the result is "name" without either marker.
					StringBuilder sb = new StringBuilder(pFldText);

					while (true) {
						BoundaryType bt;

						// The scan stops at '»', at another field boundary or at end of input;
						// only the first case means the field closed.
						if (!ReadNextChar(out pc, destDepthOption, out bt) || pc == '»' || bt == BoundaryType.FieldBoundary) break; // Got EndOfField or ran off end.

						char ch = (char)pc;

						sb.Append(ch);
					}

					pFldText = sb.ToString();

					// Hitting a nested field or the end of input first leaves pc other than '»',
					// which fails the call and records the error.
					if (pc != '»') {
						SetError("No end-of-field marker was found.");
						fResult = false;
					}

					SetReadOnly(false);
				}
			}

			// The hook runs on every path that passed disposal, matching the BeginGetNextField
			// call above.
			EndGetNextField();

			return fResult;
		}

		public virtual bool InsertFile(string szFileName) {
			ThrowIfDisposed();

			return false;
		}

		/// <summary>
		/// Wraps the text in field markers and inserts it as hidden, so "x" is inserted as "«x»";
		/// the text itself is not escaped, and the result is always true.
		/// </summary>
		public virtual bool InsertHiddenField(string szFieldText) {
			ThrowIfDisposed();

			StringBuilder sbFldText = new StringBuilder();

			sbFldText.Append('«');
			sbFldText.Append(szFieldText);
			sbFldText.Append('»');

			// Begin and End bracket the Insert so the hidden property covers exactly the inserted
			// characters.
			BeginCharProp(CharProp.CP_HIDDEN);
			Insert(sbFldText.ToString());
			EndCharProp(CharProp.CP_HIDDEN);

			return true;
		}

		public virtual bool GetNextEntity(out EntityType pEntityType, out int pnChar) {
			ThrowIfDisposed();

			pEntityType = EntityType.ET_NONE;
			pnChar = 0;

			return false;
		}

		/// <summary>
		/// Reports the entity at the cursor without skipping spaces; inField is true only when that
		/// entity was read successfully and is the character '«'.
		/// </summary>
		public virtual bool GetCurEntity(out bool pbIsChar, out int pnChar, out bool inField) {
			ThrowIfDisposed();

			bool fOk = GetNextEntity(out pbIsChar, out pnChar, false);
			inField = fOk && pbIsChar && pnChar == '«';

			return fOk;
		}

		public virtual bool DeleteCurEntity() {
			ThrowIfDisposed();
			return false;
		}

		public virtual SDotCmdCharProps GetCharProps(IDotCmdMkr pPos) {
			ThrowIfDisposed();
			return new SDotCmdCharProps();
		}

		/// <summary>
		/// Does not check disposal, so PeekNextChar and GetNextField can always restore the depth.
		/// </summary>
		public virtual bool SetReadOnly(bool bReadOnly) {
			if (bReadOnly)
				_nReadOnlyDepth++;
			else
				_nReadOnlyDepth--;

			return true;
		}

		/// <summary>
		/// Overwrites any earlier message; only the most recent error is kept.
		/// </summary>
		public virtual bool SetError(string szError) {
			ThrowIfDisposed();

			_error = szError;

			return true;
		}

		public virtual string GetErrorTxt() {
			ThrowIfDisposed();
			return _error;
		}

		public virtual bool HasError() {
			ThrowIfDisposed();
			return !string.IsNullOrEmpty(_error);
		}

		public virtual long GetTextLength() {
			ThrowIfDisposed();
			return 0;
		}

		public virtual bool GetText(out string pBuff) {
			ThrowIfDisposed();

			pBuff = string.Empty;

			return false;
		}

		public virtual bool SetText(string pData) {
			ThrowIfDisposed();

			return false;
		}

		public virtual long GetDataLength() {
			ThrowIfDisposed();
			return 0;
		}

		public virtual bool GetData(byte[] pvBuff, int lBuffSize) {
			ThrowIfDisposed();
			return false;
		}

		public virtual bool ProcessAmpersandsForDisplay(uint af) {
			ThrowIfDisposed();
			return false;
		}

		public virtual ITblRowDef CreateTblRowDef() {
			ThrowIfDisposed();
			return null;
		}

		public virtual void FreeTblRowDef(ITblRowDef pTblRowDef) {
			ThrowIfDisposed();
		}

		public virtual bool BeginTable() {
			ThrowIfDisposed();
			return false;
		}

		public virtual bool BeginRow(ITblRowDef pRowDef) {
			ThrowIfDisposed();
			return false;
		}

		public virtual bool BeginCell() {
			ThrowIfDisposed();
			return true;
		}

		public virtual bool EndCell() {
			ThrowIfDisposed();
			return false;
		}

		public virtual bool EndRow() {
			ThrowIfDisposed();
			return false;
		}

		public virtual bool EndTable() {
			ThrowIfDisposed();
			return false;
		}

		public virtual bool InTable() {
			ThrowIfDisposed();
			return false;
		}

		public virtual bool AppendDefaultBreak(string szText) {
			ThrowIfDisposed();
			return false;
		}

		public virtual bool AddDocVar(string szName, string szValue) {
			ThrowIfDisposed();
			return false;
		}

		/// <summary>
		/// Format-specific operations each concrete document type must provide; GetNextField,
		/// PeekNextChar, InsertHiddenField, GetCurEntity and the marker life cycle are built on
		/// them.
		/// </summary>
		public abstract bool DeleteField(out string pFldText, DestDepthOption destDepthOption);
		public abstract bool DeleteCurChar();
		public abstract bool GetPrevEntity(out bool isChar, out int character);
		public abstract bool GetNextEntity(out bool pbIsChar, out int pnChar, bool bSkipSpace);
		public abstract bool SetEntityChar(int character);
		public abstract bool BeginCharProp(CharProp prop);
		public abstract bool EndCharProp(CharProp prop);
		public abstract bool BeginFontName(string fontName);
		public abstract bool EndFontName();
		public abstract bool BeginFontZoom(int percent);
		public abstract bool EndFontZoom();
		public abstract bool BeginLink(string target);
		public abstract bool EndLink();
		public abstract bool Insert(string text);
		public abstract bool Insert(SymbolCode sc);
		public abstract IDotCmdMkr AllocMarker();
		public abstract void FreeMarker(IDotCmdMkr mkr);
		public abstract bool GetPos(IDotCmdMkr mkr);
		public abstract bool SetPos(IDotCmdMkr mkr);
		protected abstract bool ReadNextChar(out int pc, DestDepthOption destDepthOption, out BoundaryType pBoundaryType);
		/// <summary>
		/// True while any SetReadOnly(true) is still unmatched; subclasses can read it too.
		/// </summary>
		protected bool IsReadOnly() {
			ThrowIfDisposed();
			return _nReadOnlyDepth > 0;
		}
		protected abstract void DeleteEOP();
		/// <summary>
		/// Delegates entirely to the subclass's DeleteEOP.
		/// </summary>
		public void MergeParagraphs() {
			DeleteEOP();
		}
		public abstract void ReverseMergeParagraphs();
		protected virtual void BeginGetNextField() { ThrowIfDisposed(); }
		protected virtual void EndGetNextField() { ThrowIfDisposed(); }

		/// <summary>
		/// Reads one character ahead and then puts the cursor back, so the next ReadNextChar sees
		/// the same character again. It returns false when no marker can be allocated or when the
		/// read fails.
		/// </summary>
		protected bool PeekNextChar(out int pc, DestDepthOption destDepthOption) {
			ThrowIfDisposed();

			pc = 0;

			// A private temporary marker keeps _pMkr untouched.
			IDotCmdMkr mkrPos = AllocMarker();

			if (mkrPos != null) {
				// Read-only during the peek keeps the look-ahead from changing the document.
				SetReadOnly(true);

				bool bRetVal = false;

				if (GetPos(mkrPos)) {
					BoundaryType bt;
					bRetVal = ReadNextChar(out pc, destDepthOption, out bt);
				}

				// The position is restored even if GetPos failed, then read-only is lowered and
				// the marker freed, in that order.
				SetPos(mkrPos);

				SetReadOnly(false);

				FreeMarker(mkrPos);

				return bRetVal;
			}

			return false;
		}

		/// <summary>
		/// Suppressing finalization is harmless here: the class declares no finalizer.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the first call does work; later calls return at once.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (_disposed) return;

			if (disposing) {
				// Uninitialize runs before _disposed is set, so its own disposal check still
				// passes while it frees the marker.
				Uninitialize();
			}

			_disposed = true;
		}

		/// <summary>
		/// Shared guard for the public members; the message includes the runtime type name.
		/// </summary>
		private void ThrowIfDisposed() {
			if (_disposed) {
				throw new ObjectDisposedException(string.Format("Attempt to use a Disposed() '{0}'.", GetType().FullName));
			}
		}
	}
}
