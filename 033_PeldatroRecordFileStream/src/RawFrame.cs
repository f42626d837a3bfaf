/*
 * A frame whose payload lives either in a managed array (content) or in a reusable unmanaged
 * buffer (contentPtr), with isByteArrValid telling which one is current. The Fill overloads load
 * either store and copy stream metadata from a FrameStream, while CopyTo and Clone duplicate a
 * frame into unmanaged memory. The unmanaged buffer only grows: it is replaced only when a longer
 * payload arrives. Two protected helpers rewrite H.264 payloads between start-code form and
 * length-prefixed AVCC form into content. A boxed bool serves as both the disposed flag and the
 * lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VideoSource;
using DirectShowLib;
using System.Runtime.InteropServices;
using Peldatro.FFmpegWrapper;
using static Peldatro.FFmpegWrapper.FFmpeg52;
using Peldatro.CameraStream;
using Peldatro.AudioVideoFormats;

namespace Peldatro.RecordFileStream
{
    public class RawFrame : BaseFrame
    {
        /// <summary>
        /// Boxed so that it can be locked on; reads cast it back to bool.
        /// </summary>
        protected object isDisposed = false;
        
        /// <summary>
        /// Отметка о том, был ли кадр потерян, данные кадра или отсечка последнего кадра файла
        /// </summary>
        public bool isExtraordinary;

        /// <summary>
        /// Полное имя локального файла
        /// </summary>
        protected string fileFullName = "";
        
        public short StreamId { get; set; }
        protected VideoSource.VideoResolution resolution;
        protected DirectShowLib.WaveFormatEx waveFormat;

        /// <summary>
        /// Capacity in bytes of the buffer allocated at contentPtr, also used by ConvertToAnnexB to
        /// size content; 0 until the first allocation.
        /// </summary>
        protected int frame_length_max = 0;

        protected VideoSource.StreamFormat audioFormat = StreamFormat.UNKNOWN;

        protected int videoEncodeType = -1;
        protected int audioEncodeType = -1;
        protected long streamPosition = -1;
        protected string ip = "";
        protected int channel = -1;
        protected string deviceName = "";
        protected System.Drawing.Imaging.PixelFormat netPixelFormat;
        protected PixelFormat ffmpegPixelFormat = PixelFormat.NONE;
        protected byte[] videoCodecExtraData;
        protected byte[] audioCodecExtraData;

        protected uint audioBitrate;

        protected object[] titleData = null;

        public override bool IsVideo
        {
            get { return Type == FrameType.VIDEO || Type == FrameType.VIDEO_H264 || Type == FrameType.VIDEO_H265 || Type == FrameType.VIDEO_H264_KEY; }
        }

        public override bool IsAudio
        {
            get { return Type == FrameType.AUDIO || Type == FrameType.AUDIO_AAC; }
        }

        public string FileFullName
        {
            get { return fileFullName; }
            set { fileFullName = value; }
        }

        public virtual VideoSource.VideoResolution Resolution
        {
            get { return resolution; }
        }

        public virtual DirectShowLib.WaveFormatEx WaveFormat
        {
            get { return waveFormat; }
            set { waveFormat = value; }
        }

        public virtual IntPtr Frame_Ptr
        {
            get
            {
                // A disposed frame reports a zero pointer here and a zero length in Frame_Length.
                lock (isDisposed)
                    if ((bool)isDisposed) return IntPtr.Zero;
                    else return contentPtr;
            }
        }

        public virtual int Frame_Length
        {
            get
            {
                lock (isDisposed)
                    if ((bool)isDisposed) return 0;
                    else return length;
            }
        }

        public VideoSource.StreamFormat AudioFormat
        {
            get { return audioFormat; }
            set { audioFormat = value; }
        }

        public int VideoEncodeType
        {
            get { return videoEncodeType; }
        }

        public int AudioEncodeType
        {
            get { return audioEncodeType; }
        }

        public long StreamPosition
        {
            get { return streamPosition; }
        }

        public virtual string IP
        {
            get { return ip; }
        }

        public int Channel
        {
            get { return channel; }
        }

        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }

        public PixelFormat FFmpegPixelFormat
        {
            get
            {
                // An explicitly set FFmpeg format wins. Otherwise the .NET pixel format is mapped:
                // the three 32-bit variants all go to BGRA, 24-bit goes to RGB24 and anything else
                // to NONE.
                if (ffmpegPixelFormat != PixelFormat.NONE)
                    return ffmpegPixelFormat;

                switch (netPixelFormat)
                {
                    case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                    case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
                    case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                        return PixelFormat.BGRA;
                    case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                        return PixelFormat.RGB24;
                    default:
                        return PixelFormat.NONE;
                }
            }
        }

        public byte[] VideoCodecExtraData
        {
            get { return videoCodecExtraData; }
            set { videoCodecExtraData = value; }
        }

        public byte[] AudioCodecExtraData
        {
            get { return audioCodecExtraData; }
            set { audioCodecExtraData = value; }
        }

        public uint AudioBitrate
        {
            get { return audioBitrate; }
            set { audioBitrate = value; }
        }

        public object[] TitleData
        {
            get { return titleData; }
            set { titleData = value; }
        }

        public virtual void Fill(byte[] content, FrameStream frameStream, long streamPosition, FrameType frameType, DateTime frameTime, int contentLength = -1, int contentOffset = 0)
        {
            // A contentLength of -1 means the rest of the array after the offset, so a 100-byte
            // array with offset 4 gives 96 bytes. The data always goes into the managed array.
            Fill(content, contentLength == -1 ? content.Length - contentOffset : contentLength, frameStream, streamPosition, false, contentOffset);

            // Set after the inner Fill because that overload leaves type and time untouched.
            this.type = frameType;
            this.frameTime = frameTime;
        }

        public virtual void Fill(byte[] content, FrameStream frameStream, long streamPosition)
        {
            // Copies the whole array into the managed store; type and time are left as they were.
            Fill(content, content.Length, frameStream, streamPosition, false, 0);
        }

        public virtual void Fill(byte[] buffer, int contentLength, FrameStream frameStream, long streamPosition, bool toPtr = false, int contentOffset = 0)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;

                // Must run before the next line because it also copies the frameStream's
                // StreamPosition, which the explicit argument then overrides.
                FillFrameStreamParams(frameStream);

                this.streamPosition = streamPosition;

                length = contentLength;

                if (toPtr)
                {
                    // The unmanaged buffer is replaced only when this payload is larger than its
                    // capacity. After a 1000-byte fill, an 800-byte one reuses it, while a
                    // 1500-byte one frees it and allocates 1500 bytes.
                    if (frame_length_max < length)
                    {
                        frame_length_max = length;
                        if (contentPtr != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(contentPtr);
                            contentPtr = IntPtr.Zero;
                        }
                    }

                    if (contentPtr == IntPtr.Zero)
                        contentPtr = Marshal.AllocHGlobal(frame_length_max);

                    Marshal.Copy(buffer, contentOffset, contentPtr, length);
                    isByteArrValid = false;
                }
                else
                {
                    // The array is reallocated only when too small, so it may be longer than the
                    // payload; length, not content.Length, gives the valid byte count.
                    if (content == null || content.Length < length)
                        content = new byte[length];

                    Buffer.BlockCopy(buffer, contentOffset, content, 0, length);
                    isByteArrValid = true;
                }
            }
        }

        public virtual void Fill(IntPtr content_ptr, int content_length, FrameType type, DateTime time, FrameStream frameStream, int full_length = 0)
        {
            lock (isDisposed)
            {
                if((bool)isDisposed) return;

                this.Type = type;
                this.frameTime = time;
                // Length covers full_length when that is larger, so the buffer is sized for the
                // padded frame while only content_length bytes are copied from content_ptr.
                this.length = Math.Max(content_length, full_length);

                FillFrameStreamParams(frameStream);

                if (frame_length_max < length)
                {
                    frame_length_max = length;
                    if (contentPtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(contentPtr);
                        contentPtr = IntPtr.Zero;
                    }
                }

                if (contentPtr == IntPtr.Zero)
                    contentPtr = Marshal.AllocHGlobal(frame_length_max);

                unsafe { Buffer.MemoryCopy((void*)content_ptr, (void*)contentPtr, content_length, content_length); }

                // The format is the one FillFrameStreamParams just took from frameStream. For
                // H264, the bytes from content_length onward are filled from Video.FillEmptyFrame,
                // which returns the last index written, hence the +1 to get a count; full_length
                // 120 and content_length 100 give a 20-byte scratch buffer. For other formats this
                // area is not written here.
                if (full_length > content_length)
                {
                    StreamFormat videoFormat = this.VideoFormat;
                    if (videoFormat == StreamFormat.H264)
                    {
                        byte[] buffer = new byte[full_length - content_length];
                        int last_index = Video.FillEmptyFrame(this.VideoFormat, buffer, buffer.Length, -1) + 1;
                        if (last_index > 0)
                            Marshal.Copy(buffer, 0,
                                contentPtr + content_length, last_index);
                    }
                }

                // Codec extra data is taken from the frameStream here, in addition to the fields
                // copied by FillFrameStreamParams.
                if (frameStream != null)
                {
                    this.videoCodecExtraData = frameStream.VideoCodecExtraData;
                    this.audioCodecExtraData = frameStream.AudioCodecExtraData;
                }

                isByteArrValid = false;
            }
        }

        /// <summary>
        /// Конвертация массива байтов в формат кадра AVCC
        /// </summary>
        /// <param name="buffer">Входные данные</param>
        /// <param name="bufferLength">Длина данных во входном буфере</param>
        /// <param name="nalSizeFieldLength">Длина поля для хранения размера фрейма</param>
        /// <param name="contentOffset"></param>
        /// <param name="full_length">Полная длина кадра с учетом LastPacket</param>
        /// <param name="bufferOffset">Начальная позиция данных во входном буфере</param>
        /// <returns>Длина данных в выходном буфере</returns>
        protected int ConvertToAVCStream(byte[] buffer, int bufferLength, int nalSizeFieldLength, int contentOffset, int full_length, int bufferOffset = 0)
        {
            // Output starts at contentOffset in content, so the returned count includes that
            // offset.
            int result_index = contentOffset;

            if (bufferLength > 0)
            {
                // Each NAL runs from just after one start code to the next start code, or to
                // the end of the bufferLength bytes from bufferOffset for the last NAL.
                int nal_start = ToolsClass.Find(buffer, h264NextNalStartCode, bufferOffset, bufferLength);
                int pos = 0;
                while (nal_start != -1)
                {
                    pos = nal_start + h264NextNalStartCode.Length;

                    nal_start = ToolsClass.Find(buffer, h264NextNalStartCode, pos, bufferOffset + bufferLength - pos);

                    int nal_length = (nal_start > -1 ? nal_start : bufferOffset + bufferLength) - pos;
                    // Each NAL is written as its length in nalSizeFieldLength bytes followed by
                    // its data, after a single trailing zero byte is dropped; WriteBytes advances
                    // result_index. A 10-byte NAL with a 4-byte field at index 0 fills bytes 0 to
                    // 13 and leaves result_index at 14.
                    if (nal_length > 0)
                    {
                        if (buffer[pos + nal_length - 1] == 0)
                            nal_length--;

                        if (content == null)
                            content = new byte[result_index + nal_length + nalSizeFieldLength];
                        else if (result_index + nal_length + nalSizeFieldLength > content.Length)
                            Array.Resize(ref content, result_index + nal_length + nalSizeFieldLength);

                        ToolsClass.WriteBytes(nal_length, content, ref result_index, nalSizeFieldLength);
                        Buffer.BlockCopy(buffer, pos, content, result_index, nal_length);
                        result_index += nal_length;
                    }
                }
            }

            // Any room left up to full_length becomes one more length-prefixed NAL whose first
            // byte is 0 and whose other bytes are not set here. With full_length 100, result_index
            // 60 and a 4-byte field, this gives a 36-byte NAL: the field at 60 to 63, a zero at
            // 64, result_index 100, and content is grown to 100 bytes if shorter.
            int last_nal_length = full_length - result_index - nalSizeFieldLength;
            if (last_nal_length > 0)
            {
                if (content == null)
                    content = new byte[full_length];
                else if (result_index + 1 + nalSizeFieldLength > content.Length)
                    Array.Resize(ref content, result_index + 1 + nalSizeFieldLength);

                ToolsClass.WriteBytes(last_nal_length, content, ref result_index, nalSizeFieldLength);
                content[result_index] = 0;
                result_index += last_nal_length;
                if (result_index > content.Length)
                    Array.Resize(ref content, result_index);
            }

            return result_index;
        }

        protected void ConvertToAnnexB(byte[] buffer, int bufferOffset, int nalSizeFieldLength, byte[] sps_pps)
        {
            // The whole array from bufferOffset to its end is parsed. The output goes to content
            // and this.length, while the local length inside the loop is one NAL's size.
            int sps_pps_length = sps_pps.Length;
            int buffer_length = buffer.Length - bufferOffset;

            this.length = 0;

            // With a size field length of 0, nothing is parsed and the output stays empty.
            if (nalSizeFieldLength > 0)
            {
                // The capacity estimate is the input size plus the SPS/PPS size; the start codes
                // and a repeated SPS/PPS can add more, which is handled by the resize in the loop.
                if (frame_length_max < buffer_length + sps_pps_length)
                {
                    frame_length_max = buffer_length + sps_pps_length;
                    content = null;
                }

                if (content == null)
                    content = new byte[frame_length_max];

                bool sendSps = true;
                bool needRefreshSpsPps = true;

                int position = bufferOffset;
                while (position < buffer.Length)
                {
                    // ReadBytes reads the NAL size and advances position past the size field. A
                    // zero or negative size ends the parse, and a size that runs past the array
                    // returns at once, keeping only the NALs converted so far.
                    int length = (int)ToolsClass.ReadBytes(buffer, ref position, nalSizeFieldLength);

                    if (length <= 0)
                        break;
                    else if (position + length > buffer.Length)
                        return;

                    // The low five bits of the H.264 NAL header are the NAL unit type.
                    int nal_type = (buffer[position] & 0x1F); // мы читаем первый байт содержательной части кадра

                    // Room for all this NAL can add: the SPS/PPS, a start code of up to 4 bytes and the NAL.
                    if (content.Length < this.length + sps_pps_length + 4 + length)
                        Array.Resize(ref content, this.length + sps_pps_length + 4 + length);

                    // sps_pps is copied verbatim before an IDR slice (type 5): once for the first
                    // IDR, and again only after a non-IDR slice (type 1) has been seen. So NAL
                    // types 5, 5, 1, 5 get it before the first and the last IDR.
                    if (sendSps && nal_type == 5)
                    {
                        if (sps_pps_length > 0)
                        {
                            Buffer.BlockCopy(sps_pps, 0, content, this.length, sps_pps_length);
                            this.length += sps_pps.Length;
                        }
                        sendSps = false;
                    }
                    else if (!sendSps && nal_type == 1)
                        sendSps = true;

                    // Only types 1 to 23 are written; others are skipped. The first NAL written
                    // gets the 4-byte start code 00 00 00 01, and each later one gets the 3-byte
                    // 00 00 01.
                    if (nal_type > 0 && nal_type < 24)
                    {
                        if (needRefreshSpsPps)
                        {
                            content[this.length++] = 0;
                            content[this.length++] = 0;
                            content[this.length++] = 0;
                            content[this.length++] = 1;
                            needRefreshSpsPps = false;
                        }
                        else
                        {
                            content[this.length++] = 0;
                            content[this.length++] = 0;
                            content[this.length++] = 1;
                        }

                        Buffer.BlockCopy(buffer, position, content, this.length, length);
                        this.length += length;
                    }

                    position += length;
                }
            }
        }

        protected virtual void FillFrameStreamParams(FrameStream frameStream)
        {
            // A null frameStream leaves the metadata from the previous fill in place.
            if (frameStream != null)
            {
                fileFullName = frameStream.FileFullName;
                resolution = frameStream.Resolution;
                videoFormat = frameStream.VideoFormat;
                videoEncodeType = frameStream.VideoEncodeType;
                audioFormat = frameStream.AudioFormat;
                audioEncodeType = frameStream.AudioEncodeType;
                waveFormat = frameStream.WaveFormat;
                ip = frameStream.IP;
                channel = frameStream.Channel;
                deviceName = frameStream.DeviceName;
                streamPosition = frameStream.StreamPosition;
            }
        }

        /// <summary>
        /// Data always ends up in destFrame's unmanaged buffer, whether this frame holds it in
        /// unmanaged memory or in its managed array; the resolution is cloned, but titleData,
        /// waveFormat and the codec extra data are shared by reference.
        /// </summary>
        public virtual void CopyTo(RawFrame destFrame)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;

                destFrame.fileFullName = this.fileFullName;
                if (resolution != null)
                    destFrame.resolution = (VideoSource.VideoResolution)resolution.Clone();
                destFrame.videoFormat = this.videoFormat;
                destFrame.audioFormat = this.audioFormat;
                destFrame.waveFormat = this.waveFormat;
                destFrame.streamPosition = this.streamPosition;
                destFrame.ip = this.ip;
                destFrame.Type = this.Type;
                destFrame.frameTime = this.FrameTime;
                destFrame.channel = this.channel;
                destFrame.deviceName = this.deviceName;
                destFrame.videoEncodeType = this.VideoEncodeType;
                destFrame.audioEncodeType = this.AudioEncodeType;
                destFrame.titleData = this.titleData;
                destFrame.netPixelFormat = this.netPixelFormat;
                destFrame.ffmpegPixelFormat = this.ffmpegPixelFormat;
                destFrame.videoCodecExtraData = this.videoCodecExtraData;
                destFrame.audioCodecExtraData = this.audioCodecExtraData;
                destFrame.audioBitrate = this.audioBitrate;

                // With an empty source, the destination keeps its own payload and length, though
                // all the metadata above is overwritten. The destination buffer is reallocated
                // only when too small, and the destination's lock is not taken.
                if (this.length > 0)
                {
                    destFrame.length = this.length;

                    if (destFrame.frame_length_max < destFrame.length)
                    {
                        if (destFrame.contentPtr != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(destFrame.contentPtr);
                            destFrame.contentPtr = IntPtr.Zero;
                        }

                        destFrame.frame_length_max = destFrame.length;
                        destFrame.contentPtr = Marshal.AllocHGlobal(destFrame.frame_length_max);
                    }

                    // content is read only when this frame has no unmanaged buffer.
                    if (this.contentPtr != IntPtr.Zero)
                        unsafe { Buffer.MemoryCopy((void*)this.contentPtr, (void*)destFrame.contentPtr, this.length, this.length); }
                    else if (this.content != null)
                        Marshal.Copy(this.content, 0, destFrame.contentPtr, this.length);

                    destFrame.isByteArrValid = false;
                }
            }
        }

        /// <summary>
        /// Key or delta frame from the content of a frame of the given video format.
        /// </summary>
        protected static FrameType GetVideoFrameType(StreamFormat videoFormat, byte[] content)
        {
            // Only H264 and MPEG4 payloads are inspected, over the full array length, so content
            // must not be null for those two. Any other format is reported as a generic Video
            // frame.
            switch (videoFormat)
            {
                case StreamFormat.H264:
                    return GetH264FrameType(content, content.Length);
                case StreamFormat.MPEG4:
                    return GetMpeg4FrameType(content, content.Length);
                default:
                    return FrameType.Video;
            }
        }

        public override object Clone()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return null;

                // Always a plain RawFrame, so a subclass such as AVIFrame loses its own fields,
                // like the chunk header. The lock taken again inside CopyTo is on the same object
                // and is re-entrant.
                RawFrame destFrame = new RawFrame();
                this.CopyTo(destFrame);

                return destFrame;
            }
        }

        public override void Dispose()
        {
            lock (isDisposed)
            {
                // A second call returns here, so BaseFrame.Dispose runs once. It runs outside the
                // lock, after the locked members can already see the flag.
                if ((bool)isDisposed) return;
                isDisposed = true;
            }

            base.Dispose();
        }
    }
}
