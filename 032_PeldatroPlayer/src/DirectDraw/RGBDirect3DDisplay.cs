using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Peldatro.FFmpegWrapper;
using VideoSource;

namespace Peldatro.DirectDraw
{
    /// <summary>
    /// Shows decoded 32-bit BGRA frames on a WinForms control with GDI+ (in place of the Direct3D
    /// surface): ShowFrame copies the frame into a back buffer and the control's UI thread draws
    /// the source rectangle of it into the destination rectangle, at once when ShowFrame runs on it.
    /// </summary>
    public class RGBDirect3DDisplay : BaseDisplay, IDisposable
    {
        private readonly object drawLock = new object();
        private Control control;
        private Bitmap backBuffer;
        private Rectangle dstRect;
        private Rectangle srcRect;
        private bool isPresentPending;

        public RGBDirect3DDisplay()
        {
        }

        public RGBDirect3DDisplay(VideoResolution resolution)
        {
        }

        /// <summary>
        /// GDI+ draws 32-bit frames on every monitor, so the adapter does not change the format.
        /// </summary>
        public static FFmpeg52.PixelFormat GetDisplayPixelFormat(int adapter = 0)
        {
            return FFmpeg52.PixelFormat.PIX_FMT_BGRA;
        }

        public bool Visible { get; set; }

        public uint PictureOffsetX
        {
            get { return (uint)Math.Max(dstRect.X, 0); }
        }

        public uint PictureOffsetY
        {
            get { return (uint)Math.Max(dstRect.Y, 0); }
        }

        public void SetDisplayControl(IntPtr hWnd)
        {
            lock (drawLock)
            {
                control = (hWnd == IntPtr.Zero) ? null : Control.FromHandle(hWnd);
            }
        }

        /// <summary>
        /// dst is in control pixels, src in frame pixels; an empty one means the whole area.
        /// </summary>
        public void SetDstRect(Rectangle dst, Rectangle src)
        {
            lock (drawLock)
            {
                dstRect = dst;
                srcRect = src;
            }
        }

        public void ShowFrame(IntPtr frame, int frameSize, int stride, VideoResolution overlayResolution)
        {
            ShowFrame(frame, frameSize, stride);
        }

        public unsafe void ShowFrame(IntPtr frame, int frameSize, int stride)
        {
            Control target;
            lock (drawLock)
            {
                target = control;
                if (!Visible || target == null || frame == IntPtr.Zero || stride <= 0 || frameSize < stride)
                    return;
                int width = stride / 4;
                int height = frameSize / stride;
                if (backBuffer == null || backBuffer.Width != width || backBuffer.Height != height)
                {
                    if (backBuffer != null)
                        backBuffer.Dispose();
                    backBuffer = new Bitmap(width, height, PixelFormat.Format32bppRgb);
                }
                BitmapData data = backBuffer.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                try
                {
                    for (int y = 0; y < height; y++)
                        Buffer.MemoryCopy((byte*)frame + (long)y * stride, (byte*)data.Scan0 + (long)y * data.Stride, data.Stride, width * 4);
                }
                finally
                {
                    backBuffer.UnlockBits(data);
                }
                // One present at a time is queued; a later frame replaces the buffer it draws.
                if (isPresentPending || !target.IsHandleCreated)
                    return;
                isPresentPending = true;
            }
            try
            {
                if (target.InvokeRequired)
                    target.BeginInvoke(new MethodInvoker(Present));
                else
                    Present();
            }
            catch (InvalidOperationException)
            {
                isPresentPending = false;
            }
        }

        private void Present()
        {
            lock (drawLock)
            {
                isPresentPending = false;
                if (!Visible || control == null || control.IsDisposed || backBuffer == null)
                    return;
                Rectangle src = srcRect.IsEmpty ? new Rectangle(Point.Empty, backBuffer.Size) : srcRect;
                Rectangle dst = dstRect.IsEmpty ? control.ClientRectangle : dstRect;
                using (Graphics g = control.CreateGraphics())
                {
                    g.DrawImage(backBuffer, dst, src, GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// Drops the last frame and lets the control repaint its background.
        /// </summary>
        public void Clear()
        {
            Control target;
            lock (drawLock)
            {
                if (backBuffer != null)
                {
                    backBuffer.Dispose();
                    backBuffer = null;
                }
                target = control;
            }
            if (target != null && target.IsHandleCreated)
                target.BeginInvoke(new MethodInvoker(target.Invalidate));
        }

        public virtual void Dispose()
        {
            lock (drawLock)
            {
                control = null;
                if (backBuffer != null)
                {
                    backBuffer.Dispose();
                    backBuffer = null;
                }
            }
        }
    }

    /// <summary>
    /// The variant the live player takes; the GDI+ display keeps one back buffer either way.
    /// </summary>
    public class RGBDirect3DDisplaySavingMemory : RGBDirect3DDisplay
    {
    }
}
