/*
 * A change log whose snapshot is plain text, so serializing returns the string unchanged. Open
 * wraps the base TryOpen and returns null when the log file can't be opened.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Platform.FileSystemContent
{
	public class PlainTextChangeLog : StringChangeLog<string>
	{
		protected PlainTextChangeLog(string logFilePath, FileStream fileStream, string prevString, string snapshot)
			: base(logFilePath, fileStream, prevString, snapshot)
		{
		}

		public static PlainTextChangeLog Open(string filePath, bool createNew, out string recoveredText)
		{
			if (TryOpen(filePath, createNew, out string logFilePath, out FileStream fileStream, out recoveredText))
			{
				// The recovered text seeds both the previous string and the snapshot, so the first
				// diff is taken against it. When nothing was recovered it is null, and the base
				// turns the previous string into an empty string.
				return new PlainTextChangeLog(logFilePath, fileStream, recoveredText, recoveredText);
			}

			return null;
		}

		protected override Task<string> SerializeAsync(string snapshot, CancellationToken cancellationToken)
		{
			return Task.FromResult(snapshot);
		}
	}
}
