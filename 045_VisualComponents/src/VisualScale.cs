/*
 * Implements a horizontal slider: a thumb picture (pbFinger) moves along a label that acts as the
 * scale (lblScale), and Value is the thumb centre's position mapped onto the Minimum..Maximum
 * range. Pressing the thumb, or pressing the panel and moving the mouse, starts a Windows Forms
 * drag-and-drop of the thumb. The panel's drag handlers confine the cursor to the scale, move the
 * thumb, show the current value in lblMessage and raise FingerPositionChanged. A click on the
 * panel jumps the thumb there instead. The Value setter moves the thumb programmatically,
 * marshalling onto the UI thread when needed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using VisualComponents.Properties;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VisualComponents
{
    public class VisualScale : UserControl
    {

        /// <summary>
        /// Handlers receive the scale and its current Value.
        /// </summary>
        public delegate void FingerPositionChangedDelegate(object scale, double value);
        private delegate void SetFingerPositionDelegate(object left);

        /// <summary>
        /// Assigned only in VisualScale_Load; the Value setter calls it through Invoke when set
        /// from another thread.
        /// </summary>
        private SetFingerPositionDelegate setFingerPosition;

        /// <summary>
        /// Range defaults to 0..100; the Minimum and Maximum setters keep minimum below maximum.
        /// </summary>
        protected double minimum;
        protected double maximum = 100;

        protected bool showToolTip = true;
        protected bool showValueWhileMove = true;
       

        /// <summary>
        /// Last screen point handled in DragOver; repeated events at the same point are skipped.
        /// </summary>
        private Point prevMousePoint = new Point();

        /// <summary>
        /// Non-null while pbFinger is being dragged over the panel: set in panel_DragEnter and
        /// cleared in panel_DragDrop.
        /// </summary>
        private PictureBox movedFinger;
        /// <summary>
        /// Cursor clip in effect before the drag, restored on drop or leave.
        /// </summary>
        private Rectangle cursorClip;

        /// <summary>
        /// Backing delegate for FingerPositionChanged.
        /// </summary>
        private FingerPositionChangedDelegate fingerPositionChangedHandlers = null;

        private IContainer components;
        private Label lblScale;
        private ToolTip toolTip;
        private Label lblMessage;
        private Panel panel;
        private PictureBox pbFinger;

        public VisualScale()
        {
            InitializeComponent();

            if (this.DesignMode)
                OnResize(EventArgs.Empty);

            SetFingerToStart();
        }


        private void VisualScale_Load(object sender, EventArgs e)
        {
            // lblMessage is moved from the panel to the parent so it can appear 2 pixels below
            // this control, outside its bounds. Without a parent it is only removed from the
            // panel.
            panel.Controls.Remove ( this.lblMessage );
            if (this.Parent != null )
            {
                this.Parent.Controls.Add(this.lblMessage);
                this.lblMessage.Top = this.Bottom + 2;
            }

            this.setFingerPosition = new SetFingerPositionDelegate(SetFingerPosition);
        }

        /// <summary>
        /// After OnResize the scale starts half a thumb width right of this point, so the thumb's
        /// centre sits on the scale's left end, which maps to Minimum.
        /// </summary>
        private void SetFingerToStart()
        {  
            pbFinger.Left = panel.DisplayRectangle.Left;          
        }

        private void SetFingerPosition(object left)
        {
            this.pbFinger.Left = (int)left;
        }


        public event FingerPositionChangedDelegate FingerPositionChanged
        {
            // The add accessor removes the handler before adding it, so the same delegate is never
            // subscribed twice. Synchronized makes both accessors lock on the instance.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                fingerPositionChangedHandlers -= value;
                fingerPositionChangedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                fingerPositionChangedHandlers -= value;
            }
        }

        /// <summary>
        /// The scale is inset by half the thumb width on the left and is narrower than the panel by
        /// one thumb width, so the thumb centre can reach both ends. Example: display width 86 and
        /// thumb 10 give a scale from 5 to 81, width 76. The scale is 7 pixels shorter at top and
        /// bottom, while the thumb spans the full height.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            lblScale.Left = panel.DisplayRectangle.Left + pbFinger.Width / 2;
            lblScale.Width = panel.DisplayRectangle.Width - pbFinger.Width;

            lblScale.Top = panel.DisplayRectangle.Top + 7;
            lblScale.Height = panel.DisplayRectangle.Height - 14;


            pbFinger.Top = panel.DisplayRectangle.Top;
            pbFinger.Height = panel.DisplayRectangle.Height;

            this.lblMessage.Top = this.Bottom + 2;
        }


        [Category("Appearance"),
         RefreshProperties(RefreshProperties.Repaint),
         Browsable(true),
         Description("Основной цвет шкалы")]
        public Color ScaleForeColor
        {
            get
            {
                return lblScale.ForeColor;
            }
            set
            {
                lblScale.ForeColor = value;
            }
        }

        [Category("Appearance"),
         RefreshProperties(RefreshProperties.Repaint),
         Browsable(true),
         Description("Фоновый цвет шкалы")]
        public Color ScaleBackColor
        {
            get
            {
                return lblScale.BackColor;
            }
            set
            {
                lblScale.BackColor = value;
            }
        }

        [Browsable(true),
         RefreshProperties(RefreshProperties.Repaint),
         Category("Appearance"),
         Description("Максимальное значение")]
        public double Maximum
        {
            get
            {
                return maximum;
            }
            set
            {
                maximum = value;                
                // Pulls minimum below a smaller new maximum; for example, minimum 50 and a new
                // maximum of 20 give a minimum of 19.
                if (minimum > maximum) minimum = maximum - 1;
            }
        }

        [Browsable(true),
         RefreshProperties(RefreshProperties.Repaint),
         Category("Appearance"),
         Description("Минимальное значение")]
        public double Minimum
        {
            get
            {
                return minimum;
            }
            set
            {
                minimum = value;
                // Mirror of Maximum: a new minimum of 150 over a maximum of 100 makes the maximum
                // 151.
                if (maximum < minimum) maximum = minimum + 1;
            }
        }

        [Browsable(true),
         RefreshProperties(RefreshProperties.Repaint),
         Category("Appearance"),
         Description("Показывать значения")]
        public bool ShowToolTip
        {
            get
            {
                return showToolTip;
            }
            set
            {
                showToolTip = value;
            }
        }

        [Browsable(true),
         RefreshProperties(RefreshProperties.Repaint),
         Category("Appearance"),
         Description("Показывать значения при перемещении")]
        public bool ShowValueWhileMove
        {
            get
            {
                return showValueWhileMove;
            }
            set
            {
                showValueWhileMove = value;
            }
        }

        [Browsable(true),
         RefreshProperties(RefreshProperties.Repaint),
         Category("Appearance"),
         Description("Граница самой шкалы")]
        public BorderStyle ScaleBorderStyle
        {
            get
            {
                return lblScale.BorderStyle;
            }
            set
            {
                lblScale.BorderStyle = value;
            }
        }

        public virtual double Value
        {
            get
            {
                // A zero-width scale returns 0 rather than dividing by zero.
                if (this.lblScale.Width > 0)
                {
                    lock (this.pbFinger)
                    {
                        // Example: range 0..100, scale Left 5 and Width 76, thumb Left 38 and
                        // Width 10. The centre is 43, and (43-5)*100/76 gives 50.
                        return minimum + (pbFinger.Left + pbFinger.Width / 2 - lblScale.Left) * (maximum - minimum) / lblScale.Width;
                    }
                }
                return 0;
            }
            set
            {
                // Out-of-range values are ignored, not clamped.
                if (value < minimum || value > maximum) return;

                // Inverse of the getter, truncated to int; with the example above, a value of 50
                // gives 5-5+76*50/100 = 38.
                int left = (int)(this.lblScale.Left - pbFinger.Width / 2 + lblScale.Width*(value-minimum)/(maximum-minimum));
                if (left != pbFinger.Left)
                {
                    lock (pbFinger)
                    {
                        if (this.InvokeRequired)
                            this.Invoke(this.setFingerPosition, new object[] { left });
                        else
                            this.SetFingerPosition(left);
                    }
                }
            }
        }

        /// <summary>
        /// With the left button, DoDragDrop does not return until the drag ends; meanwhile the
        /// panel's drag handlers move the thumb. If the result is not Move, the thumb returns to
        /// its previous location; otherwise the panel's tooltip is updated to the new value.
        /// </summary>
        private void pbFinger_MouseDown(object sender, MouseEventArgs e)
        {
            if (false == pbFinger.Visible) return;
            
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                if (pbFinger.Image != Resources.SliderPressed)
                {
                    this.pbFinger.Image = Resources.SliderPressed;
                }

                Point prevLocation = pbFinger.Location;
                // The value label is shown only for the duration of the drag and hidden again once
                // DoDragDrop returns.
                this.lblMessage.Visible = ShowValueWhileMove;
                if (pbFinger.DoDragDrop(pbFinger, DragDropEffects.Move) != DragDropEffects.Move)
                    pbFinger.Location = prevLocation;
                else if (ShowToolTip)
                {
                    if (toolTip.GetToolTip(this) != this.Value.ToString())
                        toolTip.SetToolTip(panel, this.Value.ToString());
                }

                lblMessage.Visible = false;
            }
            else if (ShowToolTip)
            {
                if (toolTip.GetToolTip(this) != this.Value.ToString())
                    toolTip.SetToolTip(panel, this.Value.ToString());
            }
        }

        private void pbFinger_MouseEnter(object sender, EventArgs e)
        {
            if (pbFinger.Image != Resources.SliderMouseOver)
                this.pbFinger.Image = Resources.SliderMouseOver;
        }

        private void pbFinger_MouseLeave(object sender, EventArgs e)
        {
            if (Control.MouseButtons != MouseButtons.Left)
                if (pbFinger.Image != Resources.SliderMouseOver)
                    this.pbFinger.Image = Resources.SliderMouseOver;
        }

        /// <summary>
        /// Restores the normal image when the button is released over the thumb.
        /// </summary>
        private void pbFinger_MouseUp(object sender, MouseEventArgs e)
        {
            if (pbFinger.Image != Resources.SliderNormal)
                this.pbFinger.Image = Resources.SliderNormal;
        }

        /// <summary>
        /// Accepts only this control's own thumb. The cursor is then clipped to a 1-pixel-high
        /// strip along the scale's bottom edge, as wide as the scale, so the pointer moves only
        /// horizontally within the range.
        /// </summary>
        private void panel_DragEnter(object sender, DragEventArgs e)
        {
            PictureBox draggedFinger = e.Data.GetData(typeof(PictureBox)) as PictureBox;
            if (draggedFinger != null)
            {
                if ((e.Data.GetData(typeof(PictureBox)) as PictureBox) == pbFinger)
                {
                    movedFinger = draggedFinger;
                    ((Panel)sender).Controls.Add(movedFinger);
                    movedFinger.BringToFront();

                    cursorClip = Cursor.Clip;
                    Cursor.Clip = lblScale.RectangleToScreen(new Rectangle(lblScale.ClientRectangle.Left, lblScale.ClientRectangle.Bottom, lblScale.ClientRectangle.Width, 1));
                }
            }
        }

        private void panel_DragOver(object sender, DragEventArgs e)
        {
            // Drags that do not allow exactly Move are left untouched.
            if (e.AllowedEffect != DragDropEffects.Move) return;
            if (false == e.Data.GetDataPresent(typeof(PictureBox)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }           
            
            if (movedFinger != null)
            {
                if (e.X == prevMousePoint.X && e.Y == prevMousePoint.Y)
                    return;

                prevMousePoint = new Point(e.X, e.Y);                                

                Panel panel = (Panel)sender;
                // e.X and e.Y are screen coordinates, so they are converted to panel coordinates
                // before comparing with the scale.
                Point p = panel.PointToClient(new Point(e.X, e.Y));

                // A pointer outside the scale's horizontal span does not move the thumb and shows
                // no drop effect.
                if (p.X < lblScale.Left || p.X > lblScale.Right)
                {
                    e.Effect = DragDropEffects.None;
                }
                else
                {
                    // Centres the thumb on the pointer, so Value follows the pointer position on
                    // the scale.
                    movedFinger.Left = p.X - movedFinger.Width / 2;

                    this.lblMessage.Text = this.Value.ToString();

                    if (this.Parent != null)
                        p = this.Parent.PointToClient(new Point(e.X, e.Y));
                    // The message goes 15 pixels right of the pointer in parent coordinates. If
                    // that would pass this control's display right edge, it is aligned 2 pixels
                    // inside the control's right edge instead.
                    this.lblMessage.Left = p.X + 15 + this.lblMessage.Width <= this.DisplayRectangle.Right ? p.X + 15 : this.Right - this.lblMessage.Width - 2;                                            

                    // Subscribers are notified on every accepted move during the drag, not only at
                    // the drop.
                    OnFingerPositionChanged();

                    e.Effect = DragDropEffects.Move;
                }
                // Processes pending messages so the thumb and label repaint while the drag loop
                // runs.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Ends a drag: clears movedFinger, restores the saved cursor clip and raises MouseUp on
        /// this control. It then picks the hover image if the event point lies inside the thumb,
        /// and the normal image otherwise.
        /// </summary>
        private void panel_DragDrop(object sender, DragEventArgs e)
        {
            if (movedFinger != null)
            {
                movedFinger = null;
            }            
            
            Cursor.Clip = cursorClip;           

            this.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            if (pbFinger.RectangleToScreen(pbFinger.ClientRectangle).Contains(panel.PointToScreen(new Point(e.X, e.Y))))
            {
                if (pbFinger.Image != Resources.SliderMouseOver)
                {
                    pbFinger.Image = Resources.SliderMouseOver;
                }
            }
            else
                pbFinger.Image = Resources.SliderNormal;
        }

        /// <summary>
        /// Leaving the panel mid-drag runs the same cleanup as a drop, using empty event data at
        /// point 0,0.
        /// </summary>
        private void panel_DragLeave(object sender, EventArgs e)        
        {
            // реализация для корректного отображения шкалы при выходе за пределы 
            panel_DragDrop(sender, new DragEventArgs(null, 0, 0, 0, DragDropEffects.None, DragDropEffects.None));                                    
        }

        /// <summary>
        /// Handles a click on the panel. The value label's text and position are updated here, but
        /// its visibility is not changed.
        /// </summary>
        private void panel_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                if (panel.DisplayRectangle.Contains(e.Location))
                {
                    // A click jumps the thumb's centre to the click position, kept within the scale.
                    pbFinger.Left = Math.Max(lblScale.Left, Math.Min(lblScale.Right, e.X)) - pbFinger.Width / 2;
                    this.lblMessage.Text = this.Value.ToString();

                    Point p = e.Location;
                    if (this.Parent != null)
                        p = this.Parent.PointToClient(new Point(e.X, e.Y));
                    this.lblMessage.Left = p.X + 15 + this.lblMessage.Width <= this.DisplayRectangle.Right ? p.X + 15 : this.Right - this.lblMessage.Width - 2;                    
                    
                    OnFingerPositionChanged();
                }
            }
        }

        /// <summary>
        /// Moving with the left button held starts a thumb drag even when the press began on the
        /// panel rather than on the thumb.
        /// </summary>
        private void panel_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                pbFinger.Focus();
                
                pbFinger.DoDragDrop(pbFinger, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Exceptions from handlers are caught and published through ExceptionManager, so a failing
        /// subscriber does not break the drag. Handlers after the failing one in the invocation
        /// list are not called.
        /// </summary>
        private void OnFingerPositionChanged()
        {
            if (fingerPositionChangedHandlers != null)
            {
                try
                {
                    fingerPositionChangedHandlers(this, this.Value);
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                }
            }
        }



        private void VisualScale_EnabledChanged(object sender, EventArgs e)
        {
            if (this.Enabled)
                this.pbFinger.Image = Resources.SliderNormal;
            else
                this.pbFinger.Image = Resources.SliderNormal;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// pbFinger is added to the panel first, so it has the lowest index and sits above the
        /// scale label in the z-order.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblScale = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.lblMessage = new System.Windows.Forms.Label();
            this.panel = new System.Windows.Forms.Panel();
            this.pbFinger = new System.Windows.Forms.PictureBox();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbFinger)).BeginInit();
            this.SuspendLayout();
            // 
            // lblScale
            // 
            this.lblScale.AllowDrop = true;
            this.lblScale.BackColor = System.Drawing.Color.Red;
            this.lblScale.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblScale.Enabled = false;
            this.lblScale.Location = new System.Drawing.Point(3, 9);
            this.lblScale.Name = "lblScale";
            this.lblScale.Size = new System.Drawing.Size(37, 17);
            this.lblScale.TabIndex = 0;
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.BackColor = System.Drawing.SystemColors.Info;
            this.lblMessage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblMessage.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblMessage.Location = new System.Drawing.Point(6, 26);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(67, 15);
            this.lblMessage.TabIndex = 2;
            this.lblMessage.Text = "Сообщение";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblMessage.Visible = false;
            // 
            // panel
            // 
            this.panel.AllowDrop = true;
            this.panel.Controls.Add(this.pbFinger);
            this.panel.Controls.Add(this.lblMessage);
            this.panel.Controls.Add(this.lblScale);
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(86, 53);
            this.panel.TabIndex = 4;
            this.panel.DragDrop += new System.Windows.Forms.DragEventHandler(this.panel_DragDrop);
            this.panel.DragEnter += new System.Windows.Forms.DragEventHandler(this.panel_DragEnter);
            this.panel.DragOver += new System.Windows.Forms.DragEventHandler(this.panel_DragOver);
            this.panel.DragLeave += new System.EventHandler(this.panel_DragLeave);
            this.panel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel_MouseDown);
            this.panel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel_MouseMove);
            // 
            // pbFinger
            // 
            this.pbFinger.Image = Resources.SliderNormal;
            this.pbFinger.InitialImage = null;
            this.pbFinger.Location = new System.Drawing.Point(3, 0);
            this.pbFinger.Name = "pbFinger";
            this.pbFinger.Size = new System.Drawing.Size(10, 35);
            this.pbFinger.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbFinger.TabIndex = 3;
            this.pbFinger.TabStop = false;
            this.pbFinger.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbFinger_MouseDown);
            this.pbFinger.MouseEnter += new System.EventHandler(this.pbFinger_MouseEnter);
            this.pbFinger.MouseLeave += new System.EventHandler(this.pbFinger_MouseLeave);
            this.pbFinger.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbFinger_MouseUp);
            // 
            // VisualScale
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel);
            this.Name = "VisualScale";
            this.Size = new System.Drawing.Size(86, 53);
            this.Load += new System.EventHandler(this.VisualScale_Load);
            this.EnabledChanged += new System.EventHandler(this.VisualScale_EnabledChanged);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbFinger)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
