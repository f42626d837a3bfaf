using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура конфигурации выходных реле тревоги
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DD_ALARMOUT_CONFIG
	{
		/// <summary>
		/// Открыть/закрыть реле тревоги
		/// </summary>
		public byte Open;

		/// <summary>
		/// Реле срабатывания от сенсора
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] SensorAlarm;

		/// <summary>
		/// Реле срабатывания от детектора движения
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] MotionAlarm;

		/// <summary>
		/// Реле срабатывания вывода из обзора
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] ViLoseAlarm;

		/// <summary>
		/// Зарезервированно
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] Reserve;
	}
}
