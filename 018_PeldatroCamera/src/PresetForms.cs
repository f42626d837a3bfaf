/*
 * Builds the preset and tour dialogs on one base: PresetDialog lays out caption and control pairs
 * and closes with OK only when IsValid agrees. Each subclass adds its fields in its constructor
 * through AddField and may override IsValid. Values go in and out through properties, which clamp
 * numbers into the controls' ranges before setting them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VisualComponents;

namespace Peldatro.Camera
{
    /// <summary>
    /// Small dialogs of the preset and tour editor (SetPreSet): a table of captioned fields with
    /// OK and Cancel below.
    /// </summary>
    public class PresetDialog : IPVForm
    {
        /// <summary>
        /// Two columns, so each label and control pair that AddField adds fills one row, in call
        /// order.
        /// </summary>
        private readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };

        protected PresetDialog(string caption)
        {
            Text = caption;
            Icon = OEMResources.Items.FormIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 130);
            // Unlike Cancel, OK has no DialogResult. The click handler sets it only when IsValid
            // passes, so a failed check keeps the dialog open, including when Enter triggers OK
            // through AcceptButton.
            var ok = new Button { Text = "OK" };
            var cancel = new Button { Text = Messages.Cancel, DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) => { if (IsValid()) DialogResult = DialogResult.OK; };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.AddRange(new Control[] { table, buttons });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        protected T AddField<T>(string caption, T control) where T : Control
        {
            // Every field gets the same width, overriding any width the caller set.
            control.Width = 180;
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// The base accepts any input; subclasses narrow it.
        /// </summary>
        protected virtual bool IsValid()
        {
            return true;
        }
    }

    /// <summary>
    /// Name and number of a preset; a number in usedNumbers is refused.
    /// </summary>
    public class PresetForm : PresetDialog
    {
        private readonly TextBox nameBox;
        private readonly NumericUpDown numberBox;

        /// <summary>
        /// Numbers the new preset may not take. It may be null, which disables the check.
        /// </summary>
        public List<int> usedNumbers = new List<int>();

        public PresetForm() : base(Messages.SetPresetCaption)
        {
            nameBox = AddField(Messages.PresetName, new TextBox { MaxLength = 50 });
            numberBox = AddField(Messages.PresetNumber, new NumericUpDown { Minimum = 1, Maximum = 255 });
        }

        public string PresetName
        {
            get { return nameBox.Text; }
            set { nameBox.Text = value; }
        }

        public int PresetNumber
        {
            get { return (int)numberBox.Value; }
            // NumericUpDown throws on out-of-range values, so the value is clamped: 300 becomes
            // 255 and 0 becomes 1.
            set { numberBox.Value = Math.Max(numberBox.Minimum, Math.Min(numberBox.Maximum, value)); }
        }

        public bool PresetNumberEnabled
        {
            get { return numberBox.Enabled; }
            set { numberBox.Enabled = value; }
        }

        protected override bool IsValid()
        {
            // An empty or whitespace-only name is refused without a message.
            if (PresetName.Trim().Length == 0)
                return false;
            // The duplicate check applies only when the number can be edited.
            if (numberBox.Enabled && usedNumbers != null && usedNumbers.Contains(PresetNumber))
            {
                MessageBox.Show(this, Messages.PresetNumberUsed, Messages.WarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Wait time (seconds) and place in the tour (1..PresetOrderMaximum) of a tour step.
    /// </summary>
    public class PresetTourForm : PresetDialog
    {
        private readonly NumericUpDown waitTimeBox;
        private readonly NumericUpDown orderBox;

        public PresetTourForm() : base(Messages.SetPresetCaption)
        {
            waitTimeBox = AddField(Messages.WaitTime, new NumericUpDown { Minimum = 1, Maximum = 3600 });
            // The maximum starts at 1, so PresetOrderMaximum must be set before PresetOrder.
            // Otherwise PresetOrder = 3 is clamped to 1.
            orderBox = AddField(Messages.PresetOrder, new NumericUpDown { Minimum = 1, Maximum = 1 });
        }

        public int PresetWaitTime
        {
            get { return (int)waitTimeBox.Value; }
            set { waitTimeBox.Value = Math.Max(waitTimeBox.Minimum, Math.Min(waitTimeBox.Maximum, value)); }
        }

        public int PresetOrderMaximum
        {
            get { return (int)orderBox.Maximum; }
            // Kept at least 1 so it never drops below Minimum. Lowering the maximum below the
            // current value makes NumericUpDown lower the value to match.
            set { orderBox.Maximum = Math.Max(1, value); }
        }

        public int PresetOrder
        {
            get { return (int)orderBox.Value; }
            set { orderBox.Value = Math.Max(orderBox.Minimum, Math.Min(orderBox.Maximum, value)); }
        }
    }

    public class TourForm : PresetDialog
    {
        private readonly TextBox nameBox;

        public TourForm() : base(Messages.SetPresetCaption)
        {
            nameBox = AddField(Messages.TourName, new TextBox { MaxLength = 50 });
        }

        public string TourName
        {
            get { return nameBox.Text; }
            set { nameBox.Text = value; }
        }

        protected override bool IsValid()
        {
            // Refuses empty or whitespace-only names without a message.
            return TourName.Trim().Length > 0;
        }
    }

    /// <summary>
    /// Picks presets (rows with PresetNum and PresetName) to add to a tour; MarkPreset gives the
    /// numbers of the checked ones.
    /// </summary>
    public class MissingPresetForm : PresetDialog
    {
        private readonly CheckedListBox presetList;
        private readonly List<int> numbers = new List<int>();

        public MissingPresetForm(DataTable missingPresets, DataTable presets) : base(Messages.SetPresetCaption)
        {
            ClientSize = new Size(320, 260);
            presetList = AddField(Messages.PresetName, new CheckedListBox { Height = 190, CheckOnClick = true });
            // Numbers and list items are added in the same order, so list index i maps to
            // numbers[i].
            foreach (DataRow row in missingPresets.Rows)
            {
                numbers.Add(Convert.ToInt32(row["PresetNum"]));
                presetList.Items.Add(row["PresetName"]);
            }
        }

        public IEnumerable<int> MarkPreset
        {
            // Maps checked indices to preset numbers and copies them into a list, so later check
            // changes do not alter the result.
            get { return presetList.CheckedIndices.Cast<int>().Select(i => numbers[i]).ToList(); }
        }
    }
}
