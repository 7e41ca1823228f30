/*
 * Shows the licensing callbacks to the user with Windows Forms. Notices and errors appear as
 * message boxes. License details and key entry open modal dialogs centred on their parent, and the
 * user's choice comes back through return values and out parameters. A static helper turns a
 * product enum name into display text.
 */
using System;
using System.Windows.Forms;
using EvmeDex.Licensing.Auth;

namespace EvmeDex.Licensing.Client
{
	internal class LicenseCheckUI : ILicenseCheckUI
	{
		#region ILicenseCheckUI Members

		public void NotifyUser( string message )
		{
			MessageBox.Show( message, "EvmeDex Licensing" );
		}

		public void NotifyUserOfError( string message )
		{
			MessageBox.Show( message, "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error );
		}

		public void NotifyUserOfDebugMessage( string message )
		{
			MessageBox.Show( message, "EvmeDex Licensing" );
		}

		public void ShowLicenseInfo( LicenseCheck.SoftwareProduct hdProduct, AuthToken authToken, bool licenseWasDeauthorized, out bool deauthorizeLicense )
		{
			DeauthorizeLicenseDialog dlgDeauthorize = new DeauthorizeLicenseDialog( licenseWasDeauthorized )
			{				
				ProductString = LicenseCheck.GetProductString( hdProduct ),
				AuthorizationToken = authToken,
				StartPosition = FormStartPosition.CenterParent
			};
			DialogResult result = dlgDeauthorize.ShowDialog();
			// The out value is true only when the user answers Yes and the dialog reports that the
			// license was deauthorized; any other way of closing gives false.
			deauthorizeLicense = result == DialogResult.Yes && dlgDeauthorize.LicenseWasDeauthorized;
		}
		public LicenseKey GetLicenseKeyFromUser( int productId, LicenseCheck.SoftwareProduct hdProduct, string installErrorMessage, out bool exitApp )
		{
			LicenseKeyEntryDialog dialog = new LicenseKeyEntryDialog
			{
				ProductId = productId,
				ProductString = LicenseCheck.GetProductString( hdProduct ),
				StartPosition = FormStartPosition.CenterParent
			};
			// A null or empty install error leaves the dialog's error text unset.
			if ( !String.IsNullOrEmpty( installErrorMessage ) )
			{
				dialog.ErrorMessageText = $"A licensing problem occurred during installation: {installErrorMessage}";
			}
			dialog.ShowDialog();
			// The exit flag is set only on Cancel. A key comes back only when the dialog marks it
			// valid, so a non-cancel close with an invalid key gives null and false.
			exitApp = dialog.DialogResult == DialogResult.Cancel;
			return dialog.IsValid ? dialog.LicenseKey : null;
		}

		public LicenseKey GetLicenseKeyFromUser( int productId, LicenseCheck.SoftwareProduct hdProduct, string errorMessage )
		{
			LicenseKeyEntryDialog dialog = new LicenseKeyEntryDialog
			{
				ProductId = productId,
				ProductString = LicenseCheck.GetProductString( hdProduct ),
				ErrorMessagePrompt = errorMessage,
				StartPosition = FormStartPosition.CenterParent
			};
			// Unlike the other overload, any result but Cancel returns the key without checking
			// IsValid. The error text also goes to ErrorMessagePrompt without a prefix.
			return dialog.ShowDialog() != DialogResult.Cancel ? dialog.LicenseKey : null;
		}

		public static string GetProductString( LicenseCheck.SoftwareProduct hdProduct )
		{
			string productString = hdProduct.ToString();
			// Splits the enum name after its first "EvmeDex".Length characters, e.g.
			// "EvmeDexDeveloperLE" becomes "EvmeDex Developer LE" after the replace below. A
			// name shorter than that prefix makes Substring throw.
			productString = productString.Substring( 0, "EvmeDex".Length ) + " " + productString.Substring( "EvmeDex".Length );
			string findString = "DeveloperLE";
			string replaceString = "Developer LE";
			productString = productString.Replace( findString, replaceString );
			return productString;
		}

		#endregion
	}
}
