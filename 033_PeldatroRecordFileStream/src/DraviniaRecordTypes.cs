/*
 * Describes the header of a record file. DRAVINIA_FILE_HEAD_STORE is the marshaled binary block,
 * made of a beginning part, an end part and a padding array, and DRAVINIA_FILE_HEAD wraps it with
 * readable properties. Its constructor turns each occupied stream slot into a
 * DRAVINIA_STREAM_HEAD. The properties search those heads for the first video or audio stream to
 * report resolution, format, encoding and wave format. The end part's totals and timestamps are
 * passed through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Runtime.InteropServices;
using VideoSource;
using DirectShowLib;
using Peldatro.DirectShowFilterInterfaces;

namespace Peldatro.RecordFileStream
{       
    public struct DRAVINIA_FILE_HEAD_STORE
    {
        public DRAVINIA_FILE_HEAD_STORE_BEG beg_head;
        public DRAVINIA_FILE_HEAD_STORE_END end_head;

        /// <summary>
        /// Padding after the end part, marshaled as exactly
        /// DRAVINIA_FILE_HEAD_STORE_END_RESERVE_LENGTH bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst =
            DraviniaRecordConstant.DRAVINIA_FILE_HEAD_STORE_END_RESERVE_LENGTH)]
        public byte[] reserve;

        /// <summary>
        /// dummy is never read; the constructor exists to fill the fixed-size arrays, which the
        /// marshaler expects to hold exactly SizeConst elements. Versions are clamped, major to
        /// 0..1 and minor to 0, so a versionMajor of 3 becomes 1 and -2 becomes 0.
        /// </summary>
        public DRAVINIA_FILE_HEAD_STORE(bool dummy, int versionMajor = 1, int versionMinor = 0)
        {
            this.beg_head = new DRAVINIA_FILE_HEAD_STORE_BEG();
                beg_head.VersionMajor = (byte)Math.Min(Math.Max(versionMajor, 0), 1);
                beg_head.VersionMinor = (byte)Math.Min(Math.Max(versionMinor, 0), 0);                
                beg_head.reserve = new byte[DraviniaRecordConstant.DRAVINIA_FILE_HEAD_STORE_BEG_RESERVE_LENGTH];

            this.end_head = new DRAVINIA_FILE_HEAD_STORE_END();
                reserve = new byte[DraviniaRecordConstant.DRAVINIA_FILE_HEAD_STORE_END_RESERVE_LENGTH];
        }
    }
    
    public class DRAVINIA_FILE_HEAD 
    {
        /// <summary>
        /// Most properties read this on every call; only Resolution and WaveFormat are cached.
        /// </summary>
        public DRAVINIA_FILE_HEAD_STORE storeHead;
        private VideoResolution videoResolution = null;
        private WaveFormatEx waveFormatEx = null;

        public List<DRAVINIA_STREAM_HEAD> streamHeads = new List<DRAVINIA_STREAM_HEAD>();

        public string IP
        {
            get {
                return new IPAddress(storeHead.beg_head.ip).ToString();
            }
        }

        public int Channel
        {
            get { return storeHead.beg_head.channel; }
        }

        public string DeviceName
        {
            get { 
                // The device name is a zero-padded UTF-16 buffer; removing the NUL characters
                // leaves only the text.
                return System.Text.Encoding.Unicode.GetString(storeHead.beg_head.device_name).Replace("\0", "");
            }
        }

        public int VersionMajor
        {
            get { return storeHead.beg_head.VersionMajor; }
        }

        public int VersionMinor
        {
            get { return storeHead.beg_head.VersionMinor; }
        }

        public VideoResolution Resolution
        {
            get
            {
                // Cached once a video stream is found; with no video stream it stays null, and
                // each call searches again.
                if (videoResolution == null)
                {
                    foreach (DRAVINIA_STREAM_HEAD streamHead in streamHeads)
                    {
                        if (streamHead.storeHead.is_video)
                        {
                            videoResolution = new VideoResolution(
                                streamHead.storeHead.video_width,
                                streamHead.storeHead.video_height);
                            break;
                        }
                    }                                    
                }
                return videoResolution;
            }
        }

        public StreamFormat VideoFormat
        {
            get
            {
                // This and the properties after it take the first matching stream in slot order,
                // and report NONE or 0 when none exists.
                foreach (DRAVINIA_STREAM_HEAD streamHead in streamHeads)
                {
                    if (streamHead.storeHead.is_video)
                    {
                        return streamHead.Format;
                    }
                }
                return StreamFormat.NONE;
            }
        }

        public StreamFormat AudioFormat
        {
            get
            {
                foreach (DRAVINIA_STREAM_HEAD streamHead in streamHeads)
                {
                    if (!streamHead.storeHead.is_video)
                    {
                        return streamHead.Format;
                    }
                }
                return StreamFormat.NONE;
            }
        }

        public int VideoEncodeType
        {
            get    
            {
                foreach (DRAVINIA_STREAM_HEAD streamHead in streamHeads)
                {
                    if (streamHead.storeHead.is_video)
                    {
                        return streamHead.EncodeType;
                    }
                }
                return 0; 
            }
        }

        public int AudioEncodeType
        {
            get
            {
                foreach (DRAVINIA_STREAM_HEAD streamHead in streamHeads)
                {
                    if (!streamHead.storeHead.is_video)
                    {
                        return streamHead.EncodeType;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// В случае если не будет найден стрим аудио, то информация о волне будет дефолтная
        /// </summary>
        public WaveFormatEx WaveFormat
        {
            get
            {
                // Built on first access and then reused, so later edits to streamHeads are not
                // reflected. With no audio stream, the default WaveFormatEx is returned.
                if (waveFormatEx == null)
                {
                    waveFormatEx = new WaveFormatEx();

                    foreach (DRAVINIA_STREAM_HEAD streamHead in streamHeads)
                    {
                        // There is no break, so if several audio streams exist, the last one's
                        // values remain.
                        if (!streamHead.storeHead.is_video)
                        {
                            waveFormatEx.wBitsPerSample = (short)(streamHead.storeHead.audio_bits_per_sample);
                            waveFormatEx.nChannels = (short)(streamHead.storeHead.audio_channels);
                            waveFormatEx.nSamplesPerSec = streamHead.storeHead.audio_samples_per_sec;
                            // Bytes per sample, rounded up, times channels: 16-bit stereo gives
                            // 2*2 = 4, and 4-bit mono gives ceil(0.5)*1 = 1.
                            waveFormatEx.nBlockAlign = (short)(Math.Ceiling((double)waveFormatEx.wBitsPerSample / 8) * waveFormatEx.nChannels);

                            // Only A-law, mu-law and G.726 set a format tag; other audio formats
                            // keep the default tag.
                            if (streamHead.Format == StreamFormat.PCMA)
                            {
                                waveFormatEx.wFormatTag = (short)(DirectShowConstants.AUDIO_ALAW_FORMATTAG);
                            }
                            else if (streamHead.Format == StreamFormat.PCMU)
                            {
                                waveFormatEx.wFormatTag = (short)(DirectShowConstants.AUDIO_ULAW_FORMATTAG);
                            }
                            else if (streamHead.Format == StreamFormat.G726)
                            {
                                waveFormatEx.wFormatTag = (short)(DirectShowConstants.AUDIO_G726_FORMATTAG);
                            }
                        }
                    }
                }
                return waveFormatEx;

            }
        }

        public DateTime LastVideoFrameTimestamp
        {
            get
            {
                // The stored value is decoded with DateTime.FromBinary, which restores both the
                // ticks and the DateTimeKind.
                return DateTime.FromBinary(storeHead.end_head.last_video_frame_timestamp);
            }
        }

        public DateTime LastAudioFrameTimestamp
        {
            get
            {
                return DateTime.FromBinary(storeHead.end_head.last_audio_frame_timestamp);
            }
        }

        public int AudioFramesTotalCount
        {
            get
            {
                return storeHead.end_head.audioFramesTotalCount;
            }
        }

        public int VideoFramesTotalCount
        {
            get
            {
                return storeHead.end_head.videoFramesTotalCount;
            }
        }

        public int IntraFramesTotalCount
        {
            get
            {
                return storeHead.end_head.intraFramesTotalCount;
            }
        }

        public int GopGroupSize
        {
            get
            {
                return storeHead.end_head.gopGroupSize;
            }
        }

        public DRAVINIA_FILE_HEAD(DRAVINIA_FILE_HEAD_STORE storeHead)
        {
            this.storeHead = storeHead;

            // A slot counts as a stream only when it has a video width or an audio sample rate.
            // All-zero slots are skipped, so streamHeads can be shorter than the stored array.
            foreach (DRAVINIA_STREAM_HEAD_STORE item in storeHead.beg_head.streams)
            {               
                if (item.video_width != 0 || item.audio_samples_per_sec != 0)
                {
                    streamHeads.Add(new DRAVINIA_STREAM_HEAD(item));
                }
            }            
        }             
    }

    public class DRAVINIA_STREAM_HEAD
    {
        public DRAVINIA_STREAM_HEAD_STORE storeHead;

        public StreamFormat Format
        {
            get {
                // Names starting with BS_ all map to PELDATRO. Any other name must match a
                // StreamFormat member exactly, or Enum.Parse throws ArgumentException, and a name
                // under three characters makes Substring throw.
                string formatStr = System.Text.Encoding.Unicode.GetString(storeHead.format).Replace("\0", "");
                if (formatStr.Substring(0, 3) == "BS_") return StreamFormat.PELDATRO;
                return (StreamFormat)Enum.Parse(typeof(StreamFormat), formatStr);
            }
        }

        public int EncodeType
        {
            get
            {
                string formatStr = System.Text.Encoding.Unicode.GetString(storeHead.format).Replace("\0", "");
                // For BS_ names, the digits after the prefix are the encode type, so BS_12 gives
                // 12; other formats give 0.
                if (formatStr.Substring(0, 3) == "BS_") return Convert.ToInt32(formatStr.Substring(3));
                return 0;
            }
        }

        public DRAVINIA_STREAM_HEAD(DRAVINIA_STREAM_HEAD_STORE storeHead)
        {
            this.storeHead = storeHead;
        }
    }
}
