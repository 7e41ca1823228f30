/*
 * Exception that records a process name; its constructor throws ArgumentNullException for a null,
 * empty or whitespace name.
 */
using System;

namespace EvmeDex.Platform.Ipc
{
	public class IpcProcessTerminatedException : Exception
	{
		public IpcProcessTerminatedException(string processName)
		{
			if (string.IsNullOrWhiteSpace(processName))
			{ 
				throw new ArgumentNullException(nameof(processName)); 
			}
			ProcessName = processName;
		}

		public string ProcessName { get; }
	}
}
