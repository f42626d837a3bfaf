/*
 * Wraps a DateTimePicker in a ShadowedContainer so the picker gets the focus border. Its value,
 * range, format and display options are forwarded as properties, and the picker's ValueChanged is
 * re-raised as this control's ValueChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VisualComponents.ShadowedComponents
{
    public class DateTimePickerShadowed : ShadowedContainer
    {
        #region Events
        public event EventHandler ValueChanged;
        #endregion
        #region ctor
		
		public DateTimePickerShadowed() 
        {
            this.InitializeComponent();

            // Handlers receive the inner picker as sender, not this wrapper.
            this.dateTimePicker.ValueChanged += new System.EventHandler(dateTimePicker_ValueChanged);
            
            // The font is scaled by 96/DpiX; at 120 DPI an 8.25-point font becomes 8.25 × 96 / 120
            // = 6.6 points.
            Graphics g = this.CreateGraphics();
            if (g.DpiX != 96f)
                this.Font = new Font(this.Font.FontFamily, this.Font.Size * 96 / g.DpiX, this.Font.Style);
        }
		#endregion
        
        #region Properties
		
        public override string Text
        {
            get { return this.dateTimePicker.Text; }
            set { this.dateTimePicker.Text = value; }
        }

        public DateTime Value
        {
            get { return this.dateTimePicker.Value; }
            set { this.dateTimePicker.Value = value; }
        }

        public DateTime MinDate 
        {
            get { return this.dateTimePicker.MinDate; }
            set { this.dateTimePicker.MinDate = value; }
        }

        public DateTime MaxDate 
        {
            get { return this.dateTimePicker.MaxDate;}
            set { this.dateTimePicker.MaxDate = value;}
        }
        
        public DateTimePickerFormat Format
        {
            get { return this.dateTimePicker.Format; }
            set { this.dateTimePicker.Format = value; }
        }
        
        public String CustomFormat 
        {
            get { return this.dateTimePicker.CustomFormat; }
            set { this.dateTimePicker.CustomFormat = value; }
        }
        
        public bool ShowUpDown 
        {
            get { return this.dateTimePicker.ShowUpDown; }
            set { this.dateTimePicker.ShowUpDown = value; }
        }

        public bool ShowCheckBox 
        {
            get { return this.dateTimePicker.ShowCheckBox; }
            set { this.dateTimePicker.ShowCheckBox = value; }
        }
        #endregion
        #region Private Members
        private void dateTimePicker_ValueChanged(System.Object sender, System.EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(sender, e);
        }
        #endregion

        #region Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adding the picker makes the base container place it at the 2-pixel shadow offset. It is
        /// sized to the container less the border, 155 − 4 = 151 by 24 − 4 = 20, the same as the
        /// picker's own values here.
        /// </summary>
        private void InitializeComponent()
        {
            this.dateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.SuspendLayout();
            // 
            // dateTimePicker
            // 
            this.dateTimePicker.Location = new System.Drawing.Point(2, 2);
            this.dateTimePicker.Name = "dateTimePicker";
            this.dateTimePicker.Size = new System.Drawing.Size(151, 20);
            this.dateTimePicker.TabIndex = 0;
            // 
            // DateTimePickerShadowed
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.dateTimePicker);
            this.Name = "DateTimePickerShadowed";
            this.Size = new System.Drawing.Size(155, 24);
            this.ResumeLayout(false);
        }
        private DateTimePicker dateTimePicker;
        private IContainer components;
		#endregion
	}
}
