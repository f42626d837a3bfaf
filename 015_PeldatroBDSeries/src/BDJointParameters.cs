using System.Collections.Generic;
using Peldatro.Camera;
using Peldatro.WebSourceView;
using VideoSource;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// What the cameras sharing one device (one joint-use element) hold in common: the first one
    /// to connect fills it, the others copy it instead of asking the device again, and they share
    /// one stream source and one alarm listener, counting their users.
    /// </summary>
    public class BDJointParameters
    {
        public UserSecurityLevelType SecurityLevel { get; set; }
        public FirmwareVersion FirmwareVersion { get; set; }
        public BDSeriesVideoOptions CurVideoOptions { get; set; }
        public bool IsRTSPUsed { get; set; }
        public BDProfileInfo CurrentProfile { get; set; }
        public int NumberOfInputs { get; set; }
        public int NumberOfOutputs { get; set; }
        public TextOverlay CurTextOverlay { get; set; }
        public CameraNetworkSettings NetworkSettings { get; set; }
        public List<ProfileInfo> AvailableProfiles { get; set; }
        public List<ProfileInfo> AvailableProfilesOld { get; set; }
        public List<StreamFormat> AvailableStreamFormats { get; set; }
        public IAMDeviceConfigurationOptions ConfigurationOptions { get; set; }
        public string DisplayOnFullScreenProfileKey { get; set; }
        public string DisplayOnMultyScreenProfileKey { get; set; }

        public WebSource CameraSource { get; set; }
        public int CountVideoStream { get; set; }
        public IBDSharedAlarmListener AlarmListener { get; set; }
        public int CountAlarmListener { get; set; }
    }
}
