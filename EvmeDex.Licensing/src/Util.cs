/*
 * Helpers deciding whether a license type is time-limited: every type except Perpetual and Volume
 * counts as limited.
 */
using System.Net.Mail;

namespace EvmeDex.Licensing
{
	public static class Util
	{
		public static bool IsLimitedPeriod(LicenseTypeEnum licenseType)
		{
			return ((licenseType != LicenseTypeEnum.Perpetual) && (licenseType != LicenseTypeEnum.Volume));
		}

		public static bool IsLimitedPeriod(string strLicenseType)
		{
			// Exact, case-sensitive comparison with the enum names, so "perpetual" or null counts
			// as limited.
			return ((strLicenseType != LicenseTypeEnum.Perpetual.ToString()) && (strLicenseType != LicenseTypeEnum.Volume.ToString()));
		}
	}
}
