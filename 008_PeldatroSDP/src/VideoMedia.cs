/*
 * Exposes video-specific values from one SDP media description: stream format, frame rate,
 * resolution, H.264/H.265 parameter sets and codec extra data. Each public property reads
 * `sdpMedia` attributes lazily on first access and caches the result in a private field, where a
 * sentinel (-1, 0 or null) means not yet parsed. The H.264 and H.265 getters share one parse
 * method per codec that fills all related fields at once, so reading one of them makes the others
 * available without another parse. ExtraData builds on these: it uses a hex fmtp config value when
 * present and otherwise joins the parameter sets, each behind the start code from BaseFrame.
 */
using System.Text.RegularExpressions;
using System;
using System.Globalization;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.CameraStream;
using VideoSource;
using System.Threading;

namespace Peldatro.SDP
{
    /// <summary>
    /// Представляет функциональность видеомедии
    /// </summary>
    public class VideoMedia : Media
    {
        /// <summary>
        /// Named capture for the leading numeric payload type, embedded in frameSizeTemplate.
        /// </summary>
        private const string payloadtype = @"(?<payloadtype>(\d+))";
        /// <summary>
        /// Matches a framesize value such as "96 640-480", giving width 640 and height 480; the
        /// pattern is anchored at the start and shared by all instances.
        /// </summary>
        private static Regex frameSizeTemplate = new Regex(string.Format(@"^{0}\s(?<width>(\d+))-(?<height>(\d+))", payloadtype), RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// -1 means the fmtp attribute has not been parsed yet; parsing replaces it with the parsed
        /// value or 0, and the same holds for sprop_max_don_diff.
        /// </summary>
        private int packetizationMode = -1;
        private int sprop_max_don_diff = -1;
        /// <summary>
        /// 0 means unparsed or unparsable, so FrameRate looks the attribute up again on each read
        /// while it stays 0.
        /// </summary>
        private int frameRate;
        /// <summary>
        /// Stays null until Resolution finds a usable attribute, so every read before then repeats
        /// the lookup.
        /// </summary>
        private VideoSource.VideoResolution resolution;
        /// <summary>
        /// These arrays stay null until the matching parse method runs, then hold the decoded
        /// Base64 bytes or an empty array when the parameter is absent.
        /// </summary>
        private byte[] sps_nal_unit_content;
        private byte[] pps_nal_unit_content;
        private byte[] sprop_vps_content;
        private byte[] sprop_sps_content;
        private byte[] sprop_pps_content;

        /// <summary>
        /// Формат видео потока
        /// </summary>
        public VideoSource.StreamFormat Format
        {
            get
            {
                // The result is cached in mediaFormat. While it stays Unknown, each read searches the
                // attributes again.
                if (mediaFormat != VideoSource.StreamFormat.Unknown)
                {
                    return mediaFormat;
                }

                int format = Convert.ToInt32(sdpMedia.Format);
                // Static RTP payload type 26 is JPEG, so no rtpmap lookup is needed; any other
                // number falls back to the rtpmap encoding-name.
                if (format == 26)
                {
                    mediaFormat = VideoSource.StreamFormat.MJPEG;
                }
                else
                {
                    // The encoding name is resolved by StreamInfo.GetFormatByName; if rtpmap or
                    // its encoding-name is missing, mediaFormat keeps its current value.
                    SDPAttribute attr = sdpMedia.FindAttribute("rtpmap");
                    if (attr != null && attr.Value.Length > 0)
                    {
                        AttributeKeyValue optAttr = attr.FindOptionalAttribut("encoding-name");
                        if (optAttr != null)
                        {
                            mediaFormat = Peldatro.CameraStream.StreamInfo.GetFormatByName(optAttr.Value);
                        }
                    }
                }

                return mediaFormat;
            }
        }
        /// <summary>
        /// Частота
        /// </summary>
        public int FrameRate
        {
            get
            {
                if (frameRate == 0)
                {
                    SDPAttribute attr = sdpMedia.FindAttribute("framerate");
                    if (attr != null && attr.Value.Length > 0)
                    {
                        try
                        {
                            // Commas become dots and the text is parsed with en-US culture, so
                            // "25,5" and "25.5" both give 25.5, which Math.Ceiling rounds up to
                            // 26; "29.97" gives 30.
                            frameRate = (int)Math.Ceiling(Convert.ToDecimal((attr.Value.Replace(',', '.')), new CultureInfo("En-US")));
                        }
                        catch (Exception ex)
                        {
                            // A bad value is published rather than thrown, leaving frameRate at 0
                            // so the property returns 0 and retries next time.
                            ExceptionManager.Publish(new DataConvertException(attr.Value, "string", "int", ex));
                        }
                    }
                }
                return frameRate;
            }
        }
        /// <summary>
        /// Разрешение
        /// </summary>
        public VideoSource.VideoResolution Resolution
        {
            get
            {
                if (resolution == null)
                {
                    // Three attributes are tried in order: x-dimensions, cliprect, framesize. A
                    // later one is read only when the earlier attribute is absent altogether, so a
                    // present but unusable x-dimensions leaves the result null for this read.
                    SDPAttribute attr = sdpMedia.FindAttribute("x-dimensions");
                    if (attr != null && attr.Value.Length > 0)
                    {
                        // x-dimensions must split into exactly two numbers, e.g. "1280,720" gives
                        // 1280 by 720; any other count is ignored.
                        string[] res = attr.Value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        if (res.Length == 2)
                        {
                            try
                            {
                                resolution = new VideoSource.VideoResolution(Convert.ToInt32(res[0]), Convert.ToInt32(res[1]));
                            }
                            catch (Exception ex)
                            {
                                // On a conversion failure the error is published and resolution
                                // stays null, so the next read tries again.
                                ExceptionManager.Publish(new DataConvertException(attr.Value, "string", "int", ex));
                            }
                        }
                    }
                    if (attr == null)
                    {
                        attr = sdpMedia.FindAttribute("cliprect");
                        if (attr != null && attr.Value.Length > 0)
                        {
                            string[] res = attr.Value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            // cliprect must carry four numbers and only the last two are used, the
                            // larger as width: "0,0,480,640" gives 640 by 480.
                            if (res.Length == 4)
                            {
                                try
                                {
                                    if (Convert.ToInt32(res[2]) > Convert.ToInt32(res[3]))
                                    {
                                        resolution = new VideoSource.VideoResolution(Convert.ToInt32(res[2]), Convert.ToInt32(res[3]));
                                    }
                                    else
                                    {
                                        resolution = new VideoSource.VideoResolution(Convert.ToInt32(res[3]), Convert.ToInt32(res[2]));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ExceptionManager.Publish(new DataConvertException(attr.Value, "string", "int", ex));
                                }
                            }
                        }
                    }
                    if (attr == null)
                    {
                        attr = sdpMedia.FindAttribute("framesize");
                        if (attr != null && attr.Value.Length > 0)
                        {
                            // A value that does not match the template leaves resolution null.
                            Match m = frameSizeTemplate.Match(attr.Value);
                            if (m != Match.Empty)
                            {
                                try
                                {
                                    resolution = new VideoSource.VideoResolution(Convert.ToInt32(m.Groups["width"].Value), Convert.ToInt32(m.Groups["height"].Value));
                                }
                                catch (Exception ex)
                                {
                                    ExceptionManager.Publish(new DataConvertException(attr.Value, "string", "int", ex));
                                }
                            }
                        }
                    }
                }

                return resolution;
            }
        }
        /// <summary>
        /// Режим пакетирования RTP | H264
        /// </summary>
        public int PacketizationMode
        {
            get
            {
                // Parsing runs only for H.264 streams; for any other format the -1 sentinel is
                // returned as is.
                if ((packetizationMode == -1) && (Format == StreamFormat.H264))
                {
                    ParseH264ExParameters();
                }
                return packetizationMode;
            }
        }
        /// <summary>
        /// Первый NAL элемент блока параметров последовательности кадров SPS (sequence parameter set) (H264)
        /// </summary>
        public byte[] Sps_Nal_Unit_Content
        {
            get
            {
                // For non-H.264 streams this returns null; after parsing it is never null, only
                // empty when the parameter was absent.
                if ((sps_nal_unit_content == null) && (Format == StreamFormat.H264))
                {
                    ParseH264ExParameters();
                }
                return sps_nal_unit_content;
            }
        }
        /// <summary>
        /// Второй NAL элемент SPS содержит блок параметров, описающих изображение (picture paramter set) (H264)
        /// </summary>
        public byte[] Pps_Nal_Unit_Content
        {
            get
            {
                if ((pps_nal_unit_content == null) && (Format == StreamFormat.H264))
                {
                    ParseH264ExParameters();
                }
                return pps_nal_unit_content;
            }
        }
        /// <summary>
        /// Блок параметров, описывающих видеопоследовательность (video permater set) (H265)
        /// </summary>
        public byte[] Sprop_Vps_Content
        {
            get
            {
                // For non-H.265 streams the null field is returned; after ParseH265ExParameters it
                // is at least an empty array.
                if ((sprop_vps_content == null) && (Format == StreamFormat.H265))
                {
                    ParseH265ExParameters();
                }
                return sprop_vps_content;
            }
        }
        /// <summary>
        /// Блок параметров, описывающих последовательность изображений (sequence parameter set) (H265)
        /// </summary>
        public byte[] Sprop_Sps_Content
        {
            get
            {
                if ((sprop_sps_content == null) && (Format == StreamFormat.H265))
                {
                    ParseH265ExParameters();
                }
                return sprop_sps_content;
            }
        }
        /// <summary>
        /// Блок, описывающий изображение (picture parameter set) (H265)
        /// </summary>
        public byte[] Sprop_Pps_Content
        {
            get
            {
                if ((sprop_pps_content == null) && (Format == StreamFormat.H265))
                {
                    ParseH265ExParameters();
                }
                return sprop_pps_content;
            }
        }
        /// <summary>
        /// Характеризует порядок, в котором дескрипторы Network Abstraction Layer (NAL) представлены в потоке и, таким образом, они
        /// отличаются от порядка передачи NAL. (H265)
        /// </summary>
        public int Sprop_Max_Don_Diff
        {
            get
            {
                // Parsing turns the -1 sentinel into the fmtp value or 0, so this branch runs once
                // per H.265 stream.
                if ((sprop_max_don_diff == -1) && (Format == StreamFormat.H265))
                {
                    ParseH265ExParameters();
                }
                return sprop_max_don_diff;
            }
        }
        /// <summary>
        /// Cached extra data: null until ExtraData first runs, then the hex config bytes or, if
        /// those are empty, the built parameter-set sequence.
        /// </summary>
        private byte[] config;
        /// <summary>
        /// Возвращает ExtraData в зависимости от формата потока
        /// </summary>
        public byte[] ExtraData
        {
            get
            {
                // ParseProfileParameters leaves config non-null, so the checks below decide by
                // length whether a config value was present.
                if (config == null)
                {
                    ParseProfileParameters();
                }
                if ((config == null) || (config.Length == 0))
                {
                    // Without a config value, H.264 and H.265 streams build extra data from their
                    // parameter sets; if the build returns null, config is null again and the next
                    // read repeats the whole lookup.
                    if (Format == StreamFormat.H264)
                    {
                        config = CreateH264ExtraData();
                    }
                }
                if ((config == null) || (config.Length == 0))
                {
                    if (Format == StreamFormat.H265)
                    {
                        config = CreateH265ExtraData();
                    }
                }

                return config;
            }
        }

        /// <summary>
        /// Only passes sdpMedia to the base; all parsing is deferred to the property getters.
        /// </summary>
        public VideoMedia(SDPMedia sdpMedia)
            : base(sdpMedia)
        {
        }

        /// <summary>
        /// Reads sprop-parameter-sets and packetization-mode from the fmtp attribute in one pass,
        /// so the three H.264 getters share one parse.
        /// </summary>
        private void ParseH264ExParameters()
        {
            try
            {
                SDPAttribute attribute = sdpMedia.FindAttribute("fmtp");
                if (attribute != null)
                {
                    AttributeKeyValue optAttr = attribute.FindOptionalAttribut("sprop-parameter-sets");
                    if (optAttr != null)
                    {
                        // The value is a comma-separated Base64 list: the first entry becomes the
                        // SPS, the second the PPS, and further entries are ignored.
                        var s = optAttr.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (s.Length > 0)
                        {
                            sps_nal_unit_content = Convert.FromBase64String(s[0]);
                            if (s.Length > 1)
                            {
                                pps_nal_unit_content = Convert.FromBase64String(s[1]);
                            }
                        }
                    }
                    optAttr = attribute.FindOptionalAttribut("packetization-mode");
                    if (optAttr != null)
                    {
                        packetizationMode = Convert.ToInt32(optAttr.Value);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                //do nothing
            }
            catch (Exception ex)
            {
                // Bad Base64 or a non-numeric packetization mode is rethrown wrapped; the finally
                // block fills defaults before the exception leaves, so a later read does not parse
                // again.
                throw new SdpParamParsingException("H.264 parameters", "video", ex);
            }
            finally
            {
                // Empty arrays and mode 0 mark the parse as done even when fmtp or a parameter is
                // missing, which stops the getters from calling this method again.
                if (sps_nal_unit_content == null)
                {
                    sps_nal_unit_content = new byte[0];
                }
                if (pps_nal_unit_content == null)
                {
                    pps_nal_unit_content = new byte[0];
                }
                if (packetizationMode == -1)
                {
                    packetizationMode = 0;
                }
            }
        }

        /// <summary>
        /// Follows the H.264 parse but reads the separate sprop-vps, sprop-sps, sprop-pps and
        /// sprop-max-don-diff keys, each a single Base64 or integer value.
        /// </summary>
        private void ParseH265ExParameters()
        {
            try
            {
                SDPAttribute attribute = sdpMedia.FindAttribute("fmtp");
                if (attribute != null)
                {
                    AttributeKeyValue optAttr = attribute.FindOptionalAttribut("sprop-vps");
                    if (optAttr != null)
                    {
                        sprop_vps_content = Convert.FromBase64String(optAttr.Value);
                    }
                    optAttr = attribute.FindOptionalAttribut("sprop-sps");
                    if (optAttr != null)
                    {
                        sprop_sps_content = Convert.FromBase64String(optAttr.Value);
                    }
                    optAttr = attribute.FindOptionalAttribut("sprop-pps");
                    if (optAttr != null)
                    {
                        sprop_pps_content = Convert.FromBase64String(optAttr.Value);
                    }
                    optAttr = attribute.FindOptionalAttribut("sprop-max-don-diff");
                    if (optAttr != null)
                    {
                        sprop_max_don_diff = Convert.ToInt32(optAttr.Value);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                //do nothing
            }
            catch (Exception ex)
            {
                // Any decoding or number failure is rethrown wrapped, after the finally block
                // below has set the defaults.
                throw new SdpParamParsingException("H.265 parameters", "video", ex);
            }
            finally
            {
                // Empty arrays and 0 keep the H.265 getters from parsing again once this has run.
                if (sprop_vps_content == null)
                {
                    sprop_vps_content = new byte[0];
                }
                if (sprop_sps_content == null)
                {
                    sprop_sps_content = new byte[0];
                }
                if (sprop_pps_content == null)
                {
                    sprop_pps_content = new byte[0];
                }
                if (sprop_max_don_diff == -1)
                {
                    sprop_max_don_diff = 0;
                }
            } 
        }

        /// <summary>
        /// Builds one buffer holding SPS then PPS. Each unit is preceded by
        /// BaseFrame.h264FirstNalStartCode unless ToolsClass.Compare returns true for that code at
        /// the unit's offset 0. The first pass sums the length and the second copies, so both
        /// passes must make the same choices or the copies overrun the buffer.
        /// </summary>
        private byte[] CreateH264ExtraData()
        {
            byte[] extraData = null;
            bool spsContains = false, ppsContains = false;
            int length = 0;
            if (Sps_Nal_Unit_Content != null)
            {
                // Example: a 10-byte SPS and a 4-byte PPS that both need the start code give 14
                // bytes plus two start-code lengths.
                length += Sps_Nal_Unit_Content.Length;
                spsContains = ToolsClass.Compare(Sps_Nal_Unit_Content, BaseFrame.h264FirstNalStartCode, 0);
                if (!spsContains)
                {
                    length += BaseFrame.h264FirstNalStartCode.Length;
                }
            }
            if (Pps_Nal_Unit_Content != null)
            {
                length += Pps_Nal_Unit_Content.Length;
                ppsContains = ToolsClass.Compare(Pps_Nal_Unit_Content, BaseFrame.h264FirstNalStartCode, 0);
                if (!ppsContains)
                {
                    length += BaseFrame.h264FirstNalStartCode.Length;
                }
            }
            // When the summed length is 0, null is returned, which ExtraData treats as no data.
            if (length > 0)
            {
                extraData = new byte[length];
                int index = 0;
                if (Sps_Nal_Unit_Content != null)
                {
                    if (!spsContains)
                    {
                        Buffer.BlockCopy(BaseFrame.h264FirstNalStartCode, 0, extraData, index, BaseFrame.h264FirstNalStartCode.Length);
                        index += BaseFrame.h264FirstNalStartCode.Length;
                    }
                    Buffer.BlockCopy(Sps_Nal_Unit_Content, 0, extraData, index, Sps_Nal_Unit_Content.Length);
                    index += Sps_Nal_Unit_Content.Length;
                }
                if (Pps_Nal_Unit_Content != null)
                {
                    if (!ppsContains)
                    {
                        Buffer.BlockCopy(BaseFrame.h264FirstNalStartCode, 0, extraData, index, BaseFrame.h264FirstNalStartCode.Length);
                        index += BaseFrame.h264FirstNalStartCode.Length;
                    }
                    Buffer.BlockCopy(Pps_Nal_Unit_Content, 0, extraData, index, Pps_Nal_Unit_Content.Length);
                    index += Pps_Nal_Unit_Content.Length;
                }
            }
            return extraData;
        }

        /// <summary>
        /// Does the same two-pass build for H.265 in VPS, SPS, PPS order, using the start-code
        /// constant from BaseFrame.
        /// </summary>
        private byte[] CreateH265ExtraData()
        {
            byte[] extraData = null;
            bool vpsContains = false, spsContains = false, ppsContains = false;
            int length = 0;
            if (Sprop_Vps_Content != null)
            {
                length += Sprop_Vps_Content.Length;
                vpsContains = ToolsClass.Compare(Sprop_Vps_Content, BaseFrame.h264FirstNalStartCode, 0);
                if (!vpsContains)
                {
                    length += BaseFrame.h264FirstNalStartCode.Length;
                }
            }
            if (Sprop_Sps_Content != null)
            {
                length += Sprop_Sps_Content.Length;
                spsContains = ToolsClass.Compare(Sprop_Sps_Content, BaseFrame.h264FirstNalStartCode, 0);
                if (!spsContains)
                {
                    length += BaseFrame.h264FirstNalStartCode.Length;
                }
            }
            if (Sprop_Pps_Content != null)
            {
                length += Sprop_Pps_Content.Length;
                ppsContains = ToolsClass.Compare(Sprop_Pps_Content, BaseFrame.h264FirstNalStartCode, 0);
                if (!ppsContains)
                {
                    length += BaseFrame.h264FirstNalStartCode.Length;
                }
            }
            if (length > 0)
            {
                extraData = new byte[length];
                // Each call writes one unit at the given index and returns where the next one
                // starts, chaining the three writes in order.
                int index = AddUnitToExtraData(extraData, 0, Sprop_Vps_Content, vpsContains);
                index = AddUnitToExtraData(extraData, index, Sprop_Sps_Content, spsContains);
                index = AddUnitToExtraData(extraData, index, Sprop_Pps_Content, ppsContains);
            }
            return extraData;
        }

        /// <summary>
        /// Writes the start code (skipped when isStartCodeContains is true) and then the unit at
        /// init_index, returning the index just past them. A null unit writes nothing and returns
        /// init_index unchanged. The caller must have sized extraData for every write.
        /// </summary>
        private int AddUnitToExtraData(byte[] extraData, int init_index, byte[] unit, bool isStartCodeContains)
        {
            int index = init_index;
            if (unit != null)
            {
                if (!isStartCodeContains)
                {
                    Buffer.BlockCopy(BaseFrame.h264FirstNalStartCode, 0, extraData, index, BaseFrame.h264FirstNalStartCode.Length);
                    index += BaseFrame.h264FirstNalStartCode.Length;
                }
                Buffer.BlockCopy(unit, 0, extraData, index, unit.Length);
                index += unit.Length;
            }
            return index;
        }

        /// <summary>
        /// Decodes the fmtp config value as a hex string, two characters per byte: "1210" gives
        /// 0x12 and 0x10.
        /// </summary>
        private void ParseProfileParameters()
        {
            try
            {
                SDPAttribute attribute = sdpMedia.FindAttribute("fmtp");

                if (attribute != null)
                {
                    AttributeKeyValue optAttr = attribute.FindOptionalAttribut("config");
                    if (optAttr != null && optAttr.Value.Length > 0)
                    {
                        // Integer division drops a trailing odd character: "abc" gives one byte,
                        // taken from "ab".
                        int dataLength = optAttr.Value.Length / 2;
                        config = new byte[dataLength];
                        for (int i = 0; i < dataLength; i++)
                        {
                            config[i] = (byte)Convert.ToInt32(optAttr.Value.Substring(i * 2, 2), 16);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                //do nothing
            }
            catch (Exception ex)
            {
                // A non-hex pair stops the loop and is rethrown wrapped as a config parsing error.
                throw new SdpParamParsingException("config", "video", ex);
            }
            finally
            {
                // An absent or empty config value leaves an empty array, which ExtraData reads as
                // missing and replaces with the parameter-set build.
                if (config == null)
                {
                    config = new byte[0];
                }
            }
        }
    }
}
