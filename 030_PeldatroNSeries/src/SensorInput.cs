/*
 * Holds one sensor's state and enabled flag. MemberwiseClone gives SensorConfig.Clone separate
 * objects for its copy.
 */
using System;
using VideoSource;

namespace Peldatro.NSeries
{
    public class SensorInput : ICloneable
    {
        public SensorState State { get; set; }

        public bool IsEnable { get; set; }

        public SensorInput(SensorState state, bool isEnable)
        {
            State = state;
            IsEnable = isEnable;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
