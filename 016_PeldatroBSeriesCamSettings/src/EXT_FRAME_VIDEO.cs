using System;
using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая параметры видеопотока
	/// </summary>
	public struct EXT_FRAME_VIDEO
	{
		/// <summary>
		/// Формат видео кодирования
		/// </summary>
		public UInt16			nVideoEncodeType;			
		
		/// <summary>
		/// Ширина изображения
		/// </summary>
		public UInt16			nVideoWidth;				

		/// <summary>
		/// Высота изображения
		/// </summary>
		public UInt16			nVideoHeight;				

		/// <summary>
		/// Цветовая модель видео кодирования
		/// </summary>
		public byte		cPal;			
		
		/// <summary>
		/// Цветовая модель видео кодирования
		/// </summary>
		public byte		cTwoFeild;		
		
		/// <summary>
		/// Частота кадров видео
		/// </summary>
		public byte		nFrameRate;				

		/// <summary>
		/// Seven reserved bytes after three 16-bit fields and three bytes, 9 bytes, bring the
		/// structure to 16 bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
		public byte[]   szReserve;		
	}
}
