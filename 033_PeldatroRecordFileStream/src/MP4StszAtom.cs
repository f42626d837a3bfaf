/*
 * Holds sample sizes. A nonzero sample_size means every sample has that size and no table is
 * stored; zero means a per-sample table follows. The indexer hides this difference behind a
 * 0-based sample index. Parse, AddTableRow and ToByteArray read, extend and write the two 4-byte
 * fields and the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Описывает размеры выборок
    /// </summary>
    public class MP4StszAtom : MP4Atom
    {
        private int sample_size;
        private int number_of_entries;
        private List<int> sample_size_table;

        public List<int> SampleSizeTable
        {
            get { return sample_size_table; }
            set { sample_size_table = value; }
        }

        /// <summary>
        /// With a constant size, every index returns it, even one beyond the sample count;
        /// otherwise an index beyond the table throws. Example: sample_size 0 and table [100, 200]
        /// give 200 for index 1 and throw for index 2.
        /// </summary>
        public int this[int count]
        {
            get 
            {
                if (sample_size > 0)
                {
                    return sample_size;
                }
                else if (sample_size_table != null && count < sample_size_table.Count)
                {
                    return sample_size_table[count];
                }
                else 
                {
                    throw new Exception("Выход за пределы массива");
                }
            }
        }

        #region "Методы"

        public MP4StszAtom(string id, long size, long position) : base(id, size, position) { }

        public MP4StszAtom() : base("stsz", 0, 0)
        {
            sample_size = 0;
            // Size grows by 4 here for sample_size and by 4 below for the count.
            size += 4;

            number_of_entries = 0;
            size += 4;
        }

        protected override void Parse(byte[] buffer, string streamName)
        {
            int position = 0;
            base.Parse(buffer, ref position);

            sample_size = (int)ToolsClass.ReadBytes(buffer, ref position, 4);

            number_of_entries = (int)ToolsClass.ReadBytes(buffer, ref position, 4);
            if (number_of_entries > 0)
            {
                sample_size_table = new List<int>();

                // In the constant case only one entry is stored rather than one per sample, and no
                // per-sample data is read.
                if (sample_size > 0)
                {
                    sample_size_table.Add(sample_size);
                }
                else 
                {
                    // The count check applies only to the table case, since the constant form
                    // carries no table in the body.
                    if (number_of_entries > (buffer.Length - position) / 4)
                    {
                        throw new InvalidDataException("Число записей превышает размер атома");
                    }
                    for (int i = 0; i < number_of_entries; i++)
                    {
                        sample_size_table.Add((int)ToolsClass.ReadBytes(buffer, ref position, 4));
                    }
                }
            }
        }

        public void AddTableRow(int row)
        {
            if (sample_size_table == null)
            {
                sample_size_table = new List<int>();
            }
            sample_size_table.Add(row);
            number_of_entries += 1;
            size += 4;
        }

        #region "Перегрузки"

        public override byte[] ToByteArray()
        {
            byte[] byteArray = base.ToByteArrayWithFlags();
            byte[] buffer = new byte[size - byteArray.Length];
            int position = 0;

            ToolsClass.WriteBytes(sample_size, buffer, ref position, 4);
            ToolsClass.WriteBytes(number_of_entries, buffer, ref position, 4);

            // The table is written only when sample_size is zero, matching what Parse reads.
            if (sample_size_table != null && sample_size == 0)
            {
                foreach (var item in sample_size_table)
                {
                    ToolsClass.WriteBytes(item, buffer, ref position, 4);
                }
            }


            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(byteArray, 0, byteArray.Length);
                stream.Write(buffer, 0, buffer.Length);
                return stream.ToArray();
            }
        }

        #endregion

        #endregion
    }
}
