/*
 * Reports supported commands and file statuses; OperationSupport flags combine the scopes an
 * operation covers.
 */
using System;

namespace EvmeDex.Platform.SourceControl
{
	public interface ISourceOperations
	{
		ISourceOperation[] SupportedCommands { get; }

		int[] SupportedFileStatuses { get; }
	}
	[Flags]
	public enum OperationSupport
	{
		None = 0,
		Repository = 1 << 0,
		SingleFile = 1 << 1,
		MultipleFile = 1 << 2,
		/// <summary>
		/// Combined value 6; All is 7.
		/// </summary>
		AllFile = MultipleFile | SingleFile,
		All = Repository | AllFile
	}
}
