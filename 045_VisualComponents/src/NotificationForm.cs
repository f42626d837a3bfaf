/*
 * Shows a small borderless, topmost popup with an optional picture, a caption and a text. It
 * closes itself when its timer fires and, if it was built with a main form, whenever that form's
 * visibility changes. The constructors fill the labels and store the timeout, but the timer starts
 * only in the Load handler, so the countdown runs from the first Show, not from construction.
 * Clicks on the form or on any of its three child controls all reach OnMouseClick, which raises
 * Clicked. The appearance properties write straight to the child controls or to fields that the
 * Paint handler reads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VisualComponents
{
    public class NotificationForm : Form
    {
        /// <summary>
        /// Raised once per click on the form, the picture or either label. Handlers run inside
        /// OnMouseClick's try block, so any exception they throw is discarded.
        /// </summary>
        public event EventHandler Clicked=null;
        private void OnClicked()
        {
            if (Clicked != null)
                Clicked(this, EventArgs.Empty);
        }

        public const int defaultTimeout = 15000; //15 seconds

        /// <summary>
        /// Milliseconds, copied into the close timer's Interval at Load; a value below 1 makes that
        /// assignment throw ArgumentOutOfRangeException.
        /// </summary>
        private int Timeout;
        /// <summary>
        /// Null when the form is built by the constructor that takes no main form; close checks for
        /// that case.
        /// </summary>
        private Form mainForm;
        private Font caption_font, text_font;

        private Timer closeTimer = new Timer();
        private bool hasBorder;

        private int borderWidth = 4;

        private Color borderColor = Color.FromArgb(81, 81, 81);
        

        #region Constructors
        /// <summary>
        /// Unlike the other two constructors, this one does not set Location, and StartPosition is
        /// Manual, so the caller has to position the form.
        /// </summary>
        public NotificationForm(Form mainform,                            
                            string caption = "",
                            string text = "",
                            int timeout = defaultTimeout)
        {
            InitializeComponent();
            mainForm = mainform;
            // Any change of the main form's visibility, hiding or showing, closes this
            // notification.
            mainForm.VisibleChanged += new EventHandler(close);
            caption_lbl.Text = caption;
            text_lbl.Text = text;

            Timeout = timeout;

            this.Paint += new PaintEventHandler(NotificationForm_Paint);
        }      
        public NotificationForm(Form mainform,
                            Image img = null,
                            string caption ="",
                            string text = "",
                            int timeout = defaultTimeout)
        {
            InitializeComponent();
            // Puts the form's bottom-right corner at the working area's width and height; a
            // 1920x1040 working area and a 230x72 form give a location of (1690, 968).
            Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - this.Width, Screen.PrimaryScreen.WorkingArea.Height - this.Height);
            mainForm = mainform;
            mainForm.VisibleChanged += new EventHandler(close);
            Picture = img;
            caption_lbl.Text = caption;
            text_lbl.Text = text;

            Timeout = timeout;
        }
        public NotificationForm(Image img = null,
                            string caption = "",
                            string text = "",
                            int timeout = defaultTimeout)
        {
            InitializeComponent();
            Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - this.Width, Screen.PrimaryScreen.WorkingArea.Height - this.Height);
            Picture = img;
            caption_lbl.Text = caption;
            text_lbl.Text = text;

            Timeout = timeout;
        }
        #endregion Constructors

        private void NotificationForm_Load(object sender, EventArgs e)
        {
            this.ShowInTaskbar = false;
            this.ShowIcon = false;
            this.TopMost = true;
            this.TopLevel = true;

            // close is reached from the first Tick, so the form stays open for about Timeout
            // milliseconds after Load.
            closeTimer.Tick += new EventHandler(close);
            closeTimer.Interval = Timeout;
            closeTimer.Start();


            // The labels and the picture box take their own clicks, so each one forwards a
            // synthetic left click to the form's OnMouseClick, which raises Clicked.
            text_lbl.MouseClick += new MouseEventHandler((o, ev) => { this.OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)); });
            caption_lbl.MouseClick += new MouseEventHandler((o, ev) => { this.OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)); });
            Icon_pbx.MouseClick += new MouseEventHandler((o, ev) => { this.OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)); });
        }

        /// <summary>
        /// Removing a newly created delegate works because delegates compare equal by target and
        /// method. The timer is stopped and disposed before the form is closed and disposed, so no
        /// later Tick calls close again.
        /// </summary>
        private void close(object sender, EventArgs e)
        {
            if (mainForm != null)
                mainForm.VisibleChanged -= new EventHandler(close);
            closeTimer.Stop();
            closeTimer.Dispose();
            this.Close();
            this.Dispose();
        }

        public Font Caption_font
        {
            get { return caption_font; }
            // A null value is ignored. Only the font family is taken from value, and the label
            // keeps its current size and style: assigning Arial 20 bold to a Segoe UI 12 regular
            // label gives Arial 12 regular.
            set 
            {
                if (value != null)
                {
                    caption_font = value;
                    caption_lbl.Font = new Font(value.FontFamily, caption_lbl.Font.Size, caption_lbl.Font.Style);
                }
            }
        }

        public Font Text_font
        {
            get { return text_font; }
            set
            {
                if (value != null)
                {
                    text_font = value;
                    text_lbl.Font = new Font(value.FontFamily, text_lbl.Font.Size, text_lbl.Font.Style);
                }
            } 
        }

        /// <summary>
        /// Read only by the Paint handler; setting it does not invalidate the form, so the change
        /// shows at the next repaint.
        /// </summary>
        public bool HasBorder
        {
            get
            {
                return this.hasBorder;
            }
            set
            {
                this.hasBorder = value;
            }
        }

        public int BorderWidth
        {
            get
            {
                return this.borderWidth;
            }
            set
            {
                this.borderWidth = value;
            }
        }

        public Color BorderColor
        {
            get
            {
                return this.borderColor;
            }
            set
            {
                this.borderColor = value;
            }
        }

        public Color BackGroundColor
        {
            get
            { 
                return this.BackColor; 
            }
            set
            {
                this.BackColor = value;
            }
        }

        public Color CaptionColor
        {
            get
            {
                return this.caption_lbl.ForeColor;
            }
            set
            {
                this.caption_lbl.ForeColor = value;
            }
        }

        public Color TextColor
        {
            get
            {
                return this.text_lbl.ForeColor;
            }
            set
            {
                this.text_lbl.ForeColor = value;
            }
        }

        public Image Picture
        {
            get
            {
                return this.Icon_pbx.Image;
            }
            set
            {
                this.Icon_pbx.Image = value;
            }
        }


        private void NotificationForm_Paint(object sender, PaintEventArgs e)
        {
            // The pen is centred on the rectangle's edges, so the rectangle is inset by half the
            // width to keep the whole stroke inside the form; a width of 4 on a 230x72 form gives
            // (2, 2, 226, 68).
            if (this.hasBorder)
            {
                // Create a pen and create a rectangle for the border
                Rectangle rect = new Rectangle(this.borderWidth / 2, this.borderWidth / 2, this.Width - this.borderWidth, this.Height - this.borderWidth);
                Graphics g = e.Graphics;
            using (Pen pen = new Pen(this.BorderColor, this.borderWidth))
            {
                g.DrawRectangle(pen, rect);
            }
            }
        }

        /// <summary>
        /// Clicked is raised before the base MouseClick event, and an exception from either one is
        /// swallowed.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            try
            {
                OnClicked();
                base.OnMouseClick(e);
            }
            catch (Exception) { }
        }        

        #region InitializeComponent
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the picture box at the left, with the caption label above the text label to its
        /// right, on a gray 230x72 client area with no window frame.
        /// </summary>
        private void InitializeComponent()
        {
            this.Icon_pbx = new System.Windows.Forms.PictureBox();
            this.caption_lbl = new System.Windows.Forms.Label();
            this.text_lbl = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.Icon_pbx)).BeginInit();
            this.SuspendLayout();
            // 
            // Icon_pbx
            // 
            this.Icon_pbx.Location = new System.Drawing.Point(12, 12);
            this.Icon_pbx.Margin = new System.Windows.Forms.Padding(0);
            this.Icon_pbx.Name = "Icon_pbx";
            this.Icon_pbx.Size = new System.Drawing.Size(48, 48);
            this.Icon_pbx.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.Icon_pbx.TabIndex = 0;
            this.Icon_pbx.TabStop = false;
            // 
            // caption_lbl
            // 
            this.caption_lbl.AutoSize = true;
            this.caption_lbl.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.caption_lbl.Location = new System.Drawing.Point(65, 6);
            this.caption_lbl.MinimumSize = new System.Drawing.Size(150, 37);
            this.caption_lbl.Name = "caption_lbl";
            this.caption_lbl.Size = new System.Drawing.Size(150, 37);
            this.caption_lbl.TabIndex = 1;
            // 
            // text_lbl
            // 
            this.text_lbl.AutoSize = true;
            this.text_lbl.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
            this.text_lbl.Location = new System.Drawing.Point(66, 27);
            this.text_lbl.MinimumSize = new System.Drawing.Size(150, 25);
            this.text_lbl.Name = "text_lbl";
            this.text_lbl.Size = new System.Drawing.Size(150, 25);
            this.text_lbl.TabIndex = 2;
            this.text_lbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // NotificationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gray;
            this.ClientSize = new System.Drawing.Size(230, 72);
            this.Controls.Add(this.text_lbl);
            this.Controls.Add(this.Icon_pbx);
            this.Controls.Add(this.caption_lbl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "NotificationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "NotificationForm";
            this.Load += new System.EventHandler(this.NotificationForm_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.NotificationForm_Paint);
            ((System.ComponentModel.ISupportInitialize)(this.Icon_pbx)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion InitializeComponent

        private PictureBox Icon_pbx;
        private Label caption_lbl;
        private Label text_lbl;
    }
}
