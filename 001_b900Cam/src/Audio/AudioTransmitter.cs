/*
 * Streams outgoing audio to a device over a TCP talk connection, taking it from a DirectSound
 * microphone capture or from an audio file. Init opens the session, whose reply supplies the
 * channel count, sample rate and encoding type. It then builds the capturer, the headers and the
 * encoder, and starts SendMethod on the thread pool. The capture and file callbacks encode frames,
 * append them to the shared sendSamples queue under its lock, and release sendSemaphore permits.
 * SendMethod waits on those permits, takes one frame-sized slice per permit and writes it with its
 * headers. Start or PlayAudioFileOnDevice selects the source, and Dispose cancels closeToken to
 * end the loop.
 */
using Peldatro.DirectShowFilter;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.Interface;
using Peldatro.DifferentPublishExceptions;
using Peldatro.FFmpegWrapper;
using Peldatro.RecordFileStream;
using Peldatro.RecordFileStream.Audio;
using Peldatro.WaveWrapper;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using b900Decoder;

namespace b900Cam.Audio
{
    public class AudioTransmitter : IDisposable
    {
        /// <summary>
        /// Hook signature for ProcessCapturedFrame: it receives a raw PCM capture buffer and
        /// returns the buffer to encode in its place.
        /// </summary>
        public delegate byte[] ProcessCapturedFrameDelegate(object sender, byte[] capturedFrame);

        /// <summary>
        /// Selects which callback path feeds the queue; with None, SendMethod still dequeues frames
        /// but does not write them.
        /// </summary>
        private enum SourceType
        {
            Mic,
            File,
            None
        }

        #region Private Fields
        private ConString conString;

        private _LOGON_TALK_INFO talkInfo;
        /// <summary>
        /// Port used by OpenSession's Connect; the constructor sets it from conString.port.
        /// </summary>
        private int backAudioPort;
        private AudioEncoder audioEncoder;
        private DirectSoundCapturer directSoundCapturer;
        /// <summary>
        /// Byte FIFO of 40960 bytes (1024 * 40) between the encoding callbacks and SendMethod. It
        /// is volatile because PlayAudioFileOnDevice swaps in a new queue while the send thread
        /// keeps reading the field.
        /// </summary>
        private volatile SampleQueue sendSamples = new SampleQueue(1024 * 40);
        /// <summary>
        /// Counts frames waiting to be sent, starting at zero with a ceiling of 2500; each permit
        /// lets SendMethod take one slice of up to EncodedFrameBufferSize bytes.
        /// </summary>
        private readonly SemaphoreSlim sendSemaphore = new SemaphoreSlim(0, 2500);
        private TcpClient sender;
        private NetworkStream sendStream;
        private SourceType sendSource = SourceType.None;
        private AudioFrameSource filePlayer;

        private HV_FRAME_HEAD frameHead;
        /// <summary>
        /// Native struct sizes from Marshal.SizeOf, used to size the byte buffers that headers are
        /// serialized into.
        /// </summary>
        private int commHeadLength = Marshal.SizeOf(typeof(_COMM_HEAD));
        private _COMM_HEAD commHead = new _COMM_HEAD();
        private int frameHeadLength = Marshal.SizeOf(typeof(HV_FRAME_HEAD));
        private int extFrameHeadLength = Marshal.SizeOf(typeof(_EXT_FRAME_AUDIO_HEAD));
        private _EXT_FRAME_AUDIO_HEAD extFrameHead = new _EXT_FRAME_AUDIO_HEAD();
        private ProcessCapturedFrameDelegate processCapturedFrame;
        /// <summary>
        /// Encoder output for the capture path; it starts at one byte and is passed by ref to
        /// EncodeFrame, so each enqueue uses whatever array the encoder leaves here.
        /// </summary>
        private byte[] encodedBuffer = new byte[1];
        /// <summary>
        /// Scratch space for incoming data that EmptyReadCallBack reads and discards.
        /// </summary>
        private byte[] myReadBuffer = new byte[1024];
        private CancellationToken closeToken;
        private CancellationTokenSource closeTokenSource;
        /// <summary>
        /// Staging buffer of EncodedFrameBufferSize bytes that SendMethod fills from the queue and
        /// writes out whole.
        /// </summary>
        private byte[] encodedFrame;
        private Microsoft.DirectX.DirectSound.WaveFormat output_WaveFormat;
        private AudioResampler resampler;
        #endregion Private Fields

        #region Public Constructors
        /// <summary>
        /// Only stores the settings and creates the cancellation source; no connection is made
        /// until Init.
        /// </summary>
        public AudioTransmitter(ConString conString, int backAudioPort = 0)
        {
            this.conString = conString;
            this.backAudioPort = conString.port;
            closeTokenSource = new CancellationTokenSource();
            closeToken = closeTokenSource.Token;
        } 
        #endregion Public Constructors

        #region Public Events

        public event ProcessCapturedFrameDelegate ProcessCapturedFrame
        {
            add
            {
                // Combining delegates makes the hook multicast; when several handlers are
                // attached, invoking it yields only the last handler's returned buffer.
                processCapturedFrame = processCapturedFrame + value;
            }
            remove
            {
                processCapturedFrame = processCapturedFrame - value;
            }
        }

        #endregion Public Events

        #region Private Properties
        /// <summary>
        /// Half of FrameBufferSize: 640 raw bytes give a 320-byte slice, the size SendMethod sends
        /// per packet.
        /// </summary>
        private int EncodedFrameBufferSize { get { return FrameBufferSize/2; } }
        #endregion Private Properties
        #region Public Properties
       
        public int FrameBufferSize { get; private set; }




        #endregion Public Properties

        #region Public Methods
        [HandleProcessCorruptedStateExceptions]
        public bool Init()
        {
            Boolean result = false;
            try
            {
                // A connection that already has talk info is reused; otherwise OpenSession must
                // succeed, and if it fails Init returns false without building anything.
                result = (sender != null && talkInfo != null) || OpenSession();

                // The setup runs only while no capturer exists, so repeated Init calls do not
                // queue a second SendMethod while the capturer is alive.
                if (result && directSoundCapturer == null && talkInfo != null)
                {
                    output_WaveFormat = new Microsoft.DirectX.DirectSound.WaveFormat
                    {
                        FormatTag = Microsoft.DirectX.DirectSound.WaveFormatTag.Pcm,
                        Channels = (Int16)talkInfo.nTalkAudioChannels,
                        SamplesPerSecond = (int)talkInfo.nTalkAudioSamples,
                        BitsPerSample = 16
                    };
                    // The format is 16-bit PCM, so one sample frame is channels * 2 bytes; for one
                    // channel at 8000 Hz that gives BlockAlign 2 and 16000 bytes per second.
                    output_WaveFormat.BlockAlign = (Int16)(output_WaveFormat.Channels * (output_WaveFormat.BitsPerSample / 8));
                    output_WaveFormat.AverageBytesPerSecond = output_WaveFormat.SamplesPerSecond * output_WaveFormat.BlockAlign;

                    // создадим буфера
                    FrameBufferSize = 640 * ((int)talkInfo.nTalkAudioSamples / 8000);
                    // FrameBufferSize grows only in whole multiples of 8000 Hz because of integer
                    // division. 8000 Hz gives 640 bytes, 16000 Hz gives 1280, and 11025 Hz still
                    // gives 640; the encoded frame is half of that.
                    encodedFrame = new byte[EncodedFrameBufferSize];

                    // создадим класс-снифер для аудио
                    directSoundCapturer = new DirectSoundCapturer(output_WaveFormat, null, FrameBufferSize, 64);
                    // Capture buffers arrive through this handler, but they are encoded only once
                    // sendSource becomes Mic.
                    directSoundCapturer.ProcessCapturedBuffer += directSoundCapturer_ProcessCapturedBuffer;

                    // The extended audio header is built once per Init and reused for every
                    // packet; SendMethod only increments its nTimestamp.
                    extFrameHead = new _EXT_FRAME_AUDIO_HEAD
                    {
                        nStartFlag = 0x06070405,
                        nEndFlag = 0x0A090B0D,
                        nLength = (UInt16)extFrameHeadLength,
                        szFrameInfo = new EXT_FRAME_AUDIO
                        {
                            szReserve = new byte[2],
                            nAudioChannels = (UInt16)talkInfo.nTalkAudioChannels,
                            nAudioSamples = (UInt16)talkInfo.nTalkAudioSamples,
                            nAudioEncodeType = (UInt16)talkInfo.nTalkAudioEncodeType,
                            nAudioBitrate = 16000,
                            nAudioBits = 16
                        },
                        nVer = 16,
                        nTimestamp = 0
                    };

                    // The encoder is configured from the same talkInfo fields as the header, so
                    // both describe the format reported by the device.
                    CreateEncoder();

                    //создаем поток который будет отправлять данные
                    ThreadPool.QueueUserWorkItem(SendMethod);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exp)
            {
                // Errors are published rather than thrown. Callers get false, or true if the
                // session opened before the failure.
                ExceptionManager.Publish(exp);
            }
            return result;
        }

        public void Start()
        {
            try
            {
                // Only switches the source; the capturer and send loop created by Init act on it
                // from the next captured buffer.
                sendSource = SourceType.Mic;
            }
            catch (ThreadAbortException) { }
            catch (Exception exp)
            {
                CloseSession();
                ExceptionManager.Publish(exp);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public bool PlayAudioFileOnDevice(string filename)
        {
            try
            {
                // File playback is refused during a microphone session; the refusal is published
                // and reported as false.
                if (sendSource == SourceType.Mic)
                {
                    ExceptionManager.Publish(new Exception("Не возможно включить отправку звука из файла в режиме разговора"));
                    return false;
                }
                // The file source feeds EncodeAndEnqueue. Its format callback builds the resampler
                // that EncodeAndEnqueue uses when the file's format differs from
                // output_WaveFormat.
                filePlayer = new AudioFrameSource(filename);
                filePlayer.AudioFrameRecivedEvent += EncodeAndEnqueue;
                filePlayer.Got_format += FileFrameSource_got_format;
                // sendSource is set to File before reading starts, because EncodeAndEnqueue
                // ignores frames under any other source.
                sendSource = SourceType.File;
                filePlayer.Initialize();
                // A fresh 40960-byte queue discards anything left over from the microphone path.
                sendSamples = new SampleQueue(40960);
                filePlayer.ReadStream();
                var dt = DateTime.Now;
                // Polls every millisecond until SendMethod has drained the queue, giving up after
                // 30 seconds so the call still returns if the connection stalls.
                while (sendSamples.Size > 0)
                {
                    Thread.Sleep(1);
                    if (DateTime.Now.Subtract(dt).TotalSeconds > 30) break;
                }
                filePlayer.AudioFrameRecivedEvent -= EncodeAndEnqueue;
                filePlayer.Got_format -= FileFrameSource_got_format;
                sendSource = SourceType.None;
                filePlayer.Dispose();
                // Playback ends the session and leaves sender null, so a later Init goes through
                // OpenSession again and reconnects.
                CloseSession();
                return true;
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(new Exception("Ошибка запуска отправки звука из файла", exp));
                return false;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public void StopPlayingAudioFileOnDevice()
        {
            try
            {

                // Same teardown as the end of PlayAudioFileOnDevice; because that method blocks
                // until the queue drains, this one is called from another thread to cut playback
                // short.
                filePlayer.AudioFrameRecivedEvent -= EncodeAndEnqueue;
                filePlayer.Got_format -= FileFrameSource_got_format;
                sendSource = SourceType.None;
                filePlayer.Dispose();
                CloseSession();
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(new Exception("Ошибка при остановке проигрывания звука на устройстве", exp));
            }
        }

        public void Stop()
        {
            // Callbacks stop enqueuing and SendMethod drops whatever it still dequeues, but the
            // connection stays open.
            sendSource = SourceType.None;
        }

        [HandleProcessCorruptedStateExceptions]
        public void Dispose()
        {
            // Cancelling first makes SendMethod's Wait throw and leave its loop, and makes the
            // encode paths stop enqueuing before the capturer and encoder are released.
            closeTokenSource.Cancel();
            Stop();
            if (directSoundCapturer != null)
            {
                try
                {
                    directSoundCapturer.ProcessCapturedBuffer -= directSoundCapturer_ProcessCapturedBuffer;
                    directSoundCapturer.Dispose();
                }
                catch { }
                finally { directSoundCapturer = null; }
            }

            if (audioEncoder != null)
            {
                try
                {
                    audioEncoder.Dispose();
                }
                catch { }
                finally { audioEncoder = null; }
            }

            // CloseSession sends the logout header while the stream is still open and also closes
            // and clears sender; the next block closes sender only if CloseSession did not get
            // that far.
            if (sendStream != null)
            {
                try
                {
                    CloseSession();
                }
                catch { }
                finally { sendStream = null; }
            }

            if (sender != null)
            {
                try
                {
                    sender.Close();
                }
                catch { }
                finally { sender = null; }
            }

            // One extra permit wakes any thread still blocked on the semaphore.
            if (sendSemaphore != null)
                sendSemaphore.Release();

        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Connects, sends the login header and waits for one reply, which it reads into talkInfo
        /// as _LOGON_TALK_INFO. It returns false if no reply comes or on any exception, which is
        /// only traced.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private bool OpenSession()
        {
            bool isOpened = false;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // An existing client and stream are reused, so only the login exchange is repeated
                // for them.
                if (sender == null)
                {
                    sender = new TcpClient();
                }

                if (!sender.Connected)
                {
                    sender.Connect(conString.ip, backAudioPort);
                }

                if (sendStream == null)
                {
                    sendStream = sender.GetStream();
                }

                var acceptHeadLen = Marshal.SizeOf(typeof(_ACCEPT_HEAD));
                var talkInfoLength = Marshal.SizeOf(typeof(_LOGON_TALK_INFO));
                // One buffer serves both the outgoing accept header and the incoming talk info, so
                // it is sized for the larger struct.
                var buf = new byte[Math.Max(acceptHeadLen, talkInfoLength)];
                ptr = Marshal.AllocHGlobal(buf.Length);


                // The login and password go through Peldatro.BSeries.Interface.Functions.EncriptString before being packed.
                // nSockType 2 is the value this code sends for the talk socket.
                var acceptHead = new _ACCEPT_HEAD(Peldatro.BSeries.Interface.Functions.EncriptString(conString.login), Peldatro.BSeries.Interface.Functions.EncriptString(conString.password), "")
                {
                    nFlag = 0x4567,
                    nSockType = 2
                };

                Marshal.StructureToPtr(acceptHead, ptr, true);
                Marshal.Copy(ptr, buf, 0, acceptHeadLen);

                sendStream.Write(buf, 0, acceptHeadLen);

                int bytes_read = 0;
                int stage = 0;
                // Polls up to 50 times with 5 ms pauses, about a quarter of a second, for the
                // first reply bytes; a single Read is taken as the whole reply.
                while (bytes_read == 0 && stage++ < 50)
                {
                    bytes_read = sendStream.DataAvailable ? sendStream.Read(buf, 0, buf.Length) : 0;
                    if (bytes_read==0) Thread.Sleep(5);
                }
                
                if (bytes_read > 0) //accept_head is read
                {
                    // The reply bytes are copied back into the native block and unmarshalled there
                    // as _LOGON_TALK_INFO.
                    Marshal.Copy(buf, 0, ptr, bytes_read);
                    talkInfo = (_LOGON_TALK_INFO)Marshal.PtrToStructure(ptr, typeof(_LOGON_TALK_INFO));
                    isOpened = true;
                }

                // Starts a read loop that keeps consuming whatever the device sends on this
                // socket; it runs whether or not a reply arrived.
                sendStream.BeginRead(myReadBuffer, 0, myReadBuffer.Length, EmptyReadCallBack, sendStream);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("(OpenSession) Exception: " + ex.Message);
            }
            finally
            {
                if (ptr != IntPtr.Zero) Marshal.FreeHGlobal(ptr);
            }

            return isOpened;

        }

        /// <summary>
        /// Reads and discards everything available, then re-arms itself. The chain stops when the
        /// stream can no longer be read or EndRead returns 0 at the end of the stream.
        /// </summary>
        private void EmptyReadCallBack(IAsyncResult ar)
        {
            try
            {
                var ns = (NetworkStream)ar.AsyncState;
                if (!ns.CanRead) return;
                while (ns.DataAvailable) 
                    ns.Read(myReadBuffer, 0, myReadBuffer.Length);
                if (ns.EndRead(ar) == 0) return;
                sendStream.BeginRead(myReadBuffer, 0, myReadBuffer.Length, EmptyReadCallBack, sendStream);
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(exp);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        private void CreateEncoder()
        {
            // Without talk info there is no format to encode to, so the encoder stays null and the
            // capture path's null check skips encoding.
            if (talkInfo == null) return;
            audioEncoder = new BSeriesAudioEncoder(
                new EXT_FRAME_AUDIO
                {
                    nAudioEncodeType = (UInt16)talkInfo.nTalkAudioEncodeType,
                    nAudioChannels = (UInt16)talkInfo.nTalkAudioChannels,
                    nAudioSamples = (int)talkInfo.nTalkAudioSamples,
                    nAudioBitrate = 671360,
                    nAudioBits = 16

                });
        }

        /// <summary>
        /// Sends a logout command header with an empty payload, then closes and clears the stream
        /// and the client. Failures propagate to the caller after the native buffer is freed, and
        /// nothing happens when the stream is already null.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void CloseSession()
        {
            if (sendStream != null)
            {
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    var buf = new byte[commHeadLength];
                    ptr = Marshal.AllocHGlobal(buf.Length);
                    commHead.nFlag = 0x4567;
                    commHead.nCommand = _HHNET_CMD_TYPE.HHNET_CMD_LOGOUT;
                    commHead.nBufSize = 0;
                    Marshal.StructureToPtr(commHead, ptr, true);
                    Marshal.Copy(ptr, buf, 0, commHeadLength);
                    sendStream.Write(buf, 0, commHeadLength);

                    sendStream.Close();
                    sendStream = null;

                    if (sender != null)
                    {
                        sender.Close();
                        sender = null;
                    }
                }
                finally
                {
                    if (ptr != IntPtr.Zero) Marshal.FreeHGlobal(ptr);
                }
            }
        }


        /// <summary>
        /// Receives the file's channel count and rate; the resampler converts from those to
        /// output_WaveFormat, so Init must already have set that format.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void FileFrameSource_got_format(int in_channels, int in_samplesPerSec)
        {
            resampler = new AudioResampler(in_channels, output_WaveFormat.Channels, in_samplesPerSec, output_WaveFormat.SamplesPerSecond);
        }

        /// <summary>
        /// Encodes one native PCM frame from the file source and appends the encoded bytes to the
        /// queue. It resamples first when the channel count or rate differs from output_WaveFormat,
        /// and ignores frames while sendSource is not File.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void EncodeAndEnqueue(IntPtr bufferPtr, int length, int in_channels, int in_samplePerSec)
        {
            switch (sendSource)
            {
                case SourceType.File:
                    try
                    {
                        var result_bytes = length;
                        IntPtr encPtr;

                        var result_ptr = bufferPtr;
                        int encBytes = 0;
                        if ((in_channels != output_WaveFormat.Channels) || (in_samplePerSec != output_WaveFormat.SamplesPerSecond))
                        {
                            result_ptr = resampler.ResampleFrame(bufferPtr, length, out result_bytes);
                            encPtr = audioEncoder.EncodeFrame(result_ptr, result_bytes, out encBytes);
                        }
                        else
                        {
                            encPtr = audioEncoder.EncodeFrame(bufferPtr, length, out encBytes);
                        }

                        if (audioEncoder != null && !closeToken.IsCancellationRequested && encBytes > 0)
                        {
                            var bytes = new byte[encBytes];
                            // The encoded data is copied out of native memory before it is
                            // enqueued.
                            Marshal.Copy(encPtr, bytes, 0, encBytes);
                            SampleQueue sq = null;
                            bool tookLock = false;
                            try
                            {
                                // The lock is taken on the queue instance captured in sq, so Exit
                                // matches Enter even if sendSamples is replaced in the meantime.
                                Monitor.Enter(sq = sendSamples, ref tookLock);
                                sendSamples.Write(bytes, 0, bytes.Length);
                            }
                            finally { if (tookLock) Monitor.Exit(sq); }

                            // One permit per started slice: 1000 encoded bytes with a 320-byte
                            // slice give ceil(3.125) = 4 permits. SendMethod then sends three full
                            // slices and a final 40-byte one.
                            var toRelease = (int)Math.Ceiling((double)bytes.Length / EncodedFrameBufferSize);
                            sendSemaphore.Release(toRelease);
                        }
                    }
                    catch (Exception exp)
                    {
                        ExceptionManager.Publish(new Exception("Ошибка на этапе кодирования и постановки элементов в очередь", exp));
                    }
                    break;
            }
        }


        /// <summary>
        /// Handles DirectSound buffers; its sender parameter shadows the TcpClient field. In Mic
        /// mode each buffer passes through the optional hook, is encoded into encodedBuffer and is
        /// queued with one permit.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void directSoundCapturer_ProcessCapturedBuffer(object sender, byte[] buffer)
        {
            switch (sendSource)
            {
                case SourceType.Mic:
                    // обработка аудиобуфера
                    if (processCapturedFrame != null)
                    {
                        // If the hook throws, the buffer is dropped rather than sent unprocessed.
                        try { buffer = processCapturedFrame(this, buffer); }
                        catch (ThreadAbortException) { return; }
                        catch (Exception)
                        {
                            return;
                        }
                    }

                    if (audioEncoder != null && !closeToken.IsCancellationRequested && audioEncoder.EncodeFrame(buffer, ref encodedBuffer) > 0)
                    {
                        SampleQueue sq = null;
                        bool tookLock = false;
                        try
                        {
                            Monitor.Enter(sq = sendSamples, ref tookLock);
                            sendSamples.Write(encodedBuffer, 0, encodedBuffer.Length);
                        }
                        finally { if (tookLock) Monitor.Exit(sq); }
                        // One permit per captured buffer; if the encoded output exceeds the slice
                        // size, the excess waits in the queue for later permits.
                        sendSemaphore.Release();
                    }
                    break;
                case SourceType.File:
                    // In File mode, only buffers raised by an AudioFrameSource are queued.
                    if (sender is AudioFrameSource)
                    {

                        if (audioEncoder != null && !closeToken.IsCancellationRequested && audioEncoder.EncodeFrame(buffer, ref encodedBuffer) > 0)
                        {
                            SampleQueue sq = null;
                            bool tookLock = false;
                            try
                            {
                                Monitor.Enter(sq = sendSamples, ref tookLock);
                                sendSamples.Write(encodedBuffer, 0, encodedBuffer.Length);
                            }
                            finally { if (tookLock) Monitor.Exit(sq); }
                            // Permits use integer division here: 700 bytes with a 320-byte slice
                            // give 2 permits. A buffer shorter than one slice gives none, and its
                            // bytes wait for a later permit.
                            sendSemaphore.Release(encodedBuffer.Length / EncodedFrameBufferSize);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread until closeToken is cancelled. Each permit moves one slice
        /// from the queue into encodedFrame. While a source is active and the stream is open, it
        /// writes the comm header, frame header, extended header and the slice.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void SendMethod(Object oparam)
        {
            // One native block, large enough for the biggest header, is reused to marshal each
            // header in turn.
            var buffer = Marshal.AllocHGlobal(Math.Max(Math.Max(frameHeadLength, extFrameHeadLength), commHeadLength));
            byte[] frameHeaders = null;
            while (!closeToken.IsCancellationRequested)
            {
                try
                {
                    // Blocks until a permit arrives; cancellation throws
                    // OperationCanceledException, which ends the loop.
                    sendSemaphore.Wait(closeToken);
                    if (sendSamples.Size > 0)
                    {
                        {
                            SampleQueue sq = null;
                            bool tookLock = false;
                            try
                            {
                                Monitor.Enter(sq = sendSamples, ref tookLock);
                                // Size is checked again under the lock because the check above
                                // runs unlocked.
                                if (sendSamples.Size > 0)
                                    sendSamples.Read(encodedFrame, 0, 
                                        EncodedFrameBufferSize > sendSamples.Size ? sendSamples.Size : EncodedFrameBufferSize);
                            }
                            finally { if (tookLock) Monitor.Exit(sq); }
                        }


                        if (encodedFrame != null)
                        {
                            // The frame header is built once, with a byte count taken from the
                            // fixed encodedFrame length.
                            if (frameHead == null)
                            {
                                frameHead = new HV_FRAME_HEAD
                                {
                                    zeroFlag = 0,
                                    oneFlag = 1,
                                    streamFlag = 13,
                                    nByteNum = (uint)(extFrameHeadLength + encodedFrame.Length),
                                    nTimestamp = 0,
                                };
                            }

                            // The timestamp advances for every dequeued slice, including those
                            // dropped while sendSource is None.
                            extFrameHead.nTimestamp++;

                            if (sendSource != SourceType.None)
                            {
                                if (sendStream != null)
                                {
                                    // The comm and frame headers do not change between packets, so
                                    // they are serialized once into frameHeaders; only the
                                    // extended header is rewritten each time.
                                    if (frameHeaders == null)
                                    {

                                        frameHeaders = new byte[commHeadLength + frameHeadLength + extFrameHeadLength];
                                        commHead.nFlag = 0x4567;
                                        commHead.nCommand = _HHNET_CMD_TYPE.CMD_ADD_AUDIO_SAMPLES;
                                        // nBufSize counts everything after the comm header: both
                                        // remaining headers plus the full encodedFrame array.
                                        commHead.nBufSize = (uint)(frameHeadLength + extFrameHeadLength + encodedFrame.Length);
                                        Marshal.StructureToPtr(commHead, buffer, true);
                                        Marshal.Copy(buffer, frameHeaders, 0, commHeadLength);

                                        Marshal.StructureToPtr(frameHead, buffer, true);
                                        Marshal.Copy(buffer, frameHeaders, commHeadLength, frameHeadLength);
                                    }

                                    Marshal.StructureToPtr(extFrameHead, buffer, true);
                                    Marshal.Copy(buffer, frameHeaders, commHeadLength + frameHeadLength, extFrameHeadLength);

                                    // The 30 ms pause before each packet limits sending to about
                                    // 33 packets per second.
                                    Thread.Sleep(30);
                                    sendStream.Write(frameHeaders, 0, frameHeaders.Length);
                                    sendStream.Write(encodedFrame, 0, encodedFrame.Length);
                                    sendStream.Flush();
                                }
                            }
                        }
                    }
                }
                catch (OperationCanceledException) { break; }
                catch (ThreadAbortException) { break; }
                catch (Exception exp)
                {
                    // Other errors are published, and the loop continues with the next permit.
                    ExceptionManager.Publish(new Exception("Ошибка выполнения метода SendMethod()", exp));
                }
            }
        }

        #endregion Private Methods
    }

}
