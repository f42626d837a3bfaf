using System;
using Peldatro.BSeries.CamSettings;
using Peldatro.FFmpegWrapper;
using VideoSource;

namespace b900Decoder
{
    /// <summary>
    /// Encodes 16-bit PCM into the audio format a B-series device takes in a talk session
    /// (nAudioEncodeType of the device's talk reply, an HH_AUDIO_ENCODER value).
    /// </summary>
    public class BSeriesAudioEncoder : AudioEncoder
    {
        public BSeriesAudioEncoder(EXT_FRAME_AUDIO frameInfo)
            : base(GetCodecId((HH_AUDIO_ENCODER)frameInfo.nAudioEncodeType), frameInfo.nAudioBitrate, frameInfo.nAudioSamples, frameInfo.nAudioChannels)
        {
        }

        private static FFmpeg52.CodecID GetCodecId(HH_AUDIO_ENCODER encodeType)
        {
            switch (encodeType)
            {
                case HH_AUDIO_ENCODER.HH_AENC_G711: return FFmpeg52.CodecID.CODEC_ID_PCM_ALAW;
                case HH_AUDIO_ENCODER.HH_AENC_G711U: return FFmpeg52.CodecID.CODEC_ID_PCM_MULAW;
                case HH_AUDIO_ENCODER.HH_AENC_G726: return FFmpeg52.CodecID.CODEC_ID_ADPCM_G726;
                default: return FFmpeg52.CodecID.CODEC_ID_NONE;
            }
        }
    }
}
