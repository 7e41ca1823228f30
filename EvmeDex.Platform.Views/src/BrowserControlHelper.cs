using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace EvmeDex.Platform.Views
{
	/// <summary>
	/// Makes the web browser control of this program render as the current Internet Explorer (11) rather than in IE7 mode.
	/// </summary>
	public static class BrowserControlHelper
	{
		private const string EmulationKeyPath = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
		private const int IE11EdgeMode = 11001;

		public static void SetWebBrowserEmulationKey()
		{
			try
			{
				string exeName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(EmulationKeyPath))
				{
					if (key != null && !(key.GetValue(exeName) is int value && value == IE11EdgeMode))
						key.SetValue(exeName, IE11EdgeMode, RegistryValueKind.DWord);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("SetWebBrowserEmulationKey: " + ex.Message);
			}
		}
	}
}
