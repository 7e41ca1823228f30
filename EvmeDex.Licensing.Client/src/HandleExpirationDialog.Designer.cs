namespace EvmeDex.Licensing.Client
{
	partial class HandleExpirationDialog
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HandleExpirationDialog));
			this.AttentionExpiredLabel = new System.Windows.Forms.Label();
			this.ObtainLicenseKeyLabel = new System.Windows.Forms.LinkLabel();
			this.label2 = new System.Windows.Forms.Label();
			this.LicenseKeyTextBox = new System.Windows.Forms.TextBox();
			this.HDCancelButton = new System.Windows.Forms.Button();
			this.OkButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// AttentionExpiredLabel
			// 
			this.AttentionExpiredLabel.Location = new System.Drawing.Point(19, 15);
			this.AttentionExpiredLabel.Name = "AttentionExpiredLabel";
			this.AttentionExpiredLabel.Size = new System.Drawing.Size(415, 28);
			this.AttentionExpiredLabel.TabIndex = 3;
			this.AttentionExpiredLabel.Text = "Your {0}  has expired. To continue using the software, you must enter a valid license key.";
			// 
			// ObtainLicenseKeyLabel
			// 
			this.ObtainLicenseKeyLabel.Location = new System.Drawing.Point(19, 43);
			this.ObtainLicenseKeyLabel.Name = "ObtainLicenseKeyLabel";
			this.ObtainLicenseKeyLabel.Size = new System.Drawing.Size(397, 35);
			this.ObtainLicenseKeyLabel.TabIndex = 4;
			this.ObtainLicenseKeyLabel.TabStop = true;
			this.ObtainLicenseKeyLabel.Text = "To obtain a license key, contact EvmeDex at {0}, {1}, or  {2}.";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(22, 86);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(67, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "License key:";
			// 
			// LicenseKeyTextBox
			// 
			this.LicenseKeyTextBox.Location = new System.Drawing.Point(95, 86);
			this.LicenseKeyTextBox.Name = "LicenseKeyTextBox";
			this.LicenseKeyTextBox.Size = new System.Drawing.Size(339, 20);
			this.LicenseKeyTextBox.TabIndex = 6;
			this.LicenseKeyTextBox.TextChanged += new System.EventHandler(this.LicenseKeyTextBox_TextChanged);
			// 
			// HDCancelButton
			// 
			this.HDCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.HDCancelButton.Location = new System.Drawing.Point(350, 122);
			this.HDCancelButton.Name = "HDCancelButton";
			this.HDCancelButton.Size = new System.Drawing.Size(84, 23);
			this.HDCancelButton.TabIndex = 16;
			this.HDCancelButton.Text = "Exit EvmeDex";
			this.HDCancelButton.UseVisualStyleBackColor = true;
			this.HDCancelButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// OkButton
			// 
			this.OkButton.Location = new System.Drawing.Point(267, 122);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(75, 23);
			this.OkButton.TabIndex = 15;
			this.OkButton.Text = "OK";
			this.OkButton.UseVisualStyleBackColor = true;
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// HandleExpirationDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(446, 155);
			this.Controls.Add(this.HDCancelButton);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.LicenseKeyTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.ObtainLicenseKeyLabel);
			this.Controls.Add(this.AttentionExpiredLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HandleExpirationDialog";
			this.Text = "EvmeDex Developer";
			this.Load += new System.EventHandler(this.HandleExpirationDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label AttentionExpiredLabel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox LicenseKeyTextBox;
		private System.Windows.Forms.Button HDCancelButton;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.LinkLabel ObtainLicenseKeyLabel;
	}
}
