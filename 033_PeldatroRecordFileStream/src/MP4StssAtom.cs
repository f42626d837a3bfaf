/*
 * Holds the 1-based numbers of the sync samples, which MP4StblAtom treats as key frames. Parse
 * reads a count and then 4-byte numbers, AddTableRow appends a number and grows size by 4, and
 * ToByteArray writes the count and numbers after the header.
 */
using System.Collections.Generic;
using System.IO;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Описывает выборки, которые являются синхронизационными выборками
    /// </summary>
    public class MP4StssAtom : MP4Atom
    {
        private int number_of_entries;
        private List<int> sync_sample_table;

        public List<int> SyncSampleTable
        {
            get { return sync_sample_table; }
            set { sync_sample_table = value; }
        }

        #region "Методы"

        public MP4StssAtom(string id, long size, long position) : base(id, size, position) { }

        public MP4StssAtom() : base("stss", 0, 0)
        {
            number_of_entries = 0;
            // Size starts with 4 for the count field.
            size += 4;
        }

        protected override void Parse(byte[] buffer, string streamName)
        {
            int position = 0;
            base.Parse(buffer, ref position);
            number_of_entries = (int)ToolsClass.ReadBytes(buffer, ref position, 4);
            // Each entry is 4 bytes, so a count beyond the remaining bytes divided by 4 is
            // rejected.
            if (number_of_entries > (buffer.Length - position) / 4)
            {
                throw new InvalidDataException("Число записей превышает размер атома");
            }
            if (number_of_entries > 0)
            {
                // With a zero count the table stays null; AddTableRow creates it on first use.
                sync_sample_table = new List<int>();
                for (int i = 0; i < number_of_entries; i++)
                {
                    sync_sample_table.Add((int)ToolsClass.ReadBytes(buffer, ref position, 4));
                }
            }
        }

        public void AddTableRow(int row)
        {
            if (sync_sample_table == null)
            {
                sync_sample_table = new List<int>();
            }
            sync_sample_table.Add(row);
            number_of_entries += 1;
            size += 4;
        }

        #region "Перегрузки"

        public override byte[] ToByteArray()
        {
            byte[] byteArray = base.ToByteArrayWithFlags();
            // The body is sized as size minus the header, which must equal 4 plus 4 per number.
            byte[] buffer = new byte[size - byteArray.Length];
            int position = 0;

            ToolsClass.WriteBytes(number_of_entries, buffer, ref position, 4);

            if (sync_sample_table != null)
            {
                foreach (var item in sync_sample_table)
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
