using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая информацию о локальном жестком диске
	/// </summary>
	public struct DISK_INFO
	{
		/// <summary>
		/// Кол-во локальных жестких дисков
		/// </summary>
		public int DiskNum;
		/// <summary>
		/// Тип работы HDD
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8/*MAX_DISK*/)]
		public byte[] DiskType;
		/// <summary>
		/// Общий размер HDD, мегабайт
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8/*MAX_DISK*/)]
		public int[] TotalSize;
		/// <summary>
		/// Размер свободного HDD, мегабайт 
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8/*MAX_DISK*/)]
		public int[] FreeSize;
		/// <summary>
		/// Резерв
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8/*MAX_DISK*/)]
		public byte[] Reserved;
	}
}
