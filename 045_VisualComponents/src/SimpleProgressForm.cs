/*
 * A borderless progress popup that polls a caller-supplied callback on a timer. It closes itself
 * when the callback signals completion or, if a positive timeout is set, when that timeout
 * elapses. DisplayCenterParent positions and shows the form, and the Shown handler then starts two
 * System.Threading timers whose callbacks re-post themselves to the UI thread with BeginInvoke.
 * Each poll hands the callback one shared FormClosingEventArgs, whose Cancel flag starts true and
 * is cleared by the callback to end the display.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Threading.Timer;


namespace VisualComponents
{
    public class SimpleProgressForm : System.Windows.Forms.Form
    {
        private Timer ShowFormTimer;
        private Timer ProgressTimer;
        /// <summary>
        /// Created with Cancel = true and reused for every poll; once the callback clears Cancel,
        /// the next check closes the form.
        /// </summary>
        private FormClosingEventArgs args = new FormClosingEventArgs(CloseReason.None, true);

        private GetProgressValue _ProgressCallback = null;

        private string _ProgressText = "";
        private int _ProgressValue = 0;
        private int _ShowFormTimeout = 5000;
        private int _GetProgressValueInterval = 200;

        public string ProgressText
        {
            get
            {
                return _ProgressText;
            }
            set
            {
                _ProgressText = value;
                ProgressLabel.Text = value;
            }
        }
        public int ProgressValue
        {
            get 
            {
                return _ProgressValue; 
            }
            set 
            {
                // Values outside 0..100 are ignored and leave both the bar and the stored value
                // unchanged, because ProgressBar rejects values outside its default range.
                if (value >= 0 && value <= 100)
                {
                    StatusProgressBar.Value = value;
                    _ProgressValue = value;
                }
            }
        }
        public int ShowFormTimeout { get{return _ShowFormTimeout;}set{_ShowFormTimeout = value;}}
        public int GetProgressValueInterval
        {
            get
            {
                return _GetProgressValueInterval;
            }
            set
            {
                // Must stay below the current ShowFormTimeout: with 5000, a value of 200 is
                // accepted and 5000 throws. The constructor applies only its own > 0 check.
                if (value < _ShowFormTimeout)
                {
                    _GetProgressValueInterval = value;
                }
                else throw new ArgumentException("GetProgressValueInterval must be less then ShowFormTimeout value");
            }
        }

        private System.Windows.Forms.ProgressBar StatusProgressBar;
        private System.Windows.Forms.Label ProgressLabel;

        public SimpleProgressForm(int FormTimeOut, int CallGetProgressValueInterval, GetProgressValue FillProgressValueCallBack)
        {
            InitializeComponent();

            //Иконка взята из ресурсов
            Icon = OEMResources.Items.FormIcon;
           
            _ShowFormTimeout = FormTimeOut;
            // Zero or negative intervals are rejected, because System.Threading.Timer would
            // otherwise never tick or would throw.
            if (CallGetProgressValueInterval > 0)
            {
                _GetProgressValueInterval = CallGetProgressValueInterval;
            }
            else throw new ArgumentException("CallGetProgressValueInterval must be more than 0");

            if ( FillProgressValueCallBack != null )
            {
                _ProgressCallback = FillProgressValueCallBack;
            }
            else throw new ArgumentNullException("FillProgressValueCallBack can't be null");
        }

        public void RegInputValueCallBack(GetProgressValue callback)
        {
            _ProgressCallback = callback;
        }

        public void DisplayCenterParent(Control parent)
        {
            // A null parent returns without calling Show, so the form never appears.
            if (parent == null)
            {
                return;
            }
            
            StartPosition = FormStartPosition.Manual;
            
            // If the parent is smaller in either dimension, the form goes to the parent's top-left
            // corner. Otherwise it is centered: a parent at (100, 50) sized 800×600 gives (100 +
            // 485/2, 50 + 553/2) = (342, 326) with integer division.
            if (parent.Width < Width || parent.Height < Height)
            {
                Location = parent.Location;
            }
            else
            {
                Location = new Point(parent.Location.X + (parent.Width - Width) / 2, parent.Location.Y + (parent.Height - Height) / 2);
            }
          
            Show();                    
        }

        private void SimpleProgressForm_Shown(object sender, EventArgs e)
        {
            // A null callback, which RegInputValueCallBack allows, closes the form at once.
            if (_ProgressCallback == null)
            {
                Close();
                return;
            }
            // With a non-positive timeout no close timer is created, so only the callback can end
            // the display.
            if (ShowFormTimeout > 0)
            {
                ShowFormTimer = new Timer(new TimerCallback(ShowFormTimer_Elapsed), null, ShowFormTimeout, ShowFormTimeout);
            }
            
            ProgressTimer = new Timer(new TimerCallback(ProgressTimer_Elapsed), null, GetProgressValueInterval, GetProgressValueInterval);
            
            Application.DoEvents();
            
            DialogResult = DialogResult.OK;
        }

        private void ProgressTimer_Elapsed(object sender)
        {
            // Timer callbacks run on a pool thread, so the call is re-posted to the UI thread.
            // BeginInvoke throws InvalidOperationException when the window handle does not exist,
            // and that exception is swallowed.
            if (InvokeRequired)
            {
                try { BeginInvoke(new TimerCallback(ProgressTimer_Elapsed), sender); }
                catch (InvalidOperationException) { }
                return;
            }
            // A posted call can arrive after ShowFormTimer_Elapsed has already disposed the form.
            if (IsDisposed) return;
            ProgressValue = _ProgressCallback(args);
            // A cleared Cancel means finished, so the form closes at once through the same path as
            // the timeout.
            if (!args.Cancel)
            {
                ShowFormTimer_Elapsed(null);
            }
            Application.DoEvents();
        }

        private void ShowFormTimer_Elapsed(object sender)
        {   
            if (InvokeRequired)
            {
                try { BeginInvoke(new TimerCallback(ShowFormTimer_Elapsed), sender); }
                catch (InvalidOperationException) { }
                return;
            }
            if (IsDisposed) return;
            // Both timers are disposed first so no further ticks are queued while the form closes.
            if (ProgressTimer != null)
            {
                ProgressTimer.Dispose();
            }
            if (ShowFormTimer != null)
            {
                ShowFormTimer.Dispose();
            }

            Hide();
            Close();
            base.Dispose();
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private Panel panel1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.StatusProgressBar = new System.Windows.Forms.ProgressBar();
            this.ProgressLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // StatusProgressBar
            // 
            this.StatusProgressBar.Location = new System.Drawing.Point(-1, 20);
            this.StatusProgressBar.Name = "StatusProgressBar";
            this.StatusProgressBar.Size = new System.Drawing.Size(312, 23);
            this.StatusProgressBar.TabIndex = 0;
            // 
            // ProgressLabel
            // 
            this.ProgressLabel.AutoSize = true;
            this.ProgressLabel.Location = new System.Drawing.Point(2, 3);
            this.ProgressLabel.Name = "ProgressLabel";
            this.ProgressLabel.Size = new System.Drawing.Size(0, 13);
            this.ProgressLabel.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.ProgressLabel);
            this.panel1.Controls.Add(this.StatusProgressBar);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(315, 47);
            this.panel1.TabIndex = 2;
            // 
            // SimpleProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(315, 47);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SimpleProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "simpleProgress";
            this.Shown += new System.EventHandler(this.SimpleProgressForm_Shown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
        /// <summary>
        /// Returns the progress percentage and receives the shared args; setting Cancel to false
        /// closes the form.
        /// </summary>
        public delegate int GetProgressValue(FormClosingEventArgs args);

    }
}
