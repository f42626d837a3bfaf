using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// Структура конфигурации устройства
    /// </summary>
    public struct DVS_CONFIG
    {
        /// <summary>
        /// Имя устройства
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] sysName;
        /// <summary>
        /// количество портов
        /// </summary>
        public byte sysInputNum;
        /// <summary>
        /// тип устройства
        /// </summary>
        public byte sysType;
        /// <summary>
        /// формат видеокодирования
        /// </summary>
        public byte sysVideoFormat;
        /// <summary>
        /// меню языка
        /// </summary>
        public byte sysLanguage;
        /// <summary>
        /// видео станадрт
        /// </summary>
        public byte sysStandard;
        /// <summary>
        /// идентификатор устройства (базовый IP адрес)
        /// </summary>
        public uint sysID;
        /// <summary>
        /// версия устройства
        /// </summary>
        public uint sysVer;
    }
}
