namespace Peldatro.Camera
{
    partial class ProfileSettingForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfileSettingForm));
            this.ProfileProperty = new System.Windows.Forms.PropertyGrid();
            this.btOk = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ProfileProperty
            // 
            resources.ApplyResources(this.ProfileProperty, "ProfileProperty");
            this.ProfileProperty.Name = "ProfileProperty";
            this.ProfileProperty.ToolbarVisible = false;
            // 
            // btOk
            // 
            resources.ApplyResources(this.btOk, "btOk");
            this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOk.Name = "btOk";
            this.btOk.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // ProfileSettingForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.button2);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.ProfileProperty);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.Name = "ProfileSettingForm";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PropertyGrid ProfileProperty;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Button button2;
    }
}
