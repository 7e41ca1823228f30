using System;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.FormProc
{
	public class CTxtCoreMarker : IFormMarker
	{
		long _lPos;
		
		public CTxtCoreMarker()
		{
			_lPos = 0;
		}
		
		public void SetPos(long lPos)
		{
			_lPos = lPos;
		}
		
		public long GetPos()
		{
			return _lPos;
		}
		
		/// <summary>
		/// Copies the position of another core marker into this one and returns this marker, so
		/// calls can be chained; a null argument or any other marker type throws.
		/// </summary>
		public virtual IFormMarker Duplicate(IFormMarker mkr)
		{
			CTxtCoreMarker txtMarker = mkr as CTxtCoreMarker;

			if (txtMarker != null)
			{
				_lPos = txtMarker.GetPos();
			}
			else
			{
				throw new Exception("Invalid marker type used.");
			}

			return this;
		}

		public virtual bool Equals(IFormMarker mkr)
		{
			// Compares with object's default equality, so two markers at the same position are
			// equal only if they are the same instance.
			return base.Equals(mkr);
		}

		public virtual bool IsValid()
		{
			return true;
		}

		public void Reset()
		{
			_lPos = 0;
		}
	} // end of class CTxtCoreMarker

	/// <summary>
	/// Wraps a core marker taken from the processor's core by AllocMarker; Dispose hands it back
	/// through FreeMarker, so each instance should be disposed.
	/// </summary>
	public class CTxtMarker : IFormMarker, IDisposable
	{
		private CTxtCoreMarker		 		_coreMkr;
		private PlainTextCoreFormProc		_coreFormProc;
		private bool						_atTrailer;
		
		public CTxtMarker(CTxtFormProc formProc)
		{
			_coreFormProc = formProc.CoreFormProc;
			_coreMkr = _coreFormProc.AllocMarker() as CTxtCoreMarker;
			_atTrailer = false;
		}

		public void Dispose()
		{
			_coreFormProc.FreeMarker(_coreMkr);
		}

		public IFormMarker Duplicate(IFormMarker mkr)
		{
			CTxtMarker txtMarker = mkr as CTxtMarker;

			// An argument that is not a CTxtMarker leaves this marker unchanged and returns it.
			if (txtMarker != null)
			{
				_coreFormProc.DuplicatePos(_coreMkr, txtMarker._coreMkr);
			
				_atTrailer = txtMarker._atTrailer;
			}

			return this;
		}

		public bool Equals(IFormMarker mkr)
		{
			return base.Equals(mkr);
		}

		public bool IsValid()
		{
			// False when AllocMarker gave null or a marker that is not a CTxtCoreMarker, since the
			// cast then yields null.
			return (_coreMkr != null);
		}

		/// <summary>
		/// Returns the held core marker itself, so SetPos on it moves this marker.
		/// </summary>
		public CTxtCoreMarker Pos()
		{
			return _coreMkr;
		}

		public void SetAtTrailer(bool atTrailer)
		{
			_atTrailer = atTrailer;
		}

		public bool GetAtTrailer()
		{
			return _atTrailer;
		}
	} // end of class CTxtMarker
}
