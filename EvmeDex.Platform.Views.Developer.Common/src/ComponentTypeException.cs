/*
 * An exception type that carries only a message and no other data.
 */
using System;

namespace EvmeDex.Platform.Views.Developer.Common
{
    public class ComponentTypeException : Exception
    {
        public ComponentTypeException(string message)
        : base(message) { }
    }
}
