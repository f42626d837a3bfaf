/*
 * Writes a placeholder H.264 NAL unit into the tail of a caller's buffer, for use where an empty
 * video frame is needed.
 */
using System;
using Peldatro.CameraStream;

namespace Peldatro.AudioVideoFormats.H264
{
	public abstract class H264Core
    {
		#region [  Methods  ]

		/// <summary>
		/// Создаёт пустой видео фрэйм
		/// </summary>
		/// <param name="buffer">Буфер, в который поместить "пустое" видео фрейм</param>
		/// <param name="byteTotal">Длина буфера для размещения фрэйма</param>
		/// <param name="byteOffset">Смещение начало видео фрейма в буфере</param>
		/// <returns>Смещение для начала</returns>
		public static int FillEmptyFrame(byte[] buffer, int byteTotal, int byteOffset = -1)
		{
			int index = byteOffset == -1 ? 0 : byteOffset;

			/// Нальная единица, признак конца предыдущей нальной единицы
			index++;

			/// Добавляем NAL SPS для контейнера H264
			int len = BaseFrame.h264NextNalStartCode.Length;
			// Writes only if more than 2 + len bytes remain after skipping one byte and reserving
			// the last. Otherwise nothing is written and the start index plus one is returned. For
			// example, a 20-byte buffer with offset -1 gets the start code at index 1, 0x0C right
			// after it, 0xFF up to index 18 and 0x80 at index 19, which is returned.
			if (Math.Min(byteTotal, buffer.Length) - index - 1 > 2 + len)
			{
				Buffer.BlockCopy(BaseFrame.h264NextNalStartCode, 0, buffer, index, len);
				index += len;

				buffer[index] = 0x0C;
				/// 00 00 00 01 0C FF FF .. FF 80 - Пустой фрэйм полностью вызывает появление ошибки
				/// поэтому NAL PAD предыдущего фрэйма превращаем в "мусорный" NAL SPS
				while (++index < Math.Min(byteTotal, buffer.Length) - 1)
				{
					buffer[index] = 0xFF;
				}
				buffer[index] = 0x80;
				///CRC несуществующей единицы
			}

			return index;
		}

		#endregion
    }
}
