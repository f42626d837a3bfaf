using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, определяющая протокол редактирования
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DD_YUNTAI_SET
	{
        /// <summary>
        /// Имя
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] Name;

		/// <summary>
		/// Номер PTZ
		/// </summary>
		public byte YTAddr;
		
        /// <summary>
        /// Параметры последовательного порта
        /// </summary>
        public DD_COM_CONFIG ComSet;
		
		/// <summary>
		/// Зарезервированные объекты
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] nReserved;
	}
}
