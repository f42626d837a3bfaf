/*
 * Draws a digital clock as a user control: six time digits with two blinking colons, six date
 * digits with two dots, and an optional abbreviated weekday name. Digit values live in Character
 * lists and their screen positions in parallel Rectangle lists, so index i of a value list is
 * drawn into index i of the matching rectangle list. The constructor fills the values, and a
 * one-second timer replaces changed digits, flips the colon state and invalidates the control.
 * Resizing enforces a fixed aspect ratio and recomputes every rectangle through
 * CalculateRectangles, and Clock_Paint then draws each list in the configured colors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Peldatro.ApplicationEnviroment;
using System.Timers;

namespace DigitalClock
{
    public partial class Clock : UserControl
    {
        /// <summary>
        /// displayMode, inverseDateTimePosition, displayDigitBackGround and displayDayOfWeek start
        /// at the values named in their properties' DefaultValue attributes, which the designer
        /// uses to decide what to serialize.
        /// </summary>
        private DisplayMode displayMode = DisplayMode.TimeWithDate;
        private bool inverseDateTimePosition = false;
        private bool displayDigitBackGround = true;
        private bool displayDayOfWeek = true;
        private Color digitTimeColor = Color.White;
        private Color digitTimeBackColor = Color.Silver;
        private Color digitDateColor = Color.White;
        private Color digitDateBackColor = Color.Silver;
        private Color digitDayOfWeekColor = Color.White;
        private Color digitDayOfWeekBackColor = Color.Silver;

        /// <summary>
        /// Size recorded after the previous resize; Clock_SizeChanged compares it with the new size
        /// to tell which side changed.
        /// </summary>
        private Size lastSize = new Size();
        /// <summary>
        /// Layout lists rebuilt by the Calculate methods, ordered left to right to match the value
        /// lists below.
        /// </summary>
        private List<Rectangle> timeRectangles = new List<Rectangle>();
        private List<Rectangle> dateRectangles = new List<Rectangle>();
        private List<Rectangle> colonRectangles = new List<Rectangle>();
        private List<Rectangle> pointsRectangles = new List<Rectangle>();
        /// <summary>
        /// Only the X and Y of this box are used when drawing, while its width and height drive the
        /// font search.
        /// </summary>
        private Rectangle dayOfWeekRectangle = new Rectangle();

        /// <summary>
        /// timeValues holds hour, minute and second digits as tens then units, and dateValues holds
        /// day, month and two-digit year the same way. Both lists also serve as lock objects shared
        /// between the timer handler and the Init methods.
        /// </summary>
        private List<Character> timeValues = new List<Character>();
        private List<Character> dateValues = new List<Character>();
        private List<Character> colonValues = new List<Character>();
        private List<Character> pointsValues = new List<Character>();
        private string dayOfWeekValue = "";
        /// <summary>
        /// CalculateDateOfWeekFont replaces this with a size fitted to dayOfWeekRectangle, keeping
        /// only the family name and unit of this starting font.
        /// </summary>
        private Font dayOfWeekFont = new Font("Consolas", 8.25f, GraphicsUnit.Point);

        /// <summary>
        /// Set after a resize so the next paint redraws the background itself; cleared only when
        /// OnPaintBackground fills with BackColor.
        /// </summary>
        private bool invalidateBackGround;
        /// <summary>
        /// Flipped on each timer tick; when false the paint swaps the colon colors, so the colons
        /// blink in one-second steps.
        /// </summary>
        private bool colonActive = true;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread when no SynchronizingObject
        /// is set, which is why the value lists are locked.
        /// </summary>
        System.Timers.Timer invalidateTimer = new System.Timers.Timer();

        /// <summary>
        /// The LicenseManager check also answers inside a constructor, where DesignMode is still
        /// false.
        /// </summary>
        protected bool IsDesignMode
        {
            get
            {
                if (DesignMode)
                    return true;

                return LicenseManager.UsageMode == LicenseUsageMode.Designtime;
            }
        }

        [DefaultValue(DisplayMode.TimeWithDate)]
        [Browsable(true), Description("Определяет режим отображения часов. Только время, только дата, время и дата."),
		RefreshProperties(RefreshProperties.Repaint)]
        public DisplayMode DisplayMode
        {
            get
            {
                return displayMode;
            }
            set
            {
                displayMode = value;
                // Rebuilds the time digits and lays out their rectangles again only for modes that
                // show time. Date values are left as they are.
                if (value == DisplayMode.OnlyTime || value == DisplayMode.TimeWithDate)
                {
                    InitTime();
                    CalculateRectangles();
                }
            }
        }

        /// <summary>
        /// The setters below only store their value; layout that depends on it changes on the next
        /// CalculateRectangles, which runs on resize or on a time-showing DisplayMode change.
        /// </summary>
        [Browsable(true), DefaultValue(false), 
		RefreshProperties(RefreshProperties.Repaint)]
        public bool InverseDateTimePosition
        {
            get
            {
                return inverseDateTimePosition;
            }
            set
            {
                inverseDateTimePosition = value;
            }
        }

        [Browsable(true), DefaultValue(true), 
		RefreshProperties(RefreshProperties.Repaint)]
        public bool DisplayDigitBackGround
        {
            get
            {
                return displayDigitBackGround;
            }
            set
            {
                displayDigitBackGround = value;
            }
        }

        [Browsable(true), DefaultValue(true), 
		RefreshProperties(RefreshProperties.Repaint)]
        public bool DisplayDayOfWeek
        {
            get
            {
                return displayDayOfWeek;
            }
            // CalculateDateRectangles reads this to reserve three digit widths for the weekday, so
            // a change shows up only after the next layout.
            set
            {
                displayDayOfWeek = value;
            }
        }

        /// <summary>
        /// Time colors are used for both digits and colons; an inactive colon uses the pair
        /// swapped.
        /// </summary>
        [Browsable(true), 
		RefreshProperties(RefreshProperties.Repaint)]
        public Color DigitTimeColor
        {
            get
            {
                return digitTimeColor;
            }
            set
            {
                digitTimeColor = value;
            }
        }

        [Browsable(true), 
		RefreshProperties(RefreshProperties.Repaint)]
        public Color DigitTimeBackColor
        {
            get
            {
                return digitTimeBackColor;
            }
            set
            {
                digitTimeBackColor = value;
            }
        }

        /// <summary>
        /// The date digits use both date colors, while the dots are drawn with DigitDateColor for
        /// both arguments.
        /// </summary>
        [Browsable(true), 
		RefreshProperties(RefreshProperties.Repaint)]
        public Color DigitDateColor
        {
            get
            {
                return digitDateColor;
            }
            set
            {
                digitDateColor = value;
            }
        }

        [Browsable(true), 
		RefreshProperties(RefreshProperties.Repaint)]
        public Color DigitDateBackColor
        {
            get
            {
                return digitDateBackColor;
            }
            set
            {
                digitDateBackColor = value;
            }
        }

        /// <summary>
        /// The weekday text is drawn with DigitDayOfWeekColor through a new SolidBrush on each
        /// paint.
        /// </summary>
        [Browsable(true), 
		RefreshProperties(RefreshProperties.Repaint)]
        public Color DigitDayOfWeekColor
        {
            get
            {
                return digitDayOfWeekColor;
            }
            set
            {
                digitDayOfWeekColor = value;
            }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.Repaint)]
        public Color DigitDayOfWeekBackColor
        {
            get
            {
                return digitDayOfWeekBackColor;
            }
            set
            {
                digitDayOfWeekBackColor = value;
            }
        }

        /// <summary>
        /// The field default is TimeWithDate, so this branch runs and time, date and weekday values
        /// exist before any layout is computed.
        /// </summary>
        public Clock()
        {
            if (displayMode == DisplayMode.TimeWithDate)
            {
                InitTime();
                InitDate();
                InitDayOfWeek();
            }

            // lastSize is taken before InitializeComponent sets the designed 150 by 86 size. The
            // SizeChanged handler is attached after that assignment, so the designed size does not
            // trigger it.
            lastSize = Size;

            InitializeComponent();

            // Ticks start right away, including when the control is hosted in a designer.
            StartTimer();
        }

        /// <summary>
        /// Keeps width and height at a 15 to 6.6 ratio. If only one side changed, the other follows
        /// it: height 66 with unchanged width gives width round(66 / 6.6 × 15) = 150, and width 300
        /// with unchanged height gives height round(300 / 15 × 6.6) = 132. If both sides changed,
        /// the side that exceeds the ratio is reduced.
        /// </summary>
        private void Clock_SizeChanged(object sender, EventArgs e)
        {
            //? Пропорция сторон
            double ROW = 15.0;
            double COLUMN = 6.6;

            // Выравнивание размеров: 
            // сначала высота под ширину, потом ширина под высоту
            if (lastSize.Width == Size.Width || lastSize.Height == Size.Height)
            {
                if (lastSize.Width == Size.Width)
                    Width = (int)Math.Round(Height / COLUMN * ROW, 0);
                else
                    Height = (int)Math.Round(Width / ROW * COLUMN, 0);
            }
            else
            {
                if (Height < Math.Round(Width / ROW * COLUMN, 0))
                    Width = (int)Math.Round(Height / COLUMN * ROW, 0);
                else
                    Height = (int)Math.Round(Width / ROW * COLUMN, 0);
            }

            // На случай, если высота окажется слишком маленькой
            if (Height < COLUMN * 5.0)
                Size = new Size((int)Math.Round(ROW * 5, 0), (int)Math.Round(COLUMN * 5, 0));

            // lastSize is stored only after the adjustments, including the 75 by 33 minimum
            // applied below a height of 33 (5 × 6.6), so the next call compares against the
            // corrected size.
            lastSize = Size;
            CalculateRectangles();
            // Asks Clock_Paint to redraw the background before drawing the digits at their new
            // positions.
            invalidateBackGround = true;
            Invalidate();
        }

        /// <summary>
        /// With a BackgroundImage the image is stretched over the client area and the pending flag
        /// stays set, so every later paint redraws the image. Without one the area is filled with
        /// BackColor and the flag is cleared.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            if (BackgroundImage != null)
            {
                e.Graphics.DrawImage(BackgroundImage, ClientRectangle);
            }
            else
            {
                SolidBrush mBrush = new SolidBrush(BackColor);
                e.Graphics.FillRectangle(mBrush, ClientRectangle);

                invalidateBackGround = false;
            }
        }

        /// <summary>
        /// Drawing order is background (only when flagged), then time digits, colons, date digits,
        /// dots and weekday. Each value list is indexed into its rectangle list, so the rectangle
        /// list must be at least as long when painting.
        /// </summary>
        private void Clock_Paint(object sender, PaintEventArgs e)
        {
            if (invalidateBackGround)
                OnPaintBackground(e);

            // Anti-aliasing is on only for the clock drawing and is reset to Default at the end.
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // Цифры времени
            for (int i = 0; i < timeValues.Count; i++)
                timeValues[i].Display(e.Graphics, timeRectangles[i], digitTimeColor, digitTimeBackColor);

            // Разделители времени
            for (int i = 0; i < colonValues.Count; i++)
            {
                // Drawing the colon with its colors swapped, combined with the timer's toggle,
                // makes it blink.
                if (colonActive)
                    colonValues[i].Display(e.Graphics, colonRectangles[i], digitTimeColor, digitTimeBackColor);
                else
                    colonValues[i].Display(e.Graphics, colonRectangles[i], digitTimeBackColor, digitTimeColor);
            }

            // Цифры даты
            for (int i = 0; i < dateValues.Count; i++)
                dateValues[i].Display(e.Graphics, dateRectangles[i], digitDateColor, digitDateBackColor);

            // Разделители даты
            for (int i = 0; i < pointsValues.Count; i++)
                pointsValues[i].Display(e.Graphics, pointsRectangles[i], digitDateColor, digitDateColor);

            // День недели
            if (displayDayOfWeek)
            {
                // Only the top-left point of dayOfWeekRectangle is used; the text size comes from
                // the fitted dayOfWeekFont.
                e.Graphics.DrawString(dayOfWeekValue, 
                    dayOfWeekFont, 
                    new SolidBrush(digitDayOfWeekColor),
                    new PointF(dayOfWeekRectangle.X, dayOfWeekRectangle.Y)
                    );
            }
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
        }

        /// <summary>
        /// Расчет положения всех цифр
        /// </summary>
        private void CalculateRectangles()
        {
            Rectangle timeRect;
            Rectangle dateRect;
            Rectangle clientRect;
            // A Fixed3D border takes 2 pixels per side plus Padding. Other border styles use the
            // full ClientRectangle and ignore Padding.
            if (BorderStyle == System.Windows.Forms.BorderStyle.Fixed3D)
            {
                Rectangle borderRectangle = 
                    new Rectangle(
                        ClientRectangle.X + 2 + Padding.Left, 
                        ClientRectangle.Y + 2 + Padding.Top,
                        ClientRectangle.Width - 4 - Padding.Left - Padding.Right,
                        ClientRectangle.Height - 4 - Padding.Top - Padding.Bottom                        
                        );
                clientRect = borderRectangle;
            }
            else
            {
                clientRect = ClientRectangle;
            }

            switch (displayMode)
            {
                case DisplayMode.OnlyTime:
                    // Только время
                    timeRect = new Rectangle(
                        clientRect.X,
                        clientRect.Y,
                        clientRect.Width,
                        clientRect.Height);
                    CalculateTimeRectangles(timeRect);
                    break;

                case DisplayMode.OnlyDate:
                    // Только дата
                    dateRect = new Rectangle(
                        clientRect.X,
                        clientRect.Y,
                        clientRect.Width,
                        clientRect.Height);
                    CalculateDateRectangles(dateRect);
                    break;

                case DisplayMode.TimeWithDate:
                    // Время и дата
                    int separatorSize = 2;
                    // Time gets 55% and date 45% of the height left after a 2-pixel separator. For
                    // a 150 by 66 client area the time band is (int)(64 × 0.55) = 35 high; in
                    // normal order the date band starts at round(66 × 0.55) + 2 = 38 and is
                    // (int)(64 × 0.45) = 28 high.
                    double dateSpaceRatio = 0.45; // Коэффициент пространства под дату
                    double timeSpaceRatio = 0.55; // Коэффициент пространства под время
                    if (!inverseDateTimePosition)
                    {
                        timeRect = new Rectangle(
                            clientRect.X,
                            clientRect.Y,
                            clientRect.Width,
                            (int)((clientRect.Height - separatorSize) * timeSpaceRatio)
                            );
                    }
                    else
                    {
                        // Inverse order puts the date band at the top and starts the time band
                        // below 45% of the control's Height plus the separator.
                        timeRect = new Rectangle(
                            clientRect.X,
                            clientRect.Y + (int)Math.Round(Height * dateSpaceRatio, 0) + separatorSize,
                            clientRect.Width,
                            (int)((clientRect.Height - separatorSize) * timeSpaceRatio) );
                    }

                    // The returned box spans the laid-out time digits, and the date band takes its
                    // X and width, so the date row lines up with the time row.
                    timeRect = CalculateTimeRectangles(timeRect);

                    if (!inverseDateTimePosition)
                    {
                        dateRect = new Rectangle(
                            timeRect.X,
                            clientRect.Y + (int)Math.Round(clientRect.Height * timeSpaceRatio, 0) + separatorSize,
                            timeRect.Width,
                            (int)((clientRect.Height - separatorSize) * dateSpaceRatio) );
                    }
                    else
                    {
                        dateRect = new Rectangle(
                            timeRect.X,
                            clientRect.Y,
                            timeRect.Width,
                            (int)((clientRect.Height - separatorSize) * dateSpaceRatio) );
                    }
                    CalculateDateRectangles(dateRect);
                    break;
            }
        }

        /// <summary>
        /// Расчет положения цифр времени
        /// </summary>
        /// <param name="destRectangle">Прямоугольная область вывода</param>
        private Rectangle CalculateTimeRectangles(Rectangle destRectangle)
        {
            // Places digits at 0, 1.4, 3.4, 4.8, 6.8 and 8.2 digit widths and colons one fifth of
            // a width wide at 2.9 and 6.3, so the row ends at 9.2 widths. Clearing first keeps
            // repeated layouts from appending duplicates.
            timeRectangles.Clear();
            colonRectangles.Clear();

            // Пропорция высоты к ширине одной цифры
            double ratio = 1.8;

            // прямоугольник, ограничивающий все цифры времени
            int digitWidth = (int)Math.Round(destRectangle.Width / 9.6, 0);
            // For a 150 by 35 band, width is round(150 / 9.6) = 16 and height round(16 × 1.8) =
            // 29.
            int digitHeight = (int)Math.Round(digitWidth * ratio, 0);

            int X = destRectangle.Location.X;
            int Y = destRectangle.Location.Y;

            // Ужимание цифры до размеров сектора
            if (digitHeight > destRectangle.Height - 2 * (int)Math.Round(digitWidth / 5.0, 0))
            {
                // If the digit does not fit with a fifth-of-width margin above and below, its
                // height is cut to that space, its width follows from the ratio and the row is
                // centred horizontally. In the 150 by 35 example 29 does not exceed 35 − 2 × 3, so
                // the else branch adds 3 on the left and round(6 / 2) = 3 on top.
                digitHeight = destRectangle.Height - 2 * (int)Math.Round(digitWidth / 5.0, 0);
                digitWidth = (int)Math.Round(digitHeight / ratio, 0);
                X += (int)Math.Round((destRectangle.Width - digitWidth * 9.6) / 2.0, 0);
                Y += (int)Math.Round(digitWidth / 5.0, 0);
            }
            else
            {
                X += (int)Math.Round(digitWidth / 5.0, 0);
                Y += (int)Math.Round((destRectangle.Height - digitHeight) / 2.0, 0);
            }

            // Выравнивание цифр по центру

            // Десятки часов
            timeRectangles.Add(new Rectangle(
                X,
                Y,
                digitWidth,
                digitHeight));
            // Часы
            timeRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 1.4, 0),
                Y,
                digitWidth,
                digitHeight));

            //  Разделитель часов
            // Разделитель часов и минут
            colonRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 2.9, 0),
                Y,
                (int)Math.Round(digitWidth / 5.0, 0),
                digitHeight));

            // Десятки минут
            timeRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 3.4, 0),
                Y,
                digitWidth,
                digitHeight));
            // Минуты
            timeRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 4.8, 0),
                Y,
                digitWidth,
                digitHeight));

            //  Разделитель минут
            // Разделитель минут и секунд
            colonRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 6.3, 0),
                Y,
                (int)Math.Round(digitWidth / 5.0, 0),
                digitHeight));

            // Десятки секунд
            timeRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 6.8, 0),
                Y,
                digitWidth,
                digitHeight));
            // Секунды
            timeRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 8.2, 0),
                Y,
                digitWidth,
                digitHeight));

            // The box starts two fifths of a digit width left of the first digit and is ten widths
            // wide, giving X − 6 and width 160 in the example. Its Y is 0; CalculateRectangles
            // reads only X and Width.
            return new Rectangle(
                X - 2 * (int)Math.Round(digitWidth / 5.0, 0),
                0,
                (int)Math.Round(digitWidth * 10.0, 0),
                digitHeight);
        }

        /// <summary>
        /// Расчет положения цифр Даты
        /// </summary>
        /// <param name="destRectangle">Прямоугольная область вывода</param>
        private void CalculateDateRectangles(Rectangle destRectangle)
        {
            // Uses the same grid as the time, with dots in place of colons. When the weekday is
            // shown, three digit widths are reserved at the left, two of them for the weekday box.
            dateRectangles.Clear();
            pointsRectangles.Clear();

            // Пропорция высоты к ширине одной цифры
            double ratio = 1.8;

            // Коэффициент для первого вычисления размеров цифр
            // 9.6 цифр на весь экран, без дополнительного времени 
            double coeff = 9.6;

            // coeff is the row width in digit widths: 9.6 alone or 12.6 with the weekday. For a
            // 160 by 28 band with the weekday, width is (int)(160 / 12.6) = 12, truncated rather
            // than rounded, and height round(21.6) = 22.
            if (displayDayOfWeek)
                coeff += 3.0;

            // Предварительный расчет размера цифр
            int digitWidth = (int)(destRectangle.Width / coeff);
            int digitHeight = (int)Math.Round(digitWidth * ratio, 0);

            int X;
            int Y;
            X = destRectangle.Location.X;
            Y = destRectangle.Location.Y;
            // Если высота цифры окажется слишком большой, случается ужимание цифр
            if (digitHeight > destRectangle.Height - 2 * (int)Math.Round(digitWidth / 5.0, 0))
            {
                // In the example 22 fits under 28 − 4, so the else branch adds 2 to X and round(6
                // / 2) = 3 to Y. Horizontal centring happens after either branch.
                digitHeight = destRectangle.Height - 2 * (int)Math.Round(digitWidth / 5.0, 0);
                digitWidth = (int)Math.Round(digitHeight / ratio, 0);
                Y += (int)Math.Round(digitWidth / 5.0, 0);
            }
            else
            {
                X += (int)Math.Round(digitWidth / 5.0, 0);
                Y += (int)Math.Round((destRectangle.Height - digitHeight) / 2.0, 0);
            }
            // Centres a row of coeff widths: round((160 − 151.2) / 2) = 4 more pixels in the
            // example.
            X += (int)Math.Round((destRectangle.Width - digitWidth * coeff) / 2.0, 0);

            if (displayDayOfWeek)
            {
                // The font search measures against this box, so it must be assigned before
                // CalculateDateOfWeekFont runs and before X moves past it.
                dayOfWeekRectangle = new Rectangle(
                    destRectangle.Location.X,
                    destRectangle.Location.Y + 2 * (int)Math.Round(digitWidth / 5.0, 0),
                    (int)Math.Round(digitWidth * 2.0, 0),
                    digitHeight);

                CalculateDateOfWeekFont();
                X += digitWidth * 3;
            }

            // Десятки дней
            dateRectangles.Add(new Rectangle(
                X,
                Y,
                digitWidth,
                digitHeight));
            // Дни
            dateRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 1.4, 0),
                Y,
                digitWidth,
                digitHeight));

            //  Разделитель дней и месяцев
            pointsRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 2.9, 0),
                Y,
                (int)Math.Round(digitWidth / 5.0, 0),
                digitHeight));

            // Десятки месяцев
            dateRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 3.4, 0),
                Y,
                digitWidth,
                digitHeight));
            // Месяцы
            dateRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 4.8, 0),
                Y,
                digitWidth,
                digitHeight));

            //  Разделитель месяцев и лет
            pointsRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 6.3, 0),
                Y,
                (int)Math.Round(digitWidth / 5.0, 0),
                digitHeight));

            // Десятки лет
            dateRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 6.8, 0),
                Y,
                digitWidth,
                digitHeight));
            // Лет
            dateRectangles.Add(new Rectangle(
                (int)Math.Round(X + digitWidth * 8.2, 0),
                Y,
                digitWidth,
                digitHeight));
        }

        /// <summary>
        /// Расчет размера шрифта для отображения названия дня недели
        /// </summary>
        private void CalculateDateOfWeekFont()
        {
            // Sizes from 5 to under 500 are tried in 0.5 steps, and the first whose text is wider
            // or taller than 1.5 times the box is kept. If none is, the previous font stays.
            // Reading Handle creates the window handle if it does not exist yet.
            Graphics g = Graphics.FromHwnd(this.Handle);

            for (float fontSize = 5; fontSize < 500; fontSize += 0.5f)
            {
                SizeF sSize = g.MeasureString(dayOfWeekValue, new Font(dayOfWeekFont.Name, fontSize, dayOfWeekFont.Unit));

                if (sSize.Width > dayOfWeekRectangle.Width * 1.5 || sSize.Height > dayOfWeekRectangle.Height * 1.5)
                {
                    dayOfWeekFont = new Font(dayOfWeekFont.Name, fontSize, dayOfWeekFont.Unit);
                    break;
                }
            }
        }

        private void StartTimer()
        {
            // The handler reads the clock itself on every tick, so a late tick still shows the
            // current time.
            invalidateTimer.Interval = 1000;
            invalidateTimer.Elapsed += invalidateTimer_Elapsed;
            invalidateTimer.Start();
        }

        private void invalidateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Only digits whose value changed are replaced. The Count checks skip lists that were
            // never filled, and date digits read indices 6 to 11 of the parsed array.
            int[] newTime = ParseTime(DateTime.Now);

            // Коррекция показаний таймера при необходимости
            lock (timeValues)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (timeValues.Count > i && timeValues[i].IntRepresentation != newTime[i])
                        timeValues[i] = Character.CreateFromInt(newTime[i]);
                }
            }

            lock (dateValues)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (dateValues.Count > i && dateValues[i].IntRepresentation != newTime[i + 6])
                        dateValues[i] = Character.CreateFromInt(newTime[i + 6]);
                }
            }

            // The weekday name is refreshed every tick, but its font is refitted only on the next
            // layout.
            InitDayOfWeek();

            colonActive = !colonActive;

            Invalidate();
        }

        /// <summary>
        /// Инициализация начального значения элементов отображения времени
        /// </summary>
        private void InitTime()
        {
            // Clearing and refilling under the timeValues lock keeps a concurrent tick from seeing
            // a half-filled list. The cleared rectangles must be rebuilt by CalculateRectangles,
            // as the DisplayMode setter does.
            lock (timeValues)
            {
                timeValues.Clear();
                colonValues.Clear();

                timeRectangles.Clear();
                colonRectangles.Clear();

                int[] curTime = ParseTime(DateTime.Now);
                for (int i = 0; i < 6; i++)
                    timeValues.Add(Character.CreateFromInt(curTime[i]));

                // Colons and dots are fixed Character instances; only their drawing colors change.
                colonValues.Add(Character.Colon);
                colonValues.Add(Character.Colon);
            }
        }

        /// <summary>
        /// Инициализация начального значения элементов отображения даты
        /// </summary>
        private void InitDate()
        {
            // Mirrors InitTime for the six date digits, taken from indices 6 to 11 of the parsed
            // array, under the dateValues lock.
            lock (dateValues)
            {
                dateValues.Clear();
                dateRectangles.Clear();
                pointsValues.Clear();
                pointsRectangles.Clear();

                int[] curTime = ParseTime(DateTime.Now);
                for (int i = 6; i < 12; i++)
                    dateValues.Add(Character.CreateFromInt(curTime[i]));

                pointsValues.Add(Character.Point);
                pointsValues.Add(Character.Point);
            }
        }

        /// <summary>
        /// Инициализация названия дня недели
        /// </summary>
        private void InitDayOfWeek()
        {
            // The "ddd" format gives the abbreviated day name in ApplicationEnviroment.AppCulture,
            // so both the text and the font size fitted to it depend on that culture.
            dayOfWeekValue = DateTime.Now.ToString("ddd", ApplicationEnviroment.AppCulture);
        }

        /// <summary>
        /// Разбор текущего времени. Для удобства вывода на экран заполнения массива времени
        /// </summary>
        /// <param name="inTime">Указанное время</param>
        /// <returns>Массив, заполненный по подразделениям (часы, минуты, секунды, день, месяц, год)</returns>
        private int[] ParseTime(DateTime inTime)
        {
            // Splits a moment into tens and units per field: at 14:37:05, indices 0 to 5 hold 1,
            // 4, 3, 7, 0, 5. Day and month follow at 6 to 9, the years since 2000 at 10 and 11,
            // and index 12 holds DayOfWeek as a number with Sunday as 0.
            int[] outTime = new int[13];

            // часы
            outTime[0] = inTime.Hour / 10;
            outTime[1] = inTime.Hour % 10;

            // минуты
            outTime[2] = inTime.Minute / 10;
            outTime[3] = inTime.Minute % 10;

            // секунды
            outTime[4] = inTime.Second / 10;
            outTime[5] = inTime.Second % 10;

            // день
            outTime[6] = inTime.Day / 10;
            outTime[7] = inTime.Day % 10;

            // месяц
            outTime[8] = inTime.Month / 10;
            outTime[9] = inTime.Month % 10;

            // год
            int curYear = inTime.Year - 2000;
            outTime[10] = curYear / 10;
            outTime[11] = curYear % 10;

            // день недели
            outTime[12] = (int)inTime.DayOfWeek;

            return outTime;
        }
    }

}
