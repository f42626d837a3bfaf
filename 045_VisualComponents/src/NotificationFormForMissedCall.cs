/*
 * Shows a borderless, topmost popup for a missed call, with an optional picture, a caption and the
 * time of the last ring. It closes when its timer fires or when the main form's visibility
 * changes. A static CloseNotification event links the instances: each constructor first raises the
 * event, which closes every instance already subscribed, and then subscribes the new one, so a new
 * notification replaces any older open ones. The timer starts at Load, where the border is also
 * forced to one black pixel. Clicks on the form, the caption or the picture raise Clicked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VisualComponents
{
    public class NotificationFormForMissedCall : Form
    {
        public event EventHandler Clicked = null;
        private void OnClicked()
        {
            if (Clicked != null)
                Clicked(this, EventArgs.Empty);
        }

        public const int defaultTimeout = 15000; //15 seconds

        private int Timeout;
        private Form mainForm;

        private Timer closeTimer = new Timer();
        private bool hasBorder;

        private int borderWidth = 4;

        private Color borderColor = Color.FromArgb(81, 81, 81);

        /// <summary>
        /// mainform is dereferenced without a check, so it must not be null.
        /// </summary>
        public NotificationFormForMissedCall(DateTime missedRings,
            Form mainform,
            Image img = null,
            string caption = "",
            int timeout = defaultTimeout)
        {
            InitializeComponent();
            // Must run before the subscription on the next line; in the other order the new form
            // would receive its own close request and shut at once.
            CloseOldNotification();
            CloseNotification += (o, e) => { close(null, null); };
            Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - this.Width, Screen.PrimaryScreen.WorkingArea.Height - this.Height);
            mainForm = mainform;
            mainForm.VisibleChanged += new EventHandler(close);
            Picture = img;
            caption_lbl.Text = caption;
            // Joins the LastRingTime message, the two-digit day and month separated by a dot, the
            // At message and the 24-hour hours and minutes, with two spaces between each part.
            lastRing_time.Text = Messages.LastRingTime + "  " + missedRings.ToString("dd.MM") + "  " + Messages.At + "  " + missedRings.ToString("HH:mm");
            Timeout = timeout;
        }

        /// <summary>
        /// Static backing delegate shared by all instances; the explicit accessors add handlers to
        /// it and remove them from it.
        /// </summary>
        private static EventHandler _CloseNotification;
        public static event EventHandler CloseNotification
        {
            add { _CloseNotification += value; }
            remove { _CloseNotification -= value; }
        }

        /// <summary>
        /// Raises the event with a null sender, and each subscribed handler calls close on its own
        /// form; nothing happens when no handler is subscribed.
        /// </summary>
        public static void CloseOldNotification()
        {
            if (_CloseNotification != null)
                _CloseNotification(null, EventArgs.Empty);
        }

        private void NotificationFormForMissedCall_Load(object sender, EventArgs e)
        {
            this.ShowInTaskbar = false;
            this.ShowIcon = false;
            this.TopMost = true;
            this.TopLevel = true;

            // The countdown starts at Load, as in NotificationForm.
            closeTimer.Tick += new EventHandler(close);
            closeTimer.Interval = Timeout;
            closeTimer.Start();

            // These assignments run at Load, so they override any HasBorder, BorderWidth or
            // BorderColor value set between construction and showing.
            this.hasBorder = true;

            this.borderWidth = 1;
            this.borderColor = Color.Black;

            // The last-ring label is not forwarded, so a click on it does not raise Clicked.
            caption_lbl.MouseClick += new MouseEventHandler((o, ev) => { this.OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)); });
            Icon_pbx.MouseClick += new MouseEventHandler((o, ev) => { this.OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0)); });
        }

        /// <summary>
        /// Reached from the timer, from the main form's VisibleChanged and from CloseNotification.
        /// It stops and disposes the timer before it closes and disposes the form.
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
            // With the width of 1 set at Load, the half-width offset is 0 by integer division, so
            // the rectangle is (0, 0, Width - 1, Height - 1) and the stroke runs along the
            // outermost pixels.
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
        /// Clicked is raised before the base MouseClick event; an exception from either one is
        /// discarded.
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
        /// Places the picture box at the left, with the caption above the last-ring label to its
        /// right, on a gray 275x89 client area with no window frame; the caption can grow to at
        /// most 180 pixels wide.
        /// </summary>
        private void InitializeComponent()
        {
            this.Icon_pbx = new System.Windows.Forms.PictureBox();
            this.caption_lbl = new System.Windows.Forms.Label();
            this.lastRing_time = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.Icon_pbx)).BeginInit();
            this.SuspendLayout();
            // 
            // Icon_pbx
            // 
            this.Icon_pbx.Location = new System.Drawing.Point(12, 20);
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
            this.caption_lbl.Location = new System.Drawing.Point(66, 9);
            this.caption_lbl.MaximumSize = new System.Drawing.Size(180, 0);
            this.caption_lbl.MinimumSize = new System.Drawing.Size(150, 37);
            this.caption_lbl.Name = "caption_lbl";
            this.caption_lbl.Size = new System.Drawing.Size(150, 37);
            this.caption_lbl.TabIndex = 1;
            // 
            // lastRing_time
            // 
            this.lastRing_time.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.lastRing_time.ForeColor = System.Drawing.Color.Black;
            this.lastRing_time.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lastRing_time.Location = new System.Drawing.Point(67, 50);
            this.lastRing_time.Name = "lastRing_time";
            this.lastRing_time.Size = new System.Drawing.Size(202, 30);
            this.lastRing_time.TabIndex = 11;
            this.lastRing_time.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // NotificationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gray;
            this.ClientSize = new System.Drawing.Size(275, 89);
            this.Controls.Add(this.lastRing_time);
            this.Controls.Add(this.Icon_pbx);
            this.Controls.Add(this.caption_lbl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "NotificationFormForMissedCall";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "NotificationForm";
            this.Load += new System.EventHandler(this.NotificationFormForMissedCall_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.NotificationForm_Paint);
            ((System.ComponentModel.ISupportInitialize)(this.Icon_pbx)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion InitializeComponent

        private PictureBox Icon_pbx;
        private Label caption_lbl;
        private Label lastRing_time;
    }
}
