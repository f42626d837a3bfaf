using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	#region Старая структура DVS_Parameter

	/// <summary>
	/// Структура всех параметров видеорегистратора.
	/// </summary>
	public struct  DVS_Parameter
	{
		/// <summary>
		/// Имя устройства.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
		public byte[] sysName;		
		/// <summary>
		/// Количество портов.
		/// </summary>
		public byte sysInputNum;	
		/// <summary>
		/// Тип устройства.
		/// </summary>
		public byte sysType;		
		/// <summary>
		/// Формат видеокодирования.
		/// </summary>
		public byte sysVideoFormat;	
		/// <summary>
		/// Меню языка.
		/// </summary>
		public byte sysLanguage;	
		/// <summary>
		/// Видео станадрт.
		/// </summary>
		public byte sysStandard;	
		/// <summary>
		/// идентификатор устройства (базовый IP адрес).
		/// </summary>
		public uint sysID;		
		/// <summary>
		/// Версия устройства.
		/// </summary>
		public uint sysVer;		

		/// <summary>
		/// Параметры видеосигнала.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public VIDEO_CONFIG[]	sysVideo;	

		/// <summary>
		/// Параметры детектора движения.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4/*MAX_VIDEOPORT*/)]
		public VIDEO_MOTION_CONFIG[] sysVideoMotion;

		/// <summary>
		/// Video mask settings, one entry for each of the 4 video ports, between motion and
		/// video-loss settings.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4/*MAX_VIDEOPORT*/)]
		public VIDEOMASK_CONFIG[] sysVideoMask;
		/// <summary>
		/// Параметры детектора изментения видеосигнала.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4/*MAX_VIDEOPORT*/)]
		public VIDEOLOSE_CONFIG[] sysVideoLose;  
		/// <summary>
		/// Конфигурация аудио.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public AUDIO_CONFIG[] sysAudio; 
		/// <summary>
		/// Конфигурация сети.
		/// </summary>
		public NET_CONFIG sysNet;
		/// <summary>
		/// Конфигурация последовательного порта.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2/*MAX_COM*/)]
		public COM_CONFIG[] sysCom;

		/// <summary>
		/// Конфигурация детектора датчика
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4/*MAX_SENSOR*/)]
		public SENSOR_CONFIG[] sysSensor;
		/// <summary>
		/// Конфигурация пользователей.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5/*MAX_USER*/)]
		public USER_CONFIG[] sysUser;

		/// <summary>
		/// The field order and every SizeConst must match the native structure. For example, 36
		/// protocol entries here against 4 in the new layout give different sizes.
		/// </summary>
		public byte YunTaiProtocolNum;

		/// <summary>
		/// Протокол редактирования!!!!
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 36/*MAX_CUSTOMYT*/)]
		public YUNTAI_INFO[] YunTaiInfo;
	}
	#endregion Старая структура DVS_Parameter

	#region Структура DVS_Parameter_New
	/// <summary>
	/// структура DVS_Parameter_New
	/// </summary>
	public struct DVS_Parameter_New 
	{
		/// <summary>
		/// Размер структуры 
		/// </summary>
		public int dwSize;
		/// <summary>
		/// Имя устройства
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
		public byte[] sysName;		
		/// <summary>
		/// Количество портов
		/// </summary>
		public byte sysInputNum;	
		/// <summary>
		/// Тип устройства
		/// </summary>
		public byte sysType;		
		/// <summary>
		/// Формат видеокодирования
		/// </summary>
		public byte sysVideoFormat;	
		/// <summary>
		/// Меню языка
		/// </summary>
		public byte sysLanguage;	
		/// <summary>
		/// Видео станадрт
		/// </summary>
		public int sysStandard;	
		/// <summary>
		/// Идентификатор устройства (базовый IP адрес)
		/// </summary>
		public int sysID;		
		/// <summary>
		/// Версия устройства
		/// </summary>
		public int sysVer;		

		/// <summary>
		/// Параметры видеосигнала
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public VIDEO_CONFIG_NEW[]	sysVideo;	

		/// <summary>
		/// Параметры детектора дижения
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4/*MAX_VIDEOPORT*/)]
		public VIDEOMOTION_CONFIG_NEW[] sysVideoMotion;

		/// <summary>
		/// Same field order as the old layout, but it uses the newer element types and a leading
		/// size field. The two layouts are not interchangeable.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4/*MAX_VIDEOPORT*/)]
		public VIDEOMASK_CONFIG_NEW[] sysVideoMask;
		/// <summary>
		/// Параметры детектора изменения видеосигнала
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4/*MAX_VIDEOPORT*/)]
		public VIDEOLOSE_CONFIG_NEW[] sysVideoLose;  
		/// <summary>
		/// Конфигурация аудио
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public AUDIO_CONFIG[] sysAudio; 
		/// <summary>
		/// Конфигурация сети
		/// </summary>
		public NET_CONFIG sysNet;
		/// <summary>
		/// Конфигурация последовательного порта
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2/*MAX_COM*/)]
		public COM_CONFIG[] sysCom;

		/// <summary>
		/// Конфигурация детектора сенсора
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4/*MAX_SENSOR*/)]
		public SENSOR_CONFIG_NEW[] sysSensor;
		/// <summary>
		/// Конфигурация пользователя
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5/*MAX_USER*/)]
		public USER_CONFIG[] sysUser;
		/// <summary>
		/// Конфигурация тревоги!!
		/// </summary>
		public EXTINFO_CONFIG sysExtConfig;	// имена входных и выходных тревоги, настройки e-mail, NTP и беспроводной сети
		
		/// <summary>
		/// Информация о жёстком диске
		/// </summary>
		public DISK_INFO DiskInfo;
		/// <summary>
		/// Таймер настроек записи видео с канала
		/// </summary>
		public TIMER_RECORD_CONFIG TimerRecordCfg; 
		/// <summary>
		/// Таймер настроек записи снимков с канала
		/// </summary>
		public TIMER_SHOOT_CONFIG TimerShootCfg;  
		/// <summary>
		/// Конфигурация тревог по внешнему датчику!!!
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public RF_ALARM_CONFIG[]    rfAlarmCfg;
		/// <summary>
		/// Конфигурация сетевых тревог
		/// </summary>
		public NET_ALARM_CONFIG	netAlarmCfg;		
		/// <summary>
		/// Конфигурация пользовательских данных
		/// </summary>
		public USERDATA_CONFIG	userData;		

		/// <summary>
		/// Номер протокола PTZ 
		/// </summary>
		public int YunTaiProtocolNum;

		/// <summary>
		/// Номер протокола PTZ 
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public YUNTAI_INFO[] YunTaiInfo;
		/// <summary>
		/// Зарезервированные объекты
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public byte[]			reserved;		
	}
	#endregion Структура DVS_Parameter_New
}
