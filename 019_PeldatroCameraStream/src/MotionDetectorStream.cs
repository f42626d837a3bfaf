/*
 * Receives a continuous stream of motion-detector packets for one device through a TCP connection
 * to a reception service whose address comes from configuration. Start connects and launches a
 * background worker thread; the worker sends a request describing the device, then reads the
 * socket into a large buffer, splits it at marker bytes, and hands each packet to subscribers in
 * parallel. A timer watches the time of the last delivered packet and calls Stop when it is older
 * than the timeout. Stop and Dispose signal a shared event, then wait for the worker and abort it
 * after two seconds. State changes are reported through an event together with the last error and
 * a note.
 */
namespace Peldatro.CameraStream
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Peldatro.DeviceStreamReceptionInterface;
    using log4net;
    using Microsoft.ApplicationBlocks.ExceptionManagement;
    using System.Globalization;
    using VideoSource;
    using System.Text;
    using System.Timers;
    using System.Linq;


    /// <summary>
    /// Представляет собой поток детектора движений от устройства.
    /// </summary>
    public class MotionDetectorStream : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MotionDetectorStream));

        /// <summary>
        /// Таймаут ожидания получения потока детектора движений в миллисекундах.
        /// При превышении таймаута поток останавливается.
        /// </summary>
        protected int streamLostTimeout = 30000;

        /// <summary>
        /// Captured on the constructing thread and applied to the worker and timer threads so that
        /// formatted log and note text uses the same culture.
        /// </summary>
        private CultureInfo culture;

        private IPAddress serviceIpAddress;
        private int servicePort;
        private TcpClient streamService;
        private Thread thread;
        /// <summary>
        /// Last failure seen by the worker; it is passed along with every later state-change
        /// notification, not only the one that reports it.
        /// </summary>
        private Exception error;
        /// <summary>
        /// Set by the worker on failure or by the timer on timeout, and reported as the note of the
        /// final Stoped notification.
        /// </summary>
        private String workThreadStopNote = "";
        private byte[] mac;
        private ConString conString;
        private CamType camType = CamType.MJPEG;
        /// <summary>
        /// Получает заголовок устройства (IP(Port)).
        /// </summary>
        private String deviceTitle = "";

        /// <summary>
        /// Получает требуемое состояние потока от наблюдателя.
        /// </summary>
        private ManualResetEventSlim stopEvent = new ManualResetEventSlim(false);

        private readonly Object syncObject = new Object();

        /// <summary>
        /// Written only through OnStreamStateChanged, which may run on the caller's thread, the
        /// worker or the timer thread.
        /// </summary>
        private DeviceStreamState state = DeviceStreamState.Stoped;
        /// <summary>
        /// Получает текущее состояние потока.
        /// </summary>
        public DeviceStreamState State
        {
            get { return this.state; }
        }

        public event DeviceStream.DeviceStreamStateChangedHandler StreamStateChanged;

        private MotionDetectorPacketReceivedHandler packetReceived;

        /// <summary>
        /// Both accessors lock on the instance; add removes the handler first, so subscribing the
        /// same handler twice still delivers each packet to it once.
        /// </summary>
        public event MotionDetectorPacketReceivedHandler PacketReceived
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.packetReceived -= value;
                this.packetReceived += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.packetReceived -= value;
            }
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MotionDetectorStream"/>.
        /// </summary>
        public MotionDetectorStream()
        {
            // Only the culture is set here, so an instance built with this constructor has no
            // connection string or service address and cannot start.
            this.culture = Thread.CurrentThread.CurrentCulture;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MotionDetectorStream"/> с заданной строкой подключения к устройству.
        /// </summary>
        /// <param name="conString">Строка подключения к устройству.</param>
        public MotionDetectorStream(ConString conString, CamType camType, byte[] deviceMac) : this()
        {
            this.conString = conString;
            this.camType = camType;
            // A missing MAC becomes six zero bytes, so the request and log text always have a
            // value.
            this.mac = deviceMac ?? new byte[6];
            this.deviceTitle = this.conString.ip + " (" + this.conString.port + ")";
            // Interval equals the loss timeout, so with the 30000 ms default the timer checks
            // every 30 seconds; the timer itself is only started by the worker.
            this.pingTimer.Interval = this.streamLostTimeout;
            this.pingTimer.Elapsed += this.pingTimer_Elapsed;
            try
            {
                // Reads the service host and port now so that a configuration error fails
                // construction instead of the first Start; a thread abort here is swallowed and
                // leaves the instance without a service address.
                this.GetConfiguration();
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (Exception exc) { throw new MotionDetectorStreamCreatingException(conString, exc); }
        }

        /// <summary>
        /// Сигнализирует об изменении состояния потока детектора движений.
        /// </summary>
        /// <param name="state">Новое состояние потока детектора движений.</param>
        /// <param name="note">Примечание о переходе в новое состояние, может быть пустым.</param>
        protected void OnStreamStateChanged(DeviceStreamState state, String note)
        {
            // State is assigned before handlers run, so a handler reading State already sees the
            // new value.
            this.state = state;
            if (this.StreamStateChanged != null)
            {
                this.StreamStateChanged(this, new OnStreamStateChangedEventArgs(state, note, error));
            }
        }

        /// <summary>
        /// Получает текущую конфигурацию сервиса получения детектора движений.
        /// </summary>
        private void GetConfiguration()
        {
            // IPAddress.Parse throws on a malformed host value, which the constructor reports as a
            // creation error.
            DeviceStreamReceptionConfiguration conf = DeviceStreamReceptionConfiguration.GetDeviceStreamReceptionConfiguration();
            this.serviceIpAddress = IPAddress.Parse(conf.HostIP);
            this.servicePort = conf.Tcpport;
        }

        /// <summary>
        /// Запускает получение детектора движений.
        /// </summary>
        public void Start()
        {
            try
            {
                // Starting is reported before the connection is attempted, and a failure below
                // throws without any Stoped notification.
                this.OnStreamStateChanged(DeviceStreamState.Starting, "");
                if (this.streamService != null)
                {
                    // Any previous client is closed and replaced, and errors while closing it are
                    // ignored.
                    try { if (this.streamService.Connected) { this.streamService.Close(); } }
                    catch { ; }
                }
                this.streamService = new TcpClient();
                this.streamService.Connect(this.serviceIpAddress, this.servicePort);
                lock (this.syncObject)
                {
                    // A new worker is created only if none is running; if one is still alive, it
                    // is left running and the new connection is simply kept in the field.
                    if ((this.thread == null) || (!this.thread.IsAlive))
                    {
                        this.thread = new Thread(this.WorkerThread);
                        this.thread.Name = "получение потока детектора движений от " + this.deviceTitle;
                        this.thread.IsBackground = true;
                        this.thread.CurrentCulture = thread.CurrentUICulture = this.culture;
                        // The stop signal must be cleared before the worker starts, or its loop
                        // would exit on its first check.
                        this.stopEvent.Reset();
                        this.thread.Start();
                    }
                }
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (SocketException sExc)
            {
                // A refused connection means the reception service is not listening, and it is
                // reported with the service address; any other socket error is reported against
                // the device connection string.
                if (sExc.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    throw new RequestedServiceRefuseException("DeviceStreamReceptionService", this.serviceIpAddress, this.servicePort, sExc);
                }
                throw new DeviceStreamConnectionException(this.conString, sExc);
            }
            catch (Exception exc) { throw new DeviceStreamConnectionException(this.conString, exc); }
        }

        /// <summary>
        /// Останавливает получение детектора движений.
        /// </summary>
        public void Stop()
        {
            if (this.stopEvent != null)
            {
                this.stopEvent.Set();
            }
            lock (this.syncObject)
            {
                // Waits up to two seconds for the worker to see the signal and exit, then aborts
                // it. When called from the timer, this wait runs on the timer thread.
                if ((this.thread != null) && (this.thread.ThreadState != ThreadState.Unstarted))
                {
                    if (!this.thread.Join(2000)) { this.thread.Abort(); }
                }
                this.thread = null;
            }
        }

        /// <summary>
        /// Время последнего получения пакета детектора движений.
        /// </summary>
        protected DateTime lastSuccessReadTime = DateTime.MinValue;

        /// <summary>
        /// Получает и обновляет из потока детектора движения.
        /// </summary>
        private void WorkerThread()
        {
            try
            {
                NetworkStream socketStream = null;
                // 524288 bytes is 512 KiB of working buffer, filled up to 4096 bytes per read;
                // unconsumed bytes lie between readingOffset and writingOffset.
                int bufferLength = 524288;
                int bufferRefillSize = 4096;
                int readingOffset = 0;
                int writingOffset = 0;
                int readBytes = 0;
                int markerOffset = 0;
                int exceptionOffset = 0;
                int md1Length, md2Length;
                byte[] textMarker = MotionDetectorPacket.markerBytes;
                // A block carrying this ASCII marker holds a serialized exception from the service
                // instead of a packet.
                byte[] exceptionMarker = Encoding.ASCII.GetBytes("EXCEPTION_CONTAINER");
                try
                {
                    // The request describing the device is written once, right after connecting,
                    // before any packet is read.
                    byte[] buffer = this.GetRequestContent();
                    if (buffer == null)
                    {
                        throw new GetRequestContentException(this.conString);
                    }
                    socketStream = this.streamService.GetStream();
                    // A read waiting longer than 60 seconds throws IOException and ends the
                    // worker.
                    socketStream.ReadTimeout = 60000;
                    socketStream.WriteTimeout = 60000;
                    socketStream.Write(buffer, 0, buffer.Length);
                    if (log.IsInfoEnabled) { log.Info(String.Format(Messages.Log_MDStreamRequested, this.GetDeviceString())); }
                    md1Length = MotionDetectorPacket.markerBytes.Length;
                    md2Length = MotionDetectorPacket.markerBytes.Length;
                    // The loss timer starts only once the request has been sent.
                    this.pingTimer.Start();
                    buffer = new byte[bufferLength];
                    while (!this.stopEvent.Wait(0))
                    {
                        // Compaction runs when another full read would not fit, that is when
                        // writingOffset exceeds 520191; the unconsumed tail moves to the front and
                        // both offsets shift by readingOffset, so a partial packet survives.
                        if (writingOffset + bufferRefillSize + 1 > bufferLength)
                        {
                            Buffer.BlockCopy(buffer, readingOffset, buffer, 0, writingOffset - readingOffset + 1);
                            writingOffset -= readingOffset;
                            readingOffset = 0;
                        }
                        // Blocks until data arrives, the timeout passes, or the socket is closed
                        // by Dispose.
                        readBytes = socketStream.Read(buffer, writingOffset, bufferRefillSize);
                        // Zero bytes means the peer closed its side; the loop keeps polling every
                        // 250 ms until stop is signalled or the timer stops it.
                        if (readBytes == 0)
                        {
                            if (this.stopEvent.Wait(0)) { break; }
                            Thread.Sleep(250);
                        }
                        else
                        {
                            writingOffset += readBytes;
                            // Both searches cover only the unconsumed region, and their results
                            // are used as absolute buffer indexes, with -1 meaning not found.
                            markerOffset = ToolsClass.Find(buffer, textMarker, readingOffset, writingOffset - readingOffset);
                            exceptionOffset = ToolsClass.Find(buffer, exceptionMarker, readingOffset, writingOffset - readingOffset);
                            // A packet is known to be complete only when the next marker arrives,
                            // so the newest packet stays in the buffer until more data follows it.
                            while ((!this.stopEvent.Wait(0)) && ((markerOffset > -1) || (exceptionOffset > -1)))
                            {
                                // When an exception block and a packet marker are both present,
                                // the deserialized service exception is thrown, ending the worker
                                // through the general handler below.
                                if ((exceptionOffset > -1) && ((markerOffset - readingOffset) > -1))
                                {
                                    throw new ExceptionContainer(buffer, exceptionOffset, markerOffset - readingOffset).Exception;
                                }
                                else if (markerOffset == readingOffset)
                                {
                                    // A marker at the reading position starts the stream or
                                    // follows an empty gap, so it is skipped. With the 21-byte
                                    // marker at offset 0, readingOffset becomes 21.
                                    readingOffset += md1Length;
                                }
                                else if (((markerOffset - readingOffset) > 0))
                                {
                                    // The first delivered packet moves the state to Started, and
                                    // only once.
                                    if (this.state != DeviceStreamState.Started)
                                    {
                                        this.OnStreamStateChanged(DeviceStreamState.Started, "");
                                    }
                                    // Continuing the example, with the next marker at 121, bytes
                                    // 21..120 (length 100) become one packet and readingOffset
                                    // jumps to 142. A packet that fails to deserialize throws and
                                    // stops the worker.
                                    this.OnPacketReceived(new MotionDetectorPacket(buffer, readingOffset, markerOffset - readingOffset));
                                    readingOffset = markerOffset + md2Length;
                                }
                                else
                                {
                                    // Only an exception marker, with no packet marker yet, is
                                    // waiting for more data before it can be handled.
                                    break;
                                }
                                markerOffset = ToolsClass.Find(buffer, textMarker, readingOffset, writingOffset - readingOffset);
                                exceptionOffset = ToolsClass.Find(buffer, exceptionMarker, readingOffset, writingOffset - readingOffset);
                            }
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (System.IO.IOException exc)
                {
                    // An I/O failure after stop was signalled, such as the socket closed by
                    // Dispose, is recorded but neither published nor used as the note.
                    this.error = new MotionDetectorStreamReceivingException(this.conString, exc);
                    if (!this.stopEvent.Wait(0))
                    {
                        this.workThreadStopNote = exc.Message;
                        try { throw this.error; } catch (Exception exce) { ExceptionManager.Publish(exce); }
                    }
                }
                catch (Exception exc)
                {
                    // Any other failure, including service exceptions and deserialization errors,
                    // is always recorded, used as the note and published.
                    this.error = exc;
                    this.workThreadStopNote = exc.Message;
                    try { throw new MotionDetectorStreamReceivingException(this.conString, exc); }
                    catch (Exception exce) { ExceptionManager.Publish(exce); }
                }
            }
            finally
            {
                // Every exit of the worker, normal or not, reports Stoped and stops the loss
                // timer, so the timer cannot stop a later run from an old one.
                this.OnStreamStateChanged(DeviceStreamState.Stoped, this.workThreadStopNote);
                if(this.pingTimer != null) { this.pingTimer.Stop(); }
            }
        }

        protected System.Timers.Timer pingTimer = new System.Timers.Timer();

        /// <summary>
        /// Runs on a thread-pool thread, so the culture is set each time before formatting
        /// messages.
        /// </summary>
        private void pingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = this.culture;
                TimeSpan ts = TimeSpan.FromMilliseconds(this.streamLostTimeout);
                // Example: with the 30000 ms timeout, a tick 31 seconds after the last delivered
                // packet stops the stream, while a tick 29 seconds after does nothing.
                if (this.pingTimer != null && e.SignalTime - this.lastSuccessReadTime > ts)
                {
                    this.pingTimer.Stop();
                    log.Warn(string.Format(Messages.Log_MDSourceConnectionControl, this.GetDeviceString(), e.SignalTime, this.lastSuccessReadTime, (e.SignalTime - this.lastSuccessReadTime).ToString("c"), ts.ToString("c")));
                    // The note gives the timeout in seconds, 30000 / 1000.0 = 30, and the worker
                    // reports it when it exits.
                    this.workThreadStopNote = string.Format(Messages.MDStreamLostTimeoutExceed, (this.streamLostTimeout / 1000.0).ToString());
                    this.Stop();
                }
            }
            catch (Exception exc) { ExceptionManager.Publish(exc); }
        }
        /// <summary>
        /// Получает массив байт запроса на получения детектора движений.
        /// </summary>
        /// <returns>Если необходимая информация для создания запроса отсутствует, то null, в противном случае массив байт запроса.</returns>
        private Byte[] GetRequestContent()
        {
            // The request always asks for the motion-detection stream type with alarm control and
            // audio turned off; the device fields come directly from the connection string.
            DeviceStreamRequest request = new DeviceStreamRequest()
            {
                Device_IP = this.conString.ip,
                Device_Channel = (short)this.conString.channel,
                Login = this.conString.login,
                Password = this.conString.password,
                CamType = this.camType,
                IsAlarmControlEnabled = false,
                IsAudioOn = false,
                Device_Port = this.conString.port,
                mac = this.mac,
                StreamType = DeviceStreamType.MotionDetectionStream
            };
            return request.ToByteArray();
        }

        /// <summary>
        /// Получает строковое отображение устройства для записи журналов.
        /// </summary>
        /// <returns>Строковое отображени устройства.</returns>
        private String GetDeviceString()
        {
            // The format is ip:port(channel)[mac], with "---" used for a missing connection string
            // or MAC.
            String retValue = "---";
            if (this.conString != null)
            {
                retValue = String.Format("{0}:{1}({2})[{3}]", this.conString.ip, this.conString.port, this.conString.channel, this.mac != null ? ToolsClass.MacAddressToString(this.mac, ":") : "---");
            }
            return retValue;
        }

        /// <summary>
        /// Освобождает ресурсы занятые потоком данных.
        /// Используется при окончательной остановке потока данных для освобождения ресурсов.
        /// </summary>
        public void Dispose()
        {
            // The stop event is signalled before the client is closed, so the IOException raised
            // in the blocked read is treated as an expected stop and not published.
            if (this.stopEvent != null) { this.stopEvent.Set(); }
            if (this.streamService != null)
            {
                try { this.streamService.Close(); }
                finally { this.streamService = null; }
            }
            lock (this.syncObject)
            {
                if ((this.thread != null) && (this.thread.ThreadState != ThreadState.Unstarted))
                {
                    if (!this.thread.Join(2000)) { this.thread.Abort(); }
                }
                this.thread = null;
            }
            // The timer and event are disposed and set to null last, after the worker has exited;
            // the null checks elsewhere rely on this.
            if (this.pingTimer != null) { this.pingTimer.Dispose(); this.pingTimer = null; }
            if (this.stopEvent != null) { this.stopEvent.Dispose(); this.stopEvent = null; }
        }

        /// <summary>
        /// Получить или задать МАС-адрес устройства.
        /// </summary>
        public byte[] MAC
        {
            get { return this.mac; }
            set { this.mac = value; }
        }

        /// <summary>
        /// Получить строку подключения к устройству.
        /// </summary>
        public ConString ConString
        {
            get { return this.conString; }
        }

        #region disconnection
        /// <summary>
        /// Delivery happens only when there are subscribers; without them packets are dropped and
        /// the last-read time is not updated, so the timer stops the stream after the timeout.
        /// </summary>
        private void OnPacketReceived(MotionDetectorPacket packet)
        {
            if (this.packetReceived != null)
            {
                this.lastSuccessReadTime = DateTime.Now;
                Boolean isPacketSent = false;

                // Subscribers run in parallel through PLINQ and are invoked by reflection, so
                // their order is not fixed, and this call returns only after all of them have
                // finished.
                this.packetReceived.GetInvocationList().AsParallel().ForAll(subscriber =>
                 {
                     try
                     {
                         subscriber.Method.Invoke(subscriber.Target, new object[] { this, packet });
                         // Set by any subscriber that completes; several threads may write it, but
                         // they only ever write true.
                         isPacketSent = true;
                     }
                     catch (System.Threading.ThreadAbortException) { }
                     catch (Exception exc)
                     {
                         // A failing subscriber is published with the device connection string and
                         // does not prevent delivery to the others.
                         ExceptionManager.Publish(new MDPacketProcessingException(conString, exc));
                     }
                 });
                if ((isPacketSent) && (log.IsDebugEnabled))
                {
                    log.Debug(String.Format(Messages.Log_MDPacketSent, packet.PacketNumber, packet.ZoneNumber, packet.Level, this.GetDeviceString()));
                }
            }
        }
        #endregion
    }
}
