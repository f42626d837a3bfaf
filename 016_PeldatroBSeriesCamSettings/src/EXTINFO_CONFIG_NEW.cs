using System;
using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая дополнительную информацию конфигурации устройства (версия после 2.8.5.14)
	/// </summary>
	public struct EXTINFO_CONFIG_NEW
	{
		/// <summary>
		/// Размер структуры
		/// </summary>
		public Int32 nSize;
		/// <summary>
		/// Конфигурация NTP
		/// </summary>
		public NTP_CONFIG ntpConfig;			

		/// <summary>
		/// Конфигурация UPnP
		/// </summary>
		public UPNP_CONFIG upnpConfig;			
		
		/// <summary>
		/// Конфигурация e-mail
		/// </summary>
		public MAIL_CONFIG mailConfig; 			

		/// <summary>
		/// Имена тревожных входов и выходов
		/// </summary>
		public ALARM_INOUT_NAME alarmInOutName;

		/// <summary>
		/// Конфигурация Wireless
		/// </summary>
		public WF_NET_CONFIG wfConfig;			
		
		/// <summary>
		/// Параметры передачи данных
		/// </summary>
		public SEND_DEST sendDest;
		
		/// <summary>
		/// Время автосброса
		/// </summary>
		public AUTO_RESET_TIME autoResetTime;
		
		/// <summary>
		/// Настройки медиа-сервера
		/// </summary>
		public MEDIA_SERVER mediaServer;
		
		/// <summary>
		/// Информация о GPS
		/// </summary>
		public GPS_INFO gpsInfo;

		/// <summary>
		/// Зарезервированные объекты
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4*4)]
		public byte[] reserve;
	}
}
