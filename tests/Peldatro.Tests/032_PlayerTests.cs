/*
 * Covers the player layer: a GroundPlayer decoding and showing H.264, its crop and letterbox
 * geometry and wheel zoom, on-screen text drawn into frames by a BasePlayer, PlayerPool disposal,
 * and BitmapPlayer painting JPEG frames. Players that need a window get the handle of a Panel on
 * which CreateControl has been called, passed in through SetPlayWnd before anything is shown.
 * Tests that poll wait in short sleeps with an upper bound, so a player that never reaches the
 * expected state fails the assert instead of hanging the run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Peldatro.CameraStream;
using Peldatro.Player;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class PlayerTests
    {
        // One red 64x48 H.264 baseline IDR frame (SPS, PPS, slice), Annex B.
        private static readonly byte[] RedKeyFrame = Convert.FromBase64String(
            "AAAAAWdCwArcR7ARAAADAAEAAAMAMg8SJ4AAAAABaM4PLIAAAAFliIQEvEYoAAqLxwABKNjgAC+tJycnXXXXXXXXgA==");

        /// <summary>
        /// Makes the protected OnMouseWheel callable, so the test can send wheel events with a
        /// chosen delta to a player attached to this panel's handle.
        /// </summary>
        private class WheelPanel : Panel
        {
            public void Wheel(int delta)
            {
                OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 10, 10, delta));
            }
        }

        /// <summary>
        /// Smallest BasePlayer that reaches the protected SetTitleIntoFrame and osdStrings; it
        /// ignores frames and its Visible is a plain property.
        /// </summary>
        private class TitledPlayer : BasePlayer
        {
            public override void PlayFrame(object frameData) { }
            public override bool Visible { get; set; }
            public string[] Strings { get { return osdStrings; } }

            public void Title(Bitmap frame, PixelFormat format)
            {
                // The bitmap is always locked as 32bpp premultiplied ARGB, whatever format is
                // passed on, so the test can name an unsupported format while the buffer stays
                // 32-bit; UnlockBits in finally writes the drawn pixels back into the bitmap.
                BitmapData data = frame.LockBits(new Rectangle(Point.Empty, frame.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
                try { SetTitleIntoFrame(new VideoResolution(frame.Width, frame.Height), format, data.Scan0, new[] { data.Stride }); }
                finally { frame.UnlockBits(data); }
            }
        }

        /// <summary>
        /// Title can be changed between frames, and the frame rate of 2 sets how many frames pass
        /// before the on-screen strings are rebuilt.
        /// </summary>
        private class TwoFpsOsd : OsdSettings
        {
            public string Title = "cam 1";
            public override string DeviceTitle { get { return Title; } }
            public override double VideoFramerate { get { return 2; } }
        }

        /// <summary>
        /// Builds a live player for H.264 video without audio at the given resolution; only crop
        /// and isDecoderNeed vary between tests, and the other flags stay false.
        /// </summary>
        private static GroundPlayer LivePlayer(int width, int height, bool crop, bool isDecoderNeed)
        {
            var streamInfo = new StreamInfo { Resolution = new VideoResolution(width, height), VideoFormat = StreamFormat.H264, AudioFormat = StreamFormat.NotSupport };
            return new GroundPlayer(new ConString { ip = "cam" }, streamInfo, null, new VideoOptions(), false, crop, false, isDecoderNeed);
        }

        private static BaseFrame Frame(FrameType type, uint timeStamp)
        {
            // Every frame carries the same key-frame bytes whatever type it is given, so a player
            // that drops a frame does so by its Type alone.
            return new BaseFrame { Type = type, Content = RedKeyFrame, Length = RedKeyFrame.Length, TimeStamp = timeStamp, VideoFormat = StreamFormat.H264 };
        }

        [Fact]
        public void LivePlayerDecodesAnH264KeyFrameAndShowsItButDropsFramesBeforeIt()
        {
            using (var panel = new Panel { Size = new Size(320, 240) })
            {
                panel.CreateControl();
                var player = LivePlayer(64, 48, true, true);
                try
                {
                    player.SetPlayWnd(panel.Handle);
                    player.Start();
                    player.PlayFrame(Frame(FrameType.P_Frame, 40));
                    Thread.Sleep(300);
                    Assert.Equal(0, player.DisplayedFramesCount);

                    player.PlayFrame(Frame(FrameType.I_Frame, 80));
                    // Polls for up to 50 × 100 ms, or 5 s, and lets queued window messages run
                    // between polls while the player shows the decoded frame.
                    for (int i = 0; i < 50 && player.DisplayedFramesCount == 0; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    Assert.Equal(1, player.DisplayedFramesCount);
                    Assert.Equal(new VideoResolution(64, 48), player.OverlayResolution);
                }
                finally { player.Dispose(); }
            }
        }

        [Fact]
        public void LivePlayerCropsToFillThePanelOrLetterboxesTheWholePicture()
        {
            using (var panel = new Panel { Size = new Size(800, 400) })
            {
                panel.CreateControl();
                var cropped = LivePlayer(640, 480, true, false);
                var boxed = LivePlayer(640, 480, false, false);
                try
                {
                    cropped.SetPlayWnd(panel.Handle);
                    boxed.SetPlayWnd(panel.Handle);

                    // Panel 800x400, picture 640x480: cropping takes the larger ratio, max(1.25,
                    // 0.833) = 1.25, so the 800x600 picture fills the width at offset 0.
                    // Letterboxing takes the smaller ratio, 400/480 ≈ 0.833, so the picture is
                    // about 533 px wide and (800 − 533) / 2 ≈ 133.
                    Assert.Equal(new SizeF(1.25f, 1.25f), cropped.Scale);
                    Assert.Equal(0u, cropped.PictureOffsetX);
                    Assert.Equal(400.0 / 480, boxed.Scale.Width, 4);
                    // a 533 px wide picture centred in 800
                    Assert.Equal(133u, boxed.PictureOffsetX);
                    Assert.Equal(0u, boxed.PictureOffsetY);
                }
                finally
                {
                    cropped.Dispose();
                    boxed.Dispose();
                }
            }
        }

        [Fact]
        public void WheelZoomStopsAtTheWholePictureAndSnapsBackToTheDefaultScale()
        {
            using (var panel = new WheelPanel { Size = new Size(800, 400) })
            {
                panel.CreateControl();
                var player = LivePlayer(640, 480, false, false);
                try
                {
                    player.SetPlayWnd(panel.Handle);
                    // The letterbox scale, which shows the whole picture, is both the lower limit
                    // of the zoom and the default.
                    float whole = player.Scale.Width;

                    // Zooming out from the whole picture leaves the scale unchanged.
                    panel.Wheel(-120);
                    Assert.Equal(whole, player.Scale.Width);
                    // 240 of wheel delta adds 0.1, i.e. 0.05 per 120; the next −180 would take
                    // 0.075 off and leave 0.025 above the default, which is less than a step, so
                    // the scale snaps to the default.
                    panel.Wheel(240);
                    Assert.Equal(whole + 0.1, player.Scale.Width, 4);
                    // 0.075 back lands within a step of the default, which it snaps to
                    panel.Wheel(-180);
                    Assert.Equal(whole, player.Scale.Width);
                }
                finally { player.Dispose(); }
            }
        }

        [Fact]
        public void OsdTextIsDrawnAndRebuiltOnlyAfterMoreFramesThanTheFrameRate()
        {
            // The title is drawn only because IsDeviceTitleShow is set.
            var osd = new TwoFpsOsd { IsDeviceTitleShow = true };
            var player = new TitledPlayer { OsdSettings = osd };
            using (var frame = new Bitmap(160, 120, PixelFormat.Format32bppPArgb))
            {
                // A new bitmap starts fully transparent, so any pixel with nonzero alpha shows
                // that the title was drawn.
                player.Title(frame, PixelFormat.Format32bppPArgb);
                bool inked = false;
                for (int x = 0; x < frame.Width && !inked; x++)
                    for (int y = 0; y < frame.Height && !inked; y++)
                        inked = frame.GetPixel(x, y).A != 0;
                Assert.True(inked);

                osd.Title = "cam 2";
                // After the title change, the strings built by the first call last through two
                // more calls and are rebuilt on the third, once the count passes the frame rate of
                // 2.
                player.Title(frame, PixelFormat.Format32bppPArgb);
                player.Title(frame, PixelFormat.Format32bppPArgb);
                Assert.Equal("cam 1", player.Strings[0]);
                player.Title(frame, PixelFormat.Format32bppPArgb);
                Assert.Equal("cam 2", player.Strings[0]);

                // The check goes by the format argument: 24bpp is refused even though the locked
                // buffer is 32-bit.
                Assert.Throws<NotSupportedException>(() => player.Title(frame, PixelFormat.Format24bppRgb));
            }
        }

        [Fact]
        public void PlayerPoolReportsDisposedOnceItsLastPlayerIsGone()
        {
            var pool = new PlayerPool();
            var player = new TitledPlayer();
            var done = new ManualResetEvent(false);
            // The handler is attached after the player is added; the player is what keeps the pool
            // from finishing its disposal.
            pool.AddPlayer(player);
            pool.Disposed += () => done.Set();

            // Disposing a pool that still holds a player does not raise Disposed within 200 ms;
            // disposing the last player raises it, possibly from another thread, hence the
            // two-second wait.
            pool.Dispose();
            Assert.False(done.WaitOne(200));
            player.Dispose();

            Assert.True(done.WaitOne(2000));
            Assert.True(pool.IsEmpty);
        }

        [Fact]
        public void LivePlayerOfAStreamWithoutResolutionFailsWithItsInitError()
        {
            // Without a StreamInfo there is no resolution, and the constructor fails with
            // VideoPlayerInitException.
            Assert.Throws<VideoPlayerInitException>(() => new GroundPlayer(new ConString { ip = "cam" }, null, null, new VideoOptions(), false, false, false, false));
        }

        // a red JPEG picture as an MJPEG camera sends it
        private static StreamFrame JpegFrame(int width, int height)
        {
            // The JPEG is copied out with ToArray before the stream is disposed; the frame is a
            // key frame with time stamp 0.
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.Red);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return new StreamFrame(stream.ToArray(), (int)stream.Length, FrameType.I_Frame, 0u);
            }
        }

        // the panel as its Paint handlers draw it
        private static Bitmap Painted(Panel panel)
        {
            var shot = new Bitmap(panel.Width, panel.Height);
            panel.DrawToBitmap(shot, new Rectangle(Point.Empty, panel.Size));
            return shot;
        }

        private static bool IsRed(Color color)
        {
            // Loose thresholds allow for the color error of JPEG coding.
            return color.R > 192 && color.G < 64 && color.B < 64;
        }

        [Fact]
        public void BitmapPlayerLetterboxesAPictureOfAnotherAspectAndTakesAnyPanelSize()
        {
            using (var panel = new Panel { Size = new Size(800, 400), BackColor = Color.Black })
            {
                panel.CreateControl();
                var player = new BitmapPlayer(new StreamInfo { Resolution = new VideoResolution(640, 480) }, new TextOverlay(), new VideoOptions());
                try
                {
                    player.SetPlayWnd(panel.Handle);
                    player.Start();
                    player.PlayFrame(JpegFrame(640, 480));
                    // a 533 px wide picture centred in 800, the whole height
                    using (Bitmap shot = Painted(panel))
                    {
                        // 800x400 panel, 640x480 picture: the picture is about 533 px wide, from x
                        // ≈ 133 to 666 over the full height, so column 400 is red at top and
                        // bottom, while columns 100 and 700 show the black background.
                        Assert.True(IsRed(shot.GetPixel(400, 10)));
                        Assert.True(IsRed(shot.GetPixel(400, 390)));
                        Assert.False(IsRed(shot.GetPixel(100, 200)));
                        Assert.False(IsRed(shot.GetPixel(700, 200)));
                    }

                    // a panel under 40 px wide, then one shrunk to nothing (the panel's handlers report errors here)
                    var errors = new List<Exception>();
                    // The handler is removed in finally so it cannot outlive this test; neither a
                    // size under 40 px nor an empty size may report an error.
                    ThreadExceptionEventHandler collect = (sender, args) => errors.Add(args.Exception);
                    Application.ThreadException += collect;
                    try
                    {
                        panel.Size = new Size(30, 30);
                        panel.Size = Size.Empty;
                    }
                    finally { Application.ThreadException -= collect; }
                    Assert.Empty(errors);
                }
                finally { player.Dispose(); }
            }
        }
    }
}
