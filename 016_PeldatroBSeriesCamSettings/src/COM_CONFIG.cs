using System;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура конфигурации последовательного порта
	/// </summary>
	public struct COM_CONFIG
	{
		/// <summary>
		/// Скорость передачи
		/// </summary>
		public Int32 Baudrate;

		/// <summary>
		/// Количество битов данных
		/// </summary>
		public byte Databit;

		/// <summary>
		/// Стоп-бит
		/// </summary>
		public byte Stopbit;

		/// <summary>
		/// Бит чётности
		/// </summary>
		public byte CheckType;

		/// <summary>
		/// Режим управления последовательным портом
		/// </summary>
		public byte Flowctrl;
	}
}
