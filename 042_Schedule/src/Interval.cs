using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Schedule
{
    /// <summary>
    ///  Класс, содержащий описание всех интервалов расчета
    /// </summary>
    public class Interval : IDisposable, ICloneable
    {
        /// <summary>
        /// Описанные интервалы располагаются на компоненте Label (расчетная область) 
        /// </summary>
        public Label iLabel;
        public ScheduleTask st;
        private Label lInterval;

        public bool Visible
        {
            get
            {
                return iLabel.Visible;
            }
            set
            {
                iLabel.Visible = value;
            }
        }
        /// <summary>
        /// Событие вызывается при нажатии левой кнопки мыши, но до ее отпускания
        /// </summary>
        /// <param name="sender">Объект, на котором произошло событие</param>
        public delegate void IntervalChangeStartedHandler(Interval sender);
        private IntervalChangeStartedHandler intervalChangeStarted;
        public event IntervalChangeStartedHandler IntervalChangeStarted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Removing the handler before adding it means subscribing the same handler twice
                // still leaves it in the list only once. The same rule holds for all four events.
                intervalChangeStarted -= value;
                intervalChangeStarted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                intervalChangeStarted -= value;
            }
        }
        
        /// <summary>
        /// Событие вызывается при отпускании левой кнопки мыши на заданном интервале
        /// </summary>
        /// <param name="sender">Объект, на котором произошло событие</param>
        public delegate void IntervalChangedHandler(Interval sender);
        private IntervalChangedHandler intervalChanged;
        public event IntervalChangedHandler IntervalChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                intervalChanged -= value;
                intervalChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                intervalChanged -= value;
            }
        }

        /// <summary>
        /// Событие вызывается при перемещении указателя мыши на границах заданного интервала
        /// </summary>
        /// <param name="sender">Объект, на котором произошло событие</param>
        /// <param name="rect">Новое месторасположение интервала</param>
        public delegate void IntervalChangingHandler(Interval sender, Rectangle rect);
        private IntervalChangingHandler intervalChanging;
        public event IntervalChangingHandler IntervalChanging
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                intervalChanging -= value;
                intervalChanging += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                intervalChanging -= value;
            }
        }

        /// <summary>
        /// Событие вызывается нажатии в контекстном меню на пункт "Копировать"
        /// </summary>
        /// <param name="sender">Объект, на котором во время события</param>
        public delegate void IntervalCopyHandler(ScheduleTask sender);
        private IntervalCopyHandler intervalCopy;
        public event IntervalCopyHandler IntervalCopy
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                intervalCopy -= value;
                intervalCopy += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                intervalCopy -= value;
            }
        }

        /// <summary>
        /// Константа, обозначающая количество миллисекунд  в одних сутках.
        /// (24h*60m*60s*1000ms)
        /// </summary>
        private const long day_msecs = 24 * 60 * 60 * 1000;
        
      
        // Контекстное меню для интервала расчета 
        private ContextMenuStrip cmsPopup;
        private ToolStripMenuItem tsmiDelete;
        private ToolStripMenuItem tsmiEdit;
        private ToolStripMenuItem tsmiCopy;

        #region Переменные, хранащие координаты интервала

        // Координаты верхнего левого угла
        private Point position;

        // Параметры интервала (ширина, высота)
        private Size dimensions;

        // Параметры компонента, на котором представлены все интервалы (ширина, высота)
        private Size field;

        //Булева переменная, указывающая на то, нажата ли кнопка мыши в данный момент
        private bool bMouseDown = false;

        // Целая переменная, указывающая над какой именно частью интервала сейчас мышь 
        // (-1 - левый край, 1 - правый край, 0 - вся интервальная плоскость)
        private int operation = 0;

        // Вспомогательная переменная, используемая при вычислениях координат
        private double msPerPixel;

        // Точка внутри label, в которой была нажата левая кнопка мыши
        private Point startPoint;

        // Положение левого верхнего края интервала до перемещения
        private Point startPosition;

        // Размер интервала до перемещения
        private Size startSize;

        // День недели интервала до перемещения
        private int startDow;

        // Необходимые переменные для правильного "прикрепления" интервала к тайм-сетке
        private int ysnap = 0;
        #endregion

        // "Создатель" интервалов - объект, к которому подключились интервалы
        private Schedule creator;
        private DataGridView location;
        #region конструкторы


        /// <summary>
        /// Создание нового интервала
        /// </summary>
        /// <param name="creator">"Создатель" интервалов - объект, в котором они отображаются</param>
        /// <param name="location">Компонент, в котором раотает интервал</param>
        /// <param name="st">Задание на расчет</param>
        public Interval(Schedule creator, DataGridView location, ScheduleTask st, Label lInterval,Size field)
        {
            this.st = st;
            this.location = location;
            this.creator = creator;
            this.lInterval=lInterval;
            this.field=field;
            // The field is widened and heightened by one pixel so the edge tests below, which use
            // strict comparisons and subtract 1, still let a bar touch the last pixel.
            this.field.Width+=1;
            this.field.Height+=1;
            cmsPopup = new ContextMenuStrip();
            tsmiDelete = new ToolStripMenuItem(Messages.Delete);
            tsmiDelete.MouseUp += 
                new MouseEventHandler(tsmiDelete_MouseUp);
            tsmiEdit = new ToolStripMenuItem(Messages.Change);
            tsmiEdit.MouseUp += new MouseEventHandler(tsmiEdit_MouseUp);
            tsmiCopy = new ToolStripMenuItem(Messages.Copy);
            tsmiCopy.MouseUp += new MouseEventHandler(tsmiCopy_MouseUp);
            cmsPopup.Items.AddRange(
                new System.Windows.Forms.ToolStripItem[] { 
          this.tsmiDelete,
          this.tsmiEdit,
          this.tsmiCopy});
            // Количество миллисекунд, приходящихся на один пиксель
            msPerPixel = 24 * 60 * 60 * 1000.0 / ((location.Columns[1].Width + 1) *
                (location.ColumnCount - 1) -
                location.RowHeadersWidth + 21);

            // Создание label
            iLabel = new Label();

            // Перевод координат интервала (DateTime) в координаты label (int)
            TimeToCoord();

            iLabel.BackColor = Color.Red;
            iLabel.Text = "";

            iLabel.ContextMenuStrip = cmsPopup;
            iLabel.MouseMove += new MouseEventHandler(iLabel_MouseMove);
            iLabel.MouseDown += new MouseEventHandler(iLabel_MouseDown);
            iLabel.MouseUp += new MouseEventHandler(iLabel_MouseUp);
            iLabel.DoubleClick += new EventHandler(iLabel_DoubleClick);
            location.Controls.Add(iLabel);
        }
        #endregion

        #region клонирование

        /// <summary>
        /// Метод, "клонирующий" интервал расчетов
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {

            Interval a;
            a = new Interval(creator, location, st,lInterval,field);
            // The new Interval is built with the same ScheduleTask, and only then is st replaced
            // with a copy, so the clone's bar position comes from the original task while its
            // later edits go to the copy.
            a.st = (ScheduleTask)this.st.Clone();
            return a;
        }
        /// <summary>
        /// Метод, "клонирующий" интервал расчетов, у которого изменилось расписание
        /// </summary>
        /// <param name="dow"></param>
        /// <returns></returns>
        public object Clone(int dow)
        {

            // A new ScheduleTask is made for the given day with the same times and IsUsed flag, so
            // a slot can be copied to another weekday without changing the original.
            ScheduleTask newTask = new ScheduleTask(dow, st.StartTime, st.EndTime);
            newTask.IsUsed = st.IsUsed;
            return new Interval(creator, location, newTask,lInterval,field);
        }
        #endregion 


        #region Отработка нажатий в контенстном меню

        /// <summary>
        /// Вызов события для копирования интервала расчета
        /// </summary>
        void tsmiCopy_MouseUp(object sender, MouseEventArgs e)
        {
            // Listeners get a copy of the task, so changes they make do not reach this bar.
            this.OnIntervalCopy((ScheduleTask)this.st.Clone());
        }
        private void OnIntervalCopy(ScheduleTask sender)
        {
            if (intervalCopy != null)
            {
                try
                {
                    intervalCopy(sender);
                }
                catch
                {
                }
            }
        }
        
        /// <summary>
        /// Вызов события редактирования интервала расчета
        /// </summary>
        void tsmiEdit_MouseUp(object sender, MouseEventArgs e)
        {
            EditInterval();
        }
        
        /// <summary>
        /// Приведение в соответствии с новыми координатами интервала расчета
        /// </summary>
        public void TimeToCoord()
        {
            // Перевод координат интервала (DateTime) в координаты label (int)
            position = new Point(Decimal.ToInt32(Decimal.Round((decimal)(st.StartTime.TimeOfDay.TotalMilliseconds / msPerPixel))) + location.RowHeadersWidth,
                st.DOW * location.Rows[1].Height + 8);
            dimensions = new Size(Decimal.ToInt32(Decimal.Round((decimal)((st.EndTime.TimeOfDay - st.StartTime.TimeOfDay).TotalMilliseconds / msPerPixel))), 10);
            // A start equal to or after the end would give a zero or negative width, so the bar is
            // kept at least one pixel wide and can still be seen and grabbed.
            if (dimensions.Width < 1)
            {
                dimensions = new Size(1, 10);
            }

            // Задание координат для интервала в соответствии с вычисленными координатами
            iLabel.Location = position;
            iLabel.Size = dimensions;
        }

        /// <summary>
        /// Вызов окна редактирования интервала расчета при нажатии два раза левой кнопкой мыши по интервалу
        /// </summary>
        private void iLabel_DoubleClick(object sender, EventArgs e)
        {
            EditInterval();
        }
        /// <summary>
        /// Открытие окна редактирования интервалов
        /// </summary>
        private void EditInterval()
        {
            // IntervalChangeStarted is raised before the dialog opens, in the same way as at the
            // start of a mouse drag.
            this.OnIntervalChangeStarted(this);
            // Считываем извлеченное раписание расчета
            DateTime start = st.StartTime;
            DateTime end = st.EndTime;
            int d = st.DOW;
            AddInterval change = new AddInterval(st,creator);
            change.StartPosition = FormStartPosition.CenterParent;
            if (change.ShowDialog() == DialogResult.OK)
            {
                // The dialog's task replaces st before TryAddInterval checks for conflicts. If the
                // check fails, the saved start, end and day are written back into that new task
                // object.
                st = change.scheduleTask;
                if (!creator.TryAddInterval(this, true))
                {
                    st.StartTime = start;
                    st.EndTime = end;
                    st.DOW = d;
                    MessageBox.Show("Невозможно изменить интервал",
                        "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // IntervalChanged is raised before TimeToCoord, so handlers see the new times
                // while the bar is still drawn at the old place.
                this.OnIntervalChanged(this);
                TimeToCoord();
            }
        
        }
        #endregion
        /// <summary>
        /// Метод, освобождающий ресурсы интервала
        /// </summary>
        public void Dispose()
        {
            tsmiDelete.Dispose();
            cmsPopup.Dispose();
            if (location != null)
            {
                // The label is taken off the grid before it is disposed.
                location.Controls.Remove(iLabel);
            }
            iLabel.Dispose();
        }

        #region Обработка событий

        /// <summary>
        /// Удаление интервала расчета
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsmiDelete_MouseUp(object sender,
            MouseEventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(Messages.RemoveOneIntervalQuestion, Messages.IntervalRemoveConfirmation, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                creator.DeleteInterval(this);
            }
        }
        /// <summary>
        /// Событие: левую кнопку мыши отпустили
        /// </summary>
        private void iLabel_MouseUp(object sender, MouseEventArgs e)
        {

            // Only the left button finishes a drag; a right click opens the context menu and
            // leaves bMouseDown as it is.
            if (e.Button != MouseButtons.Left) return;
            // Кнопку уже отпустили - изменяем необходимые флаги
            bMouseDown = false;

            // Далее делаем  интервал "прикрепленным" к тайм-сетке
            if (iLabel.Left < location.RowHeadersWidth)
            {
                iLabel.Left = location.RowHeadersWidth + 1;
            }
            else if (iLabel.Left + iLabel.Width > field.Width)
            {
                iLabel.Left = field.Width - iLabel.Width;
            }

            // Определяем, в какую строку попадает начало интервала
            int ny = Decimal.ToInt32(Decimal.Round(((decimal)iLabel.Top - 4) / location.Rows[1].Height));
            st.DOW = ny;
            ysnap = ny * location.Rows[1].Height + 8;
            // Задаем интервал расчетов
            if (iLabel.Top < 0)
            {
                iLabel.Top = 8;
            }
            else if (iLabel.Top + iLabel.Height +8 > field.Height)
            {
                iLabel.Top = field.Height - iLabel.Height - 7;
            }
            else
            {
                iLabel.Top = ysnap;
            }
            iLabel.BackColor = Color.Red;
            lInterval.Visible = false;
            this.OnIntervalChanged(this);
        }

        /// <summary>
        /// Метод, вызывающий событие IntervalChangeStarted
        /// </summary>
        /// <param name="sender">Объект, в котором вызывается событие </param>
        private void OnIntervalChangeStarted(Interval sender)
        {
            if (intervalChangeStarted != null)
            {
                try
                {
                    intervalChangeStarted(sender);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Метод, вызывающий событие IntervalChanged
        /// </summary>
        /// <param name="sender">Объект, в котором вызывается событие </param>
        private void OnIntervalChanged(Interval sender)
        {
            if (intervalChanged != null)
            {
                try
                {
                    intervalChanged(sender);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Метод, вызывающий событие IntervalChanging
        /// </summary>
        /// <param name="sender">Объект, в котором вызывается событие </param>
        /// <param name="rect">Текущие координаты интервала</param>
        private void OnIntervalChanging(Interval sender, Rectangle rect)
        {
            if (intervalChanging != null)
            {
                try
                {
                    intervalChanging(sender, rect);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Отработка события: левую кнопку мыши нажали
        /// </summary>
        private void iLabel_MouseDown(object sender, MouseEventArgs e)
        {
            // Событие сработает, только если нажата именно левая кнопка мыши
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            bMouseDown = true;

            // Считывание координат точки, в которой нажали левую кнопку
            startPoint = new Point(e.X, e.Y);
            // Сохранение исходных координат и размеров интервала
            startPosition = iLabel.Location;
            startSize = new Size(iLabel.Width, iLabel.Height);
            startDow = st.DOW;

            // The label shows the times held in st when the button is pressed; during the drag
            // CoordToTime updates it.
            lInterval.Text = st.StartTime.ToString("HH:mm:ss") + " - " + st.EndTime.ToString("HH:mm:ss");
            lInterval.Top = iLabel.Top+location.Top+15;
            lInterval.Left = iLabel.Left + location.Left+80;
            lInterval.Visible = true;

            iLabel.BackColor = Color.SlateBlue;
            // Clearing the grid selection keeps grid cells from staying highlighted while the bar
            // is dragged over them.
            location.ClearSelection();
            this.OnIntervalChangeStarted(this);
        }

        /// <summary>
        /// Отработка события - перемещение мыши (с нажатой или не нажатой левой кнопкой мыши)
        /// </summary>
        private void iLabel_MouseMove(object sender, MouseEventArgs e)
        {
            // Левая кнопка мыши не нажата, просто изменяем вид курсора
            if (!bMouseDown)
            {
                // The two pixels at each end act as resize grips: at Left <= 1 the left edge
                // moves, at Right >= Width - 2 the right edge moves, anywhere else the whole bar
                // moves. operation is only set while no button is down, so it stays fixed during a
                // drag.
                if (e.X <= 1)
                {
                    iLabel.Cursor = Cursors.SizeWE;
                    operation = -1;
                    return;
                }
                else if (e.X >= iLabel.Width - 2)
                {
                    iLabel.Cursor = Cursors.SizeWE;
                    operation = 1;
                    return;
                }
                else
                {
                    iLabel.Cursor = Cursors.SizeAll;
                    operation = 0;
                    return;
                }
            }

            // Помещаем мышь в какую-то точку компонента
            if (startPoint.X != e.X || startPoint.Y != e.Y)
            {
                int nx = iLabel.Left;
                int nw = iLabel.Width;
                int ny = iLabel.Top;
                Point coord = location.Parent.Parent.PointToClient(Cursor.Position);

                // The time label is flipped to the left of the cursor when it would run past the
                // right edge of the Master control.
                if (creator.Master.Width < coord.X + 10+lInterval.Width)
                {
                    lInterval.Left = coord.X - 70;
                }
                else
                {
                    lInterval.Left = coord.X + 10;
                }
                lInterval.Top = coord.Y + 20;

                switch (operation)
                {
                    // Находимся на левом краю интервала
                    // Производим растягивание интервала
                    case -1:
                        nx = iLabel.Left - (startPoint.X - e.X);
                        nw = nw + (startPoint.X - e.X);
                        // When the left edge would cross into the row headers or shrink the bar
                        // below one pixel, that step is ignored, but the times are still
                        // recomputed from the unchanged bar.
                        if (nx > location.RowHeadersWidth && nw >= 1)
                        {
                            iLabel.Left = nx;
                            iLabel.Width = nw;
                        }
                        CoordToTime();
                        break;
                    // Находимся над центральной областью интервала
                    // Перемещаем интервал
                    case 0:
                        nx = iLabel.Left - (startPoint.X - e.X);
                        ny = iLabel.Top - (startPoint.Y - e.Y);
                        // When a move would cross a side limit, the bar is clamped to the limit
                        // instead of being left in place, so a fast drag still lands exactly on
                        // the edge.
                        if (nx > location.RowHeadersWidth && nx + nw < field.Width - 1)
                        {
                            iLabel.Left = nx;
                        }
                        else
                        {
                            if (nx <= location.RowHeadersWidth)
                            {
                                iLabel.Left = location.RowHeadersWidth + 1;
                            }

                            if (nx + nw >= field.Width - 1)
                            {
                                iLabel.Left = field.Width - iLabel.Width - 1;
                            }
                        }
                        if (ny > 0 && ny + iLabel.Height < field.Height)
                        {
                            iLabel.Top = ny;
                        }
                        else
                        {
                            if (ny <= 0)
                            {
                                iLabel.Top = 1;
                            }
                            if (ny + iLabel.Height >= field.Height)
                            {
                                iLabel.Top = field.Height - iLabel.Height - 1;
                            }
                        }
                        CoordToTime();
                        break;
                    // Находимся над правым краем интервала
                    // Производим растягивание интервала
                    case 1:
                        // Right - Left equals Width, so this adds e.X - Width: how far the cursor
                        // is past the right edge.
                        nw = nw + (e.X - (iLabel.Right - iLabel.Left));
                        if (nx + nw < field.Width-1 && nw >= 1)
                        {
                            iLabel.Width = nw;
                        }
                        CoordToTime();
                        break;
                }

                Rectangle NewPosition = new Rectangle(iLabel.Location, iLabel.Size);
                // The 6 extra pixels go only to listeners of IntervalChanging; the bar itself is
                // not resized.
                NewPosition.Height += 6;
                this.OnIntervalChanging(this, NewPosition);
            }
        }
        /// <summary>
        /// Метод, возвращающий старые координаты интервала
        /// </summary>
        public void UndoIntervalChange()
        {
            iLabel.Location = startPosition;
            iLabel.Size = startSize;
            st.DOW = startDow;
            // After the bar is put back, the times are read again from its old pixels, so they may
            // differ from the times it had before the drag by the rounding of msPerPixel.
            CoordToTime();
        }

        /// <summary>
        /// Перевод координат интервала label в координаты start и end (DateTime)
        /// </summary>
        private void CoordToTime()
        {
            // A bar pinned against the left limit, where MouseUp and MouseMove put it at
            // RowHeadersWidth + 1, is read as exactly midnight, so the one-pixel offset does not
            // turn into a start time a few seconds after 00:00.
            if (iLabel.Left == location.RowHeadersWidth + 1) st.StartTime = st.StartTime.Subtract(st.StartTime.TimeOfDay);
            else
            {
                // Only the time of day is replaced; the date part of StartTime is kept, and the
                // new offset is the pixel distance from the row headers times msPerPixel.
                st.StartTime = st.StartTime.Subtract(st.StartTime.TimeOfDay);
                st.StartTime = st.StartTime.AddMilliseconds(
                    (iLabel.Left - location.RowHeadersWidth) * msPerPixel);
            }
            // A bar whose right edge reaches the grid edge is read as 23:59 rather than a computed
            // time, which keeps EndTime inside the same day instead of rolling over to the next
            // midnight.
            if (iLabel.Right == location.Width - 2)
            {
                st.EndTime = st.EndTime.Subtract(st.EndTime.TimeOfDay);
                st.EndTime = st.EndTime.AddHours(23);
                st.EndTime = st.EndTime.AddMinutes(59);
            }
            else
            {
                // The end comes from the right edge (Left + Width), not from Width alone, so a
                // move changes both times while a left-edge resize changes only the start.
                st.EndTime = st.EndTime.Subtract(st.EndTime.TimeOfDay);
                st.EndTime = st.EndTime.AddMilliseconds(
                    (iLabel.Left + iLabel.Width - location.RowHeadersWidth) * msPerPixel);
            }
            lInterval.Text = st.StartTime.ToString("HH:mm:ss") + " - " + st.EndTime.ToString("HH:mm:ss");


        }

        #endregion

    }

}
