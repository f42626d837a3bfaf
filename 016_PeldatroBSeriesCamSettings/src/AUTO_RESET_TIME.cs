using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая время автосброса
	/// </summary>
	public struct AUTO_RESET_TIME
	{
		/// <summary>
		/// Включение автосброса
		/// </summary>
		public byte open;

		/// <summary>
		/// Секунда
		/// </summary>
		public byte second;

		/// <summary>
		/// Минута
		/// </summary>
		public byte minute;

		/// <summary>
		/// Час
		/// </summary>
		public byte hour;

		/// <summary>
		/// День недели
		/// </summary>
		public byte week;

		/// <summary>
		/// Зарезервированная структура
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public byte[] res;
	}
}
