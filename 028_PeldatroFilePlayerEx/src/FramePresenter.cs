/*
 * Plays archive frames into a window through worker threads. Video frames passed to PlayFrame are
 * copied into an incoming queue. A decode thread turns them into display-format pictures on a
 * decoded queue capped at decodedQueueCapacity. A render thread paces those pictures against a
 * shared pool clock or its own last paint, then draws them through the nested VideoRenderer. Audio
 * frames are decoded on the caller's thread and queued to an audio thread. Frame objects are
 * recycled through vacant pools, decoders and converters are cached per stream description, and
 * each queue's semaphore count is kept in step with its contents.
 */
using System;
using System.Collections.Generic;
using Peldatro.Player;
using Peldatro.CameraStream;
using System.Windows.Forms;
using Peldatro.DirectDraw;
using System.Threading;
using Peldatro.ApplicationEnviroment;
using Peldatro.RecordFileStream;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.FFmpegWrapper;
using FF52 = Peldatro.FFmpegWrapper.FFmpeg52;
using FF56 = Peldatro.FFmpegWrapper.FFmpeg56;
using b900Decoder;
using System.Drawing;
using System.Runtime.InteropServices;
using Peldatro.Camera;
using Peldatro.WaveWrapper;
using DirectShowLib;
using log4net;
using VisualComponents;

namespace Peldatro.FilePlayerEx
{
    /// <summary>
    /// Класс предназначен для обработки потока кадров проигрываемого архива и его отображения в графическом окне.
    /// </summary>
    public class FramePresenter : BasePlayer
    {
        /// <summary>
        /// Writes debug lines when queued frames are dropped and info lines when the single-player
        /// pool clock is moved forward.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(FramePresenter));

        /// <summary>Максимально допустимое время нахождения в режиме ожидания кадров транслируемой камеры, сек.</summary>
        public static readonly int MAX_AVALIABLE_DATAMISSING_TIME = 5;

        /// <summary>Шаг уменьшения/увеличения цифрового зума при прокрутке колеса мыши.</summary>
        private const byte ZOOM_STEP = 3;
        /// <summary>Минимально возможное значение активной области для цифрового зума.</summary>
        private const byte ZOOM_LOW = 5;
        /// <summary>
        /// Upper bound of _currentPercent: at 100 the whole picture is visible, and scrolling out
        /// while already at 100 switches zoom off.
        /// </summary>
        private const byte ZOOM_HIGH = 100;

        /// <summary>
        /// GOP tracking for CheckGopSize. curGopSize counts frames since the last key frame.
        /// gopSizeList keeps at most the ten most recent GOP lengths, and avgGopSize is their
        /// trimmed mean.
        /// </summary>
        private int avgGopSize = 0; private int curGopSize = 0; private List<int> gopSizeList = new List<int>();

        /// <summary>
        /// Adapter index passed to RGBDirect3DDisplay.GetDisplayPixelFormat to choose the pixel
        /// format that decoders and converters produce. It stays 0 when the one-argument
        /// constructor is used.
        /// </summary>
        private int videoAdapter;
        private VideoRenderer videoRenderer;
        private AudioDirectRenderer audioRenderer;

        /// <summary>
        /// Pool of RawFrame objects. Incoming frames are copied into one of these, and every frame
        /// leaving the incoming queue comes back here.
        /// </summary>
        private Queue<RawFrame> incomingVideoVacantFrameQueue;
        /// <summary>
        /// Raw frames waiting for the decode thread, including ResetDecoder marker frames. It also
        /// serves as the lock around every enqueue, dequeue and flush of this queue.
        /// </summary>
        private Queue<RawFrame> incomingVideoQueue;
        /// <summary>
        /// Counts queued raw frames. Each Enqueue is paired with Release, and each removal outside
        /// the decode thread calls WaitOne(0) so the count follows the queue down. It starts at 0
        /// and allows up to 1000.
        /// </summary>
        private Semaphore incomingVideoSemaphore;
        /// <summary>
        /// Runs DecodeVideoThreadMethod for the presenter's whole life. It is woken once and joined
        /// in Dispose.
        /// </summary>
        private Thread decodeVideoThread;

        /// <summary>
        /// Pool of DecodedFrame objects for video. Painted, flushed or discarded frames return
        /// here, and GetVacantVideoDecodedFrame takes from it first.
        /// </summary>
        private Queue<DecodedFrame> videoDecodedVacantFrameQueue;
        /// <summary>
        /// Decoded pictures waiting for the render thread. GetVacantVideoDecodedFrame keeps it near
        /// decodedQueueCapacity by reusing the oldest entry. Zoom and OSD changes lock it so they
        /// do not interleave with a queue flush.
        /// </summary>
        private Queue<DecodedFrame> decodedVideoQueue;
        /// <summary>
        /// Counts decoded video frames, released on every Enqueue. Its maximum is
        /// decodedQueueCapacity + 1.
        /// </summary>
        private Semaphore decodedVideoSemaphore;
        private Thread renderVideoThread;
        /// <summary>
        /// The frame drawn most recently. It is held until the next paint and only then returned to
        /// the pool, so the buffer last handed to the renderer is not refilled while it may still
        /// be on screen.
        /// </summary>
        private DecodedFrame lastPresentVideoFrame;

        /// <summary>
        /// Pool of DecodedFrame objects for audio. DecodeAudioFrame takes from it, and the audio
        /// thread returns frames to it after playing them.
        /// </summary>
        private Queue<DecodedFrame> audioDecodedVacantFrameQueue;
        /// <summary>
        /// Decoded audio waiting for RenderAudioThreadMethod. Filled by PlayFrame on the caller's
        /// thread.
        /// </summary>
        private Queue<DecodedFrame> audioDecodedFrameQueue;
        private Semaphore decodedAudioSemaphore;
        private Thread renderAudioThread;

        /// <summary>
        /// Created on the first left double-click and set back to null when the user closes it.
        /// </summary>
        private FramePresenterStatisticForm statisticForm;
        /// <summary>
        /// Converts capturedVideoFrame to BGRA for GetPicture and PaintCapturedFrame. It is created
        /// lazily and re-initialised with the current sizes and format before each conversion.
        /// </summary>
        private Peldatro.FFmpegWrapper.ColorSpaceConverter colorSpaceConvertor;
        /// <summary>
        /// Copy of a recently decoded frame in its pre-display format. It is refreshed on each
        /// successful decode while rate is below 2, or whenever isVideoFrameCaptureNeed is set.
        /// Snapshots and still repaints (zoom or OSD changes while paused) are built from it.
        /// </summary>
        private DecodedFrame capturedVideoFrame;
        /// <summary>
        /// Capture request flag. PrepareToPictureCapturing and GetPicture set it, and the decoding
        /// paths clear it after filling capturedVideoFrame. GetPicture polls it to know when the
        /// capture is ready.
        /// </summary>
        private bool isVideoFrameCaptureNeed;
        private bool isStatisticFormDisplayingEnabled;
        /// <summary>
        /// Shared clock of a group of players. The render thread reads it on every frame while it
        /// can be replaced from outside, hence volatile. A null value means the presenter paces
        /// itself.
        /// </summary>
        private volatile FramePresentControllerPool.PoolContext poolContext;

        /// <summary>
        /// Zoom state kept between wheel notches. _stretchFactor is frame pixels per control pixel.
        /// _top/_left/_width/_height is the picture area in control pixels at 100 percent. The
        /// _zoomRect* doubles are the current zoom rectangle in frame pixels, kept unrounded so
        /// repeated steps do not accumulate integer rounding.
        /// </summary>
        private double _stretchFactor;
        private int _top;
        private int _left;
        private int _width;
        private int _height;
        private double _zoomRectTop;
        private double _zoomRectLeft;
        private double _zoomRectWidth;
        private double _zoomRectHeight;
        /// <summary>
        /// The two letterbox bars around the picture, from VideoRenderer.GetPictureMargins,
        /// captured when a zoom session starts.
        /// </summary>
        private Rectangle[] margins;

        /// <summary>
        /// Draws OSD text into captured snapshots. Created on first use and locked while drawing.
        /// </summary>
        private RGBTitleDrawHelper framePresenterRGBTitleDrawHelper;

        /// <summary>
        /// Decoders keyed by resolution, format and encode type. The dictionary is also the lock
        /// held during decoding, rescaling and resets, so those never overlap on one decoder set.
        /// </summary>
        private Dictionary<VideoDecoderDescriptor, Peldatro.FFmpegWrapper.IVideoDecoder> videoDecoders = new Dictionary<VideoDecoderDescriptor, Peldatro.FFmpegWrapper.IVideoDecoder>();
        /// <summary>
        /// Audio decoders. A null value is stored for PCM, which DecodeAudioFrame treats as
        /// pass-through copying.
        /// </summary>
        private Dictionary<AudioDecoderDescriptor, Peldatro.FFmpegWrapper.AudioDecoder> audioDecoders = new Dictionary<AudioDecoderDescriptor, Peldatro.FFmpegWrapper.AudioDecoder>();
        /// <summary>
        /// Colour-space converters for frames in StreamFormat.Raw, keyed by resolution and source
        /// pixel format. Locked while a raw frame is converted.
        /// </summary>
        private Dictionary<VideoConverterDescriptor, Peldatro.FFmpegWrapper.ColorSpaceConverter> videoConverters = new Dictionary<VideoConverterDescriptor, Peldatro.FFmpegWrapper.ColorSpaceConverter>();

        /// <summary>
        /// Cap for the decoded video queue. The semaphore maximum and the vacant pool's initial
        /// capacity are derived from it in InitPresenter.
        /// </summary>
        private int decodedQueueCapacity = 5;
        private byte[] decodedAudioBuffer = new byte[1];

        /// <summary>
        /// Timeline of the current playback. Also the lock object for its own fields.
        /// </summary>
        private PresentationControl presentationControl = new PresentationControl();
        /// <summary>
        /// Per-stage timestamps and queue-flush flags shared by the caller, decode and render
        /// threads.
        /// </summary>
        private FramePipelineControl framePipelineControl = new FramePipelineControl();

        /// <summary>
        /// Handle of the form hosting the parent control, given to the audio renderer. It is zero
        /// while no control is attached.
        /// </summary>
        private IntPtr form_hWnd = IntPtr.Zero;

        /// <summary>
        /// Description and timing of the last video decode. It is locked while updated and exposed
        /// through LastDecodedVideoFrame and VideoDecodingControl.
        /// </summary>
        private DecodingControl videoDecodingControl = new DecodingControl();
        private OperationStatistic audioDecodeStatistic = new OperationStatistic();
        /// <summary>
        /// Description of the last audio frame, overwritten on every DecodeAudioFrame call.
        /// </summary>
        private DecodedFrameDescription lastAudioFrame = new DecodedFrameDescription();

        /// <summary>Класс, описывающий видео-декодер.</summary>
        private class VideoDecoderDescriptor
        {
            /// <summary>
            /// Resolution, Format and EncodeType together form the cache key; equality and hashing
            /// use only these three.
            /// </summary>
            public VideoResolution Resolution { get; private set; }
            public StreamFormat Format { get; private set; }
            public int EncodeType { get; private set; }

            /// <summary>
            /// Picture size the decoder currently reports for display. It starts equal to
            /// Resolution and is updated in place when the decoder reports a different one. It is
            /// not part of the key, so changing it does not move the descriptor within
            /// videoDecoders.
            /// </summary>
            public VideoSource.VideoResolution OverlayResolution { get; set; }

            /// <summary>
            /// Maps the stream format to the codec id of each FFmpeg wrapper generation. CodecID56
            /// is used for H265 decoders and CodecID for the rest.
            /// </summary>
            public Peldatro.FFmpegWrapper.FFmpeg52.CodecID CodecID { get { return ExtenderClass.ToFFmpeg52CodecID(Format); } }
            public Peldatro.FFmpegWrapper.FFmpeg56.AVCodecID CodecID56 { get { return ExtenderClass.ToFFmpeg56CodecID(Format); } }

            public VideoDecoderDescriptor(VideoResolution resolution,
                StreamFormat format, int encodeType)
            {
                Resolution = resolution;
                Format = format;
                EncodeType = encodeType;
                OverlayResolution = resolution;
            }

            /// <summary>
            /// Value equality over the three key fields. When either side is null the result is
            /// true only if both are null, so comparisons with null do not dereference anything.
            /// </summary>
            public static bool operator ==(VideoDecoderDescriptor left, VideoDecoderDescriptor right)
            {
                if (Object.Equals(left, null) || Object.Equals(right, null))
                    return Object.Equals(left, right);

                return (left.Resolution == right.Resolution && left.Format == right.Format && left.EncodeType == right.EncodeType);
            }
            /// <summary>
            /// Exact negation of ==, including the same null handling.
            /// </summary>
            public static bool operator !=(VideoDecoderDescriptor left, VideoDecoderDescriptor right)
            {
                if (Object.Equals(left, null) || Object.Equals(right, null))
                    return !Object.Equals(left, right);

                if (left.Resolution == right.Resolution && left.Format == right.Format && left.EncodeType == right.EncodeType)
                    return false;
                return true;
            }
            /// <summary>
            /// XORs the hashes of the same three fields, so descriptors that compare equal produce
            /// equal hashes as Dictionary requires.
            /// </summary>
            public override int GetHashCode()
            {
                return Resolution.GetHashCode() ^ Format.GetHashCode() ^ EncodeType.GetHashCode();
            }
            /// <summary>
            /// Defers to == for descriptors and to reference equality for any other object.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is VideoDecoderDescriptor)
                    return this == (VideoDecoderDescriptor)obj;

                return base.Equals(obj);
            }
        }

        /// <summary>Класс, описывающий конвертор из одного цветового пространства в другое.</summary>
        private class VideoConverterDescriptor
        {
            /// <summary>
            /// Source pixel format of frames fed to the converter; together with resolution it
            /// forms the converter cache key.
            /// </summary>
            private Peldatro.FFmpegWrapper.FFmpeg52.PixelFormat srcPixelFormat = Peldatro.FFmpegWrapper.FFmpeg52.PixelFormat.None;
            private VideoSource.VideoResolution resolution;

            public VideoSource.VideoResolution Resolution { get { return resolution; } }
            public Peldatro.FFmpegWrapper.FFmpeg52.PixelFormat SrcPixelFormat { get { return srcPixelFormat; } }

            public VideoConverterDescriptor(VideoSource.VideoResolution resolution,
                Peldatro.FFmpegWrapper.FFmpeg52.PixelFormat srcPixelFormat)
            {
                this.resolution = resolution;
                this.srcPixelFormat = srcPixelFormat;
            }

            /// <summary>
            /// Equal when resolution and source pixel format match. With a null operand, equal only
            /// if both are null.
            /// </summary>
            public static bool operator ==(VideoConverterDescriptor left, VideoConverterDescriptor right)
            {
                if (Object.Equals(left, null) || Object.Equals(right, null))
                    return Object.Equals(left, right);

                return (left.resolution == right.resolution && left.srcPixelFormat == right.srcPixelFormat);
            }
            public static bool operator !=(VideoConverterDescriptor left, VideoConverterDescriptor right)
            {
                if (Object.Equals(left, null) || Object.Equals(right, null))
                    return !Object.Equals(left, right);

                if (left.resolution == right.resolution && left.srcPixelFormat == right.srcPixelFormat)
                    return false;
                return true;
            }
            /// <summary>
            /// XOR of the two key fields' hashes, matching ==.
            /// </summary>
            public override int GetHashCode()
            {
                return resolution.GetHashCode() ^ srcPixelFormat.GetHashCode();
            }
            public override bool Equals(object obj)
            {
                if (obj is VideoConverterDescriptor)
                    return this == (VideoConverterDescriptor)obj;

                return base.Equals(obj);
            }
        }

        /// <summary>Класс, описывающий аудио-декодер.</summary>
        private class AudioDecoderDescriptor
        {
            /// <summary>
            /// Only nChannels, wBitsPerSample, nSamplesPerSec and wFormatTag of this structure take
            /// part in equality; its other fields are ignored.
            /// </summary>
            private WaveFormatEx waveFormat;
            private int encodeType;
            private StreamFormat format;
            private uint bitrate;

            public WaveFormatEx WaveFormat { get { return waveFormat; } }

            public Peldatro.FFmpegWrapper.FFmpeg52.CodecID CodecID { get { return ExtenderClass.ToFFmpeg52CodecID(format); } }

            public AudioDecoderDescriptor(WaveFormatEx waveFormat, int encodeType, StreamFormat format, uint bitrate)
            {
                this.waveFormat = waveFormat;
                this.encodeType = encodeType;
                this.format = format;
                this.bitrate = bitrate;
            }

            /// <summary>
            /// Equal when the four wave-format fields, encode type, stream format and bitrate all
            /// match. With a null operand, equal only if both are null.
            /// </summary>
            public static bool operator ==(AudioDecoderDescriptor left, AudioDecoderDescriptor right)
            {
                if (Object.Equals(left, null) || Object.Equals(right, null))
                    return Object.Equals(left, right);

                return (left.waveFormat.nChannels == right.waveFormat.nChannels &&
                    left.waveFormat.wBitsPerSample == right.waveFormat.wBitsPerSample &&
                    left.waveFormat.nSamplesPerSec == right.waveFormat.nSamplesPerSec &&
                    left.waveFormat.wFormatTag == right.waveFormat.wFormatTag &&
                    left.encodeType == right.encodeType && left.format == right.format &&
                    left.bitrate == right.bitrate);
            }
            public static bool operator !=(AudioDecoderDescriptor left, AudioDecoderDescriptor right)
            {
                if (Object.Equals(left, null) || Object.Equals(right, null))
                    return !Object.Equals(left, right);

                if (left.waveFormat.nChannels == right.waveFormat.nChannels &&
                    left.waveFormat.wBitsPerSample == right.waveFormat.wBitsPerSample &&
                    left.waveFormat.nSamplesPerSec == right.waveFormat.nSamplesPerSec &&
                    left.waveFormat.wFormatTag == right.waveFormat.wFormatTag &&
                    left.encodeType == right.encodeType && left.format == right.format &&
                    left.bitrate == right.bitrate)
                    return false;
                return true;
            }
            /// <summary>
            /// Mixes the per-instance base hash with the compared fields. GetAudioDecoder does not
            /// look up by hash; it scans the keys and compares with ==.
            /// </summary>
            public override int GetHashCode()
            {
                return base.GetHashCode() ^ waveFormat.nChannels.GetHashCode() ^ waveFormat.wBitsPerSample.GetHashCode() ^ waveFormat.nSamplesPerSec.GetHashCode() ^
                    waveFormat.wFormatTag.GetHashCode() ^ encodeType.GetHashCode() ^ format.GetHashCode() ^ bitrate.GetHashCode();
            }
            public override bool Equals(object obj)
            {
                if (obj is AudioDecoderDescriptor)
                    return this == (AudioDecoderDescriptor)obj;

                return base.Equals(obj);
            }
        }

        /// <summary>Класс занимается выводом кадров, получаемых с DVR'a методом камеры в графическое окно.</summary>
        private class VideoRenderer : IDisposable
        {
            /// <summary>
            /// Boxed bool used both as the disposed flag and as the object Dispose locks while
            /// testing and setting it.
            /// </summary>
            private object isDisposed = false;
            /// <summary>
            /// Signalled until Dispose starts. Public methods test it with WaitOne(0) and do
            /// nothing once it is reset, so no new work begins during disposal.
            /// </summary>
            private ManualResetEvent disposeNotBegin = new ManualResetEvent(true);
            /// <summary>
            /// Number of methods currently past the disposeNotBegin gate. Dispose spins until it
            /// reaches zero before disposing displays.
            /// </summary>
            private volatile int executedMethodCount = 0;

            /// <summary>
            /// One Direct3D display per frame resolution, created on the first Paint of that
            /// resolution. The dictionary also serves as the renderer's lock.
            /// </summary>
            private Dictionary<VideoResolution, RGBDirect3DDisplay> displays = new Dictionary<VideoResolution, RGBDirect3DDisplay>();
            /// <summary>
            /// Source rectangle last given to each display's SetDstRect. GetStretchFactor reads it.
            /// </summary>
            private Dictionary<VideoResolution, Rectangle> sourceRectangle = new Dictionary<VideoResolution, Rectangle>();
            /// <summary>
            /// Destination rectangle inside the control for each resolution. GetPictureMargins and
            /// GetStretchFactor read it.
            /// </summary>
            private Dictionary<VideoResolution, Rectangle> destinationRectangle = new Dictionary<VideoResolution, Rectangle>();

            private IntPtr hWnd = IntPtr.Zero;
            private delegate void CreateDisplayDelegate(object resolution);
            private delegate void SimpleExecuteDelegate();

            private Form parentForm;
            private Control videoControl;
            public Control VideoControl { get { return videoControl; } }
            private bool isVisible = false;
            /// <summary>
            /// Paint draws only while this is true. Setting it false also hides the parent form
            /// when auto-show is on, and the next visible Paint shows it again.
            /// </summary>
            public bool Visible { get { return isVisible; } set { isVisible = value; if (parentFormAutoShow && !isVisible && parentForm != null) { parentForm.Hide(); } } }

            private int displayedFrameTotal = 0;
            private OperationStatistic drawStatistic = new OperationStatistic();
            internal OperationStatistic DrawStatistic { get { return drawStatistic; } }

            private bool isImageCropEnabled = true;
            /// <summary>
            /// Setting it recomputes every display's rectangles for the current control size.
            /// </summary>
            public virtual bool IsImageCropEnabled
            {
                get
                {
                    return isImageCropEnabled;
                }
                set
                {
                    isImageCropEnabled = value;

                    if (videoControl != null)
                        SetPictureSize(videoControl.Width, videoControl.Height);
                }
            }
            public int DisplayedFrameTotal { get { return displayedFrameTotal; } }
            private Rectangle zoomRect;
            /// <summary>
            /// Zoom area in frame pixels. A non-empty rectangle forces cropping on and an empty one
            /// turns it off here, before the outer ZoomRect setter assigns IsImageCropEnabled from
            /// its own value.
            /// </summary>
            public Rectangle ZoomRect
            {
                get
                {
                    return zoomRect;
                }
                set
                {
                    zoomRect = value;
                    isImageCropEnabled = zoomRect.Width > 0 && zoomRect.Height > 0;
                    if (videoControl != null)
                        SetPictureSize(videoControl.Width, videoControl.Height);
                }
            }

            /// <summary>
            /// When true, Paint shows the parent form if it is hidden, and hiding the renderer
            /// hides the form.
            /// </summary>
            private bool parentFormAutoShow = false;
            public bool ParentFormAutoShow { get { return parentFormAutoShow; } set { parentFormAutoShow = value; } }

            /// <summary>
            /// Renderer with no window: Paint returns without drawing until SetDisplayControl
            /// supplies a handle.
            /// </summary>
            public VideoRenderer(bool isImageCropEnabled)
            {
                this.isImageCropEnabled = isImageCropEnabled;
            }
            /// <summary>
            /// Binds to the given window immediately.
            /// </summary>
            public VideoRenderer(IntPtr hWnd, bool isImageCropEnabled)
            {
                this.isImageCropEnabled = isImageCropEnabled;
                AcceptHWND(hWnd);
            }
            /// <summary>
            /// Resolves the WinForms control behind the handle and its form. Control.FromHandle
            /// returns null for a handle that no control in this process owns, leaving videoControl
            /// null. IntPtr.Zero detaches both.
            /// </summary>
            private void AcceptHWND(IntPtr hWnd)
            {
                if (disposeNotBegin.WaitOne(0, false))
                {
                    try
                    {
                        executedMethodCount++;
                        lock (displays)
                        {
                            this.hWnd = hWnd;
                            if (this.hWnd != IntPtr.Zero)
                            {
                                videoControl = Control.FromHandle(this.hWnd);
                                if (videoControl != null)
                                    parentForm = videoControl.FindForm();
                            }
                            else
                            {
                                videoControl = null;
                                parentForm = null;
                            }
                        }
                    }
                    finally
                    {
                        executedMethodCount--;
                    }
                }
            }
            /// <summary>
            /// Draws one frame buffer. The display for the resolution is created on first use, and
            /// frames arriving while no control is attached are ignored. Drawing happens only while
            /// visible, and each draw is timed into drawStatistic in seconds.
            /// </summary>
            public void Paint(VideoResolution resolution, IntPtr framePtr, int frameSize, int stride)
            {
                if (disposeNotBegin.WaitOne(0, false))
                {
                    try
                    {
                        executedMethodCount++;

                        RGBDirect3DDisplay display = null;
                        if (!displays.ContainsKey(resolution))
                        {
                            if (videoControl == null)
                                return;
                            CreateDisplay(resolution);
                        }
                        // Checked again because CreateDisplay may return without adding, for
                        // example when the control was detached meanwhile.
                        if (displays.ContainsKey(resolution))
                        {
                            display = displays[resolution];
                        }

                        if (display != null && isVisible)
                        {
                            // Paint runs on the render thread, so showing the form is marshalled
                            // onto the control's UI thread with Invoke when required.
                            if (parentFormAutoShow && parentForm != null && !parentForm.Visible)
                            {
                                if (videoControl.InvokeRequired)
                                    videoControl.Invoke((SimpleExecuteDelegate)parentForm.Show);
                                else
                                    parentForm.Show();
                            }

                            DateTime startTime = DateTime.Now;
                            display.ShowFrame(framePtr, frameSize, stride);
                            displayedFrameTotal++;

                            // метрика отрисовки кадра
                            double duration = (DateTime.Now - startTime).TotalSeconds;
                            // count and totalDuration give the average; minDuration and
                            // maxDuration keep the extremes.
                            drawStatistic.count++;
                            drawStatistic.totalDuration += duration;
                            drawStatistic.minDuration = Math.Min(drawStatistic.minDuration, duration);
                            drawStatistic.maxDuration = Math.Max(drawStatistic.maxDuration, duration);
                        }
                    }
                    finally
                    {
                        executedMethodCount--;
                    }
                }
            }
            /// <summary>
            /// Builds a display outside the lock, because construction may be slow, then re-checks
            /// under the lock. If another thread added the same resolution first, or the control
            /// went away, the new display is disposed instead of added.
            /// </summary>
            private void CreateDisplay(object resolution)
            {
                // Clones the resolution so the dictionary key cannot change if the caller later
                // mutates its own object.
                VideoResolution _resolution = (VideoResolution)((VideoResolution)resolution).Clone();
                
                if (videoControl != null)
                {
                    lock (displays)
                    {
                        if (displays.ContainsKey(_resolution))
                            return;
                    }

                    RGBDirect3DDisplay display = new RGBDirect3DDisplay(_resolution);
                    display.SetDisplayControl(hWnd);

                    bool isAdded = false;
                    lock (displays)
                    {
                        if (videoControl != null && !displays.ContainsKey(_resolution))
                        {
                            displays.Add(_resolution, display);
                            // Rectangles are computed before the display is made visible, so its
                            // first frame is already placed correctly.
                            SetPictureSize(_resolution, videoControl.Width, videoControl.Height);
                            isAdded = true;
                        }
                    }
                    if (isAdded)
                        display.Visible = true;
                    else
                    {
                        try { display.Dispose(); }
                        catch { }
                    }
                }
            }

            /// <summary>
            /// After disposal a non-zero handle is ignored. When a control is attached, all
            /// displays are rebound and resized to it.
            /// </summary>
            public void SetDisplayControl(IntPtr hWnd)
            {
                if (hWnd != IntPtr.Zero && (bool)isDisposed)
                    return;
                AcceptHWND(hWnd);

                if (videoControl != null)
                    SetPictureSize(videoControl.Width, videoControl.Height);
            }
            /// <summary>
            /// Rebinds every display to the current window and recomputes its rectangles for the
            /// given control size. Used on handle changes, crop changes, zoom changes and resizes.
            /// </summary>
            private void SetPictureSize(int width, int height)
            {
                if (disposeNotBegin.WaitOne(0, false))
                {
                    try
                    {
                        executedMethodCount++;
                        lock (displays)
                        {
                            foreach (VideoResolution resolution in displays.Keys)
                            {
                                displays[resolution].SetDisplayControl(hWnd);
                                if (videoControl != null)
                                    SetPictureSize(resolution, width, height);
                            }
                        }
                    }
                    finally
                    {
                        executedMethodCount--;
                    }
                }
            }
            /// <summary>
            /// Picks source and destination rectangles in one of three modes. Zoom maps zoomRect
            /// from frame pixels into the scaled picture and letterboxes it into the control. Crop
            /// cuts the empty border and stretches to the control. Fit shows the whole picture at
            /// the offset AdjustPictureSize returned.
            /// </summary>
            private void SetPictureSize(VideoResolution resolution, int width, int height)
            {
                Rectangle pictureSize = BaseDisplay.AdjustPictureSize(resolution, width, height, isImageCropEnabled);
                if (zoomRect.Width > 0 && zoomRect.Height > 0)
                {
                    Rectangle realPictureSize = new Rectangle(zoomRect.Location, zoomRect.Size);
                    Rectangle dstRealPictureSize = new Rectangle(0, 0, width, height);

                    // Example: a 1600x1200 frame with a picture size of 800x600 gives a factor of
                    // 0.5. A zoomRect of (400,300,800,600) becomes (200,150,400,300) in the scaled
                    // picture.
                    double stretchFactor = (double)pictureSize.Width / resolution.Width;
                    realPictureSize.Width = (int)(realPictureSize.Width * stretchFactor);
                    realPictureSize.X = (int)(realPictureSize.X * stretchFactor);

                    stretchFactor = (double)pictureSize.Height / resolution.Height;
                    realPictureSize.Height = (int)(realPictureSize.Height * stretchFactor);
                    realPictureSize.Y = (int)(realPictureSize.Y * stretchFactor);

                    // Compares how much of the control each axis would need. Continuing the
                    // example in an 800x400 control, the factors are 400/800 = 0.5 against 300/400
                    // = 0.75, so height limits and the width shrinks to 400*400/300 = 533 at X =
                    // (800-533)/2 = 133.
                    stretchFactor = (double)realPictureSize.Width / width;
                    double heightStretchFactor = (double)realPictureSize.Height / height;
                    if (stretchFactor > heightStretchFactor)
                    {
                        dstRealPictureSize.Height = (int)((double)realPictureSize.Height * dstRealPictureSize.Width / realPictureSize.Width);
                        dstRealPictureSize.Y = (height - dstRealPictureSize.Height) / 2;
                    }
                    else if (stretchFactor < heightStretchFactor)
                    {
                        dstRealPictureSize.Width = (int)((double)realPictureSize.Width * dstRealPictureSize.Height / realPictureSize.Height);
                        dstRealPictureSize.X = (width - dstRealPictureSize.Width) / 2;
                    }

                    sourceRectangle[resolution] = realPictureSize;
                    destinationRectangle[resolution] = dstRealPictureSize;
                }
                else if (IsImageCropEnabled)
                {
                    // Removes a margin of X on the left and right and Y on the top and bottom. For
                    // example, a picture of (20,10,840,500) yields the source (20,10,800,480),
                    // which is then stretched over the whole control.
                    sourceRectangle[resolution] = new Rectangle(pictureSize.X, pictureSize.Y, pictureSize.Width - pictureSize.X * 2, pictureSize.Height - pictureSize.Y * 2);
                    destinationRectangle[resolution] = new Rectangle(0, 0, width, height);
                }
                else
                {
                    // The whole picture is the source. The offsets from AdjustPictureSize are
                    // negated to become the picture's position in the control.
                    sourceRectangle[resolution] = new Rectangle(0, 0, pictureSize.Width, pictureSize.Height);
                    pictureSize.X = -pictureSize.X; pictureSize.Y = -pictureSize.Y;
                    destinationRectangle[resolution] = pictureSize;

                    // Only reached while the zoom rectangle has no area, so this just moves it to
                    // the origin.
                    zoomRect = new Rectangle(0, 0, zoomRect.Width, zoomRect.Height);
                }
                // Applies the pair to the display. Callers add the display to the dictionary
                // first, so the lookup succeeds.
                displays[resolution].SetDstRect(destinationRectangle[resolution], sourceRectangle[resolution]);
            }

            /// <summary>
            /// Returns the two bars the picture leaves uncovered: columns left and right when the
            /// destination is offset horizontally, rows above and below when it is offset
            /// vertically. With no offset, or an unknown resolution, both entries stay empty
            /// rectangles.
            /// </summary>
            public Rectangle[] GetPictureMargins(VideoResolution resolution)
            {
                Rectangle[] margins = new Rectangle[2];

                if (resolution != null && destinationRectangle.ContainsKey(resolution) && (destinationRectangle[resolution].X > 0 || destinationRectangle[resolution].Y > 0))
                {
                    // Example: a destination of (133,0,533,400) gives bars (0,0,133,400) and
                    // (666,0,133,400).
                    margins[0] = new Rectangle(0, 0, destinationRectangle[resolution].X != 0 ? destinationRectangle[resolution].X : destinationRectangle[resolution].Width, destinationRectangle[resolution].Y != 0 ? destinationRectangle[resolution].Y : destinationRectangle[resolution].Height);
                    margins[1] = new Rectangle(destinationRectangle[resolution].X != 0 ? destinationRectangle[resolution].X + destinationRectangle[resolution].Width : 0, destinationRectangle[resolution].Y != 0 ? destinationRectangle[resolution].Y + destinationRectangle[resolution].Height : 0, destinationRectangle[resolution].X != 0 ? destinationRectangle[resolution].X : destinationRectangle[resolution].Width, destinationRectangle[resolution].Y != 0 ? destinationRectangle[resolution].Y : destinationRectangle[resolution].Height);
                }

                return margins;
            }

            /// <summary>
            /// Frame pixels per control pixel along the width, used to turn wheel positions into
            /// zoom rectangles. Example: a 1600-wide frame, an 800-wide destination, and source and
            /// base picture widths both 800 give 2.0. It returns 0 when no control, rectangle or
            /// width is known.
            /// </summary>
            public double GetStretchFactor(VideoResolution resolution)
            {
                if (videoControl != null && resolution != null && destinationRectangle.ContainsKey(resolution) && destinationRectangle[resolution].Width > 0)
                {
                    Size pictureSize = BaseDisplay.CalculateBasePictureSize(resolution, videoControl.Width, videoControl.Height, isImageCropEnabled);
                    
                    if (sourceRectangle[resolution].Width > 0)
                    {
                        return (double)resolution.Width / destinationRectangle[resolution].Width * sourceRectangle[resolution].Width / pictureSize.Width;
                    }
                    return 0;
                }

                return 0;
            }

            /// <summary>
            /// Recomputes rectangles after the control is resized. Any failure is rethrown as a
            /// VideoPlayerParamsSettingException.
            /// </summary>
            public void videoControl_Resize()
            {
                try
                {
                    lock (displays)
                    {
                        if (videoControl != null)
                            SetPictureSize(videoControl.Width, videoControl.Height);
                    }
                }
                catch (Exception ex)
                {
                    throw new VideoPlayerParamsSettingException("Parent control size", ex);
                }
            }
            
            /// <summary>
            /// Clears only the first display the dictionary enumerates; the loop stops after one.
            /// </summary>
            public void Clear()
            {
                if (disposeNotBegin.WaitOne(0, false))
                {
                    try
                    {
                        executedMethodCount++;
                        lock (displays)
                        {
                            if (displays.Count > 0)
                            {
                                foreach (VideoResolution key in displays.Keys)
                                {
                                    displays[key].Clear();
                                    break;
                                }
                            }
                        }
                    }
                    finally
                    {
                        executedMethodCount--;
                    }
                }
            }
            /// <summary>
            /// Resets only the displayed-frame counter; drawStatistic keeps accumulating.
            /// </summary>
            public void ResetStatistic()
            {
                displayedFrameTotal = 0;
            }

            #region IDisposable Members
            /// <summary>
            /// Runs once. It closes the gate so no new call starts work, waits for calls already
            /// inside to finish, then disposes every display, ignoring their errors, and empties
            /// the dictionary.
            /// </summary>
            public void Dispose()
            {
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        return;
                    isDisposed = true;
                }
                disposeNotBegin.Reset();
                while (executedMethodCount > 0)
                {
                    Thread.Sleep(1);
                }
                foreach (RGBDirect3DDisplay display in displays.Values)
                {
                    try { display.Dispose(); }
                    catch { }
                }
                displays.Clear();
            }
            #endregion
        }

        /// <summary>Внутренние структура описывающая параметры конвейера обработки пришедшего кадра.</summary>
        private class FramePipelineControl
        {
            /// <summary>
            /// Timestamp of the frame last seen at each stage. MinValue means not yet set, and
            /// MaxValue means the next frame reaching that stage records its own time.
            /// </summary>
            public DateTime incoming = DateTime.MinValue;
            public DateTime decoding = DateTime.MinValue;
            public DateTime painting = DateTime.MinValue;

            /// <summary>
            /// Set to true whenever the matching queue is flushed and back to false when its
            /// consumer dequeues. The decode and render threads check them to drop work that
            /// straddled a flush.
            /// </summary>
            public bool isDecodedVideoQueueReset = true;
            public bool isIncomingVideoQueueReset = true;
            public void Reset()
            {
                incoming = DateTime.MinValue;
                decoding = DateTime.MinValue;
                painting = DateTime.MinValue;
                isDecodedVideoQueueReset = true;
                isIncomingVideoQueueReset = true;
            }
        }
        /// <summary>Внутренние структура описывающая параметры временной диаграммы материала в архиве относительно начала запуска проигрывания и привязки к абсолютному времени.</summary>
        private class PresentationControl
        {
            /// <summary>Точное абсолютное время времени нулевого смещения на протяжении всего текущего проигрывания. Используется для привязывания календаря при остановке проигрывания в мгновенный момент времени текущего кадра. Именно по этому ориентиру определяется проигрываемый интервал для формирования отчётности.</summary>
            public DateTime absoluteBegTime = DateTime.MinValue;
            /// <summary>Относительное начало временной диаграммы.</summary>
            public DateTime presentationBegTime = DateTime.MinValue;
            /// <summary>Текущее относительное время получения кадра из источника.</summary>
            public DateTime presentationCurTime = DateTime.MinValue;
            /// <summary>Статистическая информация о пришедших кадрах источника аудио/видео контента.</summary>
            public DateTime lastIncomingVideoFrameTime = DateTime.MinValue;
            /// <summary>
            /// Wall-clock time of the last video frame passed to PlayFrame.
            /// </summary>
            public DateTime lastVideoFrameIncomeTime = DateTime.MinValue;
            /// <summary>
            /// Wall-clock time of the last paint. The render thread paces from it, and MaxValue
            /// switches pacing off until the next paint sets it again.
            /// </summary>
            public DateTime lastVideoFramePresentationTime = DateTime.MinValue;
            public DateTime lastAudioFramePresentationTime = DateTime.MinValue;
            /// <summary>
            /// Counts of video frames received and of queued frames dropped when a key frame
            /// arrived.
            /// </summary>
            public int incomingVideoFrameTotal = 0;
            public int incomingVideoFrameRemoveTotal = 0;
            /// <summary>
            /// Sum, in milliseconds, of the pacing sleeps in the render thread.
            /// </summary>
            public double totalWaitTime = 0;

            /// <summary>
            /// Overlay resolution of the last painted frame. PaintFrame compares against it to
            /// detect a size change.
            /// </summary>
            public VideoResolution lastVideoResolution = new VideoResolution();

            /// <summary>
            /// Leaves presentationBegTime, presentationCurTime and lastVideoFramePresentationTime
            /// untouched, so CurrentTimeMilliseconds keeps the same origin across resets.
            /// </summary>
            public void Reset()
            {
                absoluteBegTime = DateTime.MinValue;
                lastVideoFrameIncomeTime = DateTime.MinValue;
                lastIncomingVideoFrameTime = DateTime.MinValue;
                incomingVideoFrameTotal = 0;
                incomingVideoFrameRemoveTotal = 0;
                totalWaitTime = 0;
            }
        }

        #region Category Control Element
        /// <summary>Обработчик события, перехватывающий на смену режима проигрывания источника (устройство/архив).</summary>
        public event SwitchPlayerModeDelegate OnSwitchPlayerMode;

        /// <summary>Включить/выключить окно статистики проигрывания потока.</summary>
        public bool IsStatisticFormDisplayingEnabled
        {
            get
            {
                return isStatisticFormDisplayingEnabled;
            }
            set
            {
                isStatisticFormDisplayingEnabled = value;
                // Each true assignment subscribes the double-click handler and each false
                // assignment unsubscribes it, with only that toggle gating the statistics window.
                if(parentControl != null)
                {
                    if (isStatisticFormDisplayingEnabled)
                        parentControl.MouseDoubleClick += new MouseEventHandler(videoControl_MouseDoubleClick);
                    else
                        parentControl.MouseDoubleClick -= new MouseEventHandler(videoControl_MouseDoubleClick);
                }
            }
        }

        /// <summary>Контроллер проигрывания.</summary>
        public FramePresentControllerPool.PoolContext PoolContext
        {
            // Read by the render thread on every frame; see the field's note on pacing.
            get { return poolContext; }
            set { poolContext = value; }
        }
        #endregion

        #region Category Decoding Statistic
        /// <summary>Класс, управляющий декодирование видео с внешней стороны.</summary>
        public DecodingControl VideoDecodingControl { get { return videoDecodingControl; } }
        #endregion

        #region Category Playing Control Element

        /// <summary>Возвращает прямоугольник активной области для цифрового зума.</summary>
        public override Rectangle ZoomRect
        {
            // Delegates to the renderer and returns an empty rectangle when there is none.
            get
            {
                if (videoRenderer != null)
                    return videoRenderer.ZoomRect;
                else return new Rectangle();
            }
            // Applies the new zoom to the renderer while holding the decoded-queue and pipeline
            // locks. Turning zoom on or off rescales the decoders, flags the decoded queue as
            // reset so pictures scaled for the old layout are not drawn, and has the decoding
            // stage record the next frame's time. Afterwards the captured frame is repainted if
            // nothing is queued, so a paused picture shows the change at once.
            set
            {
                try
                {
                    Rectangle oldRect = ZoomRect;

                    lock (decodedVideoQueue)
                    lock (framePipelineControl)
                    {
                        if (videoRenderer != null)
                        {
                            videoRenderer.ZoomRect = value;
                            videoRenderer.IsImageCropEnabled = IsImageCropEnabled;
                        }
                        // Only switching between zoomed and unzoomed changes the decoder output
                        // size; moving or resizing an existing zoom rectangle leaves the decoders
                        // as they are.
                        if (oldRect.Width == 0 || value.Width == 0)
                        {
                            if (parentControl != null)
                            {
                                lock (decodedVideoQueue)
                                {
                                    SetPictureSize(parentControl.Width, parentControl.Height);
                                    framePipelineControl.isDecodedVideoQueueReset = true;
                                }
                                framePipelineControl.decoding = DateTime.MaxValue;
                                framePipelineControl.painting = DateTime.MinValue;
                            }
                        }
                    }

                    // Repaints from capturedVideoFrame only when no decoded frame is waiting;
                    // otherwise the render thread will draw a fresh one soon.
                    if (capturedVideoFrame != null && parentControl != null)
                    {
                        lock (decodedVideoQueue)
                        {
                            if (decodedVideoQueue.Count == 0)
                                PaintCapturedFrame();
                        }
                    }
                }
                catch (ThreadAbortException) { /*Нормальный выход из метода*/ }
                catch (Exception ex) { throw new DigitalZoomProcessingException(ex); }
            }
        }

        /// <summary>
        /// Percent of the base picture kept visible along each axis. It moves by ZOOM_STEP per
        /// wheel notch between ZOOM_LOW and ZOOM_HIGH.
        /// </summary>
        private int _currentPercent = ZOOM_HIGH;

        /// <summary>
        /// Interactive zoom mode. Turning it off clears ZoomRect, and while it is on PaintFrame
        /// skips the OSD.
        /// </summary>
        private bool isZoomAccessible = false;
        /// <summary>Получает или устанавливает параметр, запрещающий управление цифровым зумом в простых режимах.</summary>
        public bool IsZoomAccessible { get { return isZoomAccessible; } set { isZoomAccessible = value; if (!isZoomAccessible) ZoomRect = new Rectangle(); } }
        /// <summary>Получает значение, включен-ли зум в настоящий момент.</summary>
        public bool IsZoomEnabled { get { return ZoomRect.Width > 0 && ZoomRect.Height > 0; } }

        /// <summary>Возвращает временной отсчет относительно начала воспроизведения в миллисекундах.</summary>
        public double CurrentTimeMilliseconds
        {
            // Offset of the current frame from the start of the timeline. Example: a beginning at
            // 10:00:00.000 and a current frame at 10:00:02.500 give 2500. It is 0 until both times
            // are known.
            get
            {
                lock (presentationControl)
                {
                    if (presentationControl.presentationCurTime != DateTime.MinValue && presentationControl.presentationBegTime != DateTime.MinValue)
                        return (presentationControl.presentationCurTime - presentationControl.presentationBegTime).TotalMilliseconds;
                    else
                        return 0;
                }
            }
        }

        public int IncomingVideoFrameQueueCount
        {
            get
            {
                // Locks the queue so the count matches a consistent state against concurrent
                // enqueues and flushes.
                lock (incomingVideoQueue)
                {
                    return incomingVideoQueue.Count;
                }
            }
        }
        public int DecodedVideoFrameQueueCount
        {
            get
            {
                lock (decodedVideoQueue)
                {
                    return decodedVideoQueue.Count;
                }
            }
        }

        /// <summary>
        /// Lets the source hold back frames; at capacity the next decoded picture would reuse the
        /// oldest queued one.
        /// </summary>
        public bool IsDecodedVideoFrameQueueFull
        {
            get
            {
                return DecodedVideoFrameQueueCount >= decodedQueueCapacity;
            }
        }
        #endregion

        #region Category Decoding Statistic
        /// <summary>Класс, управляющий декодирование аудио с внешней стороны.</summary>
        public OperationStatistic AudioDecodeStatistic { get { return audioDecodeStatistic; } }
        /// <summary>Класс, управляющий отображением кадров с внешней стороны.</summary>
        public OperationStatistic DrawStatistic { get { if (videoRenderer == null) return null; return videoRenderer.DrawStatistic; } }

        /// <summary>Последний декодированный кадр.</summary>
        public DecodedFrameDescription LastDecodedVideoFrame { get { lock (videoDecodingControl) { return videoDecodingControl.lastDecodedVideoFrame; } } }
        /// <summary>Информация о декодированном аудио-кадре.</summary>
        public DecodedFrameDescription LastAudioFrame { get { return lastAudioFrame; } }
        #endregion

        #region Category Visual Element
        /// <summary>Получает или устанавливает признак видимости элемента визуализации.</summary>
        public override bool Visible { get { return videoRenderer.Visible; } set { videoRenderer.Visible = value; } }

        /// <summary>Включить или выключить отсечение пустых полей кадра.</summary>
        public override bool IsImageCropEnabled
        {
            // Cropping is always on while a zoom rectangle is active, whatever the base setting
            // holds.
            get
            {
                return base.IsImageCropEnabled || IsZoomEnabled;
            }
            // Rescales decoders and converters for the control and passes the effective value,
            // which includes zoom, to the renderer.
            set
            {
                base.IsImageCropEnabled = value;
                if (parentControl != null)
                    SetPictureSize(parentControl.Width, parentControl.Height);
                if (videoRenderer != null)
                    videoRenderer.IsImageCropEnabled = IsImageCropEnabled;
            }
        }

        /// <summary>Включить или выключить звук.</summary>
        public override bool IsAudioOn
        {
            // Switching sound off also resets the audio renderer; PlayFrame ignores audio frames
            // while it is off.
            get
            {
                return isAudioOn;
            }
            set
            {
                isAudioOn = value;
                if (!isAudioOn && audioRenderer != null)
                {
                    audioRenderer.Reset();
                }
            }
        }

        /// <summary>Управление громкостью.</summary>
        public int Volume
        {
            // Passed straight through to the audio renderer.
            get { return audioRenderer.Volume; }
            set { audioRenderer.Volume = value; }
        }

        /// <summary>Минимальная громкость.</summary>
        public int VolumeMin
        {
            get { return audioRenderer.VolumeMin; }
        }

        /// <summary>Максимальная громкость.</summary>
        public int VolumeMax
        {
            get { return audioRenderer.VolumeMax; }
        }

        /// <summary>
        /// Playback speed. Pacing waits are divided by it, the pool's tolerance for frames running
        /// ahead of the shared clock is scaled by it, and from 2 upward capturedVideoFrame is
        /// refreshed only on request. Values of 0 or below are ignored.
        /// </summary>
        private double rate = 1;
        /// <summary>Скорость проигрывания (для проигрывателя источника при установке внешнего таймера).</summary>
        public double Rate
        {
            get
            {
                return rate;
            }
            set
            {
                if (value > 0)
                    rate = value;
            }
        }

        /// <summary>Точное абсолютное время времени нулевого смещения на протяжении всего текущего проигрывания. Используется для привязывания календаря при остановке проигрывания в мгновенный момент времени текущего кадра. Именно по этому ориентиру определяется проигрываемый интервал для формирования отчётности.</summary>
        public DateTime AbsoluteInitTime { get { return presentationControl.absoluteBegTime; } }
        /// <summary>Точное абсолютное время текущего проигрывания.</summary>
        public DateTime AbsoluteTime { get { DateTime absoluteInitTime = AbsoluteInitTime; double totalMilliseconds = CurrentTimeMilliseconds; if (totalMilliseconds > 0) return absoluteInitTime.AddMilliseconds(totalMilliseconds); else return DateTime.MinValue; } }
        /// <summary>Относительное начало временной диаграммы.</summary>
        public DateTime PresentationBegTime
        {
            // Written under the timeline lock so the render and paint threads see a consistent
            // pair with presentationCurTime.
            get { return presentationControl.presentationBegTime; }
            // Assigning it before the first paint makes PaintFrame measure the first frame's
            // offset from this time.
            set { lock (presentationControl) { presentationControl.presentationBegTime = value; } }
        }

        /// <summary>Информация о количество выведенных кадров.</summary>
        public int DisplayedFrameTotal
        {
            // 0 when there is no renderer.
            get
            {
                if (videoRenderer == null)
                    return 0;
                return videoRenderer.DisplayedFrameTotal;
            }
        }
        /// <summary>Общее количество проигранных кадров из архива с учетом сброшенных при смене ключевых кадров для показа.</summary>
        public int IncomingVideoFrameTotal { get { return presentationControl.incomingVideoFrameTotal; } }
        /// <summary>Общее количество проигнорированных кадров из архива перед ключевыми кадрами для показа.</summary>
        public int IncomingVideoFrameRemoveTotal { get { return presentationControl.incomingVideoFrameRemoveTotal; } }

        /// <summary>Время вывода последнего кадра на отображение в графическое окно.</summary>
        public DateTime PresentationTime { get { return presentationControl.presentationCurTime; } }
        /// <summary>Текущее время поступления кадра на воспроизведение.</summary>
        public DateTime LastVideoFrameIncomeTime { get { return presentationControl.lastVideoFrameIncomeTime; } }
        /// <summary>Временной отсчет пришедшего кадра.</summary>
        public DateTime LastIncomingVideoFrameTime { get { return presentationControl.lastIncomingVideoFrameTime; } }

        /// <summary>
        /// When true, PaintFrame writes device, time and other OSD text into each picture before
        /// drawing, and GetPicture adds it to snapshots.
        /// </summary>
        private bool isOsdOn = false;
        /// <summary>Включить/выключить наложение данных об устройстве на видеопоток.</summary>
        public bool IsOsdOn
        {
            get { return isOsdOn; }
            // Repaints the captured frame when no decoded frame is waiting, so the change is
            // visible while paused.
            set
            {
                isOsdOn = value;
                if (capturedVideoFrame != null && parentControl != null)
                {
                    lock (decodedVideoQueue)
                    {
                        if (decodedVideoQueue.Count == 0)
                            PaintCapturedFrame();
                    }
                }
            }
        }
        #endregion

        public bool ParentFormAutoShow
        {
            // Forwarded to the renderer; see VideoRenderer.ParentFormAutoShow.
            get { return videoRenderer.ParentFormAutoShow; }
            set { videoRenderer.ParentFormAutoShow = value; }
        }

        /// <summary>
        /// Uses adapter 0 for choosing the display pixel format.
        /// </summary>
        public FramePresenter(IntPtr hWnd)
        {
            InitPresenter(hWnd);
        }
        /// <summary>
        /// Same as the single-argument constructor, but decoders produce the pixel format that the
        /// given adapter displays.
        /// </summary>
        public FramePresenter(IntPtr hWnd, int videoAdapter)
        {
            this.videoAdapter = videoAdapter;
            InitPresenter(hWnd);
        }

        /// <summary>
        /// Flags the next decoded frame for capture before stopping, so capturedVideoFrame holds a
        /// recent picture for snapshots and still repaints.
        /// </summary>
        public override void Stop()
        {
            if (Status != PlayerStatus.Stopped)
            {
                PrepareToPictureCapturing();
                base.Stop();
            }
        }

        /// <summary>
        /// Requests a capture, as Stop does, and resets the audio renderer so buffered sound stops
        /// with the picture.
        /// </summary>
        public override void Pause()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            if (Status != PlayerStatus.Paused)
            {
                PrepareToPictureCapturing();
                if (isAudioOn)
                    audioRenderer.Reset();
                base.Pause();
            }
        }

        /// <summary>
        /// Requires SetPlayWnd to leave parentControl set, because FindForm is called on it below.
        /// Starts three threads that each block on their semaphore until work is queued. The
        /// decoded video and audio queues are created before either of their threads is started.
        /// </summary>
        private void InitPresenter(IntPtr hWnd)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            SetPlayWnd(hWnd);
            videoRenderer = new VideoRenderer(hWnd, isImageCropEnabled);

            incomingVideoQueue = new Queue<RawFrame>(2);
            incomingVideoVacantFrameQueue = new Queue<RawFrame>(2);
            // Starts at zero so the decode thread blocks until the first frame is queued. At most
            // 1000 releases can be outstanding.
            incomingVideoSemaphore = new Semaphore(0, 1000);
            decodeVideoThread = new Thread(new ThreadStart(DecodeVideoThreadMethod));
            decodeVideoThread.Name = "декодирование видео";
            decodeVideoThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            decodeVideoThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            decodeVideoThread.Start();

            decodedVideoQueue = new Queue<DecodedFrame>(decodedQueueCapacity);
            // Capacity + 1 leaves room for the one extra release that Dispose uses to wake the
            // render thread.
            decodedVideoSemaphore = new Semaphore(0, decodedQueueCapacity + 1);
            videoDecodedVacantFrameQueue = new Queue<DecodedFrame>(decodedQueueCapacity + 1);
            renderVideoThread = new Thread(new ThreadStart(RenderVideoThreadMethod));
            renderVideoThread.Name = "отображение видео";
            renderVideoThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            renderVideoThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            renderVideoThread.Start();

            audioRenderer = AudioDirectRenderer.GetInstance(form_hWnd);
            // Detaches the audio renderer from the window when the hosting form closes.
            parentControl.FindForm().FormClosing += new FormClosingEventHandler((sender, e) =>
            {
                audioRenderer.ResetPlayWnd();
            });
            audioDecodedFrameQueue = new Queue<DecodedFrame>(1000);
            // Counts queued audio frames; Dispose releases it once to wake the audio thread.
            decodedAudioSemaphore = new Semaphore(0, 1000);
            audioDecodedVacantFrameQueue = new Queue<DecodedFrame>(1000);
            renderAudioThread = new Thread(new ThreadStart(RenderAudioThreadMethod));
            renderAudioThread.Name = "воспроизведение аудио";
            renderAudioThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            renderAudioThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            renderAudioThread.Start();

            // OSD settings that PaintFrame and SetTitleIntoCapturedFrame read from.
            osdSettings = new FramePresenterOsdSettings();
        }

        /// <summary>
        /// Unsubscribes handlers from the old control before the base class swaps controls, then
        /// subscribes on the new one. Removal with a fresh delegate works because delegates compare
        /// equal by target and method. It also rescales decoders for the new size and hands the new
        /// form's handle to the audio renderer.
        /// </summary>
        protected override void SetPlayWndInvoke(IntPtr hWnd)
        {
            if (parentControl != null)
            {
                parentControl.MouseDoubleClick -= new MouseEventHandler(videoControl_MouseDoubleClick);
                parentControl.MouseDown -= new MouseEventHandler(videoControl_MouseDown);
                parentControl.Resize -= new EventHandler(this.parentControl_Resize);
                parentControl.MouseWheel -= new MouseEventHandler(videoControl_MouseWheel);
                form_hWnd = IntPtr.Zero;
            }

            base.SetPlayWndInvoke(hWnd);

            if (videoRenderer != null)
                videoRenderer.SetDisplayControl(hWnd);

            if (parentControl != null)
            {
                SetPictureSize(parentControl.Width, parentControl.Height);
                if (isStatisticFormDisplayingEnabled)
                    parentControl.MouseDoubleClick += new MouseEventHandler(videoControl_MouseDoubleClick);
                parentControl.MouseDown += new MouseEventHandler(videoControl_MouseDown);
                parentControl.MouseWheel += new MouseEventHandler(videoControl_MouseWheel);
                parentControl.Resize += new EventHandler(this.parentControl_Resize);
                // Audio output is bound to the form, not the video control.
                form_hWnd = parentControl.FindForm().Handle;
            }

            if (audioRenderer != null && form_hWnd != IntPtr.Zero)
                audioRenderer.SetPlayWnd(form_hWnd);
        }

        /// <summary>
        /// Left double-click opens or re-shows the statistics window over the video control.
        /// </summary>
        private void videoControl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            if (e.Button == MouseButtons.Left && parentControl != null)
            {
                if (statisticForm == null)
                {
                    statisticForm = new FramePresenterStatisticForm();
                    statisticForm.FormClosed += new FormClosedEventHandler(statisticForm_FormClosed);
                }
                statisticForm.Show(this, new Rectangle(parentControl.PointToScreen(parentControl.Location), parentControl.Size));
            }
        }

        /// <summary>
        /// The middle button leaves interactive zoom and clears the picture. Focusing the control
        /// lets it receive the wheel events that drive zoom.
        /// </summary>
        private void videoControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle && IsZoomAccessible)
            {
                IsZoomAccessible = false;
                ClearDisplay();
            }
            parentControl.Focus();
        }

        /// <summary>
        /// Positive delta zooms in (lower percent) and negative zooms out. The new visible size is
        /// centred so that the point under the cursor stays roughly in place, clamped to the
        /// picture area. The resulting zoom rectangle is converted to frame pixels and assigned to
        /// ZoomRect. Errors are published instead of thrown from the event handler.
        /// </summary>
        private void videoControl_MouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                // Already at the smallest area: further zooming in is ignored.
                if (Math.Sign(e.Delta) == 1 && _currentPercent <= ZOOM_LOW)
                    return;
                // Scrolling out at 100 percent ends zoom mode entirely.
                if (Math.Sign(e.Delta) == -1 && _currentPercent >= ZOOM_HIGH)
                {
                    if (IsZoomAccessible)
                        IsZoomAccessible = false;
                    return;
                }
                if (!IsZoomAccessible)
                    IsZoomAccessible = true;

                // First notch of a session. It measures the picture area inside the letterbox bars
                // and starts from a zoom rectangle covering all of it.
                if (ZoomRect.Top == 0 && ZoomRect.Left == 0 && ZoomRect.Width == 0 && ZoomRect.Height == 0)
                {
                    _currentPercent = ZOOM_HIGH;
                    _height = 0;
                    _width = 0;
                    _left = 0;
                    _top = 0;
                    _zoomRectTop = 0;
                    _zoomRectLeft = 0;
                    _zoomRectWidth = 0;
                    _zoomRectHeight = 0;

                    // Uses the overlay resolution when the decoder reported one, so sizes match
                    // what is on screen.
                    VideoResolution frameResolution = LastDecodedVideoFrame.OverlayResolution != null ? LastDecodedVideoFrame.OverlayResolution : LastDecodedVideoFrame.resolution;
                    margins = videoRenderer.GetPictureMargins(frameResolution);
                    _stretchFactor = videoRenderer.GetStretchFactor(frameResolution);

                    // Bars span the full height, so they sit left and right. Example: in an
                    // 800x400 control with 133-pixel bars, the area is 534x400.
                    if (margins[0].Height == parentControl.Height)
                    {
                        _top = 0;
                        _left = 0;
                        _width = parentControl.Width - margins[0].Width - margins[1].Width;
                        _height = parentControl.Height;
                    }
                    // Bars span the full width, so they sit above and below and the height is
                    // reduced instead.
                    if (margins[0].Width == parentControl.Width)
                    {
                        _left = 0;
                        _top = 0;
                        _height = parentControl.Height - margins[0].Height - margins[1].Height;
                        _width = parentControl.Width;
                    }

                    // Converts the area into frame pixels. With a stretch of 2.0, 534x400 becomes
                    // 1068x800.
                    _zoomRectTop = _top * _stretchFactor;
                    _zoomRectLeft = _left * _stretchFactor;
                    _zoomRectWidth = _width * _stretchFactor;
                    _zoomRectHeight = _height * _stretchFactor;

                    // Rounding is chosen per axis: with side bars the horizontal values are
                    // floored and the vertical ones ceiled, and the reverse otherwise.
                    if (margins[0].Height == parentControl.Height)
                        ZoomRect = new Rectangle((int)Math.Floor(_zoomRectLeft), (int)Math.Ceiling(_zoomRectTop), (int)Math.Floor(_zoomRectWidth), (int)Math.Ceiling(_zoomRectHeight));
                    else
                        ZoomRect = new Rectangle((int)Math.Ceiling(_zoomRectLeft), (int)Math.Floor(_zoomRectTop), (int)Math.Ceiling(_zoomRectWidth), (int)Math.Floor(_zoomRectHeight));
                }

                double top = 0;
                double left = 0;
                double width = 0;
                double height = 0;

                if (Math.Sign(e.Delta) == 1)
                {
                    if (_currentPercent > ZOOM_LOW)
                    {
                        _currentPercent -= ZOOM_STEP;
                        if (_currentPercent < ZOOM_LOW)
                            _currentPercent = ZOOM_LOW;

                        // New visible size in control pixels. Example: at 97 percent, 534 becomes
                        // 517.98.
                        width = _width * _currentPercent / 100d;
                        height = _height * _currentPercent / 100d;

                        // Starts from the current left edge and moves it by the amount of shrink
                        // times mouseX/_width. Example: a cursor centred at mouseX = 267 of 534
                        // shifts by half of 534 - 517.98, which is 8.01. The cursor is first made
                        // relative to the picture by subtracting the left bar.
                        left = _zoomRectLeft / _stretchFactor;
                        double mouseX = e.X;
                        if (margins[0].Height == parentControl.Height)
                            mouseX -= margins[0].Width;
                        left += (_zoomRectWidth / _stretchFactor - width) * (0.5 * (mouseX * 2d / _width));
                        // Keeps the rectangle inside the picture area.
                        if (left < 0)
                            left = 0;
                        else if (left + width > _left + _width)
                            left = _left + _width - width;

                        // Same calculation on the vertical axis, subtracting the top bar when the
                        // bars are horizontal.
                        top = _zoomRectTop / _stretchFactor;
                        double mouseY = e.Y;
                        if (margins[0].Width == parentControl.Width)
                            mouseY -= margins[0].Height;
                        top += (_zoomRectHeight / _stretchFactor - height) * (0.5 * (mouseY * 2d / _height));
                        if (top < 0)
                            top = 0;
                        else if (top + height > _top + _height)
                            top = _top + _height - height;
                    }
                    else
                        return;
                }
                else if (_currentPercent < ZOOM_HIGH)
                {
                    // Zooming out grows the area by ZOOM_STEP up to ZOOM_HIGH; the edges move
                    // outward in proportion to the cursor position.
                    _currentPercent += ZOOM_STEP;
                    if (_currentPercent >= ZOOM_HIGH)
                        _currentPercent = ZOOM_HIGH;

                    width = _width * _currentPercent / 100d;
                    height = _height * _currentPercent / 100d;

                    left = _zoomRectLeft / _stretchFactor;
                    double mouseX = e.X;
                    if (margins[0].Height == parentControl.Height)
                        mouseX -= margins[0].Width;
                    left -= (width - _zoomRectWidth / _stretchFactor) * (0.5 * (mouseX * 2d / _width));
                    if (left < 0)
                        left = 0;
                    else if (left + width > _left + _width)
                        left = _left + _width - width;

                    top = _zoomRectTop / _stretchFactor;
                    double mouseY = e.Y;
                    if (margins[0].Width == parentControl.Width)
                        mouseY -= margins[0].Height;
                    top -= (height - _zoomRectHeight / _stretchFactor) * (0.5 * (mouseY * 2d / _height));
                    if (top < 0)
                        top = 0;
                    else if (top + height > _top + _height)
                        top = _top + _height - height;
                }
                else
                    return;

                // Back to frame pixels for the renderer, keeping the unrounded values for the next
                // notch.
                _zoomRectTop = top * _stretchFactor;
                _zoomRectLeft = left * _stretchFactor;
                _zoomRectWidth = width * _stretchFactor;
                _zoomRectHeight = height * _stretchFactor;

                if (margins[0].Height == parentControl.Height)
                    ZoomRect = new Rectangle((int)Math.Floor(_zoomRectLeft), (int)Math.Ceiling(_zoomRectTop), (int)Math.Floor(_zoomRectWidth), (int)Math.Ceiling(_zoomRectHeight));
                else
                    ZoomRect = new Rectangle((int)Math.Ceiling(_zoomRectLeft), (int)Math.Floor(_zoomRectTop), (int)Math.Ceiling(_zoomRectWidth), (int)Math.Floor(_zoomRectHeight));
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Ignores zero sizes, such as a minimised window. Otherwise it rescales the decoders to
        /// the new size before the renderer recomputes its rectangles.
        /// </summary>
        protected override void parentControl_Resize(object sender, EventArgs e)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            try
            {
                Control control = (Control)sender;
                if (control != null && control.Width != 0 && control.Height != 0)
                {
                    base.parentControl_Resize(sender, e);
                    SetPictureSize(control.Width, control.Height);
                    if (videoRenderer != null)
                        videoRenderer.videoControl_Resize();
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new VideoPlayerParamsSettingException("Parent control size", ex);
            }
        }

        /// <summary>
        /// Re-initialises scaling of every cached decoder and converter, so each one outputs
        /// pictures already sized for the control, using the overlay resolution when one is known.
        /// </summary>
        private void SetPictureSize(int width, int height)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            lock (videoDecoders)
            {
                foreach (VideoDecoderDescriptor descriptor in videoDecoders.Keys)
                {
                    Size pictureSize = BaseDisplay.CalculateBasePictureSize(descriptor.OverlayResolution != null ? descriptor.OverlayResolution : descriptor.Resolution, width, height, IsImageCropEnabled);
                    videoDecoders[descriptor].InitSwsScale(pictureSize.Width, pictureSize.Height);
                }
            }
            lock (videoConverters)
            {
                foreach (VideoConverterDescriptor descriptor in videoConverters.Keys)
                {
                    Size pictureSize = BaseDisplay.CalculateBasePictureSize(descriptor.Resolution, width, height, IsImageCropEnabled);
                    videoConverters[descriptor].InitSwsScale(new VideoResolution(pictureSize.Width, pictureSize.Height));
                }
            }
        }

        /// <summary>
        /// Entry point for frames from the source. Extraordinary video frames flush the queues and
        /// are decoded and painted synchronously on the caller's thread. Other video frames are
        /// copied into the incoming queue, and a key frame drops any still-pending frames so
        /// playback jumps forward. Audio frames are decoded here and queued to the audio thread
        /// only while sound is on.
        /// </summary>
        public override void PlayFrame(object frame)
        {
            // Cheap unlocked check first; the locked re-check below is the one relied on.
            if ((bool)isDisposed)
                return;
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }

            RawFrame rawFrame = (RawFrame)frame;
            if (rawFrame.IsVideo)
            {
                if (rawFrame.isExtraordinary)
                    ClearQueues();

                lock (presentationControl)
                {
                    presentationControl.lastVideoFrameIncomeTime = DateTime.Now;
                    presentationControl.lastIncomingVideoFrameTime = rawFrame.FrameTime;
                    presentationControl.incomingVideoFrameTotal++;
                }

                if (!rawFrame.isExtraordinary)
                {
                    try
                    {
                        int removedFrameCount = 0;
                        lock (incomingVideoQueue)
                        {
                            // Called for every frame so GOP statistics stay current. It asks for a
                            // decoder reset when a GOP ends noticeably shorter than average.
                            bool isDecoderResetNeed = CheckGopSize(rawFrame.Type == FrameType.KeyFrame);
                            if (rawFrame.Type == FrameType.KeyFrame)
                            {
                                // Each dropped frame also takes one semaphore count without
                                // waiting, so the count keeps following the queue, and returns to
                                // the vacant pool.
                                while (incomingVideoQueue.Count > 0)
                                {
                                    incomingVideoSemaphore.WaitOne(0, false);
                                    SetVacantIncomingVideoFrame(incomingVideoQueue.Dequeue());
                                    removedFrameCount++;
                                }
                                if (removedFrameCount > 0)
                                {
                                    isDecoderResetNeed = true;
                                    lock (presentationControl)
                                    {
                                        presentationControl.incomingVideoFrameRemoveTotal += removedFrameCount;
                                    }
                                    if (log.IsDebugEnabled)
                                        log.Debug(string.Format(Messages.Log_DropInputVideoFrames, this.GetHashCode(), Name, removedFrameCount));

                                    lock (framePipelineControl)
                                    {
                                        framePipelineControl.incoming = rawFrame.FrameTime;
                                        framePipelineControl.decoding = DateTime.MinValue;
                                        framePipelineControl.painting = DateTime.MinValue;
                                        // Turns off pacing for the next paint, so the render
                                        // thread does not sleep to cover the span of dropped
                                        // frames.
                                        ResetPresentationTime();
                                    }
                                }
                            }
                            if (isDecoderResetNeed)
                            {
                                // A marker frame that makes the decode thread reset every decoder
                                // before it decodes the key frame that follows.
                                RawFrame resetFrame = GetVacantIncomingVideoFrame();
                                resetFrame.Type = FrameType.ResetDecoder;
                                incomingVideoQueue.Enqueue(resetFrame);
                                incomingVideoSemaphore.Release();
                            }
                            // The queue holds a pooled copy, not the caller's object.
                            RawFrame incomingFrame = GetVacantIncomingVideoFrame();
                            rawFrame.CopyTo(incomingFrame);
                            incomingVideoQueue.Enqueue(incomingFrame);
                            incomingVideoSemaphore.Release();
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new VideoFrameIncomingException(new ConString() { ip = rawFrame.IP, channel = (uint)rawFrame.Channel }, ex);
                    }
                }
                else
                {
                    try
                    {
                        DecodedFrame decodedFrame = null;
                        // An extraordinary frame is treated as the start of a new GOP.
                        CheckGopSize(true);
                        lock (rawFrame)
                        {
                            // Empty frames are skipped rather than sent to a decoder.
                            if (rawFrame.Frame_Length > 0)
                                decodedFrame = DecodeVideoFrame(rawFrame);
                        }
                        if (decodedFrame != null)
                        {
                            decodedFrame.isExtraordinary = rawFrame.isExtraordinary;
                            PaintFrame(decodedFrame);
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new VideoFramePlayException(new ConString() { ip = rawFrame.IP, channel = (uint)rawFrame.Channel }, ex);
                    }
                }
            }
            else if (rawFrame.Type == FrameType.Audio && isAudioOn)
            {
                try
                {
                    DecodedFrame decodedFrame = DecodeAudioFrame(rawFrame);
                    if (decodedFrame != null)
                    {
                        lock (audioDecodedFrameQueue)
                        {
                            audioDecodedFrameQueue.Enqueue(decodedFrame);
                            decodedAudioSemaphore.Release();
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new AudioFrameIncomingException(new ConString() { ip = rawFrame.IP, channel = (uint)rawFrame.Channel }, ex);
                }
            }
        }

        /// <summary>
        /// Queues a frame that was already decoded elsewhere, skipping the decode thread. If the
        /// decoding stage has no time yet, or is waiting for the next one, it takes this frame's
        /// time.
        /// </summary>
        public void PlayFrame(DecodedFrame decodedFrame)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            lock (framePipelineControl)
            {
                if (framePipelineControl.decoding == DateTime.MinValue || framePipelineControl.decoding == DateTime.MaxValue)
                    framePipelineControl.decoding = decodedFrame.frameTime;
            }
            lock (decodedVideoQueue)
            {
                decodedVideoQueue.Enqueue(decodedFrame);
                decodedVideoSemaphore.Release();
            }
        }

        /// <summary>
        /// Shows the last picture of a group of frames by decoding the whole group in one call.
        /// Raw-format groups only convert their last frame. If the decoder produces nothing,
        /// trailing frames are removed one at a time and the group is decoded again.
        /// </summary>
        public void PlayFrame(List<RawFrame> gopGroup)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            if (gopGroup.Count > 0)
            {
                try
                {
                    RawFrame lastFrame = gopGroup[gopGroup.Count - 1];
                    if (lastFrame.VideoFormat == StreamFormat.Raw)
                    {
                        DecodedFrame rawDecodedFrame = DecodeVideoFrame(lastFrame);
                        if (rawDecodedFrame != null)
                        {
                            lock (framePipelineControl)
                            {
                                framePipelineControl.decoding = rawDecodedFrame.frameTime;
                            }
                            PaintFrame(rawDecodedFrame);
                        }
                        return;
                    }

                    VideoDecoderDescriptor decoderDescriptor = null;
                    // Decoder chosen from the first frame's resolution, format and encode type,
                    // without codec extra data.
                    Peldatro.FFmpegWrapper.IVideoDecoder decoder = GetVideoDecoder(gopGroup[0].Resolution, gopGroup[0].VideoFormat, gopGroup[0].VideoEncodeType, null, out decoderDescriptor);
                    if (decoder != null)
                    {
                        List<FrameData> frames = new List<FrameData>(gopGroup.Count);
                        foreach (RawFrame rawFrame in gopGroup)
                            frames.Add(new FrameData(rawFrame.Frame_Ptr, rawFrame.Frame_Length));

                        int decodedFrameSize;
                        IntPtr decodedFramePtr = decoder.DecodeFrameToPtr(frames, out decodedFrameSize);
                        // Example: with five frames where five and then four yield no picture but
                        // three does, the third frame's picture is shown. It is still stamped
                        // below with the last frame's time.
                        while ((decodedFramePtr == IntPtr.Zero || decodedFrameSize == 0) && frames.Count > 1)
                        {
                            frames.RemoveAt(frames.Count - 1);
                            decodedFramePtr = decoder.DecodeFrameToPtr(frames, out decodedFrameSize);
                        }

                        if (decodedFramePtr != IntPtr.Zero && decodedFrameSize > 0)
                        {
                            videoDecodingControl.lastDecodedVideoFrame.decodeSuccess = true;
                            videoDecodingControl.lastDecodedVideoFrame.dstResolution.Width = decoder.DstWidth;
                            videoDecodingControl.lastDecodedVideoFrame.dstResolution.Height = decoder.DstHeight;
                            videoDecodingControl.lastDecodedVideoFrame.OverlayResolution = decoder.OverlayResolution;

                            // Fills capturedVideoFrame from the decoder's capture buffer only when
                            // a capture was requested.
                            if (isVideoFrameCaptureNeed)
                            {
                                if (capturedVideoFrame == null)
                                    capturedVideoFrame = new DecodedFrame();
                                lock (capturedVideoFrame)
                                {
                                    capturedVideoFrame.srcResolution.Width = decoder.SrcWidth;
                                    capturedVideoFrame.srcResolution.Height = decoder.SrcHeight;
                                    capturedVideoFrame.dstResolution.Width = decoder.DstWidth;
                                    capturedVideoFrame.dstResolution.Height = decoder.DstHeight;
                                    capturedVideoFrame.frameTime = lastFrame.FrameTime;
                                    capturedVideoFrame.ip = lastFrame.IP;
                                    capturedVideoFrame.deviceName = lastFrame.DeviceName;
                                    capturedVideoFrame.pixelFormat = decoder.CapturedPixelFormat;
                                    capturedVideoFrame.channel = lastFrame.Channel;
                                    capturedVideoFrame.Fill(decoder.CapturedFrame, decoder.Captured_Stride, decoder.SrcHeight);
                                    capturedVideoFrame.OverlayResolution = decoder.OverlayResolution;
                                }
                                isVideoFrameCaptureNeed = false;
                            }

                            DecodedFrame decodedFrame = GetVacantVideoDecodedFrame();
                            decodedFrame.srcResolution.Width = gopGroup[0].Resolution.Width;
                            decodedFrame.srcResolution.Height = gopGroup[0].Resolution.Height;
                            decodedFrame.frameTime = lastFrame.FrameTime;
                            decodedFrame.ip = gopGroup[0].IP;
                            decodedFrame.deviceName = gopGroup[0].DeviceName;
                            decodedFrame.pixelFormat = decoder.DstPixelFormat;
                            decodedFrame.dstResolution.Width = decoder.DstWidth;
                            decodedFrame.dstResolution.Height = decoder.DstHeight;
                            decodedFrame.channel = gopGroup[0].Channel;
                            decodedFrame.Fill(decodedFramePtr, decoder.Dst_Stride, decodedFrameSize);

                            lock (framePipelineControl)
                            {
                                framePipelineControl.decoding = decodedFrame.frameTime;
                            }
                            decodedFrame.OverlayResolution = videoDecodingControl.lastDecodedVideoFrame.OverlayResolution;
                            PaintFrame(decodedFrame);
                        }
                        else
                        {
                            // Nothing could be decoded, but the timeline still advances to the
                            // group's last frame so CurrentTimeMilliseconds moves on.
                            lock (presentationControl)
                            {
                                presentationControl.lastVideoFramePresentationTime = DateTime.Now;
                                presentationControl.presentationCurTime = lastFrame.FrameTime;
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new VideoFramePlayException(new ConString() { ip = gopGroup[gopGroup.Count - 1].IP, channel = (uint)gopGroup[gopGroup.Count - 1].Channel }, ex);
                }
            }
        }

        /// <summary>
        /// Called once per video frame. On a key frame that ends a GOP, a GOP shorter than
        /// avgGopSize returns true without being recorded. Otherwise its length is recorded and the
        /// average recomputed, and the key frame starts the next count at 1. Any other frame only
        /// increments the count. The first key frame, with a count of 0, just counts.
        /// </summary>
        private bool CheckGopSize(bool isKey)
        {
            if (curGopSize != 0 && isKey)
            {
                try
                {
                    if (avgGopSize != 0 && curGopSize < avgGopSize)
                        return true;

                    if (gopSizeList.Count == 10)
                        gopSizeList.RemoveAt(0);
                    gopSizeList.Add(curGopSize);

                    int minGopSize = gopSizeList[0];
                    int maxGopSize = gopSizeList[0];
                    int totalGopSize = 0;
                    foreach (int gopSize in gopSizeList)
                    {
                        totalGopSize += gopSize;
                        if (minGopSize > gopSize)
                            minGopSize = gopSize;
                        if (maxGopSize < gopSize)
                            maxGopSize = gopSize;
                    }

                    // With ten samples the minimum and maximum are dropped and the rest divided by
                    // 8. Example: nine GOPs of 30 and one of 60 give (330 - 30 - 60) / 8 = 30,
                    // after which a GOP of 12 requests a reset.
                    if (gopSizeList.Count == 10)
                        avgGopSize = (totalGopSize - minGopSize - maxGopSize) / 8;
                    else
                        avgGopSize = totalGopSize / gopSizeList.Count;
                }
                finally
                {
                    curGopSize = 1;
                }
            }
            else
                curGopSize++;
            return false;
        }

        /// <summary>
        /// Sets the status text of a VideoPanel parent; any other control is left alone. The
        /// picture is cleared when text appears over an empty status. PaintFrame calls this with an
        /// empty string on every frame, which does nothing unless text is showing.
        /// </summary>
        public void DrawText(string text = "")
        {
            if ((bool)isDisposed)
                return;
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            if (parentControl != null && parentControl is VideoPanel)
            {
                VideoPanel videoPanel = (VideoPanel)parentControl;
                if (videoPanel.statusText != text)
                {
                    if (string.IsNullOrEmpty(videoPanel.statusText))
                        ClearDisplay();
                    videoPanel.statusText = text;
                }
            }
        }

        public void ClearDisplay()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            if (videoRenderer != null)
                videoRenderer.Clear();
        }

        /// <summary>
        /// Decodes one frame into a pooled DecodedFrame, copying the pixels out of the decoder's
        /// buffer with Fill. Sizes and pixel format come from the decode description just updated.
        /// It returns null when disposed or when decoding fails.
        /// </summary>
        public DecodedFrame DecodeVideoFrame(RawFrame frame)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return null;
            }
            IntPtr decodedFramePtr;
            int decodedFrameSize;
            int stride;
            if (DecodeVideoFrame(frame, out decodedFramePtr, out decodedFrameSize, out stride))
            {
                DecodedFrame decodedFrame = GetVacantVideoDecodedFrame();
                decodedFrame.srcResolution.Width = frame.Resolution.Width;
                decodedFrame.srcResolution.Height = frame.Resolution.Height;
                decodedFrame.frameTime = frame.FrameTime;
                decodedFrame.ip = frame.IP;
                decodedFrame.deviceName = frame.DeviceName;
                decodedFrame.pixelFormat = videoDecodingControl.lastDecodedVideoFrame.pixelFormat;
                decodedFrame.dstResolution.Width = videoDecodingControl.lastDecodedVideoFrame.dstResolution.Width;
                decodedFrame.dstResolution.Height = videoDecodingControl.lastDecodedVideoFrame.dstResolution.Height;
                decodedFrame.channel = frame.Channel;
                decodedFrame.Fill(decodedFramePtr, stride, decodedFrameSize);
                decodedFrame.OverlayResolution = videoDecodingControl.lastDecodedVideoFrame.OverlayResolution;
                return decodedFrame;
            }
            return null;
        }

        /// <summary>
        /// Same as the overload above, but it fills a frame the caller supplies. Its source size
        /// comes from the size the decoder reported, not from the frame header.
        /// </summary>
        public bool DecodeVideoFrame(RawFrame frame, ref DecodedFrame decodedFrame)
        {
            IntPtr decodedFramePtr;
            int decodedFrameSize;
            int stride;
            if (DecodeVideoFrame(frame, out decodedFramePtr, out decodedFrameSize, out stride))
            {
                decodedFrame.srcResolution.Width = videoDecodingControl.lastDecodedVideoFrame.resolution.Width;
                decodedFrame.srcResolution.Height = videoDecodingControl.lastDecodedVideoFrame.resolution.Height;
                decodedFrame.frameTime = frame.FrameTime;
                decodedFrame.ip = frame.IP;
                decodedFrame.deviceName = frame.DeviceName;
                decodedFrame.pixelFormat = videoDecodingControl.lastDecodedVideoFrame.pixelFormat;
                decodedFrame.dstResolution.Width = videoDecodingControl.lastDecodedVideoFrame.dstResolution.Width;
                decodedFrame.dstResolution.Height = videoDecodingControl.lastDecodedVideoFrame.dstResolution.Height;
                decodedFrame.channel = frame.Channel;
                decodedFrame.OverlayResolution = videoDecodingControl.lastDecodedVideoFrame.OverlayResolution;
                decodedFrame.Fill(decodedFramePtr, stride, decodedFrameSize);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared core of both overloads. Raw frames are colour-converted, and every other format
        /// except None is decoded with the cached decoder for its parameters. The result points
        /// into memory owned by that converter or decoder, and callers copy it with Fill. It also
        /// updates the decode description, refreshes capturedVideoFrame and records decode timing.
        /// </summary>
        private bool DecodeVideoFrame(RawFrame frame, out IntPtr decodedFramePtr, out int decodedFrameSize, out int stride)
        {
            decodedFrameSize = 0;
            decodedFramePtr = IntPtr.Zero;
            stride = 0;

            if (frame.VideoFormat == StreamFormat.Raw)
            {
                lock (videoConverters)
                {
                    // Converter cached per resolution and source pixel format and scaled for the
                    // current control size.
                    Peldatro.FFmpegWrapper.ColorSpaceConverter converter = GetVideoConverter(frame.Resolution, frame.FFmpegPixelFormat);
                    if (converter != null)
                    {
                        lock (converter)
                        {
                            IntPtr[] srcPtrs = null;
                            int[] srcStrides = null;
                            lock (frame)
                            {
                                if (frame.Frame_Ptr != IntPtr.Zero && frame.Stride > 0)
                                {
                                    // A single packed plane; the remaining plane pointers and
                                    // strides stay zero.
                                    srcPtrs = new IntPtr[] { frame.Frame_Ptr, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };
                                    srcStrides = new int[4];
                                    srcStrides[0] = frame.Stride;
                                    decodedFramePtr = converter.ConvertFrame(srcPtrs, srcStrides);
                                }
                            }

                            lock (videoDecodingControl)
                            {
                                videoDecodingControl.lastDecodedVideoFrame.decodeSuccess = decodedFramePtr != IntPtr.Zero;
                                if (videoDecodingControl.lastDecodedVideoFrame.decodeSuccess)
                                {
                                    decodedFrameSize = converter.ResizedFrameSize;
                                    stride = converter.Dst_Stride;
                                    videoDecodingControl.lastDecodedVideoFrame.fileName = frame.FileFullName;
                                    videoDecodingControl.lastDecodedVideoFrame.frameTime = frame.FrameTime;
                                    videoDecodingControl.lastDecodedVideoFrame.type = frame.Type;
                                    // Cloned only when the resolution changes, so the stored
                                    // object is not shared with the frame.
                                    if (videoDecodingControl.lastDecodedVideoFrame.resolution != frame.Resolution)
                                        videoDecodingControl.lastDecodedVideoFrame.resolution = (VideoResolution)frame.Resolution.Clone();
                                    videoDecodingControl.lastDecodedVideoFrame.pixelFormat = converter.DstPixelFormat;
                                    videoDecodingControl.lastDecodedVideoFrame.dstResolution.Width = converter.DstResolution.Width;
                                    videoDecodingControl.lastDecodedVideoFrame.dstResolution.Height = converter.DstResolution.Height;
                                    videoDecodingControl.lastDecodedVideoFrame.OverlayResolution = videoDecodingControl.lastDecodedVideoFrame.resolution;
                                }
                            }

                            // Captures on every successful conversion below double speed, or
                            // whenever a capture is requested. In the second case it captures even
                            // if conversion failed. The capture keeps the unconverted source
                            // pixels.
                            if (videoDecodingControl.lastDecodedVideoFrame.decodeSuccess && rate < 2 || isVideoFrameCaptureNeed)
                            {
                                if (capturedVideoFrame == null)
                                    capturedVideoFrame = new DecodedFrame();
                                lock (capturedVideoFrame)
                                {
                                    capturedVideoFrame.srcResolution.Width = frame.Resolution.Width;
                                    capturedVideoFrame.srcResolution.Height = frame.Resolution.Height;
                                    capturedVideoFrame.deviceName = frame.DeviceName;
                                    capturedVideoFrame.ip = frame.IP;
                                    capturedVideoFrame.pixelFormat = frame.FFmpegPixelFormat;
                                    capturedVideoFrame.dstResolution.Width = converter.DstResolution.Width;
                                    capturedVideoFrame.dstResolution.Height = converter.DstResolution.Height;
                                    capturedVideoFrame.frameTime = frame.FrameTime;
                                    capturedVideoFrame.channel = frame.Channel;
                                    capturedVideoFrame.Fill(srcPtrs, srcStrides, frame.Resolution.Height);
                                    capturedVideoFrame.OverlayResolution = capturedVideoFrame.srcResolution;
                                }
                                isVideoFrameCaptureNeed = false;
                            }
                            // When no converter is obtained, control falls through to the decoder
                            // path below.
                            return videoDecodingControl.lastDecodedVideoFrame.decodeSuccess;
                        }
                    }
                }
            }

            if (frame.VideoFormat != StreamFormat.None)
            {
                lock (videoDecoders)
                {
                    VideoDecoderDescriptor decoderDescriptor = null;
                    // Decoder cached per resolution, format and encode type. The frame's codec
                    // extra data is used only when a new decoder is created.
                    Peldatro.FFmpegWrapper.IVideoDecoder decoder = GetVideoDecoder(frame.Resolution, frame.VideoFormat, frame.VideoEncodeType, frame.VideoCodecExtraData, out decoderDescriptor);

                    lock (videoDecodingControl)
                    {
                        videoDecodingControl.lastDecodedVideoFrame.fileName = frame.FileFullName;
                        videoDecodingControl.lastDecodedVideoFrame.frameTime = frame.FrameTime;
                        videoDecodingControl.lastDecodedVideoFrame.type = frame.Type;
                    }

                    DateTime startTime;
                    lock (decoder)
                    {
                        startTime = DateTime.Now;
                        // At most two passes. The second runs when the decoder reports a new
                        // overlay resolution, after rescaling and resetting it, or when an
                        // extraordinary key frame failed to decode on the first pass.
                        for (int attempt = 0; attempt < 2; attempt++)
                        {
                            lock (frame)
                            {
                                // An empty frame leaves the result unsuccessful without calling
                                // the decoder.
                                if (frame.Frame_Length == 0)
                                    break;
                                // Decodes from native memory when the frame has a pointer,
                                // otherwise from its managed buffer.
                                if (frame.Frame_Ptr != IntPtr.Zero)
                                    decodedFramePtr = decoder.DecodeFrameToPtr(frame.ContentPtr, frame.Frame_Length, frame.Type == FrameType.KeyFrame, out decodedFrameSize);
                                else
                                    decodedFramePtr = decoder.DecodeFrameToPtr(frame.Content, frame.Frame_Length, frame.Type == FrameType.KeyFrame, out decodedFrameSize);
                            }
                            stride = decoder.Dst_Stride;

                            lock (videoDecodingControl)
                            {
                                videoDecodingControl.lastDecodedVideoFrame.decodeSuccess = decodedFramePtr != IntPtr.Zero && decodedFrameSize > 0;
                                if (videoDecodingControl.lastDecodedVideoFrame.decodeSuccess)
                                {
                                    // Refreshes the stored size when the decoder's source size or
                                    // overlay resolution differs from what was last recorded.
                                    if (videoDecodingControl.lastDecodedVideoFrame.resolution == null ||
                                        videoDecodingControl.lastDecodedVideoFrame.resolution.Width != decoder.SrcWidth ||
                                        videoDecodingControl.lastDecodedVideoFrame.resolution.Height != decoder.SrcHeight ||
                                        decoderDescriptor.OverlayResolution != decoder.OverlayResolution)
                                    {
                                        if (videoDecodingControl.lastDecodedVideoFrame.resolution == null)
                                            videoDecodingControl.lastDecodedVideoFrame.resolution = new VideoResolution(decoder.SrcWidth, decoder.SrcHeight);
                                        else
                                        {
                                            videoDecodingControl.lastDecodedVideoFrame.resolution.Width = decoder.SrcWidth;
                                            videoDecodingControl.lastDecodedVideoFrame.resolution.Height = decoder.SrcHeight;
                                        }
                                        videoDecodingControl.lastDecodedVideoFrame.OverlayResolution = decoder.OverlayResolution;

                                        // A new overlay resolution changes the output size for the
                                        // control, so the decoder is rescaled and reset and the
                                        // frame is decoded again.
                                        if (decoderDescriptor.OverlayResolution != decoder.OverlayResolution)
                                        {
                                            decoderDescriptor.OverlayResolution = decoder.OverlayResolution;
                                            if (parentControl != null)
                                            {
                                                Size pictureSize = BaseDisplay.CalculateBasePictureSize(decoderDescriptor.OverlayResolution, parentControl.Width, parentControl.Height, IsImageCropEnabled);
                                                decoder.InitSwsScale(pictureSize.Width, pictureSize.Height);
                                                decoder.Reset();
                                                continue;
                                            }
                                        }
                                    }
                                    videoDecodingControl.lastDecodedVideoFrame.pixelFormat = decoder.DstPixelFormat;
                                    videoDecodingControl.lastDecodedVideoFrame.dstResolution.Width = decoder.DstWidth;
                                    videoDecodingControl.lastDecodedVideoFrame.dstResolution.Height = decoder.DstHeight;
                                }
                                else if (frame.Length > 1 && frame.Type == FrameType.KeyFrame && frame.isExtraordinary)
                                    continue;
                            }
                            break;
                        }

                        // Refreshes capturedVideoFrame from the decoder's capture buffer under the
                        // same rule as the raw path: below double speed, or on request.
                        if (videoDecodingControl.lastDecodedVideoFrame.decodeSuccess)
                        {
                            if (rate < 2 || isVideoFrameCaptureNeed)
                            {
                                if (capturedVideoFrame == null)
                                    capturedVideoFrame = new DecodedFrame();
                                lock (capturedVideoFrame)
                                {
                                    capturedVideoFrame.srcResolution.Width = decoder.SrcWidth;
                                    capturedVideoFrame.srcResolution.Height = decoder.SrcHeight;
                                    capturedVideoFrame.deviceName = frame.DeviceName;
                                    capturedVideoFrame.ip = frame.IP;
                                    capturedVideoFrame.dstResolution.Width = decoder.DstWidth;
                                    capturedVideoFrame.dstResolution.Height = decoder.DstHeight;
                                    capturedVideoFrame.frameTime = frame.FrameTime;
                                    capturedVideoFrame.pixelFormat = decoder.CapturedPixelFormat;
                                    capturedVideoFrame.channel = frame.Channel;
                                    capturedVideoFrame.Fill(decoder.CapturedFrame, decoder.Captured_Stride, decoder.SrcHeight);
                                    capturedVideoFrame.OverlayResolution = decoder.OverlayResolution;
                                }
                                isVideoFrameCaptureNeed = false;
                            }
                        }
                    }

                    // метрика декодирования кадра
                    double duration = (DateTime.Now - startTime).TotalSeconds;
                    lock (videoDecodingControl)
                    {
                        videoDecodingControl.count++;
                        videoDecodingControl.totalDuration += duration;
                        videoDecodingControl.minDuration = Math.Min(videoDecodingControl.minDuration, duration);
                        videoDecodingControl.maxDuration = Math.Max(videoDecodingControl.maxDuration, duration);
                    }
                }
            }

            return decodedFramePtr != IntPtr.Zero && decodedFrameSize > 0;
        }

        /// <summary>
        /// Decodes one audio frame into a pooled DecodedFrame carrying the source's time, address,
        /// channel, wave format and stream id. On failure the frame goes back to the pool and null
        /// is returned.
        /// </summary>
        public DecodedFrame DecodeAudioFrame(RawFrame frame)
        {
            if ((bool)isDisposed)
                return null;
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return null;

                DecodedFrame decodedFrame = GetVacantAudioDecodedFrame();
                decodedFrame.frameTime = frame.FrameTime;
                decodedFrame.ip = frame.IP;
                decodedFrame.channel = frame.Channel;
                decodedFrame.deviceName = frame.DeviceName;
                decodedFrame.waveFormatEx = frame.WaveFormat;
                decodedFrame.StreamId = frame.StreamId;
                if (DecodeAudioFrame(frame, decodedFrame))
                    return decodedFrame;

                SetVacantAudioDecodedFrame(decodedFrame);
                return null;
            }
        }

        /// <summary>
        /// A frame with format None is left undecoded and reported as failed. Formats with a
        /// decoder go through it. PCM, whose cache entry is null, is copied as-is, so a 640-byte
        /// PCM frame yields 640 bytes. Success means at least one byte of output.
        /// </summary>
        private bool DecodeAudioFrame(RawFrame encodedFrame, DecodedFrame decodedFrame)
        {
            int decodedFrameSize = 0;
            if (encodedFrame.AudioFormat != StreamFormat.None)
            {
                Peldatro.FFmpegWrapper.AudioDecoder decoder = GetAudioDecoder(encodedFrame.WaveFormat, encodedFrame.AudioEncodeType, encodedFrame.AudioFormat, encodedFrame.AudioBitrate, encodedFrame.AudioCodecExtraData);
                lastAudioFrame.fileName = encodedFrame.FileFullName;
                lastAudioFrame.frameTime = encodedFrame.FrameTime;
                lastAudioFrame.type = encodedFrame.Type;

                DateTime startTime;
                if (decoder != null)
                {
                    lock (decoder)
                    {
                        startTime = DateTime.Now;
                        IntPtr decodedFramePtr = IntPtr.Zero;
                        // Decodes from native memory only when both pointers are set, otherwise
                        // from the managed buffer.
                        if (encodedFrame.ContentPtr != IntPtr.Zero && encodedFrame.Frame_Ptr != IntPtr.Zero)
                            decodedFramePtr = decoder.DecodeFrame(encodedFrame.ContentPtr, encodedFrame.Frame_Length, out decodedFrameSize);
                        else
                            decodedFramePtr = decoder.DecodeFrame(encodedFrame.Content, encodedFrame.Frame_Length, out decodedFrameSize);

                        if (decodedFramePtr != IntPtr.Zero && decodedFrameSize > 0)
                        {
                            decodedFrame.DataSize = decodedFrameSize;
                            Marshal.Copy(decodedFramePtr, decodedFrame.Content, 0, decodedFrameSize);
                        }
                    }
                }
                else
                {
                    startTime = DateTime.Now;
                    decodedFrameSize = decodedFrame.DataSize = encodedFrame.Frame_Length;
                    if (encodedFrame.Frame_Ptr != IntPtr.Zero)
                        Marshal.Copy(encodedFrame.ContentPtr, decodedFrame.Content, 0, decodedFrameSize);
                    else
                        Buffer.BlockCopy(encodedFrame.Content, 0, decodedFrame.Content, 0, decodedFrameSize);
                }
                // Set on every call, so it always describes the latest audio frame.
                lastAudioFrame.decodeSuccess = decodedFrameSize > 0;

                // метрика декодирования аудио
                double duration = (DateTime.Now - startTime).TotalSeconds;
                audioDecodeStatistic.count++;
                audioDecodeStatistic.totalDuration += duration;
                audioDecodeStatistic.minDuration = Math.Min(audioDecodeStatistic.minDuration, duration);
                audioDecodeStatistic.maxDuration = Math.Max(audioDecodeStatistic.maxDuration, duration);
            }
            return decodedFrameSize > 0;
        }

        /// <summary>
        /// Full reset: drops pending and decoded frames, resets every decoder and the audio
        /// renderer, clears statistics, and restarts GOP tracking from scratch.
        /// </summary>
        public void Reset()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            ResetDecoder();
            ResetRenderer();
            audioRenderer.Reset();
            ResetStatistic();
            curGopSize = avgGopSize = 0;
            gopSizeList = new List<int>();
        }

        /// <summary>
        /// Used for extraordinary frames. It drops pending raw and decoded frames and statistics
        /// but keeps the decoders' state.
        /// </summary>
        private void ClearQueues()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            ClearIncomingQueue();
            ResetRenderer();
            ResetStatistic();
        }

        /// <summary>
        /// Returns every pending raw frame to the pool and sets the reset flag, so a frame the
        /// decode thread is working on at that moment is discarded instead of queued. It also
        /// clears the decoding timestamp.
        /// </summary>
        private void ClearIncomingQueue()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            lock (incomingVideoQueue)
            {
                while (incomingVideoQueue.Count > 0)
                {
                    incomingVideoSemaphore.WaitOne(0, false);
                    SetVacantIncomingVideoFrame(incomingVideoQueue.Dequeue());
                }
                framePipelineControl.isIncomingVideoQueueReset = true;
            }
            lock (framePipelineControl)
            {
                framePipelineControl.decoding = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Drops pending raw frames, then resets every cached decoder under its own lock.
        /// </summary>
        public void ResetDecoder()
        {
            ClearIncomingQueue();
            lock (videoDecoders)
            {
                foreach (Peldatro.FFmpegWrapper.IVideoDecoder decoder in videoDecoders.Values)
                {
                    lock (decoder)
                    {
                        decoder.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Drops decoded video and audio waiting to be played, with their semaphore counts, and
        /// turns pacing off. It also resets the timeline counters and the renderer's frame count.
        /// </summary>
        public void ResetRenderer()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            int removedFrameCount = 0;
            lock (decodedVideoQueue)
            {
                while (decodedVideoQueue.Count > 0)
                {
                    decodedVideoSemaphore.WaitOne(0, false);
                    SetVacantVideoDecodedFrame(decodedVideoQueue.Dequeue());
                    removedFrameCount++;
                }
                // Makes the render thread skip a frame it dequeued before this flush instead of
                // painting it.
                framePipelineControl.isDecodedVideoQueueReset = true;
                ResetPresentationTime();
            }
            if (removedFrameCount > 0 && log.IsDebugEnabled)
                log.Debug(string.Format(Messages.Log_DropDecodedVideoFrames, this.GetHashCode(), Name, removedFrameCount));

            lock (audioDecodedFrameQueue)
            {
                while (audioDecodedFrameQueue.Count > 0)
                {
                    decodedAudioSemaphore.WaitOne(0, false);
                    SetVacantAudioDecodedFrame(audioDecodedFrameQueue.Dequeue());
                }
                // Marks that no audio has been presented since the flush.
                presentationControl.lastAudioFramePresentationTime = DateTime.MaxValue;
            }
            lock (presentationControl)
            {
                presentationControl.Reset();
            }
            if (videoRenderer != null)
                videoRenderer.ResetStatistic();
        }

        /// <summary>
        /// MaxValue turns off free-running pacing until PaintFrame records the next paint.
        /// </summary>
        public void ResetPresentationTime()
        {
            lock (presentationControl)
            {
                presentationControl.lastVideoFramePresentationTime = DateTime.MaxValue;
            }
        }

        public void ResetStatistic()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            lock (videoDecodingControl)
            {
                videoDecodingControl.Reset();
            }
            lock (audioDecodeStatistic)
            {
                audioDecodeStatistic.Reset();
            }
            if (videoRenderer != null)
                videoRenderer.ResetStatistic();
        }

        /// <summary>
        /// Decode loop. It waits for a queued frame, checks disposal before and after waking, and
        /// decodes the frame. The picture is queued unless the incoming queue was flushed
        /// meanwhile. The raw frame always returns to the pool in the finally block, including
        /// after a reset marker. Errors are published and the loop continues.
        /// </summary>
        private void DecodeVideoThreadMethod()
        {
            ConString conString = new ConString();
            while (true)
            {
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        break;
                }
                incomingVideoSemaphore.WaitOne();
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        break;
                }

                RawFrame frame = null;
                DecodedFrame decodedFrame = null;
                try
                {
                    try
                    {
                        lock (incomingVideoQueue)
                        {
                            // A flush can empty the queue after this thread already took a
                            // semaphore count, so an empty queue here is normal.
                            if (incomingVideoQueue.Count > 0)
                            {
                                frame = incomingVideoQueue.Dequeue();
                                framePipelineControl.isIncomingVideoQueueReset = false;
                            }
                        }
                        if (frame != null)
                        {
                            lock (framePipelineControl)
                            {
                                // The decoding stage was told to record the next frame it sees.
                                if (framePipelineControl.decoding == DateTime.MaxValue)
                                    framePipelineControl.decoding = frame.FrameTime;
                            }

                            if (frame.Type == FrameType.ResetDecoder)
                            {
                                lock (videoDecoders)
                                {
                                    foreach (Peldatro.FFmpegWrapper.IVideoDecoder decoder in videoDecoders.Values)
                                    {
                                        lock (decoder)
                                        {
                                            decoder.Reset();
                                        }
                                    }
                                }
                                // The marker only resets decoders; the finally block still returns
                                // it to the pool.
                                continue;
                            }

                            decodedFrame = DecodeVideoFrame(frame);
                            lock (isDisposed)
                            {
                                if ((bool)isDisposed)
                                    break;
                            }
                            // The reset flag is cleared when a frame is dequeued and set again by
                            // a flush, so true here means a flush happened while this frame was
                            // being decoded.
                            if (decodedFrame != null && !framePipelineControl.isIncomingVideoQueueReset)
                            {
                                decodedFrame.isExtraordinary = frame.isExtraordinary;
                                lock (decodedVideoQueue)
                                {
                                    decodedVideoQueue.Enqueue(decodedFrame);
                                    decodedVideoSemaphore.Release();
                                }
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception ex)
                    {
                        if (decodedFrame != null)
                            SetVacantVideoDecodedFrame(decodedFrame);
                        conString.ip = frame != null ? frame.IP : "";
                        conString.channel = (uint)(frame != null ? frame.Channel : 0);
                        ExceptionManager.Publish(new DeviceVideoFrameDecodingException(conString, ex));
                    }
                }
                finally
                {
                    if (frame != null)
                        SetVacantIncomingVideoFrame(frame);
                }
            }
        }

        /// <summary>
        /// Render loop. Extraordinary frames are drawn at once. Ordinary frames are held back
        /// either until the shared pool clock reaches their time, when a pool is set, or until
        /// their time offset has passed since the last paint, scaled by rate. A frame is then
        /// painted unless playback stopped or the queue was flushed; otherwise it is returned to
        /// the pool.
        /// </summary>
        private void RenderVideoThreadMethod()
        {
            ConString conString = new ConString();
            DecodedFrame frame = null;
            while (true)
            {
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        break;
                }
                decodedVideoSemaphore.WaitOne();
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        break;
                }

                frame = null;
                try
                {
                    lock (decodedVideoQueue)
                    {
                        if (decodedVideoQueue.Count > 0)
                        {
                            frame = decodedVideoQueue.Dequeue();
                            framePipelineControl.isDecodedVideoQueueReset = false;
                        }
                    }
                    if (frame != null)
                    {
                        lock (framePipelineControl)
                        {
                            if (framePipelineControl.painting == DateTime.MaxValue)
                                framePipelineControl.painting = frame.frameTime;
                        }

                        double waitTime = 0;
                        if (!frame.isExtraordinary)
                        {
                            if (poolContext != null)
                            {
                                // Only frames ahead of the pool clock wait; frames at or behind it
                                // are painted straight away.
                                if (poolContext.currentTime != DateTime.MinValue && frame.frameTime > poolContext.currentTime)
                                {
                                    // A lone player drives the pool clock itself by moving it
                                    // forward to this frame.
                                    if (poolContext.PlayersTotal == 1)
                                    {
                                        lock (poolContext)
                                        {
                                            poolContext.currentTime = frame.frameTime;
                                            if (log.IsInfoEnabled)
                                                log.Info(string.Format(Messages.Log_PoolTime2OnlyPlayerTime, frame.frameTime.ToString("HH:mm:ss.fff yyyy-MM-dd")));
                                        }
                                    }
                                    else
                                    {
                                        bool isWaitingModeSwitched = false;
                                        // A gap longer than five seconds times rate switches the
                                        // pool into waiting mode. Example: at rate 2, a frame 12 s
                                        // ahead qualifies and one 8 s ahead does not.
                                        if ((frame.frameTime - poolContext.currentTime).TotalSeconds > MAX_AVALIABLE_DATAMISSING_TIME * rate)
                                        {
                                            SwitchPlayerModeDelegate handler = OnSwitchPlayerMode;
                                            if (handler != null)
                                            {
                                                try
                                                {
                                                    isWaitingModeSwitched = true;
                                                    if (_status == PlayerStatus.Playing)
                                                        handler(this, new SwitchPlayerModeEventArgs(PlayerMode.Waiting, (frame.frameTime - poolContext.currentTime).Ticks, frame.frameTime));
                                                }
                                                catch (ThreadAbortException)
                                                {
                                                    break;
                                                }
                                                catch (Exception ex)
                                                {
                                                    ExceptionManager.Publish(new OnSwitchPlayerModeException(ex));
                                                }
                                            }
                                        }

                                        bool isDataMissingTextNeed = true;
                                        // Polls in steps of at most 10 ms until the pool clock
                                        // catches up, playback leaves Playing, or the queue is
                                        // flushed. A gap of more than five seconds shows the
                                        // Messages.DataMissing text once.
                                        while (frame.frameTime > poolContext.currentTime && _status == PlayerStatus.Playing && !framePipelineControl.isDecodedVideoQueueReset)
                                        {
                                            if ((frame.frameTime - poolContext.currentTime).TotalSeconds > MAX_AVALIABLE_DATAMISSING_TIME && isDataMissingTextNeed)
                                            {
                                                DrawText(Messages.DataMissing);
                                                isDataMissingTextNeed = false;
                                            }
                                            double remainingTime = (frame.frameTime - poolContext.currentTime).TotalMilliseconds;
                                            if (remainingTime > 0)
                                                Thread.Sleep((int)Math.Min(10, remainingTime));
                                        }

                                        // Reports Running again only if waiting mode was announced
                                        // above.
                                        if (isWaitingModeSwitched && OnSwitchPlayerMode != null)
                                        {
                                            try
                                            {
                                                OnSwitchPlayerMode(this, new SwitchPlayerModeEventArgs(PlayerMode.Running));
                                            }
                                            catch (ThreadAbortException)
                                            {
                                                break;
                                            }
                                            catch (Exception ex)
                                            {
                                                ExceptionManager.Publish(new OnSwitchPlayerModeException(ex));
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lock (presentationControl)
                                {
                                    // Wait = (last paint time + frame interval - now) / rate.
                                    // Example: a paint at 12:00:00.000 and a frame 40 ms later,
                                    // checked at 12:00:00.010, waits 30 ms at rate 1 or 15 ms at
                                    // rate 2.
                                    if (presentationControl.lastVideoFramePresentationTime != DateTime.MaxValue && frame.frameTime > presentationControl.presentationCurTime)
                                        waitTime = (presentationControl.lastVideoFramePresentationTime.Add(frame.frameTime - presentationControl.presentationCurTime) - DateTime.Now).TotalMilliseconds / rate;
                                }
                            }
                        }

                        // Only sleeps between 3 ms and 1000/rate ms. Shorter waits are not worth a
                        // sleep, and longer ones mean a gap in the material, so the frame is shown
                        // at once.
                        if (waitTime > 3 && waitTime < 1000 / rate)
                        {
                            presentationControl.totalWaitTime += waitTime;
                            Thread.Sleep((int)waitTime);
                        }

                        if (_status != PlayerStatus.Stopped && !framePipelineControl.isDecodedVideoQueueReset)
                            PaintFrame(frame);
                        else
                            SetVacantVideoDecodedFrame(frame);
                    }
                }
                catch (ThreadAbortException)
                {
                    if (frame != null)
                        SetVacantVideoDecodedFrame(frame);
                    break;
                }
                catch (Exception ex)
                {
                    if (frame != null)
                    {
                        conString.ip = frame.ip;
                        SetVacantVideoDecodedFrame(frame);
                    }
                    ExceptionManager.Publish(new VideoFramePlayException(conString, ex));
                }
            }
        }

        /// <summary>
        /// Redraws the captured frame at the current control size, converted to BGRA. Used after
        /// zoom or OSD changes when nothing else is queued. The painting stage is set to take this
        /// frame's time.
        /// </summary>
        public void PaintCapturedFrame()
        {
            DecodedFrame frame = null;
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
                if (capturedVideoFrame == null)
                    return;

                lock (capturedVideoFrame)
                {
                    if (parentControl == null)
                        return;

                    Size pictureSize = BaseDisplay.CalculateBasePictureSize(capturedVideoFrame.srcResolution, parentControl.Width, parentControl.Height, IsImageCropEnabled);
                    VideoResolution dstResolution = new VideoResolution(pictureSize.Width, pictureSize.Height);
                    if (colorSpaceConvertor == null)
                        colorSpaceConvertor = new Peldatro.FFmpegWrapper.ColorSpaceConverter(capturedVideoFrame.srcResolution, capturedVideoFrame.pixelFormat, FF52.PixelFormat.BGRA);
                    // Re-initialised on every call, because the control size or the captured
                    // frame's format may have changed since the last one.
                    colorSpaceConvertor.InitSwsScale(dstResolution, FF52.PixelFormat.BGRA, capturedVideoFrame.srcResolution, capturedVideoFrame.pixelFormat);

                    IntPtr convertedFramePtr = colorSpaceConvertor.ConvertFrame(capturedVideoFrame.Content_Ptr, capturedVideoFrame.Content_Linesize);
                    if (convertedFramePtr != IntPtr.Zero)
                    {
                        frame = GetVacantVideoDecodedFrame();
                        frame.srcResolution = capturedVideoFrame.srcResolution;
                        frame.frameTime = capturedVideoFrame.frameTime;
                        frame.ip = capturedVideoFrame.ip;
                        frame.Fill(convertedFramePtr, colorSpaceConvertor.Dst_Stride, colorSpaceConvertor.ResizedFrameSize);
                        frame.dstResolution = colorSpaceConvertor.DstResolution;
                        frame.deviceName = capturedVideoFrame.deviceName;
                        frame.pixelFormat = capturedVideoFrame.pixelFormat;
                        frame.channel = capturedVideoFrame.channel;
                        frame.OverlayResolution = capturedVideoFrame.OverlayResolution;
                    }
                }
            }
            if (frame != null)
            {
                framePipelineControl.painting = DateTime.MaxValue;
                PaintFrame(frame);
            }
        }

        /// <summary>
        /// Draws one decoded frame. It updates the timeline and clears the window when the picture
        /// size changes. When OSD is on outside zoom mode, text is written into the frame buffer
        /// itself before it is handed to the renderer. Whatever happens, the previously drawn frame
        /// returns to the pool and this one is kept until the next paint.
        /// </summary>
        private void PaintFrame(DecodedFrame frame)
        {
            if ((bool)isDisposed)
                return;
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }
            try
            {
                try
                {
                    lock (framePipelineControl)
                    {
                        if (framePipelineControl.painting == DateTime.MaxValue)
                            framePipelineControl.painting = frame.frameTime;
                    }

                    lock (presentationControl)
                    {
                        // The first painted frame fixes the start of the timeline.
                        if (presentationControl.presentationBegTime == DateTime.MinValue)
                            presentationControl.presentationBegTime = frame.frameTime;
                        if (presentationControl.absoluteBegTime == DateTime.MinValue)
                        {
                            presentationControl.absoluteBegTime = DateTime.Now;
                            // Nonzero only when presentationBegTime was set beforehand, for
                            // example through PresentationBegTime. Example: a beginning of
                            // 10:00:00.000 and a first frame at 10:00:01.200 give the current time
                            // plus 1200 ms. Offsets outside 0 to 2000 ms are ignored.
                            double offset = (frame.frameTime - presentationControl.presentationBegTime).TotalMilliseconds;
                            if (offset > 0 && offset < 2000)
                                presentationControl.absoluteBegTime = presentationControl.absoluteBegTime.AddMilliseconds(offset);
                        }
                        presentationControl.lastVideoFramePresentationTime = DateTime.Now;
                        presentationControl.presentationCurTime = frame.frameTime;
                    }

                    // On a size change the old picture is wiped, unless this is the first size,
                    // and the new one is published through OverlayResolution.
                    if (frame.OverlayResolution.Width != presentationControl.lastVideoResolution.Width || frame.OverlayResolution.Height != presentationControl.lastVideoResolution.Height)
                    {
                        if (presentationControl.lastVideoResolution.Width > 0)
                            videoRenderer.Clear();
                        this.OverlayResolution = presentationControl.lastVideoResolution = frame.OverlayResolution;
                    }

                    if (!IsZoomAccessible && isOsdOn)
                    {
                        // With zoom active, the OSD offsets are the hidden parts of the picture,
                        // scaled to screen pixels, so the text lands inside the visible area.
                        // Example: a 1600-wide overlay shown 800 wide with a zoom rectangle at X =
                        // 400, width 800, gives 200 on the left and 200 on the right.
                        if (IsZoomEnabled && parentControl != null)
                        {
                            Size pictureSize = BaseDisplay.CalculateBasePictureSize(frame.OverlayResolution, parentControl.Width, parentControl.Height, true);
                            double horizontalFactor = (double)pictureSize.Width / frame.OverlayResolution.Width;
                            pictureOffsetLeft = (uint)(ZoomRect.Location.X * horizontalFactor);
                            pictureOffsetRight = (uint)((frame.OverlayResolution.Width - ZoomRect.Width) * horizontalFactor) - pictureOffsetLeft;
                            double verticalFactor = (double)pictureSize.Height / frame.OverlayResolution.Height;
                            pictureOffsetTop = (uint)(ZoomRect.Location.Y * verticalFactor);
                            pictureOffsetBottom = (uint)((frame.OverlayResolution.Height - ZoomRect.Height) * verticalFactor) - pictureOffsetTop;
                        }
                        else
                            pictureOffsetLeft = pictureOffsetRight = pictureOffsetTop = pictureOffsetBottom = 0;

                        ((FramePresenterOsdSettings)osdSettings).deviceTitle = frame.ip + " (" + frame.deviceName + ")";
                        DateTime frameTime = frame.frameTime;
                        // Rounds the displayed time to the nearest second: .499 rounds down and
                        // .500 rounds up.
                        if (frameTime.Millisecond < 500)
                            frameTime = frameTime.AddMilliseconds(-frameTime.Millisecond);
                        else
                            frameTime = frameTime.AddMilliseconds(1000 - frameTime.Millisecond);
                        ((FramePresenterOsdSettings)osdSettings).frameTime = frameTime;
                        // The text is drawn into the first plane of the frame, treated as 32-bit
                        // premultiplied ARGB.
                        SetTitleIntoFrame(frame.dstResolution, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, frame.Content_Ptr[0], frame.Content_Linesize);
                    }

                    // Clears any status message now that a picture is on screen.
                    DrawText("");
                    videoRenderer.Paint(frame.OverlayResolution, frame.Content_Ptr[0], frame.DataSize, frame.Content_Linesize[0]);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    // A failed paint shows the no-device message and publishes the error instead
                    // of throwing.
                    DrawText(statusText.NoDevice);
                    ExceptionManager.Publish(ex);
                }
            }
            finally
            {
                // The same frame drawn twice in a row is not put into the pool twice.
                if (lastPresentVideoFrame != null && lastPresentVideoFrame != frame)
                    SetVacantVideoDecodedFrame(lastPresentVideoFrame);
                lastPresentVideoFrame = frame;
            }
        }

        /// <summary>
        /// Audio loop, built like the decode loop: wait, check disposal, dequeue, play non-empty
        /// frames, and return the frame to the pool in the finally block. Errors are published and
        /// the loop continues.
        /// </summary>
        private void RenderAudioThreadMethod()
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            ConString conString = new ConString();
            DecodedFrame frame = null;
            while (true)
            {
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        break;
                }
                decodedAudioSemaphore.WaitOne();
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        break;
                }

                frame = null;
                try
                {
                    try
                    {
                        lock (audioDecodedFrameQueue)
                        {
                            if (audioDecodedFrameQueue.Count > 0)
                                frame = audioDecodedFrameQueue.Dequeue();
                        }
                        if (frame != null)
                        {
                            lock (frame)
                            {
                                if (frame.DataSize > 0)
                                    audioRenderer.Sound(frame.waveFormatEx.nSamplesPerSec, frame.Content, frame.DataSize, frame.StreamId, (int)frame.waveFormatEx.nChannels);
                            }
                            // Read by nothing else shown here; ResetRenderer sets it to MaxValue
                            // after a flush.
                            presentationControl.lastAudioFramePresentationTime = DateTime.Now;
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception ex)
                    {
                        if (frame != null)
                            conString.ip = frame.ip;
                        ExceptionManager.Publish(new VideoFramePlayException(conString, ex));
                    }
                }
                finally
                {
                    if (frame != null)
                        SetVacantAudioDecodedFrame(frame);
                }
            }
        }

        /// <summary>
        /// Returns a pooled frame or, when the pool is empty, a new one. The pool itself has no
        /// upper bound.
        /// </summary>
        protected RawFrame GetVacantIncomingVideoFrame()
        {
            lock (incomingVideoVacantFrameQueue)
            {
                if (incomingVideoVacantFrameQueue.Count > 0)
                    return incomingVideoVacantFrameQueue.Dequeue();
            }
            return new RawFrame();
        }

        protected void SetVacantIncomingVideoFrame(RawFrame frame)
        {
            lock (incomingVideoVacantFrameQueue)
            {
                incomingVideoVacantFrameQueue.Enqueue(frame);
            }
        }

        /// <summary>
        /// Takes a frame from the vacant pool, or creates one while the decoded queue is below
        /// capacity. Otherwise it reuses the oldest queued picture, which drops it. In that case
        /// one semaphore count is taken, the painting stage jumps to the new head's time, and the
        /// drop is counted and logged.
        /// </summary>
        private DecodedFrame GetVacantVideoDecodedFrame()
        {
            lock (videoDecodedVacantFrameQueue)
            {
                if (videoDecodedVacantFrameQueue.Count > 0)
                    return videoDecodedVacantFrameQueue.Dequeue();
            }
            lock (decodedVideoQueue)
            {
                if (decodedVideoQueue.Count < decodedQueueCapacity)
                    return new DecodedFrame();

                DecodedFrame frame = decodedVideoQueue.Dequeue();
                decodedVideoSemaphore.WaitOne(0, false);
                lock (framePipelineControl)
                {
                    // With the queue at capacity (5 by default), at least four frames remain after
                    // the dequeue, so Peek always finds one.
                    framePipelineControl.painting = decodedVideoQueue.Peek().frameTime;
                }
                lock (videoDecodingControl)
                {
                    videoDecodingControl.decodedVideoFrameRemoveTotal++;
                }
                if (log.IsDebugEnabled)
                    log.Debug(string.Format(Messages.Log_DropDecodedVideoFrames, this.GetHashCode(), Name, 1));
                return frame;
            }
        }

        /// <summary>
        /// Returns a frame to the vacant pool; the frame keeps its buffers for reuse.
        /// </summary>
        private void SetVacantVideoDecodedFrame(DecodedFrame frame)
        {
            lock (videoDecodedVacantFrameQueue)
            {
                videoDecodedVacantFrameQueue.Enqueue(frame);
            }
        }

        /// <summary>
        /// Returns a pooled audio frame or, when the pool is empty, a new one.
        /// </summary>
        private DecodedFrame GetVacantAudioDecodedFrame()
        {
            lock (audioDecodedVacantFrameQueue)
            {
                if (audioDecodedVacantFrameQueue.Count > 0)
                    return audioDecodedVacantFrameQueue.Dequeue();
            }
            return new DecodedFrame();
        }

        private void SetVacantAudioDecodedFrame(DecodedFrame frame)
        {
            lock (audioDecodedVacantFrameQueue)
            {
                audioDecodedVacantFrameQueue.Enqueue(frame);
            }
        }

        /// <summary>
        /// Finds the cached decoder by comparing the three key fields. Otherwise it creates one:
        /// B900 streams get a BSeriesVideoDecoder, H265 the newer FFmpeg wrapper, and everything
        /// else the older wrapper with variable resolution allowed. Each outputs the adapter's
        /// display pixel format. A new decoder is scaled to the control before being cached.
        /// Failures are rethrown as GetVideoDecoderException.
        /// </summary>
        private Peldatro.FFmpegWrapper.IVideoDecoder GetVideoDecoder(VideoResolution resolution, StreamFormat format, int encodeType, byte[] extradata, out VideoDecoderDescriptor decoderDescriptor)
        {
            decoderDescriptor = null;
            Peldatro.FFmpegWrapper.IVideoDecoder decoder = null;
            try
            {
                foreach (VideoDecoderDescriptor descriptor in videoDecoders.Keys)
                {
                    if (descriptor.Resolution == resolution && descriptor.Format == format && descriptor.EncodeType == encodeType)
                    {
                        decoderDescriptor = descriptor;
                        return videoDecoders[descriptor];
                    }
                }

                decoderDescriptor = new VideoDecoderDescriptor(resolution, format, encodeType);
                FF52.PixelFormat displayPixelFormat = RGBDirect3DDisplay.GetDisplayPixelFormat(videoAdapter);
                if (format == StreamFormat.B900)
                    decoder = new BSeriesVideoDecoder(encodeType, resolution, displayPixelFormat);
                else if (format == StreamFormat.H265)
                    decoder = new Peldatro.FFmpegWrapper.VideoDecoder56(decoderDescriptor.CodecID56, resolution.Width, resolution.Height, ExtenderClass.ToFFmpeg56PixelFormat(displayPixelFormat), extradata);
                else
                    decoder = new Peldatro.FFmpegWrapper.VideoDecoder(decoderDescriptor.CodecID, resolution.Width, resolution.Height, displayPixelFormat, extradata) { IsActualResolutionVariable = true };

                if (parentControl != null)
                {
                    // Output size matches the picture area for the current control size and crop
                    // setting, so pictures need no further scaling before drawing.
                    Rectangle pictureSize = BaseDisplay.AdjustPictureSize(resolution, parentControl.Width, parentControl.Height, IsImageCropEnabled);
                    decoder.InitSwsScale(pictureSize.Width, pictureSize.Height);
                }
                videoDecoders.Add(decoderDescriptor, decoder);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                throw new GetVideoDecoderException(format, resolution, ex);
            }
            return decoder;
        }

        /// <summary>
        /// Returns the cached converter for this resolution and source format, or creates one that
        /// outputs the adapter's display format scaled to the control and caches it under a cloned
        /// resolution.
        /// </summary>
        private Peldatro.FFmpegWrapper.ColorSpaceConverter GetVideoConverter(VideoResolution resolution, FF52.PixelFormat srcPixelFormat)
        {
            foreach (VideoConverterDescriptor descriptor in videoConverters.Keys)
            {
                if (descriptor.Resolution == resolution && descriptor.SrcPixelFormat == srcPixelFormat)
                    return videoConverters[descriptor];
            }

            VideoConverterDescriptor converterDescriptor = new VideoConverterDescriptor((VideoResolution)resolution.Clone(), srcPixelFormat);
            Peldatro.FFmpegWrapper.ColorSpaceConverter converter = new Peldatro.FFmpegWrapper.ColorSpaceConverter(converterDescriptor.Resolution, srcPixelFormat, RGBDirect3DDisplay.GetDisplayPixelFormat(videoAdapter));
            if (parentControl != null)
            {
                Size pictureSize = BaseDisplay.CalculateBasePictureSize(resolution, parentControl.Width, parentControl.Height, IsImageCropEnabled);
                converter.InitSwsScale(new VideoResolution(pictureSize.Width, pictureSize.Height));
            }
            videoConverters.Add(converterDescriptor, converter);
            return converter;
        }

        /// <summary>
        /// Finds an equal descriptor by scanning the keys. Otherwise it creates a decoder: B900
        /// gets a BSeriesAudioDecoder, PCM gets null so DecodeAudioFrame copies samples unchanged,
        /// and any other format gets the FFmpeg decoder. The result, null included, is cached.
        /// </summary>
        private Peldatro.FFmpegWrapper.AudioDecoder GetAudioDecoder(WaveFormatEx waveFormat, int encodeType, StreamFormat format, uint bitrate, byte[] extradata)
        {
            AudioDecoderDescriptor decoderDescriptor = new AudioDecoderDescriptor(waveFormat, encodeType, format, bitrate);
            foreach (AudioDecoderDescriptor descriptor in audioDecoders.Keys)
            {
                if (decoderDescriptor == descriptor)
                    return audioDecoders[descriptor];
            }

            Peldatro.FFmpegWrapper.AudioDecoder decoder = null;
            switch (format)
            {
                case StreamFormat.B900:
                    decoder = new BSeriesAudioDecoder(encodeType, waveFormat.nSamplesPerSec, (int)waveFormat.wBitsPerSample, (int)waveFormat.nChannels);
                    break;
                case StreamFormat.PCM:
                    break;
                default:
                    decoder = new Peldatro.FFmpegWrapper.AudioDecoder(decoderDescriptor.CodecID, waveFormat, bitrate, extradata);
                    break;
            }
            audioDecoders.Add(decoderDescriptor, decoder);
            return decoder;
        }

        /// <summary>
        /// Unhooks the handler and forgets the window, so the next double-click creates a new one.
        /// </summary>
        private void statisticForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Form form = (Form)sender;
            form.FormClosed -= new FormClosedEventHandler(statisticForm_FormClosed);
            statisticForm = null;
        }

        /// <summary>
        /// The next successful decode stores its picture in capturedVideoFrame and then clears the
        /// flag.
        /// </summary>
        public void PrepareToPictureCapturing()
        {
            isVideoFrameCaptureNeed = true;
        }

        /// <summary>
        /// Also returns the address, device name and frame time of the captured frame; these are
        /// left empty or MinValue when no picture is available.
        /// </summary>
        public Bitmap GetPicture(out string ip, out string deviceName, out DateTime frameTime)
        {
            ip = deviceName = "";
            frameTime = DateTime.MinValue;
            Bitmap picture = GetPicture();
            if (picture != null)
            {
                ip = capturedVideoFrame.ip;
                deviceName = capturedVideoFrame.deviceName;
                frameTime = capturedVideoFrame.frameTime;
            }
            return picture;
        }

        /// <summary>
        /// While playing, requests a fresh capture and polls every 50 ms until the decode path
        /// fulfils it, or until the elapsed Seconds component exceeds 2, roughly three seconds. The
        /// UI is pumped once first. The captured frame is then converted to BGRA at its overlay
        /// size, with OSD when zoom is off, copied into a Bitmap, and cropped to ZoomRect when zoom
        /// is on. It returns null when there is no capture.
        /// </summary>
        public override Bitmap GetPicture()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return null;
            }

            Bitmap picture = null;
            if (_status == PlayerStatus.Playing)
            {
                isVideoFrameCaptureNeed = true;
                DateTime startTime = DateTime.Now;
                Application.DoEvents();
                while (isVideoFrameCaptureNeed)
                {
                    if ((DateTime.Now - startTime).Seconds > 2)
                        break;
                    Thread.Sleep(50);
                }
            }

            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return null;

                if (capturedVideoFrame != null)
                {
                    lock (capturedVideoFrame)
                    {
                        if (colorSpaceConvertor == null)
                        {
                            colorSpaceConvertor = new Peldatro.FFmpegWrapper.ColorSpaceConverter(capturedVideoFrame.srcResolution, capturedVideoFrame.pixelFormat, FF52.PixelFormat.BGRA);
                            // Scales only when the overlay size differs from the source size;
                            // otherwise conversion keeps the source size.
                            if (capturedVideoFrame.srcResolution != capturedVideoFrame.OverlayResolution)
                                colorSpaceConvertor.InitSwsScale(capturedVideoFrame.OverlayResolution);
                        }
                        else
                            colorSpaceConvertor.InitSwsScale(capturedVideoFrame.OverlayResolution, FF52.PixelFormat.BGRA, capturedVideoFrame.srcResolution, capturedVideoFrame.pixelFormat);

                        IntPtr convertedFramePtr = colorSpaceConvertor.ConvertFrame(capturedVideoFrame.Content_Ptr, capturedVideoFrame.Content_Linesize);
                        if (convertedFramePtr != IntPtr.Zero)
                        {
                            if (isOsdOn && !IsZoomEnabled)
                            {
                                try
                                {
                                    SetTitleIntoCapturedFrame(capturedVideoFrame, capturedVideoFrame.OverlayResolution, convertedFramePtr, colorSpaceConvertor.Dst_Stride);
                                }
                                catch (ThreadAbortException) { }
                                catch (Exception ex)
                                {
                                    ExceptionManager.Publish(new OSDShowException(ex));
                                }
                            }

                            // The Bitmap is a copy of the converter's output buffer, so it stays
                            // valid after the converter writes its next frame.
                            picture = CopyBitmap(capturedVideoFrame.OverlayResolution.Width, capturedVideoFrame.OverlayResolution.Height, colorSpaceConvertor.Dst_Stride, System.Drawing.Imaging.PixelFormat.Format32bppRgb, convertedFramePtr);

                            if (IsZoomEnabled)
                            {
                                System.Drawing.Imaging.BitmapData zoomData = null;
                                Bitmap zoomedPicture = null;
                                try
                                {
                                    // ZoomRect is in frame pixels, which match the overlay-sized
                                    // bitmap, so it selects the zoomed area directly.
                                    zoomData = picture.LockBits(ZoomRect, System.Drawing.Imaging.ImageLockMode.ReadOnly, picture.PixelFormat);
                                    if (isOsdOn)
                                    {
                                        try
                                        {
                                            SetTitleIntoCapturedFrame(capturedVideoFrame, new VideoResolution(ZoomRect.Width, ZoomRect.Height), zoomData.Scan0, colorSpaceConvertor.Dst_Stride);
                                        }
                                        catch (ThreadAbortException) { }
                                        catch (Exception ex)
                                        {
                                            ExceptionManager.Publish(new OSDShowException(ex));
                                        }
                                    }
                                    // The cropped Bitmap is copied from the locked bits of the
                                    // full picture, so it stays valid after the full picture is
                                    // disposed.
                                    zoomedPicture = CopyBitmap(ZoomRect.Width, ZoomRect.Height, zoomData.Stride, zoomData.PixelFormat, zoomData.Scan0);
                                }
                                finally
                                {
                                    if (zoomData != null)
                                        picture.UnlockBits(zoomData);
                                }
                                // The cropped copy replaces the full picture, which is no longer
                                // needed.
                                if (zoomedPicture != null)
                                {
                                    picture.Dispose();
                                    picture = zoomedPicture;
                                }
                            }
                        }
                    }
                }
            }
            return picture;
        }

        /// <summary>Creates a Bitmap that owns a copy of the given pixel data.</summary>
        private static Bitmap CopyBitmap(int width, int height, int stride, System.Drawing.Imaging.PixelFormat format, IntPtr scan0)
        {
            // Wraps the caller's memory without copying it, then draws it into a new bitmap that
            // allocates its own pixels. Only the new bitmap survives the call.
            using (Bitmap source = new Bitmap(width, height, stride, format, scan0))
            {
                Bitmap copy = new Bitmap(width, height, format);
                using (Graphics graphics = Graphics.FromImage(copy))
                {
                    graphics.DrawImage(source, new Rectangle(0, 0, width, height));
                }
                return copy;
            }
        }

        /// <summary>
        /// Draws up to four OSD lines into the given pixels: device title; frame rate and bitrate;
        /// time; and date with weekday. Items switched off in osdSettings become empty strings.
        /// Drawing errors are rethrown as DrawTitleException.
        /// </summary>
        private void SetTitleIntoCapturedFrame(DecodedFrame capturedFrame, VideoResolution dstResolution, IntPtr frameDate, int stride)
        {
            if ((bool)isDisposed)
                return;
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }

            if (framePresenterRGBTitleDrawHelper == null)
                framePresenterRGBTitleDrawHelper = new RGBTitleDrawHelper();

            lock (framePresenterRGBTitleDrawHelper)
            {
                RGBTitleDrawParameters drawParameters = new RGBTitleDrawParameters(frameDate, stride, new string[]
                {
                    osdSettings.IsDeviceTitleShow ? osdSettings.DeviceTitle : "",
                    (osdSettings.IsVideoFramerateShow ? "FPS: " + osdSettings.VideoFramerate.ToString("F1") + " " : "") + (osdSettings.IsVideoBitrateShow ? "Bitrate: " + osdSettings.VideoBitrate.ToString("F2") : ""),
                    osdSettings.IsTimeShow ? capturedFrame.frameTime.ToLongTimeString() : "",
                    (osdSettings.IsDateShow ? capturedFrame.frameTime.ToString("dd MMMM yyyy ") : "") + (osdSettings.IsWeekDayShow ? "(" + capturedFrame.frameTime.ToString("dddd", ApplicationEnviroment.ApplicationEnviroment.AppCulture.DateTimeFormat) + ")" : "")
                }, dstResolution);
                try
                {
                    framePresenterRGBTitleDrawHelper.DrawStrings(drawParameters);
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new DrawTitleException(ex);
                }
            }
        }

        /// <summary>
        /// Tears down in dependency order: base class, statistics window, the three threads,
        /// decoders and converters, every pooled or queued frame, the last painted frame, the
        /// renderer, the snapshot converter, the captured frame and the title helper. Errors from
        /// individual disposals are ignored so the rest still runs.
        /// </summary>
        public override void Dispose()
        {
            if ((bool)isDisposed)
                return;
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
            }

            base.Dispose();

            if (statisticForm != null)
            {
                statisticForm.Close();
                statisticForm = null;
            }

            if (renderAudioThread != null)
            {
                try
                {
                    try
                    {
                        // One release wakes the thread so its loop can see the disposed flag and
                        // exit. A thread still running after one second is aborted.
                        decodedAudioSemaphore.Release();
                        if (!renderAudioThread.Join(1000))
                            renderAudioThread.Abort();
                    }
                    catch { }
                }
                finally
                {
                    renderAudioThread = null;
                }
            }
            if (renderVideoThread != null)
            {
                try
                {
                    try
                    {
                        decodedVideoSemaphore.Release();
                        if (!renderVideoThread.Join(1000))
                            renderVideoThread.Abort();
                    }
                    catch { }
                }
                finally
                {
                    renderVideoThread = null;
                }
            }
            if (decodeVideoThread != null)
            {
                try
                {
                    try
                    {
                        incomingVideoSemaphore.Release();
                        if (!decodeVideoThread.Join(1000))
                            decodeVideoThread.Abort();
                    }
                    catch { }
                }
                finally
                {
                    decodeVideoThread = null;
                }
            }

            lock (audioDecoders)
            {
                foreach (Peldatro.FFmpegWrapper.AudioDecoder decoder in audioDecoders.Values)
                {
                    if (decoder != null)
                    {
                        try { decoder.Dispose(); }
                        catch { }
                    }
                }
                audioDecoders.Clear();
            }
            lock (videoDecoders)
            {
                foreach (Peldatro.FFmpegWrapper.IVideoDecoder decoder in videoDecoders.Values)
                {
                    // Video decoders are disposed through IDisposable, because the interface type
                    // does not expose Dispose directly.
                    try { ((IDisposable)decoder).Dispose(); }
                    catch { }
                }
                videoDecoders.Clear();
            }
            lock (videoConverters)
            {
                foreach (Peldatro.FFmpegWrapper.ColorSpaceConverter converter in videoConverters.Values)
                {
                    try { converter.Dispose(); }
                    catch { }
                }
                videoConverters.Clear();
            }
            lock (incomingVideoVacantFrameQueue)
            {
                foreach (RawFrame frame in incomingVideoVacantFrameQueue)
                {
                    lock (frame)
                    {
                        frame.Dispose();
                    }
                }
                incomingVideoVacantFrameQueue.Clear();
            }
            lock (incomingVideoQueue)
            {
                foreach (RawFrame frame in incomingVideoQueue)
                {
                    lock (frame)
                    {
                        frame.Dispose();
                    }
                }
                incomingVideoQueue.Clear();
            }
            lock (decodedVideoQueue)
            {
                foreach (DecodedFrame frame in decodedVideoQueue)
                {
                    lock (frame)
                    {
                        frame.Dispose();
                    }
                }
                decodedVideoQueue.Clear();
            }
            lock (videoDecodedVacantFrameQueue)
            {
                foreach (DecodedFrame frame in videoDecodedVacantFrameQueue)
                {
                    lock (frame)
                    {
                        frame.Dispose();
                    }
                }
                videoDecodedVacantFrameQueue.Clear();
            }
            // The frame still held after the last paint is in no queue, so it is disposed
            // separately.
            if (lastPresentVideoFrame != null)
            {
                try
                {
                    try { lastPresentVideoFrame.Dispose(); }
                    catch { }
                }
                finally
                {
                    lastPresentVideoFrame = null;
                }
            }
            lock (audioDecodedFrameQueue)
            {
                foreach (DecodedFrame frame in audioDecodedFrameQueue)
                {
                    lock (frame)
                    {
                        frame.Dispose();
                    }
                }
                audioDecodedFrameQueue.Clear();
            }
            lock (audioDecodedVacantFrameQueue)
            {
                foreach (DecodedFrame frame in audioDecodedVacantFrameQueue)
                {
                    lock (frame)
                    {
                        frame.Dispose();
                    }
                }
                audioDecodedVacantFrameQueue.Clear();
            }
            if (videoRenderer != null)
            {
                try
                {
                    try { videoRenderer.Dispose(); }
                    catch { }
                }
                finally
                {
                    videoRenderer = null;
                }
            }
            if (colorSpaceConvertor != null)
            {
                try
                {
                    try
                    {
                        lock (colorSpaceConvertor)
                        {
                            colorSpaceConvertor.Dispose();
                        }
                    }
                    catch { }
                }
                finally
                {
                    colorSpaceConvertor = null;
                }
            }
            if (capturedVideoFrame != null)
            {
                try
                {
                    lock (capturedVideoFrame)
                    {
                        capturedVideoFrame.Dispose();
                    }
                }
                finally
                {
                    capturedVideoFrame = null;
                }
            }
            if (framePresenterRGBTitleDrawHelper != null)
            {
                try
                {
                    try
                    {
                        lock (framePresenterRGBTitleDrawHelper)
                        {
                            framePresenterRGBTitleDrawHelper.Dispose();
                        }
                    }
                    catch { }
                }
                finally
                {
                    framePresenterRGBTitleDrawHelper = null;
                }
            }
        }
    }
}
