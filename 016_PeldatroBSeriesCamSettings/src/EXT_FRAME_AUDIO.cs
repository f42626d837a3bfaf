using System;
using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая параметры аудио
	/// </summary>
	public struct EXT_FRAME_AUDIO
	{
		/// <summary>
		/// Тип кодирования аудио
		/// </summary>
		public UInt16					nAudioEncodeType;				
		
		/// <summary>
		/// Аудио каналы
		/// </summary>
		public UInt16					nAudioChannels;		
		
		/// <summary>
		/// Разрядность аудио
		/// </summary>
		public UInt16					nAudioBits;				
		
		/// <summary>
		/// Two padding bytes after three 16-bit fields, 6 bytes, bring the sample count to offset
		/// 8.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		public byte[]           szReserve;		
		
		/// <summary>
		/// Количество аудио отсчетов
		/// </summary>
		public Int32					nAudioSamples;					

		/// <summary>
		/// Битрейт аудио
		/// </summary>
		public Int32					nAudioBitrate;					
	}
}
