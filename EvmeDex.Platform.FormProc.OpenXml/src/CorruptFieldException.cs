/*
 * Exception with a fixed message reporting a corrupt field; it takes no arguments.
 */
using System;

namespace EvmeDex.Platform.FormProc.OpenXml
{
	public class CorruptFieldException : Exception
	{
		public CorruptFieldException() : base( "A field is corrupt." )
		{ }
	}
}
