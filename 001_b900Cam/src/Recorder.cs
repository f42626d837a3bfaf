/*
 * Records a B-series camera's stream into DRAVINIA, MP6 or AVI files, as a camera-specific
 * subclass of the shared recorder. SpecificInitWrittenFile opens the file for the chosen container
 * and fixes how frames will be written. WriteFrame then drops frames until the first with stream
 * flag 14 or 12 and routes each later frame by container, and CloseFile finishes the file. MP6
 * files get raw frames behind a header built from channel info once per Reset. AVI files get
 * either the encoded payload with a repeat count taken from frame timing, or frames decoded to
 * 24-bit RGB with their rows flipped. Two pre-buffers hold recent frames, one as byte copies and
 * one as cloned frames trimmed at I-frames, and SpecificFlushPreBuffer writes their tail into a
 * new file.
 */
using Peldatro;
using Peldatro.DirectShowFilter;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Peldatro.Camera;
using VideoSource;
using Peldatro.AVIWrapper;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Drawing.Imaging;
using b900Decoder;
using Peldatro.BSeries.CamSettings;
using Peldatro.CameraStream;
using Peldatro.FFmpegWrapper;
using System.Threading;
using System.Linq;
using Peldatro.RecordFileStream;
using FrameType = Peldatro.CameraStream.FrameType;

namespace b900Cam
{
    public class Recorder : Peldatro.Camera.Recorder
    {
        /// <summary>
        /// The header type and its marshaled size let WriteFrame and the pre-buffer read the
        /// HV_FRAME_HEAD at the start of each frame's native buffer and, for AVI, skip past it to
        /// reach the payload.
        /// </summary>
        private static Type frameHeadType = typeof(Peldatro.DirectShowFilter.HV_FRAME_HEAD);
        private static int frameHeadLength = Marshal.SizeOf(typeof(Peldatro.DirectShowFilter.HV_FRAME_HEAD));
        /// <summary>
        /// An optional extended video head may follow the frame head; its size is skipped only when
        /// CheckExtFlag reports it present.
        /// </summary>
        private static Type extVideoFrameHeadType = typeof(Peldatro.BSeries.CamSettings._EXT_FRAME_VIDEO_HEAD);
        private static int extVideoFrameHeadLength = Marshal.SizeOf(typeof(Peldatro.BSeries.CamSettings._EXT_FRAME_VIDEO_HEAD));
        /// <summary>
        /// Static, so shared by every Recorder: the table itself is the lock for MP6 and AVI writes
        /// and for MP6 closing, and it maps each log file path to its own lock object in
        /// ExRegRecordedFile.
        /// </summary>
        private static Hashtable blockObjects = new Hashtable();

        /// <summary>
        /// Set by CreateFileHeader and cleared by Reset, so the MP6 header bytes are built once and
        /// reused for later files.
        /// </summary>
        private bool isFileHeaderSet;
        private Decoder videoDecoder;
        /// <summary>
        /// Resolution the decoder and flip buffer were last sized for; zero until the first
        /// decoding AVI file, which forces both to be created then.
        /// </summary>
        private int width;
        private int height;
        /// <summary>
        /// Cloned frames kept before recording, trimmed so the list begins on an I-frame. Its count
        /// includes audio frames, while preBufferVideoFrameCount tracks only video ones.
        /// </summary>
        private List<b900Frame> preBufferFrames;
        private int preBufferVideoFrameCount;
        /// <summary>
        /// Frame rate rounded up to a multiple of ten and used as the AVI stream rate;
        /// fixedFrameDuration is its period in milliseconds.
        /// </summary>
        private int fixedFrameRate;
        private double fixedFrameDuration;
        /// <summary>
        /// Unmanaged buffer of width*height*3 bytes that holds one decoded frame, with its rows
        /// reversed, before it goes to the AVI stream.
        /// </summary>
        private IntPtr ptrFlipBuffer = IntPtr.Zero;
        private BSeriesAudioDecoder audioDecoder;

        /// <summary>
        /// Only the cloned-frame pre-buffer is created here; the byte pre-buffer belongs to the
        /// base recorder. Capacity is the number of frames that must lie from a later I-frame to
        /// the end before older frames are trimmed.
        /// </summary>
        public override void CreatePreBuffer(int capacity)
        {
            this.preBufferCapacity = capacity;
            this.preBufferFrames = new List<b900Frame>(preBufferCapacity);
        }

        /// <summary>
        /// Maps the camera's configured encoding to the AVI target. H.264 is the result when the
        /// config is not VideoOptions, when its encoding is none of the three listed, or when
        /// reading it throws, since every exception is swallowed.
        /// </summary>
        private TargetVideoFormat getTargetVideoFormat()
        {
            TargetVideoFormat result = TargetVideoFormat.AVI_H264Compressed;

            try
            {
                IAMVideoOptions videoConfig = this.camera.GetVideoConfig();
                if (videoConfig is VideoOptions)
                {
                    switch (((VideoOptions)videoConfig).EncType)
                    {
                        case VideoFormat.H264:
                            result = TargetVideoFormat.AVI_H264Compressed;
                            break;
                        case VideoFormat.MJPEG:
                            result = TargetVideoFormat.AVI_MJpegCompressed;
                            break;
                        case VideoFormat.H265:
                            result = TargetVideoFormat.AVI_H265Compressed;
                            break;
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Builds the two DRAVINIA stream descriptions, video then audio. If no channel is open it
        /// starts the video stream first. Any failure to get a channel or read its info throws
        /// instead of returning partial heads. Returns null when there is no camera.
        /// </summary>
        protected override DRAVINIA_STREAM_HEAD_STORE[] Dravinia_Stream_Heads
        {
            get
            {
                if (camera == null) return null;

                VideoSource.HHERR_CODE errid = HHERR_CODE.SUCCEED;

                B900Cam cam = (B900Cam)camera;
                if (cam.hOpenChannel == IntPtr.Zero)
                    errid = camera.GetVideoStream();
                if (errid != HHERR_CODE.SUCCEED || cam.hOpenChannel == IntPtr.Zero)
                    throw new CameraStreamReceivingException(camera.conString);

                HH_CHANNEL_INFO channelInfo = new HH_CHANNEL_INFO();
                errid = wrapperNetClient.HHNET_ReadChannelInfo(cam.hOpenChannel, out channelInfo);
                if (errid != HHERR_CODE.SUCCEED)
                    throw new CameraParamsReceptionException(camera.conString, "ChannelInfo", "");

                IAMVideoOptions vOptions = camera.GetVideoConfig();
                DRAVINIA_STREAM_HEAD_STORE[] heads = new DRAVINIA_STREAM_HEAD_STORE[2];
                // The codec name is "BS_" followed by the text form of the channel's video encode
                // type. The frame rate and size come from the video config, not from the channel.
                heads[0] = CreateDraviniaStreamHeader("BS_" + channelInfo.avInformation.nVideoEncodeType.ToString(), vOptions.FrameRate, true);
                heads[0].video_width = vOptions.ResolutionWidth;
                heads[0].video_height = vOptions.ResolutionHeight;

                // The audio head gets frame rate zero and is marked non-video by the last
                // argument. Its sample rate comes from the camera's audio config, and the channel
                // count is fixed at one.
                heads[1] = CreateDraviniaStreamHeader("BS_" + channelInfo.avInformation.nAudioEncodeType.ToString(), 0, false);
                heads[1].audio_bits_per_sample = 2;
                heads[1].audio_channels = 1;
                heads[1].audio_samples_per_sec = ((AudioOptions)((B900Cam)camera).GetAudioConfig()).SamplingFreq;
                return heads;
            }
        }

        public Recorder(IAMCamera camera)
            : base(camera)
		{
			// Computed here and again for every new file, so a change in the camera's encoding
			// between files is picked up.
			this.targetVideoFormat = this.getTargetVideoFormat();
		}

        protected override void SpecificInitWrittenFile(WrittenFile writtenFile)
        {
            this.targetVideoFormat = this.getTargetVideoFormat();
            // Any container but DRAVINIA and MP6 is written as AVI, as the base recorder does.
            if (writtenFile.containerFormat != ContainerFormat.DRAVINIA && writtenFile.containerFormat != ContainerFormat.MP6)
                writtenFile.containerFormat = ContainerFormat.AVI;
            ContainerFormat containerFormat = writtenFile.containerFormat;
            if (containerFormat == ContainerFormat.DRAVINIA)
            {
                // DRAVINIA files reuse the MP6 name but swap the extension.
                writtenFile.fullFileName = writtenFile.fullFileName.Replace(".mp6", ".dravinia");
                OpenDraviniaFile(writtenFile);
            }
            else if (containerFormat == ContainerFormat.MP6)
            {
                // MP6 is a plain file stream opened for writing with read sharing, so the file can
                // be read while it grows; the header goes in before any frame.
                writtenFile.file = new FileStream(writtenFile.fullFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                writtenFile.openTime = DateTime.Now;
                writtenFile.fileParams = new NativeFileParams();

                WriteFileHeader((FileStream)writtenFile.file);
            }
            else if (containerFormat == ContainerFormat.AVI)
            {
                HHERR_CODE errid = HHERR_CODE.SUCCEED;
                // When the camera is not connected, it is connected just to read settings and
                // channel info and then disconnected in the finally block, whether setup succeeds
                // or throws.
                bool isClosingCon = camera.status != ConStatus.Connected;
                if (isClosingCon)
                {
                    errid = camera.Connect();
                    if (errid != HHERR_CODE.SUCCEED)
                        throw new CameraParamsReceptionException(camera.conString, "Encode Video Type (" + errid.ToString() + ")", "");
                }

                try
                {
                    IAMVideoOptions vOptions = camera.GetVideoConfig();
                    int frameWidth = vOptions.ResolutionWidth;
                    int frameHeight = vOptions.ResolutionHeight;
                    int frmRate = (int)vOptions.FrameRate;
                    // Rounds the camera rate up to the next multiple of ten, with ten as the
                    // floor. For example, 25 gives ceil(2.5)=3, so 30 fps and a 33.3 ms duration;
                    // 7 gives 10; 0 gives max(1,0)=1, so 10.
                    this.fixedFrameRate = (int)Math.Max(1, Math.Ceiling(frmRate / 10.0)) * 10;
                    this.fixedFrameDuration = 1000.0 / fixedFrameRate;
                    // MinValue marks that no frame has been written to this file yet, so
                    // WriteFrame does not compute a count from a time gap for the first frame.
                    writtenFile.lastFrameTime = DateTime.MinValue;
                    writtenFile.accumulatedDiscrepancy = 0;

                    if (camera.VideoStreamState != Peldatro.Camera.StreamState.RECEIVING)
                    {
                        errid = camera.GetVideoStream();
                        if (errid != HHERR_CODE.SUCCEED)
                            throw new CameraStreamReceivingException(camera.conString, "code: " + errid.ToString());
                    }

                    B900Cam cam = (B900Cam)camera;
                    bool jpegSupported = false;
                    HH_CHANNEL_INFO channelInfo = new HH_CHANNEL_INFO();
                    errid = wrapperNetClient.HHNET_ReadChannelInfo(cam.hOpenChannel, out channelInfo);
                    if (errid == HHERR_CODE.SUCCEED)
                    {
                        // The decoding path is chosen only for channel numbers below 4 whose
                        // encode type is not MPEG4. Other channels use the direct-write path, and
                        // a failed channel read throws instead.
                        if (channelInfo.nOpenChannelNo < 4)
                            jpegSupported = channelInfo.encodeVideoType != ENCODE_VIDEO_TYPE.NET_DVR_ENCODE_VIDEO_MPEG4;
                        else
                            jpegSupported = false;
                    }
                    else
                        throw new CameraParamsReceptionException(camera.conString, "Encode Video Type (" + errid.ToString() + ")", "");

                    AviFileManager aviFile = null;
                    AviFileParams aviFileParams = new AviFileParams();
                    if (!jpegSupported)
                    {
                        // Direct path: the encoded payload is stored as is, so the stream's FOURCC
                        // names the camera's codec. Only the ffds case asks for decompression, and
                        // it sets its encoder parameters first.
                        aviFile = new AviFileManager(writtenFile.fullFileName, false);
                        string compressor = string.Empty;
                        bool isDecompressionRequired = false;

                        switch (this.targetVideoFormat)
                        {
                            case TargetVideoFormat.AVI_MpegDsDecompressed:
                                compressor = "ffds";
                                isDecompressionRequired = true;
                                this.SetMpeg2EncodeParametersForFFDShow();
                                break;
                            case TargetVideoFormat.AVI_H264Compressed:
                                compressor = "H264";
                                break;
                            case TargetVideoFormat.AVI_MJpegCompressed:
                                compressor = "JPEG";
                                break;
                            case TargetVideoFormat.AVI_H265Compressed:
                                compressor = "HEVC";
                                break;
                            default:
                                throw new UnsuppotedWrittingVideoFormatException(this.targetVideoFormat.ToString(), containerFormat.ToString());
                        }

                        // The buffer size argument is width*height*4, matching the 32-bit ARGB
                        // format; for example, 1280x720 gives 3,686,400 bytes.
                        aviFileParams.videoStream =
                            aviFile.AddVideoStream(
                            isDecompressionRequired
                            , fixedFrameRate
                            , frameWidth * frameHeight * 4, frameWidth, frameHeight
                            , System.Drawing.Imaging.PixelFormat.Format32bppArgb
                            , ToolsClass.MmioStringToFOURCC(compressor, 0)
                            , vOptions.Quality
                            );
                    }
                    else
                    {
                        // Decoding path: frames are decoded to 24-bit RGB and handed to an XVID
                        // stream with decompression set, so the buffer is width*height*3.
                        // Targeting the ffds format here is refused with an exception.
                        if (this.targetVideoFormat != TargetVideoFormat.AVI_MpegDsDecompressed)
                        {
                            aviFile = new AviFileManager(writtenFile.fullFileName, false);
                            aviFileParams.videoStream =
                                aviFile.AddVideoStream(
                                true, fixedFrameRate
                                , frameWidth * frameHeight * 3, frameWidth, frameHeight
                                , PixelFormat.Format24bppRgb, ToolsClass.MmioStringToFOURCC("XVID", 0)
                                , vOptions.Quality
                                );

                            // When the resolution differs from the last decoding file, the decoder
                            // and flip buffer are released so both are rebuilt at the new size.
                            // Errors on release are ignored, and the fields are reset either way.
                            if (this.width != frameWidth || this.height != frameHeight)
                            {
                                if (this.videoDecoder != null)
                                {
                                    try
                                    {
                                        this.videoDecoder.Dispose();
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        this.videoDecoder = null;
                                    }
                                }

                                if (this.ptrFlipBuffer != IntPtr.Zero)
                                {
                                    try
                                    {
                                        Marshal.FreeHGlobal(ptrFlipBuffer);
                                    }
                                    catch
                                    { 
                                    }
                                    finally
                                    {
                                        this.ptrFlipBuffer = IntPtr.Zero;
                                    }
                                }
                            }

                            // Created only when missing, so consecutive files at the same
                            // resolution share one decoder and one flip buffer.
                            if (this.videoDecoder == null)
                                this.videoDecoder = new Decoder(frameWidth, frameHeight, 3);

                            if (this.ptrFlipBuffer == IntPtr.Zero)
                                this.ptrFlipBuffer = Marshal.AllocHGlobal(frameHeight * frameWidth * 3);

                            this.width = frameWidth;
                            this.height = frameHeight;
                        }
                        else
                            throw new UnsuppotedWrittingVideoFormatException(TargetVideoFormat.AVI_MpegDsDecompressed.ToString(), containerFormat.ToString());
                    }

                    AudioOptions aOptions = (AudioOptions)cam.GetAudioConfig();
                    // Every AVI file gets a 16-bit mono audio stream at the camera's sampling
                    // rate, on both paths.
                    aviFileParams.audioStream = aviFile.AddAudioStream(aOptions.SamplingFreq, 16, 1);

                    // The audio decoder is created once per recorder and kept across files. A
                    // creation failure is published and setup continues, leaving the field null.
                    if (this.audioDecoder == null)
                    {
                        try
                        {
                            this.audioDecoder = new BSeriesAudioDecoder(
                                (int)channelInfo.avInformation.nAudioEncodeType, aOptions.SamplingFreq, 2, (int)channelInfo.avInformation.nAudioChannels
                                );
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(new OutAudioDecoderCreateException(this.camera.conString, ex));
                        }
                    }

                    // Both the file and its stream params are stored only after every step above
                    // has succeeded.
                    writtenFile.file = aviFile;
                    writtenFile.fileParams = aviFileParams;
                }
                finally 
                {
                    if (isClosingCon) camera.Disconnect();
                }
            }
            else
                throw new UnknownContainerException(containerFormat.ToString());
        }

        /// <summary>
        /// Nothing is written for a null frame, a null file, or a file with neither stream nor
        /// params. The head is read from the native buffer, and every frame before the first one in
        /// this file with flag 14 or 12 is dropped, so each file opens on such a frame.
        /// </summary>
        public override void WriteFrame(WrittenFile writtenFile, object frameData, object[] titleObjects)
        {
            if (frameData == null || writtenFile == null || (writtenFile.file == null && writtenFile.fileParams == null)) return;

            Peldatro.Camera.ContainerFormat containerFormat = writtenFile.containerFormat;
            b900Frame frame = null;
            HV_FRAME_HEAD frameHead = null;
            byte[] bytes = null;
            try
            {
                frame = (b900Frame)frameData;
                frameHead = (HV_FRAME_HEAD)Marshal.PtrToStructure(frame.ContentPtr, frameHeadType);
                IFileParams fileParams = (IFileParams)writtenFile.fileParams;

                // isIntraFrameSended lives on the file's params, so the wait starts anew for every
                // file; once it is set, audio and all other flags pass.
                if (!fileParams.isIntraFrameSended && frameHead.streamFlag != 14 && frameHead.streamFlag != 12)
                    return;

                fileParams.isIntraFrameSended = true;

                // Both native containers store the whole frame, head included, so it is copied to
                // a managed array. A cast or copy failure becomes UnexpectedFrameFormatException.
                if (containerFormat == ContainerFormat.MP6 || containerFormat == ContainerFormat.DRAVINIA)
                {
                    bytes = new byte[frame.Length];
                    Marshal.Copy(frame.ContentPtr, bytes, 0, frame.Length);
                }
            }
            catch (Exception ex)
            {
                throw new UnexpectedFrameFormatException(ex);
            }

            try
            {
                if (containerFormat == ContainerFormat.DRAVINIA)
                {
                    // Only flags 13, 14 and 11 map to a DRAVINIA frame type. Every other flag becomes
                    // None and is not written to a DRAVINIA file, so frames with flag 12 never reach
                    // it.
                    Peldatro.CameraStream.FrameType draviniaFrameType = 
                        frameHead.streamFlag == 13 ? FrameType.A_FRAME : frameHead.streamFlag == 14 ? FrameType.I_FRAME : frameHead.streamFlag == 11 ? FrameType.MP3A_FRAME : FrameType.None;

                    if (draviniaFrameType != FrameType.None)
                        WriteDraviniaFrame(writtenFile, draviniaFrameType, frame.FrameTime, bytes, bytes.Length, titleObjects);
                }
                else if (containerFormat == ContainerFormat.MP6)
                {
                    // The static table is the lock, so writes from every recorder instance are
                    // serialized; each frame is flushed to disk at once.
                    lock (blockObjects)
                    {
                        FileStream fileStream = (FileStream)writtenFile.file;
                        fileStream.Write(bytes, 0, bytes.Length);
                        fileStream.Flush();
                    }
                }
                else if (containerFormat == ContainerFormat.AVI)
                {
                    lock (blockObjects)
                    {
                        AviFileParams aviFileParams = (AviFileParams)writtenFile.fileParams;
                        // For AVI, frames with flag 13 go to the audio stream and all others are
                        // treated as video.
                        if (frameHead.streamFlag != 13)
                        {
                            // Without a decoder the stream was set up for direct writing, so H.264 and
                            // JPEG frames are written encoded too.
                            if (frame.videoType == ENCODE_VIDEO_TYPE.NET_DVR_ENCODE_VIDEO_MPEG4 || frame.videoType == ENCODE_VIDEO_TYPE.NET_DVR_ENCODE_VIDEO_NONE || this.videoDecoder == null)
                            {
                                if (aviFileParams.videoStream != null)
                                {
                                    // The payload starts after the frame head, and also after the
                                    // extended head when its flag checks out; the length shrinks
                                    // by the same amounts.
                                    IntPtr frameDataPtr = frame.ContentPtr + frameHeadLength;
                                    int frameLength = frame.Length - frameHeadLength;

                                    _EXT_FRAME_VIDEO_HEAD extVideoFrameHead =
                                        (_EXT_FRAME_VIDEO_HEAD)Marshal.PtrToStructure(frameDataPtr, extVideoFrameHeadType);

                                    if (extVideoFrameHead.CheckExtFlag())
                                    {
                                        frameDataPtr += extVideoFrameHeadLength;
                                        frameLength -= extVideoFrameHeadLength;
                                    }

                                    // The repeat count stretches each frame to cover the real time
                                    // gap at the fixed rate. Example at 30 fps (33.3 ms) with no
                                    // carried error: a 70 ms gap rounds to 2, clamped to the range
                                    // 1..15, and the 3 ms left over is carried into the next gap
                                    // as an int.
                                    if (this.targetVideoFormat != TargetVideoFormat.AVI_H265Compressed)
                                    {
                                        if (writtenFile.lastFrameTime != DateTime.MinValue)
                                        {
                                            double framTimeDiff = (frame.FrameTime - writtenFile.lastFrameTime).TotalMilliseconds + writtenFile.accumulatedDiscrepancy;
                                            writtenFile.count = Math.Min(Math.Max(1, (int)Math.Round(framTimeDiff / this.fixedFrameDuration, 0)), fixedFrameRate / 2);
                                            writtenFile.accumulatedDiscrepancy = (int)(framTimeDiff - this.fixedFrameDuration * writtenFile.count);
                                        }

                                        writtenFile.lastFrameTime = frame.FrameTime;
                                    }
                                    else
                                        writtenFile.count = 1;

                                    // Flags 14 and 12 mark AVI key frames. An H.265 target skips
                                    // the timing above and always writes a count of 1.
                                    aviFileParams.videoStream.AddFrame(frameDataPtr, frameLength, frameHead.streamFlag == 14 || frameHead.streamFlag == 12, writtenFile.count);
                                }
                            }
                            else if ((frame.videoType == ENCODE_VIDEO_TYPE.NET_DVR_ENCODE_VIDEO_H264 || frame.videoType == ENCODE_VIDEO_TYPE.NET_DVR_ENCODE_VIDEO_JPEG) && this.videoDecoder != null)
                            {
                                // The decoder gets the whole frame, head included, together with
                                // the frame's AV info pointer. A zero result means no picture came
                                // out, and nothing is written.
                                IntPtr resPtr = this.videoDecoder.DecodeOneVideoFrame(frame.ContentPtr, frame.Length, frame.pHHAV_INFO);

                                if (resPtr != IntPtr.Zero)
                                {
                                    // Rows are copied in reverse order: source row 0 lands in the
                                    // last row of the flip buffer, and so on upward. At width 640
                                    // the stride is 1920 bytes, and the first target row starts at
                                    // (height-1)*1920.
                                    int stride = this.width * 3;
                                    IntPtr srcPtrValue = resPtr;
                                    IntPtr tgtPtrValue = this.ptrFlipBuffer + (this.height - 1) * stride;

                                    for (int i = 0; i < this.height; i++)
                                    {
                                        ToolsClass.memcpy(tgtPtrValue, srcPtrValue, stride);
                                        srcPtrValue += stride;
                                        tgtPtrValue -= stride;
                                    }

                                    // Decoded frames are added one at a time, are not flagged as
                                    // key frames, and get no time-based repeat count.
                                    if (aviFileParams.videoStream != null)
                                        aviFileParams.videoStream.AddFrame(this.ptrFlipBuffer, this.height * stride, false, 1);
                                }
                            }
                        }
                        else if (frameHead.streamFlag == 13)
                            WriteAudioFrame(aviFileParams.audioStream, frame);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped with the file name, while a thread abort is caught
                // without wrapping.
                throw new VideoFileWriteException(writtenFile.fullFileName, ex);
            }
        }

        /// <summary>
        /// Audio from a separate capture source arrives wrapped; only its AudioData is passed to
        /// the base writer, and other objects go through unchanged.
        /// </summary>
        public override void WriteOptionalAudioFrame(WrittenFile writtenFile, int streamItem, object frameData)
        {
            if (frameData is CapturedAudioFrame)
                base.WriteOptionalAudioFrame(writtenFile, streamItem, ((CapturedAudioFrame)frameData).AudioData);
            else
                base.WriteOptionalAudioFrame(writtenFile, streamItem, frameData);
        }

        /// <summary>
        /// Decodes one camera audio frame and appends the decoded bytes to the AVI audio stream; a
        /// null stream or frame writes nothing.
        /// </summary>
        private void WriteAudioFrame(AudioStream audioStream, b900Frame frame)
        {
            if (audioStream != null && frame != null)
            {
                // res is a placeholder that the decoder replaces through ref. A positive return
                // means output was produced, and the whole array is then appended. The native
                // pointer is preferred; managed Content is used only when the pointer is zero and
                // Content holds more than one byte.
                byte[] res = new byte[1];
                int aDecodeRes = 0;

                if (frame.ContentPtr != IntPtr.Zero)
                    aDecodeRes = this.audioDecoder.DecodeFrame(frame.ContentPtr, frame.Length, ref res);
                else if(frame.Content != null && frame.Content.Length > 1)
                    aDecodeRes = this.audioDecoder.DecodeFrame(frame.Content, frame.Length, ref res);

                if (aDecodeRes > 0)
                    audioStream.AddFrame(res, res.Length);
            }
        }

        /// <summary>
        /// Feeds two independent pre-buffers. The base byte buffer gets a full copy of the native
        /// frame, head included, and works as a ring: at full capacity the oldest entry is removed
        /// before the new one is added.
        /// </summary>
        public override void PlaceFrameToPreBuffer(object frameData)
        {
            if (frameData != null)
            {
                if (this.preBuffer != null)
                {
                    byte[] bytes = null;
                    try
                    {
                        b900Frame frame = (b900Frame)frameData;
                        HV_FRAME_HEAD frameHead = (HV_FRAME_HEAD)Marshal.PtrToStructure(frame.ContentPtr, frameHeadType);
                        bytes = new byte[frame.Length];
                        Marshal.Copy(frame.ContentPtr, bytes, 0, frame.Length);
                    }
                    catch (Exception ex)
                    {
                        throw new UnexpectedFrameFormatException(ex);
                    }

                    lock (this.preBuffer)
                    {
                        if (this.preBuffer.Count == this.preBuffer.Capacity)
                            preBuffer.RemoveAt(0);

                        this.preBuffer.Add(bytes);
                    }
                }

                if (this.preBufferFrames != null)
                {
                    b900Frame frame = null;
                    try
                    {
                        frame = (b900Frame)frameData;
                    }
                    catch (Exception ex)
                    {
                        throw new UnexpectedFrameFormatException(ex);
                    }

                    // The cloned-frame buffer must begin on an I-frame, so frames that arrive
                    // while it is empty are dropped until one comes. Each stored frame is a clone
                    // owned by this buffer, disposed when trimmed or in ClearPreBuffer.
                    if (this.preBufferFrames.IsEmpty() && frame.Type != FrameType.I_FRAME) return;

                    this.preBufferFrames.Add((b900Frame)frame.Clone());
                    if (frame.IsVideo) preBufferVideoFrameCount++;

                    if (frame.IsVideo)
                    {
                        // The search starts at index 1 to find the next I-frame after the one at
                        // the head. If at least capacity frames lie from it to the end, everything
                        // before it is disposed and removed. Example: capacity 50, I-frames at 0
                        // and 30, 80 frames: 80-30=50 reaches 50, so frames 0..29 go. Trimming
                        // runs only after a video frame is added.
                        int iFrameIndex =
                            this.preBufferFrames.FindIndex(1, frm => frm.Type == FrameType.I_FRAME);

                        if (iFrameIndex >= 0 && this.preBufferFrames.Count - iFrameIndex >= this.preBufferCapacity)
                        {
                            foreach (b900Frame removeFrame in this.preBufferFrames.Take(iFrameIndex))
                            {
                                if (removeFrame.IsVideo) preBufferVideoFrameCount--;
                                removeFrame.Dispose();
                            }

                            this.preBufferFrames.RemoveRange(0, iFrameIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the newest bufferLength entries of each pre-buffer into the newly opened file.
        /// </summary>
        protected override void SpecificFlushPreBuffer(WrittenFile writtenFile, int bufferLength)
        {
            if (this.preBuffer != null)
            {
                FileStream fileStream = (FileStream)writtenFile.file;

                // Entry i is written when i >= Count - bufferLength: with 100 entries and a length
                // of 30, entries 70..99 are written, and a length at or above Count writes them
                // all. The file must be a FileStream here.
                int counter = 0;
                lock (this.preBuffer)
                {
                    foreach (byte[] bytes in this.preBuffer)
                    {
                        if (counter++ >= this.preBuffer.Count - bufferLength)
                        {
                            fileStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
            }

            if (this.preBufferFrames != null)
            {
                // Skipping stops at the first video frame that lies past the first
                // preBufferVideoFrameCount - bufferLength video frames and has flag 14; from then
                // on every frame, audio included, goes to the base writer. Audio before that point
                // is skipped without advancing the counter. Example: 100 video frames and a length
                // of 40 skip the first 60, then wait for flag 14.
                int iFrameCounter = 0;
                bool skip = true;
                foreach (b900Frame frame in this.preBufferFrames)
                {
                    if (skip)
                        skip = !frame.IsVideo || (iFrameCounter++ < this.preBufferVideoFrameCount - bufferLength || frame.IsVideo && frame.streamFlag != 14);
                    
                    if(!skip) base.WriteFrame(writtenFile, frame);
                }
            }
        }

        /// <summary>
        /// Disposes every cloned frame before clearing, resets the video count that
        /// SpecificFlushPreBuffer relies on, then forces a garbage collection. The base byte
        /// pre-buffer is not touched.
        /// </summary>
        public override void ClearPreBuffer()
        {
            if (this.preBufferFrames != null)
            {
                foreach (b900Frame frame in preBufferFrames)
                    frame.Dispose();               

                this.preBufferFrames.Clear();
                this.preBufferVideoFrameCount = 0;
                System.GC.Collect();
            }
        }

        public override void CloseFile(WrittenFile writtenFile)
        {
            // A file that is already closed, or was never opened, has a null file and is ignored,
            // so a second call does nothing.
            if (writtenFile == null || writtenFile.file == null) return;

            Peldatro.Camera.ContainerFormat containerFormat = writtenFile.containerFormat;
            if (containerFormat == ContainerFormat.MP6)
            {
                string fileName = "";
                FileStream fileStream = null;
                // Closing holds the same static lock as writing, so no frame is written while the
                // stream closes. The stream is disposed and the file reference cleared even when
                // Close throws, and the error is rethrown with the file name.
                lock (blockObjects)
                {
                    try
                    {
                        fileName = writtenFile.fullFileName;
                        fileStream = (FileStream)writtenFile.file;                                              
                        if (fileStream != null)
                        {
                            fileStream.Close();
                            writtenFile.closeTime = DateTime.Now;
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

                        writtenFile.file = null;
                    }
                }

                // Runs outside the lock and only after a successful close; a deletion failure is
                // rethrown as VideoFileDeleteException.
                if (fileName.Trim().Length > 0)
                {
                    //删除空文件
                    try
                    {
                        FileInfo fileInfo = new FileInfo(fileName);
                        if (fileInfo.Exists && fileInfo.Length <= 16)
                            fileInfo.Delete();
                    }
                    catch (Exception ex)
                    {
                        throw new VideoFileDeleteException(fileName, ex);
                    }
                }
            }
            else if (containerFormat == ContainerFormat.AVI)
            {
                // AVI and DRAVINIA closing is left to the shared helpers; any other format is
                // ignored here.
                CloseAviFile(writtenFile);
            }
            else if (containerFormat == ContainerFormat.DRAVINIA)
            {
                base.CloseDraviniaFile(writtenFile);
            }
        }

        protected override string GetExtentionByContainerFormat(ContainerFormat containerFormat)
        {
            switch (containerFormat)
            {
                // MP6 and DRAVINIA get ".mp6" (DRAVINIA files are renamed later in
                // SpecificInitWrittenFile); any other is written as AVI.
                case Peldatro.Camera.ContainerFormat.MP6:
                case Peldatro.Camera.ContainerFormat.DRAVINIA:
                    return ".mp6";
                default:
                    return ".avi";
            }
        }

        /// <summary>
        /// Appends a line about a finished recording to RecLog.txt in a subfolder of dirPath named
        /// by the first ten characters of the file's relative name. That name is taken before the
        /// try block, so a relative name shorter than ten characters throws
        /// ArgumentOutOfRangeException unwrapped.
        /// </summary>
        private void ExRegRecordedFile(string dirPath, string fileName, DateTime writeBegTime, DateTime writeEndTime)
        {
            string strDateFileName = fileName.Replace(dirPath + "\\", "").Substring(0, 10);
            string dateRegFilePath = dirPath + "\\" + strDateFileName + "\\RecLog.txt";

            // One lock object per log path is kept in the static table, so recorders writing the
            // same log serialize their appends.
            object blockObject = null;
            if (!blockObjects.ContainsKey(dateRegFilePath))
            {
                blockObject = new object();
                blockObjects.Add(dateRegFilePath, blockObject);
            }
            else
                blockObject = blockObjects[dateRegFilePath];

            lock (blockObject)
            {
                try
                {
                    using (StreamWriter writer = new StreamWriter(dateRegFilePath, true, System.Text.Encoding.Default))
                    {
                        DateTime now = DateTime.Now;
                        string factoryTime = now.ToString("yyyy-MM-dd HH:mm:ss");

                        // Line layout: "100 " when the motion alarm is raised, otherwise "010 ",
                        // then the begin time twice and the end time, each as yyyy-MM-dd HH:mm:ss
                        // and separated by runs of spaces, then the relative file name. The file
                        // is opened for append in the system default encoding.
                        writer.WriteLine(
                            (this.camera.IsMotionDetectionAlarmOnRaised ? "100 " : "010 ")
                            + writeBegTime.ToString("yyyy-MM-dd HH:mm:ss")
                            + "                     " + writeBegTime.ToString("yyyy-MM-dd HH:mm:ss")
                            + "                     " + writeEndTime.ToString("yyyy-MM-dd HH:mm:ss")
                            + " " + fileName.Replace(dirPath + "\\", "")
                            );
                        writer.Close();
                    }
                }
                catch (Exception ex)
                {
                    throw new WritedFileRegistrationException(this.camera.conString, dateRegFilePath, ex);
                }
            }
        }

        /// <summary>
        /// Writes the MP6 header at the start of a new file, building it first if needed; build
        /// failures are wrapped with the camera's connection string.
        /// </summary>
        private void WriteFileHeader(FileStream stream)
        {
            if (!isFileHeaderSet)
            {
                try
                {
                    this.CreateFileHeader();
                }
                catch (Exception ex)
                {
                    throw new StreamRecordingFileHeaderCreationException(this.camera.conString, ex);
                }
            }
            stream.Write(fileHeader, 0, fileHeader.Length);
        }

        /// <summary>
        /// Builds the MP6 header from the open channel's info, opening the video stream first when
        /// no channel is open. The struct is marshaled through a temporary unmanaged block into the
        /// fileHeader bytes, and the block is freed right after copying.
        /// </summary>
        private void CreateFileHeader()
        {
            VideoSource.HHERR_CODE errid = HHERR_CODE.SUCCEED;

            B900Cam cam = (B900Cam)camera;
            if (cam.hOpenChannel == IntPtr.Zero)
                errid = camera.GetVideoStream();
            if (errid != HHERR_CODE.SUCCEED || cam.hOpenChannel == IntPtr.Zero)
                throw new CameraStreamReceivingException(camera.conString);

            HH_CHANNEL_INFO channelInfo = new HH_CHANNEL_INFO();
            errid = wrapperNetClient.HHNET_ReadChannelInfo(cam.hOpenChannel, out channelInfo);
            if (errid != HHERR_CODE.SUCCEED)
                throw new CameraParamsReceptionException(camera.conString, "ChannelInfo", "");

            MP6_FILE_HEAD fileHead = new MP6_FILE_HEAD();
            // The major and minor video types both take the video encode type, and Convert.ToByte
            // throws OverflowException when that type exceeds 255.
            fileHead.magicFlag = (uint)ToolsClass.MmioStringToFOURCC("HHDV", 0);
            fileHead.majorVideoType = Convert.ToByte(channelInfo.avInformation.nVideoEncodeType);
            fileHead.minorVideoType = Convert.ToByte(channelInfo.avInformation.nVideoEncodeType);
            // The audio encode type is split into bytes, with the high byte going to major and the
            // low byte to minor, so 0x0102 gives major 1 and minor 2.
            fileHead.majorAudioType = Convert.ToByte((channelInfo.avInformation.nAudioEncodeType & 0xFF00) >> 8);
            fileHead.minorAudioType = Convert.ToByte((channelInfo.avInformation.nAudioEncodeType & 0xFF));
            int size = Marshal.SizeOf(fileHead);
            IntPtr pFileHead = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(fileHead, pFileHead, true);
            fileHeader = new byte[size];
            Marshal.Copy(pFileHead, fileHeader, 0, size);
            Marshal.FreeHGlobal(pFileHead);

            this.isFileHeaderSet = true;
        }

        /// <summary>
        /// Clears the header flag so the next MP6 file reads channel info again and rebuilds its
        /// header.
        /// </summary>
        public override void Reset()
        {
            this.isFileHeaderSet = false;
            base.Reset();
        }

        /// <summary>
        /// Base resources are released first, then the decoders and the flip buffer. Release errors
        /// are ignored, and each field is reset, so a second Dispose does nothing for them.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (this.videoDecoder != null)
            {
                try
                {
                    videoDecoder.Dispose();
                }
                catch
                { 
                }
                finally
                {
                    this.videoDecoder = null;
                }
            }

            if (this.audioDecoder != null)
            {
                try
                {
                    this.audioDecoder.Dispose();
                }
                catch
                { 
                }
                finally 
                {
                    this.audioDecoder = null;
                }
            }

            if (this.ptrFlipBuffer != IntPtr.Zero)
            {
                try
                {
                    Marshal.FreeHGlobal(this.ptrFlipBuffer);
                }
                catch
                { 
                }
                finally
                {
                    this.ptrFlipBuffer = IntPtr.Zero;
                }
            }
        }
    }
}
