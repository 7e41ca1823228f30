/*
 * Word releases by major product version number; Unknown (0) is the default value.
 */
namespace EvmeDex.Platform
{
	public enum WordVersion
	{
		Unknown = 0,
		v2010 = 14,
        v2013 = 15,
        v2016 = 16
	}
}
