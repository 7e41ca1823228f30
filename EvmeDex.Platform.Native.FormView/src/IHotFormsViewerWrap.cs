/*
 * Wraps a native Frame pointer as the managed viewer interface, routing each operation to the
 * frame's window handle. Open, Close and NotifyInstantUpdateSwitchedOn return true when their
 * Module1 call returns zero, while MayDropText, both overflow checks and MayUpdateViewer return
 * true on a nonzero result. SendCmd and PostCmd deliver command ids as WM_COMMAND messages.
 * Document arguments are cast to IHotFormsDocumentWrap to get the native document pointer. The
 * field-info wrapper is built lazily and refreshed through UpdateFieldInfo, and Dispose clears
 * references and deletes the native doc window if one is held.
 */
using System;
using System.Runtime.InteropServices;

namespace EvmeDex.Platform.Native.FormView
{
	/// <summary>
	/// IHFViewer interface implemented in native code
	/// </summary>
	public class IHotFormsViewerWrap : EvmeDex.Platform.Utility.IHotFormsViewer, IDisposable
	{
		/// <summary>
		/// Session given at construction and returned unchanged by Session.
		/// </summary>
		private EvmeDex.Platform.Utility.IHotFormsSession _session;
		/// <summary>
		/// Every method reads hWnd from this frame, so it must stay valid until Dispose.
		/// </summary>
		unsafe private Frame* _frame;
		private EvmeDex.Platform.Utility.IHotFormsDocWin _managedDocWin;
		/// <summary>
		/// Owned by this wrapper: destruct deletes it when it is non-null.
		/// </summary>
		unsafe private IHFDocWin* _nativeDocWin;
		/// <summary>
		/// Stays null until FieldInfo is first read, then is reused.
		/// </summary>
		private IHotFormsFieldInfoWrap _fieldInfo;

		// Constructors

		unsafe public IHotFormsViewerWrap(EvmeDex.Platform.Utility.IHotFormsSession ps, Frame* frame)
        {
            _session = ps;
            _frame = frame;
            _managedDocWin = null;
            _nativeDocWin = null;
            _fieldInfo = null;
        }

		/// <summary>
		/// Only the native doc window is freed here; the frame pointer is merely dropped.
		/// </summary>
		unsafe void destruct()
		{
			// Free the contained object, and prepare everything for cleanup.
			_session = null;
			_frame = null;
			_managedDocWin = null;

			if (_nativeDocWin != null)
				Module1.delete((void*)_nativeDocWin, 4u);

			_nativeDocWin = null;
		}

		unsafe public IntPtr GetNativeViewer()
		{
			IntPtr result = new IntPtr((void*)_frame);
			GC.KeepAlive(this);

			return result;
		}

		// Properties

		public virtual EvmeDex.Platform.Utility.IHotFormsSession Session
		{
			get
			{
				// Implementation
				EvmeDex.Platform.Utility.IHotFormsSession _UXRETVAL = _session;
				return _UXRETVAL;
			}
		}

		// Methods

		unsafe public virtual IntPtr GetHwnd() // Win32
		{
			// Implementation
			IntPtr _UXRETVAL = new IntPtr((void*)_frame->hWnd);
			GC.KeepAlive(this);
			return _UXRETVAL;
		}

		/// <summary>
		/// Passing a document that is not an IHotFormsDocumentWrap throws InvalidCastException; an
		/// HF_ViewerOpen result of 0 yields true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		virtual unsafe public bool Open(EvmeDex.Platform.Utility.IHotFormsDocument pdoc) // HDB_OPEN
		{
			// Implementation
			bool _UXRETVAL = ((bool)(Module1.HF_ViewerOpen(_frame->hWnd, ((IHotFormsDocumentWrap)pdoc).GetNativeDoc().ToPointer()) == 0));
			GC.KeepAlive(this);
			return _UXRETVAL;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		virtual unsafe public bool Close() // HF_CLOSE
		{
			// Implementation
			bool _UXRETVAL = (bool)(Module1.HF_ViewerClose(_frame->hWnd) == 0);
			GC.KeepAlive(this);
			return _UXRETVAL;
		}

		/// <summary>
		/// SendMessageW is synchronous, so this returns only after the window procedure has handled
		/// the command; the id travels as wParam and lParam is 0.
		/// </summary>
		virtual unsafe public void SendCmd([MarshalAs(UnmanagedType.I4)] int id) // IFormsViewerCommand::WM_COMMAND
		{
			HWND__* hwnd = _frame->hWnd;
			Module1.SendMessageW(hwnd, 0x0111/*WM_COMMAND*/, (uint)id, 0);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// PostMessageW only queues the command and returns at once, so the command runs later on
		/// the window's thread.
		/// </summary>
		virtual unsafe public void PostCmd([MarshalAs(UnmanagedType.I4)] int id) // Post equivalent to SendCmd
		{
			Module1.PostMessageW(_frame->hWnd, 0x0111/*WM_COMMAND*/, (uint)id, 0);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// The coordinates are passed through unchanged, and any nonzero native result means the
		/// drop is allowed.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		virtual unsafe public bool MayDropText(int x, int y) // HF_VIEWER_MAYDROP
		{
			// Implementation
			bool _UXRETVAL = (bool)(Module1.HF_ViewerMayDropText(_frame->hWnd, x, y) != 0);
			GC.KeepAlive(this);
			return _UXRETVAL;
		}

		/// <summary>
		/// Uses the same cast to IHotFormsDocumentWrap as Open, but here a nonzero result means
		/// true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		virtual unsafe public bool CheckOverflowDecision2(EvmeDex.Platform.Utility.IHotFormsDocument pdoc) // HF_CheckOverflowDecision2
		{
			// Implementation
			bool _UXRETVAL = (bool)(Module1.HF_ViewerCheckOverflowDecision2(_frame->hWnd, ((IHotFormsDocumentWrap)pdoc).GetNativeDoc().ToPointer()) != 0);
			GC.KeepAlive(this);
			return _UXRETVAL;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		virtual unsafe public bool CheckOverflow(EvmeDex.Platform.Utility.IHotFormsDocument pdoc) // HF_CheckOverflow
		{
			// Implementation
			bool _UXRETVAL = (bool)(Module1.HF_ViewerCheckOverflow(_frame->hWnd, ((IHotFormsDocumentWrap)pdoc).GetNativeDoc().ToPointer()) != 0);
			GC.KeepAlive(this);
			return _UXRETVAL;
		}

		/// <summary>
		/// A zero return means success here, unlike the query methods around it.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		virtual unsafe public bool NotifyInstantUpdateSwitchedOn() // HF_ViewerUpdate
		{
			// Implementation
			bool _UXRETVAL = (bool)(Module1.HF_ViewerNotifyInstantUpdateSwitchedOn(_frame->hWnd) == 0);
			GC.KeepAlive(this);
			return _UXRETVAL;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		virtual unsafe public bool MayUpdateViewer()
		{
			// Implementation
			bool _UXRETVAL = (bool)(Module1.HF_MayUpdateViewer(_frame->hWnd) != 0);
			GC.KeepAlive(this);
			return _UXRETVAL;
		}

		public virtual unsafe EvmeDex.Platform.Utility.IHotFormsFieldInfo FieldInfo
		{
			get
			{
				// The wrapper is created on first access from the frame pointer.
				if (_fieldInfo == null)
					_fieldInfo = new IHotFormsFieldInfoWrap(_frame);

				// Implementation
				EvmeDex.Platform.Utility.IHotFormsFieldInfo _UXRETVAL = _fieldInfo;
				return _UXRETVAL;
			}
		}
		virtual public void UpdateFieldInfo() // HF_ViewerSetCurField
		{
			// Does nothing until FieldInfo has been read at least once, since only an existing
			// wrapper is updated.
			if(_fieldInfo != null)
				_fieldInfo.Update();

			// Implementation
			GC.KeepAlive(this);
		}

		virtual protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Only explicit disposal runs destruct and frees the native doc window.
			if(disposing)
			{
				destruct();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
