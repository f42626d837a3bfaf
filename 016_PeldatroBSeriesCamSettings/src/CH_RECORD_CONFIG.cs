using System;
using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	#region CH_RECORD_CONFIG
	/// <summary>
	/// Структура, инкапсулирующая сохранение видеокадров
	/// </summary>
	public struct CH_RECORD_CONFIG
	{
		/// <summary>
		/// время записи в секундах
		/// </summary>
		public UInt16 KeepTime;
		/// <summary>
		/// Padding that keeps the two schedule tables at the native offset.
		/// </summary>
		public Int16 reserve;

		/// <summary>
		/// расписание времени записи, временной интервал 1
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8/*MAX_TIMESEGMENT*/)]
		public TIME_SEGMENT[] tSchTable1;

		/// <summary>
		/// расписание времени записи, временной интервал 2
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8/*MAX_TIMESEGMENT*/)]
		public TIME_SEGMENT[] tSchTable2;
	}
	#endregion
}
