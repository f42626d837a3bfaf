using System;
using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая настройки записи снимков с канала по таймеру
	/// </summary>
	public struct CH_TIMER_SHOOT_CONFIG
	{
		/// <summary>
		/// Время в секундах
		/// </summary>
		public UInt16 KeepTime;

		/// <summary>
		/// Режим сохранения снимков
		/// </summary>
		public Int16 ShootSaveMode;

		/// <summary>
		/// Количество снимков
		/// </summary>
		public Int32 ShootNum;

		/// <summary>
		/// Интервал между снимками
		/// </summary>
		public Single ShootInterval;

		/// <summary>
		/// Расписание, временной интервал 1
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public TIME_SEGMENT_NEW[] tSchTable1;

		/// <summary>
		/// Расписание, временной интервал 2
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public TIME_SEGMENT_NEW[] tSchTable2;
	}
}
