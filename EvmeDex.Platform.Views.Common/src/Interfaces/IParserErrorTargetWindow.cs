/*
 * A window that can go to a parser error location or open a named component for editing; each call
 * returns an IntPtr.
 */
namespace EvmeDex.Platform.Views.Common.Interfaces
{
    using System;

    using EvmeDex.Platform.Parser;

    public interface IParserErrorTargetWindow
    {
        IntPtr GoToErrorLocation(ParserStackEntry parserStackEntry);
        IntPtr EditComponent(string componentName);
    }
}
