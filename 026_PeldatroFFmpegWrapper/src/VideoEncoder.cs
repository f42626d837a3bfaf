namespace Peldatro.FFmpegWrapper
{
	#region Using Directives

	using System;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;
	using System.Threading;

	using Peldatro.AudioVideoFormats;

	using log4net;

	using Microsoft.ApplicationBlocks.ExceptionManagement;

	using VideoSource;

	#endregion

	/// <summary>
	/// Handles the encoding of video frames, ready to be transmitted/stored
	/// </summary>
	public class VideoEncoder : IDisposable
	{
		#region Static fields

		private static readonly ILog log = LogManager.GetLogger(typeof (VideoEncoder));
		public static long createdVideoEncoderCounter = 0;
		public static long disposedVideoEncoderCounter = 0;
		protected static int defaultFrameRate = 25;
		protected static int defaultGopSize = 12;


		#endregion

		#region Public Fields

		/// <summary>
		/// A flag to state whether the CodecContext object has been allocated elsewhere.
		/// </summary>
		protected bool isCodecContextExternal;

		/// <summary>
		/// Codec context.
		/// </summary>
		protected FFmpeg52.AVCodecContext codecContext;

		/// <summary>
		/// Pointer to the unmanaged codec context.
		/// </summary>
		protected IntPtr codecContextPtr = IntPtr.Zero;

		/// <summary>
		/// A flag to state whether the encoder is disposed; also used as the lock object.
		/// </summary>
		protected object isDisposed = false;

		/// <summary>
		/// Pointer to the frame that holds the picture to be encoded.
		/// </summary>
		protected IntPtr inBufferPtr = IntPtr.Zero;

		/// <summary>
		/// Pointer to the buffer that receives the encoded frame.
		/// </summary>
		protected IntPtr outBufferPtr = IntPtr.Zero;

		/// <summary>
		/// A flag to state whether the codec is open.
		/// </summary>
		protected bool isCodecOpen;

		/// <summary>
		/// The length of the output buffer in bytes.
		/// </summary>
		protected int outBufferLength;

		/// <summary>
		/// The source pixel format.
		/// </summary>
		protected FFmpeg52.PixelFormat srcPixelFormat;

		/// <summary>
		/// The destination pixel format.
		/// </summary>
		protected FFmpeg52.PixelFormat dstPixelFormat;

		/// <summary>
		/// The class that's used for color space conversion.
		/// </summary>
		protected ColorSpaceConverter colorSpaceConverter;

		/// <summary>
		/// The exception that caused the last corrupted video stream.
		/// </summary>
		protected Exception lastException;

		/// <summary>
		/// The time the last exception was thrown.
		/// </summary>
		protected DateTime lastExceptionTime = DateTime.MinValue;

		private bool isCodecGlobalHeaderUsed;

		/// <summary>
		/// Handle that keeps the rtp callback alive
		/// </summary>
		protected GCHandle gchRtpCallback;

		protected bool isCodecExtraDataForceSet;

		protected GCHandle extradataGch;

		protected IntPtr extradataPtr = IntPtr.Zero;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets an encoder's codec ID
		/// </summary>
		public FFmpeg52.CodecID CodecID
		{
			get { return (codecContextPtr == IntPtr.Zero) ? FFmpeg52.CodecID.CODEC_ID_NONE : this.codecContext.codec_id; }
		}

		/// <summary>
		/// Gets an encoder's frame width
		/// </summary>
		public int Width
		{
			get { return (codecContextPtr == IntPtr.Zero) ? 0 : this.codecContext.width; }
		}

		/// <summary>
		/// Gets an encoder's frame height
		/// </summary>
		public int Height
		{
			get { return (codecContextPtr == IntPtr.Zero) ? 0 : this.codecContext.height; }
		}

		/// <summary>
		/// Gets an encoder's frame rate
		/// </summary>
		public int FrameRate
		{
			// For H.264 the time base is 1001/(fps*1000), so 25 fps gives 25000/1001 = 24.975,
			// which rounds up to 25. Returns 0 when there is no context or the numerator is not
			// positive, which avoids dividing by zero.
			get { return ((codecContextPtr == IntPtr.Zero) || (this.codecContext.time_base.num <= 0)) ? 0 : (int) Math.Ceiling((double) this.codecContext.time_base.den/this.codecContext.time_base.num); }
		}

		/// <summary>
		/// Gets or sets the RTP callback of the codec
		/// </summary>
		public FFmpeg52.RtpCallback RtpCallback
		{
			get { return codecContext.rtp_callback; }
			set
			{
				lock (isDisposed)
				{
					if ((bool) isDisposed)
						return; // return if we're already disposed
					codecContext.rtp_callback = value;
					if (value != null)
					{
						// we manually build an object reference here,
						// so the callback won't get garbage collected while the codec runs
						if (gchRtpCallback.IsAllocated)
							gchRtpCallback.Free();
						// A Normal GCHandle keeps the delegate alive while native code may still
						// call it. Any previous handle is freed first so it does not leak.
						gchRtpCallback = GCHandle.Alloc(codecContext.rtp_callback, GCHandleType.Normal);
					}

					// write new value to pointer to struct
					Marshal.StructureToPtr(this.codecContext, this.codecContextPtr, false);
				}
			}
		}

		/// <summary>
		/// Video gop_size
		/// </summary>
		public int GopSize
		{
			get { return (codecContextPtr == IntPtr.Zero) ? 0 : this.codecContext.gop_size; }
		}

		/// <summary>
		/// An array of general parameters passed to each frame to be initialized
		/// </summary>
		/// <example>H264 SPS and PPS nal frames</example>
		public byte[] CodecExtraData
		{
			get
			{
				// Returns null unless there is both a positive size and a non-null pointer.
				// Otherwise the bytes are copied out, so callers never hold native memory.
				if (this.codecContext.extradata_size > 0 && this.codecContext.extradata != IntPtr.Zero)
				{
					var res = new byte[this.codecContext.extradata_size];
					Marshal.Copy(this.codecContext.extradata, res, 0, this.codecContext.extradata_size);
					return res;
				}
				return null;
			}
			set
			{
				// Any extradata set earlier through this setter is freed before the new value is
				// stored.
				if (extradataPtr != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(extradataPtr);
					extradataPtr = IntPtr.Zero;
					codecContext.extradata_size = 0;
					if (extradataGch.IsAllocated)
						extradataGch.Free();
				}
				if (value != null && value.Length > 0)
				{
					codecContext.extradata_size = value.Length;
					extradataPtr = Marshal.AllocHGlobal(this.codecContext.extradata_size);
					this.extradataGch = GCHandle.Alloc(this.extradataPtr);
					Marshal.Copy(value, 0, extradataPtr, this.codecContext.extradata_size);
					this.codecContext.extradata = this.extradataPtr;
				}
				// When the value is null or empty, this leaves extradata as IntPtr.Zero and the
				// size as 0.
				this.codecContext.extradata = extradataPtr;

				// Copies the updated extradata pointer and size into the native context.
				Marshal.StructureToPtr(codecContext, codecContextPtr, true);
				// Records that Dispose must release this extradata itself.
				isCodecExtraDataForceSet = true;
			}
		}

		/// <summary>
		/// Gets an encoder's codecContext.time_base
		/// </summary>
		public FFmpeg52.AVRational CodecTimeBase
		{
			get { return codecContext.time_base; }
		}

		#endregion

		#region Constructors & Destructor

		/// <summary>
		/// Instantiates the VideoEncoder
		/// </summary>
		/// <param name="dstCodecId">The destination Codec ID</param>
		/// <param name="width">The destination frame width</param>
		/// <param name="height">The destination frame height</param>
		/// <param name="isCodecGlobalHeaderUsed">
		/// Makes the CODEC_FLAG_GLOBAL_HEADER bit be set in the codec context. \n
		/// The global extradata is stored in AVCodecContext>extradata and AVCodecContext>extradata_size
		/// </param>
		public VideoEncoder(FFmpeg52.CodecID dstCodecId, int width, int height, bool isCodecGlobalHeaderUsed = false) : this(dstCodecId, width, height, defaultFrameRate, defaultGopSize, isCodecGlobalHeaderUsed)
		{
		}

		/// <summary>
		/// Instantiates the VideoEncoder
		/// </summary>
		/// <param name="dstCodecId">The destination Codec ID</param>
		/// <param name="width">The destination frame width</param>
		/// <param name="height">The destination frame height</param>
		/// <param name="frameRate">The frames per second the encoded video will be encoded with</param>
		/// <param name="isCodecGlobalHeaderUsed">
		/// Makes the CODEC_FLAG_GLOBAL_HEADER bit be set in the codec context. \n
		/// The global extradata is stored in AVCodecContext>extradata and AVCodecContext>extradata_size
		/// </param>
		public VideoEncoder(FFmpeg52.CodecID dstCodecId, int width, int height, int frameRate, bool isCodecGlobalHeaderUsed = false) : this(dstCodecId, width, height, frameRate, defaultGopSize, isCodecGlobalHeaderUsed)
		{
		}

		/// <summary>
		/// Instantiates the VideoEncoder
		/// </summary>
		/// <param name="dstCodecId">The destination Codec ID</param>
		/// <param name="width">The destination frame width</param>
		/// <param name="height">The destination frame height</param>
		/// <param name="frameRate">The frames per second the encoded video will be encoded with</param>
		/// <param name="gopSize">Group of pictures size</param>
		/// <param name="isCodecGlobalHeaderUsed">
		/// Makes the CODEC_FLAG_GLOBAL_HEADER bit be set in the codec context. \n
		/// The global extradata is stored in AVCodecContext>extradata and AVCodecContext>extradata_size
		/// </param>
		public VideoEncoder(FFmpeg52.CodecID dstCodecId, int width, int height, int frameRate, int gopSize, bool isCodecGlobalHeaderUsed, int bitrate = 0)
		{
			// By default, input frames are expected in planar YUV 4:2:0.
			this.srcPixelFormat = FFmpeg52.PixelFormat.PIX_FMT_YUV420P;
			this.isCodecGlobalHeaderUsed = isCodecGlobalHeaderUsed;
			Init(dstCodecId, width, height, frameRate, gopSize, bitrate);
		}

		/// <summary>
		/// Instantiates the VideoEncoder
		/// </summary>
		/// <param name="dstCodecId">The destination Codec ID</param>
		/// <param name="width">The destination frame width</param>
		/// <param name="height">The destination frame height</param>
		/// <param name="srcPixelFormat">The format that the frames to be encoded are in</param>
		public VideoEncoder(FFmpeg52.CodecID dstCodecId, int width, int height, FFmpeg52.PixelFormat srcPixelFormat)
		{
			this.srcPixelFormat = srcPixelFormat;
			Init(dstCodecId, width, height);
		}

		/// <summary>
		/// Instantiates the VideoEncoder around an already allocated codec context, e.g. used to encapsulate AVCodecContext* class member
		/// </summary>
		/// <param name="codecContextPtr">Pointer to the already allocated codec context.</param>
		public VideoEncoder(IntPtr codecContextPtr)
		{
			// Marks the context as owned elsewhere, and the codec is opened on it as it is.
			// OpenCodec skips configuring it because the pointer is already set.
			this.codecContextPtr = codecContextPtr;
			this.isCodecContextExternal = true;
			// Source format, codec, width and height are all taken from the existing context.
			this.codecContext = (FFmpeg52.AVCodecContext) Marshal.PtrToStructure(codecContextPtr, typeof (FFmpeg52.AVCodecContext));

			this.srcPixelFormat = codecContext.pix_fmt;

			Init(codecContext.codec_id, codecContext.width, codecContext.height);
		}

		/// <summary>
		/// Common init function for constructors
		/// </summary>
		/// <param name="dstCodecId">The destination Codec ID</param>
		/// <param name="width">The destination frame width</param>
		/// <param name="height">The destination frame height</param>
		private void Init(FFmpeg52.CodecID dstCodecId, int width, int height)
		{
			Init(dstCodecId, width, height, defaultFrameRate, defaultGopSize);
		}

		/// <summary>
		/// Common init function for constructors
		/// </summary>
		/// <param name="dstCodecId">The destination Codec ID</param>
		/// <param name="width">The destination frame width</param>
		/// <param name="height">The destination frame height</param>
		/// <param name="frameRate">The frames per second the encoded video will be encoded with</param>
		private void Init(FFmpeg52.CodecID dstCodecId, int width, int height, int frameRate, int gopSize, int bitrate = 0)
		{
			try
			{
				FFmpeg52.Init();
				OpenCodec(dstCodecId, width, height, frameRate, gopSize, bitrate);

				// create buffer for decoded frame
				this.inBufferPtr = FFmpeg52.avcodec_alloc_frame();

				// encoded output data, must be freed with Marshal.FreeHGlobal(intlPtr)
				this.outBufferLength = FFmpeg52.avpicture_get_size((int) dstPixelFormat, width, height);
				this.outBufferPtr = Marshal.AllocHGlobal(this.outBufferLength);

				// A converter exists only when the formats differ. Its absence is what the
				// EncodeFrame overloads test to decide whether to pass the input straight through.
				if (srcPixelFormat != dstPixelFormat)
				{
					// create SwsContext used to color space convert decoded frames
					this.colorSpaceConverter = new ColorSpaceConverter(new VideoResolution(width, height), srcPixelFormat, dstPixelFormat);
				}
			}
			catch (Exception ex)
			{
				// Releases whatever was allocated before the failure, and then wraps the error
				// with the requested codec, size and frame rate.
				Dispose();
				throw new VideoEncoderCreationException(dstCodecId, new VideoResolution(width, height), frameRate, ex);
			}
		}

		/// <summary>
		/// Opens the codec and allocates all necessary resources
		/// </summary>
		/// <param name="dstCodecId">Codec ID</param>
		/// <param name="width">Width of frames to be encoded with this object instance</param>
		/// <param name="height">Height of frames to be encoded with this object instance</param>
		/// <param name="frameRate">Encode video with this frame rate</param>
		/// <param name="gopSize"></param>
		/// <param name="bitrate"></param>
		protected void OpenCodec(FFmpeg52.CodecID dstCodecId, int width, int height, int frameRate, int gopSize, int bitrate = 0)
		{
			var codec = FFmpeg52.GetEncoder(dstCodecId);
			try
			{
				// allocate codec context
				if (codecContextPtr == IntPtr.Zero)
				{
					codecContextPtr = FFmpeg52.avcodec_alloc_context();
					codecContext = (FFmpeg52.AVCodecContext) Marshal.PtrToStructure(codecContextPtr, typeof (FFmpeg52.AVCodecContext));

					//a few basic flags
					codecContext.codec_type = FFmpeg52.AVMediaType.AVMEDIA_TYPE_VIDEO;
					codecContext.codec_id = dstCodecId;
					codecContext.pix_fmt = dstPixelFormat;
					codecContext.width = width;
					codecContext.height = height;
					codecContext.time_base.num = 1;
					codecContext.time_base.den = frameRate;
					// A bitrate of zero or less falls back to 6,000,000.
					codecContext.bit_rate = bitrate > 0 ? bitrate : 6000000;
					// A GOP size of zero or less falls back to the class default of 12.
					codecContext.gop_size = gopSize > 0 ? gopSize : defaultGopSize;

					// The flag is only OR-ed in, so any other flags already in the fresh context
					// stay as they are.
					if (isCodecGlobalHeaderUsed && ((codecContext.flags & (int) FFmpeg52.CODEC_FLAG.CODEC_FLAG_GLOBAL_HEADER) != (int) FFmpeg52.CODEC_FLAG.CODEC_FLAG_GLOBAL_HEADER))
					{
						codecContext.flags |= (int) FFmpeg52.CODEC_FLAG.CODEC_FLAG_GLOBAL_HEADER;
					}

					// Codec-specific tuning must run before the struct is written back, or the
					// native codec would not see it.
					CoInitCodecContext(ref codecContext);

					// All managed edits to the struct are lost unless they are copied back to the
					// native context before avcodec_open.
					Marshal.StructureToPtr(codecContext, codecContextPtr, false); // push back to unmanaged 
				}

				// If the global codec lock is not obtained within the timeout, nothing is opened
				// and a CodecOpeningException is raised; isCodecOpen stays false.
				if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false))
				{
					try
					{
						var retCodecOpen = FFmpeg52.avcodec_open(codecContextPtr, codec); // Init the codec
						// NOTE: AccessViolationException will be unhandled
						if (retCodecOpen < 0)
							throw new CodecOpeningException(dstCodecId.ToString(), retCodecOpen);

						isCodecOpen = true;
						// avcodec_open fills in fields natively, so the managed copy is read back
						// afterwards. Later getters then see the opened state.
						codecContext = (FFmpeg52.AVCodecContext) Marshal.PtrToStructure(codecContextPtr, typeof (FFmpeg52.AVCodecContext));
					}
					finally
					{
						FFmpeg52.CodecLock.Set();
					}
				}
				else
				{
					throw new CodecOpeningException(dstCodecId.ToString(), 0);
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (CodecOpeningException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new CodecOpeningException(dstCodecId.ToString(), 0, ex);
			}
		}

		public static void CoInitCodecContext(ref FFmpeg52.AVCodecContext codecContext)
		{
			//See: https://www.ffmpeg.org/faq.html#How-do-I-encode-single-pictures-into-movies_003f 
			switch (codecContext.codec_id)
			{
				case FFmpeg52.CodecID.CODEC_ID_MPEG2VIDEO:
					{
						// max_b_frames must be 0 or 1 for mpeg1video, but 2 or 3 for mpeg2video
						codecContext.max_b_frames = 2;
						// MPEG-2 always ends up at 25 fps whatever frame rate was requested.
						codecContext.time_base.den = 25;

						codecContext.rc_max_rate = 9000000;
						codecContext.rc_buffer_size = 1835008;
						break;
					}
				case FFmpeg52.CodecID.CODEC_ID_MPEG1VIDEO:
					codecContext.mb_decision = 2;
					break;

				case FFmpeg52.CodecID.CODEC_ID_MJPEG:

					codecContext.global_quality = 118;

					if ((codecContext.flags & (int) FFmpeg52.CODEC_FLAG.CODEC_FLAG_QSCALE) != (int) FFmpeg52.CODEC_FLAG.CODEC_FLAG_QSCALE)
					{
						//means that all fixed quantizers are in the range [1, 31], with 1 meaning highest quality, and 31 the lowest.
						codecContext.flags |= (int) FFmpeg52.CODEC_FLAG.CODEC_FLAG_QSCALE;
					}

					// MJPEG encodes in full-range YUVJ420P, whatever pixel format was set before.
					codecContext.pix_fmt = FFmpeg52.PixelFormat.PIX_FMT_YUVJ420P;
					break;

				case FFmpeg52.CodecID.CODEC_ID_FLV1:
					if ((codecContext.flags & (int) FFmpeg52.CODEC_FLAG.CODEC_FLAG_QSCALE) != (int) FFmpeg52.CODEC_FLAG.CODEC_FLAG_QSCALE)
					{
						codecContext.flags |= (int) FFmpeg52.CODEC_FLAG.CODEC_FLAG_QSCALE; //Use fixed qscale.
					}

					// Frames wider than 320 pixels use a minimum quantizer of 6; narrower ones use
					// 3.
					codecContext.qmin = codecContext.width > 320 ? 6 : 3;
					break;

				case FFmpeg52.CodecID.CODEC_ID_H264:
					codecContext.me_range = 16; //limit motion vectors range (1023 for DivX player)
					codecContext.max_qdiff = 4;
					codecContext.qmin = 10; //minimum quantizer
					codecContext.qmax = 51;
					codecContext.qcompress = 0.6f; //amount of qscale change between easy & hard scenes (0.0-1.0)

					codecContext.cqp = 25;
					codecContext.flags2 = (int) FFmpeg52.CODEC_FLAG2.CODEC_FLAG2_MBTREE;
					// Encoding is limited to a single thread for H.264.
					codecContext.thread_count = 1;
					// With time_base.den = 25 this gives 25000/1001 (about 24.975 fps). The
					// FrameRate property rounds it back up to 25, so Reset passes 25 again and the
					// result stays the same rather than growing by 1000 each time.
					codecContext.time_base.den = codecContext.time_base.den*1000;
					codecContext.time_base.num = 1001;
					codecContext.sample_aspect_ratio.num = codecContext.sample_aspect_ratio.den = 1;
					break;
				case FFmpeg52.CodecID.CODEC_ID_THEORA:
					// For Theora the sample aspect ratio is set to width/height, e.g. 640/480.
					codecContext.sample_aspect_ratio.num = codecContext.width;
					codecContext.sample_aspect_ratio.den = codecContext.height;
					break;
			}
		}

		/// <summary>
		/// Closes an open codec and frees its resources
		/// </summary>
		protected bool CloseCodec()
		{
			// For H.264, coded_frame is freed before avcodec_close, using a fresh copy of the
			// native struct.
			if (CodecID == FFmpeg52.CodecID.CODEC_ID_H264)
			{
				codecContext = (FFmpeg52.AVCodecContext) Marshal.PtrToStructure(codecContextPtr, typeof (FFmpeg52.AVCodecContext));
				if (codecContext.coded_frame != IntPtr.Zero)
					FFmpeg52.av_freep(codecContext.coded_frame);
				// this line Added to stop the crash in h264 decoding.
			}

			if (isCodecOpen)
			{
				int retCodecClose = 0;
				if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false))
				{
					try
					{
						retCodecClose = FFmpeg52.avcodec_close(codecContextPtr);
					}
					finally
					{
						FFmpeg52.CodecLock.Set();
						// This throws after the lock has been released. isCodecOpen then stays
						// true, so a later close will try again.
						if (retCodecClose != 0)
						{
							throw new CloseCodecException(codecContext.codec_id, retCodecClose);
						}
						isCodecOpen = false;
					}
				}
				else
				{
					throw new CloseCodecTimeoutException(codecContext.codec_id.ToString());
				}
			}

			// This is true only when the codec is closed, which is what lets Reset reopen it.
			return !isCodecOpen;
		}

		/// <summary>
		/// Resets the encoder, if everything went well then you will have a clean video stream from thereon
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public void Reset()
		{
			lock (isDisposed)
			{
				// A reset is skipped after disposal or when no context exists; nothing is thrown.
				if ((bool) isDisposed || codecContextPtr == IntPtr.Zero)
					return; // return if we're already disposed

				var prevCodecId = FFmpeg52.CodecID.CODEC_ID_NONE;
				var prevWidth = 0;
				var prevHeight = 0;
				var prevFrameRate = 0;
				var prevGopSize = 0;

				try
				{
					prevCodecId = CodecID;
					prevWidth = Width;
					prevHeight = Height;
					// These values are captured before CloseCodec, because they are read from the
					// context that CloseCodec re-reads.
					prevFrameRate = FrameRate;
					prevGopSize = GopSize;
					if (CloseCodec())
					{
						// Bitrate is passed as 0, so a reset codec always falls back to the
						// 6,000,000 default rather than any bitrate given to the constructor.
						OpenCodec(prevCodecId, prevWidth, prevHeight, prevFrameRate, prevGopSize, 0);
						if (log.IsDebugEnabled)
							log.Debug(Messages.Log_VideoEncoderReset);
					}
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					// An access violation coming from native code is wrapped so callers receive an
					// FFmpeg-specific error type.
					Exception resetExc = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
					throw new VideoEncoderResetException(prevCodecId, new VideoResolution(prevWidth, prevHeight), prevFrameRate, prevGopSize, resetExc);
				}
			}
		}

		/// <summary>
		/// Encode a destination frame
		/// </summary>
		/// <param name="data">Pointer to a source frame</param>
		/// <param name="encodeFrameLength">Destination frame length</param>
		/// <param name="isKeyFrame"></param>
		/// <returns>Pointer to a destination frame. May be Zero if error occurs</returns>
		[HandleProcessCorruptedStateExceptions]
		public IntPtr EncodeFrame(IntPtr data, out int encodeFrameLength, out bool isKeyFrame)
		{
			encodeFrameLength = 0;
			isKeyFrame = false;

			lock (isDisposed)
			{
				if ((bool) isDisposed) // return if we're already disposed
					return IntPtr.Zero;

				try
				{
					var convertedFrame = IntPtr.Zero;

					if (colorSpaceConverter != null)
					{
						// The input is treated as a single packed plane; only the first pointer
						// and stride are used.
						var src_data = new[] {data, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero};
						var src_stride = new[] {colorSpaceConverter.Src_Stride, 0, 0, 0};
						convertedFrame = colorSpaceConverter.ConvertFrame(src_data, src_stride);
					}
					else
						convertedFrame = data;

					//fill the frame with the picture, size width*height 
					FFmpeg52.avpicture_fill(inBufferPtr, convertedFrame, (int) dstPixelFormat, codecContext.width, codecContext.height);

					//Encode raw video
					encodeFrameLength = FFmpeg52.avcodec_encode_video(codecContextPtr, outBufferPtr, outBufferLength, inBufferPtr);

					// A length of zero or less produces no output, and the method returns
					// IntPtr.Zero with isKeyFrame false.
					if (encodeFrameLength > 0)
					{
						codecContext = (FFmpeg52.AVCodecContext) Marshal.PtrToStructure(codecContextPtr, typeof (FFmpeg52.AVCodecContext));

						if (codecContext.coded_frame != IntPtr.Zero)
						{
							var av_frame = (FFmpeg52.AVFrame) Marshal.PtrToStructure(codecContext.coded_frame, typeof (FFmpeg52.AVFrame));
							// Only a key_frame value of exactly 1 counts as a keyframe.
							isKeyFrame = av_frame.key_frame == 1;
						}

						// The same native buffer is reused on every call, so the caller must
						// consume or copy the returned data before encoding the next frame.
						return outBufferPtr;
					}
				}
				catch (ThreadAbortException ex)
				{
					throw ex;
				}
				catch (Exception ex)
				{
					Exception encEx = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
					// Rethrows only when the error type changes or a minute has passed since the
					// last thrown error. A repeat of the same error type within that minute is
					// swallowed, and the method returns IntPtr.Zero.
					if (lastException == null || lastException.GetType() != encEx.GetType() || DateTime.Now - lastExceptionTime > new TimeSpan(0, 1, 0))
					{
						lastException = encEx;
						lastExceptionTime = DateTime.Now;
						throw new VideoFrameEncodingException(encEx);
					}
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Encode a destination frame
		/// </summary>
		/// <param name="decodedFrameData">Pointers to the planes of a source frame</param>
		/// <param name="decodedFrameLinesize">Line sizes of the planes of a source frame</param>
		/// <param name="encodeFrameLength">Destination frame length</param>
		/// <param name="isKeyFrame"></param>
		/// <returns>Pointer to a destination frame. May be Zero if error occurs</returns>
		[HandleProcessCorruptedStateExceptions]
		public IntPtr EncodeFrame(IntPtr[] decodedFrameData, int[] decodedFrameLinesize, out int encodeFrameLength, out bool isKeyFrame)
		{
			encodeFrameLength = 0;
			isKeyFrame = false;

			lock (isDisposed)
			{
				if ((bool) isDisposed)
					return IntPtr.Zero; // return if we're already disposed

				try
				{
					if (colorSpaceConverter != null)
					{
						var convertedFrame = colorSpaceConverter.ConvertFrame(decodedFrameData, decodedFrameLinesize);
						FFmpeg52.avpicture_fill(inBufferPtr, convertedFrame, (int) dstPixelFormat, codecContext.width, codecContext.height);
					}
					else
					{
						// fill frame struct
						var av_frame = (FFmpeg52.AVFrame) Marshal.PtrToStructure(inBufferPtr, typeof (FFmpeg52.AVFrame));
						// Every plane pointer is copied, so decodedFrameLinesize must be at least
						// as long as decodedFrameData.
						for (var i = 0; i < decodedFrameData.Length; ++i)
						{
							av_frame.data[i] = decodedFrameData[i];
							av_frame.linesize[i] = decodedFrameLinesize[i];
						}
						// The filled plane pointers are only seen by the encoder after the struct
						// is written back to the native frame.
						Marshal.StructureToPtr(av_frame, inBufferPtr, true);
					}

					//Encode raw video
					encodeFrameLength = FFmpeg52.avcodec_encode_video(codecContextPtr, outBufferPtr, outBufferLength, inBufferPtr);

					if (encodeFrameLength > 0)
					{
						codecContext = (FFmpeg52.AVCodecContext) Marshal.PtrToStructure(codecContextPtr, typeof (FFmpeg52.AVCodecContext));

						if (codecContext.coded_frame != IntPtr.Zero)
						{
							var av_frame = (FFmpeg52.AVFrame) Marshal.PtrToStructure(codecContext.coded_frame, typeof (FFmpeg52.AVFrame));
							isKeyFrame = av_frame.key_frame == 1;
						}

						return outBufferPtr;
					}
				}
				catch (ThreadAbortException ex)
				{
					throw ex;
				}
				catch (Exception ex)
				{
					Exception encEx = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
					if (lastException == null || lastException.GetType() != encEx.GetType() || DateTime.Now - lastExceptionTime > new TimeSpan(0, 1, 0))
					{
						lastException = encEx;
						lastExceptionTime = DateTime.Now;
						throw new VideoFrameEncodingException(encEx);
					}
				}
			}

			return IntPtr.Zero;
		}

		#endregion
		
		#region Destructor

		/// <summary>
		/// Frees all resources used by the encoder
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public void Dispose()
		{

			// This check runs outside the lock, so a second Dispose returns early without waiting
			// on the lock.
			if ((bool) isDisposed) // return if we're already disposed
				return;

			lock (isDisposed)
			{
				if ((bool) isDisposed) // another Dispose got here first
					return;
				isDisposed = true; // mark us as disposed
				if (gchRtpCallback.IsAllocated)
					gchRtpCallback.Free();

				// A context passed in from outside is never closed or freed here; its owner keeps
				// that responsibility.
				if (codecContextPtr != IntPtr.Zero && !isCodecContextExternal) // independent codec context
				{
					try
					{
						try
						{
							// Extradata is freed here only when it was set through the
							// CodecExtraData setter. Memory the codec allocated for itself is left
							// to avcodec_close.
							if (CodecExtraData != null)
							{
								if (isCodecExtraDataForceSet)
								{
									CodecExtraData = null;
								}
							}
							
							FFmpeg52.avcodec_flush_buffers(codecContextPtr);
							try
							{
								CloseCodec();
							}
							finally
							{
								// The context is freed even if CloseCodec throws.
								FFmpeg52.av_free(codecContextPtr);
							}
						}
						catch (Exception ex)
						{
							var disposeException = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
							ExceptionManager.Publish(new VideoEncoderDisposeException("codecContextPtr", disposeException));
						}
					}
					finally
					{
						// The pointer is cleared even when freeing failed, so later property reads
						// return their empty defaults instead of touching freed memory.
						codecContextPtr = IntPtr.Zero;
					}
				}

				if (outBufferPtr != IntPtr.Zero)
				{
					try
					{
						Marshal.FreeHGlobal(outBufferPtr);
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(new VideoEncoderDisposeException("outBufferPtr", ex));
					}
					finally
					{
						outBufferPtr = IntPtr.Zero;
					}
				}
					
				if (inBufferPtr != IntPtr.Zero)
				{
					try
					{
						FFmpeg52.av_free(inBufferPtr);
					}
					catch (Exception ex)
					{
						var disposeException = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
						ExceptionManager.Publish(new VideoEncoderDisposeException("inBufferPtr", disposeException));
					}
					finally
					{
						inBufferPtr = IntPtr.Zero;
					}
				}


				if (this.colorSpaceConverter != null)
				{
					try
					{
						this.colorSpaceConverter.Dispose();
					}
					catch
					{
					}
					finally
					{
						this.colorSpaceConverter = null;
					}
				}
			}				
		}

		#endregion
	}
}
