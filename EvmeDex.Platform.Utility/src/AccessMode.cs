/*
 * Defines two access levels: read-only as zero and read-write as one.
 */
namespace EvmeDex.Platform.Utility {

	public enum AccessMode {
		ReadOnly		= 0,
		ReadWrite		= 1,
	} 
}
