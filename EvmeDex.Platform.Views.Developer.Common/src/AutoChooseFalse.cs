/*
 * A governor fixed at AutoChoose false that never reports loading field properties. Writes are
 * ignored, and one shared instance is exposed.
 */
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class AutoChooseFalse : IFieldPropertyGovernor
	{
		public static AutoChooseFalse AutoChooseFalseInstance { get; } = new AutoChooseFalse();

		public bool AutoChoose
		{
			get { return false; }
			set { /* Do nothing. */ }
		}

		public bool LoadingFieldProperties
		{
			get { return false; }
		}
	}
}
