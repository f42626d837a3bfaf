/*
 * Wraps a GDI+ Bitmap as an uncompressed RawFrame video frame. Fill takes ownership of a bitmap,
 * copies source metadata from the FrameStream and locks the pixels read-only. The locked Scan0
 * becomes the frame's content pointer, and Stride times height becomes its length. The lock is
 * held until DisposeBmp, which both Fill and Dispose call; CopyTo releases it briefly to clone.
 * Members guarded by isDisposed return empty values once the frame is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using VideoSource;
using FFmpeg52 = Peldatro.FFmpegWrapper.FFmpeg52;
using Peldatro.CameraStream;

namespace Peldatro.RecordFileStream
{
    public class BmpFrame : RawFrame
    {
        /// <summary>
        /// Owned by this frame: Fill replaces it and DisposeBmp disposes it, so a caller must not
        /// dispose a bitmap after handing it to Fill.
        /// </summary>
        private Bitmap bmp = null;
        private BitmapData bmpData = null;

        public PixelFormat NetPixelFormat
        {
            get { return netPixelFormat; }
        }

        public override Peldatro.CameraStream.FrameType Type
        {
            // A bitmap is a complete image, so every BmpFrame reports itself as an intra frame.
            get { return Peldatro.CameraStream.FrameType.Intra; }
        }

        public override bool IsVideo
        {
            get { return true; }
        }

        public override IntPtr Frame_Ptr 
        {
            get
            {
                // isDisposed serves both as the lock object and as the disposed flag; Fill, Clone
                // and these getters all synchronize on it.
                lock (isDisposed)
                {
                    if ((bool)isDisposed) 
                        return IntPtr.Zero;

                    if (bmp == null) return IntPtr.Zero;                    
                    // Locks lazily when no lock is held, for example on a frame produced by
                    // CopyTo, whose bitmap arrives unlocked.
                    if (bmpData == null)
                    {
                        bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                            ImageLockMode.ReadOnly, bmp.PixelFormat);
                    }
                    return (bmpData != null) ? bmpData.Scan0 : IntPtr.Zero;
                }
            }
        }

        public override int Frame_Length
        {
            get
            {
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        return 0;

                    // Example: a 640x480 24bpp bitmap has a 1920-byte stride, giving 921600 bytes.
                    // GDI+ pads each row to four bytes, so a width of 641 gives a stride of 1924.
                    return Stride * resolution.Height;
                }
            }
        }

        public override int Stride
        {
            get
            {
                if (bmp == null) return 0;
                if (bmpData == null)
                {
                    bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                        ImageLockMode.ReadOnly, bmp.PixelFormat);
                }
                return (bmpData == null) ? 0 : bmpData.Stride;
            }
            set
            {
            }
        }

        public void Fill(Bitmap bmp, DateTime frameTime, FrameStream frameStream)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;

                streamPosition = frameStream.StreamPosition;
                resolution = new VideoResolution(bmp.Width, bmp.Height);
                videoFormat = StreamFormat.BMP;
                netPixelFormat = bmp.PixelFormat;
                this.frameTime = frameTime;
                ffmpegPixelFormat = FFmpeg52.PixelFormat.UNDEFINED;
                fileFullName = frameStream.FileFullName;
                ip = frameStream.IP;
                channel = frameStream.Channel;
                deviceName = frameStream.DeviceName;

                // Releases the previous bitmap and its lock before adopting the new one, so a
                // refilled frame never keeps two bitmaps alive.
                DisposeBmp();
                this.bmp = bmp; 

                if (bmp != null)
                {
                    if (bmpData == null)
                    {
                        bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                            ImageLockMode.ReadOnly, bmp.PixelFormat);
                    }
                    this.contentPtr = (bmpData != null) ? bmpData.Scan0 : IntPtr.Zero;
                    this.length = Stride * resolution.Height;
                }
            }
        }

        public override void CopyTo(RawFrame destFrame)
        {
            base.CopyTo(destFrame);
            destFrame.Stride = Stride;
            if (destFrame is BmpFrame)
            {
                if (bmp != null)
                {
                    if (bmpData != null)
                    {
                        // The lock is released before cloning and taken again afterwards;
                        // relocking can yield a different Scan0, which is why contentPtr is
                        // refreshed.
                        bmp.UnlockBits(bmpData);
                        bmpData = null;
                    }
                    ((BmpFrame)destFrame).bmp = (Bitmap)bmp.Clone();
                    bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                        ImageLockMode.ReadOnly, bmp.PixelFormat);
                    this.contentPtr = (bmpData != null) ? bmpData.Scan0 : IntPtr.Zero;
                }
            }
        }

        public override object Clone()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return null;

                BmpFrame res = new BmpFrame();
                CopyTo(res);
                return res;
            }
        }

        private void DisposeBmp()
        {
            if (bmpData != null)
            {
                // Errors from unlock and dispose are swallowed, and the fields are cleared in
                // finally, so DisposeBmp always leaves the frame empty even if GDI+ fails.
                try { if (bmp != null) bmp.UnlockBits(bmpData); }
                catch { }
                finally { bmpData = null; }
            }
            if (bmp != null)
            {
                try { bmp.Dispose(); }
                catch { }
                finally { bmp = null; }
            }
            this.contentPtr = IntPtr.Zero;
            this.length = 0;
        }

        public override void Dispose()
        {
            DisposeBmp();
            base.Dispose();
        }
    }
}
