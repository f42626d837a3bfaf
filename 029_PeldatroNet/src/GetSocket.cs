using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Peldatro.Net
{
    /// <summary>
    /// Содержит статические функции для работы с сокетами
    /// </summary>
    public class GetSocket
    {
        #region Статические методы

        /// <summary>
        /// Создает TCP-сокет заданного адреса и устанавливает подключение к узлу назначения.
        /// </summary>
        /// <param name="localEndpoint">Локальная точка установки соединения</param>
        /// <param name="server">Конечная точка, к которой следует подключится.</param>
        /// <param name="port">Порт конечной точки</param>
        /// <param name="receiveBufferSize">Размер буфера приема сокета</param>
        /// <returns>TCPСокет, подключенный к удалённой конечной точке</returns>
        /// <exception cref="ConnectionNotExistsException">Ошибка при работе с сокетом</exception>
        public static Socket ConnectSocket(IPEndPoint localEndpoint, string server, int port, int receiveBufferSize = 0)
        {
            // Any failure, including a bad address string, comes out as
            // ConnectionNotExistsException wrapping the cause.
            try
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Binding before Connect fixes which local interface and port the connection
                // leaves from.
                socket.Bind(localEndpoint);
                // Zero or a negative value keeps the system default buffer size.
                if (receiveBufferSize > 0)
                {
                    socket.ReceiveBufferSize = receiveBufferSize;
                }

                // server must be a literal IPv4 address; a host name fails Parse and is not
                // resolved.
                socket.Connect(new IPEndPoint(IPAddress.Parse(server), port));

                return socket;
            }
            catch (Exception ex)
            {
                throw new ConnectionNotExistsException(server, ex);
            }
        }

        /// <summary>
        /// Отправляет сообщение server и возвращает ответ.
        /// </summary>
        /// <param name="socket">Открытый сокет обмена сообщениями</param>
        /// <param name="request">Отправляемое сообщение</param>
        /// <param name="isAnswerRequired">Требуется ли обрабатывать ответ</param>
        /// <returns>Строка ответа</returns>
        /// <exception cref="ThreadAbortException">Исключительная ситуация вызвана из-за прерывания</exception>
        /// <exception cref="SendMessageToSocketException">Произошла ошибка при отправке сокету</exception>
        /// <exception cref="ReceiveMessageFromSocketException">Произошла ошибка при чтении данных из сокета</exception>
        public static string SocketSendReceive(Socket socket, string request, bool isAnswerRequired)
        {
            // Non-ASCII characters are sent as '?', so a request must be plain ASCII.
            byte[] requestBytes = Encoding.ASCII.GetBytes(request);
            try
            {
                socket.Send(requestBytes, requestBytes.Length, SocketFlags.None);
            }
            catch (ThreadAbortException ex)
            {
                throw ex;
            }
            catch (Exception e)
            {
                throw new SendMessageToSocketException(((IPEndPoint)socket.RemoteEndPoint), e);
            }

            if (isAnswerRequired)
            {
                try
                {
                    byte[] byteBuffer = new byte[6144];
                    int receivedLength = 0;
                    string msg = "";
                    do
                    {
                        // Receive blocks until some data arrives or the peer closes the
                        // connection; zero bytes means closed.
                        receivedLength = socket.Receive(byteBuffer, byteBuffer.Length, SocketFlags.None);

                        if (receivedLength > 0)
                        {
                            // Each chunk is decoded on its own, which is sound only because ASCII
                            // is one byte per character.
                            msg += Encoding.ASCII.GetString(byteBuffer, 0, receivedLength);
                        }

                        // Пока мы заполнили существующие буфера, сначала получаем новые, причем функция Receive блокирует алгоритм до получения данных
                    }
                    while (receivedLength == byteBuffer.Length);

                    return msg;
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new ReceiveMessageFromSocketException(((IPEndPoint)socket.RemoteEndPoint), ex);
                }
            }

            // When no answer is required, nothing is read and an empty string is returned.
            return "";
        }

        /// <summary>
        /// Построчный разбор ответа нативного протокола о состоянии объекта
        /// </summary>
        /// <param name="serverAnswer">Пары имя-значение вида (OK: 2010.05.12/11:29:48 Version: 1.00/Beta0 StateCode: 1000 StateText: Запрошенные данные получены)</param>
        public static List<String> ParseServerAnswer(string serverAnswer)
        {
            List<string> lines = new List<string>();

            using (System.IO.StringReader reader = new System.IO.StringReader(serverAnswer))
            {
                // ReadLine splits on CR, LF or CRLF, so each kind of line ending works.
                string line = reader.ReadLine();

                while (line != null)
                {
                    // Empty lines, for example from a doubled line break, are skipped.
                    if (line.Length > 0)
                    {
                        lines.Add(line);
                    }

                    // Считываем следующую строку ответа
                    line = reader.ReadLine();
                }
            }

            // A null or empty answer gives an empty list; a null answer would throw in the
            // StringReader constructor.
            return lines;
        }
        #endregion Статические методы

    }

}
