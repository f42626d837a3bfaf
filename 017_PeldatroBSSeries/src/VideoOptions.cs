/*
 * Holds a camera's image and stream settings as plain property bags that can be cloned.
 * BSImageOptions extends the base image options with sharpness, color level, expcomp and flags
 * saying which controls the camera supports. BSSeriesVideoOptions owns one BSImageOptions and one
 * stream info object and forwards many of its properties to them, so setting Brightness or Port
 * changes those inner objects. Clone and CopyTo copy field by field and clone both inner objects,
 * so a copy shares neither with its source.
 */
using System;
using VideoSource;

namespace Peldatro.BSSeries
{
    [Serializable]
    public class BSImageOptions : ImageOptions
    {
        protected byte sharpness;
        protected byte colorLevel;
        /// <summary>
        /// Contrast, brightness and sharpness default to supported; color level, expcomp and hue
        /// default to unsupported until set.
        /// </summary>
        protected bool isContrastSupported = true;
        protected bool isBrightnessSupported = true;
        protected bool isSharpnessSupported = true;
        protected bool isColorLevelSupported;
        protected byte expcomp;
        protected bool isExpcompSupported;
        /// <summary>
        /// Upper limit for Sharpness, defaulting to the full byte range.
        /// </summary>
        protected byte maxSharpness = 255;
        protected bool isHueSupported;

        public bool IsContrastSupported
        {
            get { return isContrastSupported; }
            set { isContrastSupported = value; }
        }

        public bool IsBrightnessSupported
        {
            get { return isBrightnessSupported; }
            set { isBrightnessSupported = value; }
        }
        public byte Sharpness
        {
            get { return sharpness; }
            set { sharpness = value; }
        }

        public bool IsSharpnessSupported
        {
            get { return isSharpnessSupported; }
            set { isSharpnessSupported = value; }
        }

        public byte MaxSharpness
        {
            get { return maxSharpness; }
            set { maxSharpness = value; }
        }

        public byte ColorLevel
        {
            get { return colorLevel; }
            set { colorLevel = value; }
        }

        public bool IsColorLevelSupported
        {
            get { return isColorLevelSupported; }
            set { isColorLevelSupported = value; }
        }

        public byte Expcomp
        {
            get { return expcomp; }
            set { expcomp = value; }
        }

        public bool IsExpcompSupported
        {
            get { return isExpcompSupported; }
            set { isExpcompSupported = value; }
        }

        public bool IsHueSupported
        {
            get { return isHueSupported; }
            set { isHueSupported = value; }
        }

        public BSImageOptions()
            : base()
        {
        }

        /// <summary>
        /// Passes zero for the base constructor's second and third arguments; the initializers in
        /// Clone overwrite those base values afterwards.
        /// </summary>
        public BSImageOptions(byte brightness, byte colorLevel, byte contrast, byte sharpness)
            : base(brightness, 0, 0, contrast)
        {
            this.colorLevel = colorLevel;
            this.sharpness = sharpness;
        }

        /// <summary>
        /// The constructor copies the four core values, then the object initializer sets hue,
        /// saturation, the maximum and every support flag, so the clone carries all the image
        /// settings.
        /// </summary>
        public override object Clone()
        {
            return new BSImageOptions(this.brightness, this.colorLevel, this.contrast, this.sharpness)
                              {
                                  expcomp = this.expcomp,
                                  Hue = base.Hue,
                                  Brightness = base.Brightness,
                                  ColorLevel = this.ColorLevel,
                                  Contrast = base.Contrast,
                                  Saturation = base.Saturation,
                                  Sharpness = this.Sharpness,
                                  MaxSharpness = this.MaxSharpness,
                                  isExpcompSupported = this.isExpcompSupported,
                                  isColorLevelSupported = this.isColorLevelSupported,
                                  isSharpnessSupported = this.isSharpnessSupported,
                                  isBrightnessSupported = this.isBrightnessSupported,
                                  isContrastSupported = this.isContrastSupported,
                                  isHueSupported = this.isHueSupported
                              };
        }
    }

    [Serializable]
    public class BSSeriesVideoOptions : IAMVideoOptions, ICloneable
    {
        #region ---Attributes---

        /// <summary>
        /// Shared backing object for the connection, format, port, resolution, frame-rate and
        /// audio-bitrate properties below.
        /// </summary>
        private CameraStream.StreamInfo streamInfo = new CameraStream.StreamInfo();
        private uint keyInterval; //период ключевого кадра
        private uint videoBitrate;  //параметры битрейта
        private int maxFramerate;  //макс. частота кадров

        private byte protocol;
        private byte yTAddr;
        private string possibleResolution = "";
        private BSImageOptions imageOptions = new BSImageOptions();

        private byte digizoom;
        private string whiteBalance = "";
        private string flip;
        private bool freeze;
        private bool inverse;
        private bool backLight;
        private string rateControl;
        private uint maxVideoBitrate;
        private TVSystem tvSystem = TVSystem.PAL;
        #endregion

        #region ---Properties---

        #region --Parameter in com. channel--
        public byte BitflowType { get; set; }

        public byte DateOSD { get; set; }
        public byte TimeOSD { get; set; }
        public byte WeekOSD { get; set; }
        public byte TitleOSD { get; set; }
        public byte BitrateOSD { get; set; }
        public string Title { get; set; }

        public byte Quality { get; set; }

        public string FwVersion { get; set; }

        /// <summary>
        /// Replacing this object also changes what ConString, Port, Resolution and the other
        /// forwarding properties return.
        /// </summary>
        public CameraStream.StreamInfo StreamInfo
        {
            get { return streamInfo; }
            set { streamInfo = value; }
        }

        public ConString ConString
        {
            get { return streamInfo.ConString; }
            set { streamInfo.ConString = value; }
        }

        public StreamFormat VideoFormat
        {
            get { return streamInfo.VideoFormat; }
            set { streamInfo.VideoFormat = value; }
        }

        public StreamFormat AudioFormat
        {
            get { return streamInfo.AudioFormat; }
            set { streamInfo.AudioFormat = value; }
        }

        public int Port
        {
            get { return streamInfo.Port; }
            set { streamInfo.Port = value; }
        }

        public int RtspPort
        {
            get { return streamInfo.RtspPort; }
            set { streamInfo.RtspPort = value; }
        }
        
        public VideoResolution Resolution
        {
            get { return streamInfo.Resolution; }
            set { streamInfo.Resolution = value; }
        }

        public int ResolutionWidth
        {
            get
            {
                return streamInfo.Resolution.Width;
            }
            set
            {
                streamInfo.Resolution.Width = value;
            }
        }

        public int ResolutionHeight
        {
            get
            {
                return streamInfo.Resolution.Height;
            }
            set
            {
                streamInfo.Resolution.Height = value;
            }
        }

        public string ResolutionRepresentation
        {
            get
            {
                return streamInfo.Resolution.Representation;
            }
            set
            {
                streamInfo.Resolution.Representation = value;
            }
        }

        public uint KeyInterval
        {
            get { return keyInterval; }
            set { keyInterval = value; }
        }

        /// <summary>
        /// Bitrate and VideoBitrate read and write the same field, so setting one changes the
        /// other.
        /// </summary>
        public uint Bitrate
        {
            get
            {
                return videoBitrate;
            }
            set
            {
                videoBitrate = value;
            }
        }

        public uint VideoBitrate
        {
            get
            {
                return videoBitrate;
            }
            set
            {
                videoBitrate = value;
            }
        }
        
        public uint AudioBitrate
        {
            get
            {
                return streamInfo.AudioBitrate;
            }
            set
            {
                streamInfo.AudioBitrate = value;
            }
        }

        public string AudioMode { get; set; }

        public string PossibleResolution
        {
            get { return possibleResolution; }
            set { possibleResolution = value; }
        }

        public float FrameRate
        {
            get { return streamInfo.Fps; }
            set { streamInfo.Fps = value; }
        }

        /// <summary>
        /// Derived from TVSystem on every read and written back to the field: NTSC gives 30, any
        /// other system gives 25, so the PAL default reads 25.
        /// </summary>
        public int MaxFrameRate
        {
            get 
            {
                if (TVSystem == TVSystem.NTSC)
                {
                    maxFramerate = 30;
                }
                else
                {
                    maxFramerate = 25;
                }
                return maxFramerate;
            }
            private set { maxFramerate = value; }
        }

        /// <summary>
        /// The brightness, hue, saturation, contrast, sharpness and color level properties below
        /// forward to this object; replacing it swaps all of them at once.
        /// </summary>
        public BSImageOptions ImageOptions
        {
            get { return imageOptions; }
            set { imageOptions = value; }
        }

        public byte Brightness
        {
            get
            {
                return imageOptions.Brightness;
            }
            set
            {
                imageOptions.Brightness = value;
            }
        }

        public byte Hue
        {
            get
            {
                return imageOptions.Hue;
            }
            set
            {
                imageOptions.Hue = value;
            }
        }

        public byte Saturation
        {
            get
            {
                return imageOptions.Saturation;
            }
            set
            {
                imageOptions.Saturation = value;
            }
        }

        public byte Contrast
        {
            get
            {
                return imageOptions.Contrast;
            }
            set
            {
                imageOptions.Contrast = value;
            }
        }

        public byte Sharpness
        {
            get
            {
                return imageOptions.Sharpness;
            }
            set
            {
                imageOptions.Sharpness = value;
            }
        }

        public byte ColorLevel
        {
            get
            {
                return imageOptions.ColorLevel;
            }
            set
            {
                imageOptions.ColorLevel = value;
            }
        }

        public byte Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }

        public byte YTAddr
        {
            get { return yTAddr; }
            set { yTAddr = value; }
        }

        public string WhiteBalance
        {
            get { return whiteBalance; }
            set { whiteBalance = value; }
        }

        public byte DigiZoom
        {
            get { return digizoom; }
            set { digizoom = value; }
        }

        public string Flip
        {
            get { return flip; }
            set { flip = value; }
        }

        public bool Freeze
        {
            get { return freeze; }
            set { freeze = value; }
        }

        public bool Inverse
        {
            get { return inverse; }
            set { inverse = value; }
        }

        public bool RtspEnabled
        {
            get;
            set;
        }

        public bool BLC
        {
            get { return backLight; }
            set { backLight = value; }
        }
        public TVSystem TVSystem
        {
            get { return tvSystem; }
            set { tvSystem = value; }
        }

        #endregion
        #region --Transport protocol type--

        public NET_PROTOCOL_TYPE TransportProtocolType
        {
            get { return streamInfo.TransportProtocolType; }
            set { streamInfo.TransportProtocolType = value; }
        }
        /// <summary>
        /// Fixed value, independent of TransportProtocolType.
        /// </summary>
        public NET_PROTOCOL_TYPE DefaultTransportProtocolType
        {
            get { return NET_PROTOCOL_TYPE.RTP_OVER_UDP; }
        }

        #endregion
        #endregion

        /// <summary>
        /// New instances start with RTSP enabled on port 554 and the PAL system.
        /// </summary>
        public BSSeriesVideoOptions()
        {
            RtspPort = 554;
            RtspEnabled = true;
        }

        #region ---Methods---

        /// <summary>
        /// Starts from a fresh instance, so fields that CopyAllToStorage does not assign keep the
        /// constructor defaults in the clone.
        /// </summary>
        public object Clone()
        {
            BSSeriesVideoOptions ro = new BSSeriesVideoOptions();

            CopyTo(ref ro);

            return ro;
        }

        /// <summary>
        /// A null target is ignored rather than raising an error.
        /// </summary>
        public void CopyTo(ref BSSeriesVideoOptions storage)
        {
            if (storage != null)
            {
                CopyAllToStorage(ref storage);
            }
        }

        /// <summary>
        /// Only the fields assigned here carry over; others, such as the OSD bytes, Title, Quality,
        /// FwVersion and MaxVideoBitrate, keep the target's existing values.
        /// </summary>
        internal void CopyAllToStorage(ref BSSeriesVideoOptions storage)
        {
            // The image options and the stream info are cloned rather than shared, so later edits
            // through either object do not reach the other.
            storage.imageOptions = (BSImageOptions)imageOptions.Clone();
            storage.keyInterval = keyInterval;
            storage.protocol = protocol;
            storage.yTAddr = yTAddr;
            storage.whiteBalance = whiteBalance;
            storage.digizoom = digizoom;
            storage.flip = flip;
            storage.freeze = freeze;
            storage.inverse = inverse;
            storage.RtspEnabled = RtspEnabled;
            storage.videoBitrate = videoBitrate;
            storage.backLight = backLight;
            storage.tvSystem = tvSystem;
            storage.streamInfo = (CameraStream.StreamInfo)streamInfo.Clone();
            storage.AudioMode = this.AudioMode;
            storage.RateControl = this.RateControl;
            storage.ImageQuality = this.ImageQuality;
            storage.PossibleResolution = this.PossibleResolution;
        }

        #endregion

        public string RateControl
        {
            get { return rateControl; }
            set{ rateControl = value; }
        }

        /// <summary>
        /// Splits the comma-separated text; for example "640x480,1280x720" gives two entries, while
        /// an empty string gives a single empty entry.
        /// </summary>
        public string[] PossibleResolutionList
        {
            get { return PossibleResolution.Split(new[]{','}); }
        }

        public uint MaxVideoBitrate
        {
            get { return maxVideoBitrate; }
            set { maxVideoBitrate = value; }
        }

        public Peldatro.Camera.ImageQuality ImageQuality
        {
            get; 
            set;
        }

        /// <summary>
        /// Always false.
        /// </summary>
        public bool ResolutionRotation
        {
            get
            {
                return false;
            }
        }
    }
}
