using System;

namespace Peldatro.DirectShowFilterInterfaces
{
    /// <summary>
    /// Wave format tags, their DirectShow subtypes and the silence byte of each G.711 law.
    /// </summary>
    public static class DirectShowConstants
    {
        public const int AUDIO_ALAW_FORMATTAG = 0x0006;
        public const int AUDIO_ULAW_FORMATTAG = 0x0007;
        public const int AUDIO_MP3_FORMATTAG = 0x0055;
        public const int AUDIO_G726_FORMATTAG = 0x0064;
        public const int AUDIO_AAC_FORMATTAG = 0x00FF;

        public const byte silence_ULAW = 0xFF;
        public const byte silence_ALAW = 0xD5;

        public static readonly Guid KSDATAFORMAT_SUBTYPE_ALAW = DEFINE_MEDIATYPE_GUID(AUDIO_ALAW_FORMATTAG);
        public static readonly Guid KSDATAFORMAT_SUBTYPE_ULAW = DEFINE_MEDIATYPE_GUID(AUDIO_ULAW_FORMATTAG);
        public static readonly Guid AUDIO_CODEC_G726 = DEFINE_MEDIATYPE_GUID(AUDIO_G726_FORMATTAG);

        /// <summary>
        /// The media subtype of a FOURCC or format tag: XXXXXXXX-0000-0010-8000-00AA00389B71.
        /// </summary>
        public static Guid DEFINE_MEDIATYPE_GUID(int fourcc)
        {
            return new Guid(fourcc, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
        }
    }
}
