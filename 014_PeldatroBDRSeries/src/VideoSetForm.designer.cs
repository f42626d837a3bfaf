namespace Peldatro.BDRSeries
{
	partial class VideoSetForm
	{
		/// <summary>
		/// Обязательная переменная конструктора.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		/// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Код, автоматически созданный конструктором форм Windows

		/// <summary>
		/// Требуемый метод для поддержки конструктора — не изменяйте 
		/// содержимое этого метода с помощью редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoSetForm));
			this.btOk = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.tcVideoSettings = new System.Windows.Forms.TabControl();
			this.tpBaseVideo = new System.Windows.Forms.TabPage();
			this.profileSettings = new Peldatro.Camera.ProfileSettings();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.rbRtspTcp = new System.Windows.Forms.RadioButton();
			this.rbRtspUdp = new System.Windows.Forms.RadioButton();
			this.gbScaleSettings = new System.Windows.Forms.GroupBox();
			this.rbField = new System.Windows.Forms.RadioButton();
			this.rbCrop = new System.Windows.Forms.RadioButton();
			this.gbVideoStreamSettings = new System.Windows.Forms.GroupBox();
			this.rbVideoNotDisplay = new System.Windows.Forms.RadioButton();
			this.rbVideoAlwaysDisplay = new System.Windows.Forms.RadioButton();
			this.btDefault = new System.Windows.Forms.Button();
			this.tcVideoSettings.SuspendLayout();
			this.tpBaseVideo.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.gbScaleSettings.SuspendLayout();
			this.gbVideoStreamSettings.SuspendLayout();
			this.SuspendLayout();
			// 
			// btOk
			// 
			resources.ApplyResources(this.btOk, "btOk");
			this.btOk.Name = "btOk";
			this.btOk.UseVisualStyleBackColor = true;
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// btCancel
			// 
			resources.ApplyResources(this.btCancel, "btCancel");
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Name = "btCancel";
			this.btCancel.UseVisualStyleBackColor = true;
			// 
			// tcVideoSettings
			// 
			resources.ApplyResources(this.tcVideoSettings, "tcVideoSettings");
			this.tcVideoSettings.Controls.Add(this.tpBaseVideo);
			this.tcVideoSettings.Name = "tcVideoSettings";
			this.tcVideoSettings.SelectedIndex = 0;
			// 
			// tpBaseVideo
			// 
			this.tpBaseVideo.BackColor = System.Drawing.SystemColors.Control;
			this.tpBaseVideo.Controls.Add(this.profileSettings);
			this.tpBaseVideo.Controls.Add(this.groupBox2);
			this.tpBaseVideo.Controls.Add(this.gbScaleSettings);
			this.tpBaseVideo.Controls.Add(this.gbVideoStreamSettings);
			resources.ApplyResources(this.tpBaseVideo, "tpBaseVideo");
			this.tpBaseVideo.Name = "tpBaseVideo";
			// 
			// profileSettings
			// 
			this.profileSettings.IsAddButtonEnable = false;
			this.profileSettings.IsDelButtonEnable = false;
			this.profileSettings.IsEditEnable = false;
			resources.ApplyResources(this.profileSettings, "profileSettings");
			this.profileSettings.MaxActiveProfileCount = 0;
			this.profileSettings.Name = "profileSettings";
			this.profileSettings.NeedPriviosProfileActivate = false;
			this.profileSettings.NewCurrentProfile = null;
			this.profileSettings.NonStandartProfileCombination = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.rbRtspTcp);
			this.groupBox2.Controls.Add(this.rbRtspUdp);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// rbRtspTcp
			// 
			resources.ApplyResources(this.rbRtspTcp, "rbRtspTcp");
			this.rbRtspTcp.Name = "rbRtspTcp";
			this.rbRtspTcp.TabStop = true;
			this.rbRtspTcp.UseVisualStyleBackColor = true;
			// 
			// rbRtspUdp
			// 
			resources.ApplyResources(this.rbRtspUdp, "rbRtspUdp");
			this.rbRtspUdp.Name = "rbRtspUdp";
			this.rbRtspUdp.TabStop = true;
			this.rbRtspUdp.UseVisualStyleBackColor = true;
			// 
			// gbScaleSettings
			// 
			resources.ApplyResources(this.gbScaleSettings, "gbScaleSettings");
			this.gbScaleSettings.Controls.Add(this.rbField);
			this.gbScaleSettings.Controls.Add(this.rbCrop);
			this.gbScaleSettings.Name = "gbScaleSettings";
			this.gbScaleSettings.TabStop = false;
			// 
			// rbField
			// 
			resources.ApplyResources(this.rbField, "rbField");
			this.rbField.Name = "rbField";
			this.rbField.UseVisualStyleBackColor = true;
			// 
			// rbCrop
			// 
			resources.ApplyResources(this.rbCrop, "rbCrop");
			this.rbCrop.Name = "rbCrop";
			this.rbCrop.UseVisualStyleBackColor = true;
			// 
			// gbVideoStreamSettings
			// 
			resources.ApplyResources(this.gbVideoStreamSettings, "gbVideoStreamSettings");
			this.gbVideoStreamSettings.Controls.Add(this.rbVideoNotDisplay);
			this.gbVideoStreamSettings.Controls.Add(this.rbVideoAlwaysDisplay);
			this.gbVideoStreamSettings.Name = "gbVideoStreamSettings";
			this.gbVideoStreamSettings.TabStop = false;
			// 
			// rbVideoNotDisplay
			// 
			resources.ApplyResources(this.rbVideoNotDisplay, "rbVideoNotDisplay");
			this.rbVideoNotDisplay.Name = "rbVideoNotDisplay";
			this.rbVideoNotDisplay.UseVisualStyleBackColor = true;
			// 
			// rbVideoAlwaysDisplay
			// 
			resources.ApplyResources(this.rbVideoAlwaysDisplay, "rbVideoAlwaysDisplay");
			this.rbVideoAlwaysDisplay.Name = "rbVideoAlwaysDisplay";
			this.rbVideoAlwaysDisplay.UseVisualStyleBackColor = true;
			// 
			// btDefault
			// 
			resources.ApplyResources(this.btDefault, "btDefault");
			this.btDefault.Name = "btDefault";
			this.btDefault.UseVisualStyleBackColor = true;
			this.btDefault.Click += new System.EventHandler(this.btDefault_Click);
			// 
			// VideoSetForm
			// 
			this.AcceptButton = this.btOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.Controls.Add(this.tcVideoSettings);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.btDefault);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VideoSetForm";
			this.Load += new System.EventHandler(this.VideoSetForm_Load);
			this.tcVideoSettings.ResumeLayout(false);
			this.tpBaseVideo.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.gbScaleSettings.ResumeLayout(false);
			this.gbScaleSettings.PerformLayout();
			this.gbVideoStreamSettings.ResumeLayout(false);
			this.gbVideoStreamSettings.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Button btOk;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.TabControl tcVideoSettings;
		private System.Windows.Forms.TabPage tpBaseVideo;
		private System.Windows.Forms.GroupBox gbScaleSettings;
		private System.Windows.Forms.RadioButton rbField;
		private System.Windows.Forms.RadioButton rbCrop;
		private System.Windows.Forms.GroupBox gbVideoStreamSettings;
		private System.Windows.Forms.RadioButton rbVideoNotDisplay;
		private System.Windows.Forms.RadioButton rbVideoAlwaysDisplay;
		private System.Windows.Forms.Button btDefault;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton rbRtspTcp;
		private System.Windows.Forms.RadioButton rbRtspUdp;
		private Peldatro.Camera.ProfileSettings profileSettings;
	}
}
