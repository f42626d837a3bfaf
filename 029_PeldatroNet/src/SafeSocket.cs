/*
 * Declares the exception types of this network library; each builds its message with string.Format
 * from the ErrorMessages resource named like the class, so that resource must exist and its
 * placeholders must match the arguments passed. Seventeen derive from DifferentPublishException
 * and set the inherited publishVariant to InEventLogAndOutConsole in every public constructor;
 * ClientMessageSendException, ConnectionNotExistsException and NotFreePortException derive from
 * BaseApplicationException and set nothing. Most types pair a plain constructor with one that
 * keeps the cause as InnerException, and each has the protected constructor the runtime calls when
 * a Serializable exception is deserialized.
 */
using System;
using System.Net.Sockets;

using Peldatro.DifferentPublishExceptions;
using System.Net;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.Net
{
    /// <summary>
    /// Возникает при ошибке обработки соединения (асинхронного получения TCP-сообщения от клиента)
    /// </summary>
    [global::System.Serializable]
    public class AcceptProcessingException : DifferentPublishException
    {
        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public AcceptProcessingException(IPEndPoint netInterface, IPEndPoint clientEndPoint)
            : base(string.Format(ErrorMessages.AcceptProcessingException, clientEndPoint, netInterface))
        {
            // The client endpoint fills placeholder {0} and the network interface {1}, the reverse
            // of the parameter order; a null endpoint formats as an empty string.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public AcceptProcessingException(IPEndPoint netInterface, IPEndPoint clientEndPoint, Exception inner)
            : base(string.Format(ErrorMessages.AcceptProcessingException, clientEndPoint, netInterface), inner)
        {
            // Same text as the constructor above, with the caught exception kept as InnerException
            // so its type and stack stay available when published.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Deserialization constructor; it restores state through the base class only and does not
        /// assign publishVariant itself.
        /// </summary>
        protected AcceptProcessingException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Возникает при ошибки запуска асинхронного получения TCP-сообщения от клиента
    /// </summary>
    [global::System.Serializable]
    public class AsyncAcceptStartException : DifferentPublishException
    {
        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public AsyncAcceptStartException(IPEndPoint netInterface)
            : base(string.Format(ErrorMessages.AsyncAcceptStartException, netInterface))
        {
            // The interface endpoint fills {0} in the form IPEndPoint writes, the address followed
            // by a colon and the port.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public AsyncAcceptStartException(IPEndPoint netInterface, Exception inner)
            : base(string.Format(ErrorMessages.AsyncAcceptStartException, netInterface), inner)
        {
            // Wraps the failure that kept the asynchronous accept from starting on that interface.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Deserialization constructor, needed because the type is marked Serializable.
        /// </summary>
        protected AsyncAcceptStartException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Возникает при ошибке запуска асинхронного получения UDP-сообщения от клиента
    /// </summary>
    [global::System.Serializable]
    public class AsyncReceiveStartException : DifferentPublishException
    {
        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public AsyncReceiveStartException(IPEndPoint clientEndPoint)
            : base(string.Format(ErrorMessages.AsyncReceiveStartException, clientEndPoint != null ? clientEndPoint.ToString() : "---"))
        {
            // A null client endpoint is written as "---" rather than left empty, so the message
            // still shows that no endpoint was known.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public AsyncReceiveStartException(IPEndPoint clientEndPoint, Exception inner)
            : base(string.Format(ErrorMessages.AsyncReceiveStartException, clientEndPoint != null ? clientEndPoint.ToString() : "---"), inner)
        {
            // Same "---" substitution as above, with the underlying failure kept as the inner
            // exception.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Passes info and context straight to DifferentPublishException.
        /// </summary>
        protected AsyncReceiveStartException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Возникает при ошибка отправки асинхронного UDP-сообщения клиенту
    /// </summary>
    [global::System.Serializable]
    public class AsyncSendStartException : DifferentPublishException
    {
        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public AsyncSendStartException(IPEndPoint clientEndPoint)
            : base(string.Format(ErrorMessages.AsyncSendStartException, clientEndPoint != null ? clientEndPoint.ToString() : "---"))
        {
            // Mirrors AsyncReceiveStartException: a null endpoint becomes "---" in placeholder
            // {0}.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public AsyncSendStartException(IPEndPoint clientEndPoint, Exception inner)
            : base(string.Format(ErrorMessages.AsyncSendStartException, clientEndPoint != null ? clientEndPoint.ToString() : "---"), inner)
        {
            // Form carrying the failed send as InnerException.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        protected AsyncSendStartException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }


    /// <summary>
    /// Возникает при ошибке отправки сообщения клиенту
    /// </summary>
    [global::System.Serializable]
    public class ClientMessageSendException : BaseApplicationException
    {
        #region Constructor

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public ClientMessageSendException(string ip)
            : base(string.Format(Peldatro.Net.ErrorMessages.ClientMessageSendException, ip))
        {
        }

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public ClientMessageSendException(string ip, Exception inner)
            : base(string.Format(Peldatro.Net.ErrorMessages.ClientMessageSendException, ip), inner)
        {
        }

        /// <summary>
        /// Deserialization constructor; the public constructors of this BaseApplicationException
        /// type put the ip string into {0} unchanged and set no publish variant.
        /// </summary>
        protected ClientMessageSendException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Перехватываемое исключение. Возникает при ошибке создания соединения с удаленной точкой.
    /// </summary>
    [global::System.Serializable]
    public class ConnectionNotExistsException : BaseApplicationException
    {
        #region Constructor

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public ConnectionNotExistsException(string serverAddress)
            : base(string.Format(Peldatro.Net.ErrorMessages.ConnectionNotExistsException, serverAddress))
        {
        }

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public ConnectionNotExistsException(string serverAddress, Exception inner)
            : base(string.Format(Peldatro.Net.ErrorMessages.ConnectionNotExistsException, serverAddress), inner)
        {
        }

        /// <summary>
        /// GetSocket.ConnectSocket throws this with the server string and the original failure,
        /// whether the bind, the address parse, the receive buffer setting or the connect failed.
        /// </summary>
        protected ConnectionNotExistsException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Перехватываемое исключение. Возникает при неописанной ошибки получения свободного порта
    /// </summary>
    [global::System.Serializable]
    public class GetFreePortException : DifferentPublishException
    {
        #region Constructor

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public GetFreePortException() : base(Peldatro.Net.ErrorMessages.GetFreePortException)
        {
            // The message takes no arguments, so the resource string is used as is rather than
            // passed through string.Format.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public GetFreePortException(Exception inner)
            : base(Peldatro.Net.ErrorMessages.GetFreePortException, inner)
        {
            // Same fixed text with the cause attached.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Deserialization constructor of the fixed-message type.
        /// </summary>
        protected GetFreePortException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Возникает при превышении времени попыток получения свободного порта
    /// </summary>
    [global::System.Serializable]
    public class GetFreePortTimeoutException : DifferentPublishException
    {
        #region Constructor

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public GetFreePortTimeoutException(int busyPortsNumber)
            : base(string.Format(Peldatro.Net.ErrorMessages.GetFreePortTimeoutException, busyPortsNumber))
        {
            // busyPortsNumber fills {0}; a count of 12 appears in the message as "12".
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public GetFreePortTimeoutException(int busyPortsNumber, Exception inner) :
            base(string.Format(Peldatro.Net.ErrorMessages.GetFreePortTimeoutException, busyPortsNumber), inner)
        {
            // Same text, keeping the exception that ended the attempts.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        protected GetFreePortTimeoutException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    
    /// <summary>
    /// Перехватываемое исключение. Возникает при ошибке получения информации о внешнем IP-адресе через запрос по ссылке
    /// </summary>
    [global::System.Serializable]
    public class GetMyIPException : DifferentPublishException
    {
        #region Constructor

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public GetMyIPException(Exception inner)
            : base(Peldatro.Net.ErrorMessages.GetMyIPException, inner)
        {
            // Only a constructor with an inner exception exists, so every instance carries the
            // cause of the failed request.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        protected GetMyIPException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Перехватываемое исключение. Возникает при не 200-м статусе о результате запроса внешнего IP-адреса по ссылке
    /// Например: 404 - страница не найдена
    /// </summary>
    [global::System.Serializable]
    public class InvalidStatusCodeRequestMyIPException : DifferentPublishException
    {
        #region Constructor

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        /// <param name="statusCode">Статус выполнения запроса</param>
        public InvalidStatusCodeRequestMyIPException(HttpStatusCode statusCode, string errorText)
            : base(string.Format(Peldatro.Net.ErrorMessages.InvalidStatusCodeRequestMyIPException, statusCode, errorText))
        {
            // statusCode is an enum, so string.Format writes its name rather than its number:
            // HttpStatusCode.NotFound appears as "NotFound", not 404. errorText fills {1}.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        protected InvalidStatusCodeRequestMyIPException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Возникает при ошибке буферизации сообщения
    /// </summary>
    [global::System.Serializable]
    public class MessageBufferingException : DifferentPublishException
    {
        #region Constructor

        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public MessageBufferingException(int size)
            : base(string.Format(Peldatro.Net.ErrorMessages.MessageBufferingException, size))
        {
            // size fills {0}, the byte count that could not be buffered.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public MessageBufferingException(int size, Exception inner)
            : base(string.Format(Peldatro.Net.ErrorMessages.MessageBufferingException, size), inner)
        {
            // Same text with the buffering failure kept as InnerException.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        protected MessageBufferingException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Возникает при ошибки параллельной отправки ICMP пакетов по множеству адресов
    /// </summary>
    [global::System.Serializable]
    public class MultiplePingSendException : DifferentPublishException
    {
        #region Constructor

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public MultiplePingSendException(IPAddress address, Exception inner)
            : base(string.Format(Peldatro.Net.ErrorMessages.MultiplePingSendException, address), inner)
        {
            // Only the inner-exception form exists; the address whose ping failed fills {0}.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        protected MultiplePingSendException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Перехватываемое исключение. Возникает при неудаче попыток загрузки нового порта
    /// </summary>
    [global::System.Serializable]
    public class NotFreePortException : BaseApplicationException
    {
        #region Constructor

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public NotFreePortException() : base(Peldatro.Net.ErrorMessages.NotFreePortException)
        {
        }

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public NotFreePortException(Exception inner)
            : base(Peldatro.Net.ErrorMessages.NotFreePortException, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor of a type whose public constructors use the fixed resource
        /// text and, unlike GetFreePortException, set no publish variant.
        /// </summary>
        protected NotFreePortException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Возникает при превышении допустимого количества объектов одного класса
    /// </summary>
    [global::System.Serializable]
    public class ObjectNumberLimitException : DifferentPublishException
    {
        #region Constructor


        /// <summary>
        /// Конструктор исключения
        /// </summary>
        /// <param name="objectClass">Класс объекта</param>
        public ObjectNumberLimitException(string objectClass, int numberLimit)
            : base(string.Format(Peldatro.Net.ErrorMessages.ObjectNumberLimitException, objectClass, numberLimit))
        {
            // objectClass fills {0} and numberLimit {1}; with a limit of 100 the second
            // placeholder reads "100".
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public ObjectNumberLimitException(string objectClass, int numberLimit, Exception inner)
            : base(string.Format(Peldatro.Net.ErrorMessages.ObjectNumberLimitException, objectClass, numberLimit), inner)
        {
            // Same two arguments, with the cause kept as InnerException.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }


        protected ObjectNumberLimitException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Возникает при ошибке получения сообщения от сервера
    /// </summary>
    [global::System.Serializable]
    public class ReceiveMessageFromSocketException : DifferentPublishException
    {
        #region Constructor

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public ReceiveMessageFromSocketException(IPEndPoint serverEndPoint)
            : base(string.Format(Peldatro.Net.ErrorMessages.ReceiveMessageFromSocketException, serverEndPoint.Address, serverEndPoint.Port))
        {
            // Address and Port are read separately into {0} and {1}, so serverEndPoint must not be
            // null when the message is built; GetSocket passes the socket's RemoteEndPoint here.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public ReceiveMessageFromSocketException(IPEndPoint serverEndPoint, Exception inner)
            : base(string.Format(Peldatro.Net.ErrorMessages.ReceiveMessageFromSocketException, serverEndPoint.Address, serverEndPoint.Port), inner)
        {
            // GetSocket.SocketSendReceive uses this form when a Receive call fails, wrapping the
            // socket error.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        protected ReceiveMessageFromSocketException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Возникает при ошибке обработки TCP-сообщения, полученного от клиента
    /// </summary>
    [global::System.Serializable]
    public class ReceiveMessageProcessingException : DifferentPublishException
    {
        #region Constructor


        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public ReceiveMessageProcessingException(IPEndPoint clientEndPoint)
            : base(string.Format(ErrorMessages.ReceiveMessageProcessingException, clientEndPoint != null ? clientEndPoint.ToString() : "---"))
        {
            // Writes "---" for a null client endpoint, like the asynchronous receive and send
            // exceptions.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public ReceiveMessageProcessingException(IPEndPoint clientEndPoint, Exception inner)
            : base(string.Format(ErrorMessages.ReceiveMessageProcessingException, clientEndPoint != null ? clientEndPoint.ToString() : "---"), inner)
        {
            // Same substitution, keeping the processing failure as InnerException.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        protected ReceiveMessageProcessingException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Перехватываемое исключение. Возникает при превышении времени (20 секунд) попыток освобождения порта
    /// </summary>
    [global::System.Serializable]
    public class ReleasePortTimeoutException : DifferentPublishException
    {
        #region Constructor


        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public ReleasePortTimeoutException(int busyPortsNumber)
            : base(string.Format(Peldatro.Net.ErrorMessages.ReleasePortTimeoutException, busyPortsNumber))
        {
            // busyPortsNumber fills {0} of the resource text.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public ReleasePortTimeoutException(int busyPortsNumber, Exception inner) : base(string.Format(Peldatro.Net.ErrorMessages.ReleasePortTimeoutException, busyPortsNumber), inner)
        {
            // Same text with the cause of the failed release attached.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        protected ReleasePortTimeoutException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Возникает при переполнении буфера отправки
    /// </summary>
    [global::System.Serializable]
    public class SendBufferOverflow : DifferentPublishException
    {
        #region Constructor

        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public SendBufferOverflow(int requiredBytes)
            : base(string.Format(Peldatro.Net.ErrorMessages.SendBufferOverflow, requiredBytes))
        {
            // requiredBytes fills {0}, the byte count that did not fit into the send buffer.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public SendBufferOverflow(int requiredBytes, Exception inner)
            : base(string.Format(Peldatro.Net.ErrorMessages.SendBufferOverflow, requiredBytes), inner)
        {
            // Same text with the overflow's cause kept as InnerException.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        protected SendBufferOverflow(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Возникает при ошибке отправки сообщения серверу
    /// </summary>
    [global::System.Serializable]
    public class SendMessageToSocketException : DifferentPublishException
    {
        #region Constructor

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public SendMessageToSocketException(IPEndPoint serverEndPoint)
            : base(string.Format(Peldatro.Net.ErrorMessages.SendMessageToSocketException, serverEndPoint.Address, serverEndPoint.Port))
        {
            // Same split of Address into {0} and Port into {1} as
            // ReceiveMessageFromSocketException, so a non-null endpoint is required.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения
        /// </summary>
        public SendMessageToSocketException(IPEndPoint serverEndPoint, Exception inner)
            : base(string.Format(Peldatro.Net.ErrorMessages.SendMessageToSocketException, serverEndPoint.Address, serverEndPoint.Port), inner)
        {
            // GetSocket.SocketSendReceive throws this form when Send fails, before any reply is
            // read.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        protected SendMessageToSocketException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructor
    }

    /// <summary>
    /// Возникает при ошибке запуска прослушивания порта
    /// </summary>
    [global::System.Serializable]
    public class TcpListenerCreateException : DifferentPublishException
    {
        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public TcpListenerCreateException(IPEndPoint netInterface)
            : base(string.Format(ErrorMessages.TcpListenerCreateException, netInterface))
        {
            // netInterface fills {0} unchanged, so a null endpoint leaves that placeholder empty.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        /// <summary>
        /// Конструктор исключения 
        /// </summary>
        public TcpListenerCreateException(IPEndPoint netInterface, Exception inner)
            : base(string.Format(ErrorMessages.TcpListenerCreateException, netInterface), inner)
        {
            // Same text with the listener's start failure kept as InnerException.
            publishVariant = PublishVariants.InEventLogAndOutConsole;
        }

        protected TcpListenerCreateException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
