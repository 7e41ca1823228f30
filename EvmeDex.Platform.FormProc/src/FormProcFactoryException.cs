using System;

namespace EvmeDex.Platform.FormProc
{
    /// <summary>
    /// Thrown when the form processor factory cannot make a processor for a file.
    /// </summary>
    public class FormProcFactoryException : Exception
    {
        public FormProcFactoryException(string message) : base(message)
        { }
    }
}
