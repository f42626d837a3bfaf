using VideoSource;

namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Тип кодировщика.
	/// </summary>
	public enum EncoderMode
	{
		/// <summary>
		/// Качественный
		/// </summary>
		[Name("Quality")]
		Quality,
		/// <summary>
		/// Скоростной
		/// </summary>
		[Name("Speed")]
		Speed
	}
}
