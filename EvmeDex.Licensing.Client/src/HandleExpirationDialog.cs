/*
 * Asks for a new license key once a trial or temporary license has run out. The caller sets
 * AuthToken, and ProductString, before the form loads. Load fills in the label texts and places
 * clickable link regions inside them. OK checks the typed key and, if it is accepted, publishes it
 * through LicenseKey and LicenseKeyText and closes with DialogResult.OK. Failed tries are counted
 * in the shared LicenseCheck.LicenseEntryAttemptCount, so the limit covers every dialog that uses
 * that counter.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using EvmeDex.Licensing.Auth;

namespace EvmeDex.Licensing.Client
{
	public partial class HandleExpirationDialog : Form
	{
		public HandleExpirationDialog()
		{
			InitializeComponent();
			LicenseKey = null;
		}


		public string ProductString { get; set; }

		public AuthToken AuthToken { get; set; }

		public string LicenseKeyText { get; private set; }

		public LicenseKey LicenseKey { get; private set; }

	/// <summary>
    /// The product string needs to be set prior to loading this form, to display correct info
    /// </summary>
    private void HandleExpirationDialog_Load(object sender, EventArgs e)
    {
      Text = String.Format(Text, ProductString);

      // Stays off until LicenseKeyTextBox_TextChanged sees non-blank text.
      OkButton.Enabled = false;
      string licenseType;

      // AuthToken is read without a null check, so it must be set before the form is shown.
      if (AuthToken.LicenseType == LicenseTypeEnum.Trial)
        licenseType = "30 day trial period";
      else
        licenseType = "temporary license period";

      AttentionExpiredLabel.Text = string.Format(AttentionExpiredLabel.Text, licenseType);

      String linkString = String.Format(ObtainLicenseKeyLabel.Text, LicenseCheckWorkflow.RetrieveSalesPhoneNumber(), LicenseCheckWorkflow.RetrieveSalesEmail(), LicenseCheckWorkflow.RetrieveSalesUrl());
      ObtainLicenseKeyLabel.Text = linkString;

      int linkIndexStart;
      
      if (LicenseCheck.IsMailClientInstalled())
      {
        // add the first link (the email addy) only if we have a default mail client
        LinkLabel.Link emailLink = new LinkLabel.Link();
        emailLink.LinkData = LicenseCheckWorkflow.RetrieveSalesEmail();
        // The mail link starts at "sales@" and runs up to the next comma, so the sales email must
        // be followed by a comma in the formatted label.
        linkIndexStart = linkString.IndexOf("sales@");
        emailLink.Start = linkIndexStart;
        while (linkString[linkIndexStart] != ',')
          linkIndexStart++;
        emailLink.Length = linkIndexStart - emailLink.Start;
        ObtainLicenseKeyLabel.Links.Add(emailLink);
      }

      // always add a link to the order info page
      LinkLabel.Link orderLink = new LinkLabel.Link();
      orderLink.LinkData = LicenseCheckWorkflow.RetrieveSalesUrl();
      linkIndexStart = linkString.IndexOf("www.");
      orderLink.Start = linkIndexStart;
      orderLink.Length = linkString.Length - linkIndexStart;
      ObtainLicenseKeyLabel.Links.Add(orderLink);
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
		bool isValid = true;
		string msg = String.Empty;

      try
      {
        String licenseKeyText = LicenseKeyTextBox.Text.Trim();
        // With a blank key, isValid stays true, so the dialog closes with OK while LicenseKey is
        // still null.
        if (licenseKeyText.Length > 0)
        {
          LicenseKey licenseKey = new LicenseKey(licenseKeyText);
          msg = licenseKey.Validate();

          if (String.IsNullOrEmpty(msg))
          {
            LicenseKey = licenseKey;
            LicenseKeyText = licenseKeyText;
          }
          else isValid = false;

        }
      }
      catch (Exception)
      {
        // Errors thrown while building or validating the key count as a failed attempt, just like
        // a non-empty Validate message.
        msg = "The license key you entered is not valid.";
        isValid = false;
      }

      if (isValid)
      {
        DialogResult = DialogResult.OK;
        Close();
      }
      else
      {
        LicenseCheck.LicenseEntryAttemptCount++;
        if (LicenseCheck.LicenseEntryAttemptCount >= LicenseCheck.MaximumLicenseEntryAttempts)
        {
          MessageBox.Show(@"You have exceeded the maximum number of attempts to enter the license key, and EvmeDex will now exit");
          DialogResult = DialogResult.Cancel;
          // The counter goes back to zero on the forced exit, so the next dialog starts with a
          // full set of tries.
          LicenseCheck.LicenseEntryAttemptCount = 0;
          Close();
        }
        else
          MessageBox.Show("You entered an invalid license key", "EvmeDex", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private void ToPurchaseLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      try
      {
        // the link information is held here
        string destination = e.Link.LinkData as string;

        Process.Start(destination);
      }
      catch (Exception ex)
      {
        Trace.WriteLine("HandleExpirationDialog.ToPurchaseLinkLabel_LinkClicked: exception occurred: " + ex.Message);
      }
    }

    private void LicenseKeyTextBox_TextChanged(object sender, EventArgs e)
    {
      OkButton.Enabled = LicenseKeyTextBox.Text.Trim().Length > 0;
    }

    private void CloseButton_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
      Close();
    }
	}

}
