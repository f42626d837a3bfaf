using System;
using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая дополнительную информацию конфигурации устройства (версия до 2.8.5.13)
	/// </summary>
	public struct EXTINFO_CONFIG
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
		/// Резервная конфигурация для записи видео и снимков
		/// </summary>
		public RECORD_CONFIG recordConfig;
		
		/// <summary>
		/// Информация о жестком диске
		/// </summary>
		public DISK_INFO diskInfo;

		/// <summary>
        /// Зарезервированная структура
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
		public byte[] reserve;
	}
}
