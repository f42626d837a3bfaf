/*
 * Builds a fixed-size modal dialog that edits one schedule interval: a day list filled from the
 * owning Schedule's day names, and two time-only pickers seeded from the given task. The
 * constructor lays out three label-and-control rows, then OK and Cancel. OK closes the dialog with
 * DialogResult.OK and, through its Click handler, builds a new ScheduleTask into the public field,
 * so a caller should read that field only after an OK result. The task passed in is only read,
 * never changed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Schedule
{
    /// <summary>
    /// Окно задания интервала: день недели, время начала и окончания
    /// </summary>
    public class AddInterval : Form
    {
        /// <summary>
        /// Заданный интервал (новый объект), заполняется при нажатии OK
        /// </summary>
        public ScheduleTask scheduleTask;

        private ScheduleTask st;
        private ComboBox cbDay = new ComboBox();
        private DateTimePicker dtpStart = new DateTimePicker();
        private DateTimePicker dtpEnd = new DateTimePicker();

        public AddInterval(ScheduleTask st, Schedule creator)
        {
            this.st = st;
            Text = Messages.Interval;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(250, 130);

            cbDay.DropDownStyle = ComboBoxStyle.DropDownList;
            cbDay.Items.AddRange(creator.DayNames);
            // A stored day past the end of the list, for example DOW 9 with seven names, falls
            // back to the first day instead of setting an out-of-range index.
            cbDay.SelectedIndex = st.DOW < cbDay.Items.Count ? st.DOW : 0;
            dtpStart.Value = st.StartTime;
            dtpEnd.Value = st.EndTime;
            AddRow(Messages.Day, cbDay, 10);
            AddRow(Messages.Start, dtpStart, 40);
            AddRow(Messages.End, dtpEnd, 70);

            Button btOk = new Button();
            btOk.Text = "OK";
            btOk.DialogResult = DialogResult.OK;
            btOk.SetBounds(80, 100, 75, 23);
            btOk.Click += new EventHandler(btOk_Click);
            Button btCancel = new Button();
            btCancel.Text = Messages.Cancel;
            btCancel.DialogResult = DialogResult.Cancel;
            btCancel.SetBounds(165, 100, 75, 23);
            Controls.Add(btOk);
            Controls.Add(btCancel);
            // Enter presses OK and Esc presses Cancel.
            AcceptButton = btOk;
            CancelButton = btCancel;
        }

        private void AddRow(string caption, Control control, int top)
        {
            Label label = new Label();
            label.Text = caption;
            label.SetBounds(10, top + 3, 70, 20);
            // Time pickers show only hours and minutes with spin buttons, so the dialog edits a
            // time of day.
            if (control is DateTimePicker)
            {
                ((DateTimePicker)control).Format = DateTimePickerFormat.Custom;
                ((DateTimePicker)control).CustomFormat = "HH:mm";
                ((DateTimePicker)control).ShowUpDown = true;
            }
            control.SetBounds(90, top, 150, 20);
            Controls.Add(label);
            Controls.Add(control);
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // Only the time-of-day parts are kept, so a picker value of 09:30 on any date gives
            // 09:30. The new task copies IsUsed from the edited one.
            scheduleTask = new ScheduleTask(cbDay.SelectedIndex, dtpStart.Value.TimeOfDay, dtpEnd.Value.TimeOfDay);
            scheduleTask.IsUsed = st.IsUsed;
        }
    }
}
