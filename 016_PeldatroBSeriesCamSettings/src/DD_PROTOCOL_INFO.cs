using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура протокола редактирования
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DD_PROTOCOL_INFO
	{
		/// <summary>
		/// Имя протокола
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] Name;

		/// <summary>
		/// Если для мигающих лам
		/// </summary>
		public byte Exist;
		
		/// <summary>
		/// Зарезервированные объекты
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] nReserved;
	}
}
