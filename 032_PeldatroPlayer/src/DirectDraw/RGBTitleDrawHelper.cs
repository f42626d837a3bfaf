using System;
using System.Drawing;
using System.Drawing.Imaging;
using VideoSource;

namespace Peldatro.DirectDraw
{
    /// <summary>
    /// Where the on-screen text stands in the frame.
    /// </summary>
    public enum TitleAlign
    {
        Top,
        Bottom,
    }

    /// <summary>
    /// One draw of the on-screen text into a 32-bit premultiplied ARGB frame. The strings are:
    /// 0 device title, 1 frame rate and bitrate, 2 time, 3 date and weekday, 4 scale. The margins
    /// (frame pixels) keep the text inside the part of the frame that is shown.
    /// </summary>
    public class RGBTitleDrawParameters
    {
        public uint top;
        public uint left;
        public uint right;
        public uint bottom;

        public IntPtr FrameData { get; private set; }
        public int Stride { get; private set; }
        public VideoResolution FrameResolution { get; private set; }
        public string[] TitleStrings { get; private set; }
        public TitleAlign TitleAlign { get; set; }

        public RGBTitleDrawParameters(IntPtr frameData, int stride, string[] titleStrings, VideoResolution frameResolution)
        {
            FrameData = frameData;
            Stride = stride;
            TitleStrings = titleStrings;
            FrameResolution = frameResolution;
        }

        /// <summary>
        /// Takes a copy, so later changes to the caller's array do not reach this draw.
        /// </summary>
        public void FillTitleStrings(string[] titleStrings)
        {
            TitleStrings = (string[])titleStrings.Clone();
        }
    }

    /// <summary>
    /// Draws the title strings into the frame with GDI+: title, rate and scale on the left, time
    /// and date on the right, each with a one-pixel black shadow.
    /// </summary>
    public class RGBTitleDrawHelper : IDisposable
    {
        public Color TitleColor { get; set; } = Color.White;
        public Font TitleFont { get; set; } = new Font("Arial", 9);
        public RGBTitleDrawParameters LastDrawParams { get; private set; }

        public void DrawStrings(RGBTitleDrawParameters parameters)
        {
            using (Bitmap frame = new Bitmap(parameters.FrameResolution.Width, parameters.FrameResolution.Height, parameters.Stride, PixelFormat.Format32bppPArgb, parameters.FrameData))
            using (Graphics g = Graphics.FromImage(frame))
            using (SolidBrush brush = new SolidBrush(TitleColor))
            {
                string[] s = parameters.TitleStrings;
                DrawColumn(g, brush, parameters, new[] { s[0], s[1], s.Length > 4 ? s[4] : null }, false);
                DrawColumn(g, brush, parameters, new[] { s[2], s[3] }, true);
            }
            LastDrawParams = parameters;
        }

        private void DrawColumn(Graphics g, Brush brush, RGBTitleDrawParameters p, string[] lines, bool isRight)
        {
            float lineHeight = TitleFont.GetHeight(g);
            int count = Array.FindAll(lines, l => !string.IsNullOrEmpty(l)).Length;
            float y = (p.TitleAlign == TitleAlign.Top) ? p.top + 2 : p.FrameResolution.Height - p.bottom - 2 - count * lineHeight;
            foreach (string line in lines)
            {
                if (string.IsNullOrEmpty(line))
                    continue;
                float x = isRight ? p.FrameResolution.Width - p.right - 2 - g.MeasureString(line, TitleFont).Width : p.left + 2;
                g.DrawString(line, TitleFont, Brushes.Black, x + 1, y + 1);
                g.DrawString(line, TitleFont, brush, x, y);
                y += lineHeight;
            }
        }

        public void Dispose()
        {
            LastDrawParams = null;
        }
    }
}
