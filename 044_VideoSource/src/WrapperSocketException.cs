/*
 * Exception that turns a socket failure into a message built from three values: the SocketError
 * name, the numeric code and a Russian description looked up from that code. Wrapping a
 * SocketException takes all three from it and records its SocketErrorCode in ErrorType. Wrapping
 * anything else, or using the parameterless constructor, falls back to SocketError.SocketError
 * with code -1. FindInStack lets callers find such a wrapper anywhere in an InnerException chain,
 * for example to read ErrorType after the exception has been wrapped again.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace VideoSource
{
    [Serializable]
    public class WrapperSocketException : DifferentPublishException
    {
        /// <summary>
        /// Set only by the wrapping constructor; the parameterless and deserialization constructors
        /// leave it at the enum's default, SocketError.Success.
        /// </summary>
        public SocketError ErrorType { get; private set; }

        /// <summary>
        /// Code -1 is the numeric value of SocketError.SocketError, so the name, the code and the
        /// description all describe the same generic failure.
        /// </summary>
        public WrapperSocketException()
            : base(string.Format(ErrorMessages.WrapperSocketException, Enum.GetName(typeof(SocketError),SocketError.SocketError), -1, GetDescription(-1)))
        {  }

        /// <summary>
        /// Each argument tests the inner exception on its own. For a SocketException, the name
        /// comes from SocketErrorCode, while the code and description come from ErrorCode, the
        /// native error number; a refused connection, for example, gives ConnectionRefused, 10061
        /// and the matching text. A null or non-socket inner exception gives SocketError, -1 and
        /// its description.
        /// </summary>
        public WrapperSocketException(Exception inner)
            : base(string.Format(ErrorMessages.WrapperSocketException, inner is SocketException? Enum.GetName(typeof(SocketError), (inner as SocketException).SocketErrorCode): Enum.GetName(typeof(SocketError), SocketError.SocketError), 
                    (inner is SocketException) ? (inner as SocketException).ErrorCode.ToString() : "-1",
                    (inner is SocketException) ? GetDescription((inner as SocketException).ErrorCode) : GetDescription(-1)), inner)
        { 
            ErrorType = (inner is SocketException) ? (inner as SocketException).SocketErrorCode : SocketError.SocketError; 
        }

        /// <summary>
        /// Casts the integer to SocketError and maps each listed member to a fixed Russian
        /// sentence. Any code that matches no listed case, including a value that is not an enum
        /// member, returns "?". Because SocketError values equal the native Winsock error numbers,
        /// passing SocketException.ErrorCode finds the right entry.
        /// </summary>
        static string GetDescription(int errorCode)
        {
            // No range check is needed: any int converts to the enum, and an unknown value simply
            // matches no case.
            SocketError err = (SocketError)errorCode;
            switch (err)
            {
                // -1 lands here, which is how the fallback constructors get their text.
                case SocketError.SocketError: return "Произошла неопознанная ошибка объекта Socket";
                case SocketError.Success: return "Операция объекта Socket выполнена успешно";
                case SocketError.OperationAborted: return "Перекрывающаяся операция была прервана из-за закрытия объекта Socket";
                case SocketError.IOPending: return "приложение инициировало перекрывающуюся операцию, которая не может быть закончена немедленно";
                
                case SocketError.Interrupted: return "Блокирующее обращение к объекту Socket отменено";
                
                case SocketError.AccessDenied: return "произведена попытка доступа к объекту Socket способом, запрещённым его разрешениями доступа";
                
                case SocketError.Fault: return "поставщиком основного сокета обнаружен недопустимый указатель адреса";
                
                case SocketError.InvalidArgument: return "Предоставлен недопустимый аргумент для члена объекта Socket";
                
                case SocketError.TooManyOpenSockets: return "слишком много открытых сокетов в основном поставщике сокета.";
                
                case SocketError.WouldBlock: return "Опреация на незаблокированном сокете не может быть закончена немедленно";
                case SocketError.InProgress: return "Выполняется блокирующая операция";
                
                case SocketError.AlreadyInProgress: return "операция незаблокированного объекта Soket уже выполняется";
                
                case SocketError.NotSocket: return "Предпринята попытка выполнить операцию объекта Socket не на сокете";
                
                case SocketError.DestinationAddressRequired: return "требуемый адрес был пропущен в операции на объекте socket";
                
                case SocketError.MessageSize: return "у датаграммы слишком большая длина";
                
                case SocketError.ProtocolType: return "Неверный тип протокола для данного объекта Socket";
                case SocketError.ProtocolOption: return "Для объекта Socket был использован неизвестный, недопустимый или неподдерживаемый параметр или уровень";
                
                case SocketError.ProtocolNotSupported: return "Протокол не реализован или не настроен";
                
                case SocketError.SocketNotSupported: return "Указанный тип сокета не поддерживается в данном семействе адресов";
                
                case SocketError.OperationNotSupported: return "семейство адресов не поддерживается семейством протоколов";
                
                case SocketError.ProtocolFamilyNotSupported: return "семейство адресов не реализовано или не настроено";

                case SocketError.AddressFamilyNotSupported: return "Указанное семейство адресов не поддерживается";

                case SocketError.AddressAlreadyInUse: return "Обычно разрешается использовать только адрес";
                
                case SocketError.AddressNotAvailable: return "указанный IP адрес в данном контексте является недопустимым";
                
                case SocketError.ConnectionAborted: return "подключение разорвано платформой .NET Framework или поставщиком основного сокета";
                
                case SocketError.ConnectionReset: return "подключение сброшено удалённым компьютером";
                
                case SocketError.NetworkDown: return "Сеть недоступна";
                case SocketError.NetworkUnreachable: return "не существует маршрута к удалённому узлу";
                
                case SocketError.NetworkReset: return "Приложение пытается задать значение KeepAlive для подключения, которое уже отключено";
                
                case SocketError.NoBufferSpaceAvailable: return "отсутствует свободное буферное пространство для операции объекта Socket";
                
                case SocketError.IsConnected: return "объект Socket уже подключен";
                
                case SocketError.NotConnected: return "приложение пытается отправить или получить данные, а объект Socket не подключен";
                
                case SocketError.Disconnecting: return "Выполняется правильная последовательность отключения";
                
                case SocketError.Shutdown: return "Запрос на отправку или получение данных отклонён так как объект Socket уже закрыт";
                
                case SocketError.TimedOut: return "окончилось время ожидания попытки подключения, или произошёл сбой при отклике подключённого узла";
                case SocketError.ConnectionRefused: return "удалённый узел активно отказывает в подключении";
                
                
                case SocketError.HostDown: return "ошибка при выполнении операции, вызванная отключением удалённого узла";
                case SocketError.HostUnreachable: return "отсутствует сетевой маршрут к указанному узлу";

                case SocketError.ProcessLimit: return "слишком много процессов используется основным поставщиком сокета";

                
                 // Ошибки, возвращаемые операцией WSAStartup
                 case SocketError.SystemNotReady: return "Подсистема сети недоступна";
                 case SocketError.VersionNotSupported: return "Версия основного поставщика сокета выходит за пределы допустимого диапазона";
                 case SocketError.NotInitialized: return "основной поставщик сокета не инициализирован";
                 case SocketError.TypeNotFound: return "Указанный класс не найден";

                // Ошибки, возвращаемые операциями GetAddrByInfo и GetNameByInfo

                 case SocketError.HostNotFound: return "такой узел не существует. Данное имя не является ни официальным именем узла ни псевдонимом";
                 case SocketError.TryAgain: return "Не удалось разрешить имя хоста. Попробуйте попытку позже";
                 case SocketError.NoRecovery: return "неустранимая ошибка или не удаётся найти запрошенную базу данных";
                 case SocketError.NoData: return "требуемое имя или IP-адрес не найдены на сервере имён";
            }
            return "?";
        }
        /// <summary>
        /// Walks from the given exception down through InnerException, checking the exception
        /// itself first. It returns the first WrapperSocketException found, or null if the chain
        /// has none. The argument must not be null, because the loop reads InnerException of the
        /// current exception before any null test.
        /// </summary>
        public static WrapperSocketException FindInStack(Exception exception)
        {
            WrapperSocketException res = null;
            Exception excThread = exception;
            do
            {
                if (excThread is WrapperSocketException)
                {
                    res = (WrapperSocketException)excThread;
                    break;
                }
                else excThread = excThread.InnerException;
            } while (excThread != null);

            return res;
        }

        /// <summary>
        /// Passes everything to the base class so the [Serializable] exception can be rebuilt when
        /// it is deserialized.
        /// </summary>
        protected WrapperSocketException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {  }
    }
}
