/*
 * Sensor contact type, NO as 0 and NC as 1, each with a Name key.
 */
using Peldatro.MotionDetection;


namespace b900Cam
{
    public enum SensorType
    {
        [Name("Refl_NO")]
        NO = 0,
        [Name("Refl_NC")]
        NC = 1
    }
}
