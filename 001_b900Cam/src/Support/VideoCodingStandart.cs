/*
 * Builds and holds the video encoding capabilities of one camera model for one stream profile. It
 * records which encoder parameters the device exposes, the allowed values as semicolon-separated
 * strings, the numeric ranges, and a default for each parameter. Distribute is the entry point. It
 * checks the TV system and profile index, creates a blank instance, fills support flags, lists and
 * ranges from model-wide rules, and then applies a per-model switch that also depends on TV
 * system, firmware version and, for one model, the main stream resolution.
 * CreateVcsListForTVSystem calls Distribute once for profile 0 and, when asked, once per profile-0
 * resolution for profile 1. SetValue can overwrite the resolution entry of a finished instance.
 */
using Peldatro;
using System;
using System.Collections.Generic;
using Peldatro.Camera;
using VideoSource;

namespace b900Cam.Support
{
    public sealed class VideoCodingStandart
    {
        #region Common members
        #region Fields
        /// <summary>
        /// Default values of the seven encoder parameters, stored exactly as passed to
        /// SetDefaultValue or SetValue; the class never checks them against the Available lists or
        /// the Min/Max ranges. Bitrate, framerate and key interval hold plain numbers (for example
        /// 2048, 25, 50), while the first four hold small numbers such as 0, 1, 2 or 14.
        /// </summary>
        private int videoFormatDefault;
        private int resolutionDefault;
        private int rateControlDefault;
        private int qualityDefault;
        private int bitrateDefault;
        private int framerateDefault;
        private int keyIntervalDefault;
        /// <summary>
        /// Allowed values per parameter as semicolon-separated text, e.g. "1280x720;640x360". An
        /// empty string means no list was assigned for that parameter.
        /// </summary>
        private string videoFormatAvailable;
        private string resolutionAvailable;
        private string rateControlAvailable;
        private string qualityAvailable;
        private string deviationAvailable;
        /// <summary>
        /// Inclusive numeric limits for bitrate, framerate and key interval. Distribute sets them
        /// from model-wide constants and may narrow or widen framerateMax per model and TV system.
        /// </summary>
        private int bitrateMin;
        private int bitrateMax;
        private int framerateMin;
        private int framerateMax;
        private int keyIntervalMin;
        private int keyIntervalMax;
        /// <summary>
        /// Whether each parameter can be changed on the device. These flags are set independently
        /// of the Available strings, so a parameter can be marked unsupported while its list is
        /// still filled.
        /// </summary>
        private bool videoFormatSupported;
        private bool resolutionSupported;
        private bool rateControlSupported;
        private bool qualitySupported;
        private bool deviationSupported;
        private bool bitrateSupported;
        private bool framerateSupported;
        private bool keyIntervalSupported;
        #endregion // fields

        #region Constructor
        /// <summary>
        /// The string lists start empty, so their getters return "" rather than null when
        /// Distribute leaves them untouched, and the append loops in Distribute build on an empty
        /// string.
        /// </summary>
        public VideoCodingStandart()
        {
            this.videoFormatAvailable = string.Empty;
            this.resolutionAvailable = string.Empty;
            this.rateControlAvailable = string.Empty;
            this.qualityAvailable = string.Empty;
            this.deviationAvailable = string.Empty;
        }
        #endregion // constructor

        #region Properties
        /// <summary>
        /// Read-only accessors follow. Callers can only read the capability data; it changes only
        /// through the private setters, Distribute, or SetValue.
        /// </summary>
        public int VideoFormatDefault
        {
            get { return this.videoFormatDefault; }
        }

        public int ResolutionDefault
        {
            get { return this.resolutionDefault; }
        }

        public int RateControlDefault
        {
            get { return this.rateControlDefault; }
        }

        public int QualityDefault
        {
            get { return this.qualityDefault; }
        }

        public int BitrateDefault
        {
            get { return this.bitrateDefault; }
        }

        public int FramerateDefault
        {
            get { return this.framerateDefault; }
        }

        public int KeyIntervalDefault
        {
            get { return this.keyIntervalDefault; }
        }

        /// <summary>
        /// Semicolon-separated lists; callers such as CreateVcsListForTVSystem split them on ';' to
        /// get the individual entries.
        /// </summary>
        public string VideoFormatAvailable
        {
            get { return this.videoFormatAvailable; }
        }

        public string ResolutionAvailable
        {
            get { return this.resolutionAvailable; }
        }

        public string RateControlAvailable
        {
            get { return this.rateControlAvailable; }
        }

        public string QualityAvailable
        {
            get { return this.qualityAvailable; }
        }

        public string DeviationAvailable
        {
            get { return this.deviationAvailable; }
        }

        /// <summary>
        /// Range bounds as assigned by Distribute; zero when an instance was built without
        /// Distribute.
        /// </summary>
        public int BitrateMin
        {
            get { return this.bitrateMin; }
        }

        public int BitrateMax
        {
            get { return this.bitrateMax; }
        }

        public int FramerateMin
        {
            get { return this.framerateMin; }
        }

        public int FramerateMax
        {
            get { return this.framerateMax; }
        }

        public int KeyIntervalMin
        {
            get { return this.keyIntervalMin; }
        }

        public int KeyIntervalMax
        {
            get { return this.keyIntervalMax; }
        }

        /// <summary>
        /// Support flags; all false on a fresh instance until SetSupportedValue or Distribute
        /// assigns them.
        /// </summary>
        public bool VideoFormatSupported
        {
            get { return this.videoFormatSupported; }
        }

        public bool ResolutionSupported
        {
            get { return this.resolutionSupported; }
        }

        public bool RateControlSupported
        {
            get { return this.rateControlSupported; }
        }

        public bool QualitySupported
        {
            get { return this.qualitySupported; }
        }

        public bool DeviationSupported
        {
            get { return this.deviationSupported; }
        }

        public bool BitrateSupported
        {
            get { return this.bitrateSupported; }
        }

        public bool FramerateSupported
        {
            get { return this.framerateSupported; }
        }

        public bool KeyIntervalSupported
        {
            get { return this.keyIntervalSupported; }
        }
        #endregion // properties

        #region Private method
        /// <summary>
        /// Writes all seven defaults in one call, in the fixed order format, resolution, rate
        /// control, quality, bitrate, framerate, key interval. Every per-model branch in Distribute
        /// uses it, so swapping two arguments silently moves a value into the wrong parameter.
        /// </summary>
        private void SetDefaultValue(
            int videoFormat,
            int resolution,
            int rateControl,
            int quality,
            int bitrate,
            int framerate,
            int keyInterval)
        {
            this.videoFormatDefault = videoFormat;
            this.resolutionDefault = resolution;
            this.rateControlDefault = rateControl;
            this.qualityDefault = quality;
            this.bitrateDefault = bitrate;
            this.framerateDefault = framerate;
            this.keyIntervalDefault = keyInterval;
        }

        /// <summary>
        /// Writes every list and range in one call. Distribute assigns these fields directly
        /// instead, so this helper is not part of the shown flow.
        /// </summary>
        private void SetAvailableValue(
            string videoFormat,
            string resolution,
            string rateControl,
            string quality,
            string deviation,
            int bitrateMin,
            int bitrateMax,
            int framerateMin,
            int framerateMax,
            int keyIntervalMin,
            int keyIntervalMax)
        {
            this.videoFormatAvailable = videoFormat;
            this.resolutionAvailable = resolution;
            this.rateControlAvailable = rateControl;
            this.qualityAvailable = quality;
            this.deviationAvailable = deviation;
            this.bitrateMin = bitrateMin;
            this.bitrateMax = bitrateMax;
            this.framerateMin = framerateMin;
            this.framerateMax = framerateMax;
            this.keyIntervalMin = keyIntervalMin;
            this.keyIntervalMax = keyIntervalMax;
        }

        /// <summary>
        /// Sets the eight support flags in the order format, resolution, rate control, quality,
        /// deviation, bitrate, framerate, key interval. For example (true, true, true, false, ...)
        /// marks only quality as unsupported.
        /// </summary>
        private void SetSupportedValue(
            bool videoFormat,
            bool resolution,
            bool rateControl,
            bool quality,
            bool deviation,
            bool bitrate,
            bool framerate,
            bool keyInterval)
        {
            this.videoFormatSupported = videoFormat;
            this.resolutionSupported = resolution;
            this.rateControlSupported = rateControl;
            this.qualitySupported = quality;
            this.deviationSupported = deviation;
            this.bitrateSupported = bitrate;
            this.framerateSupported = framerate;
            this.keyIntervalSupported = keyInterval;
        }

        /// <summary>
        /// Overwrites the support flag, list and default of one parameter by name. It returns true
        /// only when the parameter is handled; right now that is only "resolution". Any other name
        /// leaves the instance unchanged and returns false.
        /// </summary>
        public bool SetValue(string parameter, bool support, string available, int @default)
        {
            // A null name is mapped to "" so the switch never sees null and takes the default
            // branch. Matching is exact and case-sensitive, so "Resolution" is rejected.
            switch (parameter ?? "")
            {
                case "resolution":
                    this.resolutionSupported = support;
                    this.resolutionAvailable = available;
                    this.resolutionDefault = @default;
                    return true;
                default:
                    return false;
            }
        }
        #endregion
        #endregion

        #region Distribution Methods
        /// <summary>
        /// Returns the capability set for a model, TV system and profile. Profile 0 is the main
        /// stream and profile 1 the sub stream. The optional mainStreamResolution only changes the
        /// B4230 profile-1 result. A null firmwareVersion counts as "newest" in the firmware-gated
        /// branches. The result is always a fresh instance, and nothing is cached between calls.
        /// </summary>
        public static VideoCodingStandart Distribute(
            string camModel,
            TVSystem tvSystem = TVSystem.PAL_I,
            uint profileIndex = 0,
            VideoResolution mainStreamResolution = null,
            b900FirmwareVersion firmwareVersion = null)
        {
            // Only three TV systems are accepted. Any other value throws before an instance is
            // created, so every later switch on tvSystem only has to handle these three.
            if (tvSystem != TVSystem.PAL_I && tvSystem != TVSystem.PAL_B && tvSystem != TVSystem.NTSC_M)
                throw new NotSupportedException(String.Format("VideoCodingStandart.Distribute (tvSystem = {0}).", tvSystem));

            // Profile indexes above 1 throw, so every later branch can treat "not 0" as profile 1.
            if (profileIndex > 1)
                throw new NotSupportedException(String.Format("VideoCodingStandart.Distribute (profileIndex = {0}).", profileIndex));

            // Starts from a blank instance with empty lists and zeroed numbers. Every value read
            // later comes from the assignments below or stays at that blank state.
            VideoCodingStandart vcs = new VideoCodingStandart();

            // The B-9xx model uses its own fixed table and returns early. It ignores profileIndex,
            // firmwareVersion and mainStreamResolution, and skips all of the model-wide rules
            // further down.
            if (camModel == "B-9xx")
            {
                // Video format is marked unsupported for B-9xx and videoFormatAvailable is never
                // set on this path, so it stays empty. The other seven parameters are supported.
                vcs.SetSupportedValue(false, true, true, true, true, true, true, true);

                // Both rate-control modes are offered, joined with ';' using the enum display
                // names.
                vcs.rateControlAvailable = RateControl.CBR.GetName() + ";" + RateControl.VBR.GetName();

                // Builds the numeric quality list "1;2;...;30". Each value gets a trailing ';'
                // except the last (i == count), so the string has no trailing separator.
                for (int i = 1, count = 30; i <= count; i++)
                {
                    if (i == count)
                        vcs.qualityAvailable += i;
                    else
                        vcs.qualityAvailable += i + ";";
                }
                // Deviation shares the exact same 1..30 list as quality on this model.
                vcs.deviationAvailable = vcs.qualityAvailable;

                // B-9xx ranges: bitrate 30..3744, framerate starting at 1, key interval 1..120.
                // The framerate upper bound depends on the TV system and is set below.
                vcs.bitrateMin = 30;
                vcs.bitrateMax = 3744;
                vcs.framerateMin = 1;
                vcs.keyIntervalMin = 1;
                vcs.keyIntervalMax = 120;

                // PAL variants cap framerate at 25 and list 576-line resolutions. NTSC caps
                // framerate at 30 and lists 480-line resolutions. Both use the same default tuple
                // (quality 14, bitrate 2048, framerate 25, key interval 25).
                switch (tvSystem)
                {
                    case TVSystem.PAL_I:
                    case TVSystem.PAL_B:
                        vcs.framerateMax = 25;
                        vcs.resolutionAvailable = "704x576;704x288;352x288;176x144";
                        vcs.SetDefaultValue(0, 0, 0, 14, 2048, 25, 25);
                        break;
                    case TVSystem.NTSC_M:
                        vcs.framerateMax = 30;
                        vcs.resolutionAvailable = "704x480;704x240;352x240";
                        vcs.SetDefaultValue(0, 0, 0, 14, 2048, 25, 25);
                        break;
                }

                // Early return, so none of the generic format, rate-control, quality or range
                // logic below touches a B-9xx result.
                return vcs;
            }

            // Picks the support flags for every other model. Listed models, the named series
            // checks, intercoms on firmware at or above 3_1_0_0_3_18, and B85(54)-x-IP2 on
            // firmware at or above 3_1_0_1_4_18 lose quality support. The `is {}` tests keep a
            // null firmwareVersion out of the version comparisons, so with no firmware only the
            // name-based checks apply.
            if (camModel.ContainsIn("DK103(P)",
                                    "AD103IPP",
                                    "AD209IP",
                                    "ADDI06P-3L",
                                    "B2710RCVZ",
                                    "B2710RVZ",
                                    "B1114",
                                    "B-1018",
                                    "B2710",
                                    "B2710DMR",
                                    "B2710-4G",
                                    "B2710DV",
                                    "B2710DVZ",
                                    "B2250",
                                    "B5650",
                                    "B2710RZx",
                                    "B55-5H",
                                    "B4230") ||
                BCamModels.IsB2720Series(camModel) ||
                BCamModels.IsB1210Series(camModel) ||
                BCamModels.IsB1510Series(camModel) ||
                BCamModels.IsB1710Series(camModel) ||
                BCamModels.IsB553Series(camModel) ||
                BCamModels.IsB9630Series(camModel) ||
                (firmwareVersion is {} &&
                    firmwareVersion >= BCamModels.FirmwareVersion3_1_0_0_3_18 &&
                    BCamModels.IsIntercom(camModel)) ||
                (firmwareVersion is {} &&
                    firmwareVersion >= BCamModels.FirmwareVersion3_1_0_1_4_18 &&
                    camModel == "B85(54)-x-IP2"))
            {
                // Everything but quality (the fourth flag) is supported on the matched models.
                vcs.SetSupportedValue(true, true, true, false, true, true, true, true);
            }
            else
            {
                // All eight parameters are supported for the remaining models. Individual switch
                // cases below may still turn some flags off again.
                vcs.SetSupportedValue(true, true, true, true, true, true, true, true);
            }

            // Every non-B-9xx model offers H264 and MJPEG. The models listed next also get H265
            // appended as a third entry, e.g. "H264;MJPEG;H265" if the display names match the
            // enum names.
            vcs.videoFormatAvailable = StreamFormat.H264.GetName() + ";" + StreamFormat.MJPEG.GetName();
            if (camModel.ContainsIn("B2250", "B5650", "B85-20H", "B96-30H", "B55-3H", "B55-5H", "B4230"))
                vcs.videoFormatAvailable += ";" + StreamFormat.H265.GetName();

            // CBR is always offered. VBR is appended for every model except DK103(P) and AD103IPP,
            // so those two end up with a one-entry list.
            vcs.rateControlAvailable = RateControl.CBR.GetName();
            if (!camModel.ContainsIn("DK103(P)", "AD103IPP"))
                vcs.rateControlAvailable += ";" + RateControl.VBR.GetName();

            // Builds the quality list from every StreamQuality value, in the order Enum.GetValues
            // returns, using each value's display name.
            Array arr = Enum.GetValues(typeof(StreamQuality));
            for (int i = 0; i < arr.Length; i++)
            {
                // The last enum entry gets no trailing ';', so a three-value enum gives "A;B;C"
                // rather than "A;B;C;".
                if (i == arr.Length - 1)
                    vcs.qualityAvailable += ((StreamQuality)arr.GetValue(i)).GetName();
                else
                    vcs.qualityAvailable += ((StreamQuality)arr.GetValue(i)).GetName() + ";";
            }

            // Clears the quality list for a narrower set of models than the support check above.
            // Models such as B2250 or AD103IPP are marked quality-unsupported there but keep the
            // enum names here.
            if (camModel.ContainsIn("DK103(P)",
                                    "B2710RCVZ",
                                    "B2710RVZ",
                                    "B1114",
                                    "B-1018",
                                    "B2710") ||
                BCamModels.IsB2720Series(camModel) ||
                (firmwareVersion is {} &&
                    firmwareVersion >= BCamModels.FirmwareVersion3_1_0_0_3_18 &&
                    BCamModels.IsIntercom(camModel)) ||
                (firmwareVersion is {} &&
                    firmwareVersion >= BCamModels.FirmwareVersion3_1_0_1_4_18 &&
                    camModel == "B85(54)-x-IP2"))
            {
                // An empty string is the "no choices" marker; the flag set earlier is left as it
                // was.
                vcs.qualityAvailable = string.Empty;
            }

            // Builds the deviation list the same way from StreamDeviation. No model is excluded
            // here, but some switch cases below clear it again.
            arr = Enum.GetValues(typeof(StreamDeviation));
            for (int i = 0; i < arr.Length; i++)
            {
                if (i == arr.Length - 1)
                    vcs.deviationAvailable += ((StreamDeviation)arr.GetValue(i)).GetName();
                else
                    vcs.deviationAvailable += ((StreamDeviation)arr.GetValue(i)).GetName() + ";";
            }

            // Model-wide ranges: bitrate 30..16384, framerate 1..25, key interval 1..200. Only
            // framerateMax is changed by cases below, typically raised to 30 for NTSC_M.
            vcs.bitrateMin = 30;
            vcs.bitrateMax = 16384;
            vcs.framerateMin = 1;
            vcs.framerateMax = 25;
            vcs.keyIntervalMin = 1;
            vcs.keyIntervalMax = 200;

            // Per-model resolution lists and defaults. Each case branches on profileIndex, and
            // some also on firmware or TV system. Models that match no case fall through to the
            // default branch at the end.
            switch (camModel)
            {
                // B130 has a single 720p main-stream option and a single 640x352 sub-stream
                // option. Key interval defaults to 75 on profile 0 and 50 on profile 1.
                case "B130":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 4096, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "640x352";
                        vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                    }
                    break;
                // B1210R and B1210DM share one table.
                case "B1210R":
                case "B1210DM":
                    // A null firmware, or one at or above 3_1_0_1_4_18, selects the newer table.
                    // For example, passing no firmware gives profile 0 the list "1280x720" with
                    // bitrate default 2100.
                    if (firmwareVersion is null ||
                        firmwareVersion >= BCamModels.FirmwareVersion3_1_0_1_4_18)
                    {
                        if (profileIndex == 0)
                        {
                            vcs.resolutionAvailable = "1280x720";
                            vcs.SetDefaultValue(0, 0, 0, 0, 2100, 25, 50);
                        }
                        else
                        {
                            vcs.resolutionAvailable = "960x576;640x360;320x184";
                            vcs.SetDefaultValue(0, 1, 0, 0, 512, 25, 50);
                        }
                    }
                    else
                    {
                        // Older firmware offers more main-stream resolutions and a higher default
                        // bitrate (4096 with key interval 75) than the newer table.
                        if (profileIndex == 0)
                        {
                            vcs.resolutionAvailable = "1280x720;960x480;640x360;320x184";
                            vcs.SetDefaultValue(0, 0, 0, 1, 4096, 25, 75);
                        }
                        else
                        {
                            vcs.resolutionAvailable = "640x360;320x184;160x92";
                            vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                        }
                    }
                    break;
                // B12C uses the same firmware split as B1210R. Its older table differs: profile 0
                // defaults to bitrate 1600 and profile 1 lists four resolutions.
                case "B12C":
                    if (firmwareVersion is null ||
                        firmwareVersion >= BCamModels.FirmwareVersion3_1_0_1_4_18)
                    {
                        if (profileIndex == 0)
                        {
                            vcs.resolutionAvailable = "1280x720";
                            vcs.SetDefaultValue(0, 0, 0, 0, 2100, 25, 50);
                        }
                        else
                        {
                            vcs.resolutionAvailable = "960x576;640x360;320x184";
                            vcs.SetDefaultValue(0, 1, 0, 0, 512, 25, 50);
                        }
                    }
                    else
                    {
                        if (profileIndex == 0)
                        {
                            vcs.resolutionAvailable = "1280x720";
                            vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, 50);
                        }
                        else
                        {
                            vcs.resolutionAvailable = "960x576;960x480;640x360;320x184";
                            vcs.SetDefaultValue(0, 0, 0, 0, 384, 25, 50);
                        }
                    }
                    break;
                // B12CW has no firmware split. Its main stream defaults to bitrate 1536.
                case "B12CW":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 0, 1536, 25, 50);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x576;640x360;320x184";
                        vcs.SetDefaultValue(0, 1, 0, 0, 512, 25, 50);
                    }
                    break;
                // CD300-family models share one table regardless of TV system or firmware.
                case "CD300":
                case "CD320":
                case "CD400":
                case "CD630":
                case "CD630-4G":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1280x720;960x480;640x360;320x184";
                        vcs.SetDefaultValue(0, 0, 0, 1, 1024, 25, 50);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "640x360;320x184;160x92";
                        vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                    }
                    break;
                // B1720's sub stream uses 4:3 sizes down to 160x112.
                case "B1720":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 4096, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "640x480;320x240;160x112";
                        vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                    }
                    break;
                // The B1510 variants list two main-stream sizes and use resolution default 1 on
                // both profiles.
                case "B1510":
                case "B1510-4G":
                case "B1510DMR":
                case "B1510DR":
                case "B1510RV":
                case "B1510RCVZ":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1280x960;1280x720";
                        vcs.SetDefaultValue(0, 1, 0, 1, 4096, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "720x576;640x480;320x240";
                        vcs.SetDefaultValue(0, 1, 0, 3, 512, 25, 50);
                    }
                    break;
                // B1510DV differs from the other B1510 variants only in its 16:9 sub-stream list
                // and quality default 0 on profile 1.
                case "B1510DV":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1280x960;1280x720";
                        vcs.SetDefaultValue(0, 1, 0, 1, 4096, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x540;640x360;480x270;320x180";
                        vcs.SetDefaultValue(0, 1, 0, 0, 512, 25, 50);
                    }
                    break;
                case "B1710":
                case "B1710DR":
                case "B1710DV":
                case "B1710DM":
                case "B1710DMR":
                case "B1710RV":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1280x1024;1280x720";
                        vcs.SetDefaultValue(0, 1, 0, 1, 4096, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "720x576;640x360;320x184";
                        vcs.SetDefaultValue(0, 1, 0, 3, 512, 25, 50);
                    }
                    break;
                // B2.920 offers three main-stream sizes. Its resolution default is 2, the largest
                // value used in the shown main-stream tables.
                case "B2.920":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1600x1200;1280x960;1280x720";
                        vcs.SetDefaultValue(0, 2, 0, 1, 4096, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "640x480;320x240;160x112";
                        vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                    }
                    break;
                case "B2.970":
                case "B2.970F":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1280x960;1280x720";
                        vcs.SetDefaultValue(0, 1, 0, 1, 4096, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "640x480;320x240;160x112";
                        vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                    }
                    break;
                // B2.980F has the highest profile-0 bitrate default in this switch (8192), still
                // inside the 30..16384 range set above.
                case "B2.980F":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x960;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 8192, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "640x480;320x240;160x112";
                        vcs.SetDefaultValue(0, 1, 0, 3, 512, 25, 50);
                    }
                    break;
                // B2250 defaults to 6144 on the main stream. H265 was already appended to its
                // format list earlier.
                case "B2250":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 6144, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x528;640x352;480x256";
                        vcs.SetDefaultValue(0, 1, 0, 3, 512, 25, 50);
                    }
                    break;
                // These B2710 variants use key interval 25 on profile 0 and bitrate 4608, unlike
                // B2710DMR and plain B2710, which use 75 and 6144.
                case "B2710DR":
                case "B2710DM":
                case "B2710R":
                case "B2710RV":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 4608, 25, 25);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x528;640x352;480x256";
                        vcs.SetDefaultValue(0, 1, 0, 3, 512, 25, 50);
                    }
                    break;
                case "B2710DMR":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 6144, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x528;640x352;480x256";
                        vcs.SetDefaultValue(0, 1, 0, 3, 512, 25, 50);
                    }
                    break;
                case "B2710":
                case "B2710-4G":
                case "B2710RCVZ":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 6144, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x528;640x352;480x256;320x184";
                        vcs.SetDefaultValue(0, 1, 0, 3, 512, 25, 50);
                    }
                    break;
                // B2710RVZ uses quality default 0 on both profiles, where the sibling B2710 cases
                // use 1 and 3.
                case "B2710RVZ":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 0, 6144, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x528;640x352;480x256";
                        vcs.SetDefaultValue(0, 1, 0, 0, 512, 25, 50);
                    }
                    break;
                case "B2710DV":
                case "B2710DVZ":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 6144, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x540;640x360;480x270;320x180";
                        vcs.SetDefaultValue(0, 1, 0, 0, 512, 25, 50);
                    }
                    break;
                // The B2720 variants and B2710RZx share one table with key interval 50 on both
                // profiles.
                case "B2720":
                case "B2720DV":
                case "B2720DVZ":
                case "B2720RV":
                case "B2720RVZ":
                case "B2710RZx":
                case "B2720RZx":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 0, 6144, 25, 50);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x528;640x352;480x256";
                        vcs.SetDefaultValue(0, 1, 0, 0, 512, 25, 50);
                    }
                    break;
                // B4230 is the only model whose sub-stream list depends on the main-stream choice.
                // Profile 0 offers four sizes from 2590x1520 down to 1920x1080.
                case "B4230":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "2590x1520;2560x1440;2240x1260;1920x1080";
                        vcs.SetDefaultValue(0, 0, 0, 1, 6144, 25, 75);
                    }
                    else
                    {
                        // When the caller passes a main stream of exactly "2590x1520", the sub
                        // stream gets the 1280x750 family and resolution default 2. Any other main
                        // resolution, or null, gives the 16:9 1280x720 family with default 0.
                        if (mainStreamResolution != null && mainStreamResolution.Representation == "2590x1520")
                        {
                            vcs.resolutionAvailable = "1280x750;960x560;640x376;480x280";
                            vcs.SetDefaultValue(0, 2, 0, 3, 512, 25, 50);
                        }
                        else
                        {
                            vcs.resolutionAvailable = "1280x720;960x540;640x360;480x268";
                            vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                        }
                    }
                    break;
                case "B55-3":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 6144, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "640x360;320x184;200x112";
                        vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                    }
                    break;
                case "B55-3H":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 6144, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x540;640x360;320x184";
                        vcs.SetDefaultValue(0, 1, 0, 3, 512, 25, 50);
                    }
                    break;
                case "B55-5H":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 6144, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x528;640x352;480x256";
                        vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                    }
                    break;
                // B5650 offers four main-stream sizes up to 2592x1920, with key interval 25 and
                // bitrate 4608.
                case "B5650":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "2592x1920;2368x1776;2048x1536;1920x1080";
                        vcs.SetDefaultValue(0, 0, 0, 1, 4608, 25, 25);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "1280x720;960x720;640x480;320x240";
                        vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                    }
                    break;
                // B96-30 is the only model here with key interval default 60 on profile 0.
                case "B96-30":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 6144, 25, 60);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "720x416;640x368;320x192";
                        vcs.SetDefaultValue(0, 1, 0, 3, 512, 25, 50);
                    }
                    break;
                case "B96-30H":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 6144, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x540;640x360;320x184";
                        vcs.SetDefaultValue(0, 1, 0, 3, 512, 25, 50);
                    }
                    break;
                case "B85-20":
                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 1, 6144, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "640x360;320x184;200x112";
                        vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                    }
                    break;
                // B85-20H turns quality off again after the model-wide steps. It clears both the
                // flag and the list, even though neither was touched for it earlier.
                case "B85-20H":
                    vcs.qualitySupported = false;
                    vcs.qualityAvailable = string.Empty;

                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1920x1080;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 0, 6144, 25, 75);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "960x540;640x360;320x184";
                        vcs.SetDefaultValue(0, 1, 0, 0, 512, 25, 50);
                    }
                    break;
                // DS03M(P) and S03M have three firmware tiers, checked from newest to oldest. Each
                // tier ends with its own break, so only one tier runs.
                case "DS03M(P)":
                case "S03M":
                    // Newest tier, also chosen when firmware is null. Rate control is locked to
                    // CBR, quality and deviation are disabled with empty lists, and framerateMax
                    // stays 25 even on NTSC_M.
                    if (firmwareVersion is null ||
                        firmwareVersion >= BCamModels.FirmwareVersion3_1_0_0_4_18)
                    {
                        vcs.rateControlSupported = false;
                        vcs.rateControlAvailable = RateControl.CBR.GetName();

                        vcs.qualitySupported = false;
                        vcs.qualityAvailable = string.Empty;

                        vcs.deviationSupported = false;
                        vcs.deviationAvailable = string.Empty;

                        // The cap is set to 25 before the TV switch. The NTSC branch below does
                        // not raise it, unlike the older tiers.
                        vcs.framerateMax = 25;

                        switch (tvSystem)
                        {
                            case TVSystem.PAL_I:
                            case TVSystem.PAL_B:
                                if (profileIndex == 0)
                                {
                                    vcs.resolutionAvailable = "960x576;720x576;704x576";
                                    vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, 50);
                                }
                                else
                                {
                                    vcs.resolutionAvailable = "704x576;352x288;176x144";
                                    vcs.SetDefaultValue(0, 0, 0, 0, 348, 25, 50);
                                }
                                break;
                            case TVSystem.NTSC_M:
                                if (profileIndex == 0)
                                {
                                    vcs.resolutionAvailable = "960x480;720x480;704x480";
                                    vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, 50);
                                }
                                else
                                {
                                    vcs.resolutionAvailable = "640x480;320x240;160x112";
                                    vcs.SetDefaultValue(0, 0, 0, 0, 348, 25, 50);
                                }
                                break;
                        }
                        // Leaves the whole case so that the older-firmware tiers below never
                        // overwrite these values.
                        break;
                    }

                    // firmwareVersion cannot be null here because the null case already left
                    // through the tier above. This tier covers versions at or above 3_1_0_0_1_18
                    // that did not reach the 4_18 tier.
                    if (firmwareVersion >= BCamModels.FirmwareVersion3_1_0_0_1_18)
                    {
                        // Exactly 3_1_0_0_1_18 gets key interval 25; later versions in this tier
                        // get 50. For example, PAL, profile 0, firmware 3_1_0_0_1_18 gives
                        // "960x576;720x576;704x576" with bitrate 1600, framerate 25 and key
                        // interval 25.
                        int keyIntervalDefault = firmwareVersion == BCamModels.FirmwareVersion3_1_0_0_1_18 ? 25 : 50;
                        switch (tvSystem)
                        {
                            case TVSystem.PAL_I:
                            case TVSystem.PAL_B:
                                vcs.framerateMax = 25;
                                if (profileIndex == 0)
                                {
                                    vcs.resolutionAvailable = "960x576;720x576;704x576";
                                    vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, keyIntervalDefault);
                                }
                                else
                                {
                                    vcs.resolutionAvailable = "704x576;352x288;176x144";
                                    vcs.SetDefaultValue(0, 1, 0, 0, 348, 25, keyIntervalDefault);
                                }
                                break;
                            case TVSystem.NTSC_M:
                                vcs.framerateMax = 30;
                                if (profileIndex == 0)
                                {
                                    vcs.resolutionAvailable = "960x480;720x480;704x480";
                                    vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, keyIntervalDefault);
                                }
                                else
                                {
                                    vcs.resolutionAvailable = "640x480;320x240;160x112";
                                    vcs.SetDefaultValue(0, 1, 0, 0, 348, 25, keyIntervalDefault);
                                }
                                break;
                        }
                        break;
                    }

                    // Oldest tier. Profile 1 defaults to key interval 10. On PAL it adds a 704x288
                    // entry, which makes resolution default 2 point at the third of four entries.
                    switch (tvSystem)
                    {
                        case TVSystem.PAL_I:
                        case TVSystem.PAL_B:
                            vcs.framerateMax = 25;
                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "960x576;720x576;704x576";
                                vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, 25);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "704x576;704x288;352x288;176x144";
                                vcs.SetDefaultValue(0, 2, 0, 0, 348, 25, 10);
                            }
                            break;
                        case TVSystem.NTSC_M:
                            vcs.framerateMax = 30;
                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "960x480;720x480;704x480";
                                vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, 25);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "640x480;320x240;160x112";
                                vcs.SetDefaultValue(0, 0, 0, 0, 348, 25, 10);
                            }
                            break;
                    }
                    break;
                // DS05M(P) has two firmware tiers. The newer one, also chosen for null firmware,
                // locks rate control to CBR, disables quality and deviation, and caps framerate at
                // 25.
                case "DS05M(P)":
                    if (firmwareVersion is null ||
                        firmwareVersion >= BCamModels.FirmwareVersion3_1_0_0_4_18)
                    {
                        vcs.rateControlSupported = false;
                        vcs.rateControlAvailable = RateControl.CBR.GetName();

                        vcs.qualitySupported = false;
                        vcs.qualityAvailable = string.Empty;

                        vcs.deviationSupported = false;
                        vcs.deviationAvailable = string.Empty;

                        vcs.framerateMax = 25;

                        if (profileIndex == 0)
                        {
                            vcs.resolutionAvailable = "1280x720";
                            // Only firmware exactly 3_1_0_0_4_18 gets 2100. Null or any later
                            // version gets 1600.
                            int bitrateDefault = firmwareVersion == BCamModels.FirmwareVersion3_1_0_0_4_18 ? 2100 : 1600;
                            vcs.SetDefaultValue(0, 0, 0, 0, bitrateDefault, 25, 50);
                        }
                        else
                        {
                            vcs.resolutionAvailable = "640x360;320x184";
                            vcs.SetDefaultValue(0, 0, 0, 0, 348, 25, 50);
                        }

                        break;
                    }

                    // The older tier sets the framerate cap from the TV system (25 PAL, 30 NTSC).
                    // Its resolutions are the same for both systems, with key interval 25.
                    switch (tvSystem)
                    {
                        case TVSystem.PAL_I:
                        case TVSystem.PAL_B:
                            vcs.framerateMax = 25;
                            break;
                        case TVSystem.NTSC_M:
                            vcs.framerateMax = 30;
                            break;
                    }

                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, 25);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "640x360;320x184";
                        vcs.SetDefaultValue(0, 0, 0, 0, 348, 25, 25);
                    }

                    break;
                // DS06, S06P and AD103IPP are restricted to CBR. rateControlSupported is left as
                // set earlier, so the parameter stays editable with a one-entry list.
                case "DS06":
                case "S06P":
                case "AD103IPP":
                    vcs.rateControlAvailable = RateControl.CBR.GetName();

                    switch (tvSystem)
                    {
                        case TVSystem.PAL_I:
                        case TVSystem.PAL_B:
                            vcs.framerateMax = 25;
                            break;
                        case TVSystem.NTSC_M:
                            vcs.framerateMax = 30;
                            break;
                    }

                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1280x1024;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, 50);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "720x576;640x360;320x184";
                        vcs.SetDefaultValue(0, 1, 0, 0, 348, 25, 50);
                    }
                    break;
                // Same pattern as the DS06 group but with 1280x960 as the top main-stream size.
                case "DS06M":
                case "S06M":
                case "ADDI06P-3L":
                    vcs.rateControlAvailable = RateControl.CBR.GetName();

                    switch (tvSystem)
                    {
                        case TVSystem.PAL_I:
                        case TVSystem.PAL_B:
                            vcs.framerateMax = 25;
                            break;
                        case TVSystem.NTSC_M:
                            vcs.framerateMax = 30;
                            break;
                    }

                    if (profileIndex == 0)
                    {
                        vcs.resolutionAvailable = "1280x960;1280x720";
                        vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, 50);
                    }
                    else
                    {
                        vcs.resolutionAvailable = "720x576;640x480;320x240";
                        vcs.SetDefaultValue(0, 1, 0, 0, 348, 25, 50);
                    }
                    break;
                // DK103(P), DK103M and AD209IP take both resolution lists and the framerate cap
                // from the TV system.
                case "DK103(P)":
                case "DK103M":
                case "AD209IP":
                    switch (tvSystem)
                    {
                        case TVSystem.PAL_I:
                        case TVSystem.PAL_B:
                            vcs.framerateMax = 25;
                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "960x576;720x576;704x576";
                                vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, 50);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "704x576;352x288;176x144";
                                vcs.SetDefaultValue(0, 1, 0, 0, 348, 25, 50);
                            }
                            break;
                        case TVSystem.NTSC_M:
                            vcs.framerateMax = 30;
                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "960x480;720x480;704x480";
                                vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, 50);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "640x480;320x240;160x112";
                                vcs.SetDefaultValue(0, 1, 0, 0, 348, 25, 50);
                            }
                            break;
                    }
                    break;
                // B85(54)-x-IP2 splits on firmware 3_1_0_1_4_18. Null or newer firmware uses one
                // PAL-sized list for every TV system and keeps framerateMax at 25.
                case "B85(54)-x-IP2":
                    if (firmwareVersion is null ||
                        firmwareVersion >= BCamModels.FirmwareVersion3_1_0_1_4_18)
                    {
                        if (profileIndex == 0)
                        {
                            vcs.resolutionAvailable = "960x576;720x576";
                            vcs.SetDefaultValue(0, 0, 0, 0, 2048, 25, 50);
                        }
                        else
                        {
                            vcs.resolutionAvailable = "704x576;352x288";
                            vcs.SetDefaultValue(0, 0, 0, 0, 512, 25, 50);
                        }

                        break;
                    }

                    // Older firmware follows the same layout as the oldest DS03M tier, including
                    // key interval 10 and the extra 704x288 entry on the PAL sub stream.
                    switch (tvSystem)
                    {
                        case TVSystem.PAL_I:
                        case TVSystem.PAL_B:
                            vcs.framerateMax = 25;

                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "960x576;720x576;704x576";
                                vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, 25);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "704x576;704x288;352x288;176x144";
                                vcs.SetDefaultValue(0, 2, 0, 0, 348, 25, 10);
                            }
                            break;
                        case TVSystem.NTSC_M:
                            vcs.framerateMax = 30;
                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "960x480;720x480;704x480";
                                vcs.SetDefaultValue(0, 0, 0, 0, 1600, 25, 25);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "640x480;320x240;160x112";
                                vcs.SetDefaultValue(0, 0, 0, 0, 348, 25, 10);
                            }
                            break;
                    }
                    break;
                // B-10xx lists the same resolutions on both profiles. The profiles differ only in
                // quality default (1 vs 3) and bitrate default (2048 vs 512).
                case "B-10xx":
                    switch (tvSystem)
                    {
                        case TVSystem.PAL_I:
                        case TVSystem.PAL_B:
                            vcs.framerateMax = 25;
                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "704x576;704x288;352x288;176x144";
                                vcs.SetDefaultValue(0, 0, 0, 1, 2048, 25, 50);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "704x576;704x288;352x288;176x144";
                                vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                            }
                            break;
                        case TVSystem.NTSC_M:
                            vcs.framerateMax = 30;
                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "704x480;704x240;352x240;176x112";
                                vcs.SetDefaultValue(0, 0, 0, 1, 2048, 25, 50);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "704x480;704x240;352x240;176x112";
                                vcs.SetDefaultValue(0, 0, 0, 3, 512, 25, 50);
                            }
                            break;
                    }
                    break;
                // B-1011, B-1012 and B-1014 default rate control to 1 and quality to 1. Framerate
                // defaults to 15 on profile 0 and 1 on profile 1.
                case "B-1011":
                case "B-1012":
                case "B-1014":
                    switch (tvSystem)
                    {
                        case TVSystem.PAL_I:
                        case TVSystem.PAL_B:
                            vcs.framerateMax = 25;
                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "704x576;704x288;352x288;176x144";
                                vcs.SetDefaultValue(0, 0, 1, 1, 512, 15, 50);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "704x576;704x288;352x288;176x144";
                                vcs.SetDefaultValue(0, 0, 1, 1, 256, 1, 50);
                            }
                            break;
                        case TVSystem.NTSC_M:
                            vcs.framerateMax = 30;
                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "704x480;704x240;352x240;176x112";
                                vcs.SetDefaultValue(0, 0, 1, 1, 512, 15, 50);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "704x480;704x240;352x240;176x112";
                                vcs.SetDefaultValue(0, 0, 1, 1, 256, 1, 50);
                            }
                            break;
                    }
                    break;
                // Only the PAL branches are present. For NTSC_M no branch runs, so the resolution
                // list stays empty, all defaults stay 0, and framerateMax keeps the generic 25.
                case "B-1018":
                case "B1114":
                    switch (tvSystem)
                    {
                        case TVSystem.PAL_I:
                        case TVSystem.PAL_B:
                            vcs.framerateMax = 25;
                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "960x576;720x576;704x576";
                                vcs.SetDefaultValue(0, 0, 0, 0, 1024, 25, 50);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "704x576;352x288;176x144";
                                vcs.SetDefaultValue(0, 1, 0, 0, 512, 25, 50);
                            }
                            break;
                    }
                    break;
                // B101S(P) and B102S share layout but not bitrates.
                case "B101S(P)":
                case "B102S":
                    // B101S(P) gets 2048 for profile 0 and 512 for profile 1; B102S gets 1600 and
                    // 348.
                    int bitrate = camModel == "B101S(P)" ? 2048 : 1600;
                    int bitrateDefaultForProfile0 = bitrate;
                    int bitrateDefaultForProfile1 = camModel == "B101S(P)" ? 512 : 348;

                    // Only the flag is cleared here, so the quality list built from StreamQuality
                    // stays filled. framerateMax is not changed in this case, so NTSC keeps the
                    // generic 25.
                    vcs.qualitySupported = false;

                    switch (tvSystem)
                    {
                        case TVSystem.PAL_I:
                        case TVSystem.PAL_B:
                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "960x576;720x576;704x576";
                                vcs.SetDefaultValue(0, 0, 0, 0, bitrateDefaultForProfile0, 25, 50);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "704x576;352x288;176x144";
                                vcs.SetDefaultValue(0, 1, 0, 0, bitrateDefaultForProfile1, 25, 50);
                            }
                            break;
                        case TVSystem.NTSC_M:
                            if (profileIndex == 0)
                            {
                                vcs.resolutionAvailable = "960x480;720x480;704x480";
                                vcs.SetDefaultValue(0, 0, 0, 0, bitrateDefaultForProfile0, 25, 50);
                            }
                            else
                            {
                                vcs.resolutionAvailable = "640x480;320x240;160x112";
                                vcs.SetDefaultValue(0, 0, 0, 0, bitrateDefaultForProfile1, 25, 50);
                            }
                            break;
                    }

                    break;
                // Unknown models keep the format, rate-control, quality and deviation lists built
                // above. Their resolution list stays empty and every default stays 0.
                default:
                    // Only deviation remains marked supported; the other seven flags are switched
                    // off.
                    vcs.SetSupportedValue(false, false, false, false, true, false, false, false);
                    break;
            }

            // Returns the filled instance for every model handled after the B-9xx check.
            return vcs;
        }

        /// <summary>
        /// Builds the capability list a UI or caller can pick from. The first item is always
        /// profile 0. When profileCount is 2, one profile-1 item follows for each profile-0
        /// resolution, each carrying the resolution it was built for.
        /// </summary>
        public static List<VcsListItem> CreateVcsListForTVSystem(
            TVSystem tvSystem,
            string camModel,
            b900FirmwareVersion firmwareVersion,
            int profileCount = 2)
        {
            // Only one or two profiles are accepted; 0 or 3 throws before any Distribute call.
            if (profileCount < 1 || profileCount > 2)
                throw new ArgumentOutOfRangeException(nameof(profileCount));

            List<VcsListItem> list = new List<VcsListItem>();

            // Profile 0 is computed without a main-stream resolution, so B4230's
            // resolution-dependent branch is never taken for it.
            uint profileIndex = 0;
            VideoCodingStandart currentVCS = Distribute(camModel, tvSystem, profileIndex, null, firmwareVersion);
            list.Add(new VcsListItem(currentVCS, (int)profileIndex));

            // With two profiles, the profile-0 result drives the loop. For example, B4230 has four
            // main-stream sizes, so the list ends with five items, and only the item for
            // "2590x1520" carries the 1280x750 sub-stream family.
            if (profileCount > 1)
            {
                profileIndex = 1;
                // Each main resolution string is split on ';'. Distribute is called again with
                // that resolution, so the sub-stream capabilities can depend on it.
                foreach (string resolutionString in currentVCS.ResolutionAvailable.Split(';'))
                {
                    // Each entry is turned into a VideoResolution. The same object is passed to
                    // Distribute and stored in the list item.
                    VideoResolution resolution = new VideoResolution(resolutionString);
                    VideoCodingStandart vcs = Distribute(camModel, tvSystem, profileIndex, resolution, firmwareVersion);
                    list.Add(new VcsListItem(vcs, (int)profileIndex, resolution));
                }
            }

            // Items appear in profile order, with profile-1 items in the same order as the
            // profile-0 resolution list.
            return list;
        }
        #endregion // distribution methods
    }
}
