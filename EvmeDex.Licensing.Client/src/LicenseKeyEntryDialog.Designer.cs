namespace EvmeDex.Licensing.Client
{
	partial class LicenseKeyEntryDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseKeyEntryDialog));
			this.OkButton = new System.Windows.Forms.Button();
			this.ErrorMessageLabel = new System.Windows.Forms.Label();
			this.LicenseKeyTextBox = new System.Windows.Forms.TextBox();
			this.HDCancelButton = new System.Windows.Forms.Button();
			this.LicenseKeyEntryLabel = new System.Windows.Forms.Label();
			this.ContactEvmeDexSalesLabel = new System.Windows.Forms.LinkLabel();
			this.LeaveThisEmptyLabel = new System.Windows.Forms.Label();
			this.ErrorMessagePromptLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// OkButton
			// 
			this.OkButton.Location = new System.Drawing.Point(348, 189);
			this.OkButton.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(75, 28);
			this.OkButton.TabIndex = 1;
			this.OkButton.Text = "OK";
			this.OkButton.UseVisualStyleBackColor = true;
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			this.OkButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OkButton_KeyDown);
			this.OkButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OkButton_MouseDown);
			// 
			// ErrorMessageLabel
			// 
			this.ErrorMessageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.ErrorMessageLabel.Location = new System.Drawing.Point(13, 130);
			this.ErrorMessageLabel.Name = "ErrorMessageLabel";
			this.ErrorMessageLabel.Size = new System.Drawing.Size(512, 50);
			this.ErrorMessageLabel.TabIndex = 4;
			// 
			// LicenseKeyTextBox
			// 
			this.LicenseKeyTextBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LicenseKeyTextBox.Location = new System.Drawing.Point(16, 40);
			this.LicenseKeyTextBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.LicenseKeyTextBox.Name = "LicenseKeyTextBox";
			this.LicenseKeyTextBox.Size = new System.Drawing.Size(509, 22);
			this.LicenseKeyTextBox.TabIndex = 5;
			this.LicenseKeyTextBox.TextChanged += new System.EventHandler(this.LicenseKeyTextBox_TextChanged_1);
			// 
			// HDCancelButton
			// 
			this.HDCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.HDCancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.HDCancelButton.Location = new System.Drawing.Point(429, 189);
			this.HDCancelButton.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.HDCancelButton.Name = "HDCancelButton";
			this.HDCancelButton.Size = new System.Drawing.Size(96, 28);
			this.HDCancelButton.TabIndex = 6;
			this.HDCancelButton.Text = "Exit EvmeDex";
			this.HDCancelButton.UseVisualStyleBackColor = true;
			this.HDCancelButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// LicenseKeyEntryLabel
			// 
			this.LicenseKeyEntryLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.LicenseKeyEntryLabel.Location = new System.Drawing.Point(13, 18);
			this.LicenseKeyEntryLabel.Name = "LicenseKeyEntryLabel";
			this.LicenseKeyEntryLabel.Size = new System.Drawing.Size(512, 16);
			this.LicenseKeyEntryLabel.TabIndex = 7;
			this.LicenseKeyEntryLabel.Text = "Enter a license key for {0}:";
			// 
			// ContactEvmeDexSalesLabel
			// 
			this.ContactEvmeDexSalesLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.ContactEvmeDexSalesLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
			this.ContactEvmeDexSalesLabel.Location = new System.Drawing.Point(16, 89);
			this.ContactEvmeDexSalesLabel.Name = "ContactEvmeDexSalesLabel";
			this.ContactEvmeDexSalesLabel.Size = new System.Drawing.Size(509, 40);
			this.ContactEvmeDexSalesLabel.TabIndex = 8;
			this.ContactEvmeDexSalesLabel.Text = "To obtain a license key, contact EvmeDex at {0}, {1}, or {2}.";
			this.ContactEvmeDexSalesLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ContactEvmeDexSupportLabel_LinkClicked);
			// 
			// LeaveThisEmptyLabel
			// 
			this.LeaveThisEmptyLabel.AutoSize = true;
			this.LeaveThisEmptyLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.LeaveThisEmptyLabel.Location = new System.Drawing.Point(13, 67);
			this.LeaveThisEmptyLabel.Name = "LeaveThisEmptyLabel";
			this.LeaveThisEmptyLabel.Size = new System.Drawing.Size(148, 13);
			this.LeaveThisEmptyLabel.TabIndex = 9;
			this.LeaveThisEmptyLabel.Text = "(leave empty for a 30 day trial)";
			// 
			// ErrorMessagePromptLabel
			// 
			this.ErrorMessagePromptLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.ErrorMessagePromptLabel.Location = new System.Drawing.Point(3, 198);
			this.ErrorMessagePromptLabel.Name = "ErrorMessagePromptLabel";
			this.ErrorMessagePromptLabel.Size = new System.Drawing.Size(512, 16);
			this.ErrorMessagePromptLabel.TabIndex = 10;
			this.ErrorMessagePromptLabel.Visible = false;
			// 
			// LicenseKeyEntryDialog
			// 
			this.AcceptButton = this.OkButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.HDCancelButton;
			this.ClientSize = new System.Drawing.Size(537, 225);
			this.Controls.Add(this.ErrorMessagePromptLabel);
			this.Controls.Add(this.LeaveThisEmptyLabel);
			this.Controls.Add(this.ContactEvmeDexSalesLabel);
			this.Controls.Add(this.LicenseKeyEntryLabel);
			this.Controls.Add(this.HDCancelButton);
			this.Controls.Add(this.LicenseKeyTextBox);
			this.Controls.Add(this.ErrorMessageLabel);
			this.Controls.Add(this.OkButton);
			this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicenseKeyEntryDialog";
			this.Text = "License Key";
			this.Load += new System.EventHandler(this.LicenseKeyEntryDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.Label ErrorMessageLabel;
		private System.Windows.Forms.TextBox LicenseKeyTextBox;
		private System.Windows.Forms.Button HDCancelButton;
		public System.Windows.Forms.Label LicenseKeyEntryLabel;
		private System.Windows.Forms.LinkLabel ContactEvmeDexSalesLabel;
		public System.Windows.Forms.Label LeaveThisEmptyLabel;
		public System.Windows.Forms.Label ErrorMessagePromptLabel;
	}
}
