/*
 * Records frames from a B-series camera into RAW, DRAVINIA or AVI files. SpecificInitWrittenFile
 * opens the target for the chosen container. DRAVINIA goes through the base helper. RAW uses a
 * FileStream that starts with a generated MP6 header. AVI uses either a Writer or an
 * AviFileManager with an audio stream, plus, for the B-9xx model, a Decoder/VideoEncoder pair that
 * turns every frame into H.264. WriteFrame drops frames until the first intra frame and then
 * writes each frame the way the file was opened, and CloseFile finishes the file for its
 * container. The static blockObjects table is the lock that serializes RAW and AVI writes across
 * all recorder instances.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.FFmpegWrapper;
using Peldatro.Camera;
using Peldatro.RecordFileStream;
using Peldatro.BSeries.CamSettings;
using Peldatro.CameraStream;
using Peldatro.AVIWrapper;
using Peldatro.SharpAviExtension;
using Peldatro.AudioVideoFormats;
using Peldatro.ApplicationEnviroment;
using VideoSource;
using DirectShowLib;
using b900Decoder;


namespace b900Cam.SDK
{
	/// <summary>
	/// Recorder for the b900 camera family: writes frames from the native SDK into RAW, DRAVINIA or AVI
	/// files, decoding and re-encoding video for B-9xx models.
	/// </summary>
	public class RecorderSDK : Recorder
	{
		#region Fields
		/// <summary>
		/// Set by the constructor's cast, so constructing with any camera that is not a
		/// BSeriesBaseCamera throws InvalidCastException.
		/// </summary>
		private BSeriesBaseCamera nativeCamera;
		private static Type frameHeadType = typeof(HV_FRAME_HEAD);
		/// <summary>
		/// frameHeadLength is the marshalled size of HV_FRAME_HEAD, which the AVI pass-through path
		/// skips to reach the payload. isFileHeaderSet makes the RAW header get built only once,
		/// until Reset clears it.
		/// </summary>
		private static int frameHeadLength = Marshal.SizeOf(frameHeadType); private bool isFileHeaderSet;
		private static Type extVideoFrameHeadType = typeof(_EXT_FRAME_VIDEO_HEAD);
		/// <summary>
		/// Skipped after the frame head only when the extended head reports its flag through
		/// CheckExtFlag.
		/// </summary>
		private static int extVideoFrameHeadLength = Marshal.SizeOf(extVideoFrameHeadType);
		/// <summary>
		/// Static, so it is shared by every recorder. The table object itself is the monitor for
		/// RAW and AVI writes and for RAW close, and its entries map RecLog.txt paths to per-path
		/// lock objects.
		/// </summary>
		private static Hashtable blockObjects = new Hashtable();
		/// <summary>
		/// Only created for the B-9xx model. WriteFrame re-encodes AVI video only when both this
		/// and videoEncoder are non-null.
		/// </summary>
		private Decoder videoDecoder;
		private VideoEncoder videoEncoder;
		/// <summary>
		/// width and height record the resolution the current decoder and encoder were built for. A
		/// new AVI file rebuilds both only when the resolution differs.
		/// </summary>
		private int width;
		private int height;
		/// <summary>
		/// Created on the first AVI open and kept for later files. If creation fails it stays null
		/// and WriteAudioFrame drops every audio frame.
		/// </summary>
		private BSeriesAudioDecoder audioDecoder;
	    /// <summary>
	    /// Filled by UpdateOptionsCache; its SamplingFreq feeds the DRAVINIA audio head, the AVI
	    /// audio stream and the audio decoder.
	    /// </summary>
	    protected VideoSource.IAMAudioOptions audioOptionsCache;
		#endregion

		/// <summary>
		/// Any stream format outside the three listed cases falls back to MPEG_4; for example
		/// VFF_NSTREAM maps to JPEG and VFF_EXTBS_STREAM to HEVC.
		/// </summary>
		private TargetVideoFormat getTargetVideoFormat(StreamFormat format)
		{
			TargetVideoFormat tf = TargetVideoFormat.MPEG_4;
			switch (format)
			{
				case StreamFormat.VFF_BSTREAM:      tf = TargetVideoFormat.MPEG_4; break;
				case StreamFormat.VFF_NSTREAM:      tf = TargetVideoFormat.JPEG; break;
				case StreamFormat.VFF_EXTBS_STREAM: tf = TargetVideoFormat.HEVC; break;
			}
			return tf;
		}
		#region Overriden Properties
		/// <summary>
		/// Returns null without a camera. Otherwise it opens the video stream when no channel is
		/// open, reads the channel info, and throws if either step fails. It then returns two
		/// heads: index 0 for video and index 1 for audio.
		/// </summary>
		protected override Peldatro.RecordFileStream.DRAVINIA_STREAM_HEAD_STORE[] Dravinia_Stream_Heads 
		{
			get
			{
				if (nativeCamera == null)
					return null;
				// request video and audio information
				HHERR_CODE er = HHERR_CODE.HHEC_OK;
				if (nativeCamera.HOpenChannel == IntPtr.Zero)
				{
					if ((er = nativeCamera.GetVideoStream()) != HHERR_CODE.HHEC_OK)
						throw new CameraStreamReceivingException(nativeCamera.conString);
				}
		        // Also catches the case where GetVideoStream reported success but the channel
		        // handle is still zero.
		        if (er != HHERR_CODE.HHEC_OK || nativeCamera.HOpenChannel == IntPtr.Zero)
					throw new CameraStreamReceivingException(nativeCamera.conString);

				HH_CHANNEL_INFO channelInfo = new HH_CHANNEL_INFO();
				if ((er = wrapperNetClient.HHNET_ReadChannelInfo(nativeCamera.HOpenChannel, out channelInfo)) != HHERR_CODE.HHEC_OK)
					throw new CameraParamsReceptionException(nativeCamera.conString, "ChannelInfo", "");
				// create video and audio DRAVINIA_STREAM_HEAD_STOREs
		        UpdateOptionsCacheAsyncWithWait(1000); // Для синхронизации
				Peldatro.RecordFileStream.DRAVINIA_STREAM_HEAD_STORE[] draviniaStreamheads = new DRAVINIA_STREAM_HEAD_STORE[2];
				// Encode video type
				draviniaStreamheads[0] = CreateDraviniaStreamHeader("BS_" + channelInfo.avInformation.nVideoEncodeType.ToString(), videoOptionsCache.FrameRate, true);
				draviniaStreamheads[0].video_width = videoOptionsCache.ResolutionWidth;
				draviniaStreamheads[0].video_height = videoOptionsCache.ResolutionHeight;
				// Encode audio type
				draviniaStreamheads[1] = CreateDraviniaStreamHeader("BS_" + channelInfo.avInformation.nAudioEncodeType.ToString(), 0, false);
				// The audio head uses fixed values for bits per sample and channel count; only the
				// sample rate comes from the cache.
				draviniaStreamheads[1].audio_bits_per_sample = 2;
				draviniaStreamheads[1].audio_channels = 1;
				draviniaStreamheads[1].audio_samples_per_sec = audioOptionsCache.SamplingFreq;
				return draviniaStreamheads;
			}
		}
		#endregion Overriden Properties
		#region Constructors
		public RecorderSDK(IAMCamera camera, bool isNewAlignmentMethodFrameRate = false)
			:base(camera, isNewAlignmentMethodFrameRate)
		{
			// Keeps a typed reference to the same camera object passed to the base class.
			nativeCamera = (BSeriesBaseCamera)camera;
		}
		#endregion Constructors
		#region Public Methods

		#region Overriden Methods
		/// <summary>
		/// Prepares the file for the chosen container; any format other than DRAVINIA, RAW or AVI throws
		/// UnknownContainerException.
		/// </summary>
		protected override void SpecificInitWrittenFile(WrittenFile writtenFile)
		{
			ContainerFormat format = writtenFile.containerFormat;
			switch (format)
			{
				case ContainerFormat.DRAVINIA:
					// DRAVINIA files take the .dravinia extension instead of .mp6.
					writtenFile.FullFileName = writtenFile.FullFileName.Replace(".mp6", ".dravinia");
					OpenDraviniaFile(writtenFile);
					break;
				case ContainerFormat.RAW:
					// FileShare.Read lets other readers open the file while it is being written.
					// The header is written before any frame, so every RAW file starts with it.
					writtenFile.@file = new FileStream(writtenFile.FullFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, FileShare.Read);
					writtenFile.OpenTime = DateTime.Now;
					writtenFile.fileParams = new NativeFileParams();
					WriteFileHeader((FileStream)writtenFile.file);
					break;
				case ContainerFormat.AVI:
                    #region Пересоздание объектов для записи
				    #region Подключение к камере при необходимости
					HHERR_CODE er = HHERR_CODE.HHEC_OK;
					// Connects only when not already connected; the finally at the end disconnects
					// only in that case, leaving an existing connection as it was found.
					bool isConned = nativeCamera.status == ConStatus.conned;
			        if (!isConned)
			        {
			            if ((er = nativeCamera.Connect()) != HHERR_CODE.HHEC_OK)
			                throw new CameraParamsReceptionException(nativeCamera.conString, "Encode Video Type (" + er + ")", "");
			        }
				    #endregion
					try
					{
						#region Обновление кеша параметров потока
                        // The target format, resolution and frame rate below are all read from
                        // this refreshed cache.
                        UpdateOptionsCacheAsyncWithWait(1000); // Для синхронизации
						BSeriesVideoOptions videoOptions = (BSeriesVideoOptions)videoOptionsCache;
						targetVideoFormat = getTargetVideoFormat(videoOptions.VideoFormat);
						int frame_Width = videoOptions.ResolutionWidth;
						int frame_Height = videoOptions.ResolutionHeight;
						// The frame rate is truncated to an integer, so 25.9 becomes 25.
						int frame_Rate = (int)videoOptions.FrameRate;
						// HEVC always gets the empty statistic, and so does any format when
						// IsUseTimeStampStatistic is off.
						if (IsUseTimeStampStatistic && targetVideoFormat != TargetVideoFormat.HEVC)
							writtenFile.TimeStampStatistic = new TimeStampStatistic((uint)frame_Rate);
						else
							writtenFile.TimeStampStatistic = new TimeStampStatisticEmpty((uint)frame_Rate);
					    #endregion
						// Starts the video stream unless it is already in the recording state; a
						// failure throws with the SDK error code.
						if (nativeCamera.VideoStreamState != StreamState.recording){
							if ((er = nativeCamera.GetVideoStream()) != HHERR_CODE.HHEC_OK)
								throw new CameraStreamReceivingException(nativeCamera.conString, "code: "+er.ToString());
					    }
	                    // request video and audio information
	                    bool isB900Model = false;
	                    HH_CHANNEL_INFO cInfo = new HH_CHANNEL_INFO();
	                    // Channel info is needed for the audio channel count and encode type
	                    // below; a failed read throws instead of writing a file with unknown
	                    // audio.
	                    if ((er = wrapperNetClient.HHNET_ReadChannelInfo(nativeCamera.HOpenChannel, out cInfo)) == HHERR_CODE.HHEC_OK)
	                    {
	                        isB900Model = nativeCamera.CamModel == "B-9xx";
	                    }
	                    else
	                        throw new CameraParamsReceptionException(nativeCamera.conString, "Encode Video Type (" + er + ")", "");

                        #region Создание объекта записи в зависимости от модели камеры
                        AviFileManager avi = null;
				        AviFileParams par = null;
                        IFileWriter fw = null;
	                    // Other models keep the camera's own bitstream. MPEG_2 goes through
	                    // AviFileManager with the "ffds" fourcc; MPEG_4, JPEG and HEVC are written
	                    // by Writer under H264, JPEG or HEVC fourccs. Any other target throws.
	                    if (!isB900Model)
	                    {
	                        string fcc = string.Empty;
                            bool isUseAviFile = false;
	                        switch (targetVideoFormat)
	                        {
	                            case TargetVideoFormat.MPEG_2:
	                                fcc = "ffds";
                                    isUseAviFile = true;
									SetMpeg2EncodeParametersForFFDShow();
	                                break;
	                            case TargetVideoFormat.MPEG_4:
	                                fcc = "H264";
	                                break;
	                            case TargetVideoFormat.JPEG:
	                                fcc = "JPEG";
	                                break;
                                case TargetVideoFormat.HEVC:
                                    fcc = "HEVC";
                                    break;
								default:
									throw new UnsuppotedWrittingVideoFormatException(targetVideoFormat.ToString(), format.ToString());
	                        }
		                    if (isUseAviFile)
		                    {
			                    avi = new AviFileManager(writtenFile.FullFileName, false);
			                    par = new AviFileParams();
			                    // The frame buffer size assumes 32-bit ARGB; for example
			                    // 1920×1080×4 = 8,294,400 bytes.
			                    par.videoStream = avi.AddVideoStream(isUseAviFile, (int)writtenFile.TimeStampStatistic.FixedFrameRate, frame_Width * frame_Height * 4,
				                                                                           frame_Width, frame_Height,
				                                                                           System.Drawing.Imaging.PixelFormat.Format32bppArgb, ToolsClass.MmioStringToFOURCC(fcc, 0), (int)videoOptions.Quality);
		                    }
		                    else
		                    {
			                    fw = new Writer(writtenFile.FullFileName);
			                    fw.AddVideoStream(frame_Width, frame_Height, ToolsClass.MmioStringToFOURCC(fcc, 0), (int)writtenFile.TimeStampStatistic.FixedFrameRate);
		                    }
	                    }
						else if (this.targetVideoFormat != TargetVideoFormat.MPEG_2)
						{
							fw = new Writer(writtenFile.FullFileName);
							fw.AddVideoStream(frame_Width, frame_Height, Formats.FOURCC_H264, (int)writtenFile.TimeStampStatistic.FrameRate);
                            // For example, a file at 1280×720 followed by one at 1920×1080
                            // disposes and rebuilds both codecs, while another 1280×720 file
                            // reuses them.
                            if (width != frame_Width || height != frame_Height)
                            {
                                if (videoDecoder != null)
                                {
                                    // Dispose errors are swallowed and the field is nulled
                                    // regardless, so the null checks below always create a fresh
                                    // codec.
                                    try { videoDecoder.Dispose(); }
                                    catch { }
                                    finally { videoDecoder = null; }
                                }
                                if (videoEncoder != null)
                                {
                                    try { videoEncoder.Dispose(); }
                                    catch { }
                                    finally { videoEncoder = null; }
                                }
                            }
                            if (videoDecoder == null)
                            {
                                videoDecoder = new Decoder(frame_Width, frame_Height, 2);
                            }
                            if (videoEncoder == null)
                            {
                                videoEncoder = new VideoEncoder(Peldatro.FFmpegWrapper.FFmpeg52.CodecID.CODEC_ID_H264, frame_Width, frame_Height, false);
                            }
                            // Remembered only after both codecs exist, so the next open compares
                            // against the resolution they were built for.
                            width = frame_Width;
                            height = frame_Height;

						}
						else
							throw new UnsuppotedWrittingVideoFormatException(TargetVideoFormat.MPEG_2.ToString(), format.ToString());
                        #endregion Создание объекта записи в зависимости от модели камеры

                        #region Добавление аудиоканала в соответствии от типа контейнера записи
                        // AviFileManager gets a 16-bit mono stream at the cached rate. Writer gets
                        // a PCM WaveFormatEx whose channel count comes from the channel info.
                        if (avi != null)
                        {
                            par.audioStream = avi.AddAudioStream(audioOptionsCache.SamplingFreq, 16, 1, 0);
                        }
                        else
                        {
                            WaveFormatEx waveFormat = new WaveFormatEx();
                            waveFormat.nSamplesPerSec = audioOptionsCache.SamplingFreq;
							waveFormat.nChannels = (short)cInfo.avInformation.nAudioChannels;
                            waveFormat.wFormatTag = 1;
                            waveFormat.wBitsPerSample = 16;
                            // Block align is bytes per sample times channels, and average bytes
                            // per second is rate times that. For example, 16-bit mono at 8000 Hz
                            // gives 2 and 16000.
                            waveFormat.nBlockAlign = (short)(Math.Ceiling(waveFormat.wBitsPerSample / 8.0f) * waveFormat.nChannels);
                            waveFormat.nAvgBytesPerSec = waveFormat.nSamplesPerSec * (waveFormat.wBitsPerSample / 8) * waveFormat.nChannels;
                            fw.AddAudioStream(waveFormat, null);
                        }
                        #endregion Добавление аудиоканала в соответствии от типа контейнера записи

                        #region Создание аудиодекодера
						// Built once per recorder. A creation failure is published rather than
						// thrown, so the file still opens and records video without audio.
						if (audioDecoder == null)
						{
							try
							{
								audioDecoder = new BSeriesAudioDecoder((int)cInfo.avInformation.nAudioEncodeType, audioOptionsCache.SamplingFreq, 2, (int)cInfo.avInformation.nAudioChannels);
							}
							catch (Exception ex)
							{
								ExceptionManager.Publish(new OutAudioDecoderCreateException(nativeCamera.conString, ex));
							}
						}
                        #endregion

                        #region Установка записываемого файла и его параметров
                        // Writer parameters start with IsIntraFrameSended false, so WriteFrame
                        // skips frames until a key frame arrives. Fixed frame rate compensation is
                        // off for HEVC.
                        if (avi != null)
                        {
                            writtenFile.file = avi;
                            writtenFile.fileParams = par;
                        }
                        else if (fw != null)
                        {
                            writtenFile.file = fw;
                            IFileParams par1 = fw.GetFileParams();
                            par1.IsIntraFrameSended = false;
                            par1.IsVideoFixedFramerateCompensationEnabled = targetVideoFormat != TargetVideoFormat.HEVC;
                            par1.IsNewAlignmentMethodFrameRate = IsNewAlignmentMethodFrameRate;
                            writtenFile.fileParams = par1;
                        }
                        #endregion
                    }
                    #endregion Пересоздание объектов для записи
                    finally
                    {
                        if (!isConned)
                            nativeCamera.Disconnect();
                    }
			        break;
				default:
					throw new UnknownContainerException(format.ToString());
			}
		}

		public override void WriteFrame(WrittenFile writtenFile, object frameData, object[] titleObjects)
		{
			// && binds tighter than ||, so the method returns only when frameData or writtenFile
			// is null, or when file and fileParams are both null.
			if (frameData == null || writtenFile == null || writtenFile.file == null && writtenFile.fileParams == null)
				return;
			ContainerFormat format = writtenFile.containerFormat;
			b900Frame frame = null;
			HV_FRAME_HEAD frameHead = null;
			byte[] buffer = null;
			IFileParams fp;
			try
			{
				frame = (b900Frame)frameData;
				// The HV_FRAME_HEAD is read from the start of the native buffer; its streamFlag
				// decides key frame, audio or video handling below.
				frameHead = (HV_FRAME_HEAD)Marshal.PtrToStructure(frame.ContentPtr, frameHeadType);
				fp = (IFileParams)writtenFile.fileParams;
				// Every frame before the first VF_I or VF_H265I is dropped. The flag then stays
				// set in the file parameters, so each new file begins at a key frame.
				if (!fp.IsIntraFrameSended && (frameHead.streamFlag != StreamFrameType.VF_I) && (frameHead.streamFlag != StreamFrameType.VF_H265I))
					return;
				fp.IsIntraFrameSended = true;
				// Only RAW and DRAVINIA need a managed copy of the whole frame, header included;
				// AVI reads straight from the native pointer.
				if (format == ContainerFormat.RAW || format == ContainerFormat.DRAVINIA)
				{
					buffer = new byte[frame.Length];
					Marshal.Copy(frame.ContentPtr, buffer, 0, frame.Length);
				}
			}
			catch (Exception ex)
			{
				// Any failed cast or marshalling in the steps above surfaces as
				// UnexpectedFrameFormatException.
				throw new UnexpectedFrameFormatException(ex);
			}
			try
			{
				switch (format)
				{
					case ContainerFormat.DRAVINIA:
                        // A stream flag of 11 marks an extended-bitstream intra frame; frames of
                        // unknown type are not written to DRAVINIA.
                        FrameType frameType = frameHead.streamFlag == StreamFrameType.VF_A ? FrameType.kFrameTypeAudio : frameHead.streamFlag == StreamFrameType.VF_I ? FrameType.kFrameTypeIntra : frameHead.streamFlag == 11 ? FrameType.kFrameTypeExtBitstreamIntra : FrameType.kFrameTypeUnknown;
                        if (frameType != FrameType.kFrameTypeUnknown)
							WriteDraviniaFrame(writtenFile, frameType, frame.FrameTime, buffer, buffer.Length, titleObjects);
						break;
					case ContainerFormat.RAW:
						bool _lockTaken = false;
						try
						{
							Monitor.Enter(blockObjects, ref _lockTaken);
							FileStream fs = (FileStream)writtenFile.file;
							// The whole native frame, including its head, is appended and flushed
							// under the shared lock.
							fs.Write(buffer, 0, buffer.Length);fs.Flush();
						}
						finally
						{
							if (_lockTaken) Monitor.Exit(blockObjects);
						}
						break;
					case ContainerFormat.AVI:
						// Each is null when the file was not opened with the matching writer; the
						// branches below test both.
						AviFileParams avifp = writtenFile.fileParams as AviFileParams;
						Writer writer = writtenFile.file as Writer;
						bool _lockTaken1 = false;
						try
						{
							Monitor.Enter(blockObjects, ref _lockTaken1);
							if (frameHead.streamFlag == StreamFrameType.VF_A)
								WriteAudioFrame(avifp != null ? avifp.audioStream : null, writer, frame);
							else
							{
								bool isKeyFrame = false;
								int numFrames = 1;
								// Only the AviFileManager path for formats other than HEVC repeats
								// a frame. TimeStampStatistic turns the header timestamp, or
								// FrameTime under the old alignment method, into a count of frame
								// slots; every other path uses 1.
								if (writer == null && avifp != null && this.targetVideoFormat != TargetVideoFormat.HEVC)
								{
                                    if (IsNewAlignmentMethodFrameRate)
                                        numFrames = (int)writtenFile.TimeStampStatistic.GetCountFrames(frameHead.nTimestamp);
									else
                                        numFrames = (int)writtenFile.TimeStampStatistic.GetCountFrames(frame.FrameTime);
								}
								// Re-encode path: decode to an RGB buffer, then encode. If either
								// step returns a zero pointer, the frame is dropped without error,
								// and the key-frame flag comes from the encoder.
								if (videoDecoder != null && videoEncoder != null)
								{
									IntPtr ptrRGB = videoDecoder.DecodeOneVideoFrame(frame.ContentPtr,  // Указатель на буфер,
                                                                                     frame.Length,      // размер,
                                                                                     frame.pHHAV_INFO); // структуру с информацией о потоке
									if (ptrRGB != IntPtr.Zero)
									{
										int lengthOut = 0;
										IntPtr ptrOut = videoEncoder.EncodeFrame(ptrRGB, out lengthOut, out isKeyFrame);
										if (ptrOut != IntPtr.Zero)
										{
											if (writer != null)
												writer.WriteVideoFrame(ptrOut, lengthOut, isKeyFrame, (long)frame.TimeStamp, frame.FrameTime);
											else if (avifp != null) avifp.videoStream.AddFrame(ptrOut, lengthOut, isKeyFrame, numFrames);
										}
									}
                                }
                                else if (frame.ContentPtr != IntPtr.Zero)
                                {
                                    // Pass-through path: the payload starts after the frame head,
                                    // and after the extended head too when it is flagged. For
                                    // example, with a frame head of H bytes and an extended head
                                    // of E bytes, the length is frame.Length − H − E.
                                    IntPtr ptr = new IntPtr(frame.ContentPtr.ToInt32() + frameHeadLength);
                                    int length = frame.Length - frameHeadLength;
                                    _EXT_FRAME_VIDEO_HEAD extFrameVideoHead = (_EXT_FRAME_VIDEO_HEAD)Marshal.PtrToStructure(ptr, extVideoFrameHeadType);
                                    if (extFrameVideoHead.CheckExtFlag())
                                    {
                                        ptr = new IntPtr(ptr.ToInt32() + extVideoFrameHeadLength);
                                        length -= extVideoFrameHeadLength;
                                    }
									// Without re-encoding, the key-frame flag follows the camera's
									// own I-frame types.
									isKeyFrame = frameHead.streamFlag == StreamFrameType.VF_I || frameHead.streamFlag == StreamFrameType.VF_H265I;
									if (writer != null)
										writer.WriteVideoFrame(ptr, length, isKeyFrame, (long)frame.TimeStamp, frame.FrameTime);
									else if (avifp != null)
										avifp.videoStream.AddFrame(ptr, length, isKeyFrame, numFrames);
								}
							}
						}
						finally
						{
							if (_lockTaken1) Monitor.Exit(blockObjects);
						}
						break;
				}
			}
			catch (ThreadAbortException){}
			catch (Exception ex)
			{
				throw new VideoFileWriteException(writtenFile.FullFileName, ex);
			}
		}
		public override void WriteOptionalAudioFrame(WrittenFile writtenFile, int streamItem, object frameData)
		{
			// A CapturedAudioFrame is unwrapped to its AudioData before the base class writes it;
			// any other object is passed unchanged.
			if (frameData is CapturedAudioFrame)
				base.WriteOptionalAudioFrame(writtenFile, streamItem, ((CapturedAudioFrame)frameData).AudioData);
			else
				base.WriteOptionalAudioFrame(writtenFile, streamItem, frameData);
		}
		/// <summary>
		/// Decodes from the native pointer, or from the managed Content array when the pointer is
		/// zero and Content holds more than one byte. The decoder fills buf by reference, and the
		/// whole buf is handed to whichever writer is present.
		/// </summary>
		private void WriteAudioFrame(AudioStream audioStream, Writer aviWriter, b900Frame frame)
		{
			if (frame != null && audioDecoder != null)
			{
				byte[] buf = new byte[1]; int size = 0;
				if (frame.ContentPtr != IntPtr.Zero)
				{
					size = audioDecoder.DecodeFrame(frame.ContentPtr, frame.Length, ref buf);
				} else if (frame.Content != null && frame.Content.Length > 1)
				{
					size = audioDecoder.DecodeFrame(frame.Content, frame.Length, ref buf);
				}
				// Nothing is written when decoding yields zero or less.
				if (size > 0)
				{
					if (aviWriter != null)
						aviWriter.WriteAudioFrame(buf, buf.Length, 0, 0, (long)frame.TimeStamp, frame.FrameTime);
					else if (audioStream != null) audioStream.AddFrame(buf, buf.Length, 0);
				}
			}
		}

		public override void CloseFile(WrittenFile writtenFile)
		{
			// Nothing happens for a null file. Formats other than RAW, AVI and DRAVINIA are
			// ignored.
			if (writtenFile == null || writtenFile.file == null)
				return;
			string fileName = "";
			ContainerFormat format = writtenFile.containerFormat;
			bool _lockTaken1 = false;
			FileInfo file;
			switch (format)
			{
				case ContainerFormat.RAW:
					try
					{
						Monitor.Enter(blockObjects, ref _lockTaken1);
						FileStream fileStream = null;
						try
						{
							fileName = writtenFile.FullFileName;
							fileStream = (FileStream)writtenFile.file;
							if (fileStream != null)
							{
								fileStream.Close();
								writtenFile.CloseTime = DateTime.Now;
							}
						}
						catch (Exception ex)
						{
							throw new VideoFileCloseException(fileName, ex);
						}
						finally
						{
							if (fileStream != null)
								fileStream.Dispose();
							// The file is nulled even if Close throws, so a repeated CloseFile
							// returns early.
							writtenFile.file = null;
						}
					}
					finally
					{
						if (_lockTaken1) Monitor.Exit(blockObjects);
					}
					// After closing, a RAW file of 16 bytes or fewer is deleted; a failed delete
					// raises VideoFileDeleteException.
					if (!String.IsNullOrEmpty(fileName))
					{
						try
						{
							file = new FileInfo(fileName);
							if (file.Length <= 16)
								file.Delete();
						}
						catch (Exception ex)
						{
							throw new VideoFileDeleteException(fileName, ex);
						}
					}
					break;
				case ContainerFormat.AVI:
					CloseAviFile(writtenFile);
					break;
				case ContainerFormat.DRAVINIA:
					CloseDraviniaFile(writtenFile);
					break;
			}
		}
		private void ExRegRecordedFile(string dirPath, string fileName, DateTime writeBegTime , DateTime writeEndTime)
		{
			// The log folder is the first 10 characters of the file name relative to dirPath. For
			// example, "folder0001\clip.avi" gives dirPath\folder0001\RecLog.txt. Fewer than 10
			// remaining characters make Substring throw ArgumentOutOfRangeException.
			string dayPath = fileName.Replace(dirPath + @"\", "").Substring(0, 10);
			string filePath = dirPath + @"\" + dayPath + @"\RecLog.txt";
			object blockObject = null;
			// Each log path gets its own lock object, so writes to different day logs do not block
			// each other.
			if (!blockObjects.ContainsKey(filePath))
			{
				blockObject = new object();
				blockObjects.Add(filePath, blockObject);
			} else blockObject = blockObjects[filePath];
			bool _lockTaken = false;
			try
			{
				Monitor.Enter(blockObject, ref _lockTaken);
				try
				{
					using(StreamWriter logFile = new StreamWriter(filePath, true, System.Text.Encoding.Default))
					{
						// The line starts with "100 " when the motion alarm is raised, else "010
						// ". It then holds the begin time twice and the end time, padded with
						// spaces, and ends with the relative file name.
						logFile.WriteLine((nativeCamera.IsMotionDetectionAlarmOnRaised ? "100 " : "010 ") + writeBegTime.ToString("yyyy-MM-dd HH:mm:ss") + "                     " + writeBegTime.ToString("yyyy-MM-dd HH:mm:ss") + "                     " + writeEndTime.ToString("yyyy-MM-dd HH:mm:ss") + " " + fileName.Replace(dirPath + @"\", ""));
						 logFile.Close();
					}
				}
				catch (Exception ex)
				{
					throw new WritedFileRegistrationException(nativeCamera.conString, filePath, ex);
				}
			}
			finally
			{
				if (_lockTaken) Monitor.Exit(blockObject);
			}
		}
		public override void Reset()
		{
			// Clearing the flag makes the next RAW file rebuild its header from fresh channel
			// info.
			isFileHeaderSet = false;
			base.Reset();
		}
		protected override void UpdateOptionsCache()
		{
			// Cancellation is checked before each camera call, so a dispose in progress can stop
			// after the audio read and leave the video cache unchanged.
			if (disposeCancelToken.IsCancellationRequested) return;
            audioOptionsCache = nativeCamera.GetAudioOptions();
            if (disposeCancelToken.IsCancellationRequested) return;
			videoOptionsCache = nativeCamera.GetVideoConfig();
		}
		#endregion Overriden Methods
		#region Private Methods
		private void WriteFileHeader(FileStream stream)
		{
			// A header-build failure is wrapped with the camera's connection string. The cached
			// bytes are then written to each new RAW stream.
			if (!isFileHeaderSet)
			{
				try
				{
					CreateFileHeader();
				}
				catch (Exception ex)
				{
					throw new StreamRecordingFileHeaderCreationException(nativeCamera.conString, ex);
				}
			}
			stream.Write(fileHeader, 0, fileHeader.Length);
		}
		private void CreateFileHeader()
		{
			HHERR_CODE er = HHERR_CODE.HHEC_OK;
			// Opens the video stream if needed and throws when the channel is still unavailable,
			// as Dravinia_Stream_Heads does.
			if (nativeCamera.HOpenChannel == IntPtr.Zero)
			{
				if ((er = nativeCamera.GetVideoStream()) != HHERR_CODE.HHEC_OK)
					throw new CameraStreamReceivingException(nativeCamera.conString);
			}
	        if (er != HHERR_CODE.HHEC_OK || nativeCamera.HOpenChannel == IntPtr.Zero)
				throw new CameraStreamReceivingException(nativeCamera.conString);

			HH_CHANNEL_INFO channelInfo = new HH_CHANNEL_INFO();
			if ((er = wrapperNetClient.HHNET_ReadChannelInfo(nativeCamera.HOpenChannel, out channelInfo)) != HHERR_CODE.HHEC_OK)
				throw new CameraParamsReceptionException(nativeCamera.conString, "ChannelInfo", "");

			MP6_FILE_HEAD MP6Head = new MP6_FILE_HEAD();
		    MP6Head.magicFlag = (uint)ToolsClass.MmioStringToFOURCC("HHDV", 0);
            // Both video type bytes take the same encode type; Convert.ToByte throws
            // OverflowException for values above 255.
            MP6Head.majorVideoType = Convert.ToByte(channelInfo.avInformation.nVideoEncodeType);
            MP6Head.minorVideoType = Convert.ToByte(channelInfo.avInformation.nVideoEncodeType);
            // The audio encode type is split into its high and low bytes; for example 0x1234 gives
            // a major type of 0x12 and a minor type of 0x34.
            MP6Head.majorAudioType = Convert.ToByte((channelInfo.avInformation.nAudioEncodeType & 0xFF00) >> 8);
            MP6Head.minorAudioType = Convert.ToByte(channelInfo.avInformation.nAudioEncodeType & 0x00FF);

			int headerSize = Marshal.SizeOf(MP6Head);
			// The structure is marshalled through an unmanaged buffer to get its raw bytes, and
			// the buffer is freed after the copy.
			IntPtr pHeader = Marshal.AllocHGlobal(headerSize);
			Marshal.StructureToPtr(MP6Head, pHeader, true);
			fileHeader = new byte[headerSize];
			Marshal.Copy(pHeader, fileHeader, 0, headerSize);
			Marshal.FreeHGlobal(pHeader);
	
			isFileHeaderSet = true;
		}
		#endregion Private Methods

        public override void Dispose()
		{
			// The base is disposed first; codec dispose errors are then swallowed and each field
			// is nulled.
			base.Dispose();
			if (videoDecoder != null) try { videoDecoder.Dispose(); } catch { } finally { videoDecoder = null; }
			if (videoEncoder != null) try { videoEncoder.Dispose(); } catch { } finally { videoEncoder = null; }
			if (audioDecoder != null) try { audioDecoder.Dispose(); } catch { } finally { audioDecoder = null; }

		}

		#endregion Public Methods
	}
}
