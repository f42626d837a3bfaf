/*
 * Packs encoded video frames into RTP and RTCP packets with FFmpeg's RTP muxer and passes them to
 * subscribers from a background thread. The constructor builds a native format context whose
 * single stream is copied from a pattern stream, writes the muxer header and starts the sender
 * thread. Each PacketizedFrame call muxes one frame into a fresh dynamic packet buffer, appends
 * the resulting bytes to a shared unmanaged queue and releases semaphore signals. The sender
 * thread waits on that semaphore, takes one length-prefixed packet per signal and raises
 * SendPacketPtr and SendPacketByte. rtpFormatContext and avPacket are managed copies of native
 * structures, so they are written back before FFmpeg reads them and re-read after FFmpeg changes
 * them. Dispose cancels the shared token, stops the thread and frees the native memory in order.
 */
using System;
using static Peldatro.FFmpegWrapper.FFmpeg52;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Reflection;
using log4net;
using Peldatro.CameraStream;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.ApplicationEnviroment;
using System.Net.Sockets;
using VideoSource;

namespace Peldatro.FFmpegWrapper
{
    /// <summary>
    /// Представляет упаковщик RTP протокола с использованием библиотеки FFmpeg.
    /// Данный класс реализует алгоритм 'pktMuxing' в оригинальной библиотеке FFmpeg,
    /// но без file mode (в режиме IO-FFURL)
    /// </summary>
    public class RtpPacketizer : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Receives one packet copied into a managed array that the sender thread reuses, so the
        /// contents are valid only for the duration of the call; isRtcp is derived from the
        /// packet's second byte.
        /// </summary>
        public delegate void SendPacketByteHandler(
            byte[] buffer, int offset, int length, bool isRtcp);
        /// <summary>
        /// Receives one packet as a pointer into the sender thread's unmanaged buffer, which is
        /// overwritten by the next packet, so a subscriber must copy the data before returning.
        /// </summary>
        public delegate void SendPacketPtrHandler(
            IntPtr packetPtr, int length, bool isRtcp);

        /// <summary>
        /// Base RTP timestamp held by the native muxer, read fresh from its private data on every
        /// access.
        /// </summary>
        public long Starttime
        {
            get
            {
                long rtpBaseTimestamp = 0;

                try
                {
                    // Both pointers are checked because priv_data is filled only once the header
                    // write has run in Init; before that point, or after Dispose clears the
                    // context pointer, the result is 0.
                    if ((rtpFormatContextPtr != IntPtr.Zero)
                        && (rtpFormatContext.priv_data != IntPtr.Zero))
                    {
                        rtpBaseTimestamp = ((RTPMuxContext)
                            Marshal.PtrToStructure(
                                rtpFormatContext.priv_data, typeof(RTPMuxContext)))
                                    .base_timestamp;
                    }
                }
                catch
                { }

                return rtpBaseTimestamp;
            }
        }

        /// <summary>
        /// Current RTP timestamp of the native muxer, read the same way as Starttime and likewise 0
        /// when no context exists or the read fails.
        /// </summary>
        public long Timestamp
        {
            get
            {
                long rtpTimestamp = 0;

                try
                {
                    if ((rtpFormatContextPtr != IntPtr.Zero)
                        && (rtpFormatContext.priv_data != IntPtr.Zero))
                    {
                        rtpTimestamp = ((RTPMuxContext)
                            Marshal.PtrToStructure(
                                rtpFormatContext.priv_data, typeof(RTPMuxContext)))
                                    .timestamp;
                    }
                }
                catch
                { }

                return rtpTimestamp;
            }
        }

        #region == private members ==
        /// <summary>
        /// Native AVStream whose fields are copied into the muxer's only stream in Init; this class
        /// reads it but never frees it.
        /// </summary>
        private IntPtr patternStreamPtr = IntPtr.Zero;
        private NET_PROTOCOL_TYPE transportProtocolType = NET_PROTOCOL_TYPE.UDP;
        private String clientIP = String.Empty;
        private int clientPort;

        /// <summary>
        /// Set only when url_open succeeds, and used only to learn the maximum packet size; Dispose
        /// closes it.
        /// </summary>
        private IntPtr urlContextPtr = IntPtr.Zero;
        private IntPtr rtpFormatContextPtr = IntPtr.Zero;
        /// <summary>
        /// Managed copy of the native context at rtpFormatContextPtr; changes to it reach FFmpeg
        /// only through Marshal.StructureToPtr.
        /// </summary>
        private AVFormatContext rtpFormatContext;
        /// <summary>
        /// Negative means the size is learned from the opened URL; it sizes both the dynamic packet
        /// buffer and the sender thread's buffers.
        /// </summary>
        private int rtpPacketMaxSize;
        /// <summary>
        /// Grow-only unmanaged copy of managed frame content, reused across frames and freed in
        /// Dispose.
        /// </summary>
        private IntPtr frameBufferPtr = IntPtr.Zero;
        private int frameBufferMaxLength;

        private Thread sendRtpPacketThread;
        /// <summary>
        /// Shared between PacketizedFrame, which writes to it, and the sender thread, which reads
        /// from it; the data is read back as a 4-byte big-endian length followed by the packet
        /// bytes.
        /// </summary>
        private UnmanagedByteQueue rtpPacketQueue = new UnmanagedByteQueue(10);
        /// <summary>
        /// Created with an initial count of zero, and each signal lets the sender thread attempt
        /// one packet read.
        /// </summary>
        private SemaphoreSlim rtpPacketQueueSemaphore;
        /// <summary>
        /// Upper bound on queued packet signals. PacketizedFrame throws an overflow instead of
        /// going past it, unless nothing is queued, so a frame of more packets still goes out.
        /// </summary>
        private int rtpPacketQueueSemaphoreMaxCount = 150;

        private IntPtr avPacketPtr = IntPtr.Zero;
        private AVPacket avPacket;
        /// <summary>
        /// Packet flags as left by av_init_packet; every frame starts from these flags so a key
        /// flag from an earlier frame does not carry over.
        /// </summary>
        private int avPacketFlags;

        private CancellationTokenSource disposeTokenSource = new CancellationTokenSource();
        private CancellationToken disposeCancelToken;
        /// <summary>
        /// Boxed flag that also serves as the lock object between PacketizedFrame, the sender
        /// thread and Dispose.
        /// </summary>
        private Object isDisposed = (Boolean)false;

        /// <summary>
        /// Событие, возникающее при поступлении очередного готового сегмента RTP (или RTCP) пакета.
        /// </summary>
        public event SendPacketByteHandler SendPacketByte;
        /// <summary>
        /// Событие, возникающее при поступлении очередного готового сегмента RTP (или RTCP) пакета.
        /// </summary>
        public event SendPacketPtrHandler SendPacketPtr;

        /// <summary>
        /// First exception of the current run of same-typed subscriber failures;
        /// sendPacketExceptionTotal counts the repeats that follow it.
        /// </summary>
        private Exception lastSendPacketException;
        private Int32 sendPacketExceptionTotal;
        #endregion

        /// <summary>
        /// An rtpPacketMaxSize of -1 asks Init to query the maximum packet size from the URL for
        /// the client address.
        /// </summary>
        public RtpPacketizer(
            IntPtr patternStreamPtr,
            NET_PROTOCOL_TYPE transportProtocolType,
            String clientIP, int clientPort,
            int rtpPacketMaxSize = -1)
        {
            // The token is copied into a field so the sender thread can observe cancellation from
            // Dispose.
            this.disposeCancelToken = this.disposeTokenSource.Token;

            this.patternStreamPtr = patternStreamPtr;
            this.transportProtocolType = transportProtocolType;
            this.clientIP = clientIP;
            this.clientPort = clientPort;
            this.rtpPacketMaxSize = rtpPacketMaxSize;

            try
            {
                this.Init();
            }
            catch (Exception ace)
            {
                // Releases whatever Init managed to allocate and stops the thread if it was
                // started, before the failure is reported.
                this.Dispose();

                // A ThreadAbortException is not wrapped; the runtime raises it again when this
                // catch block ends.
                if (!(ace is ThreadAbortException))
                {
                    throw new ObjectConstructorException(
                        MethodInfo.GetCurrentMethod().DeclaringType.ToString(), ace);
                }
            }//try
        }

        /// <summary>
        /// The attribute lets the catch below receive AccessViolationException raised inside native
        /// FFmpeg calls, which is then wrapped as an FFmpeg internal error.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void Init()
        {
            FFmpeg52.Init();

            try
            {
                // The context is allocated natively and then copied into the managed field so its
                // fields can be set from C#.
                this.rtpFormatContextPtr = avformat_alloc_context();
                this.rtpFormatContext = (AVFormatContext)Marshal.PtrToStructure(
                    this.rtpFormatContextPtr, typeof(AVFormatContext));

                this.rtpFormatContext.oformat = av_guess_format("rtp", null, null);

                if (this.rtpFormatContext.oformat == IntPtr.Zero)
                {
                    throw new FFmpegRtpMuxerCreatingException(this.clientIP);
                }

                // A managed copy of the pattern stream, which Init later writes over the new
                // stream.
                AVStream patternStream = (AVStream)Marshal.PtrToStructure(
                    this.patternStreamPtr, typeof(AVStream));

                // Cleared so the new RTP stream does not point at the pattern stream's private
                // data.
                patternStream.priv_data = IntPtr.Zero;

                this.rtpFormatContext.nb_streams = 1;
                // av_new_stream allocates the stream inside the native context, and the next line
                // overwrites it with the pattern's fields, so the RTP stream inherits the
                // pattern's codec settings.
                this.rtpFormatContext.streams[0] = av_new_stream(
                    this.rtpFormatContextPtr, 0);
                Marshal.StructureToPtr(patternStream, this.rtpFormatContext.streams[0], true);

                // Carries the client address and port that url_open uses below.
                this.rtpFormatContext.Filename = String.Format(
                    "rtp:/{0}:{1}", this.clientIP, this.clientPort);
                // Needed because oformat, nb_streams, streams and Filename were set only on the
                // managed copy, and FFmpeg reads the native context.
                Marshal.StructureToPtr(
                    this.rtpFormatContext, this.rtpFormatContextPtr, true);

                // The URL is opened only to obtain its maximum packet size, and only when the
                // caller passed a negative size; if opening fails the size stays negative.
                if ((url_open(ref this.urlContextPtr, this.rtpFormatContext.Filename,
                    URL_Flags.URL_WRONLY) == 0)
                    && (this.urlContextPtr != IntPtr.Zero)
                    && (this.rtpPacketMaxSize < 0))
                {
                    this.rtpPacketMaxSize = url_get_max_packet_size(this.urlContextPtr);
                }

                // With a negative size the header write and muxer tuning are skipped, but
                // construction still continues and starts the sender thread.
                if ((this.rtpPacketMaxSize >= 0)
                    && (url_open_dyn_packet_buf(
                        ref this.rtpFormatContext.pb, this.rtpPacketMaxSize) == 0))
                {
                    // Writes the new pb back so av_write_header has a dynamic buffer to write
                    // into.
                    Marshal.StructureToPtr(
                        this.rtpFormatContext, this.rtpFormatContextPtr, true);

                    if (av_set_parameters(this.rtpFormatContextPtr, IntPtr.Zero) == 0)
                    {
                        if (av_write_header(this.rtpFormatContextPtr) == 0)
                        {
                            // No output pointer is taken when the buffer is closed, so nothing
                            // from the header write reaches the packet queue.
                            url_close_dyn_buf(this.rtpFormatContext.pb);
                        }//if

                        // Re-reads the context because the header write filled priv_data with the
                        // RTP muxer's state, which Starttime, Timestamp and the next step depend
                        // on.
                        this.rtpFormatContext = (AVFormatContext)Marshal.PtrToStructure(
                            this.rtpFormatContextPtr, typeof(AVFormatContext));

                        if (this.rtpFormatContext.priv_data != IntPtr.Zero)
                        {
                            RTPMuxContext rtpMuxCtx = (RTPMuxContext)
                                Marshal.PtrToStructure(
                                    this.rtpFormatContext.priv_data, typeof(RTPMuxContext));
                            // Limits each RTP packet to at most one frame; the change is written
                            // back to native memory on the next line.
                            rtpMuxCtx.max_frames_per_packet = 1;
                            Marshal.StructureToPtr(rtpMuxCtx, this.rtpFormatContext.priv_data, true);
                        }//if
                    }//if
                }//if

                //выделение памяти для avPacket
                Type avPacketType = typeof(AVPacket);
                // Allocated with AllocCoTaskMem, so Dispose frees it with FreeCoTaskMem.
                this.avPacketPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(avPacketType));
                av_init_packet(this.avPacketPtr);
                this.avPacket = (AVPacket)Marshal.PtrToStructure(this.avPacketPtr, avPacketType);
                // The RTP context has a single stream, so every packet targets index 0.
                this.avPacket.stream_index = 0;
                this.avPacketFlags = this.avPacket.flags;

                // No maximum count is given here; the limit of rtpPacketQueueSemaphoreMaxCount is
                // enforced only by the check in PacketizedFrame.
                this.rtpPacketQueueSemaphore = new SemaphoreSlim(0);
                // A background thread, so it does not keep the process alive if Dispose is never
                // called.
                this.sendRtpPacketThread = new Thread(this.SendPacket)
                {
                    CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture,
                    CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture,
                    Name = String.Format("передача RTP/RTCP-пакетов для {0}:{1} подписчикам", clientIP, clientPort),
                    IsBackground = true
                };
                sendRtpPacketThread.Start();
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                var actualEx = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                throw new RtpPacketizerCreationException(actualEx);
            }//try
        }//Init

        /// <summary>
        /// Разбивает кадр на порции RTP-пакетов, помещает готовые буферы с упакованными RTP-пакетами
        /// в кольцевой буфер с находящийся на входе сервера и выставляет семафор
        /// на наличие свободных буферов с новыми упакованными RTP-пакетами.
        /// 
        /// +
        /// 
        /// Получение готовых буферов с упакованными RTP-пакетами происходит в отдельном потоке,
        /// при этом о готовом буфере сообщает срабатывание семафора.
        /// </summary>
        /// <param name="frame">Кадр, который необходимо разделить на порции.</param>
        /// <exception cref="RtpPacketizerFramePreparingException">Ошибка обработки кадра.</exception>
        public void PacketizedFrame(CoreFrame frame, long pts)
        {
            // Moves the frame's bytes into unmanaged memory if needed and hands them to the
            // pointer overload; the exceptions that type already defines pass through as-is, and
            // any other exception is wrapped.
            try
            {
                if (frame.Length == 0)
                {
                    return;
                }

                // Only H.264 I-frames are marked as key frames; every other frame type goes out
                // without the key flag.
                Boolean isKeyFrame = (frame.Type == FrameType.H264_IFRAME);

                //напрямую передаём данные с неуправляемого буфера (как на Core-сервере)
                if (frame.ContentPtr != IntPtr.Zero)
                {
                    // The frame's lock is held while native code reads the frame's memory
                    // directly.
                    lock (frame)
                    {
                        this.PacketizedFrame(
                            frame.ContentPtr, frame.Length, isKeyFrame, pts);
                        return;
                    }//lock
                }//if (frame.ContentPtr != 0)

                //передаём данные с управляемого буфера
                if (this.frameBufferMaxLength < frame.Length)
                {
                    // The buffer only grows. For example, frames of 4000 then 3000 bytes reuse one
                    // 4000-byte block, and a following 5000-byte frame frees it and allocates 5000
                    // bytes.
                    this.frameBufferMaxLength = frame.Length;
                    if (this.frameBufferPtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(this.frameBufferPtr);
                    }//if
                    this.frameBufferPtr = Marshal.AllocHGlobal(this.frameBufferMaxLength);
                }//if

                // Only the copy runs under the frame's lock; packetizing then works on this
                // object's own buffer.
                lock (frame)
                {
                    Marshal.Copy(frame.Content, 0, this.frameBufferPtr, frame.Length);
                }

                this.PacketizedFrame(this.frameBufferPtr, frame.Length, isKeyFrame, pts);
            }
            catch (ThreadAbortException)
            { }
            catch (RtpPacketizerFramePreparingException)
            {
                throw;
            }
            catch (PreparedRtpBufferOverflowException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new RtpPacketizerFramePreparingException(e);
            }//try
        }//CoreFrameToRtp

      /// <summary>
    /// Разбивает кадр на порции RTP-пакетов, помещает готовые буферы с упакованными RTP-пакетами
    /// в кольцевой буфер с находящийся на входе сервера и выставляет семафор
    /// на наличие свободных буферов с новыми упакованными RTP-пакетами.
    /// 
    /// 
    /// +
    /// 
    /// Получение готовых буферов с упакованными RTP-пакетами происходит в отдельном потоке,
    /// при этом о готовом буфере сообщает срабатывание семафора.
    /// </summary>
    /// <param name="contentPtr">Указатель на данные кадра.</param>
    /// <param name="contentLength">Количество байт, которые нужно отослать.</param>
    /// <param name="isKeyFrame">Если необходимо отослать ключевые данные - true, иначе - false.</param>
        /// <exception cref="Exception">Пробрасываем на уровень выше, отлов которых
        /// является обязанностью вызывающей стороны.</exception>
        [HandleProcessCorruptedStateExceptions]
        public void PacketizedFrame(IntPtr contentPtr, int contentLength, Boolean isKeyFrame, long pts)
        {
            // Must not run while another call on the same instance is in progress, because
            // avPacket, rtpFormatContext.pb and the native packet are shared; the isDisposed lock
            // taken below serializes calls.
            try
            {
                if (contentLength == 0)
                {
                    return;
                }//if

                Int32 packetCount = 0;

                // Dispose sets the flag under this lock, so once it is set, new frames return
                // without queuing anything.
                lock (this.isDisposed)
                {
                    if ((Boolean)this.isDisposed)
                    {
                        return;
                    }

                    avPacket.data = contentPtr;
                    avPacket.size = contentLength;
                    avPacket.dts = avPacket.pts = pts;
                    avPacket.duration = 0;
                    avPacket.flags = this.avPacketFlags;
                    if (isKeyFrame)
                    {
                        // Bit 1 is FFmpeg's key-frame packet flag, added on top of the baseline
                        // flags.
                        avPacket.flags |= 1;
                    }
                    // The native packet is what av_write_frame reads, so the managed edits must be
                    // copied into it first.
                    Marshal.StructureToPtr(avPacket, this.avPacketPtr, true);

                    // Each frame gets a new dynamic packet buffer, so the data collected below
                    // belongs to this frame only; the updated pb is written to native memory on
                    // the next line before the muxer uses it.
                    Int32 res = url_open_dyn_packet_buf(
                        ref this.rtpFormatContext.pb, this.rtpPacketMaxSize);
                    if (res == 0)
                    {
                        Marshal.StructureToPtr(
                            this.rtpFormatContext, this.rtpFormatContextPtr, true);

                        res = av_write_frame(this.rtpFormatContextPtr, this.avPacketPtr);

                        IntPtr prepareDatasPtr;
                        // Closing the buffer returns the muxed bytes for this frame, which are
                        // owned here and released by av_free in the finally block, even when the
                        // overflow exception is thrown.
                        Int32 prepareDataLength = url_close_dyn_buf(
                            this.rtpFormatContext.pb, out prepareDatasPtr);

                        if (prepareDatasPtr != IntPtr.Zero)
                        {
                            try
                            {
                                if (prepareDataLength > 0)
                                {
                                    // An estimate of signals rather than an exact packet count,
                                    // since surplus signals find too little data and do nothing.
                                    // For example, 3000 bytes with a 1472-byte maximum give
                                    // ceil(2.04) + 5 = 8; with 145 signals pending, 153 exceeds
                                    // 150 and the frame is refused.
                                    packetCount =
                                        (Int32)Math.Ceiling((Double)prepareDataLength /
                                            this.rtpPacketMaxSize) + 5;

                                    // While signals are still queued, this frame is refused if
                                    // its own would push them past the maximum. That can happen
                                    // normally when nobody is reading.
                                    if (rtpPacketQueueSemaphore.CurrentCount > 0 && rtpPacketQueueSemaphore.CurrentCount + packetCount
                                        > rtpPacketQueueSemaphoreMaxCount)
                                    {
                                        throw new PreparedRtpBufferOverflowException(this.clientIP, this.clientPort);
                                    }

                                    for (Int32 i = 0; i < 1; i++)
                                    {
                                        // All of the frame's bytes are written in one block; if
                                        // nothing is written, no signal is released and the
                                        // frame's packets are not sent.
                                        Int32 writtenBytes = rtpPacketQueue.Write(
                                            prepareDatasPtr, prepareDataLength);
                                        if (writtenBytes > 0)
                                        {
                                            // Signals are released only after the data is in the
                                            // queue, so the sender thread never wakes before the
                                            // bytes for this frame are present.
                                            rtpPacketQueueSemaphore.Release(packetCount);
                                            break;
                                        }//if
                                    }//for i
                                }//if
                            }
                            finally
                            {
                                av_free(prepareDatasPtr);
                            }//try
                        }//if
                    }//if
                }//if

                // Logs only frames that actually reached the queue.
                if ((packetCount > 0) && (log.IsDebugEnabled))
                {
                    RtpPacketizer.log.Debug(
                        String.Format(Messages.Log_FrameProcess, contentLength, pts, packetCount));
                }
            }
            catch (ThreadAbortException)
            { }
            catch (PreparedRtpBufferOverflowException)//которое может и нормально быть без наличия подписчиков
            {
                throw;
            }
            catch (Exception ex)
            {
                // AccessViolationException from native calls is replaced with an FFmpeg internal
                // exception before it is wrapped.
                var actualEx = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                throw new RtpPacketizerFramePreparingException(actualEx);
            }//try
        }//CoreFrameToRtp

        /// <summary>
        /// Репликация алгоритма передачи упакованных сегментов RTP-пакетов через
        /// конкретный сокет.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void SendPacket()
        {
            // Runs on the sender thread until Dispose cancels the token, turning each semaphore
            // signal into at most one packet delivered to subscribers.
            IntPtr unmanagedBuf = IntPtr.Zero;
            try
            {
                // Both buffers are allocated once per thread and reused for every packet; the
                // unmanaged one is freed in the finally block.
                unmanagedBuf = Marshal.AllocHGlobal(this.rtpPacketMaxSize);
                Byte[] managedBuffer = new Byte[rtpPacketMaxSize];

                while (!this.disposeCancelToken.IsCancellationRequested)
                {
                    // Passing the token lets Dispose wake a blocked wait, which ends the loop
                    // through OperationCanceledException.
                    this.rtpPacketQueueSemaphore.Wait(this.disposeCancelToken);

                    lock (this.isDisposed)
                    {
                        if ((Boolean)this.isDisposed)
                        {
                            break;
                        }
                    }

                    Int32 packetLength = 0;

                    try
                    {
                        // More than four bytes are required, the length prefix plus at least one
                        // byte; with less, the signal is consumed and nothing is sent.
                        if (this.rtpPacketQueue.Length > 4) 
                        {
                            if (this.rtpPacketQueue.Read(unmanagedBuf, 4) == 4)//здесь читаем размерность сегмента (4 байта)
                            {
                                Marshal.Copy(unmanagedBuf, managedBuffer, 0, 4);
                                // Decodes the prefix as big-endian. For example, bytes 00 00 05 C8
                                // give 1480.
                                packetLength =
                                    (managedBuffer[0] << 24) | (managedBuffer[1] << 16)
                                    | (managedBuffer[2] << 8) | (managedBuffer[3]);

                                // The prefix has already been read at this point, so when fewer
                                // bytes remain than it announces, packetLength is reset and
                                // nothing is delivered for this signal.
                                if (packetLength <= this.rtpPacketQueue.Length)
                                {
                                    this.rtpPacketQueue.Read(unmanagedBuf, packetLength);
                                }//if
                                else
                                {
                                    packetLength = 0;
                                }//if
                            }
                            else
                            {
                                // A short prefix read returns the signal so the next iteration
                                // tries again.
                                rtpPacketQueueSemaphore.Release();
                                continue;
                            }//if
                        }//if
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception e1)
                    {
                        // A read failure is published, and the loop continues with the next signal
                        // instead of ending the thread.
                        packetLength = 0;

                        ExceptionManager.Publish(new RtpPacketizerReadPacketQueueException(e1));
                    }//try

                    if (!this.disposeCancelToken.IsCancellationRequested)
                    {
                        if (packetLength > 0)
                        {
                            // Byte 1 holds the RTCP packet type; the values 200 to 204 are the
                            // RTCP packet types, whereas in RTP packets this byte holds the marker
                            // bit and payload type.
                            Int32 payloadType = (Int32)Marshal.ReadByte(unmanagedBuf, 1);
                            Boolean isRtcp = (payloadType >= 200 && payloadType <= 204);

                            // Copying the event to a local keeps a subscriber that unsubscribes
                            // after the null check from causing a null call.
                            SendPacketPtrHandler sendPtrHandler = this.SendPacketPtr;
                            if ((sendPtrHandler != null)
                                && (!this.disposeCancelToken.IsCancellationRequested))
                            {
                                try
                                {
                                    sendPtrHandler(unmanagedBuf, packetLength, isRtcp);
                                    // A successful pointer-handler call ends a run of repeated
                                    // failures and logs how many repeats there were.
                                    this.ResetSendPacketException();
                                }
                                catch (ThreadAbortException)
                                {
                                    break;
                                }
                                catch (Exception e1)
                                {
                                    this.HandleSendPacketException(e1);
                                }//try
                            }//if
                            
                            // Both events can fire for the same packet; the byte subscribers
                            // receive a managed copy of it.
                            SendPacketByteHandler sendByteHandler = this.SendPacketByte;
                            if ((sendByteHandler != null)
                                && (!this.disposeCancelToken.IsCancellationRequested))
                            {
                                try
                                {
                                    Marshal.Copy(unmanagedBuf, managedBuffer, 0, packetLength);
                                    sendByteHandler(managedBuffer, 0, packetLength, isRtcp);
                                }
                                catch (ThreadAbortException)
                                {
                                    break;
                                }
                                catch (Exception e1)
                                {
                                    this.HandleSendPacketException(e1);
                                }//try
                            }//if
                        }//if
                    }//if
                }//while
            }
            catch (OperationCanceledException)
            { }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                var actualEx = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                ExceptionManager.Publish(new RtpPacketizerSendPacketException(this.clientIP, this.clientPort, actualEx));
            }
            finally
            {
                if (unmanagedBuf != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(unmanagedBuf);
                }

                // The thread owns the semaphore's disposal, so it happens only after the last Wait
                // has returned.
                if (this.rtpPacketQueueSemaphore != null)
                {
                    try { rtpPacketQueueSemaphore.Dispose(); }
                    catch { }
                    finally { this.rtpPacketQueueSemaphore = null; }
                }
            }//try
        }//SendPacket

        /// <summary>
        /// Publishes the first failure of each exception type and only counts further failures of
        /// the same type. For example, three IOExceptions in a row publish one and leave
        /// sendPacketExceptionTotal at 2.
        /// </summary>
        private void HandleSendPacketException(Exception exception)
        {
            if (this.lastSendPacketException == null
                    || exception.GetType() != this.lastSendPacketException.GetType())
            {
                //исключительную ситуацию предыдущего типа сбрасываем, считая сообщением, что с обработкой этого кадра видимо всё ок
                this.ResetSendPacketException();

                var actualEx = exception is AccessViolationException ? new FFmpegInternalException("AccessViolationException", exception.Message) : exception;
                ExceptionManager.Publish(new PreparedRtpPacketSubscriberProcessException(actualEx));
                this.lastSendPacketException = exception;
            }
            else
            {
                sendPacketExceptionTotal++;
            }//if
        }//HandleSendPacketException

        /// <summary>
        /// Logs a warning only when repeats were counted, then clears the run so the next failure
        /// is published again.
        /// </summary>
        private void ResetSendPacketException()
        {
            var lastEx = this.lastSendPacketException;
            if (lastEx != null && this.sendPacketExceptionTotal > 0)
            {
                log.Warn(
                    String.Format(Messages.Log_ErrorsSequenceFixed,
                        lastEx.Message, this.sendPacketExceptionTotal));
            }
            this.lastSendPacketException = null;
            this.sendPacketExceptionTotal = 0;
        }//ResetSendPacketException

        /// <summary>
        /// Stops work in a fixed order: it cancels and sets the flag, stops the sender thread, and
        /// only then frees the native memory the thread and the packetizer use.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void Dispose()
        {
            // A quick check without the lock; the lock below repeats it so that only one caller
            // proceeds.
            if ((Boolean)this.isDisposed)
            {
                return;
            }

            // Waits for a PacketizedFrame call that holds this lock, so native buffers are not
            // freed in the middle of a frame.
            lock (this.isDisposed)
            {
                if ((Boolean)this.isDisposed)
                {
                    return;
                }

                // Cancelling wakes the sender thread from its semaphore wait.
                if (disposeTokenSource != null)
                    disposeTokenSource.Cancel();

                this.isDisposed = true;
            }//lock

            this.ResetSendPacketException();

            if (sendRtpPacketThread != null)
            {
                try
                {
                    // The thread gets two seconds to end after cancellation before it is aborted.
                    if (!sendRtpPacketThread.Join(2000))
                        sendRtpPacketThread.Abort();
                }
                catch (ThreadAbortException)
                { }
                catch (Exception e1)
                {
                    ExceptionManager.Publish(new RtpPacketizerDisposeException(e1));
                }
                finally
                {
                    this.sendRtpPacketThread = null;
                }
            }//if

            if (this.avPacketPtr != IntPtr.Zero)
            {
                try
                {
                    Marshal.FreeCoTaskMem(this.avPacketPtr);
                }
                catch (Exception e1)
                {
                    ExceptionManager.Publish(new RtpPacketizerDisposeException(e1));
                }
                finally
                {
                    this.avPacketPtr = IntPtr.Zero;
                }
            }//if

            if (this.frameBufferPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.frameBufferPtr);
                this.frameBufferPtr = IntPtr.Zero;
                this.frameBufferMaxLength = 0;
            }//if

            // The failed-read and failed-write counters are still read after the queue is
            // disposed, so its totals are logged once per instance.
            if (this.rtpPacketQueue != null)
            {
                try
                {
                    this.rtpPacketQueue.Dispose();

                    if ((rtpPacketQueue.UnsuccessfulReadAttempt > 0)
                        || (rtpPacketQueue.UnsuccessfulWriteAttempt > 0))
                    {
                        RtpPacketizer.log.Warn(
                            String.Format(
                                Messages.Log_PreparedRTPPacketsQueueUnsuccessfulOperation,
                                clientIP, clientPort,
                                rtpPacketQueue.UnsuccessfulReadAttempt,
                                rtpPacketQueue.UnsuccessfulWriteAttempt));
                    }//if
                }
                catch (Exception e1)
                {
                    ExceptionManager.Publish(new RtpPacketizerDisposeException(e1));
                }
                finally
                {
                    this.rtpPacketQueue = null;
                }
            }//if

            if (this.rtpFormatContextPtr != IntPtr.Zero)
            {
                try
                {
                    // The trailer is written and stream 0 is freed before the context itself,
                    // because the stream pointer is read through the context copy.
                    av_write_trailer(this.rtpFormatContextPtr);
                    if (this.rtpFormatContext.streams[0] != IntPtr.Zero)
                    {
                        av_free(this.rtpFormatContext.streams[0]);
                    }
                    av_free(this.rtpFormatContextPtr);
                }
                catch (ThreadAbortException)
                { }
                catch (Exception ex)
                {
                    var actualEx = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                    ExceptionManager.Publish(new RtpPacketizerDisposeException(actualEx));
                }
                finally
                {
                    this.rtpFormatContextPtr = IntPtr.Zero;
                }
            }//if

            // Closes the URL that Init opened only to query the maximum packet size.
            if (this.urlContextPtr != IntPtr.Zero)
            {
                try
                {
                    url_close(this.urlContextPtr);
                }
                catch (Exception ex)
                {
                    var actualEx = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                    ExceptionManager.Publish(new RtpPacketizerDisposeException(actualEx));
                }
                finally
                {
                    this.urlContextPtr = IntPtr.Zero;
                }
            }//if
        }//Dispose
    }
}
