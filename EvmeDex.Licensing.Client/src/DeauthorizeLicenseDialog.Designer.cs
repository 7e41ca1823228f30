namespace EvmeDex.Licensing.Client
{
	partial class DeauthorizeLicenseDialog
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.LicenseInfoLabel = new System.Windows.Forms.Label();
			this.DeauthorizeButton = new System.Windows.Forms.Button();
			this.CloseButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LicenseInfoLabel
			// 
			this.LicenseInfoLabel.Location = new System.Drawing.Point(16, 15);
			this.LicenseInfoLabel.Name = "LicenseInfoLabel";
			this.LicenseInfoLabel.Size = new System.Drawing.Size(400, 80);
			this.LicenseInfoLabel.TabIndex = 0;
			this.LicenseInfoLabel.Text = "Product: {0}\nLicense key: {1}\nLicense type: {2}\nExpires: {3}";
			// 
			// DeauthorizeButton
			// 
			this.DeauthorizeButton.Location = new System.Drawing.Point(200, 105);
			this.DeauthorizeButton.Name = "DeauthorizeButton";
			this.DeauthorizeButton.Size = new System.Drawing.Size(125, 25);
			this.DeauthorizeButton.TabIndex = 1;
			this.DeauthorizeButton.Text = "Deauthorize License";
			this.DeauthorizeButton.Click += new System.EventHandler(this.DeauthorizeButton_Click);
			// 
			// CloseButton
			// 
			this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CloseButton.Location = new System.Drawing.Point(335, 105);
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new System.Drawing.Size(80, 25);
			this.CloseButton.TabIndex = 2;
			this.CloseButton.Text = "Close";
			this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// DeauthorizeLicenseDialog
			// 
			this.AcceptButton = this.CloseButton;
			this.CancelButton = this.CloseButton;
			this.ClientSize = new System.Drawing.Size(432, 145);
			this.Controls.Add(this.LicenseInfoLabel);
			this.Controls.Add(this.DeauthorizeButton);
			this.Controls.Add(this.CloseButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeauthorizeLicenseDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "{0} License Information";
			this.Load += new System.EventHandler(this.DeauthorizeLicenseDialog_Load);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Label LicenseInfoLabel;
		private System.Windows.Forms.Button DeauthorizeButton;
		private System.Windows.Forms.Button CloseButton;
	}
}
