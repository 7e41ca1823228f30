/*
 * Adapts the core DOCX form processor to the generic IDotCmdFormProc interface. Most calls are
 * forwarded as they are, with enum values translated between the interface's types and the core's
 * nested types, and char results widened to int. The wrapper owns its core whichever constructor
 * made it, and Dispose closes and drops that core. Initialize allocates a working marker that
 * Uninitialize releases. The markers and row definitions it hands out are CDocxDotCmdMkr and
 * CDocxTblRowDef instances, and GetPos, SetPos and BeginRow accept only those types back.
 */
using System;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	public class DocxDotCodeFormProcWrapper : IDotCmdFormProc
	{
		/// <summary>
		/// Dispose sets this to null, and every forwarding method dereferences it, so the wrapper
		/// cannot be used after Dispose.
		/// </summary>
		DocxDotCodeFormProc _coreFormProc;
		/// <summary>
		/// Nesting count for SetReadOnly: two calls with true need two calls with false to bring it
		/// back to zero.
		/// </summary>
		int _readOnlyDepth;
		/// <summary>
		/// Working marker owned by the Initialize/Uninitialize pair; it is null before Initialize
		/// and after Uninitialize.
		/// </summary>
		IDotCmdMkr _mkr;

		public DocxDotCodeFormProcWrapper(string filePath, IIdGenerator idGenerator)
		{
			_coreFormProc = new DocxDotCodeFormProc( filePath, true, idGenerator );
		}

		public DocxDotCodeFormProcWrapper( DocxDotCodeFormProc fp )
		{
			// The supplied core becomes owned by the wrapper, and Dispose closes it even though
			// the caller created it.
			_coreFormProc = fp;
		}

		public void Dispose()
		{
			// The null check makes a second Dispose a no-op.
			if ( _coreFormProc != null )
			{
				_coreFormProc.Close();
				_coreFormProc = null;
			}
		}

		public DocxDotCodeFormProc CoreFormProc
		{
			get { return _coreFormProc; }
		}

		public bool Initialize()
		{
			_mkr = AllocMarker();
			return true;
		}

		public void Uninitialize()
		{
			if ( _mkr != null )
			{
				FreeMarker( _mkr );
				_mkr = null;
			}
		}

		public bool SaveAs( string fileName )
		{
			return _coreFormProc.SaveAs( fileName );
		}

		// deleteField indicates whether to delete field as part of GetNextField
		public bool GetNextField( out string fieldText, bool deleteField, DestDepthOption destDepthOption, out BoundaryType boundaryType )
		{
			// Defaults are set first so that a failed call reports NoBoundary; fieldText is then
			// overwritten by the core's own out value.
			fieldText = "";
			boundaryType = BoundaryType.NoBoundary;

			DocxBaseFormProc.DestDepthOption destOpt;
			// Each depth option maps to the core value of the same name; any other value throws
			// NotSupportedException before the core is called.
			switch ( destDepthOption )
			{
				case DestDepthOption.CurDestOnly: destOpt = DocxBaseFormProc.DestDepthOption.CurDestOnly; break;
				case DestDepthOption.AllDest: destOpt = DocxBaseFormProc.DestDepthOption.AllDest; break;
				default: throw new NotSupportedException();
			}

			bool fResult;
			DocxBaseFormProc.BoundaryType inBoundaryType;

			fResult = _coreFormProc.GetNextField( out fieldText, deleteField, destOpt, out inBoundaryType );

			// The boundary is translated only on success; a core value outside these four cases
			// leaves NoBoundary.
			if ( fResult )
			{
				switch ( inBoundaryType )
				{
					case DocxBaseFormProc.BoundaryType.NoBoundary: boundaryType = BoundaryType.NoBoundary; break;
					case DocxBaseFormProc.BoundaryType.FieldBoundary: boundaryType = BoundaryType.FieldBoundary; break;
					case DocxBaseFormProc.BoundaryType.DestStart: boundaryType = BoundaryType.DestStart; break;
					case DocxBaseFormProc.BoundaryType.DestEnd: boundaryType = BoundaryType.DestEnd; break;
				}
			}
			return fResult;
		}

		public bool GetPrevEntity( out bool isChar, out int character )
		{
			isChar = false;
			character = 0;

			bool fResult;
			bool isCharEntity;
			char ch;

			// The core reports a char, which is widened to int, so 'A' comes back as 65; if the
			// core fails, isChar stays false and character stays 0.
			fResult = _coreFormProc.GetPrevEntity( out isCharEntity, out ch );
			if ( fResult )
			{
				isChar = isCharEntity;
				character = ch;
			}

			return fResult;
		}

		public bool GetNextEntity( out bool isChar, out int character, bool skipSpace )
		{
			isChar = false; character = 0;

			bool fResult;
			bool isCharEntity;
			char ch;

			fResult = _coreFormProc.GetNextEntity( out isCharEntity, out ch, skipSpace );
			if ( fResult )
			{
				isChar = isCharEntity;
				character = ch;
			}

			return fResult;
		}

		public bool GetNextEntity( out EntityType entityType, out int character )
		{
			character = 0;
			entityType = EntityType.ET_NONE;

			bool fResult;

			DocxDotCodeFormProc.EntityType coreEntityType;
			char entityChar;

			// On failure entityType stays ET_NONE and character stays 0; on success with a kind
			// not listed below, character is still set but entityType stays ET_NONE.
			fResult = _coreFormProc.GetNextEntity( out coreEntityType, out entityChar );
			if ( fResult )
			{
				character = entityChar;
				switch ( coreEntityType )
				{
					case DocxDotCodeFormProc.EntityType.ET_NONE: entityType = EntityType.ET_NONE; break;
					case DocxDotCodeFormProc.EntityType.ET_OTHER: entityType = EntityType.ET_OTHER; break;
					case DocxDotCodeFormProc.EntityType.ET_CHAR: entityType = EntityType.ET_CHAR; break;
					case DocxDotCodeFormProc.EntityType.ET_PAR: entityType = EntityType.ET_PAR; break;
				}
			}

			return fResult;
		}

		public bool GetCurEntity( out bool isChar, out int character, out bool inField )
		{
			character = 0;
			inField = false;
			isChar = false;

			bool isCharEntity;
			char ch;
			bool inFieldChar;

			// inField is copied along with the character; all three outputs stay false or 0 if the
			// core fails.
			bool fResult = _coreFormProc.GetCurEntity( out isCharEntity, out ch, out inFieldChar );
			if ( fResult )
			{
				isChar = isCharEntity;
				character = ch;
				inField = inFieldChar;
			}

			return fResult;
		}

		public bool DeleteCurEntity()
		{
			return _coreFormProc.DeleteCurEntity();
		}

		public bool SetEntityChar( int c )
		{
			// c is narrowed to a UTF-16 char before it reaches the core.
			return _coreFormProc.SetEntityChar( (char)c );
		}

		/// <summary> begin character property </summary>
		public bool BeginCharProp( CharProp prop )
		{
			return _coreFormProc.BeginCharProp( prop );
		}

		/// <summary> end character property </summary>
		public bool EndCharProp( CharProp prop )
		{
			return _coreFormProc.EndCharProp( prop );
		}

		/// <summary> set character font property </summary>
		public bool BeginFontName( string fontName )
		{
			return _coreFormProc.BeginFontName( fontName );
		}

		/// <summary> end character font property </summary>
		public bool EndFontName()
		{
			return _coreFormProc.EndFontName();
		}

		/// <summary> set character font point size </summary>
		public bool BeginFontZoom( int percent )
		{
			return _coreFormProc.BeginFontZoom( percent );
		}

		/// <summary> end character font point size </summary>
		public bool EndFontZoom()
		{
			return _coreFormProc.EndFontZoom();
		}

		public bool BeginLink( string target )
		{
			// The core also returns an id for the new link, but that id is not passed on to
			// callers.
			string linkId;
			return _coreFormProc.BeginLink( target, out linkId );
		}

		public bool EndLink()
		{
			return _coreFormProc.EndLink();
		}

		public bool SetReadOnly( bool bReadOnly )
		{
			// A count rather than a flag, so nested read-only sections can each switch it on and
			// off; the call always reports success.
			if ( bReadOnly ) _readOnlyDepth++;
			else _readOnlyDepth--;
			return true;
		}

		/// <summary> insert some specified text </summary>
		public bool Insert( string text )
		{
			return _coreFormProc.Insert( text );
		}

		/// <summary> insert a special symbol </summary>
		public bool Insert( SymbolCode sc )
		{
			DocxDotCodeFormProc.SymbolCode scc;
			// Each of the thirteen symbol codes maps to the core code of the same name; any other
			// value throws NotSupportedException instead of returning false.
			switch ( sc )
			{
				case SymbolCode.SC_LA: scc = DocxDotCodeFormProc.SymbolCode.SC_LA; break;
				case SymbolCode.SC_LB: scc = DocxDotCodeFormProc.SymbolCode.SC_LB; break;
				case SymbolCode.SC_LQ: scc = DocxDotCodeFormProc.SymbolCode.SC_LQ; break;
				case SymbolCode.SC_NH: scc = DocxDotCodeFormProc.SymbolCode.SC_NH; break;
				case SymbolCode.SC_NS: scc = DocxDotCodeFormProc.SymbolCode.SC_NS; break;
				case SymbolCode.SC_OH: scc = DocxDotCodeFormProc.SymbolCode.SC_OH; break;
				case SymbolCode.SC_PB: scc = DocxDotCodeFormProc.SymbolCode.SC_PB; break;
				case SymbolCode.SC_PC: scc = DocxDotCodeFormProc.SymbolCode.SC_PC; break;
				case SymbolCode.SC_PM: scc = DocxDotCodeFormProc.SymbolCode.SC_PM; break;
				case SymbolCode.SC_RA: scc = DocxDotCodeFormProc.SymbolCode.SC_RA; break;
				case SymbolCode.SC_RQ: scc = DocxDotCodeFormProc.SymbolCode.SC_RQ; break;
				case SymbolCode.SC_SC: scc = DocxDotCodeFormProc.SymbolCode.SC_SC; break;
				case SymbolCode.SC_TC: scc = DocxDotCodeFormProc.SymbolCode.SC_TC; break;
				default: throw new NotSupportedException();
			}
			return _coreFormProc.Insert( scc );
		}

		/// <summary> insert a file on storage </summary>
		public bool InsertFile( string fileName )
		{
			return _coreFormProc.InsertFile( fileName );
		}

		public bool InsertHiddenField( string fieldText )
		{
			return true;
		}

		public IDotCmdMkr AllocMarker()
		{
			// Each call makes a new marker, and that marker takes its own slot from the core when
			// it is constructed.
			return new CDocxDotCmdMkr( _coreFormProc );
		}

		public void FreeMarker( IDotCmdMkr mkr )
		{
		}

		public bool GetPos( IDotCmdMkr mkr )
		{
			// Only markers made by AllocMarker are understood, and any other IDotCmdMkr returns
			// false without reaching the core; with a known marker the result is true whatever the
			// core does.
			CDocxDotCmdMkr dotCmdMkr = mkr as CDocxDotCmdMkr;
			if ( dotCmdMkr == null ) return false;
			_coreFormProc.GetPos( dotCmdMkr.Pos() );
			return true;
		}

		public bool SetPos( IDotCmdMkr mkr )
		{
			// Same type check as GetPos, so a marker of another type leaves the position unchanged
			// and yields false.
			CDocxDotCmdMkr dotCmdMkr = mkr as CDocxDotCmdMkr;
			if ( dotCmdMkr == null ) return false;
			_coreFormProc.SetPos( dotCmdMkr.Pos() );
			return true;
		}

		public bool SetError( string errorText )
		{
			// Always reports success; the core keeps the text, which is read back through
			// GetErrorTxt and HasError.
			_coreFormProc.SetError( errorText );
			return true;
		}

		public string GetErrorTxt()
		{
			return _coreFormProc.GetError();
		}

		public bool HasError()
		{
			return _coreFormProc.HasError();
		}

		public long GetTextLength()
		{
			return 0;
		}

		public bool GetText( out string buff )
		{
			buff = "";
			return false;
		}

		public bool SetText( string pData )
		{
			return false;
		}

		public ITblRowDef CreateTblRowDef()
		{
			// Returns a fresh row definition on each call; callers set its column count through
			// SetColCnt.
			return new CDocxTblRowDef();
		}

		public void FreeTblRowDef( ITblRowDef tblRowDef )
		{
		}

		public bool BeginTable()
		{
			return _coreFormProc.BeginTable();
		}

		public bool BeginRow( ITblRowDef rowDef )
		{
			// A row definition of another ITblRowDef type returns false; for CDocxTblRowDef, the
			// wrapped core definition is handed over.
			CDocxTblRowDef docxTblRowDef = rowDef as CDocxTblRowDef;
			if ( docxTblRowDef == null ) return false;
			return _coreFormProc.BeginRow( docxTblRowDef.GetTblRowDef() );
		}

		public bool BeginCell()
		{
			return _coreFormProc.BeginCell();
		}

		public bool EndCell()
		{
			return _coreFormProc.EndCell();
		}

		public bool EndRow()
		{
			return _coreFormProc.EndRow();
		}

		public bool EndTable()
		{
			return _coreFormProc.EndTable();
		}

		public bool AppendDefaultBreak( string text )
		{
			return _coreFormProc.AppendDefaultBreak( text );
		}

		public bool AddDocVar( string name, string value )
		{
			return _coreFormProc.SetDocVar( name, value );
		}

		public void MergeParagraphs()
		{
			_coreFormProc.MergeWithNextParagraph();
		}

		public void ReverseMergeParagraphs()
		{
			_coreFormProc.MergeWithNextParagraphReverse();
		}
	}
}
