/*
 * Lists the stages and outcomes of a firmware upload to a device.
 */
namespace Peldatro.DeviceStreamReceptionInterface
{
    public enum FirmwareUpdateProcessStatus
    {
        /// <summary>
        /// Zero is the default value, so a status that was never set reads as DeviceNotFound.
        /// </summary>
        DeviceNotFound = 0,
        FirmwareUploadStarted = 1,
        FirmwareUploadSuccess = 2,
        FirmwareUploadError = 3,
        DeviceInaccessibleWhenUpload = 4,
    }
}
