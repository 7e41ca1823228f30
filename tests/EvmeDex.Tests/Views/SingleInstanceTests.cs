/*
 * Tests SingleInstance under a per-run unique name. The first InitializeAsFirstInstance call
 * claims the name. A second call under that name returns false while the first holds it. Cleanup
 * frees the name so it can be claimed again.
 */
using System.Collections.Generic;
using EvmeDex.Platform.Views;
using Xunit;

namespace EvmeDex.Tests.Views
{
	public class SingleInstanceTests
	{
		/// <summary>
		/// A minimal app type whose argument handler does nothing; the test checks only the return
		/// values.
		/// </summary>
		private class App : ISingleInstanceApp
		{
			public void SignalExternalCommandLineArgs(IList<string> args)
			{
			}
		}

		[Fact]
		public void SingleInstance_RefusesASecondOwnerUntilTheFirstCleansUp()
		{
			// The GUID keeps this name from clashing with other runs or with the real application.
			string name = "EvmeDex.Tests.SingleInstance." + System.Guid.NewGuid().ToString("N");

			Assert.True(SingleInstance<App>.InitializeAsFirstInstance(name));
			try
			{
				// A second instance of the same name hands its command line over and is refused.
				Assert.False(SingleInstance<App>.InitializeAsFirstInstance(name));
			}
			finally
			{
				// Cleanup runs in finally so a failed assert does not leave the name held for the
				// later steps.
				SingleInstance<App>.Cleanup();
			}

			// After Cleanup the same name is claimable again, and it is released at once.
			Assert.True(SingleInstance<App>.InitializeAsFirstInstance(name));
			SingleInstance<App>.Cleanup();
		}
	}
}
