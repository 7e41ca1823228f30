/*
 * Hosts a native forms viewer window inside WPF. When WPF asks for the child window, it creates a
 * viewer through the shared static session, parented to the handle WPF supplies, and returns the
 * viewer's handle. On teardown it asks that same session to destroy the viewer. HotFormsSession
 * must be set before the window is built.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Controls
{
    class FormViewHost : System.Windows.Interop.HwndHost
    {
        IHotFormsViewer _viewer;

        /// <summary>
        /// Shared by every host. BuildWindowCore uses it without a null check, while
        /// DestroyWindowCore skips destruction when it is null and only drops the viewer reference.
        /// </summary>
        public static IHotFormsSession HotFormsSession { get; set; }

        public IntPtr HwndCtrl
        {
            get
            {
                return _viewer == null ? IntPtr.Zero : _viewer.GetHwnd();
            }
        }
        
        public IHotFormsViewer Viewer
        {
            get 
            {
                return _viewer;
            }
        }

        public IHotFormsDocument CurrentDoc
        {
            get 
            {
                IHotFormsDocument doc;
                // Null when there is no viewer or the viewer reports no current document.
                return _viewer != null && _viewer.GetCurrentDoc(out doc) ? doc : null;
            }
        }

        protected static void Trace(string funcName)
        {
        }
        
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            Trace("FormViewHost.BuildWindowCore");
            // Created as a visible child of the WPF-provided parent, at zero position and size.
            _viewer = HotFormsSession.CreateViewer(0x50000000u /* WS_CHILD | WS_VISIBLE */, 0, 0, 0, 0, hwndParent.Handle);
            return new HandleRef(this, _viewer.GetHwnd());
        }
        
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            Trace("FormViewHost.DestroyWindowCore");
            // Destroys the viewer only when the handle being torn down is the one this host
            // created, so any other handle leaves the viewer alone.
            if (_viewer != null && _viewer.GetHwnd() == hwnd.Handle)
            {
                if (HotFormsSession != null)
                {
                    HotFormsSession.DestroyViewer(_viewer);
                }
                _viewer = null;
            }
        }
    }
}
