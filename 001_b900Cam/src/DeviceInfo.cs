using System;
using System.Net;

using VideoSource;

namespace b900Cam
{
    /// <summary>
    /// Serializable and cloneable so a discovered device's settings can be copied and edited
    /// without touching the original entry.
    /// </summary>
    [Serializable]
    public class DeviceInfo: ICloneable
    {
        /// <summary>
        /// Тип камеры - ip, ipds, ipmr...
        /// </summary>
        public DVS_MACHINE_TYPE DvsType;
        /// <summary>
        /// Имя/ммодек устройства
        /// </summary>
        public string Name = "";
        /// <summary>
        /// IP адрес
        /// </summary>
        public string IPAddress = "";
        /// <summary>
        /// Маска сети
        /// </summary>
        public string Mask = "";
        /// <summary>
        /// MAC адрес камеры
        /// </summary>
        public byte[] MacAddress;

        /// <summary>
        /// Gateway
        /// </summary>
        public string Gateway = "";
        /// <summary>
        /// DNS
        /// </summary>
        public string DNS = "";

        /// <summary>
        /// Мультикаст групповой IP адрес
        /// </summary>
        public string MulticastIPAddress = "";

        /// <summary>
        /// Порт передачи данных
        /// </summary>
        public int DataPort;
        /// <summary>
        /// WEB порт
        /// </summary>
        public int WebPort;
        /// <summary>
        /// Мультикаст порт
        /// </summary>
        public int MulticastPort;

        /// <summary>
        /// Количество каналов
        /// </summary>
        public int ChannelTotal = 0;

        /// <summary>
        /// ID устройства из которого получен ответ на поиск
        /// </summary>
        public int DeviceID = 0;

        /// <summary>
        /// Empty string when no MAC was received; otherwise colon-separated upper-case hex.
        /// </summary>
        public string MacAddressPresent
        {
            get
            {
                if (MacAddress == null)
                    return "";
                return ToolsClass.MacAddressToString(MacAddress, ":").ToUpper();
            }
        }

        /// <summary>
        /// Address the search reply came from, which may differ from IPAddress.
        /// </summary>
        public string AnswererIPAddress = "";

        /// <summary>
        /// Возвращает новый экземпляр структуры с теми же значениями полей
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Strings are immutable and shared safely, but the MAC array is cloned so editing the
            // copy's bytes never alters this instance.
            DeviceInfo n = new DeviceInfo
                {
                    DvsType = DvsType,
                    MacAddress = MacAddress == null ? null : (byte[])MacAddress.Clone(),
                    Name = Name,
                    IPAddress = IPAddress,
                    Mask = Mask,
                    Gateway = Gateway,
                    DNS = DNS,
                    MulticastIPAddress = MulticastIPAddress,
                    DataPort = DataPort,
                    WebPort = WebPort,
                    MulticastPort = MulticastPort,
                    ChannelTotal = ChannelTotal,
                    DeviceID = DeviceID,
                    AnswererIPAddress = AnswererIPAddress
                };

            return n;
        }
    }
}
