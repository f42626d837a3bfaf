using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура конфигурации изображения
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DD_IMAGE_CONFIG
	{
        /// <summary>
        /// яркость 
        /// </summary>
        public byte Bright;

        /// <summary>
        /// резкость
        /// </summary>
        public byte Shades;

        /// <summary>
        /// контрастность
        /// </summary>
        public byte Contrast;

        /// <summary>
        /// насыщенность
        /// </summary>
        public byte Saturate;

        /// <summary>
        /// яркость экрана
        /// </summary>
        public byte MenuBright;
	}
}
