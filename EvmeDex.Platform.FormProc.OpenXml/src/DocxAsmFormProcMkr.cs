/*
 * Wraps a position marker taken from the core form processor of a DocxAsmFormProc and adds a flag
 * telling whether that position is at the trailer. The constructor allocates the core marker and
 * Dispose returns it through FreeMarker, so each instance holds one core marker for its lifetime.
 * Duplicate copies both the core position and the flag from another marker of this type.
 */
namespace EvmeDex.Platform.FormProc.OpenXml
{
	// --------------------------------------------------------------------------------------------
	#region Class DocxAsmFormProcMkr
	internal class DocxAsmFormProcMkr : IFormMarker, System.IDisposable
	{
		#region Member Variables
		DocxFormProcMkr _coreMkr;
		DocxFormProc _coreFormProc;
		bool _atTrailer;
		#endregion

		#region Public methods
		/// ----------------------------------------------------------------------------------------
		public DocxAsmFormProcMkr(DocxAsmFormProc formProc)
		{
			_coreFormProc = formProc.CoreFormProc;
			// The core processor hands out this marker, and it goes back to that processor only
			// when Dispose runs.
			_coreMkr = _coreFormProc.AllocMarker();
			_atTrailer = false;
		}
		#endregion

		#region IFormMarker implementation
		/// ----------------------------------------------------------------------------------------
		public void Dispose()
		{
			_coreFormProc.FreeMarker(_coreMkr);
		}

		/// ----------------------------------------------------------------------------------------
		public IFormMarker Duplicate(IFormMarker mkr)
		{
			var mgMkr = mkr as DocxAsmFormProcMkr;

			// A marker of any other type is ignored: this marker keeps its position and flag, and
			// is still returned.
			if (mgMkr != null)
			{
				_coreFormProc.DuplicatePos(_coreMkr, mgMkr._coreMkr);
				_atTrailer = mgMkr._atTrailer;
			}

			return this;
		}

		/// ----------------------------------------------------------------------------------------
		public bool Equals(IFormMarker mkr)
		{
			var mgMkr = mkr as DocxAsmFormProcMkr;
			// Equality looks only at the core positions, so two markers can be equal while their
			// trailer flags differ.
			return _coreMkr.CompareTo(mgMkr._coreMkr) == 0;
		}

		/// ----------------------------------------------------------------------------------------
		public bool IsValid()
		{
			return _coreMkr != null;
		}

		/// ----------------------------------------------------------------------------------------
		public DocxFormProcMkr Pos()
		{
			return _coreMkr;
		}

		/// ----------------------------------------------------------------------------------------
		public void SetAtTrailer(bool atTrailer)
		{
			_atTrailer = atTrailer;
		}

		/// ----------------------------------------------------------------------------------------
		public bool GetAtTrailer()
		{
			return _atTrailer;
		}
		#endregion
	}
	#endregion
}
