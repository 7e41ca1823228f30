using System;

namespace EvmeDex.Platform.Components.DialogElements
{
	/// <summary>
	/// Specifies the environments in which a <see cref="Link" /> may be displayed.
	/// </summary>
	[Flags]
	public enum LinkDisplayEnvironment
	{
		/// <summary>
		/// Flag bits, so Desktop | Server (3) means the link shows in both.
		/// </summary>
		Desktop = 1,
		Server = 2,
		// A draft-11 setting (shown in the interview and kept in the answer file) that the import (EvmeDex.Platform.Import)
		// reports; the current serializer neither reads nor writes it.
		InAnswerFile = 4
	}
}
