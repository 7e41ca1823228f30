/*
 * Wraps another governor, forcing AutoChoose to true and ignoring writes to it.
 * LoadingFieldProperties is read from the wrapped governor on each call.
 */
using EvmeDex.Platform.Views.Developer.Common.Interfaces;

namespace EvmeDex.Platform.Views.Developer.Common
{
	public class AutoChooseTrueGovernor : IFieldPropertyGovernor
	{
		private IFieldPropertyGovernor _internalGovernor;

		public AutoChooseTrueGovernor(IFieldPropertyGovernor governor)
		{
			_internalGovernor = governor;
		}

		public bool AutoChoose
		{
			get { return true; }
			set { /* Do nothing. */ }
		}

		public bool LoadingFieldProperties
		{
			get { return _internalGovernor.LoadingFieldProperties; }
		}
	}
}
