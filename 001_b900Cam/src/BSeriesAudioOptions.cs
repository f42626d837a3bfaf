/*
 * Extends the shared audio options with a bitrate and input and output volumes, and converts
 * between them and a device's reply. CreateFromDeviceResponse starts from the defaults of the
 * parameterless constructor, overwrites only the fields whose keys appear in the reply table, and
 * derives the bitrate from the codec and the sampling rate. AudioFormatFromString and
 * AudioFormatToString map the device's codec names to StreamFormat values and back. Clone goes
 * through the protected copy constructor.
 */
namespace b900Cam
{
	using Peldatro;
	using System;
	using System.Collections;
    using VideoSource;
    
    public class BSeriesAudioOptions:AudioOptions
    {
        protected uint audioBitrate;
        protected byte audioInVolume;
        protected byte audioOutVolume;

        public virtual uint AudioBitrate
        {
            get { return this.audioBitrate; }
            set { this.audioBitrate = value; }
        }
        public virtual byte AudioInVolume
        {
            get { return this.audioInVolume; }
            set { this.audioInVolume = value; }
        }
        public virtual byte AudioOutVolume
        {
            get { return this.audioOutVolume; }
            set { this.audioOutVolume = value; }
        }

        protected BSeriesAudioOptions(BSeriesAudioOptions clone)
            : base(clone)
        {
            this.audioBitrate = clone.audioBitrate;
            this.audioInVolume = clone.audioInVolume;
            this.audioOutVolume = clone.audioOutVolume;
        }

        /// <summary>
        /// Defaults used whenever a setting is not supplied: a bitrate of 16000 and both volumes at
        /// 10; CreateFromDeviceResponse keeps these for any key missing from the reply.
        /// </summary>
        public BSeriesAudioOptions()
        {
            this.audioBitrate = 16000;
            this.audioInVolume = 10;
            this.audioOutVolume = 10;
        }
        /// <summary>
        /// Always marks the sampling frequency as settable; the bitrate and volumes keep the
        /// defaults from the parameterless constructor unless the longer overload replaces them.
        /// </summary>
        public BSeriesAudioOptions(bool audioOn, AudioSource source, int samplingFreq, StreamFormat audioFormat)
            : this()
        {
            this.source = source;
            this.audioOn = audioOn;
            this.samplingFreq = samplingFreq;
            this.canSamplingFreqSet = true;
            this.audioFormat = audioFormat;
        }
        public BSeriesAudioOptions(bool audioOn, AudioSource source, int samplingFreq,
            StreamFormat audioFormat, uint audioBitrate, byte audioInVolume, byte audioOutVolume)
            : this(audioOn, source, samplingFreq, audioFormat)
        {
            this.audioBitrate = audioBitrate;
            this.audioInVolume = audioInVolume;
            this.audioOutVolume = audioOutVolume;
        }

        /// <summary>
        /// Expects a table whose values render through ToString as the device's text, and every key
        /// is optional. Convert.ToUInt32 and Convert.ToByte throw on text that is not a number or
        /// is out of range, so for example an audioinvol of 300 ends the parse with an
        /// OverflowException.
        /// </summary>
        public static BSeriesAudioOptions CreateFromDeviceResponse(Hashtable respBodyLines)
        {
            string requiredKey = string.Empty;

            BSeriesAudioOptions audioOptions = new BSeriesAudioOptions();
            requiredKey = "audioswitch";
            // The switch counts as on only for the exact text open; any other value, including a
            // different letter case, sets it off.
            if (respBodyLines.Contains(requiredKey))
                audioOptions.AudioOn = (respBodyLines[requiredKey].ToString() == "open");

            requiredKey = "audiotype";
            if (respBodyLines.Contains(requiredKey))
                audioOptions.AudioFormat = AudioFormatFromString(respBodyLines[requiredKey].ToString());

            requiredKey = "audioinput";
            if (respBodyLines.Contains(requiredKey))
            {
                string val = respBodyLines[requiredKey].ToString();
                // Line and Mic are matched case-sensitively; anything else selects the default
                // source.
                switch (val)
                {
                    case "Line":
                        audioOptions.Source = AudioSource.Line;
                        break;
                    case "Mic":
                        audioOptions.Source = AudioSource.Microphone;
                        break;
                    default:
                        audioOptions.Source = AudioSource.Default;
                        break;
                }
            }

            requiredKey = "audiosamplingrate";
            if (respBodyLines.Contains(requiredKey))
            {
                // An unrecognised rate falls back to 8000, while a missing key leaves whatever
                // sampling frequency the base class already holds.
                switch (respBodyLines[requiredKey].ToString())
                {
                    case "8k":
                        audioOptions.SamplingFreq = 8000;
                        break;
                    case "16k":
                        audioOptions.SamplingFreq = 16000;
                        break;
                    case "32k":
                        audioOptions.SamplingFreq = 32000;
                        break;
                    default:
                        audioOptions.SamplingFreq = 8000;
                        break;
                }
            }
            audioOptions.CanSamplingFreqSet = true;

            // This step must follow the sampling-rate parse because the bitrate is derived from
            // it: for the G.711 formats 8k gives 8000 * 8 = 64000, and for G.726 16k gives 16000 *
            // 2 = 32000. The device's own audiobitrate value is read only for other formats, such
            // as AAC.
            if (audioOptions.AudioFormat.ContainsIn(new StreamFormat[] { StreamFormat.PCMA, StreamFormat.PCMU }))
                audioOptions.AudioBitrate = (uint)audioOptions.SamplingFreq * 8;
            else if (audioOptions.AudioFormat == StreamFormat.G726)
                audioOptions.audioBitrate = (uint)audioOptions.SamplingFreq * 2;
            else
            {
                requiredKey = "audiobitrate";
                if (respBodyLines.Contains(requiredKey))
                    audioOptions.AudioBitrate = Convert.ToUInt32(respBodyLines[requiredKey].ToString());
            }

            requiredKey = "audioinvol";
            if (respBodyLines.Contains(requiredKey))
                audioOptions.AudioInVolume = Convert.ToByte(respBodyLines[requiredKey].ToString());

            requiredKey = "audiooutvol";
            if (respBodyLines.Contains(requiredKey))
                audioOptions.AudioOutVolume = Convert.ToByte(respBodyLines[requiredKey].ToString());

            return audioOptions;
        }

        /// <summary>
        /// Copies through the protected constructor, which takes the three fields declared here
        /// after the base copy.
        /// </summary>
        public override object Clone()
        {
            return new BSeriesAudioOptions(this);
        }

        /// <summary>
        /// Upper-cases the input first, so g.711a and G.711A both give PCMA; names not listed give
        /// Unknown, and a null string throws before the switch is reached.
        /// </summary>
        public static StreamFormat AudioFormatFromString(string fmtStr)
        {
            switch (fmtStr.ToUpper())
            {
                case "AAC":
                    return StreamFormat.AAC;
                case "G.726":
                    return StreamFormat.G726;
                case "G.711A":
                    return StreamFormat.PCMA;
                case "G.711U":
                    return StreamFormat.PCMU;
                default:
                    return StreamFormat.Unknown;
            }
        }

        /// <summary>
        /// Inverse of AudioFormatFromString for the four codecs it knows; every other format gives
        /// an empty string, which AudioFormatFromString maps back to Unknown.
        /// </summary>
        public static string AudioFormatToString(VideoSource.StreamFormat streamFmt)
        {
            switch (streamFmt)
            {
                case VideoSource.StreamFormat.AAC:
                    return "AAC";
                case VideoSource.StreamFormat.G726:
                    return "G.726";
                case VideoSource.StreamFormat.PCMA:
                    return "G.711A";
                case VideoSource.StreamFormat.PCMU:
                    return "G.711U";
                default:
                    return "";
            }
        }
    }
}
