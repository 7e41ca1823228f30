using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace EvmeDex.Platform.Controls
{
    /// <summary>
    /// Listens for text changes to the Windows clipboard.
    /// </summary>
    public class ClipboardListener : IDisposable
    {
        /// <summary>
        /// Windows message ID for clipboard content changes.
        /// </summary>
        private const int WM_CLIPBOARDUPDATE = 0x031D; //797

        /// <summary>
        /// The window handle for the listener.
        /// </summary>
        private IntPtr _hwnd;

        /// <summary>
        /// Determines if the instance has been disposed.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Adds the specified window to the chain of clipboard listeners.
        /// </summary>
        /// <param name="hwnd">A handle to the window to be placed in the clipboard chain.</param>
        /// <returns>If the function succeeds, the return value is TRUE.</returns>
        [DllImport("user32.dll")]
        public static extern int AddClipboardFormatListener(IntPtr hwnd);

        /// <summary>
        /// Removes a window from the chain of clipboard listeners.
        /// </summary>
        /// <param name="hwnd">A handle to the window to remove from the clipboard chain.</param>
        /// <returns>If the function succeeds, the return value is TRUE.</returns>
        [DllImport("user32.dll")]
        public static extern int RemoveClipboardFormatListener(IntPtr hwnd);

        /// <summary>
        /// Initializes a new instance of the <see cref="ClipboardListener"/> class.
        /// </summary>
        /// <param name="hwnd">The window handle of the window that will listen for clipboard content changes.</param>
        public ClipboardListener(IntPtr hwnd)
        {
            _hwnd = hwnd;
            RegisterListener();
        }

        /// <summary>
        /// Occurs when the clipboard content has changed.
        /// </summary>
        public event EventHandler<EventArgs> ClipboardContentChanged;

        /// <summary>
        /// Raises the <see cref="ClipboardContentChanged"/> event.
        /// </summary>
        private void RaiseClipboardContentChanged()
            => ClipboardContentChanged?.Invoke(this, new EventArgs());

        /// <summary>
        /// Registers the listener with the specified window.
        /// </summary>
        private void RegisterListener()
        {
            // The handle must belong to a WPF HwndSource in this process. The hook is attached
            // before registering so that the first update message already finds a handler.
            HwndSource.FromHwnd(_hwnd).AddHook(WndProcHook);
            AddClipboardFormatListener(_hwnd);
        }

        /// <summary>
        /// Hooks the window procedure of the specified window.
        /// </summary>
        /// <param name="hwnd">The window handle of the window to hook.</param>
        /// <param name="msg">The message ID for the message to hook.</param>
        /// <param name="wParam">The message's wParam value.</param>
        /// <param name="lParam">The message's lParam value.</param>
        /// <param name="handled">A value that indicates whether the message was handled.</param>
        /// <returns>The return value indicates message handling information; it depends on the message being processed.</returns>
        private IntPtr WndProcHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Leaving this false lets every message, including clipboard updates, continue to
            // other hooks and the window's default procedure.
            handled = false;

            if (msg == WM_CLIPBOARDUPDATE)
            {
                RaiseClipboardContentChanged();
            }

            // Because handled stays false, this value is not used as the window's result.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Unregisters the current listener from the registered window.
        /// </summary>
        private void UnregisterListener()
        {
            // The window may already be gone at this point, so a missing HwndSource skips hook
            // removal but still removes the native listener.
            HwndSource.FromHwnd(_hwnd)?.RemoveHook(WndProcHook);
            RemoveClipboardFormatListener(_hwnd);
        }

        /// <summary>
        /// Disposes the current instance.
        /// </summary>
        /// <param name="disposing">A value that indicates whether the method is being called from the Dispose method or from the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls from Dispose and the finalizer unregister only once.
            if (!_disposedValue)
            {
                UnregisterListener();
                _disposedValue = true;
            }
        }

        /// <summary>
        /// Finalizes the current instance.
        /// </summary>
        ~ClipboardListener()
        {
            // An instance never disposed still removes its hook and listener here.
            Dispose(false);
        }

        /// <summary>
        /// Disposes the current instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Unregistration is already done, so the finalizer would have nothing left to do.
            GC.SuppressFinalize(this);
        }
    }
}
