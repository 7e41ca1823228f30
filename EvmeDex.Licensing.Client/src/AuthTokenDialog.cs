using System;
using System.Diagnostics;
using System.Windows.Forms;

using EvmeDex.Licensing.Auth;

namespace EvmeDex.Licensing.Client
{
	public partial class AuthTokenDialog : Form
  {
    private int _attempts = 0;
    /// <summary>
    /// The count is per dialog and is raised before any check. On the fifth click the dialog closes
    /// without validating, so only four entries are ever checked.
    /// </summary>
    private const int _maxAttemptsAllowed = 5;

    /// <summary>
    /// AuthToken starts null and is set only by a successful parse or a new local trial token.
    /// </summary>
    public AuthTokenDialog(LicenseCheck.SoftwareProduct hdProduct, int productId)
    {
      InitializeComponent();
      
      AuthToken = null;

		ProductId = productId;
		SoftwareProduct = hdProduct;
		CalledFromDeauthorizeLicense = false;

    }

    public AuthToken AuthToken { get; set; }
    public MachineKey MachineKey { get; set; }
    public LicenseKey LicenseKey { get; set; }
    
    public LicenseCheck.SoftwareProduct SoftwareProduct { get; set; }

    public int ProductId { get; set; }

    public string ProductString { get; set; }

		public bool CalledFromDeauthorizeLicense{ get; set; }

    private void OkButton_Click(object sender, EventArgs e)
    {
      _attempts++;

      if (_attempts >= _maxAttemptsAllowed)
      {
        MessageBox.Show(@"Show have exceeded the maximum attempts to enter EvmeDex license information. EvmeDex will now close.");
        Close();
        return;
      }

      string authTokenText = AuthTokenTextBox.Text.Trim();
      // The shown license key is appended after a dash when the token is longer than 15 characters
      // and does not already contain it. For example, a 16-character token with key "K1" becomes
      // token + "-K1". Tokens of 15 characters or fewer are left unchanged.
      if ((LicenseKeyTextBox.Text.Length > 0) && (authTokenText.Length > 15) && (authTokenText.IndexOf(LicenseKeyTextBox.Text) == -1))
        authTokenText = authTokenText + "-" + LicenseKeyTextBox.Text;

		string errorMessage = null;
		// An empty token is never validated. errorMessage stays null and the entry is handled as a
		// trial request.
		if (authTokenText.Length > 0)
			errorMessage = AuthToken.StaticValidate(authTokenText);

		if (errorMessage == null)
		{
			if (authTokenText.Length == 0)
			{
        // While a trial is still being evaluated, no new trial token is made and AuthToken keeps
        // its current value.
        if (!LicenseCheckWorkflow.StillEvaluationgTrialLicense)
        {
          // Each machine gets one local trial token per product. A refused request still counts
          // toward the attempt limit.
          if (LicenseCheck.AlreadyHasEvalToken(LicenseCheck.EvmeDexSoftwareProduct, ProductId))
          {
            MessageBox.Show("A trial license (with an empty authorization token) cannot be used on this machine because a trial license was already used previously.", "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
          }
          
          AuthToken = LicenseCheck.CreateLocalTrialAuthToken(LicenseKey, ProductId);
        }
			}
			else
			{
				AuthToken = new AuthToken(authTokenText);
			}

			// The checks run in this order: key, product, server edition, expiry, machine. Each
			// failure unlocks the key box so another key and token can be entered, and returns
			// without closing. The key and machine checks compare string forms.
			if (LicenseKeyTextBox.Text != AuthToken.LicenseKey.ToString())
			{
				MessageBox.Show("The license key does not match the authorization token, and they cannot be used together. You may enter another license key and authorization token at this time. ", "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error);
				LicenseKeyTextBox.ReadOnly = false;
				return;
			}

			if (ProductId != AuthToken.ProductId)
			{
				string msg = String.Format("The authorization token is invalid for {0}. You may enter another license key and authorization token at this time. ", LicenseCheck.GetProductString(LicenseCheck.EvmeDexSoftwareProduct));
				MessageBox.Show(msg, "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error);
				LicenseKeyTextBox.ReadOnly = false;
				return;
			}

			if (LicenseCheck.GetIsServer() && !AuthToken.IsServerAllowed)
			{
				MessageBox.Show("The license information you entered is not valid for Windows Server usage. You may enter another license key and authorization token at this time.", "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error);
				LicenseKeyTextBox.ReadOnly = false;
				return;
			}

			// The expiry is compared against local time.
			if (DateTime.Now > AuthToken.ExpirationDate)
			{
				MessageBox.Show("The license you entered has expired or needs to be renewed. You may enter another license key and authorization token at this time", "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error);
				LicenseKeyTextBox.ReadOnly = false;
				return;
			}

			if (AuthToken.MachineKey.ToString() != LicenseCheck.MachineKey.ToString())
			{
				MessageBox.Show("The license you entered was not authorized to use with this computer. You may enter another license key and authorization token at this time", "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error);
				LicenseKeyTextBox.ReadOnly = false;
				return;
			}

			DialogResult = DialogResult.OK;
			Close();
		}
		else
		{
			MessageBox.Show("The authorization token is not valid.", "EvmeDex Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error);
			// Clearing AuthToken keeps a rejected token from reaching the caller.
			AuthToken = null;
		}
    }

    private void hdCancelButton_Click(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Need product id prior to load be set for this form to lead as expected
    /// </summary>
    private void AuthTokenDialog_Load(object sender, EventArgs e)
    {
		
		// UI customizations for when this dialog is used for the Deauthorization process
		if (CalledFromDeauthorizeLicense)
		{
			hdCancelButton.Text = "Close";
		}

		// LicenseKey, MachineKey and SoftwareProduct must be set before Load. Null keys leave
		// their boxes empty.
		if (LicenseKey != null)
      LicenseKeyTextBox.Text = LicenseKey.ToString();

      if (MachineKey != null)
        MachineKeyTextBox.Text = MachineKey.ToString();
      
        string linkString = String.Format(EvmeDexUnableToConnectLabel.Text, LicenseCheck.LicensingServerAddressDisplayed);
        EvmeDexUnableToConnectLabel.Text = linkString;

		int linkIndex = linkString.IndexOf("https://");
		if (linkIndex != -1)
		{
			// create the link to the server
			int endIndex = linkString.IndexOf(' ', linkIndex);
			if (endIndex == -1)
				endIndex = linkString.IndexOf('.', linkIndex);	// if it's at the end of the string, it is followed by a period
			if (endIndex == -1)
				endIndex = linkString.Length;	// if we can't find an end, the rest of the string is the link
			LinkLabel.Link serverLink = new LinkLabel.Link();
			serverLink.LinkData = linkString.Substring(linkIndex, endIndex - linkIndex);
			serverLink.Start = linkIndex;
			serverLink.Length = endIndex - linkIndex;
			EvmeDexUnableToConnectLabel.Links.Add(serverLink);
		}
		else
		{
			// remove the link
			LinkLabel.Link serverLink = EvmeDexUnableToConnectLabel.Links[0];
			EvmeDexUnableToConnectLabel.Links.Remove(serverLink);
		}
      ProductTextBox.Text = LicenseCheck.GetProductString(SoftwareProduct);
      
      // put focus on the authtoken - most of the time, they're just getting a new one and pasting it in
      AuthTokenTextBox.Select();

      // create the label with the 'contact us' link
      linkString = String.Format(ContactEvmeDexLabel.Text, LicenseCheckWorkflow.RetrieveSupportPhoneNumber(), LicenseCheckWorkflow.RetrieveSupportEmail(), LicenseCheckWorkflow.RetrieveSupportUrl());
      ContactEvmeDexLabel.Text = linkString;
      int linkIndexStart;
      
         
      if (LicenseCheck.IsMailClientInstalled())
      {
        // add the first link (the email addy)
        LinkLabel.Link emailLink = new LinkLabel.Link();
        emailLink.LinkData = LicenseCheckWorkflow.RetrieveSupportEmail();
        // The email link runs from "support@" up to, but not including, the comma that the pattern
        // puts after {1}.
        linkIndexStart = linkString.IndexOf("support@");
        emailLink.Start = linkIndexStart;
        while (linkString[linkIndexStart] != ',')
          linkIndexStart++;
        emailLink.Length = linkIndexStart - emailLink.Start;
        ContactEvmeDexLabel.Links.Add(emailLink);
      }
        
      // always add a link to the support page
      LinkLabel.Link orderLink = new LinkLabel.Link();
      orderLink.LinkData = LicenseCheckWorkflow.RetrieveSupportUrl();
      linkIndexStart = linkString.IndexOf("www.");
      orderLink.Start = linkIndexStart;
      orderLink.Length = linkString.Length - linkIndexStart;
      ContactEvmeDexLabel.Links.Add(orderLink);
      
      // if this is for EvmeDex Developer, and there are no eval tokens on this machine, it's the only time to show this :(.
      if (LicenseCheck.EvmeDexSoftwareProduct != LicenseCheck.SoftwareProduct.EvmeDexDeveloper || LicenseCheck.AlreadyHasEvalToken(LicenseCheck.EvmeDexSoftwareProduct, LicenseCheck.ProductId))
        EvmeDexEvaluationModeLabel.Visible = false;
      
      // This tests LicenseCheck.EvmeDexSoftwareProduct, not this dialog's SoftwareProduct. Only
      // the Developer product may submit an empty token to start a trial.
      if (LicenseCheck.EvmeDexSoftwareProduct != LicenseCheck.SoftwareProduct.EvmeDexDeveloper && AuthTokenTextBox.Text.Trim().Length == 0)
			OkButton.Enabled = false;
		}

    private void AuthTokenTextBox_TextChanged(object sender, EventArgs e)
    {
      // EvmeDex Developer has 30 day evals, so we needn't disable the button there
      if (LicenseCheck.EvmeDexSoftwareProduct != LicenseCheck.SoftwareProduct.EvmeDexDeveloper)
			OkButton.Enabled = AuthTokenTextBox.Text.Length > 0;
		}

		private void LinkLabelClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
            try
            {
                // the link information is held here
                string destination = e.Link.LinkData as string;
        
                // if it contains the @, it's a mailto: link, and needs a little help
                if (destination.IndexOf('@') != -1)
                    destination = "Mailto:" + destination;
                // Any failure to open the target is logged and swallowed, so the dialog stays
                // open.
                Process.Start(destination);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("AuthTokenDialog.LinkLabelClicked: exception occurred: " + ex.Message);
            }
		}
	}
}
