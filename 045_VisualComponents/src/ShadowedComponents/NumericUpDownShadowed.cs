using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace VisualComponents.ShadowedComponents
{
    /// <summary>
    /// Wraps a NumericUpDownFixedView in the focus border and passes its properties straight
    /// through.
    /// </summary>
    public class NumericUpDownShadowed : ShadowedContainer
    {
        public event EventHandler ValueChanged;

        public NumericUpDownShadowed()
        {
            this.InitializeComponent();
            this.numericUpDown.ValueChanged += new System.EventHandler(numericUpDown_ValueChanged);
        }

        public decimal Value
        {
            get { return this.numericUpDown.Value; }
            set { this.numericUpDown.Value = value; }
        }

        public decimal Minimum
        {
            get { return this.numericUpDown.Minimum; }
            set { this.numericUpDown.Minimum = value; }
        }

        public decimal Maximum
        {
            get { return this.numericUpDown.Maximum; }
            set { this.numericUpDown.Maximum = value; }
        }

        public int DecimalPlaces
        {
            get { return this.numericUpDown.DecimalPlaces; }
            set { this.numericUpDown.DecimalPlaces = value; }
        }

        private void numericUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(sender, e);
        }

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
            this.numericUpDown = new VisualComponents.NumericUpDownFixedView();
            this.SuspendLayout();
            this.numericUpDown.Location = new System.Drawing.Point(2, 2);
            this.numericUpDown.Name = "numericUpDown";
            this.numericUpDown.Size = new System.Drawing.Size(120, 20);
            this.numericUpDown.TabIndex = 0;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.numericUpDown);
            this.Name = "NumericUpDownShadowed";
            this.Size = new System.Drawing.Size(124, 24);
            this.ResumeLayout(false);
        }

        private NumericUpDownFixedView numericUpDown;
        private IContainer components;
    }
}
