/*
 * Exception that carries only a message, with no inner exception or extra data.
 */
using System;

namespace EvmeDex.Platform.Views.Common
{
    public class UnsupportedFieldLocationException : Exception
    {
        public UnsupportedFieldLocationException(string message) : base(message) { }
    }
}
