using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура конфигурации COM порта
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DD_COM_CONFIG
	{
        /// <summary>
        /// скорость передачи
        /// </summary>
        public int Baudrate;

        /// <summary>
        /// количество битов данных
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
        /// Поле, определяющее режим управления последовательным портом
        /// </summary>
        public byte Flowctrl;
	}
}
