using EvmeDex.Platform.Utility;
using Microsoft.Win32;

namespace EvmeDex.Platform.WordAddIn
{
	/// <summary>
	/// Checks that Word has what it needs to read a template's fields, whatever format the file is in: a WordPerfect
	/// file is read through Word's WordPerfect converter, which is a separate install.
	/// </summary>
	internal static class AgnosticResourceManager
	{
		private const string WordPerfectConverterKey = @"SOFTWARE\Microsoft\Shared Tools\Text Converters\Import\WordPerfect6x";

		/// <summary>
		/// Returns whether the add-ins the file needs are installed; when one is missing and showWarning is set, says so.
		/// </summary>
		public static bool AreRequiredAddInsInstalled(string filePath, bool showWarning)
		{
			FileType fileType = Util.GetFileType(filePath);
			if (fileType != FileType.WP52Template && fileType != FileType.WP6Template && fileType != FileType.WPDocument)
				return true;

			bool installed;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WordPerfectConverterKey))
				installed = key != null;
			if (!installed && showWarning)
				System.Windows.Forms.MessageBox.Show(Properties.Resources.MissingWordPerfectFileConverterWarning, Properties.Resources.ApplicationName);
			return installed;
		}
	}
}
