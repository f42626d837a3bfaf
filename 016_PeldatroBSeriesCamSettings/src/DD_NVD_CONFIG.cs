using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура конфигурации устройства
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DD_NVD_CONFIG
	{
        /// <summary>
        /// Структура, определяющая основые настройки устройства
        /// </summary>
		public DD_SYSTEM_PARAM sysParam;
		
		/// <summary>
		/// Структура, определяющая сетевые параметры устройства
		/// </summary>
		public DD_NET_CONFIG sysNet;

		/// <summary>
		/// Структура, определяющая конфигурацию последовательного порта
		/// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public DD_COM_CONFIG[] sysCom;
		
		/// <summary>
		/// Структура, определяющая изображение
		/// </summary>
		public DD_IMAGE_CONFIG sysImage;
		
		/// <summary>
		/// Структура, определяющая параметры пользователя
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
		public DD_USER_CONFIG[] sysUser;
		
		/// <summary>
		/// Структура, определяющая реле тревоги
		/// </summary>
		public DD_ALARMOUT_CONFIG sysAlarmOut;
		
		/// <summary>
		/// Структура, определяющая протокол редактирования
		/// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public DD_PROTOCOL_INFO[] YunTaiInfo;
		
		/// <summary>
		/// Структура, определяющая, набор правок
		/// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public DD_YUNTAI_SET[] YunTaiSet;
	}
}
