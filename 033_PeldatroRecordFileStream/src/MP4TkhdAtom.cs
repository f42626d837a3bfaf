/*
 * Represents a track header. The building constructor zeroes every field except the track ID and
 * the matrix, and counts each field's width into size. Parse reads the fields from a buffer, and
 * ToByteArray writes them after the base header-and-flags bytes. Unlike the movie header, Duration
 * is stored and returned as given, with no time-scale conversion. Width and Height are kept
 * shifted into the upper 16 bits.
 */
using System;
using System.Linq;
using VideoSource;
using System.IO;

namespace Peldatro.RecordFileStream
{
    public class MP4TkhdAtom : MP4Atom
    {
        #region Fields
        private UInt32      creation_time;//4  bytes
        private UInt32      modification_time;//4  bytes
        private Int32       track_ID;//4  bytes
        /// <summary>
        /// The reserved arrays and the matrix are allocated at declaration, so atoms built by the
        /// parsing constructor have them sized for ReadBlock.
        /// </summary>
        private Byte[]      reserved = new Byte[4];
        private Int32       duration;//4  bytes
        private Byte[]      reserved1 = new Byte[8];
        private Int16       layer;//2  bytes
        private Int16       alternate_group;//2  bytes
        private Int16       volume;//2  bytes
        private Byte[]      reserved2 = new Byte[2];
        private Byte[]      matrix_structure = new Byte[36];//4 * 9 bytes
        private Int32       track_width;//4 bytes
        private Int32       track_height;//4 bytes
        #endregion
        #region Properties
        public DateTime CreationTime
        {
            get
            {
                return initDate.AddSeconds(creation_time);
            }
            set
            {
                // Seconds since initDate; the UInt32 cast drops any fractional second.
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

        /// <summary>
        /// Read-only; only the building constructor or Parse sets it.
        /// </summary>
        public Int32 TrackID
        {
            get
            {
                return track_ID;
            }
        }

        /// <summary>
        /// Raw value with no unit conversion; MP4TrakAtom.Duration writes the same number here and
        /// into the media atom.
        /// </summary>
        public Int32 Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
            }
        }

        /// <summary>
        /// Whole pixels live in the upper 16 bits of track_width. Setting 1920 stores 1920 &lt;&lt;
        /// 16 = 125829120, and the getter shifts back to 1920; any low 16 bits from a parsed file
        /// are dropped on read.
        /// </summary>
        public Int32 Width
        {
            get
            {
                return track_width >> 16;
            }
            set
            {
                track_width = value << 16;
            }
        }

        public Int32 Height
        {
            get
            {
                return track_height >> 16;
            }
            set
            {
                track_height = value << 16;
            }
        }
        #endregion
        #region CTors
        public MP4TkhdAtom(String id, Int64 size, Int64 position)
            : base(id, size, position)
        {
        }

        /// <summary>
        /// The field widths total 80 bytes, each added to size beside its assignment, so that size
        /// matches what ToByteArray writes.
        /// </summary>
        public MP4TkhdAtom(Int32 trackId)
            : base("tkhd", 0, 15)
        {
            reserved = new Byte[4];
            reserved1 = new Byte[8];
            reserved2 = new Byte[2];
            matrix_structure = new Byte[36];
            creation_time = 0;
            size += 4;
            modification_time = 0;
            size += 4;
            track_ID = trackId;
            size += 4;
            size += reserved.Length;
            duration = 0;
            size += 4;
            size += reserved1.Length;
            layer = 0;
            size += 2;
            alternate_group = 0;
            size += 2;
            volume = 0;
            size += 2;
            size += reserved2.Length;
            // Same nine-entry matrix as the movie header: only the three diagonal entries are
            // nonzero.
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
            track_width = 0;
            size += 4;
            track_height = 0;
            size += 4;
        }
        #endregion
        #region Override methods
        protected override void Parse(byte[] buffer, String streamName)
        {
            Int32 index = 0;
            Parse(buffer, ref index);
            // Version 1 stores 64-bit times and duration; they are truncated to 32 bits here.
            creation_time = (UInt32)ToolsClass.ReadBytes(buffer, ref index, Version == 0 ? 4 : 8);
            modification_time = (UInt32)ToolsClass.ReadBytes(buffer, ref index, Version == 0 ? 4 : 8);
            // Only creation time, modification time and duration change width with Version. A
            // version-1 header is therefore 12 bytes longer, 8 of them before track_ID.
            track_ID = (Int32)ToolsClass.ReadBytes(buffer, ref index, 4);
            ReadBlock(buffer, ref index, reserved);
            duration = (Int32)ToolsClass.ReadBytes(buffer, ref index, Version == 0 ? 4 : 8);
            ReadBlock(buffer, ref index, reserved1);
            layer = (Int16)ToolsClass.ReadBytes(buffer, ref index, 2);
            alternate_group = (Int16)ToolsClass.ReadBytes(buffer, ref index, 2);
            volume = (Int16)ToolsClass.ReadBytes(buffer, ref index, 2);
            ReadBlock(buffer, ref index, reserved2);
            ReadBlock(buffer, ref index, matrix_structure);
            track_width = (Int32)ToolsClass.ReadBytes(buffer, ref index, 4);
            track_height = (Int32)ToolsClass.ReadBytes(buffer, ref index, 4);
        }

        /// <summary>
        /// Always writes 4-byte times and duration, whatever Version was parsed; the buffer length
        /// is size minus the header-and-flags length.
        /// </summary>
        public override Byte[] ToByteArray()
        {
            Byte[] flagsBytes = base.ToByteArrayWithFlags();
            Byte[] buffer = new Byte[size - flagsBytes.Length];
            Int32 index = 0;
            ToolsClass.WriteBytes(creation_time, buffer, ref index, 4);
            ToolsClass.WriteBytes(modification_time, buffer, ref index, 4);
            ToolsClass.WriteBytes(track_ID, buffer, ref index, 4);
            Buffer.BlockCopy(reserved, 0, buffer, index, reserved.Length);
            index += reserved.Length;
            ToolsClass.WriteBytes(duration, buffer, ref index, 4);
            Buffer.BlockCopy(reserved1, 0, buffer, index, reserved1.Length);
            index += reserved1.Length;
            ToolsClass.WriteBytes(layer, buffer, ref index, 2);
            ToolsClass.WriteBytes(alternate_group, buffer, ref index, 2);
            ToolsClass.WriteBytes(volume, buffer, ref index, 2);
            Buffer.BlockCopy(reserved2, 0, buffer, index, reserved2.Length);
            index += reserved2.Length;
            Buffer.BlockCopy(matrix_structure, 0, buffer, index, matrix_structure.Length);
            index += matrix_structure.Length;
            // Width and height go out in their shifted form, exactly as stored.
            ToolsClass.WriteBytes(track_width, buffer, ref index, 4);
            ToolsClass.WriteBytes(track_height, buffer, ref index, 4);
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
