/*
 * Two shared IAutoChoose instances whose AutoChoose value is fixed, one true and one false. Their
 * setters discard writes, so code holding them cannot change the shared value.
 */
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public static class AutoChoose
	{
		public static IAutoChoose True { get; } = new AutoChooseTrueImplementation();

		public static IAutoChoose False { get; } = new AutoChooseFalseImplementation();

		private class AutoChooseTrueImplementation : IAutoChoose
		{
			public bool AutoChoose
			{
				get => true;
				set { }
			}
		}

		private class AutoChooseFalseImplementation : IAutoChoose
		{
			public bool AutoChoose
			{
				get => false;
				set { }
			}
		}
	}
}
