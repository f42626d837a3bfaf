/*
 * Provides G.711 helpers: sample counting, which treats each byte of a frame as one sample, and
 * silence filling with the A-law or µ-law silence byte.
 */
using System;
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.AudioVideoFormats.G711
{
	public abstract class G711Core
	{
		#region [  Variables  ]

		public static byte silenceULAW = 0xFF;
		public static byte silenceALAW = 0XD5;

		#endregion

		#region [  Methods  ]

		public static int GetUnitSamples(IntPtr framePtr, int frameLength = 0, byte[] extraData = null)
		{
			/// Чтобы вычислить количество элементарных сэмплов, надо длину фрэйма умножить на 2^(delta_log2.
			/// Реально можно ограничиться количеством, равным количеству байт в кадре.
			return frameLength;
		}

		public static int GetUnitSamples(byte[] frameContent, int frameLength = 0, int offset = 0, byte[] extraData = null)
		{
			/// Чтобы вычислить количество элементарных сэмплов, надо длину фрэйма умножить на 2^(delta_log2.
			/// Реально можно ограничиться количеством, равным количеству байт в кадре.
			return frameLength;
		}

		public static int FillEmptyFrame(StreamFormat audioFormat, byte[] buffer, Int32 length, Int32 offset = -1)
		{
			byte fillValue = 0x00;
			switch (audioFormat)
			{
				case StreamFormat.PCMA:
					fillValue = silenceALAW;
					break;

				case StreamFormat.PCMU:
					fillValue = silenceULAW;
					break;

				default:
					return offset;
			}

			// length acts as an end index rather than a count from offset, and buffer.Length caps
			// it. For example, offset 10, length 160 and a 200-byte buffer fill indices 10 to 159
			// and return 159, the last written index. If nothing is written, the result is the
			// start index minus one.
			int index = offset > -1 ? offset : 0;

			while (index < Math.Min(length, buffer.Length))
			{
				buffer[index++] = fillValue;
			}

			return index - 1;
		}

		#endregion
	}
}
