/*
 * Adapters that back the generic marker and table-row interfaces with core DOCX objects. A marker
 * takes a position slot from the core processor when it is built and hands the slot back on
 * Dispose. A row definition carries a core row definition whose column count SetColCnt sets.
 */
using System;
using DocumentFormat.OpenXml.Wordprocessing;

using EvmeDex.Platform.FormProc;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	public class CDocxDotCmdMkr : IDotCmdMkr
	{
		public CDocxDotCmdMkr( DocxDotCodeFormProc pImpl )
		{
			_coreFormProc = pImpl;
			_coreMkr = _coreFormProc.AllocMarker();
		}

		public void Dispose()
		{
			_coreFormProc.FreeMarker(_coreMkr);
		}

		public bool IsValid()
		{
			return _coreMkr.Equals(null) == false;
		}

		public DocxFormProcMkr Pos()
		{
			return _coreMkr;
		}

		DocxFormProcMkr _coreMkr;
		DocxDotCodeFormProc _coreFormProc;
	}

	internal class CDocxTblRowDef : ITblRowDef
	{
		public CDocxTblRowDef()
		{
			m_rowDef = new DocxDotCodeFormProc.DocxTblRowDef();
		}

		public void SetColCnt(int nColCnt)
		{
			m_rowDef.ColCnt = nColCnt;
		}

		public DocxDotCodeFormProc.DocxTblRowDef GetTblRowDef()
		{
			return m_rowDef;
		}

		DocxDotCodeFormProc.DocxTblRowDef m_rowDef;
	}
}
