/*
 * Reads a composition offset table from an atom body. After the base header comes a 4-byte entry
 * count, then pairs of 4-byte values that are kept as count and offset rows. The table is private,
 * and nothing in this class reads it back or writes it out.
 */
using System.Collections.Generic;
using System.IO;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    public class MP4CttsAtom : MP4Atom
    {
        private int number_of_entries;
        private List<composition_offset_table_row> composition_offset_table;

        #region "Методы"

        public MP4CttsAtom(string id, long size, long position) : base(id, size, position) { }

        protected override void Parse(byte[] buffer, string streamName)
        {
            int position = 0;
            base.Parse(buffer, ref position);
            number_of_entries = (int)ToolsClass.ReadBytes(buffer, ref position, 4);
            // Each row takes 8 bytes, so a count larger than the remaining bytes divided by 8 is
            // rejected before any row is read.
            if (number_of_entries > (buffer.Length - position) / 8)
            {
                throw new InvalidDataException("Число записей превышает размер атома");
            }
            if (number_of_entries > 0)
            {
                // With a zero count the list stays null.
                composition_offset_table = new List<composition_offset_table_row>();
                for (int i = 0; i < number_of_entries; i++)
                {
                    composition_offset_table.Add(new composition_offset_table_row((int)ToolsClass.ReadBytes(buffer, ref position, 4), (int)ToolsClass.ReadBytes(buffer, ref position, 4)));
                }
            }
        }

        private class composition_offset_table_row
        {
            private int count;
            private int offset;

            public composition_offset_table_row(int count, int offset)
            {
                this.count = count;
                this.offset = offset;
            }
        }

        #endregion
    }
}
