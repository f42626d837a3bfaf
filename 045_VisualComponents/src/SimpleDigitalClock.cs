/*
 * A user control with two labels showing the long date and the long time. Both labels are filled
 * once from DateTime.Now when the control is constructed. On load it starts a System.Timers.Timer
 * with a 1000 ms interval. TimeInTop chooses which label sits above the other by swapping their
 * vertical positions.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Timers;
using System.Windows.Forms;

namespace VisualComponents
{
    public class SimpleDigitalClock : UserControl
    {
        public SimpleDigitalClock()
        {
            InitializeComponent();

            InitControls();
        }

        private void InitControls()
        {
            //если заранее размеры не устанавливать то при перемещении лейблов 
            //первый перемещеемый лейбл будет сдвигаться по ТВОП
            //а все последующие лейблы расширяются , что приводит к плохому смещению
            lbDate.Width = Width;
            lbTime.Width = Width;

            lbTime.TextAlign = lbDate.TextAlign = ContentAlignment.MiddleCenter;

            //устанавливаем текст
            lbDate.Text = DateTime.Now.ToLongDateString();
            lbTime.Text = DateTime.Now.ToLongTimeString();
        }

        private System.Timers.Timer updateTimer;
        /// <summary>
        /// Runs from the Load event wired in InitializeComponent. The timer has no
        /// SynchronizingObject, so Elapsed is raised on a thread-pool thread, not the UI thread.
        /// </summary>
        private void DigitalClock_Load(object sender, EventArgs e)
        {
            //каждую секунду вызываем функцию обновления
            updateTimer = new System.Timers.Timer();
            updateTimer.Elapsed += updateTimer_Elapsed;
            updateTimer.Interval = 1000;
            updateTimer.Start();
        }
        private void updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
        }

        //set в верхний лейбл или в нижний
        private bool timeInTop = false;

        [Browsable(true), RefreshProperties(RefreshProperties.Repaint), DefaultValue(false)]
        public bool TimeInTop
        {
            get { return timeInTop; }
            // Only the Y coordinates are swapped, each label keeps its X, and nothing moves when
            // the labels are already in the requested order. With the designer layout (date at Y
            // 3, time at Y 19), setting true moves time to 3 and date to 19; setting true again
            // finds 3 > 19 false and returns.
            set
            {
                timeInTop = value;
                if (!value)/*положим дату в верхний лейбл*/
                {
                    // A smaller Y means higher on screen, so a swap is needed only while the time
                    // label is above the date label.
                    if (lbTime.Location.Y < lbDate.Location.Y)
                    {
                        int tempYpos = lbTime.Location.Y;

                        lbTime.Location = new Point(lbTime.Location.X, lbDate.Location.Y);
                        lbDate.Location = new Point(lbDate.Location.X, tempYpos);
                    }
                    else return;
                }
                else/*положим время в верхний лейбл */
                {
                    if (lbTime.Location.Y > lbDate.Location.Y)
                    {
                        int tempYpos = lbTime.Location.Y;

                        lbTime.Location = new Point(lbTime.Location.X, lbDate.Location.Y);
                        lbDate.Location = new Point(lbDate.Location.X, tempYpos);
                    }
                    else return;
                }
            }
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lbDate;
        private System.Windows.Forms.Label lbTime;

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
            this.lbDate = new System.Windows.Forms.Label();
            this.lbTime = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbDate
            // 
            this.lbDate.Location = new System.Drawing.Point(4, 3);
            this.lbDate.Name = "lbDate";
            this.lbDate.Size = new System.Drawing.Size(53, 13);
            this.lbDate.TabIndex = 0;
            this.lbDate.Text = "Дата";
            this.lbDate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbTime
            // 
            this.lbTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbTime.Location = new System.Drawing.Point(4, 19);
            this.lbTime.Name = "lbTime";
            this.lbTime.Size = new System.Drawing.Size(55, 13);
            this.lbTime.TabIndex = 1;
            this.lbTime.Text = "Время";
            this.lbTime.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // DigitalClock
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbTime);
            this.Controls.Add(this.lbDate);
            this.Name = "DigitalClock";
            this.Size = new System.Drawing.Size(118, 35);
            this.Load += new System.EventHandler(this.DigitalClock_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
