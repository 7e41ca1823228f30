using System;
using System.IO;
using EvmeDex.Licensing.Auth;
using EvmeDex.Licensing.Client;
using EvmeDex.LicensingServer.StandIn;
using Microsoft.Win32;
using Xunit;

namespace EvmeDex.Tests.Composer
{
	[CollectionDefinition("Composer licence", DisableParallelization = true)]
	public class ComposerLicenceCollection { }

	/// <summary>
	/// Composer's start (App.OnStartup) ends with Shutdown() when its licence check, new Licensing(ProductType.EvmeDexDeveloper),
	/// returns false; Author's (new Licensing(ProductType.EvmeDexAuthor)) the same. Each App is a WPF Application and does not
	/// load under Mono; this is their check, with no user interface,
	/// the licensing server set to the refusing stand-in and a machine key given (WMI can't compute one here).
	/// </summary>
	[Collection("Composer licence")]
	public class ComposerLicenceTests : IDisposable
	{
		const string SettingsKey = @"Software\EvmeDex\EvmeDex\Licensing";
		readonly RefusingLicensingServer _server = new RefusingLicensingServer();

		public ComposerLicenceTests()
		{
			LicenseCheckWorkflow.LicenseUIEnabled = false;
			LicenseCheck.MachineKey = new MachineKey(new BitVector(42, new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB }));
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
				key.SetValue("LicensingServer", _server.Url);
		}

		public void Dispose()
		{
			Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
			LicenseCheckWorkflow.LicenseUIEnabled = true;
			_server.Dispose();
		}

		[Theory]
		[InlineData(ProductType.EvmeDexDeveloper, LicenseCheck.SoftwareProduct.EvmeDexDeveloper)] // Composer
		[InlineData(ProductType.EvmeDexAuthor, LicenseCheck.SoftwareProduct.EvmeDexAuthor)] // Author
		public void WithNoTokenForTheProgramsProduct_TheCheckRefuses_SoTheStartEnds(ProductType product, LicenseCheck.SoftwareProduct tokenProduct)
		{
			string authFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\EvmeDex",
				tokenProduct + ".auth");
			File.Delete(authFile); // one left by a run that ended before LicensedTests could remove its own

			ILicensing licensing = new EvmeDex.Licensing.Client.Licensing(product);

			Assert.False(licensing.Licensed());
			Assert.Empty(_server.Requests);
			Assert.False(File.Exists(authFile));
		}
	}
}
