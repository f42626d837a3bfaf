/*
 * Models the media container atom of a track, together with its media header and handler children.
 * The container keeps typed references to its mdhd, minf and hdlr children, which are set by its
 * building constructor or by AddChild during parsing. It forwards timing, format and frame-table
 * calls to those children and returns defaults when a child is missing. When a forwarded call can
 * change a child's size, it subtracts the child's old Size and adds the new one, so its own size
 * stays the sum of its parts. The header atom maps stored second counts and timescale ticks to
 * DateTime and milliseconds, and the handler derives video or audio from its subtype bytes.
 */
using System;
using System.IO;
using Peldatro.CameraStream;
using VideoSource;
using DirectShowLib;

namespace Peldatro.RecordFileStream
{
    ////////////////////////////////////////////////////////////////////////////////
    //  Media Atom
    //
    //  Atom type:  "mdia"
    //  Container:  Track Atom (trak)
    //  Mandatory:  Yes
    //  Quantity:   Exactly one
    //
    //  The media atom contains all the objects that declare information about the
    //  media data within a track.

    ////////////////////////////////////////////////////////////////////////////////
    //  Syntax
    //
    //  aligned(8) class MediaBox extends Box(‘mdia') { }

    public class MP4MdiaAtom : MP4Atom
    {
        #region "Properties"
        /// <summary>
        /// Like the other forwarding properties, this returns a default (DateTime.MinValue) when no
        /// mdhd child exists and ignores sets in that case.
        /// </summary>
        public DateTime CreationTime
        {
            get { return (mdhdAtom == null) ? DateTime.MinValue : mdhdAtom.CreationTime; }
            set { if (mdhdAtom != null) mdhdAtom.CreationTime = value; }
        }

        public DateTime ModificationTime
        {
            get { return (mdhdAtom == null) ? DateTime.MinValue : mdhdAtom.ModificationTime; }
            set { if (mdhdAtom != null) mdhdAtom.ModificationTime = value; }
        }

        public int TimeScale
        {
            get { return (mdhdAtom == null) ? 0 : mdhdAtom.TimeScale; }
            set { if (mdhdAtom != null) mdhdAtom.TimeScale = value; }
        }

        public bool IsVideo
        {
            get { return (hdlrAtom == null) ? false : hdlrAtom.IsVideo; }
        }

        public bool IsAudio
        {
            get { return (hdlrAtom == null) ? false : hdlrAtom.IsAudio; }
        }

        public StreamFormat Format
        {
            get { return (minfAtom == null) ? StreamFormat.Unknown : minfAtom.Format; }
            set { if (minfAtom != null) minfAtom.Format = value; }
        }

        public uint Bitrate
        {
            get { return (minfAtom == null) ? 0 : minfAtom.Bitrate; }
            set { if (minfAtom != null) minfAtom.Bitrate = value; }
        }

        /// <summary>
        /// Milliseconds, converted by mdhd through its current timescale, so TimeScale must be set
        /// before Duration; otherwise the stored tick count becomes 0.
        /// </summary>
        public int Duration
        {
            get { return (mdhdAtom == null) ? 0 : mdhdAtom.Duration; }
            set { if (mdhdAtom != null) mdhdAtom.Duration = value; }
        }

        public int LastFrameDuration
        {
            get { return (minfAtom == null) ? 0 : minfAtom.LastFrameDuration; }
        }
        
        public WaveFormatEx WaveFormat
        {
            get { return (minfAtom == null) ? null : minfAtom.WaveFormat; }
        }

        public byte[] DecoderSpecificInfo
        {
            get { return (minfAtom == null) ? null : minfAtom.DecoderSpecificInfo; }
            set 
            {
                if (minfAtom != null)
                {
                    // The decoder info can change the minf child's size. The old size is removed
                    // before the change and the new one added after, so minf growing from 500 to
                    // 520 bytes raises this atom's size by 20.
                    size -= minfAtom.Size;
                    minfAtom.DecoderSpecificInfo = value;
                    size += minfAtom.Size;
                }
            }
        }

        public int NalSizeFieldLength
        {
            get { return (minfAtom == null) ? 0 : minfAtom.NalSizeFieldLength; }
        }

        public VideoResolution Resolution
        {
            // Only video tracks, as judged by the hdlr subtype, expose a resolution; audio tracks
            // yield null and ignore sets.
            get { return (!IsVideo || minfAtom == null) ? null : minfAtom.Resolution; }
            set { if (IsVideo && minfAtom != null) minfAtom.Resolution = value; }
        }

        public int SampleCount
        {
            get { return (minfAtom == null) ? 0 : minfAtom.SampleCount; }
        }

        public float AverageFrameRate
        {
            // Samples per second from a millisecond duration: 250 samples over 10000 ms give 250 /
            // 10.0 = 25. A zero or negative duration yields 0 instead of dividing by zero.
            get { return (Duration <= 0) ? 0 : SampleCount / (Duration / 1000.0f); }
        }
        #endregion

        #region "Construction"
        public MP4MdiaAtom(string id, long size, long position)
            : base(id, size, position)
        {
        }

        public MP4MdiaAtom(StreamFormat format)
            : this(format, null)
        {
        }

        /// <summary>
        /// Builds fresh mdhd, minf and hdlr children, adding each one's Size to the size begun by
        /// base("mdia"). waveFormatEx goes to minf. The hdlr constructor throws
        /// UnsupportedStreamFormatException for formats it does not map.
        /// </summary>
        public MP4MdiaAtom(StreamFormat format, WaveFormatEx waveFormatEx)
            : base("mdia")
        {
            mdhdAtom = new MP4MdhdAtom();
            AddChild(mdhdAtom);
            size += mdhdAtom.Size;

            minfAtom = new MP4MinfAtom(format, waveFormatEx);
            AddChild(minfAtom);
            size += minfAtom.Size;

            hdlrAtom = new MP4HdlrAtom(format);
            AddChild(hdlrAtom);
            size += hdlrAtom.Size;
        }
        #endregion //"Construction"

        #region "Methods"
        /// <summary>
        /// The base keeps the general child list; this override also caches known child types for
        /// the properties. A second child of the same type replaces the cached one, and other types
        /// are held only by the base.
        /// </summary>
        public override void AddChild(MP4Atom child)
        {
            base.AddChild(child);
            if (child is MP4MinfAtom)
                minfAtom = (MP4MinfAtom)child;

            else if (child is MP4MdhdAtom)
                mdhdAtom = (MP4MdhdAtom)child;

            else if (child is MP4HdlrAtom)
                hdlrAtom = (MP4HdlrAtom)child;
        }

        /// <summary>
        /// Returns null without a minf child; otherwise minf builds the table for the given
        /// timescale.
        /// </summary>
        public System.Collections.Generic.List<KeyFrameTableRow> KeyFrameTableLoad(int timeScale)
        {
            if (minfAtom == null)
                return null;

            return minfAtom.KeyFrameTableLoad(timeScale);
        }

        public System.Collections.Generic.List<FrameTableRow> FrameTableLoad(int timeScale, FrameType frameType)
        {
            if (minfAtom == null)
                return null;

            return minfAtom.FrameTableLoad(timeScale, frameType);
        }

        /// <summary>
        /// Uses the same before-and-after size adjustment as DecoderSpecificInfo, because rewriting
        /// the frame tables resizes minf.
        /// </summary>
        public void FrameTableSet(System.Collections.Generic.List<FrameTableRow> frameTableRow, FrameType frameType, int offset)
        {
            if (minfAtom != null)
            {
                size -= minfAtom.Size;
                minfAtom.FrameTableSet(frameTableRow, frameType, offset);
                size += minfAtom.Size;
            }
        }

        /// <summary>
        /// Serializes each child first, then writes this atom's own base output followed by mdhd,
        /// hdlr and minf. This is a different order from the one used in construction, and any
        /// missing child is skipped.
        /// </summary>
        public override byte[] ToByteArray()
        {
            byte[] mdhdBuffer = null;
            if (mdhdAtom != null)
                mdhdBuffer = mdhdAtom.ToByteArray();

            byte[] hdlrBuffer = null;
            if (hdlrAtom != null)
                hdlrBuffer = hdlrAtom.ToByteArray();

            byte[] minfBuffer = null;
            if (minfAtom != null)
                minfBuffer = minfAtom.ToByteArray();

            using (MemoryStream stream = new MemoryStream())
            {
                byte[] buffer = base.ToByteArray();
                stream.Write(buffer, 0, buffer.Length);

                if (mdhdBuffer != null)
                    stream.Write(mdhdBuffer, 0, mdhdBuffer.Length);

                if (hdlrBuffer != null)
                    stream.Write(hdlrBuffer, 0, hdlrBuffer.Length);

                if (minfBuffer != null)
                    stream.Write(minfBuffer, 0, minfBuffer.Length);

                return stream.ToArray();
            }
        }
        #endregion //"Methods"

        #region Child members

        /// <summary>
        /// Cached children; any may be null after parsing an atom that lacked it, which every
        /// member checks.
        /// </summary>
        private MP4MdhdAtom mdhdAtom;
        private MP4MinfAtom minfAtom;
        private MP4HdlrAtom hdlrAtom;

        #endregion
    }

    ////////////////////////////////////////////////////////////////////////////////
    //  Media Header Atom
    //
    //  Atom type:  "mdhd"
    //  Container:  Media Atom (mdia)
    //  Mandatory:  Yes
    //  Quantity:   Exactly one
    //
    //  The media header atom specifies the characteristics of a media, including
    //  time scale and duration.

    ////////////////////////////////////////////////////////////////////////////////
    //  Syntax
    //
    //  aligned(8) class MediaHeaderBox extends FullBox(‘mdhd', version, 0) {
    //      if (version==1) {
    //          unsigned int(64) creation_time;
    //          unsigned int(64) modification_time;
    //          unsigned int(32) timescale;
    //          unsigned int(64) duration;
    //      } else { // version==0
    //          unsigned int(32) creation_time;
    //          unsigned int(32) modification_time;
    //          unsigned int(32) timescale;
    //          unsigned int(32) duration;
    //      }
    //      bit(1) pad = 0;
    //      unsigned int(5)[3] language; // ISO-639-2/T language code
    //      unsigned int(16) pre_defined = 0;
    //  }

    public class MP4MdhdAtom : MP4Atom
    {
        #region Properties

        /// <summary>
        /// Stored as whole seconds after initDate; the setter truncates fractions of a second.
        /// </summary>
        public DateTime CreationTime
        {
            get { return initDate.AddSeconds(creation_time); }
            set { creation_time = (uint)(value - initDate).TotalSeconds; }
        }

        public DateTime ModificationTime
        {
            get { return initDate.AddSeconds(modification_time); }
            set { modification_time = (uint)(value - initDate).TotalSeconds; }
        }

        public int TimeScale
        {
            get { return time_scale; }
            set { time_scale = value; }
        }

        public int Duration
        {
            // Converts ticks to milliseconds: a timescale of 90000 and a duration of 900000 give
            // 900000 / 90000 × 1000 = 10000. The setter reverses this, so 10000 ms gives 10.0 ×
            // 90000 = 900000 ticks. A timescale of 0 or less yields 0 in both directions.
            get { return (time_scale <= 0) ? 0 : (int)((double)duration / time_scale * 1000); }
            set { duration = (value <= 0) ? 0 : (int)((value / 1000.0) * time_scale); }
        }
        #endregion

        #region Construction
        public MP4MdhdAtom(string id, long size, long position)
            : base(id, size, position)
        {
        }

        /// <summary>
        /// Sizes the body for the layout ToByteArray writes: four 4-byte fields plus two 2-byte
        /// fields, 20 bytes in all.
        /// </summary>
        public MP4MdhdAtom()
            : base("mdhd", 0, 0)
        {
            creation_time = 0;
            size += 4;
            modification_time = 0;
            size += 4;
            time_scale = 0;
            size += 4;
            duration = 0;
            size += 4;
            language = (short)0x55C4;
            size += 2;
            quality = 0;
            size += 2;
        }
        #endregion //Construction

        #region Methods
        protected override void Parse(byte[] buffer, string streamName)
        {
            int bufferPosition = 0;
            Parse(buffer, ref bufferPosition);

            // Version selects a width of 4 or 8 bytes for the two times and the duration;
            // timescale is 4 bytes in both versions.
            creation_time = (uint)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, Version == 0 ? 4 : 8);
            modification_time = (uint)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, Version == 0 ? 4 : 8);
            time_scale = (int)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 4);
            duration = (int)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, Version == 0 ? 4 : 8);            
            language = (short)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 2);
            quality = (short)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 2);
        }

        public override byte[] ToByteArray()
        {
            byte[] headerBuffer = base.ToByteArrayWithFlags();
            // For an atom built by the parameterless constructor, the body is the 20 bytes counted
            // there.
            byte[] buffer = new byte[size - headerBuffer.Length];
            int bufferPosition = 0;

            VideoSource.ToolsClass.WriteBytes(creation_time, buffer, ref bufferPosition, 4);
            VideoSource.ToolsClass.WriteBytes(modification_time, buffer, ref bufferPosition, 4);
            VideoSource.ToolsClass.WriteBytes(time_scale, buffer, ref bufferPosition, 4);
            VideoSource.ToolsClass.WriteBytes(duration, buffer, ref bufferPosition, 4);
            VideoSource.ToolsClass.WriteBytes(language, buffer, ref bufferPosition, 2);
            VideoSource.ToolsClass.WriteBytes(quality, buffer, ref bufferPosition, 2);

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(headerBuffer, 0, headerBuffer.Length);
                stream.Write(buffer, 0, buffer.Length);

                return stream.ToArray();
            }
        }
        #endregion //Methods

        #region Member data

        uint creation_time;
        uint modification_time;
        int time_scale;
        int duration;
        short language;
        short quality;

        #endregion  //Member data
    }

    ////////////////////////////////////////////////////////////////////////////////
    //  Handler Reference Atom
    //
    //  Atom type:  "hdlr"
    //  Container:  Media Atom (mdia)) or Meta Atom (meta)
    //  Mandatory:  Yes
    //  Quantity:   Exactly one

    ////////////////////////////////////////////////////////////////////////////////
    //  Syntax
    //
    //  aligned(8) class HandlerBox extends FullBox('hdlr', version = 0, 0) {
    //      unsigned int(32) pre_defined = 0;
    //      unsigned int(32) handler_type;
    //      const unsigned int(32)[3] reserved = 0;
    //      string name;
    //  }

    public class MP4HdlrAtom : MP4Atom
    {
        #region Properties

        public string ComponentType
        {
            get { return System.Text.Encoding.Default.GetString(component_type); }
        }

        public string ComponentSubtype
        {
            get { return System.Text.Encoding.Default.GetString(component_subtype); }
        }

        public bool IsVideo
        {
            // Case-insensitive substring test on the four subtype bytes, decoded with the system
            // default encoding.
            get { return ComponentSubtype.ToLower().IndexOf("vide") > -1; }
        }

        public bool IsAudio
        {
            get { return ComponentSubtype.ToLower().IndexOf("soun") > -1; }
        }
        #endregion

        #region Construction
        public MP4HdlrAtom(string id, long size, long position)
            : base(id, size, position)
        {
        }

        /// <summary>
        /// Maps the stream format to a subtype and handler name; unmapped formats throw before size
        /// is touched. The size grows by three 4-byte arrays, two 4-byte flag fields and the name
        /// plus a terminator: "VideoHandler" gives 12 + 12 + 8 + 13 = 33 bytes.
        /// </summary>
        public MP4HdlrAtom(StreamFormat format)
            : base("hdlr", 0, 0)
        {
            switch (format)
            {
                case StreamFormat.Divx:
                case StreamFormat.MPEG4:
                    component_subtype = System.Text.Encoding.Default.GetBytes("vide");
                    component_name = "VideoHandler";
                    break;

                case StreamFormat.AAC:
                case StreamFormat.Mp3:
                case StreamFormat.PCMU:
                case StreamFormat.PCMA:
                    component_subtype = System.Text.Encoding.Default.GetBytes("soun");
                    component_name = "AudioHandler";
                    break;

                default:
                    throw new UnsupportedStreamFormatException(format);
            }
            size += component_type.Length;
            size += component_subtype.Length;
            size += component_manufacturer.Length;
            component_flags = 0;
            size += 4;
            component_flags_mask = 0;
            size += 4;
            size += component_name.Length + 1;
        }
        #endregion //Construction

        #region Methods
        protected override void Parse(byte[] buffer, string streamName)
        {
            int bufferPosition = 0;
            Parse(buffer, ref bufferPosition);

            // Reads into the preallocated four-byte arrays in file order: type, subtype,
            // manufacturer.
            ReadBlock(buffer, ref bufferPosition, component_type);
            ReadBlock(buffer, ref bufferPosition, component_subtype);
            ReadBlock(buffer, ref bufferPosition, component_manufacturer);
            component_flags = (int)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 4);
            component_flags_mask = (int)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 4);

            // The name is everything left except the final byte, which is taken as the terminator;
            // with one byte or none remaining, component_name keeps its prior value.
            if(bufferPosition < buffer.Length - 1)
                component_name = System.Text.Encoding.Default.GetString(buffer, bufferPosition, buffer.Length - bufferPosition - 1);            
        }

        public override byte[] ToByteArray()
        {
            byte[] headerBuffer = base.ToByteArrayWithFlags();
            byte[] buffer = new byte[size - headerBuffer.Length];
            int bufferPosition = 0;

            System.Buffer.BlockCopy(component_type, 0, buffer, bufferPosition, component_type.Length);
            bufferPosition += component_type.Length;
            System.Buffer.BlockCopy(component_subtype, 0, buffer, bufferPosition, component_subtype.Length);
            bufferPosition += component_subtype.Length;
            System.Buffer.BlockCopy(component_manufacturer, 0, buffer, bufferPosition, component_manufacturer.Length);
            bufferPosition += component_manufacturer.Length;
            VideoSource.ToolsClass.WriteBytes(component_flags, buffer, ref bufferPosition, 4);
            VideoSource.ToolsClass.WriteBytes(component_flags_mask, buffer, ref bufferPosition, 4);
            // The buffer was sized from component_name.Length + 1 at construction, so the copied
            // name is followed by one spare byte.
            byte[] name = System.Text.Encoding.Default.GetBytes(component_name);
            System.Buffer.BlockCopy(name, 0, buffer, bufferPosition, name.Length);
            bufferPosition += name.Length;
            // Fills that spare byte with the zero terminator.
            buffer[bufferPosition] = 0;

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(headerBuffer, 0, headerBuffer.Length);
                stream.Write(buffer, 0, buffer.Length);

                return stream.ToArray();
            }
        }
        #endregion //Methods

        #region Member data

        private int component_flags;
        private int component_flags_mask;
        private string component_name;

        /// <summary>
        /// Fixed at four bytes; type and manufacturer stay zero unless Parse fills them.
        /// </summary>
        private byte[] component_type = new byte[4];
        private byte[] component_subtype = new byte[4];
        private byte[] component_manufacturer = new byte[4];

        #endregion //Member data
    }
}
