/*
 * Builds the AudioDecoder that matches a stream's audio format. G.711 μ-law, A-law and G.726 use
 * the wave-format values from avParameters. MP3, AAC and Audio88506 use bitrate, rate and channels
 * from streamInfo; AAC and Audio88506 also pass its codec extradata. AudioNone yields null, and
 * any other format throws MediaFormatNotSupportedException.
 */
using Peldatro.CameraStream;
using VideoSource;
using DirectShowLib;
using Peldatro.DirectShowFilterInterfaces;

namespace Peldatro.FFmpegWrapper
{
  public static class AudioDecoderFactory
  {
    public static AudioDecoder CreateAudioDecoder(StreamInfo streamInfo, AudioVideoStreamParameters avParameters)
    {
      AudioDecoder audioDecoder = null;
      
      switch (streamInfo.AudioFormat)
      {
        // These three use the formatTag constructor, which also computes block align from bits per
        // sample and channels.
        case StreamFormat.PCMU: // "G.711"
          audioDecoder = new AudioDecoder(FFmpeg52.CodecID.CODEC_ID_PCM_MULAW, avParameters.audioFormatTag, avParameters.audioSamplesPerSec, avParameters.audioBitsPerSample, avParameters.audioChannels);
          break;
        case StreamFormat.PCMA:
          audioDecoder = new AudioDecoder(FFmpeg52.CodecID.CODEC_ID_PCM_ALAW, avParameters.audioFormatTag, avParameters.audioSamplesPerSec, avParameters.audioBitsPerSample, avParameters.audioChannels);
          break;
        case StreamFormat.G726:
          audioDecoder = new AudioDecoder(FFmpeg52.CodecID.CODEC_ID_ADPCM_G726, avParameters.audioFormatTag, avParameters.audioSamplesPerSec, avParameters.audioBitsPerSample, avParameters.audioChannels);
          break;
        case StreamFormat.AudioMP3:
          audioDecoder = new AudioDecoder(FFmpeg52.CodecID.CODEC_ID_MP3, streamInfo.AudioBitrate, streamInfo.AudioSamplesPerSec, streamInfo.AudioChannels);
          break;
        case StreamFormat.AAC:
          audioDecoder = new AudioDecoder(FFmpeg52.CodecID.CODEC_ID_AAC, streamInfo.AudioBitrate, streamInfo.AudioSamplesPerSec, streamInfo.AudioChannels, streamInfo.AudioCodecExtraData);
          break;
        case StreamFormat.Audio88506:
          audioDecoder = new AudioDecoder(FFmpeg52.CodecID.CODEC_ID_PCM_S16BE, streamInfo.AudioBitrate, streamInfo.AudioSamplesPerSec, streamInfo.AudioChannels, streamInfo.AudioCodecExtraData);
          break;
        // No decoder is created, so callers receive null and must handle it.
        case StreamFormat.AudioNone:
          break;
        default:
          throw new MediaFormatNotSupportedException(streamInfo.AudioFormat.ToString());
      }
      return audioDecoder;
    }
  }
}
