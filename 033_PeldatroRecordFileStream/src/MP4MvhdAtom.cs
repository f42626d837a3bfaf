/*
 * Holds the movie header's fields and converts them in both directions. The building constructor
 * fills defaults and adds each field's byte width to size. Parse reads the same fields in the same
 * order from a buffer, and ToByteArray writes them back after the base header-and-flags bytes.
 * Dates are whole seconds counted from the base class's initDate. Duration is exposed in
 * milliseconds derived from the stored time scale, so TimeScale has to be set first.
 */
using System;
using System.Linq;
using System.IO;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    public class MP4MvhdAtom : MP4Atom
    {
        #region Fields
        /// <summary>
        /// Field order matches both the read order in Parse and the write order in ToByteArray; the
        /// field widths add up to 96 bytes.
        /// </summary>
        private UInt32  creation_time;
        private UInt32  modification_time; 
        private Int32   time_scale; 
        private Int32   duration;
        private Int32   prefered_rate;
        private Int16   prefered_volume;
        /// <summary>
        /// Allocated at declaration, so parsed atoms, which skip the building constructor, still
        /// have arrays of the right length for ReadBlock.
        /// </summary>
        private Byte[]  reserved = new Byte[10]; 
        private Byte[]  matrix_structure = new Byte[36]; 
        private UInt32  preview_time; 
        private Int32   preview_duration; 
        private UInt32  poster_time; 
        private UInt32  selection_time; 
        private Int32   selection_duration; 
        private UInt32  current_time; 
        private Int32   next_track_ID; 
        #endregion
        #region Properties
        /// <summary>
        /// Stored as whole seconds since initDate; the UInt32 cast drops any fraction, so 10.9 s
        /// after initDate reads back as 10 s.
        /// </summary>
        public DateTime CreationTime
        {
            get
            {
                return initDate.AddSeconds(creation_time);
            }
            set
            {
                creation_time = (UInt32)(value - initDate).TotalSeconds;
            }
        }

        public DateTime ModificationTime
        {
            get
            {
                return initDate.AddSeconds(modification_time);
            }
            set
            {
                modification_time = (UInt32)(value - initDate).TotalSeconds;
            }
        }

        public Int32 TimeScale
        {
            get
            {
                return time_scale;
            }
            set
            {
                time_scale = value;
            }
        }

        /// <summary>
        /// The getter converts stored ticks to milliseconds and yields 0 without a positive time
        /// scale; duration 180000 at time scale 90000 gives 2000. The setter reverses this with the
        /// current time scale, so setting 2000 while time scale is 0 stores 0, and a zero or
        /// negative value stores 0.
        /// </summary>
        public Int32 Duration
        {
            get
            {
                if (time_scale <= 0)
                    return 0;
                return (Int32)((Double)duration / (Double)time_scale * 1000);
            }
            set
            {
                duration = value > 0 ? (Int32)((Double)value / 1000 * time_scale) : 0;
            }
        }

        /// <summary>
        /// These date properties are read-only views of fields that only Parse fills; the building
        /// constructor leaves them zero.
        /// </summary>
        public DateTime PreviewTime
        {
            get
            {
                return initDate.AddSeconds(preview_time);
            }
        }

        public DateTime PosterTime
        {
            get
            {
                return initDate.AddSeconds(poster_time);
            }
        }

        public DateTime SelectionTime
        {
            get
            {
                return initDate.AddSeconds(selection_time);
            }
        }

        public DateTime CurrentTime
        {
            get
            {
                return initDate.AddSeconds(current_time);
            }
        }
        #endregion
        #region CTors
        public MP4MvhdAtom(String id, Int64 size, Int64 position)
            : base(id, size, position)
        {
        }

        /// <summary>
        /// Each field's width is added to size next to its assignment, so size stays in step with
        /// the layout ToByteArray writes; nextTrackId becomes next_track_ID.
        /// </summary>
        public MP4MvhdAtom(Int32 nextTrackId)
            : base("mvhd", 0, 0)
        {
            reserved = new Byte[10]; 
            matrix_structure = new Byte[36]; 
            creation_time = 0;
            size += 4;
            modification_time = 0;
            size += 4;
            time_scale = 0;
            size += 4;
            duration = 0;
            size += 4;
            prefered_rate = 0x00010000;
            size += 4;
            prefered_volume = 0x0100;
            size += 2;
            size += reserved.Length;
            // Nine 4-byte entries, three per row; only the three diagonal entries are nonzero.
            Int32 index = 0;
            ToolsClass.WriteBytes(0x00010000, matrix_structure, ref index, 4);
            ToolsClass.WriteBytes(0x00000000, matrix_structure, ref index, 4);
            ToolsClass.WriteBytes(0x00000000, matrix_structure, ref index, 4);
            ToolsClass.WriteBytes(0x00000000, matrix_structure, ref index, 4);
            ToolsClass.WriteBytes(0x00010000, matrix_structure, ref index, 4);
            ToolsClass.WriteBytes(0x00000000, matrix_structure, ref index, 4);
            ToolsClass.WriteBytes(0x00000000, matrix_structure, ref index, 4);
            ToolsClass.WriteBytes(0x00000000, matrix_structure, ref index, 4);
            ToolsClass.WriteBytes(0x40000000, matrix_structure, ref index, 4);
            size += matrix_structure.Length;
            preview_time = 0;
            size += 4;
            preview_duration = 0;
            size += 4;
            poster_time = 0;
            size += 4;
            selection_time = 0;
            size += 4;
            selection_duration = 0;
            size += 4;
            current_time = 0;
            size += 4;
            next_track_ID = nextTrackId;
            size += 4;
        }
        #endregion
        #region Override methods
        /// <summary>
        /// Field reads continue from wherever the base overload of Parse leaves index, and every
        /// field, times included, is read at a fixed width.
        /// </summary>
        protected override void Parse(Byte[] buffer, String streamName)
        {
            Int32 index = 0;
            Parse(buffer, ref index);
            creation_time = (UInt32)ToolsClass.ReadBytes(buffer, ref index, 4);
            modification_time = (UInt32)ToolsClass.ReadBytes(buffer, ref index, 4);
            time_scale = (Int32)ToolsClass.ReadBytes(buffer, ref index, 4);
            duration = (Int32)ToolsClass.ReadBytes(buffer, ref index, 4);
            prefered_rate = (Int32)ToolsClass.ReadBytes(buffer, ref index, 4);
            prefered_volume = (Int16)ToolsClass.ReadBytes(buffer, ref index, 2);
            ReadBlock(buffer, ref index, reserved);
            ReadBlock(buffer, ref index, matrix_structure);
            preview_time = (UInt32)ToolsClass.ReadBytes(buffer, ref index, 4);
            preview_duration = (Int32)ToolsClass.ReadBytes(buffer, ref index, 4);
            poster_time = (UInt32)ToolsClass.ReadBytes(buffer, ref index, 4);
            selection_time = (UInt32)ToolsClass.ReadBytes(buffer, ref index, 4);
            selection_duration = (Int32)ToolsClass.ReadBytes(buffer, ref index, 4);
            current_time = (UInt32)ToolsClass.ReadBytes(buffer, ref index, 4);
            next_track_ID = (Int32)ToolsClass.ReadBytes(buffer, ref index, 4);
        }

        /// <summary>
        /// The body buffer is sized as size minus the header-and-flags length, so size must already
        /// equal the full serialised length; the fields written here fill 96 bytes.
        /// </summary>
        public override Byte[] ToByteArray()
        {
            Byte[] flagsBytes = base.ToByteArrayWithFlags();
            Byte[] buffer = new Byte[size - flagsBytes.Length];
            Int32 index = 0;
            ToolsClass.WriteBytes(creation_time, buffer, ref index, 4);
            ToolsClass.WriteBytes(modification_time, buffer, ref index, 4);
            ToolsClass.WriteBytes(time_scale, buffer, ref index, 4);
            ToolsClass.WriteBytes(duration, buffer, ref index, 4);
            ToolsClass.WriteBytes(prefered_rate, buffer, ref index, 4);
            ToolsClass.WriteBytes(prefered_volume, buffer, ref index, 2);
            // Reserved and matrix bytes are copied verbatim, so parsed values round-trip
            // unchanged.
            Buffer.BlockCopy(reserved, 0, buffer, index, reserved.Length);
            index += reserved.Length;
            Buffer.BlockCopy(matrix_structure, 0, buffer, index, matrix_structure.Length);
            index += matrix_structure.Length;
            ToolsClass.WriteBytes(preview_time, buffer, ref index, 4);
            ToolsClass.WriteBytes(preview_duration, buffer, ref index, 4);
            ToolsClass.WriteBytes(poster_time, buffer, ref index, 4);
            ToolsClass.WriteBytes(selection_time, buffer, ref index, 4);
            ToolsClass.WriteBytes(selection_duration, buffer, ref index, 4);
            ToolsClass.WriteBytes(current_time, buffer, ref index, 4);
            ToolsClass.WriteBytes(next_track_ID, buffer, ref index, 4);
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(flagsBytes, 0, flagsBytes.Length);
                ms.Write(buffer, 0, buffer.Length);
                return ms.ToArray();
            }
        }
        #endregion
    }
}
