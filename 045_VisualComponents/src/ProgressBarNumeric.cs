/*
 * A ProgressBar that draws itself in its own OnPaint with the system visual style: the bar
 * background, a chunk whose width follows Value, and the value as "N %" text in fontRect. fontRect
 * is recomputed when the parent or the size changes, and the constructor switches on user painting
 * so OnPaint here does the drawing.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace VisualComponents
{
    public class ProgressBarNumeric : ProgressBar
    {
        private Font font;
        private Rectangle fontRect;

        private System.ComponentModel.IContainer components;

        public ProgressBarNumeric()
            : this(null)
        {
        }

        internal System.Windows.Forms.VisualStyles.VisualStyleRenderer Bar = new System.Windows.Forms.VisualStyles.VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.ProgressBar.Bar.Normal);
        internal System.Windows.Forms.VisualStyles.VisualStyleRenderer Chunk = new System.Windows.Forms.VisualStyles.VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.ProgressBar.Chunk.Normal);

            public ProgressBarNumeric(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            if (container != null)
            {
                // Adding to the container ties the bar's lifetime to the container's.
                container.Add(this);
            }

            // SupportsTransparentBackColor is what lets OnParentChanged set Color.Transparent.
            this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);

            InitializeComponent();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            if (this.Parent != null)
            {
                this.font = Parent.Font;
            }
            // The text box is computed here and again whenever the control is resized.
            // Example: 200x20 gives (87, 3, 30, 14).
            this.fontRect = new System.Drawing.Rectangle(this.Width / 2 - 13, this.Height / 2 - 7, 30, 14);
            this.BackColor = Color.Transparent;
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.fontRect = new System.Drawing.Rectangle(this.Width / 2 - 13, this.Height / 2 - 7, 30, 14);
            this.Invalidate();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The background is redrawn only when the whole client area is being painted; partial
            // invalidations keep what is already there.
            if (e.ClipRectangle.Equals(this.ClientRectangle))
            {
                this.Bar.DrawBackground(e.Graphics, e.ClipRectangle);
            }
            // The text is drawn before and after the chunk, so it shows over the filled part as
            // well.
            this.Bar.DrawText(e.Graphics, fontRect, Value.ToString() + " %");
            this.Chunk.DrawBackground(e.Graphics, GetRect());
            this.Chunk.DrawText(e.Graphics, fontRect, Value.ToString() + " %");
        }
        private Rectangle GetRect()
        {
            // Value is used as a percentage of the inner width, Width minus a 2-pixel border on
            // each side. Width 204 and Value 50 give (200/100.0)*50 = 100 pixels, starting at (2,
            // 2).
            int width = (int)(((this.Width - 4) / 100.0) * Value);
            int height = this.Height - 4;
            return new Rectangle(2, 2,
                width, height);
        }


        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
