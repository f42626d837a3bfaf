/*
 * Wraps a DirectShow SampleGrabber filter whose buffer callback gets each RGB24 frame, can copy it
 * into a snapshot, and then draws a pre-rendered file-name caption onto the frame in place. The
 * constructor creates and configures the filter. Once the graph is connected, SaveSizeInfo must
 * run so that width, height and stride are known; it also builds the font and the caption bitmap.
 * BufferCB runs once per frame and shares the caption bitmap and the snapshot with callers through
 * overlayLock and captureLock. GetPicture raises a request flag that the callback clears after it
 * stores a frame.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using DirectShowLib;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Peldatro.DirectShow;
using System.Threading;

namespace Peldatro.FilePlayer
{
    class PictureGrabber : ISampleGrabberCB, IDisposable
    {
        private int videoWidth;
        private int videoHeight;

        /// <summary>
        /// Bytes per row, taken as width times bytes per pixel with no row padding; a 640-wide
        /// RGB24 frame gives 1920.
        /// </summary>
        private int videoStride;

        private Pen fillPen = new Pen(Color.FromArgb(230, 230, 230));
        private Pen borderPen = new Pen(Color.FromArgb(0, 0, 0));
              
        /// <summary>
        /// One caption line across the full frame width, rebuilt when the text, the font or the
        /// size changes, and read by BufferCB under overlayLock.
        /// </summary>
        private Bitmap overlayBitmap;
        private readonly object overlayLock = new object();
        private String playingFileInfo = "";
        private Font overlayFont;
        private int fileInfoFontSize = 25;
        public IBaseFilter grabberFilter = null;

        /// <summary>
        /// A one-shot request: GetPicture sets it and BufferCB clears it after it stores a frame.
        /// </summary>
        private bool isCapturePictureRequired;
        private Bitmap capturedPictureWithoutTitle;
        private readonly object captureLock = new object();
        private bool isFileInfoOnPictureShow;
        private uint offsetX;    //Положение названия на видео (смещение от левого края). Фиксированная доля от ширины, от 0 до 500.
        private uint offsetY;
        /// <summary>
        /// When set, every frame replaces the snapshot, not only the frames that are requested.
        /// </summary>
        private bool isPermanentCapturePictureRequired;   
        public String PlayingFile
        {
            get{
                return playingFileInfo;
            }
            set
            {
                playingFileInfo = value;
                // The caption is re-rendered at once, so the next frame already shows the new
                // text.
                RefreshOverlayBitmap();
            }
        }
        public bool IsFileInfoOnPictureShow
        {
            get
            {
                return isFileInfoOnPictureShow;
            }
            set
            {
                isFileInfoOnPictureShow = value;
            }
        }
        public uint OffsetX
        {
            get { return offsetX; }
            set { offsetX = value; }
        }
        public uint OffsetY
        {
            get { return offsetY; }
            set { offsetY = value; }
        }
        public int FileInfoFontSize
        {
            get
            {
                return fileInfoFontSize;
            }
            set
            {
                fileInfoFontSize = value;
                RefreshOverlayFont();
            }
        }
        public bool IsPermanentCapturePictureRequired
        {
            get { return isPermanentCapturePictureRequired; }
            set { isPermanentCapturePictureRequired = value; }
        }



        public PictureGrabber()
        {
            try
            {
                CreateGrabberFilter();
                
            }
            catch (Exception exc)
            {
                // Releases whatever was created before the failure, then passes the exception on.
                this.Dispose();
                throw exc;
            }
        }
        private void CreateGrabberFilter()
        {
            ISampleGrabber grabber = null;
            try
            {
                grabber = new DirectShowLib.SampleGrabber() as ISampleGrabber;
                // The media type and the callback are set before the object is exposed as
                // grabberFilter, so a failure here never leaves a half-configured filter public.
                ConfigurePictureGrabber(grabber);
                grabberFilter = grabber as IBaseFilter;
            }
            catch (Exception exc)
            {
                if (grabber!=null)
                    Marshal.ReleaseComObject(grabber);
                throw new GrabberOSDCreateException(exc);
            }
            finally
            {
                // This only drops the local reference; on success the same object stays reachable
                // through grabberFilter.
                grabber = null;
            }

        }
        private void ConfigurePictureGrabber(ISampleGrabber pictureGrabber)
        {
            // Only the major type, subtype and format type are given, so upstream filters must
            // deliver RGB24 video at whatever size the connection chooses.
            AMMediaType mt = new AMMediaType();
            mt.majorType = DirectShowLib.MediaType.Video;
            mt.subType = DirectShowLib.MediaSubType.RGB24;
            mt.formatType = DirectShowLib.FormatType.VideoInfo;
            int hr = pictureGrabber.SetMediaType(mt);
            DsError.ThrowExceptionForHR(hr);
            DsUtils.FreeAMMediaType(mt);            
            // Mode 1 selects BufferCB, which receives a pointer to the sample's bytes, instead of
            // SampleCB.
            hr = pictureGrabber.SetCallback(this, 1);
            DsError.ThrowExceptionForHR(hr);
        }
        /// <summary>
        /// Reads the frame size from the connected RGB24 media type, once the graph is built.
        /// </summary>
        public void SaveSizeInfo()
        {
            AMMediaType mt = new AMMediaType();
            // This fails until the grabber's pins are connected, because only then is the frame
            // format fixed.
            int hr = ((ISampleGrabber)grabberFilter).GetConnectedMediaType(mt);
            DsError.ThrowExceptionForHR(hr);
            try
            {
                VideoInfoHeader vih = (VideoInfoHeader)Marshal.PtrToStructure(mt.formatPtr, typeof(VideoInfoHeader));
                videoWidth = vih.BmiHeader.Width;
                videoHeight = vih.BmiHeader.Height;
                videoStride = videoWidth * (vih.BmiHeader.BitCount / 8);
            }
            finally
            {
                DsUtils.FreeAMMediaType(mt);
            }
            // Rebuilding the font also rebuilds the caption, now that the frame size is known.
            RefreshOverlayFont();
        }
        private void RefreshOverlayFont()
        {
            if (overlayFont != null)
            {
                overlayFont.Dispose();
            }
            overlayFont = new Font("Arial", (float)fileInfoFontSize, FontStyle.Bold, GraphicsUnit.Point);
            RefreshOverlayBitmap();
        }
        private void RefreshOverlayBitmap()
        {
            // With no font yet, RefreshOverlayFont creates one and calls back here, so the rest of
            // this method runs only once.
            if (overlayFont == null)
            {
                RefreshOverlayFont();
                return;
            }
            if (overlayBitmap != null)
            {
                lock (overlayLock)
                {
                    overlayBitmap.Dispose();
                    overlayBitmap = null;
                }
            }
            // Before SaveSizeInfo the size is zero and no caption exists. The temporary bitmap
            // only supplies a Graphics object to measure the font's line height, which becomes the
            // caption's height.
            if (videoWidth > 0 && videoHeight > 0)
            {
                using (Bitmap tempBitmap = new Bitmap(videoWidth, videoHeight,PixelFormat.Format32bppArgb))
                {
                    using (Graphics g = Graphics.FromImage(tempBitmap))
                    {
                        overlayBitmap = new Bitmap(videoWidth, (int)overlayFont.GetHeight(g), PixelFormat.Format32bppArgb);
                    }
                }
            }

            if (overlayBitmap != null)
            {
                lock (overlayLock)
                {
                    using (Graphics g = Graphics.FromImage(overlayBitmap))
                    {
                        // Whitespace-only text is skipped by DrawStringWithBorder and leaves a
                        // transparent caption.
                        DrawStringWithBorder(playingFileInfo.Trim(), g, overlayFont, 0, 0);
                    }
                    // Frames arrive bottom-up, so the caption is flipped vertically to read
                    // upright once shown. Drawn at row 0 of the buffer, it sits along the bottom
                    // edge of the shown picture.
                    overlayBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
                }
            }

        }
        #region ISampleGrabberCB Members        
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            // Mode 1 routes frames to BufferCB; this method only releases the sample and reports
            // success.
            Marshal.ReleaseComObject(pSample);
            return 0;
        }
        int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int bufferLen)
        {
            // The bitmap wraps the frame buffer without copying, so drawing on it changes the
            // frame that goes on downstream.
            using (Bitmap pictureWithoutTitle = new Bitmap(videoWidth, videoHeight, videoStride, PixelFormat.Format24bppRgb, pBuffer))
            {                
                // The snapshot is taken before the caption is drawn, so captured pictures carry no
                // caption.
                if (isCapturePictureRequired || isPermanentCapturePictureRequired)
                {                  
                    if (capturedPictureWithoutTitle != null)
                    {
                        lock (captureLock)
                        {
                            if (capturedPictureWithoutTitle != null)
                                capturedPictureWithoutTitle.Dispose();
                            // The copy keeps its own pixels, so the snapshot stays valid after the
                            // buffer is reused.
                            capturedPictureWithoutTitle = new Bitmap(pictureWithoutTitle);
                        }
                    }
                    else
                    {
                        capturedPictureWithoutTitle = new Bitmap(pictureWithoutTitle);
                    }                  
                    // Clearing the flag ends GetPicture's wait loop.
                    isCapturePictureRequired = false;
                }

                if (isFileInfoOnPictureShow)
                {
                    //Отображаем заголовок видео
                    using (Graphics g = Graphics.FromImage(pictureWithoutTitle))
                    {
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        //Жесткая привязка к ширине 500
                        lock (overlayLock)
                        {
                            if (overlayBitmap != null)
                                g.DrawImage(overlayBitmap, (float)(offsetX * (videoWidth / 500)), 0, overlayBitmap.Width, overlayBitmap.Height);
                        }
                    }
                }
                
            }
            return 0;
        }

        /// <summary>
        /// Two outlines of the text are built. A black copy shifted one pixel right and down is
        /// filled first, then the light copy is filled on top, which leaves a dark edge that keeps
        /// the text readable on light video.
        /// </summary>
        private void DrawStringWithBorder(string text, Graphics g, Font font, int x, int y)
        {
            if (g == null || text == "") return;
            using (System.Drawing.Drawing2D.GraphicsPath borderPath = new System.Drawing.Drawing2D.GraphicsPath(),
                fillPath = new System.Drawing.Drawing2D.GraphicsPath())
            {
                StringFormat format = System.Drawing.StringFormat.GenericTypographic;
                format.FormatFlags = System.Drawing.StringFormatFlags.NoClip;
                format.Trimming = StringTrimming.Word;

                borderPath.AddString(text, font.FontFamily, (int)font.Style, font.Size, new Point(x, y), format);
                fillPath.AddString(text, font.FontFamily, (int)font.Style, font.Size, new Point(x + 1, y + 1), format);

                g.FillPath(borderPen.Brush, fillPath);
                g.FillPath(fillPen.Brush, borderPath);

            }


        }
     
        /// <summary>
        /// With newest set, any stored snapshot is dropped so that a fresh frame must arrive;
        /// otherwise a stored snapshot is reused. The wait sleeps in 100 ms steps and gives up
        /// after about one second, returning null if no frame came, as with a stopped graph. The
        /// returned bitmap is an upright copy that the caller owns.
        /// </summary>
        public Bitmap GetPicture(bool newest)
        {
            bool isAnOldPictureExists = capturedPictureWithoutTitle != null;
            if (newest && isAnOldPictureExists)
            {
                lock (captureLock)
                {
                    capturedPictureWithoutTitle.Dispose();
                    capturedPictureWithoutTitle = null;
                }
            }
            bool isAnOldPictureDeleted = capturedPictureWithoutTitle == null;
            if (isAnOldPictureDeleted)
            {
                //заказываем у обработчика новый снимок
                isCapturePictureRequired = true;
                DateTime start = DateTime.Now;
                //ждем появления нового снимка
                while (isCapturePictureRequired)
                {
                    Thread.Sleep(100);
                    TimeSpan ts = DateTime.Now - start;
                    if (ts.TotalSeconds > 1)
                        break;
                    // Pumping messages keeps the window responsive while a caller on the UI thread
                    // waits here.
                    Application.DoEvents();
                }
            }
            if (capturedPictureWithoutTitle == null)
            {
                return null;
            }
            Bitmap result = null;
            //пытаемся получить доступ к снимку
            lock (captureLock)
            {
                // Copying under the lock keeps BufferCB from disposing the snapshot during the
                // copy.
                result = new Bitmap(capturedPictureWithoutTitle);
            }
            if (result != null)
            {
                //видео и снимки идут перевернутыми
                result.RotateFlip(RotateFlipType.Rotate180FlipX);
            }
            return result;
        }    
   
        public void Dispose()
        {
            this.DisposeAll();
        }
        /// <summary>
        /// The finalizer runs the same cleanup as Dispose.
        /// </summary>
        ~PictureGrabber()
        {
            this.DisposeAll();
        }
        /// <summary>
        /// Frees the caption bitmap, the font, the snapshot and both pens; grabberFilter is left as
        /// it is.
        /// </summary>
        private void DisposeAll()
        {
            if (overlayBitmap != null)
                overlayBitmap.Dispose();
            if (overlayFont != null)
                overlayFont.Dispose();
            if (capturedPictureWithoutTitle != null)
                capturedPictureWithoutTitle.Dispose();
            if (fillPen != null)
                fillPen.Dispose();
            if (borderPen != null)
                borderPen.Dispose();
            GC.Collect();

        }
        #endregion  
    }
}
