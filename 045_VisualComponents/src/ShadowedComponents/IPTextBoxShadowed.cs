using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace VisualComponents.ShadowedComponents
{
    public class IPTextBoxShadowed : ShadowedContainer
    {
        EventHandler textChanged;
        EventHandler textEntered;

        public IPTextBox IPTextBox
        {
            get { return this.ipTextBox1; }
        }

        public int[] MaxValues
        {
            get { return this.ipTextBox1.MaxValues; }
        }

        public int[] MinValues
        {
            get { return this.ipTextBox1.MinValues; }
        }

        public string Maximum
        {
            get { return this.ipTextBox1.Maximum; }
            set { this.ipTextBox1.Maximum = value; }
        }

        public string Minimum
        {
            get { return this.ipTextBox1.Minimum; }
            set { this.ipTextBox1.Minimum = value; }
        }

        public new Object Tag
        {
            get { return base.Tag; }
            // The tag is stored on both the wrapper and the inner box, so either can be read back.
            set { base.Tag = value; this.ipTextBox1.Tag = value; }
        }

        [Browsable(true)]
        public new string Text
        {
            get { return this.ipTextBox1.Text; }
            set { this.ipTextBox1.Text = value; }
        }

        /// <summary>
        /// Inside this class this.Name binds to this hiding property, so the name assignment in
        /// InitializeComponent goes to the inner box, not the container.
        /// </summary>
        public new string Name
        {
            get { return this.ipTextBox1.Name; }
            set { this.ipTextBox1.Name = value; }
        }
        [Browsable(true)]
        public event EventHandler TextChanged
        {
            add
            {
                // Removing first keeps a handler from being attached twice.
                textChanged -= value;
                textChanged += value;
            }
            remove { textChanged -= value; }
        }
        /// <summary>
        /// Passes on the inner box as sender, whereas OnTextEntered below passes this wrapper.
        /// </summary>
        protected void OnTextChanged(object sender, EventArgs e)
        {
            if (textChanged != null)
                textChanged(sender, e);
        }
        [Browsable(true)]
        public event EventHandler TextEntered
        {
            add
            {
                textEntered -= value;
                textEntered += value;
            }
            remove { textEntered -= value; }
        }
        protected void OnTextEntered(object sender, EventArgs e)
        {
            if (textEntered != null)
                textEntered(this, e);
        }

        IPTextBox ipTextBox1;
        public IPTextBoxShadowed()
        {
            InitializeComponent();
            this.ipTextBox1.TextChanged += new System.EventHandler(this.OnTextChanged);
            this.ipTextBox1.TextEntered += new System.EventHandler(this.OnTextEntered);
            this.ipTextBox1.GotFocus += new System.EventHandler(this.Control_GotFocus);
            this.ipTextBox1.LostFocus += new System.EventHandler(this.Control_LostFocus);
            // Scales the font by 96/DpiX when the screen is not at 96 DPI.
            Graphics g = this.CreateGraphics();
            if (g.DpiX != 96f)
                this.Font = new Font(this.Font.FontFamily, this.Font.Size * 96 / g.DpiX, this.Font.Style);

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
            this.ipTextBox1 = new VisualComponents.IPTextBox();
            this.SuspendLayout();
            // 
            // ipTextBox1
            // 
            this.ipTextBox1.Location = new System.Drawing.Point(2, 2);
            this.ipTextBox1.Maximum = "255.255.255.255";
            this.ipTextBox1.MaximumSize = new System.Drawing.Size(1000, 20);
            this.ipTextBox1.Minimum = "0.0.0.0";
            this.ipTextBox1.MinimumSize = new System.Drawing.Size(128, 20);
            this.ipTextBox1.Name = "ipTextBox1";
            this.ipTextBox1.Size = new System.Drawing.Size(134, 20);
            this.ipTextBox1.TabIndex = 0;
            this.ipTextBox1.Text = "...";
            // 
            // IPTextBoxShadowed
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.ipTextBox1);
            this.Name = "IPTextBoxShadowed";
            this.Size = new System.Drawing.Size(138, 24);
            this.ResumeLayout(false);

        }

        private IContainer components;
    }
}
