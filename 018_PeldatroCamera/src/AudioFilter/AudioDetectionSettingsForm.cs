/*
 * Builds a fixed-size modal dialog for the sound-detector settings. The constructor lays out
 * captioned rows and OK/Cancel buttons, then loads the default settings. Callers assign Settings
 * before showing the dialog and read it back after OK, and may call DrawLevel meanwhile to move
 * the level bar. The getter builds a fresh AudioDetectorSettings from the controls on every read,
 * and the setter clamps each value into its control's range.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Peldatro.Camera;

namespace Peldatro.AudioFilter
{
    /// <summary>
    /// Dialog that edits AudioDetectorSettings while DrawLevel shows the detector's live level.
    /// </summary>
    public class AudioDetectionSettingsForm : Form
    {
        private readonly CheckBox autoThresholdBox = new CheckBox { Text = Messages.AutoThreshold, AutoSize = true };
        /// <summary>
        /// These ranges bound what the getter can return: threshold 0..100 on the level scale with
        /// one decimal shown, buffer 1..10000 levels, sensitivity 0..100, and alarm durations
        /// 0..600000 ms in steps of 100. NumericUpDown's Minimum defaults to 0 where it is not set.
        /// </summary>
        private readonly NumericUpDown thresholdBox = new NumericUpDown { Maximum = 100, DecimalPlaces = 1 };
        private readonly NumericUpDown thresholdBufferBox = new NumericUpDown { Minimum = 1, Maximum = 10000 };
        private readonly NumericUpDown sensitivityBox = new NumericUpDown { Maximum = 100 };
        private readonly NumericUpDown alarmOnBox = new NumericUpDown { Maximum = 600000, Increment = 100 };
        private readonly NumericUpDown alarmOffBox = new NumericUpDown { Maximum = 600000, Increment = 100 };
        private readonly ProgressBar levelBar = new ProgressBar { Maximum = 100, Dock = DockStyle.Fill };

        public AudioDetectionSettingsForm()
        {
            Text = Messages.AudioDetectorTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 250);

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            AddRow(table, Messages.AudioLevel, levelBar);
            // An empty caption keeps the check box in the control column, so the later rows stay
            // paired as caption and control.
            AddRow(table, "", autoThresholdBox);
            AddRow(table, Messages.Threshold, thresholdBox);
            AddRow(table, Messages.ThresholdBuffer, thresholdBufferBox);
            AddRow(table, Messages.Sensitivity, sensitivityBox);
            AddRow(table, Messages.AlarmOnDuration, alarmOnBox);
            AddRow(table, Messages.AlarmOffDuration, alarmOffBox);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = Messages.Cancel, DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            // RightToLeft flow puts Cancel, added first, at the right edge and OK to its left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            // Docking runs in reverse z-order, so the Bottom strip added second is placed first
            // and the Fill table takes only the space above it.
            Controls.AddRange(new Control[] { table, buttons });
            AcceptButton = ok;
            CancelButton = cancel;
            // This matches how the detector uses the settings. With AutoThreshold on, the fixed
            // Threshold is overwritten there, so only buffer and sensitivity stay editable, and it
            // is the other way round when AutoThreshold is off.
            autoThresholdBox.CheckedChanged += (s, e) =>
            {
                thresholdBox.Enabled = !autoThresholdBox.Checked;
                thresholdBufferBox.Enabled = sensitivityBox.Enabled = autoThresholdBox.Checked;
            };
            // Runs the setter once so the Enabled states match the default AutoThreshold of true
            // from the start.
            Settings = new AudioDetectorSettings();
        }

        public AudioDetectorSettings Settings
        {
            get
            {
                // Returns a new object on each read, so changing it does not change the form.
                return new AudioDetectorSettings
                {
                    AutoThreshold = autoThresholdBox.Checked,
                    Threshold = (double)thresholdBox.Value,
                    ThresholdBuffer = (int)thresholdBufferBox.Value,
                    AutoThresholdSensitivity = (int)sensitivityBox.Value,
                    AlarmOnDuration = (int)alarmOnBox.Value,
                    AlarmOffDuration = (int)alarmOffBox.Value
                };
            }
            set
            {
                // A null assignment loads the defaults instead of failing.
                var settings = value ?? new AudioDetectorSettings();
                // Setting the opposite value first makes the next assignment a real change.
                // CheckedChanged then always fires and refreshes the Enabled states, even when the
                // box already held the target value.
                autoThresholdBox.Checked = !settings.AutoThreshold;
                autoThresholdBox.Checked = settings.AutoThreshold;
                // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum,
                // so every value goes through Clamp. For example, an AlarmOnDuration of 900000
                // becomes 600000 and a ThresholdBuffer of 0 becomes 1.
                thresholdBox.Value = Clamp(thresholdBox, (decimal)settings.Threshold);
                thresholdBufferBox.Value = Clamp(thresholdBufferBox, settings.ThresholdBuffer);
                sensitivityBox.Value = Clamp(sensitivityBox, settings.AutoThresholdSensitivity);
                alarmOnBox.Value = Clamp(alarmOnBox, settings.AlarmOnDuration);
                alarmOffBox.Value = Clamp(alarmOffBox, settings.AlarmOffDuration);
            }
        }

        /// <summary>
        /// Shows a detector level (0..100).
        /// </summary>
        public void DrawLevel(double level)
        {
            // ProgressBar.Value also rejects values out of range. The clamp keeps the value in
            // 0..100 and the int cast truncates, so 57.9 shows as 57.
            levelBar.Value = (int)Math.Max(0, Math.Min(100, level));
        }

        private static decimal Clamp(NumericUpDown box, decimal value)
        {
            return Math.Max(box.Minimum, Math.Min(box.Maximum, value));
        }

        /// <summary>
        /// With two columns, each call fills one table row: the caption goes in column 0 and the
        /// control in column 1.
        /// </summary>
        private static void AddRow(TableLayoutPanel table, string caption, Control control)
        {
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
        }
    }
}
