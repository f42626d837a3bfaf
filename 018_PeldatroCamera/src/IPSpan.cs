using System;
using System.Windows.Forms;
using System.Net;

using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.Camera
{
    public class IPSpan : Form
    {
        private IPAddress from;
        private IPAddress to;

        private System.ComponentModel.IContainer components;
        private Label label1;
        private Label label2;
        private Button btOK;
        private Button btCancel;
        private VisualComponents.IPTextBox iptbFrom;
        private VisualComponents.IPTextBox iptbTo;

        public IPAddress From
        {
            get { return from; }
            set { from = value; }
        }

        public IPAddress To
        {
            get { return to; }
            set { to = value; }
        }

        public IPSpan()
        {
            InitializeComponent();

            this.Icon = OEMResources.Items.FormIcon;
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // IPAddress.Parse throws on text it cannot read, before DialogResult is set, so the
            // dialog stays open; if the second parse throws, From has already been replaced.
            from = IPAddress.Parse(iptbFrom.Text);
            to = IPAddress.Parse(iptbTo.Text);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IPSpan));
            this.label1 = new Label();
            this.label2 = new Label();
            this.btOK = new Button();
            this.btCancel = new Button();
            this.iptbFrom = new VisualComponents.IPTextBox();
            this.iptbTo = new VisualComponents.IPTextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // btOK
            // 
            resources.ApplyResources(this.btOK, "btOK");
            this.btOK.Name = "btOK";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new EventHandler(this.btOK_Click);
            // 
            // btCancel
            // 
            resources.ApplyResources(this.btCancel, "btCancel");
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Name = "btCancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new EventHandler(this.btCancel_Click);
            // 
            // iptbFrom
            // 
            resources.ApplyResources(this.iptbFrom, "iptbFrom");
            this.iptbFrom.Maximum = "255.255.255.255";
            this.iptbFrom.Minimum = "0.0.0.0";
            this.iptbFrom.Name = "iptbFrom";
            // 
            // iptbTo
            // 
            resources.ApplyResources(this.iptbTo, "iptbTo");
            this.iptbTo.Maximum = "255.255.255.255";
            this.iptbTo.Minimum = "0.0.0.0";
            this.iptbTo.Name = "iptbTo";
            // 
            // IPSpan
            // 
            this.AcceptButton = this.btOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.Controls.Add(this.iptbTo);
            this.Controls.Add(this.iptbFrom);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPSpan";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
