/*
 * Fills the designer's placeholder texts with the product name and token when the form loads, and
 * records the user's confirmed choice to release the licence. Nothing here contacts the licensing
 * server, so the caller acts on DialogResult Yes or LicenseWasDeauthorized.
 */
using System;
using System.Windows.Forms;

using EvmeDex.Licensing.Auth;

namespace EvmeDex.Licensing.Client
{
	/// <summary>
	/// Shows the licence on this machine and lets the user release it (closes with Yes).
	/// </summary>
	public partial class DeauthorizeLicenseDialog : Form
	{
		public DeauthorizeLicenseDialog(bool licenseWasDeauthorized = false)
		{
			InitializeComponent();
			LicenseWasDeauthorized = licenseWasDeauthorized;
		}

		public string ProductString { get; set; }

		public AuthToken AuthorizationToken { get; set; }

		/// <summary>True once the user has confirmed the deauthorization (or it was done before).</summary>
		public bool LicenseWasDeauthorized { get; private set; }

		private void DeauthorizeLicenseDialog_Load(object sender, EventArgs e)
		{
			// Text comes from the designer as "{0} License Information"; if ProductString is not
			// set before the form is shown, the name comes out blank.
			Text = String.Format(Text, ProductString);
			if (AuthorizationToken != null)
			{
				// The expiry date appears only for limited-period licence types; other types show
				// N/A. Without a token, the label keeps its raw placeholders.
				LicenseInfoLabel.Text = String.Format(LicenseInfoLabel.Text, ProductString, AuthorizationToken.LicenseKey,
					AuthorizationToken.LicenseType,
					Util.IsLimitedPeriod(AuthorizationToken.LicenseType) ? AuthorizationToken.ExpirationDate.ToString("D") : "N/A");
			}
			// Without a token, or when the constructor says the licence was already released,
			// there is nothing to deauthorize.
			DeauthorizeButton.Enabled = !LicenseWasDeauthorized && AuthorizationToken != null;
		}

		private void DeauthorizeButton_Click(object sender, EventArgs e)
		{
			string question = String.Format("Deauthorize {0} on this machine? You can then authorize your license key on another machine.", ProductString);
			// Any answer but Yes leaves the dialog open and the flag unchanged.
			if (MessageBox.Show(question, "EvmeDex Licensing", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			LicenseWasDeauthorized = true;
			DialogResult = DialogResult.Yes;
			Close();
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}
	}
}
