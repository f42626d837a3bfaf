/*
 * Bundles an alarm's channel number, type and state into one value; the constructor assigns all
 * three public fields.
 */
using Peldatro.Camera;
using Peldatro.MotionDetection;

namespace b900Cam.API
{
    public struct AlarmString
    {
        public int Channel;
        public AlarmType Type;
        public AlarmState State;

        public AlarmString(int channel, AlarmType type, AlarmState state)
        {
            Channel = channel;
            Type = type;
            State = state;
        }
    }
}
