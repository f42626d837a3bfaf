using System;
using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая передачу данных через последовательный порт
	/// </summary>
	public struct COMM_CTRL
	{
		/// <summary>
		/// Номер последовательного порта
		/// </summary>
		public byte COMMNo;

		/// <summary>
		/// Параметры последовательного порта
		/// </summary>
		public COM_CONFIG COMConfig;

		/// <summary>
		/// Длина данных
		/// </summary>
		public UInt16 DataLength;

		/// <summary>
		/// Данные
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public byte[] Data;
	}
}
