/*
 * Names the kinds of stream a device delivers.
 */
namespace Peldatro.DeviceStreamReceptionInterface
{
    public enum DeviceStreamType
    {
        Video = 0,
        MotionDetection = 1,
        /// <summary>
        /// This has the same value as MotionDetection, so the two names compare equal.
        /// </summary>
        MotionDetectionStream = 1,
        Screenshot = 2,
    }
}
