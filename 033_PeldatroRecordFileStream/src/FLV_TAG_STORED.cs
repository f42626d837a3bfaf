using System;
using System.Runtime.InteropServices;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Для записывающихся в файл flv фреймов
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 11, CharSet = CharSet.Ansi)]
	public struct FLV_TAG_STORED
	{
		public byte tagType;
		/// <summary>
		/// Тип фрейма: FLVTagTypes
		/// </summary>
		public byte TagType { get { return tagType; } set { tagType = value; } }
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] private byte[] dataSize;
		/// <summary>
		/// Длина данных
		/// </summary>
		public int DataSize
		{
			get
			{
				if(dataSize == null)
					return 0;
				// Size fields are 3 bytes, so values above 0xFFFFFF cannot be stored.
				return (int)ToolsClass.ReadBytes(dataSize, 3);
			}
			set
			{
				if (dataSize == null)
					dataSize = new byte[3];
				ToolsClass.WriteBytes(value, dataSize, 3);
			}
		}
		/// <summary>
		/// Timestamp фрейма (3 байта): 0х4C4В39
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		private byte[] timestamp;
		/// <summary>
		/// Не может быть меньше 0
		/// </summary>
		public int Timestamp
		{
			get
			{
				if (timestamp == null)
					return 0;
				return (int)ToolsClass.ReadBytes(timestamp, 3);
			}
			set
			{
				if (timestamp == null)
					timestamp = new byte[3];
				ToolsClass.WriteBytes(value, timestamp, 3);
			}
		}
		/// <summary>
		/// This byte holds the upper 8 bits of a timestamp that does not fit in 3 bytes.
		/// </summary>
		private byte timestampExtended;
		/// <summary>
		/// Старший байт timestamp(если не помещается в 3 младших байта)
		/// </summary>
		public byte TimestampExtended { get { return timestampExtended; } set { timestampExtended = value; } }
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] private byte[] streamID;
		/// <summary>
		/// Должно быть 0
		/// </summary>
		public int StreamID
		{
			get
			{
				if (streamID == null)
					return 0;
				return (int)ToolsClass.ReadBytes(streamID, 3);
			}
			set
			{
				if (streamID == null)
					streamID = new byte[3];
				ToolsClass.WriteBytes(value, streamID, 3);
			}
		}

		/// <summary>
		/// Из класса, загруженного в память, создает массив байт для последующего чтения в файл
		/// </summary>
		public Byte[] ToByteArray()
		{
			int length = Marshal.SizeOf(this);
			IntPtr data = Marshal.AllocHGlobal(length);
			try
			{
				Marshal.StructureToPtr(this, data, true);
				Byte[] bArray = new byte[length];
				Marshal.Copy(data, bArray, 0, bArray.Length);
				return bArray;
			}
			finally
			{
				if (data != IntPtr.Zero)
					Marshal.FreeHGlobal(data);
			}
		}
	}
}
