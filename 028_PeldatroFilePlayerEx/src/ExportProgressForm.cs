/*
 * Exports one time range of a source stream to an AVI file on a background worker, while the form
 * shows percent done, elapsed time and an estimate of the time left. The caller sets SourceStream,
 * TimeSpanBound, FileFullName and IsAudioExported before showing the form, because the Shown
 * handler starts the worker at once. The worker first measures the frame rate of the range,
 * relaying that stage's percentages to the progress bar. It then picks decoders and encoders from
 * the first frame's formats, opens the recorder and copies or recodes frames until the upper
 * bound, a cancel or an error. The Cancel button pauses the loop through a shared reset event
 * while it asks for confirmation. RunWorkerCompleted turns the outcome into the form's
 * DialogResult and closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Microsoft.ApplicationBlocks.ExceptionManagement;

using Peldatro.ApplicationEnviroment;
using Peldatro.AVIWrapper;
using Peldatro.CameraStream;
using Peldatro.Camera;
using Peldatro.DirectDraw;
using Peldatro.DirectShowFilterInterfaces;
using Peldatro.FFmpegWrapper;
using Peldatro.FilePlayer;
using Peldatro.RecordFileStream;
using VideoSource;

namespace Peldatro.FilePlayerEx
{
    public partial class ExportProgressForm : Form
    {
        #region  Constructor
        #region Init
        public ExportProgressForm()
        {
            // Runs before InitializeComponent because ApplyResources reads the thread's current UI
            // culture, so the layout and texts follow the application's chosen culture.
            InitLanguage();

            InitializeComponent();

            this.Icon = OEMResources.Items.FormIcon;

            // Created once so that DoWork can pass it to Invoke and enable the Cancel button from
            // the worker thread.
            switchCancelButtonEnablingHandler = new SwitchCancelButtonEnablingDelegate(SwitchCancelButtonEnabling);
        }

        //инициализация языкового пакета для потока
        private void InitLanguage()
        {
            // Each thread keeps its own culture, so this is called on the UI thread in the
            // constructor and again on the worker thread in DoWork. If it fails, the error is
            // published and the thread keeps its previous culture.
            try
            {
                System.Globalization.CultureInfo SelectedCulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                Thread.CurrentThread.CurrentUICulture = SelectedCulture;
                Thread.CurrentThread.CurrentCulture = SelectedCulture;
            }
            catch(Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }
        #endregion

        #region Handlers
        /// <summary>
        /// The frame rate stage runs first, so the status shows that stage, and the remaining time
        /// reads as still being calculated until the worker switches to export mode.
        /// </summary>
        private void ExportProgressForm_Shown(object sender, EventArgs e)
        {
            this.toolStripStatusLabelProcessStatus.Text = Messages.FramerateProgress;
            this.lblRemainingTime.Text = Messages.Calculating;

            this.backgroundWorker.RunWorkerAsync();
        }
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// The setter stores the result of Clone rather than the instance it is given, and it calls
        /// Clone on the value, so null cannot be assigned.
        /// </summary>
        public TimeSpanBound TimeSpanBound
        {
            get { return this.timeSpanBound; }
            set { this.timeSpanBound = (TimeSpanBound)value.Clone(); }
        }

        /// <summary>
        /// Held by reference. The worker seeks in this stream, reads frames from it, and subscribes
        /// to its FramerateProgress event for a while.
        /// </summary>
        public SourceStream SourceStream
        {
            get { return this.sourceStream; }
            set { this.sourceStream = value; }
        }

        /// <summary>
        /// Target AVI path. After a confirmed cancel, the worker's cleanup deletes the file at this
        /// path if the path is not empty.
        /// </summary>
        public string FileFullName 
        {
            get { return fileFullName; }
            set { fileFullName = value; }
        }

        /// <summary>
        /// When true, an audio stream may be set up and the loop reads every record with
        /// GetNextFrame; when false, it reads only video frames.
        /// </summary>
        public bool IsAudioExported 
        {
            get { return isAudioExported; }
            set { isAudioExported = value; }
        }
        #endregion

        #region Events handlers
        //WORKER
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The bar, the percent label and the elapsed time change only when the percentage
            // differs from the last report, and the time of that change is kept for the estimate.
            if (this.lastProgress != e.ProgressPercentage)
            {
                //Коррекция процентов - на всякий случай
                if (e.ProgressPercentage <= this.progressBar.Maximum && e.ProgressPercentage >= this.progressBar.Minimum)
                    this.progressBar.Value = e.ProgressPercentage;
                // The label shows the value even when it falls outside the bar's range. A start
                // frame taken from before the lower bound can make the first percentages negative.
                this.lblPercent.Text = e.ProgressPercentage.ToString() + "%";

                // The elapsed TimeSpan is added to a zero DateTime so it can be printed with
                // HH:mm:ss. For example, 3725 s gives 01:02:05. At 24 hours the display wraps back
                // to 00.
                this.toolStripStatusLabelElapsedTime.Text = new DateTime().AddSeconds(((TimeSpan)(DateTime.Now - this.operationBeginTime)).TotalSeconds).ToString("HH:mm:ss");

                this.lastProgressChangedTime = DateTime.Now;
            }

            // progressMode is false during the frame rate stage, so no estimate is made from those
            // percentages.
            if (this.progressMode)
            {
                if (e.ProgressPercentage > 0)
                {
                    // Time since the percentage last changed. Right after a change this is close
                    // to zero, and it grows while the same percentage keeps being reported.
                    double elapsedMs = ((TimeSpan)(DateTime.Now - this.lastProgressChangedTime)).TotalMilliseconds;

                    if (!this.isProgressInitialized || elapsedMs > 0d)
                    {
                        // Extrapolates the rate reached at the last change, then subtracts the
                        // time since that change. For example, 20% reached 30000 ms after begTime,
                        // read 5000 ms later, gives 30000*80/20-5000 = 115000 ms, shown as
                        // 00:01:55. Abs keeps the value from going negative.
                        double estimateMs = Math.Abs(((TimeSpan)(this.lastProgressChangedTime - this.begTime)).TotalMilliseconds * (100 - e.ProgressPercentage) / e.ProgressPercentage - elapsedMs);
                        this.lblRemainingTime.Text = new DateTime().AddMilliseconds(estimateMs).ToString("HH:mm:ss");
                    }

                    this.isProgressInitialized = true;
                }
            }

            // Kept even when unchanged, so that only a new value refreshes the display.
            this.lastProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread. Setting e.Cancel in DoWork makes e.Cancelled true here, so a
        /// missing start frame, an error or a confirmed stop each end with DialogResult.Cancel.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.isNoData)
                MessageBox.Show(Messages.NoDataFiles, Messages.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);

            this.DialogResult = e.Cancelled ? DialogResult.Cancel : DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Used to run ExportProgress on the UI thread from the worker.
        /// </summary>
        private delegate void InvokeHandler();

        /// <summary>
        /// Worker body. It finds a start frame, measures the frame rate, builds the converters and
        /// the recorder, then writes frames until the upper bound or a cancel. The finally block
        /// releases every native object and deletes the file after a confirmed stop.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            int encodeLen;
            bool isIntraFrame;

            // The worker thread does not take the UI thread's culture, so it is set again here.
            InitLanguage();
            
            //Для конвертирования форматов видео и аудио
            VideoDecoder vDecoder = null;
            AudioDecoder aDecoder = null;
            VideoEncoder vEncoder = null;
            AudioEncoder aEncoder = null;

            AviSimpleRecorder aviRecorder = null;
            try
            {
                RawFrame aRawFrame;
                // Export starts at the nearest intra frame at or before the lower bound, which can
                // lie before the range. Only if there is none does it take the nearest one after
                // the bound.
                aRawFrame = this.sourceStream.GetNearIntraFrame(this.timeSpanBound.lowBound, PositionSeekType.seekBefore);
                if (aRawFrame == null)
                    aRawFrame = this.sourceStream.GetNearIntraFrame(this.timeSpanBound.lowBound, PositionSeekType.seekAhead);

                //Выставим начальную позицию
                if (aRawFrame != null)
                {
                    AudioVideoStreamParameters streamParams = new AudioVideoStreamParameters();

                    // While the frame rate is calculated, the stream's percentages are relayed
                    // through sourceStream_FramerateProgress to the bar. The handler is detached
                    // afterwards so later work does not report through it.
                    this.progressMode = false;
                    this.sourceStream.FramerateProgress += new SourceStream.FramerateProgressHandler(sourceStream_FramerateProgress);
                    // The rate is rounded to a whole number, and zero is raised to 1 so the AVI
                    // stream gets a rate it can use. For example, 0.4 rounds to 0 and becomes 1.
                    streamParams.videoFrameRate = (int)Math.Round(this.sourceStream.CalculateVideoFrameRate(this.timeSpanBound));
                    if (streamParams.videoFrameRate == 0)
                        streamParams.videoFrameRate = 1;
                    this.sourceStream.FramerateProgress -= new SourceStream.FramerateProgressHandler(sourceStream_FramerateProgress);
                    this.progressMode = true;

                    // ExportProgress writes a control's text, so it has to run on the UI thread;
                    // DoWork normally runs elsewhere.
                    if (this.InvokeRequired)
                        this.Invoke(new InvokeHandler(this.ExportProgress));
                    else
                        this.ExportProgress();

                    //Видео
                    streamParams.videoWidth = aRawFrame.Resolution.Width;
                    streamParams.videoHeight = aRawFrame.Resolution.Height;
                    // b900V01 video is decoded to YUV420P and re-encoded as MPEG4. bmpeg4 frames
                    // go straight to the MPEG4 encoder. In both cases the compression is taken
                    // from a fixed format. Every other format is copied as is, using the
                    // compression that matches its own format.
                    if (aRawFrame.VideoFormat == StreamFormat.format_b900V01)
                    {
                        vDecoder = new b900Decoder.BSeriesVideoDecoder(aRawFrame.VideoEncodeType, aRawFrame.Resolution, Peldatro.FFmpegWrapper.FFmpeg52.PixelFormat.PIX_FMT_YUV420P);
                        vEncoder = new VideoEncoder(Peldatro.FFmpegWrapper.FFmpeg52.CodecID.CODEC_ID_MPEG4, aRawFrame.Resolution.Width, aRawFrame.Resolution.Height, false);
                        streamParams.videoCompression = StreamInfo.GetVideoCompressionByFormat(StreamFormat.format_bmjpg);
                    }
                    else if (aRawFrame.VideoFormat == StreamFormat.format_bmpeg4)
                    {
                        vEncoder = new VideoEncoder(Peldatro.FFmpegWrapper.FFmpeg52.CodecID.CODEC_ID_MPEG4, aRawFrame.Resolution.Width, aRawFrame.Resolution.Height, aRawFrame.FFmpegPixelFormat);
                        streamParams.videoCompression = StreamInfo.GetVideoCompressionByFormat(StreamFormat.format_bmjpg);
                    }
                    else
                        streamParams.videoCompression = StreamInfo.GetVideoCompressionByFormat(aRawFrame.VideoFormat);

                    // Audio is set up only when requested and the first frame carries a
                    // WaveFormat; otherwise the audio fields of streamParams stay as constructed.
                    if (this.isAudioExported)
                    {
                        //Аудио
                        DirectShowLib.WaveFormatEx waveFormat = aRawFrame.WaveFormat;
                        
                        if (waveFormat != null)
                        {
                            streamParams.audioChannels = waveFormat.nChannels;
                            streamParams.audioSamplesPerSec = waveFormat.nSamplesPerSec;
                            
                            // Only b900A01 audio gets a decoder. Other audio formats keep aEncoder
                            // null, so their frames are later written unchanged, using the source
                            // wave format.
                            if (aRawFrame.AudioFormat == StreamFormat.format_b900A01)
                            {
                                aDecoder = new b900Decoder.BSeriesAudioDecoder(aRawFrame.AudioEncodeType, streamParams.audioSamplesPerSec, waveFormat.wBitsPerSample, streamParams.audioChannels);
                                if (streamParams.audioSamplesPerSec == 8000)
                                {
                                    // Zero marks that no codec was chosen. An unknown 8000 Hz
                                    // format tag is published and leaves aEncoder null, so those
                                    // frames fall into the raw-write branch.
                                    Peldatro.FFmpegWrapper.FFmpeg52.CodecID aCodecId = (Peldatro.FFmpegWrapper.FFmpeg52.CodecID)0;
                                    if (waveFormat.wFormatTag == Peldatro.DirectShowFilterInterfaces.DirectShowConstants.AUDIO_G726_FORMATTAG)
                                        aCodecId = Peldatro.FFmpegWrapper.FFmpeg52.CodecID.CODEC_ID_ADPCM_G726;
                                    else if (waveFormat.wFormatTag == Peldatro.DirectShowFilterInterfaces.DirectShowConstants.AUDIO_ALAW_FORMATTAG)
                                        aCodecId = Peldatro.FFmpegWrapper.FFmpeg52.CodecID.CODEC_ID_PCM_ALAW;
                                    else if (waveFormat.wFormatTag == Peldatro.DirectShowFilterInterfaces.DirectShowConstants.AUDIO_ULAW_FORMATTAG)
                                        aCodecId = Peldatro.FFmpegWrapper.FFmpeg52.CodecID.CODEC_ID_PCM_MULAW;
                                    else
                                        ExceptionManager.Publish(new AudioFormatNotSupportedException(waveFormat.wFormatTag, this.fileFullName));
                                    if(aCodecId != (Peldatro.FFmpegWrapper.FFmpeg52.CodecID)0)
                                        aEncoder = new AudioEncoder(aCodecId, waveFormat, 0);
                                }
                                else
                                {
                                    // At other sample rates the audio is recoded to MP3.
                                    // waveFormat is changed before the encoder is built and before
                                    // it is copied into streamParams, so that both the encoder and
                                    // the AVI audio header describe MP3.
                                    waveFormat.wBitsPerSample = 4;
                                    waveFormat.wFormatTag = (short)Peldatro.DirectShowFilterInterfaces.DirectShowConstants.AUDIO_MP3_FORMATTAG;
                                    aEncoder = new AudioEncoder(Peldatro.FFmpegWrapper.FFmpeg52.CodecID.CODEC_ID_MP3, waveFormat, 0);
                                }
                            }
                            streamParams.audioBitsPerSample = waveFormat.wBitsPerSample;
                            streamParams.audioFormatTag= waveFormat.wFormatTag;
                        }
                    }

                    // Created only after streamParams is complete, because OpenFile decides from
                    // those values which streams exist.
                    aviRecorder = new AviSimpleRecorder();
                    aviRecorder.OpenFile(this.fileFullName, streamParams);

                    // Length of the range, used to turn a frame time into a percentage.
                    double totalIntervalMs = (this.timeSpanBound.highBound - this.timeSpanBound.lowBound).TotalMilliseconds;
                    // Both start times are reset here, so the remaining-time estimate and the
                    // elapsed time cover only the export stage.
                    this.begTime = DateTime.Now;

                    // These start at one byte and are passed by ref to the audio decoder and
                    // encoder, which can hand back other arrays. They are reused from frame to
                    // frame.
                    byte[] outBuffer = new byte[1];
                    byte[] audioDecodeOutBuffer = new byte[1];
                    int decodeLen = 0;
                    this.operationBeginTime = DateTime.Now;
                    // The event starts unsignaled. It is set here so WaitOne in the loop passes,
                    // and btnCancel_Click resets it to pause the loop.
                    this.nonBreak.Set();
                    // The button is enabled only once the file is open, through the delegate when
                    // called off the UI thread.
                    if (this.InvokeRequired)
                        this.Invoke(this.switchCancelButtonEnablingHandler, new object[] { true });
                    else
                        this.btnCancel.Enabled = true;
                    // WaitOne blocks while a stop is being confirmed. CancellationPending is
                    // checked after it returns, so a confirmed stop ends the loop as soon as the
                    // dialog closes.
                    while (aRawFrame != null && nonBreak.WaitOne(Timeout.Infinite, false) && !backgroundWorker.CancellationPending)
                    {
                        // A frame later than highBound ends the export; a frame exactly at
                        // highBound is still written.
                        if (DateTime.Compare(aRawFrame.FrameTime, this.timeSpanBound.highBound) > 0)
                            break;

                        //Если не надо конвертировать, пишем в файл фрейм
                        if(((vEncoder == null) && aRawFrame.IsVideo) || ((aEncoder == null) && aRawFrame.Type == FrameType.frame_audio))
                        {
                            // The native pointer is used when present; otherwise the managed
                            // Content array is written.
                            if (aRawFrame.Frame_Ptr != IntPtr.Zero)
                                aviRecorder.WriteFrame(aRawFrame.Frame_Ptr, aRawFrame.Frame_Length, aRawFrame.Type);
                            else
                                aviRecorder.WriteFrame(aRawFrame.Content, aRawFrame.Frame_Length, aRawFrame.Type);
                            
                        }
                        else
                        {
                            // With a decoder, the frame is first decoded to a raw picture. Without
                            // one, the frame pointer goes straight to the encoder. A frame with
                            // neither is skipped. Output is written only when the encoder returns
                            // a non-empty result, so a frame that yields no output adds nothing to
                            // the file.
                            if (aRawFrame.IsVideo && vEncoder != null)
                            {
                                IntPtr vDecodeOutPtr = IntPtr.Zero;
                                decodeLen = 0;
                                if (vDecoder != null)
                                {
                                    if (aRawFrame.Frame_Ptr != IntPtr.Zero)
                                        vDecodeOutPtr = vDecoder.DecodeFrameToPtr(aRawFrame.Frame_Ptr, aRawFrame.Frame_Length, aRawFrame.Type == FrameType.frame_bmjpg, out decodeLen);
                                    else
                                        vDecodeOutPtr = vDecoder.DecodeFrameToPtr(aRawFrame.Content, aRawFrame.Frame_Length, aRawFrame.Type == FrameType.frame_bmjpg, out decodeLen);
                                }
                                else if (aRawFrame.Frame_Ptr != IntPtr.Zero)
                                {
                                    vDecodeOutPtr = aRawFrame.Frame_Ptr;
                                    decodeLen = aRawFrame.Frame_Length;
                                }
                                if (vDecodeOutPtr != IntPtr.Zero && decodeLen > 0)
                                {
                                    IntPtr ptr = vEncoder.EncodeFrame(vDecodeOutPtr, out encodeLen, out isIntraFrame);
                                    if (ptr != IntPtr.Zero && encodeLen > 0)
                                    {
                                        aviRecorder.WriteFrame(ptr, encodeLen, aRawFrame.Type);
                                    }
                                }
                            }
                            else if (aRawFrame.Type == FrameType.frame_audio && aDecoder != null)
                            {
                                // Audio is decoded into outBuffer, encoded into
                                // audioDecodeOutBuffer, and written only when each step returns a
                                // positive length.
                                if (aRawFrame.Frame_Ptr != IntPtr.Zero)
                                    decodeLen = aDecoder.DecodeFrame(aRawFrame.Frame_Ptr, aRawFrame.Frame_Length, ref outBuffer);
                                else
                                    decodeLen = aDecoder.DecodeFrame(aRawFrame.Content, aRawFrame.Frame_Length, ref outBuffer);
                                if (decodeLen > 0)
                                {
                                    encodeLen = aEncoder.EncodeFrame(outBuffer, decodeLen, ref audioDecodeOutBuffer);
                                    if (encodeLen > 0)
                                    {
                                        aviRecorder.WriteFrame(audioDecodeOutBuffer, encodeLen, aRawFrame.Type);
                                    }
                                }
                            }
                        }

                        // Percent comes from video frame times only. For example, a 200 s range
                        // with a frame at 50 s past lowBound reports 25. A start frame before
                        // lowBound gives a negative value.
                        if (aRawFrame.Type != FrameType.frame_audio)
                            this.backgroundWorker.ReportProgress((int)((aRawFrame.FrameTime - this.timeSpanBound.lowBound).TotalMilliseconds / totalIntervalMs * 100));

                        #region Перейдем к следующему фрейму
                        if (this.isAudioExported)
                            aRawFrame = this.sourceStream.GetNextFrame(FrameType.frame_recordType);
                        else
                            aRawFrame = this.sourceStream.GetNextVideoFrame();
                        #endregion
                    }
                    // Reports a stop as cancelled even when the loop ended on the cancel flag
                    // rather than at the bound.
                    e.Cancel = this.backgroundWorker.CancellationPending;
                }
                else
                {
                    // No intra frame exists on either side of the bound, so the completion handler
                    // shows a no-data warning.
                    this.isNoData = true;
                    e.Cancel = true;
                }
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                // Any other error is wrapped and published and ends the export as cancelled.
                e.Cancel = true;
                ExceptionManager.Publish(new ExportDoWorkException(ex));
            }
            finally 
            {
                // The recorder is closed first so the AVI file is finished and released. A close
                // failure is published and marks the run as cancelled; errors while disposing the
                // codecs are ignored.
                if (aviRecorder != null)
                {
                        try
                        {
                        aviRecorder.Dispose();
                        }
                        catch (Exception ex)
                        {
                            e.Cancel = true;
                            ExceptionManager.Publish(ex);
                        }
                            finally
                            {
                                aviRecorder = null;
                            }
                }
                if (vDecoder != null)
                {
                    try
                    {
                        vDecoder.Dispose();
                    }
                    catch { }
                    finally
                    {
                        vDecoder = null;
                    }
                }
                if (aDecoder != null)
                {
                    try
                    {
                        aDecoder.Dispose();
                    }
                    catch { }
                    finally
                    {
                        aDecoder = null;
                    }
                }
                if (vEncoder != null)
                {
                    try
                    {
                        vEncoder.Dispose();
                    }
                    catch { }
                    finally
                    {
                        vEncoder = null;
                    }
                }
                if (aEncoder != null)
                {
                    try
                    {
                        aEncoder.Dispose();
                    }
                    catch { }
                    finally
                    {
                        aEncoder = null;
                    }
                }

                // Deletion runs only after a confirmed stop, and after the recorder has been
                // closed so the file is no longer held open.
                if (this.isFileMustRemoved && this.fileFullName != "")
                {
                    FileInfo aFileInfo = new FileInfo(this.fileFullName);
                    if (aFileInfo.Exists)
                        aFileInfo.Delete();
                }
            }
        }

        /// <summary>
        /// Wraps an AviFileManager with at most one video stream and one audio stream. A stream is
        /// added only when its compression or format tag is positive. Frames of a kind that has no
        /// stream are dropped without an error.
        /// </summary>
        private class AviSimpleRecorder : IDisposable
        {
            private string fileName = "";
            private AviFileManager fileManager;
            private VideoStream videoStream;
            private AudioStream audioStream;

            public void OpenFile(string fileName, AudioVideoStreamParameters audioVideoParameters)
            {
                this.fileName = fileName;
                this.fileManager = new AviFileManager(fileName, false);

                // The buffer size assumes 4 bytes per pixel, matching 32bpp ARGB. For example,
                // 640x480 gives 1228800 bytes.
                if (audioVideoParameters.videoCompression > 0)
                    this.videoStream = fileManager.AddVideoStream(false, 
                                                            audioVideoParameters.videoFrameRate, 
                                                            audioVideoParameters.videoWidth * audioVideoParameters.videoHeight*4, audioVideoParameters.videoWidth, audioVideoParameters.videoHeight, 
                                                            System.Drawing.Imaging.PixelFormat.Format32bppArgb, 
                                                            audioVideoParameters.videoCompression, 
                                                            0);
                if(audioVideoParameters.audioFormatTag > 0)
                    this.audioStream = fileManager.AddAudioStream(audioVideoParameters.audioSamplesPerSec, audioVideoParameters.audioBitsPerSample, audioVideoParameters.audioFormatTag);
            }

            /// <summary>
            /// Chooses the stream by frame type; for video, the flag passed on is whether the frame
            /// type is frame_bmjpg.
            /// </summary>
            public void WriteFrame(IntPtr frame_ptr, int frame_length, FrameType frame_type)
            {
                if (frame_type == FrameType.frame_audio)
                {
                    if (this.audioStream != null)
                        this.audioStream.AddFrame(frame_ptr, frame_length, 0);
                }
                else
                {
                    if (this.videoStream != null)
                        this.videoStream.AddFrame(frame_ptr, frame_length, frame_type == FrameType.frame_bmjpg, 1);
                }
            }

            /// <summary>
            /// Same routing as the pointer overload, for frames held in managed arrays.
            /// </summary>
            public void WriteFrame(byte[] frame_content, int frame_length, FrameType frame_type)
            {
                if (frame_type == FrameType.frame_audio)
                {
                    if (this.audioStream != null)
                        this.audioStream.AddFrame(frame_content, frame_length, 0);
                }
                else
                {
                    if (this.videoStream != null)
                        this.videoStream.AddFrame(frame_content, frame_length, frame_type == FrameType.frame_bmjpg, 1);
                }
            }

            /// <summary>
            /// The fields are cleared in finally, so a second call, including the one from Dispose,
            /// does nothing. Other close errors are rethrown wrapped with the file name. The
            /// runtime raises a ThreadAbortException again at the end of its catch block.
            /// </summary>
            public void CloseFile()
            {
                try
                {
                    if (this.fileManager != null)
                        this.fileManager.Close();
                }
                catch (ThreadAbortException){}
                catch (Exception ex)
                {
                    throw new VideoFileCloseException(this.fileName, ex);
                }
                finally
                {
                    this.fileManager = null;
                    this.videoStream = null;
                    this.audioStream = null;
                }
            }
            public void Dispose()
            {
                this.CloseFile();
            }
        }

        /// <summary>
        /// Must run on the UI thread, because it sets a control's text.
        /// </summary>
        private void ExportProgress()
        {
            this.toolStripStatusLabelProcessStatus.Text = Messages.ExportProgress;
        }

        /// <summary>
        /// Raised on the worker thread from inside CalculateVideoFrameRate. ReportProgress passes
        /// the value to the UI thread's ProgressChanged handler.
        /// </summary>
        private void sourceStream_FramerateProgress(int percent)
        {
            this.backgroundWorker.ReportProgress(percent);
        }

        /// <summary>
        /// The parameter is an object because it travels in Invoke's argument array, and it is cast
        /// back to bool.
        /// </summary>
        private delegate void SwitchCancelButtonEnablingDelegate(object enabled);
        private void SwitchCancelButtonEnabling(object enable)
        {
            this.btnCancel.Enabled = (bool)enable;
        }

        /// <summary>
        /// Resetting the event pauses the worker at its next WaitOne while the modal question is
        /// open. On Yes, the file is marked for deletion and cancellation is requested. Set resumes
        /// the worker either way, so after a Yes it sees the pending cancel and stops.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.nonBreak.Reset();
            this.toolStripStatusLabelProcessStatus.Text = Messages.ExportSuspended;
            if (MessageBox.Show(Messages.ExportStopConfirm, Messages.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
            {
                this.isFileMustRemoved = true;
                this.backgroundWorker.CancelAsync();
            }
            this.nonBreak.Set();
            this.toolStripStatusLabelProcessStatus.Text = Messages.ExportProgress;
        }

        private TimeSpanBound timeSpanBound;
        private SourceStream sourceStream;
        private string fileFullName = "";
        private bool isAudioExported;

        /// <summary>
        /// Start of the export stage, used by the remaining-time estimate.
        /// </summary>
        private System.DateTime begTime = DateTime.Now;

        private SwitchCancelButtonEnablingDelegate switchCancelButtonEnablingHandler;
        private DateTime operationBeginTime = DateTime.Now;

        /// <summary>
        /// Signaled means the export loop may run; it starts unsignaled.
        /// </summary>
        private ManualResetEvent nonBreak = new ManualResetEvent(false);
        /// <summary>
        /// False during frame rate measuring and true during export, when the estimate is shown.
        /// </summary>
        private bool progressMode;
        private bool isNoData;
        private bool isFileMustRemoved;
        /// <summary>
        /// Starts at -1 so the first report always counts as a change.
        /// </summary>
        private int lastProgress = -1;
        /// <summary>
        /// Time of the last percentage change, the base for the remaining-time estimate.
        /// </summary>
        private DateTime lastProgressChangedTime = DateTime.MinValue;
        private bool isProgressInitialized;


        #endregion
    }
}
