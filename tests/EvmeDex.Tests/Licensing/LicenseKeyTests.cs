/*
 * Checks that license keys and authorization tokens of the wrong shape are refused, both by the
 * LicenseKey constructor throwing MalformedKeyException and by the StaticValidate methods.
 */
using EvmeDex.Licensing.Auth;
using Xunit;

namespace EvmeDex.Tests.Licensing
{
	public class LicenseKeyTests
	{
		[Fact]
		public void MalformedLicenseKey_IsRejected()
		{
			Assert.Throws<MalformedKeyException>(() => new LicenseKey("22222-22222"));
			Assert.Throws<MalformedKeyException>(() => new LicenseKey("AAAAA-22222-22222-22222-22222"));
			string message;
			Assert.False(LicenseKey.StaticValidate("22222222222222222222222222222", out message));
		}

		[Fact]
		public void WellFormedKeyWithoutItsHash_IsRejected()
		{
			string message;
			Assert.False(LicenseKey.StaticValidate("22222-22222-22222-22222-22222", out message));
			Assert.Equal("The license key you entered is not valid.", message);
		}

		[Fact]
		public void MalformedAuthToken_IsRejected()
		{
			// For a token, rejection shows as a non-null result, not as a thrown exception.
			Assert.NotNull(AuthToken.StaticValidate("not an authorization token"));
		}
	}
}
