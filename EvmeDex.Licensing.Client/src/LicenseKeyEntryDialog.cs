using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using EvmeDex.Licensing.Auth;

namespace EvmeDex.Licensing.Client
{
	/// <summary>
	/// LicenseKeyEntryDialog allows the user to enter &amp; validate a license key <SEE>LicenseKey</SEE>.
	/// </summary>
	public partial class LicenseKeyEntryDialog : Form
	{
		public LicenseKeyEntryDialog()
		{
			InitializeComponent();

			// Defaults so a caller reading these after a cancel sees false and empty text, and
			// LicenseKey stays null.
			IsValid = false;
			ErrorMessageText = string.Empty;
			ErrorMessagePrompt = string.Empty;
			LicenseKeyText = string.Empty;
		}


		/// <summary>
		/// Clients use this one to determine if the form is in a valid input state
		/// </summary>
		public bool IsValid { get; set; }


		/// <summary>
		/// Text of the license key entered
		/// </summary>
		public string LicenseKeyText { get; set; }


		/// <summary>
		/// Client code retrieves this license key object if the <SEE>IsValid</SEE> is true
		/// </summary>
		public LicenseKey LicenseKey { get; set; }


		/// <summary>
		/// Text of the error message to display on this form if it is not valid
		/// </summary>
		public string ErrorMessageText { get; set; }
		/// <summary>
		/// A prompt like "Please enter a new license key" to precede/prompt the user.
		/// </summary>
		public string ErrorMessagePrompt { get; set; }


		/// <summary>
		/// A product id for checking trial tokens, so a user can't get unlimited trial periods on a given machine.
		/// </summary>
		public int ProductId { get; set; }

		/// <summary>
		/// The product's display name, shown in the entry label's {0}.
		/// </summary>
		public string ProductString
		{
			get { return _productString; }
			set
			{
				_productString = value;
				LicenseKeyEntryLabel.Text = String.Format(LicenseKeyEntryLabel.Text, value);
			}
		}
		private string _productString;


		#region events

		void LicenseKeyTextBox_TextChanged(object sender, EventArgs e)
		{
			// Clear the error message label
			if (LicenseKeyTextBox.Text.Length == 0)
				ErrorMessageLabel.Text = string.Empty;
		}


		private void LicenseKeyEntryDialog_Load(object sender, EventArgs e)
		{
			try
			{
				if (LicenseCheck.CanContinueTrial)
					HDCancelButton.Text = "Continue Trial";

				// Set the license key text box
				if (!string.IsNullOrWhiteSpace(this.LicenseKeyText))
					this.LicenseKeyTextBox.Text = this.LicenseKeyText.Trim();

				// Set the error message
				if (!string.IsNullOrWhiteSpace(this.ErrorMessageText))
				{
					// Show the license form with the error message
					this.ErrorMessageLabel.Text = this.ErrorMessageText + "\n";
				}

				// Hide the optional trial element where no trial is available
				if (LicenseCheck.EvmeDexSoftwareProduct != LicenseCheck.SoftwareProduct.EvmeDexDeveloper ||
					LicenseCheck.AlreadyHasEvalToken(LicenseCheck.EvmeDexSoftwareProduct, LicenseCheck.ProductId))
					this.LeaveThisEmptyLabel.Visible = false;

				if (LicenseCheck.EvmeDexSoftwareProduct != LicenseCheck.SoftwareProduct.EvmeDexDeveloper)
				{
					if (this.LicenseKeyTextBox.Text.Length == 0) // No license key provided
						this.OkButton.Enabled = false;
				}

				// Prepare the support link
				int nStart;
				string sSalesContact = string.Format(this.ContactEvmeDexSalesLabel.Text, 
					LicenseCheckWorkflow.RetrieveSalesPhoneNumber(),
					LicenseCheckWorkflow.RetrieveSalesEmail(), 
					LicenseCheckWorkflow.RetrieveSalesUrl()); 
				this.ContactEvmeDexSalesLabel.Text = sSalesContact;
				LinkLabel.Link oLink;

				// Create the Email link
				if (LicenseCheck.IsMailClientInstalled()) // Only create when we notice your email client is installed
				{
					oLink = new LinkLabel.Link();
					oLink.LinkData = LicenseCheckWorkflow.RetrieveSalesEmail();
					// The email link relies on the formatted email containing "sales@" and being
					// followed by a comma, which the template's "{1}, or {2}" supplies. Without a
					// match the scan throws, the catch below ends Load early, and the focus and
					// prompt steps are skipped.
					nStart = sSalesContact.IndexOf("sales@");
					oLink.Start = nStart;
					while (sSalesContact[nStart] != ',') ++nStart;
					oLink.Length = nStart - oLink.Start;
					this.ContactEvmeDexSalesLabel.Links.Add(oLink);
				}

				// Create the Website link
				oLink = new LinkLabel.Link();
				oLink.LinkData = LicenseCheckWorkflow.RetrieveSalesUrl();
				nStart = sSalesContact.IndexOf("www.");
				oLink.Start = nStart;
				oLink.Length = sSalesContact.Length - nStart;
				this.ContactEvmeDexSalesLabel.Links.Add(oLink);

				// Focus for convenience
				this.LicenseKeyTextBox.Select();

				// Set the specified additional error message prompt, if one was passed by the main application
				if (!string.IsNullOrEmpty(this.ErrorMessagePrompt))
				{
					// Hide the basic error message above the license key text box
					this.ErrorMessageLabel.Visible = false;

					// First shift the full-width elements down to make room for a second error message
					const int PIXELS_PER_14PT_LINE = 22;
					Control[] elements = new Control[] { this.LicenseKeyEntryLabel, this.LicenseKeyTextBox, this.LeaveThisEmptyLabel, this.ContactEvmeDexSalesLabel };
					// Captured before the shift so the prompt takes the entry label's original
					// spot. For example, the entry label moves from (13,18) to (13,40) and the
					// prompt is placed at (13,18).
					Point pos = elements[0].Location; // We store this for later use
					for (int i = elements.Length - 1; i >= 0; i--)
					{
						// Move the elements down
						Control element = elements[i];
						Point elementPos = element.Location;
						element.Location = new Point(elementPos.X, elementPos.Y + PIXELS_PER_14PT_LINE);
					}

					// Configure our alternate error message
					this.ErrorMessagePromptLabel.Location = pos; // So the alternate message will look like it's replacing the primary message's spot
					this.ErrorMessagePromptLabel.Text = this.ErrorMessagePrompt;
					this.ErrorMessagePromptLabel.Visible = true;
				}
			}
			catch (Exception)
			{
				// We just leave the form as it was when we exit
			}
		}


		private void OkButton_Click(object sender, EventArgs e)
		{
			this.ErrorMessageLabel.Text = string.Empty;
			// The attempt count lives on LicenseCheck, so it carries across dialog instances. It
			// is raised before any check, so a refused trial also counts.
			LicenseCheck.LicenseEntryAttemptCount++;

			// Clear the error message
			if (this.ErrorMessageLabel.Text.Length > 0)
				this.ErrorMessageLabel.Text = string.Empty;

			LicenseKey newLicenseKey = null;
			string errorMessage = string.Empty;

			if (this.LicenseKeyTextBox.Text.Trim().Length > 0)
			{
				// Initialize the license key with the text entered in the dialog
				try
				{
					newLicenseKey = new LicenseKey(this.LicenseKeyTextBox.Text.Trim());
					errorMessage = newLicenseKey.Validate();
				}
				catch (Exception)
				{
					// Something's wrong with the license key when it won't even initialize
					errorMessage = "The license key you entered is not valid.";
				}
			}
			else if (LicenseCheck.AlreadyHasEvalToken(LicenseCheck.EvmeDexSoftwareProduct, this.ProductId))
			{
				// They're trying to enter an empty license key to get another trial period, but they can't
				MessageBox.Show("A trial license (with an empty license key) cannot be used on this machine because a trial license was already used previously", "EvmeDex Licensing");
				// Leaves without touching the attempt limit or the dialog result.
				return;
			}

			// An empty key with no earlier trial token also reaches here with an empty message.
			// Callers then get IsValid true and a null LicenseKey.
			if (string.IsNullOrEmpty(errorMessage))
			{	// User entered a valid license key (or an empty one where a trial is allowed)
				IsValid = true;
				this.LicenseKeyText = this.LicenseKeyTextBox.Text.Trim();
				this.LicenseKey = newLicenseKey;
				this.DialogResult = DialogResult.OK;
				this.Close();
				return;
			}

			ErrorMessageLabel.Text = errorMessage;

			// A strict comparison, so with a maximum of 3 the warning comes on the fourth failed
			// click.
			if (LicenseCheck.LicenseEntryAttemptCount > LicenseCheck.MaximumLicenseEntryAttempts)
			{
				if (LicenseCheck.DebugLicensingMessages())
				{
					MessageBox.Show("LicenseKeyEntryDialog.OkButton_Click: LicenseCheck.CanContinueTrial is: " + LicenseCheck.CanContinueTrial);
				}

				// When the trial can continue, the exit sentence is left out and the dialog still
				// closes with Cancel.
				string sMessage = string.Format("You have exceeded the maximum number of attempts to provide a valid EvmeDex license. {0}",
					LicenseCheck.CanContinueTrial
						? string.Empty
						: "EvmeDex will now exit."
					);
				MessageBox.Show(sMessage, "EvmeDex", MessageBoxButtons.OK, MessageBoxIcon.Error);

				// Reset so the next dialog starts with a fresh allowance.
				LicenseCheck.LicenseEntryAttemptCount = 0;
				this.IsValid = false;
				this.DialogResult = DialogResult.Cancel;
				this.Close();
			}
		}


		private void CloseButton_Click(object sender, EventArgs e)
		{
			this.IsValid = false;
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}


		/// <summary>
		/// Clears the old error as soon as OK is pressed, before the Click handler runs.
		/// </summary>
		private void OkButton_KeyDown(object sender, KeyEventArgs e)
		{
			if ((e.KeyCode == Keys.Space) || (e.KeyCode == Keys.Return))
				this.ErrorMessageLabel.Text = string.Empty;
		}


		private void OkButton_MouseDown(object sender, MouseEventArgs e)
		{
			this.ErrorMessageLabel.Text = string.Empty;
		}


		private void ContactEvmeDexSupportLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				string sURL = e.Link.LinkData as string;
				// Any '@' is taken as an email, and the "Mailto:" prefix lets the shell open the
				// mail client.
				if (sURL.IndexOf('@') != -1) // Is email
					sURL = @"Mailto:" + sURL;
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.FileName = sURL;
				// Needed so the shell resolves the URL or mailto to its default handler.
				psi.UseShellExecute = true;

				Process.Start(psi);
			}
			catch (Exception ex)
			{
				Trace.WriteLine( "LicenseKeyEntryDialog.ContractEvmeDexSupportLabel_LinkClicked: exception occurred: " + ex.Message );
			}
		}


		private void LicenseKeyTextBox_TextChanged_1(object sender, EventArgs e)
		{
			// Non-developer products always need a key, so a blank or whitespace-only entry
			// disables OK.
			if (LicenseCheck.EvmeDexSoftwareProduct != LicenseCheck.SoftwareProduct.EvmeDexDeveloper) // Disable the Okay button when the user hasn't entered a license key
				this.OkButton.Enabled = (this.LicenseKeyTextBox.Text.Trim().Length > 0); // Enable the button if there's any text
		}

		#endregion
	}
}
