using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Schedule
{
    /// <summary>
    /// Недельная сетка расписания: строки - дни недели (пн..вс), столбцы - часы суток,
    /// интервалы (Interval) лежат на сетке как label
    /// </summary>
    public class Schedule
    {
        // Interval ставит полосу дня DOW на DOW * высота строки + 8, высотой 10
        private const int rowHeight = 26;
        // Interval считает сутки как (ширина часа + 1) * 24 - RowHeadersWidth + 21 пикселей,
        // что равно 24 часовым столбцам при ширине столбца дней 45
        private const int dayColumnWidth = 45;

        private DataGridView grid;
        private Label lInterval;
        private Size area;
        private List<Interval> intervals = new List<Interval>();
        internal string[] DayNames;
        private bool enabled = true;

        // Интервал, изменение которого можно отменить, и его задание до изменения
        private Interval undoInterval;
        private ScheduleTask undoTask;

        /// <summary>
        /// Элемент, в координатах которого показывается подсказка со временем интервала
        /// </summary>
        public Control Master;

        /// <summary>
        /// Вызывается при добавлении, изменении и удалении интервалов пользователем
        /// </summary>
        public event EventHandler Changed;

        /// <param name="grid">Сетка с первым столбцом для названий дней</param>
        /// <param name="dayNames">Названия дней с понедельника по воскресенье</param>
        public Schedule(DataGridView grid, string[] dayNames)
        {
            this.grid = grid;
            DayNames = dayNames;
            Master = grid.Parent != null && grid.Parent.Parent != null ? grid.Parent.Parent : grid;

            grid.ColumnHeadersVisible = false;
            grid.RowHeadersWidth = dayColumnWidth;
            grid.Columns[0].Width = dayColumnWidth;
            int hourWidth = Math.Max(4, (grid.Width - dayColumnWidth - 2) / 24);
            for (int h = 0; h < 24; h++)
            {
                DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
                column.Width = hourWidth;
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
                grid.Columns.Add(column);
            }
            grid.Width = dayColumnWidth + 24 * hourWidth + 2;
            for (int d = 0; d < 7; d++)
            {
                grid.Rows[grid.Rows.Add(dayNames[d])].Height = rowHeight;
            }
            grid.Height = 7 * rowHeight + 2;
            area = new Size(grid.Width - 1, 7 * rowHeight);

            lInterval = new Label();
            lInterval.AutoSize = true;
            lInterval.BackColor = SystemColors.Info;
            lInterval.Visible = false;
            Master.Controls.Add(lInterval);
            lInterval.BringToFront();
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                foreach (Interval i in intervals)
                {
                    i.iLabel.Enabled = value;
                }
            }
        }

        /// <summary>
        /// Расписание, упорядоченное по дню и началу; присваивание заменяет все интервалы
        /// </summary>
        public List<ScheduleTask> Tasks
        {
            get
            {
                List<ScheduleTask> tasks = intervals.ConvertAll(delegate(Interval i) { return i.st; });
                tasks.Sort(ScheduleTask.CompareScheduleIntervals);
                return tasks;
            }
            set
            {
                RemoveAll();
                foreach (ScheduleTask st in value)
                {
                    Attach(new Interval(this, grid, st, lInterval, area));
                }
            }
        }

        /// <summary>
        /// Проверяет, что интервал не пуст и не пересекается с другими интервалами того же дня;
        /// новый интервал (change = false) при этом добавляется в сетку
        /// </summary>
        public bool TryAddInterval(Interval interval, bool change)
        {
            ScheduleTask t = interval.st;
            if (t.EndTime.TimeOfDay <= t.StartTime.TimeOfDay) return false;
            foreach (Interval i in intervals)
            {
                if (i != interval && i.st.DOW == t.DOW &&
                    t.StartTime.TimeOfDay < i.st.EndTime.TimeOfDay &&
                    i.st.StartTime.TimeOfDay < t.EndTime.TimeOfDay) return false;
            }
            if (!change) Attach(interval);
            return true;
        }

        /// <summary>
        /// Окно добавления интервала: день выделенной строки, целые сутки
        /// </summary>
        public void AddInterval()
        {
            int dow = grid.CurrentCell != null ? grid.CurrentCell.RowIndex : 0;
            AddInterval(new ScheduleTask(dow, TimeSpan.Zero, new TimeSpan(23, 59, 0)));
        }

        private void AddInterval(ScheduleTask template)
        {
            AddInterval dialog = new AddInterval(template, this);
            dialog.StartPosition = FormStartPosition.CenterParent;
            if (dialog.ShowDialog() != DialogResult.OK) return;
            Interval interval = new Interval(this, grid, dialog.scheduleTask, lInterval, area);
            if (!TryAddInterval(interval, false))
            {
                interval.Dispose();
                MessageBox.Show(Messages.CannotAddInterval, Messages.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            OnChanged();
        }

        public void DeleteInterval(Interval interval)
        {
            intervals.Remove(interval);
            interval.Dispose();
            if (undoInterval == interval) undoInterval = null;
            OnChanged();
        }

        /// <summary>
        /// Интервалы, которые задевают выделенную ячейку (в столбце дней - все интервалы дня)
        /// </summary>
        public List<Interval> SelectedIntervals()
        {
            List<Interval> found = new List<Interval>();
            DataGridViewCell cell = grid.CurrentCell;
            if (cell == null) return found;
            TimeSpan from = TimeSpan.FromHours(cell.ColumnIndex == 0 ? 0 : cell.ColumnIndex - 1);
            TimeSpan to = TimeSpan.FromHours(cell.ColumnIndex == 0 ? 24 : cell.ColumnIndex);
            foreach (Interval i in intervals)
            {
                if (i.st.DOW == cell.RowIndex && i.st.StartTime.TimeOfDay < to && i.st.EndTime.TimeOfDay > from)
                    found.Add(i);
            }
            return found;
        }

        /// <summary>
        /// Возвращает последний измененный интервал к заданию, бывшему до изменения
        /// </summary>
        public void Undo()
        {
            if (undoInterval == null) return;
            undoInterval.st = undoTask;
            undoInterval.TimeToCoord();
            undoInterval = null;
            OnChanged();
        }

        public void Clear()
        {
            RemoveAll();
            OnChanged();
        }

        private void RemoveAll()
        {
            foreach (Interval i in intervals)
            {
                i.Dispose();
            }
            intervals.Clear();
            undoInterval = null;
        }

        private void Attach(Interval interval)
        {
            interval.iLabel.Enabled = enabled;
            interval.IntervalChangeStarted += new Interval.IntervalChangeStartedHandler(interval_IntervalChangeStarted);
            interval.IntervalChanged += new Interval.IntervalChangedHandler(interval_IntervalChanged);
            interval.IntervalCopy += new Interval.IntervalCopyHandler(AddInterval);
            intervals.Add(interval);
        }

        private void interval_IntervalChangeStarted(Interval sender)
        {
            undoInterval = sender;
            undoTask = (ScheduleTask)sender.st.Clone();
        }

        private void interval_IntervalChanged(Interval sender)
        {
            // Перетаскивание на другой интервал того же дня отменяется
            if (!TryAddInterval(sender, true))
            {
                Undo();
                return;
            }
            OnChanged();
        }

        private void OnChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }
    }
}
