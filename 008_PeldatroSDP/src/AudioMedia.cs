/*
 * Derives audio codec details from an SDP media block by reading its rtpmap and fmtp attributes
 * through the Media base class. Format is the entry point: it matches the rtpmap against a regex
 * and picks a StreamFormat. As side effects it fills SamplesPerSec, the channel count, bitrate,
 * Mode, config bytes and SpecificParameters. If that finds nothing, it falls back to the numeric
 * payload type and then to a name lookup. Bitrate, Channels and Config share these lazily filled
 * fields, so their results depend on whether Format was read first.
 */
using System;
using System.Text.RegularExpressions;
using VideoSource;
using Peldatro.CameraStream;
using Microsoft.ApplicationBlocks.ExceptionManagement;


namespace Peldatro.SDP
{
    /// <summary>
    /// Holds the AMR fmtp values read by ParseAmrSpecificParameters; a key absent from fmtp leaves
    /// its field at 0.
    /// </summary>
    public class AmrSpecificParameters
    {
        public byte OctetAlign;
        public byte Crc;
        public byte RobustSorting;
        public int DecodeBuf;
    }

    /// <summary>
    /// Summary description for AudioMedia.
    /// </summary>
    public class AudioMedia : Media
    {
        /// <summary>
        /// Anchored at the start: for "97 AMR/8000/1" it captures payloadType 97, codec AMR,
        /// samplerate 8000 and channels 1. The channels part is optional.
        /// </summary>
        private static Regex rtpmapTemplate = new Regex(@"^(?<payloadType>\d+){1}\s(?<codec>[\w\-]+)/(?<samplerate>\d+){1}(/(?<channels>\d+))?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        //Line no 1:  <rtpmap:> <payload type> <codec name> [/<maxptime>] [/<ptime>] [/<rate>] [/<channels>] - m=audio line

        private int bitRate = -1;
        private byte[] config;
        /// <summary>
        /// -1 means not yet determined; Channels replaces it with 0 or a parsed count on first
        /// read.
        /// </summary>
        private int channels = -1;

        /// <summary>
        /// bitRate is assigned only while Format or ParseMpeg4Generic runs, so read Format first to
        /// get a codec-derived or fmtp bitrate instead of Bandwidth.
        /// </summary>
        public int Bitrate
        {
            get
            {
                if ( bitRate == -1 )
                    return Bandwidth;

                return bitRate;
            }
        }

        public StreamFormat Format
        {
            get
            {
                // The result is cached in mediaFormat only once a format is found; while it stays
                // Unknown, every read parses the rtpmap again and repeats its side effects.
                if ( mediaFormat == StreamFormat.Unknown )
                {
                    SDPAttribute attrubute = sdpMedia.FindAttribute("rtpmap");
                    if ( ( attrubute != null ) && ( attrubute.Value.Length > 0 ) )
                    {
                        Match mRate = rtpmapTemplate.Match(attrubute.Value);

                        if ( mRate.Success && ( mRate.Groups["codec"].Value.Length > 0 ) )
                        {
                            switch ( mRate.Groups["codec"].Value.ToUpper() )
                            {
                                // For "97 MPEG4-GENERIC/44100/2", mediaFormat is set inside
                                // ParseMpeg4Generic, and only when the fmtp mode contains AAC.
                                case "MPEG4-GENERIC":
                                    ParseMpeg4Generic(attrubute.Value);
                                    break;
                                case "PCMA":
                                    mediaFormat = StreamFormat.PCMA;
                                    break;
                                case "PCMU":
                                    mediaFormat = StreamFormat.PCMU;
                                    break;
                                case "L16":
                                    mediaFormat = StreamFormat.L16;
                                    this.channels = 1;
                                    break;
                                case "AMR":
                                    mediaFormat = StreamFormat.AMR;
                                    this.channels = 1;
                                    ParseAmrSpecificParameters();
                                    break;
                                default:
                                    // Names starting with G726, such as "G726-32", map to RtpData
                                    // with bitrate 32 * 1000 = 32000; the length check keeps
                                    // Substring(0, 4) in range.
                                    if ((mRate.Groups["codec"].Value.Length > 3) && (mRate.Groups["codec"].Value.ToUpper().Substring(0, 4) =="G726"))
                                    {
                                        mediaFormat = StreamFormat.RtpData;
                                        bitRate = GetBitrateFromCodecDefinition(mRate.Groups["codec"].Value);
                                    }
                                    break;
                            }

                            // This is the only place SamplesPerSec is set, e.g. 44100 from
                            // "/44100/2"; it stays 0 until Format matches an rtpmap.
                            if ( mRate.Groups["samplerate"].Value.Length > 0 )
                                SamplesPerSec = Convert.ToInt32( mRate.Groups["samplerate"].Value );

                            // Runs after the switch, so an explicit count such as the 2 in
                            // "/44100/2" overrides the 1 preset for L16 or AMR.
                            if ( mRate.Groups["channels"].Value.Length > 0 )
                                this.channels = Convert.ToInt32( mRate.Groups["channels"].Value );
                        }
                    }
                }

                // Reached when rtpmap is absent, unmatched or names an unlisted codec; static
                // payload types 0 and 8 give PCMU and PCMA. A non-numeric or empty Format string
                // makes Convert.ToInt32 throw.
                if ( mediaFormat == StreamFormat.Unknown )
                {
                    switch ( Convert.ToInt32( sdpMedia.Format ) )
                    {
                        case 0:
                            mediaFormat = StreamFormat.PCMU;
                            break;
                        case 8:
                            mediaFormat = StreamFormat.PCMA;
                            break;
                        default:
                            SDPAttribute attribute = sdpMedia.FindAttribute( "rtpmap" );
                            if ( ( attribute != null ) && ( attribute.Value.Length > 0 ) )
                            {
                                // The payload number before the first space is skipped, so str[0]
                                // is the bare codec name.
                                String[] str = attribute.Value.Substring(attribute.Value.IndexOf(' ') + 1).Split(new char[]{'/'}, StringSplitOptions.RemoveEmptyEntries);
                                // For "9 G722/8000", str is ["G722", "8000"]; the name goes to
                                // GetFormatByName and, having no dash, yields bitrate 0.
                                if ((str.Length > 0) && (str[0] != null))
                                {
                                    mediaFormat = Peldatro.CameraStream.StreamInfo.GetFormatByName(str[0]);
                                    bitRate = GetBitrateFromCodecDefinition(str[0]);
                                }
                            }
                            break;
                    }
                }

                return mediaFormat;
            }
        }

        public int Channels
        {
            get
            {
                if ( channels == -1 )
                {
                    // Storing 0 before the lookup means the attribute is read only once; a missing
                    // rtpmap or a bad value leaves 0, and a later Format read can still overwrite
                    // it.
                    channels = 0;
                    SDPAttribute attrubute = sdpMedia.FindAttribute("rtpmap");
                    if ( ( attrubute != null ) && ( attrubute.Value.Length > 0 ) )
                    {
                        // encoding-parameters is the fourth rtpmap token: "97
                        // MPEG4-GENERIC/44100/2" gives "2".
                        AttributeKeyValue keyValue = attrubute.FindOptionalAttribut( "encoding-parameters" );
                        if ( keyValue != null )
                        {
                            try
                            {
                                channels = Convert.ToInt32(keyValue.Value);
                            }
                            catch (Exception ex)
                            {
                                ExceptionManager.Publish(new DataConvertException(keyValue.Value, "string", "int", ex));
                            }
                        }
                    }
                }

                return channels;
            }
        }

        public int SamplesPerSec
        {
            get;
            private set;
        }

        public byte[] Config
        {
            get
            {
                // Reading Format here may parse the fmtp and fill config. Null is returned when
                // the format stays Unknown; otherwise the method returns whatever config holds,
                // which stays null for codecs other than MPEG4-GENERIC.
                if ((config == null) && (Format == StreamFormat.Unknown ))
                    return null;
                return config;
            }
        }
        public string Mode
        {
            get;
            private set;
        }


        public AudioMedia(SDPMedia sdpMedia)
            : base(sdpMedia)
        {
        }

        /// <summary>
        /// Reads mode, config and bitrate from the fmtp parameters, e.g.
        /// "mode=AAC-hbr;config=1210;bitrate=64000". Any failure other than ThreadAbortException is
        /// rethrown as SdpParamParsingException.
        /// </summary>
        private void ParseMpeg4Generic( string rtpmapText )
        {
            try
            {
                try
                {
                    SDPAttribute attributeFmtp = sdpMedia.FindAttribute( "fmtp" );
                    if ( ( attributeFmtp != null ) && ( attributeFmtp.Value.Length > 0 ) )
                    {
                        AttributeKeyValue keyValue = attributeFmtp.FindOptionalAttribut("mode");
                        if ( keyValue != null )
                        {
                            Mode = keyValue.Value;
                            if ( keyValue.Value.ToUpper().Contains("AAC"))
                                mediaFormat = StreamFormat.AAC;
                        }
                        keyValue = attributeFmtp.FindOptionalAttribut("config");
                        if ( ( keyValue != null ) && ( keyValue.Value.Length > 0 ) )
                        {
                            // Config is hex at two characters per byte: "1210" gives the 2 bytes
                            // 0x12 and 0x10. Integer division drops an odd trailing character, and
                            // a non-hex pair throws.
                            int statsLen = keyValue.Value.Length /2;

                            config = new byte[statsLen];
                            for ( int i = 0; i < statsLen; i++ )
                                config[i] = (byte)Convert.ToInt32( keyValue.Value.Substring( i * 2, 2 ), 16 );
                        }
                        keyValue = attributeFmtp.FindOptionalAttribut("bitrate");
                        if ( ( keyValue != null ) && ( keyValue.Value.Length > 0 ) )
                        {
                            bitRate = Convert.ToInt32( keyValue.Value );
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    throw new SdpParamParsingException("Mpeg4-Generic parameters", "audio", ex);
                }
            }
            finally 
            {
                // Leaves an empty array rather than null when there is no config key or parsing
                // failed.
                if (config == null)
                    config = new byte[0];
            }
        }

        private void ParseAmrSpecificParameters()
        {
            try
            {


                SDPAttribute attributeFmtp = sdpMedia.FindAttribute("fmtp");
                if ((attributeFmtp != null) && (attributeFmtp.Value.Length > 0))
                {
                    // SpecificParameters is attached before any value is converted, so a
                    // conversion failure leaves a partly filled object in place.
                    AmrSpecificParameters amrSpecParam = new AmrSpecificParameters();
                    this.SpecificParameters = amrSpecParam;
                    AttributeKeyValue keyValue = attributeFmtp.FindOptionalAttribut("octet-align");
                    if (keyValue != null)
                    {
                        // "octet-align=1" gives 1; a value above 255 or a non-numeric value throws
                        // and is wrapped below.
                        amrSpecParam.OctetAlign = Convert.ToByte(keyValue.Value);
                    }
                    keyValue = attributeFmtp.FindOptionalAttribut("crc");
                    if (keyValue != null)
                    {
                        amrSpecParam.Crc = Convert.ToByte(keyValue.Value);
                    }
                    keyValue = attributeFmtp.FindOptionalAttribut("robust-sorting");
                    if (keyValue != null)
                    {
                        amrSpecParam.RobustSorting = Convert.ToByte(keyValue.Value);
                    }
                    keyValue = attributeFmtp.FindOptionalAttribut("decode_buf");
                    if (keyValue != null)
                    {
                        amrSpecParam.DecodeBuf = Convert.ToInt32(keyValue.Value);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new SdpParamParsingException("AMR specific parameters", "audio", ex);
            }
        }

        /// <summary>
        /// Maps a format to an RTP payload number: 0 and 8 are the static RTP/AVP numbers for PCMU
        /// and PCMA, RtpData uses 98, and any other format yields -1.
        /// </summary>
        public static int GetPayloadType(StreamFormat format)
        {
            if (format == StreamFormat.PCMU)
                return 0;
            if (format == StreamFormat.PCMA)
                return 8;
            if (format == StreamFormat.RtpData)
                return 98;

            return -1;
        }

        /// <summary>
        /// Treats the digits after the first dash as kilobits: "G726-40" gives 40000. No dash gives
        /// 0, and a non-numeric tail such as "GENERIC" is published as DataConvertException and
        /// also gives 0.
        /// </summary>
        private int GetBitrateFromCodecDefinition(string codecDefinition)
        {
            int dashIndex = codecDefinition.IndexOf("-");

            if (dashIndex > -1)
                try
                {
                    return  Convert.ToInt32(codecDefinition.Substring(dashIndex + 1)) * 1000;
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new DataConvertException(codecDefinition.Substring(dashIndex + 1), "string", "int", ex));
                }
            return 0;
        }


    }
}
