/*
 * Holds the input and output audio settings of a conversion, built from two stream descriptions,
 * and gives them value semantics. The constructor maps each side's audio format to a codec ID,
 * rejects formats with no mapping, and copies channels, sample rate and bitrate into public
 * fields. Equality, hashing and cloning all work over those eight codec and format fields.
 */
using System;
using System.Runtime.Serialization;

namespace Peldatro.FFmpegWrapper
{
    /// <summary>
    /// Only members marked DataMember are serialized, so PipeName is left out of the serialized
    /// form.
    /// </summary>
    [DataContract]
    public class PrepareAudioPipeParameters : IEquatable<PrepareAudioPipeParameters>, ICloneable
    {
        #region Properties

        /// <summary>
        /// Not part of equality or the hash code, so two instances with different names still
        /// compare equal; the constructor sets it to an empty string.
        /// </summary>
        public string PipeName { get; set; }

        [DataMember]
        public CameraStream.StreamInfo inStreamInfo;
        [DataMember]
        public CameraStream.StreamInfo outStreamInfo;
        [DataMember]
        public FFmpeg52.CodecID inCodecId;
        [DataMember]
        public FFmpeg52.CodecID outCodecId;
        [DataMember]
        public uint inBitrate;
        [DataMember]
        public uint outBitrate;
        [DataMember]
        public int inChannels;
        [DataMember]
        public int outChannels;
        [DataMember]
        public int inSamplesPerSec;
        [DataMember]
        public int outSamplesPerSec;

        #endregion


        #region Constructors

        /// <summary>
        /// Passing one description for both sides gives identical input and output settings.
        /// </summary>
        public PrepareAudioPipeParameters(CameraStream.StreamInfo streamInfo)
            : this(streamInfo, streamInfo)
        {
        }

        /// <summary>
        /// Each AudioFormat is mapped to a codec ID, and NONE means no mapping exists. That
        /// UnknownAudioFormatException, like any other failure here, is caught below and rethrown
        /// wrapped in ObjectConstructorException, so callers only ever see the wrapper type.
        /// </summary>
        public PrepareAudioPipeParameters(CameraStream.StreamInfo inStreamInfo, CameraStream.StreamInfo outStreamInfo)
        {
            try
            {
                this.inStreamInfo = inStreamInfo;
                this.outStreamInfo = outStreamInfo;

                this.inCodecId = inStreamInfo.AudioFormat.ToFFmpeg52CodecID();
                if (this.inCodecId == FFmpeg52.CodecID.NONE)
                {
                    throw new VideoSource.UnknownAudioFormatException(inStreamInfo.AudioFormat.ToString());
                }

                this.outCodecId = outStreamInfo.AudioFormat.ToFFmpeg52CodecID();
                if (this.outCodecId == FFmpeg52.CodecID.NONE)
                {
                    throw new VideoSource.UnknownAudioFormatException(outStreamInfo.AudioFormat.ToString());
                }

                this.inChannels = inStreamInfo.AudioChannels;
                this.inSamplesPerSec = inStreamInfo.AudioSamplesPerSec;
                this.inBitrate = inStreamInfo.AudioBitrate;

                this.outChannels = outStreamInfo.AudioChannels;
                this.outSamplesPerSec = outStreamInfo.AudioSamplesPerSec;
                this.outBitrate = outStreamInfo.AudioBitrate;

                this.PipeName = "";
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                throw new VideoSource.ObjectConstructorException("PrepareAudioPipeParameters", exception);
            }
        }
        #endregion


        #region Operators

        /// <summary>
        /// If either side is null, object.Equals decides: two nulls are equal and one null is not.
        /// Otherwise only the eight codec, bitrate, channel and sample-rate fields are compared;
        /// the stream info objects and PipeName are ignored.
        /// </summary>
        public static bool operator ==(PrepareAudioPipeParameters left, PrepareAudioPipeParameters right)
        {
            if (object.Equals(left, null) || object.Equals(right, null))
            {
                return object.Equals(left, right);
            }

            return left.inCodecId == right.inCodecId
                && left.outCodecId == right.outCodecId
                && left.inBitrate == right.inBitrate
                && left.outBitrate == right.outBitrate
                && left.inChannels == right.inChannels
                && left.outChannels == right.outChannels
                && left.inSamplesPerSec == right.inSamplesPerSec
                && left.outSamplesPerSec == right.outSamplesPerSec;
        }

        /// <summary>
        /// Kept as the exact negation of == for both the null and the non-null cases.
        /// </summary>
        public static bool operator !=(PrepareAudioPipeParameters left, PrepareAudioPipeParameters right)
        {
            if (object.Equals(left, null) || object.Equals(right, null))
            {
                return !object.Equals(left, right);
            }

            return !(left == right);
        }
        #endregion


        #region Methods

        #region System

        /// <summary>
        /// XORs the hash codes of the same eight fields that == compares, so equal instances always
        /// get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.inCodecId.GetHashCode()
                ^ this.outCodecId.GetHashCode()
                ^ this.inBitrate.GetHashCode()
                ^ this.outBitrate.GetHashCode()
                ^ this.inChannels.GetHashCode()
                ^ this.outChannels.GetHashCode()
                ^ this.inSamplesPerSec.GetHashCode()
                ^ this.outSamplesPerSec.GetHashCode();
        }

        /// <summary>
        /// An object of another type falls back to reference equality, and null gives false,
        /// because the is test fails on null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PrepareAudioPipeParameters)
            {
                return this == (PrepareAudioPipeParameters)obj;
            }

            return base.Equals(obj);
        }

        #endregion


        #region IEquatable<PrepareAudioPipeParameters> Members

        public bool Equals(PrepareAudioPipeParameters other)
        {
            return this == other;
        }

        #endregion


        #region ICloneable Members

        /// <summary>
        /// Both stream infos are cloned and the constructor runs again, which checks the formats
        /// again. The derived fields are then copied over from this instance, so any edits made to
        /// the public fields after construction carry over to the clone.
        /// </summary>
        public object Clone()
        {
            PrepareAudioPipeParameters clone = new PrepareAudioPipeParameters((CameraStream.StreamInfo)inStreamInfo.Clone(), (CameraStream.StreamInfo)outStreamInfo.Clone());
            clone.inCodecId = inCodecId;
            clone.outCodecId = outCodecId;
            clone.inBitrate = inBitrate;
            clone.outBitrate = outBitrate;
            clone.inChannels = inChannels;
            clone.outChannels = outChannels;
            clone.inSamplesPerSec = inSamplesPerSec;
            clone.outSamplesPerSec = outSamplesPerSec;
            clone.PipeName = PipeName;

            return clone;
        }
        #endregion

        #endregion
    }
}
