/*
 * Decodes compressed video frames through an FFmpeg interop layer and hands back either raw plane
 * pointers or Bitmaps, optionally converted to another pixel format and size by a swscale context.
 * Construction runs in a fixed order: FFmpeg init, OpenCodec, frame allocation, InitBuffers, an
 * optional scaler, then the native packet. Every decode call copies the input into that packet,
 * decodes it into avFramePtr and, when a scaler exists, converts the result into a reusable output
 * buffer. On key frames the MJPEG frame header or the H.264 sequence parameter set is parsed, and
 * a new source size rebuilds the buffers and the scaler. The managed codecContext copy must be
 * re-read from codecContextPtr after native calls and written back after edits. All public entry
 * points lock on the boxed isDisposed flag, which Dispose sets before it releases the native
 * memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Peldatro.CameraStream;

using Peldatro.ApplicationEnviroment;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;

using VideoSource;
namespace Peldatro.FFmpegWrapper
{
  /// <summary>
  /// Holds one opened codec context together with the native frames, buffers and scaler built
  /// around it; the source size, destination size and pixel formats kept in its properties always
  /// describe the buffers that currently exist.
  /// </summary>
  public class VideoDecoder : IVideoDecoder, IDisposable
  {
    #region properties

    /// <summary>
    /// Gets a value indicating whether than video resolution can changed while stream.
    /// </summary>
    public bool IsActualResolutionVariable { get; set; }

    /// <summary>
    /// Gets or sets the interval between checking actual resolution in milliseconds.
    /// </summary>
    /// <value>
    /// The interval checking actual resolution in milliseconds. 0 - continuous check.
    /// </value>
    public ushort IntervalCheckingActualResolution { get; set; }

    /// <summary>
    /// The created video decoder counter
    /// </summary>
    public static long createdVideoDecoderCounter; // созданные декодеры

    /// <summary>
    /// The disposed video decoder counter
    /// </summary>
    public static long disposedVideoDecoderCounter; // высвобожденные декодеры
    #region Decoder Frames
    /// <summary>
    /// Row stride in bytes of the first plane of the destination frame; it is set either by the
    /// scaler setup or by the unscaled branch of InitBuffers.
    /// </summary>
    public virtual int Dst_Stride
    {
      get
      {
        // Before InitBuffers or InitSwsScale has filled resizedFrameLinesize, callers get 0 rather
        // than an exception.
        if (resizedFrameLinesize == null) return 0;
        return resizedFrameLinesize[0];
      }
    }
    /// <summary>
    /// Gets the captured frame.
    /// </summary>
    /// <value>
    /// The captured frame.
    /// </value>
    public IntPtr[] CapturedFrame { get { return capturedFrame; } }
    /// <summary>
    /// Gets the captured frame stride.
    /// </summary>
    /// <value>
    /// The captured frame stride.
    /// </value>
    public int[] Captured_Stride { get { return capturedFrameLinesize; } }
    #endregion


    #region Pixel format - стандарты хранения изображения (RGB, YUV)
    /// <summary>
    /// Gets the decoded pixel format.
    /// </summary>
    /// <value>
    /// The decoded pixel format.
    /// </value>
    public FFmpeg52.PixelFormat CapturedPixelFormat { get { return intermediatePixelFormat; } }
    /// <summary>
    /// Gets the pixel format of destination frame.
    /// </summary>
    /// <value>
    /// The destination pixel format.
    /// </value>
    public FFmpeg52.PixelFormat DstPixelFormat { get { return dstPixelFormat; } }
    #endregion


    #region Video width -  src
    /// <summary>
    /// Gets or sets the source width.
    /// </summary>
    /// <value>
    /// The width.
    /// Ширина области изображения
    /// </value>
    public virtual int SrcWidth { get;  protected set; }
    #endregion

    #region Video Height - src
    /// <summary>
    /// Gets or sets the source height.
    /// </summary>
    /// <value>
    /// The height.
    /// Высота области изображения
    /// </value>
    public virtual int SrcHeight { get;   protected set; }

    #endregion


    #region Actual video resolution.
    /// <summary>
    /// Gets the destination width.
    /// </summary>
    /// <value>
    /// The destination width.
    /// Ширина окна, к которому производится масштабирование
    /// </value>
    public int DstWidth { get; protected set; }
    /// <summary>
    /// Gets the destination height.
    /// </summary>
    /// <value>
    /// The destination height.
    /// Высота плоскости окна для отображения (высота окна, к которому нужно отмасштабировать)
    /// </value>
    public int DstHeight { get; protected set; }
    #endregion
    #region Overlay resolution
    // Область изображения, декодированная с учетом DisplayedAreaLocation и DisplayedAreaSize
    /// <summary>
    ///  Gets the resolution of overlay (reflects video stream aspect ratio).
    /// </summary>
    /// <value>
    /// The overlay resolution.
    /// </value>
    public virtual VideoSource.VideoResolution OverlayResolution
    {
      // Derives the display size from the codec's sample aspect ratio and the source size, and
      // caches it until that ratio changes or InitBuffers clears the cache.
      get
      {
        if (codecContextPtr != IntPtr.Zero)
        {
          FFmpeg52.AVCodecContext codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));
          // A missing or non-positive ratio counts as square pixels (1). Example: a ratio of 2/1
          // on 352x288 gives fDar = 2 * 352 / 288, about 2.444.
          float par = codecContext.sample_aspect_ratio.num > 0 && codecContext.sample_aspect_ratio.den > 0
                        ? (float)((double)codecContext.sample_aspect_ratio.num / codecContext.sample_aspect_ratio.den) : 1;
          float fDar = par * SrcWidth / SrcHeight;
          // The result is rebuilt only when the computed display aspect differs from the cached
          // one or when the cache was cleared, so repeated reads within one stream do not
          // allocate.
          if (fDar != overlayDar || overlayResolution == null)
          {
            overlayDar = fDar;
            overlayResolution = new VideoSource.VideoResolution();
            overlayResolution.Height = SrcHeight;
            // Height is kept and width is stretched to the aspect; with the 2/1 example this gives
            // ceil(288 * 2.444) = 704, which is wider than the 352-pixel source.
            overlayResolution.Width = (int)Math.Ceiling(overlayResolution.Height * fDar);
            // When stretching would exceed the source width, width is clamped to SrcWidth and
            // height is shrunk instead; for the example that gives 352 by about 144.
            if (overlayResolution.Width > SrcWidth)
            {
              overlayResolution.Width = SrcWidth;
              overlayResolution.Height = (int)Math.Ceiling(overlayResolution.Width / fDar);
            }
            // A size whose name GetNameByResolution reports as "hd1" has its height doubled after
            // the aspect correction.
            if (VideoSource.VideoResolution.GetNameByResolution(overlayResolution) == "hd1")
              overlayResolution.Height = overlayResolution.Height * 2;
          }
          return overlayResolution;
        }
        // Without an open codec context there is no aspect ratio to read, so callers get null.
        return null;
      }
    }

    #endregion
    #region Codec specific decoder configuration data
    /// <summary>
    /// Gets or sets the  codec specific decoder configuration data.
    /// </summary>
    /// <value>
    /// The extra data.
    /// </value>
    public byte[] CodecExtraData
    {
      get
      {
        // Reads the managed copy of the context, not the native one, so the value reflects the
        // last PtrToStructure or setter call; an empty size or a null pointer yields null.
        if (codecContext.extradata_size > 0 && codecContext.extradata != IntPtr.Zero)
        {
          // The caller receives a fresh managed copy, so later changes to the native buffer do not
          // affect the returned array.
          byte[] data = new byte[codecContext.extradata_size];
          Marshal.Copy(codecContext.extradata, data, 0, codecContext.extradata_size);
          return data;
          // если ошибка тут, то значит мы неверно держим указатель, в результате API в какой-то момент очищает эту область памяти
          // в результате получаем AC Violation.
          // поэтому делал IntPtr extradataPtr = Marshal.AllocHGlobal(codecContext.extradata_size); а не просто оставлял старую
        }
        return null;
      }
      set
      {
        // A buffer this class allocated earlier is released first, together with its GCHandle, so
        // each assignment replaces the extradata instead of leaking the previous block.
        if (extradataPtr != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(extradataPtr);
          extradataPtr = IntPtr.Zero;
          codecContext.extradata_size = 0;
          if (extradataGch.IsAllocated)
            extradataGch.Free();
        }
        // A null or empty value leaves extradataPtr at zero, so the context is written back with
        // no extradata.
        if (value != null && value.Length > 0)
        {
          codecContext.extradata_size = value.Length;
          // The bytes go into an HGlobal block owned by this instance; Dispose later assigns null
          // through this setter to release it.
          extradataPtr = Marshal.AllocHGlobal(codecContext.extradata_size);
          extradataGch = GCHandle.Alloc(extradataPtr);
          Marshal.Copy(value, 0, extradataPtr, codecContext.extradata_size);
        }
        codecContext.extradata = extradataPtr;
        // The whole managed struct is written back to the native context so the decoder sees the
        // new pointer and size; OpenCodec depends on this write happening before avcodec_open.
        Marshal.StructureToPtr(codecContext, codecContextPtr, true); // прихранивание его.
        // Marks that extradata was set from managed code, which makes Dispose clear it before the
        // context is freed.
        isCodecExtraDataForceSet = true;
      }
    }
    #endregion
    #endregion

    #region Events

    /// <summary>
    /// Occurs when [source size changed].
    /// </summary>
    public event EventHandler<VideoResolutionChangeEventArgs> SrcSizeChanged;

    /// <summary>
    /// Called when [source size changed].
    /// </summary>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    protected virtual void OnSrcSizeChanged(int width, int height)
    {
      // Copying the delegate to a local keeps the null check and the call on the same instance
      // even if a handler unsubscribes in between.
      var handler = SrcSizeChanged;
      if (handler != null)
        handler(this, new VideoResolutionChangeEventArgs(new VideoSource.VideoResolution(width, height)));
    }

    #endregion




    #region Pointers

    // указатель на декодер c его именем,
    // приходит как указатель на указатель
    /// <summary>
    /// The PTR codec
    /// </summary>
    protected IntPtr ptrCodec = IntPtr.Zero;



    /// <summary>
    /// The codec context PTR
    /// </summary>
    protected IntPtr codecContextPtr = IntPtr.Zero;
    /// <summary>
    /// The av frame PTR
    /// </summary>
    protected IntPtr avFramePtr = IntPtr.Zero;
    /// <summary>
    /// The decoded frame PTR
    /// </summary>
    protected IntPtr decodedFramePtr = IntPtr.Zero;

    /// <summary>
    /// The captured frame PTR
    /// </summary>
    protected IntPtr capturedFramePtr = IntPtr.Zero;

    /// <summary>
    /// The RGB buffer PTR
    /// </summary>
    protected IntPtr rgbBufferPtr = IntPtr.Zero;


    #endregion
    #region Types
    /// <summary>
    /// The codec type
    /// </summary>
    protected FFmpeg52.CodecID srcCodecId;
    /// <summary>
    /// The codec context
    /// </summary>
    protected FFmpeg52.AVCodecContext codecContext;
    #endregion
    #region booleans

    /// <summary>
    /// The is codec open
    /// </summary>
    protected bool isCodecOpen;
    /// <summary>
    /// The is disposed
    /// </summary>
    protected object isDisposed = false;

    /// <summary>
    /// The last time checking actual resolution
    /// </summary>
    protected DateTime lastTimeCheckingActualResolution = DateTime.MinValue;

    /// <summary>
    /// The is marshal decoded frame PTR
    /// </summary>
    protected bool isMarshalDecodedFramePtr;

    #endregion
    #region Misc
    /// <summary>
    /// The scale context PTR
    /// </summary>
    protected IntPtr scaleCtx_ptr = IntPtr.Zero;

    /// <summary>
    /// The RGB buffer PTR size.
    /// </summary>
    protected int rgbBufferPtrSize;
    #endregion

    #region Buffers Parameters
    /// <summary>
    /// The decoded frame linesize.
    /// </summary>
    protected int[] decodedFrameLinesize;
    /// <summary>
    /// The captured frame linesize.
    /// </summary>
    protected int[] capturedFrameLinesize;
    /// <summary>
    /// The resized frame linesize.
    /// </summary>
    protected int[] resizedFrameLinesize;
    #endregion
    #region Pixel format - стандарты хранения изображения (RGB, YUV)

    /// <summary>
    /// The destination pixel format
    /// </summary>
    protected FFmpeg52.PixelFormat dstPixelFormat = FFmpeg52.PixelFormat.PIX_FMT_NONE;
    #endregion
    #region Decoding Process

    /// <summary>
    /// The encoded frame maximum length.
    /// </summary>
    private int encodedFrameMaxLength = 0;
    /// <summary>
    /// The encoded frame PTR
    /// </summary>
    IntPtr encodedFramePtr = IntPtr.Zero;
    // указатель на сетку (пакет), в него кроме кадров нужно будет добавить параметр time_base
    /// <summary>
    /// The packet
    /// </summary>
    protected FFmpeg52.AVPacket packet; // пакет для декодирования (порция кадра)
    /// <summary>
    /// The packet type
    /// </summary>
    protected Type packetType = typeof(FFmpeg52.AVPacket);
    // это указатель на кадр сетки т.е. это фактически не массив
    // количество байт выделенных под кадр
    /// <summary>
    /// The packet PTR
    /// </summary>
    protected IntPtr packetPtr = IntPtr.Zero;
    #endregion

    #region Frames

    /// <summary>
    /// The captured frame.
    /// </summary>
    protected IntPtr[] capturedFrame;

    /// <summary>
    /// The intermediate pixel format.
    /// </summary>
    protected FFmpeg52.PixelFormat intermediatePixelFormat;
    #endregion
    #region Exceptions
    /// <summary>
    /// The last exception
    /// </summary>
    protected Exception lastException;
    /// <summary>
    /// Used together with lastException to throttle errors: an exception is rethrown only if its
    /// type differs from the last one or more than one minute has passed since the last one was
    /// recorded.
    /// </summary>
    protected DateTime lastExceptionTime = DateTime.MinValue; // кажд. раз в 60 сек.
    #endregion
    #region Displayed Area

    /// <summary>
    /// Size of the source region fed to the scaler; starts empty and is stored only after a scaler
    /// has been built successfully.
    /// </summary>
    private Size DisplayedAreaSize;
    /// <summary>
    /// Pixel offset of the displayed region. DecodeFrameToPtr shifts the decoded plane pointers by
    /// it before scaling, so (0,0) means the picture starts at its top-left corner.
    /// </summary>
    private Point DisplayedAreaLocation = new Point(0, 0);

    /// <summary>
    /// Counts decode attempts since the last codec flush; Reset skips flushing while it is zero.
    /// </summary>
    protected long betweenResetDecodedFrames;

    /// <summary>
    /// Display aspect that overlayResolution was computed for; OverlayResolution compares against
    /// it to decide whether to recompute.
    /// </summary>
    private float overlayDar;
    private VideoResolution overlayResolution;


    /// <summary>
    /// True after extradata was assigned through the CodecExtraData setter; Dispose then clears it
    /// before closing the codec.
    /// </summary>
    protected bool isCodecExtraDataForceSet;
    /// <summary>
    /// Handle allocated alongside extradataPtr and freed when the setter replaces the buffer.
    /// </summary>
    protected GCHandle extradataGch;
    protected IntPtr extradataPtr = IntPtr.Zero;
    #endregion

    #region Check switches
    /// <summary>
    /// Flipped to true by the first IntermediatePixelFormatCheck, so the comparison of the
    /// decoder's real output format and size runs once per decoder.
    /// </summary>
    protected bool isIntermediatePixelFormatChecked;
    /// <summary>
    /// False until the first key frame is checked. ResolutionCheck also runs while it stays false,
    /// so an H.264 key frame without a sequence parameter set leads to another attempt on the next
    /// key frame.
    /// </summary>
    protected bool isResolutionChecked;
    #endregion
    #region consturctors
    /// <summary>
    /// Initializes a new instance of the <see cref="VideoDecoder" /> class.
    /// </summary>
    public VideoDecoder()
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="VideoDecoder"/> class.
    /// </summary>
    /// <param name="srcCodecId">Codec of the source stream.</param>
    /// <param name="width">Encoded frame width.</param>
    /// <param name="height">Encoded frame height.</param>
    /// <param name="dstPixelFormat">Pixel format of destination frame,</param>
    /// <param name="extradata">Codec specific decoder configuration data.</param>
    /// <exception cref="VideoDecoderCreationException"></exception>
    public VideoDecoder(FFmpeg52.CodecID srcCodecId, int width, int height, FFmpeg52.PixelFormat dstPixelFormat, byte[] extradata = null)
    {
      // A destination format is required; it is rejected before any native memory is allocated, so
      // no cleanup is needed on this path.
      if (dstPixelFormat == FFmpeg52.PixelFormat.PIX_FMT_NONE)
        throw new UnrecognizedPixelFormatException(dstPixelFormat.ToString());
      this.srcCodecId = srcCodecId;
      this.dstPixelFormat = dstPixelFormat;
      Init(width, height, extradata);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VideoDecoder" /> class.
    /// Use default setting for dst format for compatibility with older code.
    /// (dst format is set depending on convertToRgb var)
    /// </summary>
    /// <param name="srcCodecId">Codec of the source stream.</param>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    /// <param name="convertToRgb">if set to <c>true</c> [convert to RGB] and otherwise to YUV420.</param>
    /// <exception cref="VideoDecoderCreationException"></exception>
    public VideoDecoder(FFmpeg52.CodecID srcCodecId, int width, int height, bool convertToRgb = false)
    {
      // Compatibility path: true selects 32-bit RGB output, false selects planar YUV 4:2:0.
      dstPixelFormat = convertToRgb
                         ? FFmpeg52.PixelFormat.PIX_FMT_RGB32
                         : FFmpeg52.PixelFormat.PIX_FMT_YUV420P;
      this.srcCodecId = srcCodecId;
      Init(width, height);
    }

    /// <summary>
    /// Shared constructor body. The order matters: the codec must be open before the source size is
    /// read, avFramePtr must exist before InitBuffers fills it, and the scaler needs the buffers in
    /// place.
    /// </summary>
    private void Init(int width, int height, byte[] extradata = null)
    {

      try
      {
        FFmpeg52.Init();

        // Throws on a missing codec id or a non-positive size, and wraps any other failure from
        // opening the decoder in CodecOpeningException.
        OpenCodec(width, height, extradata);

        // Source size is taken from the context after it was opened, so any adjustment
        // avcodec_open made wins over the constructor arguments.
        SrcWidth = codecContext.width;
        SrcHeight = codecContext.height;

        avFramePtr = FFmpeg52.avcodec_alloc_frame(); // указывает на кадр. результатТ: avFramePtr

        InitBuffers();

        // When the requested output format differs from the decoder's intermediate format, a
        // scaler is built right away at the size passed to the constructor.
        if (dstPixelFormat != intermediatePixelFormat)
          InitSwsScale(width, height, dstPixelFormat);

        // The packet lives in CoTaskMem and is released with FreeCoTaskMem in Dispose;
        // av_init_packet fills its defaults before the managed copy is taken.
        packetPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(packetType)); // указываетна сетку с установленными порциями кадров для декодирования
        FFmpeg52.av_init_packet(packetPtr); // дополнительный  парамет сетки --  time_base --  инициализация
        // Each decode call edits this managed copy and writes it back to packetPtr, so it must
        // start from the initialized native state.
        packet = (FFmpeg52.AVPacket)Marshal.PtrToStructure(packetPtr, packetType); // копируем инфо   (количество порций и т.д.)
      }
      catch (Exception ex)
      {
        // Releases whatever was allocated before the failure. A thread abort is not wrapped; the
        // runtime raises it again when the catch block ends.
        Dispose();
        if (!(ex is ThreadAbortException))
          throw new VideoDecoderCreationException(srcCodecId, new VideoResolution(width, height), ex);
      }
    }

    /// <summary>
    /// Initializes the buffers.
    /// </summary>
    protected void InitBuffers()
    {
      // Buffer size for the destination format at the codec's dimensions; for example, 32-bit RGB
      // at 640x480 needs 640 * 480 * 4 = 1,228,800 bytes.
      int capturedBufferSize = FFmpeg52.avpicture_get_size((int)dstPixelFormat, codecContext.width, codecContext.height);

      // Clearing the cache forces OverlayResolution to recompute against the new source size.
      overlayResolution = null;

      // Decoded linesizes are learned again from the next successful decode, because a size or
      // format change invalidates them.
      decodedFrameLinesize = null;
      // Scaled path: allocate capturedFramePtr and derive its strides. Unscaled path: make
      // decodedFramePtr a plain picture buffer that the decoded frame is filled into.
      if (dstPixelFormat != intermediatePixelFormat)
      {
        if (capturedFramePtr != IntPtr.Zero)
          Marshal.FreeHGlobal(capturedFramePtr);
        capturedFramePtr = Marshal.AllocHGlobal(capturedBufferSize); // область памяти под декодированный кадр. (keyframe)

        // вытащим captured frame stride - он должен быть один на все кадры
        // по хорошему его нужно кешировать, т.к. он НЕ меняется и каждый раз выдает новый PtrToStructure
        IntPtr strideFramePtr = FFmpeg52.avcodec_alloc_frame(); // временный кадр для вычисления stride
        // A throwaway frame is filled over capturedFramePtr only to read back the per-plane
        // linesizes that FFmpeg computes for the intermediate format.
        try
        {
          FFmpeg52.avpicture_fill(strideFramePtr, capturedFramePtr, (int)intermediatePixelFormat, SrcWidth, SrcHeight);
          FFmpeg52.AVPicture av_picture = (FFmpeg52.AVPicture)Marshal.PtrToStructure(strideFramePtr, typeof(FFmpeg52.AVPicture));
          capturedFrameLinesize = av_picture.linesize;
        }

        finally
        {
          // Failures while freeing the temporary frame are ignored, so they cannot mask the
          // linesizes already obtained or an exception from the try block.
          try
          {
            FFmpeg52.av_free(strideFramePtr);
          }
          catch { }
        }
      }
      else
      {
        if (decodedFramePtr != IntPtr.Zero)
          Marshal.FreeHGlobal(decodedFramePtr);
        // Allocated with HGlobal, so isMarshalDecodedFramePtr tells Dispose to free it with
        // FreeHGlobal rather than av_free.
        decodedFramePtr = Marshal.AllocHGlobal(capturedBufferSize); // декодированный кадр.
        isMarshalDecodedFramePtr = true;

        FFmpeg52.avpicture_fill(avFramePtr, decodedFramePtr, 0, SrcWidth, SrcHeight);
        FFmpeg52.AVPicture av_picture = (FFmpeg52.AVPicture)Marshal.PtrToStructure(avFramePtr, typeof(FFmpeg52.AVPicture));
        // In the unscaled path the destination stride reported by Dst_Stride comes from this fill
        // of avFramePtr.
        resizedFrameLinesize = av_picture.linesize;
      }
    }

    /// <summary>
    /// Opens the codec, 
    /// изменения (добавления в контекст определенных параметров) до открытия кодека и после открытия.
    /// </summary>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    /// <param name="extradata">Codec specific decoder configuration data.</param>
    protected void OpenCodec(int width, int height, byte[] extradata = null)
    {
      // A missing codec id or a width or height below 1 is rejected before any native call.
      if (srcCodecId == FFmpeg52.CodecID.CODEC_ID_NONE || width < 1 || height < 1)
        throw new InvalidDecoderParametersException(srcCodecId.ToString(), width.ToString() + "x" + height.ToString());
      ptrCodec = FFmpeg52.GetDecoder(srcCodecId); // SrcCodecId определить нужно, т.к. в коде выше мы выделяем память для контекста кодека и указатель, а в соот.с кодеком нужно инициализировать
      try
      {
        // параметры контекста кодека определим заранее, т.к. обращеня к структуре
        // происходит в нескольких местах.
        // конвертом (нужна ли) обратно в неуправляемый тип, т.к. она нам понадобиться вместе с
        // измененеиями, которые занесены в нее для записи в свободный(неуправляемый) указатель
        codecContextPtr = FFmpeg52.avcodec_alloc_context(); // выделение памяти под неуправляемый указатель
        // Managed copy of the freshly allocated context; the fields set below take effect only
        // once it is written back to codecContextPtr.
        codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));

        // установим следующие контекстные параметры внешне, для того чтобы мы их могли задействовать
        codecContext.width = width;
        codecContext.height = height;
        // The context is opened for planar YUV 4:2:0; the real output format is compared later in
        // IntermediatePixelFormatCheck.
        codecContext.pix_fmt = FFmpeg52.PixelFormat.PIX_FMT_YUV420P;
        codecContext.codec_id = srcCodecId;
        codecContext.codec_type = FFmpeg52.AVMediaType.AVMEDIA_TYPE_VIDEO;
        codecContext.coded_width = width;
        codecContext.coded_height = height;
        // The setter writes the context back itself and marks the extradata as forced, which
        // Dispose relies on.
        if (extradata != null)
          CodecExtraData = extradata;

        // пересохраняем его в буфер
        Marshal.StructureToPtr(codecContext, codecContextPtr, false);

        // Opening and closing codecs is serialized across decoders through the shared CodecLock;
        // if it is not obtained within CodecLockTimeout, the open fails with
        // OpenCodecTimeoutException.
        if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false)) // для создания (инициализации) одного кодека
        {
          try
          {
            int retval = FFmpeg52.avcodec_open(codecContextPtr, ptrCodec);

            // A negative return from avcodec_open is turned into CodecOpeningException carrying
            // that code.
            if (retval < 0)
              throw new CodecOpeningException(srcCodecId.ToString(), retval);
            isCodecOpen = true;
            // The context is re-read because opening the codec fills fields that later code reads
            // from the managed copy.
            codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));
          }
          catch
          {
            // Zeroing the pointer makes Dispose skip closing and freeing a context whose open
            // failed.
            codecContextPtr = IntPtr.Zero;
            throw;
          }
          finally
          {
            // The lock is released on both success and failure, so a failed open does not block
            // other decoders.
            FFmpeg52.CodecLock.Set();
          }
        }
        else
        {
          codecContextPtr = IntPtr.Zero;
          throw new OpenCodecTimeoutException(srcCodecId.ToString());
        }
      }
      catch (System.Threading.ThreadAbortException) { }
      catch (CodecOpeningException) { throw; }
      catch (Exception ex) { throw new CodecOpeningException(srcCodecId.ToString(), 0, ex); }
    }

    /// <summary>
    /// Rebuilds the scaler from the current source size, destination size and format; checkDisabled
    /// is true, so the "nothing changed" shortcut is bypassed after a resolution or format change.
    /// </summary>
    protected void InitSwsScale()
    {
      InitSwsScale(DisplayedAreaLocation, new Size(SrcWidth, SrcHeight), DstWidth, DstHeight, dstPixelFormat, true);
    }

    /// <summary>
    /// Convenience overload that keeps the current destination format.
    /// </summary>
    public void InitSwsScale(int width, int height)
    {
      InitSwsScale(width, height, dstPixelFormat);
    }

    /// <summary>
    /// Non-forced rebuild: returns early if format, size and displayed area are unchanged.
    /// </summary>
    public virtual void InitSwsScale(int dstWidth, int dstHeight, FFmpeg52.PixelFormat dstPixFormat)
    {
      InitSwsScale(dstWidth, dstHeight, dstPixFormat, false);
    }


    /// <summary>
    /// Uses the whole source frame as the displayed area at the current location.
    /// </summary>
    public virtual void InitSwsScale(int dstWidth, int dstHeight, FFmpeg52.PixelFormat dstPixFormat, bool checkDisabled = false)
    {
      InitSwsScale(DisplayedAreaLocation, new Size(SrcWidth, SrcHeight), dstWidth, dstHeight, dstPixFormat, checkDisabled);
    }

    /// <summary>
    /// Main scaler setup. It works under the dispose lock and always leaves the output buffer, its
    /// strides and the stored destination parameters consistent with the scaler it creates.
    /// </summary>
    public virtual void InitSwsScale(Point displayedAreaLocation, Size displayedAreaSize, int dstWidth, int dstHeight, FFmpeg52.PixelFormat dstPixFormat, bool checkDisabled = false)
    {
      try
      {
        lock (isDisposed)
        {
          if ((bool)isDisposed) return;
          // Because of operator precedence, a zero destination width or height returns silently
          // even when checkDisabled is true; otherwise it returns early only when every parameter
          // matches the current scaler.
          if (!checkDisabled && (dstPixelFormat == dstPixFormat && DstWidth == dstWidth && DstHeight == dstHeight
            && DisplayedAreaLocation == displayedAreaLocation && DisplayedAreaSize == displayedAreaSize) || (dstHeight == 0 || dstWidth == 0))
            return;
          // Negative sizes, or a current destination format of NONE, raise SwsScaleInitException
          // without touching any buffer.
          if (dstPixelFormat == FFmpeg52.PixelFormat.PIX_FMT_NONE || dstWidth <= 0 || dstHeight <= 0)
            throw new SwsScaleInitException(codecContext.pix_fmt.ToString(), new VideoResolution(SrcWidth, SrcHeight),
            dstPixelFormat.ToString(), new VideoResolution(dstWidth, dstHeight));
          this.dstPixelFormat = dstPixFormat;
          // попробуем инициализировать контекст преобразования картинки
          // инициализация означает, что пользователь может меняться конечный размер отображаемой картинки
          // для внутреннего декодирования размер выдерживается по входящему потоку
          if (scaleCtx_ptr != IntPtr.Zero) // освобождаем прежний контекст преобразования, если он уже был создан
            FFmpeg52.sws_freeContext(scaleCtx_ptr);

          // Room for two frames of the destination format; for 32-bit RGB at 640x480 that is 2 *
          // 1,228,800 = 2,457,600 bytes.
          int capturedBufferSize = FFmpeg52.avpicture_get_size((int)dstPixelFormat, dstWidth, dstHeight) * 2; // размер буфера декодированного кадра (памяти)

          // The output buffer is reallocated only when the required size changes, so repeated
          // rebuilds at one size reuse it.
          if (capturedBufferSize != rgbBufferPtrSize) // если размеры различные
          {
            if (rgbBufferPtr != IntPtr.Zero)
              Marshal.FreeHGlobal(rgbBufferPtr); // освобождаем
            rgbBufferPtr = Marshal.AllocHGlobal(capturedBufferSize); // выделяем необходимую
            rgbBufferPtrSize = capturedBufferSize; // запоминаем актуальный размер.
          }
          // When no buffer exists yet, decodedFramePtr becomes an AVFrame from
          // avcodec_alloc_frame, and Dispose frees it with av_free because
          // isMarshalDecodedFramePtr is still false.
          if (decodedFramePtr == IntPtr.Zero)
            decodedFramePtr = FFmpeg52.avcodec_alloc_frame();

          // Points the frame's planes into rgbBufferPtr. Since data[0] is the first field of the
          // picture, Marshal.ReadIntPtr(decodedFramePtr) later yields the start of the converted
          // image.
          FFmpeg52.avpicture_fill(decodedFramePtr, rgbBufferPtr, (int)dstPixelFormat, dstWidth, dstHeight);
          // The destination linesizes passed to sws_scale come from this fill, so they match the
          // buffer that was just bound.
          FFmpeg52.AVPicture av_picture = (FFmpeg52.AVPicture)Marshal.PtrToStructure(decodedFramePtr, typeof(FFmpeg52.AVPicture));
          // получаем стрижку окна. актуализированную (не только дисплея) после инициализации контекста преобразования картинки
          resizedFrameLinesize = av_picture.linesize;

          // The scaler maps the displayed area at the codec's pixel format onto the destination
          // size and format.
          scaleCtx_ptr = FFmpeg52.sws_getContext(displayedAreaSize.Width, displayedAreaSize.Height, (int)codecContext.pix_fmt, dstWidth, dstHeight,
            (int)dstPixelFormat, 1, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
          // The parameters are stored only after the scaler exists, so the early-return comparison
          // always describes a scaler that was built.
          DstWidth = dstWidth;
          DstHeight = dstHeight;
          DisplayedAreaSize = displayedAreaSize;
          DisplayedAreaLocation = displayedAreaLocation;

        }

      }
      catch (System.Threading.ThreadAbortException) { }
      catch (Exception ex)
      {
        throw new SwsScaleInitException(codecContext.pix_fmt.ToString(), new VideoResolution(SrcWidth, SrcHeight),
          dstPixelFormat.ToString(), new VideoResolution(dstWidth, dstHeight), ex);
      }
    }

    /// <summary>
    /// Resets the decoder.
    /// </summary>
    public virtual void Reset()
    {
      // Flushes decoder state only if something was decoded since the last reset, so back-to-back
      // calls cost nothing.
      lock (isDisposed)
      {
        if ((bool)isDisposed) return;
        if (betweenResetDecodedFrames == 0) return;
        if (codecContextPtr != IntPtr.Zero)
          FFmpeg52.avcodec_flush_buffers(codecContextPtr);
        betweenResetDecodedFrames = 0;
      }
    }
    /// <summary>
    /// Advanced decoding version.
    /// 
    /// 
    /// Decodes in frame and returns bitmap representation with stride of the scaled frame (SrcWidth * 4 when not scaled).
    /// </summary>
    /// <param name="encodedFramePtr">The input buffer with frame.</param>
    /// <param name="encodedFrameLength">Length of area in input buffer, that contains data,
    /// that required to decode (a frame).</param>
    /// <param name="isKey"></param>
    /// <returns>Bitmap.</returns>
    public Bitmap DecodeFrame(IntPtr encodedFramePtr, int encodedFrameLength, bool isKey)
    {
      // Wraps DecodeFrameToPtr. The Bitmap is constructed over the native output buffer rather
      // than a copy, so its pixels change with the next decode; any exception makes the method
      // return null.
      try
      {
        lock (isDisposed)
        {
          if ((bool)isDisposed) return null;
          int decodedFrameLength;
          IntPtr decodedFramePtr;
          decodedFramePtr = DecodeFrameToPtr(encodedFramePtr, encodedFrameLength, isKey, out decodedFrameLength);
          // With a scaler, the image has the destination size and Dst_Stride; the format is always
          // 32bpp RGB regardless of dstPixelFormat.
          if (decodedFramePtr != IntPtr.Zero && scaleCtx_ptr != IntPtr.Zero)
            return new Bitmap(DstWidth, DstHeight, Dst_Stride, System.Drawing.Imaging.PixelFormat.Format32bppRgb, decodedFramePtr);
          // Without a scaler, the source size is used with a stride of SrcWidth * 4, e.g. 2560
          // bytes for a 640-pixel-wide source.
          if (decodedFramePtr != IntPtr.Zero)
            return new Bitmap(SrcWidth, SrcHeight, SrcWidth * 4, System.Drawing.Imaging.PixelFormat.Format32bppRgb, decodedFramePtr);
        }
      }
      catch { }
      return null;
    }
    /// <summary>
    /// Decodes in frame and returns bitmap representation with stride of the scaled frame (SrcWidth * 4 when not scaled).
    /// </summary>
    /// <param name="encodedFrame">The encoded frame.</param>
    /// <param name="encodedFrameLength">Length of the encoded frame.</param>
    /// <param name="isKey"></param>
    /// <returns>Bitmap.</returns>
    public Bitmap DecodeFrame(Byte[] encodedFrame, int encodedFrameLength, bool isKey)
    {
      // The input is copied into a temporary unmanaged block; the returned Bitmap points at the
      // decoder's output buffer, not at this copy, so the copy is freed before returning.
      IntPtr ptrBuffer = Marshal.AllocHGlobal(encodedFrameLength);
      try
      {
        Marshal.Copy(encodedFrame, 0, ptrBuffer, encodedFrameLength);
        return DecodeFrame(ptrBuffer, encodedFrameLength, isKey);
      }
      finally
      {
        Marshal.FreeHGlobal(ptrBuffer);
      }
    }

    /// <summary>
    /// Decodes the frame.
    /// </summary>
    /// <param name="encodedFrames">The encoded frames.</param>
    /// <returns>Bitmap.</returns>
    [HandleProcessCorruptedStateExceptions]
    public Bitmap DecodeFrame(List<Byte[]> encodedFrames)
    {
      // Decodes a sequence of encoded pieces in one go and converts the last picture; every
      // failure ends in null because the outer catch takes whatever the inner handler throws.
      try
      {
        lock (isDisposed)
        {
          if ((bool)isDisposed)
            return null;

          // если пакет пустой - выходим
          // calc max frame length, then allocate only once to improve
          int maxEncodedFrameLength = 0;
          // One buffer sized to the largest piece is reused for every piece; an empty list or only
          // empty arrays give 0 and end the call with null.
          foreach (Byte[] frame in encodedFrames)
            maxEncodedFrameLength = Math.Max(maxEncodedFrameLength, frame.Length);

          if (maxEncodedFrameLength == 0)
            return null;

          IntPtr ptrFrame = Marshal.AllocHGlobal(maxEncodedFrameLength);
          try
          {
            int returned_length = 0;
            int got_picture_ptr = 0;
            // Pieces go to the decoder in list order; only the length and picture flag of the last
            // call decide whether a picture is converted.
            foreach (Byte[] encodedFrame in encodedFrames)
            {
              Marshal.Copy(encodedFrame, 0, ptrFrame, encodedFrame.Length);
              returned_length = FFmpeg52.avcodec_decode_video(codecContextPtr, avFramePtr, ref got_picture_ptr,
                                             ptrFrame, encodedFrame.Length);
            }
            // This path only produces output when a scaler exists.
            if (returned_length > 0 && got_picture_ptr > 0 && scaleCtx_ptr != IntPtr.Zero) // если получилось декодировать. получ. размер, который необходим на декодированный кадр
            {
              // The first successful decode supplies the input linesizes; if they all add up to
              // zero they stay unknown and no picture is returned this time.
              if (decodedFrameLinesize == null) // если размер буфера под декодированный кадр не определен -- программируем, определяем его.
              {
                // actualize captured linesizes, during the first decoding process,
                // all linesizes are set to zero.
                FFmpeg52.AVPicture av_picture = (FFmpeg52.AVPicture)Marshal.PtrToStructure(avFramePtr, typeof(FFmpeg52.AVPicture));
                decodedFrameLinesize = av_picture.linesize;
                // yet in this case, linesize might be underfined, lets check..
                int total_linesize = 0;
                for (int i = 0; i < decodedFrameLinesize.Length; i++)
                  total_linesize += decodedFrameLinesize[i];
                if (total_linesize == 0)
                  decodedFrameLinesize = null;
              }

              if (decodedFrameLinesize != null)
              {
                // Converts the full source height into the scaler's output buffer.
                FFmpeg52.sws_scale(scaleCtx_ptr, avFramePtr, decodedFrameLinesize, 0, SrcHeight, decodedFramePtr,
                                   resizedFrameLinesize);                                                                             // начинаем деконвертировать (отобразить) изображение.
                VideoResolution res = OverlayResolution;
                // If the display size differs from the source size, the image is resampled into a
                // new Bitmap that owns its own pixels; otherwise the returned Bitmap wraps the
                // native buffer directly.
                if (res.Width != SrcWidth || res.Height != SrcHeight)
                {
                  using (System.Drawing.Image img = new Bitmap(SrcWidth, SrcHeight, SrcWidth * 4, System.Drawing.Imaging.PixelFormat.Format32bppRgb, Marshal.ReadIntPtr(decodedFramePtr)))
                    return new Bitmap(img, res.Width, res.Height);
                }
                else
                  return new Bitmap(SrcWidth, SrcHeight, SrcWidth * 4, System.Drawing.Imaging.PixelFormat.Format32bppRgb, Marshal.ReadIntPtr(decodedFramePtr));
              }
            }
          }
          catch (ThreadAbortException) { }
          catch (Exception ex)
          {
            // Throttle: the same exception type is raised again at most once per minute; anything
            // thrown here ends in the outer catch, so the caller gets null either way.
            if ((lastException == null || lastException.GetType() != ex.GetType() || (DateTime.Now - lastExceptionTime).TotalMinutes > 1))
            {
              lastExceptionTime = DateTime.Now;
              lastException = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
              throw lastException;
            }
          }
          finally
          {
            // The piece buffer is freed and the reset counter advanced even when decoding fails.
            Marshal.FreeHGlobal(ptrFrame);
            betweenResetDecodedFrames++;
          }
        }
      }
      catch { }
      return null;
    }

    /// <summary>
    /// Decode one frame and returns ptr to vector of decoded data.
    /// </summary>
    /// <param name="encodedFrames">The encoded frames.</param>
    /// <param name="decodedFrameLength">Length of the decoded frame.</param>
    /// <returns>Ptr to decoded frame data.</returns>
    [HandleProcessCorruptedStateExceptions]
    public virtual IntPtr DecodeFrameToPtr(List<FrameData> encodedFrames, out int decodedFrameLength) // тут уже указатель на кадр
    {
      // Decodes a batch after flushing the codec: every piece but the last is decoded and its
      // picture discarded, and the last goes through the pointer overload without a resolution
      // check.
      decodedFrameLength = 0;
      if (encodedFrames.Count == 0)
        return IntPtr.Zero;
      int got_picture_ptr;
      lock (isDisposed)
      {
        if ((bool)isDisposed) return IntPtr.Zero;
        // Reset takes the same lock again (Monitor locks are re-entrant) and flushes only if
        // frames were decoded since the last reset.
        Reset();
        got_picture_ptr = 0;
        for (int i = 0; i < encodedFrames.Count; i++)
        {
          if (i < encodedFrames.Count - 1)
            try
            {
              // Here decodedFrameLength holds the number of bytes the decoder consumed, which is
              // overwritten by the final call.
              decodedFrameLength = FFmpeg52.avcodec_decode_video(codecContextPtr, avFramePtr,
                                     ref got_picture_ptr, encodedFrames[i].content_ptr,
                                     encodedFrames[i].content_length);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
              if ((lastException == null || lastException.GetType() != ex.GetType() || (DateTime.Now - lastExceptionTime).TotalMinutes > 1))
              {
                lastExceptionTime = DateTime.Now;
                lastException = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                throw lastException;
              }
            }
            finally
            {
              betweenResetDecodedFrames++;
            }
          else
            return DecodeFrameToPtr(encodedFrames[i].content_ptr, encodedFrames[i].content_length, false, out decodedFrameLength);
        }
      }
      return IntPtr.Zero;
    }

    /// <summary>
    /// Decodes the frame to PTR.
    /// </summary>
    /// <param name="encodedFramePtr">The encoded frame PTR.</param>
    /// <param name="encodedFrameLength">Length of the encoded frame.</param>
    /// <param name="isKey"></param>
    /// <param name="decodedFrameLength">Length of the decoded frame.</param>
    /// <returns>Pointer to decoded frame data.</returns>
    [HandleProcessCorruptedStateExceptions]
    public virtual IntPtr DecodeFrameToPtr(IntPtr encodedFramePtr, int encodedFrameLength, bool isKey, out int decodedFrameLength) // тут уже указатель на кадр
    {
      // Core decode path. It feeds one encoded frame through the native packet, shifts the planes
      // to the displayed area and either scales into rgbBufferPtr or returns the unscaled buffer;
      // failures are throttled and wrapped in VideoFrameDecodingException.
      decodedFrameLength = 0;
      // Quick check outside the lock so callers of a disposed decoder return without waiting; it
      // is repeated under the lock.
      if ((bool)isDisposed) return IntPtr.Zero;
      lock (isDisposed)
      {
        if ((bool)isDisposed) return IntPtr.Zero;
        if (encodedFramePtr != IntPtr.Zero) // указатель на начало кадра (декодир. или нет)
        {
          try
          {
            // Key frames may change the source size; ResolutionCheck can rebuild the buffers and
            // the scaler (and, for MJPEG, reopen the codec) before this frame is decoded.
            if (isKey)
              ResolutionCheck(encodedFramePtr, encodedFrameLength);
            packet.data = encodedFramePtr; // пересохраняем указатель на декодированный или нет кадр в пакет.
            packet.size = encodedFrameLength; // размер кадра

            // The edited managed packet must be written to packetPtr, because the decoder reads
            // only the native copy.
            Marshal.StructureToPtr(packet, packetPtr, true); // копируем инфо о пакете. (обратная процедура Marchal.ptrtostructure)

            int got_picture_ptr = 0;
            // The return value is the number of bytes consumed, not an image size; a zero
            // got_picture_ptr means no picture was completed.
            decodedFrameLength = FFmpeg52.avcodec_decode_video2(codecContextPtr, avFramePtr, ref got_picture_ptr, packetPtr); // получаем размер декодированного кадра, копируем в avframe. !!
            if (decodedFrameLength > 0 && got_picture_ptr > 0) // если получилось декодировать. получ. размер, который необходим на декодированный кадр
            {
              FFmpeg52.AVPicture av_picture = (FFmpeg52.AVPicture)Marshal.PtrToStructure(avFramePtr, typeof(FFmpeg52.AVPicture)); // заполняем структуру информацией о декодированном кадре
              // Moves plane pointers to the displayed area. Luma moves by Y rows and X bytes,
              // chroma by half of each (4:2:0). Example: location (64,32) with linesizes 1920 and
              // 960 adds 32*1920+64 = 61,504 to plane 0 and 16*960+32 = 15,392 to planes 1 and 2.
              av_picture.data[0] += DisplayedAreaLocation.Y * av_picture.linesize[0] +
                                  DisplayedAreaLocation.X;
              av_picture.data[1] += DisplayedAreaLocation.Y / 2 * av_picture.linesize[1] +
                                  DisplayedAreaLocation.X / 2;
              av_picture.data[2] += DisplayedAreaLocation.Y / 2 * av_picture.linesize[2] +
                                  DisplayedAreaLocation.X / 2;
              // The input linesizes are learned once from the first picture and reused by later
              // conversions until InitBuffers clears them.
              if (decodedFrameLinesize == null) // если размер буфера под декодированный кадр не определен -- программируем, определяем его.
              {
                // actualize captured linesizes, during the first decoding process,
                // all linesizes are set to zero.
                decodedFrameLinesize = av_picture.linesize;
                // yet in this case, linesize might be underfined, lets check..
                int total_linesize = 0;
                for (int i = 0; i < decodedFrameLinesize.Length; i++)
                  total_linesize += decodedFrameLinesize[i];
                if (total_linesize == 0)
                  decodedFrameLinesize = null;
              }
              // On the first decoded picture the decoder's real format and coded size are compared
              // with the assumed ones, which may rebuild the buffers and the scaler before
              // conversion.
              if (!isIntermediatePixelFormatChecked)
                IntermediatePixelFormatCheck();

              // Callers reading CapturedFrame get the shifted plane pointers and strides of this
              // picture.
              capturedFrame = av_picture.data; // память по захваченный оригинал кадра.
              capturedFrameLinesize = av_picture.linesize; // чиним стриды

              if (decodedFrameLinesize != null) // выходим из функции
              {
                try
                {

                  // если все распарили как надо (инициализация правильная), то все декодируем и исп. полученные данные для
                  // дальнейшего отображения
                  if (scaleCtx_ptr != IntPtr.Zero)
                  {
                    // The shifted pointers are written back into avFramePtr so that sws_scale
                    // reads from the displayed area.
                    Marshal.StructureToPtr(av_picture, avFramePtr, true); // обновили структуру "под" себя, сохраняя после корректирующих изменений (вернулись к структуре)
                    FFmpeg52.sws_scale(scaleCtx_ptr, avFramePtr, decodedFrameLinesize, 0, SrcHeight, decodedFramePtr,
                                     resizedFrameLinesize);                                                                             // начинаем деконвертировать (отобразить) изображение.
                    // Output length is stride times destination height; for 32-bit RGB at 1280x720
                    // that is 5120 * 720 = 3,686,400 bytes. The returned pointer is the first
                    // plane of the scaled output.
                    decodedFrameLength = resizedFrameLinesize[0] * DstHeight;
                    // скоректировали. всю информацию и сбросили в результирующий указатель.
                    return Marshal.ReadIntPtr(decodedFramePtr);                                       // указатель на декодированный кадр
                  }
                  // Without a scaler the caller gets decodedFramePtr itself, and
                  // decodedFrameLength keeps the consumed-bytes count from the decoder.
                  return decodedFramePtr;                                                             // декодированный кадр без отображения

                }
                catch (System.Threading.ThreadAbortException) { throw; }
                catch (Exception ex)
                {
                  // A conversion failure is reported with the full scaler geometry; it then passes
                  // through the outer catch, which wraps and throttles it.
                  ex = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                  // если был не смог декодировать кадр
                  throw new ColorSpaceConvertingException(codecContext.pix_fmt, dstPixelFormat, SrcWidth, SrcHeight,
                    DisplayedAreaLocation, DisplayedAreaSize, DstWidth, DstHeight, decodedFrameLinesize,
                    resizedFrameLinesize, ex);
                }                                               // получили данные для декодирования кадра.

              }
            }
          }
          catch (ThreadAbortException) { }
          catch (Exception ex)
          {
            // Access violations from native code are reported as FFmpegInternalException before
            // the same-type-per-minute throttle is applied.
            ex = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
            if ((lastException == null || lastException.GetType() != ex.GetType() || (DateTime.Now - lastExceptionTime).TotalMinutes > 1))
            {
              lastException = ex;
              lastExceptionTime = DateTime.Now;
              throw new VideoFrameDecodingException(encodedFrameLength, decodedFrameLength, lastException);
            }
            // если не смог декодировать кадр
          }
          finally
          {
            betweenResetDecodedFrames++;
          }
        }
      }
      // Zero is returned when there is no picture, the linesizes are still unknown, the input
      // pointer is null, or an exception was throttled.
      return IntPtr.Zero;
    }

    /// <summary>
    /// Decodes the frame to PTR.
    /// </summary>
    /// <param name="encodedFrame">The encoded frame.</param>
    /// <param name="encodedFrameLength">Length of the encoded frame.</param>
    /// <param name="decodedFrameLength">Length of the decoded frame.</param>
    /// <param name="isKey"></param>
    /// <returns>Pointer to decoded frame data.</returns>
    public IntPtr DecodeFrameToPtr(byte[] encodedFrame, int encodedFrameLength, bool isKey, out int decodedFrameLength)
    {
      // The reusable input buffer only grows: it is reallocated when a frame is longer than any
      // seen before, so later shorter frames need no allocation.
      lock (isDisposed)
      {
        if ((bool)isDisposed)
        {
          decodedFrameLength = 0;
          return IntPtr.Zero;
        }
        if (encodedFrameLength > encodedFrameMaxLength)
        {
          encodedFrameMaxLength = encodedFrameLength;
          if (encodedFramePtr != IntPtr.Zero)
            Marshal.FreeHGlobal(encodedFramePtr);
          // отдельный ptr под закодированный кадр
          encodedFramePtr = Marshal.AllocHGlobal(encodedFrameMaxLength);
        }
        Marshal.Copy(encodedFrame, 0, encodedFramePtr, encodedFrameLength);
        // Delegates while still holding the lock, so the buffer cannot be replaced by another
        // caller during decoding.
        return DecodeFrameToPtr(encodedFramePtr, encodedFrameLength, isKey, out decodedFrameLength);
      }
    }
    /// <summary>
    /// Decodes the frame to PTR.
    /// </summary>
    /// <param name="encodedFrame">The encoded frame.</param>
    /// <param name="encodedFrameLength">Length of the encoded frame.</param>
    /// <param name="data">Decoded frame data vector ptrs.</param>
    /// <param name="lineSize">Decoded frame linesize vector .</param>
    /// <param name="isKey"></param>
    /// <returns>Success/fail</returns>
    public bool DecodeFrameToPtr(byte[] encodedFrame, int encodedFrameLength, ref IntPtr[] data, ref int[] lineSize, bool isKey)
    {
      // Decodes into caller-supplied plane pointer and linesize arrays, reusing the same growing
      // input buffer as the overload above.
      lock (isDisposed)
      {
        if ((bool)isDisposed)
          return false;
        if (encodedFrameLength > encodedFrameMaxLength)
        {
          // The first growth reserves at least 320 * 240 * 2 = 153,600 bytes, so small frames do
          // not trigger repeated reallocations.
          encodedFrameMaxLength = Math.Max(encodedFrameLength, 320 * 240 * 2);
          if (encodedFramePtr != IntPtr.Zero)
            Marshal.FreeHGlobal(encodedFramePtr);
          // отдельный ptr под закодированный кадр
          encodedFramePtr = Marshal.AllocHGlobal(encodedFrameMaxLength); // выделеение памяти под кадр (для будущего декодирования)
        }
        Marshal.Copy(encodedFrame, 0, encodedFramePtr, encodedFrameLength); // копирование данных закодированного кадра
        return DecodeFrameToPtr(encodedFramePtr, encodedFrameLength, isKey, ref data, ref lineSize);        // декодирование одного фрейма
      }
    }
    /// <summary>
    /// Decodes the frame to PTR.
    /// </summary>
    /// <param name="encodedFramePtr">The encoded frame PTR.</param>
    /// <param name="encodedFrameLength">Length of the encoded frame.</param>
    /// <param name="isKey"></param>
    /// <param name="decodedFrameData">Decoded frame data vector ptrs.</param>
    /// <param name="decodedFrameLinesize">Decoded frame linesize vector .</param>
    /// <returns>Success/fail</returns>
    [HandleProcessCorruptedStateExceptions]
    public bool DecodeFrameToPtr(IntPtr encodedFramePtr, int encodedFrameLength, bool isKey,  ref IntPtr[] decodedFrameData, ref int[] decodedFrameLinesize) // тут уже указатель на кадр
    {
      // Only planar YUV 4:2:0 output is supported here; any other destination format returns false
      // before taking the lock.
      if (dstPixelFormat != FFmpeg52.PixelFormat.PIX_FMT_YUV420P)
        return false;
      int decodedFrame = 0;
      lock (isDisposed)
      {
        if ((bool)isDisposed) return false;
        try
        {
          if (isKey)
            ResolutionCheck(encodedFramePtr, encodedFrameLength);
          packet.data = encodedFramePtr;          // копируем в пакет порцию для декодирования
          packet.size = encodedFrameLength;       // фиксируем размер
          Marshal.StructureToPtr(packet, packetPtr, true);          // обратная процедура (заполняем структуру)

          int got_picture_ptr = 0;

          decodedFrame = FFmpeg52.avcodec_decode_video2(codecContextPtr, avFramePtr, ref got_picture_ptr, packetPtr);   // начинаем декодировать и получаем флаг окончания декодирования.

          // If a key frame was consumed without completing a picture, the same packet is decoded
          // once more to try to get it out.
          if (got_picture_ptr == 0 && decodedFrame > 0)
          {
            if (isKey)
            {
              decodedFrame = FFmpeg52.avcodec_decode_video2(codecContextPtr, avFramePtr, ref got_picture_ptr, packetPtr);
            }

          }
          if (decodedFrame > 0 && got_picture_ptr > 0)
          {

            if (!isIntermediatePixelFormatChecked)
              IntermediatePixelFormatCheck();

            FFmpeg52.AVPicture av_picture =
              (FFmpeg52.AVPicture)Marshal.PtrToStructure(avFramePtr, typeof(FFmpeg52.AVPicture));

            // Here decodedFrameLinesize is the parameter, not the field; the caller's data array
            // decides how many planes are copied, and the linesize array must be at least as long.
            for (int i = 0; i < decodedFrameData.Length; i++)
            {
              decodedFrameData[i] = av_picture.data[i];
              decodedFrameLinesize[i] = av_picture.linesize[i];
            }
            // The pointers refer to memory the decoder owns and are overwritten by the next decode
            // into avFramePtr.
            return true;
          }
        }
        catch (ThreadAbortException) { }
        catch (Exception ex)
        {
          ex = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
          // Same throttle as the other overloads: a repeated exception type within one minute is
          // swallowed and the method returns false.
          if ((lastException == null || lastException.GetType() != ex.GetType() || (DateTime.Now - lastExceptionTime).TotalMinutes > 1))
          {
            lastExceptionTime = DateTime.Now;
            lastException = ex;
            throw new VideoFrameDecodingException(encodedFrameLength, decodedFrame, lastException);
          }
        }
        finally
        {
          betweenResetDecodedFrames++;
        }
      }
      return false;
    }

    /// <summary>
    /// Reconciles the assumed intermediate format and size with what the decoder actually produced,
    /// rebuilding the buffers and the scaler if they differ.
    /// </summary>
    protected void IntermediatePixelFormatCheck()
    {

      // проверка соответствия формата декодированного кадра тому формату, который определен при создани видеодекодера.
      if (!isIntermediatePixelFormatChecked)
      {
        // if pixel format is non-standard
        // set it to standard, an then reset scale context
        codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));

        // Enum names are compared with every "J" removed, so a decoder format whose name differs
        // only by that letter counts as a match; a different coded width or height also triggers
        // the rebuild.
        if (codecContext.pix_fmt.ToString().Replace("J", "") != intermediatePixelFormat.ToString()
          || codecContext.coded_width != SrcWidth || codecContext.coded_height != SrcHeight)
        {

          // When no conversion was wanted (destination equal to intermediate), the destination
          // follows the decoder's format so the output stays unconverted.
          if (dstPixelFormat == intermediatePixelFormat)   // если выходной формат совпадал с промежуточным, берем формат контекста.
            dstPixelFormat = codecContext.pix_fmt;
          // хоть один из параметров не совпал, что значит что нам мало уменьшения размера, нужно его еще и реструктуризировать

          if (codecContext.coded_width != SrcWidth || codecContext.coded_height != SrcHeight)
          {
            SrcWidth = codecContext.coded_width;
            SrcHeight = codecContext.coded_height;
            // The event fires after the new size is stored but before the buffers are rebuilt.
            OnSrcSizeChanged(SrcWidth, SrcHeight);
          }
          intermediatePixelFormat = codecContext.pix_fmt;
          InitBuffers();
          // Buffers are rebuilt before the scaler because InitSwsScale reads the updated source
          // size.
          InitSwsScale();   // инициализация с учетом нового разрешения декодированного кадра
        }
        // Set even when nothing changed, so this comparison runs only once per decoder.
        isIntermediatePixelFormatChecked = true;
      }
    }
    /// <summary>
    /// Decides whether a key frame should be rechecked for size after the first check: never unless
    /// IsActualResolutionVariable is set; on every call when the interval is 0; otherwise at most
    /// once per interval, for example once per 500 ms with an interval of 500.
    /// </summary>
    protected bool IsCheckingActualResolution()
    {
      bool checkActualResolution = false;
      if (IsActualResolutionVariable)
      {
        if (IntervalCheckingActualResolution > 0)
        {
          double passedMilliSeconds = (DateTime.Now - lastTimeCheckingActualResolution).TotalMilliseconds;
          if (passedMilliSeconds > IntervalCheckingActualResolution)
          {
            checkActualResolution = true;
            // The timestamp moves only when a check is granted, so the interval is measured from
            // the last check rather than the last call.
            lastTimeCheckingActualResolution = DateTime.Now;
          }
        }
        else
          checkActualResolution = true;
      }
      return checkActualResolution;
    }
    private void ResolutionCheck(IntPtr encodedFramePtr, int encodedFrameLength)
    {
      // Runs on the first key frame and then whenever IsCheckingActualResolution allows a recheck.
      if (!isResolutionChecked || IsCheckingActualResolution())
      {
        switch (codecContext.codec_id)
        {
          case FFmpeg52.CodecID.CODEC_ID_MJPEG:
            JPEGResolutionCheck(encodedFramePtr, encodedFrameLength);
            break;
          case FFmpeg52.CodecID.CODEC_ID_H264:
            // GetH264SeqParameter returns null when the frame has no sequence parameter set;
            // H264ResolutionCheck then leaves isResolutionChecked false, so the next key frame
            // tries again.
            H264ResolutionCheck(GetH264SeqParameter(encodedFramePtr, encodedFrameLength));
            break;
          default:
            // Other codecs are marked checked without parsing anything.
            isResolutionChecked = true;
            break;
        }
      }
    }

    /// <summary>
    /// Computes the cropped picture size from a parsed sequence parameter set and rebuilds the
    /// buffers and the scaler when it differs from the current source size; the codec itself is not
    /// reopened.
    /// </summary>
    protected void H264ResolutionCheck(H264SeqParameter seq_parameter)
    {
      if (codecContext.codec_id == FFmpeg52.CodecID.CODEC_ID_H264 && seq_parameter != null)
      {
        // determine subsampling type as chroma 4:2:0 (record mode High 1080i)
        //http://forum.doom9.org/showthread.php?p=1653593#post1653593
        int SubWidthC = 2;
        int SubHeightC = 2;
        int CrX, CrY;
        // CrX and CrY are the crop units: 1 horizontally for monochrome, otherwise the chroma
        // subsampling factor, and vertically doubled when frames may be field-coded
        // (frame_mbs_only_flag 0).
        if (seq_parameter.chroma_format_idc == 0)
        {
          CrX = 1;
          CrY = (2 - seq_parameter.frame_mbs_only_flag);
        }
        else
        {
          CrX = SubWidthC;
          CrY = SubHeightC * (2 - seq_parameter.frame_mbs_only_flag);
        }

        // Example: pic_width_in_mbs_minus1 = 119 gives 120 * 16 = 1920 with no horizontal crop.
        int width = (int)(seq_parameter.pic_width_in_mbs_minus1 + 1) * 16 - CrX * ((int)seq_parameter.frame_crop_left_offset + (int)seq_parameter.frame_crop_right_offset);
        // Example: map units minus1 = 67 with frame_mbs_only_flag 1 gives 68 * 16 = 1088, and a
        // bottom crop of 4 with CrY = 2 leaves 1088 - 8 = 1080.
        int height =
          (2 - seq_parameter.frame_mbs_only_flag) * (int)(seq_parameter.pic_height_in_map_units_minus1 + 1) * 16 - CrY * ((int)seq_parameter.frame_crop_top_offset + (int)seq_parameter.frame_crop_bottom_offset);

        // Sizes below 1, or sizes for which FFmpeg reports no valid picture buffer, are ignored
        // and the frame is not marked as checked.
        if (width < 1 || height < 1 || FFmpeg52.avpicture_get_size((int)dstPixelFormat, width, height) <= 0)
          return;

        if (width != SrcWidth || height != SrcHeight)
        {
          SrcWidth = width;
          SrcHeight = height;

          // Listeners are told about the new size before the buffers and the scaler are rebuilt
          // for it.
          OnSrcSizeChanged(SrcWidth, SrcHeight);
          InitBuffers();
          InitSwsScale();
        }
        isResolutionChecked = true;
      }
    }

    protected void JPEGResolutionCheck(IntPtr framePtr, int frameLength)
    {
      // Only the first 1024 bytes are examined, so a frame-size marker placed later in the header
      // is not found.
      int length = Math.Min(frameLength, 1024);
      Byte[] buffer = new Byte[length];
      Marshal.Copy(framePtr, buffer, 0, length);
      JPEGResolutionCheck(buffer);
    }
    /// <summary>
    /// Walks JPEG marker segments looking for a start-of-frame marker and reopens the codec at the
    /// size it finds if that differs from the current one.
    /// </summary>
    protected void JPEGResolutionCheck(byte[] buffer)
    {
      if (buffer != null && buffer.Length >= 6)
      {
        int offset = 0;
        // Continues while the current byte is a 0xFF marker prefix and at least nine bytes remain
        // past the offset, which covers the longest read made for a start-of-frame marker.
        while (offset + 8 < buffer.Length && buffer[offset++] == 0xFF)
        {
          byte marker = buffer[offset++];
          // The start-of-image marker (0xD8) has no length field; every other marker is followed
          // by a big-endian length that counts its own two bytes, hence the skip of chunkLen - 2.
          int chunkLen = marker == 0xd8 ? 0 : (buffer[offset++] << 8 | buffer[offset++]);

          if (marker == 0xc0 || marker == 0xc1 || marker == 0xc2)    // pocess it
          {                                                           // Found: markers 0xC0 .. 0xC2 give the image size
            offset++;                                                 // Skip data precision
            // Height and width are big-endian 16-bit values; for example bytes 01 E0 give 480 and
            // 02 80 give 640.
            int height = buffer[offset++] << 8 | buffer[offset++];
            int width = buffer[offset++] << 8 | buffer[offset++];
            if (width == SrcWidth && height == SrcHeight)
            {
              // Nothing is rebuilt when the header matches the current size.
              break;
            }
            else
            {
              // A new size closes the current codec and opens it again at that size, without
              // extradata.
              if (CloseCodec())
                OpenCodec(width, height); // or another version with extradata
            }

            SrcWidth = width;
            SrcHeight = height;

            OnSrcSizeChanged(SrcWidth, SrcHeight);
            InitBuffers();
            InitSwsScale();
            break;
          }
          else if (chunkLen > 0)
            offset += chunkLen - 2;

        } // while (buffer[offset++] == 0xFF) 
      } // if (buffer != null && buffer.Length >= 6)
      // Marked as checked even when no size marker was found, so a non-matching header does not
      // cause a rescan on every key frame.
      isResolutionChecked = true;
    }

    public static H264SeqParameter GetH264SeqParameter(IntPtr framePtr, int frameLength)
    {
      // The whole frame is copied to a managed array so the parser can work on byte indices.
      byte[] buffer = new byte[frameLength];
      Marshal.Copy(framePtr, buffer, 0, frameLength);
      return GetH264SeqParameter(buffer);
    }
    /// <summary>
    /// Scans NAL start codes and parses the first unit of type 7 (sequence parameter set); null
    /// means the frame holds none.
    /// </summary>
    public static H264SeqParameter GetH264SeqParameter(byte[] frame)
    {
      int byteOffset = ToolsClass.Find(frame, BaseFrame.h264NextNalStartCode, 0, frame.Length);
      while (byteOffset > -1)
      {
        // определяем тип пакета (младшие 5 бит)
        int bitOffset = 1; // первый бит непоказателен для нас - forbidden_zero_bit
        // After skipping the forbidden bit, nal_ref_idc is read only to advance bitOffset to the
        // 5-bit unit type.
        byte nal_ref_idc = (byte)ToolsClass.ReadBits(frame, byteOffset + BaseFrame.h264NextNalStartCode.Length, ref bitOffset, 2);
        byte nal_unit_type = (byte)ToolsClass.ReadBits(frame, byteOffset + BaseFrame.h264NextNalStartCode.Length, ref bitOffset, 5);
        // Payload starts one byte after the start code, skipping the one-byte NAL header.
        int seqParamStartOffset = byteOffset + BaseFrame.h264NextNalStartCode.Length + 1;
        byteOffset = ToolsClass.Find(frame, BaseFrame.h264NextNalStartCode, byteOffset + 1, frame.Length - byteOffset);
        // Payload length runs up to the next start code, or to the end of the frame when none
        // follows, minus one.
        int seqParamLength = (byteOffset > 0 ? byteOffset : frame.Length) - seqParamStartOffset - 1; // или с определением конца массива как указателем или смещением на байтоффсет
        switch (nal_unit_type)
        {
          case 7:
            return Parse_H264_seq_parameter_set_rbsp(frame, seqParamStartOffset, seqParamLength); //nal_unit_type == 7 - тип пакета, кот.нам нужен
          default:
            break;
        }
      }
      return null;
    }


    /// <summary>
    /// Determines whether the frame contains sequence parameters.
    /// </summary>
    /// <param name="frame">The frame to check.</param>
    /// <returns>
    ///   <c>true</c> if [contains H264 sequence parameters] [the specified frame]; otherwise, <c>false</c>.
    /// </returns>
    public static bool ContainsH264SeqParameter(byte[] frame)
    {
      // Same start-code scan as GetH264SeqParameter, but it only reports whether any unit of type
      // 7 is present, without parsing it.
      int byteOffset = ToolsClass.Find(frame, BaseFrame.h264NextNalStartCode, 0, frame.Length);
      int bitOffset;
      int nal_unit_type;
      while (byteOffset > -1)
      {
        // определяем тип пакета (младшие 5 бит)
        bitOffset = 3; // три бита непоказательны для нас - forbidden_zero_bit и nal_ref_idc
        // bitOffset 3 skips the forbidden bit and the two nal_ref_idc bits, leaving the 5-bit
        // type.
        nal_unit_type = (int)ToolsClass.ReadBits(frame, byteOffset + BaseFrame.h264NextNalStartCode.Length, ref bitOffset, 5);
        switch (nal_unit_type)
        {
          case 7:
            return true;
          //nal_unit_type == 7 - тип пакета, кот.нам нужен
        }
        byteOffset = ToolsClass.Find(frame, BaseFrame.h264NextNalStartCode, byteOffset + 1, frame.Length);
      }
      return false;
    }

    /// <summary>
    /// Parses a sequence parameter set payload starting at byteOffset. The first three fixed bytes
    /// are bounds-checked against dataLength and give a partially filled result if the data runs
    /// out; later fields are read bit by bit.
    /// </summary>
    public static H264SeqParameter Parse_H264_seq_parameter_set_rbsp(Byte[] buffer, int byteOffset, int dataLength)        // смещение (относительное), длина offset & length
    {
      int maxEndByteOffset = byteOffset + dataLength - 1;
      H264SeqParameter seq_parameter = new H264SeqParameter();
      seq_parameter.profile_idc = buffer[byteOffset++];
      if (byteOffset > maxEndByteOffset)
        return seq_parameter;
      BitArray bits = new BitArray(new Byte[] { buffer[byteOffset++] });
      seq_parameter.constraint_set0_flag = (Byte)(bits[0] ? 1 : 0);
      seq_parameter.constraint_set1_flag = (Byte)(bits[1] ? 1 : 0);
      seq_parameter.constraint_set2_flag = (Byte)(bits[2] ? 1 : 0);
      seq_parameter.constraint_set3_flag = (Byte)(bits[3] ? 1 : 0);
      seq_parameter.constraint_set4_flag = (Byte)(bits[4] ? 1 : 0);
      seq_parameter.constraint_set5_flag = (Byte)(bits[5] ? 1 : 0);

      if (byteOffset > maxEndByteOffset)
        return seq_parameter;

      seq_parameter.level_idc = buffer[byteOffset++];
      if (byteOffset > maxEndByteOffset)
        return seq_parameter;

      // дальше декодирование переменной длины кодируемых значений и битов
      // значения в заголовке можно двинуть по битам, т.к. произошел переход к новым битам,
      // по умолчанию 0 - нам необходимо смещение только бит
      int bitOffset = 0;
      // From here byteOffset stays fixed and only bitOffset advances, so every field read depends
      // on all earlier reads having consumed exactly their bits.
      seq_parameter.seq_parameter_set_id = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);

      // Only the listed profile values carry the chroma format, bit depth and scaling matrix
      // fields; for other profiles these stay at their defaults.
      if (seq_parameter.profile_idc == 100 || seq_parameter.profile_idc == 110 ||
           seq_parameter.profile_idc == 122 || seq_parameter.profile_idc == 244 ||
           seq_parameter.profile_idc == 44 || seq_parameter.profile_idc == 83 ||
           seq_parameter.profile_idc == 86 || seq_parameter.profile_idc == 118 || seq_parameter.profile_idc == 128)
      {
        seq_parameter.chroma_format_idc = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
        // The separate colour plane flag is present only for chroma_format_idc 3.
        if (seq_parameter.chroma_format_idc == 3)
          seq_parameter.separate_colour_plane_flag =
            (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        seq_parameter.bit_depth_luma_minus8 = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
        seq_parameter.bit_depth_chroma_minus8 = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
        seq_parameter.qpprime_y_zero_transform_bypass_flag =
          (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        seq_parameter.seq_scaling_matrix_present_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        if (seq_parameter.seq_scaling_matrix_present_flag == 1)
        {
          seq_parameter.seq_scaling_list_present_flag = new Byte[8];
          for (int i = 0; i < 8; i++)
          {
            seq_parameter.seq_scaling_list_present_flag[i] = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
          }
        }
      }

      seq_parameter.log2_max_frame_num_minus4 = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
      seq_parameter.pic_order_cnt_type = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
      // Type 0 carries one extra field, type 1 carries a list of reference frame offsets, and any
      // other type carries nothing more.
      if (seq_parameter.pic_order_cnt_type == 0)
      {
        seq_parameter.log2_max_pic_order_cnt_lsb_minus4 = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
      }
      else if (seq_parameter.pic_order_cnt_type == 1)
      {
        seq_parameter.delta_pic_order_always_zero_flag =
          (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        seq_parameter.offset_for_non_ref_pic = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
        seq_parameter.offset_for_top_to_bottom_field = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
        seq_parameter.num_ref_frames_in_pic_order_cnt_cycle = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
        // H.264 limits num_ref_frames_in_pic_order_cnt_cycle to 0..255
        if (seq_parameter.num_ref_frames_in_pic_order_cnt_cycle < 0 || seq_parameter.num_ref_frames_in_pic_order_cnt_cycle > 255)
          return null;
        // A count outside 0..255 has already made the whole parse return null, so the array
        // allocation here is bounded.
        if (seq_parameter.num_ref_frames_in_pic_order_cnt_cycle > 0)
        {
          seq_parameter.offset_for_ref_frame = new double[(int)seq_parameter.num_ref_frames_in_pic_order_cnt_cycle];

          for (int i = 0; i < seq_parameter.num_ref_frames_in_pic_order_cnt_cycle; i++)
          {
            seq_parameter.offset_for_ref_frame[i] = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
          }
        }
      }
      // The fields read from here on include the macroblock dimensions, field flag and crop
      // offsets that H264ResolutionCheck uses to derive the picture size.
      seq_parameter.num_ref_frames = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
      seq_parameter.gaps_in_frame_num_value_allowed_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
      seq_parameter.pic_width_in_mbs_minus1 = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
      seq_parameter.pic_height_in_map_units_minus1 = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
      seq_parameter.frame_mbs_only_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
      // The adaptive frame/field flag is present only when frames may be field-coded.
      if (seq_parameter.frame_mbs_only_flag == 0)
      {
        seq_parameter.mb_adaptive_frame_field_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
      }

      seq_parameter.direct_8x8_inference_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
      seq_parameter.frame_cropping_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
      // Crop offsets are present only when the cropping flag is set; otherwise they keep their
      // defaults and no crop is applied.
      if (seq_parameter.frame_cropping_flag == 1)
      {
        seq_parameter.frame_crop_left_offset = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
        seq_parameter.frame_crop_right_offset = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
        seq_parameter.frame_crop_top_offset = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
        seq_parameter.frame_crop_bottom_offset = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
      }

      seq_parameter.vui_parameters_present_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);

      // Optional VUI block; it is parsed into a separate object attached to the result.
      if (seq_parameter.vui_parameters_present_flag == 1)
      {
        H264VuiParameters vuiParameters = new H264VuiParameters();
        seq_parameter.vui_parameters = vuiParameters;

        vuiParameters.aspect_ratio_info_present_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);

        if (vuiParameters.aspect_ratio_info_present_flag == 1)
        {
          vuiParameters.aspect_ratio_idc = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 8);
          // aspect_ratio_idc 255 (Extended_SAR) is the only value followed by an explicit 16-bit
          // sample aspect width and height.
          if (vuiParameters.aspect_ratio_idc == 255)
          {
            vuiParameters.sar_width = (Int16)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 16);
            vuiParameters.sar_height = (Int16)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 16);
          }
        }

        vuiParameters.overscan_info_present_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        if (vuiParameters.overscan_info_present_flag == 1)
        {
          vuiParameters.overscan_appropriate_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        }

        vuiParameters.video_signal_type_present_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        if (vuiParameters.video_signal_type_present_flag == 1)
        {
          vuiParameters.video_format = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 3);
          vuiParameters.video_full_range_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
          vuiParameters.colour_description_present_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
          if (vuiParameters.colour_description_present_flag == 1)
          {
            vuiParameters.colour_primaries = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 8);
            vuiParameters.transfer_characteristics = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 8);
            vuiParameters.matrix_coefficients = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 8);
          }
        }

        vuiParameters.chroma_loc_info_present_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        if (vuiParameters.chroma_loc_info_present_flag == 1)
        {
          vuiParameters.chroma_sample_loc_type_top_field = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
          vuiParameters.chroma_sample_loc_type_bottom_field = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
        }

        vuiParameters.timing_info_present_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);

        if (vuiParameters.timing_info_present_flag == 1)
        {
          // Timing fields are 32-bit reads and are only present when the timing flag is set.
          vuiParameters.num_units_in_tick = (Int32)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 32);
          vuiParameters.time_scale = (Int32)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 32);
          vuiParameters.fixed_frame_rate_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        }

        vuiParameters.nal_hrd_parameters_present_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        if (vuiParameters.nal_hrd_parameters_present_flag == 1)
        {
          vuiParameters.hrd_parameters_nal = new H264HrdParameters();
          Read_H264_hrd_parameters(vuiParameters.hrd_parameters_nal, buffer, byteOffset, ref bitOffset);
        }

        vuiParameters.vcl_hrd_parameters_present_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        if (vuiParameters.vcl_hrd_parameters_present_flag == 1)
        {
          vuiParameters.hrd_parameters_vcl = new H264HrdParameters();
          Read_H264_hrd_parameters(vuiParameters.hrd_parameters_vcl, buffer, byteOffset, ref bitOffset);
        }

        // low_delay_hrd_flag exists only when at least one of the two HRD blocks was present.
        if (vuiParameters.nal_hrd_parameters_present_flag == 1 || vuiParameters.vcl_hrd_parameters_present_flag == 1)
        {
          vuiParameters.low_delay_hrd_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        }

        vuiParameters.pic_struct_present_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        vuiParameters.bitstream_restriction_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        if (vuiParameters.bitstream_restriction_flag == 1)
        {
          vuiParameters.motion_vectors_over_pic_boundaries_flag = (Byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
          vuiParameters.max_bytes_per_pic_denom = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
          vuiParameters.max_bits_per_mb_denom = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
          vuiParameters.log2_max_mv_length_horizontal = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
          vuiParameters.log2_max_mv_length_vertical = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
          vuiParameters.num_reorder_frames = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
          vuiParameters.max_dec_frame_buffering = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
        }
      }
      // The VUI block may be partly filled if the buffer ends early; nothing here checks the bit
      // position against the payload length.
      return seq_parameter;
    }
    /// <summary>
    /// Reads an HRD parameter block from the current bit position and advances the shared
    /// bitOffset; it stops early when the read position passes the end of the buffer.
    /// </summary>
    private static void Read_H264_hrd_parameters(H264HrdParameters hrdParameters, Byte[] buffer, int byteOffset, ref int bitOffset)
    {
      hrdParameters.cpb_cnt_minus1 = (int)ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
      // H.264 limits cpb_cnt_minus1 to 0..31
      if (hrdParameters.cpb_cnt_minus1 < 0 || hrdParameters.cpb_cnt_minus1 > 31)
      {
        // A count outside 0..31 is reset to 0 and nothing further is read, leaving the remaining
        // fields at their defaults.
        hrdParameters.cpb_cnt_minus1 = 0;
        return;
      }
      hrdParameters.bit_rate_scale = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 4);
      hrdParameters.cpb_size_scale = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 4);

      // The per-schedule arrays are allocated with cpb_cnt_minus1 entries, so a value of 0
      // allocates nothing.
      if (hrdParameters.cpb_cnt_minus1 > 0)
      {
        hrdParameters.bit_rate_value_minus1 = new double[hrdParameters.cpb_cnt_minus1];
        hrdParameters.cpb_size_value_minus1 = new double[hrdParameters.cpb_cnt_minus1];
        hrdParameters.cbr_flag = new double[hrdParameters.cpb_cnt_minus1];

        for (int schedSelIdx = 0; schedSelIdx < hrdParameters.cpb_cnt_minus1; schedSelIdx++)
        {
          hrdParameters.bit_rate_value_minus1[schedSelIdx] = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
          hrdParameters.cpb_size_value_minus1[schedSelIdx] = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
          hrdParameters.cbr_flag[schedSelIdx] = ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
          // Stops when the current byte position passes the last byte; for example byteOffset 10
          // with bitOffset 70 is byte 18, past the end of an 18-byte buffer.
          if (byteOffset + bitOffset / 8 > buffer.Length - 1)
            return;
        }

      }
      hrdParameters.initial_cpb_removal_delay_length_minus1 = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 5);
      if (byteOffset + bitOffset / 8 > buffer.Length - 1)
        return;
      hrdParameters.cpb_removal_delay_length_minus1 = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 5);
      if (byteOffset + bitOffset / 8 > buffer.Length - 1)
        return;
      hrdParameters.dpb_output_delay_length_minus1 = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 5);
      if (byteOffset + bitOffset / 8 > buffer.Length - 1)
        return;
      hrdParameters.time_offset_length = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 5);
    }

    /// <summary>
    /// Scans MPEG-4 start codes: codes in the video object layer range are parsed into one shared
    /// layer object, and the plane start code into one shared plane object. Each Parse call also
    /// receives the parameter object itself.
    /// </summary>
    public static MPEG4StreamParameter GetMPEG4StreamParameters(byte[] frame)
    {
      MPEG4StreamParameter stream_parameter = new MPEG4StreamParameter();
      int byteOffset = ToolsClass.Find(frame, BaseFrame.mpeg4_start_code, 0, frame.Length);
      while (byteOffset > -1)
      {
        byte start_code = frame[byteOffset + BaseFrame.mpeg4_start_code.Length];

        if (start_code >= BaseFrame.mpeg4_video_object_layer_start_code_low_bound
             && start_code <= BaseFrame.mpeg4_video_object_layer_start_code_high_bound)
        {
          // The layer and plane objects are created on first sight and reused, so later start
          // codes of the same kind parse into the same instance.
          if (stream_parameter.videoObjectLayer == null)
            stream_parameter.videoObjectLayer = new MPEG4VideoObjectLayer();
          stream_parameter.videoObjectLayer.Parse(frame, byteOffset + BaseFrame.mpeg4_vop_start_code.Length,
                                                  stream_parameter);
        }
        else if (start_code == BaseFrame.mpeg4_vop_start_code[3])
        {
          if (stream_parameter.videoObjectPlane == null)
            stream_parameter.videoObjectPlane = new MPEG4VideoObjectPlane();
          stream_parameter.videoObjectPlane.Parse(frame, byteOffset + BaseFrame.mpeg4_vop_start_code.Length,
                                                  stream_parameter);
        }
        byteOffset = ToolsClass.Find(frame, BaseFrame.mpeg4_start_code, byteOffset + 1, frame.Length - byteOffset);
      }
      return stream_parameter;
    }

    /// <summary>
    /// Releases the codec's coded frame (except for FLV1) and closes the codec under CodecLock; the
    /// result is true when the codec is closed or was never open.
    /// </summary>
    protected bool CloseCodec()
    {
      // с 53 лихорадит
      if (codecContext.codec_id != FFmpeg52.CodecID.CODEC_ID_FLV1)
      {
        // The context is re-read so coded_frame reflects the native state before it is freed.
        codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));
        if (codecContext.coded_frame != IntPtr.Zero)
          FFmpeg52.av_freep(codecContext.coded_frame);
      }
      if (isCodecOpen)
      {
        int ret = 0;
        // Closing shares the lock used for opening, so opens and closes never overlap across
        // decoders; a timeout throws CloseCodecTimeoutException.
        if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false)) // критикалл секшн при создании и освобождении декодера и после.
        {
          try
          {
            ret = FFmpeg52.avcodec_close(codecContextPtr);
          }
          finally
          {
            FFmpeg52.CodecLock.Set();
            // The exception is raised after the lock is released, and isCodecOpen stays true when
            // avcodec_close reported an error.
            if (ret != 0)
              throw new CloseCodecException(codecContext.codec_id, ret);
            isCodecOpen = false;
          }
        }
        else
          throw new CloseCodecTimeoutException(codecContext.codec_id.ToString());

      }
      return !isCodecOpen;
    }
    
    /// <summary>
    /// Releases all resources used by the 
    /// <see cref="VideoDecoder" />
    /// .
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    public virtual void Dispose()
    {
      // Releases native resources in dependency order: scaler, codec context, then buffers and
      // frames. Each release that fails is published through ExceptionManager instead of being
      // thrown, and its pointer is zeroed either way.
      if ((bool)isDisposed) return;
      lock (isDisposed)
      {
        if ((bool)isDisposed) return;
        // Set before anything is released, so decode calls waiting on the lock find the decoder
        // disposed and return without touching freed memory.
        isDisposed = true;
        // объект scaleCtx_ptr создается на основе codecContextPtr[информации от кодека], и объект avframePtr
        if (scaleCtx_ptr != IntPtr.Zero)
        {
          try
          {
            // The scaler goes first because it was built from the codec's pixel format and reads
            // the frame buffers.
            FFmpeg52.sws_freeContext(scaleCtx_ptr);
          }
          catch (Exception e)
          {
            Exception ex = e is AccessViolationException ? new FFmpegInternalException("AccessViolationException", e.Message) : e;
            ExceptionManager.Publish(new VideoDecoderDisposeException("scaleCtx_ptr", ex));
          }
          finally
          {
            scaleCtx_ptr = IntPtr.Zero;
          }
        }
        if (codecContextPtr != IntPtr.Zero)
        {
          try
          {
            //вернем экстраданные в истоки (если была переустановка)
            codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));
            // Extradata set from managed code is cleared through the setter, which frees its
            // HGlobal block and writes a null pointer into the native context before the codec is
            // closed.
            if ((CodecExtraData != null && isCodecExtraDataForceSet))
              CodecExtraData = null;

            FFmpeg52.avcodec_flush_buffers(codecContextPtr);
            try
            {
              CloseCodec();
            }
            finally
            {
              // The context is freed even if closing the codec throws.
              FFmpeg52.av_free(codecContextPtr);
            }
          }
          catch (Exception e)
          {
            Exception ex = e is AccessViolationException ? new FFmpegInternalException("AccessViolationException", e.Message) : e;
            ExceptionManager.Publish(new VideoDecoderDisposeException("codecContextPtr", ex));
          }
          finally
          {
            codecContextPtr = IntPtr.Zero;
          }

        }

        if (capturedFramePtr != IntPtr.Zero)
        {
          try
          {
            Marshal.FreeHGlobal(capturedFramePtr);
          }
          catch (Exception e)
          {
            Exception ex = e is AccessViolationException ? new FFmpegInternalException("AccessViolationException", e.Message) : e;
            ExceptionManager.Publish(new VideoDecoderDisposeException("capturedFramePtr", ex));
          }
          finally
          {
            capturedFramePtr = IntPtr.Zero;
          }
        }

        if (rgbBufferPtr != IntPtr.Zero)
        {
          try
          {
            Marshal.FreeHGlobal(rgbBufferPtr);
          }
          catch (Exception e)
          {
            Exception ex = e is AccessViolationException ? new FFmpegInternalException("AccessViolationException", e.Message) : e;
            ExceptionManager.Publish(new VideoDecoderDisposeException("rgbBufferPtr", ex));
          }
          finally
          {
            rgbBufferPtr = IntPtr.Zero;
          }
        }

        if (avFramePtr != IntPtr.Zero)
        {
          try
          {
            FFmpeg52.av_free(avFramePtr);
          }
          catch (Exception e)
          {
            Exception ex = e is AccessViolationException ? new FFmpegInternalException("AccessViolationException", e.Message) : e;
            ExceptionManager.Publish(new VideoDecoderDisposeException("avFramePtr", ex));
          }
          finally
          {
            avFramePtr = IntPtr.Zero;
          }

        }

        if (decodedFramePtr != IntPtr.Zero)
        {
          try
          {
            // The free call must match how decodedFramePtr was created: HGlobal when InitBuffers
            // made it, av_free when InitSwsScale allocated it as a frame.
            if (isMarshalDecodedFramePtr) Marshal.FreeHGlobal(decodedFramePtr);
            else FFmpeg52.av_free(decodedFramePtr);
          }
          catch (Exception e)
          {
            Exception ex = e is AccessViolationException ? new FFmpegInternalException("AccessViolationException", e.Message) : e;
            ExceptionManager.Publish(new VideoDecoderDisposeException("decodedFramePtr", ex));
          }
          finally
          {
            decodedFramePtr = IntPtr.Zero;
          }
        }

        if (encodedFramePtr != IntPtr.Zero)
        {
          try
          {
            Marshal.FreeHGlobal(encodedFramePtr);
          }
          catch (Exception e)
          {
            Exception ex = e is AccessViolationException ? new FFmpegInternalException("AccessViolationException", e.Message) : e;
            ExceptionManager.Publish(new VideoDecoderDisposeException("encodedFramePtr", ex));
          }
          finally
          {
            encodedFramePtr = IntPtr.Zero;
          }

        }

        if (packetPtr != IntPtr.Zero)
        {
          try
          {
            // The packet was allocated with AllocCoTaskMem in Init, so it must be freed with
            // FreeCoTaskMem.
            Marshal.FreeCoTaskMem(packetPtr);
          }
          catch (Exception e)
          {
            Exception ex = e is AccessViolationException ? new FFmpegInternalException("AccessViolationException", e.Message) : e;
            ExceptionManager.Publish(new VideoDecoderDisposeException("packetPtr", ex));
          }
          finally
          {
            packetPtr = IntPtr.Zero;
          }

        }
      }
    }

    #endregion
  }
}
