/*
 * Draws seven-segment style digits, a colon and a point onto a GDI+ Graphics surface. Each
 * Character holds the segments it lights and a numeric code: 0 to 9 for digits, -1 for the colon,
 * -2 for the point. Instances come from the static properties or CreateFromInt, and then Display
 * is called with a target rectangle. Display caches the corner points (realCoord) and the pen
 * width for that rectangle through CalculateRealCoord, redoing this only when the rectangle
 * changes. GetPointsByPos turns a segment position into line endpoints taken from those cached
 * points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DigitalClock
{
    /// <summary>
    /// Names the seven segments of a digit; GetPointsByPos maps each name to a pair of the six
    /// cached corner points.
    /// </summary>
    enum IndicatorPosition
    {
        Top, LeftTop, RightTop, Middle, LeftBottom, RightBottom, Bottom
    }

    /// <summary>
    /// Describes one lit segment of a character: which of the seven positions it occupies and the
    /// caps used at the ends of its line when drawn in the digit colour.
    /// </summary>
    class Segment
    {
        LineCap startCap, endCap;
        IndicatorPosition position;

        public LineCap StartCap
        {
            get { return startCap; }
            set { startCap = value; }
        }

        public LineCap EndCap
        {
            get { return endCap; }
            set { endCap = value; }
        }

        public IndicatorPosition Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// The parameter order is start cap, end cap, position; every segment created in this file
        /// passes LineCap.Triangle for both caps.
        /// </summary>
        public Segment(LineCap startCap, LineCap endCap, IndicatorPosition position)
        {
            this.endCap = endCap;
            this.startCap = startCap;
            this.position = position;
        }
    }

    /// <summary>
    /// Элемент цифрового индикатора
    /// </summary>
    public class Character
    {
        /// <summary>
        /// Code of the displayed symbol: 0 to 9 for digits, -1 for the colon and -2 for the point;
        /// Display and CalculateRealCoord choose their drawing branch by it.
        /// </summary>
        private int intRepresentation = 0;
        /// <summary>
        /// Segments drawn in the digit colour; for the colon and the point only their caps are
        /// read, and their positions are ignored.
        /// </summary>
        List<Segment> lines = new List<Segment>();
        /// <summary>
        /// Cached corner points for the last rectangle: six points (top-left, top-right,
        /// middle-left, middle-right, bottom-left, bottom-right) for digits, four for the colon,
        /// two for the point.
        /// </summary>
        List<Point> realCoord = new List<Point>();
        /// <summary>
        /// Rectangle that realCoord and lineWidth were last computed for; it starts empty.
        /// </summary>
        private Rectangle clientRectangle = new Rectangle();
        /// <summary>
        /// Cap used on both ends of background (unlit) segments in Display.
        /// </summary>
        private LineCap noActiveLineCap = LineCap.Triangle;
        /// <summary>
        /// Pen width shared by the lit and background pens; CalculateRealCoord overwrites it for
        /// each new rectangle.
        /// </summary>
        private float lineWidth = 1;

        /// <summary>
        /// Display compares destRect with this value to decide whether to recompute coordinates, so
        /// a rectangle assigned here is treated as already computed.
        /// </summary>
        public Rectangle ClientRectangle
        {
            get { return clientRectangle; }
            set { clientRectangle = value; }
        }

        public LineCap NoActiveLineCap
        {
            get { return noActiveLineCap; }
            set { noActiveLineCap = value; }
        }

        /// <summary>
        /// Read-only from outside; the static factory properties set the field through object
        /// initializers.
        /// </summary>
        public int IntRepresentation
        {
            get { return intRepresentation; }
        }

        /// <summary>
        /// Экземпляр класса элемента цифрового индикатора (цифра 0)
        /// </summary>
        public static Character Zero
        {
            get
            {
                // Each get returns a new instance, so callers never share cached coordinates; the
                // braces after lines add to the list created by the field initializer rather than
                // replacing it. Zero lights every segment except Middle.
                return new Character
                { lines = { new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Top),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Bottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.LeftBottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightBottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.LeftTop),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightTop)
                           },
                    intRepresentation = 0,
                };
            }
        }

        /// <summary>
        /// Экземпляр класса элемента цифрового индикатора (цифра 1)
        /// </summary>
        public static Character One
        {
            get
            {
                // Only the two right-hand segments are lit.
                return new Character
                {
                    lines ={new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightBottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightTop)},
                    intRepresentation = 1
                };
            }
        }

        /// <summary>
        /// Экземпляр класса элемента цифрового индикатора (цифра 2)
        /// </summary>
        public static Character Two
        {
            get
            {
                return new Character
                {
                    lines ={
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightTop),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.LeftBottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Top),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Middle),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Bottom)   },
                    intRepresentation = 2
                };
            }
        }

        /// <summary>
        /// Экземпляр класса элемента цифрового индикатора (цифра 3)
        /// </summary>
        public static Character Three
        {
            get
            {
                return new Character
                {
                    lines ={new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightTop),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightBottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Top),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Middle),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Bottom)},
                    intRepresentation = 3
                };
            }
        }

        /// <summary>
        /// Экземпляр класса элемента цифрового индикатора (цифра 4)
        /// </summary>
        public static Character Four
        {
            get
            {
                return new Character
                {
                    lines ={new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightTop),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightBottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.LeftTop),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Middle) },
                    intRepresentation = 4
                };
            }
        }

        /// <summary>
        /// Экземпляр класса элемента цифрового индикатора (цифра 5)
        /// </summary>
        public static Character Five
        {
            get
            {
                return new Character
                {
                    lines ={new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Top),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.LeftTop),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightBottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Bottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Middle)},
                    intRepresentation = 5
                };
            }
        }

        /// <summary>
        /// Экземпляр класса элемента цифрового индикатора (цифра 6)
        /// </summary>
        public static Character Six
        {
            get
            {
                return new Character
                {
                    lines ={new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Top),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.LeftTop),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightBottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Bottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Middle),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.LeftBottom)},
                    intRepresentation = 6
                };
            }
        }

        /// <summary>
        /// Экземпляр класса элемента цифрового индикатора (цифра 7)
        /// </summary>
        public static Character Seven
        {
            get
            {
                return new Character
                {
                    lines ={new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Top),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightTop),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightBottom)},
                    intRepresentation = 7
                };
            }
        }

        /// <summary>
        /// Экземпляр класса элемента цифрового индикатора (цифра 8)
        /// </summary>
        public static Character Eight
        {
            get
            {
                return new Character
                {
                    lines ={new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Top),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightTop),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.LeftTop),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Middle),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.LeftBottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightBottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Bottom)},
                intRepresentation = 8
                };
            }
        }

        /// <summary>
        /// Экземпляр класса элемента цифрового индикатора (цифра 9)
        /// </summary>
        public static Character Nine
        {
            get
            {
                return new Character
                {
                    lines ={new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Top),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightTop),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.LeftTop),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Middle),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightBottom),
                            new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.Bottom)},
                    intRepresentation = 9
                };
            }
        }

        /// <summary>
        /// Экземпляр класса элемента цифрового индикатора (двоеточие)
        /// </summary>
        public static Character Colon
        {
            get
            {
                // The colon reuses the RightTop and RightBottom segments only for their caps; its
                // two dots are drawn from the four colon points in realCoord.
                return new Character
                {
                    intRepresentation = -1,
            lines ={new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightTop),
                    new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightBottom)}
                };
            }
        }

        /// <summary>
        /// Экземпляр класса элемента цифрового индикатора (точка)
        /// </summary>
        public static Character Point
        {
            get
            {
                // The point has one segment whose caps are used for the single short line at the
                // bottom of its rectangle.
                return new Character
                {
                    lines ={new Segment(LineCap.Triangle, LineCap.Triangle, IndicatorPosition.RightTop)},
                    intRepresentation = -2
                };
            }
        }

        /// <summary>
        /// Метод создания элемента цифрового индикатора из целочисленного представления
        /// </summary>
        /// <param name="digit">Цифра от 0 до 9</param>
        /// <returns>В случае некорректного значения цифры (вне пределов 0 - 9) возвращает элемент нуля</returns>
        public static Character CreateFromInt(int digit)
        {
            // Any value outside 0 to 9, negative or larger, falls to the default and yields a
            // zero, so this method never produces the colon or point.
            switch (digit)
            {
                case 0:
                    return Character.Zero;
                case 1:
                    return Character.One;
                case 2:
                    return Character.Two;
                case 3:
                    return Character.Three;
                case 4:
                    return Character.Four;
                case 5:
                    return Character.Five;
                case 6:
                    return Character.Six;
                case 7:
                    return Character.Seven;
                case 8:
                    return Character.Eight;
                case 9:
                    return Character.Nine;
                default: return Character.Zero;
            }
        }

        /// <summary>
        /// Метод отображения элемента цифрового индикатора элемента
        /// </summary>
        /// <param name="g">Объект Graphics, в котором проииходит отбражение</param>
        /// <param name="destRect">Указывает координаты отображения и значения длины и ширины выводимого объекта</param>
        /// <param name="digitColor">Цвет оображаемого значения</param>
        /// <param name="backDigitColor">Цвет фоновых элементов индикации (нужен для согласования с индикацией цифрового вывода)</param>
        public void Display(Graphics g, Rectangle destRect, Color digitColor, Color backDigitColor)
        {
            // Coordinates are recomputed only when position or size differs from the cached
            // rectangle, so repeated calls with the same rectangle reuse realCoord and lineWidth.
            if (destRect.Location != clientRectangle.Location || destRect.Size != clientRectangle.Size)
            {
                CalculateRealCoord(destRect);
                clientRectangle = destRect;
            }

            // Both pens share lineWidth, which CalculateRealCoord set just above when the
            // rectangle changed.
            Pen pen = new Pen(digitColor, lineWidth);
            Pen backPen = new Pen(backDigitColor, lineWidth);
            // Background segments always use noActiveLineCap, whatever caps the lit segments
            // carry.
            backPen.StartCap = noActiveLineCap;
            backPen.EndCap = noActiveLineCap;

            // All seven positions, so for a digit the full unlit pattern is drawn before any lit
            // segment.
            List<IndicatorPosition> backPositions = new List<IndicatorPosition>(new IndicatorPosition[]{
                IndicatorPosition.Bottom,IndicatorPosition.LeftBottom,IndicatorPosition.LeftTop,
                IndicatorPosition.Middle,IndicatorPosition.RightBottom,IndicatorPosition.RightTop,
                IndicatorPosition.Top});

            Point point1, point2;

            // With a null Graphics nothing is drawn, but the coordinate cache and clientRectangle
            // have already been updated above.
            if (g != null)
            {
                if (IntRepresentation >= 0)
                {
                    // Drawn first so the lit segments below are painted over the background ones
                    // at the same positions.
                    foreach (IndicatorPosition pos in backPositions)
                    {
                        GetPointsByPos(pos, out point1, out point2);
                        g.DrawLine(backPen, point1, point2);
                    }

                    // Each lit segment takes the caps of its own Segment, so the shared pen is
                    // reconfigured before every line.
                    foreach (Segment line in lines)
                    {
                        GetPointsByPos(line.Position, out point1, out point2);
                        pen.StartCap = line.StartCap;
                        pen.EndCap = line.EndCap;
                        g.DrawLine(pen, point1, point2);
                        backPositions.Remove(line.Position);
                    }
                }

                // Colon: two dots, each a line from the colon points in realCoord stroked with a
                // pen as wide as the rectangle; no background segments are drawn.
                if (IntRepresentation == -1)
                {
                    pen.EndCap = lines[0].EndCap;
                    pen.StartCap = lines[0].StartCap;
                    g.DrawLine(pen, realCoord[0], realCoord[1]);
                    pen.EndCap = lines[1].EndCap;
                    pen.StartCap = lines[1].StartCap;
                    g.DrawLine(pen, realCoord[2], realCoord[3]);
                }

                // Point: a single short line from the two cached points, again with no background
                // segments.
                if (IntRepresentation == -2)
                {
                    pen.EndCap = lines[0].EndCap;
                    pen.StartCap = lines[0].StartCap;
                    g.DrawLine(pen, realCoord[0], realCoord[1]);
                }
            }
        }

        /// <summary>
        /// Rebuilds realCoord and lineWidth for destRect according to the symbol code; the list is
        /// cleared first so points from an earlier rectangle never remain.
        /// </summary>
        private void CalculateRealCoord(Rectangle destRect)
        {
            realCoord.Clear();

            if (intRepresentation >= 0)
            {
                // Pen width is one fifth of the rectangle width, rounded to two decimals; a width
                // of 50 gives 10.
                lineWidth = (float)Math.Round(destRect.Width / (float)5, 2);

                // For a rectangle at (10,20) with size 50x100 the six points are (10,20), (60,20),
                // (10,70), (60,70), (10,120), (60,120); the middle row uses integer division of
                // the height.
                realCoord.Add(destRect.Location);
                realCoord.Add(new Point(destRect.Location.X + destRect.Width, destRect.Location.Y));
                realCoord.Add(new Point(destRect.Location.X, destRect.Location.Y + destRect.Height / 2));
                // Points 3 and 5 reuse the X of point 1 and the Y of points 2 and 4, so the right
                // column lines up with the top-right corner.
                realCoord.Add(new Point(realCoord[1].X, realCoord[2].Y));
                realCoord.Add(new Point(realCoord[2].X, destRect.Location.Y + destRect.Size.Height));
                realCoord.Add(new Point(realCoord[1].X, realCoord[4].Y));
            }

            // IntRepresentation and intRepresentation read the same field.
            if (IntRepresentation == -1)
            {
                // For the colon the pen width equals the rectangle width, so each dot is as wide
                // as the rectangle.
                lineWidth = destRect.Width;

                // The unit is the height divided by 10, rounded with Math.Round's default to-even
                // rule; for a height of 100 the unit is 10 and the dots run from Y+40 to Y+50 and
                // from Y+90 to Y+100. All four points share the left edge X.
                realCoord.Add(new Point(destRect.Location.X, destRect.Location.Y + 4 * (int)Math.Round(destRect.Height / (float)10, 0)));
                realCoord.Add(new Point(destRect.Location.X, destRect.Location.Y + 5 * (int)Math.Round(destRect.Height / (float)10, 0)));
                realCoord.Add(new Point(destRect.Location.X, destRect.Location.Y + destRect.Height - (int)Math.Round(destRect.Height / (float)10, 0)));
                realCoord.Add(new Point(destRect.Location.X, destRect.Location.Y + destRect.Height));
            }

            // A point has two coordinates; GetPointsByPos is not used for it, so the six-point
            // layout is not needed.
            if (intRepresentation == -2)
            {
                lineWidth = destRect.Width;

                // The dot spans the bottom fifteenth of the height: a height of 100 gives
                // round(6.67) = 7, so the line runs from Y+93 to Y+100.
                realCoord.Add(new Point(destRect.Location.X, destRect.Location.Y + destRect.Height - (int)Math.Round(destRect.Height / (float)15, 0)));
                realCoord.Add(new Point(destRect.Location.X, destRect.Location.Y + destRect.Height));
            }
        }

        /// <summary>
        /// Reads the digit layout in realCoord, so it needs the six points that CalculateRealCoord
        /// builds for codes 0 to 9.
        /// </summary>
        private void GetPointsByPos(IndicatorPosition pos, out Point p1, out Point p2)
        {
            // A position not handled by the switch leaves both endpoints at (0,0).
            p1 = p2 = System.Drawing.Point.Empty;
            // Inset at each end of a segment, half the pen width plus one, rounded to the nearest
            // integer; lineWidth 10 gives 6. The inset keeps neighbouring segments from meeting at
            // the corners, leaving room for their caps.
            int lw = Convert.ToInt32(lineWidth / 2 + 1);
            switch (pos)
            {
                // Horizontal segments are shortened in X: with the example corners, Top runs from
                // (16,20) to (54,20).
                case IndicatorPosition.Top: p1.X = realCoord[0].X + lw;
                    p1.Y = realCoord[0].Y;
                    p2.X = realCoord[1].X - lw;
                    p2.Y = realCoord[1].Y;
                    break;
                // Vertical segments are shortened in Y: with the example corners, LeftTop runs
                // from (10,26) to (10,64).
                case IndicatorPosition.LeftTop: p1.X = realCoord[0].X;
                    p1.Y = realCoord[0].Y + lw;
                    p2.X = realCoord[2].X;
                    p2.Y = realCoord[2].Y - lw;
                    break;
                case IndicatorPosition.RightTop: p1.X = realCoord[1].X;
                    p1.Y = realCoord[1].Y + lw;
                    p2.X = realCoord[3].X;
                    p2.Y = realCoord[3].Y - lw;
                    break;
                case IndicatorPosition.Middle: p1.X = realCoord[2].X + lw;
                    p1.Y = realCoord[2].Y;
                    p2.X = realCoord[3].X - lw;
                    p2.Y = realCoord[3].Y;
                    break;
                case IndicatorPosition.LeftBottom: p1.X = realCoord[2].X;
                    p1.Y = realCoord[2].Y + lw;
                    p2.X = realCoord[4].X;
                    p2.Y = realCoord[4].Y - lw;
                    break;
                case IndicatorPosition.RightBottom: p1.X = realCoord[3].X;
                    p1.Y = realCoord[3].Y + lw;
                    p2.X = realCoord[5].X;
                    p2.Y = realCoord[5].Y - lw;
                    break;
                case IndicatorPosition.Bottom: p1.X = realCoord[4].X + lw;
                    p1.Y = realCoord[4].Y;
                    p2.X = realCoord[5].X - lw;
                    p2.Y = realCoord[5].Y;
                    break;
            }
        }
    }
}
