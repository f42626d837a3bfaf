using System;
using System.Drawing;
using System.Windows.Forms;
using VideoSource;
using VisualComponents;

namespace Peldatro.FilePlayerEx
{
    /// <summary>
    /// Borderless preview window that the month and day grids show under the hovered record bar.
    /// Its size follows the picture's aspect ratio within MaximumSize.
    /// </summary>
    public class FramePresentForm : Form
    {
        private VideoPanel videoPanel;
        private VideoResolution resolution;

        public VideoPanel VideoPanel { get { return videoPanel; } }

        /// <summary>
        /// Top of the time line the window hangs from, in the grid's coordinates.
        /// </summary>
        public int TimeLineTop { get; set; }

        public VideoResolution Resolution
        {
            get { return resolution; }
            set
            {
                // The presenter reports size changes from its own threads.
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() => Resolution = value));
                    return;
                }
                resolution = value;
                if (resolution == null || resolution.Width <= 0 || resolution.Height <= 0)
                    return;
                Size max = MaximumSize.Width > 0 && MaximumSize.Height > 0 ? MaximumSize : new Size(resolution.Width, resolution.Height);
                double scale = Math.Min((double)max.Width / resolution.Width, (double)max.Height / resolution.Height);
                Size = new Size((int)(resolution.Width * scale), (int)(resolution.Height * scale));
            }
        }

        public FramePresentForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(352, 288);
            videoPanel = new VideoPanel();
            videoPanel.BackColor = Color.Black;
            videoPanel.Dock = DockStyle.Fill;
            Controls.Add(videoPanel);
        }
    }
}
