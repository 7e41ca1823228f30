using System;
using EvmeDex.Platform.Answers.Properties;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Answers
{
	/// <summary>
	/// Options for opening and working with answer files.
	/// </summary>
	[Flags]
	public enum AnswerFileOptions
	{
		/// <summary>
		/// No options.
		/// </summary>
		None = 0x0000,

		/// <summary>
		/// Deletes the underlying <see cref="IAnswerFile"/> when <see cref="IAnswerFile.Close"/> is called.
		/// </summary>
		DeleteOnClose = 0x0001,
	}
}
