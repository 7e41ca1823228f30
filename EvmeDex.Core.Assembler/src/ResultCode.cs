using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler
{
	/// <summary>
	/// Result codes of the text files (TCharVFile.LastResult), as TextDef numbers them.
	/// </summary>
	public enum ResultCode : uint
	{
		SUCCESS = TextDef.TXE_DONE
	}
}
