/*
 * Groups a track header and a media atom and keeps them in step. Setters for times, duration and
 * resolution write to both children, while getters read from one and return 0, null or MinValue
 * when it is absent. Members that change the media atom's size subtract its old size from this
 * atom's size and add the new one, so the enclosing movie atom reads a current size. ToByteArray
 * writes the header, the track header, then the media atom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldatro.CameraStream;
using VideoSource;
using DirectShowLib;
using System.IO;

namespace Peldatro.RecordFileStream
{
    public class MP4TrakAtom : MP4Atom
    {
        private MP4MdiaAtom mdiaAtom;
        private MP4TkhdAtom tkhdAtom;
        /// <summary>
        /// Kept when parsed, but ToByteArray does not write it.
        /// </summary>
        private MP4TrefAtom trefAtom;

        #region Properties
        public DateTime CreationTime
        {
            get
            {
                if (tkhdAtom == null)
                    return DateTime.MinValue;
                return tkhdAtom.CreationTime;
            }
            set
            {
                if (tkhdAtom != null)
                    tkhdAtom.CreationTime = value;
                if (mdiaAtom != null)
                    mdiaAtom.CreationTime = value;
            }
        }

        public DateTime ModificationTime
        {
            get
            {
               if (tkhdAtom == null)
                    return DateTime.MinValue;
                return tkhdAtom.ModificationTime;
            }
            set
            {
                if (tkhdAtom != null)
                    tkhdAtom.ModificationTime = value;
                if (mdiaAtom != null)
                    mdiaAtom.ModificationTime = value;
            }
        }

        public Int32 TimeScale
        {
            get
            {
                if (mdiaAtom == null)
                    return 0;
                return mdiaAtom.TimeScale;
            }
            set
            {
                if (mdiaAtom != null)
                    mdiaAtom.TimeScale = value;
            }
        }

        /// <summary>
        /// False until a media child is attached, which decides how MP4MoovAtom.AddChild sorts this
        /// track.
        /// </summary>
        public Boolean IsVideo
        {
            get
            {
                if (mdiaAtom == null)
                    return false;
                return mdiaAtom.IsVideo;
            }
        }

        public Boolean IsAudio
        {
            get
            {
                if (mdiaAtom == null)
                    return false;
                return mdiaAtom.IsAudio;
            }
        }

        public StreamFormat Format
        {
            get
            {
                if (mdiaAtom == null)
                    return 0;
                return mdiaAtom.Format;
            }
            set
            {
                if (mdiaAtom != null)
                    mdiaAtom.Format = value;
            }
        }

        /// <summary>
        /// The getter returns null for non-video tracks. Setting null on a video track zeroes the
        /// header's width and height and passes null on to the media atom; on a non-video track the
        /// setter does nothing. IsVideo being true already guarantees mdiaAtom is set.
        /// </summary>
        public VideoResolution Resolution
        {
            get
            {
                if (!IsVideo || tkhdAtom == null)
                    return null;
                return new VideoResolution(tkhdAtom.Width, tkhdAtom.Height);
            }
            set
            {
                if (IsVideo && tkhdAtom != null)
                {
                    tkhdAtom.Width = value != null ? value.Width : 0;
                    tkhdAtom.Height = value != null ? value.Height : 0;
                }
                if (IsVideo)
                    mdiaAtom.Resolution = value;
            }
        }

        /// <summary>
        /// Writes the same raw value into both children; the getter reads the media atom only.
        /// </summary>
        public Int32 Duration
        {
            get
            {
                if (mdiaAtom == null)
                    return 0;
                return mdiaAtom.Duration;
            }
            set
            {
                if (mdiaAtom != null)
                    mdiaAtom.Duration = value;
                if (tkhdAtom != null)
                    tkhdAtom.Duration = value;
            }
        }

        public UInt32 Bitrate
        {
            get
            {
                if (mdiaAtom == null)
                    return 0;
                return mdiaAtom.Bitrate;
            }
            set
            {
                if (mdiaAtom != null)
                    mdiaAtom.Bitrate = value;
            }
        }

        /// <summary>
        /// Duration minus the last frame's length converted with / TimeScale * 1000. With Duration
        /// 10000, TimeScale 90000 and a last frame of 3000 units, 3000/90000*1000 = 33.3 truncates
        /// to 33, giving 9967. Returns 0 when the duration, time scale or last frame length is not
        /// positive.
        /// </summary>
        public Int64 LastFrameTimeOffset
        {
            get
            {
                Int32 lastFrameLength = 0;
                if (Duration > 0 && TimeScale > 0 && mdiaAtom != null)
                    lastFrameLength = mdiaAtom.LastFrameDuration;
                if (lastFrameLength > 0)
                    return Duration - (Int32)((Double)lastFrameLength / (Double)TimeScale * 1000);
                return 0;
            }
        }

        /// <summary>
        /// IsAudio being true ensures mdiaAtom is set, so no separate null check is needed.
        /// </summary>
        public WaveFormatEx WaveFormat
        {
            get
            {
                if (!IsAudio)
                    return null;
                return mdiaAtom.WaveFormat;
            }
        }

        public byte[] DecoderSpecificInfo
        {
            get
            {
                if (mdiaAtom == null)
                    return null;
                return mdiaAtom.DecoderSpecificInfo;
            }
            // New extra data can change the media atom's size. Its old size is therefore removed
            // from this atom's size before the change and the new size added after. Without a
            // media atom this is a no-op.
            set
            {
                if (mdiaAtom != null)
                {
                    this.size -= mdiaAtom.Size;
                    mdiaAtom.DecoderSpecificInfo = value;
                    this.size += mdiaAtom.Size;
                }
            }
        }

        public int NalSizeFieldLength
        {
            get 
            {
                if (!IsVideo)
                    return 0;
                return mdiaAtom.NalSizeFieldLength;
            }
        }

        public Single AverageFrameRate
        {
            get
            {
                if (mdiaAtom == null)
                    return 0;
                return mdiaAtom.AverageFrameRate;
            }
        }
        #endregion
        #region CTors
        public MP4TrakAtom(String id, Int64 size, Int64 position)
            : base(id, size, position)
        {
        }

        public MP4TrakAtom(Int32 trackId, StreamFormat format)
            : this(trackId, format, null)
        {
        }

        /// <summary>
        /// Creates the track header with trackId and a media atom for the format, adding each
        /// child's size to this atom's size; the two-argument form passes a null waveFormatEx.
        /// </summary>
        public MP4TrakAtom(Int32 trackId, StreamFormat format, WaveFormatEx waveFormatEx)
            : base("trak")
        {
            tkhdAtom = new MP4TkhdAtom(trackId);
            AddChild(tkhdAtom);
            size += tkhdAtom.Size;
            mdiaAtom = new MP4MdiaAtom(format, waveFormatEx);
            AddChild(mdiaAtom);
            size += mdiaAtom.Size;
        }
        #endregion
        #region Methods
        public override void AddChild(MP4Atom child)
        {
            base.AddChild(child);
            if (child is MP4MdiaAtom)
                mdiaAtom = (MP4MdiaAtom)child;
            else if (child is MP4TkhdAtom)
                tkhdAtom = (MP4TkhdAtom)child;
            else if (child is MP4TrefAtom)
                trefAtom = (MP4TrefAtom)child;
        }

        /// <summary>
        /// Returns null when there is no media atom or the time scale is 0 or negative.
        /// </summary>
        public List<KeyFrameTableRow> KeyFrameTableLoad()
        {
            Int32 timeScale = TimeScale;
            if (mdiaAtom == null || timeScale <= 0)
                return null;
            return mdiaAtom.KeyFrameTableLoad(TimeScale);
        }

        public List<FrameTableRow> FrameTableLoad()
        {
            if (mdiaAtom == null || !(IsVideo || IsAudio))
                return null;
            return mdiaAtom.FrameTableLoad(TimeScale, IsVideo ? FrameType.I : FrameType.Pcm);
        }

        public void FrameTableSet(List<FrameTableRow> frameTableRow, Int32 offset)
        {
            if (mdiaAtom != null)
            {
                this.size -= mdiaAtom.Size;
                mdiaAtom.FrameTableSet(frameTableRow, IsVideo ? FrameType.I : FrameType.Pcm, offset);
                this.size += mdiaAtom.Size;
            }
        }
        #endregion
        #region Override methods
        /// <summary>
        /// Each part is skipped when its child is missing or serialises to null.
        /// </summary>
        public override Byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Byte[] data = base.ToByteArray();
                if (data != null)
                    ms.Write(data, 0, data.Length);
                if (tkhdAtom != null)
                {
                    data = tkhdAtom.ToByteArray();
                    if (data != null)
                        ms.Write(data, 0, data.Length);
                }
                if (mdiaAtom != null)
                {
                    data = mdiaAtom.ToByteArray();
                    if (data != null)
                        ms.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }
        #endregion
    }
}
