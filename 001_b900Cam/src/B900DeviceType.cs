/*
 * Gives each device type an explicit numeric code and declares the delegate type used for device
 * type change events.
 */
namespace b900Cam
{
    internal enum DeviceType
    {
        CameraSDK = 0,
        CameraAPI = 1,
        CameraAPIStreamSDK = 2,
        CameraZenroRel = 3,
        DeviceDK103M = 4
    }

    public delegate void DeviceTypeChangeEventHandler(object sender, DeviceTypeChangeEventArgs e);
}
