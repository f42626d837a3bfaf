/*
 * Lets the user edit a list of motion-detector configurations over the live video. Setting
 * ConfigList fills the detector box, and choosing a detector fills the rest in a chain:
 * FillDetector, then FillAreas, then FillAreaValues. Edits in the top bar and mouse drags on the
 * video write straight into the config objects the caller handed in. The isFilling flag separates
 * user edits from values set while loading the controls, and ShowBorders redraws every area frame
 * after each change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Peldatro.Camera;

namespace Peldatro.MotionDetection
{
    /// <summary>
    /// Editor of a camera's motion detectors over its live video: an area is drawn with the mouse
    /// on the video and snapped to the detector grid, the selected one is removed with Delete.
    /// ConfigList holds the edited configurations (edited in place).
    /// </summary>
    public class ConfigForm : Form
    {
        /// <summary>
        /// Its items are the numbers 1..n, so its SelectedIndex is also the index into configList
        /// that Current reads.
        /// </summary>
        private readonly ComboBox detectorBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly CheckBox detectorOnBox = new CheckBox { Text = Messages.DetectorOn, AutoSize = true };
        private readonly ComboBox stateBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly ListBox areaList = new ListBox { Width = 160, Dock = DockStyle.Right };
        private readonly NumericUpDown sensitivityBox = new NumericUpDown { Maximum = 100 };
        private readonly NumericUpDown thresholdBox = new NumericUpDown { Maximum = 100 };
        /// <summary>
        /// FillAreaValues clamps stored delays into this range before showing them.
        /// </summary>
        private readonly NumericUpDown alarmDelayBox = new NumericUpDown { Minimum = BaseCamera.ProgramMotionDetectionDelayMin, Maximum = 3600 };
        private readonly Panel videoPanel = new Panel { BackColor = Color.Black, Dock = DockStyle.Fill };
        private List<MotionDetectorConfig> configList = new List<MotionDetectorConfig>();
        /// <summary>
        /// True while controls are loaded from a config, so their change handlers do not write
        /// those values back or spread them to other areas.
        /// </summary>
        private bool isFilling;
        /// <summary>
        /// Null whenever no button is held. MouseMove only tracks a drag while this is set.
        /// </summary>
        private Point? dragStart;
        /// <summary>
        /// Drag rectangle in panel pixels, kept with Left &lt;= Right and Top &lt;= Bottom. It
        /// stays Empty after a click without movement, and MouseUp then adds nothing.
        /// </summary>
        private Rectangle dragRect;
        /// <summary>
        /// Pool of 1-pixel panels, four per frame, reused on every redraw. Spare ones are hidden
        /// rather than removed.
        /// </summary>
        private readonly List<Panel> borderLines = new List<Panel>();

        public ConfigForm()
        {
            Text = Messages.MotionDetectorTitle;
            ClientSize = new Size(800, 520);
            StartPosition = FormStartPosition.CenterParent;

            var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { detectorBox, detectorOnBox, stateBox,
                new Label { Text = Messages.Sensitivity, AutoSize = true }, sensitivityBox,
                new Label { Text = Messages.Threshold, AutoSize = true }, thresholdBox,
                new Label { Text = Messages.AlarmDelay, AutoSize = true }, alarmDelayBox });
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = Messages.Cancel, DialogResult = DialogResult.Cancel };
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            bottom.Controls.AddRange(new Control[] { cancel, ok });
            // The Fill-docked video panel is added first so it is docked last and gets only the
            // space the top bar, bottom bar and area list leave.
            Controls.AddRange(new Control[] { videoPanel, areaList, top, bottom });
            AcceptButton = ok;
            CancelButton = cancel;

            detectorBox.SelectedIndexChanged += (s, e) => FillDetector();
            detectorOnBox.CheckedChanged += (s, e) => { if (!isFilling && Current != null) Current.IsDetectorOn = detectorOnBox.Checked; };
            stateBox.SelectedIndexChanged += (s, e) => { if (!isFilling && stateBox.SelectedItem != null) Current.State = (MotionDetectorState)stateBox.SelectedItem; };
            sensitivityBox.ValueChanged += (s, e) => SetAreaValues();
            thresholdBox.ValueChanged += (s, e) => SetAreaValues();
            alarmDelayBox.ValueChanged += (s, e) => SetAreaValues();
            areaList.SelectedIndexChanged += (s, e) => FillAreaValues();
            areaList.KeyDown += areaList_KeyDown;
            videoPanel.Resize += (s, e) => ShowBorders();
            // Resetting dragRect here makes a plain click leave it Empty.
            videoPanel.MouseDown += (s, e) => { dragStart = e.Location; dragRect = Rectangle.Empty; };
            videoPanel.MouseMove += videoPanel_MouseMove;
            videoPanel.MouseUp += videoPanel_MouseUp;
        }

        public IEnumerable<MotionDetectorState> AvailableStates { get; set; }

        public List<MotionDetectorConfig> ConfigList
        {
            get { return configList; }
            set
            {
                // A null list becomes an empty one. With no detectors nothing is selected, Current
                // is null and the other controls are not refilled.
                configList = value ?? new List<MotionDetectorConfig>();
                detectorBox.Items.Clear();
                for (int i = 0; i < configList.Count; i++)
                    detectorBox.Items.Add(i + 1);
                // The detector number is only worth showing when there is more than one to choose
                // from.
                detectorBox.Visible = configList.Count > 1;
                if (configList.Count > 0)
                    detectorBox.SelectedIndex = 0;
            }
        }

        public IntPtr PlayControlHandle
        {
            // Reading this creates the panel's window handle if it does not exist yet.
            get { return videoPanel.Handle; }
        }

        /// <summary>
        /// Picture size in pixels, used by PictureArea. A value of zero or less makes the picture
        /// fill the whole panel.
        /// </summary>
        public int ResolutionWidth { get; set; }

        public int ResolutionHeight { get; set; }

        /// <summary>
        /// Redraws the area borders after the video size changed.
        /// </summary>
        public void UpdateBorders()
        {
            // Callers may be on another thread; BeginInvoke queues the redraw on the UI thread
            // without waiting for it.
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(ShowBorders));
            else
                ShowBorders();
        }

        private MotionDetectorConfig Current
        {
            get { return detectorBox.SelectedIndex >= 0 ? configList[detectorBox.SelectedIndex] : null; }
        }

        private void FillDetector()
        {
            var config = Current;
            if (config == null) return;
            isFilling = true;
            detectorOnBox.Checked = config.IsDetectorOn;
            stateBox.Items.Clear();
            // With no AvailableStates, only the detector's own state is offered. Distinct keeps a
            // repeated state from showing twice.
            foreach (var state in (AvailableStates ?? new[] { config.State }).Distinct())
                stateBox.Items.Add(state);
            stateBox.SelectedItem = config.State;
            thresholdBox.Enabled = config.IsThresholdEnabled;
            isFilling = false;
            // Called after isFilling is cleared: selecting the last area triggers FillAreaValues,
            // which sets the flag itself.
            FillAreas();
        }

        private void FillAreas()
        {
            areaList.Items.Clear();
            foreach (var area in Current.MonitoredAreas)
                areaList.Items.Add(area.Bounds);
            // With no areas the value boxes keep their previous values, and MouseUp then uses
            // those for the first new area.
            if (areaList.Items.Count > 0)
                areaList.SelectedIndex = areaList.Items.Count - 1;
            ShowBorders();
        }

        private void FillAreaValues()
        {
            if (areaList.SelectedIndex < 0) return;
            var area = Current.MonitoredAreas[areaList.SelectedIndex];
            isFilling = true;
            // NumericUpDown throws on a value outside Minimum..Maximum, hence the clamping. A
            // stored sensitivity of 150 shows as 100 and is only written back when the user edits
            // a box.
            sensitivityBox.Value = Math.Min(sensitivityBox.Maximum, Math.Max(0, area.Sensitivity));
            thresholdBox.Value = Math.Min(thresholdBox.Maximum, Math.Max(0, area.Threshold));
            alarmDelayBox.Value = Math.Min(alarmDelayBox.Maximum, Math.Max(alarmDelayBox.Minimum, area.AlarmDelay));
            isFilling = false;
        }

        /// <summary>
        /// A value the camera keeps per detector (the Is*Shared flags) is set on every area.
        /// </summary>
        private void SetAreaValues()
        {
            var config = Current;
            if (isFilling || config == null || areaList.SelectedIndex < 0) return;
            // All three values go to the selected area on any edit. Example: with
            // IsSensitivityShared true and three areas, setting sensitivity to 40 writes 40 to all
            // three, while a threshold change reaches only the selected one unless
            // IsThresholdShared.
            var selected = config.MonitoredAreas[areaList.SelectedIndex];
            foreach (var area in config.MonitoredAreas)
            {
                if (area == selected || config.IsSensitivityShared) area.Sensitivity = (int)sensitivityBox.Value;
                if (area == selected || config.IsThresholdShared) area.Threshold = (int)thresholdBox.Value;
                if (area == selected || config.IsAlarmDelayShared) area.AlarmDelay = (int)alarmDelayBox.Value;
            }
        }

        private void areaList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && areaList.SelectedIndex >= 0)
            {
                Current.MonitoredAreas.RemoveAt(areaList.SelectedIndex);
                // Refilling reselects the last remaining area and redraws the frames.
                FillAreas();
            }
        }

        /// <summary>
        /// Where the picture is on the video panel: the player fits the whole picture (ResolutionWidth x
        /// ResolutionHeight) into the panel with its aspect kept, centred. The detector grid covers the picture.
        /// </summary>
        private RectangleF PictureArea
        {
            get
            {
                if (ResolutionWidth <= 0 || ResolutionHeight <= 0)
                    return videoPanel.ClientRectangle;
                // Example: a 640x480 panel and a 1920x1080 picture give scale = min(0.333, 0.444)
                // = 0.333. The picture is then 640x360 at (0, 60), with 60-pixel bands above and
                // below.
                float scale = Math.Min((float)videoPanel.Width / ResolutionWidth, (float)videoPanel.Height / ResolutionHeight);
                return new RectangleF((videoPanel.Width - ResolutionWidth * scale) / 2, (videoPanel.Height - ResolutionHeight * scale) / 2,
                    ResolutionWidth * scale, ResolutionHeight * scale);
            }
        }

        private SizeF CellSize
        {
            get
            {
                var config = Current;
                // Max(1, ...) keeps a zero count from dividing by zero. Example: a 640x360 picture
                // with 22 columns and 18 rows gives cells of about 29.09x20 pixels.
                return new SizeF(PictureArea.Width / Math.Max(1, config.MonitoredColumnCount),
                                 PictureArea.Height / Math.Max(1, config.MonitoredRowCount));
            }
        }

        private void videoPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragStart == null || Current == null) return;
            var start = dragStart.Value;
            // Normalising the corners lets the user drag in any direction.
            dragRect = Rectangle.FromLTRB(Math.Min(start.X, e.X), Math.Min(start.Y, e.Y), Math.Max(start.X, e.X), Math.Max(start.Y, e.Y));
            ShowBorders();
        }

        private void videoPanel_MouseUp(object sender, MouseEventArgs e)
        {
            var config = Current;
            // The drag ends on every mouse-up, even when nothing is added.
            dragStart = null;
            if (config == null || dragRect.IsEmpty) return;
            var cell = CellSize;
            var drawn = RectangleF.FromLTRB(dragRect.Left - PictureArea.X, dragRect.Top - PictureArea.Y, dragRect.Right - PictureArea.X, dragRect.Bottom - PictureArea.Y);
            // Floor for the start and Ceiling for the end take in every cell the drag touches.
            // Example: with 29.09x20 cells, a drag from (30,15) to (100,45) in picture coordinates
            // covers columns 1..4 and rows 0..3, so bounds = (1,0,3,3).
            var bounds = Rectangle.FromLTRB((int)Math.Floor(drawn.Left / cell.Width), (int)Math.Floor(drawn.Top / cell.Height),
                (int)Math.Ceiling(drawn.Right / cell.Width), (int)Math.Ceiling(drawn.Bottom / cell.Height));
            // Clips to the grid, so parts drawn over the bands outside the picture are dropped. A
            // drag entirely outside the picture leaves an empty rectangle for CanAddArea to judge.
            bounds.Intersect(new Rectangle(0, 0, config.MonitoredColumnCount, config.MonitoredRowCount));
            dragRect = Rectangle.Empty;
            if (config.CanAddArea(bounds))
            {
                // A new area copies the last area's values, or the current box values if it is the
                // first.
                var model = config.MonitoredAreas.LastOrDefault();
                config.MonitoredAreas.Add(new MonitoredArea
                {
                    Bounds = bounds,
                    IsEnabled = true,
                    Sensitivity = model != null ? model.Sensitivity : (int)sensitivityBox.Value,
                    Threshold = model != null ? model.Threshold : (int)thresholdBox.Value,
                    AlarmDelay = model != null ? model.AlarmDelay : (int)alarmDelayBox.Value
                });
            }
            // Runs even when no area was added, so the yellow drag frame disappears.
            FillAreas();
        }

        /// <summary>
        /// Shows the area borders (and the one being drawn) as thin child controls of the video panel: the player
        /// draws the picture on the panel itself, which would cover borders painted there.
        /// </summary>
        private void ShowBorders()
        {
            // Each entry pairs a frame in panel pixels with its colour: lime for enabled areas,
            // gray for disabled ones, yellow for the drag in progress.
            var frames = new List<KeyValuePair<Rectangle, Color>>();
            var config = Current;
            if (config != null)
            {
                var cell = CellSize;
                foreach (var area in config.MonitoredAreas)
                    frames.Add(new KeyValuePair<Rectangle, Color>(Rectangle.Round(new RectangleF(PictureArea.X + area.Bounds.X * cell.Width, PictureArea.Y + area.Bounds.Y * cell.Height,
                        area.Bounds.Width * cell.Width, area.Bounds.Height * cell.Height)), area.IsEnabled ? Color.Lime : Color.Gray));
            }
            if (!dragRect.IsEmpty)
                frames.Add(new KeyValuePair<Rectangle, Color>(dragRect, Color.Yellow));
            int n = 0;
            foreach (var frame in frames)
            {
                var r = frame.Key;
                // Top, bottom, left and right strips, each one pixel thick and lying inside the
                // frame.
                foreach (var side in new[] { new Rectangle(r.X, r.Y, r.Width, 1), new Rectangle(r.X, r.Bottom - 1, r.Width, 1),
                    new Rectangle(r.X, r.Y, 1, r.Height), new Rectangle(r.Right - 1, r.Y, 1, r.Height) })
                {
                    if (n == borderLines.Count)
                    {
                        borderLines.Add(new Panel());
                        videoPanel.Controls.Add(borderLines[n]);
                    }
                    borderLines[n].Bounds = side;
                    borderLines[n].BackColor = frame.Value;
                    borderLines[n++].Visible = true;
                }
            }
            // Hides the pool entries left over from an earlier redraw that had more frames.
            for (; n < borderLines.Count; n++)
                borderLines[n].Visible = false;
        }
    }
}
