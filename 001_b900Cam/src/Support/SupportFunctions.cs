/*
 * Maps a camera model name, and optionally its firmware version, to a fixed set of capability
 * flags and protocol choices that the rest of the program can read. Both constructors are private,
 * so instances come only from Distribute. Distribute makes three passes over the same model
 * string. The first picks the audio, movement, network and software flags, the second picks the
 * motion detector protocol, and the third applies sensor defaults and then per-model sensor
 * overrides. Every property has a private setter, so an object does not change after Distribute
 * returns. Firmware version matters only for a few models and is compared against constants held
 * in BCamModels.
 */
using Peldatro.Camera;


namespace b900Cam.Support
{
    /// <summary>
    /// Datorvaldība atbalsta funkciju ieviešana pie b900Cam programmas
    /// </summary>
    public sealed class SupportFunctions
    {
        /// <summary>
        /// Set by either construction path; on the fourteen-argument constructor path this is the
        /// first positional argument.
        /// </summary>
        public bool IsAudioSupported { get; private set; }

        public bool IsOutAudioSupported { get; private set; }

        public bool IsPanSupported { get; private set; }

        public bool IsTiltSupported { get; private set; }

        public bool IsZoomSupported { get; private set; }

        public bool IsFocusSupported { get; private set; }

        public bool IsBrushSupported { get; private set; }

        public bool IsLampSupported { get; private set; }

        /// <summary>
        /// Distribute sets this true for every model and clears it only for the models in the last
        /// group of its third switch, together with IsOutputSensorSupported and the input protocol.
        /// </summary>
        public bool IsSensorSupport { get; private set; }

        /// <summary>
        /// SDK unless the third switch in Distribute picks a CGI variant or Unsupported for the
        /// model.
        /// </summary>
        public InputDetectorProtocol InputDetectorProtocol { get; private set; }

        /// <summary>
        /// Only B102S sets this; every other model keeps the false default.
        /// </summary>
        public bool IsMultipleSensorSupported { get; private set; }

        public bool IsOutputSensorSupported { get; private set; }

        /// <summary>
        /// True only for the DS05M(P)/DS06/S06/AD group, for DK103 units with a known firmware at
        /// or above FirmwareVersion3_1_0_0_2_18, and for DS03M(P)/S03M units whose firmware is
        /// unknown or at least FirmwareVersion3Gen.
        /// </summary>
        public bool IsOutputSensorSettingSupported { get; private set; }

        /// <summary>
        /// Stays Unsupported unless one of the DS, S, AD or DK103 models sets CGIv1r2; no other
        /// value is ever assigned.
        /// </summary>
        public OutputDetectorProtocol OutputDetectorProtocol { get; private set; }

        /// <summary>
        /// Derived rather than stored, so it always agrees with MotionDetectorProtocol. Distribute
        /// assigns that protocol in every branch of its second switch, and only DS03M(P)/S03M with
        /// a known firmware below FirmwareVersion3Gen get Unsupported, so only they report false.
        /// </summary>
        public bool IsMotionDetectorSupport { get { return MotionDetectorProtocol != MotionDetectorProtocol.Unsupported; } }

        public MotionDetectorProtocol MotionDetectorProtocol { get; private set; }

        public bool IsUpdatePTZProtocolSupported { get; private set; }

        /// <summary>
        /// Defaults to true on the constructor path. It is turned off for B55-3H, B55-5H, B96-30
        /// and B96-30H once a known firmware reaches FirmwareVersion3_16, and it is passed as false
        /// for the DS, S, AD and DK103 models.
        /// </summary>
        public bool IsAbilityProtocolChange { get; private set; }

        /// <summary>
        /// Only SetHardwareSupportedValue sets this. The fourteen-argument constructor never
        /// touches it or IsLTESupported, so every model built that way reports both as false.
        /// </summary>
        public bool IsWiFiSupported { get; private set; }

        public bool IsLTESupported { get; private set; }

        public bool IsEthernetSupported { get; private set; }

        public bool IsVPNSupported { get; private set; }

        public bool IsDDNSSupported { get; private set; }

        /// <summary>
        /// Every branch in Distribute passes false, so this is false for all models it builds.
        /// </summary>
        public bool IsPPPoESupported { get; private set; }

        /// <summary>
        /// Leaves every flag false. It is used only together with SetHardwareSupportedValue and
        /// SetSoftwareSupportedValue, which between them assign every flag the other constructor
        /// covers, plus WiFi and LTE.
        /// </summary>
        private SupportFunctions()
        {
            // NOP
        }

        /// <summary>
        /// Argument order matters because every call in Distribute passes positional booleans:
        /// audio, output audio, pan, tilt, zoom, focus, brush, lamp, PTZ protocol update, protocol
        /// change, Ethernet, VPN, DDNS, PPPoE. The defaults on the last five are never relied on,
        /// since each call passes all fourteen values.
        /// </summary>
        private SupportFunctions(
            bool audio,
            bool outAudio,
            bool pan,
            bool tilt,
            bool zoom,
            bool focus,
            bool brush,
            bool lamp,
            bool updatePTZProtocol,
            bool protocolSetting = true,
            bool ethernet = true,
            bool vpn = true,
            bool ddns = true,
            bool pppoe = false)
        {
            IsAudioSupported = audio;
            IsOutAudioSupported = outAudio;
            IsPanSupported = pan;
            IsTiltSupported = tilt;
            IsZoomSupported = zoom;
            IsFocusSupported = focus;
            IsBrushSupported = brush;
            IsLampSupported = lamp;
            IsUpdatePTZProtocolSupported = updatePTZProtocol;
            IsAbilityProtocolChange = protocolSetting;
            IsEthernetSupported = ethernet;
            IsVPNSupported = vpn;
            IsDDNSSupported = ddns;
            IsPPPoESupported = pppoe;
        }

        /// <summary>
        /// Hardware half of the two-step setup and meant to follow the parameterless constructor.
        /// Unlike the constructor, it also sets WiFi and LTE as the ninth and tenth arguments, with
        /// Ethernet last.
        /// </summary>
        private void SetHardwareSupportedValue(bool audio, bool outAudio, bool pan, bool tilt, bool zoom, bool focus, bool brush, bool lamp,
            bool wifi, bool lte, bool ethernet)
        {
            IsAudioSupported = audio;
            IsOutAudioSupported = outAudio;
            IsPanSupported = pan;
            IsTiltSupported = tilt;
            IsZoomSupported = zoom;
            IsFocusSupported = focus;
            IsBrushSupported = brush;
            IsLampSupported = lamp;
            IsWiFiSupported = wifi;
            IsLTESupported = lte;
            IsEthernetSupported = ethernet;
        }

        /// <summary>
        /// Software half, taking PTZ protocol update, protocol change, VPN, DDNS and PPPoE in that
        /// order. It touches none of the properties SetHardwareSupportedValue sets, so the order of
        /// the two calls does not change the result.
        /// </summary>
        private void SetSoftwareSupportedValue(
            bool updatePTZProtocol,
            bool protocolSetting,
            bool vpn,
            bool ddns,
            bool pppoe)
        {
            IsUpdatePTZProtocolSupported = updatePTZProtocol;
            IsAbilityProtocolChange = protocolSetting;
            IsVPNSupported = vpn;
            IsDDNSSupported = ddns;
            IsPPPoESupported = pppoe;
        }

        /// <summary>
        /// Model matching is an ordinary C# string switch, so it is exact and case-sensitive, and a
        /// null or unknown name falls to each switch's default branch. Example: B55-5H with a null
        /// firmware gets audio, output audio, pan, tilt, zoom, focus and PTZ protocol update, and
        /// keeps protocol change true. It gets motion protocol CGIv2r1 and input protocol CGIv1r2,
        /// with sensors enabled and output protocol Unsupported.
        /// </summary>
        public static
            SupportFunctions Distribute(string deviceModel, b900FirmwareVersion firmwareVersion = null)
        {
            SupportFunctions supportFunction;

            // First pass sets the capability flags. Models that need WiFi or LTE values use the
            // two-step setup; the rest use the fourteen-argument constructor.
            switch (deviceModel)
            {
                case "B1210R":
                case "B1210DM":
                case "CD400":
                case "CD630":
                    // No hardware features and no PTZ protocol update; protocol change, Ethernet,
                    // VPN and DDNS stay on.
                    supportFunction = new SupportFunctions(false, false, false, false, false,
                        false, false, false, false, true, true, true, true, false);
                    break;
                case "CD630-4G":
                    supportFunction = new SupportFunctions();
                    // LTE and Ethernet on, WiFi off; the software flags match those the
                    // constructor path passes for most models.
                    supportFunction.SetHardwareSupportedValue(false, false, false, false, false,
                        false, false, false, false, true, true);
                    supportFunction.SetSoftwareSupportedValue(false, true, true, true, false);
                    break;
                case "B12CW":
                    supportFunction = new SupportFunctions();
                    // Audio and WiFi on, LTE off.
                    supportFunction.SetHardwareSupportedValue(true, false, false, false, false,
                        false, false, false, true, false, true);
                    supportFunction.SetSoftwareSupportedValue(false, true, true, true, false);
                    break;
                case "B12C":
                    supportFunction = new SupportFunctions();
                    // Same as B12CW except that LTE is on in place of WiFi.
                    supportFunction.SetHardwareSupportedValue(true, false, false, false, false,
                        false, false, false, false, true, true);
                    supportFunction.SetSoftwareSupportedValue(false, true, true, true, false);
                    break;
                case "CD300":
                case "CD320":
                    supportFunction = new SupportFunctions(true, false, false, false, false,
                        false, false, false, false, true, true, true, true, false);
                    break;
                case "B130":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B55-3":
                case "B85-20":
                case "B85-20H":
                    supportFunction = new SupportFunctions(true, true, true, true, true, true,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B55-3H":
                case "B55-5H":
                case "B96-30":
                case "B96-30H":
                    // Unknown firmware keeps protocol change enabled, while a known firmware at or
                    // above FirmwareVersion3_16 turns it off. Example: with firmware equal to that
                    // constant, >= is true, the negation is false, and the flag becomes false.
                    var isAbilityProtocolChange =
                        firmwareVersion == null || !(firmwareVersion >= BCamModels.FirmwareVersion3_16);

                    supportFunction = new SupportFunctions(true, true, true, true, true, true,
                        false, false, true, isAbilityProtocolChange, true, true, true, false);
                    break;
                case "B-9xx":
                    // Every flag except PPPoE is on; the B-1011, B-1014, B101S(P) and B-10xx
                    // groups below receive the same values.
                    supportFunction = new SupportFunctions(true, true, true, true, true, true,
                        true, true, true, true, true, true, true, false);
                    break;
                case "B-501C":
                case "B-502H":
                case "B-504C":
                    supportFunction = new SupportFunctions(true, true, true, true, true, true,
                        true, true, false, true, true, true, true, false);
                    break;
                case "B-1011":
                case "B-1012":
                    supportFunction = new SupportFunctions(true, true, true, true, true, true,
                        true, true, true, true, true, true, true, false);
                    break;
                case "B-1014":
                case "B1114":
                case "B-1018":
                    supportFunction = new SupportFunctions(true, true, true, true, true, true,
                        true, true, true, true, true, true, true, false);
                    break;
                case "B101S(P)":
                case "B102S":
                    supportFunction = new SupportFunctions(true, true, true, true, true, true,
                        true, true, true, true, true, true, true, false);
                    break;
                case "B1720":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B2.920":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B2.970F":
                case "B2.970":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B2.980F":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B-10xx":
                    supportFunction = new SupportFunctions(true, true, true, true, true, true,
                        true, true, true, true, true, true, true, false);
                    break;
                case "B1510":
                case "B1510-4G":
                case "B1510DR":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B1510DMR":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B1510DV":
                case "B1510RV":
                    // Only the software and Ethernet flags are on; audio is off as well as
                    // movement.
                    supportFunction = new SupportFunctions(false, false, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B1710":
                case "B1710DR":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B1710DM":
                case "B1710RV":
                case "B1710DV":
                    supportFunction = new SupportFunctions(false, false, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B1710DMR":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B2250":
                case "B5650":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B2710":
                case "B2710DR":
                case "B2710-4G":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B2710DM":
                case "B2710DV":
                case "B2710R":
                case "B2710RV":
                    supportFunction = new SupportFunctions(false, false, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B2710DMR":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B2720":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B2720RV":
                case "B2720DV":
                    supportFunction = new SupportFunctions(false, false, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B1510RCVZ":
                case "B2710DVZ":
                case "B2710RCVZ":
                case "B2710RVZ":
                case "B2710RZx":
                case "B2720RVZ":
                case "B2720DVZ":
                case "B2720RZx":
                    // Zoom and focus without pan or tilt, and no audio.
                    supportFunction = new SupportFunctions(false, false, false, false, true, true,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B4230":
                    supportFunction = new SupportFunctions(true, true, false, false, false, false,
                        false, false, false, true, true, true, true, false);
                    break;
                case "B85(54)-x-IP2":
                    supportFunction = new SupportFunctions(true, true, true, true, true, true,
                        false, false, false, true, true, true, true, false);
                    break;
                
                case "DS03M(P)":
                case "S03M":
                    supportFunction = new SupportFunctions();
                    // Audio in and out plus Ethernet. The software step turns off PTZ protocol
                    // update and protocol change, while VPN and DDNS stay on.
                    supportFunction.SetHardwareSupportedValue(true, true, false, false, false,
                        false, false, false, false, false, true);
                    supportFunction.SetSoftwareSupportedValue(false, false, true, true, false);
                    break;

                case "DS05M(P)":
                case "DS06":
                case "DS06M":
                case "S06P":
                case "S06M":
                case "AD103IPP":
                case "AD209IP":
                case "ADDI06P-3L":
                    supportFunction = new SupportFunctions();
                    // Same values as DS03M(P)/S03M; the two groups differ only in the later
                    // switches.
                    supportFunction.SetHardwareSupportedValue(true, true, false, false, false,
                        false, false, false, false, false, true);
                    supportFunction.SetSoftwareSupportedValue(false, false, true, true, false);
                    break;
                case "DK103(P)":
                case "DK103M":
                    supportFunction = new SupportFunctions();
                    // Same as the DS groups, but with WiFi and LTE also on.
                    supportFunction.SetHardwareSupportedValue(true, true, false, false, false,
                        false, false, false, true, true, true);
                    supportFunction.SetSoftwareSupportedValue(false, false, true, true, false);
                    break;

                default:
                    // Unmatched names, including null, get no hardware features but keep protocol
                    // change, Ethernet, VPN and DDNS.
                    supportFunction = new SupportFunctions(false, false, false, false, false,
                        false, false, false, false, true, true, true, true, false);
                    break;
            }
            
            // Second pass sets the motion detector protocol. Every branch, including default,
            // assigns a value, so the parameterless constructor's default value never reaches the
            // caller.
            switch (deviceModel)
            {
                case "B1510DV":
                case "B2710DV":
                case "B2710DVZ":
                case "B4230":
                case "B55-5H":
                    supportFunction.MotionDetectorProtocol = MotionDetectorProtocol.CGIv2r1;
                    break;
                case "DS05M(P)":
                case "DS06":
                case "DS06M":
                case "DK103(P)":
                case "DK103M":
                case "S06P":
                case "S06M":
                case "AD103IPP":
                case "AD209IP":
                case "ADDI06P-3L":
                    supportFunction.MotionDetectorProtocol = MotionDetectorProtocol.CGIv1r2;
                    break;
                case "DS03M(P)":
                case "S03M":
                    // Unknown firmware is treated as new enough. Only a known version below
                    // FirmwareVersion3Gen gets Unsupported, which makes IsMotionDetectorSupport
                    // false.
                    if ((firmwareVersion == null) || (firmwareVersion >= BCamModels.FirmwareVersion3Gen))
                    {
                        supportFunction.MotionDetectorProtocol = MotionDetectorProtocol.CGIv1r2;
                    }
                    else
                    {
                        supportFunction.MotionDetectorProtocol = MotionDetectorProtocol.Unsupported;
                    }
                    break;
                case "B102S":
                    supportFunction.MotionDetectorProtocol = MotionDetectorProtocol.CGIv1r2;
                    break;
                case "B-1014":
                case "B-1018":
                case "B1114":
                    supportFunction.MotionDetectorProtocol = MotionDetectorProtocol.CGIv1r1;
                    break;
                default:
                    // SDK for every model not named above, including unknown names.
                    supportFunction.MotionDetectorProtocol = MotionDetectorProtocol.SDK;
                    break;
            }

            // Sensor defaults for all models. They must be set before the third switch so that its
            // overrides are the values that remain.
            supportFunction.IsSensorSupport = true;
            supportFunction.IsOutputSensorSupported = true;
            supportFunction.IsOutputSensorSettingSupported = false;
            supportFunction.InputDetectorProtocol = InputDetectorProtocol.SDK;
            supportFunction.OutputDetectorProtocol = OutputDetectorProtocol.Unsupported;
            
            // Third pass applies per-model sensor overrides. It has no default branch, so any
            // model not listed keeps the defaults just set.
            switch (deviceModel)
            {
                case "B4230":
                    supportFunction.InputDetectorProtocol = InputDetectorProtocol.CGIv2r1;
                    break;
                case "B55-5H":
                    supportFunction.InputDetectorProtocol = InputDetectorProtocol.CGIv1r2;
                    break;
                case "DS05M(P)":
                case "DS06":
                case "DS06M":
                case "S06P":
                case "S06M":
                case "AD103IPP":
                case "AD209IP":
                case "ADDI06P-3L":
                    supportFunction.IsOutputSensorSettingSupported = true;
                    supportFunction.InputDetectorProtocol = InputDetectorProtocol.CGIv1r2;
                    supportFunction.OutputDetectorProtocol = OutputDetectorProtocol.CGIv1r2;
                    break;
                case "DK103(P)":
                case "DK103M":
                    // Unlike DS03M(P)/S03M, unknown firmware here does not enable output sensor
                    // settings; the version must be known and at least
                    // FirmwareVersion3_1_0_0_2_18.
                    if ((firmwareVersion != null) && (firmwareVersion >= BCamModels.FirmwareVersion3_1_0_0_2_18))
                    {
                        supportFunction.IsOutputSensorSettingSupported = true;
                    }
                    supportFunction.InputDetectorProtocol = InputDetectorProtocol.CGIv1r2;
                    supportFunction.OutputDetectorProtocol = OutputDetectorProtocol.CGIv1r2;
                    break;
                case "DS03M(P)":
                case "S03M":
                    // This is the same firmware test as in the motion pass, so for these models
                    // motion support and output sensor settings are either both on or both off.
                    if ((firmwareVersion == null) || (firmwareVersion >= BCamModels.FirmwareVersion3Gen))
                    {
                        supportFunction.IsOutputSensorSettingSupported = true;
                    }
                    supportFunction.InputDetectorProtocol = InputDetectorProtocol.CGIv1r2;
                    supportFunction.OutputDetectorProtocol = OutputDetectorProtocol.CGIv1r2;
                    break;
                case "B102S":
                    supportFunction.InputDetectorProtocol = InputDetectorProtocol.CGIv1r2;
                    supportFunction.IsMultipleSensorSupported = true;
                    break;
                case "B-1014":
                case "B-1018":
                case "B1114":
                    supportFunction.InputDetectorProtocol = InputDetectorProtocol.CGIv1r1;
                    break;
                case "B1210R":
                case "B1210DM":
                case "CD400":
                case "CD630":
                case "CD630-4G":
                case "B12CW":
                case "B12C":
                case "CD300":
                case "CD320":
                case "B1510DMR":
                case "B1510DV":
                case "B1510RV":
                case "B1710DM":
                case "B1710RV":
                case "B1710DV":
                case "B1710DMR":
                case "B2710DM":
                case "B2710DV":
                case "B2710R":
                case "B2710RV":
                case "B2710DMR":
                case "B2720RV":
                case "B2720DV":
                case "B1510RCVZ":
                case "B2710DVZ":
                case "B2710RCVZ":
                case "B2710RVZ":
                case "B2710RZx":
                case "B2720RVZ":
                case "B2720DVZ":
                case "B2720RZx":
                    // These models lose input and output sensor support together.
                    // OutputDetectorProtocol stays at its Unsupported default, and
                    // IsMultipleSensorSupported stays false.
                    supportFunction.IsSensorSupport = false;
                    supportFunction.IsOutputSensorSupported = false;
                    supportFunction.InputDetectorProtocol = InputDetectorProtocol.Unsupported;
                    break;
            }

            // Every branch of the first switch, including default, assigns supportFunction, so the
            // returned object is never null.
            return supportFunction;
        }
    }
}
