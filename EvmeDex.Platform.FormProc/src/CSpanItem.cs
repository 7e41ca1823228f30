using System.Collections.Generic;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.FormProc
{
	/// <summary>
	/// Span item that stores indices into the pools of the CSpanList that created it, not the
	/// statement or file name themselves.
	/// </summary>
	public class CSpanItem: ISpanItem
	{
		// data members
		string _psStartBkmk;
		string _psEndBkmk;
		CSpanList _pSpanList;		// ptr to the one and only span list that created this
		int _nStmtNdx;
		int _nFmtNdx;
		internal int _bkmkID;
		int _ndxSorted;	// index in document order (for sorting)
		SSpan _span;
		int _nFieldNum;
		int _nLangNdx;
		bool _bAnsd;
		List<int> _rptNdxs;
		int _nDlgListNdx;	// index of associated dlg list or -1 if none
		int _nValType;	// attribute name for validation, 0 for anonymous form field

		// private constructor
		private CSpanItem(CSpanList pSpanList)
		{
			Init(pSpanList);
		}
		private CSpanItem(string szStmt, string szFileName, STMT_TYPE type, CSpanList pSpanList)
		{
			// Init must run first because it assigns _pSpanList, which the two lookups below
			// dereference.
			Init(pSpanList);
			SStmt stmt;

			stmt._nFileNameNdx = _pSpanList.GetCmpFileNameNdx(szFileName);
			stmt._sStmt = szStmt;
			stmt._type = type;
			// Only the pool index is kept; GetStmt resolves it through the span list each time.
			_nStmtNdx = _pSpanList.GetStmtNdx(stmt);
		}

		/// <summary>
		/// -1 marks no statement, format, bookmark, language or dialog list, and the span starts as
		/// 0..0.
		/// </summary>
		private void Init(CSpanList pSpanList)
		{

			_psStartBkmk = string.Empty;
			_psEndBkmk = string.Empty;
			_nStmtNdx = -1;
			_nFmtNdx = -1;
			_bkmkID = -1;
			_pSpanList = pSpanList;
			_span._lStart = 0;
			_span._lEnd = 0;
			_nLangNdx = -1;
			_bAnsd = false;
			_nDlgListNdx = -1;
			// SetFmt is virtual, so a derived override runs here before the derived constructor
			// body has run.
			SetFmt(string.Empty);
			_nValType = -1;
		}

		//functions associated with document order
		public virtual string GetStartBkmkName()
		{
			Util.NotImplemented();
			_ = _span._lStart;
			if (_rptNdxs == null)
			{
				_rptNdxs = null;
			}
			return null;
		}

	
		public virtual string GetEndBkmkName()
		{
			Util.NotImplemented();
			return null;
		}


		public virtual void GetSpan(out SSpan pSpan)
		{
			Util.NotImplemented();
			// An out parameter must be assigned, so a default span is handed back.
			pSpan = new SSpan();
		}


		public virtual void SetSpan(SSpan span)
		{
			Util.NotImplemented();
		}


		public virtual string GetFileName()
		{
			Util.NotImplemented();
			return null;
		}

		// functions associated with the Logical Item List
		// note: because we are dealing with a level of indirection
		// through the statement pool and span list(which is guaranteed 
		// to remain in place for its lifetime), 
		// we can safely return the pointer into the statement 
		public virtual string GetStmt()
		{
			// Requires _nStmtNdx to have been set by the statement constructor; the list-only
			// constructor leaves it at -1.
			return _pSpanList.GetStmt(_nStmtNdx)._sStmt;
		}
		
		public virtual STMT_TYPE GetStmtType()
		{
			Util.NotImplemented();
			return STMT_TYPE.STMT_ALL;
		}

		
		public virtual void SetType(STMT_TYPE type)
		{
			Util.NotImplemented();
		}

		public virtual string GetFmt()
		{
			Util.NotImplemented();
			return null;
		}
		
		public virtual void SetFmt(string szFmt)
		{
			Util.NotImplemented();
		}


		public virtual int GetFieldNum()
		{
			Util.NotImplemented();
			return 0;
		}

		
		public virtual void SetFieldNum(int nFieldNum)
		{
			Util.NotImplemented();
		}


		//
		// functions dealing with language specifications
		//

		public virtual void SetLangInfo(SSpanLangInfo langInfo)
		{
			Util.NotImplemented();
		}
		
		
		public virtual void GetLangInfo(out SSpanLangInfo pLangInfo)
		{
			Util.NotImplemented();
			// An out parameter must be assigned, so default language info is handed back.
			pLangInfo = new SSpanLangInfo();
		}




		//
		// Funcs dealing with additional-info bools
		//
		public virtual bool IsAnsd()
		{
			Util.NotImplemented();
			return false;
		}

		public virtual void SetAnsd(bool bAnsd)
		{
			Util.NotImplemented();
		}

		//
		// funcs dealing with rpt ndxs
		//
		public virtual void SetRptNdxs(int[] ndxs, int cnt)
		{
			Util.NotImplemented();
		}
		
		public virtual int GetRptNdx(int level)
		{
			Util.NotImplemented();
			return 0;
		}
		public virtual int GetRptNdxDepth()
		{
			Util.NotImplemented();
			return 0;
		}

		
		// funcs dealing with dlg lists
		public virtual void SetDlgList(string[] rgszList, int cnt)
		{
			Util.NotImplemented();
		}

		
		public virtual void GetDlgList(string[] rgszList, int capacity)
		{
			Util.NotImplemented();
		}

		// funcs dealing with a value type
		public virtual int GetValType()
		{
			Util.NotImplemented();
			return 0;
		}

		
		public virtual void SetValType(int nValType)
		{
			Util.NotImplemented();
		}
	};
}
