/*
 * Builds the image-adjustment profile for one camera model: which picture settings can be changed,
 * the value range allowed for them, and the default for each. Distribute creates an empty instance
 * and picks a branch by exact model string, and for a few models by firmware version. The branch
 * fills the instance through the SetSupportedValue, SetAvailableValue and SetDefaultValue
 * overloads, or by writing fields directly. After the switch, white-balance support is turned off
 * for any model that BCamModels.IsDeviceSDK rejects. Every public property is read-only, so
 * callers can only read the finished profile.
 */
using Peldatro.Camera;

namespace b900Cam.Support
{
    public sealed class ImageOptionsStandart 
    {
        #region Свойства Default
        /// <summary>
        /// Every default starts at 0 or false. A model whose branch never sets a default, or a
        /// model that matches no branch, reports these initial values.
        /// </summary>
        private int brightnessDefault = 0;
        private int hueDefault = 0;
        private int saturationDefault = 0;
        private int contrastDefault = 0;
        private int acutanceDefault = 0;
        private int gammaDefault = 0;
        private int wbRedDefault = 0;
        private int wbGreenDefault = 0;
        private int wbBlueDefault = 0;
        private bool mirrorDefault = false;
        private bool flipDefault = false;
        /// <summary>
        /// Unlike the byte-typed image defaults this is an int. Every branch, and every overload
        /// that does not take it, leaves it at 0.
        /// </summary>
        private int powerFreqDefault = 0;

        public int BrightnessDefault
        {
            get { return brightnessDefault; }
        }

        public int HueDefault
        {
            get { return hueDefault; }
        }

        public int SaturationDefault
        {
            get { return saturationDefault; }
        }

        public int ContrastDefault
        {
            get { return contrastDefault; }
        }

        public int AcutanceDefault
        {
            get { return acutanceDefault; }
        }

        public int GammaDefault
        {
            get { return gammaDefault; }
        }

        public int WbRedDefault
        {
            get { return wbRedDefault; }
        }

        public int WbGreenDefault
        {
            get { return wbGreenDefault; }
        }

        public int WbBlueDefault
        {
            get { return wbBlueDefault; }
        }

        public bool MirrorDefault
        {
            get { return mirrorDefault; }
        }

        public bool FlipDefault
        {
            get { return flipDefault; }
        }

        public int PowerFreqDefault
        {
            get { return powerFreqDefault; }
        }

        #endregion

        #region Свойства Min Max


        /// <summary>
        /// One shared range backs the Min and Max properties of every numeric setting. Only
        /// saturation and contrast can replace the upper bound, through the nullable fields below.
        /// Models that never call SetAvailableValue keep the initial 0..255.
        /// </summary>
        private int minImagesColor = 0;
        private int maxImagesColor = 255;
        /// <summary>
        /// Null means the model has no cap of its own, so the Max getter falls back to
        /// maxImagesColor. In Distribute only the B-9xx branch assigns these fields, setting both
        /// to 127.
        /// </summary>
        private int? saturationMax;
        private int? contrastMax;

        public int BrightnessMin
        {
            get { return minImagesColor; }
        }

        public int BrightnessMax
        {
            get { return maxImagesColor; }
        }

        public int HueMin
        {
            get { return minImagesColor; }
        }

        public int HueMax
        {
            get { return maxImagesColor; }
        }

        public int SaturationMin
        {
            get { return minImagesColor; }
        }

        public int SaturationMax
        {
            // Example: for B-9xx, saturationMax is 127, so this returns 127 while SaturationMin
            // stays 0. For every other model the field is null and the result is maxImagesColor,
            // which is 255 in all branches.
            get
            {
                if (saturationMax == null)
                    return maxImagesColor;

                return saturationMax.Value;
            }
        }

        public int ContrastMin
        {
            get { return minImagesColor; }
        }

        public int ContrastMax
        {
            // Uses the same null fallback as SaturationMax.
            get
            {
                if (contrastMax == null)
                    return maxImagesColor;

                return contrastMax.Value;
            }
        }

        public int AcutanceMin
        {
            get { return minImagesColor; }
        }

        public int AcutanceMax
        {
            get { return maxImagesColor; }
        }

        public int GammaMin
        {
            get { return minImagesColor; }
        }

        public int GammaMax
        {
            get { return maxImagesColor; }
        }

        public int WBRedMin
        {
            get { return minImagesColor; }
        }

        public int WBRedMax
        {
            get { return maxImagesColor; }
        }

        public int WBGreenMin
        {
            get { return minImagesColor; }
        }

        public int WBGreenMax
        {
            get { return maxImagesColor; }
        }

        public int WBBlueMin
        {
            get { return minImagesColor; }
        }

        public int WBBlueMax
        {
            get { return maxImagesColor; }
        }

        /// <summary>
        /// Names of the selectable power frequencies, joined with ';' from PowerFrequency GetName()
        /// texts. It is null when a model never sets it, or when the model passes null to
        /// SetAvailableValue, as the B130 group does.
        /// </summary>
        public string PowerFreqAvailable
        {
            get { return powerFreqAvailable; }
        }

        #endregion

        #region Свойства Supported
        /// <summary>
        /// All support flags start false, so a model that matches no branch reports nothing
        /// adjustable.
        /// </summary>
        private bool brightnessSupported = false;
        private bool hueSupported = false;
        private bool saturationSupported = false;
        private bool contrastSupported = false;
        private bool acutanceSupported = false;
        private bool gammaSupported = false;
        private bool wbRedSupported = false;
        private bool wbGreenSupported = false;
        private bool wbBlueSupported = false;
        private bool mirrorSupported = false;
        private bool flipSupported = false;
        private bool powerFreqSupported = false;

        public bool BrightnessSupported
        {
            get { return brightnessSupported; }
        }

        public bool HueSupported
        {
            get { return hueSupported; }
        }

        public bool SaturationSupported
        {
            get { return saturationSupported; }
        }

        public bool ContrastSupported
        {
            get { return contrastSupported; }
        }

        public bool AcutanceSupported
        {
            get { return acutanceSupported; }
        }

        public bool GammaSupported
        {
            get { return gammaSupported; }
        }

        public bool WBRedSupported
        {
            get { return wbRedSupported; }
        }

        public bool WBGreenSupported
        {
            get { return wbGreenSupported; }
        }

        public bool WBBlueSupported
        {
            get { return wbBlueSupported; }
        }

        public bool MirrorSupported
        {
            get { return mirrorSupported; }
        }

        public bool FlipSupported
        {
            get { return flipSupported; }
        }

        public bool PowerFreqSupported
        {
            get { return powerFreqSupported; }
        }
        #endregion

        #region private functions
        /// <summary>
        /// Backing field for PowerFreqAvailable. It is written by SetAvailableValue and by direct
        /// assignments in Distribute, so the order of those two writes decides which value
        /// survives.
        /// </summary>
        private string powerFreqAvailable;

        /// <summary>
        /// Covers only the four basic settings. It forwards to the full overload with 0 or false
        /// for everything else, which also resets flip, mirror and the power-frequency default.
        /// </summary>
        private void SetDefaultValue(byte brightness, byte hue, byte saturation, byte contrast)
        {
            SetDefaultValue(brightness, hue, saturation, contrast, 0, 0, 0, 0, 0, false, false, 0);
        }

        /// <summary>
        /// Adds acutance and gamma. It forwards 0 for all three white-balance channels and for the
        /// power frequency, so a branch that needs a different powerFreqDefault must assign it
        /// after this call.
        /// </summary>
        private void SetDefaultValue(byte brightness, byte hue, byte saturation, byte contrast, byte acutance, byte gamma)
        {
            SetDefaultValue(brightness, hue, saturation, contrast, acutance, 0, 0, 0, gamma, false, false, 0);
        }

        /// <summary>
        /// Eleven-argument form without a green channel: the argument after wbRed is wbBlue, and
        /// wbGreen is forced to 0. Example: B2720 passes
        /// (128,128,150,128,200,32,32,147,false,false,0), giving acutance 200, red 32, blue 32,
        /// gamma 147 and green 0.
        /// </summary>
        private void SetDefaultValue(byte brightness, byte hue, byte saturation, byte contrast,
            byte acutance, byte wbRed, byte wbBlue, byte gamma, bool flip, bool mirror, int powerFreq)
        {
            SetDefaultValue(brightness, hue, saturation, contrast, acutance, wbRed, 0, wbBlue, gamma, flip, mirror, powerFreq);
        }

        /// <summary>
        /// Every other SetDefaultValue overload ends here, and it overwrites all twelve defaults at
        /// once. Gamma comes after the three white-balance values, and flip comes before mirror.
        /// The byte parameters keep the image defaults within 0..255.
        /// </summary>
        private void SetDefaultValue(byte brightness, byte hue, byte saturation, byte contrast,
            byte acutance, byte wbRed, byte wbGreen, byte wbBlue, byte gamma, bool flip, bool mirror, int powerFreq)
        {
            brightnessDefault = brightness;
            hueDefault = hue;
            saturationDefault = saturation;
            contrastDefault = contrast;
            acutanceDefault = acutance;
            gammaDefault = gamma;
            wbRedDefault = wbRed;
            wbGreenDefault = wbGreen;
            wbBlueDefault = wbBlue;
            mirrorDefault = mirror;
            flipDefault = flip;
            powerFreqDefault = powerFreq;
        }

        /// <summary>
        /// Replaces the shared range and the power-frequency list together. Passing null or
        /// string.Empty discards any list set earlier, so Distribute writes powerFreqAvailable only
        /// after calling this.
        /// </summary>
        private void SetAvailableValue(int minImagesColor, int maxImagesColor, string powerFreq)
        {
            this.minImagesColor = minImagesColor;
            this.maxImagesColor = maxImagesColor;
            this.powerFreqAvailable = powerFreq;
        }

        /// <summary>
        /// Enables at most the four basic settings. Every other flag, including power frequency, is
        /// set to false.
        /// </summary>
        private void SetSupportedValue(bool brightness, bool hue, bool saturation, bool contrast)
        {
            SetSupportedValue(brightness, hue, saturation, contrast, false, false, false, false, false, false, false, false);
        }

        /// <summary>
        /// Adds acutance and gamma support. White balance, flip, mirror and power frequency are
        /// forced off, which is why the CD300 and B55-5H branches set powerFreqSupported after this
        /// call.
        /// </summary>
        private void SetSupportedValue(bool brightness, bool hue, bool saturation, bool contrast, bool acutance, bool gamma)
        {
            SetSupportedValue(brightness, hue, saturation, contrast, acutance, false, false, false, gamma, false, false, false);
        }

        /// <summary>
        /// Uses the same layout without green as the matching SetDefaultValue: argument six is
        /// wbRed, seven is wbBlue, and wbGreenSupported is always false. Example: B1720 passes
        /// (true,false,true,true,true,true,true,false,true,false,true), which turns off hue, gamma
        /// and mirror and turns on flip and power frequency.
        /// </summary>
        private void SetSupportedValue(bool brightness, bool hue, bool saturation, bool contrast,
            bool acutance, bool wbRed, bool wbBlue, bool gamma, bool flip, bool mirror, bool powerFreq)
        {
            SetSupportedValue(brightness, hue, saturation, contrast, acutance, wbRed, false, wbBlue, gamma, flip, mirror, powerFreq);
        }

        /// <summary>
        /// Every support overload ends here and replaces all twelve flags. The white-balance flags
        /// it sets can still be cleared at the end of Distribute.
        /// </summary>
        private void SetSupportedValue(bool brightness, bool hue, bool saturation, bool contrast,
            bool acutance, bool wbRed, bool wbGreen, bool wbBlue, bool gamma, bool flip, bool mirror, bool powerFreq)
        {
            brightnessSupported = brightness;
            hueSupported  = hue;
            saturationSupported = saturation;
            contrastSupported = contrast;
            acutanceSupported = acutance;
            gammaSupported = gamma;
            wbRedSupported = wbRed;
            wbGreenSupported = wbGreen;
            wbBlueSupported = wbBlue;
            mirrorSupported = mirror;
            flipSupported = flip;
            powerFreqSupported = powerFreq;
        }
        #endregion

        /// <summary>
        /// Returns a new instance on each call. The model must match a case label exactly, as a
        /// case-sensitive string comparison, so a label such as "B-10xx" matches only that literal
        /// text. An unmatched model keeps the initial state: nothing supported, range 0..255, zero
        /// defaults and no power-frequency list. Only the S06P/DS06 and DS05M(P) branches look at
        /// firmwareVersion, and there a null version takes the same path as the newest firmware.
        /// </summary>
        public static ImageOptionsStandart Distribute(string camModel, b900FirmwareVersion firmwareVersion = null)
        {
            // A fresh instance, so the field initializers supply every value a branch leaves
            // untouched.
            ImageOptionsStandart imageOptions = new ImageOptionsStandart();

            switch (camModel)
            {
                //Цветные уличные
                #region Цветные уличные

                case "B130":
                case "B-501C":
                case "B-502H":
                case "B-504C":
                    // Basic four-setting profile. The initial 0..255 range is written again, and
                    // the power-frequency list is left null.
                    imageOptions.SetSupportedValue(true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, null);
                    imageOptions.SetDefaultValue(171, 128, 178, 100);
                    break;

                case "B-10xx":
                    imageOptions.SetSupportedValue(true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, null);
                    imageOptions.SetDefaultValue(171, 128, 178, 100);
                    break;

                case "B85(54)-x-IP2":
                    imageOptions.SetSupportedValue(true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, null);
                    imageOptions.SetDefaultValue(112, 113, 128, 100);
                    break;

                case "B-1011":
                case "B-1012":
                case "B-1014":
                case "B-1018":
                case "B1114":
                    imageOptions.SetSupportedValue(true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, null);
                    // Same as the B85(54)-x-IP2 branch except that the contrast default is 132
                    // instead of 100.
                    imageOptions.SetDefaultValue(112, 113, 128, 132);
                    break;

                case "B101S(P)":
                case "B102S":
                    imageOptions.SetSupportedValue(true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, null);
                    imageOptions.SetDefaultValue(112, 113, 128, 100);
                    break;

                case "B1210R":
                case "B1210DM":
                    // Full twelve-flag profile. The power-frequency list is assigned after
                    // SetAvailableValue because that call would otherwise replace it with
                    // string.Empty.
                    imageOptions.SetSupportedValue(true, true, true, true, true, true, true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    // Full overload: acutance 128, red 98, green 128, blue 178, gamma 128, flip
                    // and mirror off.
                    imageOptions.SetDefaultValue(128, 128, 128, 128, 128, 98, 128, 178, 128, false, false, 0);
                    break;

                case "B12C":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true, true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    imageOptions.SetDefaultValue(128, 128, 100, 128, 128, 98, 128, 178, 128, false, false, 0);
                    break;

                case "B12CW":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true, true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    // Among the branches here, only B12CW defaults flip and mirror to true. Its
                    // gamma default is 125.
                    imageOptions.SetDefaultValue(128, 128, 100, 128, 128, 98, 128, 178, 125, true, true, 0);
                    break;

                case "CD300":
                case "CD320":
                case "CD400":
                case "CD630":
                case "CD630-4G":
                    // The six-argument SetSupportedValue turns power frequency off, so
                    // powerFreqSupported must be set after it. This group is the only one whose
                    // list also includes the Auto frequency.
                    imageOptions.SetSupportedValue(true, true, true, true, true, true);
                    imageOptions.powerFreqSupported = true;
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.Auto.GetName() + ";" + PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    // This overload resets powerFreqDefault to 0, so any power-frequency default
                    // has to be assigned after this call, as the next line does.
                    imageOptions.SetDefaultValue(128, 128, 128, 128, 128, 128);
                    imageOptions.powerFreqDefault = 0;
                    break;

                case "B1510":
                case "B1510-4G":
                case "B1510DMR":
                case "B1510DR":
                case "B1510DV":
                case "B1510RCVZ":
                case "B1510RV":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    imageOptions.SetDefaultValue(128, 128, 128, 128, 160, 128);
                    break;

                case "B1710":
                case "B1710DR":
                case "B1710DV":
                case "B1710DM":
                case "B1710DMR":
                case "B1710RV":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true, true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    // Full overload: acutance 110, red 128, green 76, blue 128, gamma 128.
                    imageOptions.SetDefaultValue(150, 130, 161, 128, 110, 128, 76, 128, 128, false, false, 0);
                    break;

                case "B2250":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true, true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    imageOptions.SetDefaultValue(128, 128, 180, 128, 128, 128, 128, 128, 120, false, false, 0);
                    break;

                case "B2710":
                case "B2710DM":
                case "B2710DMR":
                case "B2710DR":
                case "B2710DV":
                case "B2710DVZ":
                case "B2710R":
                case "B2710RV":
                case "B2710RCVZ":
                case "B2710RVZ":
                case "B2710RZx":
                case "B2710-4G":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true, true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    // Full overload: acutance 160, red 128, green 76, blue 128, gamma 128.
                    imageOptions.SetDefaultValue(128, 128, 110, 128, 160, 128, 76, 128, 128, false, false, 0);
                    break;

                case "B2720":
                case "B2720DV":
                case "B2720DVZ":
                case "B2720RV":
                case "B2720RVZ":
                case "B2720RZx":
                    // Eleven flags, so green white balance is unsupported here while red and blue
                    // are supported.
                    imageOptions.SetSupportedValue(true, true, true, true, true, true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    imageOptions.SetDefaultValue(128, 128, 150, 128, 200, 32, 32, 147, false, false, 0);
                    break;

                case "B4230":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    imageOptions.SetDefaultValue(128, 128, 128, 128, 128, 135);
                    break;

                case "B55-3":
                case "B55-3H":
                case "B85-20":
                case "B85-20H":
                case "B96-30":
                case "B96-30H":
                    // No support, range or default calls are made here, so only power frequency
                    // becomes adjustable. The image settings keep their initial false flags, the
                    // 0..255 range and zero defaults.
                    imageOptions.powerFreqSupported = true;
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    imageOptions.powerFreqDefault = 0;
                    break;

                case "B55-5H":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    // Set after SetSupportedValue so that the six-argument call cannot clear it.
                    // The powerFreqDefault of 0 is written again by the SetDefaultValue call
                    // below.
                    imageOptions.powerFreqSupported = true;
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    imageOptions.powerFreqDefault = 0;
                    imageOptions.SetDefaultValue(140, 62, 103, 162, 204, 102);
                    break;

                case "B5650":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true, true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    imageOptions.SetDefaultValue(128, 128, 128, 128, 20, 128, 128, 128, 80, false, false, 0); 
                    break;

                #endregion

                //Уличная
                #region Уличная

                case "DS03M(P)":
                case "DK103(P)":
                case "DK103M":
                case "S03M":
                case "AD209IP":
                    // Same calls and values as the B101S(P) branch.
                    imageOptions.SetSupportedValue(true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, null);
                    imageOptions.SetDefaultValue(112, 113, 128, 100);
                    break;

                case "S06P":
                case "DS06":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, null);
                    // Null, or a version at or above FirmwareVersion3_1_0_0_5_18, takes the first
                    // defaults. When the null test is true, the >= comparison is skipped. Older
                    // firmware gets brightness 150, hue 156 and saturation 190 instead of 151, 130
                    // and 99.
                    if (firmwareVersion == null ||
                        firmwareVersion >= BCamModels.FirmwareVersion3_1_0_0_5_18)
                        imageOptions.SetDefaultValue(151, 130, 99, 128, 180, 109);
                    else
                        imageOptions.SetDefaultValue(150, 156, 190, 128, 180, 109);
                    break;

                case "AD103IPP":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, null);
                    imageOptions.SetDefaultValue(151, 130, 99, 127, 180, 109);
                    break;

                case "ADDI06P-3L":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, null);
                    imageOptions.SetDefaultValue(128, 128, 128, 128, 160, 128);
                    break;

                case "DS06M":
                case "S06M":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, null);
                    imageOptions.SetDefaultValue(128, 128, 128, 128, 160, 128);
                    break;

                case "DS05M(P)":
                    imageOptions.SetSupportedValue(true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, null);
                    // Three tiers. Null or at least FirmwareVersion3_1_0_0_5_18 gives
                    // (151,130,99,127). Exactly FirmwareVersion3_1_0_0_4_18 gives hue 156 and
                    // saturation 190. Any other version also drops brightness to 125 and contrast
                    // to 40.
                    if (firmwareVersion == null ||
                        firmwareVersion >= BCamModels.FirmwareVersion3_1_0_0_5_18)
                        imageOptions.SetDefaultValue(151, 130, 99, 127, 180, 109);
                    else if (firmwareVersion == BCamModels.FirmwareVersion3_1_0_0_4_18)
                        imageOptions.SetDefaultValue(151, 156, 190, 127, 180, 109);
                    else
                        imageOptions.SetDefaultValue(125, 156, 190, 40, 180, 109);
                    break;

                case "B1720":
                    imageOptions.SetSupportedValue(true, false, true, true, true, true, true, false, true, false, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    // Eleven-argument defaults: red and blue 130, hue 0, gamma 0, and green forced
                    // to 0.
                    imageOptions.SetDefaultValue(130, 0, 130, 130, 130, 130, 130, 0, false, false, 0);
                    break;

                case "B2.920":
                    // Hue, contrast and green are unsupported. Their defaults below are 0, with
                    // acutance 160, red 17, blue 136 and gamma 75.
                    imageOptions.SetSupportedValue(true, false, true, false, true, true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    imageOptions.SetDefaultValue(69, 0, 22, 0, 160, 17, 136, 75, false, false, 0);
                    break;

                case "B2.970":
                case "B2.970F":
                    // Gamma and green are unsupported here, while flip and mirror are supported.
                    imageOptions.SetSupportedValue(true, false, true, true, true, true, true, false, true, true, false);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();

                    imageOptions.SetDefaultValue(148, 0, 224, 175, 144, 219, 179, 70, false, false, 0);
                    break;

                case "B2.980F":
                    imageOptions.SetSupportedValue(true, false, true, true, true, true, true, true, true, true, true);
                    imageOptions.SetAvailableValue(0, 255, string.Empty);
                    imageOptions.powerFreqAvailable = PowerFrequency.v50HZ.GetName() + ";" + PowerFrequency.v60HZ.GetName();
                    imageOptions.SetDefaultValue(68, 0, 130, 208, 172, 219, 179, 70, false, false, 0);
                    break;

                case "B-9xx":
                    // Hue and acutance are unsupported. Saturation and contrast are then capped at
                    // 127, so their range is 0..127 while the other settings stay 0..255.
                    imageOptions.SetSupportedValue(true, false, true, true, false, true);
                    imageOptions.SetAvailableValue(0, 255, null);

                    // Assigned after SetAvailableValue, which sets only the shared bounds, so
                    // these caps are not overwritten.
                    imageOptions.saturationMax = 127;
                    imageOptions.contrastMax = 127;
                    imageOptions.SetDefaultValue(100, 0, 64, 70, 0, 0);
                    break;
                #endregion 
            }
            
            // Runs after the switch for every model, matched or not, so it overrides any
            // white-balance support a branch enabled. The white-balance defaults keep the values
            // the branch set.
            if (!BCamModels.IsDeviceSDK(camModel))
            {
                imageOptions.wbRedSupported = false;
                imageOptions.wbGreenSupported = false;
                imageOptions.wbBlueSupported = false;
            }

            return imageOptions;
        }
    }
}
