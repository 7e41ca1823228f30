/*
 * Wraps a pointer to a native Field struct behind the managed field interface and keeps the owning
 * document for session lookups. Getters read flags and text straight from the native struct.
 * Setters pass values to Module1 routines along with the document and page number taken from the
 * field's own PageInfo. Most accessors call GC.KeepAlive(this) after touching the pointer, so the
 * wrapper stays reachable until the native read or call finishes.
 */
using System;
using System.Runtime.InteropServices;

namespace EvmeDex.Platform.Native.FormView
{
	/// <summary>
	/// IHFField interface implemented in native code
	/// </summary>
	public class IHotFormsFieldWrap : EvmeDex.Platform.Utility.IHotFormsField, IDisposable
	{
		/// <summary>
		/// Source of the Session property; cleared by Dispose, after which Session throws a
		/// NullReferenceException.
		/// </summary>
		private EvmeDex.Platform.Utility.IHotFormsDocument _doc;
		/// <summary>
		/// Borrowed native field pointer; this class never frees it, and the accessors dereference
		/// it, so it must stay valid for as long as the wrapper is used.
		/// </summary>
		unsafe Field* _nativeField;

		unsafe public IHotFormsFieldWrap(EvmeDex.Platform.Utility.IHotFormsDocument doc, Field* nativeField)
		{
			_doc = doc;
			_nativeField = nativeField;
		}

		/// <summary>
		/// Drops both references without releasing any native memory; only Dispose(true) reaches
		/// it.
		/// </summary>
		unsafe void destruct()
		{
			this._doc = null;
			this._nativeField = null;
		}

		/// <summary>
		/// Hands the raw pointer to callers that pass it on to native code.
		/// </summary>
		unsafe public IntPtr GetNativeField()
		{
			IntPtr result = new IntPtr(_nativeField);
			GC.KeepAlive(this);

			return result;
		}

		// Properties

		public virtual EvmeDex.Platform.Utility.IHotFormsSession Session
		{
			get
			{
				// Implementation
				EvmeDex.Platform.Utility.IHotFormsSession _UXRETVAL = _doc.Session;

				GC.KeepAlive(this);

				return _UXRETVAL;
			}
		}

		public virtual EvmeDex.Platform.Utility.IHotFormsDocument Document
		{
			get
			{
				// Implementation
				EvmeDex.Platform.Utility.IHotFormsDocument _UXRETVAL = _doc;
				return _UXRETVAL;
			}
		}
		
		// HF_PAGE_INFO
		public virtual unsafe int PageNum
		{
			// Reads the page number from the field's PageInfo and casts it to int.
			get
			{
				// Implementation
				int _UXRETVAL = (int)_nativeField->PageInfo.PageNum;
				return _UXRETVAL;
			}
		}
		
		public virtual unsafe bool IsTopLevel
		{
			// A nonzero native flag becomes true, and U1 marshals the result as a single byte.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Implementation
				bool _UXRETVAL = ((bool)(_nativeField->IsTopLevel != 0));
				GC.KeepAlive(this);
				return _UXRETVAL;
			}
		}

		public virtual unsafe bool IsGroup
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Implementation
				bool _UXRETVAL = ((bool)(_nativeField->IsGroup != 0));
				GC.KeepAlive(this);
				return _UXRETVAL;
			}
		}

		/// <summary>
		/// Short-circuit: Module1.FieldIsValid is only called when the group flag is nonzero, and
		/// both must hold for true.
		/// </summary>
		public virtual unsafe bool IsTable
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Implementation
                bool _UXRETVAL = (bool)(_nativeField->IsGroup != 0 && Module1.FieldIsValid(_nativeField));
                GC.KeepAlive(this);
                return _UXRETVAL;
			}
		}

		public virtual unsafe EvmeDex.Platform.Utility.HF_FLDTYPE FldType
		{
			// The enum is cast to int and sent with the field's own document pointer and page
			// number.
			set
			{
				// Implementation
				Module1.FieldSetNumber(_nativeField, _nativeField->PageInfo.Doc, (int)_nativeField->PageInfo.PageNum, (int)value);
				GC.KeepAlive(this);
			}
		}

		public virtual unsafe EvmeDex.Platform.Utility.HF_DSPTYPE DspType
		{
			set
			{
				// Implementation
				Module1.FieldSetOrder(_nativeField, _nativeField->PageInfo.Doc, (int)_nativeField->PageInfo.PageNum, (int)value);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// new string copies the native characters up to the first null into a managed string, so
		/// later native changes are not reflected; Condition, Wizard and Example work the same way.
		/// </summary>
		public virtual unsafe string Variable
		{
			get
			{
				// Implementation
				string _UXRETVAL = new string(Module1.StringGetChars(&_nativeField->szVariable));
				GC.KeepAlive(this);
				return _UXRETVAL;
			}
		}

		public virtual unsafe string Condition
		{
			get
			{
				// Implementation
				string _UXRETVAL = new string(Module1.StringGetChars(&_nativeField->szCondition));
				GC.KeepAlive(this);
				return _UXRETVAL;
			}
		}

		public virtual unsafe string Wizard
		{
			get
			{
				// Implementation
				string _UXRETVAL = new string(Module1.StringGetChars(&_nativeField->szWizard));
				GC.KeepAlive(this);
				return _UXRETVAL;
			}
		}

		public virtual unsafe string Example
		{
			get
			{
				// Implementation
				string _UXRETVAL = new string(Module1.StringGetChars(&_nativeField->szExample));
				GC.KeepAlive(this);
				return _UXRETVAL;
			}
		}

		// Methods

		virtual protected unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// With disposing false nothing is cleared.
			if(disposing)
			{
				destruct();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Suppresses finalization once cleanup has run.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
