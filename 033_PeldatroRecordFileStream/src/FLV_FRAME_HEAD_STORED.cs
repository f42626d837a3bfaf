using System;
using System.Runtime.InteropServices;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Для записи в файл - хранит длину предыдущего фрейма и данные о текущем фрейме.
	/// Не больше
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 15, CharSet = CharSet.Ansi)]
	public struct FLV_FRAME_HEAD_STORED
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] private byte[] previousTagSize;
		/// <summary>
		/// Длина предыдущего фрейма, если 1ый фрейм - значение 0
		/// </summary>
		public int PreviousTagSize
		{
			get
			{
				// A default struct has null arrays, so the getters return 0 and the setters
				// allocate on first write.
				if (previousTagSize == null)
					return 0;
				int offset = 0;
				return (int)ToolsClass.ReadBytes(previousTagSize, ref offset, 4);
			}
			set
			{
				if (previousTagSize == null)
					previousTagSize = new byte[4];
				ToolsClass.WriteBytes(value, previousTagSize, 4);
			}
		}

		private FLV_TAG_STORED storedTag;
		public FLV_TAG_STORED StoredTag { get { return storedTag; } }
		/// <summary>
		/// Тип фрейма: FLVTagTypes
		/// </summary>
		public byte TagType { get { return storedTag.TagType; } set { storedTag.TagType = value; } }
		/// <summary>
		/// Длина данных
		/// </summary>
		public int DataSize { get { return storedTag.DataSize; } set { storedTag.DataSize = value; } }
		/// <summary>
		/// Не может быть меньше 0
		/// </summary>
		public int Timestamp { get { return storedTag.Timestamp; } set { storedTag.Timestamp = value; } }
		/// <summary>
		/// Старший байт timestamp(если не помещается в 3 младших байта)
		/// </summary>
		public byte TimestampExtended { get { return storedTag.TimestampExtended; } set { storedTag.TimestampExtended = value; } }
		/// <summary>
		/// Должно быть 0
		/// </summary>
		public int StreamID { get { return storedTag.StreamID; } set { storedTag.StreamID = value; } }

		/// <summary>
		/// Возвращает размер 
		/// </summary>
		public static int StaticLength { get { return length; } }
		/// <summary>
		/// This is computed once from the marshalled layout, which is 15 bytes.
		/// </summary>
		private static int length = Marshal.SizeOf(typeof(FLV_FRAME_HEAD_STORED));
		/// <summary>
		/// Размер объекта
		/// </summary>
		public int Length { get { return length; } }

		/// <summary>
		/// Из класса, загруженного в память, создает массив байт для последующего чтения в файл
		/// </summary>
		public Byte[] ToByteArray()
		{
			Byte[] bArray = new Byte[Length];
			int offset = 0;
			ToByteArray(bArray, ref offset);
			return bArray;
		}

		/// <summary>
		/// Записывает структуру в buffer и сдвигает offset на количество записанных байт
		/// </summary>
		public void ToByteArray(byte[] buffer, ref int offset)
		{
			if (offset + Length > buffer.Length)
				throw new NotEnoughBufferLengthException(buffer.Length, offset + Length);

			IntPtr data = Marshal.AllocHGlobal(Length);
			try
			{
				// StructureToPtr flattens the ByValArray fields into the fixed byte layout written
				// to file.
				Marshal.StructureToPtr(this, data, true);
				Marshal.Copy(data, buffer, offset, Length);
				offset += Length;
			}
			finally
			{
				if(data != IntPtr.Zero)
					Marshal.FreeHGlobal(data);
			}
		}
	}
}
