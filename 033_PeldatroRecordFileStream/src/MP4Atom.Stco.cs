/*
 * Keeps the chunk offset table of an 'stco' atom as a list of 32-bit values and keeps the
 * inherited size in step with it. Parse fills the list from the bytes after the common header.
 * AddTableRow and the ChunkOffsetTable setter change the list and move size by four bytes per
 * entry. ToByteArray sizes its payload from size, so every change to the table must go through
 * these members or the written array will not match the entries.
 */
using System;
using System.IO;
using System.Collections.Generic;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Содержит таблицу смещений блоков данных в файле.
	/// </summary>
	public class MP4StcoAtom : MP4Atom
	{
		#region Fields.

		/// <summary>
		/// Mirrors the list count, and is zero while the list is null.
		/// </summary>
		private int number_of_entries;

		private List<int> chunk_offset_table;

		#endregion

		#region Properties.

		/// <summary>
		/// Получить количество записей в таблице смещений.
		/// </summary>
		public int Count
		{
			get { return number_of_entries; }
		}

		/// <summary>
		/// Получить таблицу смещений.
		/// </summary>
		public List<int> ChunkOffsetTable
		{
			get { return chunk_offset_table; }
			set
			{
				int newCount = value != null ? value.Count : 0;
				// Size moves by four bytes per entry added or removed, and a null table counts as
				// zero entries. For example, replacing a 3-entry table with a 5-entry one adds 8.
				size += 4 * (newCount - number_of_entries);
				chunk_offset_table = value;
				number_of_entries = newCount;
			}
		}

		/// <summary>
		/// Получить значение по индексу в таблице смещений.
		/// </summary>
		/// <param name="count">Индекс значения в таблице смещений.</param>
		/// <returns>Значение.</returns>
		public int this[int count]
		{
			get
			{
				// A null table or an index at or past the count raises a plain Exception.
				if (chunk_offset_table != null && count < chunk_offset_table.Count)
					return chunk_offset_table[count];
				else
					throw new Exception("Выход за пределы массива");
			}
		}

		#endregion

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="id">Идентификатор.</param>
		/// <param name="size">Размер.</param>
		/// <param name="position">Позиция в файле.</param>
		public MP4StcoAtom(string id, long size, long position)
			: base(id, size, position)
		{

		}

		/// <summary>
		/// Builds an empty table for writing. The 4 bytes added to size cover the entry-count
		/// field.
		/// </summary>
		public MP4StcoAtom()
			: base("stco", 0, 0)
		{
			number_of_entries = 0;
			size += 4;        //  Количество записей (4)
		}

		protected override void Parse(byte[] buffer, string streamName)
		{
            int i = 0;

			Parse(buffer, ref i);

			// The count is a 4-byte field. The check below rejects negative counts and counts that
			// need more than the bytes left; for example, 40 remaining bytes allow at most 10
			// entries.
			number_of_entries = (int)ToolsClass.ReadBytes(buffer, ref i, 4);

			if (number_of_entries < 0 || number_of_entries > (buffer.Length - i) / 4)
			{
				// The count is reset before throwing, so the object does not report entries it
				// never read.
				number_of_entries = 0;
				throw new Exception("Выход за пределы массива");
			}

			// With zero entries the list stays null, which Count, the indexer, AddTableRow and
			// ToByteArray all accept.
			if (number_of_entries > 0)
			{
				chunk_offset_table = new List<int>();

				for (int x = 0; x < number_of_entries; x++)
				{
					chunk_offset_table.Add((int)ToolsClass.ReadBytes(buffer, ref i, 4));
				}
			}
		}

		public void AddTableRow(int row)
		{
			if (chunk_offset_table == null)
			{
				chunk_offset_table = new List<int>();
			}

			chunk_offset_table.Add(row);

			number_of_entries++;

			// Each row occupies four bytes on disk.
			size += 4;
        }

        public override byte[] ToByteArray()
        {
            byte[] buffer = ToByteArrayWithFlags();

            // The payload is whatever size exceeds the header bytes. That equals 4 plus 4 per
            // entry only while size has been kept in step by the members above.
            byte[] temp = new byte[size - buffer.Length];

            int i = 0;

            ToolsClass.WriteBytes(number_of_entries, temp, ref i, 4);

            if (chunk_offset_table != null)
            {
                foreach (int tableRow in chunk_offset_table)
                {
                    ToolsClass.WriteBytes(tableRow, temp, ref i, 4);
                }
            }

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(buffer, 0, buffer.Length);
                stream.Write(temp, 0, temp.Length);

                return stream.ToArray();
            }
        }
	}
}
