using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Peldatro;
using VideoSource;

namespace Peldatro.FFmpegWrapper
{
	/// <summary>
	/// Класс описывает декодер видео FFmpeg для версии библиотеки 56
	/// </summary>
	public class VideoDecoder56:IVideoDecoder, IDisposable
	{
		#region external
		/// <summary>
		/// Счетчик созданных экземпляров декодеров
		/// </summary>
		public static long createdVideoDecoderCounter = 0;
		/// <summary>
		/// Счетчик экземпляров декодеров выведенных из активного использования
		/// </summary>
		public static long disposedVideoDecoderCounter = 0;
		/// <summary>
		/// Интерфейс к кодеку, используемому для декодирования
		/// </summary>
		protected IntPtr ptrCodec = IntPtr.Zero;
		/// <summary>
		/// Интерфейс к текущим настройкам используемого кодека
		/// </summary>
		protected IntPtr codecContextPtr = IntPtr.Zero;
		/// <summary>
		/// Интерфейс к AvFrame блоку
		/// </summary>
		protected IntPtr avFramePtr = IntPtr.Zero;
		/// <summary>
		/// Kодек используемый для декодирования
		/// </summary>
		protected FFmpeg56.AVCodecID srcCodecId;
		/// <summary>
		/// Текущие настройки кодека
		/// </summary>
		protected FFmpeg56.AVCodecContext codecContext;
		/// <summary>
		/// Переменная хранит состояния кодека (закрыт/открыт)
		/// </summary>
		protected bool isCodecOpen;
		/// <summary>
		/// True when decodedFramePtr was allocated with AllocHGlobal, false when it came from the
		/// native allocator.
		/// </summary>
		protected bool isMarshalDecodedFramePtr;

		/// <summary>
		/// Указатель на буфер, куда помещается декодированный компонент фрейма после декодирования функцией avpicture_fill
		/// </summary>
		protected IntPtr decodedFramePtr = IntPtr.Zero;
		/// <summary>
		/// Указатель на буфер, куда помещается получает компонент фрейма после декодирования функцией avpicture_fill
		/// </summary>
		protected IntPtr capturedFramePtr = IntPtr.Zero;
		/// <summary>
		/// Указатель на буфер, куда помещается rgb-компонент фрейма после преобразования из декодированного компонента, задавая цветовое пространство и размер
		/// </summary>
		protected IntPtr rgbBufferPtr = IntPtr.Zero;
		/// <summary>
		/// Размер буфера rgbBufferPtr
		/// </summary>
		protected int rgbBufferPtrSize;
		/// <summary>
		/// Признак освобождения декодера, также служит объектом синхронизации
		/// </summary>
		protected object isDisposed = false;
		/// <summary>
		/// Контекст преобразования изображения (размер и цветовое пространство)
		/// </summary>
		protected IntPtr scaleCtx_ptr = IntPtr.Zero;
		/// <summary>
		/// Ширина декодированного компонента фрейма исходного потока
		/// </summary>
		protected int[] decodedFrameLinesize;
		/// <summary>
		/// Ширина компонента фрейма после декоирования avpicture_fill
		/// </summary>
		protected int[] capturedFrameLinesize;
		/// <summary>
		/// Ширина компонента фрейма после декодирования и трансформации преобразованием из одного цветового пространства в другое
		/// </summary>
		protected int[] resizedFrameLinesize;
		/// <summary>
		/// Выделяется с запасом под максимальную длину кадра. В случае превышения длины кадра, значение переопределяется.
		/// </summary>
		int encodedFrameMaxLength = 0;
		/// <summary>
		/// Интерфейс к закодированному компоненту фрейма
		/// </summary>
		IntPtr encodedFramePtr = IntPtr.Zero;
		/// <summary>
		/// Интерфейс к пакету, применяемуму для декодированию из закодированного компонента фрейма
		/// </summary>
		protected System.Type packetType = typeof(FFmpeg56.AVPacket);
		/// <summary>
		/// Пакет, применяемый для декодированию из закодированного компонента фрейма
		/// </summary>
		protected FFmpeg56.AVPacket packet;
		/// <summary>
		/// Указатель на пакет с закодированным входным изображением
		/// </summary>
		protected IntPtr packetPtr = IntPtr.Zero;
		/// <summary>
		/// Указатели на компоненты декодированного изображения
		/// </summary>
		protected IntPtr[] capturedFrame;

		/// <summary>
		/// Запрошенный формат изображения на выходе декодера
		/// Попытка переписать формат через DstPixelFormat = FFmpeg52.PixelFormat.PIX_FMT_UYVY422; - к ошибкам не ведет
		/// Пока только задается в конструкторе, как извне переданный параметр
		/// </summary>
		protected FFmpeg56.AVPixelFormat dstPixelFormat = FFmpeg56.AVPixelFormat.AV_PIX_FMT_NONE;
		/// <summary>
		/// Формат изображения ffmpeg56 на выходе декодера после выполнения функции avcodec_decode_video декодера
		/// </summary>
		protected FFmpeg56.AVPixelFormat intermediatePixelFormat;
		/// <summary>
		/// Последнее исключение
		/// </summary>
		protected Exception lastException = null;
		/// <summary>
		/// Время последнего исключения
		/// </summary>
		protected DateTime lastExceptionTime = DateTime.MinValue;
		/// <summary>
		/// Size of the source region fed to the scaler. It stays empty until InitSwsScale stores
		/// one.
		/// </summary>
		private System.Drawing.Size DisplayedAreaSize;
		/// <summary>
		/// Top-left of the source region. Decoded plane pointers are shifted by it before scaling.
		/// </summary>
		private System.Drawing.Point DisplayedAreaLocation = new System.Drawing.Point(0, 0);
		/// <summary>
		/// Количество закодированных компонент фрейма, декодированием которых был сброшен декодер
		/// </summary>
		protected long betweenResetDecodedFrames = 0;
		/// <summary>
		/// Object description: get stride of decoded frame
		/// </summary>

		public virtual int Dst_Stride
		{
			// Stride of the first output plane. Zero before any output buffer is prepared.
			get { return resizedFrameLinesize == null ? 0 : resizedFrameLinesize[0]; }
		}
		/// <summary>
		/// Object description: get pointer to Captured Frame Data
		/// </summary>
		public IntPtr[] CapturedFrame { get { return capturedFrame; } }
		/// <summary>
		/// Object description: get stride of captured frame
		/// </summary>
		public int[] Captured_Stride
		{
			get { return capturedFrameLinesize; }
		}
		/// <summary>
		/// Формат изображения ffmpeg56 на выходе декодера после выполнения функции avcodec_decode_video декодера
		/// </summary>
		public FFmpeg56.AVPixelFormat CapturedPixelFormat { get { return intermediatePixelFormat; } }
		/// <summary>
		/// Формат изображения ffmpeg56 на выходе декодера после выполнения функции avcodec_decode_video декодера
		/// </summary>
		FFmpeg52.PixelFormat IVideoDecoder.CapturedPixelFormat { get { return intermediatePixelFormat.ToFFmpeg52PixelFormat(); } }
		/// <summary>
		/// Запрошенный формат изображения на выходе декодера
		/// Попытка переписать формат через DstPixelFormat = FFmpeg52.PixelFormat.PIX_FMT_UYVY422; - к ошибкам не ведет
		/// Пока только задается в конструкторе, как извне переданный параметр
		/// </summary>
		public FFmpeg56.AVPixelFormat DstPixelFormat { get { return dstPixelFormat; } }
		/// <summary>
		/// Запрошенный формат изображения на выходе декодера
		/// Попытка переписать формат через DstPixelFormat = FFmpeg52.PixelFormat.PIX_FMT_UYVY422; - к ошибкам не ведет
		/// Пока только задается в конструкторе, как извне переданный параметр
		/// </summary>
		FFmpeg52.PixelFormat IVideoDecoder.DstPixelFormat { get { return dstPixelFormat.ToFFmpeg52PixelFormat(); } }
		/// <summary>
		/// После инициализации декодера передается запрошенная ширина кадра кодированных данных
		/// </summary>
		public virtual int SrcWidth { get; protected set; }
		/// <summary>
		/// После инициализации декодера передается запрошенная высота кадра кодированных данных
		/// </summary>
		public virtual int SrcHeight { get; protected set; }
		/// <summary>
		/// Ширина кадра после оформления в ffmpeg56.avpicture_fill
		/// </summary>
		public int DstWidth { get; protected set; }
		/// <summary>
		/// Высота кадра после оформления в ffmpeg56.avpicture_fill
		/// </summary>
		public int DstHeight { get; protected set; }

		/// <summary>
		/// Last computed display aspect. The starting value -1 forces the first computation.
		/// </summary>
		private float overlayDar = -1;
		private VideoSource.VideoResolution overlayResolution = null;
		/// <summary>
		/// Размер полезной части кадра по вертикали (с исключением обрезанных горизонтальных полос по краям, которые могут быть)
		/// </summary>
		public virtual VideoSource.VideoResolution OverlayResolution
		{
			get
			{
				if (codecContextPtr != IntPtr.Zero)
				{
					FFmpeg56.AVCodecContext codecContext = (FFmpeg56.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg56.AVCodecContext));
					// Sample aspect ratio of the pixels. An unset or non-positive ratio counts as
					// square pixels (1).
					float dar = codecContext.sample_aspect_ratio.num > 0 && codecContext.sample_aspect_ratio.den > 0 ? ((float)codecContext.sample_aspect_ratio.num) / codecContext.sample_aspect_ratio.den : 1;
					// Display aspect of the whole frame. Example: SAR 4/3 on 720x576 gives
					// 4/3*720/576 ≈ 1.667.
					float overlayDar = dar * SrcWidth / SrcHeight;
					// The result is rebuilt only when the aspect changes, so callers get the same
					// instance back between changes.
					if (overlayDar != this.overlayDar || overlayResolution == null)
					{

						this.overlayDar = overlayDar;
						overlayResolution = new VideoSource.VideoResolution();
						overlayResolution.Height = SrcHeight;
						// The height is kept and the width is widened to the display aspect,
						// rounding up. Example: 576 * 1.667 ≈ 960.
						overlayResolution.Width = (int)Math.Ceiling(overlayResolution.Height * overlayDar);
						// If widening would exceed the coded width, the width is pinned to it and
						// the height is shrunk to keep the aspect, so neither side ever exceeds
						// the source.
						if (overlayResolution.Width > SrcWidth)
						{
							overlayResolution.Width = SrcWidth;
							overlayResolution.Height = (int)Math.Ceiling(overlayResolution.Width / overlayDar);
						}
						// A resolution whose name resolves to "hd1" gets its height doubled after
						// the aspect fit.
						if (VideoSource.VideoResolution.GetNameByResolution(overlayResolution) == "hd1")
						{
							overlayResolution.Height *= 2;
						}
					}
					return overlayResolution;
				}
				// There is no size until a codec context exists, for example after Dispose or a
				// failed Init.
				return null;
			}
		}
		/// <summary>
		/// Событие изменения размера кадра исходного потока
		/// </summary>
		public event EventHandler<VideoSource.VideoResolutionChangeEventArgs> SrcSizeChanged;
		/// <summary>
		/// Оповещение об изменении размера кадра исходного потока
		/// </summary>
		/// <param name="width">ширина кадра</param>
		/// <param name="height">высота кадра</param>
		protected virtual void OnSrcSizeChanged(int width, int height)
		{
			EventHandler<VideoSource.VideoResolutionChangeEventArgs> handler = SrcSizeChanged;
			if (handler != null)
			{
				handler(this, new VideoSource.VideoResolutionChangeEventArgs(new VideoSource.VideoResolution(width, height)));
			}
		}
			
		#endregion
		#region construct

		/// <summary>
		/// Класс описывает декодер видео FFmpeg для версии библиотеки 56
		/// </summary>
		public VideoDecoder56()
		{

		}
		/// <summary>
		/// Инициализация декодера
		/// </summary>
		/// <param name="srcCodecId">кодек декодера</param>
		/// <param name="width">ширина кадра кодированного потока</param>
		/// <param name="height">ширина кадра кодированного потока</param>
		/// <param name="dstPixelFormat">запрошенный формат изображения на выходе декодера</param>
		/// <param name="extradata">поле откоректированное кодером (структура кодека)</param>
		public VideoDecoder56(FFmpeg56.AVCodecID srcCodecId, int width, int height, FFmpeg56.AVPixelFormat dstPixelFormat, byte[] extradata = null)
			: this()
		{
			if (dstPixelFormat == FFmpeg56.AVPixelFormat.AV_PIX_FMT_NONE)
			{
				throw new UnrecognizedPixelFormatException(dstPixelFormat.ToString());
			}
			this.srcCodecId = srcCodecId;
			this.dstPixelFormat = dstPixelFormat;
			Init(width, height, extradata);
		}
		/// <summary>
		/// Инициализация декодера в выходным pixel format = YUV420P or BGRA
		/// </summary>
		/// <param name="srcCodecId">кодек декодера</param>
		/// <param name="width">ширина кадра кодированного потока</param>
		/// <param name="height">ширина кадра кодированного потока</param>
		/// <param name="convertToRgb">если true,то выходной pixel format = FFmpeg56.AVPixelFormat.AV_PIX_FMT_BGRA, если false - FFmpeg56.AVPixelFormat.AV_PIX_FMT_YUV420P</param>
		public VideoDecoder56(FFmpeg56.AVCodecID srcCodecId, int width, int height, bool convertToRgb)
			: this()
		{
			dstPixelFormat = convertToRgb ? FFmpeg56.AVPixelFormat.AV_PIX_FMT_BGRA : FFmpeg56.AVPixelFormat.AV_PIX_FMT_YUV420P;
			this.srcCodecId = srcCodecId;
			Init(width, height);
		}
		#endregion

		#region init methods
		/// <summary>
		/// Общая функция инициализации всех елементов декодера
		/// </summary>
		/// <param name="width">запрошенная ширина фрейма декодера</param>
		/// <param name="height">запрошенная высота фрейма декодера</param>
		/// <param name="extradata">KeyFrame кодированного изображения</param>
		private void Init(int width, int height, byte[] extradata = null)
		{
			try
			{
				FFmpeg56.Init();
				OpenCodec(width, height, extradata);
				SrcWidth = codecContext.width;
				SrcHeight = codecContext.height;

				avFramePtr = FFmpeg56.avcodec_alloc_frame();
				InitBuffers();
				// A scaler is needed only when the requested output format differs from the
				// decoder's own output format.
				if (dstPixelFormat != intermediatePixelFormat)
				{
					InitSwsScale(width, height, dstPixelFormat);
				}
				// The packet lives in COM task memory and is freed with FreeCoTaskMem in Dispose.
				// Both calls must stay paired.
				packetPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(packetType));
				FFmpeg56.av_init_packet(packetPtr);
				packet = (FFmpeg56.AVPacket)Marshal.PtrToStructure(packetPtr, packetType);
			}
			catch (Exception)
			{
				// Any failure while building the decoder releases everything already allocated.
				// The error then reaches the caller of the constructor.
				Dispose();
				throw;
			}
		}
		/// <summary>
		/// Выделение внутренних буферов декодера. Функция не возвращает ничего. В переменной SrcPixelFormat сохраняется запрошенный формат ffmpeg56 на выходе декодера
		/// В переменной DstPixelFormat сохраняется фактичекий формат ffmpeg56 на выходе декодера после выполнения функции avcodec_decode_video
		/// </summary>
		protected void InitBuffers()
		{
			// Buffer size comes from the requested output format at the coded size, even where it
			// is later filled in a different format.
			int bufferLength = FFmpeg56.avpicture_get_size(
				   (int)dstPixelFormat, codecContext.width, codecContext.height);
			if (dstPixelFormat != intermediatePixelFormat)
			{
				if (capturedFramePtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(capturedFramePtr);
				}
				// Any previous buffer is freed first, so repeated calls do not leak.
				capturedFramePtr = Marshal.AllocHGlobal(bufferLength);
				IntPtr picturePtr = FFmpeg56.avcodec_alloc_frame();
				try
				{
					FFmpeg56.avpicture_fill(picturePtr, capturedFramePtr, (int)intermediatePixelFormat, SrcWidth, SrcHeight);
					FFmpeg56.AVPicture avPicture = (FFmpeg56.AVPicture)Marshal.PtrToStructure(picturePtr, typeof(FFmpeg56.AVPicture));
					capturedFrameLinesize = avPicture.linesize;
				}
				finally
				{
					try
					{
						// The temporary frame only serves to read linesizes. A failure while
						// freeing it is ignored so InitBuffers can still complete.
						FFmpeg56.av_free(picturePtr);
					}
					catch
					{ }
				}

			}
			else
			{
				if (decodedFramePtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(decodedFramePtr);
				}
				decodedFramePtr = Marshal.AllocHGlobal(bufferLength);
				// Marks decodedFramePtr as coming from AllocHGlobal, so Dispose frees it with
				// FreeHGlobal and not with av_free.
				isMarshalDecodedFramePtr = true;
				FFmpeg56.avpicture_fill(avFramePtr, decodedFramePtr, 0, SrcWidth, SrcHeight);
				FFmpeg56.AVPicture avPicture = (FFmpeg56.AVPicture)Marshal.PtrToStructure(avFramePtr, typeof(FFmpeg56.AVPicture));
				resizedFrameLinesize = avPicture.linesize;
			}

		}
		/// <summary>
		/// Инициализация декодера
		/// </summary>
		/// <param name="width">ширина фрейма кодированного потока</param>
		/// <param name="height">высота фрейма кодированного потока</param>
		/// <param name="extradata">СПДС кодека</param>
		protected void OpenCodec(int width, int height, byte[] extradata = null)
		{
			// A zero codec id or a non-positive size is rejected before any native allocation.
			if (srcCodecId == 0 || 
				(width < 1 || height < 1))
			{
				throw new InvalidDecoderParametersException(srcCodecId.ToString(), width + "x" + height);
			}


			ptrCodec = FFmpeg56.GetDecoder(srcCodecId);
			try
			{
				codecContextPtr = FFmpeg56.avcodec_alloc_context3(ptrCodec);
				codecContext = (FFmpeg56.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg56.AVCodecContext));
				codecContext.width = width;
				codecContext.height = height;
				// Decoder output is preset to YUV420P. The value read back after opening is what
				// scaling uses as its source format.
				codecContext.pix_fmt = FFmpeg56.AVPixelFormat.AV_PIX_FMT_YUV420P;
				codecContext.codec_id = srcCodecId;
				codecContext.codec_type = FFmpeg56.AVMediaType.AVMEDIA_TYPE_VIDEO;
				codecContext.coded_width = width;
				codecContext.coded_height = height;
				if (extradata != null)
				{
					CodecExtraData = extradata;
				}

				// All managed edits, including extradata, must be written back to native memory
				// before avcodec_open2 reads them.
				Marshal.StructureToPtr(codecContext, codecContextPtr, false);
				// Opening a codec is serialized through a shared lock with a timeout. Set must run
				// after every acquired wait, or later opens and closes will wait.
				if (FFmpeg56.CodecLock.WaitOne(FFmpeg56.CodecLockTimeout, false))
				{
					try
					{
						int res = FFmpeg56.avcodec_open2(codecContextPtr, ptrCodec, IntPtr.Zero);
						if (res < 0)
						{
							throw new CodecOpeningException(srcCodecId.ToString(), res);
						}
						isCodecOpen = true;
						// Re-reads the context because opening fills fields such as the real size
						// and pixel format.
						codecContext = (FFmpeg56.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg56.AVCodecContext));
					}
					catch
					{
						// After a failed open the pointer is cleared, so neither Dispose nor the
						// size logic uses this context again.
						codecContextPtr = IntPtr.Zero;
						throw;
					}
					finally
					{ FFmpeg56.CodecLock.Set(); }
				}
				else
				{
					codecContextPtr = IntPtr.Zero;
					throw new OpenCodecTimeoutException(srcCodecId.ToString());
				}
			} // try codec open
			catch (ThreadAbortException)
			{

			}
			catch (CodecOpeningException)
			{
				throw;
			}
			catch (Exception ex)
			{
				// Every other failure is wrapped as a codec opening error, keeping the cause as
				// the inner exception.
				throw new CodecOpeningException(srcCodecId.ToString(), 0, ex);
			}
		}
		/// <summary>
		/// Применяется при создании декодера. Последующие вызовы вызываемые внешним кодом переработаны. Готовит данные об исходном выделенном буфере:
		/// смешение в буфере, размер фрейма, формат изображения.
		/// </summary>
		protected void InitSwsScale()
		{
			InitSwsScale(DisplayedAreaLocation, DisplayedAreaSize, DstWidth, DstHeight, dstPixelFormat, true);
		}


		/// <summary>
		/// Установки, cвойственные только для декодера.
		/// </summary>
		public void InitSwsScale(int width, int height)
		{
			InitSwsScale(width, height, dstPixelFormat);
		}

		/// <summary>
		/// Установки, cвойственные только для декодера.
		/// </summary>
		/// <param name="dstPixFormat">необходимый формат изображения (описание в ffmpeg может быть устаревшим)</param>
		public virtual void InitSwsScale(int dstWidth, int dstHeight, FFmpeg56.AVPixelFormat dstPixFormat)
		{
			InitSwsScale(dstWidth, dstHeight, dstPixFormat, false);
		}

		/// <summary>
		/// Установки, cвойственные только для декодера.
		/// </summary>
		/// <param name="dstPixFormat">необходимый формат изображения (описание в ffmpeg может быть устаревшим)</param>
		public virtual void InitSwsScale(int dstWidth, int dstHeight, FFmpeg56.AVPixelFormat dstPixFormat, bool checkDisabled = false)
		{
			InitSwsScale(DisplayedAreaLocation, new System.Drawing.Size(SrcWidth, SrcHeight), dstWidth, dstHeight, dstPixFormat, checkDisabled);
		}
		/// <summary>
		/// Установки, cвойственные только для декодера.
		/// </summary>
		/// <param name="dstPixFormat">необходимый формат изображения (описание в ffmpeg может быть устаревшим)</param>
		public virtual void InitSwsScale(System.Drawing.Point displayedAreaLocation, System.Drawing.Size displayedAreaSize, int dstWidth, int dstHeight, FFmpeg56.AVPixelFormat dstPixFormat, bool checkDisabled = false)
		{
			if ((bool)isDisposed)
				return;
			lock (isDisposed)
			{
				if ((bool)isDisposed)
					return;
				// Repeating a call with unchanged parameters does nothing unless checkDisabled
				// forces a rebuild.
				if (!checkDisabled &&
					dstPixelFormat == dstPixFormat
					&& DstWidth == dstWidth
					&& DstHeight == dstHeight
					&& DisplayedAreaLocation == displayedAreaLocation
					&& DisplayedAreaSize == displayedAreaSize)
				{
					return;
				}
				// A zero output size is ignored quietly, so a hidden or collapsed view does not
				// raise an error.
				if (dstHeight == 0 || dstWidth == 0)
				{
					return;
				}
				try
				{
					if (dstPixelFormat == FFmpeg56.AVPixelFormat.AV_PIX_FMT_NONE || dstWidth <= 0 || dstHeight <= 0)
					{
						throw new SwsScaleInitException(codecContext.pix_fmt.ToString(),
							new VideoResolution(SrcWidth, SrcHeight), dstPixelFormat.ToString(), new VideoResolution(dstWidth, dstHeight));
					}
					// The new format is stored before the buffers are sized, because the size and
					// the fill below both read the field.
					dstPixelFormat = dstPixFormat;
					if (scaleCtx_ptr != IntPtr.Zero)
					{
						FFmpeg56.sws_freeContext(scaleCtx_ptr);
						scaleCtx_ptr = IntPtr.Zero;
					}
					// Twice the picture size is allocated. Example: BGRA 1280x720 gives 3686400*2
					// = 7372800 bytes.
					int bufferLength = FFmpeg56.avpicture_get_size((int)dstPixelFormat, dstWidth, dstHeight) * 2;// char * 2;//(for resize)
					// The output buffer is reallocated only when the needed size changes.
					if (bufferLength != rgbBufferPtrSize)
					{
						if (rgbBufferPtr != IntPtr.Zero)
						{
							Marshal.FreeHGlobal(rgbBufferPtr);
						}
						rgbBufferPtr = Marshal.AllocHGlobal(bufferLength);
						rgbBufferPtrSize = bufferLength;
					}
					if (decodedFramePtr == IntPtr.Zero)
					{
						decodedFramePtr = FFmpeg56.avcodec_alloc_frame();
					}
					FFmpeg56.avpicture_fill(decodedFramePtr, rgbBufferPtr, (int)dstPixelFormat, dstWidth, dstHeight);
					FFmpeg56.AVPicture avPicture = (FFmpeg56.AVPicture)Marshal.PtrToStructure(decodedFramePtr, typeof(FFmpeg56.AVPicture));
					resizedFrameLinesize = avPicture.linesize;

					// The source size is the displayed area, not the full frame, which together
					// with the pointer shift in decoding gives cropping. Flag 1 picks the scaling
					// algorithm.
					scaleCtx_ptr = FFmpeg56.sws_getContext(
							 displayedAreaSize.Width,
							 displayedAreaSize.Height,
							 (int)codecContext.pix_fmt,
							 dstWidth,
							 dstHeight,
							 (int)dstPixelFormat,
							 1, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero
					);
					// The stored parameters are updated only after the scaler is built, so a
					// failed rebuild is retried on the next call.
					DstWidth = dstWidth;
					DstHeight = dstHeight;

					DisplayedAreaSize = displayedAreaSize;

					DisplayedAreaLocation = displayedAreaLocation;
				}
				catch (ThreadAbortException)
				{

				}
				catch (Exception ex)
				{
					throw new SwsScaleInitException(codecContext.pix_fmt.ToString(),
						new VideoResolution(SrcWidth, SrcHeight), dstPixelFormat.ToString(),
						new VideoResolution(dstWidth, dstHeight), ex);
				}
			}
		}
		#endregion
		/// <summary>
		/// Сброс счетчика декодированных frame
		/// </summary>
		public virtual void Reset()
		{
			if ((bool)isDisposed)
				return;
			lock (isDisposed)
			{
				if ((bool)isDisposed)
					return;
				if (betweenResetDecodedFrames == 0)
				{
					return;
				}
				if (codecContextPtr != IntPtr.Zero)
				{
					FFmpeg56.avcodec_flush_buffers(codecContextPtr);
				}
				betweenResetDecodedFrames = 0;
			}
		}
		/// <summary>
		/// Декодирование закодированных frames, без адаптации выходного изображения под указанные высоту и ширину
		/// </summary>
		/// <param name="encodedFrames">закодированные frames</param>
		/// <param name="decodedFrameLength">длина декодированного frame</param>
		/// <returns>изображение декодированного frame</returns>
		[HandleProcessCorruptedStateExceptions]
		public virtual IntPtr DecodeFrameToPtr(List<FrameData> encodedFrames, out int decodedFrameLength)
		{

			decodedFrameLength = 0;
			if (encodedFrames.Count == 0)
			{
				return IntPtr.Zero;
			}
			lock (isDisposed)
			{
				if ((bool)isDisposed)
				{
					return IntPtr.Zero;
				}
				// The decoder is flushed before a new batch only if frames were decoded since the
				// previous flush.
				Reset();
				int gotPicture = 0;
				for (int fn = 0; fn < encodedFrames.Count; fn++)
				{
					// Every frame but the last is fed with the older decode call just to advance
					// decoder state. Only the last frame goes through the full path that produces
					// an image.
					if (fn < encodedFrames.Count - 1)
					{
						try
						{
							decodedFrameLength = FFmpeg56.avcodec_decode_video(codecContextPtr, avFramePtr, ref gotPicture, encodedFrames[fn].content_ptr, encodedFrames[fn].content_length);
						}
						catch (ThreadAbortException)
						{ }
						catch (Exception ex)
						{
							// The same exception type is rethrown at most once a minute. Repeats
							// inside that window are swallowed and decoding goes on with the next
							// frame.
							if (lastException == null || lastException.GetType() != ex.GetType() || (DateTime.Now - lastExceptionTime).TotalMinutes > 1)
							{
								lastExceptionTime = DateTime.Now;
								lastException = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
								throw lastException;
							}
						}
						finally
						{ betweenResetDecodedFrames++; }
					}
					else
					{
						return DecodeFrameToPtr(encodedFrames[fn].content_ptr, encodedFrames[fn].content_length, false, out decodedFrameLength);

					}
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Декодирование закодированного frame, без адаптации выходного изображения под указанные высоту и ширину
		/// </summary>
		/// <param name="encodedFramePtr">закодированный frame</param>
		/// <param name="encodedFrameLength">длина закодированного frame</param>
		/// <param name="isKey">если true, указанный frame является ключевым для текущего потока</param>
		/// <param name="decodedFrameLength">длина декодированного frame</param>
		/// <returns>изображение декодированного frame</returns>
		[HandleProcessCorruptedStateExceptions]
		public virtual IntPtr DecodeFrameToPtr(IntPtr encodedFramePtr, int encodedFrameLength, bool isKey, out int decodedFrameLength)
		{
			decodedFrameLength = 0;
			if ((bool)isDisposed)
				return IntPtr.Zero;
			lock (isDisposed)
			{
				if ((bool)isDisposed)
					return IntPtr.Zero;
				IntPtr result = IntPtr.Zero;
				if (encodedFramePtr != IntPtr.Zero)
				{
					try
					{
						if (!isResolutionChecked)
						{
							if (isKey)
							{
								ResolutionCheck(encodedFramePtr, encodedFrameLength);
							}
						}
						// The packet struct is reused for every frame. Only data and size change
						// before it is copied back to native memory with the old contents
						// released.
						packet.data = encodedFramePtr;
						packet.size = encodedFrameLength;
						Marshal.StructureToPtr(packet, packetPtr, true);
						int gotPicture = 0;

						decodedFrameLength = FFmpeg56.avcodec_decode_video2(codecContextPtr, avFramePtr, ref gotPicture, packetPtr);
						// Both a positive consumed length and a set got-picture flag are required.
						// A decoder that buffers input returns no picture yet.
						if (decodedFrameLength > 0 && gotPicture > 0)
						{
							FFmpeg56.AVPicture avPicture = (FFmpeg56.AVPicture)Marshal.PtrToStructure(avFramePtr, typeof(FFmpeg56.AVPicture));
							// Moves each plane's start to the top-left of the displayed area, so
							// scaling reads only the cropped region. Chroma offsets are halved on
							// both axes, which matches a 4:2:0 layout. Example: location (64, 32)
							// with luma linesize 1280 advances plane 0 by 32*1280+64 = 41024 bytes
							// and planes 1 and 2 by 16*linesize+32.
							avPicture.data[0] += DisplayedAreaLocation.Y * avPicture.linesize[0] + DisplayedAreaLocation.X;
							avPicture.data[1] += DisplayedAreaLocation.Y / 2 * avPicture.linesize[1] + DisplayedAreaLocation.X / 2;
							avPicture.data[2] += DisplayedAreaLocation.Y / 2 * avPicture.linesize[2] + DisplayedAreaLocation.X / 2;
							// Linesizes are taken from the first picture that delivers any
							// non-zero stride and are then kept, so a later frame with different
							// strides still scales with the first ones.
							if (decodedFrameLinesize == null)
							{
								decodedFrameLinesize = avPicture.linesize;
								int sumLinesize = 0;
								for (int i = 0; i < decodedFrameLinesize.Length; i++)
								{
									sumLinesize += decodedFrameLinesize[i];
								}
								// An all-zero set of strides counts as not captured yet, so the
								// next decoded picture tries again. Until then no scaling happens
								// and the method returns IntPtr.Zero.
								if (sumLinesize == 0)
								{
									decodedFrameLinesize = null;
								}
							}
							if (!isIntermediatePixelFormatChecked)
							{
								IntermediatePixelFormatCheck();
							}
							// Exposes the decoder's own planes, already shifted to the crop
							// origin. They stay valid only until the next decode on this instance.
							capturedFrame = avPicture.data;
							capturedFrameLinesize = avPicture.linesize;
							if (decodedFrameLinesize != null)
							{
								try
								{
									if (scaleCtx_ptr != IntPtr.Zero)
									{
										// Writes the shifted plane pointers back into the native
										// frame so sws_scale starts reading at the crop origin and
										// not at the frame's own origin.
										Marshal.StructureToPtr(avPicture, avFramePtr, true);
										// Scales SrcHeight source rows into the buffer prepared by
										// InitSwsScale, using the linesizes captured from the
										// first decoded picture.
										FFmpeg56.sws_scale(scaleCtx_ptr, avFramePtr, decodedFrameLinesize, 0, SrcHeight, decodedFramePtr, resizedFrameLinesize);
										// The reported length covers only the first plane: its
										// stride times the output height. Example: a BGRA stride
										// of 2560 with DstHeight 720 gives 1843200.
										decodedFrameLength = resizedFrameLinesize[0] * DstHeight;
										// Returns the first plane pointer held in the output
										// frame, that is, the start of the converted image.
										result = Marshal.ReadIntPtr(decodedFramePtr);
										return result;
									}
									// With no scaler, the decoded planes are copied into the
									// prepared output buffer, which is then handed back.
									int chromaHeight = (SrcHeight + 1) / 2;
									IntPtr dstU = decodedFramePtr + resizedFrameLinesize[0] * SrcHeight;
									IntPtr dstV = dstU + resizedFrameLinesize[1] * chromaHeight;
									CopyPlane(avPicture.data[0], avPicture.linesize[0], decodedFramePtr, resizedFrameLinesize[0], resizedFrameLinesize[0], SrcHeight);
									CopyPlane(avPicture.data[1], avPicture.linesize[1], dstU, resizedFrameLinesize[1], resizedFrameLinesize[1], chromaHeight);
									CopyPlane(avPicture.data[2], avPicture.linesize[2], dstV, resizedFrameLinesize[2], resizedFrameLinesize[2], chromaHeight);
									decodedFrameLength = resizedFrameLinesize[0] * SrcHeight + (resizedFrameLinesize[1] + resizedFrameLinesize[2]) * chromaHeight;
									return decodedFramePtr;
								}
								catch (ThreadAbortException taEx)
								{ throw taEx; }
								catch (Exception ex)
								{
									if (ex is AccessViolationException)
									{
										Exception ex1 = new FFmpegInternalException("AccessViolationException", ex.Message);
									}
								}
							}
						}
					}
					catch (ThreadAbortException)
					{ }
					catch (Exception ex)
					{
						Exception ex2 = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
						// Repeated failures of one type within a minute are dropped silently, and
						// the caller just gets IntPtr.Zero, so a broken stream does not flood the
						// caller with exceptions.
						if (lastException == null || lastException.GetType() != ex2.GetType() || (DateTime.Now - lastExceptionTime).TotalMinutes > 1)
						{
							lastException = ex2;
							lastExceptionTime = DateTime.Now;
							// Wraps the failure with both the input length and whatever length the
							// decoder reported before failing.
							throw new VideoFrameDecodingException(encodedFrameLength, decodedFrameLength, lastException);
						}
					}
					finally
					{ betweenResetDecodedFrames++; }
				}
			}
			return IntPtr.Zero;

		}
		/// <summary>
		/// True once extradata has been set through CodecExtraData, so Dispose knows to free it.
		/// </summary>
		protected bool isCodecExtraDataForceSet;
		/// <summary>
		/// Дескриптор памяти, выделенной под SPS PPS
		/// </summary>
		protected GCHandle extradataGch;
		/// <summary>
		/// SPS PPS
		/// </summary>
		public byte[] CodecExtraData
		{
			get
			{
				if (codecContext.extradata_size > 0 && codecContext.extradata != IntPtr.Zero)
				{
					byte[] result = new byte[codecContext.extradata_size];
					Marshal.Copy(codecContext.extradata, result, 0, codecContext.extradata_size);
					return result;
				}
				return null;
			}
			set
			{
				// The old native copy is released before a new one is set, so repeated sets do not
				// leak.
				if (extradataPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(extradataPtr);
					extradataPtr = IntPtr.Zero;
					codecContext.extradata_size = 0;
					if (extradataGch.IsAllocated)
					{
						extradataGch.Free();
					}
				}
				if (value != null && value.Length > 0)
				{
					codecContext.extradata_size = value.Length;
					extradataPtr = Marshal.AllocHGlobal(codecContext.extradata_size);
					// The handle wraps the IntPtr value and does not pin the native block. It is
					// tracked only so it can be freed when extradata is replaced.
					extradataGch = System.Runtime.InteropServices.GCHandle.Alloc(extradataPtr);
					Marshal.Copy(value, 0, extradataPtr, codecContext.extradata_size);
				}
				codecContext.extradata = extradataPtr;
				// The extradata change reaches the decoder only through this copy into the native
				// context.
				Marshal.StructureToPtr(codecContext, codecContextPtr, true);
				// Marks extradata as owned here, so Dispose frees it before the codec context is
				// released.
				isCodecExtraDataForceSet = true;
			}
		}
		protected IntPtr extradataPtr = IntPtr.Zero;
		/// <summary>
		/// Декодирование закодированных frames, без адаптации выходного изображения под указанные высоту и ширину
		/// </summary>
		/// <param name="encodedFrame">закодированный frame</param>
		/// <param name="encodedFrameLength">длина закодированного frame</param>
		/// <param name="isKey">если true, указанный frame является ключевым для текущего потока</param>
		/// <param name="decodedFrameLength">длина декодированного frame</param>
		/// <returns>изображение декодированного frame</returns>
		public IntPtr DecodeFrameToPtr(byte[] encodedFrame, int encodedFrameLength, bool isKey, out int decodedFrameLength)
		{
			lock (isDisposed)
			{
				if ((bool)isDisposed)
				{
					decodedFrameLength = 0;
					return IntPtr.Zero;
				}
				// The native input buffer only grows. It is reallocated to the largest length seen
				// so far and reused for shorter frames.
				if (encodedFrameLength > encodedFrameMaxLength)
				{
					encodedFrameMaxLength = encodedFrameLength;
					if (encodedFramePtr != IntPtr.Zero)
					{
						Marshal.FreeHGlobal(encodedFramePtr);
					}
					encodedFramePtr = Marshal.AllocHGlobal(encodedFrameMaxLength);
				}
				// The copy runs under the same lock as the decode, so the shared buffer is not
				// overwritten mid-decode.
				Marshal.Copy(encodedFrame, 0, encodedFramePtr, encodedFrameLength);
				return DecodeFrameToPtr(encodedFramePtr, encodedFrameLength, isKey, out decodedFrameLength);
			}
		}
		protected bool isIntermediatePixelFormatChecked;
		protected bool isResolutionChecked;
		/// <summary>
		/// Обработка выходного изображения на предмет адаптации формата под выходной в других классах
		/// </summary>
		protected void IntermediatePixelFormatCheck()
		{
			if (!isIntermediatePixelFormatChecked)
			{
				isIntermediatePixelFormatChecked = true;
			}
		}
		private void ResolutionCheck(IntPtr encodedFramePtr, int encodedFrameLength)
		{
			isResolutionChecked = true;
		}
		private static void CopyPlane(IntPtr src, int srcStride, IntPtr dst, int dstStride, int rowLength, int rows)
		{
			byte[] row = new byte[rowLength];
			for (int y = 0; y < rows; y++)
			{
				Marshal.Copy(src + y * srcStride, row, 0, rowLength);
				Marshal.Copy(row, 0, dst + y * dstStride, rowLength);
			}
		}
		/// <summary>
		/// Процедура закрытия и выгрузки кодека использующегося в декодере
		/// </summary>
		/// <returns>true - если закрыт, false - если закрытие не удалось</returns>
		protected bool CloseCodec()
		{
			// For every codec except FLV1, coded_frame is freed before closing the codec.
			if (codecContext.codec_id != FFmpeg56.AVCodecID.AV_CODEC_ID_FLV1)
			{
				codecContext = (FFmpeg56.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg56.AVCodecContext));
				if (codecContext.coded_frame != IntPtr.Zero)
				{
					FFmpeg56.av_freep(codecContext.coded_frame);
				}
			}
			if (isCodecOpen)
			{
				// Closing uses the same shared lock as opening. A timeout throws and leaves
				// isCodecOpen true.
				if (FFmpeg56.CodecLock.WaitOne(FFmpeg56.CodecLockTimeout, false))
				{
					try
					{
						FFmpeg56.avcodec_close(codecContextPtr);
					}
					finally
					{
						FFmpeg56.CodecLock.Set();
						// The codec counts as closed even if avcodec_close threw.
						isCodecOpen = false;
					}
				}
				else
				{
					throw new CloseCodecTimeoutException(codecContext.codec_id.ToString());
				}
			}
			return !isCodecOpen;
		}
		/// <summary>
		/// Закрытие декодера, освобождение внутреннего буфера
		/// </summary>

		[HandleProcessCorruptedStateExceptions]
		public virtual void Dispose()
		{
			if ((bool)isDisposed)
			{
				return;
			}
			
			lock (isDisposed)
			{
				if ((bool)isDisposed)
				{
					return;
				}
				// The flag is set first, so calls that check it outside the lock return early
				// while the release runs.
				isDisposed = true;
				if (scaleCtx_ptr != IntPtr.Zero)
				{
					try
					{
						FFmpeg56.sws_freeContext(scaleCtx_ptr);
					}
					catch (Exception ex)
					{
						Exception ex1 = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
						// Failures while releasing are published and not thrown, so the remaining
						// buffers are still freed.
						Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new VideoDecoderDisposeException("scaleCtx_ptr", ex1));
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
						codecContext = (FFmpeg56.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg56.AVCodecContext));
						// Extradata set by this class is freed here before the context itself is
						// freed with av_free.
						if (CodecExtraData != null && isCodecExtraDataForceSet)
						{
							CodecExtraData = null;
						}
						FFmpeg56.avcodec_flush_buffers(codecContextPtr);
						try
						{
							CloseCodec();
						}
						finally { FFmpeg56.av_free(codecContextPtr); }
					}
					catch (Exception ex)
					{
						Exception ex1 = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
						Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new VideoDecoderDisposeException("codecContextPtr", ex1));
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
					catch (Exception ex)
					{
						Exception ex1 = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
						Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new VideoDecoderDisposeException("capturedFramePtr", ex1));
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
					catch (Exception ex)
					{
						Exception ex1 = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
						Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new VideoDecoderDisposeException("rgbBufferPtr", ex1));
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
						FFmpeg56.av_free(avFramePtr);
					}
					catch (Exception ex)
					{
						Exception ex1 = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
						Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new VideoDecoderDisposeException("avFramePtr", ex1));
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
						// decodedFramePtr comes either from AllocHGlobal in InitBuffers or from
						// avcodec_alloc_frame in InitSwsScale, and the flag picks the matching
						// release.
						if (isMarshalDecodedFramePtr)
						{
							Marshal.FreeHGlobal(decodedFramePtr);
						}
						else
						{
							FFmpeg56.av_free(decodedFramePtr);
						}
					}
					catch (Exception ex)
					{
						Exception ex1 = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
						Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new VideoDecoderDisposeException("decodedFramePtr", ex1));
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
					catch (Exception ex)
					{
						Exception ex1 = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
						Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new VideoDecoderDisposeException("encodedFramePtr", ex1));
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
						Marshal.FreeCoTaskMem(packetPtr);
					}
					catch (Exception ex)
					{
						Exception ex1 = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
						Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new VideoDecoderDisposeException("packetPtr", ex1));
					}
					finally
					{
						packetPtr = IntPtr.Zero;
					}
				}
			}
		}
	}
}
