using System;
using System.Collections.Generic;
using log4net;
using Peldatro.CameraStream;
using VideoSource;
using System.Runtime.InteropServices;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Frame read from an MP4 archive; H264 video is converted into AnnexB or AVC layout for
    /// decoders.
    /// </summary>
    public class MP4Frame : RawFrame
    {
        //----------------------------------------------------------------------
        /// <summary>
        /// Метаданные потока
        /// </summary>
        MP4MoovAtom streamMetaData = null;

        //__________________________________________________________________________________________________
        //: fields to appoint raw data

        /// <summary>
        /// Поток в AnnexB-формате
        /// </summary>
        bool isAnnexB = false;

        /// <summary>
        /// Буфер для переходных данных, используемый для преобразования данных
        /// </summary>
        byte[] transitionalBuffer = null;

        //----------------------------------------------------------------------
        #region LOGGER FACILITIES
        //----------------------------------------------------------------------

        private static readonly ILog log = LogManager.GetLogger(typeof(MP4Frame));

        //----------------------------------------------------------------------
        #endregion


        #region PROPERTIES
        //----------------------------------------------------------------------
        /// <summary>
        /// Метаданные потока
        /// </summary>
        public MP4MoovAtom StreamMetaData
        {
            get {
                return streamMetaData;
            }
            set {
                streamMetaData = value;
            }
        }
        //----------------------------------------------------------------------
        #endregion

        //----------------------------------------------------------------------
        /// <summary>
        /// Преобразовать кадр потока в формат AnnexB
        /// </summary>
        /// <param name="buffer">буфер кадра без заголовка потока</param>
        /// <param name="frameStream">источник данных</param>
        /// <param name="streamPosition">позиция кадра в потоке</param>
        /// <param name="frameType">тип кадра</param>
        /// <param name="frameTime">время кадра</param>
        public void ConvertToAnnexB(byte[] buffer, FrameStream frameStream, long streamPosition, FrameType frameType, DateTime frameTime)
        {
            if(frameStream != null && frameStream is FrameStreamMP4)
            {
                streamMetaData = ((FrameStreamMP4)frameStream).StreamMetaData;
                videoCodecExtraData = streamMetaData.VideoDecoderSpecificInfo;
                audioCodecExtraData = streamMetaData.AudioDecoderSpecificInfo;
            }
            
            // Audio frames and non-H264 video are copied unchanged. frameStream is dereferenced
            // here, so it must not be null.
            if (frameType == FrameType.ServiceStreaming0x92
                || frameStream.VideoFormat != StreamFormat.H264)
                Fill(buffer, frameStream, streamPosition, frameType, frameTime);
            else
            {
                FillFrameStreamParams(frameStream);
                this.streamPosition = streamPosition;
                Type = frameType;
                this.frameTime = frameTime;

                length = 0;
                // Reads NAL units using the length-field size from the stream metadata and adds
                // the decoder configuration data.
                ConvertToAnnexB(buffer, 0, streamMetaData.NalSizeFieldLength, streamMetaData.VideoDecoderSpecificInfo);
            }

            // The generic video type is refined from the converted content.
            if (Type == FrameType.Video_frame)
                Type = GetVideoFrameType(frameStream.VideoFormat, content);
        }

        /// <summary>
        /// Преобразовать кадр потока в поток *.avi
        /// </summary>
        /// <param name="contentPtr">кадр без заголовка потока</param>
        /// <param name="contentLength">размер кадра</param>
        /// <param name="frameStream">источник данных</param>
        /// <param name="streamPosition">позиция кадра в потоке</param>
        /// <param name="frameType">тип кадра</param>
        /// <param name="frameTime">время кадра</param>
        public void ConvertToMP4Stream(IntPtr contentPtr, int contentLength, FrameStream frameStream, long streamPosition, FrameType frameType, DateTime frameTime, int full_length)
        {
            if (contentLength > 0)
            {
                // The scratch buffer only grows, so it is reused across frames of this frame
                // object.
                if (transitionalBuffer == null || transitionalBuffer.Length < contentLength)
                    transitionalBuffer = new byte[contentLength];

                Marshal.Copy(contentPtr, transitionalBuffer, 0, contentLength);
            }

            // When contentLength is 0 the buffer may be empty or hold old data; only
            // contentLength bytes are used.
            ConvertToMP4Stream(transitionalBuffer ?? new byte[0], contentLength, frameStream, streamPosition, frameType, frameTime, full_length);
        }

        /// <summary>
        /// Преобразовать кадр потока в поток *.avi
        /// </summary>
        /// <param name="content">кадр без заголовка потока</param>
        /// <param name="contentLength">размер кадра</param>
        /// <param name="frameStream">источник данных</param>
        /// <param name="streamPosition">позиция кадра в потоке</param>
        /// <param name="frameType">тип кадра</param>
        /// <param name="frameTime">время кадра</param>
        /// <param name="full_length">полный размер кадра</param>
        public void ConvertToMP4Stream(byte[] content, int contentLength, FrameStream frameStream, long streamPosition, FrameType frameType, DateTime frameTime, int full_length)
        {
            if (frameStream != null && frameStream is FrameStreamMP4)
                streamMetaData = ((FrameStreamMP4)frameStream).StreamMetaData;

            if (frameType == FrameType.ServiceStreaming0x92
                || streamMetaData.VideoFormat != StreamFormat.H264)
                Fill(content, contentLength, frameStream, streamPosition, frameType, frameTime);
            else
            {
                FillFrameStreamParams(frameStream);
                this.streamPosition = streamPosition;
                Type = frameType;
                this.frameTime = frameTime;

                length = ConvertToAVCStream(content, contentLength, streamMetaData.NalSizeFieldLength, 0, full_length);
            }
        }

        /// <summary>
        /// Заполнить кадр
        /// </summary>
        /// <param name="content">кадр</param>
        /// <param name="contentLength">размер кадра</param>
        /// <param name="frameStream">источник данных</param>
        /// <param name="streamPosition">позиция кадра в потоке</param>
        /// <param name="frameType">тип кадра</param>
        /// <param name="frameTime">время кадра</param>
        public void Fill(byte[] content, int contentLength, FrameStream frameStream, long streamPosition, FrameType frameType, DateTime frameTime)
        {
            // Type and time are set before the disposed check, so they change even on a disposed
            // frame.
            type = frameType;
            this.frameTime = frameTime;

            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;

                FillFrameStreamParams(frameStream);
                this.streamPosition = streamPosition;
                length = contentLength;
                
                // The content buffer only grows; length, not the buffer size, marks the valid
                // data.
                if(this.content == null || this.content.Length < length)
                    this.content = new byte[length];

                Buffer.BlockCopy(content, 0, this.content, 0, length);
            }
        }

        /// <summary>
        /// Заполнить кадр
        /// </summary>
        /// <param name="frameStream">источник данных</param>
        protected override void FillFrameStreamParams(FrameStream frameStream)
        {
            if (frameStream != null)
            {
                base.FillFrameStreamParams(frameStream);
                // The cast assumes any non-null stream passed here is a FrameStreamMP4, and throws
                // for any other kind.
                streamMetaData = ((FrameStreamMP4)frameStream).StreamMetaData;
                videoCodecExtraData = streamMetaData.VideoDecoderSpecificInfo;
                audioCodecExtraData = streamMetaData.AudioDecoderSpecificInfo;
                audioBitrate = streamMetaData.AudioBitrate;
            }
        }

        /// <summary>
        /// Создать копию кадра
        /// </summary>
        /// <returns>копия кадра</returns>
        public override object Clone()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return null;

                MP4Frame clone = new MP4Frame();
                CopyTo(clone);

                return clone;
            }
        }

        /// <summary>
        /// Копировать в кадр
        /// </summary>
        /// <param name="destFrame">целевой кадр</param>
        public override void CopyTo(RawFrame destFrame)
        {
            base.CopyTo(destFrame);

            if (destFrame is MP4Frame)
            {
                ((MP4Frame)destFrame).streamMetaData = streamMetaData;
                ((MP4Frame)destFrame).isAnnexB = isAnnexB;
            }
        }

        /// <summary>
        /// Удалить кадр
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            streamMetaData = null;
            transitionalBuffer = null;
        }
    }
}
