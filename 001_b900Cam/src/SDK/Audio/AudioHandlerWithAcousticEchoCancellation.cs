/*
 * Shows a camera's RTSP stream in a player and sends microphone audio back to the camera with the
 * camera's played-back sound cancelled out. StartVideo builds the RTSPSource; its frame callback
 * lazily creates the audio decoder and player, decodes audio to PCM and, while talk is on, writes
 * it into farSamples. StartAudio then creates the AudioTransmitter from the source's audio port,
 * and StartOutAudio adds the echo processor and starts capture, so the three must run in that
 * order. Each captured frame is matched with a slice read from farSamples, which both callbacks
 * lock.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;

using Peldatro.CameraStream;
using Peldatro.WebSourceView;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.BSeries.CamSettings;
using Peldatro.DifferentPublishExceptions;
using Peldatro.MotionDetection;

using VideoSource;
using Peldatro.WaveWrapper;
using System.Linq;
using Peldatro.FFmpegWrapper;
using Peldatro.LibspeexWrapper;
using Peldatro.Player;

namespace b900Cam.SDK.Audio
{
    public sealed class AudioHandlerWithAcousticEchoCancellation : IDisposable
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AudioHandlerWithAcousticEchoCancellation));
        
        private const int DefaultRtspPort = 554;
        private const int DefaultRtcpSendInterval = 15 * 1000; //мс
        private const int DefaultCameraAudioPort = 5000;
        private const int DefaultAecFilterLength = 2000;

        /// <summary>
        /// Set once in the constructor from conString.Clone(); supplies the camera ip for the RTSP
        /// URL and is handed to the AudioTransmitter.
        /// </summary>
        private readonly ConString connectionString;

        /// <summary>
        /// Null until StartVideo and again after StopVideo or Dispose; InitializeAudioDecoder,
        /// InitializePlayer and InitializeAudioTransmitter all log an error and do nothing while it
        /// is null.
        /// </summary>
        private RTSPSource videoSource;

        /// <summary>
        /// The decoder and player are not created by StartVideo but by the frame callback, on the
        /// first audio frame and the first video frame with a known width respectively.
        /// </summary>
        private AudioDecoder audioDecoder;
        private IAMPlayer player;
        /// <summary>
        /// Built once by StartOutAudio and reused after StopOutAudio; only Dispose releases it.
        /// </summary>
        private EchoProcessor echoProcessor;

        /// <summary>
        /// Created by StartAudio and kept until Dispose; its ProcessCapturedFrame event returns the
        /// frame that is actually sent.
        /// </summary>
        private AudioTransmitter audioTransmitter;

        private IntPtr videoPanelHandle = IntPtr.Zero;

        /// <summary>
        /// Очередь фреймов, полученных от микрофона стороннего устройства
        /// </summary>
        private SampleQueue farSamples = null;
        /// <summary>
        /// фрейм, прочитанный из очереди farSamples для передачи эхоподавителю
        /// </summary>
        private byte[] farFrame = null;

        /// <summary>
        /// Time of the previous write to farSamples; only used to print the gap between writes in a
        /// debug message.
        /// </summary>
        private DateTime lastRemovedMessage = DateTime.Now;

        #region Properties

        /// <summary>
        /// Read on every captured frame, so it can be toggled while talking; when false, far
        /// samples are still read from the queue but the microphone frame is sent as captured.
        /// </summary>
        public bool IsAecOn { get; set; }
        /// <summary>
        /// Decides only whether decoded audio frames are passed to the player; decoding goes on
        /// either way.
        /// </summary>
        public bool IsAudioOn { get; private set; }
        /// <summary>
        /// While false, decoded audio is not written to farSamples, so the far queue only fills
        /// during microphone transmission.
        /// </summary>
        public bool IsTalkOn { get; private set; }

        /// <summary>
        /// Read only when the echo processor is created, so a change after the first StartOutAudio
        /// has no effect; starts at 2000.
        /// </summary>
        public int AecFilterLength { get; set; }
        
        #endregion

        /// <summary>
        /// Для передачи аудиофреймов в player
        /// </summary>
        private StreamFrame decodedAudioFrame = null;
        /// <summary>
        /// буфер для приёма декодированных фреймов
        /// </summary>
        private byte[] decodedAudioContent = new byte[1];

        /// <summary>
        /// Set at the end of Dispose so a second call returns at once.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Its token is taken in the constructor and checked on each incoming frame in
        /// VideoSource_NewFrame.
        /// </summary>
        private CancellationTokenSource videoSourcePlayCancellationTokenSource;
        private CancellationToken videoSourcePlayCancellationToken;

        /// <summary>
        /// Only stores settings; no stream, player or audio device is opened until the Start
        /// methods run.
        /// </summary>
        public AudioHandlerWithAcousticEchoCancellation(ConString conString)
        {
            if (conString == null)
            {
                throw new ArgumentNullException("conString");
            }

            isDisposed = false;
            AecFilterLength = DefaultAecFilterLength;
            IsTalkOn = false;
            IsAudioOn = false;
            lastRemovedMessage = DateTime.Now;
            IsAecOn = true;

            videoSourcePlayCancellationTokenSource = new CancellationTokenSource();
            videoSourcePlayCancellationToken = videoSourcePlayCancellationTokenSource.Token;

            connectionString = (ConString)conString.Clone();
        }

        /// <summary>
        /// Only a non-zero handle is accepted; the handle reaches the player only when the player
        /// is built, so calling this while a player exists has no effect on it until StopVideo
        /// clears the player.
        /// </summary>
        public void SetPlayWnd(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                throw new ArgumentOutOfRangeException("handle");
            }

            videoPanelHandle = handle;
        }

        #region Starts and Stops
        
        /// <summary>
        /// стартует поток видиофреймов и проигрывание их плеером
        /// </summary>
        public void StartVideo()
        {
            logger.Debug("Calling StartVideo()");
            try
            {
                // InitializeVideoSource returns early when a source already exists, in which case
                // Start is called on that existing source.
                InitializeVideoSource();

                // Errors from building or starting the source are logged and published, not
                // rethrown, so the caller gets no sign from this call whether video started.
                videoSource.Start("", "", 0);
            }
            catch (Exception error)
            {
                logger.Error("", error);
                ExceptionManager.Publish(error);
            }
            logger.Debug("Called StartVideo()");
        }

        /// <summary>
        /// останавливает поток видиофреймов и проигрывание их плеером
        /// </summary>
        public void StopVideo()
        {
            logger.Debug("Calling StopVideo()");
            try
            {
                if (videoSource != null)
                {
                    // After Stop and Dispose the fields are cleared in finally, so the next
                    // StartVideo builds a new source, player and audio decoder even if disposal
                    // threw.
                    videoSource.Stop();
                    videoSource.Dispose();
                }

                // The audio transmitter and echo processor are left as they are; a later
                // StartAudio keeps the existing transmitter because it only builds one when the
                // field is null.
                if (player != null)
                {
                    player.Stop();
                    player.Dispose();
                }

                if (audioDecoder != null)
                    audioDecoder.Dispose();
            }
            catch (Exception error)
            {
                logger.Error("", error);
                ExceptionManager.Publish(error);
            }
            finally
            {
                videoSource = null;
                player = null;
                audioDecoder = null;
            }
            logger.Debug("Called StopVideo()");
        }

        /// <summary>
        /// включает проигрывание звука
        /// </summary>
        public void StartAudio()
        {
            logger.Debug("Calling StartAudio()");
            try
            {
                // Needs the source from StartVideo for its audio port; if the source is missing
                // nothing is created and the problem is only logged.
                InitializeAudioTransmitter();
            }
            catch (Exception error)
            {
                logger.Error("", error);
                ExceptionManager.Publish(error);
            }

            // Set even when the transmitter could not be created, because the flag only governs
            // playback of decoded audio.
            IsAudioOn = true;
            logger.Debug("Called StartAudio()");
        }

        /// <summary>
        /// выключает проигрывание звука
        /// </summary>
        public void StopAudio()
        {
            logger.Debug("Calling StopAudio()");
            // Only the flag changes; the transmitter stays and audio frames are still decoded.
            IsAudioOn = false;
            logger.Debug("Called StopAudio()");
        }

        /// <summary>
        /// включает передачу аудио с микрофона
        /// </summary>
        public void StartOutAudio()
        {
            logger.Debug("Calling StartOutAudio()");
            try
            {
                // Without a transmitter from StartAudio, no echo processor is made and the Start
                // call below throws; that error is published and IsTalkOn is still set.
                InitializeEchoProcessor();

                audioTransmitter.Start();
            }
            catch (Exception error)
            {
                logger.Error("", error);
                ExceptionManager.Publish(error);
            }
            IsTalkOn = true;
            logger.Debug("Called StartOutAudio()");
        }

        /// <summary>
        /// выключает передачу аудио с микрофона
        /// </summary>
        public void StopOutAudio()
        {
            logger.Debug("Calling StopOutAudio()");
            // Cleared before the transmitter is stopped, so the frame callback stops adding to
            // farSamples first; stop errors are only logged and the echo processor is kept for the
            // next StartOutAudio.
            IsTalkOn = false;

            if (audioTransmitter != null)
            {
                try
                {
                    audioTransmitter.Stop();
                }
                catch (Exception error)
                {
                    logger.Error(error);
                }
            }

            logger.Debug("Called StopOutAudio()");
        }

        #endregion

        #region Инициализация

        
        /// <summary>
        /// Инициализирует и стартует RTSP-поток
        /// </summary>
        private void InitializeVideoSource()
        {
            logger.Debug("Called InitializeVideoSource()");
            // Because this returns when a source exists, the handler holds at most one RTSPSource
            // at a time.
            if (videoSource != null)
                return; // source is already running

            var streamInfo = new StreamInfo()
            {
                RtspPort = DefaultRtspPort,
                TransportProtocolType = NET_PROTOCOL_TYPE.UDP
            };

            videoSource =
                new RTSPSource(string.Format("rtsp://{0}/av0_0", connectionString.ip),
                    connectionString, streamInfo)
                {
                    RTCPSendInterval = DefaultRtcpSendInterval,
                    RTCPSendEnabled = true
                };

            // Subscribed before Start is called in StartVideo, so the first frame already reaches
            // the handler.
            videoSource.NewFrame += VideoSource_NewFrame;

            logger.Info("Called videoSource.Start()");
        }

        /// <summary>
        /// инициализирует проигрыватель видиопотока
        /// </summary>
        private void InitializePlayer()
        {
            logger.Debug("Calling InitializePlayer()");

            if (videoSource == null)
            {
                logger.Error("videoSource is null");
                return;
            }

            if (player != null)
                return;

            // Checked before the player is built, so a frame that comes before SetPlayWnd leaves
            // player unassigned and a later frame builds it.
            if (videoPanelHandle == IntPtr.Zero)
            {
                throw new InvalidOperationException("videoPanelHandle == IntPtr.Zero");
            }

            // The player gets a fresh ConString rather than the camera's, and is given the
            // source's StreamInfo as it stands when the first sized video frame arrives.
            player = new GroundPlayer(new ConString(), videoSource.StreamInfo,
                new TextOverlay(), new VideoOptions(), true, false, false, true, true);

            player.SetPlayWnd(videoPanelHandle);

            player.IsImageCropEnabled = false;
            player.Visible = true;

            // Audio is always enabled in the player; whether audio frames reach it is decided by
            // this handler's IsAudioOn in VideoSource_NewFrame.
            player.IsAudioOn = true;

            player.Start();

            logger.Info("Called player.Start()");

            logger.Debug("Called InitializePlayer()");
        }

        /// <summary>
        /// инициализирует декодировщик аудио
        /// </summary>
        private void InitializeAudioDecoder()
        {
            logger.Debug("Called InitializeAudioDecoder()");
            if (videoSource == null)
            {
                logger.Error("videoSource is null");
                return;
            }

            //определяем формат звука
            WaveFormatEx waveFormat = videoSource.StreamInfo.GetWaveFormat();

            // The wave format and codec are read before StreamInfo is rewritten below, since
            // afterwards it reports PCM instead of the encoded format.
            if (audioDecoder == null)
            {
                audioDecoder = new AudioDecoder(videoSource.StreamInfo.AudioFormat.ToFFmpeg52CodecID(), waveFormat);
                logger.Info("Created AudioDecoder");

                //после декодировки фрейма будет формат PCM
                videoSource.StreamInfo.AudioFormat = StreamFormat.AUDIO_FORMAT_PCM; 
                // With the decoder in place these writes happen once, leaving StreamInfo
                // describing decoded PCM at the stream's sample rate.
                videoSource.StreamInfo.AudioSamplesPerSec = waveFormat.nSamplesPerSec;
            }
        }

        /// <summary>
        /// инициализирует AudioTransmitter для передачи звука;
        /// также инициализирует FIFO для кольцевого буфера
        /// </summary>
        private void InitializeAudioTransmitter()
        {
            if (videoSource == null)
            {
                logger.Error("videoSource is null");
                return;
            }

            if (audioTransmitter == null)
            {
                // The transmitter is bound to the source's AudioPort, which is why a source must
                // exist first.
                audioTransmitter = new AudioTransmitter(connectionString, videoSource.AudioPort);
                audioTransmitter.ProcessCapturedFrame += AudioTransmitter_ProcessCapturedFrame;
                audioTransmitter.Init();

                // farSamples is only made when the transmitter reports a positive FrameBufferSize,
                // e.g. 640 gives a queue built with 6400; otherwise captured frames go out
                // unprocessed.
                if (audioTransmitter.FrameBufferSize > 0)
                    farSamples = new SampleQueue(audioTransmitter.FrameBufferSize * 10);
            }
        }

        /// <summary>
        /// инициализирует эхоподавитель
        /// </summary>
        private void InitializeEchoProcessor()
        {
            if (audioTransmitter == null)
            {
                logger.Error("audioTransmitter is null");
                return;
            }

            if (echoProcessor == null)
            {
                // The frame size is FrameBufferSize / 4 with integer division, so a 640-byte
                // buffer gives 160 and a 642-byte one also gives 160.
                echoProcessor = new EchoProcessor(audioTransmitter.FrameBufferSize / 4, AecFilterLength, 8000);
                logger.Debug(String.Format("размер фрейма для эхоподавителя: {0}", echoProcessor.FrameSize));
                logger.Debug(String.Format("длинна фильтра эхоподавителя: {0}", AecFilterLength));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Передержка каждого фрейма данных, полученных от микрофона;
        /// Фреймы передачи фиксированной длины;
        /// Затем при помощи эхоподавителя удаляет из данных эхо.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="capturedFrame">фрейм, полученный с микрофона</param>
        private byte[] AudioTransmitter_ProcessCapturedFrame(object sender, byte[] capturedFrame)
        {
            try
            {
                // A null frame throws into the catch below, which publishes it and returns the
                // same null.
                if (capturedFrame == null)
                    throw new ArgumentNullException("capturedFrame");

                if (!capturedFrame.Any())
                {
                    logger.Error("capturedFrame hasn't data");
                    return capturedFrame;
                }

                logger.Debug(String.Format("размер фреймов, поступающих от микрофона: {0}", capturedFrame.Length));

                if (farSamples == null)
                {
                    logger.Warn("farSamples is null");
                    return capturedFrame;
                }

                // Together with the null checks around it, this sends microphone audio unchanged
                // until at least one captured frame's worth of far audio is queued.
                if (farSamples.Size < capturedFrame.Length)
                {
                    logger.Warn("farSamples.Size < capturedFrame.Length");
                    return capturedFrame;
                }

                if (echoProcessor == null)
                {
                    logger.Error("echoProcessor is null");
                    return capturedFrame;
                }

                // farFrame may already exist from QueuedDecodedAudioFrame with the decoded frame's
                // length; whichever path runs first fixes its size, and that size is the number of
                // bytes read here and deleted there.
                if (farFrame == null)
                    farFrame = new byte[capturedFrame.Length];

                // cancelFrame is the same array as capturedFrame, so the copy below overwrites the
                // captured data in place and the caller's array is returned.
                byte[] cancelFrame = capturedFrame;

                // читаем фреймы аудио, ранее переданные плееру проигрывать
                lock (farSamples)
                {
                    // The read happens even when AEC is off, so the queue drains at the
                    // microphone's pace either way.
                    farSamples.Read(farFrame, 0, farFrame.Length);
                }

                //профильтровываем фреймы на предмет эха
                if (IsAecOn)
                {
                    // The processor returns a native buffer; capturedFrame.Length bytes are copied
                    // from it, so the cleaned frame keeps the captured length.
                    IntPtr cancelFramePtr = echoProcessor.ProcessFrame(capturedFrame, farFrame);
                    Marshal.Copy(cancelFramePtr, cancelFrame, 0, cancelFrame.Length);
                }

                return cancelFrame;
            }
            catch (Exception error)
            {
                logger.Error("", error);
                ExceptionManager.Publish(error);
            }
            // Reached only after an exception, so a failed cancellation sends the frame as it
            // stands.
            return capturedFrame;
        }

        /// <summary>
        /// получение потоков видео- и аудиоданных от источника, их обработка;
        /// Буфферизация аудиофреймов в кольцевом буфере, которые будут переданы эхоподавителю.
        /// </summary>
        private void VideoSource_NewFrame(object sender, StreamFrame frame)
        {
            try
            {
                // A null frame is turned into an exception that the general catch below only logs.
                if (frame == null)
                {
                    logger.Warn("frame is null");
                    throw new ArgumentNullException("frame");
                }

                logger.Info("New frame was recived from rtsp source");
                logger.Debug(String.Format("frame type: {0}, IsAudio: {1}, IsVideo: {2}, Length: {3}",
                    frame.MediaType, frame.IsAudio.ToString(), frame.IsVideo.ToString(), frame.Length));

                // стоп, если поток был прерван вручную
                videoSourcePlayCancellationToken.ThrowIfCancellationRequested();

                #region Инициализация аудиодекодера, видеоплеера
                // The decoder is created on the first audio frame, whether or not the player
                // exists yet.
                if (audioDecoder == null
                    && frame.Type == FrameType.Audio)
                {
                    InitializeAudioDecoder();
                }

                //инициализация проигрывателя
                if (player == null
                    && frame.IsVideo
                    && (videoSource.StreamInfo.Resolution.Width > 0))
                {
                    // Built on the first video frame once the source reports a positive width; if
                    // this throws, the catch logs it and the next video frame tries again.
                    InitializePlayer();
                }

                // Until the player exists every frame is dropped, so no audio is decoded or queued
                // for echo cancellation before the first usable video frame.
                if (player == null)
                {
                    logger.Debug("player is null");
                    return;
                }
                #endregion

                //проверка на аудиоданные
                if (frame.IsAudio)
                {
                    // Audio is decoded whether or not playback is on, because decoding is also
                    // what feeds farSamples.
                    frame = ProcessRtspAudioFrame(frame);

                    if (IsAudioOn)
                    {
                        player.PlayFrame(frame);
                        logger.Debug("player plays audio frame");
                    }
                }
                else
                {
                    player.PlayFrame(frame);
                    logger.Debug("player plays video frame");
                }
            }
            catch (OperationCanceledException oce)
            {
                logger.Debug("Operation Canceled", oce);
            }
            catch (ThreadAbortException tae)
            {
                // A ThreadAbortException is raised again by the runtime at the end of this catch,
                // so logging it does not stop the abort.
                logger.Debug("Thread Abort", tae);
            }
            catch (Exception error)
            {
                // Any other error is logged and swallowed so it does not propagate back into the
                // source's frame event.
                logger.Error(error.ToString());
            }
        }

        #endregion

        /// <summary>
        /// декодирует и транслирует в плеер аудиофрейм; возвращает указатель на буфер с декодированным фреймом
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        private StreamFrame ProcessRtspAudioFrame(StreamFrame frame)
        {
            // An empty frame or a missing decoder returns the encoded frame itself, which the
            // caller may then play.
            if (frame.Length <= 0)
            {
                logger.Warn("frame.Length <= 0");
                return frame;
            }

            if (audioDecoder == null)
            {
                logger.Error("audioDecoder is null");
                return frame;
            }

            // One StreamFrame, copied from the first audio frame, is reused for every decoded
            // frame, so each returned value is overwritten by the next call.
            if (decodedAudioFrame == null)
                decodedAudioFrame = new StreamFrame(frame);

            // Reset so that a failed decode returns a zero-length frame instead of the previous
            // frame's audio.
            decodedAudioFrame.Length = 0;

            int length = 0;

            // The native pointer is used when present, otherwise the managed Content array.
            if (frame.ContentPtr != IntPtr.Zero)
            {
                length = audioDecoder.DecodeFrame(frame.ContentPtr,
                    frame.Length, ref decodedAudioContent);
            }
            else
            {
                length = audioDecoder.DecodeFrame(frame.Content,
                    frame.Length, ref decodedAudioContent);
            }

            if (length > 0)
            {
                // Reassigned after every decode because DecodeFrame takes decodedAudioContent by
                // ref and may replace it, starting from the one-byte array it is initialised with.
                decodedAudioFrame.Content = decodedAudioContent;
                decodedAudioFrame.Length = length;
                QueuedDecodedAudioFrame(decodedAudioContent);
            }
            else
            {
                logger.Warn("decodedAudioFrame has length < 0");
            }

            return decodedAudioFrame;
        }

        /// <summary>
        /// заполняет кольцевой буфер декодированными фреймами
        /// </summary>
        /// <param name="decodedAudioContent"></param>
        private void QueuedDecodedAudioFrame(byte[] decodedAudioContent)
        {
            if (!decodedAudioContent.Any())
            {
                logger.Error("decodedAudioContent is empty");
                return;
            }

            if (farSamples == null)
            {
                logger.Warn("farSamples is null");
                return;
            }

            // Far audio is only kept while the microphone is being sent, the only time the echo
            // processor reads it.
            if (!IsTalkOn)
            {
                logger.Debug("IsTalkOn is false");
                return;
            }

            if (farFrame == null)
                farFrame = new byte[decodedAudioContent.Length];

            DateTime now = DateTime.Now;

            // The queue is bounded at twice the decoded frame: with 320-byte frames, once
            // farSamples.Size reaches 640, farFrame.Length bytes are deleted before the next 320
            // are written.
            int farFramesMaxCount = decodedAudioContent.Length * 2;

            // Locks on the same object as the capture callback, so this delete and write never
            // interleave with its read.
            lock (farSamples)
            {
                // очищаем очередь фреймов воспроизведения
                if (farSamples.Size >= farFramesMaxCount)
                    farSamples.Delete(farFrame.Length);

                farSamples.Write(decodedAudioContent, 0, decodedAudioContent.Length);
            }
            // The message is written on every queue write, whether or not a delete happened, and
            // shows the time since the previous write.
            logger.Debug(String.Format("из очереди дальних исключён один фрейм ({0})", (now - lastRemovedMessage).ToString("c")));
            lastRemovedMessage = now;
        }


        public void Dispose()
        {
            if (isDisposed)
                return;

            // Cancelled before anything is released so frames arriving during disposal return at
            // the token check.
            videoSourcePlayCancellationTokenSource.Cancel();

            if (audioTransmitter != null)
            {
                try
                {
                    // Unsubscribed and disposed, which ends its capture thread, before the echo
                    // processor is released, so no captured frame reaches it.
                    audioTransmitter.ProcessCapturedFrame -= AudioTransmitter_ProcessCapturedFrame;
                    audioTransmitter.Dispose();
                }
                catch (Exception error)
                {
                    logger.Error(error);
                }
                finally
                {
                    audioTransmitter = null;
                }
            }

            if (echoProcessor != null)
            {
                try
                {
                    echoProcessor.Dispose();
                }
                catch (Exception error)
                {
                    logger.Error(error);
                }
                finally
                {
                    echoProcessor = null;
                }
            }

            // Stopped and disposed, which ends its frame threads, before the decoder and player
            // are released, so no frame reaches them.
            if (videoSource != null)
            {
                try
                {
                    videoSource.Stop();

                    videoSource.NewFrame -= VideoSource_NewFrame;

                    // The source's StreamInfo, which was also passed to the player, is disposed
                    // before the source itself.
                    videoSource.StreamInfo.Dispose();
                    videoSource.Dispose();
                }
                catch (Exception error)
                {
                    logger.Error(error);
                }
                finally
                {
                    videoSource = null;
                }
            }

            // Each resource sits in its own try/finally, so a failing Dispose is logged, its field
            // is still nulled and the remaining resources are still released.
            if (audioDecoder != null)
            {
                try
                {
                    audioDecoder.Dispose();
                }
                catch (Exception error)
                {
                    logger.Error(error);
                }
                finally
                {
                    audioDecoder = null;
                }
            }

            if (player != null)
            {
                try
                {
                    player.Dispose();
                }
                catch (Exception error)
                {
                    logger.Error(error);
                }
                finally
                {
                    player = null;
                }
            }
            
            // Disposed last, after every source of callbacks has been released.
            try
            {
                videoSourcePlayCancellationTokenSource.Dispose();
            }
            catch (Exception error)
            {
                logger.Error(error);
            }
            finally
            {
                videoSourcePlayCancellationTokenSource = null;
            }

            isDisposed = true;
        }
    }
}
