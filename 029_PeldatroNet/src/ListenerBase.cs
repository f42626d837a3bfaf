/*
 * Opens TCP listeners on one port and hands each accepted client to a queue shared with the
 * caller. The constructor binds either the one address given or every non-IPv6 host address plus
 * loopback, and starts one accept per listener with a ReceiveState that names it. Each
 * ReceiveCallback completes the accept, enqueues the client under a lock on the queue, releases
 * the shared semaphore once, then re-arms the same listener with the same state. Dispose raises
 * isListeningBreak before stopping the listeners, so callbacks fired by the stop neither complete
 * an accept nor start a new one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.Net
{
    /// <summary>
    /// Класс, отвечающий за прослушивание порта
    /// </summary>
    public class ListenerBase : IDisposable
    {
        #region Локальные данные

        /// <summary>
        /// Static logger shared by all instances; the Info and Debug messages below are only
        /// formatted when those levels are enabled.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ListenerBase));
        #endregion Локальные данные

        #region Защищенные данные

        /// <summary>
        /// Set only by Dispose; once true, ReceiveCallback neither ends nor restarts accepts, so
        /// each listener's accept loop ends at its next callback.
        /// </summary>
        protected bool isListeningBreak = false;
        /// <summary>
        /// Built once and passed to every BeginAcceptTcpClient; because it binds the virtual
        /// ReceiveCallback, an override in a derived class receives every accept.
        /// </summary>
        protected AsyncCallback receiveCallback;
        /// <summary>
        /// Очередь подключений
        /// </summary>
        protected Queue<TcpClient> incomingClientQueue;
        /// <summary>
        /// Семафор доступа к очереди
        /// </summary>
        protected Semaphore incomingClientSemaphore;
        /// <summary>
        /// Holds every listener whose Start succeeded, including ones whose first accept failed to
        /// begin, so that Dispose can stop each of them.
        /// </summary>
        protected List<TcpListener> listeners = new List<TcpListener>();

        #endregion Защищенные данные

        #region Конструкторы

        /// <summary>
        /// Создает экземпляр класса (Все активное сетвое окружение)
        /// </summary>
        /// <param name="hostIp">IP-адрес для прослушивания порта</param>
        /// <param name="port">Порт прослушивания</param>
        public ListenerBase(int port, Queue<TcpClient> incomingClientQueue, Semaphore incomingClientSemaphore, IPAddress hostIp = null)
        {
            // Both belong to the caller: each client enqueued here is followed by one Release, and
            // the enqueue locks the queue object itself, so a consumer should lock the same object
            // when dequeuing.
            this.incomingClientQueue = incomingClientQueue;
            this.incomingClientSemaphore = incomingClientSemaphore;

            // Must exist before any CreateListener call below, since each listener's first accept
            // passes this delegate.
            receiveCallback = new AsyncCallback(ReceiveCallback);

            // Listener failures in either branch are published and swallowed, so the object can be
            // constructed with no working listener at all.
            if (hostIp != null)
            {
                // Если IP-адрес прослушивания задан, то прослушивание порта проиходит только по нему
                try
                {
                    CreateListener(hostIp, port);
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(new VideoSource.PortListenerCreateException(port, hostIp.ToString(), e));
                }
            }
            else
            {
                // Если IP-адрес прослушивания не задан, то прослушивание порта проиходит по всему списку доступных адресов
                IPAddress[] addressList = Dns.GetHostAddresses(Dns.GetHostName());

                // Only IPv6 addresses are skipped; any other address family is tried.
                foreach (IPAddress addr in addressList)
                {
                    // Только IPv4
                    if (addr.AddressFamily != AddressFamily.InterNetworkV6)
                    {
                        // A separate try per address, so one address failing to bind, for example
                        // with the port already taken there, does not stop the rest.
                        try
                        {
                            CreateListener(addr, port);
                        }
                        catch (Exception e)
                        {
                            ExceptionManager.Publish(new VideoSource.PortListenerCreateException(port, addr.ToString(), e));
                        }
                    }
                }

                try
                {
                    // Loopback is added on its own; if the loop already bound it on this port,
                    // this second attempt fails and is only published.
                    CreateListener(IPAddress.Loopback, port);
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(new VideoSource.PortListenerCreateException(port, IPAddress.Loopback.ToString(), e));
                }
            }
        }

        /// <summary>
        /// Создает прослушивание порта
        /// </summary>
        /// <param name="host">IP-адрес</param>
        /// <param name="port">Прослушиваемый порт</param>
        private void CreateListener(IPAddress host, int port)
        {
            // If Start throws, the exception leaves before the listener is added to the list, and
            // the constructor publishes it.
            TcpListener listener = new TcpListener(host, port);
            listener.Start();

            try
            {
                // The state is created after Start, so its Port is the bound one; with port 0 it
                // records the port the system assigned. The same state object is reused for every
                // later accept on this listener.
                listener.BeginAcceptTcpClient(receiveCallback, new ReceiveState(listener));
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                VideoSource.ClientAcceptBeginException ex = new VideoSource.ClientAcceptBeginException(((IPEndPoint)listener.LocalEndpoint).Port, ((IPEndPoint)listener.LocalEndpoint).Address.ToString(), e);

                // A failed first accept is published, but the listener is still kept below so
                // Dispose stops it; it will not accept clients.
                ExceptionManager.Publish(ex);
            }

            listeners.Add(listener);

            if (log.IsInfoEnabled)
            {
                log.Info(string.Format(Messages.Log_AddTCPListener, port, host));
            }
        }
        #endregion Конструкторы

        #region Нестатические методы

        #region Вспомогательные

        /// <exception cref="ThreadAbortException">Исключительная ситуация вызвана из-за прерывания</exception>
        protected virtual void ReceiveCallback(IAsyncResult result)
        {
            // Declared outside the try so the catch and the re-arm step can still use whatever was
            // obtained before a failure.
            ReceiveState state = null;
            TcpClient tcpClient = null;

            try
            {
                state = (ReceiveState)result.AsyncState;
                // Stopping a listener in Dispose completes its pending accept through this
                // callback, and EndAcceptTcpClient would then throw, so the flag is checked first.
                if (!isListeningBreak && state != null)
                {
                    tcpClient = state.TcpListener.EndAcceptTcpClient(result);

                    if (tcpClient != null)
                    {
                        int queueCount = 0;

                        lock (incomingClientQueue)
                        {
                            incomingClientQueue.Enqueue(tcpClient);
                            // The count is read inside the lock so the logged queue length matches
                            // this enqueue.
                            queueCount = incomingClientQueue.Count;
                        }

                        if (log.IsDebugEnabled)
                        {
                            string endPoint = tcpClient != null && tcpClient.Client != null && tcpClient.Client.RemoteEndPoint != null ? tcpClient.Client.RemoteEndPoint.ToString() : "";
                            log.Debug(string.Format(Messages.Log_AddedRequestToQueue, endPoint, queueCount));
                        }

                        // Released outside the lock, once per enqueued client, so each successful
                        // wait on the semaphore corresponds to one queued connection.
                        incomingClientSemaphore.Release();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Without a state, port 0 and an empty address stand in for the listener in the
                // published message.
                VideoSource.ClientAcceptEndException ex = new VideoSource.ClientAcceptEndException(tcpClient != null ? tcpClient.Client.RemoteEndPoint.ToString() : "", state != null ? state.Port : 0, state != null && state.Address != null ? state.Address.ToString() : "", e);

                ExceptionManager.Publish(ex);
            }

            // Если при получении запроса произошел  Dispose, то начало прослушивания не происходит
            // В противном случае попытки соединения будут генерировать исключения
            try
            {
                // Re-arming follows a failed accept as well as a successful one, so one bad
                // connection does not end listening on this port.
                if (state != null && !isListeningBreak)
                {
                    state.TcpListener.BeginAcceptTcpClient(receiveCallback, state);
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                VideoSource.ClientAcceptBeginException ex = new VideoSource.ClientAcceptBeginException(state != null ? state.Port : 0, state != null && state.Address != null ? state.Address.ToString() : "", e);

                ExceptionManager.Publish(ex);
            }
        }

        #endregion Вспомогательные

        #region Реализация интерфейса IDisposable

        public virtual void Dispose()
        {
            // Set before any listener is stopped so the callbacks triggered by Stop already see
            // it; a second Dispose finds the list empty.
            isListeningBreak = true;

            foreach (TcpListener listener in listeners)
            {
                try
                {
                    // Errors from Stop are ignored so every remaining listener is still stopped.
                    listener.Stop();
                }
                catch
                {
                }
            }

            listeners.Clear();
        }

        #endregion Реализация интерфейса IDisposable

        #endregion Нестатические методы

        #region Защищенный класс

        /// <summary>
        /// Состояние порта при получении сообщения
        /// </summary>
        protected class ReceiveState
        {
            #region Свойства

            public TcpListener TcpListener { get; private set; }
            public IPEndPoint LocalEndpoint { get; private set; }
            public IPAddress Address { get; private set; }
            public int Port { get; private set; }
            #endregion Свойства

            #region Конструкторы

            /// <summary>
            /// Copies the endpoint once so the callback's error reports read stored values; with a
            /// null listener all properties keep their defaults, null and port 0.
            /// </summary>
            public ReceiveState(TcpListener listener)
            {
                TcpListener = listener;

                if (TcpListener != null)
                {
                    LocalEndpoint = (IPEndPoint)listener.LocalEndpoint;
                }

                if (LocalEndpoint != null)
                {
                    Address = LocalEndpoint.Address;
                    Port = LocalEndpoint.Port;
                }
            }
            #endregion Конструкторы
        }
        #endregion Защищенный класс
    }
}
