namespace EvbeVex
{
    partial class UserMessageForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label textLabel;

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
            this.textLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textLabel
            // 
            this.textLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textLabel.BackColor = System.Drawing.Color.Yellow;
            this.textLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.textLabel.Location = new System.Drawing.Point(1, 1);
            this.textLabel.Name = "textLabel";
            this.textLabel.Size = new System.Drawing.Size(120, 130);
            this.textLabel.TabIndex = 0;
            this.textLabel.DoubleClick += new System.EventHandler(this.textLabel_DoubleClick);
            this.textLabel.Click += new System.EventHandler(this.textLabel_Click);
            // 
            // UserMessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(122, 132);
            this.Controls.Add(this.textLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserMessageForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "UserMessageForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.UserMessageForm_Load);
            this.Shown += new System.EventHandler(this.UserMessageForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UserMessageForm_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
