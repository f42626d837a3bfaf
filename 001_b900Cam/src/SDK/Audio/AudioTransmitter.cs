/*
 * Streams audio from a microphone or a sound file to a device's back-audio TCP port. Init opens a
 * session by sending an accept header and reading the device's talk parameters, then builds a
 * capture format, a DirectSound capturer, an encoder and the extended audio header, and starts
 * SendMethod on the thread pool. Producers encode frames and append the bytes to the shared
 * sendSamples queue under a lock, releasing sendSemaphore once per frame's worth. SendMethod waits
 * on the semaphore, reads up to one encoded frame and writes it behind three marshaled headers.
 * sendSource decides which producer may enqueue, and Dispose cancels closeToken to end the sending
 * loop.
 */
namespace b900Cam.SDK.Audio
{
    using Microsoft.ApplicationBlocks.ExceptionManagement;
    using System;
    using System.Diagnostics;
    using System.Net.Sockets;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using VideoSource;
    using b900Decoder;
    using Peldatro.BSeries.CamSettings;
    using Peldatro.BSeries.Interface;
    using Peldatro.FFmpegWrapper;
    using Peldatro.RecordFileStream.Audio;
    using Peldatro.WaveWrapper;

    /// <summary>
    /// Класс для работы с Аудиовыходом внутренним, для сторонних клиентов выдается через Камеру
    /// </summary>
    public class AudioTransmitter : IDisposable
    {
        /// <summary>
        /// типы источников звука
        /// </summary>
        private enum SourceType
        {
            /// <summary>
            /// источником является микрофон звуковой карты
            /// </summary>
            Mic,
            /// <summary>
            /// источником является файл
            /// </summary>
            File,
            /// <summary>
            /// источника нет. По умолчанию.
            /// </summary>
            None
        }

        /// <summary>
        /// Обработчик события, обрабатывающего захваченный буфер
        /// Sender - источник события
        /// capturedFrame - захваченный аудиокадр
        /// использовать этот обработчик так -- 
        /// audioTransmitter.ProcessCapturedFrame += (sender, capturedframe) =>
        /// {
        ///                                              //делаем что нибудь с звуком
        ///                                              // клево, правда?
        ///                                              return capturedframe;//возвращаем обработанный или исходный звук
        /// };
        /// </summary>
        /// <param name="sender">источник события</param>
        /// <param name="capturedFrame">захваченный аудиокадр</param>
        /// <returns>обработанный аудиокадр</returns>
        public delegate byte[] ProcessCapturedFrameDelegate(object sender, byte[] capturedFrame);

        /// <summary>
        /// Событие, обрабатывающее захваченный буфер аудиоданных, поступающее с DirectSoundCapturer'а
        /// </summary>
        public event ProcessCapturedFrameDelegate ProcessCapturedFrame
        {
            // Lock-free subscribe: the current delegate is read, combined with the new handler and
            // swapped in with CompareExchange. If another thread changed the field in between, the
            // exchange returns a different value and the loop retries.
            add
            {
                ProcessCapturedFrameDelegate oldValue, myValue;
                do
                {
                    oldValue = processCapturedFrame;
                    ProcessCapturedFrameDelegate newValue = (ProcessCapturedFrameDelegate) Delegate.Combine(oldValue, value);
                    myValue = System.Threading.Interlocked.CompareExchange(ref processCapturedFrame, newValue, oldValue);
                }
                while (myValue != oldValue);
            }
            // Lock-free unsubscribe using the same compare-and-retry loop as add, so concurrent
            // add and remove calls do not lose each other's changes.
            remove
            {
                ProcessCapturedFrameDelegate oldValue, myValue;
                do
                {
                    oldValue = processCapturedFrame;
                    ProcessCapturedFrameDelegate newValue = (ProcessCapturedFrameDelegate)Delegate.Remove(oldValue, value);
                    myValue = System.Threading.Interlocked.CompareExchange(ref processCapturedFrame, newValue, oldValue);
                }
                while (myValue != oldValue);
            }
        }
        /// <summary>
        /// Set in Init to 640 bytes for every 8000 Hz of the device's talk sample rate, using
        /// integer division. For example, 16000 Hz gives 1280 bytes and 11025 Hz gives 640. The
        /// encoded frame size is half of this value.
        /// </summary>
        public int FrameBufferSize { get; private set; }
        /// <summary>
        /// размер в байтах энкоженного закодированного буфера
        /// </summary>
        private int EncodedFrameBufferSize { get { return FrameBufferSize / 2; } }

        /// <summary>
        /// Supplies the IP address, login and password for OpenSession.
        /// </summary>
        private VideoSource.ConString conString;
        /// <summary>
        /// Null until OpenSession parses the device's reply. Init and CreateEncoder do nothing
        /// further while it is null.
        /// </summary>
        private _LOGON_TALK_INFO talkInfo;
        /// <summary>
        /// Destination port for the TCP connection. The constructor takes it from conString.port.
        /// </summary>
        private Int32 backAudioPort;

        /// <summary>
        /// Bounded byte queue of 40960 bytes shared by the producers and SendMethod. Every access
        /// to its contents is made under lock on the queue object. PlayAudioFileOnDevice replaces
        /// the reference, which is why the field is volatile.
        /// </summary>
        private volatile SampleQueue sendSamples = new SampleQueue(40960);
        /// <summary>
        /// Counts encoded frames ready to send. It starts at 0 and is capped at 2500 pending
        /// releases.
        /// </summary>
        private SemaphoreSlim sendSemaphore = new SemaphoreSlim(0, 2500);

        private AudioEncoder audioEncoder;
        private DirectSoundCapturer directSoundCapturer;
        private TcpClient sender;

        private NetworkStream sendStream;
        private AudioFrameSource filePlayer;
        /// <summary>
        /// Built lazily by SendMethod on the first frame and then reused unchanged.
        /// </summary>
        private HV_FRAME_HEAD frameHead;

        /// <summary>
        /// Read by both producers to decide whether to encode. Start sets it to Mic,
        /// PlayAudioFileOnDevice to File, and Stop to None. SendMethod writes nothing while it is
        /// None.
        /// </summary>
        private SourceType sendSource = SourceType.None;

        /// <summary>
        /// Native sizes of the three headers, used to size and slice the marshaling buffers.
        /// </summary>
        private int commHeadLength = Marshal.SizeOf(typeof(_COMM_HEAD));
        private _COMM_HEAD commHead = new _COMM_HEAD();
        private int frameHeadLength = Marshal.SizeOf(typeof(HV_FRAME_HEAD));
        private int extFrameHeadLength = Marshal.SizeOf(typeof(_EXT_FRAME_AUDIO_HEAD));
        private _EXT_FRAME_AUDIO_HEAD extFrameHead = new _EXT_FRAME_AUDIO_HEAD();

        /// <summary>
        /// Backing field for the ProcessCapturedFrame event. It is invoked on microphone buffers
        /// before encoding.
        /// </summary>
        private ProcessCapturedFrameDelegate processCapturedFrame;

        /// <summary>
        /// Allocated in Init with EncodedFrameBufferSize bytes. SendMethod reads queue data into it
        /// and always writes its full length.
        /// </summary>
        private byte[] encodedFrame;
        /// <summary>
        /// Receives output from the byte-array EncodeFrame overload in the capture callback.
        /// </summary>
        private byte[] encodedBuffer = new byte[1];
        /// <summary>
        /// Cancelled only in Dispose. After that, both producers stop enqueuing and SendMethod
        /// leaves its loop.
        /// </summary>
        private CancellationToken closeToken;
        private CancellationTokenSource closeTokenSource;
        private Microsoft.DirectX.DirectSound.WaveFormat output_WaveFormat;
        /// <summary>
        /// Scratch buffer used by EmptyReadCallBack to consume bytes the device sends on the talk
        /// socket.
        /// </summary>
        private byte[] myReadBuffer = new byte[1024];
        /// <summary>
        /// Created by FileFrameSource_got_format. It is used only when the file's format differs
        /// from output_WaveFormat.
        /// </summary>
        private AudioResampler resampler;

        /// <summary>
        /// конструктор класса AudioTransmitter
        /// </summary>
        /// <param name="conString">параметры подключения</param>
        /// <param name="backAudioPort">порт</param>
        public AudioTransmitter(VideoSource.ConString conString, int backAudioPort = 0)
        {
            this.conString = conString;
            // The backAudioPort argument is not used; the connection port comes from the
            // connection string.
            this.backAudioPort = conString.port;

            // Created once per instance, so a disposed transmitter cannot send again.
            closeTokenSource = new CancellationTokenSource();
            closeToken = closeTokenSource.Token;
        }

        /// <summary>
        /// инициализация
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public bool Init()
        {
            bool success = false;
            try
            {
                // An existing session, meaning a client plus parsed talk info, is reused.
                // Otherwise OpenSession connects and reads the device parameters.
                success = (this.sender != null && this.talkInfo != null) || OpenSession();
                // The capture pipeline is built once. Later Init calls only reopen the session,
                // because directSoundCapturer is already set.
                if (success && this.directSoundCapturer == null && this.talkInfo != null)
                {
                    // 16-bit PCM capture in the channel count and sample rate the device reported,
                    // so captured audio needs no resampling.
                    output_WaveFormat = new Microsoft.DirectX.DirectSound.WaveFormat()
                    {
                        FormatTag = Microsoft.DirectX.DirectSound.WaveFormatTag.Pcm,
                        Channels = (short) (talkInfo.nTalkAudioChannels),
                        SamplesPerSecond = (int) (talkInfo.nTalkAudioSamples),
                        BitsPerSample = 16
                    };
                    // BlockAlign is channels times 2 bytes. For one channel at 8000 Hz this gives
                    // 2, and AverageBytesPerSecond becomes 16000.
                    output_WaveFormat.BlockAlign = (short) (output_WaveFormat.Channels*(output_WaveFormat.BitsPerSample / 8));
                    output_WaveFormat.AverageBytesPerSecond = output_WaveFormat.SamplesPerSecond*output_WaveFormat.BlockAlign;
                
                    // At 8000 Hz mono 16-bit, 640 bytes is 320 samples, which is 40 ms or 1/25
                    // second. A rate below 8000 makes the quotient, and therefore the buffer size,
                    // 0.
                    FrameBufferSize = 640 * ((int)talkInfo.nTalkAudioSamples / 8000); // для avi 1/25 секунда в частоте source(8000)
                    encodedFrame = new byte[this.EncodedFrameBufferSize];
                    // The capturer delivers buffers of FrameBufferSize bytes to
                    // directSoundCapturer_ProcessCapturedBuffer.
                    directSoundCapturer = new DirectSoundCapturer(output_WaveFormat, null, FrameBufferSize, 64);
                    directSoundCapturer.ProcessCapturedBuffer += directSoundCapturer_ProcessCapturedBuffer;

                    // Extended audio header sent ahead of every frame. It repeats the device's
                    // channel, rate and encode type. Only nTimestamp changes afterwards,
                    // incremented in SendMethod.
                    extFrameHead = new _EXT_FRAME_AUDIO_HEAD()
                                       {
                                           nStartFlag = 0x06070809u,
                                           nEndFlag = 0x0A0B0C0Du,
                                           nLength = (UInt16) (extFrameHeadLength),
                                           szFrameInfo =
                                               new EXT_FRAME_AUDIO()
                                                   {
                                                       szReserve = new Byte[2],
                                                       nAudioChannels = (UInt16) (talkInfo.nTalkAudioChannels),
                                                       nAudioSamples = (UInt16) (talkInfo.nTalkAudioSamples),
                                                       nAudioEncodeType = (UInt16) (talkInfo.nTalkAudioEncodeType),
                                                       nAudioBitrate = 16000,
                                                       nAudioBits = (UInt16) (16)
                                                   },
                                           nVer = 0x10,
                                           nTimestamp = 0
                                       };
                    // The encoder must exist before SendMethod and the capture callback use it.
                    // SendMethod then runs on a pool thread until closeToken is cancelled.
                    CreateEncoder();
                    ThreadPool.QueueUserWorkItem(this.SendMethod);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Other errors are published, and the success value computed so far is still
                // returned.
                ExceptionManager.Publish(ex);
            }
            return success;
        }

        /// <summary>
        /// метод, запускающий звук
        /// </summary>
        public void Start()
        {
            try
            {
                // Only switches the source. The capturer created by Init is then encoded in the
                // capture callback. Calling this without a prior successful Init sends nothing.
                this.sendSource = SourceType.Mic;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                this.CloseSession();
                ExceptionManager.Publish(ex);


            }
        }

        /// <summary>
        /// передача звука из файла на устройство
        /// </summary>
        /// <param name="filename">путь до файла</param>
        /// <returns>true при успешном завершении</returns>
        [HandleProcessCorruptedStateExceptions]
        public bool PlayAudioFileOnDevice(string filename)
        {
            try
            {
                // A file cannot be played while microphone talk is active; that case publishes an
                // error and returns false.
                if (sendSource != SourceType.Mic)
                {
                    // Handlers are attached before Initialize and ReadStream so that format and
                    // frame events raised by them reach this object.
                    filePlayer = new AudioFrameSource(filename);
                    filePlayer.AudioFrameRecivedEvent += this.EncodeAndEnqueue;
                    filePlayer.Got_format += FileFrameSource_got_format;
                    sendSource = SourceType.File;
                    filePlayer.Initialize();
                    // A fresh queue drops any bytes left from earlier sending before the file is
                    // read.
                    this.sendSamples = new SampleQueue(40960);
                    filePlayer.ReadStream();
                    DateTime startTime = DateTime.Now;
                    // Blocks the caller, polling every millisecond until SendMethod has drained
                    // the queue. The wait is capped at 30 seconds.
                    while (sendSamples.Size > 0)
                    {
                        Thread.Sleep(1);
                        // обрываем бесконечный цикл, если прошло больше 30 секунд -
                        // видимо накопился некорректный звук
                        if (DateTime.Now.Subtract(startTime).TotalSeconds > 30)
                            break;
                    }
                    // Detaches handlers and resets the source before disposing the player, so late
                    // frames are ignored by EncodeAndEnqueue.
                    this.filePlayer.AudioFrameRecivedEvent -= this.EncodeAndEnqueue;
                    this.filePlayer.Got_format -= FileFrameSource_got_format;
                    this.sendSource = SourceType.None;
                    this.filePlayer.Dispose();

                    // Ends the talk session. The next Init reconnects, because CloseSession clears
                    // sender.
                    CloseSession();
                    return true;
                }
                ExceptionManager.Publish(new Exception("Не возможно включить отправку звука из файла в режиме разговора") );
                return false;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new Exception("Ошибка запуска отправки звука из файла",ex));
                return false;
            }
        }

        /// <summary>
        /// остановка отправки звука из файла на камеру
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void StopPlayingAudioFileOnDevice()
        {
            try
            {                
                // If no file was ever started, filePlayer is null and the resulting exception is
                // published by the catch below.
                this.filePlayer.AudioFrameRecivedEvent -= this.EncodeAndEnqueue;
                this.filePlayer.Got_format -= FileFrameSource_got_format;
                this.sendSource = SourceType.None;
                this.filePlayer.Dispose();
                CloseSession();
            }
            catch(Exception ex)
            {
                ExceptionManager.Publish(new Exception("Ошибка при остановке проигрывания звука на устройстве", ex));
            }
        }

        /// <summary>
        /// открыть сессию для последующей работы с DeviceSpeakerClient
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private bool OpenSession()
        {
            bool success = false;
            IntPtr pBuffer = IntPtr.Zero;
            try
            {
                // Client and stream are reused if present, so only missing pieces are created and
                // connected.
                if (this.sender == null)
                {
                    this.sender = new TcpClient();
                }
                if (!this.sender.Connected)
                {
                    this.sender.Connect(conString.ip, this.backAudioPort);
                }
                if (this.sendStream == null)
                {
                    sendStream = this.sender.GetStream();
                }
                int acceptHeadLength = Marshal.SizeOf(typeof(_ACCEPT_HEAD));
                int logonTalkInfoLength = Marshal.SizeOf(typeof(_LOGON_TALK_INFO));
                // One buffer serves both the outgoing accept header and the incoming talk info, so
                // it takes the larger of the two sizes.
                byte[] initBuffer = new byte[Math.Max(acceptHeadLength, logonTalkInfoLength)];
                pBuffer = Marshal.AllocHGlobal(initBuffer.Length);
                // Login and password pass through EncriptString before being placed in the header.
                // nFlag 0x4567 is the same marker used in every command header here.
                _ACCEPT_HEAD acceptHead = new _ACCEPT_HEAD(Peldatro.BSeries.Interface.Functions.EncriptString(this.conString.login),
                                                           Peldatro.BSeries.Interface.Functions.EncriptString(this.conString.password),
                                                           "")
                {
                    nFlag = 0x4567u,
                    nSockType = 2 // for play back audio port
                };
                // The structure is marshaled to unmanaged memory and copied back into bytes,
                // because the socket needs its native layout.
                Marshal.StructureToPtr(acceptHead, pBuffer, true);
                Marshal.Copy(pBuffer, initBuffer, 0, acceptHeadLength);
                sendStream.Write(initBuffer, 0, acceptHeadLength);
                int recv = 0;
                int readAttemptsCount = 0;
                // Up to 50 reads with 5 ms pauses after empty reads. The reply is accepted once
                // any bytes arrive.
                while (recv == 0 && readAttemptsCount++ < 50)
                {
                    recv = sendStream.Read(initBuffer, 0, initBuffer.Length);
                    if (recv == 0)
                    {
                        Thread.Sleep(5);
                    }
                }
                if (recv > 0)
                {
                    // The received bytes are copied back to unmanaged memory so PtrToStructure can
                    // rebuild the device's talk parameters.
                    Marshal.Copy(initBuffer, 0, pBuffer, recv);
                    this.talkInfo = (_LOGON_TALK_INFO)Marshal.PtrToStructure(pBuffer, typeof(_LOGON_TALK_INFO));
                    success = true;
                }
                // Starts a read loop that consumes and ignores whatever the device sends on this
                // socket.
                this.sendStream.BeginRead(myReadBuffer, 0, myReadBuffer.Length, this.EmptyReadCallBack, sendStream);
            }
            catch (Exception ex)
            {
                // Any failure is only traced; the method then returns false and Init reports
                // failure.
                Trace.WriteLine("(OpenSession) Exception: " + ex.Message);
            }
            finally
            {
                if (pBuffer != IntPtr.Zero)
                {
                    // Runs on every path, so the unmanaged buffer is freed even when connecting or
                    // reading throws.
                    Marshal.FreeHGlobal(pBuffer);
                }
            }
            return success;
        }
        /// <summary>
        /// Discards incoming data. It stops when the stream cannot be read or EndRead reports 0
        /// bytes, meaning the remote side closed; otherwise it re-arms itself.
        /// </summary>
        private void EmptyReadCallBack(IAsyncResult ar)
        {
            try
            {
                NetworkStream stream = (NetworkStream)ar.AsyncState;
                if (!stream.CanRead)
                    return;
                // Synchronously drains bytes that are already available before completing the
                // pending asynchronous read.
                while (stream.DataAvailable)
                {
                    stream.Read(myReadBuffer, 0, myReadBuffer.Length);
                }
                if (stream.EndRead(ar) == 0)
                    return;
                sendStream.BeginRead(myReadBuffer, 0, myReadBuffer.Length, this.EmptyReadCallBack, sendStream);
            }
            catch(Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }
        /// <summary>
        /// создать определенный аудиоэнкодер
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void CreateEncoder()
        {
            // Without talk info there are no parameters to configure, so the encoder stays null
            // and both producers skip encoding.
            if (talkInfo == null)
                return;

            // Encoder parameters mirror the device's talk format, with 16-bit samples.
            audioEncoder =
                new BSeriesAudioEncoder(new EXT_FRAME_AUDIO()
                                            {
                                                nAudioEncodeType = (UInt16) (talkInfo.nTalkAudioEncodeType),
                                                nAudioChannels = (UInt16) (talkInfo.nTalkAudioChannels),
                                                nAudioSamples = (Int32) (talkInfo.nTalkAudioSamples),
                                                nAudioBitrate = 671360,
                                                nAudioBits = 16
                                            });
        }

        /// <summary>
        /// Останавливает отправку звука, не закрывая сессию с устройством
        /// </summary>
        public void Stop()
        {
            // The session and SendMethod stay alive. Frames still dequeued are dropped because
            // SendMethod writes only while the source is not None.
            this.sendSource = SourceType.None;
              
        }

        /// <summary>
        /// закрыть сессию
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void CloseSession()
        {
            // Nothing happens if there is no stream. There is no catch here, so write errors reach
            // the caller; both callers handle them.
            IntPtr pBuffer = IntPtr.Zero;
            if (this.sendStream != null)
            {
                try
                {
                    byte[] bytesBuffer = new byte[commHeadLength];
                    pBuffer = Marshal.AllocHGlobal(bytesBuffer.Length);
                    // A header with the TALK command and an empty payload is sent before the
                    // socket is closed.
                    this.commHead.nFlag = 0x4567u;
                    this.commHead.nCommand = _HHNET_CMD_TYPE.eHHNET_CMD_TALK;
                    this.commHead.nBufSize = 0;
                    Marshal.StructureToPtr(this.commHead, pBuffer, true);
                    Marshal.Copy(pBuffer, bytesBuffer, 0, commHeadLength);
                    sendStream.Write(bytesBuffer, 0, commHeadLength);

                    sendStream.Close();
                    // Stream and client are cleared, so a later OpenSession creates a new
                    // connection.
                    this.sendStream = null;
                    if (this.sender != null)
                    {
                        this.sender.Close();
                        this.sender = null;
                    }
                }
              
                finally
                {
                    if (pBuffer != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pBuffer);
                    }
                }
            }
        }

        /// <summary>
        /// обработка события получения формата
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void FileFrameSource_got_format(int in_channels, int in_samplesPerSec)
        {
            // Converts the file's channel count and rate to the device format. output_WaveFormat
            // is set in Init, so Init must run before a file is played.
            resampler = new AudioResampler(in_channels, output_WaveFormat.Channels, in_samplesPerSec, output_WaveFormat.SamplesPerSecond);
        }


        /// <summary>
        /// кодирование и постановка в очередь
        /// </summary>
        /// <param name="bufferPtr">указатель на буфер</param>
        /// <param name="length">длина буфера</param>
        /// <param name="in_channels">количество каналов в буфере</param>
        /// <param name="in_samplePerSec">частота дискретизации</param>
        [HandleProcessCorruptedStateExceptions]
        private void EncodeAndEnqueue(IntPtr bufferPtr, Int32 length, Int32 in_channels, Int32 in_samplePerSec)
        {
            // Only File mode is handled. Frames arriving in Mic or None mode are ignored.
            switch (sendSource)
            {
                case SourceType.File:
                    try
                    {
                        var localLength = length;
                         
                        var localPtr = bufferPtr;
                        var encodedLength = 0;

                        IntPtr encodedPtr;

                        // Resampling happens only when the channel count or rate differs. For
                        // example, a 44100 Hz stereo file feeding an 8000 Hz mono device is
                        // resampled first.
                        if (in_channels != output_WaveFormat.Channels || in_samplePerSec != output_WaveFormat.SamplesPerSecond)
                        {
                            localPtr = this.resampler.ResampleFrame(bufferPtr, length, out localLength);
                            encodedPtr = this.audioEncoder.EncodeFrame(localPtr, localLength, out encodedLength);
                        }
                        else
                        {
                            encodedPtr = this.audioEncoder.EncodeFrame(bufferPtr, length, out encodedLength);
                        }


                        // Encoded bytes are copied out of the encoder's unmanaged buffer into a
                        // managed array before queuing.
                        if (this.audioEncoder != null && !this.closeToken.IsCancellationRequested && encodedLength > 0)
                        {
                            byte[] encData = new byte[encodedLength];
                            Marshal.Copy(encodedPtr, encData, 0, encodedLength);
                            
                            lock (sendSamples)
                            {
                                // по сути длина кодированных данных фиксирована, если не будет утечек в кодировщике
                                // все же решил использовать эту конструкцию
                                if (sendSamples.Space < encData.Length)
                                {
                                    sendSamples.Delete(encData.Length - sendSamples.Space);
                                }
                                sendSamples.Write(encData, 0, encData.Length);
                            }

                            // One release per encoded frame, rounded up. For example, 1500 bytes
                            // with 640-byte frames give 3 releases, and SendMethod reads 640, 640
                            // and 220 bytes.
                            int semCount = (int)Math.Ceiling((double)encData.Length / EncodedFrameBufferSize);
                            this.sendSemaphore.Release(semCount);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new Exception("Ошибка на этапе кодирования и постановки элементов в очередь", ex));
                    }
                    break;
            }
        }

        /// <summary>
        /// обработчик события получения аудиобуфера с DirectSoundCapturer'а
        /// </summary>
        /// <param name="buffer">захваченный буфер</param>
        [HandleProcessCorruptedStateExceptions]
        private void directSoundCapturer_ProcessCapturedBuffer(object sender, byte[] buffer)
        {
            // The source is read once so the whole switch acts on one consistent value.
            SourceType type = this.sendSource;
            switch (type)
            {
                case SourceType.Mic:

                    // Subscribers may replace the buffer. If a subscriber throws, this buffer is
                    // dropped rather than sent unprocessed.
                    if (processCapturedFrame != null)
                    {
                        try
                        {
                            buffer = processCapturedFrame(this, buffer);
                        }
                        catch (ThreadAbortException)
                        {
                            return;
                        }
                        catch (Exception) 
                        {
                            return;
                        }
                    }
                    if (this.audioEncoder != null && !this.closeToken.IsCancellationRequested)
                    {
                        // Encoding happens only when there is an encoder and no cancellation, and
                        // queuing only when it produced bytes.
                        if (this.audioEncoder.EncodeFrame(buffer, out encodedBuffer) > 0)
                        {
                            lock (sendSamples)
                            {
                                if (sendSamples.Space < encodedBuffer.Length)
                                {
                                    sendSamples.Delete(encodedBuffer.Length - sendSamples.Space);
                                }
                                sendSamples.Write(encodedBuffer, 0, encodedBuffer.Length);
                            }
                            // Each microphone buffer counts as one frame, so one release is made.
                            sendSemaphore.Release();
                        }
                    }
                    break;
                // File mode is served here only when the sender is an AudioFrameSource; other
                // senders are ignored.
                case SourceType.File:
                    if (sender is AudioFrameSource)
                    {
                        if (this.audioEncoder != null && !this.closeToken.IsCancellationRequested)
                        {
                            if (this.audioEncoder.EncodeFrame(buffer, out encodedBuffer) > 0)
                            {
                                lock (sendSamples)
                                {
                                    if (sendSamples.Space < encodedBuffer.Length)
                                    {
                                        sendSamples.Delete(encodedBuffer.Length - sendSamples.Space);
                                    }
                                    sendSamples.Write(encodedBuffer, 0, encodedBuffer.Length);
                                }
                                // Integer division. For example, 1500 encoded bytes with 640-byte
                                // frames give 2 releases, and output shorter than one frame gives
                                // none.
                                sendSemaphore.Release(encodedBuffer.Length / EncodedFrameBufferSize);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// метод, производящий отправку аудиокадров на устройство
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void SendMethod(object oparam)
        {
            // A single unmanaged buffer large enough for the largest header is reused for all
            // marshaling. It is freed when the loop ends.
            IntPtr pBuffer = Marshal.AllocHGlobal(Math.Max(Math.Max(frameHeadLength, extFrameHeadLength), commHeadLength));
            byte[] bytesBuffer = null;
            while (!this.closeToken.IsCancellationRequested)
            {
                try
                {
                    // Blocks until a frame is ready. Cancelling closeToken throws
                    // OperationCanceledException, which ends the loop.
                    sendSemaphore.Wait(this.closeToken);
                    // The size is checked again under the lock because the producers and
                    // PlayAudioFileOnDevice touch the queue concurrently.
                    if (sendSamples.Size > 0)
                    {
                        lock (sendSamples)
                        {
                            if (sendSamples.Size > 0)
                            {
                                // Reads at most one encoded frame. When the queue holds less, only
                                // that many bytes are read.
                                sendSamples.Read(encodedFrame, 0,
                                                 EncodedFrameBufferSize > sendSamples.Size
                                                     ? sendSamples.Size
                                                     : EncodedFrameBufferSize);
                            }
                        }

                        if (encodedFrame != null)
                        {
                            // The frame header is fixed to the ext header plus the frame array
                            // length, so it is built once.
                            if (frameHead == null)
                            {
                                frameHead = new HV_FRAME_HEAD()
                                {
                                    zeroFlag = 0,
                                    oneFlag = 1,
                                    streamFlag = (Byte)StreamFlag.opaque,
                                    nByteNum = (UInt32)(extFrameHeadLength + encodedFrame.Length),
                                    nTimestamp = 0
                                };
                            }
                            // The timestamp advances for every dequeued frame, including frames
                            // that are not written because the source is None.
                            extFrameHead.nTimestamp++;

                            if (sendSource != SourceType.None && this.sendStream != null)
                            {
                                // The command and frame headers never change after the first
                                // frame, so they are marshaled into bytesBuffer once. Only the ext
                                // header is re-marshaled for each frame.
                                if (bytesBuffer == null)
                                {
                                    bytesBuffer = new byte[this.commHeadLength + this.frameHeadLength + this.extFrameHeadLength];
                                    this.commHead.nFlag = 0x4567u;
                                    this.commHead.nCommand = _HHNET_CMD_TYPE.eHHNET_CMD_TALK_DATA;
                                    this.commHead.nBufSize = (UInt32)(this.frameHeadLength + extFrameHeadLength + encodedFrame.Length);

                                    Marshal.StructureToPtr(commHead, pBuffer, true);
                                    Marshal.Copy(pBuffer, bytesBuffer, 0, commHeadLength);
                                    Marshal.StructureToPtr(frameHead, pBuffer, true);
                                    Marshal.Copy(pBuffer, bytesBuffer, this.commHeadLength, frameHeadLength);
                                }
                                Marshal.StructureToPtr(extFrameHead, pBuffer, true);
                                Marshal.Copy(pBuffer, bytesBuffer, commHeadLength + frameHeadLength,
                                             extFrameHeadLength);
                                // A 30 ms pause before each write paces how fast frames reach the
                                // device.
                                Thread.Sleep(30);
                                // The header block and the payload are written as two writes, then
                                // flushed.
                                sendStream.Write(bytesBuffer, 0, bytesBuffer.Length);
                                sendStream.Write(encodedFrame, 0, encodedFrame.Length);
                                sendStream.Flush();
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Other errors are published and the loop continues with the next frame.
                    ExceptionManager.Publish(new Exception("Ошибка выполнения метода SendMethod()", ex));
                }
            }
            Marshal.FreeHGlobal(pBuffer);
        }

        /// <summary>
        /// освобождает ресурсы
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void Dispose()
        {
            // Cancelling first stops both producers from enqueuing and wakes SendMethod out of its
            // wait.
            this.closeTokenSource.Cancel();
           
            // Resets the source to None, so SendMethod writes no more frames.
            Stop();
            if (this.directSoundCapturer != null)
            {
                try
                {
                    // The handler is detached before disposal so no late capture buffer reaches
                    // this object.
                    this.directSoundCapturer.ProcessCapturedBuffer -= this.directSoundCapturer_ProcessCapturedBuffer;
                    this.directSoundCapturer.Dispose();
                }
                catch { }
                finally
                {
                    this.directSoundCapturer = null;
                }
            }
            if (this.audioEncoder != null)
            {
                try
                {
                    this.audioEncoder.Dispose();
                }
                catch { }
                finally
                {
                    this.audioEncoder = null;
                }
            }
            if (sendStream != null)
            {
                try
                {
                    // Sends the closing TALK command and clears the client. Any error is ignored,
                    // and the stream reference is cleared regardless.
                    this.CloseSession();
                }
                catch
                {
                }
                finally
                {
                    sendStream = null;
                }
            }
            // Closes the client if CloseSession did not.
            if (sender != null)
            {
                try
                {
                    sender.Close();
                }
                catch { }
                finally
                {
                    sender = null;
                }
            }
            if (this.sendSemaphore != null)
            {
                // Releases one more semaphore count. The semaphore itself is not disposed.
                sendSemaphore.Release();
            }
        }
    }
}
