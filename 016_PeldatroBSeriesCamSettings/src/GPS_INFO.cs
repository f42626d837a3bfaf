using System;
using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая информацию о GPS
	/// </summary>
	public struct GPS_INFO
	{
		/// <summary>
		/// Выбор режима GPS, 0:off 1:on
		/// </summary>
		public byte bGpsOpen;

		/// <summary>
		/// Статус соединения GPS, 0:off 1:on
		/// </summary>
		public byte gpsStatus;
		
		/// <summary>
		/// Номер порта сервера
		/// </summary>
		public UInt16 serverPort;
		
		/// <summary>
		/// IP сервера
		/// </summary>
		public UInt32 serverIP;
		
		/// <summary>
		/// Отвечает за отображение данных GPS на экране
		/// </summary>
		public byte bGpsOSD;
		
		/// <summary>
		/// Платформы GPS
		/// </summary>
		public byte gpsPlatform;
		
		/// <summary>
		/// Номер телефона
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
		public byte[] phoneNum;
		
		/// <summary>
		/// Зарезервированная структура
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public byte[] res;
	}
}
