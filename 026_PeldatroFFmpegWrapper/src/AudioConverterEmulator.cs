using System;
using System.Collections.Generic;
using VideoSource;
using System.Runtime.InteropServices;

namespace Peldatro.FFmpegWrapper
{
  /// <summary>
  /// Вспомогательный класс, используется в конвертации аудио потока
  /// Предназначен для расчета буфера для приема кадров
  /// из декодера без реальной декодировки данных
  /// </summary>
  public class AudioConverterEmulator:IDisposable
  {
    private FFmpeg52.CodecID inCodecId;
    private AudioResampler resampler;
    private int decodedFrameSize;
    private int inputFramesCount = 0;
    private int resampledBufferSize = 0;
    private Dictionary<int, IntPtr> silenceBuffers = new Dictionary<int, IntPtr>();

    public AudioConverterEmulator(PrepareAudioPipe pipe)
    {
      this.inCodecId = pipe.PipeParameters.inCodecId;
      // создаем ресемплер
      resampler = new AudioResampler(pipe.PipeParameters.inChannels, pipe.PipeParameters.outChannels,
                                                      pipe.PipeParameters.inSamplesPerSec, pipe.PipeParameters.outSamplesPerSec);
      // определяем размер декодированного кадра
      this.decodedFrameSize = pipe.EncoderSamplesPerFrame * pipe.EncoderBitsPerSample / 8 * pipe.PipeParameters.outChannels;
    }

    /// <summary>
    /// Вычисляет размер декодрованного буфера и возвращает количество кадров
    /// </summary>
    /// <param name="encodedSamplesCount"></param>
    /// <returns></returns>
    public int SimulateConvert(int encodedSamplesCount)
    {
      // Resample
      resampledBufferSize += SimulateResample(encodedSamplesCount);
      // внимание - корректировка, предназначена для решения проблемы, возникающей 
      // в результате различного мапинга кадров
      if (inputFramesCount == 0)
      {
        // The first call subtracts one whole decoded frame, so the buffer can go negative and the
        // first frames are reported one short; this offsets the different frame mapping between
        // encoder and decoder.
        resampledBufferSize -= decodedFrameSize;
      }
      inputFramesCount++; // счетчик поступивших кадров
      int framesCount = 0;
      // Leftover bytes below one frame stay in resampledBufferSize for the next call. Example:
      // frame 2048 bytes, buffer 5000 gives 2 frames and keeps 904.
      while (resampledBufferSize >= decodedFrameSize)
      {
        resampledBufferSize -= decodedFrameSize;
        framesCount++;
      }
      return framesCount;
    }

    public int SimulateResample(int encodedSamplesCount)
    {
      int length = 0;
      int outLength = 0;
      // определяем размер декодированных данных 
      switch (inCodecId)
      {
        case FFmpeg52.CodecID.CODEC_ID_PCM_MULAW:
        case FFmpeg52.CodecID.CODEC_ID_PCM_ALAW:
          // One encoded G.711 byte expands to one 16-bit sample, e.g. 160 samples give 320 bytes.
          length = encodedSamplesCount * 2; // 16-битный PCM
          break;
      }
      // Only the two G.711 codecs give a nonzero length; any other codec returns 0 resampled bytes
      // without touching the resampler.
      if (length > 0)
      {
        try
        {
          // Zeroed buffers are cached per input length and reused, so repeated sizes cost no new
          // unmanaged allocation; all are freed only in Dispose.
          if (!silenceBuffers.ContainsKey(length))
          {
            silenceBuffers[length] = Marshal.AllocHGlobal(length);
            // fill resample buffer with zeros
            ToolsClass.memset(silenceBuffers[length], 0, length); 
          }
          // emulate resampling
          resampler.ResampleFrame(silenceBuffers[length], length, out outLength);
        }
        catch (System.Threading.ThreadAbortException)
          { }
        catch (Exception ex)
        {
          // Any resampler failure other than a thread abort is wrapped so callers see one
          // exception type; a thread abort is swallowed here and outLength stays 0.
          throw new SimulateAudioResamplingException(ex);
        }
      }
      return outLength;
    }

    public void Dispose()
    {
      if (resampler != null)
      {
        try
        {
          try
          {
            resampler.Dispose();
          }
          catch
          {}
        }
        finally
        {
          resampler = null;
        }
      }
      // Buffers are freed but the dictionary is not cleared, so Dispose must run only once.
      foreach (int length in silenceBuffers.Keys)
      {
        try
        {
          Marshal.FreeHGlobal(silenceBuffers[length]);
        }
        catch
        { }
      }
    }
  }
}
