using System;

namespace EvmeDex.Platform.FormProc
{
    /// <summary>
    /// Thrown when a form processor reports an error.
    /// </summary>
    public class FormProcException : Exception
    {
        public FormProcException(string message) : base(message)
        { }
    }
}
