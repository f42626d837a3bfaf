using VideoSource;

namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Цвет наложенного текста
	/// </summary>
	public enum ColorTextOverlay
	{
		/// <summary>
		/// Белый
		/// </summary>
		[Name("White")]
		White,
		/// <summary>
		/// Черный
		/// </summary>
		[Name("Black")]
		Black,
		/// <summary>
		/// Желтый
		/// </summary>
		[Name("Yellow")]
		Yellow,
		/// <summary>
		/// Красный
		/// </summary>
		[Name("Red")]
		Red,
		/// <summary>
		/// Синий
		/// </summary>
		[Name("Blue")]
		Blue
	}
}
