using System;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая параметры сработки будильника
	/// </summary>
	public struct ALARM_LINKAGE
	{
		/// <summary>
		///На какой выход сработать
		public Int32 Output;

		/// <summary>
		/// Авто очистка после срабатывания
		public Int32 AutoClearTime;

		/// <summary>
		///Сохранять на удаленный диск
		public Int32 Record_PC;
		
		/// <summary>
		/// Сохранять на локальный диск
		public Int32 Record_Dev;
		
		/// <summary>
		/// Сохранять видеопоток или только кадры
		public Int32 RecordSvaeMode;
		/// <summary>
		/// Время сохранения
		public Int32 RecordTime;

		/// <summary>
		/// Сохранять снимки
		public Int32 ShootSaveMode;
		/// <summary>
		/// Номера каналов для фотографирования
		public Int32 ShootChns;
		/// <summary>
		/// Количество снимков
		public Int32 ShootNum;
		/// <summary>
		/// Интервал между снимками
		public Single ShootInterval;
		/// <summary>
		/// На какой адрес отправлять уведомление
		public Int32 EMail;
		/// <summary>
		/// Kept so the managed layout matches the native structure size; do not remove it.
		/// </summary>
		public int Reserved;
	}
}
