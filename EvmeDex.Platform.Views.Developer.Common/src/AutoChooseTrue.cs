/*
 * A governor fixed at AutoChoose true that never reports loading field properties. Writes are
 * ignored, and one shared instance is exposed.
 */
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class AutoChooseTrue : IFieldPropertyGovernor
	{
		public static AutoChooseTrue AutoChooseTrueInstance { get; } = new AutoChooseTrue();

		public bool AutoChoose
		{
			get { return true; }
			set { /* Do nothing. */ }
		}

		public bool LoadingFieldProperties
		{
			get { return false; }
		}
	}
}
