using System;
using System.Text;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	public class FLV_FILE_HEAD
	{
		private FLV_FILE_HEAD_STORED storedHead;
		/// <summary>
		/// Тег сигнатуры: всегда FLV
		/// </summary>
		public string Signature { get { return System.Text.Encoding.ASCII.GetString(storedHead.signature); } }
		/// <summary>
		/// Значение версии: всегда 1
		/// </summary>
		public int Version { get { return storedHead.version; } }
		/// <summary>
		/// Длина заголовка от начала файла до начала тела
		/// </summary>
		public int Data_Offset
		{
			// The data offset is stored big-endian, with the most significant byte first.
			get { return storedHead.data_offset[0] << 24 | storedHead.data_offset[1] << 16 | storedHead.data_offset[2] << 8 | storedHead.data_offset[3]; }
		}

		/// <summary>
		/// Если значение истинно, видео данные записаны
		/// </summary>
		public bool IsVideoPresent { get { return storedHead.IsVideoPresent; } }
		/// <summary>
		/// Если значение истинно, аудио данные записаны
		/// </summary>
		public bool IsAudioPresent { get { return storedHead.IsAudioPresent; } }

		/// <param name="storedHead">Считанные с диска данные</param>
		public FLV_FILE_HEAD(FLV_FILE_HEAD_STORED storedHead)
		{
			this.storedHead = storedHead;
		}
	}
}
