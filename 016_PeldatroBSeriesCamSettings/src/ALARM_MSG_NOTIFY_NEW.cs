using System;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая в себе ALARM_MSG_NOTIFY_NEW 
	/// </summary>
	public struct ALARM_MSG_NOTIFY_NEW
	{
		/// <summary>
		/// Хэндл сервера в локальной машине(Logon login)
		/// </summary>
		public System.IntPtr hLogonServer;

		/// <summary>
		/// Клиент-ID клиент-дискриптора
		/// </summary>
		public Int32 dwClientID;

		/// <summary>
		/// IP-адрес сервера(в формате big-endian)
		/// </summary>
		public Int32 dwServerIP;

		/// <summary>
		/// Порт сервера(в формате big-endian)
		/// </summary>
		public Int32 dwServerPort;

		/// <summary>
		/// Состояние тревожных сигналов
		/// </summary>
		public ALARM_STATUS_OUTPUT_NEW alarmStatus;
	}
}
