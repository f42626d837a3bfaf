using System;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Хранит данные одного flv фрейма в текущем формате, 4 первых байта - длину предыдущего фрейма, 11 байт - тэг, затем сам фрейм
	/// </summary>
	public class FLV_FRAME_HEAD
	{
		private FLV_FRAME_HEAD_STORED storedFrameHead;
		public FLV_FRAME_HEAD_STORED StoredFrameHead{get{return storedFrameHead;}}

		/// <summary>
		/// 8 and 9 are the FLV audio and video tag types.
		/// </summary>
		public bool IsAudio { get { return TagType == 8; } }
		public bool IsVideo { get { return TagType == 9; } }
		public int PreviousTagSize{get{return storedFrameHead.PreviousTagSize; }set{storedFrameHead.PreviousTagSize = value; }}
		/// <summary>
		/// Тип фрейма: FLVTagTypes
		/// </summary>
		public short TagType { get { return Convert.ToInt16(storedFrameHead.TagType); } }
		/// <summary>
		/// Длина данных
		/// </summary>
		public int DataSize { get { return storedFrameHead.DataSize; } }
		/// <summary>
		/// Не может быть меньше 0
		/// </summary>
		public int Timestamp { get { return storedFrameHead.Timestamp; } }
		/// <summary>
		/// Старший байт timestamp(если не помещается в 3 младших байта). Значение может быть любым: от 0 до 255
		/// </summary>
		public short TimestampExtended { get { return Convert.ToInt16(storedFrameHead.TimestampExtended); } }
		/// <summary>
		/// Id потока: должно быть 0. Значение может быть любым: от 0 и больше
		/// </summary>
		public int StreamID { get { return storedFrameHead.StreamID; } }

		public FLV_FRAME_HEAD()
		{
		}

		/// <summary>
		/// Используется при чтении файла
		/// </summary>
		public FLV_FRAME_HEAD(FLV_FRAME_HEAD_STORED storedFrameHead)
		{
			this.storedFrameHead = storedFrameHead;
		}

		/// <summary>
		/// Used before writing frame
		/// </summary>
		public void Fill(int streamID, int dataSize, int previousTagSize, FLVTagTypes tagType, int timestamp, int timestampExtended)
		{
			storedFrameHead.PreviousTagSize = previousTagSize;
			storedFrameHead.TagType = (byte)tagType;
			// Длина данных
			storedFrameHead.DataSize = dataSize;
			storedFrameHead.Timestamp = timestamp;
			storedFrameHead.TimestampExtended = (byte)timestampExtended;
			storedFrameHead.StreamID = streamID;
		}

		/// <summary>
		/// Из класса, загруженного в память, создает массив байт для последующего чтения в файл
		/// </summary>
		public byte[] ToByteArray()
		{
			return storedFrameHead.ToByteArray();
		}
	}
}
