using System;

namespace EvmeDex.Platform.Views.Developer.Common.EventArgs
{
    public class ActivateDockingWindowEventArgs : System.EventArgs
    {
        /// <summary>
        /// When setFocus is true, keyboard focus also moves to the docking window. When it is
        /// false, the window is only activated.
        /// </summary>
        public ActivateDockingWindowEventArgs(bool setFocus)
        {
            SetFocus = setFocus;
        }

        /// <summary>
        /// Sets the docking window as active. If set to true, also sets the keyboard focus to the docking window.
        /// </summary>
        public bool SetFocus { get; }
    }
}
