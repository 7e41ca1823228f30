/*
 * An exception type that only passes its message to the base Exception.
 */
using System;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class InvalidTargetException : Exception
    {
        public InvalidTargetException(string msg)
            : base(msg)
        { }

    } 
}
