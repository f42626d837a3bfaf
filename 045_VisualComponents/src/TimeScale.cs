/*
 * Draws a horizontal time scale with a draggable slider, on which recorded time spans appear as
 * coloured blocks. Fill and Refresh take a list of spans, and SetTimeBounds or the bound
 * properties set the visible window. After each change ComputeContinuousTimePeriods merges the
 * spans into continuous periods clipped to that window and rebuilds one label per period. Times
 * map linearly to pixels across the hidden lblScale: the slider's centre is the current time, and
 * TimeToScale converts in both directions. Geometry reads and writes wait briefly on the
 * scaleAccessible event and skip their work if it stays busy. Dragging the slider raises
 * CurrentTimeChanged on every move.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VisualComponents
{
	/// <summary>
	/// Компонент круговой шкалы.
	/// </summary>
	public class TimeScale : UserControl
	{
        #region Fields

        #region TEMP
        /// <summary>
        /// Merged periods that fall inside the current window, rebuilt by
        /// ComputeContinuousTimePeriods; timePeriodLabel holds one label per period in the same
        /// order and is used for the drag hit test and CheckIsDataExistFingerPosition.
        /// </summary>
        List<TimeSpanBound> continuousTimePeriods = new List<TimeSpanBound>();
        List<Label> timePeriodLabel = new List<Label>();
        DateTime lastSendTime = DateTime.MinValue;
        #endregion 

		/// <summary>
		/// Делегат для модификации значения указателя положения мыши в шкале (потокобезопасность).
		/// </summary>
		/// <param name="left">Значение.</param>
		private delegate void SetFingerPositionDelegate(object left);
		/// <summary>
		/// Делегат для срабатывания события выбора времени.
		/// </summary>
		/// <param name="sender">Инициатор события.</param>
		/// <param name="currentTime">Значение времени, над которым поставили мышь.</param>
		public delegate void CurrentTimeChangedDelegate(object sender, DateTime currentTime);

		/// <summary>
		/// Assigned in TimeScale_Load; the TimeToScale setter invokes it to move the slider on the
		/// UI thread when called from another thread.
		/// </summary>
		private SetFingerPositionDelegate setFingerPosition;

        // Список времен интервалов
        private List<VideoSource.TimeSpanBound> sourceTimeSpanBounds;
		/// <summary>
		/// MinValue and MaxValue mean "no explicit bound"; LeftTimeBound and RightTimeBound then
		/// fall back to the first span's low bound and the last span's high bound.
		/// </summary>
		private DateTime leftTimeBound = DateTime.MinValue;
		private DateTime rightTimeBound = DateTime.MaxValue;
        // Абсолютное время
		private DateTime absoluteTime = DateTime.MinValue;

        // Нужно ли отображать центральную линию
        protected bool paintCentralLine;

		/// <summary>
		/// Показывать всплывающие подсказки.
		/// </summary>
		protected bool showToolTip = true;
		/// <summary>
		/// Показывать значение времени над бегунком во время его перемещения.
		/// </summary>
		protected bool showValueWhileMove = true;
		/// <summary>
		/// Формат даты для отображения в подсказках над бегущей меткой времени.
		/// </summary>
		protected string dateFormat = "dd.MM.yyyy HH:mm:ss.fff";
		/// <summary>
		/// Last DragOver screen point, used to ignore repeated events with an unchanged position.
		/// </summary>
		private Point prevMousePoint = new Point();
		/// <summary>
		/// Set in panel_DragEnter only when the dragged data is pbFinger; null means no slider drag
		/// is in progress.
		/// </summary>
		private PictureBox movedFinger = null;
		/// <summary>
		/// Point where the left button went down on the panel or a period label; Point.Empty means
		/// no press, so a press at exactly (0,0) also counts as none.
		/// </summary>
		private Point tmpLocation;
		/// <summary>
		/// Cursor clip in force before a drag began, restored in panel_DragDrop.
		/// </summary>
		private Rectangle cursorClip;
		// Продолжительность интервала (мс)
		private int durationMilliseconds;
		// Событие изменения текущего времени
		private CurrentTimeChangedDelegate currentTimeChangedHandlers;
		// Для синхронизации модификации класса
		AutoResetEvent scaleAccessible = new AutoResetEvent(true);

		private IContainer components;
		/// <summary>
		/// Hidden reference label whose Left and Width define the pixel range the window of time
		/// maps onto; period labels copy its top, height, colours and border.
		/// </summary>
		private Label lblScale;
		private ToolTip toolTip;
		private Label lblMessage;
		private Panel panel;
		/// <summary>
		/// The slider; its centre (Left + Width / 2) is the pixel of the current time.
		/// </summary>
		private PictureBox pbFinger;
	#endregion // Fields
  
	#region Properties
		/// <summary>
		/// Основной цвет минимального сегмента шкалы.
		/// </summary>
		[Category("Appearance")]
		[RefreshProperties(RefreshProperties.Repaint), Browsable(true), Description("Основной цвет шкалы")]
		public Color ScaleForeColor
		{
			get { return lblScale.ForeColor; }
			set
			{
				// Period labels take colours only when ComputeContinuousTimePeriods creates them,
				// so the blocks already shown keep their old colour until the next rebuild.
				lblScale.ForeColor = value;
				Invalidate(true);
			}
		}
		/// <summary>
		/// Фоновый цвет минимального сегмента шкалы.
		/// </summary>
		[Browsable(true), RefreshProperties(RefreshProperties.Repaint), Category("Appearance"), Description("Фоновый цвет шкалы")]
		public Color ScaleBackColor
		{
			get { return lblScale.BackColor; }
			set
			{
                lblScale.BackColor = value;
                Invalidate(true);
			}
		}
		/// <summary>
		/// Левая граница шкалы во времени.
		/// </summary>
		public DateTime LeftTimeBound
		{
			get
			{
				// The fallback reads the sorted source list, so it changes as Fill or Refresh
				// change the spans.
				if (leftTimeBound == DateTime.MinValue)
				{
					if (sourceTimeSpanBounds == null || sourceTimeSpanBounds.Count <= 0)
						return DateTime.MinValue;
					else
						return sourceTimeSpanBounds[0].lowBound;
				}
				else
					return leftTimeBound;
			}
			set
			{
				if (value != leftTimeBound)
				{
					// SetTimeBounds ignores a right bound that is not after the left, so the right
					// bound is pushed one minute past the new left; e.g. right 10:00 and new left
					// 10:05 give a right bound of 10:06.
					if (value >= rightTimeBound)
						rightTimeBound = value.AddMinutes(1);
					SetTimeBounds(value, rightTimeBound);
				}
			}
		}
		/// <summary>
		/// Правая граница шкалы во времени.
		/// </summary>
		public DateTime RightTimeBound
		{
			get
			{
				if (rightTimeBound == DateTime.MaxValue)
				{
					if (sourceTimeSpanBounds == null || sourceTimeSpanBounds.Count <= 0)
						return DateTime.MaxValue;
					else
						return sourceTimeSpanBounds[sourceTimeSpanBounds.Count - 1].highBound;
				}
				else
					return rightTimeBound; 
			}
			set
			{
				if (value != rightTimeBound)
				{
					// A right bound at or before the left moves the stored left to one minute
					// before it; when no left is stored, the new right bound is moved one minute
					// later instead.
					if (value <= leftTimeBound)
					{
						if (leftTimeBound != DateTime.MinValue)
							leftTimeBound = value.AddMinutes(-1);
						else
							value = value.AddMinutes(1);
					}
					// The stored field is passed, not the property, so an unset left bound stays
					// unset and keeps falling back to the first span.
					SetTimeBounds(leftTimeBound, value);
				}
			}
        }
        /// <summary>
        /// Продолжительность интервала (мс)
        /// </summary>
        public int DurationMilliseconds { get { return durationMilliseconds; } }
        /// <summary>
        /// Текущее время (мс)
        /// </summary>
        public double CurrentTimeMilliseconds
        {
            get
            {
                // An explicitly set absolute time is measured from LeftTimeBound directly, without
                // pixel rounding.
                if (absoluteTime != DateTime.MinValue)
                    return (CurrentAbsoluteTime - LeftTimeBound).TotalMilliseconds;
                else
                {
                    double currentTime = 0;
                    if (LeftTimeBound != DateTime.MinValue && durationMilliseconds > 0 && lblScale.Width > 0)
                    {
                        lock (pbFinger)
                        {
                            // Pixel offset of the slider centre scaled to the duration; e.g.
                            // lblScale.Left 5, Width 200, slider Left 100 and Width 10 give centre
                            // 105, offset 100 px, and with 60000 ms that is 30000 ms. This uses a
                            // monitor on pbFinger, not scaleAccessible.
                            currentTime = Math.Round(1.0 * (pbFinger.Left + pbFinger.Width / 2 - lblScale.Left) * durationMilliseconds / lblScale.Width);
                        }
                    }
                    else
                        return 0;
                    return currentTime;
                }
            }
        }
		/// <summary>
		/// Текущая точка времени.
		/// </summary>
		public DateTime CurrentAbsoluteTime
		{
			get
			{
				if (absoluteTime != DateTime.MinValue)
					return absoluteTime;
				else
					return TimeToScale;
			}
			set
			{
				// Ignored while the panel is hidden. Otherwise the exact time is kept so reads
				// return it rather than the pixel-rounded one, and the slider is moved;
				// CurrentTimeChanged is not raised.
				if(panel.Visible == true)
				{
					absoluteTime = value;
					TimeToScale = value;
				}
			}
		}
		/// <summary>
		/// Текущая точка времени на шкале.
		/// </summary>
		private DateTime TimeToScale
		{
			get
			{
				if (LeftTimeBound != DateTime.MinValue && durationMilliseconds > 0 && lblScale.Width > 0)
				{
					// If the lock is not free within 10 ms the position is reported as MinValue,
					// which every caller in this class treats as "no position".
					if (scaleAccessible.WaitOne(10, false))
					{
						try
						{
							// Inverse of the setter: the slider centre's offset within lblScale is
							// scaled to milliseconds and added to the left bound.
							return LeftTimeBound.AddMilliseconds(1.0 * (pbFinger.Left + pbFinger.Width / 2 - lblScale.Left) / lblScale.Width * durationMilliseconds);
						}
                        catch (ThreadAbortException)
                        {
                            return DateTime.MinValue;
                        }
						catch (Exception exc)
						{
							throw new ScaleValueCalculateException(exc);
						}
						finally
						{
							scaleAccessible.Set();
						}
					}
				}
				return DateTime.MinValue;
			}
			set
			{
				// Times before the left bound are ignored; times past the right bound are not
				// clamped here, which SetTimeBounds does itself.
				if (LeftTimeBound != DateTime.MinValue && durationMilliseconds > 0 && lblScale.Width > 0 && LeftTimeBound <= value)
				{
					if (scaleAccessible.WaitOne(15, false))
					{
						try
						{
							// Left edge that puts the slider centre on the time; e.g.
							// lblScale.Left 5, slider Width 10, 30000 ms into a 60000 ms window
							// over 200 px gives 5 - 5 + 100 = 100.
							int left = lblScale.Left - pbFinger.Width / 2 + (int)((value - LeftTimeBound).TotalMilliseconds * lblScale.Width / durationMilliseconds);
							if (left != pbFinger.Left)
							{
								if (InvokeRequired)
									Invoke(setFingerPosition, left);
								else
									SetFingerPosition(left);
							}
						}
                        catch (ThreadAbortException)
                        { }
						catch (Exception exc)
						{
							throw new ScaleValueSetException(exc);
						}
						finally
						{
							scaleAccessible.Set();
						}
					}
				}
			}
		}
		/// <summary>
		/// Показывать значения при наведении курсора на бегунок.
		/// </summary>
		[Category("Appearance")]
		[RefreshProperties(RefreshProperties.Repaint), Browsable(true), Description("Показывать значения при наведении курсора на бегунок")]
		public bool ShowToolTip
		{
			get { return showToolTip; }
			set { showToolTip = value; }
		}
		/// <summary>
		/// Показывать значения при перемещении бегунка.
		/// </summary>
		[Category("Appearance")]
		[RefreshProperties(RefreshProperties.Repaint), Browsable(true), Description("Показывать значения при перемещении")]
		public bool ShowValueWhileMove
		{
			get { return showValueWhileMove; }
			set { showValueWhileMove = value; }
		}
		/// <summary>
		/// Формат даты для отображения в подсказках над бегущей меткой времени.
		/// </summary>
		[Category("Appearance")]
		[RefreshProperties(RefreshProperties.Repaint), Browsable(true), Description("Формат даты, отображаемой во всплывающих подсказках")]
		public string ToolTipDateFormat
		{
			get { return dateFormat; }
			set { dateFormat = value; }
		}
        /// <summary>
        /// Показывать или нет центральную линию на шкале
        /// </summary>
        [Category("Appearance")]
        [RefreshProperties(RefreshProperties.Repaint), Browsable(true), Description("Показывать центральную линию на шкале")]
        public bool ShowCentralLine
        {
            // Invalidating the panel makes panel_Paint draw or omit the line.
            get { return paintCentralLine; }
            set
            {
                paintCentralLine = value;
                panel.Invalidate();
            }
        }
		/// <summary>
		/// Стиль границы шкалы.
		/// </summary>
		[Category("Appearance")]
		[RefreshProperties(RefreshProperties.Repaint), Browsable(true), Description("Тип видимой границы шкалы")]
		public BorderStyle ScaleBorderStyle
		{
			get { return lblScale.BorderStyle; }
			set
			{
                // Period labels already built get the new border as well, and labels built later
                // copy it from lblScale.
                lblScale.BorderStyle = value;
                if (timePeriodLabel != null)
                    foreach (Label lbl in timePeriodLabel)
                        lbl.BorderStyle = value;
                panel.BorderStyle = value;
				this.BorderStyle = value;
                Invalidate();
			}
		}

        public new bool Enabled
        {
            get { return base.Enabled; }
            // Forwards to the base property, so the base EnabledChanged event still drives
            // TimeScale_EnabledChanged, which swaps the slider image.
            set
            {
                base.Enabled = value;
            } 
        }

		/// <summary>
		/// False after Fill finds no period inside the window.
		/// </summary>
		[Browsable(false)]
		public bool IsSliderVisible { get { return pbFinger.Visible; } }
		#endregion // Properties

		#region Constructor
		public TimeScale()
		{
			InitializeComponent();

			// Lays out the scale and slider at once when the control reports design mode.
			if (DesignMode)
				OnResize(EventArgs.Empty);
		}
		private void TimeScale_Load(object sender, EventArgs e)
		{           
			// The hint label is moved from the panel to the parent so it can show below the
			// control; Bottom is in the parent's coordinates. Without a parent it is removed and
			// not shown anywhere.
			panel.Controls.Remove(lblMessage);

			if(Parent != null)
			{
				Parent.Controls.Add(lblMessage);
				lblMessage.Top = Bottom + 2;
			}

			setFingerPosition = new SetFingerPositionDelegate(SetFingerPosition);
			// Needs setFingerPosition to exist first, since the slider can be moved from other
			// threads afterwards.
			SetFingerToStart();
		}
		#endregion // Constructor
		#region Methods

		#region Public

		/// <summary>
		/// Поместить бегунок в начало шкалы.
		/// </summary>
		public void SetFingerToStart()
		{
			// OnResize insets lblScale by half the slider width, so this left edge puts the slider
			// centre on the first pixel of the scale.
			pbFinger.Left = panel.DisplayRectangle.Left;
            // With no spans and no left bound this stores MinValue, so CurrentAbsoluteTime falls
            // back to the slider position.
            absoluteTime = LeftTimeBound;
		}
        /// <summary>
        /// Поставить ползунок на начало записи
        /// В случае добавления параметра isSendEvent для явной передачи в сам ползунок определяется параметрами запуска
        /// </summary>
        public void SetFingerToDataBegin(bool isSendEvent)
        {
            // Goes to the low bound of the first merged period, or to the scale start when no
            // period is in the window.
            if (continuousTimePeriods != null && continuousTimePeriods.Count > 0)
                CurrentAbsoluteTime = continuousTimePeriods[0].lowBound;
            else
                SetFingerToStart();
            // Raising the event also clears the stored absolute time, so listeners get the
            // slider's pixel-derived time.
            if(isSendEvent)
                OnCurrentTimeChanged();
        }
        public void SetFingerToDataBegin()
        {
            SetFingerToDataBegin(false);
        }
        /// <summary>
        /// Поставить ползунок на конец записи
        /// В случае добавления параметра isSendEvent для явной передачи в сам ползунок определяется параметрами запуска
        /// </summary>
        public void SetFingerToDataEnd(bool isSendEvent)
        {
            // Goes to the high bound of the last merged period, or to the scale start when none
            // exists.
            if (continuousTimePeriods != null && continuousTimePeriods.Count > 0)
                CurrentAbsoluteTime = continuousTimePeriods[continuousTimePeriods.Count - 1].highBound;
            else
                SetFingerToStart();
            if(isSendEvent)
                OnCurrentTimeChanged();
        }
        public void SetFingerToDataEnd()
        {
            SetFingerToDataEnd(false);
        }
        #endregion

        #region Private 
		/// <summary>
		/// Установка левой координаты указателя положения курсора.
		/// </summary>
		/// <param name="left">Значение.</param>
		private void SetFingerPosition(object left)
		{
			// Runs on the UI thread, directly or through Invoke with the boxed int from the
			// TimeToScale setter.
			pbFinger.Left = (int)left;
		}
		/// <summary>
		/// Заполнить шкалу.
		/// </summary>
		/// <param name="timeSpanBounds">Список временных отрезков.</param>
		public void Fill(List<VideoSource.TimeSpanBound> timeSpanBounds)
		{
			// MinValue and MaxValue reset the stored bounds to "unset", so the window spans all
			// the given data.
			Fill(timeSpanBounds, DateTime.MinValue, DateTime.MaxValue);
		}
		/// <summary>
		/// Заполнить шкалу.
		/// </summary>
		/// <param name="timeSpanBounds">Список временных отрезков.</param>
		/// <param name="leftTimeBound">Граница шкалы слева.</param>
		/// <param name="rightTimeBound">Граница шкалы справа.</param>
		public void Fill(List<VideoSource.TimeSpanBound> timeSpanBounds, DateTime leftTimeBound, DateTime rightTimeBound)
		{
			// The finger's time is read before the new spans and bounds change LeftTimeBound and
			// durationMilliseconds, then the finger is put back at that time under the new scale.
			DateTime currentTime = TimeToScale;
            // The caller's list is kept by reference and sorted in place; Refresh later adds to it
            // and changes its items. The bound fallbacks and the merge walk read it in this sorted
            // order.
            sourceTimeSpanBounds = timeSpanBounds;
			sourceTimeSpanBounds.Sort(new TimeSpanBoundComparer());

			// When the given right bound is not after the left, the previous bounds are kept.
			if (rightTimeBound > leftTimeBound)
			{
				this.leftTimeBound = leftTimeBound;
				this.rightTimeBound = rightTimeBound;
			}

            ComputeContinuousTimePeriods();
            // The slider is hidden when no span reaches into the window.
            pbFinger.Visible = continuousTimePeriods.Count > 0;

            if (pbFinger.Visible && currentTime != DateTime.MinValue)
                TimeToScale = currentTime;
		}

		/// <summary>
		/// Обновить шкалу (добавить новые данные).
		/// </summary>
		/// <param name="timeSpanBounds">Список временных отрезков.</param>
		public void Refresh(List<VideoSource.TimeSpanBound> timeSpanBounds)
		{
			Refresh(timeSpanBounds, DateTime.MinValue, DateTime.MaxValue);
		}
		/// <summary>
		/// Обновить шкалу (добавить новые данные).
		/// </summary>
		/// <param name="timeSpanBounds">Список временных отрезков.</param>
		/// <param name="leftTimeBound">Граница шкалы слева.</param>
		/// <param name="rightTimeBound">Граница шкалы справа.</param>
		public void Refresh(List<VideoSource.TimeSpanBound> timeSpanBounds, DateTime leftTimeBound, DateTime rightTimeBound)
		{
			// An empty update changes nothing, not even the bounds.
			if (timeSpanBounds.Count == 0) 
				return;
			bool computeContinuousTimePeriods = false;

			// If the lock is not free within 20 ms the spans are not merged, but a change of
			// bounds below still takes effect.
			if (scaleAccessible.WaitOne(20, false))
			{
				try
				{
					foreach (VideoSource.TimeSpanBound tsBound in timeSpanBounds)
					{
						bool find = false;
						foreach (VideoSource.TimeSpanBound srcTsBound in sourceTimeSpanBounds)
						{
							// Spans are matched by start time; a matching span only has its end
							// updated in place, and a new start is appended at the end of the list
							// without re-sorting.
							if (srcTsBound.lowBound == tsBound.lowBound)
							{
								if (srcTsBound.highBound != tsBound.highBound)
								{
									srcTsBound.highBound = tsBound.highBound;
									computeContinuousTimePeriods = true;
								}
								find = true;
								break;
							}
						}
						if (!find)
						{
							sourceTimeSpanBounds.Add(tsBound);
							computeContinuousTimePeriods = true;
						}
					}
				}
                catch (ThreadAbortException)
                { }
				catch (Exception exc)
				{
					throw new ScaleSettingsUpdateException(exc);
				}
				finally
				{
					scaleAccessible.Set();
				}
			}

			// Read before the rebuild changes the scale, so the slider can be put back on the same
			// time.
			DateTime currentTime = TimeToScale;
			if (rightTimeBound > leftTimeBound)
			{
				if (this.leftTimeBound != leftTimeBound || this.rightTimeBound != rightTimeBound)
				{
					this.leftTimeBound = leftTimeBound;
					this.rightTimeBound = rightTimeBound;
					computeContinuousTimePeriods = true;
				}
			}

			// The labels are rebuilt only when a span or a bound actually changed.
			if (computeContinuousTimePeriods)
			{
                ComputeContinuousTimePeriods();

                if (currentTime != DateTime.MinValue)
                    TimeToScale = currentTime;
            }
		}
		/// <summary>
		/// Установить левую и правую границы временной шкалы.
		/// </summary>
		/// <param name="leftTimeBound">Левая граница шкалы.</param>
		/// <param name="rightTimeBound">Правая граница шкалы.</param>
        public void SetTimeBounds(DateTime leftTimeBound, DateTime rightTimeBound)
        {
            if (rightTimeBound > leftTimeBound)
            {
                #region Изменения ползунка
                if (this.leftTimeBound != leftTimeBound || this.rightTimeBound != rightTimeBound)
                {
                    // Read before the bounds change, so the slider keeps its time under the new
                    // scale.
                    DateTime currentTime = TimeToScale;

                    this.leftTimeBound = leftTimeBound;
                    this.rightTimeBound = rightTimeBound;

                    ComputeContinuousTimePeriods();

                    if (currentTime != DateTime.MinValue)
                    {
                        // Clamped into the new window; e.g. a slider at 10:30 with new bounds
                        // 10:40 to 11:40 is placed at 10:40.
                        if (currentTime < leftTimeBound)
                            TimeToScale = leftTimeBound;
                        else if(currentTime > rightTimeBound)
                            TimeToScale = rightTimeBound;
                        else
                            TimeToScale = currentTime;
                    }
                }
                #endregion
            }
        }

		/// <summary>
		/// Вычислить непрерывные подпериоды в пределах установленного периода.
		/// </summary>
		private void ComputeContinuousTimePeriods()
		{
			// If the lock is not free within 20 ms nothing is rebuilt and the old labels stay.
			if (scaleAccessible.WaitOne(20, false))
			{
				try
				{
					// Uses the properties, so unset bounds fall back to the extents of the spans.
					durationMilliseconds = (int)((RightTimeBound - LeftTimeBound).TotalMilliseconds);

					// Old labels are unhooked, removed from the panel and disposed before new ones
					// are built.
					continuousTimePeriods.Clear();
					foreach (Label lbl in timePeriodLabel)
					{
						lbl.MouseDoubleClick -= lblScale_MouseDoubleClick;
						lbl.MouseMove -= label_MouseMove;
						lbl.MouseDown -= label_MouseDown;
						lbl.MouseUp -= label_MouseUp;

						panel.Controls.Remove(lbl);
						lbl.Dispose();
					}
					panel.Invalidate();
					timePeriodLabel.Clear();

					// The return inside try still releases the lock through finally, leaving the
					// scale with no blocks.
					if (sourceTimeSpanBounds == null || sourceTimeSpanBounds.Count == 0 || durationMilliseconds == 0)
						return;

					lblScale.Visible = false;
					// секунд в одном пикселе, по шкале. Ведь именно таким критерием мы и определяем непрерывность: 
					// если "красные кубики" находятся на расстоянии более, чем 0.5 пикселя на экране - это уже разные 
					// непрерывные записи
					double pixelFraction = durationMilliseconds / 1000.0 / lblScale.Width;
					// Максимальный зазор в пикселях, который мы можем принять за "еще одно место на экране, с записью".
					// 2 - потому что два "красных кубика" должны на экране отображаться как два. Т.е. допускаем зазор
					// между ними в 1 пиксел
					int maxGap = (int)(pixelFraction * 2);

					// The first loop finds the first span that reaches into the window. A span
					// ending before the left bound is skipped; one straddling the left bound is
					// clipped to start there, and if it also passes the right bound it alone
					// covers the whole window and the second loop is skipped; a span starting at
					// or after the left bound is added as is.
					int j = 1;
					for (int i = 0; i < sourceTimeSpanBounds.Count; i++)
					{
                        //First period
                        if (LeftTimeBound > sourceTimeSpanBounds[i].lowBound)
                        {
                            if (LeftTimeBound > sourceTimeSpanBounds[i].highBound)
                            {
                                j = j + 1;
                                continue;
                            }
                            else
                            {
                                if (RightTimeBound < sourceTimeSpanBounds[i].highBound)
                                {
                                    continuousTimePeriods.Add(new TimeSpanBound(LeftTimeBound, RightTimeBound));
                                    j = sourceTimeSpanBounds.Count;
                                    break;
                                }
                                else
                                    continuousTimePeriods.Add(new TimeSpanBound(LeftTimeBound, sourceTimeSpanBounds[i].highBound));
                                j = i + 1;
                                break;
                            }
                        }
                        else
                            continuousTimePeriods.Add(new TimeSpanBound(sourceTimeSpanBounds[i].lowBound, sourceTimeSpanBounds[i].highBound));
                        j = i + 1;
                        break;
                    }


					// Each later span is merged into the first period it intersects within maxGap,
					// widening that period and clipping its end to the right bound; otherwise it
					// starts a new period clipped to the right bound, and the walk stops at a span
					// starting after the right bound.
					for (int i = j; i < sourceTimeSpanBounds.Count; i++)
					{
						TimeSpanBound sourceTimeSpanBound = null;

						foreach (TimeSpanBound continuousTimePeriod in continuousTimePeriods)
						{
							if (continuousTimePeriod.IntersectsWith(sourceTimeSpanBounds[i], maxGap))
							{
								sourceTimeSpanBound = continuousTimePeriod;
								break;
							}
						}

						if (sourceTimeSpanBound != null)
						{
							if (sourceTimeSpanBounds[i].lowBound < sourceTimeSpanBound.lowBound)
								sourceTimeSpanBound.lowBound = sourceTimeSpanBounds[i].lowBound;
							if (sourceTimeSpanBounds[i].highBound > sourceTimeSpanBound.highBound)
								sourceTimeSpanBound.highBound = sourceTimeSpanBounds[i].highBound;
							// Если правая граница выходит за установленные рамки...
							if (sourceTimeSpanBound.highBound > RightTimeBound)
								sourceTimeSpanBound.highBound = RightTimeBound;
						}
						else
						{
							// Если левая граница выходит за установленные рамки - считать, что левая 
							// граница не найдена - выходим из цикла
							if (sourceTimeSpanBounds[i].lowBound > RightTimeBound)
								break;

							// Искать можно по левой границе пока не попадет в текущие рамки шкалы,
							// по этой причине возможно выбрать правую границу за установленными рамками
							// если она попадет в пределы шкалы - отобразим этот кусок записи
							if (sourceTimeSpanBounds[i].highBound > RightTimeBound)
								continuousTimePeriods.Add(new TimeSpanBound(sourceTimeSpanBounds[i].lowBound, RightTimeBound));
							else
								continuousTimePeriods.Add(new TimeSpanBound(sourceTimeSpanBounds[i].lowBound, sourceTimeSpanBounds[i].highBound));
						}
					}

					SuspendLayout();
					foreach (TimeSpanBound tsb in continuousTimePeriods)
					{
						Label lbl = new Label();
						lbl.BackColor = ScaleBackColor;
						lbl.ForeColor = ScaleForeColor;
                        lbl.BorderStyle = lblScale.BorderStyle;
						// Offset in seconds divided by seconds per pixel; e.g. a period 540 s
						// after the left bound at 18 s per pixel starts 30 px into lblScale.
						lbl.Left = (int)(lblScale.Left + (tsb.lowBound - LeftTimeBound).TotalSeconds / pixelFraction);
						lbl.Top = lblScale.Top;
						lbl.Height = lblScale.Height;

						// A period of positive length is at least 1 px wide, one of zero length
						// gets width 0, and a label running past lblScale's right edge is cut back
						// to it.
						lbl.Width = 0;
						double period = (tsb.highBound - tsb.lowBound).TotalSeconds / pixelFraction;
						if (period > 0)
							lbl.Width = (int)Math.Max(1.0, period);
						if (lbl.Right > lblScale.Right)
							lbl.Width = Math.Max(0, lbl.Width - (lbl.Right - lblScale.Right));

						lbl.MouseDoubleClick += new MouseEventHandler(lblScale_MouseDoubleClick);
						lbl.MouseMove += new MouseEventHandler(label_MouseMove);
						lbl.MouseDown += new MouseEventHandler(label_MouseDown);
						lbl.MouseUp += new MouseEventHandler(label_MouseUp);

						timePeriodLabel.Add(lbl);

						// Invoke adds the label on the panel's thread and waits until it is done.
						// It runs directly when already on that thread or before the panel has a handle.
						if (panel.InvokeRequired)
							panel.Invoke(new MethodInvoker (delegate { panel.Controls.Add(lbl); }));
						else
							panel.Controls.Add(lbl);

						// Keeps the hint label above the new blocks while it is still inside the
						// panel.
						lblMessage.BringToFront();
					}
					ResumeLayout(true);
				}
                catch (ThreadAbortException)
                { }
				catch (Exception exc)
				{
					throw new ScaleSettingsUpdateException(exc);
				}
				finally
				{
					scaleAccessible.Set();
				}
			}
		}
		#endregion // Public/Private
		#region Event handling
		/// <summary>
		/// The tooltip is set only when its text differs from the current time.
		/// </summary>
		private void pbFinger_MouseEnter(object sender, EventArgs e)
		{
			if (pbFinger.Image != Properties.Resources.SliderMouseOver)
				pbFinger.Image = Properties.Resources.SliderMouseOver;

			if (ShowToolTip)
			{
				if (toolTip.GetToolTip(sender as PictureBox) != CurrentAbsoluteTime.ToString(dateFormat))
					toolTip.SetToolTip(sender as PictureBox, CurrentAbsoluteTime.ToString(dateFormat));
			}
		}

		private void pbFinger_MouseLeave(object sender, EventArgs e)
		{
			// While the left button is still held the pressed image stays.
			if (Control.MouseButtons != MouseButtons.Left && pbFinger.Image != Properties.Resources.SliderNormal)
				pbFinger.Image = Properties.Resources.SliderNormal;
		}

		private void pbFinger_MouseDown(object sender, MouseEventArgs e)
		{
			if (pbFinger.Visible)
			{
				// DoDragDrop blocks until the drag ends while the panel drag handlers move the
				// slider. The result is Move only when the last DragOver left the slider over a
				// period label, so a drop off the recorded blocks puts the slider back.
				if ((e.Button & System.Windows.Forms.MouseButtons.Left) == MouseButtons.Left)
				{
					if (pbFinger.Image != Properties.Resources.SliderPressed)
						pbFinger.Image = Properties.Resources.SliderPressed;

					Point saveLocation = pbFinger.Location;
					lblMessage.Visible = ShowValueWhileMove;
					if (pbFinger.DoDragDrop(pbFinger, DragDropEffects.Move) != DragDropEffects.Move)
						pbFinger.Location = saveLocation;
					else
					{
						if (ShowToolTip)
						{
							if (toolTip.GetToolTip(panel) != CurrentAbsoluteTime.ToString(dateFormat))
								toolTip.SetToolTip(panel, CurrentAbsoluteTime.ToString(dateFormat));
						}
					}
					lblMessage.Visible = false;
				}
				else
				{
					if (ShowToolTip)
					{
						if (toolTip.GetToolTip(panel) != CurrentAbsoluteTime.ToString(dateFormat))
							toolTip.SetToolTip(panel, CurrentAbsoluteTime.ToString(dateFormat));
					}
				}
			}
		}

		/// <summary>
		/// Shows the hover image once the button is released over the slider.
		/// </summary>
		private void pbFinger_MouseUp(object sender, MouseEventArgs e)
		{
			if (pbFinger.Image != Properties.Resources.SliderMouseOver)
				pbFinger.Image = Properties.Resources.SliderMouseOver;
		}

		private void panel_DragEnter(object sender, DragEventArgs e)
		{
			// Raises the control's own MouseDown with a synthetic left press so listeners see the
			// drag begin.
			OnMouseDown(new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 0, 0, 0));

			PictureBox pb = e.Data.GetData(typeof(PictureBox)) as PictureBox;
			// Only a drag of this control's slider sets up the drag state.
			if (pb != null && (PictureBox)e.Data.GetData(typeof(PictureBox)) == pbFinger)
			{
                #region Настройка курсора
				movedFinger = pb;
				(sender as Panel).Controls.Add(movedFinger);
				movedFinger.BringToFront();
				cursorClip = Cursor.Clip;
				// Clips the cursor to a 1 px high strip along the bottom of lblScale in screen
				// coordinates, so the mouse moves only across the width of the scale.
				Cursor.Clip = lblScale.RectangleToScreen(new Rectangle(lblScale.ClientRectangle.Left, lblScale.ClientRectangle.Bottom, lblScale.ClientRectangle.Width, 1));
                #endregion
			}
		}

		private void panel_DragOver(object sender, DragEventArgs e)
		{
			if (e.AllowedEffect == DragDropEffects.Move)
			{
				if (!e.Data.GetDataPresent(typeof(PictureBox)))
				{
					e.Effect = DragDropEffects.None;
				}
				else
				{
					if (movedFinger != null)
					{
						// DragOver repeats while the mouse rests; an unchanged point is ignored.
						if (e.X == prevMousePoint.X && e.Y == prevMousePoint.Y)
							return;
						prevMousePoint = new Point(e.X, e.Y);

						Panel p = (Panel)sender;
						// Drag event coordinates are in screen space and are converted to panel
						// coordinates.
						Point cp = p.PointToClient(new Point(e.X, e.Y));
						if (cp.X < lblScale.Left || cp.X > lblScale.Right)
						{
							e.Effect = DragDropEffects.None;
							return;
						}
						// Проверка на перекрытие ползунка и кубиков.
						Rectangle rc = new Rectangle(cp.X - movedFinger.Width / 2, movedFinger.Top, movedFinger.Width, movedFinger.Height);
						bool intersects = false;
						foreach (Label lbl in timePeriodLabel)
						{
							if (rc.IntersectsWith(new Rectangle(lbl.Location, lbl.Size)))
							{
								intersects = true;
								break;
							}
						}
						// Двигаем ползунок по шкале
						movedFinger.Left = cp.X - movedFinger.Width / 2;
						// Выводим сообщение
						lblMessage.Text = TimeToScale.ToString(dateFormat);
						if (Parent != null)
							cp = Parent.PointToClient(new Point(e.X, e.Y));
						// The hint sits 15 px right of the cursor in parent coordinates, or is
						// right-aligned 2 px inside the control when it would pass Right; e.g.
						// cursor 180, hint width 60, Right 209 gives 209 - 60 - 2 = 147.
						lblMessage.Left = ((cp.X + 15 + lblMessage.Width <= Right) ? (cp.X + 15) : (Right - lblMessage.Width - 2));

						// Lets the control repaint inside the blocking drag loop.
						Application.DoEvents();

						// Fired on every move, which also clears the stored absolute time.
						OnCurrentTimeChanged();
						e.Effect = intersects ? DragDropEffects.Move : DragDropEffects.None;
					}
				}
			}
		}

		private void panel_DragDrop(object sender, DragEventArgs e)
		{
			if (movedFinger != null)
			{
				movedFinger = null;
			}

			// Restores the cursor clip saved in panel_DragEnter.
			Cursor.Clip = cursorClip;

			OnMouseUp(new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 0, 0, 0));

			// Chooses the hover image when the drop point lies on the slider, the normal image
			// otherwise.
			if (pbFinger.RectangleToScreen(pbFinger.ClientRectangle).Contains(panel.PointToScreen(new Point(e.X, e.Y))))
			{
				if (pbFinger.Image != Properties.Resources.SliderMouseOver)
					pbFinger.Image = Properties.Resources.SliderMouseOver;
			}
			else
				pbFinger.Image = Properties.Resources.SliderNormal;
		}

		private void panel_DragLeave(object sender, EventArgs e)
		{
			// Reuses the drop handling, which does not read the event data, so leaving the panel
			// also restores the clip and clears the drag state.
			panel_DragDrop(sender, new DragEventArgs(null, 0, 0, 0, DragDropEffects.None, DragDropEffects.None));
		}

		private void label_MouseMove(object sender, MouseEventArgs e)
		{
			if ((e.Button & System.Windows.Forms.MouseButtons.Left) == MouseButtons.Left)
			{
				// A horizontal move with the left button held after a press on a block or the
				// panel starts the same slider drag as pbFinger_MouseDown.
				if (e.Location.X != tmpLocation.X && !tmpLocation.Equals(Point.Empty) && pbFinger.Visible)
				{
					Point saveLocation = pbFinger.Location;
					lblMessage.Visible = ShowValueWhileMove;
					if (pbFinger.DoDragDrop(pbFinger, DragDropEffects.Move) != DragDropEffects.Move)
						pbFinger.Location = saveLocation;
					else
					{
						if (ShowToolTip)
						{
							if (toolTip.GetToolTip(panel) != CurrentAbsoluteTime.ToString(dateFormat))
								toolTip.SetToolTip(panel, CurrentAbsoluteTime.ToString(dateFormat));
						}
					}
					lblMessage.Visible = false;
				}
			}
		}

		private void panel_MouseMove(object sender, MouseEventArgs e)
		{
			label_MouseMove(sender, e);
		}

		private void label_MouseUp(object sender, MouseEventArgs e)
		{
			// Clearing the press point stops later moves from starting a drag.
			tmpLocation = Point.Empty;
		}

		private void label_MouseDown(object sender, MouseEventArgs e)
		{
			tmpLocation = e.Location;
		}

		private void panel_MouseDown(object sender, MouseEventArgs e)
		{
			tmpLocation = e.Location;
		}

		private void panel_MouseUp(object sender, MouseEventArgs e)
		{
			tmpLocation = Point.Empty;
		}

		private void OnCurrentTimeChanged()
		{
			// Cleared so the reported time and later reads come from the slider pixel, not from a
			// time set earlier.
			absoluteTime = DateTime.MinValue;

			try
			{
				if (currentTimeChangedHandlers != null)
					currentTimeChangedHandlers(this, TimeToScale);
			}
            catch (ThreadAbortException)
            { }
			catch (Exception exc)
			{
				// Handler exceptions are published and not rethrown to the drag or the caller.
				ExceptionManager.Publish(exc);
			}
		}
		/// <summary>
		/// Событие выбора времени.
		/// </summary>
		public event CurrentTimeChangedDelegate CurrentTimeChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				// Removing before adding means a handler subscribed twice is still called only
				// once.
				currentTimeChangedHandlers -= value;
				currentTimeChangedHandlers += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				currentTimeChangedHandlers -= value;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Отношение положения указателя времени к ширине шкалы.
			double pbRelation = 1.0 * pbFinger.Left / (lblScale.Left + lblScale.Width);

			if (scaleAccessible.WaitOne(20, false))
			{
				try
				{
					// lblScale is inset by half the slider width on each side, so the slider
					// centre can reach both ends of the scale.
					lblScale.Left = panel.DisplayRectangle.Left + pbFinger.Width / 2;
					lblScale.Width = panel.DisplayRectangle.Width - pbFinger.Width;
					lblScale.Height = (int)(panel.DisplayRectangle.Height * 0.5);
					// Vertically centred at half the panel height; e.g. a 28 px panel gives height
					// 14 and top 14 - 7 = 7, and a 27 px panel gives height 13 and top 13 - 6 + 1
					// = 8.
					lblScale.Top = panel.DisplayRectangle.Top + panel.DisplayRectangle.Height / 2 - lblScale.Height / 2 + (lblScale.Height % 2 == 0 ? 0 : 1);

					pbFinger.Top = panel.DisplayRectangle.Top;
					pbFinger.Height = panel.DisplayRectangle.Height;

					lblMessage.Top = Bottom + 2;
				}
				catch (ThreadAbortException)
				{ }
				finally
				{
					scaleAccessible.Set();
				}
			}

			// Blocks depend on lblScale's width and are rebuilt for the new size.
			ComputeContinuousTimePeriods();
			// Example: slider Left 100 with an old right edge of 200 gives 0.5; a new right edge
			// of 300 puts it at 150.
			pbFinger.Left = (int)(pbRelation * (lblScale.Left + lblScale.Width));
		}

		private void lblScale_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			Label lbl = sender as Label;
			// Converts the point from the sender's coordinates to the control's and raises the
			// control's own double-click.
			Point p = PointToClient(lbl.PointToScreen(e.Location));
			OnMouseDoubleClick(new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta));
		}

        private void panel_Paint(object sender, PaintEventArgs e)
        {
            // Draws in ScaleBackColor across the clip rectangle at half its height.
            if(paintCentralLine)
                e.Graphics.DrawLine(new Pen(ScaleBackColor),
                    e.ClipRectangle.Left,
                    e.ClipRectangle.Height / 2,
                    e.ClipRectangle.Right,
                    e.ClipRectangle.Height / 2);
        }

		private void panel_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			OnMouseDoubleClick(e);
		}
		#endregion // Event handling
		#region public methods
		/// <summary>
        /// Метод возвращающий значение соответствующее расположению ползунка на таймлайне
		/// </summary>
		public DateTime GetValueByPoint(int locationX)        
		{
			DateTime result = DateTime.MinValue;
			if (LeftTimeBound != DateTime.MinValue && durationMilliseconds > 0 && lblScale.Width > 0)
			{
				// Takes the x of the time point itself, not the slider's left edge; e.g. x 105
				// with lblScale.Left 5, Width 200 and 60000 ms gives 30000 ms after the left
				// bound. Returns MinValue when the scale is not set.
				result = LeftTimeBound.AddMilliseconds(1.0 * (locationX - lblScale.Left) / lblScale.Width * durationMilliseconds);
			}
			return result;
		}
        public bool CheckIsDataExistFingerPosition(int locationX)
        {
            bool result = false;
            foreach (Label lbl in timePeriodLabel)
            {
                Rectangle rc = new Rectangle(lbl.Location, lbl.Size);
                // Only x matters, since y is the label's own top; Rectangle.Contains includes the
                // left edge but not the right, so labels of width 0 never match.
                if (rc.Contains(locationX, lbl.Location.Y))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Метод возвращающий текущую координату ползунка
        /// </summary>
		public int GetFingerPosition()
		{
			// Centre pixel of the slider in panel coordinates, the form GetValueByPoint and
			// CheckIsDataExistFingerPosition accept.
			return pbFinger.Left + pbFinger.Width / 2;
		}
		#endregion

        private void TimeScale_EnabledChanged(object sender, EventArgs e)
        {
            // The slider shows the inactive image while the control is disabled.
            if (Enabled)
                pbFinger.Image = Properties.Resources.SliderNormal;
            else
                pbFinger.Image = Properties.Resources.SliderInactive;
        }

        private void panel_MouseLeave(object sender, EventArgs e)
        {
            OnMouseLeave(e);
        }

		protected override void Dispose(bool disposing)
		{
			// The container owns toolTip, so it is disposed with it.
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout; OnResize replaces the sizes and positions of lblScale and the slider.
		/// lblScale starts hidden and disabled, and the panel fills the control and accepts drops.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			lblScale = new Label();
			toolTip = new ToolTip(components);
			lblMessage = new Label();
			panel = new Panel();
			pbFinger = new PictureBox();
			panel.SuspendLayout();
			((ISupportInitialize)pbFinger).BeginInit();
			SuspendLayout();
			// 
			// lblScale
			// 
			lblScale.AllowDrop = true;
			lblScale.BackColor = Color.Red;
			lblScale.BorderStyle = BorderStyle.Fixed3D;
			lblScale.Enabled = false;
			lblScale.Location = new Point(18, 9);
			lblScale.Name = "lblScale";
			lblScale.Size = new Size(185, 10);
			lblScale.TabIndex = 0;
			lblScale.Visible = false;
			lblScale.MouseDoubleClick += new MouseEventHandler(lblScale_MouseDoubleClick);
			// 
			// lblMessage
			// 
			lblMessage.AutoSize = true;
			lblMessage.BackColor = SystemColors.Info;
			lblMessage.BorderStyle = BorderStyle.FixedSingle;
			lblMessage.ForeColor = SystemColors.ControlDarkDark;
			lblMessage.Location = new Point(6, 26);
			lblMessage.Name = "lblMessage";
			lblMessage.Size = new Size(67, 15);
			lblMessage.TabIndex = 2;
			lblMessage.Text = "Сообщение";
			lblMessage.TextAlign = ContentAlignment.MiddleLeft;
			lblMessage.Visible = false;
			// 
			// panel
			// 
			panel.AllowDrop = true;
			panel.Controls.Add(pbFinger);
			panel.Controls.Add(lblMessage);
			panel.Controls.Add(lblScale);
			panel.Dock = DockStyle.Fill;
			panel.Location = new Point(0, 0);
			panel.Name = "panel";
			panel.Size = new Size(209, 28);
			panel.TabIndex = 4;
			panel.DragDrop += new DragEventHandler(panel_DragDrop);
			panel.DragEnter += new DragEventHandler(panel_DragEnter);
			panel.DragOver += new DragEventHandler(panel_DragOver);
			panel.DragLeave += new EventHandler(panel_DragLeave);
			panel.Paint += new PaintEventHandler(panel_Paint);
			panel.MouseDoubleClick += new MouseEventHandler(panel_MouseDoubleClick);
			panel.MouseDown += new MouseEventHandler(panel_MouseDown);
			panel.MouseLeave += new EventHandler(panel_MouseLeave);
			panel.MouseMove += new MouseEventHandler(panel_MouseMove);
			panel.MouseUp += new MouseEventHandler(panel_MouseUp);
			// 
			// pbFinger
			// 
			pbFinger.BackColor = Color.Transparent;
			pbFinger.Image = Properties.Resources.SliderNormal;
			pbFinger.Location = new Point(6, 3);
			pbFinger.Name = "pbFinger";
			pbFinger.Size = new Size(10, 23);
			pbFinger.SizeMode = PictureBoxSizeMode.StretchImage;
			pbFinger.TabIndex = 3;
			pbFinger.TabStop = false;
			pbFinger.MouseDown += new MouseEventHandler(pbFinger_MouseDown);
			pbFinger.MouseEnter += new EventHandler(pbFinger_MouseEnter);
			pbFinger.MouseLeave += new EventHandler(pbFinger_MouseLeave);
			pbFinger.MouseUp += new MouseEventHandler(pbFinger_MouseUp);
			// 
			// TimeScale
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			BorderStyle = BorderStyle.FixedSingle;
			Controls.Add(panel);
			Name = "TimeScale";
			Size = new Size(209, 28);
			Load += new EventHandler(TimeScale_Load);
			EnabledChanged += new EventHandler(TimeScale_EnabledChanged);
			panel.ResumeLayout(false);
			panel.PerformLayout();
			((ISupportInitialize)pbFinger).EndInit();
			ResumeLayout(false);
		}
		#endregion // Methods
	}
}
