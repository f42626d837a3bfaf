namespace Peldatro.Camera {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Peldatro.Camera.Messages", typeof(Messages).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        internal static string AlarmDelay { get { return ResourceManager.GetString("AlarmDelay", resourceCulture); } }

        internal static string AlarmOffDuration { get { return ResourceManager.GetString("AlarmOffDuration", resourceCulture); } }

        internal static string AlarmOnDuration { get { return ResourceManager.GetString("AlarmOnDuration", resourceCulture); } }

        internal static string AudioDetectorTitle { get { return ResourceManager.GetString("AudioDetectorTitle", resourceCulture); } }

        internal static string AudioLevel { get { return ResourceManager.GetString("AudioLevel", resourceCulture); } }

        internal static string AutoThreshold { get { return ResourceManager.GetString("AutoThreshold", resourceCulture); } }

        internal static string Bad { get { return ResourceManager.GetString("Bad", resourceCulture); } }

        internal static string Best { get { return ResourceManager.GetString("Best", resourceCulture); } }

        internal static string CameraIsConnecting { get { return ResourceManager.GetString("CameraIsConnecting", resourceCulture); } }

        internal static string Cancel { get { return ResourceManager.GetString("Cancel", resourceCulture); } }

        internal static string ChangeProfile { get { return ResourceManager.GetString("ChangeProfile", resourceCulture); } }

        internal static string DetectorOn { get { return ResourceManager.GetString("DetectorOn", resourceCulture); } }

        internal static string EditTourNameToolTip { get { return ResourceManager.GetString("EditTourNameToolTip", resourceCulture); } }

        internal static string EnterUserAndPass { get { return ResourceManager.GetString("EnterUserAndPass", resourceCulture); } }

        internal static string Good { get { return ResourceManager.GetString("Good", resourceCulture); } }

        internal static string ImpossibleDisableAllProfiles { get { return ResourceManager.GetString("ImpossibleDisableAllProfiles", resourceCulture); } }

        internal static string MaxProfileCount { get { return ResourceManager.GetString("MaxProfileCount", resourceCulture); } }

        internal static string MotionDetectorTitle { get { return ResourceManager.GetString("MotionDetectorTitle", resourceCulture); } }

        public static string ProfileKey { get { return ResourceManager.GetString("ProfileKey", resourceCulture); } }

        public static string ProfileName { get { return ResourceManager.GetString("ProfileName", resourceCulture); } }

        public static string Resolution { get { return ResourceManager.GetString("Resolution", resourceCulture); } }

        public static string VideoFormat { get { return ResourceManager.GetString("VideoFormat", resourceCulture); } }

        internal static string NeedMaxResolution { get { return ResourceManager.GetString("NeedMaxResolution", resourceCulture); } }

        internal static string NeedPreviousProfile { get { return ResourceManager.GetString("NeedPreviousProfile", resourceCulture); } }

        internal static string NewPresetDefaultName { get { return ResourceManager.GetString("NewPresetDefaultName", resourceCulture); } }

        internal static string NewTourDefaultName { get { return ResourceManager.GetString("NewTourDefaultName", resourceCulture); } }

        internal static string Normal { get { return ResourceManager.GetString("Normal", resourceCulture); } }

        internal static string NotSoGood { get { return ResourceManager.GetString("NotSoGood", resourceCulture); } }

        internal static string NotSupport { get { return ResourceManager.GetString("NotSupport", resourceCulture); } }

        internal static string Off { get { return ResourceManager.GetString("Off", resourceCulture); } }

        internal static string On { get { return ResourceManager.GetString("On", resourceCulture); } }

        internal static string OnDeletePreset { get { return ResourceManager.GetString("OnDeletePreset", resourceCulture); } }

        internal static string OnDeletePresetFromTour { get { return ResourceManager.GetString("OnDeletePresetFromTour", resourceCulture); } }

        internal static string OnDeleteTour { get { return ResourceManager.GetString("OnDeleteTour", resourceCulture); } }

        internal static string OnParameter { get { return ResourceManager.GetString("OnParameter", resourceCulture); } }

        internal static string Open { get { return ResourceManager.GetString("Open", resourceCulture); } }

        internal static string PresetName { get { return ResourceManager.GetString("PresetName", resourceCulture); } }

        internal static string PresetNumber { get { return ResourceManager.GetString("PresetNumber", resourceCulture); } }

        internal static string PresetNumberUsed { get { return ResourceManager.GetString("PresetNumberUsed", resourceCulture); } }

        internal static string PresetOrder { get { return ResourceManager.GetString("PresetOrder", resourceCulture); } }

        internal static string SavingDetectionSettings { get { return ResourceManager.GetString("SavingDetectionSettings", resourceCulture); } }

        internal static string Sensitivity { get { return ResourceManager.GetString("Sensitivity", resourceCulture); } }

        internal static string SetPresetCaption { get { return ResourceManager.GetString("SetPresetCaption", resourceCulture); } }

        internal static string TalkModeInitError { get { return ResourceManager.GetString("TalkModeInitError", resourceCulture); } }

        internal static string TalkModeIsBusy { get { return ResourceManager.GetString("TalkModeIsBusy", resourceCulture); } }

        internal static string TalkModeIsNotSupported { get { return ResourceManager.GetString("TalkModeIsNotSupported", resourceCulture); } }

        internal static string Threshold { get { return ResourceManager.GetString("Threshold", resourceCulture); } }

        internal static string ThresholdBuffer { get { return ResourceManager.GetString("ThresholdBuffer", resourceCulture); } }

        internal static string TourName { get { return ResourceManager.GetString("TourName", resourceCulture); } }

        internal static string TurnOn { get { return ResourceManager.GetString("TurnOn", resourceCulture); } }

        internal static string UserRequestTitle { get { return ResourceManager.GetString("UserRequestTitle", resourceCulture); } }

        internal static string Waiting { get { return ResourceManager.GetString("Waiting", resourceCulture); } }

        internal static string WaitPlsCompleteOperation { get { return ResourceManager.GetString("WaitPlsCompleteOperation", resourceCulture); } }

        internal static string WaitTime { get { return ResourceManager.GetString("WaitTime", resourceCulture); } }

        internal static string WarningTitle { get { return ResourceManager.GetString("WarningTitle", resourceCulture); } }

        internal static string WasherWarring { get { return ResourceManager.GetString("WasherWarring", resourceCulture); } }
    }
}
