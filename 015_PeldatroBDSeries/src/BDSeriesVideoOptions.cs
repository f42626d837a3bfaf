using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Peldatro.Camera;
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Video, audio and image settings of a BD-series camera as its param.cgi lists them
    /// (Camera.ExtractVideoConfig fills it, SetVideoConfig sends the changed ones). Format,
    /// resolution, rate and ports of the stream live in StreamInfo; the camera keeps one
    /// resolution, frame rate and bitrate a codec (the _H264, _MPEG4, _MJPEG values).
    /// </summary>
    public class BDSeriesVideoOptions : StreamInfoOptions, IAMVideoOptions, ICloneable
    {
        private BDSeriesImageOptions imageOptions = new BDSeriesImageOptions();

        public BDSeriesImageOptions ImageOptions
        {
            get { return imageOptions; }
            set { imageOptions = value; }
        }

        /// <summary>
        /// RTP is taken interleaved in the RTSP connection unless asked otherwise.
        /// </summary>
        public NET_PROTOCOL_TYPE DefaultTransportProtocolType
        {
            get { return NET_PROTOCOL_TYPE.NET_PROTOCOL_TCP; }
        }

        public bool RtspEnabled { get; set; }
        public ushort MjpegHttpPort { get; set; }

        public VideoResolution Resolution
        {
            get { return streamInfo.Resolution; }
            set { streamInfo.Resolution = value; }
        }

        #region IAMVideoOptions
        public string ResolutionRepresentation
        {
            get { return streamInfo.Resolution.Representation; }
            set { streamInfo.Resolution.Representation = value; }
        }

        /// <summary>
        /// Resolution names the camera offers (Properties.Image.Resolution), comma separated.
        /// </summary>
        public string PossibleResolution { get; set; } = "";

        public byte Brightness { get { return imageOptions.Brightness; } set { imageOptions.Brightness = value; } }
        public byte Hue { get { return imageOptions.Hue; } set { imageOptions.Hue = value; } }
        public byte Saturation { get { return imageOptions.Saturation; } set { imageOptions.Saturation = value; } }
        #endregion

        #region Streams
        public CameraSettingParam ResolutionParam { get; set; }
        public string ResolutionRepresentation_H264 { get; set; } = VideoResolution.UndefinedRepresentation;
        public string ResolutionRepresentation_H264_2 { get; set; } = VideoResolution.UndefinedRepresentation;
        public string ResolutionRepresentation_MPEG4 { get; set; } = VideoResolution.UndefinedRepresentation;
        public string ResolutionRepresentation_MJPEG { get; set; } = VideoResolution.UndefinedRepresentation;
        public uint Bitrate_H264 { get; set; }
        public uint Bitrate_MPEG4 { get; set; }
        public string RateControl { get; set; } = "";
        public uint CompressionLevel { get; set; }
        public byte H264Compression { get; set; }
        public byte Mpeg4Compression { get; set; }
        public byte MjpegQFactor { get; set; }
        public int FrameSkip_H264 { get; set; }
        public int FrameSkip_MPEG4 { get; set; }
        public int FrameSkip_MJPEG { get; set; }
        public float FrameRate_h264_1 { get; set; }
        public float FrameRate_h264_2 { get; set; }
        public float FrameRate_mjpeg { get; set; }
        #endregion

        #region Camera
        public string CamModel { get; set; } = "";
        public string FwVersion { get; set; } = "";
        public TVSystem TVSystem { get; set; }
        public TVSystem_NSX TVSystem_NSX { get; set; }
        public TVSystem_NSQ TVSystem_NSQ { get; set; }
        public bool IsBD137Support3m { get; set; }
        public FisheyeCorrection FisheyeCorrection { get; set; } = FisheyeCorrection.Undefined;
        public PortraitModeState PortraitMode { get; set; }

        /// <summary>
        /// The value enablerotation.cgi takes, as Image.I0.Appearance.Portrait lists it.
        /// </summary>
        public string PortraitModeStr
        {
            get { return PortraitMode == PortraitModeState.On ? "1" : "0"; }
        }
        #endregion

        #region Audio
        public string AudioMode { get; set; } = "";
        public uint AudioBitrate { get; set; }
        public byte AudioInputGain { get; set; }
        public byte AudioOutputGain { get; set; }
        public List<string> AvailibleAudioCodecs { get; set; } = new List<string>();
        #endregion

        #region Picture
        public string Rotation { get; set; } = "";
        public string Flip { get; set; } = "";
        public bool Inverse { get; set; }
        public bool Freeze { get; set; }
        public byte Contrast { get; set; }
        public string Exposure { get; set; } = "";
        public int MinShutterSpeed { get; set; }
        public int MaxShutterGain { get; set; }
        public int ManualPresetShutter { get; set; }
        public int ManualPresetAGCGain { get; set; }
        public int ManualPresetIris { get; set; }
        public string WhiteBalance { get; set; } = "";
        public byte WBRedGain { get; set; }
        public byte WBBlueGain { get; set; }
        public string FunctionWDR { get; set; } = "";
        public string FunctionIR { get; set; } = "";
        public string FunctionICR { get; set; } = "";
        public string NoiseReduction { get; set; } = "";
        public string ThreeDNR { get; set; } = "";
        public bool TwoDNR { get; set; }
        public bool BLC { get; set; }
        public byte DigiZoom { get; set; }
        public bool AutoCalibration { get; set; }
        public byte Deinterlace { get; set; }
        #endregion

        /// <summary>
        /// Full frame rate of the video system: 50 or 60 for the NSX double-rate systems, else 30
        /// for NTSC and 25 otherwise.
        /// </summary>
        public int MaxFrameRate
        {
            get
            {
                string nsx = TVSystem_NSX.ToString();
                if (TVSystem_NSX != TVSystem_NSX.None && (nsx.Contains("_60") || nsx.Contains("_50")))
                    return nsx.Contains("_60") ? 60 : 50;
                return TVSystem == TVSystem.NTSC ? 30 : 25;
            }
        }

        /// <summary>
        /// The largest size of PossibleResolution.
        /// </summary>
        public VideoResolution MaxPossibleResolution
        {
            get
            {
                return PossibleResolutionNames().Select(n => VideoResolution.GetResolutionByName(n, TVSystem))
                    .OrderByDescending(r => r.Width * r.Height).FirstOrDefault();
            }
        }

        /// <summary>
        /// The rate a frame skip gives: every (skip + 1)-th frame of the full rate, e.g. 25, 12.5,
        /// 8.33, 6.25 for skips 0-3 in PAL.
        /// </summary>
        public float GetFrameRateBySkipFrame(int skip, string camModel)
        {
            return (float)Math.Round((double)MaxFrameRate / (skip + 1), 2);
        }

        /// <summary>
        /// Frame rates to choose from when the camera sets H.264 rates directly (Framerate.H264
        /// listed): 1 to the full rate; empty when it works with frame skips.
        /// </summary>
        public float[] GetAvailibleFPS()
        {
            if (FrameRate_h264_1 == 0)
                return new float[0];
            return Enumerable.Range(1, MaxFrameRate).Select(f => (float)f).ToArray();
        }

        /// <summary>
        /// Sizes each stream may take ("h264.1", "h264.2", "mpeg4", "mjpeg"), comma separated; the
        /// camera offers every size of PossibleResolution on each of its streams.
        /// </summary>
        public Dictionary<string, string> GetAvailibleResolution()
        {
            string sizes = string.Join(",", PossibleResolutionNames().Select(n => VideoResolution.GetResolutionByName(n, TVSystem).Representation));
            var result = new Dictionary<string, string> { { "h264.1", sizes }, { "mjpeg", sizes } };
            if (ResolutionParam != null && ResolutionParam.IsMPEG4Support)
                result.Add("mpeg4", sizes);
            if (ResolutionParam != null && ResolutionParam.IsH264_2Support)
                result.Add("h264.2", sizes);
            return result;
        }

        /// <summary>
        /// Year and month of the firmware build as yyyyMM (the date in "bw20111012NSA" gives
        /// 201110); 0 when FwVersion holds no date.
        /// </summary>
        public int GetFirmwareDate()
        {
            Match date = Regex.Match(FwVersion ?? "", @"\d{8}");
            return date.Success ? Convert.ToInt32(date.Value.Substring(0, 6)) : 0;
        }

        private IEnumerable<string> PossibleResolutionNames()
        {
            return PossibleResolution.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim());
        }

        /// <summary>
        /// Copies every setting into target (a new object when it is null), the StreamInfo object
        /// included, so the cameras sharing target see the new values.
        /// </summary>
        public void CopyTo(ref BDSeriesVideoOptions target)
        {
            if (target == null)
                target = new BDSeriesVideoOptions();
            foreach (Type type in new[] { typeof(BDSeriesVideoOptions), typeof(StreamInfoOptions) })
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    field.SetValue(target, field.GetValue(this));
        }

        public object Clone()
        {
            var clone = (BDSeriesVideoOptions)MemberwiseClone();
            clone.streamInfo = (StreamInfo)streamInfo.Clone();
            clone.imageOptions = (BDSeriesImageOptions)imageOptions.Clone();
            clone.AvailibleAudioCodecs = new List<string>(AvailibleAudioCodecs);
            clone.ResolutionParam = ResolutionParam == null ? null : (CameraSettingParam)ResolutionParam.Clone();
            return clone;
        }
    }
}
