namespace Peldatro.FilePlayerEx {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Messages() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Peldatro.FilePlayerEx.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AddFrameStreamsOperation {
            get {
                return ResourceManager.GetString("AddFrameStreamsOperation", resourceCulture);
            }
        }
        
        internal static string AllPlayersInPositionHandler {
            get {
                return ResourceManager.GetString("AllPlayersInPositionHandler", resourceCulture);
            }
        }
        
        internal static string Attention {
            get {
                return ResourceManager.GetString("Attention", resourceCulture);
            }
        }
        
        internal static string btnAudio_Tooltip {
            get {
                return ResourceManager.GetString("btnAudio_Tooltip", resourceCulture);
            }
        }
        
        internal static string btnCapture_Tooltip {
            get {
                return ResourceManager.GetString("btnCapture_Tooltip", resourceCulture);
            }
        }
        
        internal static string btnExit_Tooltip {
            get {
                return ResourceManager.GetString("btnExit_Tooltip", resourceCulture);
            }
        }
        
        internal static string btnMinimize_Tooltip {
            get {
                return ResourceManager.GetString("btnMinimize_Tooltip", resourceCulture);
            }
        }
        
        internal static string btnPause_Tooltip {
            get {
                return ResourceManager.GetString("btnPause_Tooltip", resourceCulture);
            }
        }
        
        internal static string btnPlayForward_Tooltip {
            get {
                return ResourceManager.GetString("btnPlayForward_Tooltip", resourceCulture);
            }
        }
        
        internal static string btnSave_Tooltip {
            get {
                return ResourceManager.GetString("btnSave_Tooltip", resourceCulture);
            }
        }
        
        internal static string btnSettings_Tooltip {
            get {
                return ResourceManager.GetString("btnSettings_Tooltip", resourceCulture);
            }
        }
        
        internal static string btnSpeed_Tooltip {
            get {
                return ResourceManager.GetString("btnSpeed_Tooltip", resourceCulture);
            }
        }
        
        internal static string btnStepBackward_Tooltip {
            get {
                return ResourceManager.GetString("btnStepBackward_Tooltip", resourceCulture);
            }
        }
        
        internal static string btnStepForward_Tooltip {
            get {
                return ResourceManager.GetString("btnStepForward_Tooltip", resourceCulture);
            }
        }
        
        internal static string Calculating {
            get {
                return ResourceManager.GetString("Calculating", resourceCulture);
            }
        }
        
        internal static string CapturePictureOperation {
            get {
                return ResourceManager.GetString("CapturePictureOperation", resourceCulture);
            }
        }
        
        internal static string Channel {
            get {
                return ResourceManager.GetString("Channel", resourceCulture);
            }
        }
        
        internal static string ChannelListIsEmpty {
            get {
                return ResourceManager.GetString("ChannelListIsEmpty", resourceCulture);
            }
        }
        
        internal static string CreationPlayersOperation {
            get {
                return ResourceManager.GetString("CreationPlayersOperation", resourceCulture);
            }
        }
        
        internal static string DataIsNotReady {
            get {
                return ResourceManager.GetString("DataIsNotReady", resourceCulture);
            }
        }
        
        internal static string DataMissing {
            get {
                return ResourceManager.GetString("DataMissing", resourceCulture);
            }
        }
        
        internal static string DeletePlayersOperation {
            get {
                return ResourceManager.GetString("DeletePlayersOperation", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string ExitConfirm {
            get {
                return ResourceManager.GetString("ExitConfirm", resourceCulture);
            }
        }
        
        internal static string ExportCompleted {
            get {
                return ResourceManager.GetString("ExportCompleted", resourceCulture);
            }
        }
        
        internal static string ExportOperation {
            get {
                return ResourceManager.GetString("ExportOperation", resourceCulture);
            }
        }
        
        internal static string ExportProgress {
            get {
                return ResourceManager.GetString("ExportProgress", resourceCulture);
            }
        }
        
        internal static string ExportStopConfirm {
            get {
                return ResourceManager.GetString("ExportStopConfirm", resourceCulture);
            }
        }
        
        internal static string ExportSuspended {
            get {
                return ResourceManager.GetString("ExportSuspended", resourceCulture);
            }
        }
        
        internal static string FramerateProgress {
            get {
                return ResourceManager.GetString("FramerateProgress", resourceCulture);
            }
        }
        
        internal static string FrameStepOperation {
            get {
                return ResourceManager.GetString("FrameStepOperation", resourceCulture);
            }
        }
        
        internal static string GetPictureOperation {
            get {
                return ResourceManager.GetString("GetPictureOperation", resourceCulture);
            }
        }
        
        internal static string GetPlayerStatusOperation {
            get {
                return ResourceManager.GetString("GetPlayerStatusOperation", resourceCulture);
            }
        }
        
        internal static string GetPresentTimeOperation {
            get {
                return ResourceManager.GetString("GetPresentTimeOperation", resourceCulture);
            }
        }
        
        internal static string HighBoundSmallerLowBound {
            get {
                return ResourceManager.GetString("HighBoundSmallerLowBound", resourceCulture);
            }
        }
        
        internal static string IncorrectHighBoundInput {
            get {
                return ResourceManager.GetString("IncorrectHighBoundInput", resourceCulture);
            }
        }
        
        internal static string IncorrectIntervalInput {
            get {
                return ResourceManager.GetString("IncorrectIntervalInput", resourceCulture);
            }
        }
        
        internal static string IncorrectLowBoundInput {
            get {
                return ResourceManager.GetString("IncorrectLowBoundInput", resourceCulture);
            }
        }
        
        internal static string LanguageChangeMessage {
            get {
                return ResourceManager.GetString("LanguageChangeMessage", resourceCulture);
            }
        }
        
        internal static string Log_ControllerModeChange {
            get {
                return ResourceManager.GetString("Log_ControllerModeChange", resourceCulture);
            }
        }
        
        internal static string Log_ControllerSetTimeComplete {
            get {
                return ResourceManager.GetString("Log_ControllerSetTimeComplete", resourceCulture);
            }
        }
        
        internal static string Log_DropDecodedVideoFrames {
            get {
                return ResourceManager.GetString("Log_DropDecodedVideoFrames", resourceCulture);
            }
        }
        
        internal static string Log_DropInputVideoFrames {
            get {
                return ResourceManager.GetString("Log_DropInputVideoFrames", resourceCulture);
            }
        }
        
        internal static string Log_InternalSetPresentTimeFailure {
            get {
                return ResourceManager.GetString("Log_InternalSetPresentTimeFailure", resourceCulture);
            }
        }
        
        internal static string Log_InternalSetPresentTimeSuccess {
            get {
                return ResourceManager.GetString("Log_InternalSetPresentTimeSuccess", resourceCulture);
            }
        }
        
        internal static string Log_PlayerSetPresentTimeAsync {
            get {
                return ResourceManager.GetString("Log_PlayerSetPresentTimeAsync", resourceCulture);
            }
        }
        
        internal static string Log_PoolSetPresentTime {
            get {
                return ResourceManager.GetString("Log_PoolSetPresentTime", resourceCulture);
            }
        }
        
        internal static string Log_PoolSetPresentTimeAsync {
            get {
                return ResourceManager.GetString("Log_PoolSetPresentTimeAsync", resourceCulture);
            }
        }
        
        internal static string Log_PoolTime2OnlyPlayerTime {
            get {
                return ResourceManager.GetString("Log_PoolTime2OnlyPlayerTime", resourceCulture);
            }
        }
        
        internal static string LowBoundLargerHighBound {
            get {
                return ResourceManager.GetString("LowBoundLargerHighBound", resourceCulture);
            }
        }
        
        internal static string MinimalInterval {
            get {
                return ResourceManager.GetString("MinimalInterval", resourceCulture);
            }
        }
        
        internal static string NoDataFiles {
            get {
                return ResourceManager.GetString("NoDataFiles", resourceCulture);
            }
        }
        
        internal static string Notification {
            get {
                return ResourceManager.GetString("Notification", resourceCulture);
            }
        }
        
        internal static string PausePlayersOperation {
            get {
                return ResourceManager.GetString("PausePlayersOperation", resourceCulture);
            }
        }
        
        internal static string PlaybackError {
            get {
                return ResourceManager.GetString("PlaybackError", resourceCulture);
            }
        }
        
        internal static string PresentCurrentFrameOperation {
            get {
                return ResourceManager.GetString("PresentCurrentFrameOperation", resourceCulture);
            }
        }
        
        internal static string Question {
            get {
                return ResourceManager.GetString("Question", resourceCulture);
            }
        }
        
        internal static string SetPresentTimeOperation {
            get {
                return ResourceManager.GetString("SetPresentTimeOperation", resourceCulture);
            }
        }
        
        internal static string StartPlayersOperation {
            get {
                return ResourceManager.GetString("StartPlayersOperation", resourceCulture);
            }
        }
        
        internal static string StopPlayersOperation {
            get {
                return ResourceManager.GetString("StopPlayersOperation", resourceCulture);
            }
        }
        
        internal static string SwitchAudioOperation {
            get {
                return ResourceManager.GetString("SwitchAudioOperation", resourceCulture);
            }
        }
        
        internal static string SwitchPlayerModeProcessingOperation {
            get {
                return ResourceManager.GetString("SwitchPlayerModeProcessingOperation", resourceCulture);
            }
        }
        
        internal static string tvDeviceList_Tooltip {
            get {
                return ResourceManager.GetString("tvDeviceList_Tooltip", resourceCulture);
            }
        }
        
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
    }
}
