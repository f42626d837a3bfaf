/*
 * Sends live audio to a device as one long HTTP POST over a raw TCP socket. Start runs the base
 * start and then opens the socket. It writes the request header with Basic credentials, the audio
 * format, a multipart boundary and a fixed Content-Length, and reads the device reply, which
 * ParseDeviceResponse checks for a 401 status or a 'request failed' line. Each audio chunk then
 * goes through SendSoundToDevice as raw bytes followed by the boundary marker. Counters of
 * successful and failed sends decide which exception reaches OnAsyncError, and one lock guards
 * creating, writing to and closing the socket, which Stop and Dispose release.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Reflection;

using Peldatro.Camera;
using Peldatro.Camera.TalkHandler;

using VideoSource;

using log4net;
using log4net.Repository.Hierarchy;

using b900Cam;

namespace b900Cam
{
    public class TalkHandlerCGI : BaseTalkHandler
    {
        /// <summary>
        /// Supplies the address, HTTP port and credentials, and is attached to every exception this
        /// class raises.
        /// </summary>
        private VideoSource.ConString conString;
        private Socket socket;
        /// <summary>
        /// ASCII bytes of '--' plus the boundary name; assigned when the socket is created and
        /// written after every audio chunk.
        /// </summary>
        private byte[] boundaryBytes;
        /// <summary>
        /// Written once into the POST header when the socket is created; the audio sends that
        /// follow do not count their bytes against it.
        /// </summary>
        private static long contentLength = 28800000; //640 * 25 * 60 * 30(min)
        /// <summary>
        /// Guards creating, writing to and closing the socket; the reply read in
        /// CreateAndPrepareSocket happens outside it.
        /// </summary>
        private object socketLocker = new object();
                                                

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Максимально допустимое количество неудачных попыток отправки пакета</summary>
        private static int maxSendSoundErrorCount = 5;
        /// <summary>Количество неудачных попыток отправки пакета</summary>
        private int sendSoundErrorCount = 0;

        /// <summary>
        /// Below this many successful sends, failed sends are reported as TalkInitException rather
        /// than TalkHandlerException, and a receive timeout during preparation is fatal.
        /// </summary>
        private static int minSuccessfullSendSoundCount = 5;
        /// <summary>
        /// Never reset in this class, so it keeps counting across restarts of the same instance.
        /// </summary>
        private int successfullSendSoundCount = 0;

        /// <summary>
        /// The 640 and 25 passed to the base are the same factors that make up contentLength.
        /// </summary>
        public TalkHandlerCGI(VideoSource.ConString conString) : base(conString.ip, 640, 25)
        {
            this.conString = conString;
        }

        public override void Start(Peldatro.CameraStream.StreamInfo streamInfo)
        {
            // The socket is prepared only after the base start; any failure there leaves Start as
            // a TalkHandlerInitException.
            base.Start(streamInfo);
            //Подготовка сокета для передачи звука на устройство
            CreateAndPrepareSocket();            
        }

        public override void Stop()
        {
            // The base stop runs before the socket is closed; closing also clears the field, so
            // later sends are skipped.
            base.Stop();
            CloseAndDisposeSocket();
        }

        protected override void SendSoundToDevice(byte[] content, int length, int offset = 0)
        {
            try
            {
                try
                {
                    int totalSentLength = 0;

                    lock(socketLocker)
                    {
                        if(socket != null)
                        {
                            // Only the audio write is counted; the result of the boundary write is
                            // not checked. With no socket, totalSentLength stays 0, so a 640-byte
                            // chunk fails the length check below and counts as an error.
                            totalSentLength = socket.Send(content, offset, length, SocketFlags.None);
                            socket.Send(boundaryBytes, boundaryBytes.Length, SocketFlags.None);
                        }                    
                    }

                    if (length != totalSentLength)
                        throw new TalkHandlerSendException(length, totalSentLength);

                    successfullSendSoundCount++;
                }
                catch (Exception ex)
                {
                    // sendSoundErrorCount is never reset here, so once it passes 5 (the sixth
                    // failure) every later failure is reported. Example: 3 successes then 6
                    // failures gives TalkInitException, while 5 or more successes gives
                    // TalkHandlerException.
                    sendSoundErrorCount++;

                    if (sendSoundErrorCount > maxSendSoundErrorCount)
                    {
                        if (successfullSendSoundCount < minSuccessfullSendSoundCount)
                            OnAsyncError(new TalkInitException(conString, ex, true));
                        else
                            OnAsyncError(new TalkHandlerException(conString, ex));
                    }
                }
            }
            catch(ThreadAbortException)
            {
                //Исключение а ThreadAbortException происходит при отсутствии звука на устройстве 
                //и принудительном выходе из овтета Connect (поток _connectCamThread)
            }
            catch (Exception ex)
            {
                // Reached only if the reporting inside the inner catch itself throws, since the
                // inner catch takes every other exception.
                OnAsyncError(new TalkHandlerException(conString, ex));
            }
        }

        /// <summary>
        /// Осуществить подготовку сокета для трансляции звука. 
        /// </summary>
        private void CreateAndPrepareSocket()
        {
            try
            {                
                // Number of reply bytes read; it stays 0 when no reply arrives or the socket is
                // gone, and then parsing is skipped.
                int I = 0;
                byte[] incomeBuffer = new byte[512];

                //! Внимание: Операции создания/уничтожения/проверки существования сокета вынесены в блок lock.
                lock (socketLocker)
                {
                    // An existing socket is kept and no second header is sent, but the reply is
                    // still read from it below.
                    if (socket == null)
                    {
                        //Пробуем подключиться к камере/сокету согласно документации,
                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        // Send and receive share one per-host timeout, which also bounds each
                        // blocking Receive below.
                        socket.SendTimeout = socket.ReceiveTimeout = VideoSource.NetworkTimeoutAggregator.Default.GetHostAccessibleTimeoutByIP(conString.ip);
                        socket.Connect(new IPEndPoint(IPAddress.Parse(conString.ip), conString.HttpPort));

                        string boundaryText = "audio";
                        boundaryBytes = Encoding.ASCII.GetBytes("--" + boundaryText);

                        // The Basic credentials are the Base64 of 'login:password' encoded with
                        // Encoding.Default, while the header as a whole is encoded as UTF-8.
                        string command = string.Format("POST /cgi-bin/transmitaudio_cgi HTTP/1.1\r\n" +
                                                       "Connection: Keep-Alive\r\n" +
                                                       "Authorization: Basic {0}\r\n" +
                                                       "Content-Type: {1};boundary={2}\r\n" +
                                                       "Content-Length: {3}\r\n" +
                                                       "\r\n",
                            Convert.ToBase64String(Encoding.Default.GetBytes(conString.login + ":" + conString.password)),
                                         
                            // Устанавливаем формат передачи
                            BSeriesAudioOptions.AudioFormatToString(outputParameters.audioFormat),

                            boundaryText,
                            contentLength
                            );

                        // Отправка
                        byte[] sendBuffer = Encoding.UTF8.GetBytes(command);
                        socket.Send(sendBuffer, sendBuffer.Length, SocketFlags.None);
                    }
                }
                //Выжидаем подобающий интервал и проверяем результат - при желании обрабатываем ответ камеры - Content-Type: multipart/mixed;boundary=<boundary name>
                try
                {
                    // The first read takes up to 512 bytes; if fewer than 18 came, a second read
                    // appends more after them and blocks until data arrives or the timeout
                    // expires.
                    if (socket != null)
                        I = socket.Receive(incomeBuffer, 0, incomeBuffer.Length, SocketFlags.None);

                    //Для совместимости с прошивками B-Series
                    if (I < 18 && socket != null)
                        I += socket.Receive(incomeBuffer, I, incomeBuffer.Length - I, SocketFlags.None);
                }
                catch(SocketException ex)
                {
                    // A timeout is tolerated only after at least five successful sends; any other
                    // socket error, or a timeout on a first start, is rethrown and becomes a
                    // TalkHandlerInitException.
                    if (ex.SocketErrorCode != SocketError.TimedOut)
                        throw ex;

                    if (successfullSendSoundCount < minSuccessfullSendSoundCount)
                        throw ex;
                }
                

                if (I > 0)
                    ParseDeviceResponse(incomeBuffer, I);
            }
            //! Исключительно перехватываем все исключения, которые происходят в рамках подготовки/инициализации 
            //! сокета для последующей высылки данных. 
            catch (Exception ex)
            {
                // Every failure, including CameraAuthException and TalkInitException from parsing
                // (already wrapped in TalkHandlerException), reaches callers of Start wrapped once
                // more.
                throw new TalkHandlerInitException(conString, ex);
            }
        }

        //! Осуществить парсинг ответа от устройства, состоящего из указанного количества байт.
        private void ParseDeviceResponse(byte[] response, int length)
        {
            try
            {
                // Splitting on both '\n' and '\r' with empty entries removed turns CRLF endings
                // into plain lines with no blank ones between them.
                string[] lines = ToolsClass.ByteToStr(response, null, length).Split(new string[] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);

                if (log.IsDebugEnabled)
                    log.DebugFormat(LogMessages.Log_TalkTransmitAudioResponseReceived, objectName, Environment.NewLine + string.Join(Environment.NewLine, lines));

                HttpStatusCode httpStatusCode = HttpStatusCode.OK;
                // The status comes from the second space-separated token of the first line when
                // that line contains 'http' in any case; for example 'HTTP/1.1 401 Unauthorized'
                // gives 401. Without such a line the status stays OK, and a missing or non-numeric
                // token throws and is wrapped below.
                if(lines.Length > 0 && lines[0].ToLower().Contains("http"))
                    httpStatusCode = (HttpStatusCode)Convert.ToInt32(lines[0].Split(new char[] { ' ' })[1]);

                if (httpStatusCode == HttpStatusCode.Unauthorized)
                    throw new CameraAuthException(conString);

                //! Анализируем полученные строки ответа от устройства, и если обнаруживаем какие-то ограничения/проблемы в установлении сессии,
                //! сразу выбрасываем исключение TalkHandlerException, часто игнорируемое при инициализации от более верхнего уровня взаимодействия камеры/окна просмотра.
                foreach (string line in lines)
                {
                    // Only the first line containing 'request failed' acts: if it also contains
                    // 'busy' it becomes a TalkInitException flagged true, otherwise the
                    // UnexpectedDeviceResponse itself is thrown.
                    if (line.ToLower().Contains("request failed"))
                    {
                        UnexpectedDeviceResponse deviceException = new UnexpectedDeviceResponse(conString, httpStatusCode, line);
                        if (line.ToLower().Contains("busy"))
                            throw new TalkInitException(conString, deviceException, true);

                        throw deviceException;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Rethrown as is, so a thread abort is not wrapped like the other errors.
                throw;
            }
            catch (Exception ex)
            {
                // Wraps every other failure, CameraAuthException included, in
                // TalkHandlerException.
                throw new TalkHandlerException(conString, ex);
            }

        }

        /// <summary>
        /// Освободить и закрыть ТОЛЬКО сокет для трансляции звука.
        /// </summary>
        public void CloseAndDisposeSocket()
        {
            // Calling it again does nothing once the field is null.
            lock(socketLocker)
            {
                if(socket != null)
                {
                    try
                    {
                        // Errors from Close and Dispose are ignored so that the field is still
                        // cleared.
                        socket.Close();
                    }
                    catch { }
                    try
                    {
                        socket.Dispose();
                    }
                    catch { }

                    // With a null socket, SendSoundToDevice skips its writes and the next Start
                    // builds a new connection.
                    socket = null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the base first and then the socket.
            base.Dispose(disposing);
            CloseAndDisposeSocket();
        }
    }
}
