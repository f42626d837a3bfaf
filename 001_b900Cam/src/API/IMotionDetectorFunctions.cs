/*
 * Motion detector settings contract. The caller sets device model, firmware version, connection
 * string, timeouts, maximum resolution and a motion detection delay on the implementer. The whole
 * MotionDetectorConfig is then read or written in one call.
 */
using Peldatro.Camera;
using VideoSource;
using Peldatro.MotionDetection;


namespace b900Cam.API
{
    public interface IMotionDetectorFunctions
    {
        ///<summary>Модель устройства.</summary>
        string DeviceModel { get; set; }

        FirmwareVersion FirmwareVersion { get; set; }

        ConString ConnectionString { get; set; }
        INetworkTimeoutAggregator NetworkTimeouts { get; set; }
        VideoResolution MaxVideoResolution { get; set; }
        ushort ProgramMotionDetectionDelay { get; set; }

        MotionDetectorConfig GetMotionDetectorConfig();
        void SetMotionDetectorConfig(MotionDetectorConfig value);
    }
}
