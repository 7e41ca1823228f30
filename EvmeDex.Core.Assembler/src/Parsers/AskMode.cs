using EvmeDex.Core.Assembler.Pipelines.Steps;

namespace EvmeDex.Core.Assembler.Parsers
{
	/// <summary>
	/// Controls which variables an interview asks for.
	/// </summary>
	internal enum AskMode
	{
		askAll,             // Ask all variables, whether or not we have an answer
		askUnanswered,      // Ask all variables that don't already have values
		askNone,            // Don't ask any variables
	}
}
