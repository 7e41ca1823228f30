/*
 * An exception that always carries the fixed message shown.
 */
using System;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class NoActiveChildException : Exception
    {
        public NoActiveChildException() : base("No child was activated.") {}
    }
}
