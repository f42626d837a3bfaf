/*
 * Holds a frame size, converts it to and from "WIDTHxHEIGHT" text and to and from short names of
 * common sizes, and compares sizes by value. All parsing goes through TryParse. The string
 * constructor, the Representation setter and the fallback in GetResolutionByName all use it, so
 * any text it rejects becomes 0x0.
 */
using System;
using System.Collections.Generic;

namespace VideoSource
{
    /// <summary>
    /// Frame size. Representation is "WIDTHxHEIGHT"; 0x0 is the undefined size.
    /// </summary>
    [Serializable]
    public class VideoResolution : ICloneable
    {
        public const string UndefinedRepresentation = "0x0";

        /// <summary>
        /// Named sizes: PAL size first, NTSC size second where the two systems differ.
        /// </summary>
        private static readonly Dictionary<string, int[]> namedResolutions = new Dictionary<string, int[]>
        {
            { "qcif", new[] { 176, 144, 176, 120 } },
            { "cif", new[] { 352, 288, 352, 240 } },
            { "hd1", new[] { 704, 288, 704, 240 } },
            { "d1", new[] { 704, 576, 704, 480 } },
            { "qvga", new[] { 320, 240 } },
            { "vga", new[] { 640, 480 } },
            { "svga", new[] { 800, 600 } },
            { "xga", new[] { 1024, 768 } },
            { "720p", new[] { 1280, 720 } },
            { "quadvga", new[] { 1280, 960 } },
            { "sxga", new[] { 1280, 1024 } },
            { "uxga", new[] { 1600, 1200 } },
            { "1080p", new[] { 1920, 1080 } },
            { "3m", new[] { 2048, 1536 } },
            { "5m", new[] { 2592, 1944 } },
        };

        public int Width { get; set; }
        public int Height { get; set; }

        public VideoResolution()
        {
        }

        public VideoResolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Text that is no "WIDTHxHEIGHT" gives the undefined size.
        /// </summary>
        public VideoResolution(string representation)
        {
            // On failure parsed stays null and the properties keep their default 0, which gives
            // the undefined size.
            TryParse(representation, out VideoResolution parsed);
            if (parsed != null)
            {
                Width = parsed.Width;
                Height = parsed.Height;
            }
        }

        public string Representation
        {
            get { return Width + "x" + Height; }
            set
            {
                // Invalid text overwrites the current size with 0x0 rather than leaving it
                // unchanged.
                VideoResolution parsed = new VideoResolution(value);
                Width = parsed.Width;
                Height = parsed.Height;
            }
        }

        public bool IsEmpty
        {
            // This is broader than the undefined size: 640x0 is empty but does not equal 0x0.
            get { return Width == 0 || Height == 0; }
        }

        public static bool TryParse(string representation, out VideoResolution resolution)
        {
            resolution = null;
            // Null becomes text with no separator and fails. Separators are x, X or *: "1280 X
            // 720" parses to 1280 by 720, while "1280x720x3" and "-1x5" return false.
            string[] parts = (representation ?? "").Split('x', 'X', '*');
            int width, height;
            if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out width) || !int.TryParse(parts[1].Trim(), out height)
                || width < 0 || height < 0)
                return false;
            resolution = new VideoResolution(width, height);
            return true;
        }

        public static VideoResolution GetResolutionByName(string name, TVSystem tvSystem = TVSystem.PAL)
        {
            int[] sizes;
            // A name that is not known is parsed as a size, so "640x480" also works; null gives
            // 0x0.
            if (name == null || !namedResolutions.TryGetValue(name.ToLowerInvariant(), out sizes))
                return new VideoResolution(name);
            // Only four-value entries have an NTSC size: "cif" with NTSC gives 352x240, while
            // "vga" with NTSC stays 640x480.
            int offset = tvSystem == TVSystem.NTSC && sizes.Length > 2 ? 2 : 0;
            return new VideoResolution(sizes[offset], sizes[offset + 1]);
        }

        /// <summary>
        /// The name of a known size in either TV system, else the size as "WIDTHxHEIGHT".
        /// </summary>
        public static string GetNameByResolution(VideoResolution resolution)
        {
            // Pairs are compared at even offsets, so both PAL and NTSC sizes match: 352x240 gives
            // "cif", and 1366x768 gives "1366x768". The argument is dereferenced, so it must not
            // be null.
            foreach (KeyValuePair<string, int[]> item in namedResolutions)
                for (int i = 0; i < item.Value.Length; i += 2)
                    if (item.Value[i] == resolution.Width && item.Value[i + 1] == resolution.Height)
                        return item.Key;
            return resolution.Representation;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            VideoResolution other = obj as VideoResolution;
            return other != null && other.Width == Width && other.Height == Height;
        }

        public override int GetHashCode()
        {
            // Shift binds tighter than XOR: 640x480 gives (640 << 16) ^ 480 = 41943040 ^ 480 =
            // 41943520.
            return Width << 16 ^ Height;
        }

        public static bool operator ==(VideoResolution a, VideoResolution b)
        {
            // Two nulls are equal, and a null left side with a non-null right side is unequal. A
            // non-null left side defers to Equals, which rejects a null right side.
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(VideoResolution a, VideoResolution b)
        {
            return !(a == b);
        }
    }

    public class VideoResolutionChangeEventArgs : EventArgs
    {
        public VideoResolution Resolution { get; private set; }

        /// <summary>
        /// Leaves Resolution null; it can be set only through the other constructor.
        /// </summary>
        public VideoResolutionChangeEventArgs()
        {
        }

        public VideoResolutionChangeEventArgs(VideoResolution resolution)
        {
            Resolution = resolution;
        }
    }
}
