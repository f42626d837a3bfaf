namespace Peldatro.Net
{
    /// <summary>
    /// Holds shared numeric settings; abstract so it is only used through its constants, never
    /// instantiated.
    /// </summary>
    public abstract class Constants
    {        
        /// <summary>
        /// Тайм-аут получения списка свободных портов
        /// </summary>
        public const int BusyPortListFreeTimeout = 20000;// 20 секунд
    }
}
