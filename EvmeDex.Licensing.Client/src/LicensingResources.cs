namespace EvmeDex.Licensing.Client
{
	/// <summary>
	/// Texts of the licensing messages shown by <see cref="Licensing"/>.
	/// </summary>
	internal static class LicensingResources
	{
		/// <summary>{0} is the product name.</summary>
		internal static string LicenseNowDeauthorized
		{
			get { return "Your {0} license is now deauthorized on this machine."; }
		}

		internal static string LicensingMessageTitle
		{
			get { return "EvmeDex Licensing"; }
		}
	}
}
