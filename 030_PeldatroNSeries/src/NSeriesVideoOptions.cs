/*
 * Holds the image and video settings of an N-series camera as one cloneable object.
 * NSeriesImageOptions keeps the picture values together with their defaults and support flags.
 * NSeriesVideoOptions wraps that object, the stream info of its base class, and per-codec and
 * per-profile values. Most per-codec properties pass through the private Get and Set helpers.
 * These use the entry at ProfileIndex of the matching profile list when it exists, and a plain
 * field otherwise, so one property works for cameras with and without profiles. Clone produces a
 * copy that shares no list, stream info or image options with the source, and CopyTo builds on it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.NSeries
{
    /// <summary>
    /// Image settings of an N-series camera. The _Default values are what the camera reports as
    /// its factory setting; each Is...Supported flag tells whether the camera lists that key.
    /// </summary>
    [Serializable]
    public class NSeriesImageOptions : ImageOptions
    {
        /// <summary>
        /// These two extend the four values the base ImageOptions holds (brightness, hue,
        /// saturation, contrast).
        /// </summary>
        public byte Sharpness { get; set; }
        public byte ExpTarget { get; set; }
        public string Exposure { get; set; }
        public string ShutterSpeed { get; set; }
        public string Gain { get; set; }
        public bool SlowShutter { get; set; }

        /// <summary>
        /// The defaults are only stored. This class never copies them into the current values and
        /// never checks the current values against them.
        /// </summary>
        public byte Brightness_Default { get; set; }
        public byte Contrast_Default { get; set; }
        public byte Hue_Default { get; set; }
        public byte Saturation_Default { get; set; }
        public byte Sharpness_Default { get; set; }
        public byte ExpTarget_Default { get; set; }

        public bool IsBrightnessSupported { get; set; }
        public bool IsContrastSupported { get; set; }
        public bool IsHueSupported { get; set; }
        public bool IsSaturationSupported { get; set; }
        public bool IsSharpnessSupported { get; set; }
        public bool IsExpTargetSupported { get; set; }

        public NSeriesImageOptions()
        {
        }

        /// <summary>
        /// Brightness, hue, saturation and contrast go to the base constructor in that order, and
        /// the last two arguments are kept here. All _Default and Is...Supported properties keep
        /// their initial 0 and false.
        /// </summary>
        public NSeriesImageOptions(byte brightness, byte hue, byte saturation, byte contrast, byte sharpness, byte expTarget)
            : base(brightness, hue, saturation, contrast)
        {
            Sharpness = sharpness;
            ExpTarget = expTarget;
        }
    }

    /// <summary>
    /// Video settings of an N-series camera. Stream, resolution and port values live in StreamInfo.
    /// Megapixel cameras keep one set of values per codec (_H264, _MPEG4, _MJPEG, _G3PP); the
    /// N372xx group also keeps one value per stream profile (the _Profiles lists), and then the
    /// per-codec properties read and write the entry of the profile ProfileIndex selects.
    /// </summary>
    [Serializable]
    public class NSeriesVideoOptions : StreamInfoOptions, IAMVideoOptions, ICloneable
    {
        /// <summary>
        /// Values of ImageSource.I0.IR.Type, by the index the settings screen shows.
        /// </summary>
        public static readonly Dictionary<string, int> LedIrLightingTypes = new Dictionary<string, int> { { "led", 0 }, { "ir", 1 } };

        /// <summary>
        /// Created along with the object. Brightness, Hue, Saturation and Contrast below read and
        /// write through this field, so replacing it through ImageOptions changes what they return.
        /// </summary>
        private NSeriesImageOptions imageOptions = new NSeriesImageOptions();

        /// <summary>
        /// These are the fallback fields. A property uses its field when its profile list has no
        /// entry at ProfileIndex. Set also writes the field on every assignment, so each field
        /// always holds the last value written through its property.
        /// </summary>
        private string resolution_H264 = "", resolution_MPEG4 = "", resolution_MJPEG = "", resolution_G3PP = "";
        private string possibleResolution = "", possibleResolution_H264 = "", possibleResolution_MPEG4 = "", possibleResolution_MJPEG = "", possibleResolution_G3PP = "";
        private float frameRate_H264, frameRate_MPEG4, frameRate_MJPEG, frameRate_G3PP;
        private string rateControl = "", rateControl_H264 = "", rateControl_MPEG4 = "", rateControl_MJPEG = "", rateControl_G3PP = "";
        private string bitrate_H264 = "", bitrate_MPEG4 = "", bitrate_MJPEG = "", bitrate_G3PP = "";
        /// <summary>
        /// There is no fallback field for G3PP quant, because Quant_G3PP is a plain auto-property
        /// that is not tied to profiles.
        /// </summary>
        private int quant_H264, quant_MPEG4, quant_MJPEG;

        public NSeriesImageOptions ImageOptions
        {
            get { return imageOptions; }
            set { imageOptions = value; }
        }

        public ushort MPEGPort { get; set; }
        public ushort MJPEGPort { get; set; }
        public bool RtspEnabled { get; set; }

        /// <summary>
        /// Selects the entry read and written in every _Profiles list. Any int is accepted, and an
        /// index outside a list makes that property use its field. For example, with three entries,
        /// ProfileIndex 2 uses list[2], while 3 or -1 uses the field.
        /// </summary>
        public int ProfileIndex { get; set; }
        /// <summary>
        /// InProfile does not consult this list. Whether a property is in profile depends only on
        /// the length of that property's own list.
        /// </summary>
        public List<string> ProfileNames { get; set; } = new List<string>();

        #region Audio
        public bool AudioOn { get; set; }
        public string AudioBitrate { get; set; } = "";
        public int AudioGain { get; set; }
        public bool AudioFullDuplex { get; set; }
        #endregion

        #region IAMVideoOptions
        public string ResolutionRepresentation
        {
            // Unlike the generic helper, the fallback here is the resolution in the base class's
            // streamInfo, not a private field.
            get { return InProfile(Resolution_Profiles) ? Resolution_Profiles[ProfileIndex].Representation : streamInfo.Resolution.Representation; }
            set
            {
                // In profile, the entry is replaced by a new VideoResolution built from the text.
                // The stream info resolution is then updated too, so both hold the last value
                // written.
                if (InProfile(Resolution_Profiles))
                    Resolution_Profiles[ProfileIndex] = new VideoResolution(value);
                streamInfo.Resolution.Representation = value;
            }
        }

        public string PossibleResolution
        {
            // Uses the codec-independent list, with the same in-profile-or-field rule as the
            // per-codec properties below.
            get { return Get(PossibleResolution_Profiles, possibleResolution); }
            set { Set(PossibleResolution_Profiles, ref possibleResolution, value); }
        }

        /// <summary>
        /// These four satisfy IAMVideoOptions by delegating to imageOptions and hold no state of
        /// their own.
        /// </summary>
        public byte Brightness { get { return imageOptions.Brightness; } set { imageOptions.Brightness = value; } }
        public byte Hue { get { return imageOptions.Hue; } set { imageOptions.Hue = value; } }
        public byte Saturation { get { return imageOptions.Saturation; } set { imageOptions.Saturation = value; } }
        public byte Contrast { get { return imageOptions.Contrast; } set { imageOptions.Contrast = value; } }
        #endregion

        public string RateControl
        {
            get { return Get(RateControl_Profiles, rateControl); }
            set { Set(RateControl_Profiles, ref rateControl, value); }
        }

        public uint CompressionLevel { get; set; }
        public uint MinCompression { get; set; }
        public uint MaxCompression { get; set; }
        public uint? MaxFPS { get; set; }

        #region Picture
        public string WhiteBalance { get; set; } = "";
        public string NightMode { get; set; } = "";
        public byte Lighting { get; set; }
        public string Lighting_string { get; set; } = "";
        /// <summary>
        /// Starts at -1, which matches neither value in LedIrLightingTypes (0 for led, 1 for ir).
        /// </summary>
        public int LedIrLightingType { get; set; } = -1;
        public bool? LedIndicator { get; set; }
        public string Flip { get; set; } = "";
        public string Mirror { get; set; } = "";
        public bool BLC { get; set; }
        #endregion

        #region Viewer authentication
        public bool ViewAuth { get; set; }
        /// <summary>
        /// Unlike ViewAuth, the per-codec flags are nullable, so null stays distinct from an
        /// explicit false.
        /// </summary>
        public bool? ViewAuth_H264 { get; set; }
        public bool? ViewAuth_MPEG4 { get; set; }
        public bool? ViewAuth_MJPEG { get; set; }
        public bool? ViewAuth_G3PP { get; set; }
        #endregion

        #region Per codec
        /// <summary>
        /// Every property from here through Quant_MJPEG pairs its own list with its own field
        /// through Get and Set. For example, if ResolutionRepresentation_H264_Profiles has two
        /// entries and ProfileIndex is 1, a write changes list[1] and resolution_H264, and a read
        /// returns list[1]. With ProfileIndex 5, the same read returns resolution_H264.
        /// </summary>
        public string ResolutionRepresentation_H264 { get { return Get(ResolutionRepresentation_H264_Profiles, resolution_H264); } set { Set(ResolutionRepresentation_H264_Profiles, ref resolution_H264, value); } }
        public string ResolutionRepresentation_MPEG4 { get { return Get(ResolutionRepresentation_MPEG4_Profiles, resolution_MPEG4); } set { Set(ResolutionRepresentation_MPEG4_Profiles, ref resolution_MPEG4, value); } }
        public string ResolutionRepresentation_MJPEG { get { return Get(ResolutionRepresentation_MJPEG_Profiles, resolution_MJPEG); } set { Set(ResolutionRepresentation_MJPEG_Profiles, ref resolution_MJPEG, value); } }
        public string ResolutionRepresentation_G3PP { get { return Get(ResolutionRepresentation_G3PP_Profiles, resolution_G3PP); } set { Set(ResolutionRepresentation_G3PP_Profiles, ref resolution_G3PP, value); } }

        public string PossibleResolution_H264 { get { return Get(PossibleResolution_H264_Profiles, possibleResolution_H264); } set { Set(PossibleResolution_H264_Profiles, ref possibleResolution_H264, value); } }
        public string PossibleResolution_MPEG4 { get { return Get(PossibleResolution_MPEG4_Profiles, possibleResolution_MPEG4); } set { Set(PossibleResolution_MPEG4_Profiles, ref possibleResolution_MPEG4, value); } }
        public string PossibleResolution_MJPEG { get { return Get(PossibleResolution_MJPEG_Profiles, possibleResolution_MJPEG); } set { Set(PossibleResolution_MJPEG_Profiles, ref possibleResolution_MJPEG, value); } }
        public string PossibleResolution_G3PP { get { return Get(PossibleResolution_G3PP_Profiles, possibleResolution_G3PP); } set { Set(PossibleResolution_G3PP_Profiles, ref possibleResolution_G3PP, value); } }

        /// <summary>
        /// A frame rate field starts at 0 when no value has been written and the list has no entry
        /// at ProfileIndex.
        /// </summary>
        public float FrameRate_H264 { get { return Get(FrameRate_H264_Profiles, frameRate_H264); } set { Set(FrameRate_H264_Profiles, ref frameRate_H264, value); } }
        public float FrameRate_MPEG4 { get { return Get(FrameRate_MPEG4_Profiles, frameRate_MPEG4); } set { Set(FrameRate_MPEG4_Profiles, ref frameRate_MPEG4, value); } }
        public float FrameRate_MJPEG { get { return Get(FrameRate_MJPEG_Profiles, frameRate_MJPEG); } set { Set(FrameRate_MJPEG_Profiles, ref frameRate_MJPEG, value); } }
        public float FrameRate_G3PP { get { return Get(FrameRate_G3PP_Profiles, frameRate_G3PP); } set { Set(FrameRate_G3PP_Profiles, ref frameRate_G3PP, value); } }

        public string RateControl_H264 { get { return Get(RateControl_H264_Profiles, rateControl_H264); } set { Set(RateControl_H264_Profiles, ref rateControl_H264, value); } }
        public string RateControl_MPEG4 { get { return Get(RateControl_MPEG4_Profiles, rateControl_MPEG4); } set { Set(RateControl_MPEG4_Profiles, ref rateControl_MPEG4, value); } }
        public string RateControl_MJPEG { get { return Get(RateControl_MJPEG_Profiles, rateControl_MJPEG); } set { Set(RateControl_MJPEG_Profiles, ref rateControl_MJPEG, value); } }
        public string RateControl_G3PP { get { return Get(RateControl_G3PP_Profiles, rateControl_G3PP); } set { Set(RateControl_G3PP_Profiles, ref rateControl_G3PP, value); } }

        public string Bitrate_string_H264 { get { return Get(Bitrate_string_H264_Profiles, bitrate_H264); } set { Set(Bitrate_string_H264_Profiles, ref bitrate_H264, value); } }
        public string Bitrate_string_MPEG4 { get { return Get(Bitrate_string_MPEG4_Profiles, bitrate_MPEG4); } set { Set(Bitrate_string_MPEG4_Profiles, ref bitrate_MPEG4, value); } }
        public string Bitrate_string_MJPEG { get { return Get(Bitrate_string_MJPEG_Profiles, bitrate_MJPEG); } set { Set(Bitrate_string_MJPEG_Profiles, ref bitrate_MJPEG, value); } }
        public string Bitrate_string_G3PP { get { return Get(Bitrate_string_G3PP_Profiles, bitrate_G3PP); } set { Set(Bitrate_string_G3PP_Profiles, ref bitrate_G3PP, value); } }

        public int Quant_H264 { get { return Get(Quant_H264_Profiles, quant_H264); } set { Set(Quant_H264_Profiles, ref quant_H264, value); } }
        public int Quant_MPEG4 { get { return Get(Quant_MPEG4_Profiles, quant_MPEG4); } set { Set(Quant_MPEG4_Profiles, ref quant_MPEG4, value); } }
        public int Quant_MJPEG { get { return Get(Quant_MJPEG_Profiles, quant_MJPEG); } set { Set(Quant_MJPEG_Profiles, ref quant_MJPEG, value); } }
        /// <summary>
        /// Quant_G3PP and the key intervals below do not use profiles, so their value is the same
        /// whatever ProfileIndex is.
        /// </summary>
        public int Quant_G3PP { get; set; }

        public uint KeyInterval_H264 { get; set; }
        public uint KeyInterval_MPEG4 { get; set; }
        public uint KeyInterval_G3PP { get; set; }

        /// <summary>
        /// The Possible... strings are stored exactly as given. Nothing in this class parses them
        /// or checks the current values against them.
        /// </summary>
        public string PossibleFPS_H264 { get; set; } = "";
        public string PossibleFPS_MPEG4 { get; set; } = "";
        public string PossibleFPS_MJPEG { get; set; } = "";
        public string PossibleFPS_G3PP { get; set; } = "";

        public string PossibleBitrate_string_H264 { get; set; } = "";
        public string PossibleBitrate_string_MPEG4 { get; set; } = "";
        public string PossibleBitrate_string_MJPEG { get; set; } = "";
        public string PossibleBitrate_string_G3PP { get; set; } = "";

        public string PossibleQuant_H264 { get; set; } = "";
        public string PossibleQuant_MPEG4 { get; set; } = "";
        public string PossibleQuant_MJPEG { get; set; } = "";
        public string PossibleQuant_G3PP { get; set; } = "";

        public string PossibleKeyInterval_H264 { get; set; } = "";
        public string PossibleKeyInterval_MPEG4 { get; set; } = "";
        public string PossibleKeyInterval_G3PP { get; set; } = "";
        #endregion

        #region Per profile
        /// <summary>
        /// The private setters stop outside code from replacing a list object, but its items can
        /// still be changed. Clone replaces the lists through reflection. An empty list, which is
        /// the starting state, sends the matching property to its field.
        /// </summary>
        public List<VideoResolution> Resolution_Profiles { get; private set; } = new List<VideoResolution>();
        public List<string> PossibleResolution_Profiles { get; private set; } = new List<string>();
        public List<string> PossibleResolution_H264_Profiles { get; private set; } = new List<string>();
        public List<string> PossibleResolution_MPEG4_Profiles { get; private set; } = new List<string>();
        public List<string> PossibleResolution_MJPEG_Profiles { get; private set; } = new List<string>();
        public List<string> PossibleResolution_G3PP_Profiles { get; private set; } = new List<string>();
        public List<string> ResolutionRepresentation_H264_Profiles { get; private set; } = new List<string>();
        public List<string> ResolutionRepresentation_MPEG4_Profiles { get; private set; } = new List<string>();
        public List<string> ResolutionRepresentation_MJPEG_Profiles { get; private set; } = new List<string>();
        public List<string> ResolutionRepresentation_G3PP_Profiles { get; private set; } = new List<string>();
        public List<float> FrameRate_H264_Profiles { get; private set; } = new List<float>();
        public List<float> FrameRate_MPEG4_Profiles { get; private set; } = new List<float>();
        public List<float> FrameRate_MJPEG_Profiles { get; private set; } = new List<float>();
        public List<float> FrameRate_G3PP_Profiles { get; private set; } = new List<float>();
        public List<string> RateControl_Profiles { get; private set; } = new List<string>();
        public List<string> RateControl_H264_Profiles { get; private set; } = new List<string>();
        public List<string> RateControl_MPEG4_Profiles { get; private set; } = new List<string>();
        public List<string> RateControl_MJPEG_Profiles { get; private set; } = new List<string>();
        public List<string> RateControl_G3PP_Profiles { get; private set; } = new List<string>();
        public List<string> Bitrate_string_H264_Profiles { get; private set; } = new List<string>();
        public List<string> Bitrate_string_MPEG4_Profiles { get; private set; } = new List<string>();
        public List<string> Bitrate_string_MJPEG_Profiles { get; private set; } = new List<string>();
        public List<string> Bitrate_string_G3PP_Profiles { get; private set; } = new List<string>();
        public List<int> Quant_H264_Profiles { get; private set; } = new List<int>();
        public List<int> Quant_MPEG4_Profiles { get; private set; } = new List<int>();
        public List<int> Quant_MJPEG_Profiles { get; private set; } = new List<int>();
        #endregion

        /// <summary>
        /// The check is made per list. Lists of different lengths can therefore mix profile entries
        /// and field values under the same ProfileIndex.
        /// </summary>
        private bool InProfile<T>(List<T> list)
        {
            return ProfileIndex >= 0 && ProfileIndex < list.Count;
        }

        private T Get<T>(List<T> list, T value)
        {
            // When the index is out of range, this returns the fallback passed in rather than
            // throwing.
            return InProfile(list) ? list[ProfileIndex] : value;
        }

        private void Set<T>(List<T> list, ref T field, T value)
        {
            // The entry is only replaced, never appended, so a write with ProfileIndex past the
            // end does not grow the list. The field is written in both cases.
            if (InProfile(list))
                list[ProfileIndex] = value;
            field = value;
        }

        public object Clone()
        {
            // MemberwiseClone copies references. Without the steps below, the copy would share
            // stream info, image options and every list with this object.
            NSeriesVideoOptions copy = (NSeriesVideoOptions)MemberwiseClone();
            // The copy gets its own stream info, so writing ResolutionRepresentation on the copy
            // out of profile leaves this object unchanged.
            copy.streamInfo = (StreamInfo)streamInfo.Clone();
            // A separate image options object lets Brightness and the other picture values change
            // on the copy without affecting the source.
            copy.imageOptions = (NSeriesImageOptions)imageOptions.Clone();
            // Each List<> property (profile names and the per-profile lists) gets its own list.
            foreach (PropertyInfo p in GetType().GetProperties())
                if (p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                    p.SetValue(copy, Activator.CreateInstance(p.PropertyType, p.GetValue(this)));
            return copy;
        }

        /// <summary>
        /// The target becomes a copy of these options (with its own stream info).
        /// </summary>
        public void CopyTo(ref NSeriesVideoOptions target)
        {
            // The ref argument is replaced, not filled. Afterwards the caller's variable refers to
            // a new object, and the object it held before, which may have been null, is left
            // untouched.
            target = (NSeriesVideoOptions)Clone();
        }
    }
}
