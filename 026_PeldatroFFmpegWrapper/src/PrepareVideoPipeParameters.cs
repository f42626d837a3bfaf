using System;
using Peldatro.CameraStream;
using System.Runtime.Serialization;
using VideoSource;
using static Peldatro.FFmpegWrapper.FFmpeg52;

namespace Peldatro.FFmpegWrapper
{
    /// <summary>
    /// Parameter set for one video re-encoding pipe. Equality and hashing cover codecs,
    /// resolutions, frame rates and the global header flag only; stream info, GOP size and pipe
    /// name are ignored, so two pipes differing only in those compare equal.
    /// </summary>
    [DataContract]
    public class PrepareVideoPipeParameters : IEquatable<PrepareVideoPipeParameters>, ICloneable
    {
        /* Параметры входного потока */
        /// <summary>
        /// Информация о содержимом входного видеопотока
        /// </summary>
        [DataMember]
        public StreamInfo inStreamInfo;

        /* Параметры выходного потока */
        /// <summary>
        /// Информация о содержимом выходного видеопотока
        /// </summary>
        [DataMember]
        public StreamInfo outStreamInfo;

        /* Параметры кодеков */
        /// <summary>
        /// Идентификатор входного видеокодека
        /// </summary>
        [DataMember]
        public CodecID inCodecId;
        /// <summary>
        /// Идентификатор выходного видеокодека
        /// </summary>
        [DataMember]
        public CodecID outCodecId;

        /* Параметры размера кадра */
        /// <summary>
        /// Разрешение входного видео
        /// </summary>
        [DataMember]
        public VideoResolution inResolution;
        /// <summary>
        /// Разрешение на выходе
        /// </summary>
        [DataMember]
        public VideoResolution outResolution;

        /* Параметры fps */
        /// <summary>
        /// значение частоты кадров входного видео
        /// </summary>
        [DataMember]
        public int inFramerate;
        /// <summary>
        /// значение частоты кадров выходного видео
        /// </summary>
        [DataMember]
        public int outFramerate;

        /* Прочие параметры */
        /// <summary>
        /// Количество кадров на группу
        /// </summary>
        [DataMember]
        public int gopGroupSize = 0;

        /// <summary>
        /// Использовать ли AV_CODEC_FLAG_GLOBAL_HEADER для параметров кодека
        /// </summary>
        [DataMember]
        public bool isCodecGlobalHeaderUsed = false;

        public String PipeName { get; set; }

        /// <summary>
        /// Формирвоание параметров вывыода на основе входящего формата
        /// </summary>
        /// <param name="streamInfo">Вся информация обо входящем формате</param>
        public PrepareVideoPipeParameters(StreamInfo streamInfo)
            : this(streamInfo, streamInfo)
        {
        }

        /// <summary>
        /// Формирвоание параметров вывыода на основе входящего и выходного форматов
        /// </summary>
        /// <param name="inStreamInfo">Вся информация об входящем формате</param>
        /// <param name="outSreamInfo">Вся информация о выходящего формате</param>
        public PrepareVideoPipeParameters(StreamInfo inStreamInfo, StreamInfo outSreamInfo)
        {
            // Both stream infos are stored by reference, not copied; only the resolutions below
            // are cloned.
            this.inStreamInfo = inStreamInfo;
            this.outStreamInfo = outSreamInfo;

            // A format that maps to CODEC_ID_NONE has no FFmpeg codec, so construction fails here
            // rather than later inside FFmpeg.
            this.inCodecId = this.inStreamInfo.VideoFormat .ToFFmpeg52CodecID() ;
            if (this.inCodecId == CodecID.CODEC_ID_NONE)
            {
                throw new UnknownVideoFormatException(this.inStreamInfo.VideoFormat.ToString());
            }

            // Checked separately from the input so the exception names the exact format that could
            // not be mapped.
            this.outCodecId = this.outStreamInfo.VideoFormat.ToFFmpeg52CodecID() ;
            if (this.outCodecId == CodecID.CODEC_ID_NONE)
            {
                throw new UnknownVideoFormatException(this.outStreamInfo.VideoFormat.ToString());
            }

            // входное разрешение
            this.inResolution = (VideoResolution)this.inStreamInfo.Resolution.Clone();

            // выходное разрешение
            this.outResolution = (VideoResolution)this.outStreamInfo.Resolution.Clone();

            // частота кадров на входе
            this.inFramerate = (int)this.inStreamInfo.Fps;

            // частота кадров на выходе
            this.outFramerate = (int)this.outStreamInfo.Fps;

            // Starts empty, never null; Clone copies it across.
            this.PipeName = "";
        }

        #region == IEquatable<PrepareVideoPipeParameters> and == ==
        /// <summary>
        /// Null-safe: two nulls are equal, one null is unequal. The fields compared here must stay
        /// in step with GetHashCode.
        /// </summary>
        public static bool operator ==(
            PrepareVideoPipeParameters left,
            PrepareVideoPipeParameters right)
        {
            // Object.Equals is used instead of == so this check does not recurse into this
            // operator.
            if (Object.Equals(left, null) || Object.Equals(right, null))
                return Object.Equals(left, right);

            // Resolutions are compared with their own == operator.
            return left.inCodecId == right.inCodecId
                && left.outCodecId == right.outCodecId
                && left.inResolution == right.inResolution
                && left.outResolution == right.outResolution
                && left.inFramerate == right.inFramerate
                && left.outFramerate == right.outFramerate
                && left.isCodecGlobalHeaderUsed == right.isCodecGlobalHeaderUsed;
        }

        public static bool operator !=(
           PrepareVideoPipeParameters left,
           PrepareVideoPipeParameters right)
        {
            if (Object.Equals(left, null) || Object.Equals(right, null))
                return !Object.Equals(left, right);

            // Both sides are non-null here, so this is just the negation of the field comparison.
            return (left == right).Not();
        }

        /// <summary>
        /// XOR over the same fields compared by ==, so equal objects always hash equally. Null
        /// resolutions contribute 0.
        /// </summary>
        public override int GetHashCode()
        {
            return inCodecId.GetHashCode()
                ^ outCodecId.GetHashCode()
                ^ (inResolution != null ? inResolution.GetHashCode() : 0)
                ^ (outResolution != null ? outResolution.GetHashCode() : 0)
                ^ inFramerate.GetHashCode()
                ^ outFramerate.GetHashCode()
                ^ isCodecGlobalHeaderUsed.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // A null obj falls through to base.Equals, which returns false.
            if (obj is PrepareVideoPipeParameters)
                return this == (PrepareVideoPipeParameters)obj;

            return base.Equals(obj);
        }

        #region IEquatable<PrepareVideoPipeParameters> Members

        public bool Equals(PrepareVideoPipeParameters other)
        {
            return this == other;
        }
        #endregion
        #endregion

        #region == ICloneable Members ==
        /// <summary>
        /// Deep copy: rebuilds through the constructor from cloned stream infos, then copies codec
        /// ids, resolutions, frame rates and the fields the constructor does not set by hand
        /// below.
        /// </summary>
        public object Clone()
        {
            PrepareVideoPipeParameters result = new PrepareVideoPipeParameters(
                (StreamInfo)this.inStreamInfo.Clone(), (StreamInfo)this.outStreamInfo.Clone());

            // Values changed after construction, such as frame rates or resolutions set directly,
            // are carried over as well.
            result.inCodecId = this.inCodecId;
            result.outCodecId = this.outCodecId;
            result.inResolution = this.inResolution != null ? (VideoResolution)this.inResolution.Clone() : null;
            result.outResolution = this.outResolution != null ? (VideoResolution)this.outResolution.Clone() : null;
            result.inFramerate = this.inFramerate;
            result.outFramerate = this.outFramerate;
            result.gopGroupSize = this.gopGroupSize;
            result.isCodecGlobalHeaderUsed = this.isCodecGlobalHeaderUsed;
            result.PipeName = this.PipeName;

            return result;
        }
        #endregion == ICloneable Members ==
    }
}
