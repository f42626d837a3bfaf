using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;

namespace VisualComponents
{
    /// <summary>
    /// One OSD glyph as a set of one-pixel-high rectangles, taken from the character drawn
    /// without smoothing in a sans-serif font whose line is height pixels high.
    /// </summary>
    internal class OsdCharacter
    {
        private readonly List<Rectangle> rectangles = new List<Rectangle>();

        public IEnumerable<Rectangle> Rectangles
        {
            get { return rectangles; }
        }

        public int Width { get; private set; }

        /// <summary>
        /// The rectangles start at (offsetX, offsetY). A space is an empty glyph a third of the
        /// height wide; control characters and a height below 1 give null.
        /// </summary>
        public static OsdCharacter GetCharacter(char c, int offsetX, int offsetY, int height)
        {
            if (char.IsControl(c) || height < 1)
                return null;
            OsdCharacter character = new OsdCharacter();
            character.Width = height / 3;
            using (Font font = new Font(FontFamily.GenericSansSerif, height, GraphicsUnit.Pixel))
            using (Bitmap bitmap = new Bitmap(height * 2, height * 2))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Black);
                    g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
                    g.DrawString(c.ToString(), font, Brushes.White, 0, 0, StringFormat.GenericTypographic);
                }
                int left = int.MaxValue, right = -1;
                List<Rectangle> runs = new List<Rectangle>();
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        if (bitmap.GetPixel(x, y).G < 128)
                            continue;
                        int start = x;
                        while (x + 1 < bitmap.Width && bitmap.GetPixel(x + 1, y).G >= 128)
                            x++;
                        runs.Add(new Rectangle(start, y, x - start + 1, 1));
                        left = System.Math.Min(left, start);
                        right = System.Math.Max(right, x);
                    }
                if (right >= 0)
                {
                    character.Width = right - left + 1;
                    foreach (Rectangle run in runs)
                        character.rectangles.Add(new Rectangle(run.X - left + offsetX, run.Y + offsetY, run.Width, 1));
                }
            }
            return character;
        }
    }
}
