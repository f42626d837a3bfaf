using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using System.Windows.Forms;

namespace VisualComponents
{
    public partial class TimePicker : TextBox
    {
        private IContainer components;

        private Panel pMain;
        private TextBox txtbxHours;
        private TextBox txtbxMinutes;
        private Label lbDivider;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pMain = new System.Windows.Forms.Panel();
            this.lbDivider = new System.Windows.Forms.Label();
            this.txtbxMinutes = new System.Windows.Forms.TextBox();
            this.txtbxHours = new System.Windows.Forms.TextBox();
            this.pMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.pMain.BackColor = System.Drawing.SystemColors.Window;
            this.pMain.Controls.Add(this.lbDivider);
            this.pMain.Controls.Add(this.txtbxMinutes);
            this.pMain.Controls.Add(this.txtbxHours);
            this.pMain.Location = new System.Drawing.Point(0, 0);
            this.pMain.Name = "panel1";
            this.pMain.Size = new System.Drawing.Size(128, 20);
            this.pMain.TabIndex = 0;
            this.pMain.EnabledChanged += new System.EventHandler(this.pMain_EnabledChanged);
            // 
            // label3
            // 
            this.lbDivider.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.lbDivider.Location = new System.Drawing.Point(25, 1);
            this.lbDivider.Name = "label3";
            this.lbDivider.Size = new System.Drawing.Size(8, 13);
            this.lbDivider.TabIndex = 6;
            this.lbDivider.Text = ":";
            this.lbDivider.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lbDivider_MouseClick);
            this.lbDivider.EnabledChanged += new System.EventHandler(this.lbDivider_EnabledChanged);
            // 
            // txtbxMinutes
            // 
            this.txtbxMinutes.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.txtbxMinutes.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtbxMinutes.Location = new System.Drawing.Point(33, 1);
            this.txtbxMinutes.MaxLength = 2;
            this.txtbxMinutes.Name = "Box2";
            this.txtbxMinutes.Size = new System.Drawing.Size(20, 13);
            this.txtbxMinutes.TabIndex = 2;
            this.txtbxMinutes.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtbxMinutes.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtbxMinutes_KeyPress);
            // 
            // txtbxHours
            // 
            this.txtbxHours.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtbxHours.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtbxHours.Location = new System.Drawing.Point(4, 1);
            this.txtbxHours.MaxLength = 2;
            this.txtbxHours.Name = "Box1";
            this.txtbxHours.Size = new System.Drawing.Size(20, 13);
            this.txtbxHours.TabIndex = 1;
            this.txtbxHours.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtbxHours.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtbxHours_KeyPress);
            // 
            // TimePicker
            // 
            this.Controls.Add(this.pMain);
            this.MaximumSize = new System.Drawing.Size(1000, 20);
            this.MinimumSize = new System.Drawing.Size(60, 20);
            this.Size = new System.Drawing.Size(60, 20);
            this.Resize += new System.EventHandler(this.TimePicker_Resize);
            this.SizeChanged += this.TimePicker_SizeChanged;
            this.pMain.ResumeLayout(false);
            this.pMain.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
