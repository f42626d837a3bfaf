namespace Peldatro.Camera {
  partial class NetworkSettingsForm {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetworkSettingsForm));
      this.ModelLabel = new System.Windows.Forms.Label();
      this.btCancel = new System.Windows.Forms.Button();
      this.btSave = new System.Windows.Forms.Button();
      this.NameLabel = new System.Windows.Forms.Label();
      this.MACLabel = new System.Windows.Forms.Label();
      this.SubnetLabel = new System.Windows.Forms.Label();
      this.GatewayLabel = new System.Windows.Forms.Label();
      this.DNSLabel = new System.Windows.Forms.Label();
      this.HTTPPortLabel = new System.Windows.Forms.Label();
      this.DataPortLabel = new System.Windows.Forms.Label();
      this.LoginLabel = new System.Windows.Forms.Label();
      this.PwdLabel = new System.Windows.Forms.Label();
      this.IPLabel = new System.Windows.Forms.Label();
      this.iptbDNS = new VisualComponents.ShadowedComponents.IPTextBoxShadowed();
      this.iptbGateway = new VisualComponents.ShadowedComponents.IPTextBoxShadowed();
      this.iptbMask = new VisualComponents.ShadowedComponents.IPTextBoxShadowed();
      this.iptbIP = new VisualComponents.ShadowedComponents.IPTextBoxShadowed();
      this.tbPwd = new VisualComponents.ShadowedComponents.TextBoxShadowed();
      this.tbLogin = new VisualComponents.ShadowedComponents.TextBoxShadowed();
      this.tbData = new VisualComponents.ShadowedComponents.TextBoxShadowed();
      this.tbHTTP = new VisualComponents.ShadowedComponents.TextBoxShadowed();
      this.tbMAC = new VisualComponents.ShadowedComponents.TextBoxShadowed();
      this.tbName = new VisualComponents.ShadowedComponents.TextBoxShadowed();
      this.tbModel = new VisualComponents.ShadowedComponents.TextBoxShadowed();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.cbDefault = new System.Windows.Forms.CheckBox();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // ModelLabel
      // 
      this.ModelLabel.AutoSize = true;
      this.ModelLabel.Location = new System.Drawing.Point(12, 18);
      this.ModelLabel.Name = "ModelLabel";
      this.ModelLabel.Size = new System.Drawing.Size(49, 13);
      this.ModelLabel.TabIndex = 0;
      this.ModelLabel.Text = "Модель:";
      // 
      // btCancel
      // 
      this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btCancel.Location = new System.Drawing.Point(163, 379);
      this.btCancel.Name = "btCancel";
      this.btCancel.Size = new System.Drawing.Size(75, 23);
      this.btCancel.TabIndex = 13;
      this.btCancel.Text = "Отмена";
      this.btCancel.UseVisualStyleBackColor = true;
      this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
      // 
      // btSave
      // 
      this.btSave.Location = new System.Drawing.Point(80, 379);
      this.btSave.Name = "btSave";
      this.btSave.Size = new System.Drawing.Size(75, 23);
      this.btSave.TabIndex = 12;
      this.btSave.Text = "Сохранить";
      this.btSave.UseVisualStyleBackColor = true;
      this.btSave.Click += new System.EventHandler(this.btSave_Click);
      // 
      // NameLabel
      // 
      this.NameLabel.AutoSize = true;
      this.NameLabel.Location = new System.Drawing.Point(12, 46);
      this.NameLabel.Name = "NameLabel";
      this.NameLabel.Size = new System.Drawing.Size(60, 13);
      this.NameLabel.TabIndex = 14;
      this.NameLabel.Text = "Название:";
      // 
      // MACLabel
      // 
      this.MACLabel.AutoSize = true;
      this.MACLabel.Location = new System.Drawing.Point(12, 74);
      this.MACLabel.Name = "MACLabel";
      this.MACLabel.Size = new System.Drawing.Size(66, 13);
      this.MACLabel.TabIndex = 15;
      this.MACLabel.Text = "MAC-адрес:";
      // 
      // SubnetLabel
      // 
      this.SubnetLabel.AutoSize = true;
      this.SubnetLabel.Location = new System.Drawing.Point(12, 130);
      this.SubnetLabel.Name = "SubnetLabel";
      this.SubnetLabel.Size = new System.Drawing.Size(87, 13);
      this.SubnetLabel.TabIndex = 16;
      this.SubnetLabel.Text = "Маска подсети:";
      // 
      // GatewayLabel
      // 
      this.GatewayLabel.AutoSize = true;
      this.GatewayLabel.Location = new System.Drawing.Point(12, 158);
      this.GatewayLabel.Name = "GatewayLabel";
      this.GatewayLabel.Size = new System.Drawing.Size(39, 13);
      this.GatewayLabel.TabIndex = 17;
      this.GatewayLabel.Text = "Шлюз:";
      // 
      // DNSLabel
      // 
      this.DNSLabel.AutoSize = true;
      this.DNSLabel.Location = new System.Drawing.Point(12, 186);
      this.DNSLabel.Name = "DNSLabel";
      this.DNSLabel.Size = new System.Drawing.Size(33, 13);
      this.DNSLabel.TabIndex = 18;
      this.DNSLabel.Text = "DNS:";
      // 
      // HTTPPortLabel
      // 
      this.HTTPPortLabel.AutoSize = true;
      this.HTTPPortLabel.Location = new System.Drawing.Point(12, 214);
      this.HTTPPortLabel.Name = "HTTPPortLabel";
      this.HTTPPortLabel.Size = new System.Drawing.Size(65, 13);
      this.HTTPPortLabel.TabIndex = 19;
      this.HTTPPortLabel.Text = "HTTP-порт:";
      // 
      // DataPortLabel
      // 
      this.DataPortLabel.AutoSize = true;
      this.DataPortLabel.Location = new System.Drawing.Point(12, 242);
      this.DataPortLabel.Name = "DataPortLabel";
      this.DataPortLabel.Size = new System.Drawing.Size(75, 13);
      this.DataPortLabel.TabIndex = 20;
      this.DataPortLabel.Text = "Порт данных:";
      // 
      // LoginLabel
      // 
      this.LoginLabel.AutoSize = true;
      this.LoginLabel.Location = new System.Drawing.Point(7, 25);
      this.LoginLabel.Name = "LoginLabel";
      this.LoginLabel.Size = new System.Drawing.Size(32, 13);
      this.LoginLabel.TabIndex = 21;
      this.LoginLabel.Text = "Имя:";
      // 
      // PwdLabel
      // 
      this.PwdLabel.AutoSize = true;
      this.PwdLabel.Location = new System.Drawing.Point(7, 53);
      this.PwdLabel.Name = "PwdLabel";
      this.PwdLabel.Size = new System.Drawing.Size(48, 13);
      this.PwdLabel.TabIndex = 22;
      this.PwdLabel.Text = "Пароль:";
      // 
      // IPLabel
      // 
      this.IPLabel.AutoSize = true;
      this.IPLabel.Location = new System.Drawing.Point(12, 102);
      this.IPLabel.Name = "IPLabel";
      this.IPLabel.Size = new System.Drawing.Size(53, 13);
      this.IPLabel.TabIndex = 23;
      this.IPLabel.Text = "IP-адрес:";
      // 
      // iptbDNS
      // 
      this.iptbDNS.BackColor = System.Drawing.Color.Transparent;
      this.iptbDNS.Location = new System.Drawing.Point(106, 180);
      this.iptbDNS.MaximumSize = new System.Drawing.Size(1000, 200);
      this.iptbDNS.MinimumSize = new System.Drawing.Size(128, 18);
      this.iptbDNS.Name = "iptbDNS";
      this.iptbDNS.ShadowColor = System.Drawing.Color.Goldenrod;
      this.iptbDNS.ShadowSize = new System.Drawing.Size(2, 2);
      this.iptbDNS.Size = new System.Drawing.Size(132, 24);
      this.iptbDNS.TabIndex = 7;
      // 
      // iptbGateway
      // 
      this.iptbGateway.BackColor = System.Drawing.Color.Transparent;
      this.iptbGateway.Location = new System.Drawing.Point(106, 152);
      this.iptbGateway.MaximumSize = new System.Drawing.Size(1000, 200);
      this.iptbGateway.MinimumSize = new System.Drawing.Size(128, 20);
      this.iptbGateway.Name = "iptbGateway";
      this.iptbGateway.ShadowColor = System.Drawing.Color.Goldenrod;
      this.iptbGateway.ShadowSize = new System.Drawing.Size(2, 2);
      this.iptbGateway.Size = new System.Drawing.Size(132, 24);
      this.iptbGateway.TabIndex = 6;
      // 
      // iptbMask
      // 
      this.iptbMask.BackColor = System.Drawing.Color.Transparent;
      this.iptbMask.Location = new System.Drawing.Point(106, 124);
      this.iptbMask.MaximumSize = new System.Drawing.Size(1000, 200);
      this.iptbMask.MinimumSize = new System.Drawing.Size(128, 20);
      this.iptbMask.Name = "iptbMask";
      this.iptbMask.ShadowColor = System.Drawing.Color.Goldenrod;
      this.iptbMask.ShadowSize = new System.Drawing.Size(2, 2);
      this.iptbMask.Size = new System.Drawing.Size(132, 24);
      this.iptbMask.TabIndex = 5;
      // 
      // iptbIP
      // 
      this.iptbIP.BackColor = System.Drawing.Color.Transparent;
      this.iptbIP.Location = new System.Drawing.Point(106, 96);
      this.iptbIP.MaximumSize = new System.Drawing.Size(1000, 200);
      this.iptbIP.MinimumSize = new System.Drawing.Size(128, 20);
      this.iptbIP.Name = "iptbIP";
      this.iptbIP.ShadowColor = System.Drawing.Color.Goldenrod;
      this.iptbIP.ShadowSize = new System.Drawing.Size(2, 2);
      this.iptbIP.Size = new System.Drawing.Size(132, 24);
      this.iptbIP.TabIndex = 4;
      // 
      // tbPwd
      // 
      this.tbPwd.BackColor = System.Drawing.Color.Transparent;
      this.tbPwd.Location = new System.Drawing.Point(102, 47);
      this.tbPwd.MaxLength = 32767;
      this.tbPwd.MultiLine = false;
      this.tbPwd.Name = "tbPwd";
      this.tbPwd.ReadOnly = false;
      this.tbPwd.ShadowColor = System.Drawing.Color.Goldenrod;
      this.tbPwd.ShadowSize = new System.Drawing.Size(2, 2);
      this.tbPwd.Size = new System.Drawing.Size(132, 24);
      this.tbPwd.TabIndex = 11;
      this.tbPwd.UseSystemPasswordChar = true;
      this.tbPwd.TextChanged += new System.EventHandler(this.tbLogin_TextEntered);
      // 
      // tbLogin
      // 
      this.tbLogin.BackColor = System.Drawing.Color.Transparent;
      this.tbLogin.Location = new System.Drawing.Point(102, 19);
      this.tbLogin.MaxLength = 32767;
      this.tbLogin.MultiLine = false;
      this.tbLogin.Name = "tbLogin";
      this.tbLogin.ReadOnly = false;
      this.tbLogin.ShadowColor = System.Drawing.Color.Goldenrod;
      this.tbLogin.ShadowSize = new System.Drawing.Size(2, 2);
      this.tbLogin.Size = new System.Drawing.Size(132, 24);
      this.tbLogin.TabIndex = 10;
      this.tbLogin.UseSystemPasswordChar = false;
      this.tbLogin.TextChanged += new System.EventHandler(this.tbLogin_TextEntered);
      // 
      // tbData
      // 
      this.tbData.BackColor = System.Drawing.Color.Transparent;
      this.tbData.Location = new System.Drawing.Point(106, 236);
      this.tbData.MaxLength = 32767;
      this.tbData.MultiLine = false;
      this.tbData.Name = "tbData";
      this.tbData.ReadOnly = false;
      this.tbData.ShadowColor = System.Drawing.Color.Goldenrod;
      this.tbData.ShadowSize = new System.Drawing.Size(2, 2);
      this.tbData.Size = new System.Drawing.Size(132, 24);
      this.tbData.TabIndex = 9;
      this.tbData.UseSystemPasswordChar = false;
      // 
      // tbHTTP
      // 
      this.tbHTTP.BackColor = System.Drawing.Color.Transparent;
      this.tbHTTP.Location = new System.Drawing.Point(106, 208);
      this.tbHTTP.MaxLength = 32767;
      this.tbHTTP.MultiLine = false;
      this.tbHTTP.Name = "tbHTTP";
      this.tbHTTP.ReadOnly = false;
      this.tbHTTP.ShadowColor = System.Drawing.Color.Goldenrod;
      this.tbHTTP.ShadowSize = new System.Drawing.Size(2, 2);
      this.tbHTTP.Size = new System.Drawing.Size(132, 24);
      this.tbHTTP.TabIndex = 8;
      this.tbHTTP.UseSystemPasswordChar = false;
      // 
      // tbMAC
      // 
      this.tbMAC.BackColor = System.Drawing.Color.Transparent;
      this.tbMAC.Location = new System.Drawing.Point(106, 68);
      this.tbMAC.MaxLength = 32767;
      this.tbMAC.MultiLine = false;
      this.tbMAC.Name = "tbMAC";
      this.tbMAC.ReadOnly = true;
      this.tbMAC.ShadowColor = System.Drawing.Color.Goldenrod;
      this.tbMAC.ShadowSize = new System.Drawing.Size(2, 2);
      this.tbMAC.Size = new System.Drawing.Size(132, 24);
      this.tbMAC.TabIndex = 3;
      this.tbMAC.UseSystemPasswordChar = false;
      // 
      // tbName
      // 
      this.tbName.BackColor = System.Drawing.Color.Transparent;
      this.tbName.Location = new System.Drawing.Point(106, 40);
      this.tbName.MaxLength = 32767;
      this.tbName.MultiLine = false;
      this.tbName.Name = "tbName";
      this.tbName.ReadOnly = false;
      this.tbName.ShadowColor = System.Drawing.Color.Goldenrod;
      this.tbName.ShadowSize = new System.Drawing.Size(2, 2);
      this.tbName.Size = new System.Drawing.Size(132, 24);
      this.tbName.TabIndex = 2;
      this.tbName.UseSystemPasswordChar = false;
      // 
      // tbModel
      // 
      this.tbModel.BackColor = System.Drawing.Color.Transparent;
      this.tbModel.Location = new System.Drawing.Point(106, 12);
      this.tbModel.MaxLength = 32767;
      this.tbModel.MultiLine = false;
      this.tbModel.Name = "tbModel";
      this.tbModel.ReadOnly = true;
      this.tbModel.ShadowColor = System.Drawing.Color.Goldenrod;
      this.tbModel.ShadowSize = new System.Drawing.Size(2, 2);
      this.tbModel.Size = new System.Drawing.Size(132, 24);
      this.tbModel.TabIndex = 1;
      this.tbModel.UseSystemPasswordChar = false;
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.cbDefault);
      this.groupBox1.Controls.Add(this.LoginLabel);
      this.groupBox1.Controls.Add(this.tbLogin);
      this.groupBox1.Controls.Add(this.tbPwd);
      this.groupBox1.Controls.Add(this.PwdLabel);
      this.groupBox1.Location = new System.Drawing.Point(5, 268);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(238, 105);
      this.groupBox1.TabIndex = 24;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Пользователь";
      // 
      // cbDefault
      // 
      this.cbDefault.AutoSize = true;
      this.cbDefault.Location = new System.Drawing.Point(105, 78);
      this.cbDefault.Name = "cbDefault";
      this.cbDefault.Size = new System.Drawing.Size(100, 17);
      this.cbDefault.TabIndex = 23;
      this.cbDefault.Text = " по умолчанию";
      this.cbDefault.UseVisualStyleBackColor = true;
      this.cbDefault.CheckedChanged += new System.EventHandler(this.cbDefault_CheckedChanged);
      // 
      // NetworkSettingsForm
      // 
      this.AcceptButton = this.btSave;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btCancel;
      this.ClientSize = new System.Drawing.Size(248, 412);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.iptbDNS);
      this.Controls.Add(this.iptbGateway);
      this.Controls.Add(this.iptbMask);
      this.Controls.Add(this.iptbIP);
      this.Controls.Add(this.IPLabel);
      this.Controls.Add(this.DataPortLabel);
      this.Controls.Add(this.HTTPPortLabel);
      this.Controls.Add(this.DNSLabel);
      this.Controls.Add(this.GatewayLabel);
      this.Controls.Add(this.SubnetLabel);
      this.Controls.Add(this.MACLabel);
      this.Controls.Add(this.NameLabel);
      this.Controls.Add(this.btSave);
      this.Controls.Add(this.btCancel);
      this.Controls.Add(this.tbData);
      this.Controls.Add(this.tbHTTP);
      this.Controls.Add(this.tbMAC);
      this.Controls.Add(this.tbName);
      this.Controls.Add(this.tbModel);
      this.Controls.Add(this.ModelLabel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "NetworkSettingsForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Сетевые параметры";
      this.Load += new System.EventHandler(this.NetworkSettingsForm_Load);
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label ModelLabel;
    private VisualComponents.ShadowedComponents.TextBoxShadowed tbModel;
    private VisualComponents.ShadowedComponents.TextBoxShadowed tbName;
    private VisualComponents.ShadowedComponents.TextBoxShadowed tbMAC;
    private VisualComponents.ShadowedComponents.TextBoxShadowed tbHTTP;
    private VisualComponents.ShadowedComponents.TextBoxShadowed tbData;
    private VisualComponents.ShadowedComponents.TextBoxShadowed tbLogin;
    private VisualComponents.ShadowedComponents.TextBoxShadowed tbPwd;
    private System.Windows.Forms.Button btCancel;
    private System.Windows.Forms.Button btSave;
    private System.Windows.Forms.Label NameLabel;
    private System.Windows.Forms.Label MACLabel;
    private System.Windows.Forms.Label SubnetLabel;
    private System.Windows.Forms.Label GatewayLabel;
    private System.Windows.Forms.Label DNSLabel;
    private System.Windows.Forms.Label HTTPPortLabel;
    private System.Windows.Forms.Label DataPortLabel;
    private System.Windows.Forms.Label LoginLabel;
    private System.Windows.Forms.Label PwdLabel;
    private System.Windows.Forms.Label IPLabel;
    private VisualComponents.ShadowedComponents.IPTextBoxShadowed iptbIP;
    private VisualComponents.ShadowedComponents.IPTextBoxShadowed iptbMask;
    private VisualComponents.ShadowedComponents.IPTextBoxShadowed iptbGateway;
    private VisualComponents.ShadowedComponents.IPTextBoxShadowed iptbDNS;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.CheckBox cbDefault;
  }
}
