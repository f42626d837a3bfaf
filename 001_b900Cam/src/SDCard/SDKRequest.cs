using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.Interface;
using Peldatro.DifferentPublishExceptions;
using VideoSource;
using log4net;
using System.Data.SqlClient;
using Peldatro.ApplicationEnviroment;

namespace b900Cam.SDCard
{
    /// <summary>
    /// Представляет одиночный SDK-запрос к устройству
    /// </summary>
    internal class SDKRequest : IDisposable
    {
        private Socket _socket;
        /// <summary>
        /// True only when this request created its own socket from an endpoint. A socket passed in
        /// by the caller is left open on dispose.
        /// </summary>
        private bool _closeSocket;
        /// <summary>
        /// This is reset after the send and after every successful Receive. CanProceed measures
        /// silence from this moment, so Timeout limits the gap between reads, not the total
        /// duration.
        /// </summary>
        private DateTime _lastSuccessfullSocketOpertaionTime;
        /// <summary>
        /// Failures are stored here instead of thrown, so an error on a pool thread reaches the
        /// caller through GetResponse or EndGetResponse.
        /// </summary>
        private Exception _getResponseInternalException;
        /// <summary>
        /// Объект, представляющий результат выполнения запроса
        /// </summary>
        public SDKResponse Response { get; private set; }
        /// <summary>
        /// With int.MaxValue the intermediate callback fires only once, at the end of reception.
        /// RegisterIntermediateResponseCallback lowers it.
        /// </summary>
        private int _intermediatePortionLen = int.MaxValue;
        private int _operationTimeout = 120000;
        /// <summary>
        /// Устанавливает или возвращает значение приоритета запроса. Как правило, применимо для вызова процедур, устанавливающих параметры
        /// устройства
        /// </summary>
        public int Priority { get; set; }
        /// <summary>
        /// Устанавливает или возвращает индентификатор сеанса связи для устройства (возвращается сервером после выполнения
        /// успешного 1-го запроса и удостоверения в имени-пароле). Чаще всего заполняется автоматически программным кодом
        /// </summary>
        public int LogonId { get; set; }
        /// <summary>
        /// Устанавливает или возвращает дополнительную произвольную информацию запроса, которая используется при обработке на
        /// стороне устройства. Например, при запросе файлов истории, это значение содержит ID задачи в его внутреннем древе поиска.
        /// Это значение как правило заполняется автоматически программным кодом
        /// </summary>
        public int Misc { get; set; }
        /// <summary>
        /// Устанавливает или возвращает таймаут на операцию получения ответа на данный SDK-запрос. По умолчанию - 2 минуты (120000 мс)
        /// </summary>
        public int Timeout
        {
            get { return _operationTimeout; }
            set { _operationTimeout = value; }
        }
        /// <summary>
        /// Устанавливает или возвращает условие дальнейшего чтения буфера устройства после получения ответа с нулевым размером буфера ответа
        /// </summary>
        public bool ExpectDataAfterEmptyCommBuf { get { return _expectDataAfterEmptyCommBuf; } set { _expectDataAfterEmptyCommBuf = value; } }
        /// <summary>
        /// Устанавливает или возвращает условие проверки окончания буфера устройства по размеру передаваемых данных
        /// </summary>
        public bool UseSegmentSizeTerminationHeuristic { get { return _useSegmentSizeTerminationHeuristic; } set { _useSegmentSizeTerminationHeuristic = value; } }
        /// <summary>
        /// Возвращает сконфигурированный адрес устройства, для которого выполняется запрос
        /// </summary>
        public IPEndPoint RemoteEndPoint { get; private set; }
        /// <summary>
        /// Устанавливает или возвращает объект лога
        /// </summary>
        public ILog Log { get; set; }

        private SDKRequest() { }

        /// <summary>
        /// The head is built from the command. LogonId, Priority, Misc and the body length are
        /// filled in just before the first send.
        /// </summary>
        private SDKRequest(_HHNET_CMD_TYPE command, byte[] requestBodyBytes)
        {
            _requestHead = new _COMM_HEAD()
                {
                    nCommand = command,
                    nErrorCode = 0,
                    nFlag = 0x4567
                };
            _requestBodyBytes = requestBodyBytes;
            _requestName = command.ToString();
        }
        /// <summary>
        /// Prebuilt head bytes are sent unchanged, so LogonId, Priority and Misc have no effect on
        /// such a request.
        /// </summary>
        private SDKRequest(byte[] requestHeadBytes, string requestName, byte[] requestBodyBytes)
        {
            _requestHeadBytes = requestHeadBytes;
            _requestBodyBytes = requestBodyBytes;
            _requestName = requestName;
        }

        private SDKRequest(Socket socket, _HHNET_CMD_TYPE command, byte[] requestBodyBytes)
            : this(command, requestBodyBytes)
        {
            _socket = socket;
            RemoteEndPoint = (IPEndPoint)_socket.RemoteEndPoint;
        }
        /// <summary>
        /// Creates an unconnected socket of its own. GetResponseInternal connects it on first use
        /// and Dispose closes it.
        /// </summary>
        private SDKRequest(IPEndPoint remoteEndPoint, int socketTimeoutsMs, _HHNET_CMD_TYPE command, byte[] requestBodyBytes)
            : this(command, requestBodyBytes)
        {
            RemoteEndPoint = remoteEndPoint;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Send and receive share one timeout. ReceiveTimeout also bounds the silence between
            // reads in CanProceed once a body has been read.
            _socket.ReceiveTimeout = _socket.SendTimeout = socketTimeoutsMs;
            _closeSocket = true;
        }
        private SDKRequest(Socket socket, byte[] requestHeadBytes, string requestName, byte[] requestBodyBytes)
            : this(requestHeadBytes, requestName, requestBodyBytes)
        {
            _socket = socket;
            RemoteEndPoint = (IPEndPoint)_socket.RemoteEndPoint;
        }

        /// <summary>
        /// Выполняет запрос и получает его результат. Метод блокирует вызывающий поток до окончания получения результата
        /// </summary>
        public SDKResponse GetResponse()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(GetType().Name);
            // Only one run at a time per object. _isInprocess is cleared in the finally of
            // GetResponseInternal, so the object can be run again afterwards.
            if (_isInprocess)
                throw new InvalidOperationException(string.Format(ErrorMessages.SDKRequestInvalidException, _requestName, RemoteEndPoint.Address.ToString()));
            _isInprocess = true;
            // Never throws by itself. A stored failure is rethrown here, on the caller's thread.
            GetResponseInternal();
            if (_getResponseInternalException != null)
                throw _getResponseInternalException;
            return Response;
        }

        /// <summary>
        /// Получает результат выполнения запроса в асинхронном режиме
        /// </summary>
        public IAsyncResult BeginGetResponse(AsyncCallback callback)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (_isInprocess)
                throw new InvalidOperationException(string.Format(ErrorMessages.SDKRequestInvalidException, _requestName, RemoteEndPoint.Address.ToString()));
            _isInprocess = true;
            // Signalled in the finally of GetResponseInternal whether the run succeeded, failed or
            // was aborted.
            asyncWaitHandle = new ManualResetEvent(false);
            SDKAsyncResult asyncResult = new SDKAsyncResult(this, asyncWaitHandle, false);
            ThreadPool.QueueUserWorkItem(state =>
            {
                // A thread's name can be set only once and setting it again throws, so a pool
                // thread already named keeps its name.
                if (Thread.CurrentThread.Name == null)
                    Thread.CurrentThread.Name = "Выполнение SDK-запроса " + _requestName;
                GetResponseInternal(asyncResult, callback);                         
            });
            return asyncResult;
        }

        /// <summary>
        /// Получает объект, представляющий результат выполнения запроса асинхронно
        /// </summary>
        public SDKResponse EndGetResponse(IAsyncResult asyncResult)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(GetType().Name);           
            // Waits at most Timeout for the worker. An exhausted wait throws TimeoutException but
            // does not abort the running request.
            if (asyncResult.AsyncWaitHandle.WaitOne(Timeout))
            {
                if (_getResponseInternalException != null)
                {
                    // On failure the partial response is disposed before the stored exception is
                    // rethrown.
                    if (Response != null)
                        Response.Dispose();
                    throw _getResponseInternalException;
                }
                return Response;
            }
            else
            {
                throw new TimeoutException();
            }
        }
        /// <summary>
        /// Определяет порцию данных, после получения которой данные вычитываются из буфера устройства. Вычитанные данные сохраняются в
        /// потоке результирующего объекта <see cref="SDKResponse"/>, который можно затем, например, использовать для последующей записи результата
        /// в файл. Значение по умолчанию - 0. Вычитывание из буфера, установленное таким образом, ускоряет процесс загрузки данных с устройства,
        /// даже если остальные его параметры выставлены наилучшим образом
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="intermediatePortionLen"></param>
        public void RegisterIntermediateResponseCallback(IntermediateResponseCallback callback, int intermediatePortionLen = 0)
        {
            // The portion must fit in the socket receive buffer. This reads the socket, so call it
            // before Dispose.
            if (intermediatePortionLen > _socket.ReceiveBufferSize)
                throw new ArgumentException("intermediatePortionLen");
            _intermediateResponseCallback = callback;
            // With the default 0, every received body segment is reported at once. A value N
            // reports as soon as at least N unreported bytes have accumulated.
            _intermediatePortionLen = intermediatePortionLen;
        }

        private IntermediateResponseCallback _intermediateResponseCallback;
        private bool _expectDataAfterEmptyCommBuf = false;
        private bool _useSegmentSizeTerminationHeuristic = false;
        private bool _isInprocess;
        private bool _cancellationPending;
        private bool _isDisposed;
        private _COMM_HEAD _requestHead;
        private byte[] _requestHeadBytes;
        private byte[] _requestBodyBytes;
        private string _requestName;
        

        /// <summary>
        /// Connects if needed and sends head plus body in one buffer. It then reads header-framed
        /// segments until one of these occurs: CTRL_NETFIN, a nonzero error code, an empty segment,
        /// the segment-size heuristic, a timeout or Abort.
        /// </summary>
        private void GetResponseInternal(SDKAsyncResult asyncResult = null, AsyncCallback callback = null)
        {
            #region Section Vars
            int
            recvd,
                headSize,
                respSegmentSize;
            uint
                lastBufSz
                ,bufSz;
            int totalRecvd;
            #region Internal Vars
            byte[] buf;
            IntPtr
                headOnHeap = IntPtr.Zero;
            _COMM_HEAD respHeader;
            #endregion
            MemoryStream ms= null;
            HHERR_CODE error = 0; 
            string respAddr = RemoteEndPoint.Address.ToString();
            int respPort = RemoteEndPoint.Port;
            DateTime sent_time = DateTime.Now;
            #endregion
            try
            {
                Response = null;
                _getResponseInternalException = null;
                // Messages built on this thread, including pool threads, use the application
                // culture.
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.AppCulture;
                #region Section OpenSendRecieve
                try
                {
                    if (_isDisposed)
                        throw new ObjectDisposedException(GetType().Name);
                    // Abort is checked before and after the blocking Connect so a cancelled
                    // request sends nothing. It then ends with no Response and no error.
                    if (_cancellationPending)
                        return;
                    if (!_socket.Connected)
                        _socket.Connect(RemoteEndPoint);
                    if (_cancellationPending)
                        return;
                    #region Section Initialization
                    headSize =
                        _requestHeadBytes == null ?
                            Marshal.SizeOf(typeof(_COMM_HEAD)) :
                            _requestHeadBytes.Length;
                    var bodySize = _requestBodyBytes.Length;
                    // Every reply segment starts with a _COMM_HEAD of this size, whatever head was
                    // sent.
                    respSegmentSize = Marshal.SizeOf(typeof(_COMM_HEAD));
                    headOnHeap = Marshal.AllocHGlobal(respSegmentSize);
                    buf = new byte[headSize + bodySize];
                    // This is the largest body segment accepted. A header announcing more throws
                    // InvalidDataException below.
                    byte [] readbuf = new byte[12270];
                    // The head is serialized once and cached in _requestHeadBytes. Changes to
                    // LogonId, Priority or Misc after the first run are not sent.
                    if (_requestHeadBytes == null)
                    {
                        _requestHead.nLogonID = LogonId;
                        _requestHead.nPriority = Priority;
                        _requestHead.nMisc = Misc;
                        _requestHead.nBufSize = (uint)bodySize;
                        _requestHeadBytes = ToolsClass.StructToByte(_requestHead);
                        
                    }

                    #endregion
                    Array.Copy(_requestHeadBytes, 0, buf, 0, headSize);
                    if (bodySize > 0)
                        Array.Copy(_requestBodyBytes, 0, buf, headSize, bodySize);
                    #region Section Send
                    _socket.Send(buf, buf.Length, SocketFlags.None);
                    // Starts the silence clock at the send, so the wait for the first reply is
                    // measured from here.
                    _lastSuccessfullSocketOpertaionTime = DateTime.Now;
                    if (Log != null && Log.IsInfoEnabled)
                        Log.InfoFormat(LogMessages.Log_MSDK_RequestSent, _requestName, respAddr, buf.Length);
                    #endregion
                    #region Section Recv
                    recvd = 0;
                    totalRecvd = 0;
                    int bytesSinceLastCallback = 0;
                    lastBufSz = 0;
                    bufSz = 0;
                    bool isInBufRead = false;
                    int elapsedTime;
                    while (CanProceed(isInBufRead, out elapsedTime))
                    {
                        // A header is read only once all of its bytes are buffered, so a partial
                        // header is never parsed.
                        if (_socket.Available >= respSegmentSize)
                        {
                            #region Section ReadHeader
                            recvd = _socket.Receive(readbuf, respSegmentSize, SocketFlags.None);
                            totalRecvd += recvd;
                            _lastSuccessfullSocketOpertaionTime = DateTime.Now;
                            Marshal.Copy(readbuf, 0, headOnHeap, respSegmentSize);
                            respHeader = (_COMM_HEAD)Marshal.PtrToStructure(headOnHeap, typeof(_COMM_HEAD));
                            // CTRL_NETFIN ends reception before any Response is created. If it is
                            // the first header, GetResponse returns null without an error.
                            if (respHeader.nCommand == _HHNET_CMD_TYPE.CTRL_NETFIN)
                            {
                                if (Log != null && Log.IsInfoEnabled)
                                {
                                    Log.Info(string.Format(LogMessages.Log_MSDK_FieldHasValue, "CommHead.nCommand", respHeader.nCommand) + " " + LogMessages.Log_MSDK_DataReceptionEnds);
                                }

                                break;
                            }
                            // Response keeps the first non-final header. Later headers only drive
                            // reading.
                            if (Response == null)
                            {
                                ms = new MemoryStream();
                                Response = new SDKResponse(respHeader, ms);
                            }
                            error = (HHERR_CODE)respHeader.nErrorCode;
                            #endregion
                            if (Log != null && Log.IsDebugEnabled)
                                Log.DebugFormat(LogMessages.Log_MSDK_ResponseRead_wTime, "CommHead", recvd, error, elapsedTime);
                            // Stops reading. The code becomes SDKResponseCodeException after the
                            // socket section, so it is not wrapped in
                            // SDKRequestExecutionException.
                            if (error != 0)
                                break;
                            // lastBufSz starts at 0, so the heuristic below can never stop after
                            // the first segment.
                            lastBufSz = bufSz;
                            bufSz = respHeader.nBufSize;
                            if (bufSz == 0)
                            {
                                if (_expectDataAfterEmptyCommBuf)
                                {
                                    if (Log != null && Log.IsInfoEnabled)
                                        Log.Info(string.Format(LogMessages.Log_MSDK_FieldHasValue, "CommHead.nBufSize", bufSz) + " " + string.Format(LogMessages.Log_MSDK_OptionEnabled, "ExpectDataAfterEmptyCommBuf") + LogMessages.Log_MSDK_DataReceptionContinues);
                                    // Goes back for the next header. The zero size becomes
                                    // lastBufSz, so the following segment cannot trigger the
                                    // heuristic either.
                                    continue;
                                }
                                else
                                {
                                    if (Log != null && Log.IsInfoEnabled)
                                        Log.Info(string.Format(LogMessages.Log_MSDK_FieldHasValue, "CommHead.nBufSize", bufSz) + " " + string.Format(LogMessages.Log_MSDK_OptionDisabled, "ExpectDataAfterEmptyCommBuf") + LogMessages.Log_MSDK_DataReceptionEnds);
                                    break;
                                }
                            }
                            else
                            {
                                if (bufSz > (uint)readbuf.Length)
                                    throw new InvalidDataException(string.Format(LogMessages.Log_MSDK_FieldHasValue, "CommHead.nBufSize", bufSz));
                                recvd = 0;
                                while (CanProceed(isInBufRead, out elapsedTime))
                                {
                                    // Waits until the whole announced body is buffered, then reads
                                    // it with one Receive.
                                    if (_socket.Available >= bufSz)
                                    {
                                        #region Read body
                                        // From the first body on, CanProceed also applies the
                                        // socket ReceiveTimeout. The flag stays set for the rest
                                        // of the run.
                                        isInBufRead = true;
                                        recvd = _socket.Receive(readbuf, (int)bufSz, SocketFlags.None);
                                        totalRecvd += recvd;
                                        bytesSinceLastCallback += recvd;
                                        _lastSuccessfullSocketOpertaionTime = DateTime.Now;
                                        if (Log != null && Log.IsDebugEnabled)
                                            Log.DebugFormat(LogMessages.Log_MSDK_ResponseRead, "CommBuffer", recvd, error);
                                        ms.Write(readbuf, 0, recvd);
                                        // With a callback, the stream may be rewound to 0 after
                                        // each report. It then holds only the latest bytes, not
                                        // the whole reply.
                                        ReportIntermediateResponse(ms, ref bytesSinceLastCallback);
                                        #endregion
                                        break;
                                    }
                                    Thread.Sleep(15);
                                }
                                // A body that did not arrive before the timeout or an abort makes
                                // the response invalid, as a missing header does.
                                if (recvd == 0)
                                    throw new SDKResponseInvalidException(respAddr, bufSz, _socket.Available);
                                #region Section ConsiderHeuristics
                                if (_useSegmentSizeTerminationHeuristic)
                                {
                                    // A segment shorter than the one before it is taken as the
                                    // last one. For example, sizes 12270, 12270, 4000 end
                                    // reception after the 4000-byte segment.
                                    if (bufSz < lastBufSz)
                                    {
                                        if (Log != null && Log.IsInfoEnabled)
                                            Log.Info(string.Format(LogMessages.Log_MSDK_OptionEnabled, "UseSegmentSizeTerminationHeuristic") + LogMessages.Log_MSDK_DataReceptionEnds);
                                        break;
                                    }
                                }
                                #endregion
                            }
                        }
                        else
                        {
                            Thread.Sleep(15);
                        }
                    }
                    // Flushes bytes still below the portion size to the callback.
                    ReportIntermediateResponse(ms, ref bytesSinceLastCallback, true);
                    // Receiving nothing, or less than one header, is an invalid response. This
                    // covers a timeout and an abort while waiting.
                    if (totalRecvd < respSegmentSize)
                        throw new SDKResponseInvalidException(respAddr, respSegmentSize, totalRecvd);
                    if (Log != null && Log.IsInfoEnabled)
                        Log.Info(string.Format(LogMessages.Log_MSDK_ResponseReceived, _requestName, respAddr, totalRecvd, DateTime.Now.Subtract(sent_time).TotalMilliseconds));
                    #endregion
                }
                catch (Exception ex)
                {
                    // Wraps every socket and parsing failure with the request name and address.
                    throw new SDKRequestExecutionException(_requestName, respAddr, ex);
                }
                finally
                {
                    // Freed on every exit path, including the early returns for cancellation.
                    if (headOnHeap != IntPtr.Zero)
                        Marshal.FreeHGlobal(headOnHeap);
                }
                #endregion
                // Raised outside the wrapping try, so callers can catch the device error code
                // directly.
                if (error != 0)
                    throw new SDKResponseCodeException(respAddr, respPort, error);
            }
            catch (Exception ex)
            {
                _getResponseInternalException = ex;
            }
            finally
            {
                // IsCompleted is true only for a run that was not aborted and raised no error.
                if (asyncResult != null)
                    asyncResult.IsCompleted = !_cancellationPending && _getResponseInternalException == null;
                _isInprocess = false;
                // Signalled before the callback runs, so EndGetResponse called inside the callback
                // does not block.
                if (asyncWaitHandle != null)
                    asyncWaitHandle.Set();
            }
            try
            {
                // The callback reads the stream from the start. Exceptions it throws are discarded
                // so they cannot escape on the pool thread.
                if (asyncResult != null && callback != null)
                {
                    if (ms != null) ms.Position = 0;
                    callback(asyncResult);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns false on Abort, or when the last successful socket operation is Timeout ms old
        /// or more. When useSocketReceiveTimeout is true, it also returns false at ReceiveTimeout
        /// ms. With Timeout 120000 and ReceiveTimeout 5000, 5 s of silence after a body ends
        /// reading.
        /// </summary>
        private bool CanProceed(bool useSocketReceiveTimeout, out int elapcedTime)
        {
            elapcedTime = (int)DateTime.Now.Subtract(_lastSuccessfullSocketOpertaionTime).TotalMilliseconds;
            if (_cancellationPending)
                return false;
            if (elapcedTime >= Timeout) 
                // если таймаут превышен
                return false;
            if (!useSocketReceiveTimeout) 
                // если таймаут чтения сокета можно не проверять, то продолжаем работу,
                return true;
            return elapcedTime < _socket.ReceiveTimeout;
        }
        /// <summary>
        /// Passes on the bytes received since the last report, read from the start of the stream.
        /// It then rewinds the stream and resets the counter, even if the callback throws. Without
        /// a callback or new bytes, nothing happens.
        /// </summary>
        private void ReportIntermediateResponse(MemoryStream responseStream, ref int recvBytesSinceCallback, bool reportAnyByteCount = false)
        {
            if (_intermediateResponseCallback == null || recvBytesSinceCallback <= 0)
                return;
            if (_intermediatePortionLen <= recvBytesSinceCallback || reportAnyByteCount)
            {
                try
                {
                    byte[] arr = new byte[recvBytesSinceCallback];
                    responseStream.Position = 0;
                    responseStream.Read(arr, 0, arr.Length);
                    _intermediateResponseCallback(arr);
                }
                finally
                {
                    responseStream.Position = 0;
                    recvBytesSinceCallback = 0;
                }
            }
        }

        /// <summary>
        /// Отменяет выполняемый запрос (если запрос выполняется в данный момент)
        /// </summary>
        public void Abort()
        {
            // Only sets a flag. The receive loop sees it at its next CanProceed check, within
            // about 15 ms while polling. A blocking Connect or Receive is not interrupted.
            _cancellationPending = true;
        }
        ~SDKRequest() { Dispose(false); }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Also aborts a running request. A socket passed in by the caller is left open.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            _isDisposed = true;
            Abort();
            if (asyncWaitHandle != null)
            {
                asyncWaitHandle.Dispose();
                asyncWaitHandle = null;
            }
            if (_closeSocket)
            {
                _socket.Close();
                _socket.Dispose();
                _socket = null;
            }
        }
        ManualResetEvent asyncWaitHandle;

        /// <summary>
        /// Фабрика для создания нового объекта <see cref="SDKRequest"/> для сокета, когда сокет поддерживает состояние соединения
        /// </summary>
        /// <param name="socket">Сокет, через который взаимодействие с устройством идет в данных момент</param>
        /// <param name="command">Команда SDK-сервера</param>
        /// <param name="requestBody">Данные, передаваемые вместе с запросом к серверу в качестве предметной области. Побайтно преобразуются с использованием <see cref="VideoSource.ToolsClass.StructToByte"/></param>
        public static SDKRequest CreateRequest(Socket socket, _HHNET_CMD_TYPE command, object requestBody)
        {
            // The socket must already be connected. This request neither connects nor closes it.
            if (!socket.Connected)
                throw new ArgumentException("socket");
            return new SDKRequest(socket, command, ToolsClass.StructToByte(requestBody));
        }
        /// <summary>
        /// Фабрика для создания нового объекта <see cref="SDKRequest"/> для выполнения запросов по стандартной схеме соединение-запрос-закрытие соединения
        /// </summary>
        /// <param name="remoteEndPoint">Адрес назначения запроса</param>
        /// <param name="socketTimeoutsMs">Таймауты для Send-Recv на сокетной операции</param>
        /// <param name="command">Команда SDK-сервера</param>
        /// <param name="requestBody">Данные, передаваемые вместе с запросом к серверу в качестве предметной области. Побайтно преобразуются с использованием <see cref="VideoSource.ToolsClass.StructToByte"/></param>
        public static SDKRequest CreateRequest(IPEndPoint remoteEndPoint, int socketTimeoutsMs, _HHNET_CMD_TYPE command, object requestBody)
        {
            return new SDKRequest(remoteEndPoint, socketTimeoutsMs, command, ToolsClass.StructToByte(requestBody));
        }

        /// <summary>
        /// Фабрика для создания нового объекта <see cref="SDKRequest"/> для сокета, когда сокет поддерживает состояние соединения
        /// </summary>
        /// <param name="socket">Сокет, через который взаимодействие с устройством идет в данных момент</param>
        /// <param name="command">Команда SDK-сервера</param>
        /// <param name="requestBodyBytes">Данные, передаваемые вместе с запросом к серверу в качестве предметной области</param>
        public static SDKRequest CreateRequest(Socket socket, _HHNET_CMD_TYPE command, byte[] requestBodyBytes)
        {
            if (!socket.Connected)
                throw new ArgumentException("socket");
            return new SDKRequest(socket, command, requestBodyBytes);
        }
        /// <summary>
        /// Фабрика для создания нового объекта <see cref="SDKRequest"/> для выполнения запросов по стандартной схеме соединение-запрос-закрытие соединения
        /// </summary>
        /// <param name="remoteEndPoint">Адрес назначения запроса</param>
        /// <param name="socketTimeoutsMs">Таймауты для Send-Recv на сокетной операции</param>
        /// <param name="command">Команда SDK-сервера</param>
        /// <param name="requestBodyBytes">Данные, передаваемые вместе с запросом к серверу в качестве предметной области</param>
        public static SDKRequest CreateRequest(IPEndPoint remoteEndPoint, int socketTimeoutsMs, _HHNET_CMD_TYPE command, byte[] requestBodyBytes)
        {
            return new SDKRequest(remoteEndPoint, socketTimeoutsMs, command, requestBodyBytes);
        }

        /// <summary>
        /// Фабрика для создания нового объекта <see cref="SDKRequest"/>, представляющего запрос Accept в рамках схемы SDK-API
        /// </summary>
        /// <param name="socket">Сокетное соединение для запроса</param>
        /// <param name="socType">Тип запрашиваемого SDK-соединения</param>
        /// <param name="conString">Данные имени-пароля для запрашиваемого соединения</param>
        /// <param name="deviceName">Опционально, имя устройства</param>
        public static SDKRequest CreateAcceptHeadRequest(Socket socket, SOCK_TYPE socType, ConString conString, string deviceName = "")
        {
            // Login, password and device name are passed through Functions.EncriptString into the
            // head. The request has an empty body and a 10 s timeout.
            var result = new _ACCEPT_HEAD(
                Functions.EncriptString(conString.login),
                Functions.EncriptString(conString.password),
                Functions.EncriptString(deviceName));
            result.nFlag = 0x4567;
            result.nSockType = (uint)socType;
            return new SDKRequest(socket, ToolsClass.StructToByte(result), result.GetType().Name, new byte[] { })
            {
                Timeout = 10000
            };
        }
    }
}
