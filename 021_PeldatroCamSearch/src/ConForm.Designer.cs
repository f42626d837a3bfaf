namespace Peldatro.CamSearch
{
	partial class ConForm
	{
	
		// Required designer variable.
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip;
        
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConForm));
            this.okButton = new System.Windows.Forms.Button();
            this.ipAddressLabel = new System.Windows.Forms.Label();
            this.dataPortLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.dataPortNUD = new System.Windows.Forms.NumericUpDown();
            this.httpPortNUD = new System.Windows.Forms.NumericUpDown();
            this.httpPortLabel = new System.Windows.Forms.Label();
            this.ipAddressTextBox = new VisualComponents.IPTextBox();
            this.urlTextBox = new System.Windows.Forms.TextBox();
            this.urlLabel = new System.Windows.Forms.Label();
            this.useUrlCheckBox = new System.Windows.Forms.CheckBox();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.loginTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.loginLabel = new System.Windows.Forms.Label();
            this.connectionSettingsGroupBox = new System.Windows.Forms.GroupBox();
            this.connectionSettingsFLP = new System.Windows.Forms.FlowLayoutPanel();
            this.loginPanel = new System.Windows.Forms.Panel();
            this.passwordPanel = new System.Windows.Forms.Panel();
            this.defaultSettingsCheckBox = new System.Windows.Forms.CheckBox();
            this.urlPanel = new System.Windows.Forms.Panel();
            this.ipAddressPanel = new System.Windows.Forms.Panel();
            this.httpPortPanel = new System.Windows.Forms.Panel();
            this.dataPortPanel = new System.Windows.Forms.Panel();
            this.modelLabel = new System.Windows.Forms.Label();
            this.macAddressLabel = new System.Windows.Forms.Label();
            this.descriptionGroupBox = new System.Windows.Forms.GroupBox();
            this.descriptionFLP = new System.Windows.Forms.FlowLayoutPanel();
            this.modelPanel = new System.Windows.Forms.Panel();
            this.modelTextBox = new System.Windows.Forms.TextBox();
            this.macAddressPanel = new System.Windows.Forms.Panel();
            this.macAddressTextBox = new System.Windows.Forms.TextBox();
            this.firmwareVersionPanel = new System.Windows.Forms.Panel();
            this.firmwareVersionTextBox = new System.Windows.Forms.TextBox();
            this.firmwareVersionLabel = new System.Windows.Forms.Label();
            this.connectButton = new System.Windows.Forms.Button();
            this.сonnectMessageLabel = new System.Windows.Forms.Label();
            this.channelListGroupBox = new System.Windows.Forms.GroupBox();
            this.allChannelCheckBox = new System.Windows.Forms.CheckBox();
            this.channelListFLP = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.dataPortNUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.httpPortNUD)).BeginInit();
            this.connectionSettingsGroupBox.SuspendLayout();
            this.connectionSettingsFLP.SuspendLayout();
            this.loginPanel.SuspendLayout();
            this.passwordPanel.SuspendLayout();
            this.urlPanel.SuspendLayout();
            this.ipAddressPanel.SuspendLayout();
            this.httpPortPanel.SuspendLayout();
            this.dataPortPanel.SuspendLayout();
            this.descriptionGroupBox.SuspendLayout();
            this.descriptionFLP.SuspendLayout();
            this.modelPanel.SuspendLayout();
            this.macAddressPanel.SuspendLayout();
            this.firmwareVersionPanel.SuspendLayout();
            this.channelListGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // ipAddressLabel
            // 
            resources.ApplyResources(this.ipAddressLabel, "ipAddressLabel");
            this.ipAddressLabel.Name = "ipAddressLabel";
            // 
            // dataPortLabel
            // 
            resources.ApplyResources(this.dataPortLabel, "dataPortLabel");
            this.dataPortLabel.Name = "dataPortLabel";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // dataPortNUD
            // 
            resources.ApplyResources(this.dataPortNUD, "dataPortNUD");
            this.dataPortNUD.Maximum = new decimal(new int[] {65536,
            0,
            0,
            0});
            this.dataPortNUD.Name = "dataPortNUD";
            this.dataPortNUD.ValueChanged += new System.EventHandler(this.control_Changed);
            this.dataPortNUD.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.controlNUD_KeyPress);
            // 
            // httpPortNUD
            // 
            resources.ApplyResources(this.httpPortNUD, "httpPortNUD");
            this.httpPortNUD.Maximum = new decimal(new int[] {65536,
            0,
            0,
            0});
            this.httpPortNUD.Name = "httpPortNUD";
            this.httpPortNUD.ValueChanged += new System.EventHandler(this.control_Changed);
            this.httpPortNUD.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.controlNUD_KeyPress);
            // 
            // httpPortLabel
            // 
            resources.ApplyResources(this.httpPortLabel, "httpPortLabel");
            this.httpPortLabel.Name = "httpPortLabel";
            // 
            // ipAddressTextBox
            // 
            resources.ApplyResources(this.ipAddressTextBox, "ipAddressTextBox");
            this.ipAddressTextBox.Maximum = "255.255.255.255";
            this.ipAddressTextBox.Minimum = "0.0.0.0";
            this.ipAddressTextBox.Name = "ipAddressTextBox";
            this.ipAddressTextBox.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // urlTextBox
            // 
            resources.ApplyResources(this.urlTextBox, "urlTextBox");
            this.urlTextBox.Name = "urlTextBox";
            this.urlTextBox.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // urlLabel
            // 
            resources.ApplyResources(this.urlLabel, "urlLabel");
            this.urlLabel.Name = "urlLabel";
            // 
            // useUrlCheckBox
            // 
            resources.ApplyResources(this.useUrlCheckBox, "useUrlCheckBox");
            this.useUrlCheckBox.Name = "useUrlCheckBox";
            this.useUrlCheckBox.UseVisualStyleBackColor = true;
            this.useUrlCheckBox.CheckedChanged += new System.EventHandler(this.useUrlCheckBox_CheckedChanged);
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // loginTextBox
            // 
            resources.ApplyResources(this.loginTextBox, "loginTextBox");
            this.loginTextBox.Name = "loginTextBox";
            this.loginTextBox.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            // 
            // loginLabel
            // 
            resources.ApplyResources(this.loginLabel, "loginLabel");
            this.loginLabel.Name = "loginLabel";
            // 
            // connectionSettingsGroupBox
            // 
            resources.ApplyResources(this.connectionSettingsGroupBox, "connectionSettingsGroupBox");
            this.connectionSettingsGroupBox.Controls.Add(this.connectionSettingsFLP);
            this.connectionSettingsGroupBox.Name = "connectionSettingsGroupBox";
            this.connectionSettingsGroupBox.TabStop = false;
            // 
            // connectionSettingsFLP
            // 
            resources.ApplyResources(this.connectionSettingsFLP, "connectionSettingsFLP");
            this.connectionSettingsFLP.Controls.Add(this.loginPanel);
            this.connectionSettingsFLP.Controls.Add(this.passwordPanel);
            this.connectionSettingsFLP.Controls.Add(this.defaultSettingsCheckBox);
            this.connectionSettingsFLP.Controls.Add(this.useUrlCheckBox);
            this.connectionSettingsFLP.Controls.Add(this.urlPanel);
            this.connectionSettingsFLP.Controls.Add(this.ipAddressPanel);
            this.connectionSettingsFLP.Controls.Add(this.httpPortPanel);
            this.connectionSettingsFLP.Controls.Add(this.dataPortPanel);
            this.connectionSettingsFLP.Name = "connectionSettingsFLP";
            // 
            // loginPanel
            // 
            resources.ApplyResources(this.loginPanel, "loginPanel");
            this.loginPanel.Controls.Add(this.loginLabel);
            this.loginPanel.Controls.Add(this.loginTextBox);
            this.loginPanel.Name = "loginPanel";
            // 
            // passwordPanel
            // 
            resources.ApplyResources(this.passwordPanel, "passwordPanel");
            this.passwordPanel.Controls.Add(this.passwordLabel);
            this.passwordPanel.Controls.Add(this.passwordTextBox);
            this.passwordPanel.Name = "passwordPanel";
            // 
            // defaultSettingsCheckBox
            // 
            resources.ApplyResources(this.defaultSettingsCheckBox, "defaultSettingsCheckBox");
            this.defaultSettingsCheckBox.Name = "defaultSettingsCheckBox";
            this.defaultSettingsCheckBox.UseVisualStyleBackColor = true;
            this.defaultSettingsCheckBox.CheckedChanged += new System.EventHandler(this.defaultSettingsCheckBox_CheckedChanged);
            // 
            // urlPanel
            // 
            resources.ApplyResources(this.urlPanel, "urlPanel");
            this.urlPanel.Controls.Add(this.urlTextBox);
            this.urlPanel.Controls.Add(this.urlLabel);
            this.urlPanel.Name = "urlPanel";
            // 
            // ipAddressPanel
            // 
            resources.ApplyResources(this.ipAddressPanel, "ipAddressPanel");
            this.ipAddressPanel.Controls.Add(this.ipAddressLabel);
            this.ipAddressPanel.Controls.Add(this.ipAddressTextBox);
            this.ipAddressPanel.Name = "ipAddressPanel";
            // 
            // httpPortPanel
            // 
            resources.ApplyResources(this.httpPortPanel, "httpPortPanel");
            this.httpPortPanel.Controls.Add(this.httpPortLabel);
            this.httpPortPanel.Controls.Add(this.httpPortNUD);
            this.httpPortPanel.Name = "httpPortPanel";
            // 
            // dataPortPanel
            // 
            resources.ApplyResources(this.dataPortPanel, "dataPortPanel");
            this.dataPortPanel.Controls.Add(this.dataPortNUD);
            this.dataPortPanel.Controls.Add(this.dataPortLabel);
            this.dataPortPanel.Name = "dataPortPanel";
            // 
            // modelLabel
            // 
            resources.ApplyResources(this.modelLabel, "modelLabel");
            this.modelLabel.Name = "modelLabel";
            // 
            // macAddressLabel
            // 
            resources.ApplyResources(this.macAddressLabel, "macAddressLabel");
            this.macAddressLabel.Name = "macAddressLabel";
            // 
            // descriptionGroupBox
            // 
            resources.ApplyResources(this.descriptionGroupBox, "descriptionGroupBox");
            this.descriptionGroupBox.Controls.Add(this.descriptionFLP);
            this.descriptionGroupBox.Name = "descriptionGroupBox";
            this.descriptionGroupBox.TabStop = false;
            // 
            // descriptionFLP
            // 
            resources.ApplyResources(this.descriptionFLP, "descriptionFLP");
            this.descriptionFLP.Controls.Add(this.modelPanel);
            this.descriptionFLP.Controls.Add(this.macAddressPanel);
            this.descriptionFLP.Controls.Add(this.firmwareVersionPanel);
            this.descriptionFLP.Name = "descriptionFLP";
            // 
            // modelPanel
            // 
            resources.ApplyResources(this.modelPanel, "modelPanel");
            this.modelPanel.Controls.Add(this.modelTextBox);
            this.modelPanel.Controls.Add(this.modelLabel);
            this.modelPanel.Name = "modelPanel";
            // 
            // modelTextBox
            // 
            resources.ApplyResources(this.modelTextBox, "modelTextBox");
            this.modelTextBox.Name = "modelTextBox";
            this.modelTextBox.ReadOnly = true;
            this.modelTextBox.TabStop = false;
            // 
            // macAddressPanel
            // 
            resources.ApplyResources(this.macAddressPanel, "macAddressPanel");
            this.macAddressPanel.Controls.Add(this.macAddressTextBox);
            this.macAddressPanel.Controls.Add(this.macAddressLabel);
            this.macAddressPanel.Name = "macAddressPanel";
            // 
            // macAddressTextBox
            // 
            resources.ApplyResources(this.macAddressTextBox, "macAddressTextBox");
            this.macAddressTextBox.Name = "macAddressTextBox";
            this.macAddressTextBox.ReadOnly = true;
            this.macAddressTextBox.TabStop = false;
            // 
            // firmwareVersionPanel
            // 
            resources.ApplyResources(this.firmwareVersionPanel, "firmwareVersionPanel");
            this.firmwareVersionPanel.Controls.Add(this.firmwareVersionTextBox);
            this.firmwareVersionPanel.Controls.Add(this.firmwareVersionLabel);
            this.firmwareVersionPanel.Name = "firmwareVersionPanel";
            // 
            // firmwareVersionTextBox
            // 
            resources.ApplyResources(this.firmwareVersionTextBox, "firmwareVersionTextBox");
            this.firmwareVersionTextBox.Name = "firmwareVersionTextBox";
            this.firmwareVersionTextBox.ReadOnly = true;
            this.firmwareVersionTextBox.TabStop = false;
            // 
            // firmwareVersionLabel
            // 
            resources.ApplyResources(this.firmwareVersionLabel, "firmwareVersionLabel");
            this.firmwareVersionLabel.Name = "firmwareVersionLabel";
            // 
            // connectButton
            // 
            resources.ApplyResources(this.connectButton, "connectButton");
            this.connectButton.Name = "connectButton";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // сonnectMessageLabel
            // 
            resources.ApplyResources(this.сonnectMessageLabel, "сonnectMessageLabel");
            this.сonnectMessageLabel.BackColor = System.Drawing.SystemColors.ControlLight;
            this.сonnectMessageLabel.Name = "сonnectMessageLabel";
            // 
            // channelListGroupBox
            // 
            resources.ApplyResources(this.channelListGroupBox, "channelListGroupBox");
            this.channelListGroupBox.Controls.Add(this.allChannelCheckBox);
            this.channelListGroupBox.Controls.Add(this.channelListFLP);
            this.channelListGroupBox.Name = "channelListGroupBox";
            this.channelListGroupBox.TabStop = false;
            // 
            // allChannelCheckBox
            // 
            resources.ApplyResources(this.allChannelCheckBox, "allChannelCheckBox");
            this.allChannelCheckBox.Checked = true;
            this.allChannelCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.allChannelCheckBox.Name = "allChannelCheckBox";
            this.allChannelCheckBox.UseVisualStyleBackColor = true;
            this.allChannelCheckBox.CheckedChanged += new System.EventHandler(this.allChannelCheckBox_CheckedChanged);
            // 
            // channelListFLP
            // 
            resources.ApplyResources(this.channelListFLP, "channelListFLP");
            this.channelListFLP.Name = "channelListFLP";
            // 
            // ConForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.channelListGroupBox);
            this.Controls.Add(this.сonnectMessageLabel);
            this.Controls.Add(this.connectButton);
            this.Controls.Add(this.descriptionGroupBox);
            this.Controls.Add(this.connectionSettingsGroupBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConForm";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ConForm_FormClosed);
            this.Load += new System.EventHandler(this.ConForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataPortNUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.httpPortNUD)).EndInit();
            this.connectionSettingsGroupBox.ResumeLayout(false);
            this.connectionSettingsGroupBox.PerformLayout();
            this.connectionSettingsFLP.ResumeLayout(false);
            this.connectionSettingsFLP.PerformLayout();
            this.loginPanel.ResumeLayout(false);
            this.loginPanel.PerformLayout();
            this.passwordPanel.ResumeLayout(false);
            this.passwordPanel.PerformLayout();
            this.urlPanel.ResumeLayout(false);
            this.urlPanel.PerformLayout();
            this.ipAddressPanel.ResumeLayout(false);
            this.ipAddressPanel.PerformLayout();
            this.httpPortPanel.ResumeLayout(false);
            this.httpPortPanel.PerformLayout();
            this.dataPortPanel.ResumeLayout(false);
            this.dataPortPanel.PerformLayout();
            this.descriptionGroupBox.ResumeLayout(false);
            this.descriptionGroupBox.PerformLayout();
            this.descriptionFLP.ResumeLayout(false);
            this.descriptionFLP.PerformLayout();
            this.modelPanel.ResumeLayout(false);
            this.modelPanel.PerformLayout();
            this.macAddressPanel.ResumeLayout(false);
            this.macAddressPanel.PerformLayout();
            this.firmwareVersionPanel.ResumeLayout(false);
            this.firmwareVersionPanel.PerformLayout();
            this.channelListGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label ipAddressLabel;
        private System.Windows.Forms.Label dataPortLabel;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.TextBox loginTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Label loginLabel;
		private VisualComponents.IPTextBox ipAddressTextBox;
		private System.Windows.Forms.GroupBox connectionSettingsGroupBox;
		private System.Windows.Forms.CheckBox useUrlCheckBox;
        private System.Windows.Forms.Label urlLabel;
        private System.Windows.Forms.TextBox urlTextBox;
        private System.Windows.Forms.Label httpPortLabel;
		private System.Windows.Forms.NumericUpDown dataPortNUD;
        private System.Windows.Forms.NumericUpDown httpPortNUD;
        private System.Windows.Forms.Label modelLabel;
		private System.Windows.Forms.Label macAddressLabel;
		private System.Windows.Forms.GroupBox descriptionGroupBox;
		private System.Windows.Forms.FlowLayoutPanel descriptionFLP;
        private System.Windows.Forms.Label firmwareVersionLabel;
        private System.Windows.Forms.Panel macAddressPanel;
        private System.Windows.Forms.TextBox macAddressTextBox;
        private System.Windows.Forms.Panel modelPanel;
        private System.Windows.Forms.TextBox modelTextBox;
        private System.Windows.Forms.Panel firmwareVersionPanel;
        private System.Windows.Forms.TextBox firmwareVersionTextBox;
        private System.Windows.Forms.FlowLayoutPanel connectionSettingsFLP;
        private System.Windows.Forms.Panel urlPanel;
        private System.Windows.Forms.Panel ipAddressPanel;
        private System.Windows.Forms.Panel httpPortPanel;
        private System.Windows.Forms.Panel dataPortPanel;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.Label сonnectMessageLabel;
        private System.Windows.Forms.Panel loginPanel;
        private System.Windows.Forms.Panel passwordPanel;
        private System.Windows.Forms.CheckBox defaultSettingsCheckBox;
        private System.Windows.Forms.GroupBox channelListGroupBox;
        private System.Windows.Forms.FlowLayoutPanel channelListFLP;
        private System.Windows.Forms.CheckBox allChannelCheckBox;
	}
}
