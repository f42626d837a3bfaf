using System.Runtime.InteropServices;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Start of a .dravinia file: the source and its streams. The recorder writes it when the file
    /// opens, followed by the DRAVINIA_FILE_HEAD_STORE_END place that it fills on close.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DRAVINIA_FILE_HEAD_STORE_BEG
    {
        public byte VersionMajor;
        public byte VersionMinor;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] ip;

        public byte channel;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = DraviniaRecordConstant.DRAVINIA_DEVICE_NAME_LENGTH)]
        public byte[] device_name;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = DraviniaRecordConstant.DRAVINIA_MAX_STREAM_NUM)]
        public DRAVINIA_STREAM_HEAD_STORE[] streams;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = DraviniaRecordConstant.DRAVINIA_FILE_HEAD_STORE_BEG_RESERVE_LENGTH)]
        public byte[] reserve;
    }

    /// <summary>
    /// Totals of a closed .dravinia file and where its frame index lies (ToBinary timestamps).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DRAVINIA_FILE_HEAD_STORE_END
    {
        public long last_video_frame_timestamp;
        public long last_audio_frame_timestamp;
        public int videoFramesTotalCount;
        public int audioFramesTotalCount;
        public int intraFramesTotalCount;
        public int gopGroupSize;
        public long frame_index_position;
        public int frame_index_length;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DRAVINIA_STREAM_HEAD_STORE
    {
        [MarshalAs(UnmanagedType.I1)]
        public bool is_video;
        public double fps;

        // StreamFormat name, or "BS_" and the camera's encode type, in Unicode
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = DraviniaRecordConstant.DRAVINIA_STREAM_FORMAT_LENGTH)]
        public byte[] format;

        public int video_width;
        public int video_height;
        public int audio_bits_per_sample;
        public int audio_channels;
        public int audio_samples_per_sec;
    }

    /// <summary>
    /// Head of each frame: the title data (title_data_length bytes) and then the content follow it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DRAVINIA_FRAME_HEAD_STORE
    {
        public long timestamp;
        public short frame_type;
        public int content_legth;
        public short stream_num;
        public int title_data_length;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = DraviniaRecordConstant.DRAVINIA_FRAME_HEAD_STORE_RESERVE_LENGTH)]
        public byte[] reserve;
    }
}
