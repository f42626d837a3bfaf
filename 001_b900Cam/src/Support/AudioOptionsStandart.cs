/*
 * Builds a per-model table of audio settings for cameras and video encoders: which audio
 * parameters a device lets a user change, which values each one may take, and which value it
 * starts from. A caller passes a model string, and for some models a firmware version, to the
 * static Distribute method. Distribute creates a fresh AudioOptionsStandart, fills it through a
 * switch on the exact model string and returns it. Each parameter has three linked pieces of
 * state: a Supported flag, an Available list (a semicolon-joined string) or a volume Min/Max pair,
 * and an int Default. The values are exposed only through read-only properties, so an object's
 * contents do not change once Distribute returns. Models the switch does not list, and several
 * that it does, come back with every flag false, every int 0 and every list null.
 */
using VideoSource;
using Peldatro.Camera;
using Peldatro.BSeries;

namespace b900Cam.Support
{
    public sealed class AudioOptionsStandart
    {
        /// <summary>
        /// Starting value for each audio parameter. All are ints except the on/off switch. For
        /// models that Distribute leaves untouched, they keep the CLR default of false or 0.
        /// </summary>
        private bool audioOnDefault;
        private int sourceDefault;
        private int audioFormatDefault;
        private int audioBitrateDefault;
        private int samplingFreqDefault;
        private int audioInVolumeDefault;
        private int audioOutVolumeDefault;

        /// <summary>
        /// Allowed values as text, built in Distribute by joining names or numbers with ';', for
        /// example "8000;32000" for two sampling rates. A model that never assigns one leaves it
        /// null.
        /// </summary>
        private string sourceAvailable;
        private string audioFormatAvailable;
        private string audioBitrateAvailable;
        private string samplingFreqAvailable;
        /// <summary>
        /// Volume bounds for input and output. Most models use 0 to 15, and the B17x0 and B10xx
        /// encoders use 1 to 15. Models that never set them keep 0 and 0.
        /// </summary>
        private int audioInVolumeMin;
        private int audioInVolumeMax;
        private int audioOutVolumeMin;
        private int audioOutVolumeMax;

        /// <summary>
        /// Tell which parameters the device lets a user change. Distribute fills them first with
        /// SetSupportedValue, so a later direct assignment, as in the B12C branch, can switch a
        /// single flag off.
        /// </summary>
        private bool audioOnSupported;
        private bool sourceSupported;
        private bool audioFormatSupported;
        private bool audioBitrateSupported;
        private bool samplingFreqSupported;
        private bool audioInVolumeSupported;
        private bool audioOutVolumeSupported;

        /// <summary>
        /// Every property below is a get-only wrapper over the matching private field. Only code
        /// inside this class, namely Distribute and the three setters, can change the values.
        /// </summary>
        public bool AudioOnDefault
        {
            get { return audioOnDefault; }
        }

        public int SourceDefault
        {
            get { return sourceDefault; }
        }

        public int AudioFormatDefault
        {
            get { return audioFormatDefault; }
        }

        public int AudioBitrateDefault
        {
            get { return audioBitrateDefault; }
        }

        public int SamplingFreqDefault
        {
            get { return samplingFreqDefault; }
        }

        public int AudioInVolumeDefault
        {
            get { return audioInVolumeDefault; }
        }

        public int AudioOutVolumeDefault
        {
            get { return audioOutVolumeDefault; }
        }

        public string SourceAvailable
        {
            get { return sourceAvailable; }
        }

        public string AudioFormatAvailable
        {
            get { return audioFormatAvailable; }
        }

        public string AudioBitrateAvailable
        {
            get { return audioBitrateAvailable; }
        }

        public string SamplingFreqAvailable
        {
            get { return samplingFreqAvailable; }
        }

        public int AudioInVolumeMin
        {
            get { return audioInVolumeMin; }
        }

        public int AudioInVolumeMax
        {
            get { return audioInVolumeMax; }
        }

        public int AudioOutVolumeMin
        {
            get { return audioOutVolumeMin; }
        }

        public int AudioOutVolumeMax
        {
            get { return audioOutVolumeMax; }
        }

        public bool AudioOnSupported
        {
            get { return audioOnSupported; }
        }

        public bool SourceSupported
        {
            get { return sourceSupported; }
        }

        public bool AudioFormatSupported
        {
            get { return audioFormatSupported; }
        }

        public bool AudioBitrateSupported
        {
            get { return audioBitrateSupported; }
        }

        public bool SamplingFreqSupported
        {
            get { return samplingFreqSupported; }
        }

        public bool AudioInVolumeSupported
        {
            get { return audioInVolumeSupported; }
        }

        public bool AudioOutVolumeSupported
        {
            get { return audioOutVolumeSupported; }
        }

        /// <summary>
        /// Copies the seven defaults in one call. The argument order is audio on, source, format,
        /// bitrate, sampling frequency, input volume, output volume, which matches
        /// SetSupportedValue so a case reads column for column. Example: SetDefaultValue(false, 0,
        /// 0, 0, 0, 10, 10) leaves audio off and both volumes at 10.
        /// </summary>
        private void SetDefaultValue(bool audioOn, int source, int audioFormat, int audioBitrate, int samplingFreq, int audioInVolume, int audioOutVolume)
        {
            audioOnDefault = audioOn;
            sourceDefault = source;
            audioFormatDefault = audioFormat;
            audioBitrateDefault = audioBitrate;
            samplingFreqDefault = samplingFreq;
            audioInVolumeDefault = audioInVolume;
            audioOutVolumeDefault = audioOutVolume;
        }

        /// <summary>
        /// Stores the four value lists and both volume ranges in one call. The last four parameters
        /// share names with the volume fields and shadow them, which is why those assignments go
        /// through this.
        /// </summary>
        private void SetAvailableValue(string source, string audioFormat, string audioBitrate, string samplingFreq, int audioInVolumeMin, int audioInVolumeMax, int audioOutVolumeMin, int audioOutVolumeMax)
        {
            sourceAvailable = source;
            audioFormatAvailable = audioFormat;
            audioBitrateAvailable = audioBitrate;
            samplingFreqAvailable = samplingFreq;
            this.audioInVolumeMin = audioInVolumeMin;
            this.audioInVolumeMax = audioInVolumeMax;
            this.audioOutVolumeMin = audioOutVolumeMin;
            this.audioOutVolumeMax = audioOutVolumeMax;
        }

        /// <summary>
        /// Sets all seven Supported flags in the same parameter order as SetDefaultValue. Every
        /// call in Distribute passes false for audioBitrate, so bitrate reads as not changeable
        /// even where a bitrate list such as "16000" is filled.
        /// </summary>
        private void SetSupportedValue(bool audioOn, bool source, bool audioFormat, bool audioBitrate, bool samplingFreq, bool audioInVolume, bool audioOutVolume)
        {
            audioOnSupported = audioOn;
            sourceSupported = source;
            audioFormatSupported = audioFormat;
            audioBitrateSupported = audioBitrate;
            samplingFreqSupported = samplingFreq;
            audioInVolumeSupported = audioInVolume;
            audioOutVolumeSupported = audioOutVolume;
        }

        /// <summary>
        /// Раздает опции камерам
        /// </summary>
        /// <param name="camModel">Модель камеры</param>
        /// <param name="firmwareVersion">Версия прошивки для определенных моделей</param>
        /// <returns>Опции камеры</returns>
        public static AudioOptionsStandart Distribute(string camModel, b900FirmwareVersion firmwareVersion = null)
        {
            // A new object is created per call, so callers never share options. Its fields start
            // at false, 0 and null until a case assigns them.
            AudioOptionsStandart options = new AudioOptionsStandart();

            // Matching is on the exact, case-sensitive model string. A null or unknown model
            // matches no case, and with no default branch the untouched object is returned rather
            // than an exception being thrown.
            switch (camModel)
            {
                #region IP камеры

                #region B1210
                // These IP camera models are listed but break at once. They get the same result as
                // an unknown model: nothing supported and no lists.
                case "B1210R":
                case "B1210DM":
                case "CD400":
                case "CD630":
                case "CD630-4G":
                    break;
                #endregion

                #region B1510
                // Also listed without settings, giving the empty result of the B1210 group.
                case "B1510DV":
                case "B1510RCVZ":
                case "B1510RV":
                    break;
                #endregion

                #region B1710
                // These B1710 suffix variants return the empty object, unlike the plain B1710 case
                // further down, which fills its settings.
                case "B1710DM":
                case "B1710DV":
                case "B1710RV":
                    break;
                #endregion

                #region B2710
                // All thirteen B27xx suffix variants here also return the empty object.
                case "B2710DM":
                case "B2710DV":
                case "B2710DVZ":
                case "B2710R":
                case "B2710RCVZ":
                case "B2710RV":
                case "B2710RVZ":
                case "B2710RZx":
                case "B2720DV":
                case "B2720DVZ":
                case "B2720RV":
                case "B2720RVZ":
                case "B2720RZx":
                    break;
                #endregion

                #region B-101x
                // The three B-101x models share one setup. The audio switch, format and both
                // volumes are changeable, while source and sampling rate are not. The format list
                // joins three names, and audio starts off with both volumes at 10 on a 0 to 15
                // scale.
                case "B-1011":
                case "B-1012":
                case "B-1014":
                    options.SetSupportedValue(true, false, true, false, false, true, true);
                    options.sourceAvailable = AudioSource.MIC1N.GetName();
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(false, 0, 0, 0, 0, 10, 10);
                    break;

                // Differs from B-101x in two ways: sampling frequency is changeable with
                // "8000;32000", and the bitrate list is never set, so AudioBitrateAvailable is
                // null for this model.
                case "B101S(P)":
                    options.SetSupportedValue(true, false, true, false, true, true, true);
                    options.sourceAvailable = AudioSource.MIC1N.GetName();
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.samplingFreqAvailable = "8000;32000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(false, 0, 0, 0, 0, 10, 10);
                    break;

                // Like B-101x, but with no bitrate list and with both volume defaults lowered to
                // 8.
                case "B102S":
                    options.SetSupportedValue(true, false, true, false, false, true, true);
                    options.sourceAvailable = AudioSource.MIC1N.GetName();
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.samplingFreqAvailable = "8000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(false, 0, 0, 0, 0, 8, 8);
                    break;

                // Same lists and ranges as B-101x. Only the default differs: audio starts on.
                case "B-1018":
                    options.SetSupportedValue(true, false, true, false, false, true, true);
                    options.sourceAvailable = AudioSource.MIC1N.GetName();
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(true, 0, 0, 0, 0, 10, 10);
                    break;

                // Same as B-1018 except that both volume defaults are 7.
                case "B1114":
                    options.SetSupportedValue(true, false, true, false, false, true, true);
                    options.sourceAvailable = AudioSource.MIC1N.GetName();
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(true, 0, 0, 0, 0, 7, 7);
                    break;
                #endregion

                #region B12C
                // SetSupportedValue runs before the firmware check. The newer-firmware branch
                // overrides the output volume flag after it, and swapping the order would set that
                // flag back to true. Source is marked changeable, and its list is chosen below by
                // firmware.
                case "B12C":
                    options.SetSupportedValue(true, true, true, false, true, true, true);
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000;32000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    // A null firmware version is treated like a new one here, so a caller that
                    // passes no version gets the newer setup. Example: null gives the MIC1F-only
                    // source list, output volume not changeable and audio off. An older version
                    // gives MIC1F;MIC1N, audio on, format default 1 and volumes at 8. The >= test
                    // uses the operators defined for b900FirmwareVersion.
                    if (firmwareVersion == null || firmwareVersion >= BCamModels.FirmwareVersion3_1_0_1_4_18)
                    {
                        options.sourceAvailable = AudioSource.MIC1F.GetName();
                        // The output volume range stays 0 to 15 even though this flag is switched
                        // off, so a consumer reading only the range would still see 0 to 15.
                        options.audioOutVolumeSupported = false;
                        options.SetDefaultValue(false, 0, 0, 0, 0, 10, 10);
                    }
                    else
                    {
                        options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                        options.SetDefaultValue(true, 0, 1, 0, 0, 8, 8);
                    }
                    break;
                #endregion

                #region B12CW
                // Output volume is unsupported from the start and its range is never assigned, so
                // AudioOutVolumeMin and AudioOutVolumeMax stay 0. The output default passed below
                // is 0 to match.
                case "B12CW":
                    options.SetSupportedValue(true, true, true, false, true, true, false);
                    options.sourceAvailable = AudioSource.MIC1F.GetName();
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000;32000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.SetDefaultValue(false, 0, 0, 0, 0, 10, 0);
                    break;
                #endregion
                
                #region B1710
                // These four models get both sources and the 8000;32000 list, with audio on by
                // default. The B1510 group below has the same lists but starts with audio off.
                case "B1710":
                case "B2250":
                case "B2710DR":
                case "B2710DMR":
                    options.SetSupportedValue(true, true, true, false, true, true, true);
                    options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000;32000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(true, 0, 0, 0, 0, 10, 10);
                    break;

                // Identical lists and ranges to the group above, but the audio on/off switch is
                // marked not changeable and audio starts off.
                case "B1710DMR":
                    options.SetSupportedValue(false, true, true, false, true, true, true);
                    options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000;32000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(false, 0, 0, 0, 0, 10, 10);
                    break;
                #endregion

                #region B15xx
                // Same flags, lists and ranges as the B1710 group above, differing only in the
                // audio-off default.
                case "B1510":
                case "B1510-4G":
                case "B1510DR":
                case "B1510DMR":
                case "B1710DR":
                case "B2710":
                case "B2710-4G":
                case "B2720":
                case "B5650":
                    options.SetSupportedValue(true, true, true, false, true, true, true);
                    options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000;32000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(false, 0, 0, 0, 0, 10, 10);
                    break;
                #endregion
                
                #region DS03M(P)
                // Here a null firmware version counts as old, the reverse of B12C and
                // B85(54)-x-IP2, because the check needs a non-null version before comparing.
                // Newer firmware gets three formats with the format flag on. Older firmware lists
                // only PCMU with the format flag off.
                case "DS03M(P)":
                case "S03M":
                    if (firmwareVersion != null && firmwareVersion >= BCamModels.FirmwareVersion3_1_0_0_1_18)
                    {
                        options.SetSupportedValue(true, false, true, false, false, true, true);
                        options.sourceAvailable = AudioSource.MIC1F.GetName();
                        options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                            StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                        options.audioBitrateAvailable = "16000";
                        options.samplingFreqAvailable = "8000";
                        options.audioInVolumeMin = 0;
                        options.audioInVolumeMax = 15;
                        options.audioOutVolumeMin = 0;
                        options.audioOutVolumeMax = 15;
                        options.SetDefaultValue(true, 0, 1, 0, 0, 8, 8);
                    }
                    else
                    {
                        options.SetSupportedValue(true, false, false, false, false, true, true);
                        options.sourceAvailable = AudioSource.MIC1F.GetName();
                        options.audioFormatAvailable = StreamFormat.PCMU.GetName();
                        options.audioBitrateAvailable = "16000";
                        options.samplingFreqAvailable = "8000";
                        options.audioInVolumeMin = 0;
                        options.audioInVolumeMax = 15;
                        options.audioOutVolumeMin = 0;
                        options.audioOutVolumeMax = 15;
                        // With the single-entry format list the format default is 0. The newer
                        // branch above, with three entries, uses 1.
                        options.SetDefaultValue(true, 0, 0, 0, 0, 8, 8);
                    }
                    break;
                #endregion

                #region DS05MP(P)
                // Seven models share one setup: a two-entry source list, 8000 as the only sampling
                // rate, audio on, format default 1 and both volumes at 8.
                case "DS05M(P)":
                case "DS06":
                case "DS06M":
                case "S06P":
                case "S06M":
                case "AD103IPP":
                case "ADDI06P-3L":
                    options.SetSupportedValue(true, false, true, false, false, true, true);
                    options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(true, 0, 1, 0, 0, 8, 8);
                    break;
                #endregion
				#region DK103
				// The audio on/off flag is false for these three models and no bitrate list is
				// set. Defaults still start audio on, with volumes at 8.
				case "DK103(P)":
				case "DK103M":
				case "AD209IP":
					options.SetSupportedValue(false, false, true, false, false, true, true);
					options.sourceAvailable = AudioSource.MIC1F.GetName();
					options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
						StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
					options.samplingFreqAvailable = "8000";
					options.audioInVolumeMin = 0;
					options.audioInVolumeMax = 15;
					options.audioOutVolumeMin = 0;
					options.audioOutVolumeMax = 15;
					options.SetDefaultValue(true, 0, 0, 0, 0, 8, 8);
					break;
				#endregion

				#endregion

				#region IP видеокодеры
                #region B-9xx
                // Only the on/off switch and source are changeable for this encoder. Format,
                // bitrate and sampling lists stay null and the volume ranges stay 0. The two
                // defaults are written straight to the fields rather than through SetDefaultValue,
                // and the remaining defaults keep 0.
                case "B-9xx":
                    options.SetSupportedValue(true, true, false, false, false, false, false);
                    options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                    options.audioOnDefault = false;
                    options.sourceDefault = 0;
                    break;
                #endregion

                #region B55.3
                // The sampling list has three rates, 8000;16000;32000, compared with the two-rate
                // lists used by the cameras above.
                case "B55-3":
                    options.SetSupportedValue(true, true, true, false, true, true, true);
                    options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000;16000;32000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(false, 0, 0, 0, 0, 10, 10);
                    break;

                // Same as B55-3 except that AAC is added as a fourth format name.
                case "B85-20":
                    options.SetSupportedValue(true, true, true, false, true, true, true);
                    options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                    options.audioFormatAvailable = string.Format("{0};{1};{2};{3}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName(),
                        StreamFormat.AAC.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000;16000;32000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(false, 0, 0, 0, 0, 10, 10);
                    break;
                #endregion

                #region B55.5
                // Six encoder models share the two-rate sampling list and three formats, with
                // audio off and volumes at 10.
                case "B85-20H":
                case "B4230":
                case "B55-3H":
                case "B55-5H":
                case "B96-30":
                case "B96-30H":
                    options.SetSupportedValue(true, true, true, false, true, true, true);
                    options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000;32000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(false, 0, 0, 0, 0, 10, 10);
                    break;
                #endregion

                #region B17x0
                // Volume ranges here start at 1 rather than 0, and the defaults of 1 sit at the
                // bottom of that range. AAC is listed as a fourth format.
                case "B1720":
                case "B2.970":
                case "B2.970F":
                    options.SetSupportedValue(true, true, true, false, true, true, true);
                    options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                    options.audioFormatAvailable = string.Format("{0};{1};{2};{3}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName(),
                        StreamFormat.AAC.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000;32000";
                    options.audioInVolumeMin = 1;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 1;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(false, 0, 0, 0, 0, 1, 1);
                    break;
                #endregion

                #region B10xx
                case "B-10xx":
                    if (firmwareVersion != null && firmwareVersion == new b900FirmwareVersion("2.2.1.8"))
                    {
                        options.SetSupportedValue(true, true, false, false, true, false, false);
                        options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                        options.samplingFreqAvailable = "8000;32000";
                        options.audioOnDefault = false;
                        options.sourceDefault = 0;
                        options.samplingFreqDefault = 0;
                    }
                    else
                    {
                        options.SetSupportedValue(true, true, true, false, true, true, true);
                        options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                        options.audioFormatAvailable = string.Format("{0};{1};{2};{3}", StreamFormat.PCM.GetName(),
                            StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName(),
                            StreamFormat.AAC.GetName());
                        options.audioBitrateAvailable = "16000";
                        options.samplingFreqAvailable = "8000;32000";
                        options.audioInVolumeMin = 1;
                        options.audioInVolumeMax = 15;
                        options.audioOutVolumeMin = 1;
                        options.audioOutVolumeMax = 15;
                        // Both volumes default to the top of the 1 to 15 range.
                        options.SetDefaultValue(false, 0, 0, 0, 0, 15, 15);
                    }
                    break;

                // Like the full B-10xx branch, but with the three-rate sampling list.
                case "B2.920":
                case "B2.980F":
                    options.SetSupportedValue(true, true, true, false, true, true, true);
                    options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                    options.audioFormatAvailable = string.Format("{0};{1};{2};{3}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName(),
                        StreamFormat.AAC.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000;16000;32000";
                    options.audioInVolumeMin = 1;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 1;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(false, 0, 0, 0, 0, 15, 15);
                    break;
                #endregion

                #region B2054x
                // Lists and ranges are fixed here; only the defaults depend on firmware. Null or
                // newer versions get audio off and volumes 10. Older versions get audio on, format
                // default 1 and volumes 8, the same split as in the B12C branch.
                case "B85(54)-x-IP2":
                    options.SetSupportedValue(true, true, true, false, true, true, true);
                    options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "16000";
                    options.samplingFreqAvailable = "8000;32000";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    if (firmwareVersion == null || firmwareVersion >= BCamModels.FirmwareVersion3_1_0_1_4_18)
                        options.SetDefaultValue(false, 0, 0, 0, 0, 10, 10);
                    else
                        options.SetDefaultValue(true, 0, 1, 0, 0, 8, 8);
                    break;
                #endregion

                #region CD320
                case "CD300":
                case "CD320":
                    // Sampling frequency is not changeable for these models. Cases that skip the
                    // bitrate and sampling lists leave them null, but this one assigns empty
                    // strings.
                    options.SetSupportedValue(true, true, true, false, false, true, true);
                    options.sourceAvailable = string.Format("{0};{1}", AudioSource.MIC1F.GetName(),
                            AudioSource.MIC1N.GetName());
                    options.audioFormatAvailable = string.Format("{0};{1};{2}", StreamFormat.PCM.GetName(),
                        StreamFormat.PCMU.GetName(), StreamFormat.PCMA.GetName());
                    options.audioBitrateAvailable = "";
                    options.samplingFreqAvailable = "";
                    options.audioInVolumeMin = 0;
                    options.audioInVolumeMax = 15;
                    options.audioOutVolumeMin = 0;
                    options.audioOutVolumeMax = 15;
                    options.SetDefaultValue(true, 0, 1, 0, 0, 8, 8);
                    break;
                #endregion
                #endregion
            }
            // The object is returned whether or not any case matched, so the result is never null.
            // Callers read the Supported flags to tell whether a parameter applies to the model.
            return options;
        }
    }
}
