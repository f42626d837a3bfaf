/*
 * Defines two enumerations: the lifecycle states of a device stream, and the frame kinds carried
 * in a stream. FrameType gives each frame kind one numeric value and many alias names that resolve
 * to it. Because an alias is the same value, comparing on FrameType treats names such as KeyFrame
 * and Video_I as one case. A switch can list only one name per value, since two case labels with
 * equal values do not compile.
 */
namespace Peldatro.CameraStream
{
    /// <summary>
    /// Members count up from Starting = 0, so Started is 1, Stoped is 2, Undefined is 3 and Changed
    /// is 4. Reordering them changes any number that was stored or passed elsewhere.
    /// </summary>
    public enum DeviceStreamState
    {
        /// <summary>
        /// Идет запуск стрима
        /// </summary>
        Starting=0,
        /// <summary>
        /// Стрим запущен
        /// </summary>
        Started,
        /// <summary>
        /// Стрим остановлен,запуск стрима открыт
        /// </summary>
        Stoped,
        /// <summary>
        /// У данного стрима не определено СТИК
        /// Сейчас это происходит если там выбраны исходящие адреса у того и у другого
        /// </summary>
        Undefined,

        /// <summary>
        /// Настройки стрима изменились
        /// С таким статусом стрим не создается
        /// </summary>
        Changed
    }

    /// <summary>
    /// Backed by short, so every value cast to or from this type is 16-bit. The explicit hex values
    /// are fixed, and the aliases below refer to them by name.
    /// </summary>
    public enum FrameType : short
    {
        Unknown = 0, Video = 1, Audio = 2,
        
        Video_I = 0xa,
        
        Video_P = 0xb,
        
        Video_B = 0xc,
        
        Video_S = 0xd,
        
        Video_Head = 0x14,
        
        VideoDecoder_Reset = 0x15,

        Audio_Meta = 0x16,

        AudioVideoSync = 0x17, Dropped = 0x18, BadFrame = 0x19, Group = 0x1a,
        FRAME_SCRIPTDATA = 0x1b, FRAME_IVIDEOANDSOUND = 0x1c,

        // The names other parts use for the kinds above.
        Undefined = Unknown, UNDEFINED = Unknown, Undetermined = Unknown, NONE = Unknown, None = Unknown, _UNK = Unknown,
        /// <summary>
        /// Enum.ToString or Enum.GetName on a value with several names returns one of them, with no
        /// defined choice. Log text may therefore show an alias such as Any instead of Unknown.
        /// </summary>
        FRAME_UNKNOWN = Unknown, ftUnknown = Unknown, Any = Unknown, Empty = Unknown, NotFrame = Unknown, frame_recordType = Unknown,
        V = Video, VIDEO = Video, VIDEO_FRAME = Video, VideoFrame = Video, Video_frame = Video, _VIDEO = Video,
        DVR_VIDEO_FRAME = Video, VideoMJPG = Video, VideoMPEG4 = Video, VideoMPEG42 = Video, VideoH264 = Video, MjpegFrame = Video,
        A = Audio, AUDIO = Audio, AUDIO_FRAME = Audio, AudioFrame = Audio, audio = Audio, frame_audio = Audio, A_FRAME = Audio,
        ServiceStreaming0x92 = Audio, AUDIO_AAC = Audio, FRAME_SOUND = Audio, DVR_AUDIO_SIGNED = Audio, Pcm = Audio,
        I = Video_I, I_FRAME = Video_I, I_Frame = Video_I, IFrame = Video_I, Iframe = Video_I, Intra = Video_I, intraframe = Video_I,
        IntraVideo = Video_I, VideoIntraframe = Video_I, Key = Video_I, KeyFrame = Video_I, VideoFull = Video_I,
        VideoIFrame = Video_I, VFrame_IDR = Video_I, VIDEO_KEY_FRAME = Video_I, INTRA_VIDEO_FRAME = Video_I, _VIDEO_I = Video_I,
        VIDEO_H264_KEY = Video_I, DVR_VIDEO_KEYFRAME = Video_I, DVR_AVC_I_FRAME = Video_I, FRAME_IVIDEO = Video_I,
        MotionJpegKeyFrame = Video_I, ftIFrame = Video_I, frame_bmjpg = Video_I, Jpeg = Video_I, StreamingDynamicPayloads0x60 = Video_I,
        P = Video_P, P_FRAME = Video_P, P_Frame = Video_P, Pframe = Video_P, Delta = Video_P, VideoDeltaframe = Video_P,
        INTER_VIDEO_FRAME = Video_P, _VIDEO_P = Video_P, MotionJpegFrame = Video_P, VIDEO_H264 = Video_P, VIDEO_H265 = Video_P,
        MP3A_FRAME = Video_P, StreamingDynamicPayloads0x61 = Video_P,
        Bframe = Video_B, _VIDEO_B = Video_B, DVR_AVC_B_FRAME = Video_B,
        Description = Video_Head, H264H = Video_Head, FRAME_VIDEO_CODECEXTRADATA = Video_Head,
        ResetDecoder = VideoDecoder_Reset,
        AAC_CONFIGURATION = Audio_Meta, FRAME_AUDIO_CODECEXTRADATA = Audio_Meta
    }
}
