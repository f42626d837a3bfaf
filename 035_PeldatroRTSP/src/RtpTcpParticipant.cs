using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;


namespace Peldatro.RTSP
{


    /// <summary>
    /// Участник RTP-сессии, работающий по протоколу TCP
    /// </summary>
    public class RtpTcpParticipant : RtpParticipant
    {
        #region Вспомогательные поля и свойства -----------------------------
        /// <summary>
        /// Сокет соединения этого участника сессии с отправителем RTP-потока
        /// </summary>
        protected Socket rtspSocket;
        #endregion -----------------------------------------------------------



        #region Вспомогательные поля, свойства и события --------------------
        /// <summary>
        /// Поток для приёма RTP-пакетов из сети
        /// </summary>
        protected Thread thread;

        /// <summary>
        /// Событие, указывающее, что приём пакетов от данного участника необходимо остановить
        /// </summary>
        protected ManualResetEvent stopEvent;
        #endregion ----------------------------------------------------------

        #region События -----------------------------------------------------
        /// <summary>
        /// Событие, возникающее при получении RTSP-сообщения от сервера
        /// </summary>
        public event RtspMessageReceiveDelegate RtspMessageReceive;

        /// <summary>
        /// Делегат обработчика событий, обрабатывающего перехваченные RTSP-сообщения из потока 
        /// </summary>
        /// <param name="sender">Участник, перехвативший сообщение</param>
        /// <param name="args">Аргументы события</param>
        public delegate void RtspMessageReceiveDelegate(object sender, RtspMessageReceiveEventArgs args);


        /// <summary>
        /// Аргумент события, указывающего, что из потока получено RTSP-сообщение
        /// </summary>
        public class RtspMessageReceiveEventArgs : EventArgs
        {
            /// <summary>
            /// Текст полученного сообщения
            /// </summary>
            public string MessageText { get; private set; }



            /// <summary>
            /// Инициализация аргументов события
            /// </summary>
            /// <param name="messageText">Текст полученного сообщения</param>
            public RtspMessageReceiveEventArgs(string messageText)
            {
                this.MessageText = messageText;
            }
        }
        #endregion ----------------------------------------------------------

        #region Для RTP по TCP ----------------------------------------------
        /// <summary>
        /// Соостветствие между каналом RTP-пакета и SSRC источника
        /// </summary>
        protected SortedDictionary<UInt32, int> channelSsrcMap = new SortedDictionary<uint, int>();

        /// <summary>
        /// Разделитель кадров RTP
        /// <para>Для кадров RTP стандарт (RFC 2326 R 41-3) устанавливает маркер $0, а для кадров RTCP - $1</para>
        /// </summary>
        protected byte[] rtpDelimiter = new byte[] { 0x24 };

        /// <summary>
        /// Маркер ответа RTSP "RTSP"
        /// </summary>
        protected byte[] rtspMarker = new byte[] { 0x52, 0x54, 0x53, 0x50 };

        /// <summary>
        /// Маркер конца ответа RTSP
        /// </summary>
        protected byte[] rtspEndMarker = new byte[] { 0x0D, 0x0A, 0x0D, 0x0A };
        #endregion -----------------------------------------------------------

        #region Конструкторы ------------------------------------------------
        /// <summary>
        /// Инициализация участника RTP-сессии
        /// </summary>
        /// <param name="rtspSocket">Сокет соединения с отправителем RTP-потока</param>
        /// <param name="rtcpSendInterval">Интервал отправки RTCP-отчётов в миллисекундах, не может быть меньше 1000</param>
        /// <exception cref="System.ArgumentException">Генерируется при некорректной конечной точке источника</exception>
        /// <exception cref="InitRTPParticipantException">Генерируется при ошибке создания участника</exception>
        public RtpTcpParticipant(Socket rtspSocket, int rtcpSendInterval)
            : base((IPEndPoint)rtspSocket.RemoteEndPoint, (IPEndPoint)rtspSocket.RemoteEndPoint, rtcpSendInterval)
        {
            // The receive buffer is only ever raised to at least 16 KB, never lowered below what
            // the socket already has.
            this.rtspSocket = rtspSocket;
            // Interleaved media arrives in bursts on a single TCP stream, so a small kernel buffer
            // would drop throughput while the worker thread is busy parsing.
            this.rtspSocket.ReceiveBufferSize = Math.Max(rtspSocket.ReceiveBufferSize, 1024 * 16);
        }
        #endregion ----------------------------------------------------------

        #region Открытые методы ---------------------------------------------
        /// <summary>
        /// Начинает приём данных от данного участника
        /// </summary>
        /// <param name="extRTPReceiveCallback">Метод обратного вызова, реализующий обработку входящих RTP-пакетов</param>
        /// <param name="extRTCPReceiveCallback">Метод обратного вызова, реализующий обработку входящих RTCP-пакетов</param>
        /// <exception cref="BeginReceiveRTPPacketException">Генерируется при ошибке открытия канала и возникновении 
        /// другой ошибки в работе приёмного сервера</exception>
        public override void StartReceive(RawDataReceiveDelegate extRTPReceiveCallback, RawDataReceiveDelegate extRTCPReceiveCallback)
        {
            if (!this.receiveEnabled && rtspSocket != null)
                try
                {
                    base.StartReceive(extRTPReceiveCallback, extRTCPReceiveCallback);

                    #region Создание потока получения пакетов из канала -----
                    if (this.thread == null || !this.thread.IsAlive)
                    {
                        stopEvent = new ManualResetEvent(false);
                        // Only one worker thread runs per participant; a second StartReceive
                        // after StopReceive starts a new thread once the previous one has
                        // exited.
                        this.thread = new Thread(this.WorkerThread);
                        this.thread.Name = "получения RTP-пакетов через TCP от " +
                                            (this.rtspSocket != null ? this.rtspSocket.RemoteEndPoint.ToString() : " --- ");
                        this.thread.CurrentCulture = this.thread.CurrentUICulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                        this.thread.Start();
                    }
                    #endregion ------------------------------------------------
                }
                catch (Exception ex)
                {
                    // Any failure while starting, including from the base class, is rewrapped with
                    // the remote address so callers see one exception type.
                    throw new BeginReceiveRTPPacketException(((IPEndPoint)rtspSocket.RemoteEndPoint).Address, ex);
                }
        }


        /// <summary>
        /// Останавливает приём данных от данного участника
        /// </summary>
        public override void StopReceive()
        {
            base.StopReceive();

            // The stop event is signalled before joining so the worker loop sees it on its next
            // check and exits on its own.
            if (stopEvent != null)
                stopEvent.Set();

            // The worker is given two seconds to finish; only after that is it aborted, and an
            // unstarted thread is never joined.
            if (this.thread != null && this.thread.ThreadState != ThreadState.Unstarted && !this.thread.Join(2000))
            {
                this.thread.Abort();
            }
        }
        #endregion ----------------------------------------------------------

        #region Вспомогательные функции -------------------------------------
        /// <summary>
        /// Обработчик потока приёма входящих данных
        /// </summary>
        private void WorkerThread()
        {
            byte[] buffer = new byte[1024 * 32];    // Буфер полезного содержимого
            int buffer_size = 1452 * 3;             // Объём приема
            int end = 0;
            int P,                  // Начало обработки кадра
                L,                  // Размер обрабатываемого кадра
                N,                  // Длина фрейма с учетом заголовка
                bytes_count;        // Количество посчитанных байт в текущем потоке
            int processed = 0;      // Размер обработанной части полезного содержимого
            int _error;             // Ошибка приема данных по соединению
            int rtsp_end;           // Конец RTSP-сообщения
            uint ssrc_probe;        // Временное значение SSRC
            bool err = false;
            try
            {
                // The loop stops on dispose or on the stop event; the stop event is polled with
                // zero timeout so it never blocks reception.
                while (!(bool)isDisposed && !this.stopEvent.WaitOne(0, true))
                {
                    #region Получение заголовка -------------------------
                    _error = -1;
                    // rtcpChannelBusy serializes the socket between this receive and
                    // SendRtcpPacket; if it cannot be taken within 100 ms the loop retries rather
                    // than reading concurrently with a send.
                    if (this.rtspSocket == null || !this.rtcpChannelBusy.WaitOne(100, false))
                        continue;

                    try
                    {
                        // The dispose flag is checked again under its lock after taking the
                        // channel, since disposal may have happened while waiting.
                        lock (isDisposed)//Прекратим прослушивание, потоки возможно были удалены и неожиданно
                        {
                            if ((bool)isDisposed)
                                break;
                        }

                        //Изменение размера буфера приёма
                        if (end + buffer_size > buffer.Length - 1)
                            if (buffer.Length< 1024 * 1024)
                                Array.Resize(ref buffer, buffer.Length + 1024 * 100);
                            else
                            {
                                ExceptionManager.Publish(new ReceiveBufferSizeException(this.rtpServer.Address));
                                end = 0;
                            }

                        //Получuние данных из потока --------------
                        try
                        {
                            // Receive appends after the unprocessed tail left from the previous
                            // pass, so a frame split across reads is completed here.
                            _error = this.rtspSocket.Receive(buffer, end, buffer_size, SocketFlags.None);
                        }
                        catch (SocketException ex)
                        {
                            // A receive timeout is treated as no data and leaves _error negative; any
                            // other socket error ends the worker.
                            if (ex.SocketErrorCode != SocketError.TimedOut)
                                throw ex;
                        }
                        //================================
                    }
                    finally
                    {
                        // The channel is released in finally so a failed receive cannot leave
                        // SendRtcpPacket waiting forever.
                        rtcpChannelBusy.Set();
                    }

                    //Данные из потока не получены
                    if (_error <= 0)
                    {
                        // A zero-byte read means the peer closed the connection.
                        if (_error == 0 || (bool)isDisposed || stopEvent.WaitOne(0, false))
                            break;

                        // The short sleep keeps the loop from spinning while no data arrives.
                        Thread.Sleep(5);
                        continue;
                    }

                    end += _error;
                    #endregion

                    N = processed = bytes_count = 0;
                    // Each pass rescans from the start of the buffer, because the tail has been
                    // moved to offset 0.
                    P = ToolsClass.Find(buffer, this.rtpDelimiter, 0, end);
                    rtsp_end = ToolsClass.Find(buffer, this.rtspMarker, 0, end);
                    // An RTSP reply is handled only when it starts before the first '$' frame
                    // marker, or no marker is in the buffer, so it is cut out of the stream in
                    // arrival order.
                    if (rtsp_end > -1 && (P == -1 || rtsp_end < P))
                    {
                        // The reply ends at the first blank line (CR LF CR LF) after "RTSP"; if
                        // that is not yet in the buffer the whole pass waits for more data.
                        int rtsp_end2 = ToolsClass.Find(buffer, this.rtspEndMarker, rtsp_end + rtspMarker.Length, end - (rtsp_end + rtspMarker.Length));
                        if (rtsp_end2 >= rtsp_end)
                        {
                            // Everything from offset 0 through the blank line is passed on as the
                            // reply text, including any bytes before the "RTSP" marker.
                            processed = rtsp_end2 + rtspEndMarker.Length;
                            string responseText = Encoding.ASCII.GetString(buffer, 0, processed);

                            OnRtspMessageReceive(responseText);
                        }
                        else
                            continue;   //Сообщение получено не полностью - ждём продолжения
                    }

                    #region Обработка RTP/RTCP-кадров -------------------
                    // Frames are parsed only up to the position of the RTSP reply, so a reply
                    // found later in the buffer is left for the next pass.
                    while (!(bool)isDisposed && P >= 0 && (rtsp_end == -1 || P < rtsp_end))
                    {
                        // At least the marker, channel byte and two length bytes must be present
                        // before the header is read.
                        if (P + this.rtpDelimiter.Length + 3 < end)
                        {
                            bytes_count = P + this.rtpDelimiter.Length;     // Текущее положение буфера

                            //Разбираем кадр --------
                            L = buffer[bytes_count++];  // [0] - Канал
                            // The length is read as a signed 16-bit value in network order; for
                            // example bytes 0x05 0xDC give 1500, while lengths above 32767 come
                            // out negative and fail the N < 1 check.
                            N = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buffer, bytes_count));
                            bytes_count += 2;           // [1-2] - Размер полезного содержимого
                            //------------------------

                            #region Обработка полученного сообщения
                            if (L < 0 || L > 3 || N < 1)
                            {
                                //Ошибка в пакете
                                if (!err)
                                {
                                    // Only the first header error in a row is published, so a run
                                    // of garbage does not flood the error log; err is cleared on
                                    // the next valid header.
                                    err = true;
                                    ExceptionManager.Publish(new TcpRtpPacketHeaderException(this.rtpServer, L, N));
                                }

                                // After a bad header the scan resumes just past its four bytes
                                // looking for the next '$', and those bytes are dropped as
                                // processed.
                                processed = bytes_count;
                                //Возвращаемся к следующему пакету
                                P = ToolsClass.Find(buffer, this.rtpDelimiter, bytes_count, end - bytes_count);
                                continue;
                            }
                            err = false;

                            // A frame is dispatched only when all N payload bytes are present;
                            // otherwise the loop exits and the partial frame stays as the tail.
                            if (bytes_count + N <= end)
                            {
                                //Присланы полные данные - обработаем их
                                if (L == 0 || L == 2)
                                {
                                    if (rawDataRTPReceiveCallback != null)
                                        try
                                        {
                                            // The RTP callback returns the packet SSRC;
                                            // remembering its channel lets RTCP reports for that
                                            // SSRC be sent on the matching control channel.
                                            ssrc_probe = rawDataRTPReceiveCallback(buffer, bytes_count, N);
                                            if (ssrc_probe > 0)
                                                this.channelSsrcMap[ssrc_probe] = L;
                                        }
                                        catch (ThreadAbortException) { break; }
                                        catch (Exception ex)
                                        {
                                            ExceptionManager.Publish(new NewRTPPacketProcessException(this.rtpServer, ex));
                                        }
                                }
                                if (L == 1 || L == 3)
                                {
                                    try
                                    {
                                        if (rawDataRTCPReceiveCallback != null)
                                        {
                                            rawDataRTCPReceiveCallback(buffer, bytes_count, N);
                                        }
                                    }
                                    catch (ThreadAbortException) { break; }
                                    catch (Exception ex)
                                    {
                                        ExceptionManager.Publish(new NewRTPPacketProcessException(this.rtcpServer, ex));
                                    }
                                }

                                bytes_count += N;
                                processed = bytes_count;
                                //Возвращаемся к следующему пакету
                                P = ToolsClass.Find(buffer, this.rtpDelimiter, bytes_count, end - bytes_count);
                            }
                            else
                                P = -1; //Выходим, и запишем обрезок кадра для обработки
                            #endregion
                        }
                        else
                            P = -1;
                    }
                    #endregion ------------------------------------------

                    #region Копирование хвоста --------------------------
                    // Processed bytes are shifted out so the next receive appends after the
                    // remaining partial data at offset 0.
                    if (processed > 0)
                    {
                        if (processed < end)
                            try
                            {
                                Buffer.BlockCopy(buffer, processed, buffer, 0, end - processed);
                            }
                            catch (ThreadAbortException) { break; }
                            catch (Exception ex)
                            {
                                ExceptionManager.Publish(new ReceivingBufferCopyException(this.rtpServer, bytes_count, 0, 
                                    end - processed, end, ex));
                            }
                        end -= processed;
                    }
                    #endregion ------------------------------------------
                }
            }
            catch (ThreadAbortException) { }
            catch (ObjectDisposedException) { return; }
            catch (Exception ex) { ExceptionManager.Publish(new BeginReceiveRTPPacketException(this.rtpServer.Address, ex)); }
            finally
            {
                if (log.IsDebugEnabled) log.Debug(String.Format(LogMessages.Log_RtpTcpReceiveCompleted, this.rtpServer.Address));
            }
        }


        /// <summary>
        /// Отсылает RTCP-пакет данному участнику
        /// </summary>
        /// <param name="buffer">Передаваемые данные</param>
        /// <param name="senderSSRC">SSRC пакета</param>
        protected override void SendRtcpPacket(byte[] buffer, uint senderSSRC)
        {
            // Reports are sent only for SSRCs already seen in received RTP, since otherwise no
            // channel is known.
            if (this.rtspSocket != null && this.channelSsrcMap.ContainsKey(senderSSRC))
            {
                // Interleaved frame: '$', channel, 16-bit big-endian length, then the RTCP packet;
                // e.g. a 52-byte report becomes 56 bytes.
                byte[] data = new byte[this.rtpDelimiter.Length + 3 + buffer.Length];

                int i = 0;
                for (; i < this.rtpDelimiter.Length; i++)
                    data[i] = this.rtpDelimiter[i];
                // The control channel is the RTP channel plus one, so SSRCs seen on channel 0
                // report on 1 and those on 2 report on 3.
                data[i++] = (byte)(this.channelSsrcMap[senderSSRC] + 1);
                Int16 _size = (Int16)buffer.Length;
                data[i++] = (byte)(_size >> 8);
                data[i++] = (byte)(_size);
                Buffer.BlockCopy(buffer, 0, data, i, buffer.Length);

                // The send takes the same channel lock as the receive loop, waiting up to one
                // second; if it cannot, the report is skipped.
                if (this.receiveEnabled && this.rtcpChannelBusy.WaitOne(1000, false))
                {
                    try
                    {
                        if (this.rtspSocket != null)
                            this.rtspSocket.Send(data);
                    }
                    finally
                    {
                        this.rtcpChannelBusy.Set();
                    }
                }

                // The pause after each report spaces consecutive reports sent on the shared
                // connection.
                if (this.rtspSocket != null)
                    Thread.Sleep(200);
            }
        }


        /// <summary>
        /// Отправляет полученное RTSP-сообщение событию обработки соответствующего события
        /// </summary>
        /// <param name="messageText">Текст RTSP-сообщения</param>
        private void OnRtspMessageReceive(string messageText)
        {
            if (this.RtspMessageReceive != null)
            {
                try
                {
                    // Handler exceptions are published rather than rethrown, so a faulty
                    // subscriber cannot stop the receive loop.
                    this.RtspMessageReceive(this, new RtspMessageReceiveEventArgs(messageText));
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new OnRtspMessageReceiveException(rtpServer.Address, messageText, ex));
                }
            }
        }
        #endregion ------------------------------------------------------------
        /// <summary>
        /// Высвобождает неуправляемые ресурсы, занимаемые данным объектом
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Clearing the thread reference lets a later StartReceive create a fresh worker.
            this.thread = null;
        }

        #region Описатель для журналирования -------------------------
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion ---------------------------------------------------
    }
}
