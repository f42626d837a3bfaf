/*
 * Writes a camera's StreamFrame objects to a file in either the AVI or the DRAVINIA container.
 * SpecificInitWrittenFile stores the chosen container on the WrittenFile and opens it. WriteFrame
 * and CloseFile later branch on that stored value. Subclasses must set streamInfo and
 * audioVideoParameters before a file is opened, because the stream headers and the AVI streams are
 * built from them. Each file keeps an isIntraFrameSended flag, and frames before the first key
 * frame are dropped.
 */
using System;
using System.Drawing.Imaging;
using System.Threading;
using Peldatro.AVIWrapper;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.DirectShowFilterInterfaces;
using Peldatro.RecordFileStream;
using VideoSource;

namespace Peldatro.WebSourceView
{
    /// <summary>
    /// Writes the frames of a camera read through WebSource (HTTP or RTSP) to AVI, or to DRAVINIA
    /// when that container is asked for. Subclasses set streamInfo and fill audioVideoParameters
    /// when a file is opened. Each file starts at a key frame.
    /// </summary>
    public class Recorder : Peldatro.Camera.Recorder
    {
        /// <summary>
        /// This supplies the formats and frame rate for the DRAVINIA stream headers.
        /// </summary>
        protected StreamInfo streamInfo;
        /// <summary>
        /// This supplies the sizes, rates and codec tags for the AVI streams and the DRAVINIA
        /// headers.
        /// </summary>
        protected AudioVideoStreamParameters audioVideoParameters;
        /// <summary>
        /// Held while a frame goes into the AVI video stream.
        /// </summary>
        protected AutoResetEvent videoStreamBusy = new AutoResetEvent(true);

        /// <summary>
        /// Both constructors pass straight to the base recorder, which keeps the camera and the
        /// video and audio enable flags used below.
        /// </summary>
        public Recorder(IAMCamera camera)
            : base(camera)
        {
        }

        public Recorder(IAMCamera camera, bool isVideoEnabled, bool isAudioEnabled)
            : base(camera, isVideoEnabled, isAudioEnabled)
        {
        }

        protected override DRAVINIA_STREAM_HEAD_STORE[] Dravinia_Stream_Heads
        {
            get
            {
                // Index 0 is video and index 1 is audio. This matches the stream number 0 or 1
                // that WriteFrame passes to WriteDraviniaFrame.
                DRAVINIA_STREAM_HEAD_STORE[] heads = new DRAVINIA_STREAM_HEAD_STORE[2];
                heads[0] = CreateDraviniaStreamHeader(streamInfo.VideoFormat, streamInfo.Fps, true);
                heads[0].video_width = audioVideoParameters.videoWidth;
                heads[0].video_height = audioVideoParameters.videoHeight;
                // The audio header gets a frame rate of 0, because only the video header carries
                // one.
                heads[1] = CreateDraviniaStreamHeader(streamInfo.AudioFormat, 0, false);
                heads[1].audio_bits_per_sample = audioVideoParameters.audioBitsPerSample;
                heads[1].audio_channels = audioVideoParameters.audioChannels;
                heads[1].audio_samples_per_sec = audioVideoParameters.audioSamplesPerSec;
                return heads;
            }
        }

        /// <summary>
        /// Opens the file in the given container: DRAVINIA, or AVI for any other.
        /// </summary>
        protected void SpecificInitWrittenFile(WrittenFile writtenFile, ContainerFormat containerFormat)
        {
            // Any format other than DRAVINIA is written as AVI, and the chosen format is stored so
            // that WriteFrame and CloseFile take the same branch.
            if (containerFormat == ContainerFormat.Dravinia)
            {
                writtenFile.containerFormat = ContainerFormat.Dravinia;
                OpenDraviniaFile(writtenFile);
            }
            else
            {
                writtenFile.containerFormat = ContainerFormat.Avi;
                OpenAviFile(writtenFile);
            }
        }

        protected virtual void OpenAviFile(WrittenFile writtenFile)
        {
            AviFileManager file = null;
            try
            {
                file = new AviFileManager(writtenFile.fullFileName, false);
                AviFileParams fileParams = new AviFileParams();

                // A frame rate of zero or less falls back to 25 fps for the timestamp statistic,
                // and through it for the fixed AVI rate.
                int frameRate = (audioVideoParameters.videoFrameRate > 0) ? audioVideoParameters.videoFrameRate : 25;
                writtenFile.TimeStampStatistic = new TimeStampStatistic((uint)frameRate, 5, false, 5);

                if (isVideoEnabled)
                {
                    // With no codec given, the video stream uses the XVID FOURCC.
                    int videoCompression = (audioVideoParameters.videoCompression > 0) ? audioVideoParameters.videoCompression : ToolsClass.MmioStringToFOURCC("XVID", 0);
                    // The buffer is sized for an uncompressed 32-bit ARGB frame, 4 bytes per
                    // pixel: 1920 x 1080 gives 8294400 bytes.
                    fileParams.videoStream = file.AddVideoStream(false, (int)writtenFile.TimeStampStatistic.FixedFrameRate,
                        audioVideoParameters.videoWidth * audioVideoParameters.videoHeight * 4,
                        audioVideoParameters.videoWidth, audioVideoParameters.videoHeight, PixelFormat.Format32bppArgb, videoCompression, 0);
                }

                // No audio stream is added unless a format tag is present, so WriteFrame drops
                // audio frames for such a file.
                if (isAudioEnabled && audioVideoParameters.audioFormatTag != 0)
                {
                    fileParams.audioStream = file.AddAudioStream(audioVideoParameters.audioSamplesPerSec,
                        audioVideoParameters.audioBitsPerSample, audioVideoParameters.audioFormatTag);
                }

                // These are assigned only once all streams have been added, so a failed open never
                // leaves a half-built file on the WrittenFile.
                writtenFile.file = file;
                writtenFile.fileParams = fileParams;
            }
            catch (Exception)
            {
                // The partly built file is closed before the exception is rethrown.
                if (file != null)
                    file.Close();
                throw;
            }
        }

        /// <summary>
        /// frameData is a StreamFrame. Frames before the file's first key frame are dropped, and
        /// codec description frames are not written.
        /// </summary>
        public override void WriteFrame(WrittenFile writtenFile, object frameData, object[] titleData)
        {
            // Anything that is not a StreamFrame becomes null and is ignored, as are empty frames,
            // frames for a file that is not open, and codec description frames.
            StreamFrame frame = frameData as StreamFrame;
            if (writtenFile == null || writtenFile.file == null || frame == null || frame.Length == 0 || frame.Type == FrameType.Description)
                return;

            try
            {
                IFileParams fileParams = (IFileParams)writtenFile.fileParams;

                if (writtenFile.containerFormat == ContainerFormat.Dravinia)
                {
                    // Video and audio share one flag here, so audio is also dropped until the
                    // first I-frame.
                    if (!fileParams.isIntraFrameSended && frame.Type != FrameType.IFrame)
                        return;
                    fileParams.isIntraFrameSended = true;

                    // A frame is written only if its kind (video or audio) is enabled. The stream
                    // number is 0 for video and 1 for audio, matching Dravinia_Stream_Heads.
                    if (frame.IsVideo ? isVideoEnabled : isAudioEnabled)
                        WriteDraviniaFrame(writtenFile, frame.Type, frame.FrameTime, frame.Content, frame.Length, 0, (short)(frame.IsVideo ? 0 : 1), titleData);
                }
                else
                {
                    AviFileParams aviFileParams = (AviFileParams)fileParams;

                    if (frame.IsVideo)
                    {
                        if (aviFileParams.videoStream != null)
                            WriteVideoFrame(writtenFile, aviFileParams, frame);
                    }
                    else if (frame.IsAudio && aviFileParams.audioStream != null && (aviFileParams.isIntraFrameSended || aviFileParams.videoStream == null))
                    {
                        aviFileParams.audioStream.AddFrame(frame.Content, frame.Length, 0);
                        audioFramesTotal++;
                    }
                }
            }
            catch (Exception exc)
            {
                // Every failure comes out as a VideoFileWriteException that names the file.
                throw new VideoFileWriteException(writtenFile.fullFileName, exc);
            }
        }

        /// <summary>
        /// Each frame is repeated as often as TimeStampStatistic says, so the fixed-rate AVI keeps
        /// real time.
        /// </summary>
        protected virtual void WriteVideoFrame(WrittenFile writtenFile, AviFileParams aviFileParams, StreamFrame streamFrame)
        {
            bool isKeyFrame = streamFrame.Type == FrameType.IFrame;
            if (!aviFileParams.isIntraFrameSended && !isKeyFrame)
                return;

            // The event starts signalled. WaitOne lets one writer into the AVI video stream at a
            // time, and the finally block releases it even when AddFrame throws.
            videoStreamBusy.WaitOne();
            try
            {
                // This is the number of times to write the frame, taken from its timestamp. It
                // fills or thins the fixed-rate stream to match real time.
                int frameRepeatCount = (int)writtenFile.TimeStampStatistic.GetCountFrames(streamFrame.FrameTime);

                if (aviFileParams.videoStream.AddFrame(streamFrame.Content, streamFrame.Length, isKeyFrame, frameRepeatCount) == 0)
                {
                    // The flag is set only after a successful write, so if the first key frame
                    // fails, frames stay dropped until another key frame succeeds.
                    aviFileParams.isIntraFrameSended = true;
                    videoFramesTotal++;
                }
                else
                {
                    // A nonzero return is counted as a bad frame and is not thrown.
                    videoFramesBad++;
                }
            }
            finally
            {
                videoStreamBusy.Set();
            }
        }

        public override void CloseFile(WrittenFile writtenFile)
        {
            if (writtenFile == null)
                return;

            // The close path follows the container stored when the file was opened.
            if (writtenFile.containerFormat == ContainerFormat.Dravinia)
                CloseDraviniaFile(writtenFile);
            else
                CloseAviFile(writtenFile);
        }
    }
}
