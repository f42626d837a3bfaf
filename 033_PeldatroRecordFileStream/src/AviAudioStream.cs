/*
 * Wraps one audio stream of an AVI file read through the AVIFile API. The constructor reads the
 * stream's WAVEFORMATEX and codec extra data, and Format maps its format tag to a StreamFormat.
 * The CurrentPosition and SamplesTotal setters turn the read position into CurrentTime:
 * constant-size formats use the frame index, while VBR formats (FrameSize -1) use the running
 * sample count. After the last real frame, GetNextCompensatingAudioFrame hands out up to
 * CompensatingAudioFramesTotal silent frames, each moving CurrentTime on by one FrameDuration; the
 * silence buffer is unmanaged and freed in Dispose.
 */
using System;
using System.Runtime.InteropServices;
using Peldatro.AudioVideoFormats;
using Peldatro.AVIWrapper;
using Peldatro.DirectShowFilterInterfaces;
using DirectShowLib;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    internal class AviAudioStream : AviDataStream
    {
        private Avi.WAVEFORMATEXTRADATA aviFormat;
        private int samplesTotal;
        private int samplesPerFrame;
        private int nextCompensatingFrameCount;

        public WaveFormatEx WaveFormat { get; private set; }

        /// <summary>
        /// Unrecognised tags, and a stream whose format could not be read, report UNKNOWN.
        /// </summary>
        public override StreamFormat Format
        {
            get
            {
                if (WaveFormat == null)
                    return StreamFormat.UNKNOWN;

                else if (WaveFormat.wFormatTag == DirectShowConstants.AUDIO_G726_FORMATTAG)
                    return StreamFormat.G726;

                else if (WaveFormat.wFormatTag == DirectShowConstants.AUDIO_ALAW_FORMATTAG)
                    return StreamFormat.PCMA;

                else if (WaveFormat.wFormatTag == DirectShowConstants.AUDIO_ULAW_FORMATTAG)
                    return StreamFormat.PCMU;

                else if (WaveFormat.wFormatTag == DirectShowConstants.AUDIO_MP3_FORMATTAG)
                    return StreamFormat.MPEG3;

                else if (WaveFormat.wFormatTag == DirectShowConstants.AUDIO_AAC_FORMATTAG)
                    return StreamFormat.MPEG4;

                else if (WaveFormat.wFormatTag == 1)
                    return StreamFormat.WAVE_FORMAT_PCM;

                else if (WaveFormat.wFormatTag == 352)
                    return StreamFormat.WAVE_FORMAT_ADPCM;

                else if (WaveFormat.wFormatTag == 353)
                    return StreamFormat.WAVE_FORMAT_VORBIS1;

                return StreamFormat.UNKNOWN;
            }
        }

        public override int FrameDuration
        {
            // Whole milliseconds, truncated: 160 samples per frame at 8000 Hz give 160000 / 8000 =
            // 20 ms. It is zero until GetSamplesPerFrame has cached a value.
            get { return samplesPerFrame * 1000 / WaveFormat.nSamplesPerSec; }
        }

        public override int CurrentPosition
        {
            get 
            { 
                return base.CurrentPosition; 
            }
            set 
            { 
                // The position is stored even for VBR streams, but their time is driven by
                // SamplesTotal, so the setter leaves CurrentTime alone when FrameSize is -1.
                currentPosition = value;

                if (FrameSize == -1)
                    return;

                if (currentPosition > -1 && currentPosition < AviStreamInfo.dwLength)
                    CurrentTime = GetTimeByPosition(currentPosition);

                else if (nextCompensatingFrameCount < CompensatingAudioFramesTotal && samplesPerFrame > 0)
                    CurrentTime = GetTimeByPosition(AviStreamInfo.dwLength).AddMilliseconds((nextCompensatingFrameCount + 1) * FrameDuration);
                else
                    CurrentTime = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Количество семплов (для pcm) по всем кадрам (для проверки на наличие рассинхрона)
        /// Семпл- отрезок времени.
        /// </summary>
        public int SamplesTotal
        {
            get { return samplesTotal; }
            set 
            { 
                samplesTotal = value;

                // For VBR streams the sample count, not the frame index, is converted to time.
                if (FrameSize == -1)
                    CurrentTime = GetTimeByPosition(samplesTotal);
            }
        }

        /// <summary>
        /// Равняется 0 для нестандартных форматов и -1 для форматов VBR
        /// </summary>
        public int FrameSize { get; set; }

        /// <summary>
        /// Limits how many silent frames GetNextCompensatingAudioFrame may hand out after the
        /// stream ends; the count already handed out is reset by InitCurrentPosition.
        /// </summary>
        public int CompensatingAudioFramesTotal { get; set; }

        private IntPtr silenceBufferPtr;

        public AviAudioStream(IntPtr stream, short streamId) : base(stream , streamId)
        {
            silenceBufferPtr = IntPtr.Zero;

            int format_size = 0;

            // The first call only asks for the format size; the second fills aviFormat. If either
            // fails, WaveFormat stays null and Format reports UNKNOWN.
            if (Avi.AVIStreamReadFormat(Stream, 0, 0, ref format_size) == 0
                    && Avi.AVIStreamReadFormat(Stream, 0, ref aviFormat, ref format_size) == 0)
            {
                WaveFormat = new WaveFormatEx();

                WaveFormat.nAvgBytesPerSec = (int)aviFormat.WaveFormatEx.nAvgBytesPerSec;
                WaveFormat.nBlockAlign = (short)aviFormat.WaveFormatEx.nBlockAlign;
                WaveFormat.nChannels = (short)aviFormat.WaveFormatEx.nChannels;
                WaveFormat.nSamplesPerSec = (int)aviFormat.WaveFormatEx.nSamplesPerSec;
                WaveFormat.wBitsPerSample = (short)aviFormat.WaveFormatEx.wBitsPerSample;
                WaveFormat.wFormatTag = (short)aviFormat.WaveFormatEx.wFormatTag;

                WaveFormat.cbSize = (short)aviFormat.WaveFormatEx.cbSize;
                
                // Extra data is copied only when cbSize fits in the fixed ExtraData array of the
                // read structure; otherwise ExtraData stays null.
                if (WaveFormat.cbSize > 0 && WaveFormat.cbSize <= aviFormat.ExtraData.Length)
                {
                    ExtraData = new byte[WaveFormat.cbSize];
                    Buffer.BlockCopy(aviFormat.ExtraData, 0, ExtraData, 0, WaveFormat.cbSize);
                }
            }
        }

        public override void InitCurrentPosition()
        {
            base.InitCurrentPosition();

            // Resets the VBR sample count, which also resets CurrentTime for VBR streams. This
            // override also runs from the base constructor, before this constructor's body has
            // read the format.
            SamplesTotal = 0;

            // в аудио-потоках в начале файла могут быть отсечки
            // если отсечки применить к аудио-потоку, то он будет короче видео-потока
            // для корреции добавляем тишину, так называемые CompensatingAudioFrames
            nextCompensatingFrameCount = 0;
        }

        /// <summary>
        /// The value is computed once and cached; a result of 0 is recomputed on the next call. For
        /// PCM, a FrameSize of 320 bytes at 16 bits gives 320 * 8 / 16 = 160 samples; with no bit
        /// depth, an nBlockAlign of 2 gives 320 / 2 = 160. VBR streams instead parse the given
        /// frame.
        /// </summary>
        public int GetSamplesPerFrame(IntPtr framePtr, int frameLength)
        {
            if (samplesPerFrame == 0)
            {
                if (FrameSize == -1)
                {
                    if (framePtr != IntPtr.Zero && frameLength > 0)
                        samplesPerFrame = AudioVideoFormats.Audio.UnitSamples(Format, framePtr, frameLength, ExtraData);
                }
                else if (WaveFormat.wBitsPerSample > 0)
                    samplesPerFrame = FrameSize * 8 / WaveFormat.wBitsPerSample;
                else if (WaveFormat.nBlockAlign > 0)
                    samplesPerFrame = FrameSize / WaveFormat.nBlockAlign;
            }

            return samplesPerFrame;
        }

        /// <summary>
        /// Добавляем SilenceStreamFrames в конец фрагмента
        /// </summary>
        /// <returns></returns>
        public IntPtr GetNextCompensatingAudioFrame()
        {
            if (nextCompensatingFrameCount < CompensatingAudioFramesTotal)
            {
                // для остальных форматов не можем сформировать кадр тишины
                if (silenceBufferPtr == IntPtr.Zero && FrameSize != -1 && FrameSize > 0)
                {
                    byte[] silenceBuffer = new byte[FrameSize];
                    AudioVideoFormats.Audio.FillEmptyFrame(Format, silenceBuffer, silenceBuffer.Length, 0);

                    silenceBufferPtr = Marshal.AllocHGlobal(silenceBuffer.Length);
                    Marshal.Copy(silenceBuffer, 0, silenceBufferPtr, silenceBuffer.Length);
                }

                nextCompensatingFrameCount++;

                return silenceBufferPtr;
            }
            // A zero pointer is also returned once all compensating frames have been handed out.
            return IntPtr.Zero;
        }

        public override void Dispose()
        {
            base.Dispose();

            if (silenceBufferPtr != IntPtr.Zero)
            {
                try
                {
                    Marshal.FreeHGlobal(silenceBufferPtr);
                }
                catch { }

                // Cleared so that a second Dispose does not free the buffer again.
                silenceBufferPtr = IntPtr.Zero;
            }
        }
    }
}
