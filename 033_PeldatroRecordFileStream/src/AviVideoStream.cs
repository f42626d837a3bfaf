/*
 * Wraps one video stream of an AVI file. After the base class reads the stream info, the
 * constructor reads the BITMAPINFOHEADER together with any codec extra data that follows it.
 * Format maps the stream's handler FourCC to a StreamFormat, and Width and Height come from the
 * header.
 */
using System;
using System.Runtime.InteropServices;
using VideoSource;
using Peldatro.AVIWrapper;
using Peldatro.AudioVideoFormats;

namespace Peldatro.RecordFileStream
{
    internal class AviVideoStream : AviDataStream
    {
        // размер структуры BITMAPINFOHEADER без дополнительных данных (codec specific data)
        private static int bitmapInfoHeaderLength = Marshal.SizeOf(typeof(Avi.BITMAPINFOHEADER));

        private Avi.BITMAPINFOHEADEREXTRADATA aviFormat;

        public Avi.BITMAPINFOHEADER BitmapInfoHeader { get; private set; }

        /// <summary>
        /// Keyed on the handler FourCC from the stream info, not on the header's compression field;
        /// MJPG and JPEG both count as MJPEG.
        /// </summary>
        public override StreamFormat Format 
        { 
            get 
            {
                if (AviStreamInfo.fccHandler == Formats.FOURCC_H263)
                    return StreamFormat.H263;
                else if (AviStreamInfo.fccHandler == Formats.FOURCC_H264)
                    return StreamFormat.H264;
                else if (AviStreamInfo.fccHandler == Formats.FOURCC_H265)
                    return StreamFormat.H265;
                else if (AviStreamInfo.fccHandler == Formats.FOURCC_XVID)
                    return StreamFormat.MPEG4;
                else if (AviStreamInfo.fccHandler == Formats.FOURCC_MJPG || AviStreamInfo.fccHandler == Formats.FOURCC_JPEG)
                    return StreamFormat.MJPEG;
                else if (AviStreamInfo.fccHandler == Formats.FOURCC_WMV1)
                    return StreamFormat.WMV1;
                else if (AviStreamInfo.fccHandler == Formats.FOURCC_WVC1)
                    return StreamFormat.WVC1;

                return StreamFormat.UNKNOWN;
            } 
        }

        public int Width
        {
            get { return BitmapInfoHeader.biWidth; }
        }

        public int Height
        {
            get { return BitmapInfoHeader.biHeight; }
        }

        public AviVideoStream(IntPtr stream) : base(stream)
        {
            int format_size = 0;
            
            // Читаем экстра данные
            if(Avi.AVIStreamReadFormat(Stream, 0, 0, ref format_size) == 0 && Avi.AVIStreamReadFormat(Stream, 0, ref aviFormat, ref format_size) == 0)
            {
                BitmapInfoHeader = aviFormat.BitmapInfoHeader;

                // Длина требуемых экстра данных
                int extra_data_length = BitmapInfoHeader.biSize - bitmapInfoHeaderLength;

                // The extra data is copied only when it fits in the fixed ExtraData array of the
                // read structure.
                if (extra_data_length > 0 && extra_data_length <= aviFormat.ExtraData.Length)
                {
                    ExtraData = new byte[extra_data_length];
                    Buffer.BlockCopy(aviFormat.ExtraData, 0, ExtraData, 0, extra_data_length);
                }
            }
        }
    }
}
