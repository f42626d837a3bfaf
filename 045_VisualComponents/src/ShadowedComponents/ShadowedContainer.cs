/*
 * Hosts a single child control inset by ShadowSize and, while that child has focus, paints a
 * rounded border in ShadowColor in the margin around it. Sizes are kept in step both ways:
 * resizing the container stretches the child, and a child that resizes itself makes the container
 * follow. Border shapes are recomputed on every size or ShadowSize change and drawn only in
 * OnPaint.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System;

namespace VisualComponents.ShadowedComponents
{
    [ToolboxItem(false)]
    public class ShadowedContainer : UserControl
    {
        #region Fields
        /// <summary>
        /// Set while the container sizes the child, so the child's resulting SizeChanged does not
        /// resize the container again and start a loop.
        /// </summary>
        private bool isManualResizing = false;
        private bool isControlFocused = false;
        private Size shadowSize = new Size(2, 2);
        /// <summary>
        /// The most recently added child; only it is positioned and kept in size, though earlier
        /// children keep their event handlers.
        /// </summary>
        private Control ItemControl;
        private Color shadowColor = Color.Gold;

        private Brush shadowBrush;
        private Rectangle[] borderRects;
        private Rectangle topLeftPie;
        private Rectangle topRightPie;
        private Rectangle bottomLeftPie;
        private Rectangle bottomRightPie;
        private IContainer components;
        #endregion

        #region Properties
        public Size ShadowSize
        {
            get
            {
                return shadowSize;
            }
            set
            {
                shadowSize = value;
                SetRectangles();
            }
        }

        [DefaultValue(typeof(Color), "Gold")]
        public Color ShadowColor
        {
            get
            {
                return shadowColor;
            }
            set
            {
                shadowColor = value;
                shadowBrush = new SolidBrush(shadowColor);
            }
        }
        #endregion

        #region ctor
        public ShadowedContainer()
        {
            InitializeComponent();
            this.SetStyle(ControlStyles.UserPaint, true);
            this.BackColor = Color.Transparent;
            shadowBrush = new SolidBrush(shadowColor);
        }

        #endregion


        #region user code
        /// <summary>
        /// The new child is placed at the shadow offset, (2, 2) by default, and stretched to fill
        /// the rest.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            ItemControl = e.Control;
            ItemControl.Location = new Point(ShadowSize.Width, ShadowSize.Height);
            ChangeControlSize(ItemControl);
            ItemControl.GotFocus += new EventHandler(Control_GotFocus);
            ItemControl.LostFocus += new EventHandler(Control_LostFocus);
            ItemControl.SizeChanged += new EventHandler(ItemControl_SizeChanged);
        }

        void ItemControl_SizeChanged(object sender, EventArgs e)
        {
            if (!isManualResizing)
            {
                ThisResize();
            }
        }


        /// <summary>
        /// The child size is the container less the margin on both sides: a 155×24 container with a
        /// 2×2 shadow gives a 151×20 child. AutoSize is turned off so the child keeps that size.
        /// </summary>
        private void ChangeControlSize(Control control)
        {
            isManualResizing = true;
            control.AutoSize = false;
            control.Height = this.Height - 2 * ShadowSize.Height;
            control.Width = this.Width - 2 * ShadowSize.Width;
            isManualResizing = false;
        }

        protected void Control_LostFocus(object sender, EventArgs e)
        {
            isControlFocused = false;
            this.Invalidate();
        }

        protected void Control_GotFocus(object sender, EventArgs e)
        {
            isControlFocused = true;
            this.Invalidate();
        }


        /// <summary>
        /// Works the reverse of ChangeControlSize: a child grown to 200 pixels wide makes the
        /// container 204 wide. Each dimension is set only when it differs.
        /// </summary>
        private void ThisResize()
        {
            if (this.Width != ItemControl.Width + 2 * ShadowSize.Width)
                this.Width = ItemControl.Width + 2 * ShadowSize.Width;
            if (this.Height != ItemControl.Height + 2 * ShadowSize.Height)
                this.Height = ItemControl.Height + 2 * ShadowSize.Height;

        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (ItemControl != null)
            {
                ChangeControlSize(ItemControl);
            }
            SetRectangles();
        }

        /// <summary>
        /// Two bands form a cross over the margin, one full width and inset vertically, one full
        /// height and inset horizontally, and four ellipses round the corners. For 155×24 and 2×2,
        /// the bands are (0,2,155,20) and (2,0,151,24), and the ellipses are 4×4 at (0,0), (150,0),
        /// (0,19) and (150,19).
        /// </summary>
        private void SetRectangles()
        {
            Size verticalBorderSize = new Size(this.Width, this.Height - 2 * ShadowSize.Height);
            Rectangle verticalBorder = new Rectangle(new Point(0, ShadowSize.Height), verticalBorderSize);
            Size horizontalBorderSize = new Size(this.Width - 2 * ShadowSize.Width, this.Height);
            Rectangle horizontalBorder = new Rectangle(new Point(ShadowSize.Width, 0), horizontalBorderSize);
            borderRects = new Rectangle[] { verticalBorder, horizontalBorder };
            Size pieSize = new Size(2 * ShadowSize.Width, 2 * ShadowSize.Height);
            topLeftPie = new Rectangle(new Point(0, 0), pieSize);
            topRightPie = new Rectangle(new Point(this.Width - 2 * ShadowSize.Width - 1, 0), pieSize);
            bottomLeftPie = new Rectangle(new Point(0, this.Height - 2 * ShadowSize.Height - 1), pieSize);
            bottomRightPie = new Rectangle(new Point(this.Width - 2 * ShadowSize.Width - 1, this.Height - 2 * ShadowSize.Height - 1), pieSize);
        }

        private void DrawShadow(Graphics g)
        {
            g.FillRectangles(shadowBrush, borderRects);
            g.FillEllipse(shadowBrush, topLeftPie);
            g.FillEllipse(shadowBrush, topRightPie);
            g.FillEllipse(shadowBrush, bottomLeftPie);
            g.FillEllipse(shadowBrush, bottomRightPie);
        }
		#endregion
        
        #region Events invokers
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }

        /// <summary>
        /// The border is drawn only while the child has focus; the focus handlers invalidate so the
        /// border appears and disappears.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (isControlFocused == true)
                DrawShadow(e.Graphics);

        }
        #endregion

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
            // ShadowedContainer
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "ShadowedContainer";
            this.Size = new System.Drawing.Size(281, 32);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
