using System;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая прямоугольную область
	/// </summary>
	public struct AREA_RECT
	{
		/// <summary>
		/// Координата X
		/// </summary>
		public Int16 X;

		/// <summary>
		/// Координата Y
		/// </summary>
		public Int16 Y;

		/// <summary>
		/// Ширина
		/// </summary>
		public Int16 W;

		/// <summary>
		/// Высота
		/// </summary>
		public Int16 H;
	}
}
