using System;
using System.Net;
using EvmeDex.Licensing.Auth;
using EvmeDex.Licensing.Contracts;
using Microsoft.Win32;

namespace EvmeDex.Licensing.Client
{
	/// <summary>
	/// Licensing state shared by the workflow and the dialogs, and the calls to the licensing server.
	/// Tokens come only from the server.
	/// </summary>
	public static class LicenseCheck
	{
		public enum SoftwareProduct
		{
			None,
			EvmeDexDeveloper,
			EvmeDexDeveloperLE,
			EvmeDexUser,
			EvmeDexAuthor,
			EvmeDexCore
		}

		const string SettingsKey = @"Software\EvmeDex\EvmeDex\Licensing";
		const string EvalTokenFolder = "EvmeDex";

		/// <summary>Expiration date of a local token, one the server has not confirmed yet (see RetrieveLicenseInfo).</summary>
		public static readonly DateTime BaseDate = new DateTime(2013, 11, 1);
		public const int MaximumLicenseEntryAttempts = 3;

		public static MachineKey MachineKey { get; set; }
		public static SoftwareProduct EvmeDexSoftwareProduct { get; set; }
		public static int ProductId { get; set; }
		public static bool ExitingEvmeDex { get; set; }
		public static bool CanContinueTrial { get; set; }
		public static bool ContinuingTrial { get; set; }
		public static bool SuppressLicenseAuthorizationMessage { get; set; }
		public static int LicenseEntryAttemptCount { get; set; }

		public static string LicensingServerAddressDisplayed
		{
			get { return String.IsNullOrEmpty(DebugLicensingServer()) ? RestClient.DefaultHostAddress : DebugLicensingServer(); }
		}

		/// <summary>The licensing server set for this user (HKCU\Software\EvmeDex\EvmeDex\Licensing, LicensingServer), or null for the default.</summary>
		public static string DebugLicensingServer()
		{
			return ReadSetting("LicensingServer") as string;
		}

		public static bool DebugLicensingMessages()
		{
			return String.Equals(ReadSetting("DebugLicensingMessages") as string, "true", StringComparison.OrdinalIgnoreCase);
		}

		static object ReadSetting(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
				return key == null ? null : key.GetValue(name);
		}

		public static string GetProductString(SoftwareProduct hdProduct)
		{
			return LicenseCheckUI.GetProductString(hdProduct);
		}

		public static string GetProductStringFromId(int productId)
		{
			SoftwareProduct product;
			if (Enum.IsDefined(typeof(ProductType), productId) && Enum.TryParse(((ProductType)productId).ToString(), out product) && product != SoftwareProduct.None)
				return GetProductString(product);
			return "EvmeDex";
		}

		/// <summary>A default mail program is registered under HKLM\SOFTWARE\Clients\Mail.</summary>
		public static bool IsMailClientInstalled()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\Mail"))
				return key != null && !String.IsNullOrEmpty(key.GetValue(null) as string);
		}

		/// <summary>Windows Server editions name themselves in the registry (InstallationType "Server", "Server Core", "Nano Server").</summary>
		public static bool GetIsServer()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
				return key != null && (key.GetValue("InstallationType") as string ?? "").IndexOf("Server", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public static bool AlreadyHasEvalToken(SoftwareProduct hdProduct, int productId)
		{
			return new TrialLicenseTokenPersistence().AlreadyHasEvalToken(hdProduct.ToString(), productId, EvalTokenFolder);
		}

		public static bool WriteEvalToken(SoftwareProduct hdProduct, int productId)
		{
			return new TrialLicenseTokenPersistence().WriteEvalToken(hdProduct.ToString(), productId, EvalTokenFolder);
		}

		public static bool RemoveEvalToken(SoftwareProduct hdProduct)
		{
			return new TrialLicenseTokenPersistence().RemoveEvalToken(hdProduct.ToString(), EvalTokenFolder);
		}

		static RestClient CreateRestClient()
		{
			string url = DebugLicensingServer();
			return String.IsNullOrEmpty(url) ? new RestClient() : new RestClient(url);
		}

		/// <summary>
		/// Asks the server for a token for the key on this machine. A refusal leaves errorMessage set and returns null;
		/// CannotConnectException passes to the caller.
		/// </summary>
		public static string GetNewAuthToken(RestClient client, LicenseKey licenseKey, int productId, MachineKey machineKey, ref string errorMessage)
		{
			try
			{
				return client.GetAuthToken(licenseKey, machineKey, productId, 1, GetIsServer());
			}
			catch (LicenseException e)
			{
				errorMessage = "The EvmeDex licensing server refused the license: " + e.Error + ".";
			}
			catch (WebException e)
			{
				errorMessage = "WebException: " + e.Message;
			}
			return null;
		}

		/// <summary>Gets a token from the server, checks it and stores it on this machine.</summary>
		public static AuthToken GetLicensedAuthToken(ref LicenseKey licenseKey, SoftwareProduct hdProduct, int productId, out string errorMessage)
		{
			errorMessage = String.Empty;
			using (RestClient client = CreateRestClient())
			{
				string tokenString = GetNewAuthToken(client, licenseKey, productId, MachineKey, ref errorMessage);
				if (String.IsNullOrEmpty(tokenString))
					return null;
				AuthToken authToken = new AuthToken(tokenString);
				if (!CheckExistingAuthToken(authToken, productId, MachineKey, ref errorMessage))
					return null;
				if (!LicenseCheckWorkflow.StoreAuthTokenOnCurrentPC(hdProduct, authToken))
				{
					errorMessage = "The authorization token could not be stored on this machine.";
					return null;
				}
				licenseKey = authToken.LicenseKey;
				return authToken;
			}
		}

		/// <summary>Checks a token against this machine and product: signature, machine, product, server use and expiry.</summary>
		public static bool CheckExistingAuthToken(AuthToken authToken, int productId, MachineKey machineKey, ref string errorMessage)
		{
			string invalid = authToken.Validate();
			if (invalid != null)
				errorMessage = invalid;
			else if (machineKey == null || !authToken.MachineKey.IsMatch(machineKey))
				errorMessage = "The authorization token on this machine was created for a different machine.";
			else if (authToken.ProductId != 0 && authToken.ProductId != productId)
				errorMessage = "This machine is not authorized to use the product '" + GetProductStringFromId(productId) + "'.";
			else if (GetIsServer() && !authToken.IsServerAllowed)
				errorMessage = "The license is not valid for Windows Server usage.";
			else if (Util.IsLimitedPeriod(authToken.LicenseType) && DateTime.Today > authToken.ExpirationDate)
				errorMessage = "Authorization to use the license key '" + authToken.LicenseKey + "' expired on " + authToken.ExpirationDate.ToString("D") + ".";
			else
				return true;
			return false;
		}

		/// <summary>
		/// Checks the stored token; an expired one is relayed to the server, which may renew it (authToken then changes).
		/// </summary>
		internal static bool VerifyAuthToken(ref AuthToken authToken, SoftwareProduct hdProduct, int productId, out string errorMessage, ILicenseCheckUI interaction = null)
		{
			errorMessage = String.Empty;
			if (CheckExistingAuthToken(authToken, productId, MachineKey, ref errorMessage))
				return true;
			if (authToken.Validate() != null || !Util.IsLimitedPeriod(authToken.LicenseType) || DateTime.Today <= authToken.ExpirationDate)
				return false;
			if (DebugLicensingMessages() && interaction != null)
				interaction.NotifyUserOfDebugMessage("VerifyAuthToken: relaying the expired token to the licensing server");
			using (RestClient client = CreateRestClient())
			{
				string tokenString;
				try
				{
					tokenString = client.GetAuthToken(authToken, MachineKey, productId);
				}
				catch (LicenseException e)
				{
					errorMessage = "The EvmeDex licensing server refused the license: " + e.Error + ".";
					return false;
				}
				AuthToken renewed = new AuthToken(tokenString);
				string renewError = String.Empty;
				if (!CheckExistingAuthToken(renewed, productId, MachineKey, ref renewError))
					return false;
				errorMessage = String.Empty;
				authToken = renewed;
				return true;
			}
		}

		/// <summary>Tells the server to release the token's key from this machine.</summary>
		public static bool DeauthorizeLicense(AuthToken authToken)
		{
			using (RestClient client = CreateRestClient())
				client.Deactivate(authToken, MachineKey ?? authToken.MachineKey);
			return true;
		}

		/// <summary>
		/// A trial token made on this machine would have to be signed here, and the signing key is not in this code
		/// (the HMAC keys are placeholders): only the licensing server issues tokens, so this refuses.
		/// </summary>
		public static AuthToken CreateLocalTrialAuthToken(LicenseKey licenseKey, int productId)
		{
			throw new InvalidOperationException("A trial authorization can only be issued by the EvmeDex licensing server.");
		}

		public static AuthToken CreateAndSaveDummyAuthToken(LicenseKey licenseKey, int productId)
		{
			AuthToken authToken = CreateLocalTrialAuthToken(licenseKey, productId);
			LicenseCheckWorkflow.StoreAuthTokenOnCurrentPC(EvmeDexSoftwareProduct, authToken);
			return authToken;
		}
	}
}
