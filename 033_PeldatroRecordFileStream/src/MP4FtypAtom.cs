/*
 * Holds the file-type atom: it reads the major brand, minor version and compatible brands from
 * content bytes, and builds a fixed default atom for new files whose Size is known before
 * serializing.
 */
namespace Peldatro.RecordFileStream
{
	using System;
	using System.IO;
	using System.Text;

	using VideoSource;
	using CameraStream;

	#region Класс атома информации о формате
	/// <summary>
	/// Класс атома информации о формате.
	/// </summary>
	public class MP4FtypAtom : MP4Atom
	{

		#region Внутренние переменные
		
		/// <summary>
		/// Главный формат.
		/// </summary>
		private string major_brand = "";

		/// <summary>
		/// Номер версии главного формата.
		/// </summary>
		private uint minor_version;

		/// <summary>
		/// Список совместимых форматов.
		/// </summary>
		private string[] compatible_brands;

		#endregion

		#region Конструкторы

		/// <summary>
		/// Конструктор с параметрами.
		/// </summary>
		/// <param name="id">Идентификатор.</param>
		/// <param name="size">Размер атома.</param>
		/// <param name="position">Позиция атома в файле.</param>
		public MP4FtypAtom(string id, long size, long position)
			: base(id, size, position) { }

		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public MP4FtypAtom()
		{
			// The sizes add up to 32: 8 header bytes, 4 for the major brand, 4 for the minor
			// version and 16 for four compatible brands. This total feeds the data offset computed
			// in CreateMetaData.
			id = "ftyp";
			size = id.Length;        // размер заголовка
			size += 4;               // размер заполняющего поля

			major_brand = "isom";
			size += major_brand.Length;

			minor_version = 0x200;
			size += 4;

			compatible_brands = new string[] { "isom", "iso1", "avc1", "mp41" };
			size += 4 * compatible_brands.Length;
		}

		#endregion

		#region Публичные методы

		/// <summary>
		/// Производит интерпретацию содержимого на основе массива байт, полученных синхронизацией на заданный файл потока.
		/// </summary>
		/// <param name="buffer">Буфер, содержащий содержимое.</param>
		/// <param name="streamName">Файл-источник.</param>
		protected override void Parse(byte[] buffer, string streamName)
		{
			// buffer holds only the content after the header: 4 brand characters, a 4-byte minor
			// version, then any number of 4-character compatible brands. Trailing bytes that do
			// not make a whole brand are ignored.
			int i = 0;
			major_brand = Encoding.ASCII.GetString(buffer, i, 4);
			i += major_brand.Length;
			minor_version = (uint)ToolsClass.ReadBytes(buffer, ref i, 4);

			// A 24-byte content yields (24 - 8) / 4 = 4 compatible brands.
			if (i < buffer.Length)
			{
				compatible_brands = new string[(buffer.Length - i) / 4];
				for (int j = 0; j < compatible_brands.Length; j++)
				{
					compatible_brands[j] = Encoding.ASCII.GetString(buffer, i, 4);
					i += compatible_brands[j].Length;
				}
			}
		}

		/// <summary>
		/// Создает массив байт MP4 атома  вместе с версией и флагом.
		/// </summary>
		/// <returns>Возвращает массив байт MP4 атома вместе с версией и флагом.</returns>
		public override byte[] ToByteArray()
		{
			byte[] header = base.ToByteArray();
			// The content size is Size minus the 8 header bytes, 24 for the default atom, and it
			// is filled in the same order that Parse reads.
			byte[] content = new byte [size - header.Length];

			int offset = 0;
			Buffer.BlockCopy(Encoding.Default.GetBytes(major_brand), 0, content, offset, major_brand.Length);
			offset += major_brand.Length;
			ToolsClass.WriteBytes(minor_version, content, ref offset, 4);

			if (compatible_brands != null)
			{
				foreach (string brand in compatible_brands)
				{
					Buffer.BlockCopy(Encoding.Default.GetBytes(brand), 0, content, offset, brand.Length);
					offset += brand.Length;
				}
			}

			using (MemoryStream ms = new MemoryStream())
			{
				ms.Write(header, 0, header.Length);
				ms.Write(content, 0, content.Length);
				return ms.ToArray();
			}
		}

		#endregion
	}
	#endregion
}
