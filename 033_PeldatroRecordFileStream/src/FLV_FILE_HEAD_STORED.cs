using System;
using System.Runtime.InteropServices;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Заголовок, содержащий служебную информацию flv-файла ("FLV\x01" (0x46 0x4C 0x56 0x01))
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 9, CharSet = CharSet.Ansi)]
	public struct FLV_FILE_HEAD_STORED
	{
		private const int SIGNATURE_LENGTH = 3;
		private const int DATA_OFFSET_LENGTH = 4;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public byte[] signature;
		public byte version;
		public byte type_flags;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] data_offset;

		/// <summary>
		/// Bit 0 of the flags marks video and bit 2 marks audio.
		/// </summary>
		public bool IsVideoPresent { get { return (type_flags & 0x01) == 1; } }
		public bool IsAudioPresent { get { return ((type_flags & 0x04) >> 2) == 1; } }

		/// <param name="typeFlags">Биты: 1ый бит - есть ли видеопоток в файле, 3ий бит - есть ли аудиопоток в файле</param>
		public FLV_FILE_HEAD_STORED(byte typeFlags)
		{
			signature = new byte[SIGNATURE_LENGTH];
			signature[0] = Convert.ToByte('F'); //Const Value 'F'
			signature[1] = Convert.ToByte('L'); //Const Value 'L'
			signature[2] = Convert.ToByte('V'); //Const Value 'V'
			version = 0x01;
			type_flags = typeFlags;
			data_offset = new byte[DATA_OFFSET_LENGTH];
			// Длина заголовка от начала файла до начала тела - signature.Length + sizeof(version) + sizeof(type_flags) + -> data_offset.Length
			ToolsClass.WriteBytes(signature.Length + 1 + 1 + data_offset.Length, data_offset, 4);
		}

		/// <summary>
		/// Создаёт массив значений структуры
		/// </summary>
		/// <returns>массив значений структуры</returns>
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
