/*
 * Declares the motion-detector contract a camera model implements. Getting and setting the
 * configuration are left abstract, and settable properties hold the connection, timeouts, device
 * details and alarm delay that implementations share.
 */
using Peldatro.Camera;
using VideoSource;
using Peldatro.MotionDetection;

namespace b900Cam.API
{
    public abstract class MotionDetectorFunctionsBase : IMotionDetectorFunctions
    {
        #region Public Methods

        public abstract MotionDetectorConfig GetMotionDetectorConfig();
        public abstract void SetMotionDetectorConfig(MotionDetectorConfig value);

        #endregion

        #region Properties

        public string DeviceModel { get; set; }
        public FirmwareVersion FirmwareVersion { get; set; }
        public ConString ConnectionString { get; set; }
        public INetworkTimeoutAggregator NetworkTimeouts { get; set; }
        public VideoResolution MaxVideoResolution { get; set; }
        public ushort ProgramMotionDetectionDelay { get; set; }
        #endregion
    }
}
