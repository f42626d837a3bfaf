using System;
using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, определяющая основные параметры устройства
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DD_SYSTEM_PARAM
	{
        /// <summary>
        /// Имя устройства
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] Name;

		/// <summary>
		/// Тип устройства
		/// </summary>
		public byte Type;
		
		/// <summary>
		/// Меню языка
		/// </summary>
		public byte Language;
		
		/// <summary>
		/// Формат кодировки видео
		/// </summary>
		public byte Standard;
		
		/// <summary>
		/// Код устройства
		/// </summary>
		public int ID;
		
        /// <summary>
        /// Адрес PTZ
        /// </summary>
        public int RS485Addr;
		
        /// <summary>
        /// Номер протокола PTZ
        /// </summary>
        public int RS485Func;
		
        /// <summary>
        /// Скорость передачи RS485
        /// </summary>
        public int RS485Baud;
		
        /// <summary>
        /// Версия устройства
        /// </summary>
        public int Version;
		
        /// <summary>
        /// Уровень доступа к удаленному
        /// </summary>
        public byte RemoteID;

		/// <summary>
		/// Выход аудио 
		/// </summary>
		public byte Audio;
		
		/// <summary>
		/// Отображает время в качестве позднего времени
		/// </summary>
		public byte TimeOn;
		
		/// <summary>
		/// Формат отображения в DMA0
		/// </summary>
		public byte DispMode;
		
		/// <summary>
		/// Качество изображения
		/// </summary>
		public byte ImageQulity;
		
        /// <summary>
        /// Резерв
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
        private byte[] Reserve;
   
	}
}
