/*
 * Searches the local network for cameras by multicasting a fixed text request from each suitable
 * IPv4 Ethernet interface and decoding each binary reply into a DeviceInfo. SyncFind picks one
 * address per multicast-capable Ethernet adapter. It queues SearchOnHost on the thread pool for
 * each interface, giving every one a SearchContext with the same start time, and blocks until
 * every interface signals its event. Each reply passes through OnDeviceFinded, which drops
 * duplicate MAC addresses under a lock on deviceList and raises CameraAdded for new devices, and
 * endFindEvent is raised when SyncFind ends. AsyncFind runs the same search on a pool thread and
 * needs a CameraAdded subscriber, while DeviceInfo lays the reply bytes over sequential structs
 * through Marshal.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Collections.Concurrent;
using log4net;
using System.Runtime.InteropServices;
using VideoSource;
using Peldatro.Camera;
using Peldatro.Net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Globalization;
using System.Linq;
using Peldatro.ApplicationEnviroment;

namespace Peldatro.BSSeries
{
   	#region class DeviceFinder

	/// <summary>
    /// Класс описывает архитектуру и обработку поиска устройств в сети интранет.
    /// </summary>
    public class DeviceFinder
    {
        #region Fields

        /// <summary>
        /// Log.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(DeviceFinder));

        /// <summary>
        /// IP-адреса нужных интерфейсов для поиска
        /// </summary>
        private IPAddress[] hostAddress = null;

        /// <summary>
        /// Поисковый контекст
        /// </summary>
        private class SearchContext
        {
            /// <summary>
            /// Local IPv4 address of the interface; the socket binds to it and joins the multicast
            /// group on it.
            /// </summary>
            public IPAddress host;
            /// <summary>
            /// Start time of the whole SyncFind call, shared by every interface, so elapsed time is
            /// measured from the common start rather than from when this pool thread began.
            /// </summary>
            public DateTime begOperationTime;
            /// <summary>
            /// Filled by an unchecked cast of the UInt32 argument; zero, or a value above
            /// int.MaxValue that wraps to negative, takes the no-deadline path in SearchOnHost.
            /// </summary>
            public int timeout; // total search timeout in milliseconds
            /// <summary>
            /// One byte array is shared by all interface threads, which only read it.
            /// </summary>
            public byte[] requestContent;
            /// <summary>
            /// Set in SearchOnHost's finally block; SyncFind blocks in WaitAll until every
            /// interface's event is set and then disposes them.
            /// </summary>
            public ManualResetEvent endSearchEvent;
        }

        /// <summary>
        /// Делегат обработки добавления найденного устройства
        /// </summary>
        public delegate void CameraAddedEventHandler(DeviceInfo deviceInfo);
        
        /// <summary>
        /// Событие добавления найденного устройства
        /// </summary>
        public event CameraAddedEventHandler CameraAdded;
        
        /// <summary>
        /// Событие на зевершение процесса поиска 
        /// </summary>
        public event Action endFindEvent;

        /// <summary>
        /// Список фатальных ошибок устройств, найденных в сети.
        /// </summary>
        private ConcurrentDictionary<string, Type> fatalNetworkErrorTotal = new ConcurrentDictionary<string, Type>();
        
        /// <summary>
        /// Список устройств, найденных в сети.
        /// </summary>
        private List<DeviceInfo> deviceList = new List<DeviceInfo>();

        #endregion

        #region Properties

        /// <summary>
        /// IP-адреса нужных интерфейсов для поиска
        /// </summary>
        public IPAddress[] HostAddress
        {
            get 
            {
                if (this.hostAddress == null)
                {
                    // With no explicit list, every read resolves the local host name again and
                    // returns all its addresses, which may include IPv6 ones; SyncFind filters
                    // them.
                    return Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                }
                else
                {
                    return this.hostAddress;
                }
            }
            // A non-null list also makes OnDeviceFinded drop replies whose address is not valid
            // for these interfaces; setting null goes back to DNS resolution and turns that filter
            // off.
            set
            {
                this.hostAddress = value;
            }
        }
        #endregion

        #region  VideoBuilder Members
        #region Find

        /// <summary>
        /// Выполняет процедуру асинхронного поиска устройств в сети интранет. 
        /// </summary>
        /// <param name="oneSearchTimeOut">Таймаут на поиск на одном сетевом интерфейсе в миллисекундах.</param>
        /// <param name="endFindEvent">Событие на завершение процесса поиска.</param>
        public void AsyncFind(UInt32 oneSearchTimeOut, Action endFindEvent)
        {
            // The handler goes into the same field that SyncFind raises in its finally block, so
            // it fires when the search ends, including after an error or an empty interface list.
            if (endFindEvent == null)
                throw new ArgumentNullException("endFindEvent");

            this.endFindEvent = endFindEvent;
            
            // Without a CameraAdded subscriber no search is queued and endFindEvent is not raised
            // by this call, since found devices are reported only through that event.
            if (CameraAdded == null)
                return;
            // The boxed UInt32 goes to the object overload below, which unboxes it as exactly
            // UInt32.
            ThreadPool.QueueUserWorkItem(AsyncFind, oneSearchTimeOut);            
        }

        /// <summary>
        /// Выполняет процедуру асинхронного поиска устройств в сети интранет. Сохраняет раннее найденные устройства во внутреннней коллекции.
        /// </summary>
        /// <param name="objectSearchTimeOut">Таймаут на поиск на одном сетевом интерфейсе в миллисекундах.</param>
        public void AsyncFind(object objectSearchTimeOut)
        {
            // Pool threads do not carry the application culture, so it is applied before any
            // localized text is produced; a failure is published and the search still runs.
            var appCulture = default(CultureInfo);
            try
            {
                appCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = appCulture;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new CultureChangeException(appCulture != null ? appCulture.ToString() : "---", ex));
            } 		
            
            // Direct unboxing: the argument must be a boxed UInt32, otherwise the cast throws
            // before the search starts.
            UInt32 oneSearchTimeOut = (UInt32)objectSearchTimeOut;
                	
            // Errors, including DeviceSearchException from SyncFind, are published rather than
            // thrown, because nothing on the pool thread would catch them; the returned list is
            // discarded since results arrive through CameraAdded.
            try
            {
                // OnDeviceFinded raises CameraAdded for each device as it is found.
                SyncFind(oneSearchTimeOut);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Выполняет процедуру синхронного поиска устройств в сети интранет.
        /// </summary>
        /// <param name="oneSearchTimeOut">Таймаут на поиск на одном сетевом интерфейсе в миллисекундах.</param>
        /// <exception cref="DeviceSearchException"></exception>
        public List<DeviceInfo> SyncFind(UInt32 oneSearchTimeOut)
        {
            // Each call starts from an empty list, so deduplication in OnDeviceFinded works within
            // one search only; the lock matches the one taken by the reporting threads.
            lock (deviceList)
            {
                deviceList.Clear();
            }
            
            // Taken once and handed to every SearchContext, so all interfaces share one deadline.
            DateTime beginOperationTime = DateTime.Now;

            // Early returns inside this try still pass through finally, so endFindEvent fires even
            // when no interface qualifies.
            try
            {
                //Если не удалось определить список IP-адресов хоста, поиск не выполняется
                if (this.HostAddress.Length == 0)
                    return deviceList;

                //Определяем список интерфейсов, которые входят в связи с именем хоста
                var interfData = new Dictionary<NetworkInterface, IPAddress>();
                // HostAddress is read again here; without an explicit list this resolves DNS a
                // second time.
                foreach (var hostAddr in this.HostAddress)
                {
                    // Only IPv4 addresses qualify, since the multicast group is IPv4.
                    if (hostAddr.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    
                    var adapter = NetUtils.GetNetworkIntreface(hostAddr);
                    
                    // Addresses that cannot be matched to an adapter, and adapters without
                    // multicast support, are skipped.
                    if (adapter == null || !adapter.SupportsMulticast)
                        continue;

                    // Only wired Ethernet adapter types are searched; wireless, loopback and
                    // tunnel types fall through.
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                       adapter.NetworkInterfaceType == NetworkInterfaceType.FastEthernetT ||
                       adapter.NetworkInterfaceType == NetworkInterfaceType.FastEthernetFx ||
                       adapter.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)
                    {
                        // One address per adapter: if an adapter has two IPv4 addresses, only the
                        // first in HostAddress order is used, so each adapter gets a single socket
                        // and request.
                        if (!interfData.Keys.Any(ad => ad.Id == adapter.Id))
                            interfData.Add(adapter, hostAddr);
                    }
                }

                if (interfData.Count <= 0)
                    return deviceList;
                
                //Ожидаем окончания поиска на всех интерфейсах
                var searchEvents = new ManualResetEvent[interfData.Count];
                // Starts at -1 because it is pre-incremented before each use, giving indices 0 to
                // Count-1.
                int eventIndex = -1;

                // Encoded once; SearchOnHost compares replies against the same text to skip the
                // request itself.
                var requestContent = Encoding.Default.GetBytes(Constants.multiSearchSendText);
                foreach (var iface in interfData.Keys)
                {
                    
                    // Each event starts unsignalled and is set only by the SearchOnHost run that
                    // receives it.
                    searchEvents[++eventIndex] = new ManualResetEvent(false);

                    var cntx = new SearchContext
                        {
                            host = interfData[iface], 
                            begOperationTime = beginOperationTime, 
                            timeout = (int)oneSearchTimeOut, 
                            requestContent = requestContent,
                            endSearchEvent = searchEvents[eventIndex]
                        };
                    // Each interface runs on its own pool thread, so OnDeviceFinded can be entered
                    // concurrently.
                    ThreadPool.QueueUserWorkItem(SearchOnHost, cntx);
                }
                // No timeout here: the wait ends only when every SearchOnHost has set its event.
                WaitHandle.WaitAll(searchEvents);
                
                // By now every thread has called Set, its last use of the event, so disposing is
                // done after WaitAll.
                for (int i = 0; i < searchEvents.Length; i++)
                    searchEvents[i].Dispose();
                
                searchEvents = null;
            }
            catch (DeviceSearchException)
            {
                // Already the declared type, so it is rethrown as is instead of being wrapped
                // again below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as DNS or interface lookup, is wrapped so callers see
                // one exception type.
                throw new DeviceSearchException(ex);
            }
            finally
            {
                // Raised on success, early return and failure alike; its own exceptions are
                // swallowed so they cannot replace the result or the original exception.
                if (endFindEvent != null)
                    try { endFindEvent(); }
                    catch { }
            }

            // The same list instance that OnDeviceFinded fills, complete here because all
            // interface threads have finished.
            return deviceList;
        }

        #endregion

        #region FindHelper

        /// <summary>
        /// Runs one interface's search on a pool thread: binds a UDP socket to the interface
        /// address on the receive port, joins the multicast group there, sends the request and
        /// polls for replies until the shared deadline passes, then records success or a per-host
        /// error type. Its finally block sets endSearchEvent, which SyncFind is waiting on.
        /// </summary>
        private void SearchOnHost(object oSearchContext)
        {
        	// Same culture setup as the async entry point, since this is another pool thread.
        	var appCulture = default(CultureInfo);
            try
            {
                appCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = appCulture;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new CultureChangeException(appCulture != null ? appCulture.ToString() : "---", ex));
            } 
            
            SearchContext p = oSearchContext as SearchContext;

            if (p != null)
            {
                try
                {

                    if (log.IsDebugEnabled)
                        log.Debug(string.Format(Messages.Log_BeginSearchOnAddress, p.host));

                    // Replies are awaited on the receive port, which differs from the port the
                    // request is sent to.
                    IPAddress multicastIPAddress = IPAddress.Parse(Constants.multiSearchAddress);
                    var multicastEndpoint = new IPEndPoint(multicastIPAddress, Constants.multiSearchSendPort);
                    UdpClient udpReceiveClient;

                    
                    //Переотправка на порт занятый другим процессом
                    while (true)
                    {
                        try
                        {
                            // A fresh client on each attempt; the using block closes the socket
                            // even when Bind or a receive throws, releasing the port before a
                            // retry.
                            using (udpReceiveClient = new UdpClient())
                            {

                                // Must be set before Bind to take effect; it lets the
                                // per-interface sockets and other processes share the receive
                                // port.
                                udpReceiveClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                                // Binding to the interface address rather than to Any ties the
                                // socket and its group membership to this one interface.
                                udpReceiveClient.Client.Bind(new IPEndPoint(p.host, Constants.multiSearchReceivePort));

                                //Важно: добавлять multicast-группу для конкретного интерфейса.
                                //Если присоединить UdpClient к multicast-группе не привязавшись к конкретному IPAddress,
                                //то данный IPAddress вообще не будет входить в multicast-группу.

                                //Начиная с Win7 метод присоединения к multicast-группе был изменен.
                                //И при попытке написать udpReceiveClient.JoinMulticastGroup(multicastIPAddress, p.host);
                                //Вылетает исключение.
                                if (System.Environment.OSVersion.Version.Major < 6) //Windows Vista or less
                                    udpReceiveClient.JoinMulticastGroup(multicastIPAddress);
                                else
                                    udpReceiveClient.JoinMulticastGroup(multicastIPAddress, p.host);


                                //ВАЖНО: устанавливать таймаут на прием ДО посылки поискового запроса!

                                int receiveTimeOut = 0;
                                // Remaining budget from the shared start: with timeout 3000 and
                                // 500 ms already spent, the socket timeout becomes 2500 ms.
                                if (p.timeout > 0)
                                    receiveTimeOut = (int)(p.timeout - (DateTime.Now - p.begOperationTime).TotalMilliseconds);

                                // Zero or negative means no deadline was given or it has already
                                // passed; Constants.receiveTimeOut is used so the socket is not
                                // left at 0, which means an infinite wait.
                                if (receiveTimeOut <= 0)
                                    receiveTimeOut = Constants.receiveTimeOut;

                                udpReceiveClient.Client.ReceiveTimeout = receiveTimeOut;

                                //Посылаем запрос
                                udpReceiveClient.Send(p.requestContent, p.requestContent.Length, multicastEndpoint);

                                //отправили сообщение - ждем ответа от сервера о рассылке личной информации
                                IPEndPoint receiveEndpoint = null;

                                // Polls Available instead of blocking in Receive, so the deadline
                                // is checked between datagrams and Receive is called only when
                                // data is waiting.
                                while (true)
                                {
                                    // Without a deadline the loop only drains replies already
                                    // queued and exits the first time none is pending.
                                    if (p.timeout <= 0 && udpReceiveClient.Available == 0 )
                                        break;

                                    if (p.timeout > 0)
                                    {
                                        // Measured from the shared start, so interfaces that
                                        // started later get less time, not more than the total.
                                        double totalTimeOut = (DateTime.Now - p.begOperationTime).TotalMilliseconds;
                                        if (totalTimeOut > p.timeout)
                                            break;
                                    }

                                    if (udpReceiveClient.Available > 0)
                                    {
                                        // receiveEndpoint is filled with the sender's address,
                                        // which becomes the device's IPAddress.
                                        var buffer = udpReceiveClient.Receive(ref receiveEndpoint);
                                        // The request itself can arrive here because the socket
                                        // belongs to the group it sent to; datagrams whose text
                                        // equals the request are skipped, and all others are
                                        // parsed as device replies.
                                        if (buffer != null)
                                            if (buffer != null && Encoding.Default.GetString(buffer, 0, buffer.Length) != Constants.multiSearchSendText)
                                                OnDeviceFinded(new DeviceInfo(receiveEndpoint.Address.ToString(), buffer));
                                    }
                                    else
                                        System.Threading.Thread.Sleep(1);
                                }

                                // Leaves the group before the using block closes the socket.
                                udpReceiveClient.DropMulticastGroup(multicastIPAddress);
                            }

                            // Success clears the recorded error type for this host, so a later
                            // failure of the same type is published again.
                            this.fatalNetworkErrorTotal[p.host.ToString()] = null;

                            // Leaves the retry loop after one complete search.
                            break;
                        }
                        catch (SocketException ex)
                        {
                            // Only error 10048, address already in use, is retried, and only while
                            // a positive deadline has time left; the loop then rebinds at once.
                            // With timeout 3000, a busy port is retried until 3000 ms have passed,
                            // then the exception reaches the outer handler.
                            if (ex.ErrorCode != 10048 || p.timeout <= 0 || (DateTime.Now - p.begOperationTime).TotalMilliseconds > p.timeout)
                                throw;
                        }
                    }
                }
                catch (ThreadAbortException) {}
                catch (Exception ex)
                {
                    var fatalError = ex.GetType();
                    var hostKey = p.host.ToString();

                    // Publishes only when the error type for this host changes: two searches in a
                    // row failing with SocketException on the same address publish once, while a
                    // success in between resets the entry to null.
                    if (!this.fatalNetworkErrorTotal.ContainsKey(hostKey) || this.fatalNetworkErrorTotal[hostKey] != fatalError)
                    {
                        this.fatalNetworkErrorTotal[hostKey] = fatalError;

                        ExceptionManager.Publish(new DevicesSeriesOnNetworkInterfacesFindException(CamType.BS, p.host.ToString(), ex));
                    }
                }
                finally
                {
                    // Releases WaitAll for this interface whether the search succeeded or failed.
                    p.endSearchEvent.Set();
                    if (log.IsDebugEnabled)
                        log.Debug(string.Format(Messages.Log_EndSearchOnAddress, p.host));
                }
            }
            else
            {
                p.endSearchEvent.Set();
            }
        }

        #endregion

        #region OnDeviceFinded

        /// <summary>
        /// Called from several interface threads at once; filters replies by interface using the
        /// field, so only an explicitly set list filters, deduplicates by MAC address and raises
        /// CameraAdded once per new device.
        /// </summary>
        private void OnDeviceFinded(DeviceInfo deviceInfo)
        {
            //Если устройство нашлось на интерфейсе не входящем в переданный список устройств не обрабатываем

            if (hostAddress != null && hostAddress.Length > 0 && !NetUtils.IsValidInterfaceIP(deviceInfo.IPAddress, hostAddress))
                return;
             
            // Set under the lock and read after it, so the event is raised outside the lock, where
            // a slow handler cannot block the other interface threads.
            string deviceCameAlready = "No";
            lock (deviceList)
            {
                // Check and add happen in one locked section, so a device answering on two
                // interfaces is added and reported once.
                deviceCameAlready = deviceList.Any(info => info.MACAddress == deviceInfo.MACAddress) ? "Yes" : "No";

                if (deviceCameAlready == "No")
                {
                    deviceList.Add(deviceInfo);
                }
            } 

            // Handler exceptions are swallowed so one failing subscriber does not end this
            // interface's receive loop.
            if (deviceCameAlready == "No" && CameraAdded != null)
            {
                try
                {
                    CameraAdded(deviceInfo);
                }
                catch  {}
            }
        }

        #endregion

        #endregion
    }

	#endregion

    #region class DeviceInfo

    /// <summary>
    /// Класс описывает архитектуру и методы для обработки данных от устройства.
    /// </summary>
    public class DeviceInfo
    {
        #region Properties

        #region MACAddress

        /// <summary>
        /// MAC-адрес устройства.
        /// </summary>
        public string MACAddress { get; private set; }

        #endregion //MACAddress

        #region IPAddress

        /// <summary>
        /// IP-адрес устройства.
        /// </summary>
        public string IPAddress { get; private set; }

        #endregion //IPAddress

        #region Port

        /// <summary>
        /// Сетевой порт устройства.
        /// </summary>
        public int Port { get; private set; }

        #endregion //Port

        #region DNSAddress

        /// <summary>
        /// DNS сервера.
        /// </summary>
        public string DNSAddress { get; private set; }

        #endregion //DNSAddress

        #region Gateway

        /// <summary>
        /// Шлюз.
        /// </summary>
        public string Gateway { get; private set; }

        #endregion //Gateway

        #region Netmask

        /// <summary>
        /// Маска устройства.
        /// </summary>
        public string Netmask { get; private set; }

        #endregion //Netmask

        #region ModelName

        /// <summary>
        /// Имя модели устройства.
        /// </summary>
        public string ModelName { get; private set; }

        #endregion //ModelName

        #region DeviceName

        /// <summary>
        /// Имя устройства.
        /// </summary>
        public string DeviceName { get; private set; }

        #endregion //DeviceName

        #region ChannelCount

        /// <summary>
        /// Кол-во каналов устройства. 
        /// </summary>
        /// <remarks>
        ///Для некоторых устройств LS необходимо использовать константу DeviceSeriesLS.MultySensorsCameraChannelNumber
        /// для определения камерного канала.
        ///Для некоторых устройств BS необходимо использовать константу CameraOnly.
        /// </remarks>
        public int ChannelCount {get; private set;}

        #endregion //ChannelCount

        #endregion //Properties

        #region DeviceInfo

        /// <summary>
        /// Конструктор <see cref="DeviceInfo"/>.
        /// </summary>
        public DeviceInfo(string ipAddress, byte[] buffer)
        {
            // IPAddress comes from the UDP sender, not from the reply body; a null or empty buffer
            // leaves every other property at its default.
            this.IPAddress = ipAddress;
            if (buffer != null && buffer.Length > 0)
            {
                // Replies shorter than the struct are copied into a zero-filled buffer of struct
                // size, so PtrToStructure does not read past the allocation and missing trailing
                // fields read as zero; a longer reply is copied whole and only its leading
                // structSize bytes are read.
                int structSize = Marshal.SizeOf(typeof(JBNV_SERVER_MSG_DATA));
                byte[] data = buffer;
                if (data.Length < structSize)
                {
                    data = new byte[structSize];
                    Buffer.BlockCopy(buffer, 0, data, 0, buffer.Length);
                }

                // PtrToStructure reads from a pointer, so the bytes are copied to unmanaged memory
                // first and freed in finally.
                IntPtr ptr = Marshal.AllocHGlobal(data.Length);
                try
                {
                    Marshal.Copy(data, 0, ptr, data.Length);
                    jbnvServerMsgData = (JBNV_SERVER_MSG_DATA)Marshal.PtrToStructure(ptr, typeof(JBNV_SERVER_MSG_DATA));

                    // wWebPort is a signed short, so a port value above 32767 becomes negative
                    // after widening to int.
                    this.Port = jbnvServerMsgData.jbServerPack.jspack.wWebPort;
                    this.ChannelCount = jbnvServerMsgData.jbServerPack.jspack.wChannelCount;
                    // The numeric device type is kept as a decimal string.
                    this.ModelName = jbnvServerMsgData.jbServerPack.jspack.dwDeviceType.ToString();
                    // Each conversion has its own try, so one failing field leaves only that
                    // property null and the rest still filled.
                    try
                    {
                        this.MACAddress = ToolsClass.ByteToHexRepresentation(jbnvServerMsgData.jbServerPack.bMac);
                    }
                    catch { }
                    // The fixed 32-byte name is decoded with the system default code page, and its
                    // NUL padding is removed.
                    this.DeviceName = Encoding.Default.GetString(jbnvServerMsgData.jbServerPack.jspack.szServerName).Replace("\0", "");
                    try
                    {
                        // The 32-bit value goes to the IPAddress constructor that takes a long,
                        // which reads the first address byte from the lowest-order byte.
                        this.DNSAddress = new System.Net.IPAddress(jbnvServerMsgData.jbServerPack.dwDNS).ToString();
                    }
                    catch { }
                    try
                    {
                        this.Netmask = new System.Net.IPAddress(jbnvServerMsgData.jbServerPack.dwNetMask).ToString();
                    }
                    catch { }
                    try
                    {
                        this.Gateway = new System.Net.IPAddress(jbnvServerMsgData.jbServerPack.dwGateway).ToString(); 
                    }
                    catch { }
                }
                catch { }
                finally
                {
                    if (ptr != IntPtr.Zero)
                    {
                        try
                        {
                            Marshal.FreeHGlobal(ptr);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the last decoded reply.
        /// </summary>
        private JBNV_SERVER_MSG_DATA jbnvServerMsgData;
        
        #endregion

        #region JBNV_SERVER_MSG_DATA

        /// <summary>
        /// Класс описывает архитектуру и методы для обработки данных от устройства IDevice.
        /// </summary>
        private struct JBNV_SERVER_MSG_DATA
        {
            #region Fields

            /// <summary>
            /// Fields are laid out in declaration order, which is the default for C# structs, and
            /// must match the reply field for field; adding, removing or resizing any field shifts
            /// everything after it.
            /// </summary>
            internal int dwSize;
            internal int dwPackFlag;
            /// <summary>
            /// Nested structs are embedded inline, not held as pointers.
            /// </summary>
            internal JBNV_SERVER_PACK_EX jbServerPack;

            /// <summary>
            /// Its size counts toward structSize, so it sets how far short replies are zero-padded.
            /// </summary>
            internal JB_SERVER_MSG jbMsg;

            #endregion
        }

        /// <summary>
        /// Inline header of the reply; the constructor reads wWebPort, wChannelCount, szServerName
        /// and dwDeviceType from it.
        /// </summary>
        private struct JBNV_SERVER_PACK
        {
            #region Fields

            /// <summary>
            /// ByValArray with SizeConst fixes the inline length in bytes, and the array holds
            /// exactly this many bytes after marshalling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal byte[] szIp;

            internal short wMediaPort;
            internal short wWebPort;
            /// <summary>
            /// Copied to ChannelCount.
            /// </summary>
            internal short wChannelCount;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            internal byte[] szServerName;

            internal int dwDeviceType;
            internal int dwServerVersion;
            internal short wChannelStatic;
            internal short wSensorStatic;
            internal short wAlarmOutStatic;

            #endregion
        }

        /// <summary>
        /// Extends the basic pack with the MAC address and network settings.
        /// </summary>
        private struct JBNV_SERVER_PACK_EX
        {
            #region Fields

            internal JBNV_SERVER_PACK jspack;

            /// <summary>
            /// Six bytes turned into text by ToolsClass for MACAddress, which OnDeviceFinded uses
            /// as the duplicate key.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            internal byte[] bMac; //MacAddress
            /// <summary>
            /// bool fields marshal by default as 4-byte values, so each bool here takes four bytes
            /// of the layout.
            /// </summary>
            internal bool bEnableDHCP;

            internal bool bEnableDNS;

            /// <summary>
            /// NetMask, Gateway and DNS become the dotted strings of the matching properties.
            /// </summary>
            internal UInt32 dwNetMask;
            internal UInt32 dwGateway;
            internal UInt32 dwDNS;
            internal UInt32 dwComputerIP;

            internal bool bEnableCenter;
            internal int dwCenterIpAddress;
            internal int dwCenterPort;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            internal byte[] csServerNo;     // Name Center 64

            internal int bEncodeAudio; // bool

            #endregion
        }

        private struct JB_SERVER_MSG
        {
            #region Fields

            internal int dwMsg;//消息用途类型: 
            internal int dwChannel;
            /// <summary>
            /// SYSTEMTIME is embedded inline as eight 16-bit fields, 16 bytes in all.
            /// </summary>
            internal SYSTEMTIME st;
            internal int cbSize;//消息内容长度

            #endregion
        }


        /// <summary>
        /// Sequential layout keeps the eight 16-bit fields in declaration order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            #region Fields

            internal Int16 wYear;
            internal Int16 wMonth;
            internal Int16 wDayOfWeek;
            internal Int16 wDay;
            internal Int16 wHour;
            internal Int16 wMinute;
            internal Int16 wSecond;
            internal Int16 wMilliseconds;

            #endregion
        }

        #endregion
    }
    #endregion
}
