/*
 * Has no members beyond an empty constructor, so instances carry only identity.
 */
namespace EvmeDex.Platform.Views.Common
{
	public class ThrottledChangeTag
	{
		public ThrottledChangeTag()
		{
		}
	}
}
