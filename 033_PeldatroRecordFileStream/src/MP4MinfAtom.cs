using System;
using System.IO;
using Peldatro.CameraStream;
using VideoSource;
using DirectShowLib;

namespace Peldatro.RecordFileStream
{
    ////////////////////////////////////////////////////////////////////////////////
    //  Media Information Atom
    //
    //  Atom type:  "minf"
    //  Container:  Media Atom (mdia)
    //  Mandatory:  Yes
    //  Quantity:   Exactly one
    //
    //  This atom contains all the objects that declare characteristic information
    //  of the media in the track.

    ////////////////////////////////////////////////////////////////////////////////
    //  Syntax
    //
    //  aligned(8) class MediaInformationBox(‘minf') {
    //      MediaInformationHeaderBox();  // one of the following boxes:
    //      dinf;
    //      VideoMediaHeaderBox;
    //      SoundMediaHeaderBox;
    //      HintMediaHeaderBox;
    //      NullMediaHeaderBox;
    //  }

    public class MP4MinfAtom : MP4Atom
    {
        #region Properties

        public StreamFormat Format
        {
            get { return (stblAtom == null) ? StreamFormat.Unknown : stblAtom.Format; }
            set { if (stblAtom != null) stblAtom.Format = value; }
        }

        public int LastFrameDuration
        {
            get { return (stblAtom == null) ? 0 : stblAtom.LastFrameDuration; }
        }

        public WaveFormatEx WaveFormat
        {
            get { return (stblAtom == null)? null : stblAtom.WaveFormat; }
        }

        public uint Bitrate
        {
            get { return (stblAtom == null) ? 0 : stblAtom.Bitrate; }
            set { if (stblAtom != null) stblAtom.Bitrate = value; }
        }

        public byte[] DecoderSpecificInfo
        {
            set
            {
                if (stblAtom != null)
                {
                    size -= stblAtom.Size;
                    stblAtom.DecoderSpecificInfo = value;
                    size += stblAtom.Size;
                }
            }
            get { return (stblAtom == null) ? null : stblAtom.DecoderSpecificInfo; }
        }
        
        public int NalSizeFieldLength
        {
            get { return (stblAtom == null) ? 0 : stblAtom.NalSizeFieldLength; }
        }

        public VideoResolution Resolution
        {
            get { return (stblAtom == null) ? null : stblAtom.Resolution; }
            set { if (stblAtom != null) stblAtom.Resolution = value; }
        }

        public int SampleCount
        {
            get { return (stblAtom == null) ? 0 : stblAtom.SampleCount; }
        }
        #endregion

        #region Construction
        public MP4MinfAtom(string id, long size, long position)
            : base(id, size, position)
        {
        }

        public MP4MinfAtom(StreamFormat format)
            : this(format, null)
        {
        }

        /// <summary>
        /// A sound header is created only when a wave format is given; otherwise a video header is
        /// created. Exactly one of vmhd and smhd is set.
        /// </summary>
        public MP4MinfAtom(StreamFormat format, WaveFormatEx waveFormatEx)
            : base("minf")
        {
            if (waveFormatEx != null)
            {
                smhdAtom = new MP4SmhdAtom();
                AddChild(smhdAtom);
                size += smhdAtom.Size;
            }
            else
            {
                vmhdAtom = new MP4VmhdAtom();
                AddChild(vmhdAtom);
                size += vmhdAtom.Size;
            }

            dinfAtom = new MP4DinfAtom();
            AddChild(dinfAtom);
            size += dinfAtom.Size;

            stblAtom = new MP4StblAtom(format, waveFormatEx);
            AddChild(stblAtom);
            size += stblAtom.Size;
        }
        #endregion //Construction

        #region Methods
        /// <summary>
        /// Parsed children are also captured here, so a file could set both vmhd and smhd;
        /// ToByteArray then writes both.
        /// </summary>
        public override void AddChild(MP4Atom child)
        {
            base.AddChild(child);
            if (child is MP4VmhdAtom)
                vmhdAtom = (MP4VmhdAtom)child;
            else if(child is MP4SmhdAtom)
                smhdAtom = (MP4SmhdAtom)child;
            else if (child is MP4DinfAtom)
                dinfAtom = (MP4DinfAtom)child;
            else if (child is MP4StblAtom)
                stblAtom = (MP4StblAtom)child;
        }

        public System.Collections.Generic.List<KeyFrameTableRow> KeyFrameTableLoad(int timeScale)
        {
            if (stblAtom == null)
                return null;

            return stblAtom.KeyFrameTableLoad(timeScale);
        }

        public System.Collections.Generic.List<FrameTableRow> FrameTableLoad(int timeScale, FrameType frameType)
        {
            if (stblAtom == null)
                return null;

            return stblAtom.FrameTableLoad(timeScale, frameType);
        }

        public void FrameTableSet(System.Collections.Generic.List<FrameTableRow> frameTableRow, FrameType frameType, int offset)
        {
            if (stblAtom != null)
            {
                size -= stblAtom.Size;
                stblAtom.FrameTableSet(frameTableRow, frameType, offset);
                size += stblAtom.Size;
            }
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] buffer = base.ToByteArray();
                if (buffer != null)
                    stream.Write(buffer, 0, buffer.Length);

                if (vmhdAtom != null)
                {
                    buffer = vmhdAtom.ToByteArray();
                    if (buffer != null)
                        stream.Write(buffer, 0, buffer.Length);
                }
                if (smhdAtom != null)
                {
                    buffer = smhdAtom.ToByteArray();
                    if (buffer != null)
                        stream.Write(buffer, 0, buffer.Length);
                }
                if (dinfAtom != null)
                {
                    buffer = dinfAtom.ToByteArray();
                    if (buffer != null)
                        stream.Write(buffer, 0, buffer.Length);
                }
                if (stblAtom != null)
                {
                    buffer = stblAtom.ToByteArray();
                    if (buffer != null)
                        stream.Write(buffer, 0, buffer.Length);
                }

                return stream.ToArray();
            }
        }
        #endregion
        
        #region Child members

        private MP4VmhdAtom vmhdAtom;
        private MP4DinfAtom dinfAtom;
        private MP4StblAtom stblAtom;
        private MP4SmhdAtom smhdAtom;

        #endregion
    }                   

    ////////////////////////////////////////////////////////////////////////////////
    //  Video Media Header Atom
    //
    //  Atom type:  "vmhd"
    //  Container:  Media Information Atom (minf)
    //  Mandatory:  Yes
    //  Quantity:   Exactly one
    //
    //  This atom contains general presentation information, independent of the
    //  coding, for video media. This header is used when the media is video.

    ////////////////////////////////////////////////////////////////////////////////
    //  Syntax
    //
    //  aligned(8) class VideoMediaHeaderBox extends 
    //      FullBox(‘vmhd', version = 0, 1) {
    //      template unsigned int(16) graphicsmode = 0; // copy, see below
    //      template unsigned int(16)[3] opcolor = {0, 0, 0 };
    //  }

    public class MP4VmhdAtom : MP4Atom
    {
        public MP4VmhdAtom(string id, long size, long position)
            : base(id, size, position)
        {
        }

        /// <summary>
        /// The flags value is 1, as the vmhd syntax requires. The body is four 16-bit fields, 8
        /// bytes in all.
        /// </summary>
        public MP4VmhdAtom()
            : base("vmhd", 0, 1)
        {
            graphics_mode = 0;
            size += 2;
            opcolor_red = 0;
            size += 2;
            opcolor_green = 0;
            size += 2;
            opcolor_blue = 0;
            size += 2;
        }

        protected override void Parse(byte[] buffer, string streamName)
        {
            int bufferPosition = 0;
            Parse(buffer, ref bufferPosition);

            graphics_mode = (short)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 2);
            opcolor_red = (short)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 2);
            opcolor_green = (short)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 2);
            opcolor_blue = (short)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 2);
        }

        public override byte[] ToByteArray()
        {
            byte[] headerBuffer = base.ToByteArrayWithFlags();
            byte[] buffer = new byte[size - headerBuffer.Length];
            int bufferPosition = 0;

            VideoSource.ToolsClass.WriteBytes(graphics_mode, buffer, ref bufferPosition, 2);
            VideoSource.ToolsClass.WriteBytes(opcolor_red, buffer, ref bufferPosition, 2);
            VideoSource.ToolsClass.WriteBytes(opcolor_green, buffer, ref bufferPosition, 2);
            VideoSource.ToolsClass.WriteBytes(opcolor_blue, buffer, ref bufferPosition, 2);

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(headerBuffer, 0, headerBuffer.Length);
                stream.Write(buffer, 0, buffer.Length);

                return stream.ToArray();
            }
        }

        #region Member data

        private short graphics_mode;
        private short opcolor_red;
        private short opcolor_green;
        private short opcolor_blue;

        #endregion //Member data
    }

    ////////////////////////////////////////////////////////////////////////////////
    //  Sound Media Header
    //
    //  Atom type:  "smhd"
    //  Container:  Media Information Atom (minf)
    //  Mandatory:  Yes
    //  Quantity:   Exactly one
    //
    //  The sound media header atom contains general presentation information to
    //  the media data. It is used to build sample tables for the sound media.

    ////////////////////////////////////////////////////////////////////////////////
    //  Syntax
    //
    //  aligned(8) class SoundMediaHeaderBox extends FullBox(‘smhd', version = 0, 0) {
    //      template int(16) balance = 0;
    //      const unsigned int(16) reserved = 0;
    //  }

    public class MP4SmhdAtom : MP4Atom
    {
        #region "Construction"
        public MP4SmhdAtom(string id, long size, long position)
            : base(id, size, position)
        {
        }

        public MP4SmhdAtom()
            : base("smhd", 0, 0)
        {
            balance = 0;
            size += 2;
            // The reserved 16-bit field is counted through the length of its array, 2 bytes.
            size += reserved.Length;
        }
        #endregion //"Construction"

        #region "Methods"
        protected override void Parse(byte[] buffer, string streamName)
        {
            int bufferPosition = 0;
            Parse(buffer, ref bufferPosition);

            // Only balance is read; the reserved bytes are always written as zeros.
            balance = (short)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 2);
        }

        public override byte[] ToByteArray()
        {
            byte[] headerBuffer = base.ToByteArrayWithFlags();
            byte[] buffer = new byte[size - headerBuffer.Length];
            int bufferPosition = 0;

            VideoSource.ToolsClass.WriteBytes(balance, buffer, ref bufferPosition, 2);
            System.Buffer.BlockCopy(reserved, 0, buffer, bufferPosition, reserved.Length);
            bufferPosition += reserved.Length;

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(headerBuffer, 0, headerBuffer.Length);
                stream.Write(buffer, 0, buffer.Length);

                return stream.ToArray();
            }
        }
        #endregion //"Methods"

        #region Member data

        private short balance;
        private byte[] reserved = new byte[2];

        #endregion  //Member data
    }

    ////////////////////////////////////////////////////////////////////////////////

    ////////////////////////////////////////////////////////////////////////////////
    //  Data Information Atom
    //
    //  Atom type:  "dinf"
    //  Container:  Media Information Atom (minf), Meta Atom (meta)
    //  Mandatory:  Yes
    //  Quantity:   Exactly one
    //
    //  The data information atom contains objects that declare where the media data
    //  within a file can be found.

    ////////////////////////////////////////////////////////////////////////////////
    //  Syntax
    //
    //  aligned(8) class DataInformationBox extends Box(‘dinf') { }
    //  aligned(8) class DataReferenceBox extends FullBox(‘dref', version, 0) {
    //      unsigned int(32) entry_count;
    //      for (i=1; i <= entry_count; i++) {
    //          unsigned int(32) entry_size;
    //          unsigned int(32) entry_type;
    //          if (entry_size == 1) {
    //              unsigned int(64) largesize;
    //              char extended_type[16];
    //          }
    //          unsigned int(8) data[entry_size-8 - ((entry_size==1) ? 16 : 0 )];
    //      }
    //  }

    public class MP4DinfAtom : MP4Atom
    {
        #region "Construction"
        public MP4DinfAtom(string id, long size, long position)
            : base(id, size, position)
        {
        }

        /// <summary>
        /// A new dinf always contains a single dref with one self-reference "url " entry.
        /// </summary>
        public MP4DinfAtom()
            : base("dinf")
        {
            drefAtom = new MP4DrefAtom();
            AddChild(drefAtom);
            size += drefAtom.Size;
        }
        #endregion //"Construction"

        #region "Methods"
        public override void AddChild(MP4Atom child)
        {
            base.AddChild(child);
            if (child is MP4DrefAtom)
                drefAtom = (MP4DrefAtom)child;
        }

        public override byte[] ToByteArray()
        {
            byte[] drefBuffer = null;
            if (drefAtom != null)
                drefBuffer = drefAtom.ToByteArray();

            using (MemoryStream stream = new MemoryStream())
            {
                byte[] buffer = base.ToByteArray();
                stream.Write(buffer, 0, buffer.Length);

                if (drefBuffer != null)
                    stream.Write(drefBuffer, 0, drefBuffer.Length);

                return stream.ToArray();
            }
        }
        #endregion //"Methods"

        #region Child members
        MP4DrefAtom drefAtom;
        #endregion
    }

    ////////////////////////////////////////////////////////////////////////////////
    //  Data Reference Atom
    //
    //  Atom type:  "dref"
    //  Container:  Data Information Atom (dinf)
    //  Mandatory:  Yes
    //  Quantity:   Exactly one
    //
    //  The data reference atom contains tabular data that instructs the media
    //  hander component on how to access the media's data.
    //  
    //  The data reference atom is the atom container for the data references
    //  that declare the location(s) of the media data used within the 
    //  presentation. The data reference atom is a container atom different from
    //  most: it has an object type, followed by an atom type, in the atom header.
    //  The atom types indicates the syntax of the atom structure. shall be set to 
    //  either 'url ' or 'urn '.Type 'url ' is a URL data reference and 
    //  type 'urn ' is a URN data reference.
    //
    //  The normal case, where media data is in the same file as the movie atom,
    //  is expressed specially - by the flags value containing the manifest constant
    //  SELF_REFERENCE = 0x000001. In this case, the atom type should be 'url ', and the
    //  entire URL string begins at the String & location. (That is, it has 0 length.)
    //
    //  Otherwise, this atom is read in a same way as any other atom.

    ////////////////////////////////////////////////////////////////////////////////
    //  Syntax
    //
    //  aligned(8) class DataInformationBox extends Box(‘dinf') { }
    //  aligned(8) class DataReferenceBox extends FullBox(‘dref', version, 0) {
    //      unsigned int(32) entry_count;
    //      for (i=1; i <= entry_count; i++) {
    //          unsigned int(32) entry_size;
    //          unsigned int(32) entry_type;
    //          if (entry_size == 1) {
    //              unsigned int(64) largesize;
    //              char extended_type[16];
    //          }
    //          unsigned int(8) data[entry_size-8 - ((entry_size==1) ? 16 : 0 )];
    //      }
    //  }

    public class MP4DrefAtom : MP4Atom
    {
        #region Construction
        public MP4DrefAtom(string id, long size, long position)
            : base(id, size, position)
        {
        }

        /// <summary>
        /// The default table has one entry, and its size is added on top of the 4-byte count.
        /// </summary>
        public MP4DrefAtom()
            : base("dref", 0, 0)
        {
            number_of_entries = 1;
            size += 4;
            drefInfos = new MP4DrefInfo[] { new MP4DrefInfo("url ") };
            size += drefInfos[0].Size;
        }
        #endregion //Construction

        #region Methods

        protected override void Parse(byte[] buffer, string streamName)
        {
            int bufferPosition = 0;
            Parse(buffer, ref bufferPosition);

            number_of_entries = (int)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 4);
            if (number_of_entries > 0)
            {
                // Each entry needs at least its 8-byte header, so this bounds the count by the
                // remaining bytes before the array is allocated.
                if (number_of_entries > (buffer.Length - bufferPosition) / 8)
                    throw new InvalidDataException("Invalid dref entry count.");

                drefInfos = new MP4DrefInfo[number_of_entries];
                for (int i = 0; i < number_of_entries; i++)
                {
                    int dataEntrySize = (int)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 4);
                    // The 4-byte size has already been consumed, so the rest of the entry,
                    // dataEntrySize minus 4, must fit in what remains. Sizes below 8 are rejected
                    // because they cannot hold the size and type fields.
                    if (dataEntrySize < 8 || dataEntrySize - 4 > buffer.Length - bufferPosition)
                        throw new InvalidDataException("Invalid dref entry size.");

                    string type = System.Text.Encoding.ASCII.GetString(buffer, bufferPosition, 4);
                    bufferPosition += 4;

                    byte[] byte_data = new byte[dataEntrySize - 8];
                    System.Buffer.BlockCopy(buffer, bufferPosition, byte_data, 0, byte_data.Length);

                    // The entry is parsed from its own bytes after the type, and its position is 0
                    // because it is relative to this slice.
                    drefInfos[i] = new MP4DrefInfo(type, dataEntrySize, 0, byte_data, streamName);
                    bufferPosition += byte_data.Length;
                }
            }
        }

        public override byte[] ToByteArray()
        {
            byte[] headerBuffer = base.ToByteArrayWithFlags();
            // Only the 4-byte count is placed here; the entries write their own headers after it.
            byte[] buffer = new byte[4];
            int bufferPosition = 0;

            VideoSource.ToolsClass.WriteBytes(number_of_entries, buffer, ref bufferPosition, 4);
            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(headerBuffer, 0, headerBuffer.Length);
                stream.Write(buffer, 0, buffer.Length);

                if (drefInfos != null)
                {
                    for (int i = 0; i < drefInfos.Length; i++)
                    {
                        buffer = drefInfos[i].ToByteArray();
                        if (buffer != null)
                            stream.Write(buffer, 0, buffer.Length);

                    }
                }
                return stream.ToArray();
            }
        }
        #endregion //Methods

        #region Member data

        private int number_of_entries;
        private MP4DrefInfo[] drefInfos;

        #endregion  //Member data
    }

    ////////////////////////////////////////////////////////////////////////////////

    public class MP4DrefInfo : MP4Atom
    {
        #region Properties
        /// <summary>
        /// The setter keeps size in line with the payload length, so ToByteArray allocates the
        /// right body.
        /// </summary>
        public byte[] Data
        {
            get { return data; }
            set
            {
                if (data != null)
                    size -= data.Length;
                data = value;
                if (data != null)
                    size += data.Length;
            }
        }
        #endregion

        #region Construction
        public MP4DrefInfo(string id, long size, long position, byte[] buffer, string streamName)
            : base(id, size, position)
        {
            Parse(buffer, streamName);
        }

        /// <summary>
        /// The flags value is 1, which marks the media data as being in the same file, so the entry
        /// has no location bytes.
        /// </summary>
        public MP4DrefInfo(string type)
            : base(type, 0, 1)
        {
        }
        #endregion //Construction

        #region Methods

        protected override void Parse(byte[] buffer, string streamName)
        {
            int bufferPosition = 0;
            Parse(buffer, ref bufferPosition);
            // A self-reference entry leaves no bytes after the version and flags, and data stays
            // null.
            if (bufferPosition < buffer.Length)
            {
                data = new byte[buffer.Length - bufferPosition];
                System.Buffer.BlockCopy(buffer, bufferPosition, data, 0, data.Length);
                bufferPosition += data.Length;
            }
        }

        public override byte[] ToByteArray()
        {
            byte[] headerBuffer = base.ToByteArrayWithFlags();
            byte[] buffer = null;
            // With no payload the size equals the header length and only the header is written.
            if (size > headerBuffer.Length)
            {
                buffer = new byte[size - headerBuffer.Length];
                int bufferPosition = 0;

                if (data != null)
                {
                    System.Buffer.BlockCopy(data, 0, buffer, bufferPosition, data.Length);
                    bufferPosition += data.Length;
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(headerBuffer, 0, headerBuffer.Length);
                if (buffer != null)
                    stream.Write(buffer, 0, buffer.Length);

                return stream.ToArray();
            }
        }
        #endregion //Methods

        #region Member data

        private byte[] data;

        #endregion //Member data
    }
}
