/*
 * Wraps one inner TextBox in a ShadowedContainer and re-exposes its settings through properties
 * that read and write the inner box directly. Key and focus-enter events from the inner box are
 * re-raised on the container, and its TextChanged is re-raised with the container as sender. A
 * text snapshot taken on focus entry lets TextEntered fire only when the value really differs,
 * either on leaving the box or on pressing Enter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VisualComponents.ShadowedComponents
{
    public partial class TextBoxShadowed : ShadowedContainer
    {
        #region Fields
        /// <summary>
        /// Value of the inner box captured when it gains focus; this is the baseline that both
        /// TextEntered checks compare against.
        /// </summary>
        private string text;
        #endregion

        #region Properties
        public string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }
        public bool ReadOnly
        {
            get { return textBox.ReadOnly; }
            set { textBox.ReadOnly = value; }
        }
        public int MaxLength
        {
            get { return textBox.MaxLength; }
            set { textBox.MaxLength = value; }
        }
        /// <summary>
        /// Stores the tag on both the container and the inner box, so code that receives the inner
        /// TextBox as sender finds the same object.
        /// </summary>
        public new object Tag
        {
            get { return base.Tag; }
            set
            {
                base.Tag = value;
                textBox.Tag = value;
            }
        }
        public bool UseSystemPasswordChar
        {
            get { return textBox.UseSystemPasswordChar; }
            set { textBox.UseSystemPasswordChar = value; }
        }
        public bool MultiLine
        {
            get { return textBox.Multiline; }
            set { textBox.Multiline = value; }
        }
        #endregion
        #region Events
        public event EventHandler TextEntered;
        public event EventHandler TextChanged;
        #endregion // Events
        public TextBox TextBox
        {
            get { return textBox; }
        }

        public TextBoxShadowed()
            : base()
        {
            InitializeComponent();
            textBox.TextChanged += new EventHandler(textBox_TextChanged);
            textBox.KeyUp += new KeyEventHandler(textBox_KeyUp);
            textBox.Leave += new EventHandler(textBox_Leave);
            textBox.Enter += new EventHandler(textBox_Enter);
            textBox.KeyDown+=new KeyEventHandler(textBox_KeyDown);
            textBox.KeyPress+=new KeyPressEventHandler(textBox_KeyPress);

            // Scales the font by 96/DpiX to offset screen DPI. For example, at 120 DPI an 8.25 pt
            // font becomes 8.25 × 96 / 120 = 6.6 pt, which with the designer's AutoScaleMode None
            // keeps the text at its 96-DPI pixel height.
            Graphics g=CreateGraphics();
            if (g.DpiX != 96.0f)
                this.Font = new Font(this.Font.FontFamily,
                    this.Font.Size * 96.0f / g.DpiX, this.Font.Style);
            
        }

        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            this.OnKeyPress(e);
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e);
        }

        private void textBox_Enter(object sender, EventArgs e)
        {
            text = textBox.Text;
            this.OnEnter(e);
        }

        private void textBox_Leave(object sender, EventArgs e)
        {
            // Leaving with the text unchanged, including after edits that were undone, raises
            // nothing.
            if (text != textBox.Text)
                if (TextEntered != null)
                    TextEntered(this, e);
        }

        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            this.OnKeyUp(e);

            // The snapshot is not updated here, so both this check and the one on Leave still
            // compare against the value from focus entry.
            if ((e.KeyCode == Keys.Enter) && (text != textBox.Text))
                if (TextEntered != null)
                    TextEntered(this, e);
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            if (TextChanged != null)
                TextChanged(this, e);
        }
    }
}
