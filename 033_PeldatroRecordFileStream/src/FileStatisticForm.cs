/*
 * Fills a modal dialog with statistics about a recorded frame stream. The format labels, times and
 * duration come from the FrameStream's properties. One pass over GetFrameStatistic() adds a grid
 * row per frame and tallies audio streams and frame counts. The rows are then sorted by their time
 * text with FramesListComparer, and only after that are they given sequence numbers.
 * InitializeComponent builds the layout, and btnExit closes the dialog.
 */
using System;
using Peldatro.CameraStream;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace Peldatro.RecordFileStream
{
    public class FileStatisticForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Released in Dispose when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button btnExit;
        private Label label1;
        private Label lbFileName;
        private Label lblFirstFrameTime;
        private Label label3;
        private Label lblLastFrameTime;
        private Label label5;
        private Label lblDuration;
        private Label label7;

        private Label label2;
        private Label lblVideoframesTotalCount;
        private Label label6;
        private Label lblIntraframesTotalCount;
        private Label label9;
        private Label lblGOPGroupSize;
        private Label label11;
        private Label lblAudioframesTotal;
        private Label label13;
        private Label lblAudioStreamesTotal;
        private Label label8;
        private DataGridView dgvFrames;
        private DataGridViewTextBoxColumn ccolSerNum;
        private DataGridViewTextBoxColumn ccolSerNumInStream;
        private DataGridViewTextBoxColumn ccolType;
        /// <summary>
        /// Fourth grid column (index 3). FramesListComparer is built with 3, so reordering the
        /// columns in InitializeComponent means changing that index too.
        /// </summary>
        private DataGridViewTextBoxColumn ccolTime;
        private DataGridViewTextBoxColumn ccolPosition;
        private DataGridViewTextBoxColumn ccolSize;
        private DataGridViewTextBoxColumn ccolStreamId;
        private GroupBox gpFrameStatistic;
        private GroupBox gbFormat;
        private Label lbAudioFormat;
        private Label label14;
        private Label lbVideoFormat;
        private Label label10;


        public FileStatisticForm()
        {
            InitializeComponent();

            // Set after InitializeComponent, so this icon replaces any icon applied from
            // resources.
            this.Icon = OEMResources.Items.FormIcon;
        }

        /// <summary>
        /// Rows are appended without clearing the grid, so a second call on the same instance adds
        /// a second set of rows.
        /// </summary>
        public DialogResult ShowDialog(FrameStream frameStream)
        {
            this.lbFileName.Text = frameStream.FileName;

            // For FrameStreamMP6 the native format is appended in parentheses after the generic
            // one.
            this.lbVideoFormat.Text = string.Format("{0} ({1}x{2}, {3} fps)", frameStream.VideoFormat.ToString() + (frameStream is FrameStreamMP6 ? " (" + ((FrameStreamMP6)frameStream).NativeVideoFormat.ToString() + ")" : ""),
                                                                              frameStream.Resolution.Width,
                                                                              frameStream.Resolution.Height,
                                                                              frameStream.VideoFrameRate);
            // A null WaveFormat shows as 0 Hz and 0 ch instead of throwing.
            this.lbAudioFormat.Text = String.Format("{0} ({1} Hz, {2} ch)", frameStream.AudioFormat.ToString() + (frameStream is FrameStreamMP6 ? " (" + ((FrameStreamMP6)frameStream).NativeAudioFormat.ToString() + ")" : ""),
                                                                            (frameStream.WaveFormat != null ? frameStream.WaveFormat.nSamplesPerSec : 0),
                                                                            (frameStream.WaveFormat != null ? frameStream.WaveFormat.nChannels : 0));
            this.lblFirstFrameTime.Text = frameStream.FirstFrameTime.ToString("dd.MM.yyyy HH:mm:ss.fff");
            this.lblLastFrameTime.Text = frameStream.LastFrameTime.ToString("dd.MM.yyyy HH:mm:ss.fff");
            // Duration is divided by 1000 and truncated to whole seconds. For example, 3723999
            // gives time 3723, so hours is 1, minutes is 62 % 60 = 2, seconds is 3, and the label
            // reads "01:02:03".
            int time = (int)(((double)(frameStream.Duration)) / 1000);
            int hours = time / 3600;
            int minutes = (time / 60) % 60;
            int seconds = time % 60;
            this.lblDuration.Text = hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2");

            int AudioframesTotal = 0;
            int VideoframesTotalCount = 0;
            // Maps each audio streamId to the running count of frames seen in that stream; the
            // number of keys is the count of distinct audio streams.
            Dictionary<short, int> AudioStreams = new Dictionary<short, int>();

            List<FrameStatisticItem> framesStat = frameStream.GetFrameStatistic();
            if (framesStat != null)
            {
                foreach (FrameStatisticItem statItem in framesStat)
                {
                    // Creates the key on the first audio frame of a stream, so the indexer read
                    // below cannot throw.
                    if (statItem.type == FrameType.AudioFrame && !AudioStreams.ContainsKey(statItem.streamId))
                        AudioStreams[statItem.streamId] = 0;

                    // The column values follow the grid's column order. Column 1 gets the counter
                    // value before this frame is counted, so the first frame of each audio stream
                    // shows 0. Column 0 is left empty until after the sort.
                    this.dgvFrames.Rows.Add("",
                                            statItem.type == FrameType.AudioFrame ? AudioStreams[statItem.streamId] : AudioframesTotal,
                                            statItem.type.ToString(),
                                            statItem.frameTime.ToString("dd.MM.yyyy HH:mm:ss.fff"),
                                            statItem.streamPosition,
                                            statItem.size,
                                            statItem.streamId);

                    // Audio frames increment VideoframesTotalCount, which later fills
                    // lblAudioframesTotal. The three video types increment AudioframesTotal, which
                    // feeds column 1 of non-audio rows. Any other type changes no counter.
                    switch (statItem.type)
                    {
                        case FrameType.AudioFrame:
                            VideoframesTotalCount++;
                            AudioStreams[statItem.streamId]++;
                            break;
                        case FrameType.VideoIntraframe:
                        case FrameType.MjpegFrame:
                        case FrameType.VideoDeltaframe:
                            AudioframesTotal++;
                            break;
                    }
                }

                //отсортируем по времени
                dgvFrames.Sort(new FramesListComparer(3));

                // Numbering runs after the sort, so the zero-based numbers follow time order
                // rather than read order.
                int i = 0;
                foreach (DataGridViewRow row in dgvFrames.Rows)
                {
                    row.Cells[this.ccolSerNum.Name].Value = i++;
                }
            }

            // These totals come from the stream's own properties, not from the loop above.
            lblVideoframesTotalCount.Text = frameStream.VideoFramesTotalCount.ToString();
            lblIntraframesTotalCount.Text = frameStream.IntraFramesTotalCount.ToString();
            lblAudioframesTotal.Text = VideoframesTotalCount.ToString();
            lblGOPGroupSize.Text = frameStream.GopGroupSize.ToString();
            lblAudioStreamesTotal.Text = AudioStreams.Count.ToString();

            return base.ShowDialog();
        }

        //внутренний класс для сравнения dataGridView строк
        class FramesListComparer : IComparer
        {
            /// <summary>
            /// The parameterless constructor leaves this at 0, the number column.
            /// </summary>
            int col = 0;
            public FramesListComparer() { }

            /// <summary>
            /// column is a cell index into each DataGridViewRow.
            /// </summary>
            public FramesListComparer(int column)
            {
                col = column;
            }

            /// <summary>
            /// Cells in the sort column must hold time strings in the format the time column uses.
            /// </summary>
            public int Compare(Object x, Object y)
            {
                DateTime tx = DateTime.ParseExact((string)((DataGridViewRow)x).Cells[col].Value, "dd.MM.yyyy HH:mm:ss.fff", CultureInfo.CurrentCulture);
                DateTime ty = DateTime.ParseExact((string)((DataGridViewRow)y).Cells[col].Value, "dd.MM.yyyy HH:mm:ss.fff", CultureInfo.CurrentCulture);
                return DateTime.Compare(tx, ty);
            }
        }




        /// <summary>
        /// btnExit is also the form's CancelButton with DialogResult.Cancel, so Esc closes the
        /// dialog the same way.
        /// </summary>
        private void btnExit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Frees the component container only on an explicit dispose, then lets Form release its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, applies localized layout from the form's resources, and nests the
        /// labels into the two group boxes. Grid editing, resizing and user sorting are disabled;
        /// the time column is Programmatic so that dgvFrames.Sort can order it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileStatisticForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            btnExit = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            lbFileName = new System.Windows.Forms.Label();
            lblFirstFrameTime = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            lblLastFrameTime = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            lblDuration = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            lblVideoframesTotalCount = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            lblIntraframesTotalCount = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            lblGOPGroupSize = new System.Windows.Forms.Label();
            label11 = new System.Windows.Forms.Label();
            lblAudioframesTotal = new System.Windows.Forms.Label();
            label13 = new System.Windows.Forms.Label();
            lblAudioStreamesTotal = new System.Windows.Forms.Label();
            label8 = new System.Windows.Forms.Label();
            dgvFrames = new System.Windows.Forms.DataGridView();
            ccolSerNum = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ccolSerNumInStream = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ccolType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ccolTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ccolPosition = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ccolSize = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ccolStreamId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            gpFrameStatistic = new System.Windows.Forms.GroupBox();
            gbFormat = new System.Windows.Forms.GroupBox();
            lbAudioFormat = new System.Windows.Forms.Label();
            label14 = new System.Windows.Forms.Label();
            lbVideoFormat = new System.Windows.Forms.Label();
            label10 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(dgvFrames)).BeginInit();
            gpFrameStatistic.SuspendLayout();
            gbFormat.SuspendLayout();
            SuspendLayout();
            // 
            // btnExit
            // 
            resources.ApplyResources(btnExit, "btnExit");
            btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnExit.Name = "btnExit";
            btnExit.UseVisualStyleBackColor = true;
            btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // lbFileName
            // 
            resources.ApplyResources(lbFileName, "lbFileName");
            lbFileName.ForeColor = System.Drawing.Color.Blue;
            lbFileName.Name = "lbFileName";
            // 
            // lblFirstFrameTime
            // 
            resources.ApplyResources(lblFirstFrameTime, "lblFirstFrameTime");
            lblFirstFrameTime.ForeColor = System.Drawing.Color.Blue;
            lblFirstFrameTime.Name = "lblFirstFrameTime";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // lblLastFrameTime
            // 
            resources.ApplyResources(lblLastFrameTime, "lblLastFrameTime");
            lblLastFrameTime.ForeColor = System.Drawing.Color.Blue;
            lblLastFrameTime.Name = "lblLastFrameTime";
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            // 
            // lblDuration
            // 
            resources.ApplyResources(lblDuration, "lblDuration");
            lblDuration.ForeColor = System.Drawing.Color.Blue;
            lblDuration.Name = "lblDuration";
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // lblVideoframesTotalCount
            // 
            resources.ApplyResources(lblVideoframesTotalCount, "lblVideoframesTotalCount");
            lblVideoframesTotalCount.ForeColor = System.Drawing.Color.Blue;
            lblVideoframesTotalCount.Name = "lblVideoframesTotalCount";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // lblIntraframesTotalCount
            // 
            resources.ApplyResources(lblIntraframesTotalCount, "lblIntraframesTotalCount");
            lblIntraframesTotalCount.ForeColor = System.Drawing.Color.Blue;
            lblIntraframesTotalCount.Name = "lblIntraframesTotalCount";
            // 
            // label9
            // 
            resources.ApplyResources(label9, "label9");
            label9.Name = "label9";
            // 
            // lblGOPGroupSize
            // 
            resources.ApplyResources(lblGOPGroupSize, "lblGOPGroupSize");
            lblGOPGroupSize.ForeColor = System.Drawing.Color.Blue;
            lblGOPGroupSize.Name = "lblGOPGroupSize";
            // 
            // label11
            // 
            resources.ApplyResources(label11, "label11");
            label11.Name = "label11";
            // 
            // lblAudioframesTotal
            // 
            resources.ApplyResources(lblAudioframesTotal, "lblAudioframesTotal");
            lblAudioframesTotal.ForeColor = System.Drawing.Color.Blue;
            lblAudioframesTotal.Name = "lblAudioframesTotal";
            // 
            // label13
            // 
            resources.ApplyResources(label13, "label13");
            label13.Name = "label13";
            // 
            // lblAudioStreamesTotal
            // 
            resources.ApplyResources(lblAudioStreamesTotal, "lblAudioStreamesTotal");
            lblAudioStreamesTotal.ForeColor = System.Drawing.Color.Blue;
            lblAudioStreamesTotal.Name = "lblAudioStreamesTotal";
            // 
            // label8
            // 
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            // 
            // dgvFrames
            // 
            dgvFrames.AllowUserToAddRows = false;
            dgvFrames.AllowUserToDeleteRows = false;
            dgvFrames.AllowUserToResizeColumns = false;
            dgvFrames.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(224)), ((int)(224)), ((int)(224)));
            dgvFrames.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            resources.ApplyResources(dgvFrames, "dgvFrames");
            dgvFrames.BackgroundColor = System.Drawing.Color.White;
            dgvFrames.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dgvFrames.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            ccolSerNum,
            ccolSerNumInStream,
            ccolType,
            ccolTime,
            ccolPosition,
            ccolSize,
            ccolStreamId});
            dgvFrames.GridColor = System.Drawing.SystemColors.ControlLight;
            dgvFrames.MultiSelect = false;
            dgvFrames.Name = "dgvFrames";
            dgvFrames.ReadOnly = true;
            dgvFrames.RowHeadersVisible = false;
            dgvFrames.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            // 
            // ccolSerNum
            // 
            ccolSerNum.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            ccolSerNum.FillWeight = 7F;
            resources.ApplyResources(ccolSerNum, "ccolSerNum");
            ccolSerNum.Name = "ccolSerNum";
            ccolSerNum.ReadOnly = true;
            ccolSerNum.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ccolSerNumInStream
            // 
            ccolSerNumInStream.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            ccolSerNumInStream.FillWeight = 10f;
            resources.ApplyResources(ccolSerNumInStream, "ccolSerNumInStream");
            ccolSerNumInStream.Name = "ccolSerNumInStream";
            ccolSerNumInStream.ReadOnly = true;
            ccolSerNumInStream.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ccolType
            // 
            ccolType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            ccolType.FillWeight = 7F;
            resources.ApplyResources(ccolType, "ccolType");
            ccolType.Name = "ccolType";
            ccolType.ReadOnly = true;
            ccolType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ccolTime
            // 
            ccolTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            ccolTime.FillWeight = 20F;
            resources.ApplyResources(ccolTime, "ccolTime");
            ccolTime.Name = "ccolTime";
            ccolTime.ReadOnly = true;
            ccolTime.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // ccolPosition
            // 
            ccolPosition.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            ccolPosition.FillWeight = 15F;
            resources.ApplyResources(ccolPosition, "ccolPosition");
            ccolPosition.Name = "ccolPosition";
            ccolPosition.ReadOnly = true;
            ccolPosition.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ccolSize
            // 
            ccolSize.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            ccolSize.FillWeight = 12F;
            resources.ApplyResources(ccolSize, "ccolSize");
            ccolSize.Name = "ccolSize";
            ccolSize.ReadOnly = true;
            ccolSize.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ccolStreamId
            // 
            ccolStreamId.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            ccolStreamId.FillWeight = 7F;
            resources.ApplyResources(ccolStreamId, "ccolStreamId");
            ccolStreamId.Name = "ccolStreamId";
            ccolStreamId.ReadOnly = true;
            ccolStreamId.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // gpFrameStatistic
            // 
            gpFrameStatistic.Controls.Add(label9);
            gpFrameStatistic.Controls.Add(label3);
            gpFrameStatistic.Controls.Add(lblAudioStreamesTotal);
            gpFrameStatistic.Controls.Add(lblFirstFrameTime);
            gpFrameStatistic.Controls.Add(label8);
            gpFrameStatistic.Controls.Add(label5);
            gpFrameStatistic.Controls.Add(lblAudioframesTotal);
            gpFrameStatistic.Controls.Add(lblLastFrameTime);
            gpFrameStatistic.Controls.Add(label13);
            gpFrameStatistic.Controls.Add(label7);
            gpFrameStatistic.Controls.Add(lblGOPGroupSize);
            gpFrameStatistic.Controls.Add(lblDuration);
            gpFrameStatistic.Controls.Add(label11);
            gpFrameStatistic.Controls.Add(label6);
            gpFrameStatistic.Controls.Add(lblIntraframesTotalCount);
            gpFrameStatistic.Controls.Add(lblVideoframesTotalCount);
            resources.ApplyResources(gpFrameStatistic, "gpFrameStatistic");
            gpFrameStatistic.Name = "gpFrameStatistic";
            gpFrameStatistic.TabStop = false;
            // 
            // gbFormat
            // 
            gbFormat.Controls.Add(lbAudioFormat);
            gbFormat.Controls.Add(label14);
            gbFormat.Controls.Add(lbVideoFormat);
            gbFormat.Controls.Add(label10);
            gbFormat.Controls.Add(lbFileName);
            gbFormat.Controls.Add(label1);
            resources.ApplyResources(gbFormat, "gbFormat");
            gbFormat.Name = "gbFormat";
            gbFormat.TabStop = false;
            // 
            // lbAudioFormat
            // 
            resources.ApplyResources(lbAudioFormat, "lbAudioFormat");
            lbAudioFormat.ForeColor = System.Drawing.Color.Blue;
            lbAudioFormat.Name = "lbAudioFormat";
            // 
            // label14
            // 
            resources.ApplyResources(label14, "label14");
            label14.Name = "label14";
            // 
            // lbVideoFormat
            // 
            resources.ApplyResources(lbVideoFormat, "lbVideoFormat");
            lbVideoFormat.ForeColor = System.Drawing.Color.Blue;
            lbVideoFormat.Name = "lbVideoFormat";
            // 
            // label10
            // 
            resources.ApplyResources(label10, "label10");
            label10.Name = "label10";
            // 
            // FileStatisticForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnExit;
            Controls.Add(gbFormat);
            Controls.Add(gpFrameStatistic);
            Controls.Add(dgvFrames);
            Controls.Add(label2);
            Controls.Add(btnExit);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FileStatisticForm";
            ((System.ComponentModel.ISupportInitialize)(dgvFrames)).EndInit();
            gpFrameStatistic.ResumeLayout(false);
            gpFrameStatistic.PerformLayout();
            gbFormat.ResumeLayout(false);
            gbFormat.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
