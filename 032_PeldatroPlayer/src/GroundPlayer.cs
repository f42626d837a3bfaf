/*
 * Receives camera frames through PlayFrame and plays them: video and audio are buffered in bounded
 * FIFO queues whose frame objects are recycled through vacant pools. Three worker threads do the
 * work: one decodes video into a small second queue, one draws the on-screen text and shows the
 * decoded frames on a Direct3D display, and one decodes and plays audio. Semaphores count queued
 * items and wake the workers, while AutoResetEvents act as gates so that clearing and enqueueing
 * an incoming queue do not interleave. Zoom and pan state (scale, dAreaLocation) changes with the
 * mouse wheel, mouse drags and parent resizes, and is applied through SetDisplayedArea, which
 * reconfigures the decoder's scaler. SetPlayWndInvoke must attach a parent control before
 * transforms can be computed, and Dispose stops the threads and frees all pooled frames.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Peldatro.ApplicationEnviroment;
using Peldatro.CameraStream;
using Peldatro.DirectDraw;
using Peldatro.DirectShow;
using Peldatro.DirectShowFilterInterfaces;
using Peldatro.FFmpegWrapper;
using Peldatro.WaveWrapper;
using b900Decoder;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using ImageCrop = VideoSource.ImageCrop;
using log4net;
using PlayerStatus = VideoSource.PlayerStatus;
using StreamFormat = VideoSource.StreamFormat;
using VideoResolution = VideoSource.VideoResolution;

namespace Peldatro.Player
{
	/// <summary>
	/// Плеер видеопотока, которые поступают с камер. В этом плеере должен быть слой декодирования, 
	/// какбыло в VideoProcessor.exe. Буфера фреймов входящего и выходящего из декодера видеопотоков
	/// слоя предтавления осуществляют не только обеспечение пошагового выполнения слоев представления
	/// и декодировании, но и логическую обработку метаинформации и самих данных.
	/// </summary>
	public class GroundPlayer : BasePlayer
	{
		/// <summary>
		/// Делегат для обработчика события изменения размера родительского компонента.
		/// </summary>
		/// <param name="sender">Объект, вызвавший событие (обычно это сам объект проигрывателя).</param>
		/// <param name="controlsize">Текущий размер родительского компонента.</param>
		public delegate void ControlSizeChangedHandler(object sender, Size controlsize);

		/// <summary>
		/// Делегат для обработчика события разрушения плеера.
		/// </summary>
		/// <param name="sender">Объект, вызвавший событие (обычно это сам объект проигрывателя).</param>
		public delegate void PlayerDisposeHandler(object sender);

		private delegate void SetPlayWndHandler(IntPtr handle);
		private delegate void SimpleExecuteHandler();

		/// <summary>
		/// One wheel notch (Delta 120) changes each scale axis by this amount. It is also the
		/// tolerance within which the wheel snaps back to defaultScale.
		/// </summary>
		private const float scaleStep = 0.05F;
		private static readonly ILog log = LogManager.GetLogger(typeof(GroundPlayer));

		private bool isZoomOn = true;
		private VideoSource.ImageCrop imageMode = VideoSource.ImageCrop.SolidResize;

		/// <summary>
		/// Set when queued data is lost without a sync frame, or when the GOP checks fail.
		/// DecodeVideo then skips frames until the next I-frame, and resets the decoder on that
		/// frame.
		/// </summary>
		private bool isResetVideoDecoderNeed;

		/// <summary>
		/// Parent size from the previous layout. parentControl_Resize compares it with the new size
		/// to decide whether to reset the zoom.
		/// </summary>
		protected Size curParentControlSize = new Size(0, 0);

		private IntPtr parentControlHandle = IntPtr.Zero;

		/// <summary>
		/// Bounds the incoming video queue. When the queue is full and the pool is empty,
		/// GetVacantIncomingVideoFrame drops queued frames to make room.
		/// </summary>
		private int incomingQueueCapacity = 10; // FIFO буфер входящих видеофреймов

		private VideoSource.ConString conParams;

		private VideoSource.IAMTextOverlay textOverlay;
		private VideoSource.IAMVideoOptions videoOptions;

		private Queue<CoreFrame> incomingVideoQueue; // FIFO буфер-очередь входящих видеофреймов
		/// <summary>
		/// Its count tracks how many frames are in incomingVideoQueue. PlayFrame releases it, and
		/// DecodeVideo waits on it.
		/// </summary>
		private Semaphore incomingVideoSemaphore;
		/// <summary>
		/// Gate held while a producer enqueues or while Start clears the queue. It starts
		/// signalled, so the first WaitOne succeeds at once.
		/// </summary>
		private AutoResetEvent isIncomingVideoQueueFree = new AutoResetEvent(true);

		private Queue<CoreFrame> incomingAudioQueue; // FIFO буфер входящих Audio-фреймов
		private Semaphore incomingAudioSemaphore;
		private AutoResetEvent isIncomingAudioQueueFree = new AutoResetEvent(true);

		/// <summary>
		/// Pools of CoreFrame objects already returned by the consumers. Reusing them avoids
		/// allocating a frame for every packet.
		/// </summary>
		private Queue<CoreFrame> incomingVideoVacantFrameQueue;
		private Queue<CoreFrame> incomingAudioVacantFrameQueue;

		private VideoDecoder videoDecoder;
		/// <summary>
		/// Held while decoding a frame and while SetDisplayedArea reconfigures the scaler, so that
		/// the converter never changes in the middle of a frame.
		/// </summary>
		private object videoDecoderLock = new object();

		/// <summary>
		/// Pixel format the decoder converts into. It follows the format of the monitor that shows
		/// the control.
		/// </summary>
		private FFmpeg52.PixelFormat dstPixelFormat = FFmpeg52.PixelFormat.PIX_FMT_NONE;

		/// <summary>
		/// Decoded frames waiting for RenderVideo. GetVacantDecodedFrame keeps it at no more than
		/// two entries by reusing the oldest one.
		/// </summary>
		private Queue<DecodedFrame> decodeVideoQueue; // FIFO буфер всходящих декодированных видеофреймов
		private Queue<DecodedFrame> decodeVacantFrameQueue = new Queue<DecodedFrame>(2);

		private VideoDecoder56 videoDecoder56;
		/// <summary>
		/// Its count tracks how many frames are in decodeVideoQueue. PutFrameToDecodeQueue releases
		/// it, and RenderVideo and GetPicture wait on it.
		/// </summary>
		private Semaphore commandRenderVideoSemaphore;
		private Thread decodeVideoThread;
		private bool isIntraFrameReceived;

		private RGBDirect3DDisplay videoDisplay; // Direct3D-буфер
		private Thread renderVideoThread;

		private AudioDecoder audioDecoder;

		private Thread decodeAudioThread;

		private bool isGeneralStop;
		/// <summary>
		/// True after a clear. PlayFrame then discards frames until a key or sync frame arrives, so
		/// decoding restarts from a decodable point.
		/// </summary>
		private bool isIncomingQueueEmptyAfterClear = true;
		private bool isVisible = true;

		private AudioVideoStreamParameters avParameters;
		private AudioDirectRenderer audioRenderer;

		/// <summary>
		/// Top-left corner of the visible region, in overlay-resolution picture pixels.
		/// </summary>
		private PointF dAreaLocation = new PointF();
		/// <summary>
		/// Если масштаб 1, то это значит, что в элемент управления вписана вся картинка по размерам.
		/// 1.1f - это на 10% больше, чем весь размер картинки.
		/// </summary>
		private SizeF scale = new SizeF(1f, 1f);

		/// <summary>
		/// Lower bound for scale, recomputed from the panel and picture sizes. The wheel and
		/// UpdateTransformParam never go below it.
		/// </summary>
		private SizeF minScale;
		private SizeF defaultScale;
		private Point previousMouseLocation;
		private bool isMove;
		private bool isScrollMouseEventNeed = true;

		/// <summary>
		/// The last three GOP lengths, with the newest at index 0. Index 0 is the count still
		/// growing for the current group.
		/// </summary>
		private int[] gopGroupCalculator = new int[3];
		/// <summary>
		/// The last ten timestamp gaps between I/P frames, with the newest at index 0.
		/// </summary>
		private uint[] videoFrameDurationCalculator = new uint[10];
		private bool isGopGroupSizeControlled;
		/// <summary>
		/// Zero means the GOP size has not been learned yet. PlayFrame learns it once, and
		/// DecodeVideo uses it only when both reference values are non-zero.
		/// </summary>
		private int referenceGopGroupSize = 0;
		private uint referenceVideoFrameDuration = 0;
		/// <summary>
		/// Shared between PlayFrame, which updates it only while learning the frame duration, and
		/// DecodeVideo, which updates it on skipped frames.
		/// </summary>
		private uint previousTimestamp = 0;

		protected bool isActualResolutionVariable = false;
		protected ushort intervalCheckingActualResolution;

		/// <summary>
		/// Конструктор видеопроигрывателя.
		/// </summary>
		/// <param name="conParams">Параметры соединения с камерой.</param>
		/// <param name="streamInfo">Параметры потока.</param>
		/// <param name="textOverlay">Отображение текстового сообщения.</param>
		/// <param name="videoOptions">Действия над видео.</param>
		/// <param name="isAudioOn">Вкл. звук.</param>
		/// <param name="imageMode">Внешний вид изображения.</param>
		/// <param name="isGopGroupSizeControlled">Включить контроль размеров GOP-группы и продолжительности видеофреймов.</param>
		/// <param name="isDecoderNeed">Создать видеодекодер или нет. </param>
		/// <param name="isScrollMouseEventNeed"> Нужно ли реагировать на движения мыши </param>
		public GroundPlayer(VideoSource.ConString conParams, StreamInfo streamInfo, VideoSource.IAMTextOverlay textOverlay, VideoSource.IAMVideoOptions videoOptions, bool isAudioOn, VideoSource.ImageCrop imageMode, bool isGopGroupSizeControlled = false, bool isDecoderNeed = true, bool isScrollMouseEventNeed = true)
			: base(streamInfo, isAudioOn)
		{
			// If any step fails, the partly built player is disposed, and the error is rethrown
			// wrapped in VideoPlayerInitException. ThreadAbortException is the one case rethrown
			// as is.
			try
			{
				//получаем переданный метод обрезки изображения
				this.imageMode = imageMode;
				//==
				//отображаем время
				isImageCropEnabled = imageMode == VideoSource.ImageCrop.SolidResize;
				//==
				this.textOverlay = textOverlay;
				this.videoOptions = videoOptions;
				// A private copy, so later changes the caller makes to its ConString do not affect
				// thread names or error reports.
				this.conParams = (ConString)conParams.Clone();

				if (streamInfo == null || streamInfo.Resolution == null)
				{
					// The resolution is needed to size the decoder and the display, so a stream
					// without one cannot be played.
					throw new UnknownStreamVideoResolutionException(conParams);
				}

				//задаём разрешение видео
				resolution = (videoOptions.ResolutionRotation)
								 ? new VideoResolution(streamInfo.Resolution.Height, streamInfo.Resolution.Width)
								 : (VideoResolution)streamInfo.Resolution.Clone();
				//==

				#region Декодер и Direct3D-отображение видео

				{
					// Only controls the checks in DecodeVideo. Learning in PlayFrame runs either
					// way.
					this.isGopGroupSizeControlled = isGopGroupSizeControlled;

					this.isScrollMouseEventNeed = isScrollMouseEventNeed;

					//Задаём размер изображения выводимого на экран.
					OverlayResolution = (VideoResolution)resolution.Clone();
					//==
					incomingVideoQueue = new Queue<CoreFrame>(incomingQueueCapacity);
					// The pool shares the queue's capacity. GetVacantIncomingVideoFrame adds to it
					// only when frames are dropped or consumed.
					incomingVideoVacantFrameQueue = new Queue<CoreFrame>(incomingQueueCapacity);
					//determines the max amount of available content
					incomingVideoSemaphore = new Semaphore(0, incomingQueueCapacity + 1);

					// Monitor 0 is used until a parent control is known. UpdateDstPixelFormatValue
					// later switches to the monitor that shows the control.
					dstPixelFormat = RGBDirect3DDisplay.GetDisplayPixelFormat(0);

					#region видеодекодер

					//Создаём видеодекодер.
					if (isDecoderNeed)
					{
						// Without a decoder, DecodeVideo still queues end-of-sequence frames as
						// they arrive, but decodes nothing else.
						CreateVideoDecoder(streamInfo);
					}
                    #endregion

					// The display must exist before the render thread starts, because RenderVideo
					// shows frames on it.
					videoDisplay = new RGBDirect3DDisplaySavingMemory();
					videoDisplay.Visible = isVisible;
					decodeVideoQueue = new Queue<DecodedFrame>(2);
					decodeVideoThread = new Thread(DecodeVideo);
					// The maximum of capacity + 51 leaves headroom above the decode queue size.
					// Releasing past a semaphore's maximum throws SemaphoreFullException.
					commandRenderVideoSemaphore = new Semaphore(0, incomingQueueCapacity + 1 + 50);
					decodeVideoThread.Name = "декодирование видео для " + conParams.ip;
					// The workers start immediately, but wait on their semaphores with 500 ms
					// timeouts, so they idle until frames arrive and notice isGeneralStop within
					// that time.
					decodeVideoThread.Start();
					renderVideoThread = new Thread(RenderVideo);
					renderVideoThread.Name = "представление видео для " + conParams.ip;
					renderVideoThread.Start();
				}

				#region аудиодекодер

				{
					// Audio queues, decoder and thread exist only for a supported audio format.
					// Other methods check incomingAudioQueue for null.
					if (streamInfo.AudioFormat != StreamFormat.NotSupport)
					{
						incomingAudioQueue = new Queue<CoreFrame>(incomingQueueCapacity);
						incomingAudioVacantFrameQueue = new Queue<CoreFrame>(incomingQueueCapacity);
						//determines the max amount of available content
						incomingAudioSemaphore = new Semaphore(0, 50); //1 сек аудио буфера

						avParameters = streamInfo.GetStreamParameters();
						audioDecoder = AudioDecoderFactory.CreateAudioDecoder(streamInfo, avParameters);
						decodeAudioThread = new Thread(DecodeAndRenderAudio);
						decodeAudioThread.Name =
							"декодирование и воспроизведение аудио для " + conParams.ip;
						decodeAudioThread.Start();
					}
				}
				#endregion
				#endregion

				// Built last, so it uses the fully set up textOverlay and streamInfo.
				osdSettings = new GroundOsdSettings(textOverlay, streamInfo);
			}
			catch (Exception e)
			{
				// Dispose checks each field for null, so it can clean up whatever was created
				// before the failure.
				Dispose();
				if (e is ThreadAbortException) throw e;
				throw new VideoPlayerInitException(conParams, e);
			}
		}

		/// <summary>
		/// Maps the boolean crop flag onto an ImageCrop mode: true gives SolidResize, and false
		/// gives NotUseAspectRatio.
		/// </summary>
		public GroundPlayer(VideoSource.ConString conParams, StreamInfo streamInfo, VideoSource.IAMTextOverlay textOverlay, VideoSource.IAMVideoOptions videoOptions,
			bool isAudioOn, bool IsImageCropEnabled = false, bool isGopGroupSizeControlled = false, bool isDecoderNeed = true, bool isScrollMouseEventNeed = true)
			: this(conParams, streamInfo, textOverlay, videoOptions, isAudioOn, (IsImageCropEnabled)?ImageCrop.SolidResize:ImageCrop.NotUseAspectRatio, isGopGroupSizeControlled, isDecoderNeed, isScrollMouseEventNeed)
		{
		}

		/// <summary>
		/// Chooses a decoder by video format. BSeriesDecoder1 gets its own decoder, H265 goes to
		/// the FFmpeg56 wrapper, and every other format goes to the FFmpeg52 wrapper. A codec id of
		/// 0 means no mapping exists, so MediaFormatNotSupportedException is thrown. Only the
		/// FFmpeg52 branch gets the resolution-tracking settings and subscribes to SrcSizeChanged.
		/// </summary>
		private void CreateVideoDecoder(StreamInfo streamInfo)
		{
			switch (streamInfo.VideoFormat)
			{
				case StreamFormat.BSeriesDecoder1:
					{
						videoDecoder = new BSeriesVideoDecoder(streamInfo.EncodeType, resolution,
							dstPixelFormat);
						break;
					}
				case StreamFormat.H265:
					{
						FFmpeg56.AVCodecID codecId = streamInfo.VideoFormat.ToFFmpeg56CodecID();
						if (codecId == 0) throw new MediaFormatNotSupportedException(streamInfo.VideoFormat.ToString());
						videoDecoder56 = new VideoDecoder56(codecId, resolution.Width,
							resolution.Height, dstPixelFormat.ToFFmpeg56PixelFormat(), streamInfo.VideoCodecExtraData);
						break;
					}
				default:
					{
						FFmpeg52.CodecID codecId = streamInfo.VideoFormat.ToFFmpeg52CodecID();
						if (codecId == 0) throw new MediaFormatNotSupportedException(streamInfo.VideoFormat.ToString());
						videoDecoder = new VideoDecoder(
							codecId, resolution.Width,
							resolution.Height, dstPixelFormat,
							streamInfo.VideoCodecExtraData)
						{
							IsActualResolutionVariable = isActualResolutionVariable,
							IntervalCheckingActualResolution = intervalCheckingActualResolution
						};
						videoDecoder.SrcSizeChanged += videoDecoder_SrcSizeChanged;
						break;
					}
			}
		}
        
		/// <summary>
		/// Установить ссылку на родительский компонет.
		/// </summary>
		/// <param name="handle">Хэндл родительского компонента.</param>
		protected override void SetPlayWndInvoke(IntPtr handle)
		{
			try
			{
				// Only the first real attachment counts as the first call. Switching to another
				// handle later keeps the current zoom and resizes instead.
				bool isFirstCall = parentControl == null && handle != IntPtr.Zero;

				// Handlers come off the previous control before the new one is attached, so events
				// are never handled twice. The old size is recorded so a size change can be
				// detected below.
				if (parentControl != null)
				{
					parentControl.Resize -= parentControl_Resize;
					if (isScrollMouseEventNeed)
					{
						parentControl.MouseWheel -= videoControl_MouseWheel;
					}
					parentControl.MouseMove -= videoControl_MouseMove;
					parentControl.MouseDown -= videoControl_MouseDown;
					parentControl.MouseUp -= videoControl_MouseUp;
					parentControl.MouseLeave -= videoControl_MouseUp;
					curParentControlSize = parentControl.Size;
				}

				parentControlHandle = handle;
				// Control.FromHandle returns null for a handle that does not belong to a WinForms
				// control. In that case no handlers are attached.
				parentControl = Control.FromHandle(handle);

				if (parentControl != null)
				{
					parentControl.Resize += parentControl_Resize;
					if (isScrollMouseEventNeed)
					{
						parentControl.MouseWheel += videoControl_MouseWheel;
					}
					parentControl.MouseMove += videoControl_MouseMove;
					parentControl.MouseDown += videoControl_MouseDown;
					parentControl.MouseUp += videoControl_MouseUp;
					parentControl.MouseLeave += videoControl_MouseUp;

					if (videoDisplay != null)
					{
						videoDisplay.SetDisplayControl(handle);
					}
					// Picks the pixel format of the monitor that shows the control before any
					// scaler setup, so the format is applied by SetDisplayedArea.
					UpdateDstPixelFormatValue();
					if (isFirstCall)
					{
						// The first attachment computes the base scale and centring. A later
						// attachment runs the resize logic only if the size differs, and marshals
						// it to the UI thread when needed.
						SetBaseTransformParams();
					}
					else if (curParentControlSize != parentControl.Size)
					{
						if (parentControl.InvokeRequired)
						{
							parentControl.Invoke(new EventHandler(parentControl_Resize), new object[] { parentControl, null });
						}
						else
						{
							parentControl_Resize(parentControl, null);
						}
					}
				}

				// The audio renderer needs a window handle, so it is created or rebound only once
				// a real handle is given.
				if (streamInfo.AudioFormat != StreamFormat.NotSupport && handle != IntPtr.Zero)
				{
					AudioDisplayCreate();
				}

				if (isFirstCall)
				{
					// The first attachment reports the initial size to ControlSizeChanged
					// subscribers.
					OnControlSizeChanged(parentControl.Size);
				}
			}
			catch (Exception e)
			{
				// Failures are not thrown back to the caller. The player is marked failed and the
				// exception is published.
				OnPlayerFailed();
				ExceptionManager.Publish(e);
			}
		}

		/// <summary>
		/// Finds the first screen whose bounds intersect the control's on-screen client rectangle,
		/// counting from 0. It takes that monitor's display pixel format. Only the field changes
		/// here; the decoder uses the new format the next time SetDisplayedArea runs.
		/// </summary>
		private void UpdateDstPixelFormatValue()
		{
			//определение на каком мониторе расположен компонент
			int monitorIndex = 0;
			foreach (Screen screen in Screen.AllScreens)
			{
				if (screen.Bounds.IntersectsWith(parentControl.RectangleToScreen(parentControl.ClientRectangle)))
					break;
				monitorIndex++;
			}
			FFmpeg52.PixelFormat displayPixelFormat = RGBDirect3DDisplay.GetDisplayPixelFormat(monitorIndex);
			if (displayPixelFormat != dstPixelFormat)
			{
				dstPixelFormat = displayPixelFormat; //чтоб на залипла старая картинка
			}
		}

		/// <summary>
		/// функция перерассчитывает параетры масштабирования и вывода видео(в случаее, если размер основного окна или ImageCrop),
		/// но не сбрасывает существующий уровень зума и текущее смещение
		/// </summary>
		public void UpdateTransformParam()
		{
			//Расчитываем параметры трансформации видео.
			minScale = (imageMode == ImageCrop.Crop)
				? BaseDisplay.CalculatePictureScaleInscribed(OverlayResolution, parentControl.Width, parentControl.Height)
				: BaseDisplay.CalculatePictureScaleWithoutCrop(OverlayResolution, parentControl.Width, parentControl.Height);

			// The scale of the chosen ImageCrop mode. The resize and mode-change logic compares
			// scale against it.
			defaultScale = BaseDisplay.CalculateBasePictureScale(OverlayResolution, parentControl.Width, parentControl.Height, imageMode);

			// The current zoom is kept, but pushed up to minScale when the new panel size requires
			// more magnification.
			if (scale.Width < minScale.Width)
			{
				scale.Width = minScale.Width;
			}
			if (scale.Height < minScale.Height)
			{
				scale.Height = minScale.Height;
			}

			// The old position is clamped so that the visible area still lies inside the picture
			// at the new area size.
			dAreaLocation = CheckLimits(OverlayResolution,
				CalcDisplayAreaSize(OverlayResolution.Width, OverlayResolution.Height,
					parentControl.Width, parentControl.Height,
					scale), dAreaLocation);

			RectangleF dArea = new RectangleF(dAreaLocation,
				CalcDisplayAreaSize(OverlayResolution.Width, OverlayResolution.Height,
					parentControl.Width, parentControl.Height,
					scale));
			SetDisplayedArea(dArea);
		}

		/// <summary>
		/// Reports whether the user has zoomed away from the mode's default scale. Resize, mode
		/// change and resolution change use it to choose between a full reset and keeping the zoom.
		/// </summary>
		private bool IsScaleDefault()
		{
			return (ExtensionMethods.Abs(ExtensionMethods.Subtraction(scale, defaultScale)).Compare(0.0000001f) < 0);
		}

		public override uint PictureOffsetX
		{
			get
			{
				// Without a display there is no picture offset, so the getter returns 0.
				if (videoDisplay == null) return 0;
				return videoDisplay.PictureOffsetX;
			}
		}

		public override uint PictureOffsetY
		{
			get
			{
				if (videoDisplay == null) return 0;
				return (videoDisplay.PictureOffsetY);
			}
		}

		public bool IsActualResolutionVariable
		{
			get { return isActualResolutionVariable; }
			set
			{
				// Applied to a running FFmpeg52 decoder immediately. A decoder created later gets
				// the value in CreateVideoDecoder.
				if (isActualResolutionVariable != value)
				{
					isActualResolutionVariable = value;
					if (videoDecoder != null)
					{
						videoDecoder.IsActualResolutionVariable = value;
					}
				}
			}
		}

		public ushort IntervalCheckingActualResolution
		{
			get { return intervalCheckingActualResolution; }
			set
			{
				if (intervalCheckingActualResolution != value)
				{
					intervalCheckingActualResolution = value;
					if (videoDecoder != null)
					{
						videoDecoder.IntervalCheckingActualResolution = value;
					}
				}
			}
		}

		#region события контроля размеров

		/// <summary>
		/// Возникает, когда контрол родительского окна масштабируется/таскается в ту или иную сторону.
		/// </summary>
		public event ControlSizeChangedHandler ControlSizeChanged;

		/// <summary>
		/// Вызывается, когда контрол родительского окна масштабируется/таскается в ту или иную сторону.
		/// </summary>
		protected virtual void OnControlSizeChanged(Size controlSize)
		{
			// Handlers receive the player as sender and the control's current size.
			if (ControlSizeChanged != null)
			{
				ControlSizeChanged(this, controlSize);
			}
		}

		#endregion

		/// <summary>
		/// Возникает, когда контрол родительского окна масштабируется/таскается в ту или иную сторону.
		/// </summary>
		protected override void parentControl_Resize(object sender, EventArgs e)
		{
            try
			{
				//Расчитываем параметры трансформации видео.
				if (parentControl == null || videoDisplay == null) return;

				// A ratio above 1.7 means the control shrank sharply, for example from 1000x800 to
				// 500x400. That case, or an unzoomed view, gets the base transform. Other resizes
				// keep the zoom and offset.
				if ((curParentControlSize.VectorLength() / parentControl.Size.VectorLength()) > 1.7 || IsScaleDefault())
				{
					SetBaseTransformParams();
				}
				else
				{
					//перерассчитываем параетры масштабирования и вывода видео,
					//но не сбрасываем существующий уровень зума и текущее смещение
					UpdateTransformParam();
				}

				// Stored after the transform is applied, so the next resize compares against this
				// size.
				curParentControlSize = parentControl.Size;
				OnControlSizeChanged(parentControl.Size);
			}
			catch (Exception ex)
			{
				//попытались сделать полное отображение при ошибке
				ShowAllPicture();

				// The error is wrapped with the name of the parameter being set, and published
				// rather than thrown, because this is an event handler.
				ExceptionManager.Publish(new VideoPlayerParamsSettingException(@"Parent control size", ex));
			}
		}

		/// <summary>
		/// The decoder reports the source frame size. resolution stores it as reported, and
		/// streamInfo stores it with width and height swapped when rotation is on.
		/// </summary>
		protected void videoDecoder_SrcSizeChanged(object sender, VideoResolutionChangeEventArgs e)
		{
			resolution = (VideoResolution)e.Resolution.Clone();
			if (streamInfo != null)
			{
				streamInfo.Resolution = (videoOptions != null && videoOptions.ResolutionRotation)
					? new VideoResolution(e.Resolution.Height, e.Resolution.Width)
					: (VideoResolution)e.Resolution.Clone();
			}
		}

		#region event videoControl_MouseWheel

		/// <summary>
		/// Converts wheel delta to a scale change. For example, +120 adds 0.05 and -240 subtracts
		/// 0.1. When the view starts at least one step away from defaultScale and the new value
		/// falls within one step of it, the value snaps to the default exactly. With default 0.5,
		/// going from 0.57 to 0.52 snaps to 0.5, but leaving 0.5 upward to 0.55 does not snap back.
		/// The scale is then clamped to minScale and has no upper bound.
		/// </summary>
		private void videoControl_MouseWheel(object sender, MouseEventArgs e)
		{
			try
			{
				if (!isZoomOn) return;
				// isDisposed is checked under its own lock, so events that arrive during disposal
				// do nothing.
				lock (isDisposed)
					if ((bool)isDisposed) return;

				//Вычисляем новый масштаб.
				SizeF newScale = scale.Sum(scaleStep * (e.Delta / 120.0f));

				if ((Math.Abs(scale.Width - defaultScale.Width) >= scaleStep) && (Math.Abs(defaultScale.Width - newScale.Width) < scaleStep))
				{
					newScale.Width = defaultScale.Width;
				}
				if (newScale.Width < minScale.Width)
				{
					newScale.Width = minScale.Width;
				}

				if ((Math.Abs(scale.Height - defaultScale.Height) >= scaleStep) && (Math.Abs(defaultScale.Height - newScale.Height) < scaleStep))
				{
					newScale.Height = defaultScale.Height;
				}
				if (newScale.Height < minScale.Height)
				{
					newScale.Height = minScale.Height;
				}

				// Dividing the cursor position by the current scale turns screen pixels into
				// picture units. SetScaleFromPoint uses that as the point to keep fixed.
				SetScaleFromPoint(newScale, e.Location.Division(scale));
			}
			catch (Exception ex)
			{
				//попытались сделать полное отображение при ошибке
				ShowAllPicture();

				ExceptionManager.Publish(ex);
			}
		}

		#endregion

		#region event videoControl_MouseDown

		private void videoControl_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				lock (isDisposed)
					if ((bool)isDisposed) return;

				// Starts a drag. MouseMove measures each step from this point.
				previousMouseLocation = e.Location;
				isMove = true;
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		#endregion

		#region event videoControl_MouseUp

		private void videoControl_MouseUp(object sender, EventArgs e)
		{
			try
			{
				lock (isDisposed)
					if ((bool)isDisposed) return;

				// MouseLeave is wired to this handler too, so a drag also ends when the cursor
				// leaves the control.
				isMove = false;
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		#endregion

		#region event videoControl_MouseMove

		private void videoControl_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				lock (isDisposed)
					if ((bool)isDisposed) return;

				if (parentControl == null) return;

				if (isMove)
				{
					// The previous point minus the current point, divided by scale, is the shift
					// in picture pixels. At scale 2, dragging 100 screen pixels to the right moves
					// the area 50 picture pixels to the left, so the picture follows the cursor.
					// The result is then clamped to the picture bounds.
					SizeF newDAreaSize = CalcDisplayAreaSize(OverlayResolution.Width, OverlayResolution.Height,
						parentControl.Width, parentControl.Height, scale);

					dAreaLocation = CheckLimits(OverlayResolution, newDAreaSize,
						dAreaLocation.Sum(previousMouseLocation.Subtraction(e.Location).Division(scale)));
					//Новое положение и размеры отображаемой области.
					RectangleF dArea = new RectangleF(dAreaLocation, newDAreaSize);

					SetDisplayedArea(dArea);

					// Each move is measured from the last point rather than from the drag start,
					// so the shifts add up step by step.
					previousMouseLocation = e.Location;
				}
			}
			catch (Exception ex)
			{
				//попытались сделать полное отображение при ошибке
				ShowAllPicture();

				ExceptionManager.Publish(ex);
			}
		}

		#endregion

		/// <summary>
		/// Rescales a coordinate from overlay to decoder resolution, rounding halves away from
		/// zero. For example, 3 with decode 1920 and overlay 1280 gives 4.5, which rounds to 5.
		/// </summary>
		private int OverlayResolutionToResolution(int value, int decodeSize, int overlaySize)
		{
			return (int)Math.Round(value * (double)decodeSize / overlaySize, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Сделать отображаемой всю картинку целиком (используется во внутреннем try-catch-блоке)
		/// </summary>
		private void ShowAllPicture()
		{
			// The fallback used by catch blocks: it shows the whole overlay frame at the current
			// scale. Its own errors are published, not thrown, so it cannot break out of the
			// handler that called it.
			try
			{
				SetDisplayedArea(new RectangleF(0, 0,
					OverlayResolution.Width,
					OverlayResolution.Height));
			}
			catch (Exception showallException)
			{
				ExceptionManager.Publish(showallException);
			}
		}

		/// <summary>
		/// Applies a visible area to both the decoder and the display. The area is widened to whole
		/// pixels: floor of the top-left and ceiling of the bottom-right. For example, (10.4, 20.6,
		/// 100.2x50) becomes (10, 20, 101x51). At scale 2 that is converted to a 202x102 output.
		/// The remaining fractional offset, (0.4, 0.6) times 2, rounds to (1, 1) and becomes the
		/// source offset on the display. Edge offsets and the optional scale text are then updated.
		/// </summary>
		private void SetDisplayedArea(RectangleF dArea)
		{
			string scaleString;
			// Scale and parent size are captured once, so every calculation in this call uses the
			// same values.
			SizeF curScale = scale;
			Size curParentSize = parentControl.Size;
			try
			{
				#region Декодированная и отображаемая области

				//Декодированная видеокартинка.
				System.Drawing.Rectangle rsDecode = new Rectangle(
						dArea.Location.Floor(),
						dArea.BottomRigth().Ceiling().Subtraction(dArea.Location.Floor()).ToSize());

				Size newDecodedContentSize = rsDecode.Size.Multiplication(curScale).Round(MidpointRounding.AwayFromZero);
				/*наличие буфера видеодекодера не допускает перерасчёт параметров декодера в момент декодирования/отображения
				* данного изображения с помощью конвертера (Sws_Scale)
				* и отображения с помощью Direct3D*/
				bool decoderLock = false;
				try
				{
					// The ref overload records whether the lock was actually taken, so the finally
					// block releases it only in that case.
					Monitor.Enter(videoDecoderLock, ref decoderLock);
					//Overlayовая видеокартинка.
					System.Drawing.Rectangle rsOverlayed = OverlayResolution != Resolution
								? new Rectangle(
								 OverlayResolutionToResolution(rsDecode.X, Resolution.Width, OverlayResolution.Width),
								 OverlayResolutionToResolution(rsDecode.Y, Resolution.Height,
									 OverlayResolution.Height),
								 OverlayResolutionToResolution(rsDecode.Width, Resolution.Width,
									 OverlayResolution.Width),
								 OverlayResolutionToResolution(rsDecode.Height, Resolution.Height,
									 OverlayResolution.Height))
								: rsDecode;

					if (videoDecoder != null)
						videoDecoder.InitSwsScale(rsOverlayed.Location,
												 rsOverlayed.Size,
												 newDecodedContentSize.Width,
												 newDecodedContentSize.Height, dstPixelFormat, false);
					else if (videoDecoder56 != null)
						videoDecoder56.InitSwsScale(rsOverlayed.Location,
					   rsOverlayed.Size,
					   newDecodedContentSize.Width,
					   newDecodedContentSize.Height,
						   dstPixelFormat.ToFFmpeg56PixelFormat(), false);
				}
				finally
				{
					if (decoderLock)
						Monitor.Exit(videoDecoderLock);
				}
				//сболсываем все кадры в очереди на декодирование - их размеры уже не актуальны
				bool decodeVideoQueueLock = false;
				try
				{
					Monitor.Enter(decodeVideoQueue, ref decodeVideoQueueLock);
					while (decodeVideoQueue.Count > 0)
					{
						DecodedFrame decodedFrame = decodeVideoQueue.Dequeue();
						SetVacantDecodedFrame(decodedFrame);
					}
				}
				finally
				{
					if (decodeVideoQueueLock)
						Monitor.Exit(decodeVideoQueue);
				}

				//Отображаемый видеокартинка.
				Rectangle rsOverlay = CalcDestinationRectangle(
					dArea, curParentSize,
					imageMode);

				//dispRect для видеообласти расчитывается не в размерах компонента
				Rectangle prs = new RectangleF(
					dArea.Location.Subtraction(rsDecode.Location).Multiplication(curScale),
					rsOverlay.Size).Round(MidpointRounding.AwayFromZero);

				if (videoDisplay != null)
				{
					videoDisplay.SetDstRect(rsOverlay, prs);
				}

				// The edge offsets are converted to unsigned values. A negative value makes
				// Convert throw, and the catch below wraps that error.
				pictureOffsetLeft = Convert.ToUInt32(prs.X);
				pictureOffsetTop = Convert.ToUInt32(prs.Y);
				pictureOffsetRight = Convert.ToUInt32(SecureFromRoundError(newDecodedContentSize.Width, prs.Right));
				pictureOffsetBottom = Convert.ToUInt32(SecureFromRoundError(newDecodedContentSize.Height, prs.Bottom));

				scaleString = string.Empty;
				// The scale text appears only when zoomed. In Crop mode both axes are printed,
				// because they can differ; in other modes the width alone is printed.
				if (IsScaleShow)
				{
					scaleString = string.Format(Messages.Scale,
						(imageMode == VideoSource.ImageCrop.Crop)
							? curScale.ToString()
							: curScale.Width.ToString());
				}
				#endregion
				osdStrings[4] = scaleString;
			}
			catch (Exception e)
			{
				// The wrapper carries the area, panel size and both resolutions, so the failing
				// geometry can be reproduced from the log.
				throw new SetDisplayedAreaException(dArea, curParentSize, Resolution, OverlayResolution,
					curScale.ToString(), e);
			}
		}

		/// <summary>
		/// Treats a shortfall of up to one pixel as zero. For example, 202 - 202.6 gives 0, while
		/// 202 - 195 gives 7.
		/// </summary>
		private static float SecureFromRoundError(float value1, float value2)
		{
			var dif = value1 - value2;
			return ((dif < 0) && (dif >= -1) ? 0 : dif);
		}

		/// <summary>
		/// Расчитывает прямоугольник показа
		/// </summary>
		private static Rectangle CalcDestinationRectangle(RectangleF dArea, Size parentControlSize, VideoSource.ImageCrop imageMode)
		{
			// Crop fills the whole control. Other modes letterbox the area to keep its aspect
			// ratio. For example, a 1920x1080 area in an 800x800 control is narrower in ratio, so
			// it gets width 800 and height 800*1080/1920 = 450, centred at Y = 175.
			RectangleF scaledRect = new RectangleF();
			if (imageMode == VideoSource.ImageCrop.Crop)
			{
				scaledRect.Width = parentControlSize.Width;
				scaledRect.Height = parentControlSize.Height;
				scaledRect.X = 0;
				scaledRect.Y = 0;
			}
			else
			{
				//Расчитаем размеры вывода видеокартинки на панели.
				if (dArea.Height / dArea.Width > (float)parentControlSize.Height / parentControlSize.Width)
				{
					scaledRect.Width = CalcDstAreaSize(dArea.Width, dArea.Height, parentControlSize.Height);
					scaledRect.Height = parentControlSize.Height;
				}
				else if (dArea.Height / dArea.Width < (float)parentControlSize.Height / parentControlSize.Width)
				{
					scaledRect.Width = parentControlSize.Width;
					scaledRect.Height = CalcDstAreaSize(dArea.Height, dArea.Width, parentControlSize.Width);
				}
				else
				{
					scaledRect.Width = parentControlSize.Width;
					scaledRect.Height = parentControlSize.Height;
				}

				//Расчитаем смещение в пикселах изображения относительно формы.
				scaledRect.X = (parentControlSize.Width - scaledRect.Width) / 2;
				scaledRect.Y = (parentControlSize.Height - scaledRect.Height) / 2;
			}

			return scaledRect.Round(MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Scales one side to match the panel's opposite side while keeping proportions. For
		/// example, 1080 against 1920 with a panel of 800 gives 450.
		/// </summary>
		private static float CalcDstAreaSize(float displayedAreaSize, float displayedAreaOppositeSize, float panelOppositeSize)
		{
			return panelOppositeSize * displayedAreaSize / displayedAreaOppositeSize;
		}

		/// <summary>
		/// The panel size divided by scale gives the visible picture region, capped at the full
		/// picture. With a 960x540 panel, a 1920x1080 picture at scale 0.5 is shown whole, while at
		/// scale 1 only a 960x540 part is shown.
		/// </summary>
		private static SizeF CalcDisplayAreaSize(float fullPictureWidth, float fullPictureHeight, float panelWidth, float panelHeight, SizeF scale)
		{
			SizeF dAreaSize = new SizeF(panelWidth / scale.Width, panelHeight / scale.Height);
			if (dAreaSize.Width > fullPictureWidth) dAreaSize.Width = fullPictureWidth;
			if (dAreaSize.Height > fullPictureHeight) dAreaSize.Height = fullPictureHeight;
			return dAreaSize;
		}

		/// <summary>
		/// Keeps the anchor point under the cursor while zooming. The formula is old + anchor*(1 -
		/// oldScale/newScale). For example, location 0 and anchor 100 going from scale 1 to 2 gives
		/// 50. Picture point 100 stays at screen x 100: before, 0 + 100/1; after, 50 + 100/2.
		/// </summary>
		private PointF CalcDisplayAreaLocation(PointF oldDisplayAreaLocation, PointF anchor, SizeF oldScale, SizeF newScale)
		{
			return oldDisplayAreaLocation.Sum(anchor.Multiplication(new SizeF(1, 1).Subtraction(oldScale.Division(newScale))));
		}

		public override Rectangle ZoomRect
		{
			get
			{
				// This player manages its zoom through scale and dAreaLocation, so both accessors
				// of the base ZoomRect throw.
				throw new InvalidOperationException("Нельзя использовать ZoomRect в GroundPlayer.");
			}
			set
			{
				throw new InvalidOperationException("Нельзя использовать ZoomRect в GroundPlayer.");
			}
		}

		/// <summary>
		/// Keeps an interval inside [0, full]. For example, with full 1920 and size 960, a position
		/// of 1500 becomes 960, and -20 becomes 0. If the size exceeds the full length, the result
		/// is 0.
		/// </summary>
		private static float CheckLimits(float fullPictureSize, float newSize, float tryPosition)
		{
			if ((tryPosition + newSize) > fullPictureSize) tryPosition = fullPictureSize - newSize;
			return (tryPosition < 0) ? 0 : tryPosition;
		}

		private static PointF CheckLimits(VideoResolution fullPictureSize, SizeF newSize, PointF tryPosition)
		{
			return new PointF(CheckLimits(fullPictureSize.Width, newSize.Width, tryPosition.X),
								 CheckLimits(fullPictureSize.Height, newSize.Height, tryPosition.Y));
		}

		#region Video decoding and rendering stuff

		/// <summary>
		/// Полученеи текущей статистики показа/брака
		/// </summary>
		public GroundPlayerStatistic GetCurrentStatistic()
		{
			GroundPlayerStatistic result = new GroundPlayerStatistic();

			// Audio queues exist only for supported audio formats, so missing ones report zero.
			result.incomingAudioQueueTotal = incomingAudioQueue != null ? incomingAudioQueue.Count : 0;
			result.incomingAudioQueueVacantTotal = incomingAudioVacantFrameQueue != null ? incomingAudioVacantFrameQueue.Count : 0;

			result.incomingVideoQueueTotal = incomingVideoQueue.Count;
			result.incomingVideoQueueVacantTotal = incomingVideoVacantFrameQueue.Count;

			result.decodeVideoQueueTotal = decodeVideoQueue.Count;
			result.decodeVideoQueueVacantTotal = decodeVacantFrameQueue.Count;

			return result;
		}

		/// <summary>
		/// Returns a copy of the oldest decoded frame without removing it from the queue. If none
		/// is queued, it waits up to 500 ms for a render signal and checks once more, then returns
		/// null if the queue is still empty.
		/// </summary>
		public override Bitmap GetPicture()
		{
			lock (decodeVideoQueue)
			{
				if (decodeVideoQueue.Count > 0)
				{
					return CreateBitMapRfomFrameInDecodeVideoQueue();
				}
			}

			if (commandRenderVideoSemaphore.WaitOne(500))
			{
				lock (decodeVideoQueue)
				{
					if (decodeVideoQueue.Count > 0)
					{
						return CreateBitMapRfomFrameInDecodeVideoQueue();
					}
					return null;
				}
			}
			return null;
		}

		private Bitmap CreateBitMapRfomFrameInDecodeVideoQueue()
		{
			DecodedFrame decodedFrame = decodeVideoQueue.Peek();
			if (decodedFrame != null)
			{
				int width = 0;
				int height = 0;
				// The bitmap takes the decoder's output size. The decoded buffer was produced at
				// that size by the scaler.
				if (videoDecoder != null)
				{
					width = videoDecoder.DstWidth;
					height = videoDecoder.DstHeight;
				}
				else if (videoDecoder56 != null)
				{
					width = videoDecoder56.DstWidth;
					height = videoDecoder56.DstHeight;
				}
				// The wrapping Bitmap reads the frame's unmanaged buffer directly, so a managed copy
				// is returned while the queue lock still protects that DecodedFrame.
				using (Bitmap source = new Bitmap(width, height, decodedFrame.Content_Linesize[0], PixelFormat.Format32bppRgb, decodedFrame.Content_Ptr[0]))
				{
					return new Bitmap(source);
				}
			}
			return null;
		}

		protected override bool IsNeedDrowTitle()
		{
			// A title is also drawn when a non-default scale has to be shown.
			return base.IsNeedDrowTitle() || IsScaleShow;
		}

		public bool IsZoomOn
		{
			get { return isZoomOn; }
			set { isZoomOn = value; }
		}


		public override bool IsImageCropEnabled
		{
			get
			{
				return base.IsImageCropEnabled;
			}
			set
			{
				// Maps the flag onto a mode through ImageMode, which recomputes the transform.
				// True gives SolidResize, and false gives NotUseAspectRatio.
				if (value != IsImageCropEnabled)
				{
					isImageCropEnabled = value;
					ImageMode = (value) ? ImageCrop.SolidResize : ImageCrop.NotUseAspectRatio;
				}
			}
		}

		/// <summary>
		/// Внешний вид изображения.
		/// </summary>
		public VideoSource.ImageCrop ImageMode
		{
			get { return imageMode; }
			set
			{
				// In an unzoomed view, a mode change fully resets to the new mode's base
				// transform. In a zoomed view only defaultScale is recomputed, so the zoom stays
				// and the wheel's snap target moves. Failures show the whole picture and are
				// rethrown to the caller.
				if (value != imageMode)
				{
					imageMode = value;
					isImageCropEnabled = (value == VideoSource.ImageCrop.SolidResize);
					//перерассчитываем параетры масштабирования и вывода видео,
					//но не сбрасываем существующий уровень зума и текущее смещение
					if (parentControl != null)
					{
						try
						{
							if (IsScaleDefault())
							{
								SetBaseTransformParams();
							}
							else
							{

								defaultScale = BaseDisplay.CalculateBasePictureScale(OverlayResolution, parentControl.Width, parentControl.Height, imageMode);
							}
						}
						catch (Exception e)
						{
							//попытались сделать полное отображение при ошибке
							ShowAllPicture();
							throw e;
						}
					}
				}
			}
		}

		public SizeF Scale
		{
			get
			{
				return scale;
			}
		}

		/// <summary>
		/// Устанавливает масштаб в изменяемой точке.
		/// Применение этого метода для установки минимального и максимального масштаба негативно скажется на функции WheelMouse
		/// </summary>
		public void SetScaleFromPoint(SizeF newScale, PointF anchor)
		{
			//напрвление скроллинга колесика никак не отделяется до входа в данную функцию
			if (parentControl.IsNull()) return;
			//Новые размеры отображаемой области.
			SizeF newDAreaSize = CalcDisplayAreaSize(OverlayResolution.Width, OverlayResolution.Height,
				parentControl.Width, parentControl.Height, newScale);

			// The new location is computed from the old scale before scale is replaced. The order
			// matters because CalcDisplayAreaLocation needs both the old and the new scale.
			dAreaLocation = CheckLimits(OverlayResolution, newDAreaSize, CalcDisplayAreaLocation(dAreaLocation, anchor, scale, newScale));
			//Задаем рассчитанный масштаб и положение изображения.
			scale = newScale;
			//Новое положение и размеры отображаемой области.
			RectangleF dArea = new RectangleF(dAreaLocation, newDAreaSize);

			SetDisplayedArea(dArea);
		}

		#endregion
		/// <summary>
		/// Рассчитывает базовые параметры трансформации видео
		/// </summary>
		public void SetBaseTransformParams()
		{
			if (parentControl == null) return;
			//Расчитываем параметры трансформации видео.
			minScale = (imageMode == VideoSource.ImageCrop.Crop)
				? BaseDisplay.CalculatePictureScaleInscribed(OverlayResolution, parentControl.Width, parentControl.Height)
				: BaseDisplay.CalculatePictureScaleWithoutCrop(OverlayResolution, parentControl.Width, parentControl.Height);

			// Both the current and the default scale are reset. The visible area is centred: a
			// 960x540 area of a 1920x1080 picture starts at (480, 270).
			defaultScale = scale = BaseDisplay.CalculateBasePictureScale(OverlayResolution, parentControl.Width, parentControl.Height, imageMode);

			SizeF newDAreaSize = CalcDisplayAreaSize(OverlayResolution.Width, OverlayResolution.Height,
				parentControl.Width, parentControl.Height, scale);
			//Новое положение и размеры отображаемой области.
			dAreaLocation = new PointF(
				(OverlayResolution.Width - newDAreaSize.Width) / 2,
				(OverlayResolution.Height - newDAreaSize.Height) / 2);
			RectangleF dArea = new RectangleF(dAreaLocation, newDAreaSize);

			SetDisplayedArea(dArea);
		}
		#region интерфейс IPlayer

		#region свойства IPlayer

		public override bool Visible
		{
			get { return isVisible; }
			set
			{
				// RenderVideo and DecodeAndRenderAudio check this flag, and skip showing or
				// playing frames while it is false.
				isVisible = value;
				if (videoDisplay != null) videoDisplay.Visible = isVisible;
			}
		}

		private bool IsScaleShow
		{
			get
			{
				return !IsScaleDefault();
			}
		}
		#endregion

		#region методы IPlayer


		#region управление видеотреадами (decodeVideoThread, renderVideoThread, decodeAudioThread)

		/// <summary>
		/// Запускает поток декодирования видеофрейма в отдельном потоке и поток его отображения в другом потоке.
		/// </summary>
		public override void Start()
		{
			#region clear queues

			// Clearing is done only if the gate becomes free within 100 ms; otherwise the queue is
			// left as it is. Passing the full count allows every queued frame to be dropped.
			if (isIncomingVideoQueueFree.WaitOne(100, false))
			{
				try
				{
					#region clear INPUT queues

					ClearIncomingQueues(incomingVideoQueue.Count);

					#endregion
				}
				finally
				{
					isIncomingVideoQueueFree.Set();
					// Both flags are reset even if nothing was cleared, so playback after Start
					// waits for a key frame.
					isIntraFrameReceived = false;
					isIncomingQueueEmptyAfterClear = true;
				}
			}

			// Audio is cleared under its own gate. Its frames are disposed rather than returned to
			// the pool.
			if (isIncomingAudioQueueFree.WaitOne(100, false))
			{
				try
				{
					//clear INPUT queue
					ClearIncomingAudioQueueAndDisposeAllFrames();
				}
				finally
				{
					isIncomingAudioQueueFree.Set();
				}
			}
			#endregion

			base.Start();
		}
		#endregion


		/// <summary>
		/// Обработка получение видеофрейма. Постановка видеофрейма в очередь на обработку.
		/// </summary>
		/// <param name="nativeFrame">Видеофрейм, полученный от проигрывателя трансляции.</param>
		public override void PlayFrame(object nativeFrame)
		{
			// Frames arriving after disposal, or while the status is not Run, are discarded.
			if (isGeneralStop) return;

			if (_status != PlayerStatus.Run) return;

			BaseFrame frame = nativeFrame as BaseFrame;

			if (frame == null) return;

			#region retrieving and checking gop-group size and video frames duration once
			if (frame.Type == FrameType.I_Frame || frame.Type == FrameType.P_Frame)
			{
				if (referenceGopGroupSize == 0)
				{
					if (frame.Type == FrameType.I_Frame)
					{

						if (gopGroupCalculator[0] > 0)
						{
							if (!gopGroupCalculator.Any(c => c != gopGroupCalculator[0]))
							{
								referenceGopGroupSize = gopGroupCalculator[0];
								if (log.IsDebugEnabled)
									log.Debug(String.Format(@"Для камеры {0}:{1} рассчитан эталонный размер gop-группы: {2}", conParams.ip, conParams.port, referenceGopGroupSize));
							}
						}
						if (referenceGopGroupSize == 0)
						{
							for (int i = gopGroupCalculator.Length - 1; i > 0; i--)
							{
								gopGroupCalculator[i] = gopGroupCalculator[i - 1];
							}
						}
						gopGroupCalculator[0] = 1;
					}
					else
					{
						gopGroupCalculator[0]++;
					}
				}

				if (referenceVideoFrameDuration == 0)
				{
					// Learns the frame duration: the reference is fixed once ten consecutive gaps
					// are equal, for example ten 40-tick gaps give 40. The first frame only
					// records its timestamp. The gaps are unsigned, so a timestamp lower than the
					// previous one wraps to a very large gap.
					if (previousTimestamp > 0)
					{
						videoFrameDurationCalculator[0] = frame.TimeStamp - previousTimestamp;
						if (!videoFrameDurationCalculator.Any(c => c != videoFrameDurationCalculator[0]))
						{
							referenceVideoFrameDuration = videoFrameDurationCalculator[0];
							if (log.IsDebugEnabled)
								log.Debug(String.Format(@"Для камеры {0}:{1} рассчитана эталонная продолжительность видеофрейма: {2}", conParams.ip, conParams.port, referenceVideoFrameDuration));
						}
						else
						{
							for (int i = videoFrameDurationCalculator.Length - 1; i > 0; i--)
							{
								videoFrameDurationCalculator[i] = videoFrameDurationCalculator[i - 1];
							}
						}
					}
					previousTimestamp = frame.TimeStamp;
				}
			}
			#endregion

			// After a clear, everything up to the next I-frame, IDR frame or sync frame is
			// dropped, so the decoder never starts on a dependent frame.
			if (isIncomingQueueEmptyAfterClear &&
				 frame.Type != FrameType.I_Frame && frame.Type != FrameType.AudioVideoSync
				 && frame.Type != FrameType.VFrame_IDR)
				return;
			isIncomingQueueEmptyAfterClear = false;
			#region video content

			if (frame.IsVideo || frame.Type == FrameType.AudioVideoSync || frame.Type == FrameType.VFrame_IDR)
			{
				// If the gate is not free within 40 ms, for example during a clear, this video
				// frame is dropped rather than blocking the caller.
				if (isIncomingVideoQueueFree.WaitOne(40, false))
				{
					try
					{
						try
						{
							CoreFrame coreFrame = GetVacantIncomingVideoFrame();
							coreFrame.Fill(frame);
							coreFrame.FrameTime = frame.FrameTime;
							lock (incomingVideoQueue)
							{
								incomingVideoQueue.Enqueue(coreFrame);
							}
							// Released only after the frame is enqueued, so DecodeVideo never
							// wakes to an empty queue for this frame.
							incomingVideoSemaphore.Release();
						}
						catch (ThreadAbortException ex)
						{
							throw ex;
						}
						catch (Exception ex)
						{
							throw new VideoFrameIncomingException(conParams, ex);
						}
					}
					finally
					{
						isIncomingVideoQueueFree.Set();
					}
				}
			}
			#endregion
			#region audio content

			// Audio waits only 5 ms for its gate. A busy gate drops the audio frame.
			if (isAudioOn && frame.IsAudio && incomingAudioQueue != null && isIncomingAudioQueueFree.WaitOne(5, false))
			{
				try
				{
					try
					{
						CoreFrame coreFrame = GetVacantIncomingAudioFrame();
						coreFrame.Fill(frame);
						lock (incomingAudioQueue)
						{
							incomingAudioQueue.Enqueue(coreFrame);
						}
						incomingAudioSemaphore.Release();
					}
					catch (ThreadAbortException ex)
					{
						throw ex;
					}
					catch (Exception ex)
					{
						throw new AudioFrameIncomingException(conParams, ex);
					}
				}
				finally
				{
					isIncomingAudioQueueFree.Set();
				}
			}
			#endregion
		}
		#region Incoming video

		/// <summary>
		/// Reuses a pooled frame when one is free. With an empty pool and a full queue,
		/// ClearIncomingQueues(1) drops frames into the pool and one of them is reused. Otherwise a
		/// new frame is allocated.
		/// </summary>
		protected CoreFrame GetVacantIncomingVideoFrame()
		{
			lock (incomingVideoVacantFrameQueue)
			{
				if (incomingVideoVacantFrameQueue.Count > 0)
				{
					return incomingVideoVacantFrameQueue.Dequeue();
				}
			}

			lock (incomingVideoQueue)
			{
				if (incomingVideoQueue.Count >= incomingQueueCapacity)
				{
					ClearIncomingQueues(1);
					return incomingVideoVacantFrameQueue.Dequeue();
				}
				else
				{
					return new CoreFrame();
				}
			}
		}

		protected void SetVacantIncomingVideoFrame(CoreFrame frame)
		{
			lock (incomingVideoVacantFrameQueue)
			{
				incomingVideoVacantFrameQueue.Enqueue(frame);
			}
		}
		#endregion

		#region Incoming Audio

		/// <summary>
		/// Audio has no capacity check here. The audio queue's size is bounded only by how fast
		/// DecodeAndRenderAudio drains it.
		/// </summary>
		protected CoreFrame GetVacantIncomingAudioFrame()
		{
			lock (incomingAudioVacantFrameQueue)
			{
				if (incomingAudioVacantFrameQueue.Count > 0)
				{
					return incomingAudioVacantFrameQueue.Dequeue();
				}
				else
				{
					return new CoreFrame();
				}
			}
		}

		protected void SetVacantIncomingAudioFrame(CoreFrame frame)
		{
			lock (incomingAudioVacantFrameQueue)
			{
				incomingAudioVacantFrameQueue.Enqueue(frame);
			}
		}
		#endregion

		/// <summary>
		/// Frames are taken from the head and pooled until at least removableFrameCount are gone
		/// and the last one removed is an I-frame, or the queue is empty. For example, with count
		/// 1, [P P I P] loses P, P and I, which leaves [P]. Sync frames are not pooled: the last
		/// one seen goes back on the queue. Without one, a decoder reset is requested.
		/// </summary>
		private void ClearIncomingQueues(int removableFrameCount)//!!!Нельзя вызывать иначе, как если ты до этого выполнил isIncomingQueueFree.WaitOne
		{
			DateTime timeStamp = DateTime.MinValue;
			int removedCount = 0;
			try
			{
				lock (incomingVideoQueue)
				{
					if (incomingVideoQueue.Count == 0) return;

					isIntraFrameReceived = false;
					CoreFrame iFrame = null;

					while (incomingVideoQueue.Count > 0)
					{
						CoreFrame frame = incomingVideoQueue.Dequeue();
						timeStamp = frame.FrameTime;
						if (frame.Type != FrameType.AudioVideoSync)
						{
							SetVacantIncomingVideoFrame(frame);
							removedCount++;
						}
						else
							iFrame = frame;
						// A zero-timeout wait takes one count per dequeued frame, so the semaphore
						// stays equal to the queue length.
						incomingVideoSemaphore.WaitOne(0, false);

						if (frame.Type == FrameType.I_Frame && removedCount >= removableFrameCount) break;
					}

					// If frames remain after the clear, PlayFrame does not need to wait for a key
					// frame. DecodeVideo still waits, because isIntraFrameReceived was reset
					// above.
					isIncomingQueueEmptyAfterClear = incomingVideoQueue.Count == 0;
					if (iFrame != null)
					{
						incomingVideoQueue.Enqueue(iFrame);
						incomingVideoSemaphore.Release();
					}
					else //если интры нету - данные из очереди, если там были, не будут корректно отображены даже не смотря на совпадения resolution - так как там есть данные, которые не проинициализируются в буфере декодера
						isResetVideoDecoderNeed = true;
				}
			}
			catch (ThreadAbortException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new InputVideoQueueClearException(ex);
			}
			// Audio frames up to the time of the last removed video frame are dropped, so audio
			// resumes together with the video.
			if (incomingAudioQueue != null && isIncomingAudioQueueFree.WaitOne(100, false))
			{//считается, что в очереди гарантия наличия только аудио фреймов
				try
				{
					lock (incomingAudioQueue)
					{
						try
						{
							while (incomingAudioQueue.Count > 0)
							{
								//поиск аудиофрейма, идущего за последним - удаленным (removed) видеофреймом - без этого - начало проигрывания с середины

								CoreFrame currentAudioFrame = incomingAudioQueue.Peek();

								// Frames are stored in arrival order, so the first frame later
								// than the cut-off ends the scan.
								if (currentAudioFrame.FrameTime > timeStamp)
								{
									break;
								}

								currentAudioFrame = incomingAudioQueue.Dequeue();
								SetVacantIncomingAudioFrame(currentAudioFrame);
							}

						}
						catch (ThreadAbortException ex)
						{
							throw ex;
						}
						catch (Exception ex)
						{
							throw new InputAudioQueueClearException(ex);
						}
					}
				}
				finally
				{
					isIncomingAudioQueueFree.Set();
				}
			}
		}

		/// <summary>
		/// Декодирование видеопотока
		/// </summary>
		private void DecodeVideo()
		{
			// Decodes frames until isGeneralStop is set. The 500 ms wait lets the loop notice
			// shutdown when no frames arrive. Each frame goes back to the pool in the finally
			// block, whichever branch ran, including continue and exceptions.
			int decodedFrameSize = 0;

			IntPtr framePtr = IntPtr.Zero;
			int gopGroupFrameCount = 0;

			while (!isGeneralStop)
			{
				if (incomingVideoSemaphore.WaitOne(500, false))
				{
					CoreFrame curFrame = null;
					try
					{
						if (!isGeneralStop)
						{
							FrameType type = FrameType.NotFrame;
							int currFrameLength = 0;

							lock (incomingVideoQueue)
							{
								if (incomingVideoQueue.Count > 0)
								{
									curFrame = incomingVideoQueue.Dequeue();
								}
							}


							if (curFrame != null && curFrame.VideoFormat == StreamFormat.H264endOfSequence)
							{
								// End-of-sequence data is not decoded. It goes straight to the
								// render queue with its own pointer and stride.
								PutFrameToDecodeQueue(curFrame.Length, curFrame.ContentPtr, curFrame.Stride);
								continue;
							}
							if (curFrame != null && curFrame.Type == FrameType.AudioVideoSync)
							{
								// A sync frame resets the decoder and the audio renderer, and
								// clears any pending reset request. The frame itself is not
								// decoded.
								lock (videoDecoderLock)
								{
									if (videoDecoder != null)
										videoDecoder.Reset();
									else if (videoDecoder56 != null)
										videoDecoder56.Reset();

								}
								if (audioRenderer != null)
									audioRenderer.Reset();

								isResetVideoDecoderNeed = false;
								continue;
							}
							if (curFrame != null)
							{
								//hack для случая потребления из p2p без reset
								if (isIntraFrameReceived || curFrame.Type == FrameType.I_Frame || curFrame.Type == FrameType.VFrame_IDR)
								{
									type = curFrame.Type;
									currFrameLength = curFrame.Length;

									if (type == FrameType.I_Frame)
									{
										isIntraFrameReceived = true;
									}
								}
							}


							//в curFrame <> null могут быть данные кадра не интересующего нас формата, тогда currFrameSize = 0 при этом неопустое значение curFrame не помешает запустить декодер раньше времени
							if (currFrameLength != 0)
							{
								//Устанавливаем блокировку, чтобы избежать переполнения, если видеопоток идет, а пользователь меняет размер окна и тем самым меняет размер конвертера данных (неважно
								lock (videoDecoderLock)//достоверно что конвертер лежит в декодере, буфер и конвертер определены в библиотеке декодера)
								{
									lock (curFrame)//для синхронизации с показом
									{
										// Runs only when control is on and both references are
										// learned. An I-frame that ends a short group requests a
										// reset and restarts the count at 1. A gap over
										// duration×GOP size requests a reset; for example, 40×25
										// gives 1000. Otherwise the count grows. With a reference
										// of 4, the fifth frame of a group requests a reset and is
										// skipped, along with any frames after it.
										if (isGopGroupSizeControlled && referenceGopGroupSize > 0 && referenceVideoFrameDuration > 0)
										{
											if (curFrame.Type == FrameType.I_Frame)
											{
												if (gopGroupFrameCount > 0 && gopGroupFrameCount < referenceGopGroupSize)
												{
													isResetVideoDecoderNeed = true;
												}
												gopGroupFrameCount = 1;
											}

											else if (previousTimestamp > 0 && curFrame.TimeStamp - previousTimestamp > referenceVideoFrameDuration * referenceGopGroupSize)
											{
												previousTimestamp = curFrame.TimeStamp;
												isResetVideoDecoderNeed = true;
											}
											else
											{
												gopGroupFrameCount++;
												if (gopGroupFrameCount == referenceGopGroupSize + 1)
												{
													isResetVideoDecoderNeed = true;
												}
												if (gopGroupFrameCount > referenceGopGroupSize)
												{
													previousTimestamp = curFrame.TimeStamp;
													continue;
												}
											}
										}

										// A pending reset is applied only on an I-frame. Other
										// frames are skipped until one arrives, because they
										// depend on data the decoder no longer has.
										if (isResetVideoDecoderNeed)
										{
											if (curFrame.Type == FrameType.I_Frame)
											{
												if (videoDecoder != null)
													videoDecoder.Reset();
												else if (videoDecoder56 != null)
													videoDecoder56.Reset();
												if (audioRenderer != null)
													audioRenderer.Reset();
												isResetVideoDecoderNeed = false;
											}
											else
											{
												previousTimestamp = curFrame.TimeStamp;
												continue;
											}
										}

										framePtr = IntPtr.Zero;
										if (videoDecoder != null)
											framePtr = videoDecoder.DecodeFrameToPtr(curFrame.ContentPtr, currFrameLength,
													type == FrameType.I_Frame, out decodedFrameSize);
										else if (videoDecoder56 != null)
											framePtr = videoDecoder56.DecodeFrameToPtr(curFrame.ContentPtr, currFrameLength,
													type == FrameType.I_Frame, out decodedFrameSize);
									} //end lock curFrame

									// A null pointer or a size of zero means the decoder produced
									// no picture for this packet.
									if (framePtr != IntPtr.Zero && decodedFrameSize > 0)
									{
										VideoResolution decoderOverlayResolution = null;
										if (videoDecoder != null)
										{
											decoderOverlayResolution = videoDecoder.OverlayResolution;
										}
										else if (videoDecoder56 != null)
										{
											decoderOverlayResolution = videoDecoder56.OverlayResolution;
										}
										// When the decoder reports a new output resolution, the
										// player adopts it and recomputes the transform instead of
										// queuing this frame. The frame is dropped, and the next
										// one is decoded with the new scaler settings. This check
										// is skipped when the overlay resolution was forced.
										if (!isOverlayResolutionForceSet && decoderOverlayResolution != null && overlayResolution != decoderOverlayResolution)
										{
											OverlayResolution = (VideoResolution)decoderOverlayResolution.Clone();
											try
											{
												if (IsScaleDefault())
												{
													SetBaseTransformParams();
												}
												else
												{
													UpdateTransformParam();
												}
											}
											catch (Exception)
											{
												ShowAllPicture();
												throw;
											}
										}
										else
										{
											int stride = 0;
											if (videoDecoder != null)
											{
												stride = videoDecoder.Dst_Stride;
											}
											else if (videoDecoder56 != null)
											{
												stride = videoDecoder56.Dst_Stride;
											}
											PutFrameToDecodeQueue(decodedFrameSize, framePtr, stride);
										}
									}
								} //end lock videoDecoderLock

							}//end currFrameSize != 0
						}//end !isGeneralStop
					}
					catch (ThreadAbortException)
					{
						break;
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(new DeviceVideoFrameDecodingException(conParams, ex));
					}
					finally
					{
						if (curFrame != null)
						{
							SetVacantIncomingVideoFrame(curFrame);
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the decoder's output into a pooled frame, because the decoder reuses its own
		/// buffer. The frame is tagged with the overlay resolution of that moment. The render
		/// semaphore is released after the enqueue, so RenderVideo finds the frame.
		/// </summary>
		private void PutFrameToDecodeQueue(int decodedFrameSize, IntPtr frame_ptr, int dstStride)
		{
			DecodedFrame decodedFrame = GetVacantDecodedFrame();

			decodedFrame.Fill(frame_ptr, dstStride, decodedFrameSize);
			decodedFrame.OverlayResolution = (VideoResolution)overlayResolution.Clone();

			lock (decodeVideoQueue)
			{
				decodeVideoQueue.Enqueue(decodedFrame);
			}
			commandRenderVideoSemaphore.Release();
		}

		/// <summary>
		/// Вывод видеокадра.
		/// </summary>
		private void RenderVideo()
		{
			// Shows decoded frames until isGeneralStop is set. Each dequeued frame returns to the
			// pool in the finally block, even when it is not shown because the player is hidden or
			// has no parent.
			while (!isGeneralStop)
			{
				if (commandRenderVideoSemaphore.WaitOne(500, false))
				{
					DecodedFrame decodedFrame = null;
					try
					{
						if (!isGeneralStop)
						{
							lock (decodeVideoQueue)
							{
								if (decodeVideoQueue.Count > 0)
								{
									decodedFrame = decodeVideoQueue.Dequeue();
								}
							}

							if (decodedFrame != null && isVisible && parentControl != null)
							{
								lock (decodedFrame)//для корректного отображения в последующем размещении кадра в дескрипторе памяти,указаанном в Direct3D::AddFrame
								{
									try
									{
										VideoResolution videoResolution;
										// The size given to the OSD drawing is the decoder's
										// output size. With no decoder, the parent control's size
										// is used.
										if (videoDecoder != null)
										{
											videoResolution = new VideoResolution(videoDecoder.DstWidth, videoDecoder.DstHeight);
										}
										else if (videoDecoder56 != null)
										{
											videoResolution = new VideoResolution(videoDecoder56.DstWidth, videoDecoder56.DstHeight);
										}
										else
										{
											Size s = parentControl.Size;
											videoResolution = new VideoResolution(s.Width, s.Height);
										}

										SetTitleIntoFrame(videoResolution,
														 PixelFormat.Format32bppPArgb, decodedFrame.ContentPtr, decodedFrame.Content_Linesize);
									}
									catch (ThreadAbortException)
									{
										break;
									}
									catch (Exception ex)
									{
										ExceptionManager.Publish(new OSDShowException(ex));
									}

									if (videoDisplay != null)
									{
										// The frame is shown with the overlay resolution recorded
										// when it was queued, not the current one.
										videoDisplay.ShowFrame(decodedFrame.Content_Ptr[0],
											decodedFrame.DataSize, decodedFrame.Content_Linesize[0], decodedFrame.OverlayResolution);
									}
								}
								displayedFramesCount++;
							}
						}
					}
					catch (ThreadAbortException)
					{
						break;
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(new VideoFramePlayException(conParams, ex));
					}
					finally
					{
						if (decodedFrame != null)
						{
							SetVacantDecodedFrame(decodedFrame);
						}
					}
				}
			}
		}

		private void DecodeAndRenderAudio()
		{
			// Grows on demand, either by the decoder through ref or by the copy below. It is
			// reused across frames.
			byte[] dstAudio = new byte[1];
			while (!isGeneralStop)
			{
				if (incomingAudioSemaphore.WaitOne(500, false))
				{
					CoreFrame frame = null;
					try
					{
						// The queue count is checked before the lock is taken. The dequeue runs
						// under the lock.
						if (!isGeneralStop && incomingAudioQueue.Count > 0)
						{
							lock (incomingAudioQueue)
							{
								frame = incomingAudioQueue.Dequeue();
								// Hidden or muted players still dequeue and recycle audio frames.
								// They skip only decoding and playback.
								if (isAudioOn && isVisible)
								{
									int length = 0;
									if (audioDecoder != null)
									{
										if (frame.ContentPtr != IntPtr.Zero)
										{
											length = audioDecoder.DecodeFrame(frame.ContentPtr, frame.Length, ref dstAudio);
										}
										else
										{
											length = audioDecoder.DecodeFrame(frame.Content, frame.Length, ref dstAudio);
										}
									}
									else
									{
										// Without an audio decoder the bytes are copied and played
										// as they are, from unmanaged or managed storage as
										// available.
										if (dstAudio.Length < frame.Length)
										{
											dstAudio = new byte[frame.Length];
										}
										if (frame.ContentPtr != IntPtr.Zero)
										{
											Marshal.Copy(frame.ContentPtr, dstAudio, 0, frame.Length);
										}
										else
										{
											Buffer.BlockCopy(frame.Content, 0, dstAudio, 0, frame.Length);
										}
										length = frame.Length;
									}
									if (isAudioOn && length > 0 && audioRenderer != null)
									{
										audioRenderer.Sound(avParameters.audioSamplesPerSec, dstAudio, length, 0, 1);
									}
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
						ExceptionManager.Publish(new AudioFramePlayException(conParams, ex));
					}
					finally
					{
						if (frame != null)
						{
							SetVacantIncomingAudioFrame(frame);
						}
					}
				}
			}
		}

		private void AudioDisplayCreate()
		{
			try
			{
				// Prefers the application's main form as the sound window. It falls back to the
				// form that contains the parent control.
				IntPtr handle = ApplicationEnviroment.ApplicationEnviroment.MainFormHandle;
				if (handle == IntPtr.Zero && (parentControl != null))
				{
					handle = parentControl.FindForm().Handle;
				}
				if (handle != IntPtr.Zero)
				{
					if (audioRenderer != null)
					{
						audioRenderer.SetPlayWnd(handle);
					}
					else
					{
						// A new renderer starts at its maximum volume. An existing one is only
						// rebound to the new window.
						audioRenderer = AudioDirectRenderer.GetInstance(handle);
						audioRenderer.Volume = audioRenderer.VolumeMax;
					}
				}
				else
				{
					// The error is published as an audio initialisation failure rather than
					// thrown, so video keeps working without sound.
					throw new MainFormHandleMissingException();
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(new AudioPlayerInitException(ex));
			}
		}


		/// <summary>
		/// Reuses a pooled frame first. If the render queue already holds two frames, its oldest
		/// frame is taken over before it is shown, and one render signal is consumed so the
		/// semaphore matches the queue. Otherwise a new frame is allocated.
		/// </summary>
		protected DecodedFrame GetVacantDecodedFrame()
		{
			lock (decodeVacantFrameQueue)
			{
				if (decodeVacantFrameQueue.Count > 0)
				{
					return decodeVacantFrameQueue.Dequeue();
				}
			}

			lock (decodeVideoQueue)
			{
				if (decodeVideoQueue.Count >= 2)
				{
					commandRenderVideoSemaphore.WaitOne(0, false);
					return decodeVideoQueue.Dequeue();
				}
				else
				{
					return new DecodedFrame();
				}
			}
		}

		protected void SetVacantDecodedFrame(DecodedFrame frame)
		{
			lock (decodeVacantFrameQueue)
			{
				decodeVacantFrameQueue.Enqueue(frame);
			}
		}

		/// <summary>
		/// A decoded picture in unmanaged memory owned by this object, with up to three planes.
		/// Length reads and writes the first plane's line size, not its byte count. Dispose frees
		/// every plane.
		/// </summary>
		protected class DecodedFrame : BaseFrame, IDisposable
		{
			public VideoResolution OverlayResolution { get; set; }

			public IntPtr[] Content_Ptr { get { return content_ptr; } }
			public override IntPtr ContentPtr
			{
				get
				{
					return content_ptr[0];
				}
				set
				{
					content_ptr[0] = value;
				}
			}

			public int[] Content_Linesize { get { return content_linesize; } }

			public override int Length
			{
				get
				{
					return content_linesize[0];
				}
				set
				{
					content_linesize[0] = value;
				}
			}

			private IntPtr[] content_ptr = { IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };

			private int[] content_linesize = new int[3];

			private int dataSize;

			public DecodedFrame()
			{
			}
			public int DataSize
			{
				get { return dataSize; }
			}

			/// <summary>
			///  Копирует декодированный кадр в собственный буфер
			/// </summary>
			public void Fill(IntPtr data, int lineSize, int dataSize)
			{
				// The buffer only grows, so DataSize reports the allocated capacity, which can
				// exceed the bytes copied by a later, smaller Fill. For example, Fill with 8 MB
				// and then 4 MB keeps the 8 MB buffer.
				if (this.dataSize < dataSize) //выделяем память для хранения декодированного кадра
				{
					if (content_ptr[0] != IntPtr.Zero)
					{
						Marshal.FreeHGlobal(content_ptr[0]);
					}
					this.dataSize = dataSize;
					content_ptr[0] = Marshal.AllocHGlobal(this.dataSize);
				}
				//Копирование исходного изображения в выходное.
				unsafe { Buffer.MemoryCopy((void*)data, (void*)content_ptr[0], dataSize, dataSize); }
				content_linesize[0] = lineSize;
			}

			public void Fill(IntPtr[] data, int[] lineSize, int videoHeight)
			{
				for (int i = 0; i < content_ptr.Length; i++)
				{
					// The first plane has full height, and the other planes half height. With
					// height 1080 and line sizes 1920 and 960, the sizes are 2,073,600 and 518,400
					// bytes.
					int size = lineSize[i] * ((i == 0) ? videoHeight : videoHeight / 2);

					// Reallocation depends on line size growth, not on height, so a taller frame
					// with the same line size reuses the old buffer.
					if (content_linesize[i] < lineSize[i])
					{	// выделяем память для хранения декодированного кадра

						if (content_ptr[i] != IntPtr.Zero)
						{
							Marshal.FreeHGlobal(content_ptr[i]);
						}
						content_linesize[i] = lineSize[i];
						content_ptr[i] = Marshal.AllocHGlobal(size);
					}
					//Копирование исходного изображения в выходное.
					unsafe { Buffer.MemoryCopy((void*)data[i], (void*)content_ptr[i], size, size); }
				}
			}
			#region IDisposable Members

			public override void Dispose()
			{
				for (int i = 0; i < content_ptr.Length; i++)
				{
					if (content_ptr[i] != IntPtr.Zero)
					{
						try
						{
							Marshal.FreeHGlobal(content_ptr[i]);
						}
						finally
						{
							// Pointers and sizes are cleared even if freeing fails, so a second
							// Dispose does not free the same block again.
							content_ptr[i] = IntPtr.Zero;
							content_linesize[i] = 0;
						}
					}
				}

				base.Dispose();
			}

			#endregion
		}

		public event PlayerDisposeHandler PlayerDispose;

		protected virtual void OnPlayerDispose()
		{
			if (PlayerDispose != null)
			{
				PlayerDispose(this);
			}
		}

		/// <summary>
		/// Останавливает все треды.
		/// </summary>
		public override void Dispose()
		{
			// Subscribers are notified on every call. The isGeneralStop check below makes the rest
			// of the teardown run only once.
			OnPlayerDispose();

			if (isGeneralStop) return;
			base.Dispose();
			// Set before the semaphores are released, so the woken workers see the stop flag and
			// leave their loops.
			isGeneralStop = true;

			if (decodeVideoThread != null)
			{
				try
				{
					try
					{
						// Wakes the decoder thread if it is waiting, before the abort.
						incomingVideoSemaphore.Release();
					}
					catch (ThreadAbortException)
					{
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(new VideoPlayerDisposeException(conParams, ex));
					}
				}
				finally
				{
					try 
					{
						decodeVideoThread.Abort();
					}
					catch
					{}
					decodeVideoThread = null;
				}
			}
			if (renderVideoThread != null)
			{
				try
				{
					try
					{
						commandRenderVideoSemaphore.Release();
					}
					catch (ThreadAbortException)
					{
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(new VideoPlayerDisposeException(conParams, ex));
					}
				}
				finally
				{
					try 
					{ 
						renderVideoThread.Abort();
					}
					catch
					{}
					renderVideoThread = null;
				}
			}
			if (videoDisplay != null)
			{
				try
				{
					// The display is disposed after both video threads have been aborted.
					videoDisplay.Dispose();
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					ExceptionManager.Publish(new VideoPlayerDisposeException(conParams, ex));
				}
				finally
				{
					videoDisplay = null;
				}
			}

			if (decodeAudioThread != null)
			{
				try
				{
					try
					{
						incomingAudioSemaphore.Release();
					}
					catch (ThreadAbortException)
					{
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(new VideoPlayerDisposeException(conParams, ex));
					}
				}
				finally
				{
					try
					{
						decodeAudioThread.Abort();
					}
					catch
					{}
					decodeAudioThread = null;
				}
			}
			if (audioDecoder != null)
			{
				try
				{
					audioDecoder.Dispose();
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					ExceptionManager.Publish(new VideoPlayerDisposeException(conParams, ex));
				}
				finally
				{
					audioDecoder = null;
				}
			}

			if (videoDecoder != null)
			{
				try
				{
					// The handler is detached before disposal, so a late size event cannot update
					// this player.
					videoDecoder.SrcSizeChanged -= videoDecoder_SrcSizeChanged;
					videoDecoder.Dispose();
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					ExceptionManager.Publish(new VideoPlayerDisposeException(conParams, ex));
				}
				finally
				{
					videoDecoder = null;
				}
			}
			if (videoDecoder56 != null)
			{
				try
				{
					videoDecoder56.SrcSizeChanged -= videoDecoder_SrcSizeChanged;
					videoDecoder56.Dispose();
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					ExceptionManager.Publish(new VideoPlayerDisposeException(conParams, ex));
				}
				finally
				{
					videoDecoder56 = null;
				}
			}

			// free all queues 
			if (decodeVideoQueue != null)
			{
				// Each frame is locked before disposal, so a frame that a worker is still holding
				// is not freed under it.
				lock (decodeVideoQueue)
				{
					foreach (DecodedFrame decodedFrame in decodeVideoQueue)
					{
						lock (decodedFrame)
						{
							decodedFrame.Dispose();
						}
					}
					decodeVideoQueue.Clear();
				}
			}
			if (decodeVacantFrameQueue != null)
			{
				lock (decodeVacantFrameQueue)
				{
					foreach (DecodedFrame decodedFrame in decodeVacantFrameQueue)
					{
						lock (decodedFrame)
						{
							decodedFrame.Dispose();
						}
					}
					decodeVacantFrameQueue.Clear();
				}

				// The incoming pools and queues are disposed in this block. Audio frames are
				// handled last by ClearIncomingAudioQueueAndDisposeAllFrames.
				if (incomingVideoVacantFrameQueue != null)
				{
					lock (incomingVideoVacantFrameQueue)
					{
						foreach (CoreFrame coreFrame in incomingVideoVacantFrameQueue)
						{
							coreFrame.Dispose();
						}
						incomingVideoVacantFrameQueue.Clear();
					}
				}
				if (incomingVideoQueue != null)
				{
					lock (incomingVideoQueue)
					{
						foreach (CoreFrame coreFrame in incomingVideoQueue)
						{
							lock (coreFrame)
							{
								coreFrame.Dispose();
							}
						}
						incomingVideoQueue.Clear();
					}
				}
				if (incomingAudioVacantFrameQueue != null)
				{
					lock (incomingAudioVacantFrameQueue)
					{
						foreach (CoreFrame coreFrame in incomingAudioVacantFrameQueue)
						{
							coreFrame.Dispose();
						}
						incomingAudioVacantFrameQueue.Clear();
					}
				}
				ClearIncomingAudioQueueAndDisposeAllFrames();
			}
		}
		/// <summary>
		/// Disposes every queued audio frame and empties the queue. Start also calls it, so those
		/// frames are freed instead of being returned to the pool.
		/// </summary>
		void ClearIncomingAudioQueueAndDisposeAllFrames()
		{
			if (incomingAudioQueue != null)
			{
				lock (incomingAudioQueue)
				{
					foreach (CoreFrame coreFrame in incomingAudioQueue)
					{
						lock (coreFrame)
						{
							coreFrame.Dispose();
						}
					}
					incomingAudioQueue.Clear();
				}
			}
		}
		#endregion
		#endregion
	}
}
