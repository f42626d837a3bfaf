/*
 * Reads and writes an edit list atom body: an entry count followed by rows of three 32-bit
 * integers. Parse lets the base overload consume the leading header fields, then reads the count
 * and checks it against the remaining bytes before it builds the table. For a new atom, the
 * parameterless constructor starts size with the count field, and AddTableRow grows the count and
 * size together. ToByteArray sizes its body buffer from size, so only the constructor, Parse and
 * AddTableRow keep size in step with the rows written.
 */
using System.IO;
using System.Collections.Generic;
using DirectShowLib;

namespace Peldatro.RecordFileStream
{
    ////////////////////////////////////////////////////////////////////////////////
    //  Edit List Atom
    //
    //  Atom type:  "elst"
    //  Container:  Edit Atom (edts)
    //  Mandatory:  No
    //  Quantity:   Zero or one
    //
    //  An edit list atom contains information about the track's edit list. It contains
    //  a table which is searched sequentially to determine the appropriate section of
    //  the media to present.

    ////////////////////////////////////////////////////////////////////////////////
    //  Syntax
    //
    //  aligned(8) class EditBox extends Box(‘edts') {}
    //  aligned(8) class EditListBox extends FullBox(‘elst', version, 0) {
    //      int(32) entry_count;
    //      for (i=1; i <= entry_count; i++) {
    //      if (version==1) {
    //          unsigned int(64) segment_duration;
    //          int(64) media_time;
    //      } else { // version==0
    //          unsigned int(32) segment_duration;
    //          int(32) media_time;
    //      }
    //      int(16) media_rate_integer;
    //      int(16) media_rate_fraction = 0;
    //      }
    //  }

    public class MP4ElstAtom : MP4Atom
    {
        /// <summary>
        /// Returns the live list, which is null until Parse reads a positive count or AddTableRow
        /// is first called; the setter swaps the list without changing number_of_entries or size.
        /// </summary>
        public List<EditListTableRow> EditListTable
        {
            get { return edit_list_table; }
            set { edit_list_table = value; }
        }

        public MP4ElstAtom(string id, long size, long position)
            : base(id, size, position)
        {
        }

        public MP4ElstAtom()
            : base("elst", 0, 0)
        {
            number_of_entries = 0;
            // Adds the 4-byte entry_count field on top of the size set by the base constructor.
            size += 4;
        }

        protected override void Parse(byte[] buffer, string streamName)
        {
            int bufferPosition = 0;
            // The base overload advances bufferPosition past the fields it reads, so the entry
            // count is read from the right offset.
            Parse(buffer, ref bufferPosition);

            number_of_entries = (int)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 4);
            if (number_of_entries > 0)
            {
                // Each row takes 12 bytes, so the count cannot exceed the remaining bytes divided
                // by 12; with 30 bytes left at most 2 rows fit, and a count of 3 throws before
                // anything is allocated.
                if (number_of_entries > (buffer.Length - bufferPosition) / 12)
                    throw new InvalidDataException("Invalid elst entry count.");

                // A zero or negative count skips this block and leaves the table as it was.
                edit_list_table = new List<EditListTableRow>();
                for (int i = 0; i < number_of_entries; i++)
                {
                    // C# evaluates arguments left to right, so the three reads fill duration,
                    // media time and rate in file order.
                    edit_list_table.Add(new EditListTableRow((int)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 4),
                        (int)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 4), (int)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 4)));
                }
            }
        }

        public void AddTableRow(EditListTableRow row)
        {
            if (edit_list_table == null)
                edit_list_table = new List<EditListTableRow>();

            edit_list_table.Add(row);
            number_of_entries++;
            // Twelve bytes are the three 4-byte fields that ToByteArray writes for each row.
            size += 12;
        }

        public override byte[] ToByteArray()
        {
            byte[] headerBuffer = base.ToByteArrayWithFlags();
            // The body holds the count plus 12 bytes per row; two rows give 4 + 24 = 28 bytes.
            byte[] buffer = new byte[size - headerBuffer.Length];
            int bufferPosition = 0;

            VideoSource.ToolsClass.WriteBytes(number_of_entries, buffer, ref bufferPosition, 4);
            if (edit_list_table != null)
            {
                foreach (EditListTableRow row in edit_list_table)
                {
                    VideoSource.ToolsClass.WriteBytes(row.track_duration, buffer, ref bufferPosition, 4);
                    VideoSource.ToolsClass.WriteBytes(row.media_time, buffer, ref bufferPosition, 4);
                    // The rate is written as one 4-byte value.
                    VideoSource.ToolsClass.WriteBytes(row.media_rate, buffer, ref bufferPosition, 4);
                }
            }

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(headerBuffer, 0, headerBuffer.Length);
                stream.Write(buffer, 0, buffer.Length);
                return stream.ToArray();
            }
        }


        #region Member data

        /// <summary>
        /// Written as the leading count; Parse and AddTableRow keep it matched to the rows.
        /// </summary>
        private int number_of_entries;
        private List<EditListTableRow> edit_list_table;

        #endregion //Member data

        #region Child classes

        /// <summary>
        /// Holds one row's three values in the order they are read and written.
        /// </summary>
        public class EditListTableRow
        {
            public int track_duration;
            public int media_time;
            public int media_rate;

            public EditListTableRow(int track_duration, int media_time, int media_rate)
            {
                this.track_duration = track_duration;
                this.media_time = media_time;
                this.media_rate = media_rate;
            }
        }

        #endregion //Child classes
    }
}
