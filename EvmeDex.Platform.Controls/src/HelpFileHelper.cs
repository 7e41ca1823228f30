using System;
using System.Diagnostics;

namespace EvmeDex.Platform
{
	/// <summary>
	/// Opens help topics in the browser. The help pages are served by the local workspace web service (like the
	/// tutorials, under "hd/"); the programs give its base address once it is known.
	/// </summary>
	public static class HelpFileHelper
	{
		private static Uri s_baseUrl;

		public static void Initialize(Uri baseWebServiceUrl)
		{
			s_baseUrl = baseWebServiceUrl;
		}

		public static void ShowHelp(HDHelp topic)
		{
			ShowHelp((int)topic);
		}

		/// <summary>Shows the help topic with the given context id; nothing while the base address is unknown.</summary>
		public static void ShowHelp(int helpId)
		{
			Open("hd/Help/index.htm?contextid=" + helpId);
		}

		public static void SuggestFeatures()
		{
			Open("hd/Help/SuggestFeatures.htm");
		}

		private static void Open(string relativeUrl)
		{
			if (s_baseUrl == null)
				return;
			try
			{
				Process.Start(new Uri(s_baseUrl, relativeUrl).ToString());
			}
			catch (Exception ex)
			{
				Trace.WriteLine("HelpFileHelper: " + ex.Message);
			}
		}
	}
}
