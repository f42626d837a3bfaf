/*
 * Holds one frame read from an *.mp6 archive in an unmanaged buffer laid out as the fixed frame
 * header followed by the payload. FillHead must run before Fill: it parses the header, sizes and
 * allocates the buffer from the header's byte count, and takes timestamp bounds, tick rates and
 * extended headers from the owning FrameStreamMP6. Fill then copies the payload after the header
 * and refreshes the extended video or audio header from it. Type is derived from the header's
 * stream flag, and FrameTime from the timestamp's offset to the first timestamp divided by ticks
 * per second. Clone and CopyTo carry this header state over to another MP6Frame.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VideoSource;
using Peldatro.CameraStream;
using Peldatro.BSeries.CamSettings;
using Peldatro.DirectShowFilterInterfaces;
using Peldatro.DirectShowFilter;
using DirectShowLib;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Rtp-пакет MP6-потока
    /// </summary>
    public class MP6Frame : RawFrame
    {
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Источник MP6-потока
        /// </summary>
        FrameStream frameStream;

        /// <summary>
        /// Заголовок фрейма файла *.mp6
        /// </summary>
        public HV_FRAME_HEAD frameHead = new HV_FRAME_HEAD();

        /// <summary>
        /// Размер служебного заголовка фрейма файла *.mp6
        /// </summary>
        int frameHeadLength = Marshal.SizeOf(typeof(HV_FRAME_HEAD));

        /// <summary>
        /// Время первого фрейма
        /// </summary>
        DateTime firstFrameTime = DateTime.MinValue;

        /// <summary>
        /// Индекс первого видео-фрейма MP6-потока
        /// </summary>
        public uint firstVideoFrameTimestamp = 0;

        /// <summary>
        /// Индекс последнего видео-фрейма MP6-потока
        /// </summary>
        public uint maxVideoFrameTimestamp = 0;

        /// <summary>
        /// Индекс первого аудио-фрейма MP6-потока
        /// </summary>
        public uint firstAudioFrameTimestamp = 0;

        /// <summary>
        /// Индекс последнего аудио-фрейма MP6-потока
        /// </summary>
        public uint maxAudioFrameTimestamp = 0;

        /// <summary>
        /// Количество тиков видео-потока за 1 секунду
        /// </summary>
        int videoTimestampPerSec = 0;

        /// <summary>
        /// Количество тиков аудио-потока за 1 секунду
        /// </summary>
        int audioTimestampPerSec = 0;

        /// <summary>
        /// Размер служебного видео-заголовка фрейма файла *.mp6
        /// </summary>
        int extVideoFrameHeadLength = Marshal.SizeOf(typeof(_EXT_FRAME_VIDEO_HEAD));

        /// <summary>
        /// Служебный видео-заголовок фрейма файла *.mp6
        /// </summary>
        _EXT_FRAME_VIDEO_HEAD extVideoFrameHead = new _EXT_FRAME_VIDEO_HEAD();

        /// <summary>
        /// Размер служебного аудио-заголовка фрейма файла *.mp6
        /// </summary>
        int extAudioFrameHeadLength = Marshal.SizeOf(typeof(_EXT_FRAME_AUDIO_HEAD));

        /// <summary>
        /// Служебный аудио-заголовок фрейма файла *.mp6
        /// </summary>
        _EXT_FRAME_AUDIO_HEAD extAudioFrameHead = new _EXT_FRAME_AUDIO_HEAD();

        #region Get и Set функции
        /// <summary>
        /// Получает служебный видео-заголовок фрейма файла *.mp6
        /// </summary>
        public _EXT_FRAME_VIDEO_HEAD ExtVideoFrameHead
        {
            get { return extVideoFrameHead; }
        }

        /// <summary>
        /// Получает служебный аудио-заголовок фрейма файла *.mp6
        /// </summary>
        public _EXT_FRAME_AUDIO_HEAD ExtAudioFrameHead
        {
            get { return extAudioFrameHead; }
        }

        /// <summary>
        /// Получает тип RTP-payload согласно RFC 3550 
        ///                                RFC 4571
        /// </summary>
        public override FrameType Type
        {
            get
            {
                // Type is recomputed from frameHead on every read, so it follows any header that
                // FillHead replaces or rewrites; flags 12 and 14 give the same payload type.
                switch (frameHead.streamFlag)
                {
                    case 12://frameHead.nFrameType = HV_P_FRAME for DirectSound
                    case 14://frameHead.nFrameType = HV_I_FRAME for DirectSound in cameraK
                        return FrameType.StreamingDynamicPayloads0x60;

                    case 11://frameHead.nFrameType = 0xFC2b (HV_4A_FRAME) for DirectSound
                        return FrameType.StreamingDynamicPayloads0x61;

                    case 13://frameHead.nFrameType = 0xFC32 (HV_AUDIO_DATA) for DirectSound
                        return FrameType.ServiceStreaming0x92;
                    
                    default:
                        return FrameType.Undefined;
                }
            }
        }

        /// <summary>
        /// Получить время первого фрейма
        /// </summary>
        public override DateTime FrameTime
        {
            get
            {
                // The audio case, ServiceStreaming0x92, uses the audio timestamp bounds and rate;
                // every other type uses the video ones.
                switch (Type)
                {
                    case FrameType.ServiceStreaming0x92:                        
                        uint index = frameHead.nTimestamp;

                        // A timestamp below the first one is treated as wrapped and shifted up by
                        // the largest one seen. Example: first 1000, max 5000, nTimestamp 200
                        // gives index 5200, i.e. 4200 ticks after the first frame; at 1000 ticks
                        // per second that is 4200 ms after firstFrameTime.
                        if (index < firstAudioFrameTimestamp)
                            index += maxAudioFrameTimestamp;

                        // A zero rate would divide by zero, so the case falls through and
                        // firstFrameTime is returned unchanged.
                        if (audioTimestampPerSec != 0)
                            return firstFrameTime.AddMilliseconds((double)(index - firstAudioFrameTimestamp) / (double)audioTimestampPerSec * 1000);

                        break;
                        
                    default:
                        index = frameHead.nTimestamp;

                        // Same wrap rule for video. Example: first 500, rate 90000, nTimestamp
                        // 90500 gives 90000 ticks, i.e. 1000 ms after firstFrameTime.
                        if (index < firstVideoFrameTimestamp)
                            index += maxVideoFrameTimestamp;

                        if (videoTimestampPerSec != 0)
                            return firstFrameTime.AddMilliseconds((double)(index - firstVideoFrameTimestamp) / (double)videoTimestampPerSec * 1000);
                        break;
                }

                // Reached only when the matching tick rate is zero.
                return firstFrameTime;
            }
        }

        /// <summary>
        /// Получить формат аудио-потока
        /// </summary>
        public override DirectShowLib.WaveFormatEx WaveFormat
        {
            get
            {
                WaveFormatEx waveFormat = null;
                // While no first audio timestamp is known, the stream's own format is used;
                // otherwise the format is built from the extended audio header.
                if (firstAudioFrameTimestamp == 0 && frameStream != null)
                    waveFormat = frameStream.WaveFormat;
                else
                {
                    waveFormat = new DirectShowLib.WaveFormatEx();

                    // Only a header that passes its flag check supplies sample rate, channels and
                    // codec; otherwise fixed G726 defaults are used.
                    if (extAudioFrameHead.CheckExtFlag())
                    {
                        waveFormat.nSamplesPerSec = extAudioFrameHead.szFrameInfo.nAudioSamples;
                        waveFormat.nChannels = (short)extAudioFrameHead.szFrameInfo.nAudioChannels;

                        switch ((VI_FRAME_CODEC_TYPE)extAudioFrameHead.szFrameInfo.nAudioEncodeType)
                        {
                            case VI_FRAME_CODEC_TYPE.VI_FRAME_G711A:
                                waveFormat.wFormatTag = (short)DirectShowConstants.AUDIO_ALAW_FORMATTAG;
                                waveFormat.wBitsPerSample = 8;
                                break;

                            case VI_FRAME_CODEC_TYPE.VI_FRAME_G711U:
                                waveFormat.wFormatTag = (short)DirectShowConstants.AUDIO_ULAW_FORMATTAG;
                                waveFormat.wBitsPerSample = 8;
                                break;

                            default:
                                // Any codec other than the two G711 variants is reported as G726
                                // at 2 bits per sample.
                                waveFormat.wFormatTag = (short)DirectShowConstants.AUDIO_G726_FORMATTAG;
                                waveFormat.wBitsPerSample = 2;
                                break;
                        }
                    }
                    //Определим стандартные настройки для более старых версий оборудования
                    else
                    {
                        waveFormat.nSamplesPerSec = 8000;
                        waveFormat.nChannels = 1;
                        waveFormat.wBitsPerSample = 2;
                        waveFormat.wFormatTag = (short)DirectShowConstants.AUDIO_G726_FORMATTAG;
                    }

                    // Derived from the fields set above. Example: G711A at 8000 Hz, 8 bits, 1
                    // channel gives 8000 bytes per second and block align ceil(8/8)*1 = 1; the
                    // G726 defaults give 8000*2/8*1 = 2000 bytes per second and block align
                    // ceil(0.25)*1 = 1.
                    waveFormat.nAvgBytesPerSec = waveFormat.nSamplesPerSec * waveFormat.wBitsPerSample / 8 * waveFormat.nChannels;
                    waveFormat.nBlockAlign = (short)(Math.Ceiling((double)waveFormat.wBitsPerSample / 8) * waveFormat.nChannels);
                }

                return waveFormat;
            }
        }

        /// <summary>
        /// Признак того, что видео-фрейм вида: H12sx (стандартный)
        /// </summary>
        bool IsStandardVideoFrame
        {
            get
            {
                // Returns false, so VideoFormat, Frame_Length and Frame_Ptr all take the base
                // values and the header-offset branches are not taken.
                return false;
            }
        }

        /// <summary>
        /// Получить формат видео-потока
        /// </summary>
        public override StreamFormat VideoFormat
        {
            get
            {
                if (!IsStandardVideoFrame)
                    return base.VideoFormat;

                return StreamFormat.H264;
            }
        }
        
        /// <summary>
        /// Размер фрейма без служебного заголовка 
        /// </summary>
        public override int Frame_Length
        {
            get
            {
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        return 0;

                    // When the property is true, the payload starts after both the fixed header
                    // and the extended video header, so both sizes are subtracted.
                    if (IsStandardVideoFrame)
                        return base.Frame_Length - frameHeadLength - extVideoFrameHeadLength;

                    return base.Frame_Length;
                }
            }
        }

        /// <summary>
        /// Получает указатель на участок памяти, выделенный для хранения фрейма без служебного заголовка
        /// </summary>
        public override IntPtr Frame_Ptr
        {
            get
            {
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        return IntPtr.Zero;

                    // Offset past both headers is applied only to a non-null pointer, so a missing
                    // buffer still reports IntPtr.Zero.
                    if (IsStandardVideoFrame && base.Frame_Ptr != IntPtr.Zero)
                        return base.Frame_Ptr + frameHeadLength + extVideoFrameHeadLength;

                    return base.Frame_Ptr;
                }
            }
        }
        #endregion

        /// <summary>
        /// Заполнить заголовок фрейма файла *.mp6
        /// </summary>
        /// <param name="frameHead_content">заголовок фрейма файла *.mp6</param>
        public void FillHead(byte[] frameHead_content, FrameStream frameStream)
        {
            lock (isDisposed)
            {
                // A disposed frame is left untouched and no exception is raised.
                if ((bool)isDisposed)
                    return;

                firstFrameTime = frameStream.FirstFrameTime;
                resolution = frameStream.Resolution;
                videoFormat = frameStream.VideoFormat;
                audioFormat = frameStream.AudioFormat;
                videoEncodeType = frameStream.VideoEncodeType;
                audioEncodeType = frameStream.AudioEncodeType;
                ip = frameStream.IP;
                deviceName = frameStream.DeviceName;
                channel = frameStream.Channel;
                this.frameStream = frameStream;

                // The buffer must hold at least the fixed header before it is copied in; a smaller
                // buffer is freed so that it is reallocated at the new maximum below.
                if (frame_length_max < frameHeadLength)
                {
                    frame_length_max = frameHeadLength;

                    if (contentPtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(contentPtr);
                        contentPtr = IntPtr.Zero;
                    }
                }

                if (contentPtr == IntPtr.Zero)
                    contentPtr = Marshal.AllocHGlobal(frame_length_max);

                // Exactly frameHeadLength bytes are taken from frameHead_content, so a shorter
                // array makes Marshal.Copy throw.
                Marshal.Copy(frameHead_content, 0, contentPtr, frameHeadLength);
                frameHead = (HV_FRAME_HEAD)Marshal.PtrToStructure(contentPtr, typeof(HV_FRAME_HEAD));

                //>> Получим первый индекс фрейма
                if (frameStream != null && frameStream is FrameStreamMP6)
                {
                    FrameStreamMP6 frameStreamMp6 = (FrameStreamMP6)frameStream;

                    // The running maxima live on the stream and are shared by all frames it
                    // produces; this frame raises them if its timestamp is larger, then snapshots
                    // the stream's values for its own FrameTime.
                    if (Type == FrameType.ServiceStreaming0x92 && frameHead.nTimestamp > frameStreamMp6.maxAudioFrameTimestamp)
                        frameStreamMp6.maxAudioFrameTimestamp = frameHead.nTimestamp;
                    else if (Type != FrameType.ServiceStreaming0x92 && frameHead.nTimestamp > frameStreamMp6.maxVideoFrameTimestamp)
                        frameStreamMp6.maxVideoFrameTimestamp = frameHead.nTimestamp;

                    firstVideoFrameTimestamp = frameStreamMp6.firstVideoFrameTimestamp;
                    maxVideoFrameTimestamp = frameStreamMp6.maxVideoFrameTimestamp;

                    firstAudioFrameTimestamp = frameStreamMp6.firstAudioFrameTimestamp;
                    maxAudioFrameTimestamp = frameStreamMp6.maxAudioFrameTimestamp;

                    videoTimestampPerSec = frameStreamMp6.VideoTimestampPerSec;
                    audioTimestampPerSec = frameStreamMp6.AudioTimestampPerSec;

                    extAudioFrameHead = frameStreamMp6.extAudioFrameHead;
                    extVideoFrameHead = frameStreamMp6.extVideoFrameHead;

                    // For files with this magic, flag 12 is rewritten to 14 in both the struct and
                    // the buffer, keeping the stored header equal to frameHead; Type maps both
                    // flags to the same payload type.
                    if (frameStreamMp6.fileMagicFlag == "MYAV" && frameHead.streamFlag == 12)
                    {
                        frameHead.streamFlag = 14;
                        Marshal.StructureToPtr(frameHead, contentPtr, true);
                    }
                }
                //<<

                long byteNum = (long)frameHead.nByteNum;
                // Keeps byteNum + frameHeadLength within int so the cast below cannot overflow or
                // go negative.
                if (byteNum < 0 || byteNum > int.MaxValue - frameHeadLength)
                    throw new ArgumentOutOfRangeException("frameHead_content");

                length = (int)(byteNum + frameHeadLength);

                // A payload larger than the buffer forces reallocation; freeing discards the
                // header copied earlier.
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
                {
                    contentPtr = Marshal.AllocHGlobal(frame_length_max);
                    // A freshly allocated buffer has no header yet, so frameHead is written back
                    // to its start; a reused buffer already holds it from the copy above.
                    Marshal.StructureToPtr(frameHead, contentPtr, true);
                }
            }
        }

        /// <summary>
        /// Заполнить кадр
        /// </summary>
        /// <param name="content">буфер с фреймами</param>
        public void Fill(byte[] content)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;

                long byteNum = (long)frameHead.nByteNum;
                // Requires a prior FillHead (non-null buffer, header byte count set), a content
                // array holding at least nByteNum bytes, and a buffer large enough for header plus
                // payload.
                if (content == null || contentPtr == IntPtr.Zero || byteNum < 0 || byteNum > content.Length || frameHeadLength + byteNum > frame_length_max)
                    throw new ArgumentOutOfRangeException("content");

                // Payload is placed directly after the fixed header, matching the layout FillHead
                // sized the buffer for.
                IntPtr p = contentPtr + frameHeadLength;
                Marshal.Copy(content, 0, p, (int)byteNum);
                
                if (IsVideo)
                {
                    // The extended video header is parsed from the payload's start only when the
                    // payload is strictly longer than that header.
                    if (frameHead.nByteNum > extVideoFrameHeadLength)
                    {    
                        extVideoFrameHead =  (_EXT_FRAME_VIDEO_HEAD)Marshal.PtrToStructure(p, typeof(_EXT_FRAME_VIDEO_HEAD));
                        // An encode type of H264 is replaced by the one from the extended header;
                        // any other encode type from the stream is kept.
                        if (videoEncodeType == VI_VIDEO_CODEC_TYPE.H264)
                            videoEncodeType = extVideoFrameHead.szFrameInfo.nVideoEncodeType;
                    }
                }
                else if (frameHead.nByteNum > extAudioFrameHeadLength)
                {
                    // Non-video frames with a large enough payload refresh the extended audio
                    // header, which WaveFormat then reads.
                    extAudioFrameHead = (_EXT_FRAME_AUDIO_HEAD)Marshal.PtrToStructure(p, typeof(_EXT_FRAME_AUDIO_HEAD));
                }
            }
        }

        /// <summary>
        /// Создаёт копию "Себя"
        /// </summary>
        /// <returns>Копия "Себя"</returns>
        public override object Clone()
        {
            lock (isDisposed)
            {
                // A disposed frame yields null instead of a copy, so callers must check the
                // result.
                if ((bool)isDisposed)
                    return null;

                MP6Frame clone = new MP6Frame();
                CopyTo(clone);

                return clone;
            }
        }

        /// <summary>
        /// Копирует "Себя" в destStream
        /// </summary>
        /// <param name="destStream">Приемник данных</param>
        public override void CopyTo(RawFrame destFrame)
        {
            // Base state is copied first; the MP6 fields follow so the copy computes the same
            // Type, FrameTime and WaveFormat, and it shares the same FrameStream reference.
            base.CopyTo(destFrame);

            if (destFrame is MP6Frame)
            {
                ((MP6Frame)destFrame).frameHead = frameHead;
                ((MP6Frame)destFrame).extVideoFrameHead = extVideoFrameHead;
                ((MP6Frame)destFrame).extAudioFrameHead = extAudioFrameHead;
                ((MP6Frame)destFrame).firstFrameTime = firstFrameTime;
                ((MP6Frame)destFrame).firstVideoFrameTimestamp = firstVideoFrameTimestamp;
                ((MP6Frame)destFrame).maxVideoFrameTimestamp = maxVideoFrameTimestamp;
                ((MP6Frame)destFrame).firstAudioFrameTimestamp = firstAudioFrameTimestamp;
                ((MP6Frame)destFrame).maxAudioFrameTimestamp = maxAudioFrameTimestamp;
                ((MP6Frame)destFrame).audioTimestampPerSec = audioTimestampPerSec;
                ((MP6Frame)destFrame).videoTimestampPerSec = videoTimestampPerSec;                
                ((MP6Frame)destFrame).frameStream = frameStream;
            }
        }
    }
}
