using System;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Microsoft.ApplicationBlocks.ExceptionManagement;

using VideoSource;




namespace Peldatro.FFmpegWrapper
{
	/// <summary>
	/// Class for mux audio/video streams
	/// </summary>
	public class FFmpegFormatContext:IDisposable
	{
		///<summary>format context was created</summary>
		public static long createdFFmpegFormatContextCounter;
		///<summary>Format context was deleted</summary>
		public static long disposedFFmpegFormatContextCounter;
		/// <summary>
		/// Audio/Video parameters
		/// </summary>
		private AudioVideoParameters audioVideoParameters;

		///<summary>Output file name</summary>
		private string filename = "";

		/// <summary>
		/// Output format
		/// </summary>
		private IntPtr o_fmt_ptr = IntPtr.Zero;
		/// <summary>
		/// Pointer to output format
		/// </summary>
		public IntPtr OutputFormatPtr { get { return this.o_fmt_ptr; } }
		/// <summary>
		/// Managed copy of the native output format; after changing it, write it back with
		/// Marshal.StructureToPtr or native code keeps the old values.
		/// </summary>
		private FFmpeg52.AVOutputFormat o_fmt;
		/// <summary>
		/// Output format
		/// </summary>
		public FFmpeg52.AVOutputFormat OutputFormat { get { return this.o_fmt; } }


		/// <summary>
		/// Output format context
		/// </summary>
		private IntPtr o_fmt_ctx_ptr = IntPtr.Zero;
		/// <summary>
		/// Pointer to output format context
		/// </summary>
		public IntPtr FormatContextPtr { get { return this.o_fmt_ctx_ptr; } }

		/// <summary>
		/// Managed copy of the native format context. It goes stale whenever native code changes
		/// the context, so it is re-read after av_new_stream and av_set_parameters.
		/// </summary>
		private FFmpeg52.AVFormatContext o_fmt_ctx;
		/// <summary>
		/// output format context
		/// </summary>
		public FFmpeg52.AVFormatContext FormatContext
		{
			get { return this.o_fmt_ctx; }
			// Assigning here changes only the managed copy; nothing is written to
			// FormatContextPtr.
			set { this.o_fmt_ctx = value; }
		}

		/// <summary>
		/// Output filename
		/// </summary>
		public string Filename
		{
			get { return this.o_fmt_ctx.Filename; }
			set
			{
				this.o_fmt_ctx.Filename = value;
				// The managed struct is a copy, so the change must be marshalled back before
				// native code sees the new filename.
				Marshal.StructureToPtr(this.o_fmt_ctx, this.o_fmt_ctx_ptr, true);
			}
		}

		private string title = "";
		/// <summary>
		/// Title
		/// </summary>
		public string Title
		{
			get { return this.title; }
			set
			{
				this.title = value;
				// av_metadata_set2 may replace the dictionary pointer, which is why the field is
				// passed by ref and the struct is written back after it.
				FFmpeg52.av_metadata_set2(
					ref this.o_fmt_ctx.metadata,
					Encoding.Default.GetBytes("title"),
					Encoding.Default.GetBytes(this.title),
					0);
				// Writes the new metadata pointer into the native context; Dispose frees the
				// dictionary through this field.
				Marshal.StructureToPtr(this.o_fmt_ctx, this.o_fmt_ctx_ptr, true);
			}
		}

		/// <summary>
		/// Video stream
		/// </summary>
		private IntPtr video_stream_ptr = IntPtr.Zero;
		/// <summary>
		/// Pointer to video stream
		/// </summary>
		public IntPtr VideoStreamPtr { get { return this.video_stream_ptr; } }
		private FFmpeg52.AVStream video_stream;
		/// <summary>
		/// Video stream
		/// </summary>
		public FFmpeg52.AVStream VideoStream { get { return this.video_stream; } }

		/// <summary>
		/// Video encoder context
		/// </summary>
		private FFmpeg52.AVCodecContext video_codec_ctx;
		/// <summary>
		/// Video encoder context
		/// </summary>
		public FFmpeg52.AVCodecContext VideoCodecContext
		{
			get { return this.video_codec_ctx; }
			// Assigning here does not write to the native stream codec; only AddVideoStream
			// marshals the context back.
			set { this.video_codec_ctx = value; }
		}

		/// <summary>
		/// Audio stream
		/// </summary>
		private IntPtr audio_stream_ptr = IntPtr.Zero;
		/// <summary>
		/// Pointer to audio stream
		/// </summary>
		public IntPtr AudioStreamPtr { get { return this.audio_stream_ptr; } }
		private FFmpeg52.AVStream audio_stream;
		/// <summary>
		/// Audio stream
		/// </summary>
		public FFmpeg52.AVStream AudioStream { get { return this.audio_stream; } }

		/// <summary>
		/// Audio encoder context
		/// </summary>
		private FFmpeg52.AVCodecContext audio_codec_ctx;
		/// <summary>
		/// Audio encoder context
		/// </summary>
		public FFmpeg52.AVCodecContext AudioCodecContext
		{
			get { return this.audio_codec_ctx; }
			// Assigning here does not write to the native stream codec; the copy is refreshed from
			// native memory after the audio encoder opens.
			set { this.audio_codec_ctx = value; }
		}
		/// <summary>
		/// Pointer to extadata field of Audio encoder context
		/// We need to save this pointer, for correct removing by OS
		/// </summary>
		private IntPtr audio_codec_ctx_extradata_ptr = IntPtr.Zero;




		/// <summary>
		/// Video codec id
		/// </summary>
		public FFmpeg52.CodecID VideoCodecId
		{
			// Before a format is guessed, or if guessing failed, this reports CODEC_ID_NONE
			// instead of reading an unset struct.
			get { return this.o_fmt_ptr != IntPtr.Zero ? this.o_fmt.video_codec : FFmpeg52.CodecID.CODEC_ID_NONE; }
		}
		/// <summary>
		/// Audio codec id
		/// </summary>
		public FFmpeg52.CodecID AudioCodecId
		{
			get { return this.o_fmt_ptr != IntPtr.Zero ? this.o_fmt.audio_codec : FFmpeg52.CodecID.CODEC_ID_NONE; }
		}

		/// <summary>
		/// Every public constructor chains here, so FFmpeg52.Init runs before any native call.
		/// </summary>
		private FFmpegFormatContext()
		{
			FFmpeg52.Init();
		}

		/// <summary>
		/// Create format context with RTP format
		/// </summary>
		/// <param name="audioVideoParameters">Audio and video parameters</param>
		public FFmpegFormatContext(AudioVideoParameters audioVideoParameters)
			: this(audioVideoParameters, audioVideoParameters.videoCodecId, audioVideoParameters.audioCodecId)
		{
		}
		/// <summary>
		/// Create format context with RTP format and streams with specified codecs
		/// </summary>
		/// <param name="audioVideoParameters">Audio and video parameters</param>
		/// <param name="videoCodecId">Video codec id</param>
		/// <param name="audioCodecId">Audio codec id</param>
		public FFmpegFormatContext(AudioVideoParameters audioVideoParameters,
			FFmpeg52.CodecID videoCodecId, FFmpeg52.CodecID audioCodecId)
			: this()
		{
			// On any failure the partly built native state is freed in Dispose and the error is
			// wrapped; a thread abort is not wrapped and the runtime rethrows it at the end of the
			// catch.
			try
			{
				// === Initialistion params ===
				this.audioVideoParameters = audioVideoParameters;

				// === Guesting output format ===
				if (FFmpeg52.GuessFormatLock.WaitOne(FFmpeg52.GuessFormatLockTimeout, false)) // infinite timeout is native implementation
				{
					try
					{
						// The muxer is always RTP here, whatever codecs are asked for.
						o_fmt_ptr = FFmpeg52.av_guess_format("rtp", null, null);
						if (o_fmt_ptr == IntPtr.Zero)
							throw new FileOutputFormatException(filename);
					}
					finally
					{
						// The event is set again in finally so a failed guess cannot leave other
						// threads waiting for the whole timeout.
						FFmpeg52.GuessFormatLock.Set();
					}
				}
				else throw new GuessFormatTimeoutException("rtp");

				this.o_fmt = (FFmpeg52.AVOutputFormat)Marshal.PtrToStructure(this.o_fmt_ptr, typeof(FFmpeg52.AVOutputFormat));
				this.o_fmt.video_codec = videoCodecId;
				this.o_fmt.audio_codec = audioCodecId;
				// The codec ids stay in this context's copy; the shared native format returned by
				// av_guess_format keeps its own defaults for every later user of that format.

				// === Add streams ===
				AddStreams();
			}
			catch (Exception exc)
			{
				this.Dispose();
				if (!(exc is ThreadAbortException)) throw new ObjectConstructorException("FFmpegFormatContext", exc);
			}
		}
		/// <summary>
		/// Create an empty format context with guessing format from filename
		/// </summary>
		/// <param name="filename">Filename of output file</param>
		/// <param name="audioVideoParameters">Audio and video parameters</param>
		public FFmpegFormatContext(string filename, AudioVideoParameters audioVideoParameters)
			: this()
		{
			try
			{
				//## Init params
				this.filename = filename;
				this.audioVideoParameters = audioVideoParameters;

				//## Guess output format
				if (FFmpeg52.GuessFormatLock.WaitOne(FFmpeg52.GuessFormatLockTimeout, false)) // infinite timeout is native implementation
				{
					try
					{
						// The container is chosen from the filename extension; an unknown
						// extension gives IntPtr.Zero and ends construction.
						o_fmt_ptr = FFmpeg52.av_guess_format(null, filename, null);
						if (o_fmt_ptr == IntPtr.Zero)
							throw new FileOutputFormatException(filename);
					}
					finally
					{
						FFmpeg52.GuessFormatLock.Set();
					}
				}
				else throw new GuessFormatTimeoutException(filename);

				// The format's own default codecs are kept here, unlike the overload that takes
				// codec ids.
				this.o_fmt = (FFmpeg52.AVOutputFormat)Marshal.PtrToStructure(this.o_fmt_ptr, typeof(FFmpeg52.AVOutputFormat));

				//## Add streams
				AddStreams();
			}
			catch (Exception exc)
			{
				this.Dispose();
				if (!(exc is ThreadAbortException)) throw new ObjectConstructorException("FFmpegFormatContext", exc);
			}
		}
		/// <summary>
		/// Create an empty format context with guessing format from filename, with specified codecs
		/// </summary>
		/// <param name="filename">Filename of output file</param>
		/// <param name="audioVideoParameters">Audio and video parameters</param>
		/// <param name="videoCodecId">Video codec id</param>
		/// <param name="audioCodecId">Audio codec id</param>
		public FFmpegFormatContext(string filename, AudioVideoParameters audioVideoParameters,
			FFmpeg52.CodecID videoCodecId, FFmpeg52.CodecID audioCodecId)
			: this()
		{
			try
			{
				//## Init params
				this.filename = filename;
				this.audioVideoParameters = audioVideoParameters;

				//## Guess output format
				if (FFmpeg52.GuessFormatLock.WaitOne(FFmpeg52.GuessFormatLockTimeout, false)) // infinite timeout is native implementation
				{
					try
					{
						o_fmt_ptr = FFmpeg52.av_guess_format(null, filename, null);
						if (o_fmt_ptr == IntPtr.Zero)
							throw new FileOutputFormatException(filename);
					}
					finally
					{
						FFmpeg52.GuessFormatLock.Set();
					}
				}
				else throw new GuessFormatTimeoutException(filename);

				this.o_fmt = (FFmpeg52.AVOutputFormat)Marshal.PtrToStructure(this.o_fmt_ptr, typeof(FFmpeg52.AVOutputFormat));
				this.o_fmt.video_codec = videoCodecId;
				this.o_fmt.audio_codec = audioCodecId;
				// Codec ids stay in this context's copy, as in the RTP constructor.

				//## Add streams
				AddStreams();
			}
			catch (Exception exc)
			{
				this.Dispose();
				if (!(exc is ThreadAbortException)) throw new ObjectConstructorException("FFmpegFormatContext", exc);
			}
		}


		/// <summary>
		/// Lets the catch blocks receive AccessViolationException from native code, which .NET 4
		/// otherwise does not deliver to managed handlers.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private void AddStreams()
		{
			try
			{
				//## Create output format context
				this.o_fmt_ctx_ptr = FFmpeg52.avformat_alloc_context();
				if (this.o_fmt_ctx_ptr == IntPtr.Zero)
					throw new MemoryAllocationException("OutputFormatContext");

				this.o_fmt_ctx = (FFmpeg52.AVFormatContext)Marshal.PtrToStructure(this.o_fmt_ctx_ptr, typeof(FFmpeg52.AVFormatContext));
				this.o_fmt_ctx.oformat = this.o_fmt_ptr;
				// oformat must be set before av_new_stream and av_set_parameters, which work from
				// it.
				Marshal.StructureToPtr(this.o_fmt_ctx, this.o_fmt_ctx_ptr, true); // save changes


				//## Create video stream
				if (this.o_fmt.video_codec != FFmpeg52.CodecID.CODEC_ID_NONE)
				{
					// A codec with no matching stream format clears the codec id, so
					// OpenEncoderCodec and Dispose skip that stream.
					if (this.audioVideoParameters.videoFormat != StreamFormat.NONE)
					{
						AddVideoStream();
					}
					else this.o_fmt.video_codec = FFmpeg52.CodecID.CODEC_ID_NONE;
				}




				//## Create audio stream
				if (this.o_fmt.audio_codec != FFmpeg52.CodecID.CODEC_ID_NONE)
				{
					if (this.audioVideoParameters.audioFormat != StreamFormat.NONE)
					{
						AddAudioStream();
					}
					else this.o_fmt.audio_codec = FFmpeg52.CodecID.CODEC_ID_NONE;
				}

				// Re-read so the managed copy includes the streams av_new_stream added.
				this.o_fmt_ctx = (FFmpeg52.AVFormatContext)Marshal.PtrToStructure(this.o_fmt_ctx_ptr, typeof(FFmpeg52.AVFormatContext));

				//## Set parameters
				try
				{
					// A negative result means the muxer rejected the parameters; the exception is
					// rethrown unchanged below.
					if (FFmpeg52.av_set_parameters(o_fmt_ctx_ptr, IntPtr.Zero) < 0)
						throw new FormatContextParameterSetException();
				}
				catch (ThreadAbortException)
				{
					this.Dispose();
					// After a thread abort the context is freed and the method returns; the
					// runtime rethrows the abort.
					return;
				}
				catch (FormatContextParameterSetException)
				{
					throw;
				}
				catch (Exception exc) // catch all other exceptions
				{
					Exception inner_exc = (exc is AccessViolationException) ?
						new FFmpegInternalException("AccessViolationException", exc.Message) : // rethrow specific exception
						exc; // else return original exception
					throw new FormatContextParameterSetException(inner_exc);
				}

				// Re-read because av_set_parameters may change fields of the native context.
				this.o_fmt_ctx = (FFmpeg52.AVFormatContext)Marshal.PtrToStructure(this.o_fmt_ctx_ptr, typeof(FFmpeg52.AVFormatContext));
			}
			catch (ThreadAbortException)
			{
				this.Dispose();
			}
			catch (Exception exc)
			{
				// Access violations from native code become FFmpegInternalException so the cause
				// stays readable inside the wrapper exception.
				Exception inner_exc = (exc is AccessViolationException) ?
					new FFmpegInternalException("AccessViolationException", exc.Message) : // rethrow specific exception
					exc; // else return original exception
				throw new AddStreamsToOutputFormatException(inner_exc);
			}
		}

		/// <summary>
		/// Needed to catch AccessViolationException from native stream setup.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private void AddVideoStream()
		{
			try
			{
				// === Create video stream ===
				this.video_stream_ptr = FFmpeg52.av_new_stream(this.o_fmt_ctx_ptr, 0);
				if (this.video_stream_ptr == IntPtr.Zero)
					throw new StreamCreatingException("video");

				// === Get video stream ===
				this.video_stream = (FFmpeg52.AVStream)Marshal.PtrToStructure(this.video_stream_ptr, typeof(FFmpeg52.AVStream));

				// === Get video codec context ===
				this.video_codec_ctx = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(this.video_stream.codec, typeof(FFmpeg52.AVCodecContext));

				// === Recompute parameters of codec context ===
				this.video_codec_ctx.codec_id = this.o_fmt.video_codec;
				this.video_codec_ctx.codec_type = FFmpeg52.AVMediaType.AVMEDIA_TYPE_VIDEO;
				// A bitrate of zero or less falls back to 6000000 bits per second.
				this.video_codec_ctx.bit_rate = this.audioVideoParameters.videoBitrate > 0 ? this.audioVideoParameters.videoBitrate : 6000000;
				this.video_codec_ctx.width = this.video_codec_ctx.coded_width = this.audioVideoParameters.videoWidth;
				this.video_codec_ctx.height = this.video_codec_ctx.coded_height = this.audioVideoParameters.videoHeight;
				// time_base is 1/fps; a frame rate of zero or less gives 1/15.
				this.video_codec_ctx.time_base.den = (this.audioVideoParameters.videoFrameRate > 0) ? this.audioVideoParameters.videoFrameRate : 15;
				this.video_codec_ctx.time_base.num = 1;
				// Every 12th frame is a key frame.
				this.video_codec_ctx.gop_size = 12; // каждый 12ый кадр ключевой
				this.video_codec_ctx.pix_fmt = FFmpeg52.PixelFormat.PIX_FMT_YUV420P;

				// Formats that want global headers need the flag on the codec so the headers go to
				// extradata and not into each packet.
				if ((this.o_fmt.flags & FFmpeg52.AVFMT_GLOBALHEADER) == FFmpeg52.AVFMT_GLOBALHEADER)
					this.video_codec_ctx.flags |= FFmpeg52.AV_CODEC_FLAG_GLOBAL_HEADER;

				VideoEncoder.CoInitCodecContext(ref this.video_codec_ctx);
				// Marshalled before the stream is written, because the stream's aspect ratio is
				// copied from this context.
				Marshal.StructureToPtr(this.video_codec_ctx, this.video_stream.codec, true); // save changes

				// === Recompute parameters of video stream ===
				this.video_stream.sample_aspect_ratio.num = this.video_codec_ctx.sample_aspect_ratio.num;
				this.video_stream.sample_aspect_ratio.den = this.video_codec_ctx.sample_aspect_ratio.den;
				Marshal.StructureToPtr(this.video_stream, this.video_stream_ptr, true); // save changes
			}
			catch (ThreadAbortException) { }
			catch (StreamCreatingException)
			{
				throw;
			}
			catch (Exception exc) // catch all other exceptions
			{
				Exception inner_exc = (exc is AccessViolationException) ?
					new FFmpegInternalException("AccessViolationException", exc.Message) : // rethrow specific exception
					exc; // else return original exception
				throw new StreamCreatingException("video", inner_exc);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		private void AddAudioStream()
		{
			try
			{
				// === Create audio stream ===
				this.audio_stream_ptr = FFmpeg52.av_new_stream(this.o_fmt_ctx_ptr, 1);
				if (this.audio_stream_ptr == IntPtr.Zero)
					throw new StreamCreatingException("audio");

				// === Get audio stream ===
				this.audio_stream = (FFmpeg52.AVStream)Marshal.PtrToStructure(this.audio_stream_ptr, typeof(FFmpeg52.AVStream));

				// === Get audio codec context ===
				this.audio_codec_ctx = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(this.audio_stream.codec, typeof(FFmpeg52.AVCodecContext));

				// === Recompute parameters of codec context ===
				this.audio_codec_ctx.codec_id = this.o_fmt.audio_codec;
				this.audio_codec_ctx.codec_type = FFmpeg52.AVMediaType.AVMEDIA_TYPE_AUDIO;
				this.audio_codec_ctx.sample_fmt = FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_S16;
				// With no bitrate given, the raw PCM rate is used; for example 8000 Hz × 16 bits ×
				// 1 channel gives 128000.
				this.audio_codec_ctx.bit_rate = this.audioVideoParameters.audioBitrate != 0 ?
					this.audioVideoParameters.audioBitrate :
							this.audioVideoParameters.audioSamplesPerSec *
							this.audioVideoParameters.audioBitsPerSample *
							this.audioVideoParameters.audioChannels;
				this.audio_codec_ctx.sample_rate = this.audioVideoParameters.audioSamplesPerSec;
				this.audio_codec_ctx.channels = this.audioVideoParameters.audioChannels;

				if ((this.o_fmt.flags & FFmpeg52.AVFMT_GLOBALHEADER) == FFmpeg52.AVFMT_GLOBALHEADER)
					this.audio_codec_ctx.flags |= FFmpeg52.AV_CODEC_FLAG_GLOBAL_HEADER;

				AudioEncoder.CoInitCodecContext(ref this.audio_codec_ctx);

				if (this.audioVideoParameters.AudioCodecExtraData != null)
				{
					// Extradata is copied into HGlobal memory so native code has a stable pointer;
					// the pointer is kept to be freed in Dispose.
					this.audio_codec_ctx.extradata_size = this.audioVideoParameters.AudioCodecExtraData.Length;
					this.audio_codec_ctx_extradata_ptr = Marshal.AllocHGlobal(this.audio_codec_ctx.extradata_size);
					Marshal.Copy(this.audioVideoParameters.AudioCodecExtraData, 0, this.audio_codec_ctx_extradata_ptr, this.audio_codec_ctx.extradata_size);
					this.audio_codec_ctx.extradata = this.audio_codec_ctx_extradata_ptr;
				}

				Marshal.StructureToPtr(this.audio_codec_ctx, this.audio_stream.codec, true); // save changes
			}
			catch (ThreadAbortException) { }
			catch (StreamCreatingException exc)
			{
				// `throw exc` resets the stack trace, unlike the bare `throw` in AddVideoStream.
				throw exc;
			}
			catch (Exception exc) // catch all other exceptions
			{
				Exception inner_exc = (exc is AccessViolationException) ?
					new FFmpegInternalException("AccessViolationException", exc.Message) : // rethrow specific exception
					exc; // else return original exception
				throw new StreamCreatingException("audio", inner_exc);
			}
		}
		/// <summary>
		/// Open encoder codecs
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public void OpenEncoderCodec()
		{
			// Streams whose codec was cleared in AddStreams are skipped.
			if (this.o_fmt.video_codec != FFmpeg52.CodecID.CODEC_ID_NONE)
			{
				try
				{
					IntPtr codec = FFmpeg52.GetEncoder(this.o_fmt.video_codec);
					// avcodec_open is serialised through CodecLock. If the wait times out, the
					// encoder stays closed and an OpenCodecTimeoutException is raised.
					if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false)) // infinite timeout is native implementation
					{
						try
						{
							int err = FFmpeg52.avcodec_open(this.video_stream.codec, codec);
							if (err < 0)
								throw new CodecOpeningException(this.o_fmt.video_codec.ToString(), err);
							// This flag tells Dispose that avcodec_close is needed.
							this.isVideoEncoderCodecOpen = true;
						}
						finally
						{
							FFmpeg52.CodecLock.Set();
						}
					}
					else
						throw new OpenCodecTimeoutException(this.o_fmt.video_codec.ToString());
				}
				catch (ThreadAbortException) { }
				catch (CodecOpeningException)
				{
					throw;
				}
				catch (Exception exc) // catch all other exceptions
				{
					Exception inner_exc = (exc is AccessViolationException) ?
						new FFmpegInternalException("AccessViolationException", exc.Message) : // rethrow specific exception
						exc; // else return original exception
					throw new CodecOpeningException(this.o_fmt.video_codec.ToString(), 0, inner_exc);
				}
			}
			if (this.o_fmt.audio_codec != FFmpeg52.CodecID.CODEC_ID_NONE)
			{
				try
				{
					IntPtr codec = FFmpeg52.GetEncoder(this.o_fmt.audio_codec);
					if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false)) // infinite timeout is native implementation
					{
						try
						{
							int err = FFmpeg52.avcodec_open(this.audio_stream.codec, codec);
							if (err < 0)
								throw new CodecOpeningException(this.o_fmt.audio_codec.ToString(), err);
							this.isAudioEncoderCodecOpen = true;

							// Re-read because opening the encoder fills fields such as frame_size.
							this.audio_codec_ctx = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(this.audio_stream.codec, typeof(FFmpeg52.AVCodecContext));
						}
						finally
						{
							FFmpeg52.CodecLock.Set();
						}
					}
					else
						throw new OpenCodecTimeoutException(this.o_fmt.audio_codec.ToString());
				}
				catch (ThreadAbortException) { }
				catch (CodecOpeningException)
				{
					throw;
				}
				catch (Exception exc) // catch all other exceptions
				{
					Exception inner_exc = (exc is AccessViolationException) ?
						new FFmpegInternalException("AccessViolationException", exc.Message) : // rethrow specific exception
						exc; // else return original exception
					throw new CodecOpeningException(
						this.o_fmt.audio_codec.ToString(), 0,
						inner_exc);
				}
			}
		}
		/// <summary>
		/// Get audio/video parameters
		/// </summary>
		/// <returns>audio/video parameters</returns>
		public AudioVideoParameters GetAudioVideoParameters()
		{
			// The audio values come from the context read after the encoder opened, so frame_size
			// is only set if OpenEncoderCodec ran.
			return new AudioVideoParameters(this.VideoCodecId, this.VideoCodecContext.width, this.VideoCodecContext.height,
				this.AudioCodecId, this.audio_codec_ctx.channels, this.audio_codec_ctx.sample_rate, this.audio_codec_ctx.bit_rate, 0)
			{ audioSamplesPerFrame = this.audio_codec_ctx.frame_size };
		}



		#region ! Disposeble pattern implementation !

		private bool isVideoEncoderCodecOpen;
		private bool isAudioEncoderCodecOpen;

		/// <summary>
		/// Dispose may run on a half-built object from a constructor's catch, so each block checks
		/// its own pointer, and failures are published, not thrown.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public void Dispose()
		{
			//## Закрываем контекст формата вывода  ##
			if (this.o_fmt_ctx_ptr != IntPtr.Zero)
			{
				// Uses the managed copy's metadata pointer, which the Title setter keeps in step.
				if (this.o_fmt_ctx.metadata != IntPtr.Zero)
				{
					try
					{
						FFmpeg52.av_metadata_free(this.o_fmt_ctx.metadata, 0);
					}
					catch (ThreadAbortException) { }
					catch (Exception exc) // catch all other exceptions
					{
						Exception inner_exc = (exc is AccessViolationException) ?
							new FFmpegInternalException("AccessViolationException", exc.Message) : // rethrow specific exception
							exc; // else return original exception
						ExceptionManager.Publish(new FormatContextCloseException("o_fmt_ctx.metadata", inner_exc));
					}
				}
				try
				{
					// The format context is freed before the codecs and streams, which are
					// released afterwards through the pointers saved in this object.
					FFmpeg52.av_free(this.o_fmt_ctx_ptr);
				}
				catch (ThreadAbortException) { }
				catch (Exception exc) // catch all other exceptions
				{
					Exception inner_exc = (exc is AccessViolationException) ?
						new FFmpegInternalException("AccessViolationException", exc.Message) : // rethrow specific exception
						exc; // else return original exception
					ExceptionManager.Publish(new FormatContextCloseException("o_fmt_ctx_ptr", inner_exc));
				}
				finally
				{
					this.o_fmt_ctx_ptr = IntPtr.Zero;
				}
			}


			//## Закрываем  видеокодек ##
			try
			{
				if (this.video_stream.codec != IntPtr.Zero)
				{
					//если кодек нативный, закрыть его необходимо
					if (this.isVideoEncoderCodecOpen)
					{
						// For H264 only, coded_frame is freed here before avcodec_close.
						if (this.o_fmt.video_codec == FFmpeg52.CodecID.CODEC_ID_H264)
						{
							this.video_codec_ctx = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(this.video_stream.codec, typeof(FFmpeg52.AVCodecContext));
							if (this.video_codec_ctx.coded_frame != IntPtr.Zero)
							{
								FFmpeg52.av_freep(this.video_codec_ctx.coded_frame);
							}
						}

						FFmpeg52.avcodec_flush_buffers(this.video_stream.codec);
						
						int result = 0;
						// avcodec_close runs under CodecLock, as avcodec_open does; on timeout the
						// codec is left open and only the timeout is published.
						if(FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false)) // infinite timeout is native implementation
						  try { result = FFmpeg52.avcodec_close(this.video_stream.codec); }
						  finally 
						  { 
						     FFmpeg52.CodecLock.Set();
						     if (result != 0)
						        ExceptionManager.Publish(new FormatContextCloseException("video_stream.codec", new CloseCodecException(this.video_codec_ctx.codec_id, result)));
						  }
						else
						    ExceptionManager.Publish(new FormatContextCloseException("video_stream.codec",
						                                                             new CloseCodecTimeoutException(this.video_codec_ctx.codec_id.ToString())));
					}

					// The codec context is freed even when it was never opened.
					FFmpeg52.av_free(this.video_stream.codec);
				}
			}
			catch (ThreadAbortException) { }
			catch (Exception exc) // catch all other exceptions
			{
				Exception inner_exc = (exc is AccessViolationException) ?
					new FFmpegInternalException("AccessViolationException", exc.Message) : // rethrow specific exception
					exc; // else return original exception
				ExceptionManager.Publish(new FormatContextCloseException("video_stream.codec", inner_exc));
			}
			finally { this.isVideoEncoderCodecOpen = false; }

			//## Закрываем  аудиокодек ##
			try
			{
				if (this.audio_stream.codec != IntPtr.Zero)
				{
					//если кодек нативный, закрыть его необходимо
					if (this.isAudioEncoderCodecOpen)
					{
						FFmpeg52.avcodec_flush_buffers(this.audio_stream.codec);
						
						// Re-read so coded_frame is current before it is freed.
						this.audio_codec_ctx = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(this.audio_stream.codec, typeof(FFmpeg52.AVCodecContext));
						if (this.audio_codec_ctx.coded_frame != IntPtr.Zero)
						{
							FFmpeg52.av_freep(this.audio_codec_ctx.coded_frame);
						}
						
						int result = 0;
						if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false)) // infinite timeout is native implementation
						  try { result = FFmpeg52.avcodec_close(this.audio_stream.codec); }
						  finally 
						  { 
						     FFmpeg52.CodecLock.Set();
						     if (result != 0)
						        ExceptionManager.Publish(new FormatContextCloseException("audio_stream.codec",
						                             new CloseCodecException( this.audio_codec_ctx.codec_id, result)));
						  }
						else
						   ExceptionManager.Publish(new FormatContextCloseException("audio_stream.codec",
						                                                               new CloseCodecTimeoutException(this.audio_codec_ctx.codec_id.ToString())));
					}

					FFmpeg52.av_free(this.audio_stream.codec);
				}
			}
			catch (ThreadAbortException) { }
			catch (Exception exc) // catch all other exceptions
			{
				Exception inner_exc = (exc is AccessViolationException) ?
					new FFmpegInternalException("AccessViolationException", exc.Message) : // rethrow specific exception
					exc; // else return original exception
				ExceptionManager.Publish(new FormatContextCloseException("audio_stream.codec", inner_exc));
			}
			finally { this.isAudioEncoderCodecOpen = false; }

			//## Закрываем видеопоток ##
			if (this.video_stream_ptr != IntPtr.Zero)
			{
				try
				{
					// Stream info is freed before the stream that holds the pointer.
					if (this.video_stream.info != IntPtr.Zero) FFmpeg52.av_free(this.video_stream.info);
					FFmpeg52.av_free(this.video_stream_ptr);
				}
				catch (ThreadAbortException) { }
				catch (Exception exc) // catch all other exceptions
				{
					Exception inner_exc = (exc is AccessViolationException) ?
						new FFmpegInternalException("AccessViolationException", exc.Message) : // rethrow specific exception
						exc; // else return original exception
					ExceptionManager.Publish(new FormatContextCloseException("video_stream_ptr", inner_exc));
				}
				finally { this.video_stream_ptr = IntPtr.Zero; }
			}

			//## Закрываем аудиопоток ##
			if (this.audio_stream_ptr != IntPtr.Zero)
			{
				try
				{
					if (this.audio_stream.info != IntPtr.Zero) FFmpeg52.av_free(this.audio_stream.info);
					FFmpeg52.av_free(this.audio_stream_ptr);
				}
				catch (ThreadAbortException) { }
				catch (Exception exc) // catch all other exceptions
				{
					Exception inner_exc = (exc is AccessViolationException) ?
						new FFmpegInternalException("AccessViolationException", exc.Message) : // rethrow specific exception
						exc; // else return original exception
					ExceptionManager.Publish(new FormatContextCloseException("audio_stream_ptr", inner_exc));
				}
				finally { this.audio_stream_ptr = IntPtr.Zero; }
			}

			//# Закрываем extradata в аудиокодеке
			if (this.audio_codec_ctx_extradata_ptr != IntPtr.Zero)
			{
				try
				{
					// Extradata was allocated with AllocHGlobal, so it is freed with FreeHGlobal
					// and not av_free.
					Marshal.FreeHGlobal(this.audio_codec_ctx_extradata_ptr);
				}
				catch (ThreadAbortException) { }
				catch (Exception exc) // catch all other exceptions
				{
					ExceptionManager.Publish(new FormatContextCloseException("audio_codec_ctx_extradata_ptr", exc));
				}
				finally { this.audio_codec_ctx_extradata_ptr = IntPtr.Zero; }
			}
		}

		#endregion ! Disposeble pattern implementation !
	}
}
