/*
 * Base class for H.265 NAL units parsed from their unescaped payload. The constructors first copy
 * the buffer through ExtractRbsp, which drops emulation prevention bytes and counts them, then
 * call the virtual Parse, which subclasses override to read fields after the two-byte header.
 * Because Parse runs inside the base constructor, an override runs before the subclass constructor
 * body.
 */
using System;

namespace Peldatro.AudioVideoFormats.H265
{
	public abstract class H265NalUnit
	{
		#region [  Variables  ]

		protected int emulation_prevention_three_byte_count;

		#endregion

		#region [  Properties  ]

		/// <summary>
		/// Заголовок нального элемента
		/// </summary>
		public H265NalUnitHeader Header { get; protected set; }

		#endregion

		#region [  Constructors  ]

		public H265NalUnit()
		{
		}

		public H265NalUnit(byte[] buffer)
		{
			byte[] rbsp = ExtractRbsp(buffer, 0, 0, buffer.Length);

			int offset = 0;
			Parse(rbsp, 0, ref offset, rbsp.Length - emulation_prevention_three_byte_count);
		}

		public H265NalUnit(byte[] buffer, int byteOffset, ref int bitOffset, Int32 dataLength)
		{
			byte[] rbsp = ExtractRbsp(buffer, byteOffset, bitOffset, dataLength);

			// The length is reduced by the removed bytes. bitOffset is then advanced eight bits
			// per removed byte so the caller's position accounts for them in the original buffer.
			Parse(rbsp, byteOffset, ref bitOffset, dataLength - emulation_prevention_three_byte_count);
			bitOffset += emulation_prevention_three_byte_count * 8;
		}

		#endregion

		#region [  Methods  ]

		protected byte[] ExtractRbsp(byte[] buffer, int byteOffset, int bitOffset, Int32 dataLength)
		{
			/// Если заголовок не байт-ориентирован, значит уже распаковали RBSP
			if (bitOffset % 8 > 0) return buffer;

			byte[] rbsp = new byte[dataLength];

			int rbspCount = 0;
			int index = 0;
			/// Кодированные данные заголовка RBSP
			while (index < byteOffset)
			{
				rbsp[rbspCount++] = buffer[index++];
			}

			/// Пропускаем NAL Header
			/// byteOffset - смещение RBSP, для проверки на конец RBSP, требуется определить хотя бы два байта после смещения
			while (index - byteOffset < 2 && index < dataLength)
			{
				rbsp[rbspCount++] = buffer[index++];
			}

			/// Заполняем RBSP
			while (index + 2 < dataLength)
			{
				/// Byte-aligned emulation prevention
				if (buffer[index] == 0x00 && buffer[index + 1] == 0x00 && buffer[index + 2] == 0x03)
				{
					// Keeps the two zeros and skips the 0x03, so 00 00 03 01 becomes 00 00 01 and
					// the count rises by one. The array stays dataLength long, leaving zeros at
					// its end.
					rbsp[rbspCount++] = buffer[index++];
					rbsp[rbspCount++] = buffer[index++];
					index++;
					emulation_prevention_three_byte_count++;
				}
				else
				{
					rbsp[rbspCount++] = buffer[index++];
				}
			}

			while (index < dataLength)
			{
				rbsp[rbspCount++] = buffer[index++];
			}

			return rbsp;
		}

		public virtual void Parse(byte[] buffer, int byteOffset, ref int bitOffset, Int32 dataLength)
		{
			Header = new H265NalUnitHeader(buffer, byteOffset, ref bitOffset, dataLength);
		}

		#endregion
	}
}
