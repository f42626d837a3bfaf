/*
 * Writes a BD-series camera's stream to AVI files on top of the base web-source recorder.
 * SpecificInitWrittenFile refreshes stream parameters from the camera and maps the MRSW container
 * to AVI before the base setup. OpenAviFile then creates the file with a video stream and, when
 * enabled, an audio stream. WriteVideoFrame adds each video frame as many times as the file's
 * timestamp statistics ask, and WriteOptionalAudioFrame byte-swaps PCM samples before adding them
 * to an extra audio stream.
 */
using System;
using System.Linq;
using VideoSource;
using log4net;
using Peldatro.CameraStream;
using Peldatro.Player;
using Peldatro.WebSourceView;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.AVIWrapper;
using Peldatro.FFmpegWrapper;
using static Peldatro.FFmpegWrapper.FFmpeg52;
using System.Threading;
using Peldatro.Camera;
using Peldatro.DirectShowFilterInterfaces;

namespace Peldatro.BDSeries
{
    public class Recorder : WebSourceView.Recorder
    {
        /// <summary>
        /// Chooses which TimeStampStatistic method computes the repeat count in WriteVideoFrame;
        /// only the second constructor can set it.
        /// </summary>
        private readonly bool isNewAlignmentMethodFrameRate;

        public bool IsNewAlignmentMethodFrameRate
        {
            get { return isNewAlignmentMethodFrameRate; }
        }

        public Recorder(Peldatro.Camera.IAMCamera camera)
            : base(camera)
        {
            // Requires this namespace's Camera. For any other IAMCamera the as-cast yields null,
            // and reading StreamInfo throws.
            streamInfo = (camera as Camera).StreamInfo;
        }

        public Recorder(Peldatro.Camera.IAMCamera camera, bool isVideoEnabled, bool isAudioEnabled, bool isNewAlignmentMethodFrameRate = false)
            : base(camera, isVideoEnabled, isAudioEnabled)
        {
            streamInfo = (camera as Camera).StreamInfo;

            this.isNewAlignmentMethodFrameRate = isNewAlignmentMethodFrameRate;
        }

        protected override void SpecificInitWrittenFile(WrittenFile writtenFile)
        {
            // Parameters are refreshed only while the camera is connected; otherwise the previous
            // ones are kept.
            if (camera.status == VideoSource.ConStatus.CON_CONNECTED)
            {
                audioVideoParameters = (camera as Peldatro.BDSeries.Camera).StreamInfo.GetStreamParameters();
            }
            isAudioEnabled = (camera as Peldatro.BDSeries.Camera).isAudioEnabled;
            // MRSW is passed to the base as AVI, so such files go through this class's AVI path.
            base.SpecificInitWrittenFile(writtenFile, writtenFile.containerFormat == ContainerFormat.cnMRSW ? ContainerFormat.cnAVI : writtenFile.containerFormat);
        }

        protected override void OpenAviFile(WrittenFile writtenFile)
        {
            AviFileManager file = null;
            try
            {
                int videoWidth = audioVideoParameters.videoWidth;
                int videoHeight = audioVideoParameters.videoHeight;
                int quality = 0;
                // When a camera is present, its resolution and configured quality override the
                // stored parameters. The configured frame rate only fills in a missing one.
                if (camera != null)
                {
                    VideoSource.IAMVideoOptions videoOptions = camera.GetVideoConfig();
                    quality = videoOptions.Quality;
                    videoWidth = camera.CamResolution.Width;
                    videoHeight = camera.CamResolution.Height;
                    if (audioVideoParameters.videoFrameRate == 0)
                    {
                        audioVideoParameters.videoFrameRate = (int)videoOptions.FrameRate;
                    }
                }

                file = new AviFileManager(writtenFile.fullFileName, false);
                AviFileParams fileParams = new AviFileParams();

                int frameRate = audioVideoParameters.videoFrameRate;
                // A positive FPS replaces the parameter rate, capped at MaxFPS: FPS 30 with MaxFPS
                // 25 gives 25.
                if (camera != null && camera.FPS > 0)
                    frameRate = Math.Min(camera.FPS, camera.MaxFPS);
                writtenFile.TimeStampStatistic = new TimeStampStatistic((uint)frameRate, 5, false, 5);

                if (isVideoEnabled)
                {
                    // With no compression in the parameters, the XVID FOURCC is used. The buffer
                    // size assumes 4 bytes per pixel, so 1920 × 1080 reserves 8,294,400 bytes.
                    int videoCompression = (audioVideoParameters.videoCompression != 0) ? audioVideoParameters.videoCompression : ToolsClass.MmioStringToFOURCC("XVID", 0);
                    fileParams.videoStream = file.AddVideoStream(false, (int)writtenFile.TimeStampStatistic.FixedFrameRate,
                        videoWidth * videoHeight * 4,
                        videoWidth, videoHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb, videoCompression, quality);
                }
                if (fileParams.videoStream != null)
                    fileParams.videoStream.IsFrameRateTune = false;

                if (isAudioEnabled)
                {
                    if (audioVideoParameters.audioFormatTag != 0)
                    {
                        fileParams.audioStream = file.AddAudioStream(
                            audioVideoParameters.audioSamplesPerSec,
                            audioVideoParameters.audioBitsPerSample,
                            audioVideoParameters.audioFormatTag);
                    }
                    else
                    {
                        // Without a known audio format, the stream is declared as 8 kHz, 8-bit
                        // μ-law.
                        fileParams.audioStream = file.AddAudioStream(
                        8000,
                        8,
                        DirectShowConstants.AUDIO_ULAW_FORMATTAG);
                    }
                }

                writtenFile.file = file;
                writtenFile.fileParams = fileParams;
            }
            catch (Exception)
            {
                // A partly created file is closed before the exception propagates, so no file
                // handle stays open.
                if (file != null)
                    file.Close();
                throw;
            }
        }


        protected override void WriteVideoFrame(WrittenFile writtenFile, AviFileParams aviFileParams, StreamFrame streamFrame)
        {
            // If the video stream stays busy for 20 ms, the frame is dropped without error.
            if (!videoStreamBusy.WaitOne(20, true))
            {
                return;
            }
            try
            {
                // The repeat count comes from the file's TimeStampStatistic: from timestamp and
                // ratio under the new method, otherwise from frame time.
                int frameRepeatCount = 1;
                if (isNewAlignmentMethodFrameRate)
                {
                    frameRepeatCount = (int)writtenFile.TimeStampStatistic.GetCountFrames(streamFrame.TimeStamp, streamFrame.RatioTimestamp);
                }
                else
                {
                    frameRepeatCount = (int)writtenFile.TimeStampStatistic.GetCountFrames(streamFrame.FrameTime);
                }

                int error = aviFileParams.videoStream.AddFrame(streamFrame.Content, streamFrame.Length, streamFrame.Type == FrameType.ftIFrame, frameRepeatCount);
                // Only a successful add marks that an intra frame was sent. A nonzero HRESULT is
                // turned into an exception and attached as the inner exception of
                // AddFrameException.
                if (error == 0)
                {
                    aviFileParams.isIntraFrameSended = true;
                    videoFramesTotal++;
                }
                else
                {
                    videoFramesBad++;
                    Exception inner = null;
                    try
                    {
                        System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(error);
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception tmpexp)
                    {
                        inner = tmpexp;
                    }
                    throw new AddFrameException(error, streamFrame.Type.ToString(), streamFrame.Length, inner);
                }
            }
            finally
            {
                // Released in finally so that a failed write does not block later frames.
                videoStreamBusy.Set();
            }
        }

        public override void WriteOptionalAudioFrame(WrittenFile writtenFile, int streamItem, object frameData)
        {
            try
            {
                ContainerFormat format = writtenFile.containerFormat;
                // Only AVI files take optional audio here. Every failure, including these checks,
                // is rethrown as VideoFileWriteException.
                if (format != ContainerFormat.cnAVI)
                {
                    throw new UnsuppotedOptionalAudioStreamException(format.ToString());
                }

                if (!(frameData is byte[]))
                {
                    throw new UnexpectedFrameFormatException();
                }

                byte[] audio = (byte[])frameData;
                AudioStream stream = writtenFile[streamItem];

                if (stream != null && stream.WaveFormat.wFormatTag == (ushort)WaveFormatEnum.WAVE_FORMAT_PCM) // Данная камера отдаёт аудио в виде little endian, из-за этого приходится корректировать формат по аналогии с материнским классом.
                {
                    // Swaps each byte pair in place, so 0x12 0x34 becomes 0x34 0x12; an odd
                    // trailing byte is left alone. The caller's array is modified.
                    for (int i = 0; i < audio.Length / 2; ++i)
                    {
                        byte helper = audio[i * 2];
                        audio[i * 2] = audio[i * 2 + 1];
                        audio[i * 2 + 1] = helper;
                    }
                }

                if (stream != null)
                {
                    stream.AddFrame(audio, audio.Length, 0);
                }
                else
                {
                    // An unknown stream index throws only after the swap, so the caller's data may
                    // already be altered.
                    throw new IncorrectOptionalAudioStreamException(streamItem);
                }
            }
            catch (Exception exp)
            {
                throw new VideoFileWriteException(writtenFile.fullFileName, exp);
            }
        }
    }
}
