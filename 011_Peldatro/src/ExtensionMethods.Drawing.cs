/*
 * Every helper builds a new struct, doing the same operation separately on X/Width and on
 * Y/Height. The mixed overloads let a point or size be scaled or divided by a SizeF taken as a
 * pair of per-axis factors. Results stay floating point, except in Floor, Ceiling and Round, which
 * convert back to integer types.
 */
using System;
using System.Drawing;

namespace Peldatro
{
    /// <summary>
    /// Per-axis arithmetic on the System.Drawing points, sizes and rectangles that the zoom and
    /// scaling code works with.
    /// </summary>
    public static partial class ExtensionMethods
    {
        /// <summary>
        /// Adds the same amount to both sides: (10, 20) with 2 gives (12, 22).
        /// </summary>
        public static Size Sum(this Size size, int value)
        {
            return new Size(size.Width + value, size.Height + value);
        }

        public static SizeF Sum(this SizeF size, float value)
        {
            return new SizeF(size.Width + value, size.Height + value);
        }

        public static PointF Sum(this PointF point, PointF value)
        {
            return new PointF(point.X + value.X, point.Y + value.Y);
        }

        public static Point Subtraction(this Point point, Point value)
        {
            return new Point(point.X - value.X, point.Y - value.Y);
        }

        public static PointF Subtraction(this PointF point, PointF value)
        {
            return new PointF(point.X - value.X, point.Y - value.Y);
        }

        public static SizeF Subtraction(this SizeF size, SizeF value)
        {
            return new SizeF(size.Width - value.Width, size.Height - value.Height);
        }

        public static PointF Multiplication(this PointF point, SizeF factor)
        {
            // Scales each axis by its own factor: (4, 6) with factor (0.5, 2) gives (2, 12).
            return new PointF(point.X * factor.Width, point.Y * factor.Height);
        }

        public static SizeF Multiplication(this Size size, SizeF factor)
        {
            return new SizeF(size.Width * factor.Width, size.Height * factor.Height);
        }

        public static PointF Division(this Point point, SizeF divisor)
        {
            // Integer coordinates are promoted to float before dividing, so (5, 3) over (2, 2)
            // gives (2.5, 1.5). A zero divisor gives infinity or NaN, not an exception.
            return new PointF(point.X / divisor.Width, point.Y / divisor.Height);
        }

        public static PointF Division(this PointF point, SizeF divisor)
        {
            return new PointF(point.X / divisor.Width, point.Y / divisor.Height);
        }

        public static SizeF Division(this SizeF size, SizeF divisor)
        {
            return new SizeF(size.Width / divisor.Width, size.Height / divisor.Height);
        }

        public static SizeF Abs(this SizeF size)
        {
            return new SizeF(Math.Abs(size.Width), Math.Abs(size.Height));
        }

        /// <summary>
        /// Compares the larger axis with value, as CompareTo does.
        /// </summary>
        public static int Compare(this SizeF size, float value)
        {
            // Size (3, 7) compared with 5 gives 1, because 7 is greater. The smaller axis plays no
            // part.
            return Math.Max(size.Width, size.Height).CompareTo(value);
        }

        public static double VectorLength(this Size size)
        {
            // Working in double keeps the squares from overflowing int; (3, 4) gives 5.
            return Math.Sqrt((double)size.Width * size.Width + (double)size.Height * size.Height);
        }

        public static Point Floor(this PointF point)
        {
            // Floor rounds toward negative infinity and Ceiling toward positive infinity, so -1.5
            // gives -2 and -1 respectively.
            return new Point((int)Math.Floor(point.X), (int)Math.Floor(point.Y));
        }

        public static Point Ceiling(this PointF point)
        {
            return new Point((int)Math.Ceiling(point.X), (int)Math.Ceiling(point.Y));
        }

        public static PointF BottomRigth(this RectangleF rect)
        {
            return new PointF(rect.Right, rect.Bottom);
        }

        public static Size ToSize(this Point point)
        {
            return new Size(point.X, point.Y);
        }

        public static Size Round(this SizeF size, MidpointRounding mode)
        {
            // The mode only matters at exactly .5: 2.5 gives 2 with ToEven and 3 with
            // AwayFromZero.
            return new Size((int)Math.Round(size.Width, mode), (int)Math.Round(size.Height, mode));
        }

        public static Rectangle Round(this RectangleF rect, MidpointRounding mode)
        {
            // Each field is rounded on its own, so the rounded right edge can differ from rounded
            // X plus rounded Width.
            return new Rectangle((int)Math.Round(rect.X, mode), (int)Math.Round(rect.Y, mode),
                (int)Math.Round(rect.Width, mode), (int)Math.Round(rect.Height, mode));
        }
    }
}
