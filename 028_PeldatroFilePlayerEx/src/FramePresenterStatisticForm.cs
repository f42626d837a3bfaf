/*
 * Tool window that shows a FramePresenter's counters as monospaced text and refreshes them from a
 * WinForms timer every 500 ms. Show binds the presenter, places the window, fills it at once and
 * starts the timer. Each tick rebuilds the whole text from the presenter's status, its queue
 * counts and the video decode, audio decode and draw timings. Closing the window disposes the
 * timer, which ends the refreshing.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Peldatro.DirectDraw;

namespace Peldatro.FilePlayerEx
{
    /// <summary>
    /// Window over the video opened by a double click on it: the presenter's queues, decoding,
    /// audio and drawing figures, refreshed twice a second.
    /// </summary>
    public class FramePresenterStatisticForm : Form
    {
        private FramePresenter presenter;
        private Label text;
        private Timer refreshTimer;

        public FramePresenterStatisticForm()
        {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            // Manual placement lets the bounds passed to Show take effect instead of a position
            // chosen by the system.
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            Text = "Статистика";
            text = new Label();
            text.Dock = DockStyle.Fill;
            text.Font = new Font(FontFamily.GenericMonospace, 8);
            Controls.Add(text);
            refreshTimer = new Timer();
            refreshTimer.Interval = 500;
            refreshTimer.Tick += (sender, e) => RefreshStatistic();
            FormClosed += (sender, e) => refreshTimer.Dispose();
        }

        /// <summary>
        /// The presenter is stored before the first refresh, so the window opens already filled and
        /// not blank.
        /// </summary>
        public void Show(FramePresenter presenter, Rectangle bounds)
        {
            this.presenter = presenter;
            Bounds = bounds;
            RefreshStatistic();
            refreshTimer.Start();
            Show();
        }

        private void RefreshStatistic()
        {
            // If Show was given a null presenter, ticks leave the text as it is.
            if (presenter == null)
                return;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}: {1}\r\n", presenter.Name, presenter.Status);
            sb.AppendFormat("incoming {0} (total {1}, dropped {2}), decoded {3}, displayed {4}\r\n",
                presenter.IncomingVideoFrameQueueCount, presenter.IncomingVideoFrameTotal, presenter.IncomingVideoFrameRemoveTotal,
                presenter.DecodedVideoFrameQueueCount, presenter.DisplayedFrameTotal);
            AppendOperation(sb, "video decode", presenter.VideoDecodingControl);
            sb.AppendFormat("  dropped decoded {0}\r\n", presenter.VideoDecodingControl.decodedVideoFrameRemoveTotal);
            AppendFrame(sb, "last video", presenter.LastDecodedVideoFrame);
            AppendOperation(sb, "audio decode", presenter.AudioDecodeStatistic);
            AppendFrame(sb, "last audio", presenter.LastAudioFrame);
            AppendOperation(sb, "draw", presenter.DrawStatistic);
            text.Text = sb.ToString();
        }

        private static void AppendOperation(StringBuilder sb, string name, OperationStatistic statistic)
        {
            // The count test also keeps the average from dividing by zero, and an empty or missing
            // statistic prints a dash.
            if (statistic == null || statistic.count == 0)
            {
                sb.AppendFormat("{0}: -\r\n", name);
                return;
            }
            // Durations are taken as seconds and printed in ms. For example, count 4 with
            // totalDuration 0.1 gives avg 25.0 ms.
            sb.AppendFormat("{0}: {1}, avg {2:F1} ms, min {3:F1} ms, max {4:F1} ms\r\n", name, statistic.count,
                statistic.totalDuration / statistic.count * 1000, statistic.minDuration * 1000, statistic.maxDuration * 1000);
        }

        private static void AppendFrame(StringBuilder sb, string name, DecodedFrameDescription frame)
        {
            // Unlike a missing operation, a missing frame adds no line at all.
            if (frame == null)
                return;
            sb.AppendFormat("{0}: {1:HH:mm:ss.fff} {2} {3} {4} {5}\r\n", name, frame.frameTime, frame.type,
                frame.resolution != null ? frame.resolution.Representation : "", frame.decodeSuccess ? "ok" : "failed", frame.fileName);
        }
    }
}
