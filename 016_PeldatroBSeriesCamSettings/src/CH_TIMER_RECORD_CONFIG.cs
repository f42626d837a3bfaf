using System;
using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая настройки записи видео с канала по таймеру
	/// </summary>
	public struct CH_TIMER_RECORD_CONFIG
	{
		/// <summary>
		/// Время записи в секундах
		/// </summary>
		public UInt16 KeepTime;

		/// <summary>
		/// Режим сохранения записи
		/// </summary>
		public UInt16 RecordSvaeMode;

		/// <summary>
		/// Two reserved 32-bit words, 8 bytes, between the mode and the schedule tables; the native
		/// layout depends on them.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public Int32[] reserve;

		/// <summary>
		/// Расписание времени записи, временной интервал 1
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public TIME_SEGMENT_NEW[] tSchTable1;

		/// <summary>
		/// Расписание времени записи, временной интервал 2
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public TIME_SEGMENT_NEW[] tSchTable2;
	}
}
