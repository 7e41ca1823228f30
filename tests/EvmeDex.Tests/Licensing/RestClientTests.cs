/*
 * Checks how RestClient.GetAuthToken reports its two kinds of failure. A server that answers with
 * a refusal gives a LicenseException whose Error is LicenseNotFound. A URL whose server has been
 * disposed gives an exception whose type is named CannotConnectException.
 */
using System;
using EvmeDex.Licensing.Auth;
using EvmeDex.Licensing.Client;
using EvmeDex.Licensing.Contracts;
using EvmeDex.LicensingServer.StandIn;
using Xunit;

namespace EvmeDex.Tests.Licensing
{
	public class RestClientTests
	{
		static readonly MachineKey Machine = new MachineKey(new BitVector(42, new byte[] { 0x10, 0x32, 0x54, 0x76, 0x98, 0x0A }));

		[Fact]
		public void ServerRefusal_IsALicenseException_AndNoServer_IsCannotConnect()
		{
			string closedUrl;
			using (RefusingLicensingServer server = new RefusingLicensingServer())
			{
				closedUrl = server.Url;
				using (RestClient client = new RestClient(server.Url))
				{
					LicenseException refusal = Assert.Throws<LicenseException>(() => client.GetAuthToken(LicenseKey.FreeTrialLicenseKey, Machine, 5, 1, false));
					Assert.Equal(LicenseError.LicenseNotFound, refusal.Error);
				}
			}

			// closedUrl outlives the first using block, so this client points at an address whose
			// server is already disposed.
			using (RestClient client = new RestClient(closedUrl))
			{
				Exception unreachable = Assert.ThrowsAny<Exception>(() => client.GetAuthToken(LicenseKey.FreeTrialLicenseKey, Machine, 5, 1, false));
				Assert.Equal("CannotConnectException", unreachable.GetType().Name);
			}
		}
	}
}
