namespace DigitalClock
{
    partial class Clock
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Clock
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.DoubleBuffered = true;
            this.Name = "Clock";
            this.Size = new System.Drawing.Size(150, 86);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Clock_Paint);
            this.SizeChanged += new System.EventHandler(this.Clock_SizeChanged);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
