using System;
using System.Diagnostics;
using System.Windows.Forms;
using EvmeDex.Licensing.Auth;

namespace EvmeDex.Licensing.Client
{
    /// <summary>
    /// Dialog form that prompts users who are using a trial version of the software to either enter a license key
    /// or continue evaluating with the product using the trial license.
    /// </summary>
    public class RemindTrialUserDialog : Form
    {
        #region components

        /// <summary>
        /// Required designer variable.
        /// </summary>
        System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Label indicating the number of days left in the trial.
        /// </summary>
        private System.Windows.Forms.Label NumberDaysLeftLabel;

        /// <summary>
        /// Progress bar indicating the number of days elapsed and left in the trial.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBar1;

        /// <summary>
        /// Label for at left of progress bar.
        /// </summary>
        private System.Windows.Forms.Label label3;

        /// <summary>
        /// Label for at right of progress bar.
        /// </summary>
        private System.Windows.Forms.Label label4;

        /// <summary>
        /// Field for entering a license key.
        /// </summary>
        private System.Windows.Forms.TextBox LicenseKeyTextBox;

        /// <summary>
        /// OK button.
        /// </summary>
        private System.Windows.Forms.Button OkButton;

        /// <summary>
        /// Cancel button.
        /// </summary>
        private System.Windows.Forms.Button HDCancelButton;

        /// <summary>
        /// Label indicating that the software is evaluating with a trial license.
        /// </summary>
        private System.Windows.Forms.Label CurrentlyUsingLabel;

        /// <summary>
        /// Label containing EvmeDex sales phone number, email, and url.
        /// </summary>
        private System.Windows.Forms.LinkLabel ContactEvmeDexLabel;

        /// <summary>
        /// Radio button indicating user wants to continue trial.
        /// </summary>
        public RadioButton EvaluateRadioButton;

        /// <summary>
        /// Radio button indicating user wants to enter license key.
        /// </summary>
        public RadioButton EnterLicenseRadioButton;

        /// <summary>
        /// Label containing EvmeDex support phone number, email, and url.
        /// </summary>
        private LinkLabel NeedHelpLabel;
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(RemindTrialUserDialog));
            this.NumberDaysLeftLabel = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.EvaluateRadioButton = new System.Windows.Forms.RadioButton();
            this.EnterLicenseRadioButton = new System.Windows.Forms.RadioButton();
            this.LicenseKeyTextBox = new System.Windows.Forms.TextBox();
            this.OkButton = new System.Windows.Forms.Button();
            this.HDCancelButton = new System.Windows.Forms.Button();
            this.CurrentlyUsingLabel = new System.Windows.Forms.Label();
            this.ContactEvmeDexLabel = new System.Windows.Forms.LinkLabel();
            this.NeedHelpLabel = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // NumberDaysLeftLabel
            // 
            this.NumberDaysLeftLabel.AutoSize = true;
            this.NumberDaysLeftLabel.Location = new System.Drawing.Point(196, 56);
            this.NumberDaysLeftLabel.Name = "NumberDaysLeftLabel";
            this.NumberDaysLeftLabel.Size = new System.Drawing.Size(63, 13);
            this.NumberDaysLeftLabel.TabIndex = 4;
            this.NumberDaysLeftLabel.Text = "{0} days left";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(13, 72);
            this.progressBar1.Maximum = 30;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(413, 23);
            this.progressBar1.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 54);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(13, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "0";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(407, 54);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(19, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "30";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // EvaluateRadioButton
            // 
            this.EvaluateRadioButton.AutoSize = true;
            this.EvaluateRadioButton.Location = new System.Drawing.Point(13, 102);
            this.EvaluateRadioButton.Name = "EvaluateRadioButton";
            this.EvaluateRadioButton.Size = new System.Drawing.Size(86, 17);
            this.EvaluateRadioButton.TabIndex = 8;
            this.EvaluateRadioButton.TabStop = true;
            this.EvaluateRadioButton.Text = "Continue trial";
            this.EvaluateRadioButton.UseVisualStyleBackColor = true;
            this.EvaluateRadioButton.CheckedChanged += new System.EventHandler(this.EvaluateRadioButton_CheckedChanged);
            // 
            // EnterLicenseRadioButton
            // 
            this.EnterLicenseRadioButton.AutoSize = true;
            this.EnterLicenseRadioButton.Location = new System.Drawing.Point(13, 126);
            this.EnterLicenseRadioButton.Name = "EnterLicenseRadioButton";
            this.EnterLicenseRadioButton.Size = new System.Drawing.Size(118, 17);
            this.EnterLicenseRadioButton.TabIndex = 10;
            this.EnterLicenseRadioButton.TabStop = true;
            this.EnterLicenseRadioButton.Text = "Enter a license key:";
            this.EnterLicenseRadioButton.UseVisualStyleBackColor = true;
            this.EnterLicenseRadioButton.CheckedChanged += new System.EventHandler(this.EnterLicenseRadioButton_CheckedChanged);
            // 
            // LicenseKeyTextBox
            // 
            this.LicenseKeyTextBox.Location = new System.Drawing.Point(53, 148);
            this.LicenseKeyTextBox.Name = "LicenseKeyTextBox";
            this.LicenseKeyTextBox.Size = new System.Drawing.Size(373, 20);
            this.LicenseKeyTextBox.TabIndex = 12;
            this.LicenseKeyTextBox.TextChanged += new System.EventHandler(this.LicenseKeyTextBox_TextChanged);
            // 
            // OkButton
            // 
            this.OkButton.Location = new System.Drawing.Point(265, 266);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 13;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // HDCancelButton
            // 
            this.HDCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.HDCancelButton.Location = new System.Drawing.Point(351, 266);
            this.HDCancelButton.Name = "HDCancelButton";
            this.HDCancelButton.Size = new System.Drawing.Size(75, 23);
            this.HDCancelButton.TabIndex = 14;
            this.HDCancelButton.Text = "Cancel";
            this.HDCancelButton.UseVisualStyleBackColor = true;
            this.HDCancelButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // CurrentlyUsingLabel
            // 
            this.CurrentlyUsingLabel.AutoSize = true;
            this.CurrentlyUsingLabel.Location = new System.Drawing.Point(12, 19);
            this.CurrentlyUsingLabel.MaximumSize = new System.Drawing.Size(400, 100);
            this.CurrentlyUsingLabel.Name = "CurrentlyUsingLabel";
            this.CurrentlyUsingLabel.Size = new System.Drawing.Size(196, 13);
            this.CurrentlyUsingLabel.TabIndex = 15;
            this.CurrentlyUsingLabel.Text = "This 30 day trial will stop working on {0}.";
            // 
            // ContactEvmeDexLabel
            // 
            this.ContactEvmeDexLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.ContactEvmeDexLabel.Location = new System.Drawing.Point(12, 179);
            this.ContactEvmeDexLabel.Name = "ContactEvmeDexLabel";
            this.ContactEvmeDexLabel.Size = new System.Drawing.Size(414, 37);
            this.ContactEvmeDexLabel.TabIndex = 16;
            this.ContactEvmeDexLabel.Text = "To obtain a license key, contact EvmeDex at {0}, {1}, or {2}";
            this.ContactEvmeDexLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ContactEvmeDexLabel_LinkClicked);
            // 
            // NeedHelpLabel
            // 
            this.NeedHelpLabel.Location = new System.Drawing.Point(13, 220);
            this.NeedHelpLabel.Name = "NeedHelpLabel";
            this.NeedHelpLabel.Size = new System.Drawing.Size(413, 34);
            this.NeedHelpLabel.TabIndex = 17;
            this.NeedHelpLabel.TabStop = true;
            this.NeedHelpLabel.Text = "Need help? Contact EvmeDex Support at {0}, {1},  or {2}";
            this.NeedHelpLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.NeedHelpLabel_LinkClicked);
            // 
            // RemindTrialUserDialog
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.HDCancelButton;
            this.ClientSize = new System.Drawing.Size(446, 301);
            this.Controls.Add(this.NeedHelpLabel);
            this.Controls.Add(this.ContactEvmeDexLabel);
            this.Controls.Add(this.CurrentlyUsingLabel);
            this.Controls.Add(this.HDCancelButton);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.LicenseKeyTextBox);
            this.Controls.Add(this.EnterLicenseRadioButton);
            this.Controls.Add(this.EvaluateRadioButton);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.NumberDaysLeftLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemindTrialUserDialog";
            this.Text = "{0}";
            this.Load += new System.EventHandler(this.RemindTrialUserDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RemindTrialUserDialog" /> class.
        /// </summary>
        public RemindTrialUserDialog()
        {
            InitializeComponent();

            LicenseKeyText = string.Empty;
            LicenseKey = null;
        }

        /// <summary>
        /// Gets or sets the name of the product that ID was passed to the LicenseCheck.IsTrialUser method call.
        /// </summary>
        /// <value>The name of the product that ID was passed to the LicenseCheck.IsTrialUser method call.</value>
        public String ProductString { get; set; }

        /// <summary>
        /// Gets or sets the trial authorization token.
        /// </summary>
        /// <value>The trial authorization token.</value>
        public AuthToken AuthToken { get; set; }

        /// <summary>
        /// Gets the license key entered in this dialog, if any.
        /// </summary>
        /// <value>The license key entered in this dialog, if any.</value>
        public String LicenseKeyText { get; private set; }

        /// <summary>
        /// Gets the license key entered in this dialog, if any.
        /// </summary>
        /// <value>The license key entered in this dialog, if any.</value>
        public LicenseKey LicenseKey { get; private set; }

        /// <summary>
        /// Handles the Load event of the RemindTrialUserDialog control.
        /// Adjusts the renderered dialog according to the authorization token.
        /// </summary>
        /// <param name="sender">Source object for the event.</param>
        /// <param name="e">Event data for the Load event.</param>
        void RemindTrialUserDialog_Load(object sender, EventArgs e)
        {
            //license expiration date
            TimeSpan timeSpan = this.AuthToken.ExpirationDate - DateTime.Today;
            string numberDaysLeft = timeSpan.ToString(@"%d");
            if (numberDaysLeft == "0") numberDaysLeft = "1";
            this.NumberDaysLeftLabel.Text = string.Format(this.NumberDaysLeftLabel.Text, numberDaysLeft);

            //progress bar
            int daysLeft;
            if (int.TryParse(numberDaysLeft, out daysLeft))
            {
                int value = 30 - daysLeft;
                if (value < this.progressBar1.Minimum) value = this.progressBar1.Minimum;
                if (value > this.progressBar1.Maximum) value = this.progressBar1.Maximum;
                progressBar1.Value = value;
            }

            this.Text = string.Format(this.Text, ProductString);
            this.CurrentlyUsingLabel.Text = string.Format(this.CurrentlyUsingLabel.Text, this.AuthToken.ExpirationDate.ToString("D"));
            this.EvaluateRadioButton.Text = string.Format(this.EvaluateRadioButton.Text, this.ProductString);

            //sales phone number & email
            string contactText = string.Format(ContactEvmeDexLabel.Text, 
                LicenseCheckWorkflow.RetrieveSalesPhoneNumber(), 
                LicenseCheckWorkflow.RetrieveSalesEmail(), 
                LicenseCheckWorkflow.RetrieveSalesUrl());
            this.ContactEvmeDexLabel.Text = contactText;

            int linkPos;
            if (LicenseCheck.IsMailClientInstalled())
            {
                LinkLabel.Link Email = new LinkLabel.Link();
                linkPos = contactText.IndexOf("sales@");
                Email.LinkData = LicenseCheckWorkflow.RetrieveSalesEmail();
                Email.Start = linkPos;
                while (contactText[linkPos] != Char.Parse(","))
                {
                    linkPos += 1;
                }

                Email.Length = linkPos - Email.Start;
                ContactEvmeDexLabel.Links.Add(Email);
            }

            LinkLabel.Link Website = new LinkLabel.Link();
            Website.LinkData = LicenseCheckWorkflow.RetrieveSalesUrl();
            linkPos = contactText.IndexOf("www.");
            Website.Start = linkPos;
            Website.Length = contactText.Length - linkPos;
            ContactEvmeDexLabel.Links.Add(Website);

            //support phone number & email
            string supportText = string.Format(NeedHelpLabel.Text,
                LicenseCheckWorkflow.RetrieveSupportPhoneNumber(),
                LicenseCheckWorkflow.RetrieveSupportEmail(),
                LicenseCheckWorkflow.RetrieveSupportUrl());
            this.NeedHelpLabel.Text = supportText;

            if (LicenseCheck.IsMailClientInstalled())
            {
                LinkLabel.Link SupportEmail = new LinkLabel.Link();
                linkPos = supportText.IndexOf("support@");
                SupportEmail.LinkData = LicenseCheckWorkflow.RetrieveSupportEmail();
                SupportEmail.Start = linkPos;
                while (supportText[linkPos] != Char.Parse(","))
                {
                    linkPos += 1;
                }

                SupportEmail.Length = linkPos - SupportEmail.Start;
                NeedHelpLabel.Links.Add(SupportEmail);
            }

            LinkLabel.Link SupportWebsite = new LinkLabel.Link();
            SupportWebsite.LinkData = LicenseCheckWorkflow.RetrieveSupportUrl();
            linkPos = supportText.IndexOf("www.");
            SupportWebsite.Start = linkPos;
            SupportWebsite.Length = supportText.Length - linkPos;
            NeedHelpLabel.Links.Add(SupportWebsite);

            this.EvaluateRadioButton.Checked = true;
        }

        /// <summary>
        /// Handles the Click event of the OkButton.
        /// </summary>
        /// <param name="sender">Source object for the event.</param>
        /// <param name="e">Event data for the Click event.</param>
        void OkButton_Click(object sender, EventArgs e)
        {
            bool valid = true;
            string errorString = string.Empty;

            if (EnterLicenseRadioButton.Checked)
            {
                try
                {
                    LicenseKey lkey = new LicenseKey(LicenseKeyTextBox.Text.Trim());
                    errorString = lkey.Validate();
                    if (string.IsNullOrEmpty(errorString))
                    {
                        LicenseKey = lkey;
                        LicenseKeyText = LicenseKeyTextBox.Text.Trim();
                    }
                    else
                    {
                        valid = false;
                    }
                }
                catch (Exception)
                {
                    errorString = "The license key you entered is not valid.";
                    valid = false;
                }
            }

            if (valid)
            {
                // return
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
            else
            {
                // stay here
                int numAttempts = ++LicenseCheck.LicenseEntryAttemptCount;
                if (numAttempts >= LicenseCheck.MaximumLicenseEntryAttempts)
                {
                    MessageBox.Show(
                        "You have exceeded the maximum number of attempts to enter the license key, and now the software will proceed and continue your trial license.", 
                        "EvmeDex");

                    DialogResult = DialogResult.Cancel;
                    LicenseCheck.LicenseEntryAttemptCount = 0;
                    Close();
                }
                else
                {
                    if (!string.IsNullOrEmpty(errorString)) MessageBox.Show(errorString, "EvmeDex");
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the Close button.
        /// Close the form without a specific return value.
        /// </summary>
        /// <param name="sender">Source object for the event.</param>
        /// <param name="e">Event data for the Click event.</param>
        void CloseButton_Click(object sender, EventArgs e)
        {
            // return
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Handles the CheckedChanged event of the EnterLicenseRadioButton control.
        /// Enable or disable the license key entry field according to whether this radio button is checked.
        /// </summary>
        /// <param name="sender">Source object for the event.</param>
        /// <param name="e">Event data for the CheckedChanged event.</param>
        void EnterLicenseRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (EnterLicenseRadioButton.Checked)
            {
                LicenseKeyTextBox.Enabled = true;
                this.OkButton.Enabled = (LicenseKeyTextBox.Text.Length > 0);
            }
            else
            {
                LicenseKeyTextBox.Enabled = false;
                this.OkButton.Enabled = true;
            }
        }

        /// <summary>
        /// Handles the CheckedChanged event of the EvaluateRadioButton control.
        /// Disable the license key entry field.
        /// </summary>
        /// <param name="sender">Source object for the event.</param>
        /// <param name="e">Event data for the CheckedChanged event.</param>
        void EvaluateRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            LicenseKeyTextBox.Enabled = false;
        }

        /// <summary>
        /// Handles the TextChanged event of the LicenseKeyTextBox.
        /// Update the OkButton enabled property according to whether the license key entry field
        /// has any text.
        /// </summary>
        /// <param name="sender">Source object for the event.</param>
        /// <param name="e">Event data for the TextChanged event.</param>
        void LicenseKeyTextBox_TextChanged(object sender, EventArgs e)
        {
            this.OkButton.Enabled = (!EnterLicenseRadioButton.Checked || (LicenseKeyTextBox.Text.Length > 0));
        }

        /// <summary>
        /// Handles the LinkClicked event of the ContactEvmeDex control.
        /// Launch the link clicked.
        /// </summary>
        /// <param name="sender">Source object for the event.</param>
        /// <param name="e">Event data for the LinkClicked event.</param>
        void ContactEvmeDexLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                string linkToChange = (string)e.Link.LinkData;
                if (linkToChange.IndexOf('@') != -1) {
                    linkToChange = "Mailto:" + linkToChange;
                }
                Process.Start(linkToChange);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("RemindTrialUserDialog.ContractEvmeDexSupportLabel_LinkClicked: exception occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles the LinkClicked event of the ContactEvmeDexSupport control.
        /// Launch the link clicked.
        /// </summary>
        /// <param name="sender">Source object for the event.</param>
        /// <param name="e">Event data for the LinkClicked event.</param>
        void NeedHelpLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                string linkToChange = (string)e.Link.LinkData;
                if (linkToChange.IndexOf('@') != -1)
                {
                    linkToChange = "Mailto:" + linkToChange;
                }
                Process.Start(linkToChange);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("RemindTrialUserDialog.ContractEvmeDexSupportLabel_LinkClicked: exception occurred: " + ex.Message);
            }
        }
    }
}
