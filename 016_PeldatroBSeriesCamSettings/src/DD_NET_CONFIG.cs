using System;
using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура конфигурации LAN
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DD_NET_CONFIG
	{
        /// <summary>
        /// IP-адрес 
        /// </summary>
        public int IPAddr;

        /// <summary>
        /// Маска подсети
        /// </summary>
        public int SubNetMask;

        /// <summary>
        /// шлюз по умолчанию
        /// </summary>
        public int GateWay;

        /// <summary>
        /// порт передачи данных
        /// </summary>
        public short ComPortNo;

        /// <summary>
        /// порт WEB сервера
        /// </summary>
        public short WebPortNo;

        /// <summary>
        /// IP-alanes  для групповой задачи
        /// </summary>
        public int MultiCastIPAddr;

        /// <summary>
        /// Port group task
        /// </summary>
        public short MultiCastPortNo;

        /// <summary>
        /// MAC адрес компьютера
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] RT8139MAC;

        /// <summary>
        /// Динамическое конфигурирование компьютера
        /// </summary>
        public byte DHCP;

		/// <summary>
		///  PPPoE использование
		/// </summary>
		public short PppoeOpen;

        /// <summary>
        /// IP-адрес PPPoE
        /// </summary>
        public int PppoeIPAddr;

        /// <summary>
        /// Имя пользователя PPPoE
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] PppoeName;

        /// <summary>
        /// Пароль пользователя PPPoE
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] PppoePass;

		/// <summary>
		///  Использование DDNS
		/// </summary>
		public int DdnsOpen;

        /// <summary>
        /// Имя пользователя DDNS
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] DdnsName;

        /// <summary>
        /// Пароль пользователя DDNS
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] DdnsPass;

        /// <summary>
        /// DDNS сервер
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] DdnsIP;

        /// <summary>
        /// DDNS порт
        /// </summary>
        public short DdnsPortNo;

        /// <summary>
        /// WEB порт
        /// </summary>
        public short DdnsMapWebPort;

        /// <summary>
        /// Порт данных
        /// </summary>
        public short DdnsMapDataPort;

        /// <summary>
        /// IP DNS масштабного сервера
        /// </summary>
        public short DNSHostIP;

        /// <summary>
        /// Состояние соединения с масштабным сервером
        /// </summary>
        public Boolean ConnectCenter;

        /// <summary>
        /// IP-адрес того сервера
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] ConnectCenterIP;

        /// <summary>
        /// Порт связи на масштабном сервере
        /// </summary>
        public short ConnectCenterPort;

		/// <summary>
		/// Эффективная задача,определенная в app_service.h.
		/// </summary>
		public short appFunction;
		
		/// <summary>
		/// Интервал данных протокола TCP
		/// </summary>
		public byte tcpSendInterval;
		
		/// <summary>
		/// Интервал данных протокола UDP
		/// </summary>
		public byte udpSendInterval;
		
		/// <summary>
		/// Максимальный размер пакета
		/// </summary>
		public short PacketMTU;
		
		/// <summary>
		/// Режимы сохранения снимков.
		/// </summary>
		public byte CaptureMode;
		
		/// <summary>
		/// Резервный порт данных
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] CapturePort;
		/// <summary>
		/// Placed after the capture port to match the native field order. Moving this field or the
		/// next one shifts the name that follows.
		/// </summary>
		public int DdnsIP2;
		public short DdnsPortNo2;

		/// <summary>
		/// Имя устройства
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
		public byte[] sysByname;
		
		/// <summary>
		/// Не определенный
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
		public byte[] NetReserve;
	}
}
