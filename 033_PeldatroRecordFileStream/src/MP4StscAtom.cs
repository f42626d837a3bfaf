/*
 * Holds a sample-to-chunk table, where each row says that from a given 1-based chunk on, every
 * chunk holds samples_per_chunk samples. Parse also works out each row's first sample, last chunk
 * and last sample, and GetChunkNumber uses these to map a sample number to its chunk. AddTableRow
 * appends rows for writing and keeps size in step, and ToByteArray writes the count and rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    public class MP4StscAtom : MP4Atom
    {
        private int number_of_entries;
        private List<SampleToChunkTableRow> sample_to_chunk_table;

        public List<SampleToChunkTableRow> SampleToChunkTable
        {
            get { return sample_to_chunk_table; }
            set { sample_to_chunk_table = value; }
        }

        #region "Методы"

        public MP4StscAtom(string id, long size, long position) : base(id,size, position) { }

        public MP4StscAtom() : base("stsc", 0, 0)
        {
            number_of_entries = 0;
            // Size grows by 4 for the entry count field; AddTableRow adds 12 for each row.
            size += 4;
        }

        protected override void Parse(byte[] buffer, string streamName)
        {
            int position = 0;
            base.Parse(buffer, ref position);
            number_of_entries = (int)ToolsClass.ReadBytes(buffer, ref position, 4);
            // Rows are 12 bytes, so a count beyond the remaining bytes divided by 12 is rejected
            // before reading.
            if (number_of_entries > (buffer.Length - position) / 12)
            {
                throw new InvalidDataException("Число записей превышает размер атома");
            }
            if (number_of_entries > 0)
            {
                sample_to_chunk_table = new List<SampleToChunkTableRow>();
                for (int i = 0; i < number_of_entries; i++)
                {
                    sample_to_chunk_table.Add(new SampleToChunkTableRow((int)ToolsClass.ReadBytes(buffer, ref position, 4),
                        (int)ToolsClass.ReadBytes(buffer, ref position, 4), (int)ToolsClass.ReadBytes(buffer, ref position, 4)));

                    // Each row starts open-ended at int.MaxValue, so the last row covers every
                    // later chunk and sample. Reading the next row closes the previous one.
                    sample_to_chunk_table[i].last_chunk = sample_to_chunk_table[i].last_sample = int.MaxValue;
                    if (i > 0)
                    {
                        //Вычисляет номер последнего чанка и выборки в предыдущей строке
                        sample_to_chunk_table[i - 1].last_chunk = sample_to_chunk_table[i].first_chunk - 1;
                        // Example: rows (1, 2 per chunk) and (3, 1 per chunk). Row 0 starts at
                        // sample 1 and gets last_chunk 2 and last_sample 1 + 2*2 - 1 = 4, so row 1
                        // starts at sample 5.
                        sample_to_chunk_table[i - 1].last_sample = sample_to_chunk_table[i - 1].first_sample +
                            (sample_to_chunk_table[i - 1].last_chunk - sample_to_chunk_table[i - 1].first_chunk + 1) * sample_to_chunk_table[i - 1].samples_per_chunk - 1;

                        //Так как stsc рассчитывался дальше, расчетный номер первой выборки в текущей строке
                        sample_to_chunk_table[i].first_sample = sample_to_chunk_table[i - 1].last_sample + 1;
                    }
                    else
                    {
                        sample_to_chunk_table[i].first_sample = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Rows added here keep first_sample, last_chunk and last_sample at zero, because only
        /// Parse fills those fields, and GetChunkNumber relies on them.
        /// </summary>
        public void AddTableRow(SampleToChunkTableRow row)
        {
            if (sample_to_chunk_table == null)
            {
                sample_to_chunk_table = new List<SampleToChunkTableRow>();
            }
            sample_to_chunk_table.Add(row);
            number_of_entries += 1;
            size += 4 + 4 + 4;
        }

        /// <summary>
        /// Only the first three fields are read and written; first_sample, last_chunk and
        /// last_sample are derived during Parse.
        /// </summary>
        public class SampleToChunkTableRow
        {
            public int first_chunk;
            public int samples_per_chunk;
            public int sample_description_ID;

            public int first_sample;
            public int last_chunk;
            public int last_sample;

            public SampleToChunkTableRow(int first_chunk, int samples_per_chunk, int sample_description_ID)
            {
                this.first_chunk = first_chunk;
                this.samples_per_chunk = samples_per_chunk;
                this.sample_description_ID = sample_description_ID;
            }
        }

        /// <summary>
        /// Возвращает номер первого чанка, содержащего выборку,
        /// а также выводит номер первой выборки в переменную first_sample_number
        /// </summary>
        public int GetChunkNumber(int sampleNumber, ref int first_sample_number)
        {
            // Both outputs stay -1 when the table is null or no row contains the sample.
            int chunkNumber = -1;
            first_sample_number = -1;

            if (sample_to_chunk_table != null)
            {
                var item = from entry in sample_to_chunk_table where sampleNumber >= entry.first_sample && sampleNumber <= entry.last_sample select entry;

                if (item.Count() > 0)
                {
                    SampleToChunkTableRow row = item.First();
                    chunkNumber = row.first_chunk;
                    first_sample_number = row.first_sample;

                    // Steps chunk by chunk from the row's first chunk until the sample falls
                    // inside one; the samples_per_chunk check prevents an endless loop. Example
                    // with the rows above and sample 6: row 1 matches and starts at chunk 3,
                    // sample 5. Since 5+1 <= 6, it moves to chunk 4 at sample 6, which is
                    // returned.
                    while (row.samples_per_chunk > 0 && first_sample_number + (row.samples_per_chunk) <= sampleNumber)
                    {
                        chunkNumber++;
                        first_sample_number = first_sample_number + (row.samples_per_chunk);
                    }
                }
            }
            return chunkNumber;
        }

        #region "Перегрузки"

        public override byte[] ToByteArray()
        {
            byte[] byteArray = base.ToByteArrayWithFlags();
            // The body is sized as size minus the header bytes, so size must equal the header plus
            // 4 plus 12 per row for the writes to fit exactly.
            byte[] buffer = new byte[size - byteArray.Length];
            int position = 0;

            ToolsClass.WriteBytes(number_of_entries, buffer, ref position, 4);

            if (sample_to_chunk_table != null)
            {
                foreach (var item in sample_to_chunk_table)
                {
                    ToolsClass.WriteBytes(item.first_chunk, buffer, ref position, 4);
                    ToolsClass.WriteBytes(item.samples_per_chunk, buffer, ref position, 4);
                    ToolsClass.WriteBytes(item.sample_description_ID, buffer, ref position, 4);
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
