/*
 * Selects the interview version, I1 or I2, with 0 meaning the default.
 */
namespace EvmeDex.Platform.Components
{
	public enum TargetInterviewVersion
	{
		Default = 0,
		I1 = 1,
		I2 = 2
	}
}
