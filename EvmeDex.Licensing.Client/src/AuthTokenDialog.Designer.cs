namespace EvmeDex.Licensing.Client
{
	partial class AuthTokenDialog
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuthTokenDialog));
			this.label1 = new System.Windows.Forms.Label();
			this.MachineKeyTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.AuthTokenTextBox = new System.Windows.Forms.TextBox();
			this.EvmeDexUnableToConnectLabel = new System.Windows.Forms.LinkLabel();
			this.ContactEvmeDexLabel = new System.Windows.Forms.LinkLabel();
			this.label5 = new System.Windows.Forms.Label();
			this.LicenseKeyTextBox = new System.Windows.Forms.TextBox();
			this.OkButton = new System.Windows.Forms.Button();
			this.hdCancelButton = new System.Windows.Forms.Button();
			this.ProductTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.EvmeDexEvaluationModeLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(21, 97);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(71, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Machine key:";
			// 
			// MachineKeyTextBox
			// 
			this.MachineKeyTextBox.Location = new System.Drawing.Point(132, 94);
			this.MachineKeyTextBox.Name = "MachineKeyTextBox";
			this.MachineKeyTextBox.ReadOnly = true;
			this.MachineKeyTextBox.Size = new System.Drawing.Size(459, 20);
			this.MachineKeyTextBox.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(21, 152);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(101, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Authorization token:";
			// 
			// AuthTokenTextBox
			// 
			this.AuthTokenTextBox.Location = new System.Drawing.Point(132, 149);
			this.AuthTokenTextBox.Name = "AuthTokenTextBox";
			this.AuthTokenTextBox.Size = new System.Drawing.Size(459, 20);
			this.AuthTokenTextBox.TabIndex = 3;
			this.AuthTokenTextBox.TextChanged += new System.EventHandler(this.AuthTokenTextBox_TextChanged);
			// 
			// EvmeDexUnableToConnectLabel
			// 
			this.EvmeDexUnableToConnectLabel.AutoSize = true;
			this.EvmeDexUnableToConnectLabel.Location = new System.Drawing.Point(19, 14);
			this.EvmeDexUnableToConnectLabel.Name = "EvmeDexUnableToConnectLabel";
			this.EvmeDexUnableToConnectLabel.Size = new System.Drawing.Size(316, 13);
			this.EvmeDexUnableToConnectLabel.TabIndex = 4;
			this.EvmeDexUnableToConnectLabel.TabStop = true;
			this.EvmeDexUnableToConnectLabel.Text = "EvmeDex was unable to connect to {0} to authorize your software.";
			this.EvmeDexUnableToConnectLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabelClicked);
			// 
			// ContactEvmeDexLabel
			// 
			this.ContactEvmeDexLabel.Location = new System.Drawing.Point(19, 30);
			this.ContactEvmeDexLabel.Name = "ContactEvmeDexLabel";
			this.ContactEvmeDexLabel.Size = new System.Drawing.Size(572, 35);
			this.ContactEvmeDexLabel.TabIndex = 5;
			this.ContactEvmeDexLabel.TabStop = true;
			this.ContactEvmeDexLabel.Text = "To obtain an authorization token please Contact EvmeDex Support at {0}, {1}, or {2}.";
			this.ContactEvmeDexLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabelClicked);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(21, 71);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(67, 13);
			this.label5.TabIndex = 6;
			this.label5.Text = "License key:";
			// 
			// LicenseKeyTextBox
			// 
			this.LicenseKeyTextBox.Location = new System.Drawing.Point(132, 68);
			this.LicenseKeyTextBox.Name = "LicenseKeyTextBox";
			this.LicenseKeyTextBox.ReadOnly = true;
			this.LicenseKeyTextBox.Size = new System.Drawing.Size(459, 20);
			this.LicenseKeyTextBox.TabIndex = 7;
			// 
			// OkButton
			// 
			this.OkButton.Location = new System.Drawing.Point(385, 203);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(93, 23);
			this.OkButton.TabIndex = 8;
			this.OkButton.Text = "Continue";
			this.OkButton.UseVisualStyleBackColor = true;
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// hdCancelButton
			// 
			this.hdCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.hdCancelButton.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.hdCancelButton.Location = new System.Drawing.Point(494, 203);
			this.hdCancelButton.Name = "hdCancelButton";
			this.hdCancelButton.Size = new System.Drawing.Size(97, 23);
			this.hdCancelButton.TabIndex = 9;
			this.hdCancelButton.Text = "Exit EvmeDex";
			this.hdCancelButton.UseVisualStyleBackColor = true;
			this.hdCancelButton.Click += new System.EventHandler(this.hdCancelButton_Click);
			// 
			// ProductTextBox
			// 
			this.ProductTextBox.Location = new System.Drawing.Point(132, 120);
			this.ProductTextBox.Name = "ProductTextBox";
			this.ProductTextBox.ReadOnly = true;
			this.ProductTextBox.Size = new System.Drawing.Size(459, 20);
			this.ProductTextBox.TabIndex = 11;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(21, 123);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(47, 13);
			this.label4.TabIndex = 10;
			this.label4.Text = "Product:";
			// 
			// EvmeDexEvaluationModeLabel
			// 
			this.EvmeDexEvaluationModeLabel.AutoSize = true;
			this.EvmeDexEvaluationModeLabel.Location = new System.Drawing.Point(132, 173);
			this.EvmeDexEvaluationModeLabel.Name = "EvmeDexEvaluationModeLabel";
			this.EvmeDexEvaluationModeLabel.Size = new System.Drawing.Size(318, 13);
			this.EvmeDexEvaluationModeLabel.TabIndex = 13;
			this.EvmeDexEvaluationModeLabel.Text = "EvmeDex can run for up to 30 days without an authorization token.";
			// 
			// AuthTokenDialog
			// 
			this.AcceptButton = this.OkButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.hdCancelButton;
			this.ClientSize = new System.Drawing.Size(603, 237);
			this.Controls.Add(this.EvmeDexEvaluationModeLabel);
			this.Controls.Add(this.ProductTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.hdCancelButton);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.LicenseKeyTextBox);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.ContactEvmeDexLabel);
			this.Controls.Add(this.EvmeDexUnableToConnectLabel);
			this.Controls.Add(this.AuthTokenTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.MachineKeyTextBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AuthTokenDialog";
			this.Text = "EvmeDex Licensing - Manual Entry";
			this.Load += new System.EventHandler(this.AuthTokenDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox MachineKeyTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox AuthTokenTextBox;
		private System.Windows.Forms.LinkLabel EvmeDexUnableToConnectLabel;
		private System.Windows.Forms.LinkLabel ContactEvmeDexLabel;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox LicenseKeyTextBox;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.Button hdCancelButton;
		private System.Windows.Forms.TextBox ProductTextBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label EvmeDexEvaluationModeLabel;
	}
}
