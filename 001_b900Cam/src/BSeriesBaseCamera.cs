/*
 * Holds the state and the device-type-change signal that all B-series drivers share. The copy
 * constructor moves connection, identity, model, protocol and firmware fields into a new driver so
 * it can take over the same device. Derived drivers override IsDeviceTypeChange to spot a
 * mismatch, then call PerformDeviceTypeChange, which raises DeviceTypeChange with the system
 * options.
 */
using System;
using Peldatro.Camera;

namespace b900Cam
{
    /// <summary>
    /// Base of the B-series drivers (B900Cam and the API, SDK and ZenroRel generations).
    /// </summary>
    [Serializable]
    public abstract class BSeriesBaseCamera : BaseCamera
    {
        /// <summary>Raised when the device turns out to need another driver generation.</summary>
        public event EventHandler<DeviceTypeChangeEventArgs> DeviceTypeChange;

        protected BSeriesBaseCamera() { }

        protected BSeriesBaseCamera(BSeriesBaseCamera value)
        {
            _conString = value._conString;
            _CamID = value._CamID;
            _macAddress = value._macAddress;
            channelNum = value.channelNum;
            deviceName = value.deviceName;
            channelName = value.channelName;
            _camModel = value._camModel;
            _type = value._type;
            _protocol = value._protocol;
            networkSettings = value.networkSettings;
            _FirmwareVersion = value._FirmwareVersion;
        }

        protected virtual bool IsDeviceTypeChange(BSeriesSystemOptions systemOptions)
        {
            // The base driver never reports a change; only overrides can return true.
            return false;
        }

        protected bool PerformDeviceTypeChange(BSeriesSystemOptions systemOptions)
        {
            // Copying the event to a local means the null test and the call see the same handler
            // list, even if a subscriber leaves meanwhile.
            var handler = DeviceTypeChange;
            // Returns false when nobody subscribes, so the caller knows no handler received the
            // options.
            if (handler == null)
                return false;
            handler(this, new DeviceTypeChangeEventArgs(systemOptions));
            return true;
        }
    }
}
