using EvmeDex.Platform.Utility;
using System;
using System.Windows;

namespace EvmeDex.Platform.Automator
{
    /// <summary>
    /// The form window as FormDocument sees it: the parent for its message boxes, a modal scope
    /// that disables the parent windows, and the field information of the viewer.
    /// </summary>
    public interface IFormWindow
    {
        Window Window { get; }

        IHotFormsFieldInfo FieldInfo { get; }

        IDisposable ModalDialog();
    }
}
