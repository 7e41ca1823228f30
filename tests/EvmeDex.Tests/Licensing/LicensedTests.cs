using System;
using System.IO;
using System.Linq;
using EvmeDex.Licensing.Auth;
using EvmeDex.Licensing.Client;
using EvmeDex.LicensingServer.StandIn;
using Microsoft.Win32;
using Xunit;

namespace EvmeDex.Tests.Licensing
{
	/// <summary>
	/// Licensing as Author calls it, with no user interface, the licensing server set to the refusing stand-in,
	/// and a machine key given (WMI can't compute one here). The token file is where the client keeps it.
	/// </summary>
	public class LicensedTests : IDisposable
	{
		const string SettingsKey = @"Software\EvmeDex\EvmeDex\Licensing";
		readonly RefusingLicensingServer _server = new RefusingLicensingServer();
		readonly string _authFile;
		readonly ILicensing _licensing = new EvmeDex.Licensing.Client.Licensing(ProductType.EvmeDexAuthor);

		public LicensedTests()
		{
			LicenseCheckWorkflow.LicenseUIEnabled = false;
			LicenseCheck.MachineKey = new MachineKey(new BitVector(42, new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB }));
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
				key.SetValue("LicensingServer", _server.Url);
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\EvmeDex";
			Directory.CreateDirectory(folder);
			_authFile = Path.Combine(folder, LicenseCheck.SoftwareProduct.EvmeDexAuthor + ".auth");
			File.Delete(_authFile);
		}

		public void Dispose()
		{
			File.Delete(_authFile);
			Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
			LicenseCheckWorkflow.LicenseUIEnabled = true;
			_server.Dispose();
		}

		[Fact]
		public void NoLicenceFile_IsNotLicensed()
		{
			Assert.False(_licensing.Licensed());
			string message;
			Assert.False(((EvmeDex.Licensing.Client.Licensing)_licensing).IsLicenseValid(out message));
			Assert.Equal("Failed to find a EvmeDex authorization token on this machine.", message);
			Assert.Empty(_server.Requests);
		}

		[Fact]
		public void ExpiredLocalTrialToken_IsSentToTheServer_AndRefused()
		{
			// An unsigned trial token dated BaseDate: what the client takes for a local token the server must confirm.
			AuthToken local = new AuthToken
			{
				AuthTokenVersion = 1,
				LicenseKey = LicenseKey.FreeTrialLicenseKey,
				MachineKey = LicenseCheck.MachineKey,
				ProductId = (int)ProductType.EvmeDexAuthor,
				LicenseType = EvmeDex.Licensing.LicenseTypeEnum.Trial,
				ExpirationDate = LicenseCheck.BaseDate,
				Hash = new BitVector(31, 0)
			};
			File.WriteAllText(_authFile, local.ToString());

			Assert.False(_licensing.Licensed());
			Assert.Contains(_server.Requests, r => r.Contains("machine=" + LicenseCheck.MachineKey) && r.Contains("requesttype=getauthtoken"));
			Assert.Equal(local.ToString(), File.ReadAllText(_authFile));
		}
	}
}
